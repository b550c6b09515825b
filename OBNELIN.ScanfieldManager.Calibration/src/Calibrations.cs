using OBNELIN.ScanfieldManager.Calibration;
using OBNELIN.Marker;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class Calibrations
    {

        private static MarkerAPI _markerAPI;
        /// <summary>
        /// Lazily created and not thread-safe: concurrent first access can create two instances.
        /// </summary>
        public static MarkerAPI MarkerAPI => _markerAPI ?? (_markerAPI = new MarkerAPI());

        /// <summary>
        /// Looks for calibrations in the given assembly.
        /// </summary>
        public static IEnumerable<Type> GetAvailableCalibrations(Assembly assembly)
        {
            // Only public, concrete classes that implement ICalibration directly or by inheritance
            // are returned.
            return assembly.ExportedTypes
                .Where(n => n.IsClass && !n.IsAbstract && n.GetInterfaces().Contains(typeof(ICalibration)));
        }

        /// <summary>
        /// Looks in the given assembly for types that implement <see cref="IImageProvider" /> and can be used for automatic analysis.
        /// </summary>
        public static IEnumerable<Type> GetAvailableImageProviders(Assembly assembly)
        {
            // Unlike calibrations, abstract classes are not excluded here, so callers that
            // instantiate these types must handle that.
            return assembly.ExportedTypes
                .Where(n => n.IsClass && n.GetInterfaces().Contains(typeof(IImageProvider)));
        }

        /// <summary>
        /// Logs Marker API message. Verbose messages are ignored.
        /// </summary>
        public static void LogChartMessage(OBNELIN.UI.Common.ChartMessage.EventArgs args)
        {
            string message = args.Info.ToString();
            switch (args.MessageSeverity)
            {
                case OBNELIN.UI.Common.ChartMessage.Severity.Debug:
                    MarkerAPI.Logger.Debug(message);
                    break;
                case OBNELIN.UI.Common.ChartMessage.Severity.Info:
                    MarkerAPI.Logger.Info(message);
                    break;
                case OBNELIN.UI.Common.ChartMessage.Severity.Warning:
                    // This specific warning is dropped so it does not fill the log.
                    if (!message.Contains("Failed to set correct pixel alignment"))
                    {
                        MarkerAPI.Logger.Warn(message);
                    }
                    break;
                case OBNELIN.UI.Common.ChartMessage.Severity.Error:
                    MarkerAPI.Logger.Error(message);
                    // Severities without a case, such as verbose ones, fall through the switch
                    // without being logged.
                    break;
                    // Ignore verbose messages. 
            }
        }
    }
}
