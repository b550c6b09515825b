/*
 * WPF user control that only loads its XAML-defined layout through InitializeComponent when
 * constructed.
 */
using System.Windows.Controls;

namespace OBNELIN.ScanfieldManager.ImageProvider
{
  public partial class WidetekProviderSetupControl : UserControl
  {
    public WidetekProviderSetupControl()
    {
      InitializeComponent();
    }
  }
}
