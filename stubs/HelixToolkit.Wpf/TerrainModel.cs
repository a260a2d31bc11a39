// Stand-in for HelixToolkit.Wpf's TerrainModel, which no registry here serves: TerrainTexture
// only names it as a parameter type.
namespace HelixToolkit.Wpf
{
    public class TerrainModel
    {
    }
}
