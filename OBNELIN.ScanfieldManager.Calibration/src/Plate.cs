/*
 * Data holder for one calibration plate: its identifiers, design parameters, mark settings and
 * creation time.
 */
using System;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class Plate
    {
        public string PlateID { get; set; }
        public string CalID { get; set; }
        public CalibrationPlate DesignParameters { get; set; }
        public MarkSettings MarkSettings { get; set; }
        public DateTime CreationDate { get; set; }
    }
}
