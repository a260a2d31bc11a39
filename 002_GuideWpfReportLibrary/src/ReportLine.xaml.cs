/*
 * Implements a line control inside a Grid that moves only vertically. Selection turns it black and
 * raises it above siblings with ZIndex 1.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GuideWpfReportLibrary
{
    /// <summary>
    /// ReportLine.xaml 的互動邏輯
    /// </summary>
    public partial class ReportLine : baseControl
    {
        private bool _Selected;

        public ReportLine()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The setter acts only on a change, so the background is not touched until the value is
        /// toggled. Deselecting restores the LineColor resource and ZIndex 0.
        /// </summary>
        public bool Selected
        {
            get
            {
                return _Selected;
            }
            set
            {
                if (Selected != value)
                {
                    _Selected = value;
                    if (_Selected == true)
                    {
                        Layout.Background = new SolidColorBrush(System.Windows.Media.Colors.Black);
                        this.SetValue(System.Windows.Controls.Panel.ZIndexProperty, 1);
                    }
                    else
                    {
                        Layout.Background = new SolidColorBrush((System.Windows.Media.Color)this.Resources["LineColor"]);
                        this.SetValue(System.Windows.Controls.Panel.ZIndexProperty, 0);
                    }

                }

            }

        }

        public bool Editable
        {
            get;
            set;
        }

        /// <summary>
        /// Only the vertical offset is applied, clamped so the control stays between 0 and the
        /// parent's ActualHeight minus 1. Left is kept, and the right and bottom margins become 0.
        /// </summary>
        public void MovePosition(Grid parent, double offsetX, double offsetY)
        {
            if (this.Margin.Top + this.Height + offsetY > parent.ActualHeight - 1)
                offsetY = parent.ActualHeight - 1 - this.Margin.Top - this.Height;
            else if (this.Margin.Top + offsetY < 0)
                offsetY = -this.Margin.Top;
            
            this.Margin = new Thickness(this.Margin.Left, this.Margin.Top + offsetY, 0, 0);
        }

    }
}
