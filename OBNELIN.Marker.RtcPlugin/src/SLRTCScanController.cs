using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GlmSharp;
using OBNELIN.Marker.Common;
using OBNELIN.Marker.Device;
using OBNELIN.Marker.Device.IOController;
using OBNELIN.Marker.Device.LaserController;
using OBNELIN.Marker.Device.ScanController;
using OBNELIN.Marker.Device.ScanHead;
using OBNELIN.Marker.Plugin;
using OBNELIN.Marker.Plugin.GUI;
using OBNELIN.Marker.VectorGraphicElement.MetafileCommand;
using OBNELIN.Shared;

namespace OBNELIN.Marker.RtcPlugin
{
	/// <summary>
	/// Scan controller for an RTC board: connects the selected card, and writes jobs into RTC lists and runs them.
	/// </summary>
	public class SLRTCScanController : BaseScanController
	{
		/// <summary>Sub routine that holds the job being marked.</summary>
		private const int JobSubId = 0;

		private IRTC _rtcInst;
		private ListManager _listManager;
		private MetafileToRTCProcessor _processor;

		/// <summary>The card to connect; discovery offers the found cards and the emulator.</summary>
		public RTCConfig SelectedCard { get; set; }

		public bool AutoConnect { get; set; }

		public RTCIOController IOController { get; } = new RTCIOController();

		public override void Connect()
		{
			if (SelectedCard == null)
				throw new ApplicationException("No RTC card selected");
			var boardProvider = RtcBoardProvider.Instance.GetBoardProvider(Logger, SelectedCard.Type);
			// The emulator is the first board the provider offers; real cards are taken by IP or by serial number.
			_rtcInst = (SelectedCard.IsEmulator() ? boardProvider.getDevAccessOfFirst()
				: SelectedCard.Connection == ConnectionType.IpAddress ? boardProvider.getDevAccessByIpAddress(SelectedCard.IpAddress)
				: boardProvider.getDevAccessBySerialNumber(SelectedCard.SerialNumber))
				?? throw new ApplicationException($"RTC card {SelectedCard} not found");
			Logger?.Info($"RTC connected: {SelectedCard}");
			IOController.Logger = Logger;
			IOController.SetRTCInstance(_rtcInst);
			IOController.Connect();
			IsConnected = true;
			InvokeConnected();
		}

		public override void Initialize()
		{
			IOController.Initialize();
			_listManager?.Dispose();
			_listManager = new ListManager(_rtcInst);
			_processor = new MetafileToRTCProcessor(_rtcInst);
			UpdateScanHeadConfiguration();
		}

		/// <summary>The card at the IP address, or with none the first card that discovery finds (the emulator if none).</summary>
		public override void SelectCard(string address) => SelectedCard = !string.IsNullOrWhiteSpace(address)
			? new RTCConfig { Connection = ConnectionType.IpAddress, IpAddress = NetUtilities.ConvIPStrToInt(address.Trim()) }
			: new[] { RtcType.RTC5, RtcType.RTC6 }.SelectMany(n => RtcBoardProvider.Instance.GetBoardProvider(Logger, n).getAllControllerBoardInfos())
				.Select(n => new RTCConfig(n)).FirstOrDefault() ?? new RTCConfig();

		/// <summary>Loads the correction file of each assigned scan head into the card's table for that head (1, 2).</summary>
		public override void UpdateScanHeadConfiguration()
		{
			for (int i = 0; i < ScanHeads.Count; i++)
				if (ScanHeads[i]?.CorrectionFile != null)
					_rtcInst.loadCorrectionFile(ScanHeads[i].CorrectionFile, (uint) i + 1, 2);
			SendFieldTransformations();
		}

		/// <summary>Sends each assigned head's active field transformation to the card, as matrix and offset of head 1, 2.</summary>
		private void SendFieldTransformations()
		{
			for (int i = 0; i < ScanHeads.Count; i++)
			{
				if (ScanHeads[i] == null)
					continue;
				var trafo = GetActiveFieldTransformation(i);
				var matrix = Utilities.ConvertRGTrafoToSLMatrix(trafo);
				var (offsetX, offsetY) = Utilities.ConvertRGTrafoToSLOffset(trafo);
				_rtcInst.setMatrix((ScanHead) (i + 1), matrix.m00, matrix.m10, matrix.m01, matrix.m11, TrafoApplyMode.AT_ONCE);
				_rtcInst.setOffset((ScanHead) (i + 1), offsetX, offsetY, TrafoApplyMode.AT_ONCE);
			}
		}

		/// <summary>The serial number of the connected card; none while disconnected.</summary>
		public override string SerialNumber => _rtcInst?.getSerialNumber().ToString() ?? base.SerialNumber;

		/// <summary>Stops the list the card is running; with <paramref name="wait"/>, returns once the card is idle.</summary>
		public override void AbortExecution(bool wait)
		{
			base.AbortExecution(wait);
			_rtcInst?.stopExecution();
			if (wait)
				_rtcInst?.waitForRTCIdle();
		}

