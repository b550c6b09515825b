/*
 * One-way WPF value converter that maps true to a tomato brush and false to a light green brush; a
 * value that is not a bool makes the cast throw.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace MultiPointEditor.Common {
    public class BoolToBrushConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var b = (bool)value;
            if (b) return Brushes.Tomato;
            else return Brushes.LightGreen;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
