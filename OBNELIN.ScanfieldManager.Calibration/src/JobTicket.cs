/*
 * Groups a plate ID, its calibration plate and a job definition; ToString lists all three as
 * name=value pairs.
 */
using OBNELIN.Marker.Job;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class JobTicket
    {
        public string PlateID { get; set; }
        public CalibrationPlate CalibrationPlate { get; set; }
        public JobDefinition JobDefinition { get; set; }

        public override string ToString()
        {
            return $"PlateID={PlateID}, CalibrationPlate={CalibrationPlate}, JobDefinition={JobDefinition}";
        }
    }
}
