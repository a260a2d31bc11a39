using System.Windows.Controls;

namespace PelmeVik.MeasureControlLib
{
    /// <summary>
    /// The handle on an analyser's vertex or edge. Its storyboard "Amplify" pulses the halo while
    /// the analyser waits for a new vertex.
    /// </summary>
    public partial class MovePointControl : UserControl
    {
        public MovePointControl()
        {
            InitializeComponent();
        }
    }
}
