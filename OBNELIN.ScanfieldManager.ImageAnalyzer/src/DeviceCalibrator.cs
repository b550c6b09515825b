/*
 * Fits one rotation and offset per image, plus two piecewise-linear correction tables (one indexed
 * by pixel x, one by pixel y), from pixel positions paired with known world positions. Calibrate
 * makes one zeroed coefficient vector laid out as [angle, offsetX, offsetY] per image, followed by
 * Columns pairs and then Rows pairs. OptimizeRigidTransformation fits only the per-image terms
 * with the tables held fixed. Optimize then refines everything from that start with BFGS on the
 * summed squared error. Debug recomputes the same error and a finite-difference gradient at
 * vectors parsed from Calibrate.log.
 */
using GlmSharp;

using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;

namespace OBNELIN.ScanfieldManager.ImageAnalyzer
{
    public sealed class DeviceCalibrator
    {
        public DeviceCalibration DeviceCalibration { get; private set; }

        public DeviceCalibrator(DeviceCalibration deviceCalibration)
        {
            DeviceCalibration = deviceCalibration;
        }

        /// <summary>
        /// Fits only the 3 × imageCount rigid terms, starting from zero. The correction tables are
        /// read from coeffs rather than from the optimizer's vector, so they stay constant and get
        /// no gradient. The outer sequence is enumerated on every evaluation, so it must yield the
        /// images in the same order each time: image i owns coefficients 3i to 3i+2.
        /// </summary>
        private void OptimizeRigidTransformation(StreamWriter sw, Vector<double> coeffs, IEnumerable<IEnumerable<(PointF Pixel, dvec2 World)>> allPixelAndExpectedPositions, CancellationToken token)
        {
            int imageCount = allPixelAndExpectedPositions.Count();
            int coeffCount = imageCount * 3;

            // a and b are the cosine and sine of the angle times this scale, multiplied by
            // micronFactor / pixelFactor. A pixel scaled by 1e-4 and multiplied by a therefore
            // lands directly in the expected-position × 1e-6 scale.
            double micronPerPixel = ImageProcessor.ToMicronPerPixel(600.0);
            const double micronFactor = 1e-6;
            const double pixelFactor = 0.0001;

            int coeffIdx;

            // Each evaluation logs every image's angle in degrees and its offsets, then the error
            // and the smallest and largest gradient entry.
            Func<Vector<double>, (double Value, Vector<double> Grad)> objFunc = localCoeffs =>
            {
                token.ThrowIfCancellationRequested();
                double v = 0.0;
                Vector<double> grad = (Vector<double>)Vector<double>.Build.Dense(coeffCount);
                int columns = DeviceCalibration.Columns;
                float gridSpacingX = DeviceCalibration.GridSpacingX;
                float gridSpacingY = DeviceCalibration.GridSpacingY;

                int seriesIdx = 0;
                foreach (var pixelAndExpected in allPixelAndExpectedPositions)
                {
                    coeffIdx = 3 * seriesIdx;

                    double angle = localCoeffs[coeffIdx++];
                    double a = Math.Cos(angle) * micronPerPixel * micronFactor / pixelFactor;
                    double b = Math.Sin(angle) * micronPerPixel * micronFactor / pixelFactor;
                    double c = localCoeffs[coeffIdx++];
                    double d = localCoeffs[coeffIdx++];
                    sw.WriteLine($"{angle / Math.PI * 180.0}\t{c}\t{d}");

                    foreach (var (p, expectedPos) in pixelAndExpected)
                    {
                        double rx = p.X;
                        double ry = p.Y;

                        // Each pixel coordinate picks a table cell and a linear blend weight; for
                        // example rx = 250 with spacing 100 gives cell 2 and t = 0.5. A point in
                        // the last cell is extrapolated from the cell before it.
                        double ddx = rx / gridSpacingX;
                        int dix = Math.Min((int)ddx, columns - 2);
                        double t = ddx - dix;
                        coeffIdx = 3 * imageCount + 2 * dix;
                        double dx1 = (1 - t) * coeffs[coeffIdx] + t * coeffs[coeffIdx + 2];
                        double dx2 = (1 - t) * coeffs[coeffIdx + 1] + t * coeffs[coeffIdx + 3];

                        double ddy = ry / gridSpacingY;
                        int diy = Math.Min((int)ddy, DeviceCalibration.Rows - 2);
                        double u = ddy - diy;
                        coeffIdx = 3 * imageCount + 2 * (columns + diy);
                        double dy1 = (1 - u) * coeffs[coeffIdx] + u * coeffs[coeffIdx + 2];
                        double dy2 = (1 - u) * coeffs[coeffIdx + 1] + u * coeffs[coeffIdx + 3];

                        // Corrections are added in the pixel × 1e-4 scale, so a table value of
                        // 0.0002 moves the point by 2 pixels.
                        rx *= pixelFactor;
                        rx += dx1 + dy1;
                        ry *= pixelFactor;
                        ry += dx2 + dy2;

                        // Rotation plus offset. At angle 0, pixel y drives world x and pixel x
                        // drives world y.
                        double x = a * ry - b * rx + c;
                        double y = b * ry + a * rx + d;

                        // Residual in the expected × 1e-6 scale; v sums its squares over all
                        // points of all images.
                        double dx = x - expectedPos.x * micronFactor;
                        double dy = y - expectedPos.y * micronFactor;

                        v += dx * dx + dy * dy;

                        // grad
                        coeffIdx = 3 * seriesIdx;
                        // Because da/dangle = -b and db/dangle = a, dx/dangle = -b·ry - a·rx and
                        // dy/dangle = a·ry - b·rx. The offsets c and d enter x and y with slope 1.
                        grad[coeffIdx++] += 2 * dx * (-b * ry - a * rx) +
                                        2 * dy * (a * ry - b * rx);
                        grad[coeffIdx++] += 2 * dx;
                        grad[coeffIdx++] += 2 * dy;
                    }

                    seriesIdx++;
                }

                sw.WriteLine($"\t\t\t{v}\t{grad.Minimum()}\t{grad.Maximum()}");
                return (v, grad);
            };

            var f = ObjectiveFunction.Gradient(objFunc);
            // The arguments are the gradient, parameter and function-progress tolerances and the
            // iteration cap.
            var minimizer = new BfgsMinimizer(1e-9, 1e-6, 1e-6, 1500);

            // Every angle and offset starts at zero, whatever coeffs held.
            var result = minimizer.FindMinimum(f, Vector<double>.Build.Dense(coeffCount));
            var min = result.MinimizingPoint;

            sw.WriteLine($"Reason={result.ReasonForExit}, Value@Min={result.FunctionInfoAtMinimum.Value}, Iterations={result.Iterations}");

            // 最適化結果に反映.
            coeffIdx = 0;
            // coeffs is dense, so AsArray exposes its storage and this writes the fitted values
            // into coeffs in place. The table entries after them are left untouched.
            Array.Copy(min.AsArray(), 0, coeffs.AsArray(), coeffIdx, min.Count);

            // ログ出力
            sw.WriteLine();
            coeffIdx = 0;
            for (int imageNo = 0; imageNo < imageCount; imageNo++)
            {
                // Offsets are divided by micronFactor to show them in the units of the expected
                // positions.
                sw.WriteLine($"Rotation={coeffs[coeffIdx++] / Math.PI * 180.0}, Offset={coeffs[coeffIdx++] / micronFactor} / {coeffs[coeffIdx++] / micronFactor}");
            }

            sw.WriteLine();
            sw.WriteLine("Correction X");
            for (int col = 0; col < DeviceCalibration.Columns; col++)
            {
                // Each line is one table entry's x and y shift, divided by pixelFactor to show
                // pixels.
                sw.WriteLine($"{coeffs[coeffIdx++] / pixelFactor}\t{coeffs[coeffIdx++] / pixelFactor}");
            }

            sw.WriteLine();
            sw.WriteLine("Correction Y");
            for (int row = 0; row < DeviceCalibration.Rows; row++)
            {
                sw.WriteLine($"{coeffs[coeffIdx++] / pixelFactor}\t{coeffs[coeffIdx++] / pixelFactor}");
            }
        }

