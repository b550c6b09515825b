/*
 * WPF user control code-behind that only loads its XAML-defined layout in the constructor and adds
 * no further behavior.
 */
namespace OBNELIN.ScanfieldManager.Calibration
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DeviceCalibrationControl.xaml
    /// </summary>
    public partial class DeviceCalibrationControl : UserControl
    {
        public DeviceCalibrationControl()
        {
            InitializeComponent();
        }
    }
}
