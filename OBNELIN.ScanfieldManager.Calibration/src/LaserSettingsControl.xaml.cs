using System.Windows.Controls;

namespace OBNELIN.ScanfieldManager.Calibration {
    /// <summary>
    /// Interaction logic for LaserSettingsControl.xaml
    /// </summary>
    public partial class LaserSettingsControl : UserControl {
        /// <summary>
        /// InitializeComponent builds this view from its XAML; the control has no logic of its own.
        /// </summary>
        public LaserSettingsControl() {
            InitializeComponent();
        }
    }
}
