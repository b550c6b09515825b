// Stand-in for MahApps.Metro's controls: plain WPF window and tab control, styled as WPF's own.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }

    public class MetroTabControl : TabControl
    {
    }
}
