/*
 * A WPF user control that draws an elliptical analysis region on a parent Grid, lets the user drag
 * it whole or resize it by one of four edge handles, and lists the whole-pixel points inside the
 * ellipse. AddAnalyser builds the ellipse geometry from two corner points and places the control
 * by its Margin, Width and Height. A mouse press picks a drag mode, MovePosition applies clamped
 * offsets while that mode is set, and EndMoveAnalyser clears the mode, rebuilds the pixel list and
 * reports a moved region. The geometry and the control's box are kept in step on every move, but
 * the pixel list changes only in EndMoveAnalyser.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace PelmeVik.MeasureControlLib
{
    /// <summary>
    /// AnalyserCircle.xaml 的交互逻辑
    /// </summary>
    public partial class AnalyserCircle : UserControl, baseAnalyser
    {
        /// <summary>
        /// Raised with null event args when the "Loaded" storyboard resource completes.
        /// </summary>
        public event EventHandler OnAnalyserLoaded;
        /// <summary>
        /// Raised from EndMoveAnalyser, only when PositionChanged was set, after the new pixel list
        /// is built.
        /// </summary>
        public event EventHandler OnAnalyserPositionChanged;
        public event EventHandler OnInnerOperationStatusChanged;

        /// <summary>
        /// Drag mode chosen by the last mouse press; while it is None, MovePosition changes
        /// nothing.
        /// </summary>
        private enum MoveType
        {
            None,
            WholeMove,      //移动分析器
            Left,           //左边，调整分析器形状左偏
            Top,            //顶边，调整分析器形状上偏
            Right,          //右边，调整分析器形状右偏
            Bottom,         //底边，调整分析器形状下偏
        }

        /// <summary>
        /// Part of the minimum size: an edge drag is refused when the new width or height would be
        /// at or below 2 × (stroke thickness + ellipse left margin + extra).
        /// </summary>
        private const int extra = 3;        //控制点和分析器形状之间的距离

        private bool _Selected;
        private object _Data;
        /// <summary>
        /// Points inside the ellipse, ordered by Y and then X, rebuilt only by EndMoveAnalyser.
        /// </summary>
        private List<Point> _InnerPointList = new List<Point>();
        /// <summary>
        /// Ellipse in the parent Grid's coordinates, because the control's Margin is derived from
        /// its Bounds. It is created in AddAnalyser, and most members read it, so AddAnalyser must
        /// run before them.
        /// </summary>
        private System.Windows.Media.EllipseGeometry displayCircle;
        private MoveType _CurrMoveType = MoveType.None;

        /// <summary>
        /// Needs a Storyboard resource keyed "Loaded"; its Completed event is what raises
        /// OnAnalyserLoaded.
        /// </summary>
        internal AnalyserCircle()
        {
            InitializeComponent();
            ((System.Windows.Media.Animation.Storyboard)this.Resources["Loaded"]).Completed += new EventHandler(Loaded_Completed);
        }

        private void Loaded_Completed(object sender, EventArgs e)
        {
            if (OnAnalyserLoaded != null)
            {
                OnAnalyserLoaded(this, null);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The four handles are registered by name so that the mouse handlers can find them
            // with Layout.FindName("Left") and the others. They are added after Layout's existing
            // children and stay collapsed until the control is selected.
            MovePointControl _mcleft = new MovePointControl { Name = "Left" };
            this.RegisterName(_mcleft.Name, _mcleft);//为动态创建的标签命名
            _mcleft.HorizontalAlignment = HorizontalAlignment.Left;
            _mcleft.VerticalAlignment = VerticalAlignment.Center;
            _mcleft.Visibility = Visibility.Collapsed;
            Layout.Children.Add(_mcleft);

            MovePointControl _mcright = new MovePointControl { Name = "Right" };
            this.RegisterName(_mcright.Name, _mcright);//为动态创建的标签命名
            _mcright.HorizontalAlignment = HorizontalAlignment.Right;
            _mcright.VerticalAlignment = VerticalAlignment.Center;
            _mcright.Visibility = Visibility.Collapsed;
            Layout.Children.Add(_mcright);

            MovePointControl _mctop = new MovePointControl { Name = "Top" };
            this.RegisterName(_mctop.Name, _mctop);//为动态创建的标签命名
            _mctop.HorizontalAlignment = HorizontalAlignment.Center;
            _mctop.VerticalAlignment = VerticalAlignment.Top;
            _mctop.Visibility = Visibility.Collapsed;
            Layout.Children.Add(_mctop);

            MovePointControl _mcbottom = new MovePointControl { Name = "Bottom" };
            this.RegisterName(_mcbottom.Name, _mcbottom);//为动态创建的标签命名
            _mcbottom.HorizontalAlignment = HorizontalAlignment.Center;
            _mcbottom.VerticalAlignment = VerticalAlignment.Bottom;
            _mcbottom.Visibility = Visibility.Collapsed;
            Layout.Children.Add(_mcbottom);
        }

        #region Interface
        #region public
        /// <summary>
        /// Acts only on a real change. Canvas.ZIndex is the same attached property as Panel.ZIndex,
        /// so it also puts a selected analyser (10) above unselected ones (0) inside the parent
        /// Grid. The first child of Layout is left alone; every later child, which includes the
        /// four handles, is shown or collapsed.
        /// </summary>
        public void SetSelected(bool selected)
        {
            if (_Selected != selected)
            {
                _Selected = selected;
                if (_Selected)
                {
                    SetValue(Canvas.ZIndexProperty, 10);
                    for (int i = 0; i < Layout.Children.Count; i++)
                    {
                        if (i == 0)
                        {
                            continue;
                        }
                        Layout.Children[i].Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    SetValue(Canvas.ZIndexProperty, 0);
                    for (int i = 0; i < Layout.Children.Count; i++)
                    {
                        if (i == 0)
                        {
                            continue;
                        }
                        Layout.Children[i].Visibility = Visibility.Collapsed;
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
        /// WPF's IsMouseOver is also true when the pointer is over any child element, such as a
        /// handle.
        /// </summary>
        public bool IsMouseOnControl
        {
            get
            {
                return this.IsMouseOver;
            }
        }
        #endregion

        #region internal
        /// <summary>
        /// pointList[0] and pointList[1] are opposite corners and may come in either order; the
        /// centre is their midpoint and each radius is half their distance. Example: (10,20) and
        /// (50,40) give centre (30,30), RadiusX 20 and RadiusY 10. EndMoveAnalyser is called at
        /// once so that the pixel list exists before the control is shown.
        /// </summary>
        public void AddAnalyser(Grid parent, List<Point> pointList)
        {
            displayCircle = new System.Windows.Media.EllipseGeometry(new Point((pointList[0].X + pointList[1].X) / 2, (pointList[0].Y + pointList[1].Y) / 2),
                Math.Abs((pointList[0].X - pointList[1].X) / 2), Math.Abs((pointList[0].Y - pointList[1].Y) / 2));
            EndMoveAnalyser();

            // The control is larger than the ellipse by the ellipse margin plus half the stroke on
            // each side, cut to an int, so the stroke is centred on the geometry's edge. Example:
            // margin 5 and stroke 2 give 6, so bounds of 40×20 at (10,20) give Width 52, Height 32
            // and Margin (4,14).
            int _halfStroke = (int)(ellipse.Margin.Left + ellipse.StrokeThickness / 2);
            this.Width = displayCircle.Bounds.Width + 2 * _halfStroke;
            this.Height = displayCircle.Bounds.Height + 2 * _halfStroke;

            this.Margin = new Thickness(displayCircle.Bounds.Left - _halfStroke, displayCircle.Bounds.Top - _halfStroke, 0, 0);
            parent.Children.Add(this);
        }

        public void RemoveAnalyser(Grid parent)
        {
            parent.Children.Remove(this);
        }

        /// <summary>
        /// The offsets are in parent pixels. Each mode clamps its offset so the control stays
        /// between 0 and the parent's ActualWidth/ActualHeight minus 1. Because these are else-if
        /// branches, only one limit is tested per axis.
        /// </summary>
        public void MovePosition(Grid parent, int offsetX, int offsetY)
        {
            if (_CurrMoveType != MoveType.None)
            {
                if (_CurrMoveType == MoveType.WholeMove)
                {
                    // Example: parent width 200, Margin.Left 140, Width 52 and offsetX 20 give 212
                    // > 199, so offsetX becomes 199 − 140 − 52 = 7.
                    if (Margin.Left + this.Width + offsetX > parent.ActualWidth - 1)
                    {
                        offsetX = (int)(parent.ActualWidth - 1 - Margin.Left - this.Width);
                    }
                    else if (Margin.Left + offsetX < 0)
                    {
                        offsetX = -(int)Margin.Left;
                    }
                    if (Margin.Top + this.Height + offsetY > parent.ActualHeight - 1)
                    {
                        offsetY = (int)(parent.ActualHeight - 1 - Margin.Top - this.Height);
                    }
                    else if (Margin.Top + offsetY < 0)
                    {
                        offsetY = -(int)Margin.Top;
                    }
                    this.Margin = new Thickness(Margin.Left + offsetX, Margin.Top + offsetY, 0, 0);
                }
                else if (_CurrMoveType == MoveType.Left)
                {
                    // The left edge moves while the right edge stays put, because the Margin and
                    // Width change by opposite amounts. Example: stroke 2, margin 5 and extra 3
                    // give a minimum of 20, so Width 25 with offsetX 6 would leave 19; the offset
                    // becomes 0 and nothing moves.
                    if (this.Margin.Left + offsetX < 0)
                    {
                        offsetX = -(int)this.Margin.Left;
                    }
                    else if (this.Width - offsetX <= 2 * (ellipse.StrokeThickness + ellipse.Margin.Left + extra))
                    {
                        offsetX = 0;
                    }
                    this.Margin = new Thickness(this.Margin.Left + offsetX, this.Margin.Top, 0, 0);
                    Width -= offsetX;
                }
                else if (_CurrMoveType == MoveType.Top)
                {
                    if (this.Margin.Top + offsetY < 0)
                    {
                        offsetY = -(int)this.Margin.Top;
                    }
                    else if (this.Height - offsetY <= 2 * (ellipse.StrokeThickness + ellipse.Margin.Left + extra))
                    {
                        offsetY = 0;
                    }
                    this.Margin = new Thickness(this.Margin.Left, this.Margin.Top + offsetY, 0, 0);
                    Height -= offsetY;
                }
                else if (_CurrMoveType == MoveType.Right)
                {
                    // Only Width changes here, because the left edge (Margin.Left) stays fixed.
                    if (this.Margin.Left + this.Width + offsetX > parent.ActualWidth - 1)
                    {
                        offsetX = (int)(parent.ActualWidth - 1 - this.Margin.Left - this.Width);
                    }
                    else if (this.Width + offsetX <= 2 * (ellipse.StrokeThickness + ellipse.Margin.Left + extra))
                    {
                        offsetX = 0;
                    }
                    Width += offsetX;
                }
                else if (_CurrMoveType == MoveType.Bottom)
                {
                    if (this.Margin.Top + this.Height + offsetY > parent.ActualHeight - 1)
                    {
                        offsetY = (int)(parent.ActualHeight - 1 - this.Margin.Top - this.Height);
                    }
                    else if (this.Height + offsetY <= 2 * (ellipse.StrokeThickness + ellipse.Margin.Left + extra))
                    {
                        offsetY = 0;
                    }
                    Height += offsetY;
                }
                // Rebuilds the geometry from the control box, the reverse of the layout in
                // AddAnalyser, so hit tests and GetAnalyserPosition follow the drag while the
                // pixel list still holds its old points.
                int _halfStroke = (int)(ellipse.Margin.Left + ellipse.StrokeThickness / 2);
                var _bounds = new Rect(this.Margin.Left + _halfStroke, this.Margin.Top + _halfStroke, this.Width - 2 * _halfStroke, this.Height - 2 * _halfStroke);
                displayCircle.Center = new Point((_bounds.Left + _bounds.Right) / 2, (_bounds.Top + _bounds.Bottom) / 2);
                displayCircle.RadiusX = _bounds.Width / 2;
                displayCircle.RadiusY = _bounds.Height / 2;
                // The flag is set when either clamped offset is nonzero, and it is cleared only by
                // EndMoveAnalyser.
                if (offsetX != 0 || offsetY != 0)
                {
                    PositionChanged = true;
                }
            }
        }

        /// <summary>
        /// A cheap bounding-box test runs before the exact FillContains test. The point must be in
        /// the parent Grid's coordinates, the same space as the geometry.
        /// </summary>
        public bool IsPositionOnControl(Point point)
        {
            if (displayCircle.Bounds.Left <= point.X && displayCircle.Bounds.Right >= point.X && displayCircle.Bounds.Top <= point.Y && displayCircle.Bounds.Bottom >= point.Y)
            {
                return displayCircle.FillContains(point);
            }
            return false;
        }

        /// <summary>
        /// Gives an array of the list as of the last EndMoveAnalyser, not the shape during a drag.
        /// </summary>
        public Point[] GetAnalyserPixels()
        {
            return _InnerPointList.ToArray();
        }

        public bool PositionChanged { get; set; }

        public void EndMoveAnalyser()
        {
            // The drag has ended, so later MovePosition calls move nothing until the next press.
            _CurrMoveType = MoveType.None;
            _InnerPointList.Clear();

            // The centre is cut to an int so that every listed point falls on a whole pixel.
            int _centerX = (int)(displayCircle.Bounds.Left + displayCircle.Bounds.Width / 2);
            int _centerY = (int)(displayCircle.Bounds.Top + displayCircle.Bounds.Height / 2);

            // _rx and _ry hold the squared half width and squared half height. The test i²·_ry +
            // j²·_rx ≥ _c is the ellipse equation x²/a² + y²/b² ≥ 1 multiplied through by a²b².
            double _rx = Math.Pow(displayCircle.Bounds.Width / 2, 2);
            double _ry = Math.Pow(displayCircle.Bounds.Height / 2, 2);
            double _c = _rx * _ry;

            int _x = 0;
            int _middle = (int)(displayCircle.Bounds.Height / 2);
            int _radius = (int)(displayCircle.Bounds.Width / 2);
            double _h;
            // Scan rows from the horizontal middle (j = half height) up to the top (j = 0). In
            // each row, find the first x offset i that lies on or outside the ellipse, then fill
            // the span centreX−i..centreX+i on both mirrored rows centreY+j and centreY−j (one row
            // at j = 0).
            for (int j = _middle; j >= 0; j--)
            {
                for (int i = _x; i <= _radius; i++)
                {
                    // Example: bounds 4×2 give _rx 4, _ry 1, _c 4, _middle 1 and _radius 2. For
                    // j=1, i=0 gives 4 ≥ 4, which adds (cx, cy±1). For j=0, i=0 and 1 fall short
                    // and i=2 reaches the radius, which adds cx−2..cx+2, so 7 points in all.
                    _h = Math.Pow(i, 2) * _ry + Math.Pow(j, 2) * _rx;
                    // A row in which every offset below the radius lies inside gets the full
                    // span up to the radius.
                    if (_h >= _c || i == _radius)
                    {
                        for (int k = _centerX - i; k <= _centerX + i; k++)
                        {
                            _InnerPointList.Add(new Point(k, _centerY + j));
                            if (j != 0)
                                _InnerPointList.Add(new Point(k, _centerY - j));
                        }
                        // Rows nearer j = 0 are never narrower, so the next row's search starts
                        // from this i instead of 0.
                        _x = i;
                        break;
                    }
                }
            }
            // Makes sure the list holds at least the centre point.
            if (_InnerPointList.Count == 0)
            {
                _InnerPointList.Add(new Point(_centerX, _centerY));
            }

            // Puts the points in row-major order, top row first and left to right in each row.
            _InnerPointList = _InnerPointList.OrderBy(c => c.Y).ThenBy(c => c.X).ToList();

            // The flag is cleared before the event is raised, and the pixel list is already
            // rebuilt, so handlers that call GetAnalyserPixels see the new set.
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
        /// Returns the top-left and bottom-right corners, the same two-point form that AddAnalyser
        /// accepts.
        /// </summary>
        public List<Point> GetAnalyserPosition()
        {
            List<Point> pointList = new List<Point>();
            pointList.Add(new Point(displayCircle.Center.X - displayCircle.RadiusX, displayCircle.Center.Y - displayCircle.RadiusY));
            pointList.Add(new Point(displayCircle.Center.X + displayCircle.RadiusX, displayCircle.Center.Y + displayCircle.RadiusY));
            return pointList;
        }

        /// <summary>
        /// This analyser has no inner operation, so the result is always false.
        /// </summary>
        public bool IsInnerOperationOn
        {
            get
            {
                return false;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// The handles are checked before the WholeMove element, so a press over a handle resizes
        /// and does not drag. A press over none of them leaves the current mode unchanged.
        /// </summary>
        private void Layout_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (((Control)Layout.FindName("Left")).IsMouseOver)
            {
                _CurrMoveType = MoveType.Left;
            }
            else if (((Control)Layout.FindName("Top")).IsMouseOver)
            {
                _CurrMoveType = MoveType.Top;
            }
            else if (((Control)Layout.FindName("Right")).IsMouseOver)
            {
                _CurrMoveType = MoveType.Right;
            }
            else if (((Control)Layout.FindName("Bottom")).IsMouseOver)
            {
                _CurrMoveType = MoveType.Bottom;
            }
            else if (WholeMove.IsMouseOver)
            {
                _CurrMoveType = MoveType.WholeMove;
            }
        }

        /// <summary>
        /// Uses the same priority as the mouse press: left and right handles show a horizontal
        /// resize cursor, top and bottom a vertical one, and anywhere else shows the hand.
        /// </summary>
        private void Layout_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this._Selected)
            {
                if (((Control)Layout.FindName("Left")).IsMouseOver)
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeWE;
                }
                else if (((Control)Layout.FindName("Top")).IsMouseOver)
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeNS;
                }
                else if (((Control)Layout.FindName("Right")).IsMouseOver)
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeWE;
                }
                else if (((Control)Layout.FindName("Bottom")).IsMouseOver)
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeNS;
                }
                else
                {
                    this.Cursor = System.Windows.Input.Cursors.Hand;
                }
            }
            else
            {
                this.Cursor = System.Windows.Input.Cursors.Hand;
            }
        }
    }
}
