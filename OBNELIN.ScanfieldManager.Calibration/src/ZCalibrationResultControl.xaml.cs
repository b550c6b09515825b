/*
 * Code-behind for the Z calibration result view. It passes chart messages received from its chart
 * on to the calibration log.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public partial class ZCalibrationResultControl : UserControl
    {
        public ZCalibrationResultControl()
        {
            InitializeComponent();
        }

        private void ChartMessageReceived(object sender, UI.Common.ChartMessage.EventArgs args)
        {
            Calibrations.LogChartMessage(args);

        }
    }
}
