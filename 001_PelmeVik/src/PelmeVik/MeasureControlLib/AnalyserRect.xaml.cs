/*
 * Marks a rectangular area on a parent Grid as a WPF control. AddAnalyser turns two corner points
 * into a rectangle, sizes and places the control over it through Margin, Width and Height, and
 * adds it to the grid. When the control loads, eight hidden handles are added around its edge, and
 * selecting the control shows them and raises it in Z order. A left press picks an edge, corner or
 * whole-body drag mode, MovePosition then applies clamped offsets and recomputes the rectangle,
 * and EndMoveAnalyser ends the drag, rebuilds the list of integer pixels inside the rectangle and
 * reports any position change. AddAnalyser must run before any method that reads the rectangle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;

namespace PelmeVik.MeasureControlLib
{
    /// <summary>
    /// AnalyserRect.xaml 的交互逻辑
    /// </summary>
    public partial class AnalyserRect : UserControl, baseAnalyser
    {

        #region baseAnalyser接口事件
        /// <summary>
        /// Raised when the "Loaded" storyboard resource completes, through Loaded_Completed.
        /// </summary>
        public event EventHandler OnAnalyserLoaded;
        /// <summary>
        /// Raised only from EndMoveAnalyser, and only when a MovePosition call since the last end
        /// actually moved or resized the rectangle.
        /// </summary>
        public event EventHandler OnAnalyserPositionChanged;
        public event EventHandler OnInnerOperationStatusChanged;
        #endregion

        #region 私有属性
        /// <summary>
        /// Also feeds the minimum-size limit in MovePosition: an edge drag is refused once the size
        /// would reach 2 * (StrokeThickness + rectangle.Margin.Left + extra).
        /// </summary>
        private const int extra = 3;               //热点大小

        /// <summary>
        /// Drives handle visibility, Z order and the resize cursors in Layout_MouseMove.
        /// </summary>
        private bool _Selected = false;            //选中状态
        /// <summary>
        /// Opaque payload that SetData stores and GetData returns unchanged.
        /// </summary>
        private object _Data = null;               //分析仪中包含的结果

        /// <summary>
        /// Rebuilt only in EndMoveAnalyser, so during a drag GetAnalyserPixels still returns the
        /// points from before the drag.
        /// </summary>
        private List<Point> _InnerPointList = new List<Point>();            //内部点列
        /// <summary>
        /// Null until AddAnalyser runs. It is kept in the same coordinates as the points passed to
        /// AddAnalyser, inset from the control's Margin box by the stroke offset.
        /// </summary>
        private RectangleGeometry displayRect = null;     //显示区域
        /// <summary>
        /// Set by a left press on a handle or the body, read by MovePosition, and reset to None by
        /// EndMoveAnalyser.
        /// </summary>
        private MoveType _CurrMoveType = MoveType.None;     //当前的移动类型
        #endregion

        internal AnalyserRect()
        {
            // The named parts Layout, rectangle and WholeMove come from the XAML loaded here and
            // are used by the sizing and hit-test code.
            InitializeComponent();

            ((Storyboard)Resources["Loaded"]).Completed += new EventHandler(Loaded_Completed);
        }

        void Loaded_Completed(object sender, EventArgs e)
        {
            // The null check is needed because the event may have no subscribers, and invoking a
            // null delegate would throw.
            if (OnAnalyserLoaded != null)
            {
                OnAnalyserLoaded(this, null);
            }
        }

        /// <summary>
        /// Creates the eight resize handles, one for each corner and one for each edge midpoint,
        /// using alignment to pin them in Layout. Each handle is registered by name so that the
        /// mouse handlers can find it with FindName. All of them start hidden, and SetSelected
        /// shows them.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            MovePointControl mp;

            mp = new MovePointControl();
            mp.Name = "Left_Top";
            RegisterName(mp.Name, mp);
            mp.HorizontalAlignment = HorizontalAlignment.Left;
            mp.VerticalAlignment = VerticalAlignment.Top;
            mp.Visibility = Visibility.Hidden;
            Layout.Children.Add(mp);

            mp = new MovePointControl();
            mp.Name = "Left_Bottom";
            RegisterName(mp.Name, mp);
            mp.HorizontalAlignment = HorizontalAlignment.Left;
            mp.VerticalAlignment = VerticalAlignment.Bottom;
            mp.Visibility = Visibility.Hidden;
            Layout.Children.Add(mp);

            mp = new MovePointControl();
            mp.Name = "Right_Top";
            RegisterName(mp.Name, mp);
            mp.HorizontalAlignment = HorizontalAlignment.Right;
            mp.VerticalAlignment = VerticalAlignment.Top;
            mp.Visibility = Visibility.Hidden;
            Layout.Children.Add(mp);

            mp = new MovePointControl();
            mp.Name = "Right_Bottom";
            RegisterName(mp.Name, mp);
            mp.HorizontalAlignment = HorizontalAlignment.Right;
            mp.VerticalAlignment = VerticalAlignment.Bottom;
            mp.Visibility = Visibility.Hidden;
            Layout.Children.Add(mp);

            mp = new MovePointControl();
            mp.Name = "Left";
            RegisterName(mp.Name, mp);
            mp.HorizontalAlignment = HorizontalAlignment.Left;
            mp.VerticalAlignment = VerticalAlignment.Center;
            mp.Visibility = Visibility.Hidden;
            Layout.Children.Add(mp);

            mp = new MovePointControl();
            mp.Name = "Right";
            RegisterName(mp.Name, mp);
            mp.HorizontalAlignment = HorizontalAlignment.Right;
            mp.VerticalAlignment = VerticalAlignment.Center;
            mp.Visibility = Visibility.Hidden;
            Layout.Children.Add(mp);

            mp = new MovePointControl();
            mp.Name = "Top";
            RegisterName(mp.Name, mp);
            mp.HorizontalAlignment = HorizontalAlignment.Center;
            mp.VerticalAlignment = VerticalAlignment.Top;
            mp.Visibility = Visibility.Hidden;
            Layout.Children.Add(mp);

            mp = new MovePointControl();
            mp.Name = "Bottom";
            RegisterName(mp.Name, mp);
            mp.HorizontalAlignment = HorizontalAlignment.Center;
            mp.VerticalAlignment = VerticalAlignment.Bottom;
            mp.Visibility = Visibility.Hidden;
            Layout.Children.Add(mp);
        }

        #region baseAnalyser 接口实现
        /// <summary>
        /// 指示控件是否处于外部可访问状态，如果为False那么无法响应内部操作和外部操作
        /// </summary>
        public bool IsInnerOperationOn
        {
            get
            {
                // Always false for this control.
                return false;
            }
        }

        /// <summary>
        /// 设置分析仪的选中状态
        /// </summary>
        /// <param name="selected">是否选中</param>
        public void SetSelected(bool selected)
        {
            // Nothing happens when the state is unchanged, so repeated calls do not touch Z order
            // or visibility.
            if (_Selected != selected)
            {
                _Selected = selected;

                if (_Selected)
                {
                    // A Z index of 10 draws the selected analyser above siblings left at 0 in the
                    // same panel.
                    SetValue(Panel.ZIndexProperty, 10);
                    for (int i = 0; i < Layout.Children.Count; i++)
                    {
                        // Child 0 of Layout keeps its visibility. Only the later children are
                        // shown, which include the handles appended in UserControl_Loaded.
                        if (i != 0)
                        {
                            Layout.Children[i].Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    SetValue(Panel.ZIndexProperty, 0);
                    for (int i = 0; i < Layout.Children.Count; i++)
                    {
                        if (i != 0)
                        {
                            Layout.Children[i].Visibility = Visibility.Hidden;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取控件的选中状态
        /// </summary>
        /// <returns>选中状态</returns>
        public bool GetSelected()
        {
            return _Selected;
        }

        /// <summary>
        /// 设置分析仪的数据
        /// </summary>
        /// <param name="data">数据</param>
        public void SetData(object data)
        {
            _Data = data;
        }

        /// <summary>
        /// 获取分析仪的数据 
        /// </summary>
        /// <returns>存放的数据</returns>
        public object GetData()
        {
            return _Data;
        }

        /// <summary>
        /// 鼠标是否在分析仪上
        /// </summary>
        public bool IsMouseOnControl
        {
            get
            {
                // This is WPF's IsMouseOver, so it covers the whole control box, including the
                // stroke margin around displayRect.
                return IsMouseOver;
            }
        }

        /// <summary>
        /// 添加分析仪
        /// </summary>
        /// <param name="pointList">添加的点列</param>
        public void AddAnalyser(Grid parent, List<Point> pointList)
        {
            // Normalises the two corners so that the rectangle starts at the smaller X and Y and
            // has non-negative size. For example, (50,80) and (10,20) take this branch and the
            // next one, giving Rect(10,20,40,60). Only the first two points are read.
            if (pointList[0].X > pointList[1].X)
            {
                if (pointList[0].Y > pointList[1].Y)
                {
                    displayRect = new RectangleGeometry(new Rect(pointList[1].X, pointList[1].Y,
                                                    pointList[0].X - pointList[1].X, pointList[0].Y - pointList[1].Y));
                }
                else
                {
                    displayRect = new RectangleGeometry(new Rect(pointList[1].X, pointList[0].Y,
                                                    pointList[0].X - pointList[1].X, pointList[1].Y - pointList[0].Y));
                }
            }
            else
            {
                if (pointList[0].Y > pointList[1].Y)
                {
                    displayRect = new RectangleGeometry(new Rect(pointList[0].X, pointList[1].Y,
                                                    pointList[1].X - pointList[0].X, pointList[0].Y - pointList[1].Y));
                }
                else
                {
                    displayRect = new RectangleGeometry(new Rect(pointList[0].X, pointList[0].Y,
                                                    pointList[1].X - pointList[0].X, pointList[1].Y - pointList[0].Y));
                }
            }

            // Builds the pixel list for the new rectangle. PositionChanged is still false at this
            // point, so no position event fires.
            EndMoveAnalyser();

            // The control box is larger than displayRect by the rectangle's margin plus half its
            // stroke on each side. For example, a margin of 5 and a stroke of 2 give an offset of
            // 6, so a 40x60 rect at (10,20) becomes a 52x72 control with Margin (4,14).
            int offset = (int)(rectangle.Margin.Left + rectangle.StrokeThickness / 2);
            Width = displayRect.Rect.Width + 2 * offset;
            Height = displayRect.Rect.Height + 2 * offset;
            Margin = new Thickness(displayRect.Rect.Left - offset,
                                                    displayRect.Rect.Top - offset, 0, 0);

            parent.Children.Add(this);
        }

        /// <summary>
        /// 删除分析仪
        /// </summary>
        public void RemoveAnalyser(Grid parent)
        {
            parent.Children.Remove(this);
        }

        /// <summary>
        /// 按照传输的偏移量对分析仪进行操作
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        public void MovePosition(Grid parent, int offsetX, int offsetY)
        {
            // Does nothing unless a left press has chosen a drag mode that no EndMoveAnalyser has
            // cleared since. The offsets are clamped per mode before they are applied.
            if (_CurrMoveType != MoveType.None)
            {
                if (_CurrMoveType == MoveType.WholeMove)
                {
                    // Keeps the right edge at or before ActualWidth - 1. For example, with
                    // ActualWidth 640, Margin.Left 500, Width 130 and offsetX 20, the sum 650
                    // exceeds 639, so offsetX becomes 9.
                    if (Margin.Left + Width + offsetX > parent.ActualWidth - 1)
                    {
                        offsetX = (int)(parent.ActualWidth - 1 - Margin.Left - Width);
                    }
                    else if (Margin.Left + offsetX < 0)
                    {
                        // Moving left past 0 is cut to exactly reach 0.
                        offsetX = -(int)Margin.Left;
                    }

                    if (Margin.Top + Height + offsetY > parent.ActualHeight - 1)
                    {
                        offsetY = (int)(parent.ActualHeight - 1 - Margin.Top - Height);
                    }
                    else if (Margin.Top + offsetY < 0)
                    {
                        offsetY = -(int)Margin.Top;
                    }

                    Margin = new Thickness(Margin.Left + offsetX, Margin.Top + offsetY, 0, 0);
                }
                else if (_CurrMoveType == MoveType.Left)
                {
                    // The left edge moves while the right edge stays fixed, because Margin.Left
                    // rises by offsetX and Width falls by the same amount. For example, Margin 100
                    // and Width 80 with offsetX 10 become 110 and 70, so the right edge stays at
                    // 180.
                    if (Margin.Left + offsetX < 0)
                    {
                        offsetX = -(int)Margin.Left;
                    }
                    else if (Width - offsetX <= 2 * (rectangle.StrokeThickness + rectangle.Margin.Left + extra))
                    {
                        offsetX = 0;
                    }

                    Margin = new Thickness(Margin.Left + offsetX, Margin.Top, 0, 0);
                    Width = Width - offsetX;
                }
                else if (_CurrMoveType == MoveType.Top)
                {
                    // Same rule as the left edge, applied to Margin.Top and Height.
                    if (Margin.Top + offsetY < 0)
                    {
                        offsetY = -(int)Margin.Top;
                    }
                    else if (Height - offsetY <= 2 * (rectangle.StrokeThickness + rectangle.Margin.Left + extra))
                    {
                        offsetY = 0;
                    }

                    Margin = new Thickness(Margin.Left, Margin.Top + offsetY, 0, 0);
                    Height = Height - offsetY;
                }
                else if (_CurrMoveType == MoveType.Right)
                {
                    // The right edge only changes Width, so Margin stays. It is limited by the
                    // parent's right bound and by the minimum size.
                    if (Margin.Left + Width + offsetX > parent.ActualWidth - 1)
                    {
                        offsetX = (int)(parent.ActualWidth - 1 - Margin.Left - Width);
                    }
                    else if (Width + offsetX <= 2 * (rectangle.StrokeThickness + rectangle.Margin.Left + extra))
                    {
                        offsetX = 0;
                    }

                    Width = Width + offsetX;
                }
                else if (_CurrMoveType == MoveType.Bottom)
                {
                    // The bottom edge only changes Height, limited by ActualHeight - 1 and by the
                    // minimum size.
                    if (Margin.Top + Height + offsetY > parent.ActualHeight - 1)
                    {
                        offsetY = (int)(parent.ActualHeight - 1 - Margin.Top - Height);
                    }
                    else if (Height + offsetY <= 2 * (rectangle.StrokeThickness + rectangle.Margin.Left + extra))
                    {
                        offsetY = 0;
                    }

                    Height = Height + offsetY;
                }
                else if (_CurrMoveType == MoveType.Left_Top)
                {
                    // A corner drag combines the two edge rules, one per axis. Each axis is
                    // clamped on its own, so one axis can be refused while the other still moves.
                    if (Margin.Left + offsetX < 0)
                    {
                        offsetX = -(int)Margin.Left;
                    }
                    else if (Width - offsetX <= 2 * (rectangle.StrokeThickness + rectangle.Margin.Left + extra))
                    {
                        offsetX = 0;
                    }

                    if (Margin.Top + offsetY < 0)
                    {
                        offsetY = -(int)Margin.Top;
                    }
                    else if (Height - offsetY <= 2 * (rectangle.StrokeThickness + rectangle.Margin.Left + extra))
                    {
                        offsetY = 0;
                    }

                    Margin = new Thickness(Margin.Left + offsetX, Margin.Top + offsetY, 0, 0);
                    Width = Width - offsetX;
                    Height = Height - offsetY;
                }
                else if (_CurrMoveType == MoveType.Left_Bottom)
                {
                    // Left edge rule on X and bottom edge rule on Y, so only Margin.Left shifts.
                    if (Margin.Left + offsetX < 0)
                    {
                        offsetX = -(int)Margin.Left;
                    }
                    else if (Width - offsetX <= 2 * (rectangle.StrokeThickness + rectangle.Margin.Left + extra))
                    {
                        offsetX = 0;
                    }

                    if (Margin.Top + Height + offsetY > parent.ActualHeight - 1)
                    {
                        offsetY = (int)(parent.ActualHeight - 1 - Margin.Top - Height);
                    }
                    else if (Height + offsetY <= 2 * (rectangle.StrokeThickness + rectangle.Margin.Left + extra))
                    {
                        offsetY = 0;
                    }

                    Margin = new Thickness(Margin.Left + offsetX, Margin.Top, 0, 0);
                    Width = Width - offsetX;
                    Height = Height + offsetY;
                }
                else if (_CurrMoveType == MoveType.Right_Top)
                {
                    // Right edge rule on X and top edge rule on Y, so only Margin.Top shifts.
                    if (Margin.Left + Width + offsetX > parent.ActualWidth - 1)
                    {
                        offsetX = (int)(parent.ActualWidth - 1 - Margin.Left - Width);
                    }
                    else if (Width + offsetX <= 2 * (rectangle.StrokeThickness + rectangle.Margin.Left + extra))
                    {
                        offsetX = 0;
                    }

                    if (Margin.Top + offsetY < 0)
                    {
                        offsetY = -(int)Margin.Top;
                    }
                    else if (Height - offsetY <= 2 * (rectangle.StrokeThickness + rectangle.Margin.Left + extra))
                    {
                        offsetY = 0;
                    }

                    Margin = new Thickness(Margin.Left, Margin.Top + offsetY, 0, 0);
                    Height = Height - offsetY;
                    Width = Width + offsetX;
                }
                else if (_CurrMoveType == MoveType.Right_Bottom)
                {
                    // Right and bottom edges only grow or shrink Width and Height, so Margin is
                    // untouched.
                    if (Margin.Left + Width + offsetX > parent.ActualWidth - 1)
                    {
                        offsetX = (int)(parent.ActualWidth - 1 - Margin.Left - Width);
                    }
                    else if (Width + offsetX <= 2 * (rectangle.StrokeThickness + rectangle.Margin.Left + extra))
                    {
                        offsetX = 0;
                    }

                    if (Margin.Top + Height + offsetY > parent.ActualHeight - 1)
                    {
                        offsetY = (int)(parent.ActualHeight - 1 - Margin.Top - Height);
                    }
                    else if (Height + offsetY <= 2 * (rectangle.StrokeThickness + rectangle.Margin.Left + extra))
                    {
                        offsetY = 0;
                    }

                    Width = Width + offsetX;
                    Height = Height + offsetY;
                }

                // Reverses the AddAnalyser sizing to bring displayRect back into step with the new
                // Margin and size. For example, Margin (4,14) with size 52x72 and an offset of 6
                // gives Rect(10,20,40,60).
                int offset = (int)(rectangle.Margin.Left + rectangle.StrokeThickness / 2);

                double x = Margin.Left + offset;
                double y = Margin.Top + offset;
                double width = Width - 2 * offset;
                double height = Height - 2 * offset;
                displayRect.Rect = new Rect(x, y, width, height);

                // Compares the clamped offsets, so a drag that was fully clamped away does not
                // mark a change. Once set, the flag stays true until EndMoveAnalyser consumes it.
                if (offsetX != 0 || offsetY != 0)
                {
                    PositionChanged = true;
                }
            }
        }

        /// <summary>
        /// 指示一个点是否在控件上
        /// </summary>
        /// <param name="point">相对于控件的坐标</param>
        /// <returns>是否在分析仪上</returns>
        public bool IsPositionOnControl(Point point)
        {
            // Both bounds are inclusive, and the point must be in displayRect's coordinates,
            // meaning the same space as the points given to AddAnalyser.
            if (displayRect.Rect.Left <= point.X && displayRect.Rect.Right >= point.X &&
                displayRect.Rect.Top <= point.Y && displayRect.Rect.Bottom >= point.Y)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// 获取分析仪包含的点坐标
        /// </summary>
        /// <returns>点坐标列表</returns>
        public Point[] GetAnalyserPixels()
        {
            // Returns a snapshot array, so changes to the list after the call do not affect it.
            return _InnerPointList.ToArray();
        }

        /// <summary>
        /// 位置是否改变了
        /// </summary>
        public bool PositionChanged
        { get; set; }

        /// <summary>
        /// 结束拖结操作，生成内部点列
        /// </summary>
        public void EndMoveAnalyser()
        {
            // The drag has ended, so later MovePosition calls move nothing until the next press.
            _CurrMoveType = MoveType.None;
            // Bounds are truncated to int and both ends are included. For example, a rect from
            // (10,20) to (13,22) gives 4 columns by 3 rows, so 12 points.
            _InnerPointList.Clear();

            int left = (int)displayRect.Rect.Left;
            int right = (int)displayRect.Rect.Right;
            int top = (int)displayRect.Rect.Top;
            int bottom = (int)displayRect.Rect.Bottom;

            for (int y = top; y <= bottom; y++)
            {
                for (int x = left; x <= right; x++)
                {
                    _InnerPointList.Add(new Point(x, y));
                }
            }

            // Reached only if the truncated bounds leave no row or column. In that case the single
            // centre point stands in, so the list is never empty.
            if (_InnerPointList.Count == 0)
            {
                _InnerPointList.Add(new Point((left + right) / 2, (top + bottom) / 2));
            }

            // The change event fires once for each drag that moved, and the flag is cleared first
            // so the next drag starts from false.
            if (PositionChanged)
            {
                PositionChanged = false;

                if (OnAnalyserPositionChanged != null)
                {
                    OnAnalyserPositionChanged(this, null);
                }
            }
        }

        /// <summary>
        /// 获取分析仪的显示状态
        /// </summary>
        /// <returns></returns>
        public List<Point> GetAnalyserPosition()
        {
            // Returns the top-left and bottom-right corners. This is the normalised form
            // AddAnalyser accepts, so passing it back rebuilds the same rectangle.
            return new List<Point>()
            {
                new Point(displayRect.Rect.Left, displayRect.Rect.Top),
                new Point(displayRect.Rect.Right, displayRect.Rect.Bottom)
            };
        }
        #endregion

        #region Event Handle
        private void Layout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The edge handles are checked first, then the corners, then the body, and the first
            // match wins. If nothing matches, the previous mode is kept. Hidden handles are not
            // hit-tested, so while unselected only WholeMove can match.
            if (((FrameworkElement)Layout.FindName("Left")).IsMouseOver)
            {
                _CurrMoveType = MoveType.Left;
            }
            else if (((FrameworkElement)Layout.FindName("Top")).IsMouseOver)
            {
                _CurrMoveType = MoveType.Top;
            }
            else if (((FrameworkElement)Layout.FindName("Right")).IsMouseOver)
            {
                _CurrMoveType = MoveType.Right;
            }
            else if (((FrameworkElement)Layout.FindName("Bottom")).IsMouseOver)
            {
                _CurrMoveType = MoveType.Bottom;
            }
            else if (((FrameworkElement)Layout.FindName("Left_Top")).IsMouseOver)
            {
                _CurrMoveType = MoveType.Left_Top;
            }
            else if (((FrameworkElement)Layout.FindName("Left_Bottom")).IsMouseOver)
            {
                _CurrMoveType = MoveType.Left_Bottom;
            }
            else if (((FrameworkElement)Layout.FindName("Right_Top")).IsMouseOver)
            {
                _CurrMoveType = MoveType.Right_Top;
            }
            else if (((FrameworkElement)Layout.FindName("Right_Bottom")).IsMouseOver)
            {
                _CurrMoveType = MoveType.Right_Bottom;
            }
            else if (WholeMove.IsMouseOver)
            {
                _CurrMoveType = MoveType.WholeMove;
            }
        }

        private void Layout_MouseMove(object sender, MouseEventArgs e)
        {
            if (_Selected)
            {
                // Shows resize cursors only while the analyser is selected, following the same
                // handle order as the press handler. Left_Top and Right_Bottom use the NW-SE
                // cursor, and the other two corners use NE-SW.
                if (((FrameworkElement)Layout.FindName("Left")).IsMouseOver)
                {
                    Cursor = Cursors.SizeWE;
                }
                else if (((FrameworkElement)Layout.FindName("Top")).IsMouseOver)
                {
                    Cursor = Cursors.SizeNS;
                }
                else if (((FrameworkElement)Layout.FindName("Right")).IsMouseOver)
                {
                    Cursor = Cursors.SizeWE;
                }
                else if (((FrameworkElement)Layout.FindName("Bottom")).IsMouseOver)
                {
                    Cursor = Cursors.SizeNS;
                }
                else if (((FrameworkElement)Layout.FindName("Left_Top")).IsMouseOver)
                {
                    Cursor = Cursors.SizeNWSE;
                }
                else if (((FrameworkElement)Layout.FindName("Left_Bottom")).IsMouseOver)
                {
                    Cursor = Cursors.SizeNESW;
                }
                else if (((FrameworkElement)Layout.FindName("Right_Top")).IsMouseOver)
                {
                    Cursor = Cursors.SizeNESW;
                }
                else if (((FrameworkElement)Layout.FindName("Right_Bottom")).IsMouseOver)
                {
                    Cursor = Cursors.SizeNWSE;
                }
                else
                {
                    // The body of a selected analyser, and any part of an unselected one, shows
                    // the hand cursor used for whole moves.
                    Cursor = Cursors.Hand;
                }
            }
            else
            {
                Cursor = Cursors.Hand;
            }
        }
        #endregion

        /// <summary>
        /// Drag modes chosen by Layout_MouseLeftButtonDown. Each one maps to one clamping branch in
        /// MovePosition, and None leaves MovePosition doing nothing.
        /// </summary>
        private enum MoveType
        {
            None,           //无
            WholeMove,      //整体移动
            Left,           //左边
            Top,            //上边
            Right,          //右边
            Bottom,         //下边
            Left_Top,       //左上
            Left_Bottom,    //左下
            Right_Top,      //右上
            Right_Bottom,   //右下
        }
    }
}
