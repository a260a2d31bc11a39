// Stand-in for HelixToolkit.Wpf's HelixViewport3D, which no registry here serves: a plain
// viewport that shows its visuals through the camera it is given, with no camera controller and
// no view cube.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    [ContentProperty("Children")]
    public class HelixViewport3D : ContentControl
    {
        readonly Viewport3D _viewport = new Viewport3D();

        public HelixViewport3D()
        {
            Focusable = true;
            Content = _viewport;
        }

        public Camera Camera
        {
            get { return _viewport.Camera; }
            set { _viewport.Camera = value; }
        }

        public Visual3DCollection Children
        {
            get { return _viewport.Children; }
        }

        /// <summary>Kept for callers; the stand-in draws no view cube.</summary>
        public bool ShowViewCube { get; set; }

        /// <summary>
        /// The world point of the nearest mesh under the given position in this control, or null
        /// when no mesh is there.
        /// </summary>
        public Point3D? FindNearestPoint(Point position)
        {
            Point3D? nearest = null;
            VisualTreeHelper.HitTest(_viewport, null, result =>
            {
                RayMeshGeometry3DHitTestResult meshHit = result as RayMeshGeometry3DHitTestResult;
                if (meshHit == null)
                    return HitTestResultBehavior.Continue;
                nearest = meshHit.PointHit;
                return HitTestResultBehavior.Stop;
            }, new PointHitTestParameters(TranslatePoint(position, _viewport)));
            return nearest;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Takes the keyboard focus, so the key handlers of the owner are reached.
            Focus();
            base.OnMouseDown(e);
        }
    }
}
