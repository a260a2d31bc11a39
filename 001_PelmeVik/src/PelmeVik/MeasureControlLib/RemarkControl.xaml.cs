/*
 * Draws text labels and marker shapes over the measurement area, each kind in its own panel. A
 * floating label follows given coordinates and flips to the other side of the point near the
 * control's right or bottom edge. Static labels are placed from analyser point lists according to
 * shape type. _AnalyserFormatList is kept index-aligned with StaticLabelPanel.Children, so both
 * are addressed by the same index. Ordinary and special marks are centred on a point, tagged with
 * a caller-supplied index and removed by that tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using PelmeVik.MeasureControlLib;

namespace PelmeVik.MeasureControlLib
{
    /// <summary>
    /// Interaction logic for RemarkControl.xaml
    /// </summary>
    public partial class RemarkControl : UserControl
    {
        /// <summary>
        /// Point data for each static label, in the same order as StaticLabelPanel.Children;
        /// AddStaticLabels, RemoveStaticLabel and ClearAllStaticLabel change both together, and the
        /// range checks use this list's count.
        /// </summary>
        private List<AnalyserFormat> _AnalyserFormatList = new List<AnalyserFormat>();

        public RemarkControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the floating label beside (x, y): 5 units right of and below the point when a
        /// 10-unit gap plus the label still fits inside the control, otherwise 5 units left of or
        /// above it.
        /// </summary>
        public void SetMoveableLabel(double x, double y, string label)
        {
            if (MoveableLabel.Visibility != Visibility.Visible)
                MoveableLabel.Visibility = Visibility.Visible;

            double left;
            // Example: with ActualWidth 400 and Width 100, x = 250 gives 360 < 400, so left = 255,
            // while x = 320 gives 430, so left = 320 - 5 - 100 = 215.
            if (x + 10 + MoveableLabel.Width < this.ActualWidth)
                left = x + 5;
            else
                left = x - 5 - MoveableLabel.Width;

            double top;
            // The same test is applied vertically against ActualHeight and the label's Height.
            if (y + 10 + MoveableLabel.Height < this.ActualHeight)
                top = y + 5;
            else
                top = y - 5 - MoveableLabel.Height;

            MoveableLabel.Margin = new Thickness(left, top, 0, 0);
            LabelText.Text = label;
        }

        /// <summary>
        /// Collapsed rather than Hidden, so the hidden label takes no layout space.
        /// </summary>
        public void SetMoveableLabelVisible(bool visible)
        {
            if (visible)
                MoveableLabel.Visibility = Visibility.Visible;
            else
                MoveableLabel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 批量增加静态标签
        /// </summary>
        /// <param name="list"></param>
        public void AddStaticLabels(List<AnalyserFormat> list)
        {
            // Each entry adds one label and stores its format at the same index, so labels keep
            // the caller's list order.
            for (int i = 0; i < list.Count; ++i)
            {
                AnalyserFormat analyserInfo = list[i];
                StaticLabel label = new StaticLabel();
                label.Text = analyserInfo.description;
                //计算坐标
                switch (analyserInfo.type)
                {
                    // Spot: centred horizontally on the point, with its bottom edge 5 units above
                    // it.
                    case AnalyserType.Spot:
                        label.Margin = new Thickness(analyserInfo.points[0].X - label.Width / 2, analyserInfo.points[0].Y - 5 - label.Height, 0, 0);
                        break;
                    case AnalyserType.Rect:
                    case AnalyserType.Circle:
                        // Centre the label on the midpoint of the first two points; for example,
                        // points (10,20) and (50,60) with a 20 by 10 label give margin (20,35),
                        // which puts its centre at (30,40).
                        label.Margin = new Thickness((analyserInfo.points[0].X + analyserInfo.points[1].X - label.Width) / 2, (analyserInfo.points[0].Y + analyserInfo.points[1].Y - label.Height) / 2, 0, 0);
                        break;
                    case AnalyserType.Line:
                        {
                            // Line: pick the segment with the largest vertical change and centre
                            // the label on its midpoint, which needs at least two points. Ties
                            // keep the earlier segment because the test is strict. Example: (0,0),
                            // (10,5), (20,25) give changes of 5 and 20, so the second segment is
                            // used.
                            int pos = 0;
                            double maxDelta = double.MinValue;
                            for (int pt = 0; pt < analyserInfo.points.Count - 1; ++pt)
                            {
                                double delta = Math.Abs(analyserInfo.points[pt].Y - analyserInfo.points[pt + 1].Y);
                                if (delta > maxDelta)
                                {
                                    maxDelta = delta;
                                    pos = pt;
                                }
                            }
                            label.Margin = new Thickness((analyserInfo.points[pos].X + analyserInfo.points[pos + 1].X - label.Width) / 2, (analyserInfo.points[pos].Y + analyserInfo.points[pos + 1].Y - label.Height) / 2, 0, 0);
                        }
                        break;
                    case AnalyserType.Polygon:
                        {
                            // Polygon: centre on the bounding box of all points, found by tracking
                            // the smallest and largest X and Y.
                            double x1 = double.MaxValue;
                            double x2 = double.MinValue;
                            double y1 = double.MaxValue;
                            double y2 = double.MinValue;
                            for (int pt = 0; pt < analyserInfo.points.Count; ++pt)
                            {
                                if (analyserInfo.points[pt].X < x1)
                                    x1 = analyserInfo.points[pt].X;
                                if (analyserInfo.points[pt].X > x2)
                                    x2 = analyserInfo.points[pt].X;
                                if (analyserInfo.points[pt].Y < y1)
                                    y1 = analyserInfo.points[pt].Y;
                                if (analyserInfo.points[pt].Y > y2)
                                    y2 = analyserInfo.points[pt].Y;
                            }
                            label.Margin = new Thickness((x1 + x2 - label.Width) / 2, (y1 + y2 - label.Height) / 2, 0, 0);
                        }
                        break;
                    // DeltaTwo uses the same midpoint rule as Rect and Circle.
                    case AnalyserType.DeltaTwo:
                        label.Margin = new Thickness((analyserInfo.points[0].X + analyserInfo.points[1].X - label.Width) / 2, (analyserInfo.points[0].Y + analyserInfo.points[1].Y - label.Height) / 2, 0, 0);
                        break;
                }
                // A type not matched by the switch still gets a label, left at its default margin.
                StaticLabelPanel.Children.Add(label);
                _AnalyserFormatList.Add(analyserInfo);
            }
        }

        /// <summary>
        /// Removes the label and its stored format at the same index, so later labels shift down by
        /// one; an out-of-range index is ignored.
        /// </summary>
        public void RemoveStaticLabel(int index)
        {
            if (index >= 0 && index < _AnalyserFormatList.Count)
            {
                StaticLabelPanel.Children.RemoveAt(index);
                _AnalyserFormatList.RemoveAt(index);
            }
        }

        public void ClearAllStaticLabel()
        {
            StaticLabelPanel.Children.Clear();
            _AnalyserFormatList.Clear();
        }

        /// <summary>
        /// 设置特定的静态标签
        /// </summary>
        /// <param name="index"></param>
        /// <param name="list"></param>
        public void SetStaticLabelPos(int index, List<Point> list)
        {
            // Replaces the stored points with the contents of list and repositions the label with
            // the same placement rules as AddStaticLabels, so a change to those rules must be made
            // in both places.
            if (index >= 0 && index < _AnalyserFormatList.Count)
            {
                AnalyserFormat analyserInfo = _AnalyserFormatList[index];
                analyserInfo.points.Clear();
                for (int i = 0; i < list.Count; ++i)
                {
                    analyserInfo.points.Add(list[i]);
                }
                // The panel child at index is taken to be the label added for this format, which
                // relies on the two collections staying aligned.
                StaticLabel label = StaticLabelPanel.Children[index] as StaticLabel;
                switch (analyserInfo.type)
                {
                    case AnalyserType.Spot:
                        label.Margin = new Thickness(analyserInfo.points[0].X - label.Width / 2, analyserInfo.points[0].Y - 5 - label.Height, 0, 0);
                        break;
                    case AnalyserType.Rect:
                    case AnalyserType.Circle:
                        label.Margin = new Thickness((analyserInfo.points[0].X + analyserInfo.points[1].X - label.Width) / 2, (analyserInfo.points[0].Y + analyserInfo.points[1].Y - label.Height) / 2, 0, 0);
                        break;
                    case AnalyserType.Line:
                        {
                            int pos = 0;
                            double maxDelta = double.MinValue;
                            for (int pt = 0; pt < analyserInfo.points.Count - 1; ++pt)
                            {
                                double delta = Math.Abs(analyserInfo.points[pt].Y - analyserInfo.points[pt + 1].Y);
                                if (delta > maxDelta)
                                {
                                    maxDelta = delta;
                                    pos = pt;
                                }
                            }
                            label.Margin = new Thickness((analyserInfo.points[pos].X + analyserInfo.points[pos + 1].X - label.Width) / 2, (analyserInfo.points[pos].Y + analyserInfo.points[pos + 1].Y - label.Height) / 2, 0, 0);
                        }
                        break;
                    case AnalyserType.Polygon:
                        {
                            double x1 = double.MaxValue;
                            double x2 = double.MinValue;
                            double y1 = double.MaxValue;
                            double y2 = double.MinValue;
                            for (int pt = 0; pt < analyserInfo.points.Count; ++pt)
                            {
                                if (analyserInfo.points[pt].X < x1)
                                    x1 = analyserInfo.points[pt].X;
                                if (analyserInfo.points[pt].X > x2)
                                    x2 = analyserInfo.points[pt].X;
                                if (analyserInfo.points[pt].Y < y1)
                                    y1 = analyserInfo.points[pt].Y;
                                if (analyserInfo.points[pt].Y > y2)
                                    y2 = analyserInfo.points[pt].Y;
                            }
                            label.Margin = new Thickness((x1 + x2 - label.Width) / 2, (y1 + y2 - label.Height) / 2, 0, 0);
                        }
                        break;
                    case AnalyserType.DeltaTwo:
                        label.Margin = new Thickness((analyserInfo.points[0].X + analyserInfo.points[1].X - label.Width) / 2, (analyserInfo.points[0].Y + analyserInfo.points[1].Y - label.Height) / 2, 0, 0);
                        break;
                }
            }
        }

        /// <summary>
        /// Changes only the displayed text; the description stored in _AnalyserFormatList keeps its
        /// old value.
        /// </summary>
        public void SetStaticLabelTxt(int index, string description)
        {
            if (index >= 0 && index < _AnalyserFormatList.Count)
            {
                StaticLabel label = StaticLabelPanel.Children[index] as StaticLabel;
                label.Text = description;
            }
        }

        /// <summary>
        /// Applies to every child of StaticLabelPanel; hidden labels stay in the panel and keep
        /// their indices.
        /// </summary>
        public void SetAllStaticLabelVisible(bool visible)
        {
            if (visible)
            {
                for (int i = 0; i < StaticLabelPanel.Children.Count; ++i)
                {
                    StaticLabelPanel.Children[i].Visibility = Visibility.Visible;
                }
            }
            else
            {
                for (int i = 0; i < StaticLabelPanel.Children.Count; ++i)
                {
                    StaticLabelPanel.Children[i].Visibility = Visibility.Collapsed;
                }
            }
        }

        public int GetStaticLabelCount()
        {
            return _AnalyserFormatList.Count;
        }

        #region Mark
        /// <summary>
        /// Centres a mark on (posX, posY) by offsetting its margin by half its size, and tags it
        /// with index so RemoveMark can find it; several marks may share one index.
        /// </summary>
        public void AddMark(double posX, double posY, Color color, int index)
        {
            ImportantMark mark = new ImportantMark();
            mark.Margin = new Thickness(posX - mark.Width / 2, posY - mark.Height / 2, 0, 0);
            mark.SetMarkColor(color);
            mark.Tag = index;
            MarksPanel.Children.Add(mark);
        }

        public void ClearAllMarks()
        {
            MarksPanel.Children.Clear();
        }

        public void RemoveMark(int index)
        {
            for (int i = 0; i < MarksPanel.Children.Count; ++i)
            {
                ImportantMark mark = (MarksPanel.Children[i]) as ImportantMark;
                // Tags are compared as text, so every mark whose tag matches is removed, not just
                // the first one.
                if (mark.Tag.ToString() == index.ToString())
                {
                    MarksPanel.Children.RemoveAt(i);
                    // Step back after RemoveAt, because the next child has moved into slot i.
                    i--;
                }
            }
        }

        public void SetAllMarksVisible(bool visible)
        {
            if (visible)
            {
                for (int i = 0; i < MarksPanel.Children.Count; ++i)
                {
                    MarksPanel.Children[i].Visibility = Visibility.Visible;
                }
            }
            else
            {
                for (int i = 0; i < MarksPanel.Children.Count; ++i)
                {
                    MarksPanel.Children[i].Visibility = Visibility.Collapsed;
                }
            }
        }
        #endregion

        #region SpecialMark
        /// <summary>
        /// Uses the same placement and tagging as AddMark, but with SpecialMark controls on
        /// SpecialPanel, so the two groups are cleared, removed and hidden independently.
        /// </summary>
        public void AddSpecialMark(double posX, double posY, Color color, int index)
        {
            SpecialMark mark = new SpecialMark();
            mark.Margin = new Thickness(posX - mark.Width / 2, posY - mark.Height / 2, 0, 0);
            mark.SetMarkColor(color);
            mark.Tag = index;
            SpecialPanel.Children.Add(mark);
        }

        public void ClearAllSpecialMarks()
        {
            SpecialPanel.Children.Clear();
        }

        public void RemoveSpecialMark(int index)
        {
            for (int i = 0; i < SpecialPanel.Children.Count; ++i)
            {
                SpecialMark mark = (SpecialPanel.Children[i]) as SpecialMark;
                // As in RemoveMark, every special mark with this tag is removed, and i steps back
                // after each removal.
                if (mark.Tag.ToString() == index.ToString())
                {
                    SpecialPanel.Children.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Hides or shows every special mark without removing any, so tags and order are kept.
        /// </summary>
        public void SetAllSpecialMarksVisible(bool visible)
        {
            if (visible)
            {
                for (int i = 0; i < SpecialPanel.Children.Count; ++i)
                {
                    SpecialPanel.Children[i].Visibility = Visibility.Visible;
                }
            }
            else
            {
                for (int i = 0; i < SpecialPanel.Children.Count; ++i)
                {
                    SpecialPanel.Children[i].Visibility = Visibility.Collapsed;
                }
            }

        }
        #endregion
    }
}