        /// <summary>
        /// Refines all coefficients at once, starting from the current coeffs and writing the
        /// minimum back into them. The objective matches the rigid fit's but reads the tables from
        /// the optimizer's vector, so the gradient covers them too.
        /// </summary>
        private void Optimize(StreamWriter sw, Vector<double> coeffs, IEnumerable<IEnumerable<(PointF Pixel, dvec2 World)>> allPixelAndExpectedPositions, CancellationToken token)
        {
            int imageCount = allPixelAndExpectedPositions.Count();
            int coeffCount = imageCount * 3 + 2 * (DeviceCalibration.Columns + DeviceCalibration.Rows);

            double micronPerPixel = ImageProcessor.ToMicronPerPixel(600.0);
            const double micronFactor = 1e-6;
            const double pixelFactor = 0.0001;

            int coeffIdx;

            Func<Vector<double>, (double Value, Vector<double> Grad)> objFunc = localCoeffs =>
            {
                token.ThrowIfCancellationRequested();
                double v = 0.0;
                Vector<double> grad = (Vector<double>)Vector<double>.Build.Dense(coeffCount);
                int columns = DeviceCalibration.Columns;
                float gridSpacingX = DeviceCalibration.GridSpacingX;
                float gridSpacingY = DeviceCalibration.GridSpacingY;

                int seriesIdx = 0;
                foreach (var pixelAndExpected in allPixelAndExpectedPositions)
                {
                    coeffIdx = 3 * seriesIdx;

                    double angle = localCoeffs[coeffIdx++];
                    double a = Math.Cos(angle) * micronPerPixel * micronFactor / pixelFactor;
                    double b = Math.Sin(angle) * micronPerPixel * micronFactor / pixelFactor;
                    double c = localCoeffs[coeffIdx++];
                    double d = localCoeffs[coeffIdx++];

                    foreach (var (p, expectedPos) in pixelAndExpected)
                    {
                        double rx = p.X;
                        double ry = p.Y;

                        // With Columns = 5, ddx = 4.2 gives dix = min(4, 3) = 3 and t = 1.2,
                        // extrapolating from entries 3 and 4. Because (int) truncates toward zero,
                        // ddx = -0.3 lands in cell 0 with t = -0.3. Columns and Rows must be at
                        // least 2, because entries dix and dix + 1 are both read.
                        double ddx = rx / gridSpacingX;
                        int dix = Math.Min((int)ddx, columns - 2);
                        double t = ddx - dix;
                        coeffIdx = 3 * imageCount + 2 * dix;
                        double dx1 = (1 - t) * localCoeffs[coeffIdx] + t * localCoeffs[coeffIdx + 2];
                        double dx2 = (1 - t) * localCoeffs[coeffIdx + 1] + t * localCoeffs[coeffIdx + 3];

                        double ddy = ry / gridSpacingY;
                        int diy = Math.Min((int)ddy, DeviceCalibration.Rows - 2);
                        double u = ddy - diy;
                        // The row table begins right after the Columns pairs of the column table.
                        coeffIdx = 3 * imageCount + 2 * (columns + diy);
                        double dy1 = (1 - u) * localCoeffs[coeffIdx] + u * localCoeffs[coeffIdx + 2];
                        double dy2 = (1 - u) * localCoeffs[coeffIdx + 1] + u * localCoeffs[coeffIdx + 3];

                        // In either table, even-offset entries shift scaled pixel x and odd-offset
                        // entries shift scaled pixel y.
                        rx *= pixelFactor;
                        rx += dx1 + dy1;
                        ry *= pixelFactor;
                        ry += dx2 + dy2;

                        double x = a * ry - b * rx + c;
                        double y = b * ry + a * rx + d;

                        double dx = x - expectedPos.x * micronFactor;
                        double dy = y - expectedPos.y * micronFactor;

                        v += dx * dx + dy * dy;

                        // grad
                        coeffIdx = 3 * seriesIdx;
                        grad[coeffIdx++] += 2 * dx * (-b * ry - a * rx) +
                                        2 * dy * (a * ry - b * rx);
                        grad[coeffIdx++] += 2 * dx;
                        grad[coeffIdx++] += 2 * dy;

                        // Chain rule into the column table: v changes with scaled pixel x by
                        // 2(-b·dx + a·dy) and with scaled pixel y by 2(a·dx + b·dy). Each of the
                        // two neighbouring entries takes its share with weight 1 - t or t.
                        coeffIdx = 3 * imageCount + 2 * dix;
                        grad[coeffIdx] += 2 * (1 - t) * (-b * dx + a * dy);
                        grad[coeffIdx + 2] += 2 * t * (-b * dx + a * dy);
                        grad[coeffIdx + 1] += 2 * (1 - t) * (a * dx + b * dy);
                        grad[coeffIdx + 3] += 2 * t * (a * dx + b * dy);

                        // The same split for the row table, with weight u.
                        coeffIdx = 3 * imageCount + 2 * (columns + diy);
                        grad[coeffIdx] += 2 * (1 - u) * (-b * dx + a * dy);
                        grad[coeffIdx + 2] += 2 * u * (-b * dx + a * dy);
                        grad[coeffIdx + 1] += 2 * (1 - u) * (a * dx + b * dy);
                        grad[coeffIdx + 3] += 2 * u * (a * dx + b * dy);
                    }

                    seriesIdx++;
                }

                // Unlike the rigid fit, evaluations here log only the error and the gradient
                // extremes.
                sw.WriteLine($"\t\t\t{v}\t{grad.Minimum()}\t{grad.Maximum()}");
                return (v, grad);
            };

            var f = ObjectiveFunction.Gradient(objFunc);
            var minimizer = new BfgsMinimizer(1e-12, 1e-10, 1e-10, 1000);

            // Starts from the rigid result, with the tables at their current values.
            var result = minimizer.FindMinimum(f, coeffs);
            var min = result.MinimizingPoint;

            sw.WriteLine($"Reason={result.ReasonForExit}, Value@Min={result.FunctionInfoAtMinimum.Value}, Iterations={result.Iterations}");

            // 最適化結果に反映.
            coeffIdx = 0;
            Array.Copy(min.AsArray(), 0, coeffs.AsArray(), coeffIdx, min.Count);

            // ログ出力
            sw.WriteLine();

            coeffIdx = 0;
            for (int imageNo = 0; imageNo < imageCount; imageNo++)
            {
                sw.WriteLine($"Rotation={coeffs[coeffIdx++] / Math.PI * 180.0}, Offset={coeffs[coeffIdx++] / micronFactor} / {coeffs[coeffIdx++] / micronFactor}");
            }

            sw.WriteLine();
            sw.WriteLine("Correction X");
            for (int col = 0; col < DeviceCalibration.Columns; col++)
            {
                sw.WriteLine($"{coeffs[coeffIdx++] / pixelFactor}\t{coeffs[coeffIdx++] / pixelFactor}");
            }

            sw.WriteLine();
            sw.WriteLine("Correction Y");
            for (int row = 0; row < DeviceCalibration.Rows; row++)
            {
                sw.WriteLine($"{coeffs[coeffIdx++] / pixelFactor}\t{coeffs[coeffIdx++] / pixelFactor}");
            }
        }

