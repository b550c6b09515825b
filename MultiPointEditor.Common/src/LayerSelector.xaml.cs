/*
 * Implements a layer or magnification picker: a slider plus a column of tick labels whose text is
 * computed from a SelectorConfig. Assigning SelectorConf derives the Z range and step, decides
 * visibility, rebuilds the labels and restyles the control; Value and the slider then index into
 * that layout. Slider index 0 corresponds to the last label row, so tick labels and the
 * current-value label both convert indices through GetText. ValueChanged reports changes, but is
 * held back during a thumb drag and raised once when the drag ends.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace MultiPointEditor.Common
{
    /// <summary>
    /// Interaction logic for LayerSelector.xaml
    /// </summary>
    public partial class LayerSelector : UserControl
    {
        /// <summary>
        /// Raised for each slider change made outside a drag, and once at drag end with OldValue
        /// set to 0.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        public double Value
        {
            get { return (double)slLayer.Value; }
            set
            {
                // Assigning the slider also raises ValueChanged through slLayer_ValueChanged when
                // the value actually changes and no drag is running.
                slLayer.Value = value;
                UpdateCurrentValueLabel();
            }
        }

        public struct SelectorConfig
        {
            public SelectorType Type;
            public int Layers;
            public double[] LayersSelected;
            public double FieldSizeZ;
            public double FieldOffsetZ;
            public double MaxZoom;
        }
        public LayerSelector.SelectorConfig SelectorConf
        {
            set
            {
                _selectorConfig = value;
                // _zMax is the top of the Z field; e.g. FieldSizeZ 4000 and FieldOffsetZ 0 give
                // 2000, and with Layers 5 _dZ is 1000 per layer.
                _zMax = _selectorConfig.FieldSizeZ / 2 - _selectorConfig.FieldOffsetZ;
                _dZ = _selectorConfig.FieldSizeZ / (_selectorConfig.Layers - 1);
                // Without a LayersSelected subset, every layer is selectable.
                _selectedLayersCount = (_selectorConfig.LayersSelected != null) ? _selectorConfig.LayersSelected.Length : _selectorConfig.Layers;
                LabelBrush = (_selectorConfig.Type == SelectorType.Layer) ? Brushes.White : Brushes.Black;

                // Shown only when there are at least two positions to choose between; otherwise
                // the labels are not rebuilt and the control hides.
                if((_selectorConfig.Layers != 1 && _selectorConfig.LayersSelected == null) || (_selectorConfig.LayersSelected != null && _selectorConfig.LayersSelected.Length > 1))
                {
                    setLabels();
                    this.Visibility = Visibility.Visible;
                }
                else
                    this.Visibility = Visibility.Hidden;

                BrushConverter bc = new BrushConverter();
                // LabelBrush is chosen above, before the labels are built, so they match the
                // background for the current mode.
                if (_selectorConfig.Type == SelectorType.Layer)
                {
                    // FindResource throws if this accent resource is missing from the application
                    // resources.
                    this.Background = (Brush)Application.Current.FindResource("MahApps.Brushes.Accent2");
                    LabelBrush = Brushes.White;
                    lblType.Content = "Layer";
                    lblUnit.Visibility = Visibility.Visible;
                }
                else
                {
                    this.Background = (Brush)bc.ConvertFromString("#fdf0b4");
                    lblType.Content = "Magn.";
                    lblUnit.Visibility = Visibility.Hidden;
                }

                UpdateCurrentValueLabel();
            }
        }

        public enum SelectorType { Layer, Magnification };

        SelectorConfig _selectorConfig;
        double _zMax;
        double _dZ;
        int _selectedLayersCount;
        public Brush LabelBrush { get; private set; } = Brushes.Black;

        bool _dragStarted = false;
        /// <summary>
        /// Starts hidden until a config is assigned; DataContext is the control itself so XAML
        /// bindings resolve against its own properties.
        /// </summary>
        public LayerSelector()
        {
            InitializeComponent();
            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
            Visibility = Visibility.Hidden;
            DataContext = this;
        }

        private void setLabels()
        {
            int layers = _selectorConfig.Layers;
            
            // Slider positions run from 0 to count-1, one per selectable layer.
            slLayer.Maximum = _selectedLayersCount - 1;

            _dZ = _selectorConfig.FieldSizeZ / (layers - 1);
            
            grdLabels.Children.Clear();
            grdLabels.RowDefinitions.Clear();

            // Fixed 3-pixel spacer rows frame the labels top and bottom, so label rows start at
            // grid row 1.
            var row = new RowDefinition() { Height = new GridLength(3, GridUnitType.Pixel) };
            grdLabels.RowDefinitions.Add(row);
            
            int j = 0;

            int step = 1;
            // Above 33 positions only every step-th label is drawn; e.g. 65 positions give step 2
            // and labels at 0, 2, …, 64 (33 in all), while 50 positions give step 1 and every
            // label.
            if (_selectedLayersCount > 33) step = (_selectedLayersCount - 1) / 32;
            for (int i = 0; i < _selectedLayersCount; i++)
            {
                if (_selectedLayersCount > 33 && (i % step) != 0) continue;

                TextBlock tb = new TextBlock() { Margin = new Thickness(), Padding = new Thickness() };
                Grid.SetRow(tb, j++ + 1);

                VerticalAlignment va = VerticalAlignment.Center;
                row = new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) };
                // End rows get a smaller star height and top or bottom alignment so the outer
                // labels sit at the slider ends; the last index gets this only if it survives the
                // thinning.
                if (i == 0)
                {
                    va = VerticalAlignment.Top;
                    row.Height = new GridLength(1.3, GridUnitType.Star);
                } else if (i == _selectedLayersCount - 1)
                {
                    va = VerticalAlignment.Bottom;
                    row.Height = new GridLength(1.3, GridUnitType.Star);
                }

                tb.SetValue(VerticalAlignmentProperty, va);
                tb.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);

                tb.Text = GetText(i);

                tb.Margin = tb.Padding = new Thickness(0.0);
                tb.Foreground = LabelBrush;
                grdLabels.Children.Add(tb);
                grdLabels.RowDefinitions.Add(row);
            }

            row = new RowDefinition() { Height = new GridLength(3, GridUnitType.Pixel) };
            grdLabels.RowDefinitions.Add(row);
        }

        private string GetText(int i)
        {
            if (i < 0) return "";

            // Reverses both the subset order and the layer numbering: with Layers 5 and
            // LayersSelected {0,2,4}, i=0 reads layer 4 and gives val 0, while i=2 reads layer 0
            // and gives val 4.
            double val = (_selectorConfig.LayersSelected != null) ? _selectorConfig.Layers - 1 - _selectorConfig.LayersSelected[_selectedLayersCount - 1 - i] : i;

            if (_selectorConfig.Type == SelectorType.Magnification && _selectorConfig.LayersSelected != null)
                val = _selectorConfig.Layers - 1 - _selectorConfig.LayersSelected[_selectedLayersCount - 1 - i];
            // Layer mode shows Z divided by 1000, falling from _zMax (2.00 down to -2.00 in the
            // example above); magnification falls linearly from MaxZoom at val 0 to 1 at val
            // Layers-1, e.g. MaxZoom 4, Layers 4 gives 4.00, 3.00, 2.00, 1.00.
            double displayVal = (_selectorConfig.Type == SelectorType.Layer) ? (_zMax - val * _dZ)/1000.0 : _selectorConfig.MaxZoom - val * (_selectorConfig.MaxZoom - 1) / (_selectorConfig.Layers - 1);
            return displayVal.ToString("F2");
        }

        private void slLayer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Each wheel event moves exactly one position whatever the delta size, and the slider
            // keeps the value within its range.
            if (e.Delta > 0) slLayer.Value++;
            if (e.Delta < 0) slLayer.Value--;
        }

        private void slLayer_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            _dragStarted = false;
            RoutedPropertyChangedEventArgs<double> args = new RoutedPropertyChangedEventArgs<double>(0, slLayer.Value);
            ValueChanged?.Invoke(this, args);
            UpdateCurrentValueLabel();
        }

        private void slLayer_DragStarted(object sender, DragStartedEventArgs e) => _dragStarted = true;

        private void slLayer_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // While the thumb is dragged, intermediate values are neither reported nor shown;
            // DragCompleted publishes the final one.
            if (_dragStarted) return;

            ValueChanged?.Invoke(this, e);
            UpdateCurrentValueLabel();
        }

        private void UpdateCurrentValueLabel()
        {
            // Slider value v maps to label index count-1-v; a value above count-1 gives a negative
            // index and so an empty label.
            lblCurrent.Content = GetText(_selectedLayersCount - 1 - (int)slLayer.Value);
        }
    }
}
