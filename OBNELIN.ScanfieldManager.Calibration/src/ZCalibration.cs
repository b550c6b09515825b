/*
 * Adds a Z calibration to the calibration framework. PreparePattern lays out a plate with
 * ZCalibrationDesigner, and BuildJob turns it into one marking job: a QR code, fiducials, crosses
 * at the fiducial positions of each included group, and a 3D SFC pattern set up from the scan head
 * orientation, pen 5 and the scan controller offset. Analyze runs ZCalibrationAnalyzer over the
 * captured images. UpdateResultControl then reloads the plate and job from the database, converts
 * the single error table into focus positions on a grid, and hands everything to ResultViewModel.
 */
using GlmSharp;
using MahApps.Metro.IconPacks;
using OBNELIN.Marker.Device.ScanController;
using OBNELIN.Shared;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class ZCalibration : CalibrationBase
    {
        private UserControl _setupControl;
        private UserControl _resultControl;

        public override string Name => "Z Calibration";

        public override string ShortDescription => "Calibrates Z of a single field";

        public override string DetailedDescription => null;

        public override bool OperatesOnSingleScanController => true;

        public override LicenseFeature RequiredLicense => LicenseFeature.Correction;
        public override bool IsStoredInDatabase => true;
        public override bool IsExpertCalibration => false;

        public ZCalibrationSettings ZSettings { get; private set; } = new ZCalibrationSettings();

        public override SettingsBase Settings
        {
            get => ZSettings;
            // The `as` cast leaves ZSettings null when the assigned value is not a
            // ZCalibrationSettings.
            set => ZSettings = value as ZCalibrationSettings;
        }

        public override Control Icon => new PackIconMaterial()
        {
            Kind = PackIconMaterialKind.ArrowExpandVertical,
            Width = 30,
            Height = 30,
            VerticalAlignment = VerticalAlignment.Center
        };

        public override UserControl SetupControl
        {
            get
            {
                // The control is created on first access, and its DataContext stays bound to the
                // ZSettings instance that exists at that moment.
                if (_setupControl is null)
                    _setupControl = new ZCalibrationSetupControl()
                    {
                        DataContext = ZSettings
                    };
                return _setupControl;
            }
        }

        public override UserControl ResultControl
        {
            get
            {
                if (_resultControl is null)
                    _resultControl = new ZCalibrationResultControl
                    {
                        DataContext = ResultViewModel
                    };
                return _resultControl;
            }
        }

        public override IErrorResult ResultViewModel { get; } = new ZCalibrationResultViewModel();

        /// <summary>
        /// Builds one calibration job for the designed plate. It requires a workspace with exactly
        /// one scan controller, because ScanController calls Single, and a device with exactly one
        /// non-null scan head.
        /// </summary>
        private MarkingTicket.CalibrationJob BuildJob(CalibrationPlate plate, WorkspaceSetup workspaceSetup, MarkSettings markSettings)
        {
            var jobBuilder = new JobBuilder(Name, workspaceSetup, markSettings)
            {
                ScanControllerName = workspaceSetup.ScanController.Name
            };

            // The job has to exist before the QR code is added, because the code encodes the plate
            // ID taken from job.QRTicket.
            var job = MarkingTicket.CreateCalibrationJob(plate, jobBuilder);
            jobBuilder.AddQrCode(plate.QrCodePosition, plate.QrCodeSize, job.QRTicket.PlateID);
            jobBuilder.AddFiducials(plate.FiducialPositions, plate.FiducialDiameter);

            var includedGroups = ZCalibrationDesigner.GetIncludedGroups(plate);
            var groupFiducialMap = ZCalibrationDesigner.GetGroupFiducialPositions(plate);

            // Each included group is mapped to its grid index, and all of that group's fiducial
            // positions are flattened into one list. OrderBidirectionally sets the order before
            // the crosses are added.
            var crossPositions = includedGroups
                .SelectMany(n => groupFiducialMap[plate.ToGridIndex(n.x, n.y)])
                .OrderBidirectionally()
                .ToList();
            jobBuilder.AddCrossesZCalibration(crossPositions, ZSettings.CrossLength, ZSettings.CrossWidth);

            // The device is looked up by the same controller name the job builder uses. The `as`
            // cast gives null when the device is not a BaseScanController.
            var scanController = Calibrations.MarkerAPI.DeviceManager.GetDevice(typeof(BaseScanController), jobBuilder.ScanControllerName) as BaseScanController;

            // Single throws when no setup, or more than one, matches the name. The same holds for
            // the non-null scan heads on the next line.
            var scanControllerSetup = workspaceSetup.ScanControllers.Where(n => n.Name == jobBuilder.ScanControllerName).Single();
            var scanHead = scanController.ScanHeads.Where(n => n is not null).Single();

            double scanHeadRotation;
            // Maps the head orientation to a rotation in radians. For example, XPlus_YMinus gives
            // 270.0 / 360 * 2π = 0.75 * 2π ≈ 4.712. Any other orientation throws.
            switch (scanHead.Orientation)
            {
                case global::OBNELIN.Marker.Device.ScanHead.Orientation.XPlus_YPlus:
                    scanHeadRotation = 0;
                    break;

                case global::OBNELIN.Marker.Device.ScanHead.Orientation.XPlus_YMinus:
                    scanHeadRotation = 270.0 / 360 * 2 * System.Math.PI;
                    break;

                case global::OBNELIN.Marker.Device.ScanHead.Orientation.XMinus_YMinus:
                    scanHeadRotation = 180.0 / 360 * 2 * System.Math.PI;
                    break;

                case global::OBNELIN.Marker.Device.ScanHead.Orientation.XMinus_YPlus:
                    scanHeadRotation = 90.0 / 360 * 2 * System.Math.PI;
                    break;

                default:
                    throw new System.InvalidOperationException("The scanhead orientation provided is not recognized.");
            }

            var correctionFile = scanHead.CorrectionFile;

            // Pen 5 is read here and is also the pattern's PenNumber, so both numbers must change
            // together. The extension distance is mark speed times skywriting extension time, so a
            // speed of 1000 and a time of 0.002 give 2.
            var markerPen = jobBuilder.PatternJobDefinition.PenSet[5];
            double extensionDistance = (double)(markerPen.MarkSpeed * markerPen.SkyWritingExtensionTime);

            // GridPoints packs plate columns, plate rows and the configured line count into one
            // ivec3.
            var sfcPattern = new OBNELIN.ScanfieldManager.JobElementsPlugin.MarkableSfcPattern3D
            {
                PluginMetadata =
                {
                    ShortLabel = "SFC Pattern 3D",
                    Description = "Calibration pattern for three-dimensional calibration",
                },
                GridPoints = new ivec3(plate.Columns, plate.Rows, ZSettings.LineCount),
                IncludedGroups = includedGroups,
                Feature0 = plate.Feature0,
                Pitch = plate.Pitch,
                LineLength = ZSettings.LineLength,
                LineSpacing = ZSettings.LineSpacing,
                CorrectionFile = correctionFile,
                DeltaZ = ZCalibrationDesigner.GetMarkingDeltaZInBits(plate),
                PenNumber = 5,
                ExtensionDistance = extensionDistance,
                ZPosition = markSettings.PositionZ,
                ScanHeadOffset = scanControllerSetup.Offset.xy,
                ScanHeadRotation = scanHeadRotation
            };
            // The scan controller is registered and Initialize is called before the element is
            // added, and SkippedLines is read only after that.
            sfcPattern.AllowedScanControllers.Add(scanController);
            sfcPattern.Initialize();

            jobBuilder.PatternJobDefinition.AddJobElement(sfcPattern);

            if (sfcPattern.SkippedLines.Any())
            {
                Calibrations.MarkerAPI.Logger.Warn("The following lines have not been marked (group column, group row, line idx):");
                // Each tuple is logged in the order given by the header line: group column, group
                // row, line index.
                foreach (var (id, @if, @in) in sfcPattern.SkippedLines)
                    Calibrations.MarkerAPI.Logger.Warn($"{id}, {@if}, {@in}");
            }

            return job;
        }

        /// <summary>
        /// Designs a fresh plate from the workspace, settings and mark settings, then wraps the
        /// single built job in a new ticket.
        /// </summary>
        public override MarkingTicket PreparePattern(WorkspaceSetup workspaceSetup, MarkSettings markSettings)
        {
            var designer = new ZCalibrationDesigner(workspaceSetup, ZSettings, markSettings);
            CalibrationPlate plate = new CalibrationPlate();
            designer.Design(plate);

            var job = BuildJob(plate, workspaceSetup, markSettings);

            var ticket = new MarkingTicket();
            ticket.Jobs.Add(job);

            return ticket;
        }

        /// <summary>
        /// Passes the base Settings value to the analyzer, runs it on the item's images against the
        /// pass criteria, and returns it so UpdateResultControl can read its statistics.
        /// </summary>
        public override Analyzer Analyze(AnalysisTicket analysisTicket, PassCriteria passCriteria)
        {
            AnalysisItem analysisItem = analysisTicket.AnalysisItem;
            var analyzer = new ZCalibrationAnalyzer(analysisTicket.WorkspaceSetup, Settings, analysisItem.Plate);
            analyzer.Analyze(analysisItem.ImageContainer, passCriteria);
            return analyzer;
        }

        public override void UpdateResultControl(AnalysisTicket analysisTicket, PassCriteria passCriteria, Analyzer analyzer)
        {
            // The analyzer is expected to be the ZCalibrationAnalyzer returned by Analyze.
            var zCalibrationAnalyzer = analyzer as ZCalibrationAnalyzer;

            // The plate is reloaded by ID to get its design parameters and creation date. The job
            // is loaded through the plate's CalID to get its status.
            var plate = DatabaseAccess.Instance.LoadPlate(analysisTicket.AnalysisItem.Plate.PlateID);
            var job = DatabaseAccess.Instance.LoadJob(plate.CalID);

            // Get measurements
            var errorTable = zCalibrationAnalyzer.ErrorTables.Single();
            // Dimensions 3 and 4 of the five-dimensional table are iterated as rows and columns.
            // Only entries at [2, 0, 0, row, column] are read.
            int maxRow = errorTable.Table.GetLength(3);
            int maxColumn = errorTable.Table.GetLength(4);
            var locationValues = new System.Collections.Generic.List<LocationValue1D>();
            for (int row = 0; row < maxRow; row++)
            {
                for (int column = 0; column < maxColumn; column++)
                {
                    bool hasValue = errorTable.Table[2, 0, 0, row, column].HasValue;
                    // Cells with no measurement are skipped, so locationValues can hold fewer
                    // entries than rows × columns.
                    if (!hasValue)
                        continue;
                    var locationValue = new LocationValue1D()
                    {
                        Row = row,
                        Column = column,
                        Value = zCalibrationAnalyzer.ConvertToFocusPosition(errorTable.Table[2, 0, 0, row, column].Value)
                    };
                    locationValues.Add(locationValue);
                }
            }

            // Points per axis are the workspace span divided by the pitch, rounded, plus one. For
            // example, corners (-50, -50) and (50, 50) with pitch 10 give 100 / 10 + 1 = 11
            // columns and 11 rows.
            var columnRow = (ivec2)dvec2.Round((errorTable.WorkspaceRightTop - errorTable.WorkspaceLeftBottom) / errorTable.WorkspacePitch) + 1;
            var grid = new global::OBNELIN.ScanfieldManager.ImageAnalyzer.GridDefinition
            {
                Columns = columnRow.x,
                Rows = columnRow.y,
                Feature0 = errorTable.WorkspaceLeftBottom,
                Pitch = errorTable.WorkspacePitch
            };

            // Yields one expected position per included group, each with count 1. Select is lazy,
            // so it is evaluated only when the view model enumerates it.
            var expectedPositionCounts = ZCalibrationDesigner.GetIncludedGroups(plate.DesignParameters).Select(n =>
                new PositionCount()
                {
                    Position = plate.DesignParameters.ToPosition(plate.DesignParameters.ToGridIndex(n.x, n.y)),
                    Count = 1                
                });

            // The expected measurement count is the number of included groups. It is compared with
            // the number of entries in the analyzer's focus position statistics.
            ResultViewModel.SetData(new ErrorResultItem()
            {
                ErrorTable = errorTable,
                CalibrationType = Name,
                ScanController = analysisTicket.WorkspaceSetup.ScanController.Name,
                MarkedOn = plate.CreationDate.ToString(),
                ExpectedMeasurementCount = ZCalibrationDesigner.GetIncludedGroups(plate.DesignParameters).Count(),
                ActualMeasurementCount = zCalibrationAnalyzer.FocusPositionStatistics.Count,
                CalibrationResult = analyzer.CalibrationResult,
                JobStatus = job.Status,

                Grid = grid,
                ConvertToFocusPosition = zCalibrationAnalyzer.ConvertToFocusPosition,
                LocationValues1D = locationValues,
                ExpectedPositionCounts = expectedPositionCounts,
                MeasuredMarkWidth = zCalibrationAnalyzer.MarkWidthStatistics.Average,
                PassCriteria = passCriteria
            });
        }
    }
}
