/*
 * Drives the RTC plug-in through one shared MarkerAPI host. Each test instance looks the
 * SLRTCScanController type up in the plug-in map, adds a new device of it, and logs the emulated
 * board's commands to a temporary file. Logging is switched on in the constructor, before any
 * connect, so connect and initialise commands are logged too. ConnectBoard returns the log length,
 * so that Skip(skip) leaves only the commands of the step under test, which the tests then compare
 * line by line. Positions given in µm appear in the log in mm.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GlmSharp;
using OBNELIN.Marker;
using OBNELIN.Marker.Device.IOController;
using OBNELIN.Marker.Device.ScanController;
using OBNELIN.Marker.RtcPlugin;
using OBNELIN.Marker.VectorGraphicElement.MetafileCommand;
using OBNELIN.MarkerPlugin.JobElements;
using Xunit;

namespace ScanfieldSuite.Tests
{
    /// <summary>
    /// The RTC plug-in as the host joins it: found by the plug-in manager, created by the device manager, driving the
    /// emulated board, whose log holds every command it was given.
    /// </summary>
    public class RtcPluginTests : IDisposable
    {
        /// <summary>One host for all tests, as one program has one.</summary>
        private static readonly MarkerAPI _marker = new MarkerAPI();
        /// <summary>
        /// Counts the devices added to the shared host, so each test's device gets a new name:
        /// RTC1, RTC2 and so on.
        /// </summary>
        private static int _devices;
        private readonly SLRTCScanController _scanController;

        public RtcPluginTests()
        {
            // Single needs exactly one scan-controller plug-in type with this name and throws if
            // the map has none or several.
            var type = _marker.PluginManager.GetPluginMap()[typeof(BaseScanController)].Keys.Single(n => n.Name == nameof(SLRTCScanController));
            _scanController = (SLRTCScanController) _marker.DeviceManager.AddDevice($"RTC{++_devices}", type);
            // GetTempFileName also creates the empty file, so BoardLog can read it before any
            // command has been logged.
            _scanController.LogPath = Path.GetTempFileName();
            _scanController.EnableLogging = true;
        }

        public void Dispose()
        {
            _scanController.EnableLogging = false;
            File.Delete(_scanController.LogPath);
        }

        private string[] BoardLog() => File.ReadAllLines(_scanController.LogPath);

        /// <summary>Connects the card list's "Emulator" entry; returns the log's line count, so a test reads only what follows.</summary>
        private int ConnectBoard()
        {
            _scanController.SelectedCard = new RTCConfig(); // the "Emulator" entry of the card list
            _scanController.Connect();
            // Initialize sends the setup commands listed in ConnectInitializeAndDisconnect; they
            // are part of the count returned below, so the tests skip them.
            _scanController.Initialize();
            return BoardLog().Length;
        }

        [Fact]
        public void DiscoveryListsTheEmulatedBoard()
        {
            // As the settings view's Discover button: each board type's provider lists its boards.
            var cards = new[] { RtcType.RTC5, RtcType.RTC6 }
                .SelectMany(n => RtcBoardProvider.Instance.GetBoardProvider(_scanController.Logger, n).getAllControllerBoardInfos())
                .Select(n => new RTCConfig(n)).ToList();

            // Both providers together list exactly one board, the emulated RTC6 with serial number
            // 1; the connect uses this discovered entry, not the "Emulator" one.
            var card = Assert.Single(cards);
            Assert.Equal("RTC6 (SN=1)", card.Label);
            _scanController.SelectedCard = card;
            _scanController.Connect();
            Assert.True(_scanController.IsConnected);
        }

        [Fact]
        public void ConnectInitializeAndDisconnect()
        {
            var correctionFile = Path.GetTempFileName();
            _scanController.AssignScanHead(new OBNELIN.Marker.Device.ScanHead.BaseScanHead { CorrectionFile = correctionFile });
            ConnectBoard();
            // The correction file only has to exist while Initialize loads it ("loadCorrectionFile
            // 1 2"), so it is removed right after.
            File.Delete(correctionFile);

            Assert.True(_scanController.IsConnected);
            Assert.True(_scanController.IOController.IsConnected);
            // With no process transformation set, the matrix sent is "0 -1 1 0", the quarter turn
            // between host and board axes, and the offset is zero.
            Assert.Equal(new[]
            {
                "setLaserControl 0", "setLaserPinOut 0", "configList 2000 0", "setStartList 1", "loadCorrectionFile 1 2",
                "setMatrix 1 0 -1 1 0 3", "setOffset 1 0 0 3",
            }, BoardLog());
            Assert.Equal("1", _scanController.SerialNumber); // the board's, not the "Emulator" entry's 0

            _scanController.Disconnect();
            Assert.False(_scanController.IsConnected);
            Assert.False(_scanController.IOController.IsConnected);
            Assert.Equal("", _scanController.SerialNumber);
        }

        [Fact]
        public void AbortStopsTheBoard()
        {
            var skip = ConnectBoard();

            _scanController.AbortExecution(false); // the Multi Point Editor's Abort button

            Assert.True(_scanController.AbortRequested);
            // Abort sends a single command and nothing else.
            Assert.Equal(new[] { "stopExecution" }, BoardLog().Skip(skip));
        }

        [Fact]
        public async Task JobStartSendsTheHeadsRotatedFieldTransformation()
        {
            _scanController.AssignScanHead(new OBNELIN.Marker.Device.ScanHead.BaseScanHead());
            var skip = ConnectBoard();
            // A quarter turn and a shift (µm) of the field, set after the controller was initialised.
            _scanController.SetProcessTransformation(new dmat4(0, 1, 0, 0, -1, 0, 0, 0, 0, 0, 1, 0, 5000, -2000, 0, 1));
            var job = _marker.JobManager.CreateNewJob("rotated");
            job.ScanControllers.Add(_scanController);

            // Only the first three lines after the skip are checked: the matrix, then the offset
            // of 5000 and -2000 µm logged as 5 and -2 mm, then the list load.
            await _marker.JobManager.RunAsync(job);

            // The board's axes are a quarter turn from the host's, so the turned field reaches it as the identity.
            Assert.Equal(new[] { "setMatrix 1 1 0 0 1 3", "setOffset 1 5 -2 3", "loadSub 0" }, BoardLog().Skip(skip).Take(3));
        }

        [Fact]
        public void PortMappedOnExtension1IsWrittenToggledAndReadBack()
        {
            var io = _scanController.IOController;
            // Four data bits start at bit 4 of a 16-bit port, so each value is shifted left by 4
            // under the mask 0b11110000, which is 240.
            var port = new PortDefinition { Name = "Clamp", Polarity = Polarity.ActiveHigh, DataSize = 4, StartingBitOffset = 4, PortSize = 16 };
            io.Ports.Add(port);
            io.PortMaps.Add(new PortMapItem { LogicalPort = port, PhysicalPort = IOPort.OutExtension1 });
            var skip = ConnectBoard();

            io.WritePort(port, 0b1010, 0, 0, null, null);
            io.TogglePort(port, 0b0011, null, null);

            // 0b1010 << 4 is 160 under mask 240. The toggle flips 0b0011 (mask 48), turning 0b1010
            // into 0b1001, which is sent as 16.
            Assert.Equal(new[] { "writeIOPortMask 160 240", "writeIOPortMask 16 48" }, BoardLog().Skip(skip));
            Assert.Equal(0b1001u, io.ReadPort(port)); // the emulated board's extension 1 outputs are looped back to its inputs
            // WaitPort does not time out, because the looped-back inputs already hold 0b1001.
            Assert.False(io.WaitPort(port, 0b1001, 0, null, null).TimedOut);
        }

        [Fact]
        public void ConnectWithoutAvailableCardFails()
        {
            var error = Assert.Throws<ApplicationException>(() => _scanController.Connect());
            Assert.Equal("No RTC card selected", error.Message);

            // A serial number the emulator does not offer is reported by the card's label, and the
            // controller stays disconnected.
            _scanController.SelectedCard = new RTCConfig { SerialNumber = 7 };
            error = Assert.Throws<ApplicationException>(() => _scanController.Connect());
            Assert.Equal("RTC card RTC6 (SN=7) not found", error.Message);
            Assert.False(_scanController.IsConnected);
        }

        [Fact]
        public async Task MarkingAJobWritesItsListInBoardUnits()
        {
            var skip = ConnectBoard();
            var job = _marker.JobManager.CreateNewJob("test");
            job.ScanControllers.Add(_scanController);
            // Pen 1 marks at 500 and pen 2 jumps at 3000; these are the only two speed commands in
            // the expected list.
            job.PenSet[1].MarkSpeed = 500;
            job.PenSet[2].JumpSpeed = 3000;
            var graphic = new MarkableVectorGraphic { PenNumber = 1 };
            var layer = graphic.VectorGraphicEngine.AddLayer();
            // The path runs 10000 µm along x, then to (10000, 2500) while rising 1000 in z; the
            // log shows 10, 2.5 and 1.
            var polyline = layer.AddPath(new dvec3(0, 0, 0));
            polyline.LineTo(new dvec3(10000, 0, 0));
            polyline.LineTo(new dvec3(10000, 2500, 1000));
            // The arc starts at (5000, 0) with pen 2 and turns π/2 about the origin, which is
            // logged as -90 degrees.
            var arc = layer.AddPath(new dvec3(5000, 0, 0));
            arc.SetPen(2);
            arc.ArcTo(Math.PI / 2, new dvec3(0, 0, 0));
            job.AddJobElement(graphic);

            await _marker.JobManager.RunAsync(job);

            // After the subroutine's return, the log shows a main list that calls subroutine 0 and
            // ends, then execution from pointer 0.
            Assert.Equal(new[]
            {
                "loadSub 0",
                "listSetMarkSpeed 500",
                "listJumpAbs3d 0 0 0", "listMarkAbs3d 10 0 0", "listMarkAbs3d 10 2.5 1",
                "listSetJumpSpeed 3000",
                "listJumpAbs3d 5 0 0", "listArcAbs 0 0 -90",
                "listMgmtReturn", "setInputPointer 0", "listMgmtSubCall 0", "listMgmtSetEndOfList",
                "executeAtPointer 0",
            }, BoardLog().Skip(skip));
        }

        [Fact]
        public void PenDelaysAndPulsesArriveInTheirParameters()
        {
            var skip = ConnectBoard();
            var penSet = new OBNELIN.Marker.Common.PenSet();
            var pen1 = penSet[1];
            pen1.JumpDelay = 100;
            pen1.MarkDelay = 50;
            pen1.PolyDelay = 20;
            pen1.LaserOnDelay = 30;
            pen1.LaserOffDelay = 40;
            pen1.LaserFrequency = 20;
            pen1.LmWidth = 5;
            penSet[2].PolyDelay = 10; // alone, it still reaches the board
            penSet[2].LmWidth = 8;    // without a frequency of its own, the previous pen's is kept

            _scanController.ExecuteMetafile(penSet, dmat4.Identity, new BaseMetafileCommand[]
            {
                new SetPenMetafileCommand { PenNumber = 1 }, new SetPenMetafileCommand { PenNumber = 2 },
            });

            // Only the listSet lines are compared. Delays and widths appear divided by 1000 (30 →
            // 0.03, 5 → 0.005), and 2.5e-05 is half of 1/20000, from the frequency of 20. Pen 2
            // adds no laser delays line, only its pulses and scanner delays.
            Assert.Equal(new[]
            {
                "listSetLaserDelays 0.03 0.04", "listSetLaserPulses 2.5e-05 0.005", "listSetScannerDelays 0.1 0.05 0.02",
                "listSetLaserPulses 2.5e-05 0.008", "listSetScannerDelays 0 0 0.01",
            }, BoardLog().Skip(skip).Where(n => n.StartsWith("listSet")));
        }

        [Fact]
        public void EllipseSizeFollowsTheTransformation()
        {
            var skip = ConnectBoard();
            var ellipse = new EllipseToMetafileCommand
            {
                SegmentEndPointPair = Tuple.Create(new dvec3(3000, 0, 0), new dvec3(3000, 0, 0)),
                CenterPoint = new dvec3(0, 0, 0), AxesRatio = 0.5, SweepAngle = 2 * Math.PI, OrientationAngle = Math.PI / 2,
            };

            // The 3000 radius scaled by 2 gives 6 mm, and the 0.5 axes ratio gives 3; the π/2
            // orientation appears as 90 and the full sweep as -360 degrees.
            _scanController.ExecuteMetafile(new OBNELIN.Marker.Common.PenSet(), dmat4.Scale(new dvec3(2, 2, 2)), new BaseMetafileCommand[] { ellipse });

            Assert.Contains("listSetEllipse 3 6 90 -360", BoardLog().Skip(skip));
        }

        [Fact]
        public void ArmLaserPinIsSwitchedAroundTheJob()
        {
            // The pin is raised with "setLaserPinOut 2" after enableLaser, held through the
            // execution, and cleared after disableLaser.
            _scanController.IOController.SpecialFunctions.ArmLaser.Pin = ArmLaserPin.Laser_1;
            _scanController.IOController.SpecialFunctions.ArmLaser.Polarity = Polarity.ActiveHigh;
            var skip = ConnectBoard();

            // An empty metafile is enough, since only the pin switching around its execution is
            // checked.
            _scanController.ExecuteMetafile(new OBNELIN.Marker.Common.PenSet(), dmat4.Identity, new BaseMetafileCommand[0]);

            // SkipWhile drops every line before enableLaser, so only the switching around the
            // execution is compared.
            Assert.Equal(new[] { "enableLaser", "setLaserPinOut 2", "executeAtPointer 0", "disableLaser", "setLaserPinOut 0" },
                BoardLog().Skip(skip).SkipWhile(n => n != "enableLaser"));
        }
    }
}
