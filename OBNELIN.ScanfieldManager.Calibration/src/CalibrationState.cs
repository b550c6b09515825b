/*
 * Enumeration of the states a calibration or its check can be in.
 */
namespace OBNELIN.ScanfieldManager.Calibration
{
    public enum CalibrationState
    {
        Unknown,
        WithinLimits,
        OptimizationAdvised,
        OutsideLimits,
        Fail,
        Calibrated_Passed,
        Calibrated_Failed
    }
}
