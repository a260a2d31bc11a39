using System.Windows.Controls;

namespace PelmeVik.MeasureControlLib
{
    /// <summary>
    /// The caption that RemarkControl places beside an analyser.
    /// </summary>
    public partial class StaticLabel : UserControl
    {
        public StaticLabel()
        {
            InitializeComponent();
        }

        public string Text
        {
            get { return LabelText.Text; }
            set { LabelText.Text = value; }
        }
    }
}
