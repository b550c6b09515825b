// Stand-in for Utils of OBNELIN.ScanfieldCalibrator.Client: reads an SFC's serial number from its host name.
using System.Net;

namespace OBNELIN.ScanfieldCalibrator.Client
{
    public static class Utils
    {
        /// <summary>
        /// A device's host name is "name-serial" in its first label, e.g. "sfc-1234.local" carries "1234"; an IP address
        /// or a name without "-" carries none.
        /// </summary>
        public static bool TryGetSerialNumberFromHostName(string hostName, out string serialNumber)
        {
            serialNumber = null;
            if (string.IsNullOrEmpty(hostName) || IPAddress.TryParse(hostName, out _))
                return false;
            var label = hostName.Split('.')[0];
            var dash = label.LastIndexOf('-');
            if (dash < 0 || dash == label.Length - 1)
                return false;
            serialNumber = label.Substring(dash + 1);
            return true;
        }
    }
}
