/*
 * Measures the Z focus error of each group of crosses on a calibration plate and turns it into a Z
 * correction table and a pass/fail result. DoAnalysis first assigns the detected crosses to a
 * column/row grid. For each group with four crosses it takes an intensity profile across the
 * group's lines, normalizes it, fits a parabola to each bright hill, and labels the hill with a
 * line ID. It then finds the line where the mark width is smallest, which is the focus position.
 * CalculateErrorTables and DetermineCalibrationResult read the FocusResults and statistics that
 * DoAnalysis fills, so they must run after it.
 */
using GlmSharp;

using OBNELIN.ScanfieldManager.ImageAnalyzer;
using OBNELIN.SPICE3.Utils;

using MathNet.Numerics;


using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// Works in three unit systems: profile pixels within a hill, line IDs (signed line offsets
    /// from the profile centre) inside DetermineFocus, and Rayleighs after DoAnalysis scales the
    /// result by RayleighsPerLine.
    /// </summary>
    public class ZCalibrationAnalyzer : PlateAnalyzer
    {
        private ZCalibrationSettings CalibrationSettings => _calibrationSettings as ZCalibrationSettings;

        /// <summary>
        /// Indexed [column, row]. It stays 0×0 until FindCrossesAndAssignToGroups replaces it with
        /// a grid sized from the plate design.
        /// </summary>
        public List<FeatureResult>[,] CrossesByGroup { get; private set; } = new List<FeatureResult>[0, 0];

        /// <summary>
        /// Map containing the center coordinates of the groups in LOCATION units and the Z focus position in RAYLEIGH units.
        /// </summary>
        public List<LocationValue1D> FocusPositionMap { get; private set; } = new List<LocationValue1D>();

        /// <summary>
        /// Local data related to calibration
        /// </summary>
        public List<LocationFocusResult> FocusResults { get; private set; } = new List<LocationFocusResult>();

        /// <summary>
        /// Both statistics receive one value per group whose focus was found, so their Count is the
        /// number of successful groups.
        /// </summary>
        public Statistics FocusPositionStatistics { get; private set; } = new Statistics();

        public Statistics MarkWidthStatistics { get; private set; } = new Statistics();

        public ZCalibrationAnalyzer(WorkspaceSetup workspaceSetup, SettingsBase calibrationSettings, Plate plate)
            : base(workspaceSetup, calibrationSettings, plate)
        {
        }

        /// <summary>
        /// Converts one line step into Rayleighs. For example, RangeInRayleighs 10 over LineCount
        /// 11 gives 10 / 10 = 1 Rayleigh per line.
        /// </summary>
        private double RayleighsPerLine => CalibrationSettings.RangeInRayleighs / (CalibrationSettings.LineCount - 1);

        /// <summary>
        /// Used at two levels. Per hill, FocusPosition is a pixel index and MeasuredMarkWidth is in
        /// pixels. Per group, FocusPosition is in line units (later Rayleighs) and
        /// MeasuredMarkWidth is in microns.
        /// </summary>
        public class FocusResult
        {
            public double FocusPosition { get; set; }

            public double FocusValue { get; set; }

            public double MeasuredMarkWidth { get; set; }

            public double ProfileValue { get; set; }

            public override string ToString() => $"FocusPosition={FocusPosition}" +
                $", FocusValue={FocusValue}" +
                $", MeasuredMarkWidth={MeasuredMarkWidth}" +
                $", ProfileValue={ProfileValue}";
        }

        /// <summary>
        /// Pairs a group's grid location with its focus result so that error tables can place the
        /// value at the group's design position.
        /// </summary>
        public class LocationFocusResult
        {
            public int Column { get; set; }

            public int Row { get; set; }

            public FocusResult FocusResult { get; set; }

            public override string ToString() => $"Column={Column}, Row={Row}, FocusResult={FocusResult}";
        }

        /// <summary>
        /// Snaps each cross to the nearest grid cell by its workspace position. It throws
        /// ArithmeticException if a cross falls outside the grid or if any cell collects more than
        /// four crosses.
        /// </summary>
        private void FindCrossesAndAssignToGroups()
        {
            // The workspace conversion is skipped when no crosses are found. In that case every
            // group list stays empty.
            var features = _processor.FindCrosses(CalibrationSettings.CrossLength, CalibrationSettings.CrossWidth).ToArray();

            if (features.Length > 0)
                _processor.ConvertToWorkspace(features);

            // Initialize a new crosses-by-group multidimensional list
            CrossesByGroup = new List<FeatureResult>[_plate.DesignParameters.Columns, _plate.DesignParameters.Rows];
            for (var row = 0; row < _plate.DesignParameters.Rows; row++)
            {
                for (var column = 0; column < _plate.DesignParameters.Columns; column++)
                {
                    CrossesByGroup[column, row] = new List<FeatureResult>();
                }
            }

            // Assign crosses to the nearest group
            foreach (var feature in features)
            {
                // Example: with Feature0.x = 0 and Pitch.x = 10, a cross at x = 19.6 gives 1.96,
                // which rounds to column 2.
                var column = (int)Math.Round((feature.ActualWorkspacePosition.x - _plate.DesignParameters.Feature0.x) / _plate.DesignParameters.Pitch.x);
                var row = (int)Math.Round((feature.ActualWorkspacePosition.y - _plate.DesignParameters.Feature0.y) / _plate.DesignParameters.Pitch.y);

                if (column < 0 || column >= _plate.DesignParameters.Columns || row < 0 || row >= _plate.DesignParameters.Rows)
                {
                    var message = $"Could not correctly assign the cross at camera X={feature.ActualCameraPosition.x} Y={feature.ActualCameraPosition.y} to its group:\n" +
                        $"Column {column} and row {row} is outside the legal range of [0;{_plate.DesignParameters.Columns - 1}] and [0;{_plate.DesignParameters.Rows - 1}], respectively";

                    throw new ArithmeticException(message);
                }

                CrossesByGroup[column, row].Add(feature);
            }

            // Analyze grouping consistency
            for (var row = 0; row < _plate.DesignParameters.Rows; row++)
            {
                for (var column = 0; column < _plate.DesignParameters.Columns; column++)
                {
                    var n = CrossesByGroup[column, row].Count;

                    // Four or fewer crosses are accepted here. DoAnalysis later skips groups with
                    // fewer than four, so only full groups of exactly four are measured.
                    if (n <= 4)
                        continue;

                    var message = $"Incorrect assignment: group at column {column} and row {row} contains {n} crosses, which is greater than the maximum number of 4";

                    throw new ArithmeticException(message);
                }
            }
        }

        /// <summary>
        /// Rescales the profile in two passes so that the background sits near 0 and the highest
        /// peak is exactly 1. Both hill detection and the 0.86 width level depend on this scale.
        /// </summary>
        private static void NormalizeProfile(double[] profile)
        {
            // First pass subtracts the mean and divides by (max − mean). A constant profile makes
            // that divisor zero.
            var average = profile.Average();
            var factor = 1.0 / (profile.Max() - average);

            for (var i = 0; i < profile.Length; ++i)
            {
                profile[i] = factor * (profile[i] - average);
            }

            // After the first pass the mean is 0, so at least one sample is ≤ 1/8 and this Average
            // has values to work on. The mean of these low samples serves as the background level
            // for the second pass.
            average = profile.Where(n => n <= 1.0 / 8).Average();
            factor = 1.0 / (profile.Max() - average);

            for (var i = 0; i < profile.Length; ++i)
            {
                profile[i] = factor * (profile[i] - average);
            }
        }

        /// <summary>
        /// Carries the per-profile constants that InferLineIDFromPosition needs. It is passed by
        /// ref so it is not copied for each hill.
        /// </summary>
        struct FocusAnalysis
        {
            public ZCalibrationAnalyzer self;
            public int centerPosition;
            public double lineSpacingInPixel;
            public int centerLineID;
        }

        /// <summary>
        /// Turns a hill's pixel position into a signed line ID relative to the profile centre, or
        /// returns false if the hill does not sit near a line. Example: centre 100, spacing 20,
        /// position 141 gives 2.05, so ID 2; position 150 gives 2.5, which is rejected.
        /// </summary>
        private bool InferLineIDFromPosition(out int lineID, double position, ref FocusAnalysis a)
        {
            double _lineID = (position - a.centerPosition) / a.lineSpacingInPixel;
            lineID = (int) Math.Round(_lineID);

            if (Math.Abs(_lineID - lineID) > 0.2)
            {
                Calibrations.MarkerAPI.Logger.Warn($"Cannot determine line ID with sufficient confidence: LineID {_lineID:F2} is too far from the nearest integer value. Ignoring.");
                return false;
            }

            // The permitted range is [−centerLineID, LineCount − centerLineID − 1]. For LineCount
            // 11 this is [−5, 5]; for LineCount 10 it is [−4, 5].
            if (lineID < -a.centerLineID || lineID >= CalibrationSettings.LineCount - a.centerLineID)
            {
                Calibrations.MarkerAPI.Logger.Warn($"Could not correctly determine line ID: {lineID} is outside the permissible range of [{-a.centerLineID}; {CalibrationSettings.LineCount - a.centerLineID - 1}]. Ignoring.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lazily yields one (lineID, FocusResult) per usable hill, in profile order. A hill is a
        /// run of samples at or above 1/8 of the normalized peak.
        /// </summary>
        private IEnumerable<(int, FocusResult)> DetermineFocusValues(double[] profile)
        {
            // The centre line ID uses integer division, so an even LineCount puts one more line on
            // the positive side.
            var analysis = new FocusAnalysis
            {
                self = this,
                centerLineID = (CalibrationSettings.LineCount - 1) / 2,
                centerPosition = profile.Length / 2,
                lineSpacingInPixel = _processor.ConvertToPixel(CalibrationSettings.LineSpacing)
            };

            var y = 0;

            // After the inner loop ends a hill, the outer ++x skips one sample. That sample is
            // below the threshold, so no hill start is missed.
            for (int x = 0; x < profile.Length; ++x)
            {
                // Continue in non-peak sections
                if (profile[x] < 0.125)
                    continue;

                // Mark start of hills
                y = x;

                // Iterate to end of hills
                for (; x < profile.Length && profile[x] >= 1.0 / 8; ++x) ;

                // The hill covers [y, x). The inner loop leaves x at the first sample below the
                // threshold, or at the end of the profile.
                var width = x - y;

                // A quadratic fit needs at least three points, so narrower hills are dropped.
                if (width < 3)
                    continue;

                // Fit 2nd order polynominal to hill data
                var hillFit = Fit.Polynomial(Enumerable.Range(y, width).Select(n => (double)n).ToArray(), profile.Skip(y).Take(width).ToArray(), 2, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);

                // Derive focus position
                var focusPosition = -0.5 * hillFit[1] / hillFit[2];

                // Interpolate profile value
                var profileValue = hillFit[0] + hillFit[1] * focusPosition + hillFit[2] * focusPosition * focusPosition;

                // The vertex of the fit, −b/(2c), is the hill's peak pixel. Example: samples 0.5,
                // 1, 0.5 at x = 10, 11, 12 give a = −59.5, b = 11, c = −0.5, vertex 11 and
                // profileValue 1.
                if (!InferLineIDFromPosition(out var lineID, focusPosition, ref analysis)) continue;

                // D is the discriminant of a + bx + cx² = 0.86·profileValue, that is, where the
                // hill falls to 86% of its peak. In the example, D = 121 − 4·(−60.36)·(−0.5) =
                // 0.28.
                var D = hillFit[1] * hillFit[1] - 4 * (hillFit[0] - 0.86 * profileValue) * hillFit[2];

                if (D < 0)
                {
                    Calibrations.MarkerAPI.Logger.Warn($"Unreasonable line fit: discriminant of line={lineID} should be positive, but is {D}. Skipping.");
                    continue;
                }

                // The distance between the two 86% crossings is √D/|c|. With c negative, this
                // expression is positive. In the example it is 0.529 / 0.5 ≈ 1.058 pixels.
                var measuredMarkWidth = -1.0 * Math.Sqrt(D) / hillFit[2];
                // focusPosition2 is one 86% crossing; in the example, (−11 + 0.529)/(−1) ≈ 10.47.
                // The slope of the fit there, focusValue, works out algebraically to √D.
                var focusPosition2 = (-hillFit[1] + Math.Sqrt(D)) / (2 * hillFit[2]);
                var focusValue = hillFit[1] + 2 * hillFit[2] * focusPosition2;

                yield return (
                    lineID,
                    new FocusResult
                    {
                        FocusPosition = focusPosition,
                        ProfileValue = profileValue,
                        FocusValue = focusValue,
                        MeasuredMarkWidth = measuredMarkWidth
                    });
            }
        }

        /// <summary>
        /// Finds the line where the per-line mark width has its minimum. It looks for the widest
        /// valley in the widths, fits a polynomial over it, and interpolates the width at the
        /// minimum. It returns null when no unique valley exists or when the fitted minimum falls
        /// outside it.
        /// </summary>
        private FocusResult DetermineFocus(IEnumerable<(int, FocusResult)> items)
        {
            var focusPosition = double.NaN;
            // The fit's x values are the integer line IDs, and its y values are the hill widths in
            // pixels.
            var focusPositions = items.Select(n => (double) n.Item1).ToArray();
            var profileValues = items.Select(n => n.Item2.MeasuredMarkWidth).ToArray();

            IEnumerable<(int, int)> funcGetIndexPairs(double[] data)
            {
                int[] idxList = Enumerable.Range(0, items.Count()).ToArray();

                // Builds every index pair (n, m) with at least one sample between them. Item3 is
                // the span m − n.
                var pairs = idxList.SelectMany(n => idxList, (n, m) => (n, m, m - n))
                    .Where(n => n.n + 1 < n.m);

                // Keeps only pairs whose inner values all lie below both endpoints, which marks a
                // valley. Pairs are ordered widest first, then by the larger endpoint sum. Each
                // pair becomes (start index, count). Example: widths [5, 3, 2, 3, 6] give the pair
                // (0, 4), which becomes (0, 5).
                var filteredPairs = pairs.Where(n => data.Skip(n.n + 1).Take(n.Item3 - 1).Max() < Math.Min(data[n.n], data[n.m]))
                    .OrderByDescending(n => n.Item3)
                    .ThenByDescending(o => data[o.Item1] + data[o.Item2])
                    .Select(o => (o.Item1, o.Item3 + 1));

                return filteredPairs;
            }

            var indexPairs = funcGetIndexPairs(profileValues).ToList();

            var pair = indexPairs.FirstOrDefault();

            // An empty pair list yields the default (0, 0) and fails here. If several valleys
            // share the widest span, the result is ambiguous and null is returned.
            if (pair.Item2 > 2 && indexPairs.Where(n => n.Item2 == pair.Item2).Count() == 1)
            {
                var fpData = focusPositions.Skip(pair.Item1).Take(pair.Item2).ToArray();
                var mwData = profileValues.Skip(pair.Item1).Take(pair.Item2).ToArray();

                // The fit order drops from fourth to third to second. Each higher order returns
                // NaN when it has too few points or no suitable minimum.
                focusPosition = Determine4thOrderFit(fpData, mwData);

                if (double.IsNaN(focusPosition))
                {
                    focusPosition = Determine3rdOrderFit(fpData, mwData);

                    if (double.IsNaN(focusPosition))
                    {
                        focusPosition = Determine2ndOrderFit(fpData, mwData);
                    }
                }

                // Only a valid FP, if within the range of the fitted data
                if (!double.IsNaN(focusPosition) && focusPosition > fpData[0] && focusPosition < fpData[fpData.Length - 1])
                {
                    // The two items whose line IDs lie nearest the focus give a linear
                    // interpolation of width at the focus. The slice holds at least three items,
                    // so two always exist.
                    var closestMaxima = items.OrderBy(n => Math.Abs(n.Item1 - focusPosition)).Take(2).ToArray();
                    var measuredMarkWidth = closestMaxima[1].Item2.MeasuredMarkWidth - closestMaxima[0].Item2.MeasuredMarkWidth;

                    measuredMarkWidth /= closestMaxima[1].Item1 - closestMaxima[0].Item1;
                    measuredMarkWidth *= focusPosition - closestMaxima[0].Item1;
                    measuredMarkWidth += closestMaxima[0].Item2.MeasuredMarkWidth;

                    // The interpolated width is still in pixels at this point and is converted to
                    // microns here.
                    measuredMarkWidth = _processor.ConvertToMicron((float)measuredMarkWidth);

                    return new FocusResult
                    {
                        FocusPosition = focusPosition,
                        FocusValue = double.NaN,
                        MeasuredMarkWidth = measuredMarkWidth
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// The profile spans (LineCount + 1) line spacings, two more than the LineCount − 1 gaps
        /// between the outermost lines. It is sampled across 80% of the line length.
        /// </summary>
        protected FocusResult CalculateFocusOfGroup(IEnumerable<FeatureResult> corners, double rotation)
        {
            // Create intensity profile
            var profile = _processor.GetProfile(corners, rotation, CalibrationSettings.LineSpacing * (CalibrationSettings.LineCount + 1), 0.8 * CalibrationSettings.LineLength);

            // Normalize intensity profile
            NormalizeProfile(profile);


            // Find and enumerate all hills as first part of a heuristic approach
            var hills = DetermineFocusValues(profile)
                .ToArray();

            // Returns null when no focus can be determined. DoAnalysis then logs NaN for the
            // group.
            var focusResult = DetermineFocus(hills);

            return focusResult;
        }

        /// <summary>
        /// Clears all result collections first, so repeated calls do not accumulate results. Groups
        /// are processed from the top row down, and the logged tables print in that order.
        /// </summary>
        protected override void DoAnalysis()
        {
            FocusPositionMap.Clear();
            FocusResults.Clear();
            FocusPositionStatistics.Clear();
            MarkWidthStatistics.Clear();

            FindCrossesAndAssignToGroups();

            var sbFP = new StringBuilder("Focus positions [lines]\n");
            var sbMW = new StringBuilder("Measured mark widths\n");
            var debugProfileAnnotationsDirectory = Path.Combine(DebugConfiguration.Instance.ZCalibrationDirectory, "Profile annotations " + DateTime.Now.ToString("yyyyMMddHHmmss"));

            var errorCount = 0;
            // Uses integer division. An 11×11 grid gives 121 / 10 = 12 allowed errors, while a
            // grid with fewer than 10 groups gives 0, so its first exception aborts the analysis.
            var errorLimit = _plate.DesignParameters.Columns * _plate.DesignParameters.Rows / 10;

            for (var row = _plate.DesignParameters.Rows - 1; row >= 0; --row)
            {
                for (var column = 0; column < _plate.DesignParameters.Columns; ++column)
                {
                    FocusResult focusResult = null;

                    try
                    {
                        // The rotation is negated before use. Groups with fewer than four crosses
                        // are logged as NaN without an attempt.
                        focusResult = CrossesByGroup[column, row].Count >= 4 ? CalculateFocusOfGroup(CrossesByGroup[column, row], -_transformationResult.Rotation) : null;
                    }
                    catch (Exception e)
                    {
                        Calibrations.MarkerAPI.Logger.Warn(e, $"Cannot calculate focus for group @ column={column} row={row} for the following reason:");

                        if (++errorCount >= errorLimit)
                        {
                            Calibrations.MarkerAPI.Logger.Error($"Terminating Z calibration: Detected {errorCount} errors, which exceeds the maximum permissible limit");

                            throw new ApplicationException($"Detected {errorCount} errors, which exceeds the maximum permissible limit");
                        }
                    }

                    if (focusResult != null)
                    {
                        // The leading space in each format keeps positive cells aligned with
                        // negative ones. The NaN placeholders have the same widths: " %nan" is 5
                        // characters, like " 0.00", and "   %nan" is 7, like " 000.00".
                        sbFP.Append($"{focusResult.FocusPosition: 0.00;-0.00;};");
                        sbMW.Append($"{focusResult.MeasuredMarkWidth: 000.00;-000.00;};");

                        // This runs before FocusPosition is scaled, so the annotation file name
                        // carries the focus in line units.
                        if (DebugConfiguration.Instance.ProduceZCalibrationProfileAnnotations)
                        {
                            var annotationPath = Path.Combine(DebugConfiguration.Instance.ZCalibrationDirectory, "tmp.png");
                            var targetPath = Path.Combine(debugProfileAnnotationsDirectory, $"ZCal_Annotation_R{row:D3}_C{column:D3}_FP={focusResult.FocusPosition:F2}_FV={focusResult.FocusValue:F2}_SD={focusResult.MeasuredMarkWidth:F2}.png");

                            if (File.Exists(annotationPath))
                            {
                                Directory.CreateDirectory(debugProfileAnnotationsDirectory);
                                File.Move(annotationPath, targetPath);
                            }
                        }

                        // From here on, FocusPosition is in Rayleighs, and the map, results and
                        // statistics all store that value.
                        focusResult.FocusPosition *= RayleighsPerLine;

                        FocusPositionMap.Add(new LocationValue1D
                        {
                            Column = column,
                            Row = row,
                            Value = focusResult.FocusPosition
                        });

                        FocusResults.Add(new LocationFocusResult { Column = column, Row = row, FocusResult = focusResult });

                        FocusPositionStatistics.Add(focusResult.FocusPosition);
                        MarkWidthStatistics.Add(focusResult.MeasuredMarkWidth);
                    }
                    else
                    {
                        sbFP.Append(" %nan;");
                        sbMW.Append("   %nan;");
                    }
                }

                sbFP.AppendLine();
                sbMW.AppendLine();
            }

            Calibrations.MarkerAPI.Logger.Info(sbFP.ToString());
            Calibrations.MarkerAPI.Logger.Info(sbMW.ToString());
        }

        /// <summary>
        /// Only logs a warning. No scale errors are produced for this calibration.
        /// </summary>
        protected override void CalculateScaleErrors()
        {
            Calibrations.MarkerAPI.Logger.Warn("Scale error calculation skipped (not yet implemented for this calibration type).");
        }

        /// <summary>
        /// Builds a single Z error table that spans the included groups. It writes one correction
        /// per group found in FocusResults and leaves the other groups unset.
        /// </summary>
        protected override void CalculateErrorTables()
        {
            var deltaZInBits = ZCalibrationDesigner.GetDeltaZInBits(_plate.DesignParameters);
            var transform = _workspaceSetup.ScanController.FieldTransform;
            dvec2 offset = _workspaceSetup.ScanController.Offset.xy;
            var includedGroups = ZCalibrationDesigner.GetIncludedGroups(_plate.DesignParameters);
            // Component-wise minimum and maximum over the included group locations give the
            // table's corner grid locations.
            var minGroupLocation = includedGroups.Aggregate(ivec2.MaxValue, (acc, n) => ivec2.Min(acc, n));
            var minGroupPosition = _plate.DesignParameters.ToPosition((dvec2)minGroupLocation);
            var maxGroupLocation = includedGroups.Aggregate(ivec2.MinValue, (acc, n) => ivec2.Max(acc, n));
            var maxGroupPosition = _plate.DesignParameters.ToPosition((dvec2)maxGroupLocation);

            var zCorrections = ErrorTable.CreateZ(minGroupPosition, maxGroupPosition, _plate.DesignParameters.Pitch, offset, transform, ErrorTable.InterpolationPolicy.Interpolation);

            // Convert a distance value in Rayleighs to a distance value in Bits with respect to the center of profile.
            var rayleighsPerBit = 1.0 / RayleighsPerLine;

            foreach (var item in FocusResults)
            {
                // Dividing by RayleighsPerLine turns Rayleighs back into lines, and deltaZInBits
                // then scales the value to bits.
                var error = item.FocusResult.FocusPosition * rayleighsPerBit * deltaZInBits;

                zCorrections.SetErrorZ(_plate.DesignParameters.ToPosition(item.Column, item.Row), error);
            }

            ErrorTables = new ErrorTable[] { zCorrections };
        }

        /// <summary>
        /// Inverse of the scaling in CalculateErrorTables. Example: 50 bits with deltaZInBits 25
        /// and RayleighsPerLine 0.5 gives 50 · 0.5 / 25 = 1 Rayleigh.
        /// </summary>
        public double ConvertToFocusPosition(double errorInBits)
        {
            var deltaZInBits = ZCalibrationDesigner.GetDeltaZInBits(_plate.DesignParameters);

            return errorInBits * RayleighsPerLine / deltaZInBits;
        }

        protected override CalibrationResult DetermineCalibrationResult(PassCriteria passCriteria)
        {
            var calibrationResult = new CalibrationResult();

            // Check that at least 90% of the expected groups were detected:
            var expectedGroups = ZCalibrationDesigner.GetIncludedGroups(_plate.DesignParameters).Count;

            // The comparison is strict. With 100 expected groups, at least 91 must have a focus
            // result; otherwise the state is Fail.
            if (FocusPositionStatistics.Count > 0.9 * expectedGroups)
            {
                // This is a signed average, so offsets on opposite sides can cancel out; its size
                // is checked against the limit below. The maximum uses absolute values.
                var averageFocusPosition = FocusResults.Average(n => n.FocusResult.FocusPosition);

                var worstFocusPosition = FocusResults.Max(n => Math.Abs(n.FocusResult.FocusPosition));

                Calibrations.MarkerAPI.Logger.Info($"Average Error [zR]: {averageFocusPosition:F2}, Error Limit [zR]: {passCriteria.AverageErrorInRayleighs:F2}");
                Calibrations.MarkerAPI.Logger.Info($"Maximum Error [zR]: {worstFocusPosition:F2}, Error Limit [zR]: {passCriteria.MaximumErrorInRayleighs:F2}");
                Calibrations.MarkerAPI.Logger.Info($"Measured mark width [μm]: {MarkWidthStatistics.Average:F2}");

                // The maximum check runs first. The average check can only keep a WithinLimits
                // state or turn it into OutsideLimits.
                calibrationResult.State = worstFocusPosition < passCriteria.MaximumErrorInRayleighs ? CalibrationState.WithinLimits : CalibrationState.OutsideLimits;

                if (calibrationResult.State == CalibrationState.WithinLimits)
                {
                    calibrationResult.State = Math.Abs(averageFocusPosition) < passCriteria.AverageErrorInRayleighs ? CalibrationState.WithinLimits : CalibrationState.OutsideLimits;
                }
            }
            else
            {
                calibrationResult.State = CalibrationState.Fail;
                calibrationResult.Info = $"detected groups less than 90%";
            }

            Calibrations.MarkerAPI.Logger.Info($"Calibration result: {calibrationResult}");

            return calibrationResult;
        }

        /// <summary>
        /// Logs only the collected statistics and the detected-versus-expected group count.
        /// </summary>
        protected override void LogSummary(PassCriteria passCriteria)
        {
            Calibrations.MarkerAPI.Logger.Info($"Focus positions [zR]: {FocusPositionStatistics}");
            Calibrations.MarkerAPI.Logger.Info($"Mark widths [µm]: {MarkWidthStatistics}");

            var expectedGroups = ZCalibrationDesigner.GetIncludedGroups(_plate.DesignParameters).Count;

            Calibrations.MarkerAPI.Logger.Info($"Detected {FocusPositionStatistics.Count} out of {expectedGroups} expected groups.");
        }

        /// <summary>
        /// Returns the parabola vertex with no check on its curvature. DetermineFocus's range check
        /// is the only filter applied to it.
        /// </summary>
        internal static double Determine2ndOrderFit(double[] x, double[] y)
        {
            var hillFit = Fit.Polynomial(x, y, 2, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);

            return -0.5 * hillFit[1] / hillFit[2];
        }

        /// <summary>
        /// Needs more than three points. It returns the first real stationary point of the cubic
        /// fit where the second derivative is positive (a local minimum), or NaN.
        /// </summary>
        internal static double Determine3rdOrderFit(double[] x, double[] y)
        {
            if (x.Length > 3)
            {
                var hillFit = Fit.Polynomial(x, y, 3, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);

                // These are the ascending coefficients of the fit's derivative. Its roots are the
                // stationary points.
                var roots = new double[]
                {
                    hillFit[1],
                    2 * hillFit[2],
                    3 * hillFit[3]
                };

                var polynom = new Polynomial(roots);
                var firstDerivative = new double[]
                {
                    2 * hillFit[2],
                    6 * hillFit[3]
                };

                // Roots with an imaginary part of 1e-16 or more are discarded as non-real.
                var focusPositions = polynom.Roots()
                    .Where(n => Math.Abs(n.Imaginary) < 1e-16)
                    .Select(n => (double)n.Real);

                foreach (var focusPosition in focusPositions)
                {
                    if (firstDerivative[1] * focusPosition + firstDerivative[0] > 0)
                        return focusPosition;
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Needs more than five points and a negative quartic coefficient. It returns the first
        /// real stationary point where the second derivative is positive, or NaN.
        /// </summary>
        internal static double Determine4thOrderFit(double[] x, double[] y)
        {
            if (x.Length > 4)
            {
                var hillFit = Fit.Polynomial(x, y, 4, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);

                if (hillFit[4] < 0)
                {
                    var roots = new double[]
                    {
                        hillFit[1],
                        2 * hillFit[2],
                        3 * hillFit[3],
                        4 * hillFit[4]
                    };

                    var polynom = new Polynomial(roots);
                    // These are the ascending coefficients of the second derivative, used to test
                    // each stationary point for a local minimum.
                    var firstDerivative = new double[]
                    {
                        2 * hillFit[2],
                        6 * hillFit[3],
                        12 * hillFit[4]
                    };

                    var focusPositions = polynom.Roots()
                        .Where(n => Math.Abs(n.Imaginary) < 1e-16)
                        .Select(n => (double)n.Real);

                    foreach (var focusPosition in focusPositions)
                    {
                        if (firstDerivative[2] * focusPosition * focusPosition + firstDerivative[1] * focusPosition + firstDerivative[0] > 0)
                            return focusPosition;
                    }
                }
            }

            return double.NaN;
        }
    }
}
