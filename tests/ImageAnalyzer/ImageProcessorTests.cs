/*
 * Exercises ImageProcessor on synthetic plates from PlateImage, each test opening one drawn image
 * in a fresh processor that is disposed afterwards. Found features are checked against the pixel
 * positions PlateImage.ToPixel gives for the same design points, within one pixel. The rigid-fit
 * test chains the calls in the order the plate analyzers use: map fiducials, fit, convert to
 * workspace, snap crosses, reset, then refit. Further tests cover a gray scan placed off origin
 * with a QR code, size filtering of dots, line direction, and a blank image.
 */
using System;
using System.Drawing;
using System.Linq;
using GlmSharp;
using OBNELIN.ScanfieldManager.ImageAnalyzer;
using Xunit;

namespace ScanfieldSuite.Tests.ImageAnalyzer
{
    /// <summary>ImageProcessor driven as the plate analyzers drive it, on plates drawn by PlateImage.</summary>
    public class ImageProcessorTests
    {
        /// <summary>
        /// Euclidean distance in pixels, the measure behind every tolerance in these tests.
        /// </summary>
        private static double Distance(PointF a, PointF b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        /// <summary>
        /// Each expected point needs some found point within tolerance. One found point may serve
        /// several expected ones, so the count check is what rules out extra or missing features.
        /// </summary>
        private static void AssertEachNear(PointF[] expected, PointF[] found, double tolerance)
        {
            Assert.Equal(expected.Length, found.Length);
            foreach (PointF e in expected)
                Assert.True(found.Min(f => Distance(e, f)) < tolerance, $"nothing found near {e}");
        }

        [Fact]
        public void FindsFiducialsAndCrossesAtTheDrawnPositions()
        {
            // A small rotation with the default shift keeps the plate's centre near pixel (390,
            // 402) and the fiducials roughly 300 px from it along each axis, all inside the 800 px
            // image.
            var plate = new PlateImage { Rotation = 0.05 };
            using (var processor = new ImageProcessor())
            {
                processor.Open(PlateImage.Contain(plate.Draw()));

                // Fiducials and crosses are searched with the sizes PlateImage draws them with, so
                // an error in those sizes or in the pixel mapping shows up as a miss.
                var fiducials = processor.FindFiducials(PlateImage.Grid.FiducialDiameter, PlateImage.MarkWidth, 0.9, 1.1).ToArray();
                var crosses = processor.FindCrosses(PlateImage.Grid.CrossLength, PlateImage.Grid.CrossWidth).ToArray();

                AssertEachNear(PlateImage.Fiducials.Select(plate.ToPixel).ToArray(), fiducials.Select(n => n.ActualImagePosition).ToArray(), 1.0);
                AssertEachNear(plate.Crosses.Select(plate.ToPixel).ToArray(), crosses.Select(n => n.ActualImagePosition).ToArray(), 1.0);
            }
        }

        [Fact]
        public void RigidFitOfTheFoundFeaturesRecoversTheDrawnShiftAndRotation()
        {
            const double rotation = 0.03;
            var plate = new PlateImage { Rotation = rotation, Shift = new dvec2(16000, 17500) };
            using (var processor = new ImageProcessor())
            {
                processor.Open(PlateImage.Contain(plate.Draw()));
                // Half the diagonal of one 5000 µm grid cell, about 3536 µm, passed to both fits
                // as their error limit.
                double maxError = Math.Sqrt(2.0) * 5000 * 0.5;

                // PlateAnalyzer: fiducials, mapped to their design positions, give a scaled first fit.
                var fiducials = processor.FindFiducials(PlateImage.Grid.FiducialDiameter, PlateImage.MarkWidth, 0.9, 1.1).ToArray();
                processor.MapExpectedPositions(fiducials, PlateImage.Fiducials, false);
                processor.UpdateRigidTransformation(fiducials, maxError, true);
                processor.ConvertToWorkspace(fiducials);

                // The crosses are snapped to the grid in workspace and the fit is redone with all features.
                var crosses = processor.FindCrosses(PlateImage.Grid.CrossLength, PlateImage.Grid.CrossWidth).ToArray();
                processor.ConvertToWorkspace(crosses);
                // All 16 crosses of the 4 by 4 grid must be assigned, which shows the
                // fiducial-only fit already placed each cross near its grid node.
                Assert.Equal(16, FeatureMapper.MapAndAssignExpectedWorkspacePositions(crosses, PlateImage.Grid).AssignedFeatures.Count);
                // Clears the fiducial-only transform before the fit over fiducials and crosses
                // together.
                processor.ResetTransform();
                TransformationResult result = processor.UpdateRigidTransformation(fiducials.Concat(crosses), maxError, false);
                // Crosses are converted again with the refitted transform, which the per-cross
                // check below uses.
                processor.ConvertToWorkspace(crosses);

                // camera = R(rotation) workspace + shift, so workspace = R(-rotation) camera - R(-rotation) shift.
                dvec2 expectedOffset = -new dvec2(Math.Cos(rotation) * plate.Shift.x + Math.Sin(rotation) * plate.Shift.y,
                                                  -Math.Sin(rotation) * plate.Shift.x + Math.Cos(rotation) * plate.Shift.y);
                // The fit maps camera to workspace, so it reports the opposite of the drawn
                // rotation: -0.03 rad, to three decimals.
                Assert.Equal(-rotation, result.Rotation, 3);
                // 30 µm is about 0.7 px at 600 dpi, so offset and crosses must agree to under a
                // pixel.
                Assert.True((result.Offset - expectedOffset).Length < 30, $"offset {result.Offset}, expected {expectedOffset}");
                Assert.All(crosses, n => Assert.True((n.ActualWorkspacePosition - n.ExpectedWorkspacePosition).Length < 30, n.ToString()));
            }
        }

        [Fact]
        public void ReadsAndRemovesTheQrCodeOfAGrayScanThatStartsOffOrigin()
        {
            // An 8-bit palette scan, as the Widetek provider delivers, taken from (5000, 3000) µm.
            var plate = new PlateImage { QrText = "{\"Ver\":\"1\",\"Model\":\"Cal270\",\"SN\":\"0042\"}" };
            using (var processor = new ImageProcessor())
            {
                // ToGray8 turns the drawing into an indexed 8-bit image, and the metadata places
                // its origin at (5000, 3000) µm; the QR search must cope with both.
                processor.Open(PlateImage.Contain(PlateImage.ToGray8(plate.Draw()), 5000, 3000));

                BarcodeResult barcode = processor.FindQRCode();
                Assert.Equal(plate.QrText, barcode.Text);
                // The decoded text alone selects the grid definition, and Assert.Same requires the
                // shared CalGrid270 instance.
                Assert.Same(CalGridDefinitions.CalGrid270, CalGridDefinitions.GetCalGridDefinition(barcode.Text));

                processor.RemoveQRCode();
                // After removal no readable code is left in the opened image.
                Assert.False(processor.TryFindQRCode(out _));
            }
        }

        [Fact]
        public void FindsDotsWithinTheDiameterRange()
        {
            var plate = new PlateImage { DrawFiducials = false, DrawCrosses = false };
            // Only the two 600 µm dots fall in the 10 to 20 px search range, so the expected list
            // takes those two, and the count check in AssertEachNear rejects a find of the 1500 µm
            // dot.
            plate.Dots.AddRange(new[] { (new dvec2(-5000, 0), 600.0), (new dvec2(5000, 2000), 600.0), (new dvec2(0, -6000), 1500.0) });
            using (var processor = new ImageProcessor())
            {
                processor.Open(PlateImage.Contain(plate.Draw()));
                // Diameters in pixels: 600 µm is 14.2 px, 1500 µm is 35.4 px.
                var dots = processor.FindDots(10, 20).ToArray();

                AssertEachNear(plate.Dots.Take(2).Select(n => plate.ToPixel(n.Position)).ToArray(), dots.Select(n => n.ActualImagePosition).ToArray(), 1.0);
            }
        }

        [Fact]
        public void FindsAVerticalLineAsTheSameLineDrawnHorizontally()
        {
            // Workspace y runs along pixel x, so the first line is drawn horizontally and the second vertically.
            foreach (var direction in new[] { dvec2.UnitY, dvec2.UnitX })
            {
                var plate = new PlateImage { DrawFiducials = false, DrawCrosses = false };
                // A 3000 µm line, 400 µm wide, centred on the workspace origin; FindLines gets the
                // same length and width.
                plate.Lines.Add((-1500 * direction, 1500 * direction, 400));
                using (var processor = new ImageProcessor())
                {
                    processor.Open(PlateImage.Contain(plate.Draw()));
                    var lines = processor.FindLines(3000, 400).ToArray();

                    // Only the centre is compared, so in either direction the line must be found
                    // at the pixel of the origin.
                    AssertEachNear(new[] { plate.ToPixel(dvec2.Zero) }, lines.Select(n => n.ActualImagePosition).ToArray(), 1.0);
                }
            }
        }

        [Fact]
        public void AnImageWithoutMarksYieldsNoFeaturesAndNoQrCode()
        {
            // With both default mark kinds off and no QR text, the image stays plain white.
            var plate = new PlateImage { DrawFiducials = false, DrawCrosses = false };
            using (var processor = new ImageProcessor())
            {
                processor.Open(PlateImage.Contain(plate.Draw()));

                Assert.Empty(processor.FindFiducials(PlateImage.Grid.FiducialDiameter, PlateImage.MarkWidth, 0.9, 1.1));
                Assert.Empty(processor.FindCrosses(PlateImage.Grid.CrossLength, PlateImage.Grid.CrossWidth));
                // A blank image makes FindQRCode throw, and mapping with no features and no design
                // positions throws NotSupportedException.
                Assert.Throws<ApplicationException>(() => processor.FindQRCode());
                Assert.Throws<NotSupportedException>(() => processor.MapExpectedPositions(new FeatureResult[0], new dvec2[0], false));
            }
        }
    }
}
