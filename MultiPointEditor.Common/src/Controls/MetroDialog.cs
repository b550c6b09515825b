using MahApps.Metro.Controls;
using System.Windows;

namespace MultiPointEditor.Common.Controls
{
    /// <summary>
    /// Base of the editor's dialogs: a metro window centred on its owner and kept out of the task bar.
    /// </summary>
    public class MetroDialog : MetroWindow
    {
        public MetroDialog()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;
        }
    }
}
