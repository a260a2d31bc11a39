/*
 * Declares what each analyser must support: being added to or removed from a parent grid, moving
 * by a whole-pixel offset, hit-testing a point, and reporting both its covered pixels and its
 * vertex positions. It also carries a selection flag and an untyped data object. Three events
 * report loading, position changes and inner-operation status.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PelmeVik.MeasureControlLib
{
    /// <summary>
    /// What MeasureControl asks of every analyser it places on its Layout grid.
    /// </summary>
    interface baseAnalyser
    {
        event EventHandler OnAnalyserLoaded;
        event EventHandler OnAnalyserPositionChanged;
        event EventHandler OnInnerOperationStatusChanged;

        void AddAnalyser(Grid parent, List<Point> pointList);
        void RemoveAnalyser(Grid parent);
        void MovePosition(Grid parent, int offsetX, int offsetY);
        bool IsPositionOnControl(Point point);
        Point[] GetAnalyserPixels();
        List<Point> GetAnalyserPosition();
        void EndMoveAnalyser();
        bool PositionChanged { get; set; }
        bool IsInnerOperationOn { get; }
        bool IsMouseOnControl { get; }
        void SetSelected(bool selected);
        bool GetSelected();
        void SetData(object data);
        object GetData();
    }
}
