// Stand-in for the marking host's API (OBNELIN.Marker.MarkerAPI): the host's managers in one object, and the licence
// manager, which refuses every feature.
using System;
using System.IO;
using OBNELIN.Marker.Configuration;
using OBNELIN.Marker.Device;
using OBNELIN.Marker.Job;
using OBNELIN.Marker.Plugin;
using OBNELIN.Shared;
using slf4net;

namespace OBNELIN.Marker
{
    public partial class MarkerAPI
    {
        public MarkerAPI()
        {
            Logger = LoggerFactory.GetLogger("Marker");
            ConfigurationManager = new ConfigurationManager(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OBNELIN", "Marker"));
            PluginManager = new PluginManager();
            DeviceManager = new DeviceManager(Logger) { Marker = this };
            JobManager = new JobManager();
            LicenseManager = new LicenseManager();
        }

        public ILogger Logger { get; }
        public ConfigurationManager ConfigurationManager { get; }
        public PluginManager PluginManager { get; }
        public DeviceManager DeviceManager { get; }
        public JobManager JobManager { get; }
        public LicenseManager LicenseManager { get; }
    }

    public class LicenseManager
    {
        /// <summary>The stand-in holds no licence: no feature is enabled.</summary>
        public bool IsFeatureEnabled(LicenseFeature feature) => false;
    }

    /// <summary>Axes of a scan head.</summary>
    [Flags]
    public enum Axes
    {
        X = 1,
        Y = 2,
    }
}
