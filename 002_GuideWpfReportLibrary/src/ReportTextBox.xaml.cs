/*
 * Provides a report text element that can be selected, dragged and resized inside a parent Grid,
 * and switched between an editable box and a read-only display. The Text dependency property feeds
 * two text elements. While the editable one is empty it shows DefaultText in italic, and that
 * italic style is what marks the hint, so the Text getter can return empty. A left-button press
 * records which corner handle, or the body, is under the pointer, and later MovePosition calls use
 * that mode to shift the Margin or change Width and Height, clamped to the parent and to a minimum
 * size. Selected shows the handles and raises the z-order, and Editable chooses which text element
 * is visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace GuideWpfReportLibrary
{
    /// <summary>
    /// Contract shared by movable report controls: selection state, edit mode, and moving or
    /// resizing within a parent Grid.
    /// </summary>
    interface baseControl
    {
        bool Selected { get; set; }
        bool Editable { get; set; }

        /// <summary>
        /// offsetX and offsetY are added to the current position or size, and the parent's
        /// ActualWidth and ActualHeight bound the result.
        /// </summary>
        void MovePosition(Grid parent, double offsetX, double offsetY);
    }

    /// <summary>
    /// Interaction logic for ReportTextBox.xaml
    /// </summary>
    public partial class ReportTextBox : UserControl, baseControl
    {
        /// <summary>
        /// Which part a drag acts on. WholeMove shifts the box, and each corner value resizes from
        /// that corner while the opposite corner stays where it is.
        /// </summary>
        enum MoveType
        {
            None,
            WholeMove,
            Left_Top,
            Left_Bottom,
            Right_Top,
            Right_Bottom,
        }

        /// <summary>
        /// Smallest width or height a resize can produce, used for both axes. Small steps that
        /// would end at or below twice this value are ignored.
        /// </summary>
        private const int LeastWidth = 2;

        /// <summary>
        /// Set by a left-button press and read by MovePosition. While it is None, MovePosition
        /// changes nothing.
        /// </summary>
        private MoveType _CurrMoveType = MoveType.None;

        public ReportTextBox()
        {
            InitializeComponent();
        }


        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ReportTextBox), new UIPropertyMetadata("", new PropertyChangedCallback(Text_PropertyChanged)));
        private static void Text_PropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // Writes to both text elements, so the value shows whichever of them Editable makes
            // visible, and a null value shows as empty. Calling Txt_LostFocus then restyles the
            // box: an empty value brings back DefaultText in italic, and any other value is shown
            // in normal style. The callback runs only when the value actually changes.
            ((ReportTextBox)source).Txt1.Text = System.Convert.ToString(e.NewValue);
            ((ReportTextBox)source).Txt.Text = System.Convert.ToString(e.NewValue);
            ((ReportTextBox)source).Txt_LostFocus(((ReportTextBox)source).Txt, null);
        }
        public string Text
        {
            get
            {
                // Reads the visible element rather than the stored property, so text typed but not
                // yet committed by LostFocus is returned too. Italic means the hint is on screen,
                // so it counts as empty.
                if (Txt.Visibility == Visibility.Visible)
                {
                    if (Txt.FontStyle == System.Windows.FontStyles.Italic)
                        return "";
                    else
                        return Txt.Text;
                }
                else
                {
                    return Txt1.Text;
                }
            }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty DefaultTextProperty = DependencyProperty.Register("DefaultText", typeof(string), typeof(ReportTextBox), new UIPropertyMetadata("", new PropertyChangedCallback(DefaultText_PropertyChanged)));
        private static void DefaultText_PropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // Only replaces the shown text while the hint is on screen, so typed text is kept.
            // Otherwise the new hint appears the next time the box is left empty.
            if (((ReportTextBox)source).Txt.FontStyle == System.Windows.FontStyles.Italic)
            {
                ((ReportTextBox)source).Txt.Text = e.NewValue.ToString();
            }
        }
        public string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }

        private void Txt_GotFocus(object sender, RoutedEventArgs e)
        {
            // Removes the hint on entry, so typing starts in an empty box with normal style.
            if (Txt.FontStyle == System.Windows.FontStyles.Italic)
            {
                Txt.Text = "";
                Txt.FontStyle = System.Windows.FontStyles.Normal;
            }
        }

        private void Txt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box empty restores the hint. The stored Text then takes what was
            // typed, so a later assignment of any other value reaches the box.
            if (Txt.Text == "")
            {
                Txt.Text = DefaultText;
                Txt.FontStyle = System.Windows.FontStyles.Italic;
                // SetCurrentValue changes the value without replacing a binding or local value
                // source on Text, unlike SetValue.
                SetCurrentValue(TextProperty, "");
                return;
            }
            Txt.FontStyle = System.Windows.FontStyles.Normal;
            SetCurrentValue(TextProperty, Txt.Text);
        }

        public bool Selected
        {
            get
            {
                // The setter always shows or hides the four handles together, so one handle stands
                // for all of them.
                if (Left_Top.Visibility == Visibility.Visible) return true;
                return false;
            }

            set
            {
                if (value)
                {
                    Left_Top.Visibility = Visibility.Visible;
                    Right_Top.Visibility = Visibility.Visible;
                    Left_Bottom.Visibility = Visibility.Visible;
                    Right_Bottom.Visibility = Visibility.Visible;

                    // Txt only takes clicks while selected. On an unselected box the press goes to
                    // the control itself, where it starts a whole move.
                    Txt.IsHitTestVisible = true;
                    // Z-index 1 draws the selected box above its unselected siblings in the same
                    // panel.
                    this.SetValue(Panel.ZIndexProperty, 1);
                }
                else
                {
                    Left_Top.Visibility = Visibility.Hidden;
                    Right_Top.Visibility = Visibility.Hidden;
                    Left_Bottom.Visibility = Visibility.Hidden;
                    Right_Bottom.Visibility = Visibility.Hidden;

                    Txt.IsHitTestVisible = false;
                    this.SetValue(Panel.ZIndexProperty, 0);
                }
            }
        }

        public bool Editable
        {
            get
            {
                // Same visibility test the Text getter uses to pick its source.
                if (Txt.Visibility == Visibility.Visible) return true;
                return false;
            }

            set
            {
                if (value)
                {
                    Txt.Visibility = Visibility.Visible;
                    Txt1.Visibility = Visibility.Hidden;
                }
                else
                {
                    Txt.Visibility = Visibility.Hidden;
                    Txt1.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Width and Height need numeric values, since every case does arithmetic on them. The
        /// Margin's right and bottom are rebuilt as 0, so the position rests on left and top alone.
        /// </summary>
        public void MovePosition(Grid parent, double offsetX, double offsetY)
        {
            switch (_CurrMoveType)
            {
                case MoveType.WholeMove:
                    // Example: parent ActualWidth 500, left 400, width 90 and offsetX 20 give 510
                    // > 499, so offsetX becomes 9 and the right edge lands on 499. With left 5 and
                    // offsetX -10, offsetX becomes -5 and the box stops at 0.
                    if ((this.Margin.Left + this.Width + offsetX) > parent.ActualWidth - 1)
                    {
                        offsetX = parent.ActualWidth - 1 - this.Margin.Left - this.Width;
                    }
                    else if ((this.Margin.Left + offsetX) < 0)
                    {
                        offsetX = -this.Margin.Left;
                    }
                    if ((this.Margin.Top + this.Height + offsetY) > parent.ActualHeight - 1)
                    {
                        offsetY = parent.ActualHeight - 1 - this.Margin.Top - this.Height;
                    }
                    else if ((this.Margin.Top + offsetY) < 0)
                    {
                        offsetY = -this.Margin.Top;
                    }
                    this.Margin = new Thickness(this.Margin.Left + offsetX, this.Margin.Top + offsetY, 0, 0);
                    break;
                // Moving the left edge changes the width by the opposite amount. The order of
                // tests matters: with Width 10, offsetX 9 exceeds 8 and is cut to 8, leaving width
                // 2, while offsetX 7 passes the first two tests but would leave width 3 ≤ 4, so it
                // is dropped.
                case MoveType.Left_Top:
                    if ((this.Margin.Left + offsetX) < 0)
                    {
                        offsetX = -this.Margin.Left;
                    }
                    else if (offsetX > (this.Width - LeastWidth))
                    {
                        offsetX = this.Width - LeastWidth;
                    }
                    else if ((this.Width - offsetX) <= (LeastWidth * 2))
                    {
                        offsetX = 0;
                    }

                    if ((this.Margin.Top + offsetY) < 0)
                    {
                        offsetY = -this.Margin.Top;
                    }
                    else if (offsetY > (this.Height - LeastWidth))
                    {
                        offsetY = this.Height - LeastWidth;
                    }
                    else if ((this.Height - offsetY) <= (LeastWidth * 2))
                    {
                        offsetY = 0;
                    }

                    this.Margin = new Thickness(this.Margin.Left + offsetX, this.Margin.Top + offsetY, 0, 0);
                    this.Width -= offsetX;
                    this.Height -= offsetY;
                    break;
                // Horizontal rules match Left_Top and vertical rules match Right_Bottom. Only
                // Margin.Left moves, because the top edge stays fixed.
                case MoveType.Left_Bottom:
                    if ((this.Margin.Left + offsetX) < 0)
                    {
                        offsetX = -this.Margin.Left;
                    }
                    else if (offsetX > (this.Width - LeastWidth))
                    {
                        offsetX = this.Width - LeastWidth;
                    }
                    else if ((this.Width - offsetX) <= (LeastWidth * 2))
                    {
                        offsetX = 0;
                    }

                    if ((this.Margin.Top + this.Height + offsetY) > parent.ActualHeight - 1)
                    {
                        offsetY = parent.ActualHeight - 1 - this.Margin.Top - this.Height;
                    }
                    else if ((this.Height + offsetY) < LeastWidth)
                    {
                        offsetY = LeastWidth - this.Height;
                    }
                    else if ((this.Height + offsetY) <= (LeastWidth * 2))
                    {
                        offsetY = 0;
                    }

                    this.Margin = new Thickness(this.Margin.Left + offsetX, this.Margin.Top, 0, 0);
                    this.Width -= offsetX;
                    this.Height += offsetY;
                    break;
                // Mirror of Left_Bottom: right-edge rules for the width and top-edge rules for the
                // height. Only Margin.Top moves.
                case MoveType.Right_Top:
                    if ((this.Margin.Left + this.Width + offsetX) > parent.ActualWidth - 1)
                    {
                        offsetX = parent.ActualWidth - 1 - this.Margin.Left - this.Width;
                    }
                    else if ((this.Width + offsetX) < LeastWidth)
                    {
                        offsetX = LeastWidth - this.Width;
                    }
                    else if ((this.Width + offsetX) <= (LeastWidth * 2))
                    {
                        offsetX = 0;
                    }

                    if ((this.Margin.Top + offsetY) < 0)
                    {
                        offsetY = -this.Margin.Top;
                    }
                    else if (offsetY > (this.Height - LeastWidth))
                    {
                        offsetY = this.Height - LeastWidth;
                    }
                    else if ((this.Height - offsetY) <= (LeastWidth * 2))
                    {
                        offsetY = 0;
                    }

                    this.Margin = new Thickness(this.Margin.Left, this.Margin.Top + offsetY, 0, 0);
                    this.Height -= offsetY;
                    this.Width += offsetX;
                    break;
                // Both far edges move, so the Margin is untouched. Example: Width 6 and offsetX -5
                // give 1 < 2, so offsetX becomes -4 and the width ends at 2. offsetX -3 gives 3 ≤
                // 4 and is ignored.
                case MoveType.Right_Bottom:
                    if ((this.Margin.Left + this.Width + offsetX) > parent.ActualWidth - 1)
                    {
                        offsetX = parent.ActualWidth - 1 - this.Margin.Left - this.Width;
                    }
                    else if ((this.Width + offsetX) < LeastWidth)
                    {
                        offsetX = LeastWidth - this.Width;
                    }
                    else if ((this.Width + offsetX) <= (LeastWidth * 2))
                    {
                        offsetX = 0;
                    }

                    if ((this.Margin.Top + this.Height + offsetY) > parent.ActualHeight - 1)
                    {
                        offsetY = parent.ActualHeight - 1 - this.Margin.Top - this.Height;
                    }
                    else if ((this.Height + offsetY) < LeastWidth)
                    {
                        offsetY = LeastWidth - this.Height;
                    }
                    else if ((this.Height + offsetY) <= (LeastWidth * 2))
                    {
                        offsetY = 0;
                    }

                    this.Width += offsetX;
                    this.Height += offsetY;
                    break;
                default:
                    break;
            }
        }

        private void Layout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handles are tested before the body, so a press on a corner resizes instead of
            // moving. Hidden handles are not hit-tested, so on an unselected box only WholeMove
            // can be chosen.
            if (Left_Top.IsMouseOver)
            {
                _CurrMoveType = MoveType.Left_Top;
            }
            else if (Left_Bottom.IsMouseOver)
            {
                _CurrMoveType = MoveType.Left_Bottom;
            }
            else if (Right_Top.IsMouseOver)
            {
                _CurrMoveType = MoveType.Right_Top;
            }
            else if (Right_Bottom.IsMouseOver)
            {
                _CurrMoveType = MoveType.Right_Bottom;
            }
            else if (this.IsMouseOver)
            {
                _CurrMoveType = MoveType.WholeMove;
            }
        }

        private void Layout_MouseMove(object sender, MouseEventArgs e)
        {
            // The cursor only updates while the box is selected. Diagonal cursors match each
            // corner's resize direction, and every other point gets the hand.
            if (Selected)
            {
                if (Left_Top.IsMouseOver)
                {
                    this.Cursor = Cursors.SizeNWSE;
                }
                else if (Left_Bottom.IsMouseOver)
                {
                    this.Cursor = Cursors.SizeNESW;
                }
                else if (Right_Top.IsMouseOver)
                {
                    this.Cursor = Cursors.SizeNESW;
                }
                else if (Right_Bottom.IsMouseOver)
                {
                    this.Cursor = Cursors.SizeNWSE;
                }
                else if (!Editable && this.IsMouseOver)
                {
                    this.Cursor = Cursors.Hand;
                }
                else
                {
                    this.Cursor = Cursors.Hand;
                }
            }
        }
    }
}
