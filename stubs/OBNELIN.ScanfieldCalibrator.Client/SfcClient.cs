// Stand-in for SfcClient of OBNELIN.ScanfieldCalibrator.Client, the client of the SFC camera device. No device is
// reached: the stand-in device at an address reports the serial its host name carries, keeps the device calibration
// stored on it for as long as the process runs, and acquires an empty (white) view of the requested area at the
// requested dpi.
using OBNELIN.ScanfieldManager;
using OBNELIN.ScanfieldManager.Calibration;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;

namespace OBNELIN.ScanfieldCalibrator.Client
{
    public class SfcDevice
    {
        public string SerialNumber { get; set; }
        public IPAddress IP { get; set; }
    }

    public class SfcClient : IDisposable
    {
        private static readonly Dictionary<string, DeviceCalibration> StoredCalibrations = new Dictionary<string, DeviceCalibration>();

        private readonly string _address;

        public SfcClient(string ipOrHost)
        {
            if (string.IsNullOrEmpty(ipOrHost))
                throw new ArgumentException("No SFC address given", nameof(ipOrHost));
            _address = ipOrHost;
        }

        /// <summary>The stand-in has no discovery protocol, so it finds no devices on the network.</summary>
        public static IEnumerable<SfcDevice> Discover() => Enumerable.Empty<SfcDevice>();

        /// <summary>An empty answer when the address carries no serial number.</summary>
        public string GetSerialNumber() => Utils.TryGetSerialNumberFromHostName(_address, out var serialNumber) ? serialNumber : "";

        public ImageContainer Acquire(AcquisitionConfig config)
        {
            // SizeX runs along the image's y, as ImageProcessor reads a scan's position.
            var image = new Bitmap((int)Math.Round(config.SizeY / 25400.0 * config.Dpi), (int)Math.Round(config.SizeX / 25400.0 * config.Dpi));
            using (var graphics = Graphics.FromImage(image))
                graphics.Clear(Color.White);
            image.SetResolution(config.Dpi, config.Dpi);
            var metadata = new ImageMetadata()
            {
                DpiX = config.Dpi,
                DpiY = config.Dpi,
                PositionX = config.StartX,
                PositionY = config.StartY,
                Author = "SFC",
                Comment = "",
                Source = "SFC at " + _address,
            };
            return new ImageContainer(image, RetrieveDeviceCalibration(), metadata, saveImage: true);
        }

        /// <summary>Null until a calibration was stored on the device.</summary>
        public DeviceCalibration RetrieveDeviceCalibration()
        {
            lock (StoredCalibrations)
                return StoredCalibrations.TryGetValue(_address, out var calibration) ? calibration : null;
        }

        public void StoreDeviceCalibration(DeviceCalibration calibration)
        {
            lock (StoredCalibrations)
                StoredCalibrations[_address] = calibration;
        }

        /// <summary>Acquire finishes before it returns, so there is nothing to cancel.</summary>
        public void Cancel()
        { }

        /// <summary>The stand-in holds no connection.</summary>
        public void Disconnect()
        { }

        public void Dispose() => Disconnect();
    }
}
