/*
 * Asks for the kind and size of a new measurement table. Rows are built first as a two-column form
 * of a label and a control, and the constructor's values are loaded only after that. Mode holds
 * the constructor's argument and is replaced by the combo box selection only in OnClosed. The
 * counts, delta Z and lens travel are read live from their controls. Text that is not a number
 * gives 0 for delta Z and lens travel, and 1 for the counts. LayersSelected and
 * MagnificationsSelected return the arrays given to the constructor, unchanged. Visability reports
 * the three axis check boxes in X, Y, Z order. Only Z is ticked at start.
 */
using MultiPointEditor.Common.Controls;
using OBNELIN.Marker.Corrections;
using System.Windows;
using System.Windows.Controls;

namespace MultiPointEditor.Common
{
    /// <summary>
    /// Asks for the kind and size of a new measurement table. The values given to the constructor are the answer
    /// when the dialog is not shown.
    /// </summary>
    public class NewTableDialog : MetroDialog
    {
        /// <summary>
        /// The modes the combo box offers, in this order.
        /// </summary>
        private static readonly MeasurementTable.MeasurementType[] _modes =
        {
            MeasurementTable.MeasurementType.FieldCorrection,
            MeasurementTable.MeasurementType.ZCorrection,
            MeasurementTable.MeasurementType.MeasureFocus
        };

        private readonly Grid _grid = new Grid { Margin = new Thickness(10) };
        private readonly ComboBox _cmbMode = new ComboBox();
        private readonly GridPointSelector _columns = new GridPointSelector();
        private readonly GridPointSelector _rows = new GridPointSelector();
        private readonly GridPointSelector _layers = new GridPointSelector();
        private readonly GridPointSelector _magnifications = new GridPointSelector();
        private readonly TextBox _tbDeltaZ = new TextBox();
        private readonly TextBox _tbMaxLensTravel = new TextBox();
        /// <summary>
        /// The order X, Y, Z matches the indices Visability reports.
        /// </summary>
        private readonly CheckBox[] _cbAxes = { new CheckBox { Content = "X" }, new CheckBox { Content = "Y" }, new CheckBox { Content = "Z" } };

        /// <summary>
        /// fieldCorrection must not be null, because its MaxLensTravel is read below.
        /// </summary>
        public NewTableDialog(FieldCorrection fieldCorrection, int columns, int rows, int layers, int magnifications, double[] layersSelected,
            double[] magnificationsSelected, MeasurementTable.MeasurementType mode, double deltaZ)
        {
            Title = "New Measurement Table";
            SizeToContent = SizeToContent.WidthAndHeight;
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
            Content = _grid;

            foreach (var item in _modes)
                _cmbMode.Items.Add(item);
            AddRow("Type", _cmbMode);
            AddRow("Columns", _columns);
            AddRow("Rows", _rows);
            AddRow("Layers", _layers);
            AddRow("Magnifications", _magnifications);
            AddRow("Delta Z", _tbDeltaZ);
            AddRow("Max lens travel [µm]", _tbMaxLensTravel);
            var axes = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var checkBox in _cbAxes)
                axes.Children.Add(checkBox);
            AddRow("Axes", axes);
            var ok = new Button { Content = "OK", MinWidth = 75, IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
            ok.Click += (s, e) => DialogResult = true;
            // With an empty label, column 0 stays blank and the button sits in the value column.
            AddRow("", ok);

            // Mode keeps this argument until the dialog closes.
            Mode = mode;
            // A mode that is not among _modes leaves the combo box with nothing selected.
            _cmbMode.SelectedItem = mode;
            _columns.PointCount = columns;
            _rows.PointCount = rows;
            _layers.PointCount = layers;
            _magnifications.PointCount = magnifications;
            // Written with the current culture, the same culture DeltaZ parses with, so an
            // unedited value reads back as given.
            _tbDeltaZ.Text = deltaZ.ToString();
            // The same culture round trip holds for the lens travel text.
            _tbMaxLensTravel.Text = fieldCorrection.MaxLensTravel.ToString();
            _cbAxes[2].IsChecked = true;
            LayersSelected = layersSelected;
            MagnificationsSelected = magnificationsSelected;
        }

        public MeasurementTable.MeasurementType Mode { get; private set; }
        public int Columns => _columns.PointCount;
        public int Rows => _rows.PointCount;
        public int Layers => _layers.PointCount;
        public int Magnifications => _magnifications.PointCount;
        public double[] LayersSelected { get; }
        public double[] MagnificationsSelected { get; }
        /// <summary>
        /// Unparsable text such as "abc" gives 0.
        /// </summary>
        public double DeltaZ => double.TryParse(_tbDeltaZ.Text, out var deltaZ) ? deltaZ : 0;
        public double MaxLensTravel => double.TryParse(_tbMaxLensTravel.Text, out var maxLensTravel) ? maxLensTravel : 0;

        /// <summary>The axes a Z correction table takes from the measurements: X, Y, Z.</summary>
        public bool[] Visability => new[] { _cbAxes[0].IsChecked == true, _cbAxes[1].IsChecked == true, _cbAxes[2].IsChecked == true };

        protected override void OnClosed(System.EventArgs e)
        {
            // With nothing selected, Mode keeps the constructor's value.
            if (_cmbMode.SelectedItem != null)
                Mode = (MeasurementTable.MeasurementType)_cmbMode.SelectedItem;
            // Mode is set before the base call raises Closed, so Closed handlers read the final
            // value.
            base.OnClosed(e);
        }

        private void AddRow(string label, FrameworkElement element)
        {
            // The next free row index, shared by the label and its element.
            var row = _grid.RowDefinitions.Count;
            _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var text = new TextBlock { Text = label, Margin = new Thickness(0, 2, 5, 2), VerticalAlignment = VerticalAlignment.Center };
            // Any margin the element brought is replaced, so every row gets the same spacing.
            element.Margin = new Thickness(0, 2, 0, 2);
            Grid.SetRow(text, row);
            Grid.SetRow(element, row);
            Grid.SetColumn(element, 1);
            _grid.Children.Add(text);
            _grid.Children.Add(element);
        }
    }
}
