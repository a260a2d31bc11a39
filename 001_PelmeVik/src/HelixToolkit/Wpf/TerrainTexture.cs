using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// Calculates texture coordinates and materials.
    /// </summary>
    public abstract class TerrainTexture
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TerrainTexture" /> class.
        /// </summary>
        public TerrainTexture()
        {
            // This material is used until Calculate replaces it.
            this.Material = Materials.Green;
        }
        /// <summary>
        /// Gets or sets Material.
        /// </summary>
        public Material Material { get; set; }
        /// <summary>
        /// Gets or sets TextureCoordinates.
        /// </summary>
        public PointCollection TextureCoordinates { get; set; }
        /// <summary>
        /// Calculates Brush, Material and TextureCoordinates.
        /// </summary>
        /// <param name="model"> </param>
        /// <param name="mesh"> </param>
        public virtual void Calculate(TerrainModel model, MeshGeometry3D mesh)
        {
        }
    }

    public class SlopeTexture : TerrainTexture
    {
        /// <summary>
        /// Gets or sets Brush.
        /// </summary>
        public Brush Brush { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SlopeTexture" /> class.
        /// </summary>
        /// <param name="gradientSteps">The gradient steps.</param>
        public SlopeTexture(int gradientSteps)
        {
            // A positive step count gives a banded gradient. Zero or a negative count keeps the
            // smooth blue-white-red brush.
            if (gradientSteps > 0)
                this.Brush = BrushHelper.CreateSteppedGradientBrush(GradientBrushes.BlueWhiteRed, gradientSteps);
            else
                this.Brush = GradientBrushes.BlueWhiteRed;
        }
        /// <summary>
        /// Calculates Brush, Material and TextureCoordinates.
        /// </summary>
        /// <param name="model"> </param>
        /// <param name="mesh"> </param>
        public override void Calculate(TerrainModel model, MeshGeometry3D mesh)
        {
            // One normal per vertex yields one texture coordinate per vertex, in the same order as
            // the mesh positions.
            var normals = MeshGeometryHelper.CalculateNormals(mesh);
            var coll = new PointCollection();
            var norm = new Vector3D(0, 0, 1);

            for (int i = 0; i < normals.Count; i++)
            {
                // This is the angle in degrees between the vertex normal and +Z. A flat surface
                // gives 0.
                var angle = Math.Acos(Vector3D.DotProduct(normals[i], norm)) * 180 / Math.PI;
                // Slopes of 40 degrees or more reach the far end of the brush. For example, 20
                // degrees gives 0.5.
                double a = angle / 40.0;
                if (a > 1) a = 1;
                if (a < 0) a = 0;

                // Using the same value for u and v samples the brush along its diagonal.
                coll.Add(new Point(a, a));
            }

            this.TextureCoordinates = coll;

            this.Material = MaterialHelper.CreateMaterial(Brush, 100);
        }
    }
}
