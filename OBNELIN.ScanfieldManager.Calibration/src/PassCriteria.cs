/*
 * Default pass/fail thresholds that the result views compare against the calibration statistics,
 * grouped by calibration type; all values can be changed.
 */
namespace OBNELIN.ScanfieldManager.Calibration
{
    public class PassCriteria
    {
        public double MaximumErrorInRayleighs { get; set; } = 0.5;
        public double AverageErrorInRayleighs { get; set; } = 0.25;
        public double MaximumErrorSingleFieldXY { get; set; } = 50;
        public double AverageErrorSingleFieldXY { get; set; } = 25;
        public double MaximumErrorMultiFieldXY { get; set; } = 50;
        public double AverageErrorMultiFieldXY { get; set; } = 25;
        public double MaximumOffsetMultiFieldXY { get; set; } = 25;
        /// <summary>
        /// Compared in radians; the result view multiplies it by 1e6, so this default shows as 40
        /// μrad.
        /// </summary>
        public double MaximumRotationMultiFieldXY { get; set; } = 3.9999999999999996e-05;
        public double MaximumErrorLargeFieldXY { get; set; } = 50;
        public double AverageErrorLargeFieldXY { get; set; } = 25;
    }
}
