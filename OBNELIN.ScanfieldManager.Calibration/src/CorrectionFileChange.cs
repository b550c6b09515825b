using System;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class CorrectionFileChange
    {
        /// <summary>
        /// Unique identifier of the calibration. Note that it's not the same as the correction ID inside the correction file.
        /// 
        /// </summary>
        public string CalID { get; set; }

        /// <summary>
        /// The name of the scan controller as set in the corrections GUI.
        /// </summary>
        public string ScanControllerName { get; set; }

        /// <summary>
        /// The hash of the source correction file.
        /// </summary>
        public string CorrectionFileHash { get; set; }

        /// <summary>
        /// The timestamp when the calibration was received.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// The name of the current Windows user.
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// Full path to the entrypoint calibration assembly that triggered the update, appended with the sources of all poping calibration assemblies. 
        /// </summary>
        public string Source { get; set; }


    }
}
