/*
 * WPF user control code-behind whose constructor only loads the XAML-defined content, with no
 * state or logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// Interaction logic for DesignInformationView.xaml
    /// </summary>
    public partial class DesignInformationView : UserControl
    {
        public DesignInformationView()
        {
            InitializeComponent();
        }
    }
}
