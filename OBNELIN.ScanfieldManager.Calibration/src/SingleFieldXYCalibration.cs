/*
 * Defines the single-field XY calibration: its descriptive metadata, its lazily created setup,
 * design-information and result views, and the steps that design the marking job, run the analysis
 * and fill the result view. PreparePattern designs a cross plate and turns it into a marking
 * ticket with a QR code, fiducials and crosses at the included positions. Analyze hands the marked
 * plate image to SingleFieldXYAnalyzer. UpdateResultControl takes that analyzer's single error
 * table, samples it at the measured layer height and passes it, with the measured errors and
 * counts, to the result view model. SingleFieldSettings is shared by the designer, the setup view
 * and the analyzer.
 */
using GlmSharp;
using MahApps.Metro.IconPacks;
using OBNELIN.ScanfieldManager.ImageAnalyzer;
using OBNELIN.SPICE3.Utils;
using System;
using System.Linq;
using System.Windows.Controls;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// A calibration to determine the distortion and scale errors of a scanfield
    /// as employed by <see cref="ScanController"/>.
    /// </summary>
    /// <seealso cref="OBNELIN.ScanfieldManager.Calibration.CalibrationBase" />
    public class SingleFieldXYCalibration : CalibrationBase
    {
        #region Member

        /// <summary>
        /// Holds the settings used by this calibration (e.g., cross length and width).
        /// </summary>
        public SingleFieldXYSettings SingleFieldSettings { get; private set; } = new SingleFieldXYSettings();

        /// <summary>
        /// The user interface for configuring the <see cref="SingleFieldXYCalibration"/>.
        /// </summary>
        private UserControl _setupControl;

        /// <summary>
        /// The design information view model viewing all relevant design parameters.
        /// </summary>
        private DesignInformationViewModel _designInformationViewModel = new DesignInformationViewModel();

        /// <summary>
        /// The design information UI container that visualizes the contents of <see cref="_designInformationViewModel"/>.
        /// </summary>
        private DesignInformationView _designInformation;

        /// <summary>
        /// The user interface presenting the results of the analysis.
        /// </summary>
        private UserControl _resultControl;

        #endregion Member

        #region Properties

        /// <inheritdoc/>
        public override string Name => "Single Field XY";

        /// <inheritdoc/>
        public override string ShortDescription => "Calibrates X & Y (without Z) of a single field";

        /// <inheritdoc/>
        public override string DetailedDescription => "Crosses will be marked at Z level 0 if 3 axis scanner is employed\nCrosses will be marked at magnification level 1x if a scanner with optical zoom is employed";

        /// <inheritdoc/>
        public override bool OperatesOnSingleScanController => true;

        /// <inheritdoc/>
        public override OBNELIN.Shared.LicenseFeature RequiredLicense => OBNELIN.Shared.LicenseFeature.Recalibration;

        /// <inheritdoc/>
        public override bool IsStoredInDatabase => true;

        /// <inheritdoc/>
        public override bool IsExpertCalibration => false;

        /// <inheritdoc/>
        public override Control Icon => new PackIconModern() { Kind = (PackIconModernKind)763, Width = 30, Height = 30, VerticalAlignment = System.Windows.VerticalAlignment.Center };

        /// <inheritdoc/>
        public override SettingsBase Settings { get => SingleFieldSettings;
            // Assigning settings of another type stores null, because the as cast yields null on a
            // type mismatch.
            set => SingleFieldSettings = value as SingleFieldXYSettings; }

        /// <inheritdoc/>
        public override UserControl SetupControl
        {
            get
            {
              // Created once on first access and bound to the settings object current at that
              // time; a later Settings assignment does not rebind a control that already exists.
              if (_setupControl == null) _setupControl = new SingleFieldXYSetupControl() { DataContext = SingleFieldSettings };
              return _setupControl;
            }
        }

        /// <inheritdoc/>
        public override DesignInformationView DesignInformation
        {
            get
            {
                // Created once and bound to the view model whose entries UpdateDesignInformation
                // rewrites.
                if (_designInformation == null) _designInformation = new DesignInformationView() { DataContext = _designInformationViewModel };
                return _designInformation;
            }
        }

        /// <inheritdoc/>
        public override UserControl ResultControl
        {
            get
            {
                // Bound to ResultViewModel, which UpdateResultControl fills through SetData.
                if (_resultControl == null) _resultControl = new SingleFieldXYResultControl() { DataContext = ResultViewModel };
                return _resultControl;
            }
        }

        /// <inheritdoc/>
        public override IErrorResult ResultViewModel { get; } = new SingleFieldXYResultViewModel();

        #endregion Properties
        #region Constructors
        #endregion Constructors
        #region Methods

        /// <inheritdoc/>
        public override void UpdateDesignInformation(WorkspaceSetup workspaceSetup, MarkSettings markSettings)
        {
            // A fresh designer is built from the current workspace, settings and mark settings on
            // every call, and the entries are cleared first so only the latest pitch is shown.
            SinglefieldXYDesigner designer = new SinglefieldXYDesigner(workspaceSetup, SingleFieldSettings, markSettings);
            _designInformationViewModel.ValueEntries.Clear();
            try
            {
                designer.ComputeDesignInformation();
                // The designer reports pitch in µm and multiplying by 0.001 gives mm, e.g. 2500 µm
                // becomes 2.5, displayed as "2.5" with one decimal; only the x component is shown.
                dvec2 pitch = designer.Pitch; // in µm
                pitch *= 0.001; // to mm
                // The pitch counts as valid when neither component is negative, NaN or positive
                // infinity; zero passes this check.
                bool isValidPitch = !dvec2.LesserThan(pitch, 0).Any && !dvec2.IsNaN(pitch).Any && !dvec2.IsPositiveInfinity(pitch).Any;
                _designInformationViewModel.ValueEntries.Add(new DesignInformationViewModel.ValueEntry() { Label = "Pitch X/Y [mm]", Value = $"{pitch.x:F1}", IsValid = isValidPitch });
            }
            catch
            {
                // Any failure while computing the design replaces the list with a single invalid
                // entry showing NaN.
                _designInformationViewModel.ValueEntries.Clear();
                _designInformationViewModel.ValueEntries.Add(new DesignInformationViewModel.ValueEntry() { Label = "Pitch X/Y [mm]", Value = $"{double.NaN}", IsValid = false });
                return;
            }
        }

        /// <inheritdoc/>
        public override MarkingTicket PreparePattern(WorkspaceSetup workspaceSetup, MarkSettings markSettings)
        {
            SinglefieldXYDesigner designer = new SinglefieldXYDesigner(workspaceSetup, SingleFieldSettings, markSettings);

            // The designer fills a new plate with the grid, QR code and fiducial layout that the
            // job below marks.
            CalibrationPlate plate = new CalibrationPlate();
            designer.Design(plate);

            JobBuilder jobBuilder = new JobBuilder(Name, workspaceSetup, markSettings);

            // The calibration job is created before the marking commands are added because the QR
            // code takes the plate ID from its QR ticket; the braces below only group the builder
            // setup.
            MarkingTicket.CalibrationJob calibrationJob = MarkingTicket.CreateCalibrationJob(plate, jobBuilder);
            {
                jobBuilder.ScanControllerName = workspaceSetup.ScanController.Name;

                jobBuilder.AddQrCode(plate.QrCodePosition, plate.QrCodeSize, calibrationJob.QRTicket.PlateID);
                jobBuilder.AddFiducials(plate.FiducialPositions, plate.FiducialDiameter);

                var positions = SinglefieldXYDesigner.GetIncludedPositions(plate);
                // Crosses go only to the positions the designer includes, with the same length and
                // width the analyzer later searches for.
                jobBuilder.AddCrossesJerkOptimized(positions, SingleFieldSettings.CrossLength, SingleFieldSettings.CrossWidth);
            }

            MarkingTicket ticket = new MarkingTicket();
            ticket.Jobs.Add(calibrationJob);
            return ticket;
        }

        /// <inheritdoc/>
        public override Analyzer Analyze(AnalysisTicket analysisTicket, PassCriteria passCriteria)
        {
            AnalysisItem item = analysisTicket.AnalysisItem;
            // The analyzer gets the same settings object, so detection uses the cross size that
            // was marked; it is returned so UpdateResultControl can read its tables and error map.
            SingleFieldXYAnalyzer analyzer = new SingleFieldXYAnalyzer(analysisTicket.WorkspaceSetup, SingleFieldSettings, item.Plate);
            analyzer.Analyze(item.ImageContainer, passCriteria);
            return analyzer;
        }

        /// <inheritdoc/>
        public override void UpdateResultControl(AnalysisTicket analysisTicket, PassCriteria passCriteria, Analyzer analyzer)
        {
            // The plate design comes from the analysis ticket; the plate record, which supplies
            // the creation date and layer height, and its job, which supplies the status, are
            // loaded again from the database.
            CalibrationPlate plateTemplate = analysisTicket.AnalysisItem.Plate.DesignParameters;
            Plate modifiedPlate = DatabaseAccess.Instance.LoadPlate(analysisTicket.AnalysisItem.Plate.PlateID);
            Job modifiedJob = DatabaseAccess.Instance.LoadJob(modifiedPlate.CalID);
            // The analyzer must be a SingleFieldXYAnalyzer holding exactly one error table, as its
            // CalculateErrorTables produces.
            SingleFieldXYAnalyzer xyAnalyzer = analyzer as SingleFieldXYAnalyzer;

            ErrorTable errorTable = xyAnalyzer.ErrorTables.Single();
            // As indexed below, the table is [component (0 = x, 1 = y), 0, layer, row, column];
            // layerCount bounds the row loop and rowCount the column loop.
            int layerCount = errorTable.Table.GetLength(3);
            int rowCount = errorTable.Table.GetLength(4);

            int numberOfLayers = SinglefieldXYDesigner.GetNumberOfLayers(plateTemplate); // number of layers or zero if invalid
            dvec3 rightTop = analysisTicket.WorkspaceSetup.ScanController.FieldSize;
            // Maps the measured layer height to a fractional layer index, with heights from minus
            // to plus half the field depth spanning 0 to numberOfLayers - 1; e.g. 5 layers and a
            // height of 0 give (0.5 + 0) * 4 = 2, the middle layer, and a height of 0.1 times the
            // depth gives 2.4; one layer or none gives 0.
            double sliceRealIndex = numberOfLayers > 1
                ? (0.5 + SinglefieldXYDesigner.GetHeightMeasuredLayer(modifiedPlate.DesignParameters) / rightTop.z) * (numberOfLayers - 1)
                : 0; // index of the sliced layer

            // With 2.4, the whole index is 2 and the factor is 0.4, so the values blend 60 % of
            // layer 2 with 40 % of layer 3.
            int sliceWholeIndex = (int)Math.Floor(sliceRealIndex); // index of the layer denoting layer('i')
            double einterpolate = sliceRealIndex - sliceWholeIndex; // interpolation factor

            // calculate overall error table
            var locationErrorList = new System.Collections.Generic.List<LocationValue2D>();
            for (int row = 0; row < layerCount; ++row)
            {
                for (int column = 0; column < rowCount; ++column)
                {
                    // Cells without both an x and a y value in layer 0 are left out of the list.
                    if (!errorTable.Table[0, 0, 0, row, column].HasValue || !errorTable.Table[1, 0, 0, row, column].HasValue) continue; // we only need x & y errors
                    dvec2 position = plateTemplate.ToPosition(column, row);
                    double errorHor, errorVert;

                    // At or beyond the last layer index there is no layer above to blend with, so
                    // that layer's value is used directly.
                    if (sliceRealIndex >= errorTable.Table.GetLength(2) - 1)
                    {
                        errorHor = errorTable.Table[0, 0, sliceWholeIndex, row, column].Value;
                        errorVert = errorTable.Table[1, 0, sliceWholeIndex, row, column].Value;
                    }
                    else
                    {
                        errorHor = (1 - einterpolate) * errorTable.Table[0, 0, sliceWholeIndex, row, column].Value + einterpolate * errorTable.Table[0, 0, sliceWholeIndex + 1, row, column].Value;
                        errorVert = (1 - einterpolate) * errorTable.Table[1, 0, sliceWholeIndex, row, column].Value + einterpolate * errorTable.Table[1, 0, sliceWholeIndex + 1, row, column].Value;
                    }

                    LocationValue2D item = new LocationValue2D() { Row = row, Column = column, Value = new dvec2(errorHor, errorVert) };
                    locationErrorList.Add(item);
                }
            }

            // create plate data for drawing
            ivec2 size = (ivec2)dvec2.Round((errorTable.WorkspaceRightTop - errorTable.WorkspaceLeftBottom) / errorTable.WorkspacePitch) + 1;
            // The drawing grid follows the error table, with nodes from left-bottom to right-top
            // at its pitch; e.g. 0 to 100 at pitch 10 gives round(10) + 1 = 11 columns.
            GridDefinition grid = new GridDefinition()
            {
                Columns = size.x,
                Rows = size.y,
                Feature0 = errorTable.WorkspaceLeftBottom,
                Pitch = errorTable.WorkspacePitch,
            }; ;

            // expected measurement counts
            var locationCounts = SinglefieldXYDesigner.GetIncludedPositions(analysisTicket.AnalysisItem.Plate.DesignParameters).Select(n => new PositionCount() { Position = n, Count = 1 });

            // location values
            var locationValues = xyAnalyzer.ErrorMap.Select(item => new PositionValue2D()
            {
                Position = grid.ToPosition(item.Column, item.Row),
                Value = item.Value,
            }).ToList();

            // Each included design position is expected once, so the expected count is the number
            // of included positions and the actual count is the number of crosses the analyzer
            // kept; measured errors are placed at the positions the error-table grid's ToPosition
            // gives for their column and row.
            ResultViewModel.SetData(new ErrorResultItem()
            {
                ErrorTable = errorTable,
                CalibrationType = Name,
                ScanController = analysisTicket.WorkspaceSetup.ScanController.Name,
                MarkedOn = modifiedPlate.CreationDate.ToString(),
                CalibrationResult = analyzer.CalibrationResult,
                JobStatus = modifiedJob.Status,
                MarkedLayer = sliceRealIndex,
                ExpectedMeasurementCount = SinglefieldXYDesigner.GetIncludedPositions(analysisTicket.AnalysisItem.Plate.DesignParameters).Count(),
                ActualMeasurementCount = xyAnalyzer.ErrorStatistics.Count,

                PositionValues2D = locationValues,
                LocationValues2D = locationErrorList,
                ExpectedPositionCounts = locationCounts,
                Grid = grid,
                PassCriteria = passCriteria,
            });
        }

        #endregion Methods
    }
}
