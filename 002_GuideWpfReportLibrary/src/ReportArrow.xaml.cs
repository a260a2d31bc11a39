/*
 * Implements a draggable arrow shape inside a Grid. Its bounding box (Margin left/top, Width and
 * Height) spans from the arrow's start corner to the opposite corner, and two handle elements,
 * StartP and EndP, mark the ends. A left-button press records whether the start handle, the end
 * handle or the shaft was hit. MovePosition then applies caller-supplied offsets, clamped to the
 * parent's size, either by shifting the whole box or by moving one endpoint and rebuilding the box
 * through Refresh. GetStartPoint, GetEndPoint and GetArrowSidePoints read the points back from
 * Arrow.StartCorner and the current box, so they depend on Refresh having set that corner.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GuideWpfReportLibrary
{
    /// <summary>
    /// ReportArrow.xaml 的互動邏輯
    /// </summary>
    public partial class ReportArrow : baseControl
    {
        /// <summary>
        /// Angle in degrees between the shaft and each arrowhead barb, applied on both sides in
        /// GetArrowSidePoints.
        /// </summary>
        const int _sideArrowAngle = 20;

        /// <summary>
        /// Set on left-button press and cleared on release; MovePosition does nothing while it is
        /// None.
        /// </summary>
        private MoveType _CurrMoveType = MoveType.None;

        public ReportArrow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selection is expressed only through the handles' visibility: the getter reads StartP
        /// alone, and the setter shows or collapses both handles together.
        /// </summary>
        public bool Selected
        {
            get
            {
                if (StartP.Visibility == System.Windows.Visibility.Visible)
                    return true;
                else return false;
            }
            set
            {
                if (value == true)
                {
                    StartP.Visibility = System.Windows.Visibility.Visible;
                    EndP.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    StartP.Visibility = System.Windows.Visibility.Collapsed;
                    EndP.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

        }

        public bool Editable
        {
            get;
            set;
        }

        /// <summary>
        /// Offsets are deltas in the parent's coordinates. For a whole move they are reduced so the
        /// box stays between 0 and the parent's ActualWidth or ActualHeight minus 1. For example,
        /// with Left 90, Width 20, parent width 120 and offsetX 15, offsetX becomes 119 - 90 - 20 =
        /// 9. For an endpoint move the other endpoint stays fixed.
        /// </summary>
        public void MovePosition(Grid parent, double offsetX, double offsetY)
        {
            if (_CurrMoveType != MoveType.None)
            {
                if (_CurrMoveType == MoveType.WholeMove)
                {
                    if (this.Margin.Left + this.Width + offsetX > parent.ActualWidth - 1)
                        offsetX = parent.ActualWidth - 1 - this.Margin.Left - this.Width;
                    else if (this.Margin.Left + offsetX < 0)
                        offsetX = -this.Margin.Left;

                    if (this.Margin.Top + this.Height + offsetY > parent.ActualHeight - 1)
                        offsetY = parent.ActualHeight - 1 - this.Margin.Top - this.Height;
                    else if (this.Margin.Top + offsetY < 0)
                        offsetY = -this.Margin.Top;

                    // Right and bottom margins are always written as 0, so the position lives in
                    // Left and Top only.
                    this.Margin = new Thickness(this.Margin.Left + offsetX, this.Margin.Top + offsetY, 0, 0);
                }
                else
                {
                    // Recomputes both endpoints in parent coordinates, the same way GetStartPoint
                    // and GetEndPoint do: each sits half a StartP handle inside its corner of the
                    // box.
                    Point startP = new Point();
                    Point endP = new Point();
                    if (Arrow.StartCorner == Microsoft.Expression.Media.CornerType.TopLeft)
                    {
                        startP = new Point(this.Margin.Left + StartP.Width / 2, this.Margin.Top + StartP.Height / 2);
                        endP = new Point(this.Margin.Left + this.Width - StartP.Width / 2, this.Margin.Top + this.Height - StartP.Height / 2);
                    }
                    else if (Arrow.StartCorner == Microsoft.Expression.Media.CornerType.BottomLeft)
                    {
                        startP = new Point(this.Margin.Left + StartP.Width / 2, this.Margin.Top + this.Height - StartP.Height / 2);
                        endP = new Point(this.Margin.Left + this.Width - StartP.Width / 2, this.Margin.Top + StartP.Height / 2);
                    }
                    else if (Arrow.StartCorner == Microsoft.Expression.Media.CornerType.TopRight)
                    {
                        startP = new Point(this.Margin.Left + this.Width - StartP.Width / 2, this.Margin.Top + StartP.Height / 2);
                        endP = new Point(this.Margin.Left + StartP.Width / 2, this.Margin.Top + this.Height - StartP.Height / 2);
                    }
                    else if (Arrow.StartCorner == Microsoft.Expression.Media.CornerType.BottomRight)
                    {
                        startP = new Point(this.Margin.Left + this.Width - StartP.Width / 2, this.Margin.Top + this.Height - StartP.Height / 2);
                        endP = new Point(this.Margin.Left + StartP.Width / 2, this.Margin.Top + StartP.Height / 2);
                    }

                    // The dragged point is clamped so its centre stays at least half a handle from
                    // every parent edge, which keeps that end's part of the rebuilt box inside the
                    // parent.
                    if (_CurrMoveType == MoveType.StartPointMove)
                    {
                        if (startP.X + offsetX < StartP.Width / 2)
                            offsetX = StartP.Width / 2 - startP.X;
                        else if (startP.X + offsetX > parent.ActualWidth - StartP.Width / 2)
                            offsetX = parent.ActualWidth - StartP.Width / 2 - startP.X;

                        if (startP.Y + offsetY < StartP.Height / 2)
                            offsetY = StartP.Height / 2 - startP.Y;
                        else if (startP.Y + offsetY > parent.ActualHeight - StartP.Height / 2)
                            offsetY = parent.ActualHeight - StartP.Height / 2 - startP.Y;

                        // Refresh rebuilds the box from the two points and may change StartCorner,
                        // for instance when the start handle is dragged past the end point
                        // horizontally.
                        Refresh(new Point(startP.X + offsetX, startP.Y + offsetY), endP);
                    }
                    else if (_CurrMoveType == MoveType.EndPointMove)
                    {
                        // End-point clamping also uses StartP's size, since both handles are
                        // treated as the same size throughout.
                        if (endP.X + offsetX < StartP.Width / 2)
                            offsetX = StartP.Width / 2 - endP.X;
                        else if (endP.X + offsetX > parent.ActualWidth - StartP.Width / 2)
                            offsetX = parent.ActualWidth - StartP.Width / 2 - endP.X;

                        if (endP.Y + offsetY < StartP.Height / 2)
                            offsetY = StartP.Height / 2 - endP.Y;
                        else if (endP.Y + offsetY > parent.ActualHeight - StartP.Height / 2)
                            offsetY = parent.ActualHeight - StartP.Height / 2 - endP.Y;

                        Refresh(startP, new Point(endP.X + offsetX, endP.Y + offsetY));
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the arrow's stroke width read-only; it is unrelated to the Thickness struct used
        /// for margins.
        /// </summary>
        public double Thickness
        {
            get
            {
                return Arrow.StrokeThickness;
            }
        }

        private enum MoveType { None, WholeMove, StartPointMove, EndPointMove };

        /// <summary>
        /// Returns the two barb tips of the arrowhead at the end point. The base angle is the
        /// direction from the end point back toward the start, in degrees with y growing downward.
        /// Each barb lies ArrowSize away at that angle plus or minus _sideArrowAngle, with offsets
        /// truncated toward zero. For example, with start (0,0), end (100,100), TopLeft and
        /// ArrowSize 10, 45 becomes 225. The barb at 245° gives offsets (-4,-9) and tip (96,91);
        /// the barb at 205° gives (-9,-4) and tip (91,96).
        /// </summary>
        public Point[] GetArrowSidePoints()
        {
            Point startP = GetStartPoint();
            Point endP = GetEndPoint();
            double angle = 0;
            Point[] pList = new Point[2];

            // A vertical shaft would divide by zero, so it is handled separately: 270 points up
            // when the start is on the top row, and 90 points down when it is on the bottom row.
            if (endP.X != startP.X)
            {
                // Atan of the absolute slope gives 0 to 90 degrees, and the corner then picks the
                // quadrant. BottomRight keeps the raw value because the start lies right of and
                // below the end.
                angle = Math.Atan(Math.Abs((endP.Y - startP.Y) / (endP.X - startP.X))) * 180 / Math.PI;  // degree angle;

                if (Arrow.StartCorner == Microsoft.Expression.Media.CornerType.TopLeft)
                    angle = 180 + angle;
                else if (Arrow.StartCorner == Microsoft.Expression.Media.CornerType.BottomLeft)
                    angle = 180 - angle;
                else if (Arrow.StartCorner == Microsoft.Expression.Media.CornerType.TopRight)
                    angle = 360 - angle;
            }
            else
            {
                if (Arrow.StartCorner == Microsoft.Expression.Media.CornerType.TopLeft)
                    angle = 270;
                else if (Arrow.StartCorner == Microsoft.Expression.Media.CornerType.BottomLeft)
                    angle = 90;
                else if (Arrow.StartCorner == Microsoft.Expression.Media.CornerType.TopRight)
                    angle = 270;
                else if (Arrow.StartCorner == Microsoft.Expression.Media.CornerType.BottomRight)
                    angle = 90;
            }

            // Math.Cos and Math.Sin take radians, hence the conversion from degrees.
            int offsetX = (int)(Math.Cos(Math.PI * (angle + _sideArrowAngle) / 180) * Arrow.ArrowSize);
            int offsetY = (int)(Math.Sin(Math.PI * (angle + _sideArrowAngle) / 180) * Arrow.ArrowSize);

            pList[0] = new Point(endP.X + offsetX, endP.Y + offsetY);

            offsetX = (int)(Math.Cos(Math.PI * (angle - _sideArrowAngle) / 180) * Arrow.ArrowSize);
            offsetY = (int)(Math.Sin(Math.PI * (angle - _sideArrowAngle) / 180) * Arrow.ArrowSize);


            pList[1] = new Point(endP.X + offsetX, endP.Y + offsetY);

            return pList;
        }

        /// <summary>
        /// The start point is half a StartP handle inside the corner named by Arrow.StartCorner.
        /// </summary>
        public Point GetStartPoint()
        {
            Point startP = new Point();
            if (Arrow.StartCorner == Microsoft.Expression.Media.CornerType.TopLeft)
            {
                startP = new Point(this.Margin.Left + StartP.Width / 2, this.Margin.Top + StartP.Height / 2);
            }
            else if (Arrow.StartCorner == Microsoft.Expression.Media.CornerType.BottomLeft)
            {
                startP = new Point(this.Margin.Left + StartP.Width / 2, this.Margin.Top + this.Height - StartP.Height / 2);
            }
            else if (Arrow.StartCorner == Microsoft.Expression.Media.CornerType.TopRight)
            {
                startP = new Point(this.Margin.Left + this.Width - StartP.Width / 2, this.Margin.Top + StartP.Height / 2);
            }
            else if (Arrow.StartCorner == Microsoft.Expression.Media.CornerType.BottomRight)
            {
                startP = new Point(this.Margin.Left + this.Width - StartP.Width / 2, this.Margin.Top + this.Height - StartP.Height / 2);
            }
            return startP;
        }

        /// <summary>
        /// The end point is the diagonally opposite corner, inset the same way as the start point.
        /// </summary>
        public Point GetEndPoint()
        {
            Point endP = new Point();
            if (Arrow.StartCorner == Microsoft.Expression.Media.CornerType.TopLeft)
            {
                endP = new Point(this.Margin.Left + this.Width - StartP.Width / 2, this.Margin.Top + this.Height - StartP.Height / 2);
            }
            else if (Arrow.StartCorner == Microsoft.Expression.Media.CornerType.BottomLeft)
            {
                endP = new Point(this.Margin.Left + this.Width - StartP.Width / 2, this.Margin.Top + StartP.Height / 2);
            }
            else if (Arrow.StartCorner == Microsoft.Expression.Media.CornerType.TopRight)
            {
                endP = new Point(this.Margin.Left + StartP.Width / 2, this.Margin.Top + this.Height - StartP.Height / 2);
            }
            else if (Arrow.StartCorner == Microsoft.Expression.Media.CornerType.BottomRight)
            {
                endP = new Point(this.Margin.Left + StartP.Width / 2, this.Margin.Top + StartP.Height / 2);
            }
            return endP;
        }

        /// <summary>
        /// Rebuilds the box so both points sit half a handle inside opposite corners. It then picks
        /// StartCorner by which half of the box holds startP, with ties going to the left and top.
        /// Example: start (50,80), end (150,20) and a 10×10 handle give Margin (45,15), Width 110,
        /// Height 70 and centre (100,50); startP is left of and below the centre, so the corner is
        /// BottomLeft.
        /// </summary>
        public void Refresh(Point startP, Point endP)
        {
            this.Margin = new Thickness(Math.Min(startP.X, endP.X) - (StartP.Width / 2),
                                                                    Math.Min(startP.Y, endP.Y) - (StartP.Height / 2), 0, 0);
            this.Width = Math.Abs(startP.X - endP.X) + StartP.Width;
            this.Height = Math.Abs(startP.Y - endP.Y) + StartP.Height;

            // Handle alignments follow the chosen corner so StartP and EndP render on the arrow's
            // ends inside the box.
            if (startP.X <= this.Margin.Left + this.Width / 2)
            {
                if (startP.Y <= this.Margin.Top + this.Height / 2)
                {
                    Arrow.StartCorner = Microsoft.Expression.Media.CornerType.TopLeft;
                    StartP.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    StartP.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    EndP.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    EndP.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                }
                else
                {
                    Arrow.StartCorner = Microsoft.Expression.Media.CornerType.BottomLeft;
                    StartP.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    StartP.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    EndP.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    EndP.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                }
            }
            else
            {
                if (startP.Y <= this.Margin.Top + this.Height / 2)
                {
                    Arrow.StartCorner = Microsoft.Expression.Media.CornerType.TopRight;
                    StartP.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    StartP.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    EndP.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    EndP.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                }
                else
                {
                    Arrow.StartCorner = Microsoft.Expression.Media.CornerType.BottomRight;
                    StartP.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    StartP.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    EndP.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    EndP.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                }
            }

        }

        /// <summary>
        /// The handles are tested before the shaft, so a press on a handle that overlaps the arrow
        /// moves that end instead of the whole control.
        /// </summary>
        private void Layout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (StartP.IsMouseOver)
                _CurrMoveType = MoveType.StartPointMove;
            else if (EndP.IsMouseOver)
                _CurrMoveType = MoveType.EndPointMove;
            else if (Arrow.IsMouseOver)
                _CurrMoveType = MoveType.WholeMove;
            else
                _CurrMoveType = MoveType.None;
        }

        /// <summary>
        /// Releasing the button ends any drag, so later MovePosition calls are ignored until the
        /// next press.
        /// </summary>
        private void Layout_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _CurrMoveType = MoveType.None;
        }

    }
}
