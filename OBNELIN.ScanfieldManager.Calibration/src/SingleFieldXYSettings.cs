/*
 * A calibration settings type that passes its current version, 2, to the shared settings base.
 */
namespace OBNELIN.ScanfieldManager.Calibration
{
    public class SingleFieldXYSettings : CommonCalibrationSettings
    {
        public SingleFieldXYSettings() : base(CurrentVersion)
        {
        }

        public static readonly int CurrentVersion = 2;
    }
}
