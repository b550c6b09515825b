/*
 * WPF user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// Interaction logic for SingleFieldXYSetupControl.xaml
    /// </summary>
    public partial class SingleFieldXYSetupControl : UserControl
    {
        public SingleFieldXYSetupControl()
        {
            InitializeComponent();
        }
    }
}
