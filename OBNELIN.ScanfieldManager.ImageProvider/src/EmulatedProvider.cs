/*
 * Stands in for a scanner. Each acquisition returns an all-white bitmap sized from the requested
 * area and dpi, with metadata and with the calibration stored in the database under Label. The
 * configuration is one EmulatedProviderConfig object that goes to and from JSON, and Name and
 * Label read and write straight through it. Init, Shutdown and Cancel keep no state, so Reset only
 * runs two empty steps.
 */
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
            // Replaces the whole config object, and fields missing from the JSON keep the defaults
            // set in EmulatedProviderConfig.
            Config = JsonConvert.DeserializeObject<EmulatedProviderConfig>(configuration);
        }

        public DeviceCalibration RetrieveDeviceCalibration()
        {
            // The calibration is looked up by Label, not by Name.
            return DatabaseAccess.Instance.RetrieveDeviceCalibration(Label);
        }

        public void StoreDeviceCalibration(DeviceCalibration calibration)
        {
            DatabaseAccess.Instance.StoreDeviceCalibration(calibration, Label);
        }

        /// <summary>
        /// Emulates a scanner with an empty bed: a white scan of the requested area at the requested
        /// dpi, with the device calibration stored under this provider's Label.
        /// </summary>
        public ImageContainer Acquire(AcquisitionConfig config)
        {
            // SizeX runs along the image's y, as ImageProcessor reads a scan's position.
            var image = new Bitmap((int)Math.Round(config.SizeY / 25400.0 * config.Dpi), (int)Math.Round(config.SizeX / 25400.0 * config.Dpi));
            // The bitmap above turns micrometre sizes into pixels at 25400 micrometres per inch;
            // SizeY 50800 at 100 dpi, for example, gives a width of 200 pixels, and a size that
            // rounds to zero pixels makes the Bitmap constructor throw.
            using (var graphics = Graphics.FromImage(image))
                graphics.Clear(Color.White);
            // The dpi is recorded in the bitmap itself as well as in the metadata below.
            image.SetResolution(config.Dpi, config.Dpi);
            // Raised once the pixels exist, before the container and the calibration lookup.
            Acquired?.Invoke(this, EventArgs.Empty);

            var metadata = new ImageMetadata()
            {
                DpiX = config.Dpi,
                DpiY = config.Dpi,
                PositionX = config.StartX,
                PositionY = config.StartY,
                Author = "Emulated",
                Comment = "",
                Source = Name,
            };
            return new ImageContainer(image, RetrieveDeviceCalibration(), metadata, saveImage: true);
        }

        /// <summary>
        /// Acquire finishes before it returns, so there is nothing to cancel.
        /// </summary>
        public void Cancel()
        { }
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
