/*
 * Implements an editable polygon region over a parent grid. It keeps the corner list, draws it
 * through polygon1 with one MovePointControl handle per corner, and turns the corners into a
 * sorted list of pixel positions that callers read back. A left press chooses a drag mode, either
 * the whole polygon or one corner. MovePosition then applies clamped offsets, and EndMoveAnalyser
 * ends the drag, rebuilds the pixel list and reports a position change. A double click enters
 * add-point mode, where left clicks append corners, and a right press on a handle deletes that
 * corner; both run an animation whose completion handler rebuilds the pixel list. The code pairs
 * corner i with Layout child i + 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace PelmeVik.MeasureControlLib
{
    public partial class AnalyserPolygon : UserControl, baseAnalyser
    {
        /// <summary>
        /// Raised from Loaded_Completed once the storyboard keyed Loaded finishes; the sender is
        /// the control.
        /// </summary>
        public event EventHandler OnAnalyserLoaded;
        /// <summary>
        /// Raised by EndMoveAnalyser, and then only if PositionChanged is set, which MovePosition
        /// does when a drag step actually moves something.
        /// </summary>
        public event EventHandler OnAnalyserPositionChanged;
        /// <summary>
        /// Raised after the add-point or delete-point animation has completed and both the corner
        /// list and the pixel list have been updated.
        /// </summary>
        public event EventHandler OnInnerOperationStatusChanged;

        /// <summary>
        /// Resets the click counter once its 200 ms interval elapses, which bounds how close two
        /// left presses must be to count as a double click.
        /// </summary>
        private DispatcherTimer _doubleClickTimer = new DispatcherTimer();
        private bool _Selected;
        private object _Data;
        /// <summary>
        /// Corner positions in drawing order; the polygon closes from the last corner back to the
        /// first. GetAnalyserPosition hands out this same list object.
        /// </summary>
        private List<Point> _pointList = new List<Point>();
        /// <summary>
        /// Pixel positions covered by the polygon, rebuilt by EndMoveAnalyser and sorted by Y then
        /// X; IsPositionOnControl and GetAnalyserPixels read it.
        /// </summary>
        private List<Point> _InnerPointList = new List<Point>();
        /// <summary>
        /// True while add-point mode is on. A double click sets it and only CancelNewPoint clears
        /// it, so adding a corner leaves the mode on and several corners can be added in a row.
        /// </summary>
        private bool _AddPointAction = false;
        /// <summary>
        /// Left presses counted since the double-click timer last fired; reaching 2 turns on
        /// add-point mode.
        /// </summary>
        private int _doubleClick = 0;
        private MoveType _CurrMoveType = MoveType.None;
        /// <summary>
        /// Index into _pointList of the corner dragged in PointMove mode, or -1 otherwise; its
        /// handle is Layout child _MovePointIndex + 1.
        /// </summary>
        private int _MovePointIndex = -1;
        /// <summary>
        /// Handle picked by the right-press hit test. DeletePoint animates it and
        /// LineDisappear_Completed later removes it, so it must stay unchanged between those two
        /// calls.
        /// </summary>
        private MovePointControl _DelMovePointControl;
        /// <summary>
        /// Set while the add or delete storyboard runs. Every mouse handler here returns early
        /// while it is true, and the completion handlers clear it.
        /// </summary>
        private bool _AnimationOn = false;

        /// <summary>
        /// Each storyboard is fetched from Resources by key and cast directly, so all three keys
        /// must exist among the control's resources before the Completed handlers can be attached.
        /// </summary>
        internal AnalyserPolygon()
        {
            InitializeComponent();
            // TimeSpan(days, hours, minutes, seconds, milliseconds), giving a 200 ms window.
            _doubleClickTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            _doubleClickTimer.Tick += new EventHandler(this._doubleClickTimer_Tick);
            ((Storyboard)this.Resources["AddPointAnimation"]).Completed += new EventHandler(AddPointAnimation_Completed);
            ((Storyboard)this.Resources["LineJoinDisappear"]).Completed += new EventHandler(LineDisappear_Completed);
            ((Storyboard)this.Resources["Loaded"]).Completed += new EventHandler(Loaded_Completed);
        }

        // 画面加载动画完成后，执行加载动画完成函数，通知主体
        private void Loaded_Completed(object sender, EventArgs e)
        {
            // 分析仪加载事件
            if (this.OnAnalyserLoaded != null)
            {
                // The event args passed are null rather than EventArgs.Empty, so handlers must not
                // dereference them.
                this.OnAnalyserLoaded(this, null);
            }
        }

        public void SetSelected(bool selected)
        {
            // Calling with the current state does nothing, so the z-order and handle changes run
            // only on a real change.
            if (_Selected != selected)
            {
                _Selected = selected;
                if (_Selected)
                {
                    // Raises the control above unselected siblings in the shared parent panel so
                    // that its handles are on top.
                    this.SetValue(System.Windows.Controls.Panel.ZIndexProperty, 10);
                    // A transparent brush takes mouse hits in WPF while a null fill does not, so
                    // the interior of a selected polygon responds to the mouse.
                    polygon1.Fill = new SolidColorBrush(Colors.Transparent);
                    for (int i = 0; i < Layout.Children.Count; i++)
                    {
                        if (Layout.Children[i] is MovePointControl)
                        {
                            // Handles are shown only while selected; other Layout children keep
                            // their visibility.
                            Layout.Children[i].Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    this.SetValue(System.Windows.Controls.Panel.ZIndexProperty, 0);
                    // A null fill makes the interior invisible to hit testing again.
                    polygon1.Fill = null;
                    for (int i = 0; i < Layout.Children.Count; i++)
                    {
                        if (Layout.Children[i] is MovePointControl)
                        {
                            Layout.Children[i].Visibility = Visibility.Hidden;
                        }
                    }
                }
            }
        }

        public bool GetSelected()
        {
            return _Selected;
        }

        /// <summary>
        /// The data object is opaque to this control; it is only stored and returned.
        /// </summary>
        public void SetData(object data)
        {
            _Data = data;
        }

        public object GetData()
        {
            return _Data;
        }

        public bool IsMouseOnControl
        {
            get
            {
                // IsMouseOver is also true while the pointer is over a child element such as a
                // handle.
                return this.IsMouseOver;
            }
        }

        /// <summary>
        /// Sets up a new analyser: copies the corners, builds the pixel list, sizes the control to
        /// the parent and adds one hidden handle per corner. Only then does it insert the control
        /// into the parent. The parent must already be laid out, since its ActualWidth and
        /// ActualHeight are read.
        /// </summary>
        public void AddAnalyser(Grid parent, List<Point> pointList)
        {
            // Corners are appended to whatever _pointList already holds. The caller's list itself
            // is not kept, so later edits to it do not move the polygon.
            for (int i = 0; i < pointList.Count; i++)
            {
                _pointList.Add(pointList[i]);
            }

            // EndMoveAnalyser needs at least one corner and also clears the move mode.
            // PositionChanged starts false, so no position event fires here.
            EndMoveAnalyser();

            this.Width = parent.ActualWidth;
            this.Height = parent.ActualHeight;
            this.Margin = new Thickness(0, 0, 0, 0);
            // From here on, MovePosition and the animation handlers keep polygon1.Points in step
            // with _pointList by hand.
            polygon1.Points = new PointCollection(_pointList);

            for (int i = 0; i < _pointList.Count; i++)
            {
                MovePointControl point = new MovePointControl();
                point.Visibility = Visibility.Hidden;
                // Margin sets the handle's top-left corner, so half its size is subtracted to
                // centre it. For example, a 10 by 10 handle on corner (50, 30) gets margin (45,
                // 25, 0, 0). DeletePoint and the completion handlers reverse this to recover the
                // corner.
                point.Margin = new Thickness(_pointList[i].X - point.Width / 2, _pointList[i].Y - point.Height / 2, 0, 0);
                // The handle for corner i lands at Layout child i + 1, the mapping that
                // MovePosition and the press handlers rely on.
                Layout.Children.Add(point);
            }

            parent.Children.Add(this);
        }

        public void RemoveAnalyser(Grid parent)
        {
            parent.Children.Remove(this);
        }

        /// <summary>
        /// Applies one drag step and does nothing when no move type is active. Offsets are clamped
        /// so every moved corner stays within [0, ActualWidth - 1] and [0, ActualHeight - 1].
        /// WholeMove shifts all corners by the same clamped amount, while PointMove clamps and
        /// shifts only the dragged corner. The pixel list is not rebuilt here.
        /// </summary>
        public void MovePosition(Grid parent, int offsetX, int offsetY)
        {
            if (_CurrMoveType != MoveType.None)
            {
                // 整体移动
                if (_CurrMoveType == MoveType.WholeMove)
                {
                    // 向左移动时，记录最小的偏移量
                    int xmax;
                    // xmax and ymax start at a sentinel that any real limit replaces; if one stays
                    // at its sentinel, no corner would cross that side and the offset is kept.
                    if (offsetX > 0)
                    {
                        xmax = int.MaxValue;
                    }
                    else
                    {
                        xmax = int.MinValue;
                    }

                    // 向上移动时，记录最小的偏移量
                    int ymax;
                    if (offsetY > 0)
                    {
                        ymax = int.MaxValue;
                    }
                    else
                    {
                        ymax = int.MinValue;
                    }

                    // 偏移量有可能发生变化，要避免超出边界
                    for (int i = 0; i < _pointList.Count; i++)
                    {
                        // 检查每个点的边界情况
                        if (offsetX > 0)
                        {
                            // For a rightward move, xmax keeps the smallest room left by any
                            // crossing corner. With width 100, corners at X 90 and 95 and offsetX
                            // 10, the limits are 99 - 95 = 4 and 9. xmax ends at 4, so the shape
                            // moves 4.
                            if (_pointList[i].X + offsetX > parent.ActualWidth - 1)
                            {
                                if (xmax > parent.ActualWidth - 1 - _pointList[i].X)
                                {
                                    xmax = (int)(parent.ActualWidth - 1 - _pointList[i].X);
                                }
                            }
                        }
                        // 向左移动的情况
                        else
                        {
                            // For a leftward move, xmax keeps the limit closest to zero. Corners
                            // at X 3 and 8 with offsetX -10 give -3 and -8; -3 wins, so the
                            // leftmost corner stops at 0. An offsetX of 0 also lands here but
                            // never changes xmax, so offsetX stays 0.
                            if (_pointList[i].X + offsetX < 0)
                            {
                                if (xmax < -_pointList[i].X)
                                {
                                    xmax = -(int)_pointList[i].X;
                                }
                            }
                        }

                        // 向下移动的情况
                        if (offsetY > 0)
                        {
                            // The vertical checks mirror the horizontal ones, with ActualHeight -
                            // 1 as the bottom limit.
                            if (_pointList[i].Y + offsetY > parent.ActualHeight - 1)
                            {
                                if (ymax > parent.ActualHeight - 1 - _pointList[i].Y)
                                {
                                    ymax = (int)(parent.ActualHeight - 1 - _pointList[i].Y);
                                }
                            }
                        }
                        // 向上移动的情况
                        else
                        {
                            if (_pointList[i].Y + offsetY < 0)
                            {
                                if (ymax < -_pointList[i].Y)
                                {
                                    ymax = -(int)_pointList[i].Y;
                                }
                            }
                        }
                    }
                    // 如果发生超出边界的情况则重新设置偏移量
                    if ((offsetX > 0 && xmax != int.MaxValue) || (offsetX < 0 && xmax != int.MinValue))
                    {
                        // The offset is replaced only when some corner would have crossed that
                        // side.
                        offsetX = xmax;
                    }
                    if ((offsetY > 0 && ymax != int.MaxValue) || (offsetY < 0 && ymax != int.MinValue))
                    {
                        offsetY = ymax;
                    }

                    // A step clamped to zero on both axes changes nothing and does not set
                    // PositionChanged.
                    if (offsetX != 0 || offsetY != 0)
                    {
                        for (int i = 0; i < _pointList.Count; i++)
                        {
                            _pointList[i] = new Point(_pointList[i].X + offsetX, _pointList[i].Y + offsetY);
                        }
                        // A new PointCollection replaces the drawn points in one assignment.
                        polygon1.Points = new PointCollection(_pointList);
                        for (int i = 0; i < Layout.Children.Count; i++)
                        {
                            if (Layout.Children[i] is MovePointControl)
                            {
                                MovePointControl point = (Layout.Children[i] as MovePointControl);
                                // Handles shift by the same clamped offset as the corners, so they
                                // stay centred on them.
                                point.Margin = new Thickness(point.Margin.Left + offsetX, point.Margin.Top + offsetY, 0, 0);
                            }
                        }
                        // EndMoveAnalyser reports this flag and then clears it.
                        PositionChanged = true;
                    }
                }
                // 改变图形
                else if (_CurrMoveType == MoveType.PointMove)
                {
                    // 判断当前移动点移动过程中是否会超出边界范围
                    if (_pointList[_MovePointIndex].X + offsetX > parent.ActualWidth - 1)
                    {
                        // 超出范围则纠正偏移量，以避免点不再界内
                        offsetX = (int)(parent.ActualWidth - 1 - _pointList[_MovePointIndex].X);
                    }
                    else if (_pointList[_MovePointIndex].X + offsetX < 0)
                    {
                        // Each axis is clamped on its own. A corner at X 3 given offsetX -7 gets
                        // -3 instead, which leaves it at 0.
                        offsetX = -(int)_pointList[_MovePointIndex].X;
                    }
                    if (_pointList[_MovePointIndex].Y + offsetY > parent.ActualHeight - 1)
                    {
                        offsetY = (int)(parent.ActualHeight - 1 - _pointList[_MovePointIndex].Y);
                    }
                    else if (_pointList[_MovePointIndex].Y + offsetY < 0)
                    {
                        offsetY = -(int)_pointList[_MovePointIndex].Y;
                    }

                    // The corner is replaced rather than mutated, because Point is a struct and
                    // the list indexer returns a copy.
                    _pointList[_MovePointIndex] = new Point(_pointList[_MovePointIndex].X + offsetX, _pointList[_MovePointIndex].Y + offsetY);
                    // Only this one entry of the drawn collection changes.
                    polygon1.Points[_MovePointIndex] = _pointList[_MovePointIndex];
                    // The dragged corner's handle is child _MovePointIndex + 1, matching
                    // AddAnalyser and the left-press handler.
                    MovePointControl point = (Layout.Children[_MovePointIndex + 1] as MovePointControl);
                    point.Margin = new Thickness(point.Margin.Left + offsetX, point.Margin.Top + offsetY, 0, 0);
                    // The corner and handle are updated even for a zero step, but only a real move
                    // marks the position as changed.
                    if (offsetX != 0 || offsetY != 0)
                    {
                        PositionChanged = true;
                    }
                }
            }
        }

        public bool IsPositionOnControl(Point point)
        {
            // A list scan with exact Point equality: only positions equal to an entry of the last
            // computed pixel list match.
            return _InnerPointList.Contains(point);
        }

        public Point[] GetAnalyserPixels()
        {
            // Returns a copy, so callers cannot change the stored pixel list through it.
            return _InnerPointList.ToArray();
        }

        /// <summary>
        /// Set by MovePosition when a drag step moves something; EndMoveAnalyser clears it and
        /// raises OnAnalyserPositionChanged.
        /// </summary>
        public bool PositionChanged
        {
            get;
            set;
        }

        /// <summary>
        /// 移动分析仪到鼠标在控件上所处位置的内部点集，以窗口大小为准，范围为[0, _photoWidh) ,[0, _photoHeight)
        /// </summary>
        public void EndMoveAnalyser()
        {
            // The pixel list is rebuilt in three stages: pixels along each edge, then gaps between
            // edge pixels filled per row, then the extra border pixels merged in and everything
            // sorted by Y, then X. _pointList[0] is read without a check, so at least one corner
            // is needed.
            // The drag has ended, so later MovePosition calls move nothing until the next press.
            _CurrMoveType = MoveType.None;
            // Take corners (0,0), (4,0), (4,4), (0,4). The vertical edges give (4,0) to (4,3) and
            // (0,4) to (0,1), and the horizontal edges put (0,0) to (3,0) and (4,4) to (1,4) into
            // borderPoints. The fill adds (1..3, y) for rows 1 to 3, and the merge yields all 25
            // pixels of the 5 by 5 square.
            _InnerPointList.Clear();
            int count = _pointList.Count;
            Point p1, p2;
            List<Point> borderPoints = new List<Point>();
            //计算多边形内部范围
            p1 = _pointList[0];
            // i runs up to count and i % count wraps to 0, so the last pass walks the closing edge
            // from the last corner back to the first.
            for (int i = 1; i <= count; i++)
            {
                p2 = _pointList[i % count];
                double x1 = p1.X, x2 = p2.X, y1 = p1.Y, y2 = p2.Y;
                // For a vertical edge, one pixel is taken per row from y1 toward y2, leaving y2
                // out; that end pixel comes from the next edge, which starts there.
                if (x1 == x2)
                {
                    if (y1 <= y2)
                    {
                        for (double j = y1; j < y2; j++)
                        {
                            _InnerPointList.Add(new Point(x1, j));
                        }
                    }
                    else
                    {
                        for (double j = y1; j > y2; j--)
                        {
                            _InnerPointList.Add(new Point(x1, j));
                        }
                    }
                }
                else
                {
                    // The edge lies on y = k*x + m; for (0,0) to (4,8), k = 8 / 4 = 2 and m = (4*0
                    // - 0*8) / 4 = 0. Horizontal edges (k = 0) never reach the division below,
                    // because both row loops are empty when y1 equals y2.
                    double k = (y2 - y1) / (x2 - x1);
                    double m = (x2 * y1 - x1 * y2) / (x2 - x1);

                    // 横向遍历Y轴
                    double x;
                    int x_i;
                    if (y1 < y2)
                    {
                        for (double j = y1; j < y2; j++)
                        {
                            // Solves the edge line for the row's X. With k = 2 and m = 0, row j =
                            // 3 gives x = 1.5, so (1, 3) goes to the main list and (2, 3) to
                            // borderPoints.
                            x = (j - m) / k;

                            // 取整数替代
                            if (x % 1 == 0)
                            {
                                // A whole-number crossing needs no neighbour pixel in
                                // borderPoints.
                                _InnerPointList.Add(new Point(x, j));
                            }
                            else
                            {
                                // When the crossing is not a whole pixel, one neighbouring whole
                                // pixel goes into the main list and the other into borderPoints.
                                // The choice flips with the sign of the slope, so the main list
                                // keeps one pixel per row that marks the edge.
                                x_i = (int)x;

                                // 增加边界左右顶点
                                if (k > 0)
                                {
                                    _InnerPointList.Add(new Point(x_i, j));
                                    borderPoints.Add(new Point(x_i + 1, j));
                                }
                                else
                                {
                                    _InnerPointList.Add(new Point(x_i + 1, j));
                                    borderPoints.Add(new Point(x_i, j));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Rows run from y1 down toward y2, again leaving the end corner out.
                        for (double j = y1; j > y2; j--)
                        {
                            x = (j - m) / k;

                            // 取整数替代
                            if (x % 1 == 0)
                            {
                                _InnerPointList.Add(new Point(x, j));
                            }
                            else
                            {
                                x_i = (int)x;

                                // 增加边界左右顶点
                                if (k > 0)
                                {
                                    _InnerPointList.Add(new Point(x_i, j));
                                    borderPoints.Add(new Point(x_i + 1, j));
                                }
                                else
                                {
                                    _InnerPointList.Add(new Point(x_i + 1, j));
                                    borderPoints.Add(new Point(x_i, j));
                                }
                            }
                        }
                    }
                }

                // 处理横直行
                if (y1 == y2)
                {
                    // Pixels on horizontal edges go only into borderPoints, so they do not appear
                    // as extra row boundaries during the fill.
                    if (x1 < x2)
                    {
                        for (double z = x1; z < x2; z++)
                        {
                            // 横向边需要加入边界点集合
                            borderPoints.Add(new Point(z, y1));
                        }
                    }
                    else
                    {
                        for (double z = x1; z > x2; z--)
                        {
                            // 横向边需要加入边界点集合
                            borderPoints.Add(new Point(z, y1));
                        }
                    }
                }

                // The end corner becomes the start of the next edge.
                p1 = p2;
            }


            // -1 marks that no row has started yet, which relies on pixel rows being non-negative.
            double yline = -1;
            // 按Y轴进行升序排序后进行横向检查
            IOrderedEnumerable<Point> yOrder = _InnerPointList.OrderBy(c => c.Y).ThenBy(c => c.X);
            // Collects the edge pixels of the current row, already in ascending X.
            List<Point> lineList = new List<Point>();
            // OrderBy buffers the whole list when enumeration starts, so the fill pixels added to
            // _InnerPointList inside this loop are not visited and do not disturb it.
            foreach (var item in yOrder)
            {
                // 换行了，检查上一行是否有断点，以及横向检查是否有横向边漏的检查
                if (yline != item.Y)
                {
                    // 换行了
                    if (yline != -1)
                    {
                        // A row is processed when the next row begins, once all of its edge pixels
                        // have been gathered.
                        int count1 = lineList.Count;
                        // A row with a single edge pixel has nothing to pair with and gets no
                        // fill.
                        if (count1 > 1)
                        {
                            // 左右两个点的判断，分别有以下情况
                            // 1、左右都是白色(会放在重复点的集合中), 本点非边界点
                            // 2、左边是白色，右边是黑色，表明当前点位边界点
                            // 3、左边黑色，右边白色，表明当前点是右边界
                            // 4、左右都是黑色，表明当前行点不是本行的几个点可以连接，要么中间有间隔，要么属于其他边界
                            Point p;
                            bool isLeftPointInPolygon, isRightPointInPolygon;
                            // An edge pixel whose left neighbour is outside and right neighbour
                            // inside is paired with the next pixel in the row; the gap is filled
                            // and that partner is skipped. In the square, row 1 holds (0,1) and
                            // (4,1): (-1,1) is outside and (1,1) inside, so (1,1) to (3,1) are
                            // added.
                            for (int i = 0; i < count1 - 1; i++)
                            {
                                p = lineList[i];
                                isLeftPointInPolygon = JudgePointInPolygon(p.X - 1, p.Y);
                                isRightPointInPolygon = JudgePointInPolygon(p.X + 1, p.Y);
                                if (!isLeftPointInPolygon)
                                {
                                    // 不是左边界，需要比对
                                    if (isRightPointInPolygon)
                                    {
                                        // 有右边界,开始与比对直接的点的连接处理，不管存不存在重复点，横向边已经处理过
                                        for (double x = p.X + 1; x < lineList[i + 1].X; x++)
                                        {
                                            // Only pixels strictly between the pair are added;
                                            // both ends are already in the list.
                                            _InnerPointList.Add(new Point(x, yline));
                                        }
                                        // 左右都处理过，指针再向前，跳过已处理的
                                        i++;
                                    }
                                }
                            }
                        }
                    }
                    // Starts collecting the new row with the current pixel.
                    yline = item.Y;
                    lineList.Clear();
                    lineList.Add(item);
                }
                // 没换行，缴存在点集合中
                else
                {
                    lineList.Add(item);
                }
            }
            // 开始处理最后一行
            int count3 = lineList.Count;
            // The loop above flushes a row only when Y changes, so the final row is handled here
            // with the same rule.
            if (count3 > 1)
            {
                // 左右两个点的判断，分别有以下情况
                // 1、左右都是白色(会放在重复点的集合中), 本点非边界点
                // 2、左边是白色，右边是黑色，表明当前点位边界点
                // 3、左边黑色，右边白色，表明当前点是右边界
                // 4、左右都是黑色，表明当前行点不是本行的几个点可以连接，要么中间有间隔，要么属于其他边界
                Point p;
                bool isLeftPointInPolygon, isRightPointInPolygon;
                for (int i = 0; i < count3 - 1; i++)
                {
                    p = lineList[i];
                    isLeftPointInPolygon = JudgePointInPolygon(p.X - 1, p.Y);
                    isRightPointInPolygon = JudgePointInPolygon(p.X + 1, p.Y);
                    if (!isLeftPointInPolygon)
                    {
                        // 不是左边界，需要比对
                        if (isRightPointInPolygon)
                        {
                            // 有右边界,开始与比对直接的点的连接处理，不管存不存在重复点，横向边已经处理过
                            for (double x = p.X + 1; x < lineList[i + 1].X; x++)
                            {
                                _InnerPointList.Add(new Point(x, yline));
                            }
                            // 左右都处理过，指针再向前，跳过已处理的
                            i++;
                        }
                    }
                }
            }

            // 检查是存在漏添加的顶点，在纵向添加点时，横向边依然要遵循边界线检查规则
            count3 = borderPoints.Count;
            // Border pixels join only after the fill, so they never act as pairing ends during it.
            for (int i = 0; i < count3; i++)
            {
                _InnerPointList.Add(borderPoints[i]);
            }
            
            yOrder = _InnerPointList.OrderBy(c => c.Y).ThenBy(c => c.X);
            // Re-sorting after the fill and merge restores the Y-then-X order that readers of the
            // pixel list get.
            _InnerPointList = yOrder.ToList<Point>();

            // Listeners get the position event only after the pixel list already matches the new
            // corners.
            if (PositionChanged)
            {
                PositionChanged = false;
                // 分析仪位置改变事件
                if (this.OnAnalyserPositionChanged != null)
                {
                    this.OnAnalyserPositionChanged(this, null);
                }
            }
        }

        /// <summary>
        /// An even-odd ray test. It counts the polygon edges crossed by a ray from (x, y) toward
        /// larger X, and an odd count means inside. It reads _pointList[0] directly, so at least
        /// one corner is needed.
        /// </summary>
        private bool JudgePointInPolygon(double x, double y)
        {
            int count = _pointList.Count;
            int crossPoints = 0;
            double xTmp = 0;
            Point p1 = _pointList[0];
            Point p2;
            for (int i = 1; i <= count; i++)
            {
                p2 = _pointList[i % count];
                double x1 = p1.X, x2 = p2.X, y1 = p1.Y, y2 = p2.Y;
                // An edge counts only if y lies in its half-open range (min, max], so a ray
                // through a shared corner is counted once. Horizontal edges are skipped, and edges
                // lying wholly left of x are dropped early.
                if (y > Math.Min(y1, y2) && y <= Math.Max(y1, y2) && x <= Math.Max(x1, x2) && y1 != y2)
                {
                    // Gives the X where the edge meets row y. For edge (4,0) to (4,4) and y = 1,
                    // xTmp = 1 * 0 / 4 + 4 = 4, so a point at x = 1 counts a crossing.
                    xTmp = (y - y1) * (x2 - x1) / (y2 - y1) + x1;
                    // For a vertical edge xTmp equals x1, and the earlier x <= max test already
                    // decides it. A point lying exactly on an edge counts as a crossing.
                    if (x1 == x2 || x <= xTmp)
                    {
                        crossPoints++;
                    }
                }
                p1 = p2;
            }
            // In the 4 by 4 square, (-1,1) crosses both vertical edges for a count of 2 and is
            // outside, while (1,1) crosses one and is inside.
            if (crossPoints % 2 == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public List<Point> GetAnalyserPosition()
        {
            // Returns the live corner list, not a copy. Changing it changes the control's corners
            // without updating polygon1, the handles or the pixel list.
            return _pointList;
        }

        public bool IsInnerOperationOn
        {
            get
            {
                // Busy while an add or delete animation runs, and for the whole time add-point
                // mode is on, even between additions.
                if (_AnimationOn || _AddPointAction)
                {
                    return true;
                }
                return false;
            }
        }

        private void _doubleClickTimer_Tick(object sender, EventArgs e)
        {
            // The window has passed without a second press, so the count starts over.
            _doubleClick = 0;
            _doubleClickTimer.Stop();
        }

        /// <summary>
        /// In add-point mode, each left press adds a corner at the press position. Otherwise
        /// presses are counted: a second press within the timer window turns on add-point mode. A
        /// single press picks PointMove when it lands on a handle and WholeMove anywhere else.
        /// </summary>
        private void Layout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_AnimationOn)
            {
                // 增加节点模式
                if (_AddPointAction)
                {
                    // Taken relative to Layout, the panel whose handle margins are derived from
                    // corner coordinates.
                    Point point = e.GetPosition(Layout);
                    AddNewPoint(point);
                    return;
                }

                _doubleClick++;
                // Starting the timer opens the window in which a second press counts as a double
                // click.
                _doubleClickTimer.Start();
                if (_doubleClick >= 2)
                {
                    // The first press of the pair has already set a move type, and entering the
                    // mode does not clear it.
                    _AddPointAction = true;

                    // The handles of the last and first corners pulse, marking the edge a new
                    // corner will split, since AddNewPoint appends after the last corner.
                    MovePointControl point = Layout.Children[Layout.Children.Count - 1] as MovePointControl;
                    ((Storyboard)point.Resources["Amplify"]).Begin();

                    point = Layout.Children[1] as MovePointControl;
                    ((Storyboard)point.Resources["Amplify"]).Begin();
                    // A transparent background makes the whole Layout hit-testable, so presses on
                    // empty space reach this handler in add-point mode.
                    Layout.Background = new SolidColorBrush(Colors.Transparent);
                    this.Cursor = Cursors.ArrowCD;
                }
                else
                {
                    // Finds the handle under the pointer; child i belongs to corner i - 1.
                    for (int i = 0; i < Layout.Children.Count; i++)
                    {
                        if (Layout.Children[i] is MovePointControl && Layout.Children[i].IsMouseOver)
                        {
                            _CurrMoveType = MoveType.PointMove;
                            _MovePointIndex = i - 1;
                            return;
                        }
                    }

                    // With no handle hit, the press starts a drag of the whole polygon.
                    _MovePointIndex = -1;
                    _CurrMoveType = MoveType.WholeMove;
                }
            }
        }

        /// <summary>
        /// Only the cursor changes here: Hand for an unselected polygon or empty space, SizeAll
        /// over a handle, ArrowCD in add-point mode.
        /// </summary>
        private void Layout_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_AnimationOn)
            {
                if (_Selected)
                {
                    // 增加节点模式则使用基本移动方式
                    if (_AddPointAction)
                    {
                        this.Cursor = Cursors.ArrowCD;
                    }
                    else
                    {
                        for (int i = 0; i < Layout.Children.Count; i++)
                        {
                            if (Layout.Children[i] is MovePointControl && Layout.Children[i].IsMouseOver)
                            {
                                this.Cursor = Cursors.SizeAll;
                                return;
                            }
                        }

                        this.Cursor = Cursors.Hand;
                    }
                }
                else
                {
                    this.Cursor = Cursors.Hand;
                }
            }
        }

        /// <summary>
        /// A right press leaves add-point mode if it is on; otherwise it deletes the corner whose
        /// handle is under the pointer.
        /// </summary>
        private void Layout_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_AnimationOn)
            {
                Point point = e.GetPosition(Layout);
                // 增加节点模式
                if (_AddPointAction)
                {
                    CancelNewPoint();
                    return;
                }

                // With four or more corners, a deletion leaves at least three; with fewer, nothing
                // is deleted.
                if (_pointList.Count >= 4)
                {
                    bool isMouseUpOnPoint = false;
                    // The filter ends the hit test at the first MovePointControl it is handed and
                    // remembers it as the handle to delete.
                    VisualTreeHelper.HitTest(this,
                        (DependencyObject f) =>
                        {
                            if (f.GetType() == typeof(MovePointControl))
                            {
                                isMouseUpOnPoint = true;
                                _DelMovePointControl = (MovePointControl)f;
                                return HitTestFilterBehavior.Stop;
                            }
                            return HitTestFilterBehavior.Continue;
                        },
                        h => HitTestResultBehavior.Stop,
                        new PointHitTestParameters(point));
                    if (isMouseUpOnPoint)
                    {
                        DeletePoint();
                    }
                }
            }
        }

        /// <summary>
        /// Starts the add animation for a corner at point. It hides the filled polygon and draws
        /// every current edge as a MoveLineControl, plus two edges from the last and first corners
        /// to the new point. The new handle and three lines are named after AddPointAnimation
        /// targets so the storyboard can find them. AddPointAnimation_Completed finishes the
        /// change.
        /// </summary>
        private void AddNewPoint(Point point)
        {
            polygon1.Visibility = System.Windows.Visibility.Hidden;

            MovePointControl movepoint = Layout.Children[Layout.Children.Count - 1] as MovePointControl;
            ((Storyboard)movepoint.Resources["Amplify"]).Stop();

            movepoint = Layout.Children[1] as MovePointControl;
            ((Storyboard)movepoint.Resources["Amplify"]).Stop();

            MovePointControl newPoint = new MovePointControl();
            // The target names are read from the storyboard's children, and RegisterName makes
            // each element resolvable by that name in this control's name scope.
            newPoint.Name =
                ((Storyboard)this.Resources["AddPointAnimation"]).Children[0]
                .GetValue(Storyboard.TargetNameProperty).ToString();
            this.RegisterName(newPoint.Name, newPoint);

            newPoint.Margin = new Thickness(point.X - newPoint.Width / 2, point.Y - newPoint.Height / 2, 0, 0);
            // Added after all existing handles and before the lines, so it becomes the last child
            // once the completion handler removes the lines.
            Layout.Children.Add(newPoint);

            // Adds one line per existing edge. Only the closing edge, from the last corner to the
            // first, gets a storyboard name (Children[6]), since that is the edge the new corner
            // splits.
            for (int i = 0; i < _pointList.Count; i++)
            {
                MoveLineControl edgeLine = new MoveLineControl();
                if (i == _pointList.Count - 1)
                {
                    edgeLine.Name = ((Storyboard)this.Resources["AddPointAnimation"]).Children[6]
                        .GetValue(Storyboard.TargetNameProperty).ToString();
                    this.RegisterName(edgeLine.Name, edgeLine);
                    edgeLine.SetPoint(_pointList[i].X, _pointList[i].Y, _pointList[0].X, _pointList[0].Y);
                }
                else
                {
                    edgeLine.SetPoint(_pointList[i].X, _pointList[i].Y, _pointList[i + 1].X, _pointList[i + 1].Y);
                }
                edgeLine.SetNormalScale();
                // A z-index of -1 draws the lines beneath the handles.
                edgeLine.SetValue(System.Windows.Controls.Panel.ZIndexProperty, -1);
                Layout.Children.Add(edgeLine);
            }

            // The edge from the last corner to the new point, target of Children[2].
            MoveLineControl newEdgeLine = new MoveLineControl();
            newEdgeLine.SetValue(System.Windows.Controls.Panel.ZIndexProperty, -1);
            newEdgeLine.Name = ((Storyboard)this.Resources["AddPointAnimation"]).Children[2]
                .GetValue(Storyboard.TargetNameProperty).ToString();
            this.RegisterName(newEdgeLine.Name, newEdgeLine);
            newEdgeLine.SetPoint(_pointList[_pointList.Count - 1].X, _pointList[_pointList.Count - 1].Y,
                point.X, point.Y);
            Layout.Children.Add(newEdgeLine);

            // The edge from the first corner to the new point, target of Children[4].
            newEdgeLine = new MoveLineControl();
            newEdgeLine.SetValue(System.Windows.Controls.Panel.ZIndexProperty, -1);
            newEdgeLine.Name = ((Storyboard)this.Resources["AddPointAnimation"]).Children[4]
                .GetValue(Storyboard.TargetNameProperty).ToString();
            this.RegisterName(newEdgeLine.Name, newEdgeLine);
            newEdgeLine.SetPoint(_pointList[0].X, _pointList[0].Y, point.X, point.Y);
            Layout.Children.Add(newEdgeLine);

            // Blocks mouse handling until AddPointAnimation_Completed clears the flag.
            _AnimationOn = true;
            ((Storyboard)this.Resources["AddPointAnimation"]).Begin();
            this.Cursor = Cursors.None;
        }

        private void CancelNewPoint()
        {
            // Leaves add-point mode: stops the pulse on the first and last corner handles and
            // drops the transparent background, so presses on empty Layout space no longer
            // register.
            _AddPointAction = false;

            MovePointControl point = Layout.Children[Layout.Children.Count - 1] as MovePointControl;
            ((Storyboard)point.Resources["Amplify"]).Stop();

            point = Layout.Children[1] as MovePointControl;
            ((Storyboard)point.Resources["Amplify"]).Stop();

            Layout.Background = null;
        }

        /// <summary>
        /// Completes an add. It removes the animation lines, reads the new corner back from its
        /// handle and appends it to the corners and the drawn points. It then restarts the pulse so
        /// more corners can be added and rebuilds the pixel list. Each step depends on the child
        /// order AddNewPoint built.
        /// </summary>
        private void AddPointAnimation_Completed(object sender, EventArgs e)
        {
            this.UnregisterName(((Storyboard)this.Resources["AddPointAnimation"]).Children[4]
                .GetValue(Storyboard.TargetNameProperty).ToString());
            // The lines named after Children[4], [2] and [6] are the last three children that
            // AddNewPoint added, and are removed from the end. Their names are unregistered first
            // so the storyboard names can be registered again on the next add.
            Layout.Children.RemoveAt(Layout.Children.Count - 1);
            this.UnregisterName(((Storyboard)this.Resources["AddPointAnimation"]).Children[6]
                .GetValue(Storyboard.TargetNameProperty).ToString());
            Layout.Children.RemoveAt(Layout.Children.Count - 1);
            this.UnregisterName(((Storyboard)this.Resources["AddPointAnimation"]).Children[2]
                .GetValue(Storyboard.TargetNameProperty).ToString());
            Layout.Children.RemoveAt(Layout.Children.Count - 1);
            this.UnregisterName(((Storyboard)this.Resources["AddPointAnimation"]).Children[0]
                .GetValue(Storyboard.TargetNameProperty).ToString());
            // Removes the remaining per-edge lines; i steps back after each removal so the child
            // that slid into slot i is not skipped.
            for (int i = 0; i < Layout.Children.Count; i++)
            {
                if (Layout.Children[i] is MoveLineControl)
                {
                    Layout.Children.Remove(Layout.Children[i]);
                    i--;
                }
            }
            // With all lines gone, the new handle is the last child again, and its centre is the
            // clicked position.
            MovePointControl newPoint = Layout.Children[Layout.Children.Count - 1] as MovePointControl;
            Point tmpPoint = new Point(newPoint.Margin.Left + newPoint.Width / 2, newPoint.Margin.Top + newPoint.Height / 2);
            // Appended at the end, so the new corner lies between the old last corner and the
            // first one; it is now the last corner and pulses together with the first.
            _pointList.Add(tmpPoint);
            polygon1.Points.Add(tmpPoint);
            ((Storyboard)this.Resources["AddPointAnimation"]).Stop();

            ((Storyboard)newPoint.Resources["Amplify"]).Begin();

            newPoint = Layout.Children[1] as MovePointControl;
            ((Storyboard)newPoint.Resources["Amplify"]).Begin();
            polygon1.Visibility = System.Windows.Visibility.Visible;

            _AnimationOn = false;

            // The corners have changed, so the pixel list is rebuilt; this also resets the move
            // type.
            EndMoveAnalyser();

            if (this.OnInnerOperationStatusChanged != null)
            {
                this.OnInnerOperationStatusChanged(this, null);
            }
        }

        /// <summary>
        /// Completes a delete: removes the chosen handle and its corner, clears the animation
        /// lines, shows the polygon again and rebuilds the pixel list.
        /// </summary>
        private void LineDisappear_Completed(object sender, EventArgs e)
        {
            // Recovers the corner from the handle's margin, the reverse of the centring done in
            // AddAnalyser.
            Point tmpPoint = new Point(_DelMovePointControl.Margin.Left + _DelMovePointControl.Width / 2, _DelMovePointControl.Margin.Top + _DelMovePointControl.Height / 2);
            this.UnregisterName(_DelMovePointControl.Name);
            Layout.Children.Remove(_DelMovePointControl);
            // Removal is by value, so the first corner equal to this position is removed from both
            // lists.
            _pointList.Remove(tmpPoint);
            polygon1.Points.Remove(tmpPoint);
            this.UnregisterName(((Storyboard)this.Resources["LineJoinDisappear"]).Children[2]
                .GetValue(Storyboard.TargetNameProperty).ToString());
            this.UnregisterName(((Storyboard)this.Resources["LineJoinDisappear"]).Children[4]
                .GetValue(Storyboard.TargetNameProperty).ToString());
            this.UnregisterName(((Storyboard)this.Resources["LineJoinDisappear"]).Children[6]
                .GetValue(Storyboard.TargetNameProperty).ToString());
            // Uses the same backward step as the add completion, so no line is skipped.
            for (int i = 0; i < Layout.Children.Count; i++)
            {
                if (Layout.Children[i] is MoveLineControl)
                {
                    Layout.Children.Remove(Layout.Children[i]);
                    i--;
                }
            }
            ((Storyboard)this.Resources["LineJoinDisappear"]).Stop();
            polygon1.Visibility = System.Windows.Visibility.Visible;
            _AnimationOn = false;
            // Clears the transparent background that DeletePoint set.
            Layout.Background = null;

            EndMoveAnalyser();

            if (this.OnInnerOperationStatusChanged != null)
            {
                this.OnInnerOperationStatusChanged(this, null);
            }
        }

        /// <summary>
        /// Starts the delete animation for _DelMovePointControl. It finds the handle's corner and
        /// draws every edge as a MoveLineControl. The two edges touching the corner and a new line
        /// joining its neighbours are named after LineJoinDisappear targets. It then hides the
        /// polygon and starts the storyboard; LineDisappear_Completed removes the corner.
        /// </summary>
        private void DeletePoint()
        {
            Point tmpPoint = new Point(_DelMovePointControl.Margin.Left + _DelMovePointControl.Width / 2, _DelMovePointControl.Margin.Top + _DelMovePointControl.Height / 2);
            // The position is rebuilt from the handle margin and matched by exact equality against
            // the corners.
            int index = _pointList.IndexOf(tmpPoint);
            _DelMovePointControl.Name =
                ((Storyboard)this.Resources["LineJoinDisappear"]).Children[0]
                .GetValue(Storyboard.TargetNameProperty).ToString();
            this.RegisterName(_DelMovePointControl.Name, _DelMovePointControl);
            // Edge i runs from corner i to corner i + 1, and the last one wraps to corner 0.
            for (int i = 0; i < _pointList.Count; i++)
            {
                MoveLineControl edgeLine = new MoveLineControl();
                if (i != _pointList.Count - 1)
                {
                    // The edge leaving the deleted corner takes the Children[2] name, and the edge
                    // arriving at it takes Children[4].
                    if (i == index)
                    {
                        edgeLine.Name = ((Storyboard)this.Resources["LineJoinDisappear"]).Children[2]
                            .GetValue(Storyboard.TargetNameProperty).ToString();
                        this.RegisterName(edgeLine.Name, edgeLine);
                    }
                    else if (i + 1 == index)
                    {
                        edgeLine.Name = ((Storyboard)this.Resources["LineJoinDisappear"]).Children[4]
                        .GetValue(Storyboard.TargetNameProperty).ToString();
                        this.RegisterName(edgeLine.Name, edgeLine);
                    }
                    edgeLine.SetPoint(_pointList[i].X, _pointList[i].Y, _pointList[i + 1].X, _pointList[i + 1].Y);
                }
                else
                {
                    if (i == index)
                    {
                        edgeLine.Name = ((Storyboard)this.Resources["LineJoinDisappear"]).Children[2]
                            .GetValue(Storyboard.TargetNameProperty).ToString();
                        this.RegisterName(edgeLine.Name, edgeLine);
                    }
                    else if (index == 0)
                    {
                        // When the first corner is deleted, the closing edge is the one arriving
                        // at it.
                        edgeLine.Name = ((Storyboard)this.Resources["LineJoinDisappear"]).Children[4]
                        .GetValue(Storyboard.TargetNameProperty).ToString();
                        this.RegisterName(edgeLine.Name, edgeLine);
                    }
                    edgeLine.SetPoint(_pointList[i].X, _pointList[i].Y, _pointList[0].X, _pointList[0].Y);
                }
                edgeLine.SetNormalScale();
                edgeLine.SetValue(System.Windows.Controls.Panel.ZIndexProperty, -1);
                Layout.Children.Add(edgeLine);
            }

            MoveLineControl newEdgeLine = new MoveLineControl();
            newEdgeLine.Name = ((Storyboard)this.Resources["LineJoinDisappear"]).Children[6]
                .GetValue(Storyboard.TargetNameProperty).ToString();
            this.RegisterName(newEdgeLine.Name, newEdgeLine);
            // Neighbours wrap around: deleting corner 0 of five joins corner 4 to corner 1, and
            // deleting corner 4 joins corner 3 to corner 0.
            int tmpIndex = index - 1;
            if (tmpIndex < 0)
            {
                tmpIndex = _pointList.Count - 1;
            }
            int tmpIndex2 = index + 1;
            if (tmpIndex2 > _pointList.Count - 1)
            {
                tmpIndex2 = 0;
            }
            newEdgeLine.SetPoint(_pointList[tmpIndex].X, _pointList[tmpIndex].Y, _pointList[tmpIndex2].X, _pointList[tmpIndex2].Y);
            newEdgeLine.SetValue(System.Windows.Controls.Panel.ZIndexProperty, -1);
            Layout.Children.Add(newEdgeLine);
            // The filled polygon stays hidden while the lines animate; LineDisappear_Completed
            // shows it again.
            polygon1.Visibility = System.Windows.Visibility.Hidden;
            _AnimationOn = true;
            ((Storyboard)this.Resources["LineJoinDisappear"]).Begin();
            Layout.Background = new SolidColorBrush(Colors.Transparent);
            this.Cursor = Cursors.None;
        }

        #region 拖动类型枚举
        /// <summary>
        /// Drag state set on a left press and reset by EndMoveAnalyser: None outside a drag,
        /// WholeMove shifts every corner, and PointMove shifts the corner at _MovePointIndex.
        /// </summary>
        enum MoveType
        {
            None,
            WholeMove,
            PointMove
        } 
        #endregion
    }
}
