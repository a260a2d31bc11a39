/*
 * A round marker placed and dragged over a Grid to pick a measuring point: it keeps its centre in
 * parent coordinates, sets its Margin so that centre sits under its middle, and reports the
 * five-pixel cross around the centre for sampling. Moves only set PositionChanged; EndMoveAnalyser
 * then raises OnAnalyserPositionChanged once and clears the flag, so callers can move it many
 * times and call that when a drag ends. Selection recolours the arc and lifts it above siblings,
 * and OnAnalyserLoaded fires when the "Loaded" storyboard resource completes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

namespace PelmeVik.MeasureControlLib
{
    /// <summary>
    /// AnalyserSpot.xaml 的交互逻辑
    /// </summary>
    public partial class AnalyserSpot : UserControl, baseAnalyser
    {
        public event EventHandler OnAnalyserLoaded;
        public event EventHandler OnAnalyserPositionChanged;
        public event EventHandler OnInnerOperationStatusChanged;

        bool _Selected = false;
        object _Data;
        Point _centerPoint;
        
        internal AnalyserSpot()
        {
            this.InitializeComponent();
            // A missing "Loaded" resource gives null and the subscription below throws.
            Storyboard story = (Storyboard)this.Resources["Loaded"];
            story.Completed += new EventHandler(Loaded_Completed);
        }

        void Loaded_Completed(object sender, EventArgs e)
        {
            if (OnAnalyserLoaded != null)
            {
                OnAnalyserLoaded(this, null);
            }
        }

        public void SetSelected(bool selected)
        {
            // Only a real change updates z-order and colour; a selected spot at z-index 10 draws
            // over unselected ones at 0.
            if (_Selected != selected)
            {
                _Selected = selected;
                if (_Selected)
                {
                    this.SetValue(Panel.ZIndexProperty, 10);
                    arc.Fill = new SolidColorBrush(Color.FromRgb(0, 255, 0));
                }
                else
                {
                    this.SetValue(Panel.ZIndexProperty, 0);
                    arc.Fill = new SolidColorBrush(Color.FromRgb(68, 68, 124));
                }
            }
        }

        public bool GetSelected()
        {
            return _Selected;
        }

        public bool IsMouseOnControl
        {
            get { return this.IsMouseOver; }
        }

        public void SetData(object data)
        {
            _Data = data;
        }

        public object GetData()
        {
            return _Data;
        }

        public void AddAnalyser(Grid parent, List<Point> pointList)
        {
            // Only the first point is used; an empty list throws.
            _centerPoint = pointList[0];
            // Sends any pending move notification before the spot is placed.
            EndMoveAnalyser();
            // Offsets the top-left corner by half the size; e.g. centre (100,50) with a 20x20 size
            // gives margin (90,40).
            this.Margin = new Thickness(_centerPoint.X - this.Width / 2,
                _centerPoint.Y - this.Height / 2, 0, 0);
            parent.Children.Add(this);
        }

        public void RemoveAnalyser(Grid parent)
        {
            parent.Children.Remove(this);
        }

        public void MovePosition(Grid parent, int offsetX, int offsetY)
        {
            // Clamps the offset so the centre stays between 1 and the parent size minus 2; e.g.
            // centre X 95, offsetX 10 and ActualWidth 100 give offsetX 3 and centre 98.
            if (_centerPoint.X + offsetX > parent.ActualWidth - 2)
            {
                offsetX = (int)(parent.ActualWidth - 2 - _centerPoint.X);
            }
            else if (_centerPoint.X + offsetX < 1)
            {
                offsetX = 1 - (int)_centerPoint.X;
            }
            if (_centerPoint.Y + offsetY > parent.ActualHeight - 2)
            {
                offsetY = (int)(parent.ActualHeight - 2 - _centerPoint.Y);
            }
            else if (_centerPoint.Y + offsetY < 1)
            {
                offsetY = 1 - (int)_centerPoint.Y;
            }

            // Centre and margin move by the same clamped offset, which keeps the marker centred on
            // its point.
            _centerPoint = new Point(_centerPoint.X + offsetX, _centerPoint.Y + offsetY);
            this.Margin = new Thickness(this.Margin.Left + offsetX, this.Margin.Top + offsetY, 0, 0);
            // The flag stays set until EndMoveAnalyser, and a move clamped to zero leaves it as it
            // was.
            if (offsetX != 0 || offsetY != 0)
            {
                PositionChanged = true;
            }
        }

        public bool IsPositionOnControl(Point point)
        {
            // Shifts the parent-space point into the control's local space by its Margin, then
            // tests the arc's filled shape, so the control's corners outside that shape do not
            // count.
            Point relativePoint = new Point(point.X - Margin.Left, point.Y - Margin.Top);
            return arc.RenderedGeometry.FillContains(relativePoint);
        }

        public Point[] GetAnalyserPixels()
        {
            // The centre and its four direct neighbours, ordered top, left, centre, right, bottom.
            return new Point[]
            {
                new Point(_centerPoint.X, _centerPoint.Y - 1),
                new Point(_centerPoint.X - 1, _centerPoint.Y),
                _centerPoint,
                new Point(_centerPoint.X + 1, _centerPoint.Y),
                new Point(_centerPoint.X, _centerPoint.Y + 1), 
            };
        }

        public bool PositionChanged { get; set; }

        public void EndMoveAnalyser()
        {
            if (PositionChanged)
            {
                PositionChanged = false;
                if (OnAnalyserPositionChanged != null)
                {
                    OnAnalyserPositionChanged(this, null);
                }
            }
        }

        public List<Point> GetAnalyserPosition()
        {
            return new List<Point> { _centerPoint };
        }

        public bool IsInnerOperationOn
        {
            // Always false for this marker.
            get { return false; }
        }
    }
}
