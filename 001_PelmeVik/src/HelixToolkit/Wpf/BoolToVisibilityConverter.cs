/*
 * Converts a bool binding value to a string or to Visible/Collapsed, with Inverted choosing which
 * bool shows the element, and maps a Visibility back to a bool by the same rule.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace HelixToolkit.Wpf
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityConverter : IValueConverter
    {
        public BoolToVisibilityConverter()
        {
            Inverted = false;
        }

        public bool Inverted
        {
            get;
            set;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast is unchecked, so a null or non-bool value throws instead of converting.
            bool b = (bool)value;
            if (targetType == typeof(string))
            {
                return b.ToString();
            }
            if (targetType == typeof(Visibility))
            {
                // Visible when b differs from Inverted; e.g. Inverted true and b false gives
                // Visible, b true gives Collapsed.
                if (b == !Inverted)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            // Any other target type yields null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Visibility)
            {
                Visibility visibility = (Visibility)value;
                if (visibility == Visibility.Visible)
                {
                    return !Inverted;
                }
                else
                {
                    // Hidden maps back the same way as Collapsed, so both return Inverted.
                    return Inverted;
                }
            }
            // Any value that is not a Visibility throws.
            throw new NotImplementedException();
        }
    }
}
