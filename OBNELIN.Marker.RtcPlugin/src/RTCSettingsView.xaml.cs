/*
 * Code-behind for a WPF settings view that finds RTC5 and RTC6 control boards, lets the user pick
 * a card, a laser and up to two scan heads, and connects them through the shared
 * RtcScanController. Discovered boards and one offline card fill Cards. The master ScanHeads list
 * is filtered into ScanHeads0 and ScanHeads1 so that a head assigned to one slot is not offered
 * for the other. Creating and editing devices is handed to the host through the AddLaser,
 * AddScanHead and ShowDevice callbacks, and UpdateSelectedDevices re-applies the selections
 * afterwards. RtcScanController and Logger are public fields that the connect, disconnect and
 * discover handlers dereference, so they must be assigned first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using OBNELIN.Marker.Common;
using OBNELIN.Marker.Common.GUI;
using OBNELIN.Shared.GUI;
using OBNELIN.Marker.Device;
using OBNELIN.Marker.Device.LaserController;
using OBNELIN.Marker.Device.ScanHead;
using OBNELIN.Shared;
using slf4net;
using System.Windows.Input;
using System.Windows.Markup;
using OBNELIN.Marker.Plugin.GUI;
using OBNELIN.Marker.Plugin;

namespace OBNELIN.Marker.RtcPlugin
{
    /// <summary>
    /// Interaction logic for RTCSettings.xaml
    /// </summary>
    public partial class RTCSettingsView : BaseBindableView, ITabbedView
    {
        private RTCConfig _card;
        private BaseLaserController _laser;
        private BaseScanHead _scanHead0;
        private BaseScanHead _scanHead1;
        private RTCIOController _ioController;
		private PluginSettingsView _ioSettingsView;
		private int _mainTabIdex;
        private bool _isConnected;
        private bool _autoConnect;
        private bool _enableLogging;

        public SLRTCScanController RtcScanController;

		public event Action<int> ActiveTabIndexChanged;

		public RTCConfig Card
		{
			get { return _card; }
			// A null value clears the selection but skips the base path refresh and the list
			// update. A non-null card that is not yet listed is appended to Cards, so a card
			// assigned from code still appears among the choices.
			set
			{
				SetProperty(ref _card, value);
				if (value == null) return;
				SetBasePath();

				if (!Cards.Contains(value))
					Cards.Add(value);
			}
		}

		public int MainTabIndex
		{
			get { return _mainTabIdex; }
			// OnTabIndexChanged is called on every set, even when the index does not change.
			set {
				SetProperty(ref _mainTabIdex, value);
				OnTabIndexChanged();
			}
		}

		public BaseLaserController Laser
        {
            get { return _laser; }
            // Laser, ScanHead0 and ScanHead1 assign their fields directly and always raise change
            // notifications, which UpdateSelectedDevices relies on when it reassigns the same
            // value.
            set
            {
                _laser = value;
                RaisePropertyChanged();
            }
        }

        public BaseScanHead ScanHead0
        {
            get { return _scanHead0; }
            set
            {
                _scanHead0 = value;
                UpdateAvailableScanHeads(0);
                RaisePropertyChanged();
            }
        }

        public BaseScanHead ScanHead1
        {
            get { return _scanHead1; }
            set
            {
                _scanHead1 = value;
                UpdateAvailableScanHeads(1);
                RaisePropertyChanged();
            }
        }

        public Action<BaseDeviceController, Action> ShowDevice { get; set; }
        public Action<Metadata, BaseScanHead, BaseScanHead> AddLaser { get; set; }

        public RTCIOController IOController
		{
            get { return _ioController; }
            // When the value is non-null, the plugin's "settings" UI is hosted in
            // IOControllerSettingView and kept in _ioSettingsView for UpdateIOConfig. The cast
            // requires the controller to derive from BasePlugin.
            set 
			{
				this._ioController = value;
				if(value != null)
					IOControllerSettingView.Content = this._ioSettingsView = ((BasePlugin)this._ioController).ShowUI("settings");

				RaisePropertyChanged();
			}
        }
		/// <summary>
		/// Passes the last hosted settings view back to the plugin, so IOController must have been
		/// set beforehand.
		/// </summary>
		public void UpdateIOConfig() => ((BasePlugin)this._ioController).ShowUICallback(this._ioSettingsView);

		/// <summary>
		/// If _ioController is null, the cast yields null and ?. skips ShowUI, so both the hosted
		/// content and _ioSettingsView become null.
		/// </summary>
		public void UpdateIOSettingsView() => this.IOControllerSettingView.Content = this._ioSettingsView = ((BasePlugin)this._ioController)?.ShowUI("settings");

		public Action<int, Metadata, BaseLaserController, BaseScanHead> AddScanHead { get; set; }

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                // IsNotConnected is computed from IsConnected, so it needs its own notification
                // here.
                SetProperty(ref _isConnected, value);
                RaisePropertyChanged(nameof(IsNotConnected));
            }
        }

        public bool AutoConnect
        {
            get { return _autoConnect; }
            set
            {
                SetProperty(ref _autoConnect, value);
            }
        }

        public bool EnableLogging
        {
            get { return _enableLogging; }
            set
            {
                SetProperty(ref _enableLogging, value);
            }
        }

        public bool IsNotConnected => !IsConnected;

        public ObservableCollection<RTCConfig> Cards { get; private set; } = new ObservableCollection<RTCConfig>();
        public ObservableCollection<BaseLaserController> Lasers { get; private set; } = new ObservableCollection<BaseLaserController>();
        /// <summary>
        /// ScanHeads is the master list. ScanHeads0 and ScanHeads1 are the per-slot lists that
        /// UpdateAvailableScanHeads derives from it.
        /// </summary>
        public ObservableCollection<BaseScanHead> ScanHeads { get; private set; } = new ObservableCollection<BaseScanHead>();

        public ObservableCollection<BaseScanHead> ScanHeads0 { get; private set; } =
            new ObservableCollection<BaseScanHead>();

        public ObservableCollection<BaseScanHead> ScanHeads1 { get; private set; } =
            new ObservableCollection<BaseScanHead>();

        public List<Metadata> LaserTypes { get; } = new List<Metadata>();
        public List<Metadata> ScanHeadTypes { get; } = new List<Metadata>();

        public ILogger Logger;
	
		public RTCSettingsView()
        {
            InitializeComponent();
        }

		void OnTabIndexChanged()
		{
			// The window is null while the view is not hosted. Otherwise it is resized to fit the
			// new tab before listeners are told the index.
			var window = Window.GetWindow(this);
			if (window != null)
				window.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
			this.ActiveTabIndexChanged?.Invoke(this._mainTabIdex);
		}

        void SetBasePath()
        {
            BasePath.Text = Utilities.GetBasePathUTF8(Logger);
			RaisePropertyChanged(nameof(BasePath));
		}

        /// <summary>
        /// Ensures each ScanHead is only available for one of the heads after being assigned.
        /// </summary>
        void UpdateAvailableScanHeads(int head)
        {
            // For example, with ScanHeads {A, B} and head 1 set to B, ScanHeads0 first gets back
            // any missing heads, giving {A, B}, and then B is removed, leaving {A}. Adding back
            // before removing restores a head that the other slot has just released.
            if (head == 1)
            {
                // Update available scan heads for the 1st scan head.
                ScanHeads0.AddRange(ScanHeads.Where(x => !ScanHeads0.Contains(x)));
                ScanHeads0.Remove(_scanHead1);
            }
            else
            {
                // Update available scan heads for the 2nd scan head.
                ScanHeads1.AddRange(ScanHeads.Where(x => !ScanHeads1.Contains(x)));
                ScanHeads1.Remove(_scanHead0);
            }
        }

        private void ButtonDiscover_Click(object sender, RoutedEventArgs e)
        {
            // Clearing first drops earlier results, including any card selected before.
            Cards.Clear();

            RtcType[] rtcT = { RtcType.RTC5, RtcType.RTC6 };

            foreach (RtcType rt in rtcT)
            {
                // Each board type is searched in its own try block, so a failure in the RTC5
                // search is swallowed and RTC6 is still searched.
                try
                {

                    BoardProvider boardProvider = RtcBoardProvider.Instance.GetBoardProvider(Logger, rt);

                    // Start ethernet RTC6 board search
                    if (rt == RtcType.RTC6)
                    {
                        // Ethernet RTC6 boards are found by broadcasting on every IPv4 adapter
                        // subnet before the board list is read.
                        var subnets = NetUtilities.GetAllIPV4AdapterSubnets();
                        foreach (NetUtilities.SubnetInfo sub in subnets)
                        {
                            boardProvider.ethBroadcastSearch(sub.IP.ToString(), sub.Mask.ToString());
                        }
                    }

                    var cards = boardProvider.getAllControllerBoardInfos();

                    foreach (var card in cards)
                    {
                        Cards.Add(new RTCConfig(card));
                        Logger.Info($"Card found SN-{card.SerialNumber}");
                    }
                }
                catch
                {
                    continue;
                }
            }



            // Add an offline card as well.
            RTCConfig card1 = new RTCConfig();

            // The offline card is added last, so the list is never empty. Index 0 then selects the
            // first discovered board, or the offline card when none was found.
            Cards.Add(card1);

            cmbCards.SelectedIndex = 0;
        }

        private void ButtonConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The card, laser and both heads are assigned before Connect, and Initialize runs
                // only after Connect returns without throwing.
                RtcScanController.SelectedCard = Card;
                RtcScanController.LaserController = Laser;
                RtcScanController.AssignScanHead(ScanHead0, 0);
                RtcScanController.AssignScanHead(ScanHead1, 1);

                RtcScanController.Connect();
                RtcScanController.Initialize();
            }
            catch
            {
                throw;
            }
            finally
            {
                // Runs whether or not Connect or Initialize threw, so the bound state matches the
                // controller. The exception still reaches the caller.
                IsConnected = RtcScanController.IsConnected;
            }
        }

        private void BtnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            RtcScanController.Disconnect();

            IsConnected = RtcScanController.IsConnected;
        }

        #region DependencyCommands

        private void AddLaserExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The host receives the chosen laser type and both current heads.
            AddLaser?.Invoke(e.Parameter as Metadata, ScanHead0, ScanHead1);
        }

        private void AddScanHead0Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The host receives the slot, the head type, the laser and the head in the other slot.
            // Both filtered lists are then rebuilt, because the host may have added a head to
            // ScanHeads.
            AddScanHead?.Invoke(0, 
                e.Parameter as Metadata, Laser, ScanHead1);
            UpdateAvailableScanHeads(0);
            UpdateAvailableScanHeads(1);
        }

        private void AddScanHead1Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AddScanHead?.Invoke(1, 
                e.Parameter as Metadata, Laser, ScanHead0);
            UpdateAvailableScanHeads(0);
            UpdateAvailableScanHeads(1);
        }

        private void RemoveScanHeadExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Only slot 1 is cleared. Its setter puts the freed head back into ScanHeads0.
            ScanHead1 = null;
        }

        private void EditDeviceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // UpdateSelectedDevices is passed as the callback to run once the device has been
            // edited.
            ShowDevice?.Invoke(e.Parameter as BaseDeviceController, UpdateSelectedDevices);
        }

        /// <summary>
        /// Workaround to reset the combo box selections as ComboBoxes don't support 2-way INotifyPropertyChanged bindings.
        /// </summary>
        void UpdateSelectedDevices()
        {
            var scanHead0 = ScanHead0;
            // Setting null and then the old value forces each setter to notify and to recompute
            // the filtered lists, even though the device itself is unchanged.
            ScanHead0 = null;
            ScanHead0 = scanHead0;

            var scanHead1 = ScanHead1;
            ScanHead1 = null;
            ScanHead1 = scanHead1;

            var laser = Laser;
            Laser = null;
            Laser = laser;

            // New collection instances are created so that bound lists pick up edited device data.
            // The combo boxes are then set directly because the rebuilt lists drop their
            // selection.
            ScanHeads = new ObservableCollection<BaseScanHead>(ScanHeads);
            Lasers = new ObservableCollection<BaseLaserController>(Lasers);
            RaisePropertyChanged(nameof(ScanHeads));
            RaisePropertyChanged(nameof(Lasers));

            cmbScanHead0.SelectedItem = scanHead0;
            cmbScanHead1.SelectedItem = scanHead1;
            cmbLaser.SelectedItem = laser;
        }
        #endregion
    }

    /// <summary>
    /// Routed commands shared as single static instances. Their names match the Executed handlers
    /// in RTCSettingsView.
    /// </summary>
    public static class RTCSettingCommands
    {
        public static RoutedCommand AddLaserCommand { get; } = new RoutedCommand();
        public static RoutedCommand AddScanHead0Command { get; } = new RoutedCommand();
        public static RoutedCommand AddScanHead1Command { get; } = new RoutedCommand();
        public static RoutedCommand RemoveScanHeadCommand { get; } = new RoutedCommand();
        public static RoutedCommand EditDeviceCommand { get; } = new RoutedCommand();
    }
}
