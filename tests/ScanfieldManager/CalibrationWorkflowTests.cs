/*
 * Runs the calibration workflow end to end against a calibration chain that holds one scan
 * controller, a database, correction files and a working directory. Each test marks through the
 * workflow, renders or draws a plate image and serves it from a local ScannerServer. A
 * WidetekProvider built without its constructor reads that image back, and the test checks what
 * the chain's database and correction files record. xUnit builds a new instance for each test, so
 * each test gets a fresh chain, which Dispose releases afterwards. The last test checks only the
 * licence filter on the calibration list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using GlmSharp;
using OBNELIN.Marker.Corrections;
using OBNELIN.Marker.Device.ScanController;
using OBNELIN.ScanfieldManager;
using OBNELIN.ScanfieldManager.Calibration;
using OBNELIN.ScanfieldManager.ImageAnalyzer;
using OBNELIN.ScanfieldManager.ImageProvider;
using ScanfieldSuite.Tests.Calibration;
using ScanfieldSuite.Tests.ImageAnalyzer;
using WidetekScanner;
using Xunit;

namespace ScanfieldSuite.Tests.ScanfieldManager
{
    /// <summary>
    /// The Scanfield Manager's workflow, run headless behind the licence check for a Single Field XY calibration: the
    /// host marks on a scan controller device, and the Widetek stand-in scans the plate as the host draws it.
    /// </summary>
    public class CalibrationWorkflowTests : IDisposable
    {
        private readonly CalibrationChain _chain = new CalibrationChain(new dvec3(100e3, 100e3, 0));
        private readonly string _scanControllerName;

        public CalibrationWorkflowTests()
        {
            // The returned name is the key for this controller's correction file, its device
            // instance and its calibration history in the tests below.
            _scanControllerName = _chain.AddScanController(new dvec3(100e3, 100e3, 0), dvec3.Zero);
        }

        public void Dispose() => _chain.Dispose();

        private CalibrationWorkflow CreateWorkflow()
        {
            var calibration = new SingleFieldXYCalibration();
            // The workspace setup is derived from the calibration together with the chain's
            // workspace configuration, and the workflow is given default mark settings.
            return new CalibrationWorkflow(calibration, CalibrationWorkflow.CreateWorkspaceSetup(calibration, _chain.WorkspaceConfiguration), new MarkSettings());
        }

        private static ScannerServer StartScanner(string bed)
        {
            // Binding to port 0 lets the system choose a free loopback port. The listener is
            // stopped right away, so that the scanner server can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var scanner = new ScannerServer(port, bed);
            scanner.Start();
            return scanner;
        }

        private static WidetekProvider CreateProvider(ScannerServer scanner)
        {
            // The provider's constructor builds its WPF setup control, which Mono cannot.
            var provider = (WidetekProvider)FormatterServices.GetUninitializedObject(typeof(WidetekProvider));
            // The label "Scanner" is the device name under which the calibration is later
            // retrieved and stored in the database.
            provider.SetConfig("{\"Label\":\"Scanner\",\"Hostname\":\"127.0.0.1:" + scanner.Port + "\"}");
            return provider;
        }

        [Fact]
        public void ScannerCalibrationFromAGridPlateStoresACalibrationThatLessensTheResidual()
        {
            // A Cal270 grid plate as a scanner with a device error shows it: 0.3 % long along the image's y, waved along x.
            var grid = CalGridDefinitions.CalGrid270;
            // For example, the point (3000, 1000) maps to about (3001.82, 1003), since 2·sin(2) ≈
            // 1.82 and y grows by 0.3 %.
            PointF Distortion(PointF p) => new PointF(p.X + (float)(2 * Math.Sin(p.Y / 500)), 1.003f * p.Y);
            var plate = new PlateImage
            {
                PlateGrid = grid, PlateFiducials = grid.FiducialPositions, Shift = new dvec2(145000, 145000), Distortion = Distortion,
                QrPosition = new dvec2(0, -141000), QrText = "{\"Ver\":\"1\",\"Model\":\"Cal270\",\"SN\":\"0042\"}",
            };
            var bed = Path.Combine(_chain.Directory, "bed.png");
            using (var bitmap = plate.Draw(6900))
                bitmap.Save(bed, ImageFormat.Png);
            // GDI+ under Mono writes no resolution into the PNG.
            using (var png = PngSerializer.Deserialize(bed))
            {
                // The PlateImage resolution is written back into the PNG metadata, so that the
                // served image carries its pixel scale.
                png.Metadata.DpiX = png.Metadata.DpiY = PlateImage.Dpi;
                PngSerializer.Serialize(bed, png);
            }

            (ErrorResultItem Before, ErrorResultItem After) result;
            // The scanner stays up only while CalibrateDevice runs, and the returned pair holds
            // the error before and after calibration.
            using (var scanner = StartScanner(bed))
                result = CalibrationWorkflow.CalibrateDevice(CreateProvider(scanner));

            // The stored calibration undoes the device error between two true pixels far apart along y.
            var stored = _chain.Database.RetrieveDeviceCalibration("Scanner");
            // The two true points are 5000 px apart. Distorted, their y values become 1003 and
            // 6018, which is 5015 apart, so the corrected distance must come back to 5000 ± 1.
            PointF a = stored.Correct(Distortion(new PointF(3000, 1000))), b = stored.Correct(Distortion(new PointF(3000, 6000)));
            Assert.InRange(Math.Sqrt(Math.Pow(b.X - a.X, 2) + Math.Pow(b.Y - a.Y, 2)), 4999, 5001);
            // The residual is the length of the largest error vector over all grid locations.
            double Residual(ErrorResultItem item) => item.LocationValues2D.Max(n => n.Value.Length);
            // One value is measured for every grid node, so no node may be lost by the calibrated
            // analysis.
            Assert.Equal(grid.Columns * grid.Rows, result.After.LocationValues2D.Count);
            // The calibration must cut the worst error to below a fifth of what it was before.
            Assert.True(Residual(result.After) < 0.2 * Residual(result.Before), $"residual {Residual(result.After):F1} µm after, {Residual(result.Before):F1} µm before");
        }

        [Fact]
        public async Task MarkAcquireAnalyzeAndApplyRecordTheRunAndChangeTheCorrection()
        {
            var database = _chain.Database;
            // A default device calibration is stored under the provider's label before the
            // workflow acquires an image.
            database.StoreDeviceCalibration(new DeviceCalibration(), "Scanner");
            var correctionFile = _chain.CorrectionFiles[_scanControllerName];
            // The hash of the correction file is taken before marking, to compare against the file
            // after Apply.
            var markedHash = new Correction(correctionFile).GetHash();
            var workflow = CreateWorkflow();

            await workflow.MarkAsync();
            // The single job marked for this ticket is rendered into an image named "plate", drawn
            // with the workflow's mark width.
            var plate = _chain.Render(CalibrationChain.Jobs(workflow.MarkingTicket).Single(), "plate", workflow.MarkSettings.MarkWidth);
            using (var scanner = StartScanner(plate))
            {
                workflow.Acquire(CreateProvider(scanner));
            }
            // Analyze works on the acquired image, and Apply then writes the result into the
            // controller's correction file, in that order.
            workflow.Analyze();
            workflow.Apply();

            Assert.Equal(JobStatus.Marked, database.LoadJob(workflow.CalID).Status);
            Assert.Equal(database.GetAssociatedPlateIDs(workflow.CalID).Single(), workflow.AnalysisTicket.AnalysisItem.Plate.PlateID);
            foreach (var step in new[] { Workflow.Mark, Workflow.Measure, Workflow.Apply })
                database.GetWorkflowID(workflow.CalID, step);
            var appliedHash = new Correction(correctionFile).GetHash();
            Assert.NotEqual(markedHash, appliedHash);
            // The history lists the hash used for marking and then the applied one, in that order.
            Assert.Equal(new[] { markedHash, appliedHash }, database.GetCalibrationHistory(_scanControllerName).Select(n => n.CorrectionFileHash));
            // The hash recorded for the marking run is the one the file had before Apply changed
            // it.
            Assert.Equal(markedHash, database.GetCorrectionHashUsedForMarking(workflow.CalID, _scanControllerName));
        }

        [Fact]
        public async Task LargeFieldXYMarksOnePlatePerMark()
        {
            var calibration = new LargeFieldXYCalibration();
            // Plates of 60e3 on each side give the 2 × 2 plates counted below.
            calibration.LargeFieldSettings.PlateSizeX = calibration.LargeFieldSettings.PlateSizeY = 60e3;
            var workflow = new CalibrationWorkflow(calibration, CalibrationWorkflow.CreateWorkspaceSetup(calibration, _chain.WorkspaceConfiguration), new MarkSettings());
            // The chain's scan controller type is fetched to read its Runs counter after each
            // Mark.
            var device = (CalibrationChain.ScanController)Calibrations.MarkerAPI.DeviceManager.GetDevice(typeof(BaseScanController), _scanControllerName);
            var marked = new List<(int, JobStatus)>();

            // Mark is repeated until NextPlate comes back to 0, so the loop runs once per plate
            // and records the run count and job status after each pass.
            do
            {
                await workflow.MarkAsync();
                marked.Add((device.Runs, _chain.Database.LoadJob(workflow.CalID).Status));
            } while (workflow.NextPlate != 0);

            // 2 × 2 plates: each Mark hands the device one plate's QR code, fiducials and pattern; the last completes the job.
            Assert.Equal(new[] { (3, JobStatus.Marking), (6, JobStatus.Marking), (9, JobStatus.Marking), (12, JobStatus.Marked) }, marked);
            // Each of the four plates is associated with the calibration run.
            Assert.Equal(4, _chain.Database.GetAssociatedPlateIDs(workflow.CalID).Count());
        }

        [Fact]
        public void TheCalibrationListOffersOnlyWhatTheLicenceManagerAllows()
        {
            // The host stand-in's licence manager enables no feature, so none of the calibrations is offered.
            Assert.NotEmpty(Calibrations.GetAvailableCalibrations(typeof(ICalibration).Assembly));
            Assert.Empty(CalibrationWorkflow.GetAvailableCalibrations(expertMode: true));
        }
    }
}
