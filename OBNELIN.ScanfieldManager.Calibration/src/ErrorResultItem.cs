/*
 * Holds the analysis result of one scan controller and has no logic of its own. ErrorResultBase
 * reads ErrorTable, Grid and PositionValues2D from it, and the other properties carry results,
 * settings and labels for the derived views.
 */
using System;
using System.Collections.Generic;
using OBNELIN.ScanfieldManager.ImageAnalyzer;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// The analysis result of one scan controller as the result views show it.
    /// </summary>
    public class ErrorResultItem
    {
        public ErrorTable ErrorTable { get; set; }
        public string CalibrationType { get; set; }
        public string ScanController { get; set; }
        public string MarkedOn { get; set; }
        public CalibrationResult CalibrationResult { get; set; }
        public JobStatus JobStatus { get; set; }
        public double MarkedLayer { get; set; }
        public int ExpectedMeasurementCount { get; set; }
        public int ActualMeasurementCount { get; set; }
        /// <summary>
        /// Each entry counts as one detection in the workspace cell nearest to its position; null
        /// counts as no detections.
        /// </summary>
        public IEnumerable<PositionValue2D> PositionValues2D { get; set; }
        public List<LocationValue2D> LocationValues2D { get; set; }
        public List<LocationValue1D> LocationValues1D { get; set; }
        public IEnumerable<PositionCount> ExpectedPositionCounts { get; set; }
        /// <summary>
        /// Its Feature0 and Pitch place the surface plots and the magnitude grid, and its Columns
        /// and Rows size that grid.
        /// </summary>
        public GridDefinition Grid { get; set; }
        public PassCriteria PassCriteria { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double Rotation { get; set; }
        public Func<double, double> ConvertToFocusPosition { get; set; }
        public double MeasuredMarkWidth { get; set; }
    }
}
