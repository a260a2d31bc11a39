using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace PelmeVik.Pic3DShowControlLib
{
    /// <summary>
    /// Builds the 3D surface of a grey-level picture for Pic3DShowControl. Pixel (c, r) becomes the
    /// vertex x = (c + 0.5)·MaxX/Columns, y = MaxY − (r + 0.5)·MaxY/Rows, so row 0 lies at the
    /// high-Y edge and a point on the surface maps back to the pixel whose cell holds it.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        /// <summary>The relief: a grey value of 255 stands this high above 0, in model units.</summary>
        const double ReliefHeight = 0.2;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Rows { get; set; }
        public int Columns { get; set; }
        /// <summary>Grey values, row-major, Columns per row.</summary>
        public byte[] Y8Data { get; set; }
        /// <summary>
        /// 256 entries of 4 bytes each, blue, green, red and one unused byte, in the order of the
        /// grey values they colour.
        /// </summary>
        public byte[] Palette { get; set; }
        /// <summary>The width and height of one pixel, relative to each other.</summary>
        public int ratioX { get; set; }
        public int ratioY { get; set; }

        public double MinX { get; private set; }
        public double MaxX { get; private set; }
        public double MinY { get; private set; }
        public double MaxY { get; private set; }

        Model3D _model;
        public Model3D Model
        {
            get { return _model; }
            private set
            {
                _model = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Model"));
            }
        }

        /// <summary>
        /// Rebuilds Model from the current data. The longer side of the picture spans one model
        /// unit, the other follows from ratioX and ratioY.
        /// </summary>
        public void UpdateModel()
        {
            double width = (double)Columns * ratioX, height = (double)Rows * ratioY;
            double scale = Math.Max(width, height);
            MinX = 0;
            MinY = 0;
            MaxX = width / scale;
            MaxY = height / scale;

            MeshGeometry3D mesh = new MeshGeometry3D();
            for (int r = 0; r < Rows; r++)
            {
                for (int c = 0; c < Columns; c++)
                {
                    byte grey = Y8Data[r * Columns + c];
                    mesh.Positions.Add(new Point3D((c + 0.5) * MaxX / Columns, MaxY - (r + 0.5) * MaxY / Rows, grey * ReliefHeight / 255));
                    // The palette is laid out as a 256 by 1 texture, one texel per grey value.
                    mesh.TextureCoordinates.Add(new Point((grey + 0.5) / 256, 0.5));
                }
            }
            // Two triangles per cell between four neighbouring pixels, counter-clockwise seen from
            // above.
            for (int r = 0; r + 1 < Rows; r++)
            {
                for (int c = 0; c + 1 < Columns; c++)
                {
                    int topLeft = r * Columns + c, below = topLeft + Columns;
                    mesh.TriangleIndices.Add(topLeft);
                    mesh.TriangleIndices.Add(below);
                    mesh.TriangleIndices.Add(topLeft + 1);
                    mesh.TriangleIndices.Add(topLeft + 1);
                    mesh.TriangleIndices.Add(below);
                    mesh.TriangleIndices.Add(below + 1);
                }
            }

            BitmapSource colours = BitmapSource.Create(256, 1, 96, 96, PixelFormats.Bgr32, null, Palette, 256 * 4);
            // Absolute units keep the texture coordinates on the whole palette, whatever range of
            // grey values the picture uses.
            ImageBrush brush = new ImageBrush(colours) { ViewportUnits = BrushMappingMode.Absolute, Viewport = new Rect(0, 0, 1, 1) };
            Model = new GeometryModel3D(mesh, new DiffuseMaterial(brush));
        }
    }
}
