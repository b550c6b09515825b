/*
 * DataGrid that shows and edits one axis at a time from a set of two-dimensional value tables laid
 * out over a sub-field grid. SetData stores the tables and the field parameter, builds the columns
 * with createHeader and fills the rows with updateTarget. UpdateSource writes grid edits back; it
 * runs before every axis switch and inside GetData. Grid rows run in reverse, the first grid row
 * being the last data row, so row indices are converted as RowCount - 1 - index throughout. A
 * frozen first column shows each row's position, so a cell's data column is its display index
 * minus one.
 */
using OBNELIN.Marker.Corrections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using FieldParameter = OBNELIN.Marker.Corrections.FieldParameter;

namespace MultiPointEditor.Common {
    public class MultiAxisDataGrid : DataGrid {
        private FieldParameter _FieldParameter;
        /// <summary>
        /// One table per axis, indexed [row, column]; null until SetData.
        /// </summary>
        private double[][,] _Data;
        private bool _ShowFieldPosition;
        private int _SelectedAxis;

        public object CornerContent { get; set; }

        /// <summary>
        /// Allow editing, <see cref="IsDirty"/> will be set to true whenever the data is changed.
        /// </summary>
        public bool AllowEdit { get; set; }

        public bool ShowFieldPosition
        {
            get { return _ShowFieldPosition; }
            set
            {
                _ShowFieldPosition = value;
                updateHeader();
            }
        }

        public double HeaderScale { get; set; }
        public double DataScale { get; set; }
        /// <summary>
        /// Pending grid edits are saved to the old axis before the index changes, then the rows are
        /// rebuilt from the new axis.
        /// </summary>
        public int SelectedAxis
        {
            get { return _SelectedAxis; }
            set
            {
                UpdateSource();
                _SelectedAxis = value;
                updateTarget();
            }
        }
        /// <summary>
        /// An out-of-range selected axis falls back to axis 0 for the sizes; with no data both
        /// counts are 0.
        /// </summary>
        private int RowCount => _Data?[_SelectedAxis < _Data.GetLength(0)?_SelectedAxis:0].GetLength(0) ?? 0;
        private int ColumnCount => _Data?[_SelectedAxis < _Data.GetLength(0)?_SelectedAxis:0].GetLength(1) ?? 0;

        /// <summary>
        /// Indicates the data has been changed.
        /// </summary>
        public bool IsDirty { get; set; }

        private readonly List<FieldDataRow> _DataRows = new List<FieldDataRow>();

        public MultiAxisDataGrid() {
            HeaderScale = 1e-3;
            DataScale = 1.0;
            EnableColumnVirtualization = true;
            EnableRowVirtualization = true;
            MaxWidth = 2560.0;
            MaxHeight = 1600.0;
            // With no data yet, this only builds an empty row list and sets it as the items
            // source.
            SelectedAxis = 0;
            KeyDown += dataGridKeyDown;
        }

