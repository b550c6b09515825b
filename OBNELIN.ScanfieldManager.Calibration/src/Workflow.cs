/*
 * Workflow steps Mark, Measure and Apply, numbered 0 to 2 in declaration order.
 */
namespace OBNELIN.ScanfieldManager.Calibration
{
    public enum Workflow
    {
        Mark,
        Measure,
        Apply
    }
}