		/// <summary>Switches the board library's log, written to <see cref="BaseScanController.LogPath"/>.</summary>
		public override bool EnableLogging
		{
			get => base.EnableLogging;
			set
			{
				base.EnableLogging = value;
				if (value)
					RtcService.enableLogging(LogPath);
				else
					RtcService.disableLogging();
			}
		}

		public override void Disconnect()
		{
			_listManager?.ReleaseAll();
			_listManager?.Dispose();
			_listManager = null;
			_processor = null;
			IOController.Disconnect();
			_rtcInst = null;
			IsConnected = false;
			InvokeDisconnected();
		}

		/// <summary>
		/// Writes the commands, with the pens they select, into one RTC list and runs it; a configured arm-laser pin is on while it runs.
		/// </summary>
		public override void ExecuteMetafile(PenSet penSet, dmat4 trafo, IList<BaseMetafileCommand> commands)
		{
			SendFieldTransformations();
			_processor.UsedPenSet = penSet;
			_processor.CurrentPenIndex = 0;
			var list = _listManager.AddList();
			foreach (var cmd in commands)
				list.AddStartAction(_processor.ProcessCommand(trafo, cmd));
			_listManager.LoadListToRtc(list.Id, JobSubId, true);

			var armLaser = IOController.SpecialFunctions.ArmLaser;
			armLaser.GetPortPin(out _, out _, out var armed);
			if (armed)
				IOController.SwitchLaserPin(LaserDigitalPin.LaserArm, armLaser, true);
			try
			{
				_rtcInst.executeAtPointer(_listManager.GetStartPos(JobSubId));
				_rtcInst.waitForRTCIdle();
			}
			finally
			{
				if (armed)
					IOController.SwitchLaserPin(LaserDigitalPin.LaserArm, armLaser, false);
			}
		}

		protected override Control DoShowUI(string id)
		{
			var view = new RTCSettingsView
			{
				RtcScanController = this,
				Logger = Logger,
				AutoConnect = AutoConnect,
				EnableLogging = EnableLogging,
				IsConnected = IsConnected,
			};
			if (SelectedCard != null)
				view.Card = SelectedCard;
			if (LaserController != null)
				view.Lasers.Add(LaserController);
			view.Laser = LaserController;
			view.ScanHeads.AddRange(ScanHeads.Where(n => n != null));
			view.ScanHead0 = ScanHeads.Count > 0 ? ScanHeads[0] : null;
			view.ScanHead1 = ScanHeads.Count > 1 ? ScanHeads[1] : null;
			view.IOController = IOController;
			view.LaserTypes.AddRange(GetDeviceTypes(typeof(BaseLaserController)));
			view.ScanHeadTypes.AddRange(GetDeviceTypes(typeof(BaseScanHead)));
			// The heads and the laser already chosen are handed to the add delegates as well; a new device is made
			// without them.
			view.AddLaser = (type, scanHead0, scanHead1) => view.Laser = AddDevice(type, view.Lasers);
			view.AddScanHead = (index, type, laser, otherScanHead) =>
			{
				var scanHead = AddDevice(type, view.ScanHeads);
				if (index == 0)
					view.ScanHead0 = scanHead;
				else
					view.ScanHead1 = scanHead;
			};
			view.ShowDevice = ShowDevice;
			return view;
		}

		/// <summary>The host's device types that derive from the given base, as the settings view's "+" menus offer them.</summary>
		private List<Metadata> GetDeviceTypes(Type baseType) =>
			Marker.PluginManager.GetPluginMap().TryGetValue(baseType, out var types) ? types.Values.ToList() : new List<Metadata>();

		/// <summary>Has the host create a device of the given type, under a name not yet taken, and adds it to the devices.</summary>
		private T AddDevice<T>(Metadata type, ICollection<T> devices) where T : BaseDeviceController
		{
			var pluginType = Marker.PluginManager.GetPluginMap()[typeof(T)].First(n => n.Value == type).Key;
			var name = Enumerable.Range(1, int.MaxValue).Select(n => $"{type.ShortLabel} {n}").First(n => Marker.DeviceManager.GetDevice(n) == null);
			var device = (T) Marker.DeviceManager.AddDevice(name, pluginType);
			devices.Add(device);
			return device;
		}

		/// <summary>Shows the device's own settings in a dialog, takes them back when it closes, and lets the view update.</summary>
		private static void ShowDevice(BaseDeviceController device, Action updated)
		{
			if (device == null) // Edit with no device chosen
				return;
			var settingsView = device.ShowUI("settings");
			new Window { Title = device.Name, Content = settingsView, SizeToContent = SizeToContent.WidthAndHeight }.ShowDialog();
			device.ShowUICallback(settingsView);
			updated?.Invoke();
		}

		protected override void DoShowUICallback(PluginSettingsView settingsView)
		{
			if (settingsView.CustomSettingsView is RTCSettingsView view)
			{
				SelectedCard = view.Card;
				LaserController = view.Laser;
				AssignScanHead(view.ScanHead0, 0);
				AssignScanHead(view.ScanHead1, 1);
				AutoConnect = view.AutoConnect;
				EnableLogging = view.EnableLogging;
				view.UpdateIOConfig();
			}
		}
	}
}
