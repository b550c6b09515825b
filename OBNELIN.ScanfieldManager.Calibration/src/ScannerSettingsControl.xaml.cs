/*
 * Code-behind for a WPF user control whose constructor just loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public partial class ScannerSettingsControl : UserControl
    {
        public ScannerSettingsControl()
        {
            InitializeComponent();
        }
    }
}
