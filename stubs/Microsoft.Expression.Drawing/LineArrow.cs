// Stand-in for the Blend LineArrow shape (Microsoft.Expression.Drawing), which no registry here
// serves: a straight line across its box with an open arrow head.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Expression.Media;

namespace Microsoft.Expression.Controls
{
    /// <summary>
    /// A line from the StartCorner corner of its box to the opposite corner. An OpenArrow end gets
    /// two strokes, each ArrowSize long, at ±20° from the line.
    /// </summary>
    public class LineArrow : Shape
    {
        const double HeadAngle = 20;

        // Arranging again drops the geometry that Shape has cached, so a change redraws.
        public static readonly DependencyProperty StartCornerProperty = DependencyProperty.Register("StartCorner", typeof(CornerType), typeof(LineArrow),
            new FrameworkPropertyMetadata(CornerType.TopLeft, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty StartArrowProperty = DependencyProperty.Register("StartArrow", typeof(ArrowType), typeof(LineArrow),
            new FrameworkPropertyMetadata(ArrowType.NoArrow, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty EndArrowProperty = DependencyProperty.Register("EndArrow", typeof(ArrowType), typeof(LineArrow),
            new FrameworkPropertyMetadata(ArrowType.OpenArrow, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ArrowSizeProperty = DependencyProperty.Register("ArrowSize", typeof(double), typeof(LineArrow),
            new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

        public CornerType StartCorner { get { return (CornerType)GetValue(StartCornerProperty); } set { SetValue(StartCornerProperty, value); } }
        public ArrowType StartArrow { get { return (ArrowType)GetValue(StartArrowProperty); } set { SetValue(StartArrowProperty, value); } }
        public ArrowType EndArrow { get { return (ArrowType)GetValue(EndArrowProperty); } set { SetValue(EndArrowProperty, value); } }
        public double ArrowSize { get { return (double)GetValue(ArrowSizeProperty); } set { SetValue(ArrowSizeProperty, value); } }

        protected override Size MeasureOverride(Size constraint)
        {
            // The line takes whatever box it is given, so it asks for nothing of its own.
            return new Size(0, 0);
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                double w = RenderSize.Width, h = RenderSize.Height;
                bool left = StartCorner == CornerType.TopLeft || StartCorner == CornerType.BottomLeft;
                bool top = StartCorner == CornerType.TopLeft || StartCorner == CornerType.TopRight;
                Point start = new Point(left ? 0 : w, top ? 0 : h);
                Point end = new Point(left ? w : 0, top ? h : 0);

                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext ctx = geometry.Open())
                {
                    ctx.BeginFigure(start, false, false);
                    ctx.LineTo(end, true, false);
                    if (StartArrow == ArrowType.OpenArrow)
                        AddHead(ctx, start, end);
                    if (EndArrow == ArrowType.OpenArrow)
                        AddHead(ctx, end, start);
                }
                geometry.Freeze();
                return geometry;
            }
        }

        /// <summary>Two strokes from tip, turned ±20° from the direction back toward from.</summary>
        void AddHead(StreamGeometryContext ctx, Point tip, Point from)
        {
            Vector back = from - tip;
            if (back.Length == 0)
                return;
            back.Normalize();
            foreach (double turn in new[] { HeadAngle, -HeadAngle })
            {
                double a = turn * Math.PI / 180;
                Vector side = new Vector(back.X * Math.Cos(a) - back.Y * Math.Sin(a), back.X * Math.Sin(a) + back.Y * Math.Cos(a));
                ctx.BeginFigure(tip, false, false);
                ctx.LineTo(tip + side * ArrowSize, true, false);
            }
        }
    }
}