        private void dataGridKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.V && Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) {
                if (sender.GetType() == typeof(MultiAxisDataGrid)) {
                    MultiAxisDataGrid dataGrid = (MultiAxisDataGrid) sender;
                    if (!dataGrid.AllowEdit) return;
                    // Lines are split after removing carriage returns and trailing newlines, and
                    // cells are split by tabs. Parsed values are multiplied by 1000 and written
                    // straight into the data; unparsable cells stay 0 but are not counted.
                    string[] paste = Clipboard.GetText().Replace("\r","").TrimEnd('\n').Split('\n');
                    double[][] clip = new double[paste.Length][];
                    double clipSum = 0;
                    int clipCount = 0;
                    double clipLast = 0;
                    for (int i = 0; i < paste.Length; i++) {
                        string clipLine = paste[i];
                        if (clipLine == "") continue;
                        string[] pasteRow = clipLine.Split('\t');
                        double[] clipRow=new double[pasteRow.Length];
                        for (int j = 0; j < pasteRow.Length; j++) {
                            string clipCell = pasteRow[j];
                            if (!double.TryParse(clipCell, out double val)) continue;
                            clipRow[j] = val * 1000.0;
                            clipLast = clipRow[j];
                            clipSum += Math.Abs(val);
                            clipCount++;
                        }
                        clip[i] = clipRow;
                    }

                    // Nothing is pasted when no cell parsed or every parsed value is zero.
                    if (clipSum == 0) return;

                    // GetData first saves pending grid edits, so they survive the SetData rebuild
                    // below.
                    double[][,] data = GetData();
                    int rowCount = RowCount;
                    if (clipCount > 1) {
                        DataGridCellInfo selectedCell = dataGrid.SelectedCells[0];
                        int selectedRow =
                                rowCount -
                                GetRowIndex(dataGrid, selectedCell) -
                                1;
                        int selectedCol = dataGrid.SelectedCells[0].Column.DisplayIndex - 1;
                        for (int i = clip.Length - 1; i >=0; i--) {
                            if (clip[i] == null) continue;
                            for (int j = 0; j < clip[i].Length; j++) {
                                // Cells falling outside the table are skipped; no upper row bound
                                // is needed because selectedRow is at most RowCount - 1 and i is
                                // never negative.
                                if((selectedRow - i < 0)||(selectedCol + j < 0)||!(selectedCol + j < data[_SelectedAxis].GetLength(1)))
                                    continue;
                                data[_SelectedAxis][selectedRow - i, selectedCol + j] = clip[i][j];
                            }
                        }
                    } else {
                        // A single value fills every selected cell with it.
                        foreach (var cell in dataGrid.SelectedCells) {
                            int row =
                                rowCount -
                                GetRowIndex(dataGrid, cell) -
                                1;
                            int col = cell.Column.DisplayIndex - 1;
                            // The frozen position column holds no data.
                            if (col < 0) continue;
                            data[_SelectedAxis][row, col] = clipLast;
                        }
                    }

                    IsDirty = true;
                    SetData(_FieldParameter, data);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// The item's index in the grid, also for a row scrolled out of view that has no generated
        /// container.
        /// </summary>
        private static int GetRowIndex(DataGrid dataGrid,DataGridCellInfo dataGridCellInfo) {
            return dataGrid.Items.IndexOf(dataGridCellInfo.Item);
        }

        /// <summary>
        /// Rebuilds all columns: first the frozen read-only position column bound to
        /// FieldDataRow.Position, then one column per data column bound through the row indexer
        /// path [n]. Editability is read from AllowEdit here, so AllowEdit must be set before
        /// SetData to take effect.
        /// </summary>
        private void createHeader() {
            Columns.Clear();
            Style headerStyle = new Style(typeof(TextBlock));
            headerStyle.Setters.Add(new Setter(TextBlock.BackgroundProperty,new SolidColorBrush(Color.FromArgb(255, 165, 165, 165))));
            headerStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.SemiBold ));
            headerStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));

            DataGridTextColumn fieldPosition = new DataGridTextColumn {
                Binding = new System.Windows.Data.Binding("Position"),
                CanUserReorder = false,
                CanUserSort = false,
                Header = this.CornerContent,
                IsReadOnly = true,
                Width = 100.0,
                ElementStyle = headerStyle
            };
            Columns.Add(fieldPosition);
            var cols = Enumerable.Range(0, ColumnCount)
                .Select(column => new DataGridTextColumn() {
                        Binding = new System.Windows.Data.Binding($".[{column}]") {
                            ConverterCulture = System.Globalization.CultureInfo.CurrentCulture
                        },
                        CanUserReorder = false,
                        CanUserSort = false,
                        Header = toColumnHeaderString(column),
                        IsReadOnly = !AllowEdit,
                        MinWidth = 55
                }
                );
            foreach (var c in cols) Columns.Add(c);
            
            FrozenColumnCount = 1;
        }

        /// <summary>
        /// Rewrites existing headers and row positions in place, so createHeader and updateTarget
        /// must already have run for the current data.
        /// </summary>
        private void updateHeader() {
            for (int i = 0; i < ColumnCount; i++) {
                Columns[i + 1].Header = toColumnHeaderString(i);
            }
            for (int i = 0; i < RowCount; i++) {
                _DataRows[RowCount - 1-i].LocalPosition = ToLocalPositionY(out var fieldY, i);
                _DataRows[RowCount - 1 - i].FieldPosition = fieldY;
            }
        }

        /// <summary>
        /// Update the backing data store
        /// </summary>
        public void UpdateSource() {
            // Committing first makes a value typed into an open cell reach the row objects before
            // they are read.
            CommitEdit(DataGridEditingUnit.Row, true);

            var invDataScale = 1.0 / DataScale;
            var dirty = false;
            for (int row = 0; row < RowCount; row++) {
                for (int column = 0; column < ColumnCount; column++) {
                    var oldValue = _Data[_SelectedAxis][row, column];
                    // A cell still showing the rounded value updateTarget put there keeps the
                    // unrounded data.
                    if (_DataRows[RowCount - 1 - row][column] == toShownValue(oldValue)) continue;
                    // An edited cell is scaled back by 1 / DataScale. E.g. stored 12.3456 shows as
                    // 12.35 and is kept unrounded if untouched, while a typed 12.4 with DataScale
                    // 1 is stored as 12.4.
                    var newValue = invDataScale * _DataRows[RowCount - 1 - row][column];
                    dirty |= oldValue != newValue;
                    _Data[_SelectedAxis][row, column] = newValue;
                }
            }
            // This method only ever raises IsDirty, never clears it.
            IsDirty |= dirty;
        }

        /// <summary>
        /// The value a cell shows for a stored value; UpdateSource compares against it to find edited cells.
        /// </summary>
        private double toShownValue(double value) => DataScale * Math.Round(value, 2);

        private void updateTarget() {
                // Dispatcher processing is suspended while the row list is rebuilt. The items
                // source is cleared first because assigning the same list instance again would not
                // make the grid reload it.
                using (Dispatcher.DisableProcessing()) {
                _DataRows.Clear();
                for (int row = RowCount - 1; (row >= 0); row--) {
                    FieldDataRow fieldDataRow = new FieldDataRow(this,
                        Enumerable.Range(0, ColumnCount).Select(column => toShownValue(_Data[_SelectedAxis][row, column]))) {
                            LocalPosition = ToLocalPositionY(out var local, row),
                            FieldPosition = local,
                            Row = row
                        };
                    _DataRows.Add(fieldDataRow);
                }

                ItemsSource = null;
                ItemsSource = _DataRows;
            }
        }

        public double[][,] GetData() {
            UpdateSource();
            return _Data;
        }

        public void SetData(FieldParameter fieldParameter, double[][,] data) {
            _FieldParameter = fieldParameter;
            _Data = data;
            // An index past the last axis is reset to the first axis.
            if(SelectedAxis >= _Data.GetLength(0))
                SelectedAxis = 0;
            AutoGenerateColumns = false;
            createHeader();
            updateTarget();
        }

        public double ToLocalPositionX(out double fieldPositionX, int column) {
            // Columns are spaced evenly from -SubFieldSizeX/2 to +SubFieldSizeX/2, and the field
            // position adds OffsetX, both multiplied by HeaderScale. E.g. size 10000 with 5
            // columns gives -5.00, -2.50, 0.00, 2.50 and 5.00 at the default 1e-3.
            var x = _FieldParameter.SubFieldSizeX / (ColumnCount - 1) * column - 0.5 * _FieldParameter.SubFieldSizeX;
            fieldPositionX = HeaderScale * (x + _FieldParameter.OffsetX);
            return HeaderScale * x;
        }

        public double ToLocalPositionY(out double fieldPositionY, int row) {
            // Same spacing as ToLocalPositionX, along Y with OffsetY.
            var y = _FieldParameter.SubFieldSizeY / (RowCount - 1) * row - 0.5 * _FieldParameter.SubFieldSizeY;
            fieldPositionY = HeaderScale * (y + _FieldParameter.OffsetY);
            return HeaderScale * y;
        }

        private string toHeaderString(double localPosition, double fieldPosition, int index, bool row) {
            int count = row ? RowCount : ColumnCount;
            // Labels count from the centre: 5 entries give -2 to 2. With 4 entries, index - 1
            // gives -1, 0, 1, 2, and shifting the non-positive ones down makes -2, -1, 1, 2, so an
            // even count has no 0.
            int idx = index - (count-1) / 2;
            if (count % 2 == 0 & idx <= 0) idx -= 1;
            // Row headers put the position after a tab, column headers put it on a new line; with
            // ShowFieldPosition the field position follows in parentheses.
            string nl = row ? "\t" : "\n";
            return ShowFieldPosition ? $"{idx,4}: {localPosition,4:F2}\n    ({fieldPosition:F2})" : $"{idx,4}:{nl}{localPosition:F2}";
        }

        private string toColumnHeaderString(int column) {
            double x = ToLocalPositionX(out var fieldPositionX, column);
            return toHeaderString(x, fieldPositionX, column, false);
        }

        /// <summary>
        /// One grid row: the display values for each data column, exposed through the indexer the
        /// column bindings use, plus the data row index and the positions for its header text.
        /// </summary>
        private class FieldDataRow {
            public double LocalPosition { get; set; }

            public double FieldPosition { get; set; }

            public int Row { get; set; }

            public string Position => Parent.toHeaderString(LocalPosition, FieldPosition, Row, true);
            public IList<double> Data => _Data;
            private readonly List<double> _Data = new List<double>();

            public double this[int index] {
                get { return _Data[index]; }
                set { _Data[index] = value; }
            }

            public FieldDataRow(MultiAxisDataGrid parent, IEnumerable<double> data) {
                Parent = parent;
                _Data.AddRange(data);
            }

            public MultiAxisDataGrid Parent { get; }
        }
    }
}
