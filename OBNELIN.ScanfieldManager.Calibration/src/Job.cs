/*
 * Holds one calibration job's creator, ID, type, date, workspace setup, parameter text and status,
 * which starts as None.
 */
using System;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class Job
    {
        public string User { get; set; }
        public string CalID { get; set; }
        public DateTime CreationDate { get; set; }
        public string CalibrationType { get; set; }
        public WorkspaceSetup WorkspaceSetup { get; set; }
        public string Parameters { get; set; }
        public JobStatus Status { get; set; } = JobStatus.None;

        public override string ToString()
        {
            // WorkspaceSetup is dereferenced, so it must be set before ToString is called.
            return $"Type: {CalibrationType}, Date: {CreationDate}, User: {User}, Workspace setup: {WorkspaceSetup.Name}";
        }
    }
}
