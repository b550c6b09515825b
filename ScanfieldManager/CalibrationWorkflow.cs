using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OBNELIN.Marker.Configuration;
using OBNELIN.Marker.Corrections;
using OBNELIN.Marker.Device.ScanController;
using OBNELIN.ScanfieldManager.Calibration;
using OBNELIN.ScanfieldManager.ImageAnalyzer;
using OBNELIN.ScanfieldManager.ImageProvider;

namespace OBNELIN.ScanfieldManager
{
    /// <summary>
    /// The steps the Scanfield Manager's buttons run for one calibration: mark the pattern, acquire the marked plate,
    /// analyze it and apply the result to the scan controllers' correction files. Each step records its rows in the
    /// database that <see cref="DatabaseAccess.Instance"/> has open.
    /// </summary>
    public class CalibrationWorkflow
    {
        private static DatabaseAccess Database => DatabaseAccess.Instance;

        public ICalibration Calibration { get; }
        public WorkspaceSetup WorkspaceSetup { get; }
        public MarkSettings MarkSettings { get; }
        public string CalID { get; private set; }
        public MarkingTicket MarkingTicket { get; private set; }
        /// <summary>The index of the plate of <see cref="MarkingTicket"/> that the next Mark marks; 0 starts a new job.</summary>
        public int NextPlate { get; private set; }
        public AnalysisTicket AnalysisTicket { get; private set; }
        public PassCriteria PassCriteria { get; private set; }
        public Analyzer Analyzer { get; private set; }

        public CalibrationWorkflow(ICalibration calibration, WorkspaceSetup workspaceSetup, MarkSettings markSettings)
        {
            Calibration = calibration;
            WorkspaceSetup = workspaceSetup;
            MarkSettings = markSettings;
        }

        /// <summary>
        /// The calibrations of the calibration assembly that the host's licence manager allows; expert calibrations
        /// only in expert mode.
        /// </summary>
        public static IEnumerable<ICalibration> GetAvailableCalibrations(bool expertMode)
        {
            return Calibrations.GetAvailableCalibrations(typeof(ICalibration).Assembly)
                .Select(n => (ICalibration)Activator.CreateInstance(n))
                .Where(n => Calibrations.MarkerAPI.LicenseManager.IsFeatureEnabled(n.RequiredLicense) && (expertMode || !n.IsExpertCalibration))
                .ToList();
        }

        /// <summary>The workspace a calibration works on; one that operates on a single controller takes the first enabled one.</summary>
        public static WorkspaceSetup CreateWorkspaceSetup(ICalibration calibration, WorkspaceConfiguration workspaceConfiguration)
        {
            var scanControllerName = calibration.OperatesOnSingleScanController
                ? workspaceConfiguration.ScanControllers.FirstOrDefault(n => n.IsEnabled)?.Name
                : null;
            return CalibrationBase.ToWorkspaceSetupWithoutCorrection(workspaceConfiguration, scanControllerName);
        }

        /// <summary>The image providers the database holds, then a new one of each provider type of the image provider assembly.</summary>
        public static IEnumerable<IImageProvider> GetImageProviders()
        {
            return Database.LoadImageProviders().Concat(typeof(WidetekProvider).Assembly.GetTypes()
                .Where(n => typeof(IImageProvider).IsAssignableFrom(n))
                .Select(n => (IImageProvider)Activator.CreateInstance(n))).ToList();
        }

