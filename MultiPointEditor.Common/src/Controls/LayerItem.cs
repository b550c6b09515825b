using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace MultiPointEditor.Common.Controls
{
    /// <summary>
    /// One layer (or magnification) of a range ZMin..ZMax divided into LayerCount steps: a check box, its height and
    /// unit. A read-only item stands for the layer at LayerIndex; an editable one takes any height in the range.
    /// </summary>
    public class LayerItem : UserControl
    {
        private readonly CheckBox _checkBox = new CheckBox { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 5, 0) };
        private readonly TextBox _textBox = new TextBox { Width = 80 };
        private readonly TextBlock _unit = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0) };
        private int _layerIndex;
        private double _z;

        public event EventHandler Changed;

        public LayerItem()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 1, 0, 1) };
            panel.Children.Add(_checkBox);
            panel.Children.Add(_textBox);
            panel.Children.Add(_unit);
            Content = panel;
            Unit = "mm";
            _checkBox.Checked += (s, e) => Changed?.Invoke(this, EventArgs.Empty);
            _checkBox.Unchecked += (s, e) => Changed?.Invoke(this, EventArgs.Empty);
            _textBox.LostFocus += (s, e) =>
            {
                if (double.TryParse(_textBox.Text, out var z))
                    Z = Math.Max(ZMin, Math.Min(ZMax, z));
                else
                    Z = _z;
            };
        }

        public double ZMin { get; set; }
        public double ZMax { get; set; }
        public int LayerCount { get; set; }

        public int LayerIndex
        {
            get => _layerIndex;
            set
            {
                _layerIndex = value;
                Z = LayerCount > 1 ? ZMin + value * (ZMax - ZMin) / (LayerCount - 1) : ZMin;
            }
        }

        public double Z
        {
            get => _z;
            set
            {
                _z = value;
                _textBox.Text = value.ToString("0.###", CultureInfo.CurrentCulture);
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsLayerReadOnly
        {
            get => _textBox.IsReadOnly;
            set
            {
                _textBox.IsReadOnly = value;
                // The index is set before the count by object initialisers, so the height is worked out again here.
                if (value)
                    LayerIndex = _layerIndex;
            }
        }

        public bool IsChecked
        {
            get => _checkBox.IsChecked == true;
            set => _checkBox.IsChecked = value;
        }

        public string Unit
        {
            get => _unit.Text;
            set => _unit.Text = value;
        }

        /// <summary>
        /// The position in layers: the index of a read-only item, the fractional index of the height of an editable one.
        /// </summary>
        public double GetValue() => IsLayerReadOnly || LayerCount < 2 || ZMax == ZMin
            ? LayerIndex
            : (Z - ZMin) / (ZMax - ZMin) * (LayerCount - 1);
    }
}
