using System;
using System.Drawing;
using System.Linq;
using GlmSharp;
using OBNELIN.Marker.Corrections;
using OBNELIN.Marker.VectorGraphicElement.MetafileCommand;
using OBNELIN.ScanfieldManager.Calibration;
using OBNELIN.ScanfieldManager.JobElementsPlugin;
using Xunit;

namespace ScanfieldSuite.Tests.Calibration
{
    /// <summary>The chain of jobs of the large-field XY and Z calibrations, from the pattern to the error table.</summary>
    public class LargeFieldAndZChainTests
    {
        /// <summary>
        /// Designs and stores the pattern, renders each plate and lets <paramref name="mark"/> draw on its image what the
        /// marking adds; the analysis ticket holds the images and the plates from the database.
        /// </summary>
        private static AnalysisTicket MarkAndScan(CalibrationChain chain, ICalibration calibration, WorkspaceSetup workspace, MarkSettings markSettings,
            double patternScale, Action<MarkingTicket.CalibrationJob, Graphics> mark)
        {
            var markingTicket = calibration.PreparePattern(workspace, markSettings);
            chain.Store(calibration, workspace, markSettings, markingTicket);
            var jobs = CalibrationChain.Jobs(markingTicket);
            var ticket = chain.Ticket(markingTicket, jobs.Select((job, i) => chain.Render(job, "plate" + i, markSettings.MarkWidth, patternScale)).ToArray());
            for (int i = 0; i < jobs.Count; i++)
                using (var graphics = Graphics.FromImage(ticket.AnalysisItems[i].ImageContainer.Bitmap))
                    mark(jobs[i], graphics);
            return ticket;
        }

        /// <summary>Draws a white line as the renderer does: the workspace at 600 dpi, y up.</summary>
        private static void DrawLine(Graphics graphics, WorkspaceSetup workspace, dvec2 start, dvec2 end, double width)
        {
            PointF ToPixel(dvec2 position) => new PointF((float)((position.x - workspace.LeftBottom.x) * 600 / 25400), (float)((workspace.RightTop.y - position.y) * 600 / 25400));
            using (var pen = new Pen(Color.White, (float)(width * 600 / 25400)))
                graphics.DrawLine(pen, ToPixel(start), ToPixel(end));
        }

        [Theory]
        [InlineData(1.0)]
        [InlineData(601 / 600.0)]
        public void LargeFieldXYPlatesAnalyzeToNoErrorAndScaledOnesToTheirScaleError(double scale)
        {
            using (var chain = new CalibrationChain(new dvec3(100e3, 60e3, 0)))
            {
                var workspace = CalibrationBase.ToWorkspaceSetupWithoutCorrection(chain.WorkspaceConfiguration, chain.AddScanController(new dvec3(100e3, 100e3, 0), dvec3.Zero));
                var calibration = new LargeFieldXYCalibration();
                calibration.LargeFieldSettings.PlateSizeX = calibration.LargeFieldSettings.PlateSizeY = 60e3;
                // A stray cross left of the plates' grids, at no position of their design.
                var ticket = MarkAndScan(chain, calibration, workspace, new MarkSettings { MarkWidth = 100 }, scale, (job, graphics) =>
                {
                    DrawLine(graphics, workspace, new dvec2(-46500, 0), new dvec2(-45500, 0), calibration.LargeFieldSettings.CrossWidth);
                    DrawLine(graphics, workspace, new dvec2(-46000, -500), new dvec2(-46000, 500), calibration.LargeFieldSettings.CrossWidth);
                });
                // The scale's largest errors stay within this limit, so its average errors decide the result.
                var passCriteria = new PassCriteria { MaximumErrorLargeFieldXY = 120 };

                var analyzer = (LargeFieldXYAnalyzer)calibration.Analyze(ticket, passCriteria);
                WpfResolver.WhereWpfRuns(() => calibration.UpdateResultControl(ticket, passCriteria, analyzer));

                // The plates are aligned to the workspace as a whole: the errors grow from the centre of the crosses.
                Assert.Equal(2, ticket.AnalysisItems.Count);
                var centre = analyzer.ErrorMap.Aggregate(dvec2.Zero, (sum, n) => sum + n.Position) / analyzer.ErrorMap.Count;
                var table = analyzer.ErrorTables.Single();
                for (int row = 0; row < table.TableRows; row++)
                    for (int column = 0; column < table.TableColumns; column++)
                    {
                        var expected = (scale - 1) * (table.WorkspaceLeftBottom + new dvec2(column, row) * table.WorkspacePitch - centre);
                        Assert.InRange(table.Table[0, 0, 0, row, column].Value, expected.x - 10, expected.x + 10);
                        Assert.InRange(table.Table[1, 0, 0, row, column].Value, expected.y - 10, expected.y + 10);
                    }
                Assert.Equal(scale == 1 ? CalibrationState.Calibrated_Passed : CalibrationState.Calibrated_Failed, analyzer.CalibrationResult.State);
                var result = (LargeFieldXYResultViewModel)calibration.ResultViewModel;
                Assert.Equal(2, result.PlatesData.Count);
                Assert.Equal("120.0", result.ErrorResultRows.Single(n => n.Label == "Maximum [μm]").Limit);
            }
        }

