/*
 * Runs the single-field and multi-field XY calibrations end to end. A temporary CalibrationChain
 * holds the workspace, one or two scan controllers and the database. Each test designs the
 * pattern, stores the job and its plates, and renders the marked plates to PNGs: exact, scaled, or
 * with one controller's elements shifted. It then loads them back as an analysis ticket and checks
 * the analyzer's error tables against the error drawn in. Two more tests work on hand-filled error
 * tables: one is applied to a head's correction file, and one is saved and loaded under a
 * decimal-comma culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using GlmSharp;
using OBNELIN.Marker.Corrections;
using OBNELIN.ScanfieldManager;
using OBNELIN.ScanfieldManager.Calibration;
using Xunit;

namespace ScanfieldSuite.Tests.Calibration
{
    /// <summary>The chain of jobs of the single-field and multi-field XY calibrations, and the error table they produce.</summary>
    public class CalibrationChainTestsXY
    {
        /// <summary>The error table's cells that hold a value: (workspace position, error).</summary>
        private static (dvec2 position, dvec2 error)[] Errors(ErrorTable table) =>
            (from row in Enumerable.Range(0, table.TableRows)
             from column in Enumerable.Range(0, table.TableColumns)
             where table.Table[0, 0, 0, row, column].HasValue
             select (table.WorkspaceLeftBottom + new dvec2(column, row) * table.WorkspacePitch,
                     new dvec2(table.Table[0, 0, 0, row, column].Value, table.Table[1, 0, 0, row, column].Value))).ToArray();

        /// <summary>An error table over ±40 mm, with the given error measured within ±measured.</summary>
        private static ErrorTable MeasuredTable(dvec2 error, double measured)
        {
            // Cells sit 10 mm apart from −40 to +40 mm, a 9 × 9 grid. Cells that SetErrorXY never
            // reaches stay empty.
            var table = ErrorTable.CreateXY(new dvec2(-40e3), new dvec2(40e3), new dvec2(10e3), dvec2.Zero, new Transform2D());
            // The steps are whole numbers, so the sum lands exactly on +measured. For measured =
            // 20e3 the loops visit −20e3 to 20e3, filling 5 × 5 = 25 of the 81 cells.
            for (double x = -measured; x <= measured; x += 10e3)
                for (double y = -measured; y <= measured; y += 10e3)
                    table.SetErrorXY(new dvec2(x, y), error);
            return table;
        }

        [Fact]
        public void SingleFieldXYPatternAnalyzesToNoErrorAndAScaledOneToItsScaleError()
        {
            // Workspace and field are both 100 mm square, so the one field covers the whole
            // workspace.
            using (var chain = new CalibrationChain(new dvec3(100e3, 100e3, 0)))
            {
                var scanController = chain.AddScanController(new dvec3(100e3, 100e3, 0), dvec3.Zero);
                var workspace = CalibrationBase.ToWorkspaceSetupWithoutCorrection(chain.WorkspaceConfiguration, scanController);
                var calibration = new SingleFieldXYCalibration();
                var markSettings = new MarkSettings();
                calibration.UpdateDesignInformation(workspace, markSettings);
                var markingTicket = calibration.PreparePattern(workspace, markSettings);
                var renderer = new JobRenderer { FilenamePrefix = Path.Combine(chain.Directory, "plate") };
                // Files are named from FilenamePrefix plus a two-digit plate index. The assertion
                // below looks for index 00 of both kinds.
                renderer.WriteRGJobs(markingTicket);
                renderer.WriteJsons(markingTicket);
                Assert.True(File.Exists(Path.Combine(chain.Directory, "plate00.rg")) && File.Exists(Path.Combine(chain.Directory, "plate00.json")));
                // Store must come before Ticket, which loads each plate back from the database by
                // its PlateID.
                chain.Store(calibration, workspace, markSettings, markingTicket);
                // Single throws unless the single-field design made exactly one plate.
                var job = CalibrationChain.Jobs(markingTicket).Single();
                var passCriteria = new PassCriteria();

                // At scale 1 with no shift the plate is drawn exactly as designed, so the analysis
                // should find next to no error.
                var ticket = chain.Ticket(markingTicket, chain.Render(job, "exact", markSettings.MarkWidth));
                var exact = calibration.Analyze(ticket, passCriteria);
                // Drawing the pattern at 601 dpi on a workspace shrunk by the same factor enlarges
                // it by 1/600 about the centre. A point 40 mm out lands about 66.7 µm further out,
                // which is the (scale − 1) × position expected below.
                var scale = 601 / 600.0;
                var scaled = calibration.Analyze(chain.Ticket(markingTicket, chain.Render(job, "scaled", markSettings.MarkWidth, scale)), passCriteria);

                Assert.Equal(CalibrationState.WithinLimits, exact.CalibrationResult.State);
                var errors = Errors(exact.ErrorTables.Single());
                // More than 20 filled cells keeps the check below from passing on a nearly empty
                // table.
                Assert.True(errors.Length > 20);
                // Positions and errors are in micrometres, so each error must stay under 10 µm.
                Assert.All(errors, n => Assert.True(n.error.Length < 10, n.ToString()));
                Assert.All(Errors(scaled.ErrorTables.Single()), n => Assert.True((n.error - (scale - 1) * n.position).Length < 10, n.ToString()));

                WpfResolver.WhereWpfRuns(() => calibration.UpdateResultControl(ticket, passCriteria, exact));
                // The info row "Calibration result" shows the state by its enum name.
                Assert.Equal("WithinLimits", ((ErrorResultBase)calibration.ResultViewModel).InfoRows.Single(n => n.Identifier == "Calibration result").Value);
            }
        }

        [Fact]
        public void MultiFieldXYPatternAnalyzesToAlignedFieldsAndAShiftedFieldToItsShift()
        {
            using (var chain = new CalibrationChain(new dvec3(100e3, 100e3, 0)))
            {
                // The two 100 mm fields are offset 10 mm left and right. The workspace setup names
                // no controller, and the analysis yields one table per field.
                chain.AddScanController(new dvec3(100e3, 100e3, 0), new dvec3(-10e3, 0, 0));
                chain.AddScanController(new dvec3(100e3, 100e3, 0), new dvec3(10e3, 0, 0));
                var workspace = CalibrationBase.ToWorkspaceSetupWithoutCorrection(chain.WorkspaceConfiguration);
                var calibration = new MultiFieldXYCalibration();
                calibration.MultiFieldSettings.PlateSizeX = calibration.MultiFieldSettings.PlateSizeY = 100e3;
                calibration.MultiFieldSettings.MaxPositionError = 1e3;
                var markSettings = new MarkSettings();
                calibration.UpdateDesignInformation(workspace, markSettings);
                var markingTicket = calibration.PreparePattern(workspace, markSettings);
                chain.Store(calibration, workspace, markSettings, markingTicket);
                var jobs = CalibrationChain.Jobs(markingTicket);
                var passCriteria = new PassCriteria();
                // The scan controller that marks swords next to the primary one's crosses.
                var names = workspace.ScanControllers.Select(n => n.Name).ToList();
                // The index follows the workspace's controller order, in which the error tables
                // and alignment transforms are indexed below. With two controllers, 1 − secondary
                // is the other one.
                var secondary = names.IndexOf(MultiFieldXYPlateDesigner.GetScannerPositionsMap(jobs.Single().QRTicket.CalibrationPlate)[1].ScanControllerName);
                // The shift (30, −20) µm is about 36 µm long, well above the 5 µm tolerance it is
                // checked with.
                var shift = new dvec2(30, -20);

                // One PNG per job, in job order: Ticket pairs the i-th PNG with the i-th plate.
                var ticket = chain.Ticket(markingTicket, jobs.Select((n, i) => chain.Render(n, "exact" + i, markSettings.MarkWidth)).ToArray());
                var exact = (MultiFieldXYAnalyzer)calibration.Analyze(ticket, passCriteria);
                // RenderJob moves the workspace offset by −shift for the secondary's elements
                // only, so they land displaced by +shift; scale 1 leaves the pattern unscaled.
                var shifted = (MultiFieldXYAnalyzer)calibration.Analyze(chain.Ticket(markingTicket, jobs.Select((n, i) => chain.Render(n, "shifted" + i, markSettings.MarkWidth, 1, names[secondary], shift)).ToArray()), passCriteria);

                Assert.Equal(CalibrationState.WithinLimits, exact.CalibrationResult.State);
                Assert.Equal(2, exact.ErrorTables.Length);
                // Over 100 filled cells per table shows each field was measured across much of the
                // plate.
                Assert.All(exact.ErrorTables, n => Assert.True(Errors(n).Length > 100));
                Assert.All(exact.ErrorTables.SelectMany(Errors), n => Assert.True(n.error.Length < 10, n.ToString()));
                // The fields are aligned to each other: the shifted one's errors exceed the other's by the shift.
                dvec2 Mean(ErrorTable table) => Errors(table).Aggregate(dvec2.Zero, (sum, n) => sum + n.error) / Errors(table).Length;
                // Subtracting the other field's mean error cancels whatever is common to both,
                // leaving only the secondary's displacement.
                var relative = Mean(shifted.ErrorTables[secondary]) - Mean(shifted.ErrorTables[1 - secondary]);
                Assert.True((relative - shift).Length < 5, relative.ToString());
                // The alignment offsets must differ by the same shift, within 5 µm.
                Assert.True((shifted.ScannerAlignmentTransforms[secondary].Offset - shifted.ScannerAlignmentTransforms[1 - secondary].Offset - shift).Length < 5);

                WpfResolver.WhereWpfRuns(() => calibration.UpdateResultControl(ticket, passCriteria, exact));
                // The selected result item is the workspace's first scan controller.
                Assert.Equal(names[0], ((ErrorResultBase)calibration.ResultViewModel).SelectedResultItem.ScanController);
            }
        }

        /// <summary>
        /// An analyzer that measures nothing. It carries the given table as its only error table,
        /// and DetermineCalibrationResult hands back whatever CalibrationResult already holds.
        /// </summary>
        private class MeasuredAnalyzer : Analyzer
        {
            public MeasuredAnalyzer(ErrorTable table) : base(null, null) => ErrorTables = new[] { table };
            protected override CalibrationResult DetermineCalibrationResult(PassCriteria passCriteria) => CalibrationResult;
        }

        [Fact]
        public void ApplyResultsTakesTheErrorTableOffTheScanHeadsCorrection()
        {
            using (var chain = new CalibrationChain(new dvec3(100e3, 100e3, 0)))
            {
                var scanController = chain.AddScanController(new dvec3(100e3, 100e3, 0), dvec3.Zero);
                var file = chain.CorrectionFiles[scanController];
                // Read before ApplyResults rewrites the same file in place.
                var before = new FieldCorrection(file);
                var ticket = new AnalysisTicket { WorkspaceSetup = CalibrationBase.ToWorkspaceSetupWithoutCorrection(chain.WorkspaceConfiguration, scanController) };

                new SingleFieldXYCalibration().ApplyResults(ticket, new MeasuredAnalyzer(MeasuredTable(new dvec2(20, -10), 40e3)));

                var after = new FieldCorrection(file);
                // A changed hash shows the file was rewritten at all.
                Assert.NotEqual(before.GetHash(), after.GetHash());
                // The correction's nodes lie 12.5 mm apart over ±50 mm; the table covers ±40 mm.
                for (int row = 0; row < 9; row++)
                    for (int column = 0; column < 9; column++)
                    {
                        // Column c lies at (c − 4) × 12.5 mm. For c = 7 that is 37.5 mm, inside
                        // the table; for c = 8 it is 50 mm, outside, so that node keeps its value.
                        var inside = Math.Abs(column - 4) <= 3 && Math.Abs(row - 4) <= 3;
                        // The measured error (20, −10) is subtracted, so inside nodes move by −20
                        // in x and +10 in y, compared to 6 decimal places.
                        Assert.Equal(inside ? -20 : 0, after[0, row, column] - before[0, row, column], 6);
                        Assert.Equal(inside ? 10 : 0, after[1, row, column] - before[1, row, column], 6);
                    }
            }
        }

        [Fact]
        public void ErrorTableSaveAndLoadTableValuesRoundTripATableWithEmptyCells()
        {
            // Thirds have no finite decimal form, so any digits lost in the text file would show
            // in the comparison.
            var table = MeasuredTable(new dvec2(1.0 / 3, -2.0 / 3), 20e3);
            var file = Path.GetTempFileName();
            // The culture is restored in finally, so later code on this thread is not left with
            // comma decimals.
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // A culture with decimal commas, as on a German system.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                table.Save(file);
                // The loaded values go into a second table on the same grid; its cells outside ±20
                // mm stay empty too.
                var loaded = MeasuredTable(dvec2.Zero, 20e3);
                loaded.LoadTableValues(file);

                // This proves the table really has empty cells, so the round trip covers them.
                Assert.Contains(null, table.Table.Cast<double?>());
                // Cast flattens both arrays in the same order, so every cell is compared, empty
                // ones included.
                Assert.Equal(table.Table.Cast<double?>(), loaded.Table.Cast<double?>());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                File.Delete(file);
            }
        }
    }
}