        /// <summary>
        /// Calibrates the image provider's device: scans a calibration grid plate (the grid its QR code names), fits the
        /// device calibration to the plate's crosses with DeviceCalibrator and stores it under the provider's label. A
        /// device with no stored calibration is scanned with a plain one. Returns the crosses' errors before and after.
        /// </summary>
        public static (ErrorResultItem Before, ErrorResultItem After) CalibrateDevice(IImageProvider imageProvider)
        {
            var plainStored = false;
            try
            {
                Database.RetrieveDeviceCalibration(imageProvider.Label);
            }
            catch (ArgumentNullException)
            {
                Database.StoreDeviceCalibration(new DeviceCalibration(), imageProvider.Label);
                plainStored = true;
            }
            try
            {
                var imageContainer = imageProvider.Acquire(new AcquisitionConfig { UseMaximumArea = true });
                var (grid, crosses, before) = MeasureCalibrationGrid(imageContainer);
                // A table entry every two grid pitches (in pixels), so that each cell holds two rows or columns of crosses to
                // fit, across the image and one more for the last cell.
                var spacing = (float)(ImageProcessor.ToPixelPerMicron(imageContainer.Metadata.DpiX) * 2 * grid.Pitch.x);
                var deviceCalibration = new DeviceCalibration((int)(imageContainer.Bitmap.Width / spacing) + 2, (int)(imageContainer.Bitmap.Height / spacing) + 2, spacing, spacing);
                new DeviceCalibrator(deviceCalibration).Calibrate(new[] { crosses.Select(n => (n.ActualImagePosition, n.ExpectedWorkspacePosition)) }, CancellationToken.None);
                Database.StoreDeviceCalibration(deviceCalibration, imageProvider.Label);
                var after = MeasureCalibrationGrid(new ImageContainer(imageContainer.Bitmap, deviceCalibration, imageContainer.Metadata, false)).Errors;
                return (before, after);
            }
            catch when (plainStored)
            {
                // A provider that had no calibration is left with none.
                Database.DeleteDeviceCalibration(imageProvider.Label);
                throw;
            }
        }

        /// <summary>
        /// Finds the grid plate's crosses and their grid positions: the fiducials place the plate, then all crosses refit
        /// the rigid transform. The errors are the crosses' workspace positions less their grid positions.
        /// </summary>
        private static (GridDefinition Grid, List<FeatureResult> Crosses, ErrorResultItem Errors) MeasureCalibrationGrid(ImageContainer imageContainer)
        {
            using (var processor = new ImageProcessor())
            {
                processor.Open(imageContainer);
                var grid = CalGridDefinitions.GetCalGridDefinition(processor.FindQRCode().Text);
                processor.RemoveQRCode();
                var fiducials = processor.FindFiducials(grid.FiducialDiameter, grid.CrossWidth).ToArray();
                processor.MapExpectedPositions(fiducials, grid.FiducialPositions, false);
                processor.UpdateRigidTransformation(fiducials, grid.Pitch.x, true);
                var crosses = processor.FindCrosses(grid.CrossLength, grid.CrossWidth).ToList();
                processor.ConvertToWorkspace(crosses);
                crosses = FeatureMapper.MapAndAssignExpectedWorkspacePositions(crosses, grid).AssignedFeatures;
                processor.ResetTransform();
                processor.UpdateRigidTransformation(crosses, grid.Pitch.x);
                processor.ConvertToWorkspace(crosses);
                var errors = crosses.Select(n =>
                {
                    var (column, row) = FeatureMapper.MapToColumnRow(n.ExpectedWorkspacePosition, grid.Feature0, grid.Pitch);
                    return new LocationValue2D { Column = column, Row = row, Value = n.ActualWorkspacePosition - n.ExpectedWorkspacePosition };
                }).ToList();
                return (grid, crosses, new ErrorResultItem { Grid = grid, LocationValues2D = errors, ActualMeasurementCount = errors.Count, ExpectedMeasurementCount = grid.Columns * grid.Rows });
            }
        }

        /// <summary>
        /// Has the host mark the QR code, fiducials and pattern of the next plate on the workspace's scan controllers:
        /// one plate a Mark, as a job's plates need not fit on the bed together. The first plate starts a new job; the
        /// last one leaves the job marked. A marking that fails leaves the job aborted, and the next Mark starts anew.
        /// </summary>
        public async Task MarkAsync()
        {
            if (NextPlate == 0)
                StartJob();
            var calibrationJob = MarkingTicket.Jobs[NextPlate];
            try
            {
                foreach (var jobTicket in new[] { calibrationJob.QRTicket, calibrationJob.FiducialsTicket, calibrationJob.PatternTicket })
                    await Calibrations.MarkerAPI.JobManager.RunAsync(jobTicket.JobDefinition);
            }
            catch
            {
                NextPlate = 0;
                Database.SetJobStatus(CalID, JobStatus.Aborted);
                throw;
            }
            NextPlate = (NextPlate + 1) % MarkingTicket.Jobs.Count;
            if (NextPlate == 0)
                Database.SetJobStatus(CalID, JobStatus.Marked);
        }