        /// <summary>
        /// Runs the two fits in order on one coefficient vector, then copies the table part into
        /// DeviceCalibration. The rigid fit must come first because it supplies the start point for
        /// the full fit. Cancelling the token throws from inside an evaluation before any table is
        /// written, so DeviceCalibration keeps its old tables. Calibrate.log in
        /// SystemIO.Instance.LogDirectory is overwritten on each call.
        /// </summary>
        public void Calibrate(IEnumerable<IEnumerable<(PointF Pixel, dvec2 World)>> allPixelAndExpectedPositions, CancellationToken token)
        {
            using (StreamWriter sw = new StreamWriter(Path.Combine(SystemIO.Instance.LogDirectory, "Calibrate.log")))
            {
                int imageCount = allPixelAndExpectedPositions.Count();

                int coeffCount = imageCount * 3 + 2 * (DeviceCalibration.Columns + DeviceCalibration.Rows);
                // All zero: rigid terms start at zero and the tables start with no correction.
                Vector<double> coeffs = (Vector<double>)Vector<double>.Build.Dense(coeffCount);

                OptimizeRigidTransformation(sw, coeffs, allPixelAndExpectedPositions, token);
                Optimize(sw, coeffs, allPixelAndExpectedPositions, token);

                const double pixelFactor = 0.0001;
                // Skips the per-image terms and reads Columns pairs, then Rows pairs, in the order
                // the objective indexes them. Dividing by pixelFactor stores pixels, so 0.0002
                // becomes 2.
                int correctionCoeffIndex = 3 * imageCount;

                for (int col = 0; col < DeviceCalibration.Columns; col++)
                {
                    DeviceCalibration.CorrectionTableX[col] = new PointF((float)(coeffs[correctionCoeffIndex++] / pixelFactor),
                                                                         (float)(coeffs[correctionCoeffIndex++] / pixelFactor));
                }

                for (int row = 0; row < DeviceCalibration.Rows; row++)
                {
                    DeviceCalibration.CorrectionTableY[row] = new PointF((float)(coeffs[correctionCoeffIndex++] / pixelFactor),
                                                                         (float)(coeffs[correctionCoeffIndex++] / pixelFactor));
                }
            }
        }

