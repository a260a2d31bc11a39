/*
 * A report element that shows a caption or page number and can be selected, dragged and resized
 * inside a parent Grid, or filled with a picture chosen from a file dialog. A left mouse-down
 * records in _CurrMoveType whether a corner handle or the body was pressed. The parent then passes
 * mouse deltas to MovePosition, which clamps them to the parent's bounds and a minimum size before
 * updating Margin, Width and Height. Position lives only in Margin.Left and Margin.Top, with right
 * and bottom margins always zero. Selected shows the four corner handles and raises the ZIndex,
 * and Editable hides or shows TextControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace GuideWpfReportLibrary
{
    /// <summary>
    /// ReportImage.xaml 的交互逻辑
    /// </summary>
    public partial class ReportImage : UserControl, baseControl
    {
        public ReportImage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 设置标题
        /// </summary>
        public void SetText(string path)
        {
            // SetResourceReference makes a dynamic binding, so the text follows later changes to
            // whatever resource dictionary entry is stored under the key in path.
            this.Txt.SetResourceReference(TextBlock.TextProperty, path);
        }

        /// <summary>
        /// 设置打印页数
        /// </summary>
        public void SetPage()
        {
            // Uses a fixed resource key for the default page caption, plus a fixed size and
            // colour, instead of a caller-supplied key.
            this.Txt.SetResourceReference(TextBlock.TextProperty, "GuideWpfReportLibrary_ReportControl_Page_DefaultText");
            this.Txt.FontSize=10.667;
            Txt.Foreground = new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// 设置页码大小
        /// </summary>
        public void SetPageIndex(string text)
        {
            // Shows PageTxt with the literal text and collapses Txt, so the page number replaces
            // the caption rather than appearing beside it; SetPageDone reads this switch back.
            this.PageTxt.Text = text;
            this.PageTxt.FontSize = 10.667;
            PageTxt.Foreground=new SolidColorBrush(Colors.Black);
            this.PageTxt.Visibility = Visibility.Visible;
            Txt.Visibility = Visibility.Collapsed;
        }
        
        /// <summary>
        /// 是否可以进行页码设置
        /// </summary>
        public bool SetPageDone
        {
            get
            {
                // True whenever PageTxt is visible, which SetPageIndex makes it.
                if(this.PageTxt.Visibility==Visibility.Visible)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 获取页码
        /// </summary>
        public string GetPageIndex()
        {
            return this.PageTxt.Text;
        }

        /// <summary>
        /// 是否被选中且显示边框以及可拉伸的线条
        /// </summary>
        public bool Selected
        {
            get
            {
                // Only Left_Top is checked, because the setter always toggles all four handles
                // together.
                if(Left_Top.Visibility==Visibility.Visible)
                {
                    return true;
                }
                return false;
            }
            set
            {
                if(value)
                {
                    Left_Top.Visibility=Visibility.Visible;
                    Right_Top.Visibility = Visibility.Visible;
                    Left_Bottom.Visibility = Visibility.Visible;
                    Right_Bottom.Visibility = Visibility.Visible;
                    // ZIndex 1 draws the selected element above siblings at 0 in the same Panel,
                    // so its handles are not covered.
                    this.SetValue(Panel.ZIndexProperty, 1);
                }
                else
                {
                    // Hidden, unlike Collapsed, keeps the handles' layout space reserved while
                    // they are invisible.
                    Left_Top.Visibility = Visibility.Hidden;
                    Right_Top.Visibility = Visibility.Hidden;
                    Left_Bottom.Visibility = Visibility.Hidden;
                    Right_Bottom.Visibility = Visibility.Hidden;
                    this.SetValue(Panel.ZIndexProperty, 0);
                }
            }
        }

        /// <summary>
        /// 是否具有可编辑性
        /// </summary>
        public bool Editable
        {
            get
            {
                // The logic is inverted: the control counts as editable when TextControl is not
                // visible, and setting true collapses it.
                if(this.TextControl.Visibility==Visibility.Visible)
                {
                    return false;
                }
                return true;
            }
            set
            {
                if(value)
                {
                    this.TextControl.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.TextControl.Visibility=Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Which part of the control a drag acts on; None means no mouse-down has chosen a mode
        /// yet.
        /// </summary>
        private enum MoveType { None, WholeMove, Left_Top, Left_Bottom, Right_Top, Right_Bottom }

        /// <summary>
        /// Written by Layout_MouseLeftButtonDown and read by MovePosition; nothing shown resets it,
        /// so it keeps the last chosen mode.
        /// </summary>
        private MoveType _CurrMoveType = MoveType.None;
        /// <summary>
        /// Minimum width and height in pixels; twice this value, 4, is the threshold below which a
        /// resize offset is dropped.
        /// </summary>
        private const int LeastWidth = 2;
        /// <summary>
        /// Pixel gap kept between the pop-up menu and the right and bottom edges of Layout.
        /// </summary>
        private const int MenuOffset = 5;

        //移动/拉伸
        public void MovePosition(Grid parent, double offsetX, double offsetY)
        {
            // The offsets are deltas since the previous call, and each branch rewrites them before
            // applying them. Without a recorded mode the call does nothing.
            if (_CurrMoveType != MoveType.None)
            {
                if (_CurrMoveType == MoveType.WholeMove)
                {
                    //不超出父元素
                    if (this.Margin.Left + Width + offsetX > parent.ActualWidth - 1)
                    {
                        // Example: parent 500 wide, Left 450, Width 40, offsetX 20: 450+40+20 =
                        // 510 > 499, so offsetX becomes 499-450-40 = 9 and the right edge stops at
                        // 499. Each axis is clamped on one side at most, because of the else-if.
                        offsetX = parent.ActualWidth - 1 - this.Margin.Left - Width;
                    }
                    else if (this.Margin.Left + offsetX < 0)
                    {
                        offsetX = -this.Margin.Left;
                    }

                    if (this.Margin.Top + Height + offsetY > parent.ActualHeight - 1)
                    {
                        offsetY = parent.ActualHeight - 1 - this.Margin.Top - Height;
                    }
                    else if (this.Margin.Top + offsetY < 0)
                    {
                        offsetY = -this.Margin.Top;
                    }

                    Margin = new Thickness(this.Margin.Left + offsetX, this.Margin.Top + offsetY, 0, 0);
                }
                else if (_CurrMoveType == MoveType.Left_Top)//左上拉
                {
                    // The left edge moves by offsetX, so a positive offset shrinks the width.
                    // Example: Width 10, offsetX 9 exceeds 8 and is cut to 8, leaving Width 2.
                    // With offsetX 7, 10-7 = 3 ≤ 4, so the offset is dropped and nothing changes.
                    if (this.Margin.Left + offsetX < 0)
                    {
                        offsetX = -this.Margin.Left;
                    }
                    else if (offsetX > Width - LeastWidth)//最小
                    {
                        offsetX = Width - LeastWidth;
                    }
                    else if (Width - offsetX <= LeastWidth * 2)//偏移量满足一定条件，就设为0，这样效果显得圆滑
                    {
                        offsetX = 0;
                    }

                    if (this.Margin.Top + offsetY < 0)
                    {
                        offsetY = -this.Margin.Top;
                    }
                    else if (offsetY > Height - LeastWidth)
                    {
                        offsetY = Height - LeastWidth;
                    }
                    else if (Height - offsetY <= LeastWidth * 2)
                    {
                        offsetY = 0;
                    }

                    //特别注意 MarginLeft与Width的关联（左上放大或拉小的时候，宽与MarginLeft成反比）,第二次如此之列
                    Margin = new Thickness(this.Margin.Left + offsetX, this.Margin.Top + offsetY, 0, 0);
                    // Width shrinks by exactly the amount the left margin grew, so the right edge
                    // (Margin.Left+Width) stays fixed. For example Left 100, Width 50, offsetX 10
                    // gives Left 110, Width 40, and the right edge stays at 150.
                    Width -= offsetX;
                    Height -= offsetY;
                }
                else if (_CurrMoveType == MoveType.Left_Bottom)//左下拉
                {
                    // The horizontal rules match Left_Top, because the left edge moves. The
                    // vertical rules move the bottom edge, so Margin.Top is not changed.
                    if (this.Margin.Left + offsetX < 0)
                    {
                        offsetX = -this.Margin.Left;
                    }
                    else if (offsetX > Width - LeastWidth)//最小
                    {
                        offsetX = Width - LeastWidth;
                    }
                    else if (Width - offsetX <= LeastWidth * 2)//偏移量满足一定条件，就设为0，这样效果显得圆滑
                    {
                        offsetX = 0;
                    }


                    // Example: Height 10, offsetY -9 gives 1 < 2, so offsetY becomes -8 and Height
                    // ends at 2. Growing downward stops one pixel inside the parent's bottom.
                    if (this.Margin.Top + Height + offsetY > parent.ActualHeight - 1)
                    {
                        offsetY = parent.ActualHeight - 1 - this.Margin.Top - Height;
                    }
                    else if (Height + offsetY < LeastWidth)
                    {
                        offsetY = LeastWidth - Height;
                    }
                    else if (Height + offsetY <= LeastWidth * 2)
                    {
                        offsetY = 0;
                    }

                    // Only the left margin changes, because the top edge stays where it is when
                    // dragging the bottom-left corner.
                    Margin = new Thickness(this.Margin.Left + offsetX, this.Margin.Top, 0, 0);
                    Width -= offsetX;
                    Height += offsetY;
                }
                else if (_CurrMoveType == MoveType.Right_Top)//右上拉
                {
                    // The right edge grows with offsetX, so width is adjusted directly. The top
                    // edge follows the same rules as Left_Top.
                    if (this.Margin.Left + Width + offsetX > parent.ActualWidth - 1)
                    {
                        offsetX = parent.ActualWidth - 1 - this.Margin.Left - Width;
                    }
                    else if (Width + offsetX < LeastWidth)
                    {
                        offsetX = LeastWidth - Width;
                    }
                    else if (Width + offsetX <= LeastWidth * 2)
                    {
                        offsetX = 0;
                    }

                    
                    if (this.Margin.Top + offsetY < 0)
                    {
                        offsetY = -this.Margin.Top;
                    }
                    else if (offsetY > Height - LeastWidth)
                    {
                        offsetY = Height - LeastWidth;
                    }
                    else if (Height - offsetY <= LeastWidth * 2)
                    {
                        offsetY = 0;
                    }

                    // The right edge moves through Width alone, so only the top margin shifts
                    // here.
                    Margin = new Thickness(this.Margin.Left, this.Margin.Top + offsetY, 0, 0);
                    Height -= offsetY;
                    Width += offsetX;
                }
                else if (_CurrMoveType == MoveType.Right_Bottom)
                {
                    // Both moving edges are the right and bottom ones, so neither margin changes
                    // and only Width and Height are adjusted.
                    if (this.Margin.Left + Width + offsetX > parent.ActualWidth - 1)
                    {
                        offsetX = parent.ActualWidth - 1 - this.Margin.Left - Width;
                    }
                    else if (Width + offsetX < LeastWidth)
                    {
                        offsetX = LeastWidth - Width;
                    }
                    else if (Width + offsetX <= LeastWidth * 2)
                    {
                        offsetX = 0;
                    }


                    if (this.Margin.Top + Height + offsetY > parent.ActualHeight - 1)
                    {
                        offsetY = parent.ActualHeight - 1 - this.Margin.Top - Height;
                    }
                    else if (Height + offsetY < LeastWidth)
                    {
                        offsetY = LeastWidth - Height;
                    }
                    else if (Height + offsetY <= LeastWidth * 2)
                    {
                        offsetY = 0;
                    }

                    Width += offsetX;
                    Height += offsetY;
                }
            }
        }

        //边框拉伸
        private void Layout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handles are tested before the control itself, because IsMouseOver is also true for
            // an ancestor while the mouse is over a child handle. If nothing matches, the previous
            // mode stays.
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

        //设置光标样式
        private void Layout_MouseMove(object sender, MouseEventArgs e)
        {
            // The cursor changes only while selected; otherwise it keeps whatever was last set.
            if (Selected)
            {
                if (Left_Top.IsMouseOver)
                {
                    // Diagonal resize cursors match each corner: NWSE for top-left and
                    // bottom-right, NESW for the other two.
                    Cursor = System.Windows.Input.Cursors.SizeNWSE;
                }
                else if (Left_Bottom.IsMouseOver)
                {
                    Cursor = System.Windows.Input.Cursors.SizeNESW;
                }
                else if (Right_Top.IsMouseOver)
                {
                    Cursor = System.Windows.Input.Cursors.SizeNESW;
                }
                else if (Right_Bottom.IsMouseOver)
                {
                    Cursor = System.Windows.Input.Cursors.SizeNWSE;
                }
                else if (Editable == false && IsMouseOver)
                {
                    // The body shows a hand cursor whether or not the control is editable.
                    Cursor = System.Windows.Input.Cursors.Hand;
                }
                else
                {
                    Cursor = System.Windows.Input.Cursors.Hand;
                }
            }
        }

        //弹出图片管理菜单
        public void SetMenu(bool visible)
        {
            if (visible)
            {
                // The menu is positioned at the mouse point relative to Layout, then pushed left
                // or up if it would pass the edge.
                Point point = Mouse.GetPosition(this.Layout);
                //不超出父容器
                if (point.X + MenuOffset + Menu.Width > this.Layout.ActualWidth)
                {
                    // Example: Layout 200 wide, Menu 60, mouse X 180: 180+5+60 = 245 > 200, so X
                    // becomes 135 and the menu's right edge sits 5 pixels inside. No clamp is
                    // applied on the left or top.
                    point.X = this.Layout.ActualWidth - MenuOffset - Menu.Width;
                }
                if (point.Y + MenuOffset + Menu.Height > this.Layout.ActualHeight)
                {
                    point.Y = this.Layout.ActualHeight - MenuOffset - Menu.Height;
                }
                Menu.Margin = new Thickness(point.X, point.Y, 0, 0);
                Menu.Visibility = Visibility.Visible;
            }
            else
            {
                Menu.Visibility = Visibility.Hidden;
            }
        }

        //插图
        private void Menu_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            #region WPF控件与WindowForm控件的合作 1
            // A Windows Forms OpenFileDialog is used from WPF, so the project depends on
            // System.Windows.Forms.
            System.Windows.Forms.OpenFileDialog openFile = new System.Windows.Forms.OpenFileDialog();
            // The filter text comes from the third merged dictionary of the application resources,
            // so it depends on the order in which those dictionaries are merged.
            openFile.Filter = Application.Current.Resources.MergedDictionaries[2]["GuideWpfReportLibrary_ReportImage_ImageopenFile_Filter"].ToString();
            if (openFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen file becomes the control's background brush. Setting Editable to true
                // then collapses TextControl.
                this.Background = new ImageBrush(new BitmapImage(new Uri(openFile.FileName, UriKind.Absolute)));
                this.Editable = true;
            }
            #endregion

            // The menu is hidden whether or not a file was chosen. Marking the event handled stops
            // handlers higher up the tree from also processing the click.
            Menu.Visibility = Visibility.Hidden;
            e.Handled=true;
        }
    }
}
