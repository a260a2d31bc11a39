/*
 * Shows 8-bit image data as a 3D surface and reports which pixel lies under the mouse. SetParam
 * fills the ViewModel held in DataContext and rebuilds its model; Reset clears it. On mouse move
 * the nearest 3D point is mapped back to a column, a row and that pixel's byte, and CurrPosChanged
 * fires only when this triple changes. Leaving the viewport sets the point to (-1, -1, -1), arrow
 * keys nudge the camera, and GetControlImage renders the Layout element to a bitmap.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace PelmeVik.Pic3DShowControlLib
{
    /// <summary>
    /// Pic3DShowControl.xaml 的交互逻辑
    /// </summary>
    public partial class Pic3DShowControl
    {
        public event EventHandler CurrPosChanged;

        /// <summary>
        /// Last reported pixel as (column, row, byte value), or all -1 after the mouse leaves the
        /// viewport.
        /// </summary>
        private Point3D _CurrPoint;

        public Pic3DShowControl()
        {
            InitializeComponent();
        }

        public void SetParam(int picWidth, int picHeight, byte[] picData, byte[] picPalette, int picRatioX = 1, int picRatioY = 1)
        {
            // Reuses the ViewModel already in DataContext, so after Reset the next call creates a
            // fresh one.
            ViewModel model;
            if (DataContext is ViewModel)
            {
                model = DataContext as ViewModel;
            }
            else
            {
                model = new ViewModel();
                DataContext = model;
            }

            model.Rows = picHeight;
            model.Columns = picWidth;
            model.Y8Data = picData;
            model.Palette = picPalette;
            model.ratioX = picRatioX;
            model.ratioY = picRatioY;
            // Runs after every field above is assigned, so the rebuild sees the new size, data,
            // palette and ratios together.
            model.UpdateModel();
        }

        public void Reset()
        {
            DataContext = null;
        }

        private void helixViewport3D1_MouseMove(object sender, MouseEventArgs e)
        {
            // The hit test and lookup run only while something is subscribed.
            if (CurrPosChanged != null)
            {
                var nearestPoint = helixViewport3D1.FindNearestPoint(e.GetPosition(helixViewport3D1));
                if (nearestPoint != null)
                {
                    var vmodel = DataContext as ViewModel;
                    var pos = nearestPoint.Value;
                    // Scales model X to a column, e.g. X 2.5 with Columns 640 and an X range of 10
                    // gives column 160.
                    var PosX = (int)(pos.X * vmodel.Columns / (vmodel.MaxX - vmodel.MinX));
                    // Row is flipped from the model's Y, e.g. Y 2.5 with Rows 480 and a Y range of
                    // 10 gives 480 - 120 = 360.
                    var PosY = (int)(vmodel.Rows - nearestPoint.Value.Y * vmodel.Rows / (vmodel.MaxY - vmodel.MinY));
                    // Y8Data is row-major, one byte per pixel, so the index is row times Columns
                    // plus column.
                    var y8Value = vmodel.Y8Data[vmodel.Columns * PosY + PosX];
                    var pnt = new Point3D(PosX, PosY, y8Value);

                    // Skips the event while the mouse stays on the same pixel with the same value.
                    if (_CurrPoint.Equals(pnt))
                        return;

                    _CurrPoint = pnt;
                    CurrPosChanged(this, null);
                }
            }
        }

        public Point3D CurrPoint
        {
            get { return _CurrPoint; }
        }

        private void helixViewport3D1_MouseLeave(object sender, MouseEventArgs e)
        {
            // _CurrPoint is a field, so its struct members can be set in place; -1 marks that no
            // pixel is under the mouse.
            _CurrPoint.X = -1;
            _CurrPoint.Y = -1;
            _CurrPoint.Z = -1;
            if (CurrPosChanged != null)
            {
                CurrPosChanged(this, null);
            }
        }


        private void helixViewport3D1_KeyDown(object sender, KeyEventArgs e)
        {
            // Left and Right move the camera along X and Up and Down along Y, each by 0.1.
            if (e.Key == Key.Left)
            {
                var vpos = DefaultCamera.Position;
                DefaultCamera.Position = new Point3D(vpos.X + 0.1, vpos.Y, vpos.Z);
            }
            else if (e.Key == Key.Right)
            {
                var vpos = DefaultCamera.Position;
                DefaultCamera.Position = new Point3D(vpos.X - 0.1, vpos.Y, vpos.Z);
            }
            else if (e.Key == Key.Up)
            {
                var vpos = DefaultCamera.Position;
                DefaultCamera.Position = new Point3D(vpos.X, vpos.Y - 0.1, vpos.Z);
            }
            else if (e.Key == Key.Down)
            {
                var vpos = DefaultCamera.Position;
                DefaultCamera.Position = new Point3D(vpos.X, vpos.Y + 0.1, vpos.Z);
            }
            // Set for every key, arrow or not, so none of them routes on past this handler.
            e.Handled = true;
        }

        public RenderTargetBitmap GetControlImage()
        {
            if (DataContext != null)
            {
                // Hidden only while rendering; it is set back to true afterwards whatever it was
                // before.
                helixViewport3D1.ShowViewCube = false;

                DrawingVisual drawingVisual = new DrawingVisual();

                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    // Stretch.None draws Layout at its own size into a rectangle of that same
                    // size.
                    VisualBrush visualBrush = new VisualBrush(Layout) { Stretch = Stretch.None };
                    drawingContext.DrawRectangle(visualBrush, null,
                        new Rect(0, 0, Layout.ActualWidth, Layout.ActualHeight));

                    drawingContext.Close();
                }

                // At 96 dpi each pixel is one device-independent unit; the size is truncated to
                // whole pixels.
                RenderTargetBitmap rtb = new RenderTargetBitmap(
                    (int) Layout.ActualWidth, (int) Layout.ActualHeight, 96.0, 96.0, PixelFormats.Pbgra32);

                rtb.Render(drawingVisual);

                helixViewport3D1.ShowViewCube = true;
                
                return rtb;
            }
            // Null when no data is set, for example after Reset.
            return null;
        }
    }
}
