/*
 * Turns a calibration result's measured per-cell position errors into summary statistics, a
 * magnitude grid, a surface plot and a vector plot. PreCompute builds the shared _errorList from
 * SelectedResultItem, pairing each error with its nominal position (Feature0 plus column or row
 * times pitch), and can remove a straight-line trend from the X and/or Y errors. ComputeOverview,
 * ComputeMagnitudes, ComputeSurfacePlot and ComputeVectorPlot all read that list, so they rely on
 * PreCompute having filled it first. The plot methods store raw data and clear their view models,
 * which UpdatePlot rebuilds later for the visible tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using GlmSharp;
using MathNet.Numerics;
using OBNELIN.Marker.Corrections;
using OBNELIN.ScanfieldManager.ImageAnalyzer;
using OBNELIN.SPICE3.Utils;
using OBNELIN.UI.Common;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class DeviceCalibrationResultViewModel : ErrorResultBase
    {
        #region members

        private Statistics _errorsX;
        private Statistics _errorsY;
        private Statistics _errorsTotal;
        private bool _calibration;
        private bool _errorCorrectionNone = true;
        private bool _errorCorrectionX;
        private bool _errorCorrectionY;
        private bool _errorCorrectionXY;

        /// <summary>
        /// Each entry is (column, row, error, nominal position); the nominal position is used only
        /// by the vector plot.
        /// </summary>
        private List<(int, int, dvec2, dvec2)> _errorList;
        /// <summary>
        /// Indexed [column, row]; cells with no measured error stay null.
        /// </summary>
        private double?[,] _surfacePlotData;
        private List<VectorPlotViewModel.Vector> _vectorPlotData;

        #endregion

        #region properties

        public Statistics ErrorsX
        {
            get => _errorsX;
            set => SetProperty(ref _errorsX, value);
        }
        
        public Statistics ErrorsY
        {
            get => _errorsY;
            set => SetProperty(ref _errorsY, value);
        }
        
        public Statistics ErrorsTotal
        {
            get => _errorsTotal;
            set => SetProperty(ref _errorsTotal, value);
        }

        /// <summary>
        /// Each correction setter re-runs UpdateVectorPlotParameters, but calls UpdateView only
        /// when the flag is set to false.
        /// </summary>
        public bool ErrorCorrectionNone
        {
            get => _errorCorrectionNone;
            set
            {
                SetProperty(ref _errorCorrectionNone, value);
                UpdateVectorPlotParameters();
                if (!value) UpdateView();
        }
        }

        public bool ErrorCorrectionX
        {
            get => _errorCorrectionX;
            set
            {
                SetProperty(ref _errorCorrectionX, value);
                UpdateVectorPlotParameters();
                if (!value) UpdateView();
            }
        }
        
        public bool ErrorCorrectionY
        {
            get => _errorCorrectionY;
            set
            {
                SetProperty(ref _errorCorrectionY, value);
                UpdateVectorPlotParameters();
                if (!value) UpdateView();
            }
        }
        
        public bool ErrorCorrectionXY
        {
            get => _errorCorrectionXY;
            set
            {
                SetProperty(ref _errorCorrectionXY, value);
                UpdateVectorPlotParameters();
                if (!value) UpdateView();
            }
        }
        
        /// <summary>
        /// Computed from IsCalibration, so the IsCalibration setter raises its change notification
        /// by hand.
        /// </summary>
        public bool EnableErrorCorrection => IsCalibration;
        
        public bool IsCalibration
        {
            get => _calibration;
            set
            {
                SetProperty(ref _calibration, value);
                RaisePropertyChanged(nameof(EnableErrorCorrection));
            }
        }
        
        
        #endregion
        
        #region methods

        protected override void PreCompute()
        {
            _errorList = new List<(int, int, dvec2, dvec2)>();
            foreach (LocationValue2D resultItem in SelectedResultItem.LocationValues2D)
            {
                int column = resultItem.Column;
                int row = resultItem.Row;
                double x0 = SelectedResultItem.Grid.Feature0.x + column * SelectedResultItem.Grid.Pitch.x;
                double y0 = SelectedResultItem.Grid.Feature0.y + row * SelectedResultItem.Grid.Pitch.y;
                _errorList.Add((column, row, resultItem.Value, new dvec2(x0, y0)));
            }

            // The second OrderBy is a stable sort, so the list ends up ordered by column and then
            // by row within each column. The line is fitted against list position, not physical
            // coordinate.
            if (ErrorCorrectionX || ErrorCorrectionXY)
            {
                _errorList = _errorList.OrderBy(i => i.Item2).OrderBy(j => j.Item1).ToList();
                var y = _errorList.Select(n => n.Item3.x).ToArray();
                var x = Enumerable.Range(0, y.Length).Select(n => (double)n).ToArray();
                // A degree-1 fit returns [intercept, slope]. For X errors 1, 2, 3 at positions 0,
                // 1, 2 the fit is 1 + 1·i, so every corrected X error becomes 0.
                var fit = Fit.Polynomial(x, y, 1);
                var newErrors = new List<(int, int, dvec2, dvec2)>();
                var index = 0;
                foreach (var element in _errorList)
                {
                    // Only the X component is detrended; Y, the indices and the nominal position
                    // are carried over unchanged.
                    var newX = element.Item3.x - (fit[0] + fit[1] * x[index++]);
                    newErrors.Add((element.Item1, element.Item2, new dvec2(newX, element.Item3.y), element.Item4));
                }

                _errorList = newErrors;
            }
            
            // Ordered by row and then by column within each row, so the Y trend follows rows. When
            // both flags are set this runs on the list the X pass already corrected.
            if (ErrorCorrectionY || ErrorCorrectionXY)
            {
                _errorList = _errorList.OrderBy(i => i.Item1).OrderBy(j => j.Item2).ToList();
                var y = _errorList.Select(n => n.Item3.y).ToArray();
                var x = Enumerable.Range(0, y.Length).Select(n => (double)n).ToArray();
                var fit = Fit.Polynomial(x, y, 1);
                var newErrors = new List<(int, int, dvec2, dvec2)>();
                var index = 0;
                foreach (var element in _errorList)
                {
                    var newY = element.Item3.y - (fit[0] + fit[1] * x[index++]);
                    newErrors.Add((element.Item1, element.Item2, new dvec2(element.Item3.x, newY), element.Item4));
                }

                _errorList = newErrors;
            }
        }

        protected override void ComputeOverview()
        {
            var errorsX = new Statistics();
            var errorsY = new Statistics();
            var errorsTotal = new Statistics();

            // X and Y statistics use absolute values, while the total uses Euclidean length: an
            // error of (3, 4) adds 3, 4 and 5.
            foreach (var (_, _, error, _) in _errorList)
            {
                errorsX.Add(Math.Abs(error.x));
                errorsY.Add(Math.Abs(error.y));
                var total = Math.Sqrt((error.x * error.x) + (error.y * error.y));
                errorsTotal.Add(total);
            }

            ErrorsX = errorsX;
            ErrorsY = errorsY;
            ErrorsTotal = errorsTotal;
        }

        protected override void ComputeMagnitudes()
        {
            // The span runs from the first to the last feature, so 11 columns at pitch 2 give 20,
            // not 22.
            var fieldSizeX = (SelectedResultItem.Grid.Columns - 1) * SelectedResultItem.Grid.Pitch.x;
            var fieldSizeY = (SelectedResultItem.Grid.Rows - 1) * SelectedResultItem.Grid.Pitch.y;
            
            var fieldParameter = new FieldParameter
            {
                Rows =SelectedResultItem.Grid.Rows,
                Columns = SelectedResultItem.Grid.Columns,
                FieldSizeX = fieldSizeX,
                FieldSizeY = fieldSizeY,
                OffsetX = SelectedResultItem.Grid.Feature0.x + 0.5*fieldSizeX,
                OffsetY = SelectedResultItem.Grid.Feature0.y + 0.5*fieldSizeY
            };

            ResultGrid grid = new ResultGrid();
            // Both arrays are indexed [column, row]. Cells with no entry in _errorList keep a
            // magnitude of 0 and are marked false here, which is how they are found below.
            bool[,] isCell = new bool[SelectedResultItem.Grid.Columns, SelectedResultItem.Grid.Rows];
            double[,] cellData = new double[SelectedResultItem.Grid.Columns, SelectedResultItem.Grid.Rows];
            
            foreach ((int columnIndex, int rowIndex, dvec2 scErr, dvec2 _) in _errorList)
            {
                var errorMagnitude = Math.Sqrt((scErr.x * scErr.x) + (scErr.y * scErr.y));
                cellData[columnIndex, rowIndex] = errorMagnitude;
                isCell[columnIndex, rowIndex] = true;
            }
            
            for (int col = 0; col < SelectedResultItem.Grid.Columns; col++)
            {
                for (int row = 0; row < SelectedResultItem.Grid.Rows; row++)
                {
                    // Cells that were never measured are masked in yellow, so their zero magnitude
                    // is not shown as a real error.
                    if (!isCell[col, row])
                    {
                        grid.MaskedCells.Add(new ResultGrid.MaskedCell(col, row, Colors.Yellow, true));
                    }
                }
            }
            SetMagnitudeErrorsGridData(in grid, cellData);
            ErrorsGrid = grid;
        }

        protected override void ComputeSurfacePlot()
        {
            _surfacePlotData = new double?[SelectedResultItem.Grid.Columns, SelectedResultItem.Grid.Rows];
            foreach ((int columnIndex, int rowIndex, dvec2 scErr, dvec2 _) in _errorList)
            {
                var errorMagnitude = Math.Sqrt((scErr.x * scErr.x) + (scErr.y * scErr.y));
                // A magnitude of 0 is still stored as a value, which keeps it distinct from the
                // null of an unmeasured cell.
                _surfacePlotData[columnIndex, rowIndex] = errorMagnitude;
            }
            // Clearing the view model makes UpdatePlot build a new surface plot from this data the
            // next time tab 2 is shown.
            SurfacePlotViewModel = null;
        }

        protected override void ComputeVectorPlot()
        {
            _vectorPlotData = new List<VectorPlotViewModel.Vector>();
            // Scales the values to match the millimetre axis labels in UpdatePlot, which label the
            // surface plot in µm; 5000 becomes 5.
            const double factor = 0.001;
            foreach ((int _, int _, dvec2 error, dvec2 scPos) in _errorList)
            {
                // Each arrow starts at the measured position (nominal plus error) and points back
                // to the nominal grid position.
                _vectorPlotData.Add(new VectorPlotViewModel.Vector
                {
                    StartX = factor * (scPos.x + error.x),
                    StartY = factor * (scPos.y + error.y),
                    EndX = factor* scPos.x,
                    EndY = factor * scPos.y,
                });
            }

            VectorPlotViewModel = null;
        }

        /// <summary>
        /// Builds a plot only for the visible tab and only when its view model was cleared by a
        /// recompute, so switching tabs does not rebuild an unchanged plot.
        /// </summary>
        protected override void UpdatePlot()
        {
            if (TabIndex == 2 && SurfacePlotViewModel == null)
                SurfacePlotViewModel = ProduceSurfacePlotViewModel(_surfacePlotData, 
                    "X [µm]", "Y [µm]", "Error [µm]");
            else if (TabIndex == 3 && VectorPlotViewModel == null)
                VectorPlotViewModel = ProduceVectorPlotViewModel(_vectorPlotData, "X [mm]", "Y [mm]", false);
        }

        #endregion
    }
}
