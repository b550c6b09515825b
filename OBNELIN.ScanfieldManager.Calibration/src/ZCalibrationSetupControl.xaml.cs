/*
 * Code-behind for the Z calibration setup view; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public partial class ZCalibrationSetupControl : UserControl
    {
        public ZCalibrationSetupControl()
        {
            InitializeComponent();
        }
    }
}
