/*
 * Pairs a calibration state with optional info; ToString omits the comma and Info when Info is
 * null or empty.
 */
namespace OBNELIN.ScanfieldManager.Calibration
{
    public class CalibrationResult
    {
        public CalibrationState State { get; set; }
        public string Info { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Info) ? $"{State}" : $"{State}, {Info}";
        }
    }
}
