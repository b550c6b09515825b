/*
 * WPF binding converter that turns an AlignmentPlotMode into its display label. It only works one
 * way: there are two known modes, each with a fixed English string, and converting back is
 * refused.
 */
using System;
using System.Windows.Data;

namespace OBNELIN.ScanfieldManager.Calibration
{
	[ValueConversion(typeof(AlignmentPlotMode), typeof(string))]
	public class AlignmentPlotModeToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Unboxing throws if the bound value is null or not this enum type, and an unlisted
			// mode value falls to the default branch and throws.
			var mode = (AlignmentPlotMode)value;
			switch (mode)
			{
				case AlignmentPlotMode.ErrorsPreAlignment: return "Total errors (with alignment errors)";
				case AlignmentPlotMode.ErrorsPostAlignment: return "Residual errors (without alignment errors)";
				default: throw new InvalidOperationException("The alignment plot mode provided is not recognized by the converter.");
			}

		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
