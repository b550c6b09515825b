using System.Collections.ObjectModel;
using GlmSharp;
using OBNELIN.UI.Common;
using System.Windows;
using System.Collections.Generic;
using System;
using System.Linq;
using Prism.Commands;
using Prism.Mvvm;
using OBNELIN.SPICE3.Utils;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class LargeFieldXYResultViewModel : ErrorResultBase
    {
        public class PlateData : BindableBase
        {
            public string Name { get { return _name; } set { SetProperty(ref _name, value); } }

            public Transform2D Alignment;
            public List<PositionValue2D> MeasuredPositions;

            private string _name;
        }

        /// <summary> Collection of measured position errors per plate. </summary>
        public ObservableCollection<PlateData> PlatesData { get { return _platesData; } set { SetProperty(ref _platesData, value); } }

        /// <summary> The plate selected via the corresponding combo box if present, null otherwise. </summary>
        public PlateData SelectedPlateData { get { return _selectedPlateData; } set { SetProperty(ref _selectedPlateData, value); if (_selectedPlateData != null) UpdateView(); } }

        /// <summary> Whether the view shows the single alignment data or not. </summary>
        public bool SingleAlignData { get { return _singleAlignData; } set { SetProperty(ref _singleAlignData, value); UpdateView(); } }

        /// <summary> Whether the view shows the combined alignment data or not. </summary>
        public bool CombinedAlignData { get { return _combinedAlignData; } set { SetProperty(ref _combinedAlignData, value); UpdateView(); } }

        /// <inheritdoc cref="VectorPlotViewModel"/>
        public VectorPlotViewModel SingleVectorPlotViewModel { get { return _singleVectorPlotViewModel; } set { SetProperty(ref _singleVectorPlotViewModel, value); } }

        /// <inheritdoc cref="VectorPlotViewModel"/>
        public VectorPlotViewModel CombinedVectorPlotViewModel { get { return _combinedVectorPlotViewModel; } set { SetProperty(ref _combinedVectorPlotViewModel, value); } }

        /// <summary>
        /// The three arrays are read by the same index, so each must hold at least as many entries
        /// as plateNames; a shorter one throws. Selects the first plate, or null when no names are
        /// given.
        /// </summary>
        public void SetPlateData(string[] plateNames, Transform2D[] plateAlignments, List<PositionValue2D>[] measuredErrors)
        {
            PlatesData = new ObservableCollection<PlateData>();
            for (int i = 0; i < plateNames.Length; ++i)
            {
                PlatesData.Add(new PlateData() { Name = plateNames[i], Alignment = plateAlignments[i], MeasuredPositions = measuredErrors[i]});
            }
            SelectedPlateData = PlatesData.FirstOrDefault();
        }

        /// <summary>
        /// Produce <see cref="InfoRows"/> and <see cref="ErrorResultRows"/> (only if necessary).
        /// </summary>
        protected override void ComputeOverview()
        {
            // only overview is handled here as it presumably does not change for different SelectedResultItem
            InfoRows = new ObservableCollection<InfoItemRow>
            {
                new InfoItemRow { Identifier = "Calibration type", Value = SelectedResultItem.CalibrationType },
                new InfoItemRow { Identifier = "Scan controller", Value = SelectedResultItem.ScanController },
                new InfoItemRow { Identifier = "Marked on", Value = SelectedResultItem.MarkedOn },
                new InfoItemRow { Identifier = "Detected features", Value = string.Format("{0} (of {1})", SelectedResultItem.PositionValues2D.Count(), SelectedResultItem.ExpectedMeasurementCount) },
                new InfoItemRow { Identifier = "Calibration result", Value = SelectedResultItem.CalibrationResult.ToString() },
                new InfoItemRow { Identifier = "Status", Value = SelectedResultItem.JobStatus.ToString() }
            };

            // compute statistics
            Statistics statsx = new Statistics();
            // Each axis uses the absolute error, so average and maximum describe magnitude, not
            // signed offset.
            Statistics statsy = new Statistics();
            Statistics statsvec = new Statistics();
            foreach (PositionValue2D value in SelectedResultItem.PositionValues2D)
            {
                statsx.Add(Math.Abs(value.Value.x));
                statsy.Add(Math.Abs(value.Value.y));
                // Norm of the error vector, e.g. (3, 4) μm gives 5 μm.
                statsvec.Add(value.Value.Norm);
            }
            ErrorResultRows = new ObservableCollection<ErrorItemRow>
            {
                new ErrorItemRow("", "Average [μm]", statsx.Average, statsy.Average, statsvec.Average, SelectedResultItem.PassCriteria.AverageErrorLargeFieldXY),
                new ErrorItemRow("", "Deviation [μm]", statsx.Deviation, statsy.Deviation, statsvec.Deviation),
                new ErrorItemRow("", "Maximum [μm]", statsx.Maximum, statsy.Maximum, statsvec.Maximum, SelectedResultItem.PassCriteria.MaximumErrorLargeFieldXY),
            };
        }

        /// <summary>
        /// Produce <see cref="ErrorsGrid"/>
        /// </summary>
        protected override void ComputeMagnitudes()
        {
            (int[,] expectedMarkedNumberOfErrors, int[,] expectedDetectedNumberOfErrors) = ComputeMagnitudeErrorCounts(SelectedResultItem.ExpectedPositionCounts);

            (int missedColumns, int missedRows) = ComputeMagnitudeMissedColumnsAndRows(expectedMarkedNumberOfErrors, expectedDetectedNumberOfErrors);
            // The warning is shown at most once per view model, however often the magnitudes are
            // recomputed.
            if (!_missedColumnsRowsWarningAlreadyShown && (missedColumns > 0 || missedRows > 0))
            {
                _missedColumnsRowsWarningAlreadyShown = true;
                ShowWarning("An entire column/row of expected measurements has not been detected at analysis time.\nThis might be due to an incorrect plate positioning on the workspace during the marking,\nor on the scanner glass during the analysis.");
            }

            // now for the actual error grid
            ResultGrid errorsGrid = new ResultGrid();

            (double[,] errorValueData, bool[,] maskedCells) = ComputeMagnitudeErrorGridDataFromErrorTable();

            // The masked cells and legends are set on the grid before the values are written into
            // it.
            ComputeMagnitudeMaskedCellsAndLegends(in errorsGrid, maskedCells, expectedMarkedNumberOfErrors, expectedDetectedNumberOfErrors);

            SetMagnitudeErrorsGridData(in errorsGrid, errorValueData);

            // export the grid to the property bound in the view
            ErrorsGrid = errorsGrid;
        }

        /// <summary>
        /// Produce <see cref="SurfacePlotViewModel"/>
        /// </summary>
        protected override void ComputeSurfacePlot()
        {
            ErrorTable errorTable = SelectedResultItem.ErrorTable;
            // Cells without a valid table entry stay null, so the surface plot shows gaps rather
            // than zero error.
            _surfacePlotData = new double?[errorTable.WorkspaceColumns, errorTable.WorkspaceRows];

            // Only layer 0 is read; table positions are mapped to workspace positions before
            // indexing the array.
            foreach ((int tableColumn, int tableRow, double[] errorsInXY) in errorTable.GetValidTableEntriesAtLayer(0))
            {
                (int workspaceColumn, int workspaceRow) = errorTable.ConvertTableGridpositionToWorkspaceGridposition(tableColumn, tableRow);
                double errorInXYnorm = new dvec2(errorsInXY).Norm;

                _surfacePlotData[workspaceColumn, workspaceRow] = errorInXYnorm;
            }

            // Clearing the plot model makes UpdatePlot rebuild it from the new data the next time
            // the surface tab is open.
            SurfacePlotViewModel = null; // just to be sure that it gets regenerated in UpdatePlot()
        }

        /// <summary>
        /// Produce <see cref="VectorPlotViewModel"/>
        /// </summary>
        protected override void ComputeVectorPlot()
        {
            UpdateVectorPlotParameters();

            // scale µm to mm values
            const double factor = 1 / 1000.0;

            // convert error values
            _vectorPlotData = new List<VectorPlotViewModel.Vector>();
            // Each arrow starts at the measured point (position plus error) and ends at the
            // nominal position; µm become mm, e.g. 12000 µm gives 12 mm.
            foreach (PositionValue2D data in SelectedResultItem.PositionValues2D)
            {
                _vectorPlotData.Add(new VectorPlotViewModel.Vector()
                {
                    StartX = factor * (data.Position.x + data.Value.x), StartY = factor * (data.Position.y + data.Value.y),
                    EndX = factor * (data.Position.x), EndY = factor * (data.Position.y)
                });
            }

            // Cleared so UpdatePlot regenerates the vector plot from the new data.
            VectorPlotViewModel = null; // just to be sure that it gets regenerated in UpdatePlot()
        }

        /// <summary>
        /// Produce additional data (e.g. sensitive to selection...)
        /// </summary>
        protected override void ComputeExtra()
        {
            // scale µm to mm values
            const double factor = 1 / 1000.0;

            // vectorplot for the single alignment 
            UpdateVectorPlotParameters(_singleVectorPlotViewModel, ref _singleVectorPlotVectorScaling, ref _singleVectorPlotViewrect);
            _singleVectorPlotData = new List<VectorPlotViewModel.Vector>();
            // Needs SelectedPlateData to be set; the setter only calls UpdateView for a non-null
            // value.
            foreach (PositionValue2D value in SelectedPlateData.MeasuredPositions)
            {
                dvec2 startPos = value.Position;
                // When aligned, the plate alignment transforms the error value; the arrow then
                // starts at that value, not at position plus error.
                dvec2 value2 = _singleAlignData ? SelectedPlateData.Alignment.Transform(value.Value) : value.Value;
                _singleVectorPlotData.Add(new VectorPlotViewModel.Vector()
                {
                    StartX = factor * (value2.x), StartY = factor * (value2.y),
                    EndX = factor * (startPos.x), EndY = factor * (startPos.y)
                });
            }

            SingleVectorPlotViewModel = null; // just to be sure that it gets regenerated in UpdatePlot()

            // vectorplot for the combined alignment 
            UpdateVectorPlotParameters(_combinedVectorPlotViewModel, ref _combinedVectorPlotVectorScaling, ref _combinedVectorPlotViewrect);
            _combinedVectorPlotData = new List<VectorPlotViewModel.Vector>();
            // All plates go into one plot, each with its own alignment when combined alignment is
            // on.
            foreach (PlateData plateData in PlatesData)
            {
                Transform2D combinedAlignment = plateData.Alignment;
                foreach (PositionValue2D value in plateData.MeasuredPositions)
                {
                    dvec2 startPos = value.Position;
                    dvec2 value2 = _combinedAlignData ? combinedAlignment.Transform(value.Value) : value.Value;
                    _combinedVectorPlotData.Add(new VectorPlotViewModel.Vector()
                    {
                        StartX = factor * (value2.x), StartY = factor * (value2.y),
                        EndX = factor * (startPos.x), EndY = factor * (startPos.y)
                    });
                }
            }

            // Cleared so the combined plot is rebuilt on the alignment tab.
            CombinedVectorPlotViewModel = null; // just to be sure that it gets regenerated in UpdatePlot()
        }

        /// <summary>
        /// Allows derived classes to regenerate data to be plotted in a tab in method <see cref="ErrorResultBase.UpdatePlot"/>,
        /// e.g. in a derived class with additional tabs.
        /// </summary>
        protected override void UpdatePlot()
        {
            // current tab can have the indices:      | 0 = overview | 1 = magnitudes | 2 = surfaceViewer | 3 = vectorViewer | 4 = enhanced vectorViewer |
            int numberOfBaseTabs = typeof(ErrorResultBase.Tabs).GetEnumValues().Length;

            // update plot if the user selected one of the tabs with plots
            if (TabIndex == 2 /*surface*/ && SurfacePlotViewModel == null)
            {
                // Plot models are only built when their tab is visible and the model was cleared,
                // so data is not rendered for hidden tabs.
                SurfacePlotViewModel = ProduceSurfacePlotViewModel(_surfacePlotData, "X [µm]", "Y [µm]", "Error [µm]", 1);
            }
            else if (TabIndex == 3 /*vector*/ && VectorPlotViewModel == null)
            {
                VectorPlotViewModel = ProduceVectorPlotViewModel(_vectorPlotData, "X [mm]", "Y [mm]");
            }
            // new tab added and it is on top of base class tabs
            else if (TabIndex == numberOfBaseTabs /*enhanced vector*/)
            {
                // The alignment tab index equals the number of base tabs, so it directly follows
                // the base class tabs.
                if (SingleVectorPlotViewModel == null)
                {
                    SingleVectorPlotViewModel = ProduceVectorPlotViewModel(_singleVectorPlotData, _singleVectorPlotVectorScaling, _singleVectorPlotViewrect, "X [mm]", "Y [mm]");
                }
                if (CombinedVectorPlotViewModel == null)
                {
                    CombinedVectorPlotViewModel = ProduceVectorPlotViewModel(_combinedVectorPlotData, _combinedVectorPlotVectorScaling, _combinedVectorPlotViewrect, "X [mm]", "Y [mm]");
                }
            }
        }

        // handle specific view 

        private double?[,] _surfacePlotData;
        private List<VectorPlotViewModel.Vector> _vectorPlotData;

        private ObservableCollection<PlateData> _platesData;
        private PlateData _selectedPlateData;

        private bool _singleAlignData;
        private bool _combinedAlignData;

        private double _singleVectorPlotVectorScaling;
        private Rect _singleVectorPlotViewrect;
        private List<VectorPlotViewModel.Vector> _singleVectorPlotData;
        private VectorPlotViewModel _singleVectorPlotViewModel;

        private double _combinedVectorPlotVectorScaling;
        private Rect _combinedVectorPlotViewrect;
        private List<VectorPlotViewModel.Vector> _combinedVectorPlotData;
        private VectorPlotViewModel _combinedVectorPlotViewModel;

        /// <summary> Extra tabs add-on to plot current alignments (if any), by alignment on plate and by plates </summary>
        private enum ExtraTabs
        {
            /// <summary>
            /// Index 0 of the extra tabs sits right after the base tabs.
            /// </summary>
            EnhancedVectorPlot = 0,
        }
    }
}
