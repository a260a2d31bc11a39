/*
 * Hosts a list of analyser shapes drawn on the Layout panel and turns mouse input on that panel
 * into selecting and dragging one analyser at a time. A left press hit-tests the analysers in list
 * order, changes the selection and starts a drag. Mouse moves then pass incremental offsets to the
 * selected analyser, and a release, a right release or leaving the panel ends the drag.
 * _SelectIndex and _DragAnalyser are the state every handler reads. An analyser's position in
 * _AnalyserControlList is the index used by every public method and by the events raised to the
 * owner, and analyser events are re-raised with their sender turned into that index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

namespace PelmeVik.MeasureControlLib {
    public delegate void PositionMoveEventHander(object sender, int control_index);
    public delegate void AnalyserLoadedEventHander(object sender, int control_index);

    /// <summary>
    /// Interaction logic for MeasureControl.xaml
    /// </summary>
    /// <summary>
    /// 测量控件, for target mean setting: selecting Target mean region
    /// </summary>
    public partial class MeasureControl : UserControl {
        /// <summary>
        /// Index into _AnalyserControlList of the selected analyser, or -1 for none; changed
        /// through SetSelectAnalyser, or reset directly by removal and clearing.
        /// </summary>
        int _SelectIndex = -1; //select the index from the control vector!!!! 
        /// <summary>
        /// Set between a left press that selected an analyser and the release, right release or
        /// mouse leave that ends the drag; Layout_MouseMove acts only while it is set.
        /// </summary>
        bool _DragAnalyser = false;
        /// <summary>
        /// Last mouse position in Layout coordinates; updated on every move so each MovePosition
        /// call gets only the change since the previous event.
        /// </summary>
        Point _InitialPos;
        List<baseAnalyser> _AnalyserControlList = new List<baseAnalyser>(); //save all analyser
        /// <summary>
        /// Reused buffer returned by IsPositionOnControl; each call clears and refills the same
        /// instance, so a list kept from an earlier call changes as well.
        /// </summary>
        List<int> HitTestControlIndexList = new List<int>(); //index of the control in _AnalyserControlList

        /// <summary>
        /// 构造
        /// </summary>
        public MeasureControl() {
            InitializeComponent();
        }

        /// <summary>
        /// 事件：用户捕捉到Mouse left button
        /// 用来做区域选择
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">mouse event</param>
        private void Layout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Hit-test first: the first analyser in list order that reports the mouse over it
            // wins, or -1 when the press lands on empty space, which clears the selection.
            int i = GetCurrAnalyserIndex();

            // Selection changes and the event fires only when the hit analyser differs from the
            // current one, so pressing the already selected analyser just starts a new drag.
            if (i != _SelectIndex) {
                SetSelectAnalyser(i);
                if (OnAnalyserSelectionChanged != null)
                    OnAnalyserSelectionChanged(this, null);
            }

            if (_SelectIndex != -1) {
                // Record the start point so the first MouseMove offset is measured from the press.
                _InitialPos = e.GetPosition(Layout);

                _DragAnalyser = true;
                if (OnInnerOperationStatusChanged != null)
                    OnInnerOperationStatusChanged(this, null);
            }
        }

        /// <summary>
        /// 事件：用户释放Mouse left button
        /// 用来做取消区域选择
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">mouse event</param>
        private void Layout_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (_DragAnalyser) {
                var analyser = _AnalyserControlList[_SelectIndex];
                // EndMoveAnalyser is called only when the analyser reports that its position
                // changed, so a press and release without movement does not finish a move.
                if (analyser.PositionChanged)
                    analyser.EndMoveAnalyser();
                _DragAnalyser = false;
                if (OnInnerOperationStatusChanged != null)
                    OnInnerOperationStatusChanged(this, null);
            }
        }

        /// <summary>
        /// A right release ends dragging without calling EndMoveAnalyser and raises the status
        /// event even when no drag was active.
        /// </summary>
        private void Layout_MouseRightButtonUp(object sender, MouseButtonEventArgs e) {
            _DragAnalyser = false;

            if (OnInnerOperationStatusChanged != null)
                OnInnerOperationStatusChanged(this, null);

        }

        /// <summary>
        /// 事件：用户拖动Mouse
        /// 用来修改选择区域
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">mouse event</param>
        private void Layout_MouseMove(object sender, MouseEventArgs e) {
            if (_DragAnalyser) {
                Point finalPos = e.GetPosition(Layout);
                var analyser = _AnalyserControlList[_SelectIndex];
                
                // Pass the offset since the last event, truncated toward zero; for example, moving
                // from (10,10) to (13.6,8) sends (3,-2).
                analyser.MovePosition(Layout, (int)(finalPos.X - _InitialPos.X), (int)(finalPos.Y - _InitialPos.Y));
                
                _InitialPos = finalPos;
            }
        }

        /// <summary>
        /// 事件：用户移除
        /// 用来取消区域选择
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">mouse event</param>
        private void Layout_MouseLeave(object sender, MouseEventArgs e) {
            // Leaving the panel is handled as a left release; the null argument is harmless
            // because the release handler never reads its event args.
            Layout_MouseLeftButtonUp(sender, null);
        }

        #region External Interface

        /// <summary>
        /// the operation is on, not completed!!!!!!!!!!!!!
        /// </summary>
        public bool IsInnerOperationOn {
            // True while dragging, or when the analyser under the mouse reports an operation of
            // its own in progress; with no drag and nothing under the mouse it is false.
            get {
                if (_DragAnalyser == true)
                    return true;

                int i = GetCurrAnalyserIndex();
                return (-1 == i) ? false : (_AnalyserControlList[i].IsInnerOperationOn);
            }
        }

        /// <summary>
        /// 找到输入点落在了已存在的哪些区域内
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public List<int> IsPositionOnControl(Point point) {
            HitTestControlIndexList.Clear();

            // Indices come back in ascending order, and more than one is returned where regions
            // overlap.
            for (int i = 0; i < _AnalyserControlList.Count; ++i) {
                if (_AnalyserControlList[i].IsPositionOnControl(point))
                {
                    HitTestControlIndexList.Add(i);
                }
            }

            return HitTestControlIndexList;
        }

        /// <summary>
        /// 取得所有相关的分析器（区域）相关信息
        /// </summary>
        /// <returns></returns>
        public List<Point[]> GetAnalysersRegion() {
            // One pixel array per analyser, in list order, so entry i matches index i of the other
            // methods.
            List<Point[]> pointsList = new List<Point[]>();

            for (int i = 0; i < _AnalyserControlList.Count; ++i) {
                pointsList.Add(_AnalyserControlList[i].GetAnalyserPixels());
            }

            return pointsList;
        }

        /// <summary>
        /// An out-of-range index returns null instead of throwing, unlike GetAnalyserData.
        /// </summary>
        public Point[] GetAnalyserRegion(int index) {
            if (index >= 0 && index < _AnalyserControlList.Count) {
                return _AnalyserControlList[index].GetAnalyserPixels();
            }
            return null;
        }

        public int GetAnalysersCount() {
            return _AnalyserControlList.Count;
        }

        public List<List<Point>> GetAnalysersVertex() {
            List<List<Point>> posList = new List<List<Point>>();
            for (int i = 0; i < _AnalyserControlList.Count; ++i) {
                posList.Add(_AnalyserControlList[i].GetAnalyserPosition());
            }

            return posList;
        }

        public List<Point> GetAnalyserVertex(int index) {
            if (index >= 0 && index < _AnalyserControlList.Count) {
                return _AnalyserControlList[index].GetAnalyserPosition();
            }
            return null;
        }

        /// <summary>
        /// Selects or deselects one analyser by index; an out-of-range index, including any
        /// negative one, clears the current selection. triggerSelectionChangeEvent lets the caller
        /// change the selection silently, and the event fires only when the selection really
        /// changes.
        /// </summary>
        public void SetAnalyserState(short index, bool selected, bool triggerSelectionChangeEvent = true) {
            if (index >= 0 && index < _AnalyserControlList.Count) {
                if (selected) {
                    if (index != _SelectIndex) {
                        SetSelectAnalyser(index);
                        if (triggerSelectionChangeEvent && OnAnalyserSelectionChanged != null)
                            OnAnalyserSelectionChanged(this, null);
                    }
                }
                else {
                    // Deselecting an index that is not the selected one does nothing.
                    if (index == _SelectIndex) {
                        SetSelectAnalyser(-1);
                        if (triggerSelectionChangeEvent && OnAnalyserSelectionChanged != null)
                            OnAnalyserSelectionChanged(this, null);
                    }
                }

            }
            else {
                if (_SelectIndex != -1) {
                    SetSelectAnalyser(-1);
                    if (triggerSelectionChangeEvent && OnAnalyserSelectionChanged != null)
                        OnAnalyserSelectionChanged(this, null);
                }
            }
        }

        /// <summary>
        /// 取得选中的分析器索引
        /// </summary>
        /// <returns></returns>
        public int GetSelectedAnalyserIndex() {
            // Reads each analyser's own selected flag instead of _SelectIndex and returns the
            // first one that is set, or -1.
            for (int i = 0; i < _AnalyserControlList.Count; ++i) {
                var analyser = _AnalyserControlList[i];
                if (analyser.GetSelected())
                    return i;
            }

            return -1;
        }

        public void AddAnalysers(List<AnalyserFormat> analysers) {
            for (int i = 0; i < analysers.Count; ++i) {
                AddAnalyser(analysers[i]);
            }
        }

        /// <summary>
        /// 加入一个分析器
        /// </summary>
        /// <param name="analyserInfo"></param>
        public void AddAnalyser(AnalyserFormat analyserInfo) {
            // A type not matched by the switch leaves analyser null, and the call then adds
            // nothing.
            baseAnalyser analyser = null;
            switch (analyserInfo.type) {
                case AnalyserType.Spot:
                    analyser = new AnalyserSpot();
                    break;
                case AnalyserType.Rect:
                    analyser = new AnalyserRect();
                    break;
                case AnalyserType.Circle:
                    analyser = new AnalyserCircle();
                    break;
                case AnalyserType.Line:
                    analyser = new AnalyserLine();
                    break;
                case AnalyserType.Polygon:
                    analyser = new AnalyserPolygon();
                    break;
                case AnalyserType.DeltaTwo:
                    analyser = new AnalyserDelta();
                    break;
            }
            if (analyser != null) {
                // The analyser is added to the list and its handlers are attached before it is
                // placed on Layout, so an event it raises during that placement still maps to its
                // index through IndexOf.
                _AnalyserControlList.Add(analyser);
                analyser.OnAnalyserLoaded += analyser_OnAnalyserLoaded;
                analyser.OnAnalyserPositionChanged += analyser_OnAnalyserPositionChanged;
                analyser.OnInnerOperationStatusChanged += analyser_OnInnerOperationStatusChanged;

                analyser.AddAnalyser(Layout, analyserInfo.points);
            }
        }

        /// <summary>
        /// 取得分析器数据
        /// </summary>
        /// <returns>分析器数据</returns>
        public object GetAnalyserData(int index) {
            // No range check: an invalid index throws from the list indexer.
            baseAnalyser analyser = _AnalyserControlList[index];
            return analyser.GetData();
        }

        public void SetAnalyserData(int index, object data) {
            baseAnalyser analyser = _AnalyserControlList[index];
            analyser.SetData(data);
        }

        /// <summary>
        /// 删除当前选中的分析器
        /// </summary>
        /// <returns></returns>
        public bool RemoveCurrentAnalyser() {
            if (_SelectIndex != -1) {
                // The analyser is taken off Layout before it leaves the list; every analyser after
                // it moves down one index, so indices held by the caller shift. The selection is
                // reset directly, without SetSelected(false), because the analyser is gone.
                var analyser = _AnalyserControlList[_SelectIndex];
                analyser.RemoveAnalyser(Layout);
                _AnalyserControlList.RemoveAt(_SelectIndex);
                _SelectIndex = -1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 清空分析器
        /// </summary>
        /// <returns></returns>
        public bool ClearAllAnalysers() {
            // Clearing Layout.Children removes every child of the panel; the method returns false
            // when the list was already empty, even if Layout still has children.
            if (_AnalyserControlList.Count > 0) {
                _AnalyserControlList.Clear();
                Layout.Children.Clear();
                _SelectIndex = -1;
                return true;
            }
            return false;
        }
        #endregion

        #region Inner Mechanisms

        /// <summary>
        /// 事件处理
        /// Inner operation event
        /// </summary>
        public event PositionMoveEventHander OnAnalyserPositionChanged;
        public event EventHandler OnInnerOperationStatusChanged;
        public event EventHandler OnAnalyserSelectionChanged;
        public event AnalyserLoadedEventHander OnAnalyserLoaded;

        /// <summary>
        /// 设置选中的分析器
        /// </summary>
        /// <param name="index">待选中的分析器索引</param>
        private void SetSelectAnalyser(int index) {
            // The old analyser is deselected before _SelectIndex changes, because ResetAnalyser
            // reads _SelectIndex to find it.
            if (_SelectIndex != -1) {
                ResetAnalyser();
            }

            _SelectIndex = index;

            if (_SelectIndex != -1) {
                SetAnalyser();
            }
        }

        /// <summary>
        /// 设置选中的分析器
        /// </summary>
        private void SetAnalyser() {
            var analyser = _AnalyserControlList[_SelectIndex];
            analyser.SetSelected(true);
        }

        /// <summary>
        /// 取消选中的分析器
        /// </summary>
        private void ResetAnalyser() {
            var analyser = _AnalyserControlList[_SelectIndex];
            analyser.SetSelected(false);
        }

        /// <summary>
        /// 当分析器中的内部操作状态发生改变时的事件
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        void analyser_OnInnerOperationStatusChanged(object sender, EventArgs e) {
            if (OnAnalyserPositionChanged != null) {
                var analyserObj = sender as baseAnalyser;
                // The sender is mapped to its list index; IndexOf gives -1 for a sender no longer
                // in the list.
                OnAnalyserPositionChanged(this, _AnalyserControlList.IndexOf(analyserObj));
            }

        }

        void analyser_OnAnalyserPositionChanged(object sender, EventArgs e) {
            if (OnAnalyserPositionChanged != null) {
                var analyserObj = sender as baseAnalyser;
                OnAnalyserPositionChanged(this, _AnalyserControlList.IndexOf(analyserObj));
            }
        }

        void analyser_OnAnalyserLoaded(object sender, EventArgs e) {
            if (OnAnalyserLoaded != null) {
                var analyserObj = sender as baseAnalyser;
                OnAnalyserLoaded(this, _AnalyserControlList.IndexOf(analyserObj));
            }
        }

        /// <summary>
        /// 获得当前用户鼠标已经选中的分析器索引
        /// </summary>
        /// <returns></returns>
        private int GetCurrAnalyserIndex() {
            // Linear scan in list order; where analysers overlap, the one added earliest is
            // chosen.
            for (int i = 0; i < _AnalyserControlList.Count; ++i) {
                if (_AnalyserControlList[i].IsMouseOnControl) {
                    return i;
                }
            }
            return -1;
        }
        #endregion
    }
}
