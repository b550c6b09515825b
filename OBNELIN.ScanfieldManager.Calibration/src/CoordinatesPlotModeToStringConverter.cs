/*
 * WPF binding converter that turns a CoordinatesPlotMode into a fixed English label for each of
 * its two known values. It works only one way, since ConvertBack throws.
 */
using System;
using System.Windows.Data;

namespace OBNELIN.ScanfieldManager.Calibration
{
	[ValueConversion(typeof(CoordinatesPlotMode), typeof(string))]
	public class CoordinatesPlotModeToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null or wrongly typed value throws on unboxing, and any mode not listed throws in
			// the default branch.
			var mode = (CoordinatesPlotMode)value;
			switch (mode)
			{
				case CoordinatesPlotMode.WorkspaceCoordinates: return "Workspace coordinates";
				case CoordinatesPlotMode.ScannerCoordinates: return "Scanner coordinates";
				default: throw new InvalidOperationException("The coordinates plot mode provided is not recognized by the converter.");
			}

		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
