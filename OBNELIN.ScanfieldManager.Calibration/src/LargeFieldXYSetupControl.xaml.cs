/*
 * Code-behind for a WPF user control whose only logic loads its XAML-defined content when
 * constructed.
 */
using System.Windows.Controls;

namespace OBNELIN.ScanfieldManager.Calibration {
    /// <summary>
    /// Interaction logic for LargeFieldXYSetupControl.xaml
    /// </summary>
    public partial class LargeFieldXYSetupControl : UserControl {
        public LargeFieldXYSetupControl() {
            InitializeComponent();
        }
    }
}