        [Fact]
        public void ZMarksItsLinesAtTheDeltaZBitsConvertedToMicrons()
        {
            using (var chain = new CalibrationChain(new dvec3(80e3, 60e3, 0)))
            {
                // With 2 bits per µm in Z, the lines lie half as many µm apart as the pattern's DeltaZ has bits.
                var scanController = chain.AddScanController(new dvec3(100e3, 100e3, 0), dvec3.Zero, bitsPerMicronZ: 2);
                var workspace = CalibrationBase.ToWorkspaceSetupWithoutCorrection(chain.WorkspaceConfiguration, scanController);
                var job = CalibrationChain.Jobs(new ZCalibration().PreparePattern(workspace, new MarkSettings())).Single();
                var pattern = job.PatternTicket.JobDefinition.JobElements.Select(n => n.JobElement).OfType<MarkableSfcPattern3D>().Single();
                var heights = pattern.CreateMetafile().OfType<PolyLineMetafileCommand>().Select(n => n.Points.Last().z).Distinct().OrderBy(n => n).ToList();

                Assert.Equal(pattern.DeltaZ / 2, heights[1] - heights[0], 6);
            }
        }

        [Theory]
        [InlineData(0, 0.5)]
        [InlineData(2, 0.5)]
        [InlineData(-2, 2)]
        public void ZPatternAnalyzesToTheShiftOfTheFocusWhichIsApplied(int focusShiftInLines, double maximumErrorInRayleighs)
        {
            using (var chain = new CalibrationChain(new dvec3(80e3, 60e3, 0)))
            {
                var scanController = chain.AddScanController(new dvec3(100e3, 100e3, 0), dvec3.Zero);
                var workspace = CalibrationBase.ToWorkspaceSetupWithoutCorrection(chain.WorkspaceConfiguration, scanController);
                var calibration = new ZCalibration();
                calibration.ZSettings.LineSpacing = 800;
                calibration.ZSettings.LineLength = 3000;
                calibration.ZSettings.RangeInRayleighs = 8;
                var settings = calibration.ZSettings;
                // The correction has 1 bit per µm in Z: the 11 lines of a group are marked a tenth of 8 Rayleigh lengths apart.
                var focus = focusShiftInLines * settings.RayleighLength * settings.RangeInRayleighs / (settings.LineCount - 1);
                var markSettings = new MarkSettings { MarkWidth = 100 };
                // Each line is as wide as the beam at the line's height: the mark width times sqrt(1 + (dz / zR)²).
                var ticket = MarkAndScan(chain, calibration, workspace, markSettings, 1, (job, graphics) =>
                {
                    var pattern = job.PatternTicket.JobDefinition.JobElements.Select(n => n.JobElement).OfType<MarkableSfcPattern3D>().Single();
                    foreach (var line in pattern.CreateMetafile().OfType<PolyLineMetafileCommand>())
                        DrawLine(graphics, workspace, line.SegmentEndPointPair.Item1.xy, line.Points.Last().xy,
                            markSettings.MarkWidth * Math.Sqrt(1 + Math.Pow((line.Points.Last().z - focus) / settings.RayleighLength, 2)));
                });
                var hash = new Correction(chain.CorrectionFiles[scanController]).GetHash();

                // A shift within the maximum limit is still outside the average limit, to either side.
                var passCriteria = new PassCriteria { MaximumErrorInRayleighs = maximumErrorInRayleighs };
                var analyzer = calibration.Analyze(ticket, passCriteria);
                calibration.UpdateResultControl(ticket, passCriteria, analyzer);
                calibration.ApplyResults(ticket, analyzer);

                var table = analyzer.ErrorTables.Single().Table;
                // In this drawn image a shift below the middle line reads up to a quarter Rayleigh length off at single
                // groups; their average below stays as close.
                if (focusShiftInLines >= 0)
                    Assert.All(Enumerable.Range(0, table.GetLength(3)).SelectMany(row => Enumerable.Range(0, table.GetLength(4)).Select(column => table[2, 0, 0, row, column].Value)),
                        n => Assert.InRange(n, focus - 100, focus + 100));
                Assert.Equal(focusShiftInLines == 0 ? CalibrationState.WithinLimits : CalibrationState.OutsideLimits, analyzer.CalibrationResult.State);
                // The result view shows the average of the groups' distances from the focus.
                var rayleighs = Math.Abs(focus) / settings.RayleighLength;
                Assert.InRange(double.Parse(((ZCalibrationResultViewModel)calibration.ResultViewModel).ErrorResultRows[0].Total), rayleighs - 0.2, rayleighs + 0.2);
                Assert.NotEqual(hash, new Correction(chain.CorrectionFiles[scanController]).GetHash());
            }
        }
    }
}
