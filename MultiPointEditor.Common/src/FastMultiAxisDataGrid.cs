/*
 * Presents one axis of a stack of 2D value tables as a WPF fast grid, multiplying values by
 * DataScale for display and dividing typed or pasted values by it before storing. SetData fixes
 * the visible window: the whole table, or, when AllowEdit is on, the truncated sub-range that
 * FieldParameter reports, with _startRow and _startColumn as its origin. Every mapping from grid
 * to data flips rows through ToDataRow, so the first grid row shows the highest data row of the
 * window. Headers show a centred index plus the sub-field position. Cells outside the sub-field
 * bounds or in MaskedCells get decorated, and Ctrl+C and Ctrl+V move tab- and newline-separated
 * text through the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

using FastWpfGrid;

using OBNELIN.Marker.Corrections;

using GlmSharp;

namespace MultiPointEditor.Common
{
    /// <summary>
    /// SetData must run before the grid asks for cells or headers, because those methods read _data
    /// and _fieldParameter.
    /// </summary>
    public class FastMultiAxisDataGrid : FastGridModelBase
    {
        private FieldParameter _fieldParameter;

        /// <summary>
        /// One 2D table per axis, indexed [axis][row, column]. SetData takes the row and column
        /// counts from the selected axis, or from axis 0.
        /// </summary>
        private double[][,] _data;
        private int _dataRowCount;
        private int _dataColumnCount;
        private int _selectedAxis;
        private double _dataScale;

        /// <summary>
        /// Window size in grid cells. Grid column c is data column _startColumn + c, and grid rows
        /// are mapped by ToDataRow.
        /// </summary>
        private int _rowCount;
        private int _columnCount;

        private int _startRow;
        private int _startColumn;

        public object CornerContent { get; set; }

        public bool AllowEdit { get; set; }

        /// <summary>
        /// Edit mode always shows the truncated window, and read-only mode shows the whole table.
        /// </summary>
        public bool TruncateGrid { get => AllowEdit; }

        /// <summary>
        /// Keys are (column, row) in data coordinates, not grid coordinates, as built by
        /// ToogleSelectedCells and checked in GetCell.
        /// </summary>
        public HashSet<(int column, int row)> MaskedCells { get; private set; } = new HashSet<(int column, int row)>();

        public bool ShowFieldPosition { get; set; }

        public double HeaderScale { get; set; }

        public double DataScale
        {
            get => _dataScale;
            set
            {
                _dataScale = value;
                // An unscaled value shows 2 decimals and any other scale shows 3. GetCellText
                // rounds with this.
                Digits = (value == 1) ? 2 : 3;
                NotifyRefresh();
            }
        }

        public int Digits { get; private set; }

        public int SelectedAxis
        {
            get => _selectedAxis;
            set
            {
                _selectedAxis = value;
                NotifyRefresh();
            }
        }

        public FastMultiAxisDataGrid()
        {
            HeaderScale = 0.001;
            DataScale = 1;
            SelectedAxis = 0;
        }

        public override int RowCount => _rowCount;
        public override int ColumnCount => _columnCount;

        public Action CellChanged { get; set; }

        /// <summary>
        /// Meant as the grid's KeyDown handler: sender must be the FastGridControl whose Model is
        /// this instance. Only Ctrl+C and Ctrl+V are handled, and other keys leave Handled false.
        /// </summary>
        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            var fastGrid = sender as FastGridControl;
            if (fastGrid == null) return;
            var model = (FastMultiAxisDataGrid)fastGrid.Model;

            if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                // Model cells are turned into data cells as the grid shows them, through the
                // truncated window's start row and column. The values are copied as shown, in
                // displayed units.
                var selected = fastGrid.GetSelectedModelCells();
                if (!selected.Any()) return;
                StringBuilder sb = new StringBuilder();
                // Cells are sorted by grid row, then column, so a change of data row starts a new
                // line and other cells are joined by tabs. Example: a 2×2 selection gives
                // "a\tb\nc\td".
                int? lastRow = null;
                foreach (var pos in selected
                    .Where(x => x.Row != null && x.Column != null)
                    .OrderBy(x => x.Row).ThenBy(x => x.Column)
                    )
                {
                    var p = pos;
                    int row = ToDataRow(p.Row.Value);
                    int column = _startColumn + p.Column.Value;
                    if (lastRow.HasValue)
                    {
                        if (lastRow.Value != row) sb.Append('\n');
                        else sb.Append('\t');
                    }
                    lastRow = row;
                    sb.Append(_data[_selectedAxis][row, column] * DataScale);
                }
                Clipboard.SetText(sb.ToString());
                e.Handled = true;
            }
            else if (e.Key == Key.V && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (!model.AllowEdit) return;
                // Carriage returns are dropped and trailing newlines trimmed, so spreadsheet text
                // gives no empty last row. Empty lines leave a null entry in values and are
                // skipped below.
                string[] lines = Clipboard.GetText().Replace("\r", "").TrimEnd('\n').Split(new char[] { '\n' });
                double[][] values = new double[lines.Length][];
                double sum = 0;
                int count = 0;
                double last = 0;
                for (int row = 0; row < lines.Length; row++)
                {
                    string line = lines[row];
                    if (line == "") continue;
                    string[] words = line.Split(new char[] { '\t' });
                    values[row] = new double[words.Length];
                    for (int column = 0; column < words.Length; column++)
                    {
                        string word = words[column];
                        double data = double.NaN;
                        // A word that fails to parse is skipped, so it neither counts nor changes
                        // last.
                        if (!double.TryParse(word, out data)) continue;
                        // Pasted values are in displayed units, as typed into a cell, and are
                        // divided by DataScale before storing.
                        values[row][column] = data;
                        last = data;
                        sum += Math.Abs(data);
                        count++;
                    }
                }

                // A paste whose parsed values are all zero or absent changes nothing.
                if (sum == 0) return;

                var selected = fastGrid.GetSelectedModelCells();
                if (!selected.Any()) return;

                // Several values are laid out as a block anchored at the first selected cell,
                // while a single value is copied into every selected cell.
                if (count > 1)
                {
                    var first = selected.First();
                    // first selected
                    int startRow = first.Row.HasValue ? ToDataRow(first.Row.Value) : 0;
                    int startColumn = _startColumn + (first.Column.HasValue ? first.Column.Value : 0);

                    // Pasted line k goes to data row startRow - k, which is k grid rows below the
                    // anchor because rows are flipped. Example: anchor at data row 10 and three
                    // lines fill data rows 10, 9 and 8. Writes below data row 0 or past the last
                    // column are dropped.
                    for (int row = values.Length - 1; row >= 0; row--)
                    {
                        if (values[row] == null) continue;
                        for (int column = 0; column < values[row].Length; column++)
                        {
                            if (startRow - row < 0 || startColumn + column >= _data[_selectedAxis].GetLength(1)) continue;
                            _data[_selectedAxis][startRow - row, startColumn + column] = values[row][column] / DataScale;
                        }
                    }
                }
                else
                {
                    foreach (var pos in selected
                        .Where(x => x.Row != null && x.Column != null)
                    )
                    {
                        var p = pos;
                        int row = ToDataRow(p.Row.Value);
                        int column = _startColumn + p.Column.Value;
                        // Example: with DataScale 1000 and clipboard text "2.5", each selected
                        // cell stores 0.0025.
                        _data[_selectedAxis][row, column] = last / DataScale;
                    }
                }
                // Refresh so the grid shows the new values, then notify listeners once for the
                // whole paste.
                NotifyRefresh();
                CellChanged?.Invoke();
                e.Handled = true;
            }
        }

        internal void UpdateSource()
        {
            NotifyRefresh();
        }

        public double[][,] GetData()
        {
            return _data;
        }

        public void SetData(FieldParameter fieldParameter, double[][,] data)
        {
            this._fieldParameter = fieldParameter;
            this._data = data;
            // Counts come from the selected axis, or from axis 0 if the selection is beyond the
            // available axes. A null data set gives zero rows and columns.
            this._dataRowCount = _data?[(_selectedAxis < _data.GetLength(0)) ? _selectedAxis : 0].GetLength(0) ?? 0;
            this._dataColumnCount = _data?[(_selectedAxis < _data.GetLength(0)) ? _selectedAxis : 0].GetLength(1) ?? 0;
            if (TruncateGrid)
            {
                // In ivec2, x holds columns and y holds rows. rc2 is the window size and start is
                // its origin in data indices.
                ivec2 rc2 = _fieldParameter.GetTruncatedGridPointCount(_dataColumnCount, _dataRowCount, out ivec2 start);
                _startRow = start.y;
                _startColumn = start.x;
                _rowCount = rc2.y;
                _columnCount = rc2.x;
            }
            else
            {
                _startRow = 0;
                _startColumn = 0;
                _rowCount = _dataRowCount;
                _columnCount = _dataColumnCount;
            }
            // The axis is clamped after the counts are taken, so later cell reads stay inside the
            // axis array.
            if (SelectedAxis >= _data.GetLength(0)) SelectedAxis = 0;
            NotifyRefresh();
        }

        public double ToLocalPositionX(out double fieldPositionX, int column, double scale)
        {
            // Grid points are spread evenly over the sub-field width and centred on zero. Example:
            // SubFieldSizeX 100 and 11 columns give a spacing of 10, so column 0 maps to -50,
            // column 5 to 0 and column 10 to 50. fieldPositionX adds OffsetX, and scale multiplies
            // both results.
            double localPositionX = (_fieldParameter.SubFieldSizeX / (_dataColumnCount - 1) * column) - 0.5 * _fieldParameter.SubFieldSizeX;
            fieldPositionX = scale * (localPositionX + _fieldParameter.OffsetX);
            return scale * localPositionX;
        }

        public double ToLocalPositionY(out double fieldPositionY, int row, double scale)
        {
            // Same mapping along Y, using SubFieldSizeY, _dataRowCount and OffsetY.
            double localPositionY = (_fieldParameter.SubFieldSizeY / (_dataRowCount - 1) * row) - 0.5 * _fieldParameter.SubFieldSizeY;
            fieldPositionY = scale * (localPositionY + _fieldParameter.OffsetY);
            return scale * localPositionY;
        }

        private string toHeaderString(double localPosition, double fieldPosition, int index, bool row)
        {
            // Counting index relativ to center.
            int size = row ? _dataRowCount : _dataColumnCount;
            // Odd size 5 turns indices 0..4 into -2..2. For even size 4, (4-1)/2 is 1, giving
            // -1,0,1,2. The next line then shifts the non-positive ones down to -2,-1,1,2, so even
            // sizes have no zero.
            int offsetIndex = index - (size - 1) / 2;
            if ((size & 1) == 0 & offsetIndex <= 0) offsetIndex--;
            // Row headers keep index and position on one line, while column headers stack them
            // with newlines.
            string separator = row ? " \t" : "\n";
            return
                ShowFieldPosition ?
                string.Format("{0,4}:{1}{2,4:F2}{3}({4:F2})", offsetIndex, separator, localPosition, separator, fieldPosition) :
                string.Format("{0,4}:{1}{2:F2} ", offsetIndex, separator, localPosition);
        }

        public override string GetCellText(int row, int column)
        {
            // Out-of-range cells, or an axis beyond the data, show empty text.
            if (!(row >= 0 && column >= 0 && row < RowCount && column < ColumnCount) || !(SelectedAxis < _data.Length)) return "";
            return
                Math.Round(_data[SelectedAxis][ToDataRow(row), column + _startColumn] * DataScale, Digits).ToString(); // removin floating point error.
        }

        public override void SetCellText(int row, int column, object value)
        {
            // Only negative indices are rejected, and both indices are mapped to data coordinates
            // as in GetCellText. Text that does not parse leaves the value unchanged but still
            // refreshes and raises CellChanged.
            if (row < 0 || column < 0) return;
            row = ToDataRow(row);
            column += _startColumn;
            double d;
            if (double.TryParse((string)value, out d))
                _data[SelectedAxis][row, column] = d / DataScale;
            NotifyRefresh();
            CellChanged?.Invoke();
        }

        public override IFastGridCell GetCell(IFastGridView view, int row, int column)
        {
            // Decorations apply only in edit mode, and read-only grids use the default cell.
            if (!AllowEdit) return base.GetCell(view, row, column);

            int rawRow = row;
            int rawColumn = column;

            column += _startColumn;
            row = ToDataRow(row);

            ToLocalPositionX(out double posX, column, 1); // No need to consider scale, since GetCell is not Header.
            ToLocalPositionY(out double posY, row, 1); // No need to consider scale, since GetCell is not Header.
            (double xmin, double xmax) = _fieldParameter.GetXBounds(posY);
            (double ymin, double ymax) = _fieldParameter.GetYBounds(posX);

            // The allowed X range depends on the cell's Y and the allowed Y range on its X. The
            // outside test runs first, so a masked cell outside the sub-field shows the orange
            // decoration.
            if (posX < xmin || posX > xmax || posY < ymin || posY > ymax)
            {
                // rawRow and rawColumn go to GetCellText and the base, since those take grid
                // coordinates, not data coordinates.
                var cell = new FastGridCellImpl()
                {
                    SetBlocks = new[] {
                        new FastGridBlockImpl() { IsItalic=true, FontColor = Colors.Gray, TextData=GetCellText(rawRow, rawColumn) }
                    },
                    Decoration = CellDecoration.Diagonal,
                    DecorationColor = Colors.Orange,
                    ToolTipText = "Cell outside sub field."
                };
                return cell;
            }

            if (MaskedCells.Contains((column, row)))
            {
                var cell = new FastGridCellImpl()
                {
                    SetBlocks = new[] {
                        new FastGridBlockImpl() { IsItalic=true, FontColor = Colors.Gray, TextData=GetCellText(rawRow, rawColumn) }
                    },
                    Decoration = CellDecoration.Diagonal,
                    DecorationColor = Colors.DarkRed,
                    ToolTipText = "Ignored cell, use context menu to enable cell."
                };
                return cell;
            }

            return base.GetCell(view, rawRow, rawColumn);
        }

        public override IFastGridCell GetColumnHeader(IFastGridView view, int column)
        {
            // Column header c labels data column _startColumn + c. Its centred index is computed
            // over the full data width, not the window.
            column += _startColumn;
            double posX = ToLocalPositionX(out double fieldPosX, column, HeaderScale);
            var str = toHeaderString(posX, fieldPosX, column, false);

            return new FastGridCellImpl()
            {
                SetBlocks = new[] {
                    new FastGridBlockImpl() { IsBold = true, TextData = str, BlockType = FastGridBlockType.Default }
                }
            };
        }

        public override IFastGridCell GetRowHeader(IFastGridView view, int row)
        {
            // The row header uses the flipped data row, so its label matches the values
            // GetCellText shows in that row.
            row = ToDataRow(row);

            double posY = ToLocalPositionY(out double fieldPosY, row, HeaderScale);

            string str = toHeaderString(posY, fieldPosY, row, true);

            return new FastGridCellImpl()
            {
                SetBlocks = new[] {
                    new FastGridBlockImpl() { IsBold = true, TextData = str, BlockType = FastGridBlockType.Default }
                }
            };
        }

        public override IFastGridCell GetGridHeader(IFastGridView view)
        {
            // An empty window, such as a truncation that leaves no grid point inside the table,
            // replaces the axis captions with a message.
            var ex = RowCount == 0 || ColumnCount == 0;
            var str = ex ? "No grid point of subfield inside table." : "          X [mm]\n  Y[mm]";
            return new FastGridCellImpl()
            {
                SetBlocks = new[] {
                    new FastGridBlockImpl() { IsBold = !ex, TextData = str, BlockType = FastGridBlockType.Default }
                }
            };
        }

        /// <summary>
        /// Flips each selected cell in or out of MaskedCells using data coordinates, so selecting
        /// an already masked cell unmasks it.
        /// </summary>
        public void ToogleSelectedCells(FastGridControl fastGrid)
        {
            FastMultiAxisDataGrid model = (FastMultiAxisDataGrid)fastGrid.Model;
            var selected = fastGrid.GetSelectedModelCells();
            if (!selected.Any()) return;
            foreach (var pos in selected
                .Where(x => x.Row != null && x.Column != null)
                .OrderBy(x => x.Row).ThenByDescending(x => x.Column)
                )
            {
                var p = pos;
                var point = (_startColumn + p.Column.Value, ToDataRow(p.Row.Value));
                if (MaskedCells.Contains(point)) MaskedCells.Remove(point);
                else MaskedCells.Add(point);
            };
            NotifyRefresh();
        }

        private int ToDataRow(int row)
        {
            // Reverses row order inside the window. Example: with _startRow 2 and _rowCount 5,
            // grid row 0 maps to data row 6 and grid row 4 to data row 2.
            return _startRow + _rowCount - 1 - row;
        }

    }
}
