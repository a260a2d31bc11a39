// Stand-in for the Blend drawing shapes assembly (Microsoft.Expression.Drawing), which no
// registry here serves: only the types and members that the report library and PelmeVik use.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Controls")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Shapes")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Media")]

namespace Microsoft.Expression.Media
{
    /// <summary>The corner of a box that a LineArrow starts from.</summary>
    public enum CornerType { TopLeft, TopRight, BottomLeft, BottomRight }

    /// <summary>What a LineArrow draws at one of its ends.</summary>
    public enum ArrowType { NoArrow, OpenArrow }
}
