/*
 * Base view model for calibration result views. SetData stores the result items and selects the
 * first one. Selecting an item resets the layer state through PreProcessData and then runs
 * UpdateView, which calls the compute hooks in a fixed order and ends with UpdatePlot. Derived
 * classes override these hooks to fill the rows, the grid and the two plot view models. A tab
 * change rebuilds only the plot, while a layer change or the expert toggle recomputes everything.
 * The protected helpers turn the selected item's error table and measured positions into per-cell
 * counts, magnitudes and masks, and keep the vector plot's scaling and view area between rebuilds.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GlmSharp;
using OBNELIN.Marker.Corrections;
using OBNELIN.Marker.GUI.Common.Interactivity;
using OBNELIN.UI.Common;
using Prism.Mvvm;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// Common part of the result view models: overview rows, a magnitude grid, a surface plot and a vector plot,
    /// one tab each. UpdateView recomputes the data of the selected result item; UpdatePlot builds the plot of
    /// the visible tab.
    /// </summary>
    public abstract class ErrorResultBase : BindableBase, IErrorResult
    {
        public enum Tabs
        {
            Overview,
            Magnitudes,
            ErrorsSurface,
            ErrorsPostAlignment
        }

        public class InfoItemRow
        {
            public string Identifier { get; set; }
            public string Value { get; set; }
        }

        public class ErrorItemRow
        {
            public string Group { get; }
            public string Label { get; }
            public string X { get; }
            public string Y { get; }
            public string Total { get; }
            public string Limit { get; }

            /// <summary>
            /// Null values give empty cells; digits sets the fixed-point decimals, so 12.345 with
            /// digits 1 shows as "12.3" in the current culture.
            /// </summary>
            public ErrorItemRow(string group, string label, double? x, double? y, double? total, double? limit = null, int digits = 1)
            {
                string format(double? value) => value?.ToString("F" + digits) ?? "";
                Group = group;
                Label = label;
                X = format(x);
                Y = format(y);
                Total = format(total);
                Limit = format(limit);
            }
        }

        /// <summary>
        /// Layers offered for selection; the base code only resets this to the single layer 0.
        /// </summary>
        protected List<int> _layerNumbers = new List<int> { 0 };
        protected int _layerSelected;
        protected bool _missedColumnsRowsWarningAlreadyShown;

        private RayguideDialogService _dialogService;
        private List<ErrorResultItem> _resultItems;
        private ErrorResultItem _selectedResultItem;
        private ObservableCollection<InfoItemRow> _infoRows;
        private ObservableCollection<ErrorItemRow> _errorResultRows;
        private ResultGrid _errorsGrid;
        private SurfacePlotViewModel _surfacePlotViewModel;
        private VectorPlotViewModel _vectorPlotViewModel;
        private int _tabIndex;
        private bool _isExpertViewEnabled;
        /// <summary>
        /// Copied from the last vector plot by UpdateVectorPlotParameters; they stay 0 and
        /// Rect.Empty until then.
        /// </summary>
        private double _vectorScaling;
        private Rect _vectorViewrect = Rect.Empty;

        public List<ErrorResultItem> ResultItems { get => _resultItems; private set => SetProperty(ref _resultItems, value); }

        public ErrorResultItem SelectedResultItem
        {
            get => _selectedResultItem;
            set
            {
                SetProperty(ref _selectedResultItem, value);
                // Clearing the selection leaves the rows and plots computed for the previous item
                // in place.
                if (value == null) return;
                // Layer state is reset for the new item before UpdateView, so the compute hooks
                // never read a layer chosen for the previous item.
                PreProcessData();
                UpdateView();
            }
        }

        public ObservableCollection<InfoItemRow> InfoRows { get => _infoRows; set => SetProperty(ref _infoRows, value); }
        public ObservableCollection<ErrorItemRow> ErrorResultRows { get => _errorResultRows; set => SetProperty(ref _errorResultRows, value); }
        public ResultGrid ErrorsGrid { get => _errorsGrid; set => SetProperty(ref _errorsGrid, value); }
        public SurfacePlotViewModel SurfacePlotViewModel { get => _surfacePlotViewModel; set => SetProperty(ref _surfacePlotViewModel, value); }
        public VectorPlotViewModel VectorPlotViewModel { get => _vectorPlotViewModel; set => SetProperty(ref _vectorPlotViewModel, value); }
        public bool IsExpertViewEnabled { get => _isExpertViewEnabled; private set => SetProperty(ref _isExpertViewEnabled, value); }

        public int TabIndex
        {
            get => _tabIndex;
            set
            {
                SetProperty(ref _tabIndex, value);
                // A tab switch rebuilds only the plot from data already computed; with no item
                // selected there is nothing to plot.
                if (SelectedResultItem != null) UpdatePlot();
            }
        }

        public List<int> LayerNumbers { get => _layerNumbers; set => SetProperty(ref _layerNumbers, value); }

        public int LayerSelected
        {
            get => _layerSelected;
            set
            {
                SetProperty(ref _layerSelected, value);
                // UpdateView runs even when the same layer is set again, because the result of
                // SetProperty is ignored; it returns early when no item is selected.
                UpdateView();
            }
        }

        public void SetData(ErrorResultItem resultItem) => SetData(new List<ErrorResultItem> { resultItem });

        public void SetData(List<ErrorResultItem> resultItems)
        {
            ResultItems = resultItems;
            // An empty list selects null, so nothing is recomputed; a null list makes
            // FirstOrDefault throw.
            SelectedResultItem = resultItems.FirstOrDefault();
        }

        public void SetDialogService(RayguideDialogService dialogService) => _dialogService = dialogService;

        public void ToggleExpertView()
        {
            // All data is recomputed, not just the plot, because the hooks may build different
            // content for the expert view.
            IsExpertViewEnabled = !IsExpertViewEnabled;
            UpdateView();
        }

        /// <summary>
        /// Recomputes every tab's data for the selected result item, then builds the visible tab's plot.
        /// </summary>
        public void UpdateView()
        {
            // The order is fixed: PreCompute first, then overview, magnitudes, surface, vector and
            // extra, and UpdatePlot last, so an override can use what earlier hooks set.
            if (SelectedResultItem == null) return;
            PreCompute();
            ComputeOverview();
            ComputeMagnitudes();
            ComputeSurfacePlot();
            ComputeVectorPlot();
            ComputeExtra();
            UpdatePlot();
        }

        protected virtual void PreProcessData()
        {
            // Only the fields are assigned, so no PropertyChanged is raised for LayerNumbers or
            // LayerSelected, and the LayerSelected setter with its UpdateView is bypassed.
            _layerNumbers = new List<int> { 0 };
            _layerSelected = 0;
        }

        /// <summary>
        /// The defaults do nothing; a derived view overrides only the steps it needs.
        /// </summary>
        protected virtual void PreCompute() { }
        protected virtual void ComputeOverview() { }
        protected virtual void ComputeMagnitudes() { }
        protected virtual void ComputeSurfacePlot() { }
        protected virtual void ComputeVectorPlot() { }
        protected virtual void ComputeExtra() { }
        protected virtual void UpdatePlot() { }

        protected void ShowWarning(string message)
        {
            // The warning is logged even when no dialog service was set.
            Calibrations.MarkerAPI.Logger.Warn(message);
            _dialogService?.ShowWarning(message);
        }

        /// <summary>
        /// Keeps the scaling and view area the user chose in the current vector plot for its next rebuild.
        /// </summary>
        protected void UpdateVectorPlotParameters() => UpdateVectorPlotParameters(VectorPlotViewModel, ref _vectorScaling, ref _vectorViewrect);

        protected static void UpdateVectorPlotParameters(VectorPlotViewModel viewModel, ref double vectorScaling, ref Rect viewrect)
        {
            // Without a current plot, the stored values stay as they are, so the first plot gets
            // scaling 0 and Rect.Empty.
            if (viewModel == null) return;
            vectorScaling = viewModel.VectorScaling;
            viewrect = viewModel.ViewRect;
        }

        protected VectorPlotViewModel ProduceVectorPlotViewModel(List<VectorPlotViewModel.Vector> vectors, string xTitle, string yTitle, bool isExpertView = false)
            => ProduceVectorPlotViewModel(vectors, _vectorScaling, _vectorViewrect, xTitle, yTitle, isExpertView);

        protected VectorPlotViewModel ProduceVectorPlotViewModel(List<VectorPlotViewModel.Vector> vectors, double vectorScaling, Rect viewrect, string xTitle, string yTitle, bool isExpertView = false)
            => new VectorPlotViewModel
            {
                Vectors = vectors,
                VectorScaling = vectorScaling,
                ViewRect = viewrect,
                XAxisTitle = xTitle,
                YAxisTitle = yTitle,
                IsExpertView = isExpertView
            };

        /// <summary>
        /// The data is indexed [column, row] on the grid of the selected result item.
        /// </summary>
        protected SurfacePlotViewModel ProduceSurfacePlotViewModel(double?[,] data, string xTitle, string yTitle, string valueTitle, double dataScale = 1.0)
            => new SurfacePlotViewModel
            {
                Data = data,
                Origin = SelectedResultItem.Grid.Feature0,
                Pitch = SelectedResultItem.Grid.Pitch,
                XAxisTitle = xTitle,
                YAxisTitle = yTitle,
                ValueAxisTitle = valueTitle,
                DataScale = dataScale
            };

        /// <summary>
        /// Counts per workspace grid cell of the error table how many measurements were expected and how many
        /// were detected (a detected error sits at its expected position).
        /// </summary>
        protected (int[,] expected, int[,] detected) ComputeMagnitudeErrorCounts(IEnumerable<PositionCount> expectedPositionCounts)
        {
            var table = SelectedResultItem.ErrorTable;
            var expected = new int[table.WorkspaceColumns, table.WorkspaceRows];
            var detected = new int[table.WorkspaceColumns, table.WorkspaceRows];
            foreach (var positionCount in expectedPositionCounts)
                Count(expected, positionCount.Position, positionCount.Count);
            // A null collection counts as no detections; each detected position adds one to its
            // cell.
            foreach (var positionValue in SelectedResultItem.PositionValues2D ?? Enumerable.Empty<PositionValue2D>())
                Count(detected, positionValue.Position, 1);
            return (expected, detected);

            void Count(int[,] counts, dvec2 position, int count)
            {
                // Rounds to the nearest workspace cell. With WorkspaceLeftBottom (-50, -50) and
                // pitch 10, position (-34, 12) gives (1.6, 6.2), which is cell (2, 6). Positions
                // that fall outside the table's workspace grid are dropped.
                var index = (ivec2)dvec2.Round((position - table.WorkspaceLeftBottom) / table.WorkspacePitch);
                if (index.x >= 0 && index.y >= 0 && index.x < counts.GetLength(0) && index.y < counts.GetLength(1))
                    counts[index.x, index.y] += count;
            }
        }

        /// <summary>
        /// A column (row) is missed when measurements were expected in it but none was detected.
        /// </summary>
        protected (int missedColumns, int missedRows) ComputeMagnitudeMissedColumnsAndRows(int[,] expected, int[,] detected)
        {
            // The sizes come from expected, so detected must be at least as large. Example:
            // expected [0, 3, 2] with detected [0, 0, 0] in one column counts as missed; a column
            // where nothing was expected, or where anything was detected, does not.
            int columns = expected.GetLength(0), rows = expected.GetLength(1);
            int missedColumns = Enumerable.Range(0, columns).Count(c =>
                Enumerable.Range(0, rows).Any(r => expected[c, r] > 0) && Enumerable.Range(0, rows).All(r => detected[c, r] == 0));
            int missedRows = Enumerable.Range(0, rows).Count(r =>
                Enumerable.Range(0, columns).Any(c => expected[c, r] > 0) && Enumerable.Range(0, columns).All(c => detected[c, r] == 0));
            return (missedColumns, missedRows);
        }

        protected (double[,] data, bool[,] valid) ComputeMagnitudeErrorGridDataFromErrorTable()
        {
            var table = SelectedResultItem.ErrorTable;
            // Only valid entries of the selected layer are used. Table coordinates are mapped to
            // workspace cells, and the value is the correction's length, so (3, 4) gives 5.
            var entries = table.GetValidTableEntriesAtLayer(LayerSelected).Select(entry =>
            {
                var (column, row) = table.ConvertTableGridpositionToWorkspaceGridposition(entry.column, entry.row);
                return (column, row, new dvec2(entry.correction).Length);
            }).ToList();
            return ComputeMagnitudeErrorGridData(table.WorkspaceColumns, table.WorkspaceRows, entries);
        }

        protected (double[,] data, bool[,] valid) ComputeMagnitudeErrorGridData(int columns, int rows, List<(int column, int row, double value)> entries)
        {
            // Cells without an entry keep 0 with valid false, so a 0 is meaningful only where
            // valid is true. If a cell appears twice, the later entry wins; an index outside the
            // grid throws.
            var data = new double[columns, rows];
            var valid = new bool[columns, rows];
            foreach (var (column, row, value) in entries)
            {
                data[column, row] = value;
                valid[column, row] = true;
            }
            return (data, valid);
        }

        /// <summary>
        /// Cells without a value are greyed out; cells where fewer measurements were detected than expected are yellow.
        /// </summary>
        protected void ComputeMagnitudeMaskedCellsAndLegends(in ResultGrid grid, bool[,] valid, int[,] expected, int[,] detected)
        {
            // Cells are only appended and MaskedCells is not cleared here. A cell without a value
            // is grey and never also yellow. expected and detected must be at least as large as
            // valid.
            for (int column = 0; column < valid.GetLength(0); column++)
                for (int row = 0; row < valid.GetLength(1); row++)
                {
                    if (!valid[column, row])
                        grid.MaskedCells.Add(new ResultGrid.MaskedCell(column, row, Colors.LightGray, false));
                    else if (detected[column, row] < expected[column, row])
                        grid.MaskedCells.Add(new ResultGrid.MaskedCell(column, row, Colors.Yellow));
                }
        }

        /// <summary>
        /// Shows the data, indexed [column, row] on the grid of the selected result item, as the grid's only axis.
        /// </summary>
        protected void SetMagnitudeErrorsGridData(in ResultGrid grid, double[,] data)
        {
            // The field size is the span between the outer grid points, so 11 columns at pitch 5
            // give 50; the offset is the position of Feature0.
            var gridDefinition = SelectedResultItem.Grid;
            grid.SetData(new FieldParameter
            {
                Columns = gridDefinition.Columns,
                Rows = gridDefinition.Rows,
                FieldSizeX = (gridDefinition.Columns - 1) * gridDefinition.Pitch.x,
                FieldSizeY = (gridDefinition.Rows - 1) * gridDefinition.Pitch.y,
                OffsetX = gridDefinition.Feature0.x,
                OffsetY = gridDefinition.Feature0.y
            }, new[] { data });
        }
    }
}
