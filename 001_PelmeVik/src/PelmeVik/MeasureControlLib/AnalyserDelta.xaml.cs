/*
 * Draws a two-point line analyser as a WPF user control that sits over a parent Grid, with a
 * draggable handle at each endpoint. AddAnalyser copies the first two points, draws line1 and
 * line1Mask between them and adds one handle per point. A left-button press chooses whether later
 * MovePosition calls drag one handle or the whole line, and EndMoveAnalyser ends that drag.
 * MovePosition clamps each offset so the points stay inside the parent's actual size, then writes
 * the result into the shared point list, both lines and the handle margins, and flags
 * PositionChanged. EndMoveAnalyser turns that flag into one OnAnalyserPositionChanged event per
 * drag that actually moved something.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace PelmeVik.MeasureControlLib
{
    /// <summary>
    /// Analyser 线分析对象
    /// </summary>
    public partial class AnalyserDelta : UserControl,baseAnalyser
    {
        //事件
        public event EventHandler OnAnalyserLoaded;
        /// <summary>
        /// Raised from EndMoveAnalyser, at most once per finished drag, and only if some
        /// MovePosition call in that drag changed a coordinate.
        /// </summary>
        public event EventHandler OnAnalyserPositionChanged;//分析线位置改变时发生
        public event EventHandler OnInnerOperationStatusChanged;//内部操作（如mse分析模版点击）状态发生改变时发生

        #region

        /// <summary>
        /// Internal, so instances can only be created inside this assembly; the control is useless
        /// until AddAnalyser has filled the point list.
        /// </summary>
        internal AnalyserDelta()
        {
            // Must run before the resource lookup, because the "Loaded" storyboard comes from the
            // markup that this call loads; the "as" cast yields null if the key holds something
            // else.
            InitializeComponent();
            (Resources["Loaded"] as Storyboard).Completed += new EventHandler(Loaded_Completed);
        }

        //Storyboard
        private void Loaded_Completed(object sender, EventArgs e)
        {
            // Guards against raising the event with no subscribers; it is raised with null event
            // arguments.
            if (OnAnalyserLoaded != null)
            {
                OnAnalyserLoaded(this, null);
            }
        }

        private bool _Selected = false;
        //设置是否被选择中
        public void SetSelected(bool selected)
        {
            // Only a real change of state does anything, so repeated calls with the same value
            // leave the Z-order and handle visibility untouched.
            if (_Selected != selected)
            {
                _Selected = selected;

                if (_Selected)
                {
                    // A Z-index of 10 draws the selected analyser above unselected ones, which are
                    // reset to 0, when they share a Canvas-aware parent.
                    this.SetValue(Canvas.ZIndexProperty, 10);
                    // Only MovePointControl children are toggled; the lines in the layout stay
                    // visible whatever the selection.
                    for (int i = 0; i < Layout.Children.Count; i++)
                    {
                        if (Layout.Children[i] is MovePointControl)
                        {
                            Layout.Children[i].Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                }
                else
                {
                    this.SetValue(Canvas.ZIndexProperty, 0);
                    for (int i = 0; i < Layout.Children.Count; i++)
                    {
                        if (Layout.Children[i] is MovePointControl)
                        {
                            Layout.Children[i].Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        //获取是否被被选择中
        public bool GetSelected()
        {
            return _Selected;
        }

        private object _Data = null;
        //设置数据
        public void SetData(object data)
        {
            _Data = data;
        }

        //获取数据
        public object GetData()
        {
            return _Data;
        }

        //是否鼠标在该控件上
        public bool IsMouseOnControl
        {
            get
            {
                return this.IsMouseOver;
            }
        }

        //添加到分析控件中
        public void AddAnalyser(Grid parent, List<Point> pointList)
        {
            // Only the first two points are kept, in a new list, so extra points are ignored and
            // later moves do not write into the caller's list; fewer than two points makes the
            // indexer throw.
            _pointList = new List<Point>() { pointList[0], pointList[1] };
            // Clears any leftover move mode before the control is shown; if PositionChanged is
            // still set, this also raises OnAnalyserPositionChanged.
            EndMoveAnalyser();
            // The control covers the whole parent, so line coordinates and handle margins are in
            // the parent's pixel space.
            this.Width = parent.ActualWidth;
            this.Height = parent.ActualHeight;
            this.Margin = new Thickness(0, 0, 0, 0);

            //线
            line1.X1 = _pointList[0].X;
            line1.Y1 = _pointList[0].Y;
            line1.X2 = _pointList[1].X;
            line1.Y2 = _pointList[1].Y;

            // The mask line gets the same endpoints as line1 here and in every move, so the two
            // always overlap.
            line1Mask.X1 = _pointList[0].X;
            line1Mask.Y1 = _pointList[0].Y;
            line1Mask.X2 = _pointList[1].X;
            line1Mask.Y2 = _pointList[1].Y;

            //坐标点
            for (int i = 0; i < _pointList.Count; i++)
            {
                // One handle per endpoint, appended after the children already in the layout;
                // MovePosition and the mouse-down handler rely on handle k sitting at child index
                // k + 2.
                MovePointControl point = new MovePointControl();
                point.Visibility = System.Windows.Visibility.Collapsed;
                // Centres the handle on its point, e.g. a 10-wide handle at X = 50 gets a left
                // margin of 45.
                point.Margin = new Thickness(_pointList[i].X - point.Width / 2, _pointList[i].Y - point.Height / 2, 0, 0);
                Layout.Children.Add(point);
            }
            
            parent.Children.Add(this);
        }

        //从分析控件中移除
        public void RemoveAnalyser(Grid parent)
        {
            parent.Children.Remove(this);
        }

        private enum MoveType
        {
            None,//无移动
            WholeMove,//整体移动
            PointMove//点移动
        }

        private MoveType _CurrMoveType = MoveType.None;
        /// <summary>
        /// Set only by the mouse-down handler; in PointMove mode it is 0 for the start point and 1
        /// for the end point.
        /// </summary>
        private int _MovePointIndex = -1;//移动的点索引，如果是整体移动的话，该值为-1

        //移动Analyser位置
        public void MovePosition(Grid parent, int offsetX, int offsetY)
        {
            //是否进行移动
            if (_CurrMoveType != MoveType.None)
            {
                //整体移动
                if (_CurrMoveType == MoveType.WholeMove)
                {
                    //x移动
                    int offsetMaxX;
                    // The limits start at int.MaxValue or int.MinValue, meaning "no point would
                    // leave the area"; each point that would cross an edge then tightens the limit
                    // to its own distance from that edge.
                    if (offsetX > 0)
                    {
                        offsetMaxX = int.MaxValue;
                    }
                    else
                    {
                        offsetMaxX = int.MinValue;
                    }
                    int offsetMaxY;
                    if (offsetY > 0)
                    {
                        offsetMaxY = int.MaxValue;
                    }
                    else
                    {
                        offsetMaxY = int.MinValue;
                    }
                    for (int i = 0; i < _pointList.Count; i++)
                    {
                        if (offsetX > 0)
                        {
                            //超出边界值
                            if (_pointList[i].X + offsetX > parent.ActualWidth - 1)
                            {
                                //取距边界最小的距离
                                if (offsetMaxX > parent.ActualWidth - 1 - _pointList[i].X)
                                {
                                    // Example: width 100, points at X = 90 and 20, offsetX = 15;
                                    // 90 + 15 > 99, so the limit becomes 9, while 20 + 15 fits;
                                    // the whole line then moves by 9 and the distance between the
                                    // points is kept. The cast truncates, so a distance of 8.5
                                    // gives 8.
                                    offsetMaxX = (int)(parent.ActualWidth - 1 - _pointList[i].X);
                                }
                            }
                        }
                        else
                        {
                            //超出边界值
                            if (_pointList[i].X + offsetX < 0)
                            {
                                //取距边界最小的距离
                                if (offsetMaxX < -_pointList[i].X)
                                {
                                    // For a leftward move the limit is the negated X of the point
                                    // nearest the left edge, so that point lands exactly on 0.
                                    offsetMaxX = -(int)_pointList[i].X;
                                }
                            }
                        }
                        //y移动
                        if (offsetY > 0)
                        {
                            //超出边界值
                            if (_pointList[i].Y + offsetY > parent.ActualHeight - 1)
                            {
                                //取距边界最小的距离
                                if (offsetMaxY > parent.ActualHeight - 1 - _pointList[i].Y)
                                {
                                    offsetMaxY = (int)(parent.ActualHeight - 1 - _pointList[i].Y);
                                }
                            }
                        }
                        else
                        {
                            //超出边界值
                            if (_pointList[i].Y + offsetY < 0)
                            {
                                //取距边界最小的距离
                                if (offsetMaxY < -_pointList[i].Y)
                                {
                                    offsetMaxY = -(int)_pointList[i].Y;
                                }
                            }
                        }
                    }
                    //x
                    if ((offsetX > 0 && offsetMaxX != int.MaxValue) ||
                        (offsetX < 0 && offsetMaxX != int.MinValue))
                    {
                        // Replaced only when some point hit the limit; with offsetX = 0 the else
                        // branch runs, but no point goes below 0, so the offset stays 0.
                        offsetX = offsetMaxX;
                    }
                    //y
                    if ((offsetY > 0 && offsetMaxY != int.MaxValue) ||
                        (offsetY < 0 && offsetMaxY != int.MinValue))
                    {
                        offsetY = offsetMaxY;
                    }

                    // A move clamped to zero on both axes changes nothing and leaves
                    // PositionChanged unset.
                    if (offsetX != 0 || offsetY != 0)
                    {
                        for (int i = 0; i < _pointList.Count; i++)
                        {
                            _pointList[i] = new Point(_pointList[i].X + offsetX, _pointList[i].Y + offsetY);
                        }

                        //线
                        line1.X1 = _pointList[0].X;
                        line1.Y1 = _pointList[0].Y;
                        line1.X2 = _pointList[1].X;
                        line1.Y2 = _pointList[1].Y;

                        line1Mask.X1 = _pointList[0].X;
                        line1Mask.Y1 = _pointList[0].Y;
                        line1Mask.X2 = _pointList[1].X;
                        line1Mask.Y2 = _pointList[1].Y;

                        //坐标点
                        for (int i = 0; i < Layout.Children.Count; i++)
                        {
                            if (Layout.Children[i] is MovePointControl)
                            {
                                MovePointControl point = Layout.Children[i] as MovePointControl;
                                // Handles are shifted by the same clamped offset rather than
                                // recomputed from the points, so they stay centred on them.
                                point.Margin = new Thickness((point.Margin.Left + offsetX), (point.Margin.Top + offsetY), 0, 0);
                            }
                        }
                    }
                }
                else if (_CurrMoveType == MoveType.PointMove)
                {
                    //x移动
                    if (_pointList[_MovePointIndex].X + offsetX > parent.ActualWidth - 1)
                    {
                        // In a point move each axis of the dragged point is clamped on its own to
                        // 0 to ActualWidth − 1 or 0 to ActualHeight − 1; the other endpoint is
                        // untouched.
                        offsetX = (int)(parent.ActualWidth - 1 - _pointList[_MovePointIndex].X);
                    }
                    else if (_pointList[_MovePointIndex].X + offsetX < 0)
                    {
                        offsetX = (int)-_pointList[_MovePointIndex].X;
                    }
                    //y移动
                    if (_pointList[_MovePointIndex].Y + offsetY > parent.ActualHeight - 1)
                    {
                        offsetY = (int)(parent.ActualHeight - 1 - _pointList[_MovePointIndex].Y);
                    }
                    else if (_pointList[_MovePointIndex].Y + offsetY < 0)
                    {
                        offsetY = (int)-_pointList[_MovePointIndex].Y;
                    }

                    _pointList[_MovePointIndex] = new Point(_pointList[_MovePointIndex].X + offsetX, _pointList[_MovePointIndex].Y + offsetY);

                    //线
                    if (_MovePointIndex == 0)
                    {
                        // Index 0 drives the X1/Y1 end of both lines; any other index is treated
                        // as the second endpoint and drives X2/Y2.
                        line1.X1 = _pointList[_MovePointIndex].X;
                        line1.Y1 = _pointList[_MovePointIndex].Y;

                        line1Mask.X1 = _pointList[_MovePointIndex].X;
                        line1Mask.Y1 = _pointList[_MovePointIndex].Y;
                    }
                    else
                    {
                        line1.X2 = _pointList[_MovePointIndex].X;
                        line1.Y2 = _pointList[_MovePointIndex].Y;

                        line1Mask.X2 = _pointList[_MovePointIndex].X;
                        line1Mask.Y2 = _pointList[_MovePointIndex].Y;
                    }
                    //坐标点
                    MovePointControl point = Layout.Children[_MovePointIndex + 2] as MovePointControl;
                    point.Margin = new Thickness((point.Margin.Left + offsetX), (point.Margin.Top + offsetY), 0, 0);
                }

                if (offsetX != 0 || offsetY != 0)
                {
                    // The flag accumulates across a drag and is cleared and reported only by
                    // EndMoveAnalyser.
                    PositionChanged = true;
                }
            }

        }

        //该位置是否在控件上
        public bool IsPositionOnControl(Point point)
        {
            // Only an exact match with one of the two endpoints counts; points along the line
            // between them return false.
            if (point.Equals(_pointList[0]) || point.Equals(_pointList[1]))
            {
                return true;
            }
            return false;
        }

        //获取分析对象的像素坐标点
        public System.Windows.Point[] GetAnalyserPixels()
        {
            // Returns a new array, so changing it does not move the analyser.
            return new System.Windows.Point[] { _pointList[0], _pointList[1] };
        }

        #endregion

        #region 实现baseAnalyser接口

        //位置是否改变
        public bool PositionChanged
        {
            get;
            set;
        }

        //结束移动analyser
        public void EndMoveAnalyser()
        {
            // The drag has ended, so later MovePosition calls move nothing until the next press.
            _CurrMoveType = MoveType.None;
            if (PositionChanged)
            {
                PositionChanged = false;

                if (OnAnalyserPositionChanged != null)
                {
                    OnAnalyserPositionChanged(this, null);
                }
            }
        }

        //获取分析对象的位置
        public List<Point> GetAnalyserPosition()
        {
            // Returns the same list object that MovePosition rewrites, not a copy.
            return _pointList;
        }

        #endregion
        #region 实现baseAnalyser接口(内部操作)
       //是否内部操作是否打开
        public bool IsInnerOperationOn
        {
            // This analyser has no inner operation, so the interface property always reports
            // false.
            get { return false; }
         
        }
        #endregion

        private List<Point> _pointList;

        #region 事件

        //鼠标左键按下
        private void Layout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            for (int i = 0; i < Layout.Children.Count; i++)
            {
                // The first handle under the mouse wins; its layout index minus 2 gives the point
                // index used by MovePosition.
                if (Layout.Children[i] is MovePointControl && Layout.Children[i].IsMouseOver)
                {
                    _CurrMoveType = MoveType.PointMove;
                    _MovePointIndex = i - 2;
                    return;
                }
            }
            // A press anywhere else on the layout, even while unselected, starts a whole-line
            // move.
            _MovePointIndex = -1;
            _CurrMoveType = MoveType.WholeMove;
        }

        //鼠标移动
        private void Layout_MouseMove(object sender, MouseEventArgs e)
        {
            // The resize cursor appears only over a handle of a selected analyser, matching the
            // fact that handles are visible only then; everywhere else the hand cursor is shown.
            if (_Selected)
            {
                for (int i = 0; i < Layout.Children.Count; i++)
                {
                    if (Layout.Children[i] is MovePointControl && Layout.Children[i].IsMouseOver)
                    {
                        this.Cursor = System.Windows.Input.Cursors.SizeAll;
                        return;
                    }
                }
                this.Cursor = System.Windows.Input.Cursors.Hand;
            }
            else
            {
                this.Cursor = System.Windows.Input.Cursors.Hand;
            }
        }

        #endregion

    }
}
