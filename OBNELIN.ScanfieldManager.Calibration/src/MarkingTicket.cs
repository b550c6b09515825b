/*
 * Groups calibration jobs for marking. Each job bundles three job tickets for the same plate: QR
 * code, fiducials and pattern. Each ticket takes the matching job definition from a JobBuilder. A
 * job reports the distinct scan controllers used across its three definitions, and the ticket
 * summarizes itself by its job count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.RightsManagement;
using System.Windows.Controls.Primitives;
using OBNELIN.Marker.Device.ScanController;
using OBNELIN.Marker.VectorGraphicElement;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class MarkingTicket
    {
        /// <summary> Calibration jobs contained in this marking ticket. </summary>
        internal IList<CalibrationJob> Jobs { get; private set; } = new List<CalibrationJob>();

        /// <summary>
        /// Each ticket gets its own new Guid, so the three PlateIDs of one plate differ. The
        /// created job is returned but not added to Jobs.
        /// </summary>
        internal static CalibrationJob CreateCalibrationJob(CalibrationPlate plate, JobBuilder jobBuilder)
        {
            return new CalibrationJob()
            {
                QRTicket = new JobTicket() { PlateID = Guid.NewGuid().ToString(), CalibrationPlate = plate, JobDefinition = jobBuilder.QRJobDefinition },
                FiducialsTicket = new JobTicket() {PlateID = Guid.NewGuid().ToString(),  CalibrationPlate = plate, JobDefinition = jobBuilder.FiducialsJobDefinition },
                PatternTicket = new JobTicket() { PlateID = Guid.NewGuid().ToString(), CalibrationPlate = plate, JobDefinition = jobBuilder.PatternJobDefinition },
                };
        }
        public class CalibrationJob
        {
            public JobTicket QRTicket { get; set; }
            public JobTicket FiducialsTicket { get; set; }
            public JobTicket PatternTicket { get; set; }

            /// <summary>
            /// Recomputed on every access by joining the three definitions' controller lists and
            /// removing duplicates with default equality. All three tickets and their definitions
            /// must be set, or access throws.
            /// </summary>
            public IList<BaseScanController> ScanControllers => QRTicket.JobDefinition.ScanControllers.Concat(FiducialsTicket.JobDefinition.ScanControllers).Concat(PatternTicket.JobDefinition.ScanControllers).Distinct().ToList();
        }

        /// <summary> Overridden to summarize the job collection. </summary>
        public override string ToString()
        {
            // Counts jobs, not tickets. Three jobs print "3 job ticket(s)", even though they hold
            // nine tickets.
            return string.Format($"{Jobs.Count} job ticket(s)");
        }
    }
}
