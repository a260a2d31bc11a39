// Stand-in for the Blend Arc shape (Microsoft.Expression.Drawing), which no registry here serves:
// a band ArcThickness wide along the largest circle that fits its box.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Expression.Shapes
{
    /// <summary>
    /// Angles are in degrees, clockwise from the top. A sweep of 360 or more gives a closed ring.
    /// </summary>
    public class Arc : Shape
    {
        // Arranging again drops the geometry that Shape has cached, so a change redraws.
        public static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register("StartAngle", typeof(double), typeof(Arc),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty EndAngleProperty = DependencyProperty.Register("EndAngle", typeof(double), typeof(Arc),
            new FrameworkPropertyMetadata(90.0, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// ArcThickness is always in pixels here; the library's Arc can also take it as a share of
        /// the radius through ArcThicknessUnit, which this stub lacks.
        /// </summary>
        public static readonly DependencyProperty ArcThicknessProperty = DependencyProperty.Register("ArcThickness", typeof(double), typeof(Arc),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

        public double StartAngle { get { return (double)GetValue(StartAngleProperty); } set { SetValue(StartAngleProperty, value); } }
        public double EndAngle { get { return (double)GetValue(EndAngleProperty); } set { SetValue(EndAngleProperty, value); } }
        public double ArcThickness { get { return (double)GetValue(ArcThicknessProperty); } set { SetValue(ArcThicknessProperty, value); } }

        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(0, 0);
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                Point centre = new Point(RenderSize.Width / 2, RenderSize.Height / 2);
                double outer = Math.Min(RenderSize.Width, RenderSize.Height) / 2;
                double inner = Math.Max(0, outer - ArcThickness);
                double sweep = EndAngle - StartAngle;
                if (Math.Abs(sweep) >= 360)
                {
                    return new CombinedGeometry(GeometryCombineMode.Exclude,
                        new EllipseGeometry(centre, outer, outer), new EllipseGeometry(centre, inner, inner));
                }

                bool large = Math.Abs(sweep) > 180;
                SweepDirection forward = sweep >= 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                SweepDirection back = sweep >= 0 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext ctx = geometry.Open())
                {
                    ctx.BeginFigure(OnCircle(centre, outer, StartAngle), true, true);
                    ctx.ArcTo(OnCircle(centre, outer, EndAngle), new Size(outer, outer), 0, large, forward, true, false);
                    ctx.LineTo(OnCircle(centre, inner, EndAngle), true, false);
                    ctx.ArcTo(OnCircle(centre, inner, StartAngle), new Size(inner, inner), 0, large, back, true, false);
                }
                geometry.Freeze();
                return geometry;
            }
        }

        static Point OnCircle(Point centre, double radius, double angle)
        {
            double a = angle * Math.PI / 180;
            return new Point(centre.X + radius * Math.Sin(a), centre.Y - radius * Math.Cos(a));
        }
    }
}
