/*
 * WPF value converter that shows a radian double as degree text and parses degree text back to
 * radians; for example, π/2 shows as about 90.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MultiPointEditor.Common
{
    [ValueConversion(typeof(double), typeof(string))]
    public class RadDegreeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (180.0 / Math.PI * (double)value).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-numeric text throws FormatException, and null throws ArgumentNullException.
            double s = double.Parse(value as string);
            return s * Math.PI / 180.0;
        }
    }
}
