/*
 * Converter that multiplies a double by Scale for display and divides by it on the way back
 * through the precomputed inverse; e.g. with the default 1e-3, 2500 shows as 2.5 and 2.5 comes
 * back as 2500.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MultiPointEditor.Common {

    [ValueConversion(typeof(double), typeof(string))]
    public class ScaleConverter : IValueConverter {
        private double _Scale;
        private double _InvScale;

        public double Scale
        {
            get { return _Scale; }
            set
            {
                _Scale = value;
                _InvScale = 1.0 / value;
            }
        }

        public string FormatString { get; set; }

        public ScaleConverter() {
            Scale = 1e-3;
            FormatString = "F1";
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var s = Scale;
            return (double?)value * s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Strings are parsed with the thread's current culture, not with the culture argument.
            var x = (value is double ? (double)value : double.Parse((string)value));
            return _InvScale * x;
        }

    }
}
