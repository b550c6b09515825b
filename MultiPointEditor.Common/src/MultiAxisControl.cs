using FastWpfGrid;
using OBNELIN.Marker.Corrections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MultiPointEditor.Common
{
    /// <summary>
    /// A table per axis, shown one at a time: a tab per visible axis above a grid of the selected axis' values. The
    /// grid shows the data through a <see cref="FastMultiAxisDataGrid"/>, row 0 at the bottom.
    /// </summary>
    public class MultiAxisControl : UserControl
    {
        private readonly TabControl _tabs = new TabControl();
        private readonly FastGridControl _grid = new FastGridControl();
        private readonly FastMultiAxisDataGrid _model = new FastMultiAxisDataGrid();
        private bool _isPowerCorrection;

        public MultiAxisControl()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(_tabs, Dock.Top);
            panel.Children.Add(_tabs);
            panel.Children.Add(_grid);
            Content = panel;
            _grid.Model = _model;
            _grid.KeyDown += _model.OnKeyDown;
            _model.CellChanged = () => ValueChanged?.Invoke();
            _tabs.SelectionChanged += (s, e) =>
            {
                if (e.OriginalSource == _tabs && _tabs.SelectedItem is TabItem tab)
                    _model.SelectedAxis = (int)tab.Tag;
            };
        }

        /// <summary>
        /// Editable tables (measurements) show only the grid points inside the sub field and take pasted values.
        /// </summary>
        public bool AllowEdit
        {
            get => _model.AllowEdit;
            set => _model.AllowEdit = value;
        }

        public bool HasSensor { get; set; }
        public bool HasMisc { get; set; }
        public bool HasZoom { get; set; }

        /// <summary>Which axes get a tab; axes past its end are shown.</summary>
        public bool[] VisibilityAxes { get; set; }

        /// <summary>Tab labels of the axes X, Y, Z; the others are named by the axes the table has.</summary>
        public string[] AxesLabel { get; } = { "X", "Y", "Z" };

        public double DataScale
        {
            get => _model.DataScale;
            set => _model.DataScale = value;
        }

        public bool ShowFieldPosition
        {
            get => _model.ShowFieldPosition;
            set => _model.ShowFieldPosition = value;
        }

        public Action ValueChanged { get; set; }

        /// <summary>The axis shown.</summary>
        public int SelectedTab => _model.SelectedAxis;

        public void SetData(FieldParameter fieldParameter, double[][,] data, bool isPowerCorrection)
        {
            _isPowerCorrection = isPowerCorrection;
            _model.SetData(fieldParameter, data);
            UpdateTabs(data?.Length ?? 0);
        }

        public double[][,] GetData() => _model.GetData();

        public void UpdateSource() => _model.UpdateSource();

        public void SetMaskedCells(IEnumerable<(int, int)> cells)
        {
            _model.MaskedCells.Clear();
            foreach (var cell in cells)
                _model.MaskedCells.Add(cell);
            _model.NotifyRefresh();
        }

        public IEnumerable<(int, int)> GetMaskedCells() => _model.MaskedCells.Select(n => (n.column, n.row)).ToList();

        public void ScrollIntoView(int column, int row) => _grid.ScrollModelIntoView(new FastGridCellAddress(row, column));

        public void CenterView(int column, int row) => ScrollIntoView(column, row);

        private void UpdateTabs(int axes)
        {
            var labels = _isPowerCorrection
                ? new List<string> { "Channel 0", "Channel 1" }
                : AxesLabel.ToList();
            if (HasZoom) labels.Add("Z2");
            if (HasSensor) labels.Add("Extended");
            if (HasMisc) labels.Add("Auxiliary");
            var selected = _model.SelectedAxis;
            _tabs.Items.Clear();
            for (var axis = 0; axis < axes; axis++)
            {
                if (VisibilityAxes != null && axis < VisibilityAxes.Length && !VisibilityAxes[axis])
                    continue;
                _tabs.Items.Add(new TabItem { Header = axis < labels.Count ? labels[axis] : $"Axis {axis}", Tag = axis });
            }
            _tabs.SelectedItem = _tabs.Items.Cast<TabItem>().FirstOrDefault(n => (int)n.Tag == selected) ?? _tabs.Items.Cast<TabItem>().FirstOrDefault();
        }
    }
}
