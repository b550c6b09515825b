/*
 * Status of a marking job: none, marking, marked or aborted.
 */
namespace OBNELIN.ScanfieldManager.Calibration
{
    public enum JobStatus
    {
        None,
        Marking,
        Marked,
        Aborted
    }
}
