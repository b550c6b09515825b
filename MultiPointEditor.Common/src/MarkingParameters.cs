/*
 * A grid form whose DataContext is the control itself. Its rows bind to "Pen.*" paths on the
 * edited pen, or to MinPower and EnableRamping. Every text change raises ParameterChanged, and so
 * do the setters of MinPower, EnableRamping and Pen. Assigning PenSet copies the set's default pen
 * into a new MarkerPen, so the boxes edit that new pen. The Pen setter resets the DataContext,
 * because the control raises no property-change notice the bindings could follow. The LM width row
 * and the ramping rows are kept in arrays, so LmVis and ShowRamping can show or hide them. The
 * ramping rows are hidden at start.
 */
using OBNELIN.Marker;
using OBNELIN.Marker.Common;
using OBNELIN.Marker.Device.ScanController;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MultiPointEditor.Common
{
    /// <summary>
    /// Edits the pen the calibration patterns are marked with: speeds, power, laser modulation width and jump delay,
    /// and for the 3D pattern the power ramp at the line ends.
    /// </summary>
    public class MarkingParameters : UserControl
    {
        private readonly Grid _grid = new Grid();
        /// <summary>
        /// The label and box of the LM width row, which LmVis shows or hides together.
        /// </summary>
        private readonly FrameworkElement[] _lmWidth;
        /// <summary>
        /// The minimal-power label, its box and the Ramping check box. ShowRamping reads its state
        /// from the check box, which is at index 2.
        /// </summary>
        private readonly FrameworkElement[] _ramping;
        private PenSet _penSet;
        /// <summary>
        /// The pen edited until a PenSet is assigned.
        /// </summary>
        private MarkerPen _pen = new MarkerPen { MarkSpeed = 1000, JumpSpeed = 5000, LaserPower = 50, JumpDelay = 1000 };
        private double _minPower = 10;
        private bool _enableRamping;

        public event EventHandler ParameterChanged;

        public MarkingParameters()
        {
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _grid.ColumnDefinitions.Add(new ColumnDefinition());
            Content = _grid;
            // Every binding path below, both "Pen.*" and the ramping ones, resolves against this
            // control.
            DataContext = this;
            AddRow("Mark speed [mm/s]", "Pen.MarkSpeed");
            AddRow("Jump speed [mm/s]", "Pen.JumpSpeed");
            AddRow("Power [%]", "Pen.LaserPower");
            AddRow("Jump delay [µs]", "Pen.JumpDelay");
            _lmWidth = AddRow("LM width [µs]", "Pen.LmWidth");
            var ramping = new CheckBox { Content = "Ramping", Margin = new Thickness(0, 2, 0, 2) };
            // IsChecked binds two-way by default, so ticking the box calls EnableRamping's setter,
            // which raises ParameterChanged.
            ramping.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding(nameof(EnableRamping)));
            // The minimal-power row is added before the check box's row, so the Ramping check box
            // appears below it.
            var minPower = AddRow("Minimal power [%]", nameof(MinPower));
            Grid.SetRow(ramping, _grid.RowDefinitions.Count);
            Grid.SetColumn(ramping, 1);
            _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _grid.Children.Add(ramping);
            _ramping = new[] { minPower[0], minPower[1], ramping };
            // Hides the three ramping elements until a caller sets ShowRamping.
            ShowRamping = false;
        }

        public MarkerAPI Marker { get; set; }

        public BaseScanController Controller { get; set; }

        public Visibility LmVis
        {
            get => _lmWidth[0].Visibility;
            // The label's visibility stands for both elements.
            set => _lmWidth[0].Visibility = _lmWidth[1].Visibility = value;
        }

        public bool ShowRamping
        {
            get => _ramping[2].Visibility == Visibility.Visible;
            set
            {
                foreach (var element in _ramping)
                    element.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool EnableRamping
        {
            get => _enableRamping;
            set { _enableRamping = value; ParameterChanged?.Invoke(this, EventArgs.Empty); }
        }

        /// <summary>The power at the ends of a ramped line.</summary>
        public double MinPower
        {
            get => _minPower;
            set { _minPower = value; ParameterChanged?.Invoke(this, EventArgs.Empty); }
        }

        /// <summary>The pens of the host; the pen edited here starts as a copy of its default pen.</summary>
        public PenSet PenSet
        {
            get => _penSet;
            set
            {
                _penSet = value;
                var pen = new MarkerPen();
                // A null value throws here, since its DefaultPen is read. The new pen is a
                // separate object, so edits do not reach DefaultPen through this reference.
                pen.CopyFrom(value.DefaultPen);
                Pen = pen;
            }
        }

        public MarkerPen Pen
        {
            get => _pen;
            private set
            {
                _pen = value;
                // Setting null and then this makes every binding re-read its path from the new
                // pen. Rebinding changes box texts, which raises TextChanged per box on top of the
                // event below.
                DataContext = null;
                DataContext = this;
                ParameterChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private FrameworkElement[] AddRow(string label, string path)
        {
            var row = _grid.RowDefinitions.Count;
            _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var text = new TextBlock { Text = label, Margin = new Thickness(0, 2, 5, 2), VerticalAlignment = VerticalAlignment.Center };
            var box = new TextBox { Margin = new Thickness(0, 2, 0, 2) };
            // A null value shows as empty text.
            box.SetBinding(TextBox.TextProperty, new Binding(path) { TargetNullValue = "" });
            // Fires on each change to the text. TextBox.Text bindings write back on lost focus by
            // default, so a listener reading Pen at this point may still see the old value.
            box.TextChanged += (s, e) => ParameterChanged?.Invoke(this, EventArgs.Empty);
            Grid.SetRow(text, row);
            Grid.SetRow(box, row);
            Grid.SetColumn(box, 1);
            _grid.Children.Add(text);
            _grid.Children.Add(box);
            return new FrameworkElement[] { text, box };
        }
    }
}
