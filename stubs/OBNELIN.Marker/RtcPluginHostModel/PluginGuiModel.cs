// Stand-in for the marking host's plug-in settings views (OBNELIN.Marker.Plugin.GUI), as the RTC plug-in uses them.
using System;
using System.Windows.Controls;

namespace OBNELIN.Marker.Plugin.GUI
{
    /// <summary>The host's frame around a plug-in's own settings control.</summary>
    public class PluginSettingsView : ContentControl
    {
        public Control CustomSettingsView
        {
            get => Content as Control;
            set => Content = value;
        }
    }

    /// <summary>A settings view with tabs, whose active tab the host follows.</summary>
    public interface ITabbedView
    {
        event Action<int> ActiveTabIndexChanged;
    }
}
