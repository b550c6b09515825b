// Stand-in for the marking host's device members the Multi Point Editor uses: the scan controller's field
// transformation and bias, the scan heads' correction settings, the laser's arming and pointer, the host's own laser
// and scan head devices (offered to the plug-in manager like any plug-in's), and the device list.
using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;
using OBNELIN.Marker.Device.LaserController;
using OBNELIN.Marker.Device.ScanHead;
using OBNELIN.Marker.Plugin;
using OBNELIN.Marker.Profile.Model;

namespace OBNELIN.Marker.Profile.Model
{
    /// <summary>How a laser's modulation width is given. The program names the stroke-width mode both ways.</summary>
    public enum LmWidthDefinition
    {
        Strokewidth,
        LmWidth2 = Strokewidth,
    }

    public class LaserProfile
    {
        public LmWidthDefinition LmWidthMode { get; set; }
    }
}

namespace OBNELIN.Marker.Device
{
    public partial class DeviceManager
    {
        public IEnumerable<BaseDeviceController> Devices => _devices.Values.ToList();

        public void RemoveDevice(string name)
        {
            if (_devices.TryGetValue(name, out var device))
            {
                if (device.IsConnected)
                    device.Disconnect();
                _devices.Remove(name);
            }
        }
    }

    /// <summary>Offers the host's own devices to the plug-in manager.</summary>
    public class HostPluginsProvider : IPluginsProvider
    {
        public IList<Type> PluginTypes { get; } = new List<Type> { typeof(CO2LaserDevice), typeof(StandardScanHead) };
    }
}

namespace OBNELIN.Marker.Device.LaserController
{
    public abstract partial class BaseLaserController
    {
        private bool _armed;

        public LaserProfile LaserProfile { get; } = new LaserProfile();

        public bool GetLaserArmed() => _armed;

        public virtual void ArmLaser(bool arm) => _armed = arm;

        public virtual void EnablePointer(bool enable) { }
    }

    /// <summary>A CO2 laser source: it is armed and its pointer switched as asked.</summary>
    public class CO2LaserDevice : BaseLaserController
    {
    }
}

namespace OBNELIN.Marker.Device.ScanHead
{
    [Flags]
    public enum ScannerProperties
    {
        None = 0,
        XScale = 1,
        YScale = 2,
        OffSet = 4,
    }

    public partial class BaseScanHead
    {
        /// <summary>Head settings the controller leaves out, so only the correction file shapes the field.</summary>
        public ScannerProperties IgnoredProperties { get; set; }

        /// <summary>Axes switched off while previewing (X, Y, Z, Z2, extended, auxiliary).</summary>
        public bool[] DisableAxesOnPreview { get; set; } = new bool[6];
    }

    /// <summary>A scan head with nothing beyond its correction file and settings.</summary>
    public class StandardScanHead : BaseScanHead
    {
    }
}

namespace OBNELIN.Marker.Device.ScanController
{
    public class ScannerErrorEventArgs : EventArgs
    {
        public ScannerErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public abstract partial class BaseScanController
    {
        public enum ConfigurationType
        {
            Laser,
            ScanHeads,
        }

        private dmat4 _processTransformation = dmat4.Identity;

        public event EventHandler<ScannerErrorEventArgs> ScanControllerError;

        public virtual string SerialNumber => "";

        public bool UseLaserDeviceProfile { get; set; }

        /// <summary>Set while a marking runs; <see cref="AbortExecution"/> raises it.</summary>
        public bool AbortRequested { get; protected internal set; }

        /// <summary>Puts the heads in the slots 0, 1, … and loads their settings into the device.</summary>
        public void AssignScanHeads(List<BaseScanHead> scanHeads)
        {
            for (int i = 0; i < scanHeads.Count; i++)
                AssignScanHead(scanHeads[i], i);
            if (IsConnected)
                UpdateScanHeadConfiguration();
        }

        /// <summary>The field transformation the head in the slot applies: its process transformation after its mounting.</summary>
        public dmat4 GetActiveFieldTransformation(int head) =>
            _processTransformation * (head < ScanHeads.Count && ScanHeads[head] != null ? ScanHeads[head].GetFieldTransformation() : dmat4.Identity);

        /// <summary>Bias of the head's axes (fractions of the range): none is set here.</summary>
        public IList<double> GetActiveBias(int head) => new double[6];

        public dmat4 GetProcessTransformation() => _processTransformation;

        public void SetProcessTransformation(dmat4 transformation) => _processTransformation = transformation;

        public virtual void AbortExecution(bool wait) => AbortRequested = true;

        /// <summary>Loads the changed settings of the given part into the device.</summary>
        public virtual void UpdateConfiguration(ConfigurationType configurationType)
        {
            if (IsConnected && configurationType == ConfigurationType.ScanHeads)
                UpdateScanHeadConfiguration();
        }

        /// <summary>
        /// Chooses the card to connect by its address; an empty address takes the card that discovery finds. A controller
        /// with no card to choose has nothing to do here.
        /// </summary>
        public virtual void SelectCard(string address)
        {
        }
    }
}
