using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PelmeVik.MeasureControlLib
{
    /// <summary>
    /// A straight line in the coordinates of the analyser's Layout, used while a vertex is added
    /// or deleted. It is scaled about its first point: a new one starts at scale 0, so a
    /// storyboard can grow it towards its second point.
    /// </summary>
    public class MoveLineControl : UserControl
    {
        readonly Line _line = new Line { Stroke = Brushes.Red, StrokeThickness = 1 };
        readonly ScaleTransform _scale = new ScaleTransform(0, 0);

        public MoveLineControl()
        {
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
            RenderTransform = _scale;
            Content = _line;
        }

        public void SetPoint(double x1, double y1, double x2, double y2)
        {
            _line.X1 = x1;
            _line.Y1 = y1;
            _line.X2 = x2;
            _line.Y2 = y2;
            _scale.CenterX = x1;
            _scale.CenterY = y1;
        }

        public void SetNormalScale()
        {
            _scale.ScaleX = 1;
            _scale.ScaleY = 1;
        }
    }
}
