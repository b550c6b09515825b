/*
 * WPF user control whose constructor only loads its XAML-defined layout by calling
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace OBNELIN.ScanfieldManager.ImageProvider
{
  public partial class EmulatedProviderSetupControl : UserControl
  {
    public EmulatedProviderSetupControl()
    {
      InitializeComponent();
    }
  }
}
