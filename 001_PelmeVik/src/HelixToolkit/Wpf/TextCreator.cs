/*
 * Builds a flat 3D text label: a TextBlock holding the text is drawn through a VisualBrush onto a
 * rectangle of two triangles, centred on a point and spanned by the text and up directions.
 * CreateTextLabel3D only wraps the model from CreateTextLabelModel3D in a ModelVisual3D. When
 * double-sided, a second copy of the four corners gets reversed winding and swapped texture
 * coordinates so the back face also reads left to right.
 */
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;


namespace HelixToolkit.Wpf
{
    public static class TextCreator
    {
        public static ModelVisual3D CreateTextLabel3D(string text, Brush textColor, bool isDoubleSided, double height, Point3D center, Vector3D textDirection, Vector3D updirection)
        {
            return new ModelVisual3D { Content = CreateTextLabelModel3D(text, textColor, isDoubleSided, height, center, textDirection, updirection) };
        }

        public static GeometryModel3D CreateTextLabelModel3D(
            string text, Brush textColor, bool isDoubleSided, double height,
            Point3D center, Vector3D textDirection, Vector3D updirection)
        {
            var textBlock = new TextBlock(new Run(text))
            {
                Foreground = textColor,
                FontFamily = new FontFamily("Arial")
            };
            var textMaterial = new DiffuseMaterial { Brush = new VisualBrush(textBlock) };

            // Width treats each character as being as wide as the label is high; e.g. "abc" at
            // height 2 gives width 6.
            double LabelWidth = text.Length * height;

            // The lower-left corner, found by stepping back half the width along textDirection and
            // half the height along updirection; the direction vectors are not normalised, so
            // their length scales the label.
            Point3D p0 = center - LabelWidth / 2 * textDirection - height / 2 * updirection;
            Point3D p2 = p0 + updirection * 1 * height;                
            Point3D p1 = p0 + textDirection * LabelWidth;               
            Point3D p3 = p0 + updirection * 1 * height + textDirection * LabelWidth;

            // Corner order is lower-left, upper-left, lower-right, upper-right, and the index and
            // texture lists below depend on it.
            var mesh = new MeshGeometry3D
            {
                Positions = new Point3DCollection { p0, p2, p1, p3 }
            };

            if (isDoubleSided)
            {
                mesh.Positions.Add(p0);
                mesh.Positions.Add(p2);
                mesh.Positions.Add(p1);
                mesh.Positions.Add(p3);
            }

            // Triangles 0-3-1 and 0-2-3 cover the rectangle, and their winding decides which side
            // is the front.
            mesh.TriangleIndices.Add(0);
            mesh.TriangleIndices.Add(3);
            mesh.TriangleIndices.Add(1);
            mesh.TriangleIndices.Add(0);
            mesh.TriangleIndices.Add(2);
            mesh.TriangleIndices.Add(3);
            if (isDoubleSided)
            {
                // The duplicated corners 4-7 take opposite winding (4-5-7, 4-7-6) so the rectangle
                // is also drawn from behind.
                mesh.TriangleIndices.Add(4);
                mesh.TriangleIndices.Add(5);
                mesh.TriangleIndices.Add(7);
                mesh.TriangleIndices.Add(4);
                mesh.TriangleIndices.Add(7);
                mesh.TriangleIndices.Add(6);
            }

            // Texture v runs top-down, so the lower corners take v=1 and the upper ones v=0.
            mesh.TextureCoordinates.Add(new Point(0, 1));
            mesh.TextureCoordinates.Add(new Point(0, 0));
            mesh.TextureCoordinates.Add(new Point(1, 1));
            mesh.TextureCoordinates.Add(new Point(1, 0));
            if (isDoubleSided)
            {
                // The duplicates swap u so text seen from the back is not mirrored.
                mesh.TextureCoordinates.Add(new Point(1, 1));
                mesh.TextureCoordinates.Add(new Point(1, 0));
                mesh.TextureCoordinates.Add(new Point(0, 1));
                mesh.TextureCoordinates.Add(new Point(0, 0));
            }

            return new GeometryModel3D(mesh, textMaterial);
        }
    }
}
