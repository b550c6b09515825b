using Newtonsoft.Json;
using OBNELIN.ScanfieldManager.Calibration;
using System;
using System.Drawing;
using System.Windows.Controls;

namespace OBNELIN.ScanfieldManager.ImageProvider
{
    #region Provider

    public class EmulatedProvider : IImageProvider
    {
        public event EventHandler Acquired;

        public UserControl SetupControl { get; set; } = new EmulatedProviderSetupControl();

        public EmulatedProviderConfig Config { get; set; } = new EmulatedProviderConfig();
        public string Name { get => Config.Name; set => Config.Name = value; }
        public string Label { get => Config.Label; set => Config.Label = value; }

        public void Init()
        { }

        public void Shutdown()
        { }

        public void Reset()
        {
            Shutdown();
            Init();
        }

        public string GetConfig()
        {
            return JsonConvert.SerializeObject(Config);
        }

        public void SetConfig(string configuration)
        {
            // Replaces the whole config object, so Name and Label follow the deserialized values;
            // fields absent from the JSON keep the defaults below.
            Config = JsonConvert.DeserializeObject<EmulatedProviderConfig>(configuration);
        }

        public DeviceCalibration RetrieveDeviceCalibration()
        {
            return DatabaseAccess.Instance.RetrieveDeviceCalibration(Label);
        }

        public void StoreDeviceCalibration(DeviceCalibration calibration)
        {
            DatabaseAccess.Instance.StoreDeviceCalibration(calibration, Label);
        }

        /// <summary>
        /// Acquired is raised before the throw, so subscribers are notified even though no image is
        /// ever returned.
        /// </summary>
        public ImageContainer Acquire(AcquisitionConfig config)
        {
            Acquired?.Invoke(this, EventArgs.Empty);
            throw new NotImplementedException();
        }

        public void Cancel()
        {
            throw new NotImplementedException();
        }
    }

    #endregion Provider

    #region Configuration

    public class EmulatedProviderConfig
    {
        public string Name { get; set; } = "Emulated Image Provider";
        public string Label { get; set; } = "";
        public string Hostname { get; set; } = "";
    }

    #endregion Configuration
}
