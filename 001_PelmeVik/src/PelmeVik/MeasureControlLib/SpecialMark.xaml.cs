/*
 * Small marker control whose one behavior is filling its Mark shape with a new solid brush of the
 * given color.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelmeVik.MeasureControlLib
{
    /// <summary>
    /// Interaction logic for SpecialMark.xaml
    /// </summary>
    public partial class SpecialMark : UserControl
    {
        public SpecialMark()
        {
            InitializeComponent();
        }

        public void SetMarkColor(Color color)
        {
            Mark.Fill = new SolidColorBrush(color);
        }
    }
}
