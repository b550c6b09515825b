/*
 * Turns a bound list of layer numbers into the visibility of the layer selector, and it only
 * converts one way.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace OBNELIN.ScanfieldManager.Calibration
{
	[ValueConversion(typeof(List<int>), typeof(Visibility))]
	public class LayerSelectionVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var layer = (List<int>)value;
			// The selector is shown only when there is a real choice: two or more entries give
			// Visible, while zero or one give Collapsed, so no space is kept.
			return layer.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
