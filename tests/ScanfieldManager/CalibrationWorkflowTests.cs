using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using GlmSharp;
using OBNELIN.Marker.Corrections;
using OBNELIN.ScanfieldManager;
using OBNELIN.ScanfieldManager.Calibration;
using OBNELIN.ScanfieldManager.ImageProvider;
using ScanfieldSuite.Tests.Calibration;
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
            _scanControllerName = _chain.AddScanController(new dvec3(100e3, 100e3, 0), dvec3.Zero);
        }

        public void Dispose() => _chain.Dispose();

        private CalibrationWorkflow CreateWorkflow()
        {
            var calibration = new SingleFieldXYCalibration();
            return new CalibrationWorkflow(calibration, CalibrationWorkflow.CreateWorkspaceSetup(calibration, _chain.WorkspaceConfiguration), new MarkSettings());
        }

        private static ScannerServer StartScanner(string bed)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var scanner = new ScannerServer(port, bed);
            scanner.Start();
            return scanner;
        }

        [Fact]
        public async Task MarkAcquireAnalyzeAndApplyRecordTheRunAndChangeTheCorrection()
        {
            var database = _chain.Database;
            database.StoreDeviceCalibration(new DeviceCalibration(), "Scanner");
            var correctionFile = _chain.CorrectionFiles[_scanControllerName];
            var markedHash = new Correction(correctionFile).GetHash();
            var workflow = CreateWorkflow();

            await workflow.MarkAsync();
            var plate = _chain.Render(CalibrationChain.Jobs(workflow.MarkingTicket).Single(), "plate", workflow.MarkSettings.MarkWidth);
            using (var scanner = StartScanner(plate))
            {
                // The provider's constructor builds its WPF setup control, which Mono cannot.
                var provider = (WidetekProvider)FormatterServices.GetUninitializedObject(typeof(WidetekProvider));
                provider.SetConfig("{\"Label\":\"Scanner\",\"Hostname\":\"127.0.0.1:" + scanner.Port + "\"}");
                workflow.Acquire(provider);
            }
            workflow.Analyze();
            workflow.Apply();

            Assert.Equal(JobStatus.Marked, database.LoadJob(workflow.CalID).Status);
            Assert.Equal(database.GetAssociatedPlateIDs(workflow.CalID).Single(), workflow.AnalysisTicket.AnalysisItem.Plate.PlateID);
            foreach (var step in new[] { Workflow.Mark, Workflow.Measure, Workflow.Apply })
                database.GetWorkflowID(workflow.CalID, step);
            var appliedHash = new Correction(correctionFile).GetHash();
            Assert.NotEqual(markedHash, appliedHash);
            Assert.Equal(new[] { markedHash, appliedHash }, database.GetCalibrationHistory(_scanControllerName).Select(n => n.CorrectionFileHash));
            Assert.Equal(markedHash, database.GetCorrectionHashUsedForMarking(workflow.CalID, _scanControllerName));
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
