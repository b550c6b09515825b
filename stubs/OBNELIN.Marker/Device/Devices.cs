// Stand-in for the marking host's device model (OBNELIN.Marker.Device): the device base, the device manager, the scan
// controller base and the scan head.
using System;
using System.Collections.Generic;
using GlmSharp;
using OBNELIN.Marker.Common;
using OBNELIN.Marker.Device.LaserController;
using OBNELIN.Marker.Device.ScanHead;
using OBNELIN.Marker.Plugin;
using OBNELIN.Marker.VectorGraphicElement.MetafileCommand;
using slf4net;

namespace OBNELIN.Marker.Device
{
    public abstract class BaseDeviceController : BasePlugin
    {
        public string Name { get; set; }
        public ILogger Logger { get; set; }
        /// <summary>The host that created the device, with its plug-in and device managers.</summary>
        public MarkerAPI Marker { get; internal set; }
        public bool IsConnected { get; protected set; }

        public event EventHandler Connected;
        public event EventHandler Disconnected;

        protected void InvokeConnected() => Connected?.Invoke(this, EventArgs.Empty);
        protected void InvokeDisconnected() => Disconnected?.Invoke(this, EventArgs.Empty);

        /// <summary>A device with nothing to set up has nothing to do here.</summary>
        public virtual void Initialize()
        {
        }

        public virtual void Connect()
        {
            IsConnected = true;
            InvokeConnected();
        }

        public virtual void Disconnect()
        {
            IsConnected = false;
            InvokeDisconnected();
        }
    }

    /// <summary>Creates, names and hands out the host's devices.</summary>
    public partial class DeviceManager
    {
        private readonly ILogger _logger;
        private readonly Dictionary<string, BaseDeviceController> _devices = new Dictionary<string, BaseDeviceController>();

        internal MarkerAPI Marker { get; set; }

        public DeviceManager(ILogger logger)
        {
            _logger = logger;
        }

        public BaseDeviceController AddDevice(string name, Type type)
        {
            if (_devices.ContainsKey(name))
                throw new ArgumentException($"A device named '{name}' already exists.");
            var device = (BaseDeviceController)Activator.CreateInstance(type);
            device.Name = name;
            device.PluginMetadata.ShortLabel = name;
            device.Logger = _logger;
            device.Marker = Marker;
            _devices[name] = device;
            return device;
        }

        public BaseDeviceController GetDevice(string name) =>
            name != null && _devices.TryGetValue(name, out var device) ? device : null;

        public BaseDeviceController GetDevice(Type type, string name)
        {
            var device = GetDevice(name);
            return type.IsInstanceOfType(device) ? device : null;
        }
    }
}

namespace OBNELIN.Marker.Device.ScanHead
{
    /// <summary>How the scan head is mounted: the directions of its X and Y axes in the workspace.</summary>
    public enum Orientation
    {
        XPlus_YPlus,
        XPlus_YMinus,
        XMinus_YMinus,
        XMinus_YPlus,
    }

    /// <summary>A scan head: its correction file and how it is mounted.</summary>
    public partial class BaseScanHead : BaseDeviceController
    {
        public string CorrectionFile { get; set; }
        public Orientation Orientation { get; set; }

        /// <summary>The head's field transformation: the rotation of its mounting about Z.</summary>
        public dmat4 GetFieldTransformation()
        {
            switch (Orientation)
            {
                case Orientation.XPlus_YMinus: return dmat4.RotateZ(1.5 * Math.PI);
                case Orientation.XMinus_YMinus: return dmat4.RotateZ(Math.PI);
                case Orientation.XMinus_YPlus: return dmat4.RotateZ(0.5 * Math.PI);
                default: return dmat4.Identity;
            }
        }
    }
}

namespace OBNELIN.Marker.Device.ScanController
{
    /// <summary>
    /// Base of the scan controller devices (the plug-ins that drive a scan controller board). The host hands a job's
    /// vector commands to <see cref="ExecuteMetafile"/>.
    /// </summary>
    public abstract partial class BaseScanController : BaseDeviceController
    {
        /// <summary>Scan head slots; a slot without a head holds null.</summary>
        public IList<BaseScanHead> ScanHeads { get; } = new List<BaseScanHead>();

        public BaseLaserController LaserController { get; set; }

        public virtual bool EnableLogging { get; set; }
        public virtual string LogPath { get; set; }

        public void AssignScanHead(BaseScanHead scanHead, int index = 0)
        {
            while (ScanHeads.Count <= index)
                ScanHeads.Add(null);
            ScanHeads[index] = scanHead;
        }

        public abstract override void Initialize();
        public abstract override void Connect();
        public abstract override void Disconnect();

        /// <summary>Loads the (possibly changed) scan head settings, such as the correction files, into the device.</summary>
        public abstract void UpdateScanHeadConfiguration();

        /// <summary>
        /// Marks the given vector commands. Pen changes come as <see cref="SetPenMetafileCommand"/>s that select a pen of
        /// <paramref name="penSet"/>; <paramref name="modelMatrix"/> maps the commands' job coordinates into the field.
        /// </summary>
        public abstract void ExecuteMetafile(PenSet penSet, dmat4 modelMatrix, IList<BaseMetafileCommand> commands);
    }
}
