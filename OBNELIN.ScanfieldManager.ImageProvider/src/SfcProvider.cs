/*
 * Drives an SFC device through SfcClient, which itself handles acquisition, cancellation and
 * calibration storage. Init must succeed before any other device call, because _client is only
 * created by its connection attempts. Init first connects to the last used IP, or to the host name
 * when none is recorded, and checks that the device there has the expected serial number. If that
 * fails, Init finds the device by serial number on the network. Each time a serial number or a new
 * IP is learned, the provider writes itself back through DatabaseAccess so the next start uses it.
 */
using Newtonsoft.Json;
using OBNELIN.ScanfieldCalibrator.Client;
using OBNELIN.ScanfieldManager.Calibration;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;

namespace OBNELIN.ScanfieldManager.ImageProvider
{
    #region Provider

    public class SfcProvider : IImageProvider
    {
        private SfcClient _client;

        public event EventHandler Acquired;

        public UserControl SetupControl { get; set; } = new SfcProviderSetupControl();

        public SfcProviderConfig Config { get; set; } = new SfcProviderConfig();
        public string Name { get => Config.Name; set => Config.Name = value; }
        public string Label { get => Config.Label; set => Config.Label = value; }

        public SfcProvider()
        {
            // Gives the setup control this provider as its binding source.
            SetupControl.DataContext = this;
        }

        /// <summary>
        /// Throws only when both the direct connection and discovery fail; discovery is skipped
        /// whenever TryConnect succeeds.
        /// </summary>
        public void Init()
        {
            // Check if SFC is reachable, and adopt other IP if device was found by serial number
            if (!TryConnect() && !TryDiscoverDevice())
                throw new Exception("SFC " + Config.HostName + " could not be connected");
        }

        public void Shutdown()
        {
            // Disposes the client but keeps the reference; Reset relies on Init assigning a new
            // one.
            _client?.Dispose();
        }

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
            Config = JsonConvert.DeserializeObject<SfcProviderConfig>(configuration);
        }

        public DeviceCalibration RetrieveDeviceCalibration()
        {
            // Unlike the other providers, this one reads and writes the calibration on the device
            // through the client, not in the database.
            return _client.RetrieveDeviceCalibration();
        }

        public void StoreDeviceCalibration(DeviceCalibration calibration)
        {
            _client.StoreDeviceCalibration(calibration);
        }

        public ImageContainer Acquire(AcquisitionConfig config)
        {
            var result = _client.Acquire(config);
            // Raised only after the client has returned a result, so an exception from the client
            // skips it.
            Acquired?.Invoke(this, EventArgs.Empty);
            return result;
        }

        public void Cancel()
        {
            _client?.Cancel();
        }

        #region private (struct) methods

        /// <summary>
        /// Returns true when a connection was made and the device reported either no serial number
        /// or the expected one; any exception, including a failed connection, yields false.
        /// </summary>
        private bool TryConnect()
        {
            try
            {
                // A serial number derived from the host name is used only when none is stored yet,
                // and it is saved at once.
                if (string.IsNullOrEmpty(Config.SerialNumber) && Utils.TryGetSerialNumberFromHostName(Config.HostName, out var serialNumber))
                {
                    Config.SerialNumber = serialNumber;
                    DatabaseAccess.Instance.UpdateImageProvider(this);
                }

                // LastUsedIP is filled only by discovery, so before the first discovery the host
                // name is used.
                var lastUsedIp = string.IsNullOrEmpty(Config.LastUsedIP) ? Config.HostName : Config.LastUsedIP;  // Backwards compatibility
                _client = new SfcClient(lastUsedIp);
                var connectedSerialNumber = _client.GetSerialNumber();

                // An empty serial number from the device is accepted without a comparison, and the
                // method returns true.
                if (!string.IsNullOrEmpty(connectedSerialNumber))
                {
                    if (string.IsNullOrEmpty(Config.SerialNumber))
                    {
                        Config.SerialNumber = connectedSerialNumber;
                        DatabaseAccess.Instance.UpdateImageProvider(this);
                    }
                    else if (connectedSerialNumber != Config.SerialNumber) // IP is taken by another device, disconnect previous connection
                    {
                        _client.Disconnect();
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        private bool TryDiscoverDevice()
        {
            if (System.Net.IPAddress.TryParse(Config.HostName, out _))
                return false;   // Do not replace hard-coded IP

            // Discovery matches devices by serial number, so without one there is nothing to
            // search for.
            if (!string.IsNullOrEmpty(Config.SerialNumber))
            {
                // IPv6 addresses are sorted first, and the address already tried as LastUsedIP is
                // excluded.
                var sfcs = SfcClient.Discover();

                // Order by descending IsIPV6, ascending SerialNumber
                var ordered = sfcs.Where(n => n.SerialNumber == Config.SerialNumber && n.IP.ToString() != Config.LastUsedIP)
                    .OrderByDescending(x => x.IP.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                    .ThenBy(x => x.SerialNumber).ToArray();

                if (ordered.Length > 0)
                {
                    // The serial number of the new connection is not queried again, because the
                    // discovery entry already matched it.
                    var connectIP = ordered.First().IP.ToString();
                    _client = new SfcClient(connectIP);
                    // Storing the IP makes the next TryConnect start from this address.
                    Config.LastUsedIP = connectIP;
                    DatabaseAccess.Instance.UpdateImageProvider(this);
                    return true;
                }
            }
            return false;
        }

        #endregion
    }

    #endregion Provider

    #region Configuration

    public class SfcProviderConfig
    {
        public string Name { get; set; } = "SFC Image Provider";
        public string Label { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        public string HostName { get; set; } = "";
        public string LastUsedIP { get; set; } = "";
    }

    #endregion Configuration
}
