using System.Collections.Generic;
using System.Windows;

namespace PelmeVik.MeasureControlLib
{
    public enum AnalyserType
    {
        Spot,
        Rect,
        Circle,
        Line,
        Polygon,
        DeltaTwo,
    }

    /// <summary>
    /// One analyser to place: its kind, its points in image pixels and the caption of its label.
    /// </summary>
    public class AnalyserFormat
    {
        public AnalyserType type;
        public List<Point> points;
        public string description;
    }
}
