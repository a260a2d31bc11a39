using System.Windows.Controls;
using System.Windows.Media;

namespace PelmeVik.MeasureControlLib
{
    /// <summary>
    /// A diamond mark that RemarkControl centres on a point.
    /// </summary>
    public partial class ImportantMark : UserControl
    {
        public ImportantMark()
        {
            InitializeComponent();
        }

        public void SetMarkColor(Color color)
        {
            Mark.Fill = new SolidColorBrush(color);
        }
    }
}
