/*
 * Defines the Large Field XY calibration. It covers a work area larger than one plate by spreading
 * crosses over several overlapping plates that share one grid. PreparePattern asks
 * LargeFieldXYDesigner for the plates and turns each one into a calibration job with a QR code,
 * fiducials and the plate's crosses. After marking, Analyze reloads each plate's design from the
 * database, checks whether all plates share the same grid offset and pitch, and runs
 * LargeFieldXYAnalyzer. UpdateResultControl expects that analyzer: it turns the single error table
 * and the plates' expected positions into an ErrorResultItem, then passes plate alignment data and
 * the result to the shared view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using GlmSharp;
using MahApps.Metro.IconPacks;
using OBNELIN.Shared;
using OBNELIN.ScanfieldManager.ImageAnalyzer;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class LargeFieldXYCalibration : CalibrationBase
    {
        public LargeFieldXYSettings LargeFieldSettings { get; private set; } = new LargeFieldXYSettings();
        private UserControl _setupControl;
        private UserControl _resultControl;

        public override string Name => "Large Field XY";
        public override string ShortDescription => "Calibrates a large field not covered by a single plate";
        public override string DetailedDescription => "Crosses will be marked at Z level 0 if 3 axis scanner is employed\nCrosses will be marked at magnification level 1x if a scanner with optical zoom is employed";
        public override bool OperatesOnSingleScanController => true;
        public override LicenseFeature RequiredLicense => LicenseFeature.Calibration;
        public override bool IsStoredInDatabase => true;
        public override bool IsExpertCalibration => true;

        /// <summary>
        /// may be null, if the control is not available
        /// </summary>
        public override Control Icon
        {
            // A new icon control is built on every read, so each caller gets its own instance.
            get
            {
                PackIconModern icon = new PackIconModern()
                {
                    Kind = PackIconModernKind.BinFull,
                    Width = 30,
                    Height = 30,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                };
                return icon;
            }
        }

        public override SettingsBase Settings { get => LargeFieldSettings; set => LargeFieldSettings = value as LargeFieldXYSettings; }

        public override System.Windows.Controls.UserControl SetupControl
        {
            get
            {
                // The control is built once, on first access. Its DataContext is whatever
                // LargeFieldSettings holds at that moment, and it is not rebound if Settings is
                // replaced later.
                if (_setupControl == null) _setupControl = new LargeFieldXYSetupControl() { DataContext = LargeFieldSettings };
                return _setupControl;
            }
        }
        public override System.Windows.Controls.UserControl ResultControl
        {
            get
            {
                // ResultViewModel is a get-only instance created with the object, so this control
                // and UpdateResultControl always work on the same view model.
                if (_resultControl == null) _resultControl = new LargeFieldXYResultControl() { DataContext = ResultViewModel };
                return _resultControl;
            }
        }
        public override IErrorResult ResultViewModel { get; } = new LargeFieldXYResultViewModel();

        
        /// <summary>
        /// Design() fills designerInstance.CalibrationPlates. Each plate gets its own JobBuilder
        /// and calibration job, so the ticket holds one job per plate, in the designer's plate
        /// order.
        /// </summary>
        public override MarkingTicket PreparePattern(WorkspaceSetup workspaceSetup, MarkSettings markSettings)
        {
            var designerInstance = new LargeFieldXYDesigner(workspaceSetup, LargeFieldSettings, markSettings);
            designerInstance.Design();

            MarkingTicket markingTicket = new MarkingTicket();

            foreach (var plate in designerInstance.CalibrationPlates)
            {
                // make a calibration job
                JobBuilder jobBuilder = new JobBuilder(Name, workspaceSetup, markSettings);
                MarkingTicket.CalibrationJob calibrationJob = MarkingTicket.CreateCalibrationJob(plate, jobBuilder);

                builder(workspaceSetup, plate, jobBuilder, calibrationJob);

                markingTicket.Jobs.Add(calibrationJob);
            }
            return markingTicket;
        }

        /// <summary>
        /// Crosses go only on the positions the plate's design marks as included, and all use the
        /// cross length and width from the settings.
        /// </summary>
        void builder(WorkspaceSetup workspaceSetup, CalibrationPlate plate, JobBuilder jobBuilder, MarkingTicket.CalibrationJob calibrationJob)
        {
            List<dvec2> designPositions = LargeFieldXYPlateDesigner.GetIncludedPositions(plate);

            // add items
            jobBuilder.ScanControllerName = workspaceSetup.ScanController.Name;
            jobBuilder.AddQrCode(plate.QrCodePosition, plate.QrCodeSize, calibrationJob.QRTicket.PlateID);
            jobBuilder.AddFiducials(plate.FiducialPositions, plate.FiducialDiameter);
            jobBuilder.AddCrossesJerkOptimized(designPositions, LargeFieldSettings.CrossLength, LargeFieldSettings.CrossWidth);

            // job ready to execute
        }

        /// <summary>
        /// The grid is taken from the stored design parameters rather than the marked job, so
        /// measurements are compared with the intended lattice. plates.First() requires at least
        /// one analysis item.
        /// </summary>
        public override Analyzer Analyze(AnalysisTicket analysisTicket, PassCriteria passCriteria)
        {
            var analyzerInstance = new LargeFieldXYAnalyzer(analysisTicket.WorkspaceSetup, LargeFieldSettings);
            
            // we retrieve the original design from the database
            var plates = analysisTicket.AnalysisItems.Select(n => DatabaseAccess.Instance.LoadPlate(n.Plate.PlateID).DesignParameters).ToList();

            // check if all plates on the workspace have the same grid
            var allHaveSameGrid = true;
            var offset = LargeFieldXYPlateDesigner.GetCommonGridOffset(plates.First());
            var pitch = LargeFieldXYPlateDesigner.GetCommonGridPitch(plates.First());
            // Every later plate must match the first exactly, because == on dvec2 compares
            // components with no tolerance. Once a mismatch is found, && skips the remaining grid
            // lookups.
            foreach (var plate in plates.Skip(1))
            {
                allHaveSameGrid = allHaveSameGrid
                    && offset == LargeFieldXYPlateDesigner.GetCommonGridOffset(plate)
                    && pitch == LargeFieldXYPlateDesigner.GetCommonGridPitch(plate);
            }

            // NaN in both components tells the analyzer that there is no common grid. A single
            // plate always counts as sharing one.
            analyzerInstance.CommonGridOffset = allHaveSameGrid ? offset : dvec2.NaN;
            analyzerInstance.CommonGridPitch = allHaveSameGrid ? pitch : dvec2.NaN;
            analyzerInstance.Analyze(analysisTicket, passCriteria);
            return analyzerInstance;
        }

        public override void UpdateResultControl(AnalysisTicket analysisTicket, PassCriteria passCriteria, Analyzer analyzer)
        {
            // retrieve design
            var plates = analysisTicket.AnalysisItems.Select(n => DatabaseAccess.Instance.LoadPlate(n.Plate.PlateID)).ToList();

            // The marking date and job status of the whole result come from the first plate's job.
            Job job = DatabaseAccess.Instance.LoadJob(plates.First().CalID);

            // we assume, analysis has already been performed   
            LargeFieldXYAnalyzer lfa = analyzer as LargeFieldXYAnalyzer;
            // Single() throws unless the analyzer produced exactly one error table. Its Table is
            // indexed as [component, 0, 0, row, column], where component 0 is x and 1 is y.
            var errorTable = lfa.ErrorTables.Single();
            int rows = errorTable.Table.GetLength(3);
            int columns = errorTable.Table.GetLength(4);

            // location values
            var locationValues = new List<LocationValue2D>();
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    // Cells missing either the x or the y error are skipped, so locationValues can
                    // hold fewer than rows × columns entries.
                    if (!errorTable.Table[0, 0, 0, row, column].HasValue || !errorTable.Table[1, 0, 0, row, column].HasValue) continue;
                    LocationValue2D lv = new LocationValue2D
                    {
                        Row = row,
                        Column = column,
                        Value = new dvec2(errorTable.Table[0, 0, 0, row, column].Value, errorTable.Table[1, 0, 0, row, column].Value)
                    };
                    locationValues.Add(lv);
                }
            }

            // create positionCount per plate
            int numberOfMeasurements = 0;
            // Counts how many plates include each design position. Overlapping plates add the same
            // point more than once: two plates sharing a two-column strip of 10 rows give those 20
            // positions a count of 2, and numberOfMeasurements counts them twice. Keys match only
            // when the dvec2 values are exactly equal.
            Dictionary<dvec2, int> positionCountHash = new Dictionary<dvec2, int>();
            foreach (var plate in plates.Select(n => n.DesignParameters))
            {
                var crosses = LargeFieldXYPlateDesigner.GetIncludedPositions(plate);
                numberOfMeasurements += crosses.Count;
                foreach (var position in crosses)
                {
                    if (positionCountHash.ContainsKey(position))
                    {
                        positionCountHash[position]++;
                    }
                    else
                    {
                        positionCountHash[position] = 1; // at least one element in this position
                    }
                }
            }

            // Grid size comes from the workspace extent and pitch, with rounding to absorb
            // floating error. Left-bottom (0, 0), right-top (0.1, 0.05) and pitch 0.01 give (10,
            // 5) + 1, that is 11 columns and 6 rows.
            ivec2 gridsize = (ivec2)dvec2.Round((errorTable.WorkspaceRightTop - errorTable.WorkspaceLeftBottom) / errorTable.WorkspacePitch) + 1;
            OBNELIN.ScanfieldManager.ImageAnalyzer.GridDefinition gridDefinition = new OBNELIN.ScanfieldManager.ImageAnalyzer.GridDefinition
            {
                Columns = gridsize.x,
                Rows = gridsize.y,
                Feature0 = errorTable.WorkspaceLeftBottom,
                Pitch = errorTable.WorkspacePitch
            };

            // This Select is lazy, so it runs over the dictionary only when ExpectedPositionCounts
            // is enumerated.
            var expectedPositionCounts = positionCountHash.Select(n => new PositionCount() { Position = n.Key, Count = n.Value });

            ErrorResultItem resultItem = new ErrorResultItem()
            {
                ErrorTable = errorTable,
                CalibrationType = Name,
                ScanController = analysisTicket.WorkspaceSetup.ScanController.Name,
                MarkedOn = job.CreationDate.ToString(),
                ExpectedMeasurementCount = numberOfMeasurements,
                CalibrationResult = analyzer.CalibrationResult,
                JobStatus = job.Status,
                PositionValues2D = lfa.ErrorMap,
                LocationValues2D = locationValues,
                ExpectedPositionCounts = expectedPositionCounts,
                Grid = gridDefinition,
                PassCriteria = passCriteria
            };

            // Plate IDs are in analysis item order, the same order in which the plates were loaded
            // above.
            var plateids = analysisTicket.AnalysisItems.Select(n => n.Plate.PlateID).ToArray();

            // The plates go in first: SetData computes the view, whose alignment plots read them.
            var lfxyResult = ResultViewModel as LargeFieldXYResultViewModel;
            lfxyResult.SetPlateData(plateids, lfa.PlateAlignmentTransforms, lfa.MeasuredPositions);
            ResultViewModel.SetData(resultItem);
        }
    }
}
