/*
 * Calibrates a large XY field that is measured as several separate plates. Each plate is measured
 * on its own, the plates are aligned to each other and to the design, and the remaining
 * differences between aligned measured and expected positions become the error map, its
 * statistics, the XY error table and the pass/fail result. DoAnalysis runs the per-plate analyzer
 * and keeps the unaligned positions in MeasuredPositions. It then passes all features to
 * FixPlateAlignments, which rewrites their measured positions in place and stores one transform
 * per plate. The alignment runs two gradient minimizations in normalized units: the first fits the
 * plates relative to each other using features that share an expected position, and the second
 * fits one rigid transform of all plates onto the expected positions. CalculateErrorTables and
 * DetermineCalibrationResult read ErrorMap and ErrorStatistics, which only DoAnalysis fills.
 */
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using OBNELIN.ScanfieldManager.ImageAnalyzer;
using OBNELIN.SPICE3.Utils;
using glm = GlmSharp;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class LargeFieldXYAnalyzer : TicketAnalyzer
    {
        /// <summary>
        /// Null when the base settings object is not a LargeFieldXYSettings, because of the as
        /// cast.
        /// </summary>
        private LargeFieldXYSettings CalibrationSettings => _calibrationSettings as LargeFieldXYSettings;

        /// <summary>
        /// One list per analysis item, in ticket order, pairing each feature's expected workspace
        /// position with its measured position as reported by the plate analyzer, before any plate
        /// alignment.
        /// </summary>
        public List<PositionValue2D>[] MeasuredPositions { get; private set; }

        /// <summary>
        /// Aligned measured position minus expected position for every feature of every plate,
        /// keyed by expected position; cleared and rebuilt on each DoAnalysis.
        /// </summary>
        public List<PositionValue2D> ErrorMap { get; private set; } = [];

        /// <summary>
        /// Holds the lengths of the ErrorMap vectors; its Maximum and Average decide the pass
        /// result.
        /// </summary>
        public Statistics ErrorStatistics { get; private set; } = new Statistics();

        /// <summary>
        /// Optional grid origin and pitch in workspace units, used to group features across plates.
        /// Left at their default of zero, the positive-pitch check fails and grouping falls back to
        /// the features' own extent.
        /// </summary>
        public glm.dvec2 CommonGridOffset { get; set; }
        public glm.dvec2 CommonGridPitch { get; set; }

        /// <summary>
        /// One transform per plate, in workspace units, mapping that plate's measured positions
        /// into the common aligned frame; filled by FixPlateAlignments.
        /// </summary>
        public Transform2D[] PlateAlignmentTransforms;

        public LargeFieldXYAnalyzer(WorkspaceSetup workspaceSetup, LargeFieldXYSettings calibrationSettings) : base(workspaceSetup, calibrationSettings) { }

        protected void FixPlateAlignments(List<FeatureResult>[] crossGroups)
        {
            var plateCount = crossGroups.Length;

            // Dividing by four times the Deviation of the measured-position lengths keeps the fit
            // parameters of similar size. For example, with a factor of 40 the point (100, 20)
            // becomes (2.5, 0.5).
            var lengthStatistics = new Statistics();
            for (int i = 0; i < plateCount; i++)
                foreach (var n in crossGroups[i])
                    lengthStatistics.Add(n.ActualWorkspacePosition.Length);
            var normalizationFactor = 4.0 * lengthStatistics.Deviation;
            foreach (var n in crossGroups.SelectMany(n => n))
            {
                n.ExpectedWorkspacePosition /= normalizationFactor;
                n.ActualWorkspacePosition /= normalizationFactor;
            }

            XYBinsContainer<(int alignmentPlateIndex, FeatureResult feature)> anchorsByExpectedPosition;
            // With a common grid, the container starts at the grid offset and its second argument
            // is a fifth of the pitch. A pitch of (10, 10) and a factor of 40 give 0.05 normalized
            // units, which is 2 workspace units.
            if (CommonGridOffset != glm.dvec2.NaN && CommonGridPitch != glm.dvec2.NaN && glm.dvec2.GreaterThan(CommonGridPitch, glm.dvec2.Zero).All)
            {
                var offset = CommonGridOffset / normalizationFactor;
                var maximum = CommonGridPitch / (normalizationFactor * 5);
                anchorsByExpectedPosition = new(offset, maximum);
            }
            else
            {
                // Without a grid, the container starts at the lower-left corner of all expected
                // positions and its second argument is that extent divided by 1e8. As a result,
                // only features with practically identical expected positions land together.
                var offset = crossGroups.SelectMany(crossGroup => crossGroup).Aggregate(glm.dvec2.PositiveInfinity, (agg, n) => glm.dvec2.Min(agg, n.ExpectedWorkspacePosition));
                var maximum = crossGroups.SelectMany(crossGroup => crossGroup).Aggregate(glm.dvec2.NegativeInfinity, (agg, n) => glm.dvec2.Max(agg, n.ExpectedWorkspacePosition));
                anchorsByExpectedPosition = new(offset, (maximum - offset) / 1e8);
            }

            // Each feature becomes an anchor tagged with its plate index, so one group can hold
            // the same design point as seen by different plates.
            var anchorGroups = crossGroups.SelectMany((crossGroup, index) => crossGroup.Select(n => (index, n)));
            foreach (var anchor in anchorGroups)
                anchorsByExpectedPosition.Add(anchor.n.ExpectedWorkspacePosition, anchor);

            // Per-plate state that the objective closure overwrites on every evaluation: rotation
            // plus translation, per-axis scaling, and the rotation derivative matrix.
            var plateRigidTransforms = Enumerable.Range(0, plateCount).Select(_ => new RigidTransform2D()).ToArray();
            var plateScalings = Enumerable.Range(0, plateCount).Select(_ => glm.dvec2.Ones).ToArray();
            var plateGradientMatrices = Enumerable.Range(0, plateCount).Select(_ => new glm.dmat2()).ToArray();

            double minimizerPrecision = 1e-15;
            double fMincMinStepSizePrecision = 1e-12;

            var sse = 0.0;
            // Five parameters per plate: translation x, translation y, rotation angle, scale x and
            // scale y. The fit starts with no shift, no rotation and unit scale. Plate 0's scale
            // entries are never read.
            var input = Vector<double>.Build.Dense(plateCount * 5);
            for (int i = 0, iDv2 = 0; i < plateCount; i++, iDv2 += 5) {
                input[iDv2 + 3] = 1.0;
                input[iDv2 + 4] = 1.0;
            }
            (double, Vector<double>) evaluateFunctionGradientOptimization0(Vector<double> input)
            {
                // Objective: over every group, the sum of squared distances between every pair of
                // its anchors after each anchor is scaled, rotated and shifted by its own plate's
                // parameters. The gradient is accumulated analytically in the same pass.
                for (int i = 0; i < plateCount; i++)
                {
                    var iDv5 = i * 5;
                    plateRigidTransforms[i].SetIdentity();
                    plateRigidTransforms[i].Rotate(input[iDv5 + 2]);
                    plateRigidTransforms[i].Translate(new glm.dvec2(input[iDv5], input[iDv5 + 1]));

                    // The matrix built from these two entries equals dR/dθ when [0,0] and [1,0]
                    // hold cos θ and sin θ; it provides the angle gradient.
                    var mx = plateRigidTransforms[i][0, 0];
                    var my = plateRigidTransforms[i][1, 0];
                    plateGradientMatrices[i] = new glm.dmat2(-my, mx, -mx, -my);
                }

                // Plate 0 takes the reciprocal of the product of all the other scales, so the
                // product of all plate scales stays one per axis. Without this, shrinking every
                // plate together would lower the cost. For example, plates 1 and 2 at (1.01, 0.99)
                // and (1.02, 1.0) give plate 0 about (0.9707, 1.0101).
                var mult0 = glm.dvec2.Ones;
                for (int i = 1; i < plateCount; i++)
                {
                    var iDv5 = i * 5;
                    plateScalings[i] = new glm.dvec2(input[iDv5 + 3], input[iDv5 + 4]);
                    mult0 *= plateScalings[i];
                }
                plateScalings[0] = 1.0 / mult0;

                var grad = Vector<double>.Build.Dense(plateCount * 5);
                // sse is captured from the outer method and reset on every evaluation.
                sse = 0.0;

                foreach (var (pos, anchors) in anchorsByExpectedPosition.GetBins())
                {
                    var anchorsResults = anchors.ToArray();
                    var anchorsActual = anchorsResults.Select(n => n.feature.ActualWorkspacePosition).ToArray();
                    // For each anchor: its measured position, that position scaled by its plate,
                    // and the fully transformed point u.
                    var scaledAnchorsActual = anchorsResults.Select((n, idx) => plateScalings[n.alignmentPlateIndex] * anchorsActual[idx]).ToArray();
                    var u = anchorsResults.Select((n, idx) => plateRigidTransforms[n.alignmentPlateIndex].Transform(scaledAnchorsActual[idx])).ToArray();

                    for (var i = 0; i < anchorsResults.Length; i++)
                    {
                        for (var j = i + 1; j < anchorsResults.Length; j++)
                        {
                            // For the cost |u_i − u_j|², each parameter p gets 2·del·∂u_i/∂p added
                            // for anchor i and 2·del·∂u_j/∂p subtracted for anchor j.
                            var del = u[i] - u[j];

                            sse += del.LengthSqr;

                            // i
                            var pi = anchorsResults[i].alignmentPlateIndex;
                            var ipi = pi * 5;

                            // The partial derivatives of u with respect to the translation
                            // parameters are the unit vectors.
                            grad[ipi] += 2.0 * glm.dvec2.Dot(del, glm.dvec2.UnitX);
                            grad[ipi + 1] += 2.0 * glm.dvec2.Dot(del, glm.dvec2.UnitY);

                            var xDdel = plateGradientMatrices[pi] * scaledAnchorsActual[i];
                            grad[ipi + 2] += 2.0 * glm.dvec2.Dot(del, xDdel);

                            // Anchors on plate 0 depend on every other plate's scale through the
                            // reciprocal, since ∂s0.x/∂sx_l = −s0.x/sx_l. The term therefore uses
                            // the scaled coordinate divided by plate l's scale.
                            if (pi == 0)
                            {
                                for (int l = 1; l < plateCount; l++)
                                {
                                    var lDv5 = l * 5;

                                    var dMdmx = plateRigidTransforms[pi].TransformWithoutTranslation(-scaledAnchorsActual[i].x / plateScalings[l].x * glm.dvec2.UnitX);
                                    grad[lDv5 + 3] += 2.0 * glm.dvec2.Dot(del, dMdmx);

                                    var dMdmy = plateRigidTransforms[pi].TransformWithoutTranslation(-scaledAnchorsActual[i].y / plateScalings[l].y * glm.dvec2.UnitY);
                                    grad[lDv5 + 4] += 2.0 * glm.dvec2.Dot(del, dMdmy);
                                }
                            }
                            else
                            {
                                // For other plates, ∂(R·(s∘a))/∂s.x = R·(a.x, 0), which uses the
                                // unscaled measurement.
                                var dBdx = plateRigidTransforms[pi].TransformWithoutTranslation(anchorsActual[i].x * glm.dvec2.UnitX);
                                grad[ipi + 3] += 2.0 * glm.dvec2.Dot(del, dBdx);

                                var dBdy = plateRigidTransforms[pi].TransformWithoutTranslation(anchorsActual[i].y * glm.dvec2.UnitY);
                                grad[ipi + 4] += 2.0 * glm.dvec2.Dot(del, dBdy);
                            }

                            // j
                            var pj = anchorsResults[j].alignmentPlateIndex;
                            var jpi = pj * 5;

                            // These are the same partials as for anchor i, subtracted because u_j
                            // enters del with a minus sign.
                            grad[jpi] -= 2.0 * glm.dvec2.Dot(del, glm.dvec2.UnitX);
                            grad[jpi + 1] -= 2.0 * glm.dvec2.Dot(del, glm.dvec2.UnitY);

                            var zDdel = plateGradientMatrices[pj] * scaledAnchorsActual[j];
                            grad[jpi + 2] -= 2.0 * glm.dvec2.Dot(del, zDdel);

                            if (pj == 0)
                            {
                                for (int l = 1; l < plateCount; l++)
                                {
                                    var lDv5 = l * 5;

                                    var dMdmx = plateRigidTransforms[pj].TransformWithoutTranslation(-scaledAnchorsActual[j].x / plateScalings[l].x * glm.dvec2.UnitX);
                                    grad[lDv5 + 3] -= 2.0 * glm.dvec2.Dot(del, dMdmx);

                                    var dMdmy = plateRigidTransforms[pj].TransformWithoutTranslation(-scaledAnchorsActual[j].y / plateScalings[l].y * glm.dvec2.UnitY);
                                    grad[lDv5 + 4] -= 2.0 * glm.dvec2.Dot(del, dMdmy);
                                }
                            }
                            else
                            {
                                var dBdx = plateRigidTransforms[pj].TransformWithoutTranslation(anchorsActual[j].x * glm.dvec2.UnitX);
                                grad[jpi + 3] -= 2.0 * glm.dvec2.Dot(del, dBdx);

                                var dBdy = plateRigidTransforms[pj].TransformWithoutTranslation(anchorsActual[j].y * glm.dvec2.UnitY);
                                grad[jpi + 4] -= 2.0 * glm.dvec2.Dot(del, dBdy);
                            }
                        }
                    }
                }

                return (sse, grad);
            }
            // Gradient tolerance 1e-15, parameter tolerance 1e-12, function-progress tolerance
            // 1e-5, and at most 1000 iterations.
            var foptc0 = MathNet.Numerics.FindMinimum.OfFunctionGradient(evaluateFunctionGradientOptimization0, input, minimizerPrecision, fMincMinStepSizePrecision, 1e-5, 1000);

            // The transforms are rebuilt from the returned optimum because the closure's arrays
            // hold whichever point the minimizer evaluated last.
            for (int i = 0; i < plateCount; i++)
            {
                var iDv5 = i * 5;
                plateRigidTransforms[i].SetIdentity();
                plateRigidTransforms[i].Rotate(foptc0[iDv5 + 2]);
                plateRigidTransforms[i].Translate(new glm.dvec2(foptc0[iDv5], foptc0[iDv5 + 1]));
            }

            var mult1 = glm.dvec2.Ones;
            for (int i = 1; i < plateCount; i++)
            {
                var iDv2 = i * 5;
                plateScalings[i] = new glm.dvec2(foptc0[iDv2 + 3], foptc0[iDv2 + 4]);
                mult1 *= plateScalings[i];
            }
            plateScalings[0] = 1.0 / mult1;

            // Offsets are multiplied back by the normalization factor for the log; rotation and
            // scaling have no units.
            for (int i = 0; i < plateCount; i++)
                Calibrations.MarkerAPI.Logger.Info($"Optimization 1, Alignment Plate {i}: " +
                    $"Offset ({plateRigidTransforms[i].Offset.x * normalizationFactor}, {plateRigidTransforms[i].Offset.y * normalizationFactor}), " +
                    $"Rotation {plateRigidTransforms[i].Rotation}, " +
                    $"Scaling ({plateScalings[i].x}, {plateScalings[i].y}).");

            // Optimization 0 only fixes the plates relative to each other. This second fit,
            // starting from identity, finds the single rotation and shift that best maps all
            // plate-aligned measured positions onto their expected positions.
            var allPlatesRigidTransform = new Transform2D();
            glm.dmat2 allPlatesGradientMatrix = new();
            sse = 0.0;
            input = Vector<double>.Build.Dense(3);
            (double, Vector<double>) evaluateFunctionGradientOptimization1(Vector<double> input)
            {
                allPlatesRigidTransform.SetIdentity();
                allPlatesRigidTransform.Rotate(input[2]);
                allPlatesRigidTransform.Translate(new glm.dvec2(input[0], input[1]));

                var mx = allPlatesRigidTransform[0, 0];
                var my = allPlatesRigidTransform[1, 0];
                allPlatesGradientMatrix = new glm.dmat2(-my, mx, -mx, -my);

                var grad = Vector<double>.Build.Dense(3);
                sse = 0.0;

                for (int i = 0; i < plateCount; i++)
                {
                    var rigid = plateRigidTransforms[i];
                    var scaling = plateScalings[i];

                    foreach (var fr in crossGroups[i])
                    {
                        // A feature's error is the overall transform applied to its plate-aligned
                        // measurement, minus its expected position.
                        var ideal = fr.ActualWorkspacePosition;
                        var scaled = scaling * ideal;
                        var platerot = rigid.Transform(scaled);
                        var allplatesrot = allPlatesRigidTransform.Transform(platerot);
                        var error = allplatesrot - fr.ExpectedWorkspacePosition;

                        sse += error.LengthSqr;

                        grad[0] += 2.0 * glm.dvec2.Dot(error, glm.dvec2.UnitX);
                        grad[1] += 2.0 * glm.dvec2.Dot(error, glm.dvec2.UnitY);

                        // The rotation gradient is taken through the overall rotation only; the
                        // plate transforms stay fixed in this fit.
                        var zDerror = allPlatesGradientMatrix * platerot;
                        grad[2] += 2.0 * glm.dvec2.Dot(error, zDerror);
                    }
                }

                return (sse, grad);
            }
            var foptc1 = MathNet.Numerics.FindMinimum.OfFunctionGradient(evaluateFunctionGradientOptimization1, input, minimizerPrecision, fMincMinStepSizePrecision, 1e-5, 1000);

            // Rebuilt from the returned optimum for the same reason as after optimization 0.
            allPlatesRigidTransform.SetIdentity();
            allPlatesRigidTransform.Rotate(foptc1[2]);
            allPlatesRigidTransform.Translate(new glm.dvec2(foptc1[0], foptc1[1]));

            PlateAlignmentTransforms = new Transform2D[plateCount];

            for (int i = 0; i < plateCount; i++)
            {
                Transform2D transformation = new Transform2D();
                // The composition is A(R_i S_i x + t_i): the matrix is A's matrix times the plate
                // rotation times the diagonal scaling, and the offset is t_i passed through A,
                // which adds A's own shift.
                var plateScalingMatrix = new glm.dmat2(plateScalings[i].x, 0.0, 0.0, plateScalings[i].y);
                transformation.Matrix = allPlatesRigidTransform.Matrix * plateRigidTransforms[i].ToTransform2D().Matrix * plateScalingMatrix;
                transformation.Offset = allPlatesRigidTransform.Transform(plateRigidTransforms[i].Offset);
                PlateAlignmentTransforms[i] = transformation;
                Calibrations.MarkerAPI.Logger.Info($"Optimization 2, Alignment Plate {i}: " +
                    $"Matrix ({PlateAlignmentTransforms[i].Matrix.Column0}; {PlateAlignmentTransforms[i].Matrix.Column1}), " +
                    $"Offset {PlateAlignmentTransforms[i].Offset * normalizationFactor}.");
            }

            // Measured positions are replaced by their aligned values while still in normalized
            // units, matching the units of the transforms.
            for (int i = 0; i < plateCount; i++)
                foreach (var n in crossGroups[i])
                    n.ActualWorkspacePosition = PlateAlignmentTransforms[i].Transform(n.ActualWorkspacePosition);

            // Converts back to workspace units. Only the offsets need scaling: for x' = Mx + t in
            // normalized units, multiplying by the factor keeps the same M and multiplies the
            // offset t by the factor.
            foreach (var n in crossGroups.SelectMany(n => n))
            {
                n.ExpectedWorkspacePosition *= normalizationFactor;
                n.ActualWorkspacePosition *= normalizationFactor;
            }
            foreach (var transform in PlateAlignmentTransforms)
                transform.Offset *= normalizationFactor;
        }

        protected override void DoAnalysis(AnalysisTicket analysisTicket)
        {
            var analysisItemsNum = analysisTicket.AnalysisItems.Count;
            var measuredFeatures = new List<FeatureResult>[analysisItemsNum];
            MeasuredPositions = new List<PositionValue2D>[analysisItemsNum];

            for (int analysisItemIndex = 0; analysisItemIndex < analysisItemsNum; analysisItemIndex++)
            {
                AnalysisItem analysisItem = analysisTicket.AnalysisItems[analysisItemIndex];
                // Each analysis item's plate is analyzed separately, with the shared settings and
                // its own plate description.
                LargeFieldXYPlateAnalyzer largeFieldXYPlateAnalyzer = new LargeFieldXYPlateAnalyzer(analysisTicket.WorkspaceSetup, _calibrationSettings, analysisItem.Plate);
                largeFieldXYPlateAnalyzer.Analyze(analysisItem.ImageContainer, null);

                // The list is new, but it holds the analyzer's FeatureResult objects, and
                // FixPlateAlignments changes those in place.
                measuredFeatures[analysisItemIndex] = new(largeFieldXYPlateAnalyzer.Features);

                // Recorded before alignment, so these values are the raw measurements.
                MeasuredPositions[analysisItemIndex] = measuredFeatures[analysisItemIndex].Select(n => new PositionValue2D()
                {
                    Position = n.ExpectedWorkspacePosition,
                    Value = n.ActualWorkspacePosition
                }).ToList();
            }

            // After this call, every feature's measured position is in the aligned frame.
            FixPlateAlignments(measuredFeatures);

            var allfeatures = from crossGroup in measuredFeatures
                              from n in crossGroup
                              select n;

            // Cleared first so that repeated analyses do not accumulate entries.
            ErrorMap.Clear();
            ErrorStatistics.Clear();
            foreach (var n in allfeatures)
            {
                // For example, an aligned (10.02, 5.0) against an expected (10, 5) gives the error
                // (0.02, 0) with length 0.02.
                var error = n.ActualWorkspacePosition - n.ExpectedWorkspacePosition;
                ErrorMap.Add(new PositionValue2D()
                {
                    Position = n.ExpectedWorkspacePosition,
                    Value = error
                });
                ErrorStatistics.Add(error.Length);
            }
        }

        protected override void CalculateScaleErrors(AnalysisTicket analysisTicket)
        {
            // Scale errors are left unchanged; only the warning is logged.
            Calibrations.MarkerAPI.Logger.Warn("Scale error calculation skipped (not yet implemented for this calibration type).");
        }

        protected override void CalculateErrorTables(AnalysisTicket analysisTicket)
        {
            // The table spans the bounding box of the error-map positions at the first plate's
            // design pitch, using the scan controller's current offset and field transform.
            // Aggregate without a seed and First throw when ErrorMap or the ticket's items are
            // empty.
            var offset_xy = _workspaceSetup.ScanController.Offset.xy;
            var tTransform = _workspaceSetup.ScanController.FieldTransform;
            var pitch = analysisTicket.AnalysisItems.First().Plate.DesignParameters.Pitch;
            var min = ErrorMap.Select(n => n.Position).Aggregate((acc, lb) => glm.dvec2.Min(acc, lb));
            var max = ErrorMap.Select(n => n.Position).Aggregate((acc, rt) => glm.dvec2.Max(acc, rt));

            var et = ErrorTable.CreateXY(min, max, pitch, offset_xy, tTransform, ErrorTable.InterpolationPolicy.Interpolation);

            // Each error is stored at its expected position.
            foreach (var n in ErrorMap)
                et.SetErrorXY(n.Position, n.Value);

            // Replaces any earlier tables with this single XY table.
            ErrorTables = [et];
        }

        protected override CalibrationResult DetermineCalibrationResult(PassCriteria passCriteria)
        {
            CalibrationResult calibrationResult = new CalibrationResult();
            // Both comparisons are strict: passing needs the maximum error below its limit and
            // then the average below its own limit, so a value exactly at a limit fails. For
            // example, with limits of 0.05 and 0.02, statistics of 0.04 and 0.025 fail on the
            // average.
            calibrationResult.State = ErrorStatistics.Maximum < passCriteria.MaximumErrorLargeFieldXY ? CalibrationState.Calibrated_Passed :
                                                                                                        CalibrationState.Calibrated_Failed;
            if (calibrationResult.State == CalibrationState.Calibrated_Passed)
            {
                calibrationResult.State = ErrorStatistics.Average < passCriteria.AverageErrorLargeFieldXY ? CalibrationState.Calibrated_Passed :
                                                                                                             CalibrationState.Calibrated_Failed;
            }
            return calibrationResult;
        }
    }
}
