// Stand-in for the HelixToolkit.Wpf helpers that TerrainTexture uses (Materials, GradientBrushes,
// BrushHelper, MaterialHelper, MeshGeometryHelper), which no registry here serves.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class Materials
    {
        public static readonly Material Green = MaterialHelper.CreateMaterial(Brushes.Green, 100);
    }

    public static class GradientBrushes
    {
        /// <summary>Blue at 0, white at 0.5 and red at 1, along the diagonal of the brush.</summary>
        public static readonly LinearGradientBrush BlueWhiteRed = Frozen(new LinearGradientBrush(new GradientStopCollection
        {
            new GradientStop(Colors.Blue, 0),
            new GradientStop(Colors.White, 0.5),
            new GradientStop(Colors.Red, 1),
        }));

        static LinearGradientBrush Frozen(LinearGradientBrush brush)
        {
            brush.Freeze();
            return brush;
        }
    }

    public static class BrushHelper
    {
        /// <summary>
        /// The same gradient in n flat bands: band i, from i/n to (i+1)/n, has the colour of the
        /// gradient at the middle of the band.
        /// </summary>
        public static LinearGradientBrush CreateSteppedGradientBrush(LinearGradientBrush brush, int n)
        {
            GradientStopCollection stops = new GradientStopCollection();
            for (int i = 0; i < n; i++)
            {
                Color color = ColorAt(brush.GradientStops, (i + 0.5) / n);
                stops.Add(new GradientStop(color, (double)i / n));
                stops.Add(new GradientStop(color, (double)(i + 1) / n));
            }
            return new LinearGradientBrush(stops, brush.StartPoint, brush.EndPoint);
        }

        static Color ColorAt(GradientStopCollection stops, double offset)
        {
            GradientStop before = null, after = null;
            foreach (GradientStop stop in stops)
            {
                if (stop.Offset <= offset && (before == null || stop.Offset >= before.Offset))
                    before = stop;
                if (stop.Offset >= offset && (after == null || stop.Offset <= after.Offset))
                    after = stop;
            }
            if (before == null)
                return after.Color;
            if (after == null || after.Offset == before.Offset)
                return before.Color;
            // The bytes are blended directly, as the gradient brush itself blends them.
            double t = (offset - before.Offset) / (after.Offset - before.Offset);
            Color a = before.Color, b = after.Color;
            return Color.FromArgb(Blend(a.A, b.A, t), Blend(a.R, b.R, t), Blend(a.G, b.G, t), Blend(a.B, b.B, t));
        }

        static byte Blend(byte from, byte to, double t)
        {
            return (byte)Math.Round(from + (to - from) * t);
        }
    }

    public static class MaterialHelper
    {
        /// <summary>A diffuse layer of the brush under a white specular highlight.</summary>
        public static Material CreateMaterial(Brush brush, double specularPower)
        {
            MaterialGroup group = new MaterialGroup();
            group.Children.Add(new DiffuseMaterial(brush));
            group.Children.Add(new SpecularMaterial(Brushes.White, specularPower));
            return group;
        }
    }

    public static class MeshGeometryHelper
    {
        /// <summary>
        /// One unit normal per position, in order: the sum of the normals of the triangles that
        /// share the vertex, each weighted by the triangle's area.
        /// </summary>
        public static Vector3DCollection CalculateNormals(MeshGeometry3D mesh)
        {
            Vector3D[] sums = new Vector3D[mesh.Positions.Count];
            for (int i = 0; i + 2 < mesh.TriangleIndices.Count; i += 3)
            {
                int a = mesh.TriangleIndices[i], b = mesh.TriangleIndices[i + 1], c = mesh.TriangleIndices[i + 2];
                Vector3D normal = Vector3D.CrossProduct(mesh.Positions[b] - mesh.Positions[a], mesh.Positions[c] - mesh.Positions[a]);
                sums[a] += normal;
                sums[b] += normal;
                sums[c] += normal;
            }
            Vector3DCollection normals = new Vector3DCollection(sums.Length);
            foreach (Vector3D sum in sums)
            {
                Vector3D n = sum;
                if (n.Length > 0)
                    n.Normalize();
                normals.Add(n);
            }
            return normals;
        }
    }
}
