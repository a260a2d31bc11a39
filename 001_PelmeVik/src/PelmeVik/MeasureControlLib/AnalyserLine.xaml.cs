/*
 * Shows an editable polyline over a parent Grid and keeps a pixel-level copy of it for hit tests
 * and pixel queries. AddAnalyser copies the vertices, adds one hidden MovePointControl handle per
 * vertex and attaches the control. A left press picks a whole-line or single-vertex drag. The
 * owner drives that drag through MovePosition and ends it with EndMoveAnalyser, which
 * re-rasterizes the line into a Y-then-X sorted pixel list and reports real moves. A quick double
 * press enters add-point mode, where each later left click appends a vertex, and a right click on
 * a handle deletes its vertex; both edits run XAML storyboards on temporary named controls and
 * commit or clean up in their Completed handlers, while _AnimationOn blocks mouse input. The code
 * assumes the handle for vertex k is Layout child k + 1.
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
    /// <summary>
    /// Interaction logic for AnalyserLine.xaml
    /// </summary>
    public partial class AnalyserLine : UserControl, baseAnalyser
    {
        /// <summary>
        /// Drag mode chosen by Layout_MouseLeftButtonDown, acted on by MovePosition and reset to
        /// None by EndMoveAnalyser.
        /// </summary>
        private enum MoveType
        {
            /// <summary>
            /// No drag is active, so MovePosition changes nothing.
            /// </summary>
            None,
            /// <summary>
            /// Every vertex and every handle shifts by the same clamped offset.
            /// </summary>
            WholeMove,
            /// <summary>
            /// Only the vertex at _MovePointIndex moves.
            /// </summary>
            PointMove,
        }
        /// <summary>
        /// Records which deletion animation DeletePoint started, so LineDisappear_Completed knows
        /// which cleanup to run.
        /// </summary>
        private enum DelType
        {
            /// <summary>
            /// An end vertex was removed, and one temporary line animates away.
            /// </summary>
            LineCap,
            /// <summary>
            /// An inner vertex is being removed, and the polyline is stood in for by per-segment
            /// lines while its two segments merge.
            /// </summary>
            LineJoin,
        }
        private MoveType _CurrMoveType = MoveType.None;

        private DelType _DelType = DelType.LineCap;

        /// <summary>
        /// SetSelected acts only when the requested value differs from this one.
        /// </summary>
        private bool _Selected = false;

        /// <summary>
        /// Opaque payload for the owner; this class stores and returns it but does not read it.
        /// </summary>
        private object _Data = null;

        //Add Point Action flag
        private bool _AddPointAction = false;

        //Judget double click

        private DispatcherTimer _doubleClickTimer = new DispatcherTimer();
        /// <summary>
        /// Counts left presses inside the current 200 ms window; _doubleClickTimer_Tick sets it
        /// back to 0.
        /// </summary>
        private int _doubleClick = 0;

        //point to delete
        MovePointControl _DelMovePointControl = null;

        //Animation State,fresh up button logic, so when this flag on, no operation is allowed. false:Operation Allowed, true: No Operation
        private bool _AnimationOn = false;

        /// <summary>
        /// Vertices in Layout coordinates, which match the parent's because the control is sized to
        /// the parent with zero margin; polyline1.Points mirrors this list, and the move, add and
        /// delete paths update both.
        /// </summary>
        private List<Point> _pointList = new List<Point>();

        /// <summary>
        /// Rasterized pixels of the whole line, sorted by Y then X; only EndMoveAnalyser rebuilds
        /// it, and IsPositionOnControl and GetAnalyserPixels read it.
        /// </summary>
        private List<Point> _InnerPointList = new List<Point>();

        /// <summary>
        /// Index into _pointList of the vertex being dragged, or -1 for a whole-line drag; it is
        /// the handle's child index minus one.
        /// </summary>
        private int _MovePointIndex = -1;
        /// <summary>
        /// Raised by Loaded_Completed once the Loaded storyboard finishes.
        /// </summary>
        public event EventHandler OnAnalyserLoaded;
        /// <summary>
        /// Raised from EndMoveAnalyser only when the finished drag actually moved something.
        /// </summary>
        public event EventHandler OnAnalyserPositionChanged;
        /// <summary>
        /// Raised after an add or delete animation has been committed and the pixel list rebuilt.
        /// </summary>
        public event EventHandler OnInnerOperationStatusChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        internal AnalyserLine()
        {
            // This must run first, because the storyboards looked up below are XAML resources that
            // it loads.
            InitializeComponent();

            // Two left presses within 200 ms of each other count as a double click.
            _doubleClickTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            _doubleClickTimer.Tick += new EventHandler(_doubleClickTimer_Tick);

            //Add Point animation comlete event
            ((Storyboard)Resources["AddPointAnimation"]).Completed += new EventHandler(AddPointAnimation_Completed);
            ((Storyboard)Resources["LineCapDisappear"]).Completed += new EventHandler(LineDisappear_Completed);
            ((Storyboard)Resources["LineJoinDisappear"]).Completed += new EventHandler(LineDisappear_Completed);
            ((Storyboard)Resources["Loaded"]).Completed += new EventHandler(Loaded_Completed);          
        }

        /// <summary>
        /// Passes the end of the Loaded storyboard on to OnAnalyserLoaded subscribers, with null
        /// event args.
        /// </summary>
        private void Loaded_Completed(object sender, EventArgs e)
        {
            if (OnAnalyserLoaded != null)
            {
                OnAnalyserLoaded(this, null);
            }
        }

        #region baseAnalyser

        /// <summary>
        /// Selecting raises the control to ZIndex 10 so it draws above lower-ZIndex siblings in the
        /// parent, and shows the vertex handles; deselecting drops it to 0 and hides them. Only
        /// MovePointControl children are toggled, so the polyline and any temporary lines keep
        /// their visibility.
        /// </summary>
        public void SetSelected(bool selected)
        {
            if (_Selected != selected)
            {
                _Selected = selected;
                if (_Selected == true)
                {
                    this.SetValue(Canvas.ZIndexProperty, 10);
                    for (int ii = 0; ii < Layout.Children.Count; ii++)
                    {
                        if (Layout.Children[ii] is MovePointControl)
                        {
                            Layout.Children[ii].Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    this.SetValue(Canvas.ZIndexProperty, 0);
                    for (int ii = 0; ii < Layout.Children.Count; ii++)
                    {
                        if (Layout.Children[ii] is MovePointControl)
                        {
                            Layout.Children[ii].Visibility = Visibility.Hidden;
                        }
                    }
                }
            }
        }

        public bool GetSelected()
        {
            return _Selected;
        }

        public void SetData(object data)
        {
            _Data = data;
        }

        public object GetData()
        {
            return _Data;
        }

        /// <summary>
        /// This is WPF's IsMouseOver, which is also true while the pointer is over any child, such
        /// as a handle.
        /// </summary>
        public bool IsMouseOnControl
        {
            get
            {
                return this.IsMouseOver;
            }
        }

        /// <summary>
        /// Copies the vertices, so the caller's list is not kept, and rasterizes them through
        /// EndMoveAnalyser. It then stretches the control over the whole parent and adds one hidden
        /// handle per vertex, centred on it. EndMoveAnalyser reads _pointList[0], so pointList must
        /// not be empty, and a second call appends to the vertices already held.
        /// </summary>
        public void AddAnalyser(Grid parent, List<Point> pointList)
        {
            for (int ii = 0; ii < pointList.Count; ii++)
            {
                _pointList.Add(pointList[ii]);
            }
            // PositionChanged is still false on a fresh control, so this only builds the pixel
            // list and raises no event.
            EndMoveAnalyser();
            this.Width = parent.ActualWidth;
            this.Height = parent.ActualHeight;
            this.Margin = new Thickness(0, 0, 0, 0);
            polyline1.Points = new PointCollection(_pointList);
            for (int ii = 0; ii < _pointList.Count; ii++)
            {
                MovePointControl movePointControl = new MovePointControl();
                movePointControl.Visibility = Visibility.Hidden;
                // The handle's top-left margin is offset by half its size. Example: a handle 10
                // wide and 10 high for vertex (50,30) gets margin (45,25). DeletePoint and
                // AddPointAnimation_Completed reverse this to get the vertex back.
                movePointControl.Margin = new Thickness(_pointList[ii].X - movePointControl.Width / 2, _pointList[ii].Y - movePointControl.Height / 2, 0, 0);
                Layout.Children.Add(movePointControl);
            }
            parent.Children.Add(this);
        }

        /// <summary>
        /// Only detaches from the parent; the vertices, handles and pixel list stay in this
        /// control.
        /// </summary>
        public void RemoveAnalyser(Grid parent)
        {
            parent.Children.Remove(this);
        }

        /// <summary>
        /// Shifts the line by a mouse delta during a drag that a left press started. Moved vertices
        /// are clamped to 0..ActualWidth-1 and 0..ActualHeight-1 of the parent, and nothing happens
        /// when no drag is active.
        /// </summary>
        public void MovePosition(Grid parent, int offsetX, int offsetY)
        {
            if (_CurrMoveType != MoveType.None)
            {
                if (_CurrMoveType == MoveType.WholeMove)
                {
                    // For a positive offset, minX becomes the smallest room left to the right edge
                    // among vertices that would overflow. For a negative offset, it becomes the
                    // least negative -X among vertices that would cross 0. The sentinel values
                    // mean no vertex needed clamping.
                    int minX;
                    int minY;
                    if (offsetX > 0)
                    {
                        minX = int.MaxValue;
                    }
                    else
                    {
                        minX = int.MinValue;
                    }
                    if (offsetY > 0)
                    {
                        minY = int.MaxValue;
                    }
                    else
                    {
                        minY = int.MinValue;
                    }
                    // Example: parent width 100, vertices at X 90 and 95, offsetX 10. 95 overflows
                    // with room 4 and 90 with room 9, so minX is 4 and the whole line moves 4.
                    // With X 3 and 5 and offsetX -10, minX ends at -3.
                    for (int ii = 0; ii < _pointList.Count; ii++)
                    {
                        if (offsetX > 0)
                        {
                            if (_pointList[ii].X + offsetX > parent.ActualWidth - 1)
                            {
                                if (minX > (parent.ActualWidth - 1 - _pointList[ii].X))
                                {
                                    minX = (int)(parent.ActualWidth - 1 - _pointList[ii].X);
                                }
                            }
                        }
                        else
                        {
                            if (_pointList[ii].X + offsetX < 0)
                            {
                                if (minX < -_pointList[ii].X)
                                {
                                    minX = -(int)(_pointList[ii].X);
                                }
                            }
                        }
                        if (offsetY > 0)
                        {
                            if (_pointList[ii].Y + offsetY > parent.ActualHeight - 1)
                            {
                                if (minY > (parent.ActualHeight - 1 - _pointList[ii].Y))
                                {
                                    minY = (int)(parent.ActualHeight - 1 - _pointList[ii].Y);
                                }
                            }
                        }
                        else
                        {
                            if (_pointList[ii].Y + offsetY < 0)
                            {
                                if (minY < -_pointList[ii].Y)
                                {
                                    minY = -(int)(_pointList[ii].Y);
                                }
                            }
                        }
                    }
                    // A zero offset passes neither test and stays 0.
                    if ((offsetX > 0 && minX != int.MaxValue) || (offsetX < 0 && minX != int.MinValue))
                    {
                        offsetX = minX;
                    }
                    if ((offsetY > 0 && minY != int.MaxValue) || (offsetY < 0 && minY != int.MinValue))
                    {
                        offsetY = minY;
                    }
                    // Vertices, polyline and handles change only when some movement survives the
                    // clamp, and only then is PositionChanged set.
                    if (offsetX != 0 || offsetY != 0)
                    {
                        for (int ii = 0; ii < _pointList.Count; ii++)
                        {
                            _pointList[ii] = new Point(_pointList[ii].X + offsetX, _pointList[ii].Y + offsetY);
                        }
                        polyline1.Points = new PointCollection(_pointList);
                        for (int ii = 0; ii < Layout.Children.Count; ii++)
                        {
                            if (Layout.Children[ii] is MovePointControl)
                            {
                                MovePointControl movePointControl = Layout.Children[ii] as MovePointControl;
                                // Handles are shifted by the same clamped amount instead of being
                                // recomputed from the vertices, so they stay centred on them.
                                movePointControl.Margin = new Thickness(movePointControl.Margin.Left + offsetX, movePointControl.Margin.Top + offsetY, 0, 0);
                            }
                        }
                        PositionChanged = true;
                    }
                }
                else if (_CurrMoveType == MoveType.PointMove)
                {
                    // Each axis is clamped separately for the single vertex, cutting the offset so
                    // the vertex lands exactly on the edge. Example: width 100, vertex X 97,
                    // offsetX 5 becomes 2.
                    if (_pointList[_MovePointIndex].X + offsetX > parent.ActualWidth - 1)
                    {
                        offsetX = (int)(parent.ActualWidth - 1 - _pointList[_MovePointIndex].X);
                    }
                    else
                    {
                        if (_pointList[_MovePointIndex].X + offsetX < 0)
                        {
                            offsetX = -(int)(_pointList[_MovePointIndex].X);
                        }
                    }
                    if (_pointList[_MovePointIndex].Y + offsetY > parent.ActualHeight - 1)
                    {
                        offsetY = (int)(parent.ActualHeight - 1 - _pointList[_MovePointIndex].Y);
                    }
                    else
                    {
                        if (_pointList[_MovePointIndex].Y + offsetY < 0)
                        {
                            offsetY = -(int)(_pointList[_MovePointIndex].Y);
                        }
                    }
                    _pointList[_MovePointIndex] = new Point(_pointList[_MovePointIndex].X + offsetX, _pointList[_MovePointIndex].Y + offsetY);
                    polyline1.Points[_MovePointIndex] = _pointList[_MovePointIndex];
                    // The handle for vertex k is child k + 1, the same mapping
                    // Layout_MouseLeftButtonDown used to derive _MovePointIndex.
                    MovePointControl movePointControl = Layout.Children[_MovePointIndex + 1] as MovePointControl;
                    movePointControl.Margin = new Thickness(movePointControl.Margin.Left + offsetX, movePointControl.Margin.Top + offsetY, 0, 0);
                    // The vertex is rewritten even for a zero offset, but PositionChanged is set
                    // only when it really moved.
                    if (offsetX != 0 || offsetY != 0)
                    {
                        PositionChanged = true;
                    }
                }
            }
        }

        /// <summary>
        /// Matches only a point exactly equal to a stored pixel. The list shows the line as of the
        /// last EndMoveAnalyser call, not positions reached by an unfinished drag.
        /// </summary>
        public bool IsPositionOnControl(Point point)
        {
            return _InnerPointList.Contains(point);
        }

        /// <summary>
        /// Returns a copy of the pixel list, in Y-then-X order.
        /// </summary>
        public Point[] GetAnalyserPixels()
        {
            return _InnerPointList.ToArray();
        }

        /// <summary>
        /// MovePosition sets this when a drag really moves something; EndMoveAnalyser clears it and
        /// raises OnAnalyserPositionChanged.
        /// </summary>
        public bool PositionChanged { get; set; }

        /// <summary>
        /// Ends any drag and rebuilds _InnerPointList by walking each segment one row at a time.
        /// For each whole step in Y it solves the line equation for X and fills any horizontal gap
        /// from the previous row's last pixel. It then adds one pixel when X is whole, or the
        /// floor/floor+1 pair when it is not. Vertical and horizontal segments are stepped
        /// directly, and each segment starts one step past its first vertex, which was already
        /// added.
        /// </summary>
        public void EndMoveAnalyser()
        {   
            // The drag has ended, so later MovePosition calls move nothing until the next press.
            _CurrMoveType = MoveType.None;
            _InnerPointList.Clear();
            #region bresenham
            int pointCnt = _pointList.Count;
            Point prePoint, curPoint;
            double x0, x1, y0, y1;
            double m, b, x;
            // connectFlag tells the next row how far back to start filling horizontal gaps. 1
            // means the last row ended on one exact pixel, as every segment does at its end
            // point, 2 means it ended on a floor/floor+1 pair, and 0 means no gap filling.
            int connectFlag = 1;
            // Seeds the walk with the first vertex; the List indexer throws here if _pointList is
            // empty.
            prePoint = _pointList[0];
            _InnerPointList.Add(prePoint);
            for (int ii = 1; ii < pointCnt; ii++)
            {
                curPoint = _pointList[ii];
                x0 = prePoint.X;
                x1 = curPoint.X;
                y0 = prePoint.Y;
                y1 = curPoint.Y;
                // For a vertical segment the slope would divide by zero, so Y is stepped directly
                // at a fixed X.
                if (x0 == x1)
                {
                    if (y0 <= y1)
                    {
                        for (double yy = y0 + 1; yy <= y1; yy++)
                        {
                            _InnerPointList.Add(new Point(x0, yy));
                        }
                    }
                    else
                    {
                        for (double yy = y0 - 1; yy >= y1; yy--)
                        {
                            _InnerPointList.Add(new Point(x0, yy));
                        }
                    }
                    connectFlag = 1;
                }
                else
                {
                    // Describes the line as y = m*x + b through both vertices; b is chosen so that
                    // y0 = m*x0 + b. Example: (0,0) to (4,2) gives m 0.5 and b 0.
                    m = (y1 - y0) / (x1 - x0);
                    b = (x1 * y0 - x0 * y1) / (x1 - x0);
                    // Walks the rows after y0 up to y1. Continuing (0,0) to (4,2): yy 1 gives x 2,
                    // the fill from last X 0 adds (1,1), then (2,1) is whole. yy 2 gives x 4, the
                    // fill adds (3,2), then (4,2). Pixels: (0,0),(1,1),(2,1),(3,2),(4,2).
                    if (y0 < y1)
                    {
                        for (double yy = y0 + 1; yy <= y1; yy++)
                        {
                            x = (yy - b) / m;
                            if (connectFlag != 0)
                            {
                                // With m > 0 and Y rising, X grows, so the gap is filled
                                // rightwards from one past the last pixel. With m < 0 it is filled
                                // leftwards, starting connectFlag back, so the lower pixel of a
                                // floor/floor+1 pair is stepped over instead of added again.
                                if (m > 0)
                                {
                                    for (double xx = _InnerPointList[_InnerPointList.Count - 1].X + 1; xx < x; xx++)
                                    {
                                        _InnerPointList.Add(new Point(xx, yy));
                                    }
                                }
                                else
                                {
                                    for (double xx = _InnerPointList[_InnerPointList.Count - 1].X - connectFlag; xx > x; xx--)
                                    {
                                        _InnerPointList.Add(new Point(xx, yy));
                                    }
                                }
                            }
                            // A whole X hits exactly one pixel; otherwise both neighbours are
                            // taken. The int cast truncates toward zero.
                            if (x % 1 == 0)
                            {
                                _InnerPointList.Add(new Point(x, yy));
                                connectFlag = 1;
                            }
                            else
                            {
                                int xN = (int)x;
                                _InnerPointList.Add(new Point(xN, yy));
                                _InnerPointList.Add(new Point(xN + 1, yy));
                                connectFlag = 2;
                            }
                        }
                    }
                    else if (y0 > y1)
                    {
                        // Rows with Y falling mirror the branch above. With m > 0, X shrinks, so
                        // the fill runs leftwards starting connectFlag back; with m < 0 it runs
                        // rightwards from one past the last pixel.
                        for (double yy = y0 - 1; yy >= y1; yy--)
                        {
                            x = (yy - b) / m;
                            if (connectFlag != 0)
                            {
                                if (m > 0)
                                {
                                    for (double xx = _InnerPointList[_InnerPointList.Count - 1].X - connectFlag; xx > x; xx--)
                                    {
                                        _InnerPointList.Add(new Point(xx, yy));
                                    }
                                }
                                else
                                {
                                    for (double xx = _InnerPointList[_InnerPointList.Count - 1].X + 1; xx < x; xx++)
                                    {
                                        _InnerPointList.Add(new Point(xx, yy));
                                    }
                                }
                            }
                            if (x % 1 == 0)
                            {
                                _InnerPointList.Add(new Point(x, yy));
                                connectFlag = 1;
                            }
                            else
                            {
                                int xN = (int)x;
                                _InnerPointList.Add(new Point(xN, yy));
                                _InnerPointList.Add(new Point(xN + 1, yy));
                                connectFlag = 2;
                            }
                        }
                    }
                    else
                    {
                        // For a horizontal segment m is 0, so X cannot be solved from Y; X is
                        // stepped directly at a fixed Y.
                        if (x0 < x1)
                        {
                            for (double xx = x0 + 1; xx <= x1; xx++)
                            {
                                _InnerPointList.Add(new Point(xx, y0));
                            }
                        }
                        else
                        {
                            for (double xx = x0 - 1; xx >= x1; xx--)
                            {
                                _InnerPointList.Add(new Point(xx, y0));
                            }
                        }
                    }
                    // The segment ends on its end point, so the first row of the next segment
                    // fills its gap from that one pixel.
                    connectFlag = 1;
                }
                prePoint = curPoint;
            }
            // The walk order is thrown away, and callers get the pixels in raster order, row by
            // row and left to right.
            var sortedPointList = from c in _InnerPointList
                                  orderby c.Y, c.X
                                  select c;
            _InnerPointList = sortedPointList.ToList<Point>();
			#endregion
            // Only a drag that really moved something is reported. The flag is cleared before the
            // event is raised.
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
        /// Returns the live list itself, not a copy; changes made through it do not reach
        /// polyline1, the handles or the pixel list.
        /// </summary>
        public List<Point> GetAnalyserPosition()
        {
            return _pointList;
        }

        /// <summary>
        /// True while an add or delete storyboard runs, or while add-point mode is on, so the owner
        /// can see that an edit is in progress inside the control.
        /// </summary>
        public bool IsInnerOperationOn
        {
            get
            {
                if (_AnimationOn || _AddPointAction)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion

        /// <summary>
        /// Ends the double-click window: the press count starts over and the timer stops until the
        /// next press starts it.
        /// </summary>
        private void _doubleClickTimer_Tick(object sender, EventArgs e)
        {
            _doubleClick = 0;
            _doubleClickTimer.Stop();
        }

        /// <summary>
        /// Handles three cases. During an animation the press is ignored, and in add-point mode the
        /// click adds a vertex at that spot. Otherwise the press is counted: a second press inside
        /// the window enters add-point mode, and any other press starts a drag.
        /// </summary>
        private void Layout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_AnimationOn)
            {
                //No Response
            }
            else if (_AddPointAction)
            {
                Point cliPoint = e.GetPosition(Layout);
                AddNewPoint(cliPoint);
            }
            else
            {
                _doubleClick ++;
                _doubleClickTimer.Start();
                if (_doubleClick >= 2)
                {
                    // The first press of the pair has already set a drag mode, which stays set.
                    // The last child, the last vertex's handle, pulses with its Amplify
                    // storyboard. A transparent background makes the empty parts of Layout
                    // hit-testable, so a click anywhere in the grid reaches this handler.
                    _AddPointAction = true;
                    MovePointControl movePointControl = Layout.Children[Layout.Children.Count - 1] as MovePointControl;
                    ((Storyboard)movePointControl.Resources["Amplify"]).Begin();
                    Layout.Background = new SolidColorBrush(Colors.Transparent);
                    this.Cursor = Cursors.ArrowCD;

                }
                else
                {
                    // A press on a handle drags that one vertex, and the handle's child index
                    // minus one is its vertex index.
                    for (int ii = 0; ii < Layout.Children.Count; ii++)
                    {
                        if (Layout.Children[ii] is MovePointControl)
                        {
                            if (Layout.Children[ii].IsMouseOver == true)
                            {
                                _CurrMoveType = MoveType.PointMove;
                                _MovePointIndex = ii - 1;
                                return;
                            }
                        }
                    }
                    // A press anywhere else on the control drags the whole line.
                    _MovePointIndex = -1;
                    _CurrMoveType = MoveType.WholeMove;
                }
            }
            
        }

        /// <summary>
        /// Only sets the cursor: ArrowCD in add-point mode, SizeAll over a handle of a selected
        /// line, and Hand otherwise.
        /// </summary>
        private void Layout_MouseMove(object sender, MouseEventArgs e)
        {
            if (_AnimationOn)
            {
                //No Response
            }
            else 
            {
                if (_Selected == true)
                {
                    if (_AddPointAction)
                    {
                        this.Cursor = Cursors.ArrowCD;
                        return;//in case Mouse over from internal analyser to AnalyserLine, the grid must change to transparent for every point set mouse event
                    }
                    for (int ii = 0; ii < Layout.Children.Count; ii++)
                    {
                        if (Layout.Children[ii] is MovePointControl)
                        {
                            if (Layout.Children[ii].IsMouseOver == true)
                            {
                                this.Cursor = Cursors.SizeAll;
                                return;
                            }
                        }
                    }
                    this.Cursor = Cursors.Hand;
                }
                else
                {
                    this.Cursor = Cursors.Hand;
                }
            }
        }

        /// <summary>
        /// A right click either leaves add-point mode or deletes the vertex under the pointer.
        /// Deletion needs at least three vertices, so at least two always remain.
        /// </summary>
        private void Layout_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_AnimationOn)
            {
                //No Response
            }
            else
            {
                Point cliPoint = e.GetPosition(Layout);
                if (_AddPointAction)
                {
                    CancelNewPoint();
                }
                else
                {
                    if (_pointList.Count >= 3)
                    {
                        bool found = false;
                        // The filter records the first MovePointControl that the hit-test walk
                        // reaches and stops the walk. The match is on the exact type, so
                        // subclasses are not matched, and found stays false if no handle is
                        // reached.
                        VisualTreeHelper.HitTest(this, f =>
                            {
                                if (f.GetType() == typeof(MovePointControl))
                                {
                                    found = true;
                                    _DelMovePointControl = (MovePointControl)f;
                                    return HitTestFilterBehavior.Stop;
                                }
                                return HitTestFilterBehavior.Continue;
                            }, g =>
                            {
                                return HitTestResultBehavior.Stop;
                            }, new PointHitTestParameters(cliPoint));
                        if (found)
                        {
                            DeletePoint();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the add animation with a new handle at the click and a temporary line from the
        /// current last vertex to it. Both take the names that AddPointAnimation's children 0 and 2
        /// target, and they are registered in this control's name scope so the storyboard can find
        /// them. The vertex is committed only in AddPointAnimation_Completed, which relies on the
        /// line being the last child and the new handle the one before it.
        /// </summary>
        private void AddNewPoint(Point point)
        {
            MovePointControl tempMovePointControl = Layout.Children[Layout.Children.Count - 1] as MovePointControl;
            ((Storyboard)tempMovePointControl.Resources["Amplify"]).Stop();
            MovePointControl movePointControl = new MovePointControl();
            movePointControl.Name = ((Storyboard)Resources["AddPointAnimation"]).Children[0].GetValue(Storyboard.TargetNameProperty).ToString();
            movePointControl.Margin = new Thickness(point.X - movePointControl.Width / 2, point.Y - movePointControl.Height / 2, 0, 0);
            Layout.Children.Add(movePointControl);
            MoveLineControl moveLineControl = new MoveLineControl();
            // A ZIndex of -1 draws the temporary line beneath the handles.
            moveLineControl.SetValue(Canvas.ZIndexProperty, -1);
            moveLineControl.Name = ((Storyboard)Resources["AddPointAnimation"]).Children[2].GetValue(Storyboard.TargetNameProperty).ToString();
            moveLineControl.SetPoint(_pointList[_pointList.Count - 1].X, _pointList[_pointList.Count - 1].Y, point.X, point.Y);
            Layout.Children.Add(moveLineControl);

            RegisterName(movePointControl.Name, movePointControl);
            RegisterName(moveLineControl.Name, moveLineControl);
            // Blocks all mouse handling until AddPointAnimation_Completed clears it.
            _AnimationOn = true;
            ((Storyboard)Resources["AddPointAnimation"]).Begin();
            this.Cursor = Cursors.None;

        }
        /// <summary>
        /// Leaves add-point mode: the last handle stops pulsing, and a null background stops empty
        /// areas from catching clicks.
        /// </summary>
        private void CancelNewPoint()
        {
            _AddPointAction = false;
            MovePointControl tempMovePointControl = Layout.Children[Layout.Children.Count - 1] as MovePointControl;
            ((Storyboard)tempMovePointControl.Resources["Amplify"]).Stop();
            Layout.Background = null;
        }
        /// <summary>
        /// Commits the new vertex. It removes the temporary line, frees both names so the next add
        /// can register them again, and recovers the vertex from the handle's centre. The vertex is
        /// appended to _pointList and the polyline. Add-point mode stays on, so the new last handle
        /// pulses and later clicks extend the line from it. The pixel list is rebuilt before input
        /// is allowed again.
        /// </summary>
        private void AddPointAnimation_Completed(object sender, EventArgs e)
        {
            UnregisterName(((MoveLineControl)Layout.Children[Layout.Children.Count - 1]).Name);
            Layout.Children.RemoveAt(Layout.Children.Count - 1);
            // The new handle stays as a child; only its name is released.
            UnregisterName(((MovePointControl)Layout.Children[Layout.Children.Count - 1]).Name);
            MovePointControl tempMovePointControl = Layout.Children[Layout.Children.Count - 1] as MovePointControl;
            Point realPoint;
            realPoint = new Point(tempMovePointControl.Margin.Left + tempMovePointControl.Width / 2, tempMovePointControl.Margin.Top + tempMovePointControl.Height / 2);
            _pointList.Add(realPoint);
            polyline1.Points.Add(realPoint);
            ((Storyboard)Resources["AddPointAnimation"]).Stop();
            ((Storyboard)tempMovePointControl.Resources["Amplify"]).Begin();
            EndMoveAnalyser();
            _AnimationOn = false;
            if (OnInnerOperationStatusChanged != null)
            {
                OnInnerOperationStatusChanged(this, null);
            }
        }
        /// <summary>
        /// Finishes a deletion. For an end vertex, DeletePoint already removed it, so only the
        /// temporary last-child line and the handle go. For an inner vertex, the vertex is removed
        /// here from both lists, every MoveLineControl overlay is dropped and the polyline is shown
        /// again. Both paths then re-enable input, clear the transparent background, rebuild the
        /// pixel list and raise the status event.
        /// </summary>
        private void LineDisappear_Completed(object sender, EventArgs e)
        {
            if (_DelType == DelType.LineCap)
            {
                UnregisterName(((MoveLineControl)Layout.Children[Layout.Children.Count - 1]).Name);
                Layout.Children.RemoveAt(Layout.Children.Count - 1);
                UnregisterName(_DelMovePointControl.Name);
                Layout.Children.Remove(_DelMovePointControl);
                ((Storyboard)Resources["LineCapDisappear"]).Stop();
            }
            else
            {
                Point delPoint;
                int ii;
                // The vertex is recovered from the handle's centre, the same way DeletePoint
                // computed it.
                delPoint = new Point(_DelMovePointControl.Margin.Left + _DelMovePointControl.Width / 2, _DelMovePointControl.Margin.Top + _DelMovePointControl.Height / 2);
                UnregisterName(_DelMovePointControl.Name);
                Layout.Children.Remove(_DelMovePointControl);
                _pointList.Remove(delPoint);
                polyline1.Points.Remove(delPoint);
                // Only the three lines that DeletePoint registered carry names; the other segment
                // overlays were added without one.
                UnregisterName(((Storyboard)Resources["LineJoinDisappear"]).Children[2].GetValue(Storyboard.TargetNameProperty).ToString());
                UnregisterName(((Storyboard)Resources["LineJoinDisappear"]).Children[4].GetValue(Storyboard.TargetNameProperty).ToString());
                UnregisterName(((Storyboard)Resources["LineJoinDisappear"]).Children[6].GetValue(Storyboard.TargetNameProperty).ToString());
                // Stepping ii back after a removal keeps the loop on the child that moved into the
                // freed slot.
                for (ii = 0; ii < Layout.Children.Count; ii++)
                {
                    if (Layout.Children[ii] is MoveLineControl)
                    {
                        Layout.Children.Remove(Layout.Children[ii]);
                        ii--;
                    }
                }
                ((Storyboard)Resources["LineJoinDisappear"]).Stop();
                polyline1.Visibility = Visibility.Visible;
            }
            _AnimationOn = false;
            Layout.Background = null;
            EndMoveAnalyser();
            if (OnInnerOperationStatusChanged != null)
            {
                OnInnerOperationStatusChanged(this, null);
            }
        }

        /// <summary>
        /// Deletes the vertex under _DelMovePointControl, found by turning the handle's centre back
        /// into a vertex and looking it up by value. An end vertex is removed at once, and a
        /// temporary line from the new end to it runs LineCapDisappear. An inner vertex stays in
        /// the lists until the animation ends. Meanwhile the polyline is hidden and redrawn as one
        /// overlay per segment, with the two segments meeting at the vertex and a bridge between
        /// its neighbours named for LineJoinDisappear.
        /// </summary>
        private void DeletePoint()
        {
            Point delPoint;
            int ii;
            MoveLineControl moveLineControl;
            delPoint = new Point(_DelMovePointControl.Margin.Left + _DelMovePointControl.Width / 2, _DelMovePointControl.Margin.Top + _DelMovePointControl.Height / 2);
            int index = _pointList.IndexOf(delPoint);
            // Example: with four vertices, index 0 or 3 is a cap, and index 1 or 2 is a join.
            if (index == 0 || index == _pointList.Count - 1) //LineCap
            {
                _DelType = DelType.LineCap;
                _pointList.Remove(delPoint);
                polyline1.Points.Remove(delPoint);
                moveLineControl = new MoveLineControl();
                moveLineControl.Name = ((Storyboard)Resources["LineCapDisappear"]).Children[2].GetValue(Storyboard.TargetNameProperty).ToString();
                RegisterName(moveLineControl.Name, moveLineControl);
                // After the removal, the new end is index 0 if the first vertex was deleted, or
                // the new last index otherwise.
                if (index == 0)
                {
                    moveLineControl.SetPoint(_pointList[0].X, _pointList[0].Y, delPoint.X, delPoint.Y);
                }
                else
                {
                    moveLineControl.SetPoint(_pointList[_pointList.Count - 1].X, _pointList[_pointList.Count - 1].Y, delPoint.X, delPoint.Y);
                }
                moveLineControl.SetNormalScale();
                moveLineControl.SetValue(Canvas.ZIndexProperty, -1);
                Layout.Children.Add(moveLineControl);
                // The handle takes the name the storyboard targets; LineDisappear_Completed
                // removes it from Layout.
                _DelMovePointControl.Name = ((Storyboard)Resources["LineCapDisappear"]).Children[0].GetValue(Storyboard.TargetNameProperty).ToString();
                RegisterName(_DelMovePointControl.Name, _DelMovePointControl);
                _AnimationOn = true;
                ((Storyboard)Resources["LineCapDisappear"]).Begin();
            }
            else //LineJoin
            {
                _DelType = DelType.LineJoin;
                _DelMovePointControl.Name = ((Storyboard)Resources["LineJoinDisappear"]).Children[0].GetValue(Storyboard.TargetNameProperty).ToString();
                RegisterName(_DelMovePointControl.Name, _DelMovePointControl);
                for (ii = 0; ii < _pointList.Count - 1; ii++)
                {
                    moveLineControl = new MoveLineControl();
                    moveLineControl.SetPoint(_pointList[ii].X, _pointList[ii].Y, _pointList[ii + 1].X, _pointList[ii + 1].Y);
                    moveLineControl.SetNormalScale();
                    moveLineControl.SetValue(Canvas.ZIndexProperty, -1);
                    // Segment index-1 runs into the deleted vertex and segment index leaves it.
                    // Example: deleting index 2 names segment 1 (vertex 1 to 2) and segment 2
                    // (vertex 2 to 3).
                    if (ii == index - 1 || ii == index)
                    {
                        if (ii == index - 1)
                        {
                            moveLineControl.Name = ((Storyboard)Resources["LineJoinDisappear"]).Children[2].GetValue(Storyboard.TargetNameProperty).ToString();
                            RegisterName(moveLineControl.Name, moveLineControl);
                        }
                        else
                        {
                            moveLineControl.Name = ((Storyboard)Resources["LineJoinDisappear"]).Children[4].GetValue(Storyboard.TargetNameProperty).ToString();
                            RegisterName(moveLineControl.Name, moveLineControl);
                        }
                    }
                    Layout.Children.Add(moveLineControl);
                }
                // The bridge joins the deleted vertex's two neighbours directly and is added after
                // all the segment overlays.
                moveLineControl = new MoveLineControl();
                moveLineControl.Name = ((Storyboard)Resources["LineJoinDisappear"]).Children[6].GetValue(Storyboard.TargetNameProperty).ToString();
                RegisterName(moveLineControl.Name, moveLineControl); 
                moveLineControl.SetPoint(_pointList[index - 1].X, _pointList[index - 1].Y, _pointList[index + 1].X, _pointList[index + 1].Y);
                moveLineControl.SetValue(Canvas.ZIndexProperty, -1);
                Layout.Children.Add(moveLineControl);
                // The overlays stand in for the polyline while the animation runs.
                polyline1.Visibility = Visibility.Hidden;
                _AnimationOn = true;
                ((Storyboard)Resources["LineJoinDisappear"]).Begin();
            }
            // The transparent background makes the whole Layout catch the mouse while the
            // animation blocks input. The cursor stays hidden until Layout_MouseMove sets one
            // again after input is allowed.
            Layout.Background = new SolidColorBrush(Colors.Transparent);
            this.Cursor = Cursors.None;

        }

        
    }
}
