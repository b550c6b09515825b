/*
 * WPF user control whose constructor just builds the XAML-declared layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace OBNELIN.ScanfieldManager.ImageProvider
{
  public partial class SfcProviderSetupControl : UserControl
  {
    public SfcProviderSetupControl()
    {
      InitializeComponent();
    }
  }
}