        /// <summary>Designs the pattern and records the job, its plates, the correction files marked with and the Mark workflow.</summary>
        private void StartJob()
        {
            MarkingTicket = Calibration.PreparePattern(WorkspaceSetup, MarkSettings);
            CalID = Guid.NewGuid().ToString();
            AnalysisTicket = null;
            var date = DateTime.Now;
            Database.InsertJob(new Job
            {
                CalID = CalID,
                User = Environment.UserName,
                CreationDate = date,
                CalibrationType = Calibration.Name,
                WorkspaceSetup = WorkspaceSetup,
                Parameters = Calibration.GetConfig(),
                Status = JobStatus.Marking,
            });
            // The QR code carries the QR ticket's plate ID, so that is the ID an acquired plate is found by.
            foreach (var calibrationJob in MarkingTicket.Jobs)
                Database.InsertPlate(new Plate { PlateID = calibrationJob.QRTicket.PlateID, CalID = CalID, DesignParameters = calibrationJob.QRTicket.CalibrationPlate, MarkSettings = MarkSettings });
            Database.InsertWorkflow(CalID, Workflow.Mark, date);
            var workflowID = Database.GetWorkflowID(CalID, Workflow.Mark);
            foreach (var scanController in WorkspaceSetup.ScanControllers)
            {
                var path = CorrectionFile(scanController.Name);
                Database.InsertCorrectionFile(path);
                Database.UpdateCalibrationHistory(workflowID, scanController.Name, new Correction(path).GetHash());
            }
        }

        /// <summary>
        /// Scans a marked plate (the scanner's maximum area, or one the size of the workspace) and finds it by its QR
        /// code. The plate joins the analysis ticket of its job; a plate of another job starts a new ticket.
        /// </summary>
        public void Acquire(IImageProvider imageProvider)
        {
            var imageContainer = imageProvider.Acquire(new AcquisitionConfig { UseMaximumArea = true, SizeX = WorkspaceSetup.Size.x, SizeY = WorkspaceSetup.Size.y });
            string plateID;
            using (var processor = new ImageProcessor())
            {
                processor.Open(imageContainer);
                plateID = processor.FindQRCode().Text;
            }
            var plate = Database.LoadPlate(plateID);
            if (AnalysisTicket == null || plate.CalID != CalID)
            {
                CalID = plate.CalID;
                AnalysisTicket = new AnalysisTicket { WorkspaceSetup = Database.LoadJob(CalID).WorkspaceSetup };
            }
            AnalysisTicket.AnalysisItems.Add(new AnalysisItem { Plate = plate, ImageContainer = imageContainer });
        }

        /// <summary>
        /// Analyzes the acquired plates against the database's pass criteria and records the Measure workflow with its
        /// outcome. The window then shows the result through the calibration's UpdateResultControl (WPF).
        /// </summary>
        public void Analyze()
        {
            PassCriteria = Database.LoadPassCriteria();
            try
            {
                Analyzer = Calibration.Analyze(AnalysisTicket, PassCriteria);
            }
            catch (Exception e)
            {
                Database.InsertWorkflow(CalID, Workflow.Measure, DateTime.Now, e.Message, false);
                throw;
            }
            Database.InsertWorkflow(CalID, Workflow.Measure, DateTime.Now, Analyzer.CalibrationResult.ToString());
        }

        /// <summary>
        /// Rewrites the scan controllers' correction files with the analysis, stores each new file and records an
        /// Apply workflow holding its hash.
        /// </summary>
        public void Apply()
        {
            Calibration.ApplyResults(AnalysisTicket, Analyzer);
            foreach (var scanController in AnalysisTicket.WorkspaceSetup.ScanControllers)
            {
                var path = CorrectionFile(scanController.Name);
                Database.InsertCorrectionFile(path, Calibration.GetType().Assembly.Location);
                var hash = new Correction(path).GetHash();
                Database.InsertWorkflow(CalID, Workflow.Apply, DateTime.Now, hash);
                Database.UpdateCalibrationHistory(Database.GetWorkflowID(CalID, Workflow.Apply), scanController.Name, hash);
            }
        }

        /// <summary>The correction file of the controller's first scan head, the one ApplyResults rewrites.</summary>
        private static string CorrectionFile(string scanControllerName)
        {
            var scanController = (BaseScanController)Calibrations.MarkerAPI.DeviceManager.GetDevice(typeof(BaseScanController), scanControllerName);
            return scanController.ScanHeads.First().CorrectionFile;
        }
    }
}
