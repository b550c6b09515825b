/*
 * Code-behind for a WPF user control that does nothing beyond loading its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// Interaction logic for ErrorReportConfirmationDialog.xaml
    /// </summary>
    public partial class ErrorReportConfirmationDialog : UserControl
    {
        public ErrorReportConfirmationDialog()
        {
            // Builds the elements declared in XAML; named element fields stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}
