/*
 * Presents one multi-field XY calibration result by overriding the compute hooks of
 * ErrorResultBase. It fills summary rows and workspace error statistics, a magnitude grid, a
 * surface plot, a vector plot and an extra vector plot of the error table.
 * SelectedAlignmentPlotMode chooses between errors before and after the fitted rotation and offset
 * are applied. SelectedCoordinatesPlotMode chooses workspace or scanner frame for the error-table
 * plot. Changing either mode calls UpdateView. The surface, vector and error-table methods store
 * raw data in private fields and null their plot view model, so UpdatePlot builds only the plot of
 * the visible tab, and only when it is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GlmSharp;
using OBNELIN.SPICE3.Utils;
using OBNELIN.UI.Common;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class MultiFieldXYResultViewModel : ErrorResultBase
    {
        /// <summary>
        /// Group captions that split ErrorResultRows into workspace statistics and deflection-unit
        /// alignment rows.
        /// </summary>
        private const string _workspaceGroup = "Workspace (residual errors)";
        private const string _scannerGroup = "Deflection unit (alignment)";

        #region Attributes

        /// <summary>
        /// Starts in post-alignment mode, so the plots first show the residual errors that remain
        /// after the fitted rotation and offset.
        /// </summary>
        private AlignmentPlotMode _selectedAlignmentPlotMode = AlignmentPlotMode.ErrorsPostAlignment;
        public AlignmentPlotMode SelectedAlignmentPlotMode
        {
            get
            {
                return _selectedAlignmentPlotMode;
            }
            set
            {
                // The equality check keeps a reselection of the same mode from triggering a full
                // UpdateView.
                if (_selectedAlignmentPlotMode != value)
                {
                    SetProperty(ref _selectedAlignmentPlotMode, value);

                    // Runs after the field is stored, so every recomputation reads the new mode.
                    UpdateView();
                }
            }
        }

        private CoordinatesPlotMode _selectedCoordinatesPlotMode = CoordinatesPlotMode.WorkspaceCoordinates;
        public CoordinatesPlotMode SelectedCoordinatesPlotMode
        {
            get
            {
                return _selectedCoordinatesPlotMode;
            }
            set
            {
                if (_selectedCoordinatesPlotMode != value)
                {
                    SetProperty(ref _selectedCoordinatesPlotMode, value);

                    UpdateView();
                }
            }
        }

        /// <summary>
        /// Indexed [workspace column, workspace row]; a cell stays null where the selected layer
        /// has no valid error-table entry.
        /// </summary>
        private double? [,] _surfacePlotData;
        private List<OBNELIN.UI.Common.VectorPlotViewModel.Vector> _vectorPlotData;

        /// <summary>
        /// The scaling and view rectangle are written by reference in UpdateVectorPlotParameters
        /// and passed back into ProduceVectorPlotViewModel, which rebuilds the error-table plot.
        /// </summary>
        private double _errorTableVectorScaling;
        private Rect _errorTableVectorViewrect;
        private List<OBNELIN.UI.Common.VectorPlotViewModel.Vector> _errorTableVectorPlotData;

        private VectorPlotViewModel _errorTableVectorPlotViewModel;
        public VectorPlotViewModel ErrorTableVectorPlotViewModel
        {
            get
            {
                return _errorTableVectorPlotViewModel;
            }
            set
            {
                SetProperty(ref _errorTableVectorPlotViewModel, value);
            }
        }
        #endregion


        #region Lifecycle

        public MultiFieldXYResultViewModel()
            : base()
        {
        }

        #endregion


        #region Methods

        protected override void PreProcessData()
        {
            // The table's third dimension is the layer count, listed high to low; for example, 3
            // layers give [2, 1, 0].
            LayerNumbers = Enumerable.Range(0, SelectedResultItem.ErrorTable.Table.GetLength(2)).Reverse().ToList();
            // Writes the backing field directly with the nearest whole layer; Math.Round rounds
            // halves to even, so 1.6 gives 2 and 2.5 gives 2.
            _layerSelected = (int)Math.Round(SelectedResultItem.MarkedLayer);
        }

        protected override void ComputeOverview()
        {
            int expectedPoints = SelectedResultItem.ExpectedMeasurementCount;
            int actualPoints = SelectedResultItem.ActualMeasurementCount;
            // Integer arithmetic truncates the ratio to tenths of a percent before scaling; for
            // example, 97 of 120 gives 97000 / 120 = 808, then 80.8. An expected count of zero
            // throws DivideByZeroException.
            double percent = (actualPoints * 1000) / expectedPoints * 0.1;

            InfoRows = new System.Collections.ObjectModel.ObservableCollection<InfoItemRow>
            {
                new InfoItemRow
                {
                    Identifier = "Calibration type",
                    Value = SelectedResultItem.CalibrationType,

                },
                new InfoItemRow
                {
                    Identifier = "Scan controller",
                    Value = SelectedResultItem.ScanController
                },
                new InfoItemRow
                {
                    Identifier = "Marked on",
                    Value = SelectedResultItem.MarkedOn
                }
            };

            // The marked-layer row appears only when the table has more than one layer.
            if (_layerNumbers.Count > 1)
            {
                // The 1e-16 tolerance amounts to an exact whole-number test. A whole layer prints
                // without decimals, as "2 (Layers from 0 to 3)", while 1.5 prints with one decimal
                // as "1.5".
                if (Math.Abs(Math.Round(SelectedResultItem.MarkedLayer) - SelectedResultItem.MarkedLayer) < 1e-16)
                {
                    InfoRows.Add(
                        new InfoItemRow
                        {
                            Identifier = "Marked layer",
                            Value = $"{(int)Math.Round(SelectedResultItem.MarkedLayer)} (Layers from {_layerNumbers.Min()} to {_layerNumbers.Max()})"
                        }
                    );
                }
                else
                {
                    InfoRows.Add(
                        new InfoItemRow
                        {
                            Identifier = "Marked layer",
                            Value = $"{SelectedResultItem.MarkedLayer:F1} (Layers from {_layerNumbers.Min()} to {_layerNumbers.Max()})"
                        }
                    );
                }
            }

            InfoRows.Add(
                new InfoItemRow
                {
                    Identifier = "Detected features",
                    Value = $"{actualPoints} of {expectedPoints}, {percent:0.0}%",
                }
            );
            InfoRows.Add(
                new InfoItemRow
                {
                    Identifier = "Calibration result",
                    Value = $"{SelectedResultItem.CalibrationResult.ToString()}",
                }
            );
            InfoRows.Add(
                new InfoItemRow
                {
                    Identifier = "Status",
                    Value = $"{SelectedResultItem.JobStatus.ToString()}",
                }
            );

            // Absolute X, absolute Y and vector length are gathered separately, and each feeds one
            // column of the workspace rows. Only the average and maximum rows carry a pass limit.
            // The scanner rows show the offsets and the rotation. Rotation and its limit are
            // multiplied by 1e6 to show radians as μrad, so the default limit 4e-5 appears as 40.
            var workspaceStatisticsX = new Statistics();
            var workspaceStatisticsY = new Statistics();
            var workspaceStatisticsAbsolute = new Statistics();

            foreach (var features in SelectedResultItem.PositionValues2D)
            {
                workspaceStatisticsX.Add(Math.Abs(features.Value.x));
                workspaceStatisticsY.Add(Math.Abs(features.Value.y));
                workspaceStatisticsAbsolute.Add(features.Value.Norm);
            }

            // Populate the results grid
            ErrorResultRows = new System.Collections.ObjectModel.ObservableCollection<ErrorItemRow>
            {
                new ErrorItemRow(_workspaceGroup, "Average [μm]", workspaceStatisticsX.Average, workspaceStatisticsY.Average, workspaceStatisticsAbsolute.Average, SelectedResultItem.PassCriteria.AverageErrorMultiFieldXY, 1),
                new ErrorItemRow(_workspaceGroup, "Deviation [μm]", workspaceStatisticsX.Deviation, workspaceStatisticsY.Deviation, workspaceStatisticsAbsolute.Deviation, null, 1),
                new ErrorItemRow(_workspaceGroup, "Maximum [μm]", workspaceStatisticsX.Maximum, workspaceStatisticsY.Maximum, workspaceStatisticsAbsolute.Maximum, SelectedResultItem.PassCriteria.MaximumErrorMultiFieldXY, 1),
                
                new ErrorItemRow(_scannerGroup, "Offset [μm]", SelectedResultItem.OffsetX, SelectedResultItem.OffsetY, null, SelectedResultItem.PassCriteria.MaximumOffsetMultiFieldXY, 1),
                                                                                                            
                new ErrorItemRow(_scannerGroup, "Rotation [μrad]", null, null, 1e6 * SelectedResultItem.Rotation, 1e6*SelectedResultItem.PassCriteria.MaximumRotationMultiFieldXY, 1),

            };

        }

        protected override void ComputeMagnitudes()
        {
            // Counts of found and missed measurements per grid position, compared against the
            // expected counts.
            var ( errorCounts, missedCounts ) = ComputeMagnitudeErrorCounts(SelectedResultItem.ExpectedPositionCounts);

            var ( missedColumnsCount, missedRowsCount ) = ComputeMagnitudeMissedColumnsAndRows(errorCounts, missedCounts);
            // The flag makes the warning appear at most once per view-model instance, even though
            // the magnitudes are recomputed on every mode or layer change.
            if (!_missedColumnsRowsWarningAlreadyShown && (missedColumnsCount > 0 || missedRowsCount > 0))
            {
                _missedColumnsRowsWarningAlreadyShown = true;
                ShowWarning(
                    "An entire column/row of expected measurements has not been detected at analysis time.\n" +
                    "This might be due to an incorrect plate positioning on the workspace during the marking,\n" +
                    "or on the scanner glass during the analysis.");
            }

            var errorsGrid = new ResultGrid();

            double[,] errorData;
            bool[,] validityMask;
            switch (SelectedAlignmentPlotMode)
            {
                // Pre-alignment magnitudes come straight from the error table through the base
                // class.
                case (AlignmentPlotMode.ErrorsPreAlignment):
                    (errorData, validityMask) = ComputeMagnitudeErrorGridDataFromErrorTable();
                    break;

                case (AlignmentPlotMode.ErrorsPostAlignment):
                    // Rebuilds the fitted alignment as a rotation by Rotation followed by a
                    // translation by (OffsetX, OffsetY).
                    Transform2D probe2Scanner = new Transform2D();
                    probe2Scanner.Rotate(SelectedResultItem.Rotation);
                    probe2Scanner.Translate(new dvec2(SelectedResultItem.OffsetX, SelectedResultItem.OffsetY));

                    var errorEntries = new List<(int, int, double)>();
                    var table = SelectedResultItem.ErrorTable;
                    // Error vectors are stored in the scanner frame; the inverse maps them back
                    // into workspace axes.
                    Transform2D scanner2Workspace = table.Workspace2Scanner.Inverse();
                    foreach (var (row, col, errorVector) in table.GetValidTableEntriesAtLayer(LayerSelected))
                    {
                        var (workspaceColumn, workspaceRow) = table.ConvertTableGridpositionToWorkspaceGridposition(row, col);
                        var position = table.ToWorkspacePosition(row, col);
                        // Subtracts the displacement that the alignment applies to the nominal
                        // position, T(p) − p, from the workspace-frame error. For example, with
                        // zero rotation, offset (5, 0) and error (5, 0), the result is (5, 0) − (p
                        // + (5, 0)) + p = (0, 0). The error is a displacement, so translation is
                        // left out when it is mapped.
                        var errorAfterAlignment = scanner2Workspace.TransformWithoutTranslation(new dvec2(errorVector)) - probe2Scanner.Transform(position) + position;

                        // Entries are keyed by workspace column and row, not by table indices, so
                        // they line up with the workspace grid dimensions used below.
                        errorEntries.Add((workspaceColumn, workspaceRow, errorAfterAlignment.Length));
                    }

                    (errorData, validityMask) = ComputeMagnitudeErrorGridData(table.WorkspaceColumns, table.WorkspaceRows, errorEntries);
                    break;

                default:
                    // Only the two alignment modes have a magnitude grid; any other value stops
                    // the computation here.
                    throw new InvalidOperationException($"Plot mode {SelectedAlignmentPlotMode} not valid for magnitude table display.");
            }

            // Masking and legends use the measurement counts, independent of the chosen mode,
            // before the magnitudes are written into the grid.
            ComputeMagnitudeMaskedCellsAndLegends(in errorsGrid, validityMask, errorCounts, missedCounts);

            SetMagnitudeErrorsGridData(in errorsGrid, errorData);

            // The grid is published only once it is fully populated.
            ErrorsGrid = errorsGrid;
        }

        protected override void ComputeSurfacePlot()
        {
            var errorTable = SelectedResultItem.ErrorTable;
            Transform2D scanner2Workspace = errorTable.Workspace2Scanner.Inverse();

            // A fresh array per call, so cells from the previous layer or mode never survive.
            _surfacePlotData = new double?[errorTable.WorkspaceColumns, errorTable.WorkspaceRows];

            switch (SelectedAlignmentPlotMode)
            {
                case (AlignmentPlotMode.ErrorsPreAlignment):
                    foreach (var (row, col, errorVector) in errorTable.GetValidTableEntriesAtLayer(LayerSelected))
                    {
                        var (x, y) = errorTable.ConvertTableGridpositionToWorkspaceGridposition(row, col);
                        // Pre-alignment cells hold the length of the raw table error vector.
                        _surfacePlotData[x, y] = new dvec2(errorVector).Norm;
                    }
                    break;
                case (AlignmentPlotMode.ErrorsPostAlignment):
                    Transform2D probe2scanner = new Transform2D();
                    probe2scanner.Rotate(SelectedResultItem.Rotation);
                    probe2scanner.Translate(new dvec2(SelectedResultItem.OffsetX, SelectedResultItem.OffsetY));
                    foreach (var (row, col, errorVectorScanner) in errorTable.GetValidTableEntriesAtLayer(LayerSelected))
                    {
                        var (x, y) = errorTable.ConvertTableGridpositionToWorkspaceGridposition(row, col);
                        var position = errorTable.ToWorkspacePosition(row, col);
                        // Same residual formula as in ComputeMagnitudes: the rotated error minus
                        // the alignment displacement of the nominal position.
                        var errorVectorAfterAlignmentWorkspace = scanner2Workspace.TransformWithoutTranslation(new dvec2(errorVectorScanner)) - probe2scanner.Transform(position) + position;
                        _surfacePlotData[x, y] = errorVectorAfterAlignmentWorkspace.Norm;
                    }
                    break;

                default:
                    throw new InvalidOperationException("Invalid plot mode provided.");
            }

            // Cleared so that UpdatePlot rebuilds the surface plot from the new data when its tab
            // is shown.
            SurfacePlotViewModel = null;
        }

        protected override void ComputeVectorPlot()
        {
            UpdateVectorPlotParameters();

            // Positions and errors are in μm, while the plot axes are labelled in mm.
            double mmPerUm = 0.001;
            _vectorPlotData = new List<OBNELIN.UI.Common.VectorPlotViewModel.Vector>();

            Transform2D probe2scanner = new Transform2D();
            probe2scanner.Rotate(SelectedResultItem.Rotation);
            probe2scanner.Translate(new dvec2(SelectedResultItem.OffsetX, SelectedResultItem.OffsetY));

            foreach (var features in SelectedResultItem.PositionValues2D)
            {
                // PositionValues2D values are used as post-alignment errors as they stand;
                // pre-alignment adds back the displacement T(p) − p. For example, with offset (5,
                // 0), zero rotation and value (0, 0), the pre-alignment error is (5, 0).
                dvec2 globalError = SelectedAlignmentPlotMode switch
                {
                    (AlignmentPlotMode.ErrorsPreAlignment)
                        => features.Value + probe2scanner.Transform(features.Position) - features.Position,
                    (AlignmentPlotMode.ErrorsPostAlignment)
                        => features.Value,
                    _   => throw new InvalidOperationException("Invalid plot mode provided."),
                };

                // Each arrow starts at the measured position (nominal plus error) and points to
                // the nominal position.
                _vectorPlotData.Add(new OBNELIN.UI.Common.VectorPlotViewModel.Vector
                {
                    StartX = mmPerUm * (features.Position.x + globalError.x),
                    StartY = mmPerUm * (features.Position.y + globalError.y),
                    EndX = mmPerUm * features.Position.x,
                    EndY = mmPerUm * features.Position.y,
                });
            }

            // Cleared so that UpdatePlot rebuilds the vector plot when its tab is shown.
            VectorPlotViewModel = null;
        }

        private enum ExtraTabs
        {
            EnhancedVectorPlot = 0,
        }

        protected override void ComputeExtra()
        {
            UpdateErrorTableVectorPlot();
        }

        private void UpdateErrorTableVectorPlot()
        {
            // Reads the current error-table plot view model and updates the stored scaling and
            // view rectangle before the data is rebuilt.
            UpdateVectorPlotParameters(_errorTableVectorPlotViewModel, ref _errorTableVectorScaling, ref _errorTableVectorViewrect);

            double mmPerUm = 0.001;
            var errorTable = SelectedResultItem.ErrorTable;
            Transform2D scanner2Workspace = errorTable.Workspace2Scanner.Inverse();

            _errorTableVectorPlotData = new List<OBNELIN.UI.Common.VectorPlotViewModel.Vector>();

            foreach (var (row, col, errorVector) in errorTable.GetValidTableEntriesAtLayer(LayerSelected))
            {
                dvec2 position;
                dvec2 error;
                // The workspace mode pairs workspace positions with errors rotated into workspace
                // axes. The scanner mode uses scanner positions and the stored error vectors as
                // they are.
                switch (_selectedCoordinatesPlotMode)
                {
                    case (CoordinatesPlotMode.WorkspaceCoordinates):
                        position = errorTable.ToWorkspacePosition(row, col);
                        error = scanner2Workspace.TransformWithoutTranslation(new dvec2(errorVector));
                        break;
                    case (CoordinatesPlotMode.ScannerCoordinates):
                        position = errorTable.ToScannerPosition(row, col);
                        error = new dvec2(errorVector);
                        break;

                    default:
                        throw new InvalidOperationException($"Coordinates plot mode {_selectedCoordinatesPlotMode} not supported.");
                }

                _errorTableVectorPlotData.Add(new OBNELIN.UI.Common.VectorPlotViewModel.Vector
                {
                    StartX = mmPerUm * (position.x + error.x),
                    StartY = mmPerUm * (position.y + error.y),
                    EndX = mmPerUm * position.x,
                    EndY = mmPerUm * position.y,
                });
            }

            // Cleared so that UpdatePlot rebuilds the error-table plot from the new data when its tab is shown.
            ErrorTableVectorPlotViewModel = null;
        }

        protected override void UpdatePlot()
        {
            // The error-table tab comes right after the base Tabs members, so its index equals
            // their count; for example, with four Tabs members it is tab 4.
            int error_map_index = typeof(Tabs).GetEnumValues().Length;

            // Only the visible tab's plot is built, and only when its view model was cleared by a
            // recomputation, so switching tabs reuses plots that already exist.
            if (TabIndex == (int)Tabs.ErrorsSurface && SurfacePlotViewModel == null)
                SurfacePlotViewModel = ProduceSurfacePlotViewModel(_surfacePlotData, "X [µm]", "Y [µm]", "Error [µm]", 1d);
            else if (TabIndex == (int)Tabs.ErrorsPostAlignment && VectorPlotViewModel == null)
                VectorPlotViewModel = ProduceVectorPlotViewModel(_vectorPlotData, "X [mm]", "Y [mm]", IsExpertViewEnabled);
            else if (TabIndex == error_map_index && ErrorTableVectorPlotViewModel == null)
                ErrorTableVectorPlotViewModel = ProduceVectorPlotViewModel(_errorTableVectorPlotData, _errorTableVectorScaling, _errorTableVectorViewrect, "X [mm]", "Y [mm]", IsExpertViewEnabled);
        }

        #endregion
    }
}