        /// <summary>
        /// Evaluates Optimize's error function, without its gradient, at coefficient vectors read
        /// from Calibrate.log in the working directory. Each vector, its value and a
        /// forward-difference gradient go to Gradient.log, giving numbers to set beside the
        /// analytic gradient.
        /// </summary>
        public void Debug(IEnumerable<IEnumerable<(PointF Pixel, dvec2 World)>> allPixelAndExpectedPositions)
        {
            int imageCount = allPixelAndExpectedPositions.Count();
            int coeffCount = imageCount * 3 + 2 * (DeviceCalibration.Columns + DeviceCalibration.Rows);

            double micronPerPixel = ImageProcessor.ToMicronPerPixel(600.0);

            const double micronFactor = 1e-6;
            const double pixelFactor = 0.0001;

            Func<Vector<double>, double> objFunc = localCoeffs =>
            {
                double v = 0.0;
                int columns = DeviceCalibration.Columns;
                float gridSpacingX = DeviceCalibration.GridSpacingX;
                float gridSpacingY = DeviceCalibration.GridSpacingY;

                int coeffIdx;

                int seriesIdx = 0;
                foreach (var pixelAndExpected in allPixelAndExpectedPositions)
                {
                    coeffIdx = 3 * seriesIdx;

                    double angle = localCoeffs[coeffIdx++];
                    double a = Math.Cos(angle) * micronPerPixel * micronFactor / pixelFactor;
                    double b = Math.Sin(angle) * micronPerPixel * micronFactor / pixelFactor;
                    double c = localCoeffs[coeffIdx++];
                    double d = localCoeffs[coeffIdx++];

                    foreach (var (p, expectedPos) in pixelAndExpected)
                    {
                        double rx = p.X;
                        double ry = p.Y;

                        double ddx = rx / gridSpacingX;
                        int dix = Math.Min((int)ddx, columns - 2);
                        double t = ddx - dix;
                        coeffIdx = 3 * imageCount + 2 * dix;
                        double dx1 = (1 - t) * localCoeffs[coeffIdx] + t * localCoeffs[coeffIdx + 2];
                        double dx2 = (1 - t) * localCoeffs[coeffIdx + 1] + t * localCoeffs[coeffIdx + 3];

                        double ddy = ry / gridSpacingY;
                        int diy = Math.Min((int)ddy, DeviceCalibration.Rows - 2);
                        double u = ddy - diy;
                        coeffIdx = 3 * imageCount + 2 * (columns + diy);
                        double dy1 = (1 - u) * localCoeffs[coeffIdx] + u * localCoeffs[coeffIdx + 2];
                        double dy2 = (1 - u) * localCoeffs[coeffIdx + 1] + u * localCoeffs[coeffIdx + 3];

                        rx *= pixelFactor;
                        rx += dx1 + dy1;
                        ry *= pixelFactor;
                        ry += dx2 + dy2;

                        double x = a * ry - b * rx + c;
                        double y = b * ry + a * rx + d;

                        double dx = x - expectedPos.x * micronFactor;
                        double dy = y - expectedPos.y * micronFactor;

                        v += dx * dx + dy * dy;
                    }

                    seriesIdx++;
                }

                return v;
            };

            using (StreamWriter sw = new StreamWriter("Gradient.log"))
            {
                // Reads ten lines after the first 1683. The first coeffCount tab-separated fields
                // of each line are parsed as one coefficient vector.
                int skipCount = 1683;
                int takeCount = 10;
                foreach (string line in File.ReadAllLines("Calibrate.log").Skip(skipCount).Take(takeCount))
                {
                    Vector<double> localCoeffs = (Vector<double>)Vector<double>.Build.Dense(coeffCount);
                    localCoeffs.SetValues(line.Split('\t').Take(coeffCount).Select(s => double.Parse(s)).ToArray());
                    double val = objFunc(localCoeffs);

                    // Forward difference per coefficient: (v(x + 1e-10·e_i) - v(x)) / 1e-10. The
                    // entry is restored afterwards, so each step perturbs only one coefficient.
                    const double d = 1e-10;
                    Vector<double> grad1 = (Vector<double>)Vector<double>.Build.Dense(coeffCount);
                    for (int i = 0; i < coeffCount; i++)
                    {
                        double t = localCoeffs[i];
                        localCoeffs[i] += d;
                        double val1 = objFunc(localCoeffs);
                        grad1[i] = (val1 - val) / d;

                        localCoeffs[i] = t;
                    }

                    // One line per vector: coefficients, then the value, then the gradient, with
                    // double tabs between the three groups.
                    sw.Write(string.Join("\t", localCoeffs.AsArray()));
                    sw.Write($"\t\t{val}\t\t");
                    sw.WriteLine(string.Join("\t", grad1.AsArray()));
                }
            }
        }
    }
}
