/*
 * WPF user control code-behind that loads its XAML layout and hands each chart message it handles
 * to Calibrations.LogChartMessage.
 */
namespace OBNELIN.ScanfieldManager.Calibration
{
    using System.Windows.Controls;
    using OBNELIN.UI.Common;

    /// <summary>
    /// Interaction logic for DeviceCalibrationResultControl.xaml
    /// </summary>
    public partial class DeviceCalibrationResultControl : UserControl
    {
        public DeviceCalibrationResultControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The sender is ignored; only the chart message arguments are passed on for logging.
        /// </summary>
        private void ChartMessageReceived(object sender, UI.Common.ChartMessage.EventArgs args)
        {
            Calibrations.LogChartMessage(args);
        }
    }
}
