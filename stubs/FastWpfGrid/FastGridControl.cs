// Stand-in for FastWpfGrid's grid control: a plain WPF grid of text cells with row and column headers. A click selects
// a cell, Ctrl+click adds one; double-click edits a cell's text, which goes back to the model on Enter or focus loss.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace FastWpfGrid
{
    public class FastGridControl : ScrollViewer, IFastGridView
    {
        private readonly Grid _grid = new Grid();
        private readonly HashSet<(int row, int column)> _selected = new HashSet<(int row, int column)>();
        private FastGridModelBase _model;

        public FastGridControl()
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Focusable = true;
            Content = _grid;
        }

        public FastGridModelBase Model
        {
            get => _model;
            set
            {
                _model?.DetachView(this);
                _model = value;
                _model?.AttachView(this);
                _selected.Clear();
                Refresh();
            }
        }

        public List<FastGridCellAddress> GetSelectedModelCells() =>
            _selected.OrderBy(n => n.row).ThenBy(n => n.column).Select(n => new FastGridCellAddress(n.row, n.column)).ToList();

        /// <summary>Scrolls the given model cell into view.</summary>
        public void ScrollModelIntoView(FastGridCellAddress cell)
        {
            var element = _grid.Children.OfType<FrameworkElement>()
                .FirstOrDefault(n => Grid.GetRow(n) == (cell.Row ?? -1) + 1 && Grid.GetColumn(n) == (cell.Column ?? -1) + 1);
            element?.BringIntoView();
        }

        public void Refresh()
        {
            _grid.Children.Clear();
            _grid.RowDefinitions.Clear();
            _grid.ColumnDefinitions.Clear();
            if (_model == null)
                return;
            for (int r = 0; r <= _model.RowCount; r++)
                _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            for (int c = 0; c <= _model.ColumnCount; c++)
                _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Add(_model.GetGridHeader(this), 0, 0, Brushes.LightGray);
            for (int c = 0; c < _model.ColumnCount; c++)
                Add(_model.GetColumnHeader(this, c), 0, c + 1, Brushes.LightGray);
            for (int r = 0; r < _model.RowCount; r++)
            {
                Add(_model.GetRowHeader(this, r), r + 1, 0, Brushes.LightGray);
                for (int c = 0; c < _model.ColumnCount; c++)
                    AddCell(r, c);
            }
        }

        private void AddCell(int row, int column)
        {
            var cell = _model.GetCell(this, row, column);
            var background = _selected.Contains((row, column)) ? SystemColors.HighlightBrush
                : cell.BackgroundColor.HasValue ? new SolidColorBrush(cell.BackgroundColor.Value) : Brushes.White;
            var border = Add(cell, row + 1, column + 1, background);
            border.MouseLeftButtonDown += (s, e) =>
            {
                if (e.ClickCount == 2)
                {
                    Edit(border, row, column);
                    return;
                }
                if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                    _selected.Clear();
                if (!_selected.Remove((row, column)))
                    _selected.Add((row, column));
                Focus();
                Refresh();
            };
        }

        private void Edit(Border border, int row, int column)
        {
            var box = new TextBox { Text = _model.GetCellText(row, column) };
            void Commit()
            {
                if (border.Child == box)
                    _model.SetCellText(row, column, box.Text);
            }
            box.LostFocus += (s, e) => Commit();
            box.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                    Commit();
            };
            border.Child = box;
            box.Focus();
        }

        private Border Add(IFastGridCell cell, int row, int column, Brush background)
        {
            var text = new TextBlock { Margin = new Thickness(4, 1, 4, 1) };
            foreach (var block in cell.Blocks)
                text.Inlines.Add(new System.Windows.Documents.Run(block.TextData)
                {
                    FontWeight = block.IsBold ? FontWeights.Bold : FontWeights.Normal,
                    FontStyle = block.IsItalic ? FontStyles.Italic : FontStyles.Normal,
                    Foreground = block.FontColor.HasValue ? new SolidColorBrush(block.FontColor.Value) : Brushes.Black,
                });
            var border = new Border
            {
                Child = text,
                Background = background,
                BorderThickness = new Thickness(cell.Decoration == CellDecoration.Diagonal ? 1 : 0.5),
                BorderBrush = cell.Decoration == CellDecoration.Diagonal && cell.DecorationColor.HasValue
                    ? new SolidColorBrush(cell.DecorationColor.Value) : Brushes.Gray,
                ToolTip = cell.ToolTipText,
            };
            Grid.SetRow(border, row);
            Grid.SetColumn(border, column);
            _grid.Children.Add(border);
            return border;
        }
    }
}
