// Stand-in for the marking host's dialog service (OBNELIN.Marker.GUI.Common.Interactivity).
using System.Windows;

namespace OBNELIN.Marker.GUI.Common.Interactivity
{
    public class RayguideDialogService
    {
        public void ShowWarning(string message) => MessageBox.Show(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
    }
}
