/*
 * A horizontal bar with an address box, a toggle button and a state label drives a scan
 * controller. A click disconnects when the controller reports connected, and otherwise passes the
 * typed text to Connect. Connect stores the address in Settings and then calls SelectCard, Connect
 * and Initialize, in that order, showing any exception in a message box. The controller's
 * Connected and Disconnected events refresh the button and label on the control's own thread.
 * Settings should be set before Controller, because the Controller setter fills the address box
 * from it.
 */
using OBNELIN.Marker.Device.ScanController;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MultiPointEditor.Common.Controls
{
    /// <summary>
    /// Connects and disconnects the scan controller card. The address typed in is kept in the settings.
    /// </summary>
    public class CardConnection : UserControl
    {
        private readonly TextBox _tbIp = new TextBox { Width = 120, Margin = new Thickness(0, 0, 5, 0) };
        private readonly Button _btConnect = new Button { Content = "Connect", MinWidth = 90 };
        private readonly TextBlock _tbState = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0) };
        /// <summary>
        /// Null until Controller is assigned. Controller must be set before the button is clicked,
        /// since Connect and UpdateState use it directly.
        /// </summary>
        private BaseScanController _controller;

        public CardConnection()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new TextBlock { Text = "IP", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 5, 0) });
            panel.Children.Add(_tbIp);
            panel.Children.Add(_btConnect);
            panel.Children.Add(_tbState);
            Content = panel;
            _btConnect.Click += (s, e) =>
            {
                // The `== true` treats a missing controller as not connected, so a click with no
                // controller goes to Connect.
                if (_controller?.IsConnected == true)
                    _controller.Disconnect();
                else
                    Connect(_tbIp.Text);
            };
        }

        public MultiPointEditorSettings Settings { get; set; }

        public BaseScanController Controller
        {
            get => _controller;
            set
            {
                _controller = value;
                // The address is read from Settings only at assignment; with no Settings, the box
                // is emptied.
                _tbIp.Text = Settings?.IP ?? "";
                // Dispatcher.Invoke runs UpdateState on the control's thread, whatever thread
                // raises the event.
                _controller.Connected += (s, e) => Dispatcher.Invoke(UpdateState);
                _controller.Disconnected += (s, e) => Dispatcher.Invoke(UpdateState);
                // Shows the state the controller already has, without waiting for an event.
                UpdateState();
            }
        }

        /// <summary>As the plug-in's own settings view: the card (at the address, or the one found), then Connect, then Initialize.</summary>
        public void Connect(string ip)
        {
            // The address is saved before the attempt, so it is kept even when connecting fails.
            if (Settings != null)
                Settings.IP = ip;
            try
            {
                // If any step throws, the steps after it are skipped. For example, a failing
                // SelectCard leaves Connect and Initialize uncalled.
                _controller.SelectCard(ip);
                _controller.Connect();
                _controller.Initialize();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Connection failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Runs after success and failure alike, so the box always ends up showing the address
            // that was tried.
            _tbIp.Text = ip;
        }

        private void UpdateState()
        {
            _btConnect.Content = _controller.IsConnected ? "Disconnect" : "Connect";
            _tbState.Text = _controller.IsConnected ? "Connected" : "Not connected";
        }
    }
}
