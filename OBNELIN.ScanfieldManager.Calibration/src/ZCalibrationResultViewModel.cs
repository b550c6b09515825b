/*
 * Fills the result view of a Z calibration from the selected result item. It shows info rows of
 * its job data, statistics of the magnitudes of its measured focus positions against the pass
 * criteria, and a surface plot of the signed values. ComputeSurfacePlot stores the grid and drops
 * the plot view model, and UpdatePlot builds the view model from that grid only when it is
 * missing.
 */
using System;
using System.Collections.ObjectModel;
using OBNELIN.SPICE3.Utils;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// Result view of the Z calibration: overview statistics of the measured focus positions and their surface plot.
    /// </summary>
    public class ZCalibrationResultViewModel : ErrorResultBase
    {
        private double?[,] _surfacePlotData;

        protected override void ComputeOverview()
        {
            var item = SelectedResultItem;
            InfoRows = new ObservableCollection<InfoItemRow>
            {
                new InfoItemRow { Identifier = "Calibration type", Value = item.CalibrationType },
                new InfoItemRow { Identifier = "Scan controller", Value = item.ScanController },
                new InfoItemRow { Identifier = "Marked on", Value = item.MarkedOn },
                new InfoItemRow { Identifier = "Detected groups", Value = $"{item.ActualMeasurementCount} of {item.ExpectedMeasurementCount}" },
                new InfoItemRow { Identifier = "Measured mark width [μm]", Value = $"{item.MeasuredMarkWidth:F1}" },
                new InfoItemRow { Identifier = "Calibration result", Value = item.CalibrationResult.ToString() },
                new InfoItemRow { Identifier = "Status", Value = item.JobStatus.ToString() }
            };

            // Absolute values are used so that offsets above and below focus both count: -1.5 and
            // 1.5 give an average of 1.5, not 0.
            var focusPositions = new Statistics();
            foreach (var value in item.LocationValues1D)
                focusPositions.Add(Math.Abs(value.Value));
            // Average and maximum are shown against their pass limits; the deviation has no limit.
            ErrorResultRows = new ObservableCollection<ErrorItemRow>
            {
                new ErrorItemRow("", "Average [zR]", null, null, focusPositions.Average, item.PassCriteria.AverageErrorInRayleighs, 2),
                new ErrorItemRow("", "Deviation [zR]", null, null, focusPositions.Deviation, null, 2),
                new ErrorItemRow("", "Maximum [zR]", null, null, focusPositions.Maximum, item.PassCriteria.MaximumErrorInRayleighs, 2)
            };
        }

        protected override void ComputeSurfacePlot()
        {
            var errorTable = SelectedResultItem.ErrorTable;
            // The array is sized to the whole workspace grid, so cells without a measured value
            // stay null and appear as gaps in the surface.
            _surfacePlotData = new double?[errorTable.WorkspaceColumns, errorTable.WorkspaceRows];
            foreach (var value in SelectedResultItem.LocationValues1D)
            {
                var (column, row) = errorTable.ConvertTableGridpositionToWorkspaceGridposition(value.Column, value.Row);
                _surfacePlotData[column, row] = value.Value;
            }
            // Cleared so that UpdatePlot rebuilds the plot from the new data.
            SurfacePlotViewModel = null;
        }

        protected override void UpdatePlot()
        {
            if (SurfacePlotViewModel == null)
                SurfacePlotViewModel = ProduceSurfacePlotViewModel(_surfacePlotData, "X [µm]", "Y [µm]", "Focus position [zR]");
        }
    }
}
