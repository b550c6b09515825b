/*
 * WPF user control code-behind whose constructor only loads the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace OBNELIN.ScanfieldManager.Calibration
{
  /// <summary>
  /// Interaction logic for CalibrationExecutionControl.xaml
  /// </summary>
  public partial class CalibrationExecutionControl : UserControl
  {
    public CalibrationExecutionControl()
    {
      // Named XAML elements stay null until this call builds them.
      InitializeComponent();
    }
  }
}
