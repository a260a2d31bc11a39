/*
 * XAML markup extension that turns three offsets written in markup into a TranslateTransform3D,
 * building a new transform from Offset on each ProvideValue call.
 */
using System;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class TranslateExtension : System.Windows.Markup.MarkupExtension
    {
        public TranslateExtension(double dx, double dy, double dz)
        {
            Offset = new Vector3D(dx, dy, dz);
        }

        public Vector3D Offset { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new TranslateTransform3D(Offset);
        }
    }
}
