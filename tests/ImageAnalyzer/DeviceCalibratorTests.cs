using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using GlmSharp;
using OBNELIN.ScanfieldManager;
using OBNELIN.ScanfieldManager.ImageAnalyzer;
using Xunit;

namespace ScanfieldSuite.Tests.ImageAnalyzer
{
    public class DeviceCalibratorTests
    {
        /// <summary>A device error made of a column part (by x) and a row part (by y), in pixels.</summary>
        private static PointF Distortion(PointF p) => new PointF(
            (float)(1.5 * Math.Sin(p.X / 150) + 0.8 * Math.Cos(p.Y / 200)),
            (float)(1.0 * Math.Cos(p.X / 170) - 1.2 * Math.Sin(p.Y / 130)));

        /// <summary>Largest error of the distances between the (corrected) pixels of one image against the true ones, in µm.</summary>
        private static double DistanceError(List<(PointF Pixel, dvec2 World)> pairs, Func<PointF, PointF> correct)
        {
            double micronPerPixel = ImageProcessor.ToMicronPerPixel(600);
            var pixels = pairs.Select(n => correct(n.Pixel)).ToArray();
            double max = 0;
            for (int i = 0; i < pairs.Count; i++)
                for (int j = i + 1; j < pairs.Count; j++)
                {
                    double pixelDistance = Math.Sqrt(Math.Pow(pixels[i].X - pixels[j].X, 2) + Math.Pow(pixels[i].Y - pixels[j].Y, 2));
                    max = Math.Max(max, Math.Abs(pixelDistance * micronPerPixel - (pairs[i].World - pairs[j].World).Length));
                }
            return max;
        }

        /// <summary>With 5 entries a table's last cell holds the grid's last row and column of points.</summary>
        [Theory]
        [InlineData(6)]
        [InlineData(5)]
        public void CalibrateFitsCorrectionTablesThatUndoTheDeviceDistortion(int entries)
        {
            SystemIO.Instance.LogDirectory = Path.Combine(Path.GetTempPath(), "ImageAnalyzerTests-" + Guid.NewGuid().ToString("N"));
            double micronPerPixel = ImageProcessor.ToMicronPerPixel(600);

            // Two images of a grid under different poses; the device shows each point displaced by the distortion.
            var images = new[] { (Angle: 0.01, Offset: new dvec2(1000, -2000)), (Angle: -0.02, Offset: new dvec2(-500, 3000)) }.Select(pose =>
                (from y in Enumerable.Range(0, 17) from x in Enumerable.Range(0, 17) select new PointF(10 + 30 * x, 10 + 30 * y))
                .Select(observed =>
                {
                    PointF e = Distortion(observed);
                    PointF truePixel = new PointF(observed.X + e.X, observed.Y + e.Y);
                    // DeviceCalibrator's pose: pixel y runs along world x and pixel x along world y.
                    dvec2 world = new dvec2(Math.Cos(pose.Angle) * truePixel.Y - Math.Sin(pose.Angle) * truePixel.X,
                                            Math.Sin(pose.Angle) * truePixel.Y + Math.Cos(pose.Angle) * truePixel.X) * micronPerPixel + pose.Offset;
                    return (Pixel: observed, World: world);
                }).ToList()).ToList();

            var calibration = new DeviceCalibration(entries, entries, 100, 100);
            new DeviceCalibrator(calibration).Calibrate(images, CancellationToken.None);

            double before = DistanceError(images[0], p => p);
            double after = DistanceError(images[0], calibration.Correct);
            Assert.True(after < 0.1 * before, $"distance error {after:F2} µm after calibration, {before:F2} µm before");
            Assert.True(File.Exists(Path.Combine(SystemIO.Instance.LogDirectory, "Calibrate.log")));
        }
    }
}
