/*
 * FastWpfGrid model that shows one axis of a per-axis grid of doubles as an editable table. The
 * data is stored as _data[axis][column, row] with row 0 at the bottom, and ToDataRow flips it so
 * that the last data row appears on top. Column and row headers give each grid point's field
 * position, taken from the FieldParameter passed in with the data. Cell text is the stored value
 * times DataScale, and edits are divided back by DataScale. Masked cells override the background
 * color and can hide their content, odd data rows are drawn darker, and Ctrl+C or OnCopy copies
 * the selection as tab- and newline-separated text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Linq;
using System.Text;
using System.Numerics;
using FastWpfGrid;
using OBNELIN.Marker.Corrections;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class ResultGrid : FastWpfGrid.FastGridModelBase
    {
        #region types

        /// <summary>
        /// Override for one grid point. Column and Row are data indices after the flip and offset,
        /// not view indices, and at most one entry may exist for each point.
        /// </summary>
        public struct MaskedCell
        {
            public int Column;
            public int Row;
            public Color BgColor;
            public bool ShowContent;

            public MaskedCell(int column, int row, Color bgColor, bool showContent = true)
            {
                Column = column;
                Row = row;
                BgColor = bgColor;
                ShowContent = showContent;
            }
        }

        #endregion

        #region fields

        private FieldParameter _fieldParameter;

        /// <summary>
        /// Outer index is the axis, and each inner array is indexed [column, row]; all axes are
        /// assumed to share the size read in SetData.
        /// </summary>
        private double[][,] _data;
        private int _dataRowCount;
        private int _dataColumnCount;

        private int _selectedAxis;
        private double _dataScale;

        // output dimensions
        private int _rowCount;
        private int _columnCount;

        // start row/column shifts the view of the data array
        private int _startRow;
        private int _startColumn;

        #endregion

        #region properties

        /// <summary>
        /// Field positions are multiplied by this before they are shown in the headers.
        /// </summary>
        public double HeaderScale { get; set; } = 0.001;
        public int Digits { get; set; } = 1;
        /// <summary>
        /// Display factor only: stored values stay unscaled, and the text shown or typed in is
        /// scaled by this factor.
        /// </summary>
        public double DataScale
        {
            get => _dataScale;
            set
            {
                _dataScale = value;
                NotifyRefresh();
            }
        }

        public int SelectedAxis
        {
            get { return _selectedAxis; }
            set
            {
                _selectedAxis = value;
                NotifyRefresh();
            }
        }

        public List<MaskedCell> MaskedCells { get; private set; } = new List<MaskedCell>();

        public override int RowCount => _rowCount;
        public override int ColumnCount => _columnCount;

        public Color CellBackground = Colors.White;
        public float AlternateCellRelativeBackgroundBrightness = 0.9f;

        #endregion

        /// <summary>
        /// Setting the properties instead of the fields also triggers the first refresh.
        /// </summary>
        public ResultGrid()
        {
            DataScale = 1.0;
            SelectedAxis = 0;
        }

        #region events

        public void OnCopy(FastGridControl fastGrid)
        {
            // Height is taken from axis 0, so the flip below uses the full data height.
            var height = _data?[0].GetLength(1) ?? 0; // get grid height

            var selectedCells = fastGrid.GetSelectedModelCells();
            if (!selectedCells.Any())
                return;

            StringBuilder sb = new StringBuilder();
            int? columnIndex = null;
            // Rows top to bottom, and the cells of a row left to right.
            foreach (var cell in selectedCells.Where(x => x.Row.HasValue && x.Column.HasValue).OrderBy(x => x.Row).ThenBy(x => x.Column))
            {
                // This flips the view row to a data row: with height 5, view row 0 reads data row
                // 4.
                var row = height - 1 - cell.Row.Value;
                var column = cell.Column.Value;

                // seperator beetween cells
                if (columnIndex.HasValue)
                {
                    // A change of row starts a new line and the same row adds a tab, so selecting
                    // view rows 0 to 1 and columns 0 to 1 gives two lines of two values each.
                    if (columnIndex.Value != row)
                        sb.Append('\n');
                    else
                        sb.Append('\t');
                }
                columnIndex = row;

                // This copies the raw stored value, without DataScale or rounding, so it can
                // differ from the text shown.
                sb.Append(_data[_selectedAxis][column, row]);
            }

            // put in clipboard
            Clipboard.SetText(sb.ToString());
        }

        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only events raised by a grid control are handled; others are ignored.
            if (!(sender is FastGridControl fastGrid))
                return;

            var model = (ResultGrid)fastGrid.Model; // data source
            if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) // ctrl + c
            {
                var height = _data?[0].GetLength(1) ?? 0; // get grid height

                var selectedCells = fastGrid.GetSelectedModelCells();
                if (!selectedCells.Any())
                    return;

                StringBuilder sb = new StringBuilder();
                int? columnIndex = null;
                foreach (var cell in selectedCells.Where(x => x.Row.HasValue && x.Column.HasValue).OrderBy(x => x.Row).ThenBy(x => x.Column))
                {
                    var row = height - 1 - cell.Row.Value;
                    var column = cell.Column.Value;

                    // seperator beetween cells
                    if (columnIndex.HasValue)
                    {
                        if (columnIndex.Value != row)
                            sb.Append('\n');
                        else
                            sb.Append('\t');
                    }
                    columnIndex = row;

                    sb.Append(_data[_selectedAxis][column, row]);
                }

                // put in clipboard
                Clipboard.SetText(sb.ToString());
                // Handled is set so that the control does not also run its own copy on the same
                // keystroke.
                e.Handled = true;
            }
            else if (e.Key == Key.V && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) // ctrl + v
            {
            }
        }

        #endregion

        #region methods

        public void SetData(FieldParameter fieldParameter, double[][,] data)
        {
            _fieldParameter = fieldParameter;
            _data = data;
            // The sizes come from the selected axis if it exists in the new data, and from axis 0
            // otherwise. Null data gives zero rows and columns, which makes the grid empty.
            _dataRowCount = _data?[(_selectedAxis < _data.GetLength(0)) ? _selectedAxis : 0].GetLength(1) ?? 0;
            _dataColumnCount = _data?[(_selectedAxis < _data.GetLength(0)) ? _selectedAxis : 0].GetLength(0) ?? 0;
            _startRow = 0;
            _startColumn = 0;
            _rowCount = _dataRowCount;
            _columnCount = _dataColumnCount;
            // An axis index that is too large for the new data is reset to 0, so GetCellText does
            // not index past the axis array.
            if (_data != null && SelectedAxis >= _data.GetLength(0))
            {
                SelectedAxis = 0;
            }
            NotifyRefresh();
        }

        /// <summary>
        /// This maps a view row to a data row, counting from the top: with _startRow 0 and
        /// _rowCount 5, view row 0 is data row 4 and view row 4 is data row 0.
        /// </summary>
        private int ToDataRow(int row) => _startRow + _rowCount - 1 - row;

        public double ToFieldPositionX(int column, double scale)
        {
            // The grid points are spread evenly across the field. With FieldSizeX 100, 11 columns
            // and column 5, this gives 100 / 10 * 5 = 50, and the offset is then added before
            // scaling.
            double fieldSize = _fieldParameter.FieldSizeX / (_dataColumnCount - 1) * column;
            return scale * (fieldSize + _fieldParameter.OffsetX);
        }

        public double ToFieldPositionY(int row, double scale)
        {
            double fieldSize = _fieldParameter.FieldSizeY / (_dataRowCount - 1) * row;
            return scale * (fieldSize + _fieldParameter.OffsetY);
        }

        private string ToHeaderString(double fieldPosition)
        {
            return $"{fieldPosition:F2}";
        }

        public override string GetCellText(int row, int column)
        {
            if (row < 0 || column < 0)
                return "";

            // The value is scaled first and then rounded: a stored 0.01234 with DataScale 1000 and
            // Digits 1 shows as 12.3.
            return Math.Round(_data[SelectedAxis][column + _startColumn, ToDataRow(row)] * DataScale, Digits).ToString();
        }

        public override void SetCellText(int row, int column, object value)
        {
            // set updated value from user in data
            if (row < 0 || column < 0)
                return; // do nothing for headers
            row = ToDataRow(row);
            column += _startColumn;
            // Text that does not parse leaves the data unchanged, but the grid is still refreshed,
            // so the old value reappears. Parsing uses the current culture.
            if (double.TryParse((string)value, out double newValue))
            {
                // Dividing by DataScale keeps the stored value in unscaled units.
                _data[SelectedAxis][column, row] = newValue / DataScale;
            }
            NotifyRefresh();
        }

        #endregion

        #region FastGridModelBase

        public override IFastGridCell GetCell(IFastGridView view, int row, int column)
        {
            int y = row, x = column;
            // Masks are matched against data coordinates, so the view indices are converted before
            // the lookup.
            column += _startColumn;
            row = ToDataRow(row);

            // check for masking
            IEnumerable<MaskedCell> resultMasking = MaskedCells.Where(n => n.Column == column && n.Row == row);
            FastGridBlockImpl block;
            Color background;
            // No matching mask means the normal background with the value shown; exactly one uses
            // the mask's color and shows the value only if ShowContent is set; more than one is
            // treated as an error.
            if (resultMasking.Count() == 0)
            {
                // no masking found
                block = new FastGridBlockImpl()
                {
                    TextData = GetCellText(ToDataRow(row), column),
                };
                background = CellBackground;
            }
            else if (resultMasking.Count() == 1)
            {
                // masking result found
                block = resultMasking.Single().ShowContent ? new FastGridBlockImpl()
                {
                    TextData = GetCellText(ToDataRow(row), column),
                } : new FastGridBlockImpl();

                background = resultMasking.Single().BgColor;
            }
            else
            {
                throw new InvalidOperationException("The grid contains multiple masked cells with the same gridposition.");
            }

            // color
            bool isEvenRow = (row % 2 + 2) % 2 == 0;
            if (!isEvenRow)
            {
                // Odd data rows are darkened by the relative brightness factor, on top of any mask
                // color, to give stripes.
                background = Color.Multiply(background, AlternateCellRelativeBackgroundBrightness);
            }

            return new FastGridCellImpl()
            {
                SetBlocks = new[] { block },
                BackgroundColor = background
            };
        }

        public override IFastGridCell GetColumnHeader(IFastGridView view, int column)
        {
            // The header gives the field position of the column's data index, scaled by
            // HeaderScale and shown with two decimals.
            column += _startColumn;
            double fieldPosition = ToFieldPositionX(column, HeaderScale);
            string headerText = ToHeaderString(fieldPosition);
            return new FastGridCellImpl()
            {
                SetBlocks = new[]{
                    new FastGridBlockImpl()
                    {
                        IsBold = true,
                        TextData = headerText,
                        BlockType = FastGridBlockType.Text
                    }
                }
            };
        }

        public override IFastGridCell GetRowHeader(IFastGridView view, int row)
        {
            // Row headers use the flipped data row, so the Y labels match the rows that are drawn.
            row = ToDataRow(row);
            double fieldPosition = ToFieldPositionY(row, HeaderScale);
            string headerText = ToHeaderString(fieldPosition);
            return new FastGridCellImpl()
            {
                SetBlocks = new[]{
                    new FastGridBlockImpl()
                    {
                        IsBold = true,
                        TextData = headerText,
                        BlockType = FastGridBlockType.Text
                    }
                }
            };
        }

        public override IFastGridCell GetGridHeader(IFastGridView view)
        {
            // When the grid has no rows or columns, a non-bold message replaces the axis caption.
            bool isempty = (RowCount == 0 || ColumnCount == 0);
            string text = isempty ? "No grid point of subfield inside table." : "          X [mm]\n  Y[mm]";
            return new FastGridCellImpl()
            {
                SetBlocks = new[]{
                    new FastGridBlockImpl()
                    {
                        IsBold = !isempty,
                        TextData = text,
                        BlockType = FastGridBlockType.Text
                    }
                }
            };
        }

        #endregion
    }
}
