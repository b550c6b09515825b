/*
 * Calibrates the relative placement of several scan fields from images of one or more calibration
 * plates. DoAnalysis runs a per-plate analyzer, flattens its detected features into alignment
 * items tagged with a plate index, and passes them, together with each plate's primary scanner, to
 * ComputeAndApplyAlignment. That step fits per-plate rigid transforms and scalings and per-scanner
 * rigid transforms through gradient minimizations on normalized coordinates. It then rewrites the
 * items' actual positions into plate view and builds per-scanner residual maps and statistics.
 * CalculateScaleErrors, CalculateErrorTables and DetermineCalibrationResult read that state, and
 * multi-layer error tables also need the scale fit to have run first.
 */
using GlmSharp;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using OBNELIN.ScanfieldManager.ImageAnalyzer;
using OBNELIN.SPICE3.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// Keeps the results of one multi-plate run in public lists that later steps index by scanner
    /// id or by plate index; DoAnalysis resets most of them through Clear before filling them
    /// again.
    /// </summary>
    public class MultiFieldXYAnalyzer : TicketAnalyzer
    {
        #region Properties

        /// <summary>
        /// Root of the mean squared distance, over all items, between expected and actual positions
        /// after both are aligned, in original units; it is NaN after Clear until the alignment
        /// finishes.
        /// </summary>
        public double RootOfMeanSquaredErrors { get; private set; }

        /// <summary>
        /// One transform per scanner id with offsets in original units. The alignment replaces the
        /// whole list; residual maps, error tables and the pass check then read it by index.
        /// </summary>
        public List<RigidTransform2D> ScannerAlignmentTransforms { get; private set; } = new List<RigidTransform2D>();

        /// <summary>
        /// One entry per plate index: the rigid transform from the first fit, with its offset
        /// divided back into original units; CompensatePlateTransforms applies it to actual
        /// positions.
        /// </summary>
        public List<RigidTransform2D> PlateAlignmentTransforms { get; private set; } = new List<RigidTransform2D>();

        /// <summary>
        /// One entry per plate index: the componentwise scale applied to actual positions before
        /// the plate transform. Within each group of plates that share a primary scanner, the
        /// scalings multiply to (1,1).
        /// </summary>
        public List<dvec2> PlateScalings { get; private set; } = new List<dvec2>();

        /// <summary>
        /// One list per scanner id. Each entry holds a feature's nominal expected position and, as
        /// its value, the aligned actual position minus the aligned expected position.
        /// </summary>
        public List<List<PositionValue2D>> ResidualErrorMaps { get; private set; } = new List<List<PositionValue2D>>();

        // Data bins in order: errorX, errorY, errorLength.
        public List<Statistics> ErrorStatistics { get; private set; } = new List<Statistics>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiFieldXYAnalyzer"/> class.
        /// </summary>
        public MultiFieldXYAnalyzer(WorkspaceSetup workspaceSetup, MultiFieldXYSettings calibrationSettings)
            : base(workspaceSetup, calibrationSettings)
        {
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Clears all the data points and error tables computed in the last analysis.
        /// </summary>
        protected void Clear()
        {
            ScannerAlignmentTransforms.Clear();
            RootOfMeanSquaredErrors = double.NaN;
            // Both result lists are filled with AddRange and then indexed by scanner id, so
            // without clearing, a second run would append after the old entries and read stale
            // maps.
            ResidualErrorMaps.Clear();
            ErrorStatistics.Clear();
        }

        /// <summary>
        /// The order is fixed. Transforms and plate scalings must exist before compensation,
        /// compensation must rewrite each actual position before residuals are taken, and the
        /// statistics read the finished residual maps.
        /// </summary>
        protected void ComputeAndApplyAlignment(List<AlignmentItem> alignmentItems, List<int> plateToPrimaryScannerMap)
        {
            ComputeScannerAlignmentTransforms(alignmentItems, plateToPrimaryScannerMap);
            CompensatePlateTransforms(alignmentItems);
            ComputeResidualErrorMaps(alignmentItems, plateToPrimaryScannerMap);
            ComputeErrorStatistics(alignmentItems, plateToPrimaryScannerMap);
        }

        #endregion

        #region Protected methods
        /// <summary>
        /// Builds one flat item list plus a parallel list whose position is the plate index and
        /// whose value is that plate's primary scanner, then runs the alignment on both.
        /// </summary>
        protected override void DoAnalysis(AnalysisTicket analysisTicket)
        {
            // Runs first so that transforms, maps and statistics from an earlier ticket cannot mix
            // with this one.
            Clear();

            // Collect the alignment items from each plate ticket in a flat list.
            List<int> plateToPrimaryScannerMap = new List<int>();
            List<dvec2> expectedPitches = new List<dvec2>();
            List<AlignmentItem> alignmentItems = new List<AlignmentItem>();
            int plateIndex = 0;
            foreach (AnalysisItem analysisItem in analysisTicket.AnalysisItems)
            {
                // Each plate gets its own analyzer. The feature result objects it returns are
                // referenced by the items rather than copied, so later compensation changes them
                // in place.
                var plateAnalyzer = new MultiFieldXYPlateAnalyzer(analysisTicket.WorkspaceSetup, _calibrationSettings, analysisItem.Plate);
                plateAnalyzer.Analyze(analysisItem.ImageContainer, null);
                // Entry k belongs to plate k, so an item's PlateIdx indexes this map directly.
                plateToPrimaryScannerMap.Add(plateAnalyzer.PrimaryScannerID);
                expectedPitches.Add(analysisItem.Plate.DesignParameters.Pitch);
                // AddRange enumerates the query at once, so the lambda reads plateIndex before the
                // increment below. A deferred query would tag every item with the final plate
                // count.
                alignmentItems.AddRange(
                    plateAnalyzer.FeaturesByScanner.SelectMany(n =>
                        n.Value.Select(m => new AlignmentItem()
                        {
                            PlateIdx = plateIndex,
                            PlateID = analysisItem.Plate.PlateID,
                            FeatureResult = m,
                        })
                    )
                );
                plateIndex++;
            }
            // Compute the scanner alignment transforms.
            ComputeAndApplyAlignment(alignmentItems, plateToPrimaryScannerMap);
        }
        /// <summary>
        /// Needs ResidualErrorMaps from DoAnalysis, one map per scan controller index. For each
        /// scanner it fits a center c and per-axis factor s so that (expected − c)·s + c matches
        /// expected + residual in least squares, starting from the controller's nominal offset and
        /// s = (1,1).
        /// </summary>
        protected override void CalculateScaleErrors(AnalysisTicket analysisTicket)
        {
            // Both arrays are indexed by scanner id and are replaced on every call.
            int numberOfScanners = _workspaceSetup.ScanControllers.Count;
            ScaleErrors = new dvec2[numberOfScanners];
            ScaleCenters = new dvec2[numberOfScanners];
            // Every scanner overwrites both values in either the try or the catch branch, so
            // nothing leaks from one scanner to the next.
            dvec2 FindMinimumCenter = dvec2.Zero;
            dvec2 FindMinimumError = dvec2.Ones;
            for (int scannerID = 0; scannerID < _workspaceSetup.ScanControllers.Count; scannerID++)
            {
                ScanControllerSetup scanController = _workspaceSetup.ScanControllers[scannerID];
                try
                {
                    // Scale parameters calculation
                    dvec2 expectedOffset = new dvec2(scanController.Offset.xy);

                    // Coefficient layout: center x, center y, scale x, scale y.
                    Vector<double> initialGuess = Vector<double>.Build.Dense(new double[] { expectedOffset.x, expectedOffset.y, 1, 1 });

                    double sse = 0;

                    // Rebuilds the measured point as expected plus residual, so the fit treats the
                    // residual as a position-dependent stretch about c.
                    List<(dvec2 expected, dvec2 actual)> datapoints = ResidualErrorMaps[scannerID].Select(n =>
                    {
                        dvec2 expected = n.Position;
                        dvec2 actual = expected + n.Value;
                        return (expected, actual);
                    }).ToList();

                    // Returns the sum of squared deviations and its analytic gradient. Example:
                    // expected (10,0), c = (0,0) and s = (1.01,1) give the estimate (10.1,0), so
                    // an actual position of (10.1,0) contributes zero.
                    Func<Vector<double>, (double obj, Vector<double> grad)> fixedCenterErrorOfPosition = input =>
                    {
                        sse = 0;

                        Vector<double> gradient = Vector<double>.Build.Dense(initialGuess.Count);

                        dvec2 center = new dvec2(input[0], input[1]);
                        dvec2 error = new dvec2(input[2], input[3]);

                        foreach (var (expected, actual) in datapoints)
                        {
                            dvec2 expectedRelative = expected - center;
                            // Scaling is componentwise, applied to the position relative to the
                            // center.
                            dvec2 expectedEstimate = expectedRelative * error + center;
                            dvec2 deviations = expectedEstimate - actual;
                            sse += deviations.LengthSqr;

                            // The derivative of the estimate with respect to the center is 1 − s
                            // per axis, so when s is near one the center receives almost no
                            // gradient.
                            gradient[0] += 2.0 * deviations.x * (1 - error.x);
                            gradient[1] += 2.0 * deviations.y * (1 - error.y);
                            // The derivative with respect to the scale, per axis, is the position
                            // relative to the center.
                            gradient[2] += 2.0 * deviations.x * expectedRelative.x;
                            gradient[3] += 2.0 * deviations.y * expectedRelative.y;
                        }

                        return (sse, gradient);
                    };
                    // Tolerances are 1e-15 on the gradient, 1e-12 on the parameter step and 1e-5
                    // on function progress, with at most 1000 iterations.
                    Vector<double> result = FindMinimum.OfFunctionGradient(fixedCenterErrorOfPosition, initialGuess, 1e-15, 1e-12, 1e-5, 1000);
                    Calibrations.MarkerAPI.Logger.Info($"Scale parameters for scanner {scannerID} computed succesfully.");
                    FindMinimumCenter = new dvec2(result[0], result[1]);
                    FindMinimumError = new dvec2(result[2], result[3]);
                    Calibrations.MarkerAPI.Logger.Info($"Computed scale center: ({FindMinimumCenter.x}, {FindMinimumCenter.y}).");
                    Calibrations.MarkerAPI.Logger.Info($"Computed scale error: ({FindMinimumError.x}, {FindMinimumError.y}).");
                }
                catch
                {
                    Calibrations.MarkerAPI.Logger.Info($"Could not compute scale parameters for scanner {scannerID}. " +
                        "Possible cause: no scaling error detected (i.e., scanner already calibrated for scaling).");
                    // Any exception inside the try block lands here, and the scanner falls back to
                    // its nominal offset as center and a unit scale.
                    FindMinimumCenter = _workspaceSetup.ScanControllers[scannerID].Offset.xy;
                    FindMinimumError = dvec2.Ones;
                    Calibrations.MarkerAPI.Logger.Info($"Setting default scale center: ({FindMinimumCenter.x}, {FindMinimumCenter.y}).");
                    Calibrations.MarkerAPI.Logger.Info($"Setting default scale error: ({FindMinimumError.x}, {FindMinimumError.y}).");
                }
                // CreateErrorTable reads these when a plate has more than one layer.
                this.ScaleErrors[scannerID] = FindMinimumError;
                this.ScaleCenters[scannerID] = FindMinimumCenter;
            }
        }
        /// <summary>
        /// Builds one table per scan controller, in controller order, so ScannerAlignmentTransforms
        /// and ResidualErrorMaps need at least as many entries as there are controllers.
        /// </summary>
        protected override void CalculateErrorTables(AnalysisTicket analysisTicket)
        {

            List<ErrorTable> errorTables = new List<ErrorTable>();
            for (int scannerID = 0; scannerID < analysisTicket.WorkspaceSetup.ScanControllers.Count; scannerID++)
            {
                ErrorTable errorTable = CreateErrorTable(scannerID, analysisTicket);
                errorTables.Add(errorTable);

                // Set the alignment transform.
                RigidTransform2D alignmentTransform = ScannerAlignmentTransforms[scannerID];
                errorTable.SetAlignmentTransform(alignmentTransform);

                // Set the error data points.
                List<PositionValue2D> residualErrors = ResidualErrorMaps[scannerID];
                // Each residual is stored at the scanner's nominal expected position, not at the
                // aligned position.
                foreach (PositionValue2D residualError in residualErrors)
                {
                    dvec2 position = residualError.Position;
                    dvec2 error = residualError.Value;
                    errorTable.SetErrorXY(position, error);
                }
            }
            ErrorTables = errorTables.ToArray();
        }
        /// <summary>
        /// Fails on the first residual map whose mean or maximum residual length reaches its limit,
        /// or on the first scanner transform whose offset component or rotation magnitude reaches
        /// its limit. The comparisons use &gt;=, so a value exactly at a limit fails.
        /// </summary>
        protected override CalibrationResult DetermineCalibrationResult(PassCriteria passCriteria)
        {
            // Check if the scan errors are within the pass limits.
            foreach (List<PositionValue2D> residualErrorMap in ResidualErrorMaps)
            {
                // Each map must contain entries, because Average and Max throw on an empty
                // sequence.
                double[] errors = residualErrorMap.Select(n => n.Value.Length).ToArray();
                if (errors.Average() >= passCriteria.AverageErrorMultiFieldXY || errors.Max() >= passCriteria.MaximumErrorMultiFieldXY)
                {
                    return new CalibrationResult() { State = CalibrationState.OutsideLimits };
                }
            }

            // Check if the alignment transformations are within the pass limits.
            foreach (RigidTransform2D scannerAlignmentTransform in ScannerAlignmentTransforms)
            {
                // Offsets are in original units, since the alignment divides them back by the
                // normalization factor; the rotation is compared as the transform stores it.
                if (Math.Abs(scannerAlignmentTransform.Offset.x) >= passCriteria.MaximumOffsetMultiFieldXY ||
                    Math.Abs(scannerAlignmentTransform.Offset.y) >= passCriteria.MaximumOffsetMultiFieldXY ||
                    Math.Abs(scannerAlignmentTransform.Rotation) >= passCriteria.MaximumRotationMultiFieldXY)
                {
                    return new CalibrationResult() { State = CalibrationState.OutsideLimits };
                }
            }
            return new CalibrationResult() { State = CalibrationState.WithinLimits };
        }
        #endregion
        #region Private (static) methods
        /// <summary>
        /// Works on normalized copies and runs three fits. The first fits per-plate transforms and
        /// scalings so plates agree wherever a fixed scanner sees one nominal point more than once.
        /// The second fits per-fixed-scanner transforms that pull items onto their anchors, and the
        /// third fits each loose scanner alone with distance weights. Results are de-normalized
        /// into the public lists, and the RMS is then computed on the manager's compensated copies.
        /// </summary>
        private void ComputeScannerAlignmentTransforms(List<AlignmentItem> alignmentItems, List<int> plateToPrimaryScannerMap)
        {
            // Prepare the alignment items.
            AlignmentItemsManager itemsManager = new AlignmentItemsManager(alignmentItems, plateToPrimaryScannerMap);
            // Normalization must come before ComputeAnchors, so the anchors capture positions in
            // the same scaled coordinates that the fits use.
            itemsManager.NormalizeAlignmentItems();
            itemsManager.ComputeAnchors();

            // Computation parameters.
            double gradientTolerance = 1e-15;
            // These tolerances and the iteration cap are shared by all three minimizations; the
            // function-progress tolerance is passed as the literal 1e-5.
            double stepTolerance = 1e-12;
            int maximumIterations = 1000;

            #region Zeroth alignment - Initializations

            // Every objective evaluation overwrites these in place, so after a minimization they
            // hold the last evaluated point; that is why they are rebuilt from the result
            // afterwards.
            RigidTransform2D[] zerothAlignmentTransforms = Enumerable.Range(0, itemsManager.PlatesCount).Select(_ => new RigidTransform2D()).ToArray(); // Per plate.
            // Componentwise scale per plate, starting at (1,1).
            dvec2[] zerothScalings = Enumerable.Range(0, itemsManager.PlatesCount).Select(_ => dvec2.Ones).ToArray(); // Per plate.
            dmat2[] zerothGradientMatrices = Enumerable.Range(0, itemsManager.PlatesCount).Select(_ => new dmat2()).ToArray(); // Per plate.

            // Groups plates by primary scanner. The key is the lowest plate index in the group and
            // the value lists all its plates, head first; for example, primaries [2,1,2] give
            // {0:[0,2], 1:[1]}.
            Dictionary<int, int[]> firstPlateWithScannerToPlatesWithScanner = Enumerable.Range(0, itemsManager.PlatesCount)
                .GroupBy(plateIdx => itemsManager.PlateToPrimaryScanner[plateIdx])
                .ToDictionary(n => n.First(), n => n.ToArray());

            #endregion

            #region Primary alignment - Initializations

            Dictionary<int, XYBinsContainer<AlignmentItem>> fixedAlignmentItemsByScanner;

            {
                // The bounding box of nominal positions over all fixed items is passed to the bin
                // container as its origin and, divided by 1e6, as its per-axis cell size.
                dvec2 workspaceMinimum = itemsManager.FixedAlignmentItems.Aggregate(dvec2.PositiveInfinity, (agg, n) => dvec2.Min(agg, n.FeatureResult.ExpectedWorkspacePosition));
                dvec2 workspaceMaximum = itemsManager.FixedAlignmentItems.Aggregate(dvec2.NegativeInfinity, (agg, n) => dvec2.Max(agg, n.FeatureResult.ExpectedWorkspacePosition));

                fixedAlignmentItemsByScanner = new();
                foreach (int fixedScanner in itemsManager.FixedScanners)
                {
                    fixedAlignmentItemsByScanner[fixedScanner] = new XYBinsContainer<AlignmentItem>(workspaceMinimum, (workspaceMaximum - workspaceMinimum) / 1e6);
                }
                foreach (AlignmentItem fixedAlignmentItem in itemsManager.FixedAlignmentItems)
                {
                    // Items are binned under their own scanner id, keyed by nominal expected
                    // position.
                    fixedAlignmentItemsByScanner[fixedAlignmentItem.FeatureResult.ScannerID].Add(fixedAlignmentItem.FeatureResult.ExpectedWorkspacePosition, fixedAlignmentItem);
                }
                foreach (int fixedScanner in itemsManager.FixedScanners)
                {
                    // A bin with a single item has no partner to compare against, so it is
                    // dropped.
                    fixedAlignmentItemsByScanner[fixedScanner].FilterBins((_, bin) => bin.Count() > 1);
                }
            }

            #endregion

            #region First alignment
            double sse = 0;
            // Five coefficients per plate: offset x, offset y, rotation, scale x and scale y.
            // Offsets and rotation start at zero; the scales are set to one just below.
            Vector<double> initialGuess = Vector<double>.Build.Dense(itemsManager.PlatesCount * 5);
            for (int plateIdx = 0, coeffIdx = 0; plateIdx < itemsManager.PlatesCount; plateIdx++, coeffIdx += 5)
            {
                initialGuess[coeffIdx + 3] = 1.0;
                initialGuess[coeffIdx + 4] = 1.0;
            }
            Vector<double> lowerBound = Vector<double>.Build.Dense(initialGuess.Count, double.NegativeInfinity);
            for (int plateIdx = 0; plateIdx < itemsManager.PlatesCount; plateIdx++)
            {
                int coeffIdx = plateIdx * 5;
                // Only the scale coefficients are bounded, to [0.91, 1.1]; the offsets and
                // rotation stay unbounded.
                lowerBound[coeffIdx + 3] = 0.91;
                lowerBound[coeffIdx + 4] = 0.91;
            }
            Vector<double> upperBound = Vector<double>.Build.Dense(initialGuess.Count, double.PositiveInfinity);
            for (int plateIdx = 0; plateIdx < itemsManager.PlatesCount; plateIdx++)
            {
                int coeffIdx = plateIdx * 5;
                upperBound[coeffIdx + 3] = 1.1;
                upperBound[coeffIdx + 4] = 1.1;
            }

            // Objective of the first fit. In every bin, each unordered pair of items is mapped
            // through its plate's scaling and transform, and the squared distance between the two
            // images is summed. The gradient is accumulated analytically, with opposite signs for
            // the two items of a pair.
            Func<Vector<double>, (double obj, Vector<double> grad)> error = input =>
            {
                // Update the alignment transforms and the loss gradient matrices.
                for (int plateIdx = 0; plateIdx < itemsManager.PlatesCount; plateIdx++)
                {
                    int coeffIdx = plateIdx * 5;
                    // Rotation is set before translation. The gradients below treat the
                    // translation as added to the rotated point, so its derivative is the unit
                    // axis.
                    zerothAlignmentTransforms[plateIdx].SetIdentity();
                    zerothAlignmentTransforms[plateIdx].Rotate(input[coeffIdx + 2]);
                    zerothAlignmentTransforms[plateIdx].Translate(new dvec2(input[coeffIdx], input[coeffIdx + 1]));

                    double m00 = zerothAlignmentTransforms[plateIdx][0, 0];
                    double m10 = zerothAlignmentTransforms[plateIdx][1, 0];
                    // The gradient multiplies this matrix by the scaled point to get how the
                    // rotated point changes with the angle; it is built from entries (0,0) and
                    // (1,0) of the transform.
                    zerothGradientMatrices[plateIdx] = new dmat2(-m10, m00, -m00, -m10);
                }

                // Update the scale matrices.
                foreach (var pair in firstPlateWithScannerToPlatesWithScanner)
                {
                    // The head plate's scale is the inverse of the product of the other plates'
                    // scales, so each group multiplies to (1,1) and the group cannot shrink as a
                    // whole. Example: tail scales (1.02,0.99) and (0.98,1.0) give a head scale of
                    // about (1.0004,1.0101).
                    dvec2 errorAccumulator = dvec2.Ones;
                    for (int i = 1; i < pair.Value.Length; i++)
                    {
                        int plateIdx = pair.Value[i];
                        int coeffIdx = plateIdx * 5;
                        zerothScalings[plateIdx] = new dvec2(input[coeffIdx + 3], input[coeffIdx + 4]);
                        errorAccumulator *= zerothScalings[plateIdx];
                    }
                    // A single-plate group has no tails, so its scale stays (1,1). The head's own
                    // coefficients 3 and 4 are never read here and receive no gradient.
                    zerothScalings[pair.Key] = 1 / errorAccumulator;
                }

                var gradient = Vector<double>.Build.Dense(itemsManager.PlatesCount * 5);

                // Compute the error and the gradient.
                sse = 0;
                foreach (int fixedScanner in itemsManager.FixedScanners)
                {
                    XYBinsContainer<AlignmentItem> fixedAlignmentItemsBin = fixedAlignmentItemsByScanner[fixedScanner];
                    foreach (var pair in fixedAlignmentItemsBin.GetBins())
                    {
                        var expected = pair.Item1;
                        var bin = pair.Item2;
                        var binArray = bin.ToArray();
                        for (int i = 0; i < binArray.Length; i++)
                        {
                            for (int j = i + 1; j < binArray.Length; j++)
                            {
                                var ai = binArray[i];
                                var aj = binArray[j];

                                var actual_i = ai.FeatureResult.ActualWorkspacePosition;
                                // Each item's actual position is scaled componentwise by its plate
                                // scaling, then mapped by its plate transform.
                                var scaled_i = zerothScalings[ai.PlateIdx] * actual_i;
                                var scaledTransformed_i = zerothAlignmentTransforms[ai.PlateIdx].Transform(scaled_i);
                                var actual_j = aj.FeatureResult.ActualWorkspacePosition;
                                var scaled_j = zerothScalings[aj.PlateIdx] * actual_j;
                                var scaledTransformed_j = zerothAlignmentTransforms[aj.PlateIdx].Transform(scaled_j);
                                // The pair error is item i's image minus item j's, so the terms
                                // for item j below carry the opposite sign.
                                var error = scaledTransformed_i - scaledTransformed_j;
                                sse += error.LengthSqr;

                                {
                                    dvec2 gradientContribution;

                                    int coeffIdx = ai.PlateIdx * 5;
                                    // Translation x.
                                    gradient[coeffIdx + 0] += 2.0 * dvec2.Dot(error, dvec2.UnitX);
                                    // Translation y.
                                    gradient[coeffIdx + 1] += 2.0 * dvec2.Dot(error, dvec2.UnitY);
                                    // Rotation.
                                    gradientContribution = zerothGradientMatrices[ai.PlateIdx] * scaled_i;
                                    gradient[coeffIdx + 2] += 2.0 * dvec2.Dot(error, gradientContribution);

                                    // A head plate's scale depends on every tail's coefficients:
                                    // d(head.x)/d(tail.x) = −head.x/tail.x. This gives the term
                                    // −scaled.x/tail.x, rotated without translation, for each
                                    // tail.
                                    if (firstPlateWithScannerToPlatesWithScanner.ContainsKey(ai.PlateIdx))
                                    {
                                        IEnumerable<int> tailPlateIndices = firstPlateWithScannerToPlatesWithScanner[ai.PlateIdx].Skip(1);
                                        foreach (int tp in tailPlateIndices)
                                        {
                                            int coeffIdxTp = tp * 5;
                                            // Scale root x.
                                            gradientContribution = zerothAlignmentTransforms[ai.PlateIdx].TransformWithoutTranslation(-scaled_i.x / zerothScalings[tp].x * dvec2.UnitX);
                                            gradient[coeffIdxTp + 3] += 2.0 * dvec2.Dot(error, gradientContribution);
                                            // Scale root y.
                                            gradientContribution = zerothAlignmentTransforms[ai.PlateIdx].TransformWithoutTranslation(-scaled_i.y / zerothScalings[tp].y * dvec2.UnitY);
                                            gradient[coeffIdxTp + 4] += 2.0 * dvec2.Dot(error, gradientContribution);
                                        }
                                    }
                                    else
                                    {
                                        // Scale x.
                                        gradientContribution = zerothAlignmentTransforms[ai.PlateIdx].TransformWithoutTranslation(actual_i.x * dvec2.UnitX);
                                        // For a tail plate, the derivative of the scaled point
                                        // with respect to its own x scale is actual.x along x,
                                        // rotated without translation; the y term below works the
                                        // same way.
                                        gradient[coeffIdx + 3] += 2.0 * dvec2.Dot(error, gradientContribution);
                                        // Scale y.
                                        gradientContribution = zerothAlignmentTransforms[ai.PlateIdx].TransformWithoutTranslation(actual_i.y * dvec2.UnitY);
                                        gradient[coeffIdx + 4] += 2.0 * dvec2.Dot(error, gradientContribution);
                                    }
                                }

                                {
                                    dvec2 gradientContribution;

                                    // Mirrors the block above for item j, with every contribution
                                    // subtracted.
                                    int coeffIdx = aj.PlateIdx * 5;
                                    // Translation x.
                                    gradient[coeffIdx + 0] -= 2.0 * dvec2.Dot(error, dvec2.UnitX);
                                    // Translation y.
                                    gradient[coeffIdx + 1] -= 2.0 * dvec2.Dot(error, dvec2.UnitY);
                                    // Rotation.
                                    gradientContribution = zerothGradientMatrices[aj.PlateIdx] * scaled_j;
                                    gradient[coeffIdx + 2] -= 2.0 * dvec2.Dot(error, gradientContribution);

                                    if (firstPlateWithScannerToPlatesWithScanner.ContainsKey(aj.PlateIdx))
                                    {
                                        IEnumerable<int> tailPlateIndices = firstPlateWithScannerToPlatesWithScanner[aj.PlateIdx].Skip(1);
                                        foreach (int tp in tailPlateIndices)
                                        {
                                            int coeffIdxTp = tp * 5;
                                            // Scale root x.
                                            gradientContribution = zerothAlignmentTransforms[aj.PlateIdx].TransformWithoutTranslation(-scaled_j.x / zerothScalings[tp].x * dvec2.UnitX);
                                            gradient[coeffIdxTp + 3] -= 2.0 * dvec2.Dot(error, gradientContribution);
                                            // Scale root y.
                                            gradientContribution = zerothAlignmentTransforms[aj.PlateIdx].TransformWithoutTranslation(-scaled_j.y / zerothScalings[tp].y * dvec2.UnitY);
                                            gradient[coeffIdxTp + 4] -= 2.0 * dvec2.Dot(error, gradientContribution);
                                        }
                                    }
                                    else
                                    {
                                        // Scale x.
                                        gradientContribution = zerothAlignmentTransforms[aj.PlateIdx].TransformWithoutTranslation(actual_j.x * dvec2.UnitX);
                                        gradient[coeffIdx + 3] -= 2.0 * dvec2.Dot(error, gradientContribution);
                                        // Scale y.
                                        gradientContribution = zerothAlignmentTransforms[aj.PlateIdx].TransformWithoutTranslation(actual_j.y * dvec2.UnitY);
                                        gradient[coeffIdx + 4] -= 2.0 * dvec2.Dot(error, gradientContribution);
                                    }
                                }
                            }
                        }
                    }
                }

                return (sse, gradient);
            };
            // Bounded minimization over all plate coefficients. When it returns, the arrays hold
            // the last evaluated point, so they are rebuilt from firstResult.
            Vector<double> firstResult = FindMinimum.OfFunctionGradientConstrained(error, lowerBound, upperBound, initialGuess, gradientTolerance, stepTolerance, 1e-5, maximumIterations);
            // Apply the transforms.
            for (int plateIdx = 0; plateIdx < itemsManager.PlatesCount; plateIdx++)
            {
                int coeffIdx = plateIdx * 5;
                zerothAlignmentTransforms[plateIdx].SetIdentity();
                zerothAlignmentTransforms[plateIdx].Rotate(firstResult[coeffIdx + 2]);
                zerothAlignmentTransforms[plateIdx].Translate(new dvec2(firstResult[coeffIdx], firstResult[coeffIdx + 1]));
            }

            // Update the scale matrices.
            foreach (var pair in firstPlateWithScannerToPlatesWithScanner)
            {
                // Applies the same head-inverse scale rule as the objective, this time to the
                // final result.
                dvec2 errorAccumulator = dvec2.Ones;
                foreach (int tp in pair.Value.Skip(1))
                {
                    int coeffIdx = tp * 5;
                    zerothScalings[tp] = new dvec2(firstResult[coeffIdx + 3], firstResult[coeffIdx + 4]);
                    errorAccumulator *= zerothScalings[tp];
                }
                zerothScalings[pair.Key] = 1 / errorAccumulator;
            }
            #endregion

            #region Second alignment - Initializations
            // One rigid transform per fixed scanner, in FixedScanners order, with its gradient
            // matrix alongside.
            RigidTransform2D[] primaryRigidAlignmentTransforms = Enumerable.Range(0, itemsManager.FixedScannersCount).Select(_ => new RigidTransform2D()).ToArray(); // Per fixed scanner.
            dmat2[] primaryGradientMatrices = Enumerable.Range(0, itemsManager.FixedScannersCount).Select(_ => new dmat2()).ToArray(); // Per fixed workspace.
            #endregion

            #region Second alignment
            sse = 0;

            Calibrations.MarkerAPI.Logger.Info("Start alignment computation.");

            // Three coefficients per fixed scanner: offset x, offset y and rotation.
            var initialGuessSecondAlignment = Vector<double>.Build.Dense(itemsManager.FixedScannersCount * 3);

            // The loose fits below share sse and sseCounter with this fit. Each logged RMS uses
            // whatever the last objective evaluation left in them.
            int sseCounter = 0;

            // Counts per anchor kind, indexed by the enum's numeric value; they feed only the log
            // line after the fit.
            string[] anchorTypes = Enum.GetNames(typeof(AlignmentItemsManager.Anchor.AnchorType));
            int[] anchorTypesCounter = new int[anchorTypes.Length];

            Vector<double> gradient;
            // Objective of the second fit. Each anchored fixed item goes through its plate scaling
            // and transform and then its plate's primary-scanner transform. Its anchor's actual
            // position goes through the same three steps for the anchor's plate, and the squared
            // difference is summed. Items without an anchor add nothing.
            Func<Vector<double>, (double objective, Vector<double> gradient)> errorAndGradient = input =>
            {
                sseCounter = 0;
                for (int l = 0; l < anchorTypesCounter.Length; l++)
                {
                    anchorTypesCounter[l] = 0;
                }
                sse = 0;
                gradient = Vector<double>.Build.Dense(initialGuessSecondAlignment.Count);

                // Update the rigid alignment matrices.
                for (int fixedScannerIdx = 0; fixedScannerIdx < itemsManager.FixedScannersCount; fixedScannerIdx++)
                {
                    int coeffIdx = fixedScannerIdx * 3;
                    primaryRigidAlignmentTransforms[fixedScannerIdx] = ComputeRigidAlignmentTransform(input[coeffIdx], input[coeffIdx + 1], input[coeffIdx + 2]);
                    primaryGradientMatrices[fixedScannerIdx] = ComputeRigidAlignmentGradientMatrix(primaryRigidAlignmentTransforms[fixedScannerIdx]);
                }

                // Compute the error and the gradient.
                foreach (AlignmentItem item in itemsManager.FixedAlignmentItems)
                {
                    int plateIdx = item.PlateIdx;
                    // The scanner transform is picked by the plate's primary scanner, not by the
                    // item's own scanner id.
                    int fixedScannerIdx = itemsManager.GetFixedScannerIdx(plateToPrimaryScannerMap[plateIdx]);
                    var primaryRigidAlignmentTransform = primaryRigidAlignmentTransforms[fixedScannerIdx];
                    var primaryGradientMatrix = primaryGradientMatrices[fixedScannerIdx];

                    dvec2 actual = item.FeatureResult.ActualWorkspacePosition;
                    dvec2 scaled = zerothAlignmentTransforms[plateIdx].Transform(zerothScalings[plateIdx] * actual);
                    dvec2 alignedActual = primaryRigidAlignmentTransform.Transform(scaled);

                    // The lookup uses the item reference, which works because the anchors were
                    // assigned to this manager's own copies.
                    if (itemsManager.TryGetAnchor(item, out var expectedAnchor))
                    {
                        int expectedPlateIdx = expectedAnchor.PlateIdx;
                        int expectedScannerIdx = itemsManager.GetFixedScannerIdx(plateToPrimaryScannerMap[expectedPlateIdx]);
                        var expectedRigidAlignmentTransform = primaryRigidAlignmentTransforms[expectedScannerIdx];
                        var expectedGradientMatrix = primaryGradientMatrices[expectedScannerIdx];

                        dvec2 expectedActual = expectedAnchor.ActualPosition;
                        dvec2 expectedScaled = zerothAlignmentTransforms[expectedPlateIdx].Transform(zerothScalings[expectedPlateIdx] * expectedActual);
                        dvec2 alignedExpectedActual = expectedRigidAlignmentTransform.Transform(expectedScaled);

                        // Compute error.
                        dvec2 error = alignedActual - alignedExpectedActual;
                        sse += error.LengthSqr;
                        sseCounter++;
                        anchorTypesCounter[(int)expectedAnchor.Type]++;

                        // Gradient of the scanner alignment parameters (actual).
                        {
                            // On the actual side the error grows with this scanner's offset, so
                            // the unit axes enter with a plus sign.
                            int coeffIdx = fixedScannerIdx * 3;
                            // Translation x.
                            AddGradient(coeffIdx + 0, error, dvec2.UnitX);
                            // Translation y.
                            AddGradient(coeffIdx + 1, error, dvec2.UnitY);
                            // Rotation.
                            var gradientContribution = primaryGradientMatrix * scaled;
                            AddGradient(coeffIdx + 2, error, gradientContribution);

                            void AddGradient(int coeffIdx, dvec2 error, dvec2 deriv)
                            {
                                gradient[coeffIdx] += 2.0 * dvec2.Dot(error, deriv);
                            }
                        }
                        // Gradient of the scanner alignment parameters (expected).
                        {
                            // On the expected side the anchor's scanner enters with a minus sign.
                            // When both sides use the same scanner, its offset contributions
                            // cancel and only the rotation terms remain.
                            int coeffIdx = expectedScannerIdx * 3;
                            // Translation x.
                            AddGradient(coeffIdx + 0, error, -dvec2.UnitX);
                            // Translation y.
                            AddGradient(coeffIdx + 1, error, -dvec2.UnitY);
                            // Rotation.
                            var gradientContribution = expectedGradientMatrix * expectedScaled;
                            AddGradient(coeffIdx + 2, error, -gradientContribution);

                            void AddGradient(int coeffIdx, dvec2 error, dvec2 deriv)
                            {
                                gradient[coeffIdx] += 2.0 * dvec2.Dot(error, deriv);
                            }
                        }
                    }
                }

                return (sse, gradient);
            };
            Vector<double> secondAlignmentInitGuess = Vector<double>.Build.Dense(initialGuessSecondAlignment.Count);
            // Unbounded minimization starting from all zeros. A shift or rotation shared by all
            // fixed scanners leaves the objective unchanged; the mean removal further down takes
            // that out.
            Vector<double> secondResult = FindMinimum.OfFunctionGradient(errorAndGradient, secondAlignmentInitGuess, gradientTolerance, stepTolerance, 1e-5, maximumIterations);

            // Dividing by the normalization factor reports the RMS in original units.
            Calibrations.MarkerAPI.Logger.Info($"First optimization RMS: {Math.Sqrt(sse / sseCounter) / itemsManager.NormalizationFactor}.");
            Calibrations.MarkerAPI.Logger.Info($"Anchors employed: " + string.Join(", ", Enumerable.Range(0, anchorTypes.Length).Select(n => $"{anchorTypes[n]}: {anchorTypesCounter[n]}")) + ".");

            // Apply the rigid transforms to the fixed scanners.
            for (int fixedScannerIdx = 0; fixedScannerIdx < itemsManager.FixedScannersCount; fixedScannerIdx++)
            {
                int coeffIdx = fixedScannerIdx * 3;
                primaryRigidAlignmentTransforms[fixedScannerIdx] = ComputeRigidAlignmentTransform(secondResult[coeffIdx], secondResult[coeffIdx + 1], secondResult[coeffIdx + 2]);
                primaryGradientMatrices[fixedScannerIdx] = ComputeRigidAlignmentGradientMatrix(primaryRigidAlignmentTransforms[fixedScannerIdx]);
            }

            // Ordered like LooseScanners, which holds every scanner id that is not the primary
            // scanner of any plate.
            RigidTransform2D[] looseScannerAlignmentTransforms = new RigidTransform2D[itemsManager.LooseScannersCount];

            // Compute the rigid transforms for the loose scanners (i.e., scanners without anchors). These are top scanners monitoring a layer that is different from a middle.
            for (int i = 0; i < itemsManager.LooseScannersCount; i++)
            {
                int looseScanner = itemsManager.LooseScanners[i];

                // Extract the loose scanner alignment items.
                var looseScannerAlignmentTransform = new RigidTransform2D();
                var looseScannerGradientMatrix = new dmat2();

                // This is a deferred query, so it runs again at every enumeration below, including
                // inside each objective evaluation.
                var looseScannerAlignmentItems = itemsManager.LooseAlignmentItems.Where(item => item.FeatureResult.ScannerID == looseScanner);

                // Normalize the workspace dependency of the error.
                // The nominal offset of the scanner must be translated based on the normalization being used
                dvec2 looseScannerCenter = itemsManager.NormalizationFactor * _workspaceSetup.ScanControllers[looseScanner].Offset.xy;

                // Spread of the items' nominal distances from the scanner's nominal center, scaled
                // into normalized units; it sets the scale for the weights.
                Statistics distanceStatistics = new();
                foreach (AlignmentItem alignmentItem in looseScannerAlignmentItems)
                {
                    distanceStatistics.Add((alignmentItem.FeatureResult.ExpectedWorkspacePosition - looseScannerCenter).Length);
                }
                double sigma = distanceStatistics.Deviation;

                // The weight 4e^{kx}/(1+e^{kx})^2 is 1 at x = 0 and drops with distance: x = 1
                // gives about 0.50 and x = 2 about 0.11, so items far from the field center count
                // less.
                const double k = 1.75;
                double factor(double x)
                {
                    var num = Math.Exp(k * x);
                    var den = 1 + num;
                    return 4 * num / (den * den);
                }

                var errorFactorMap = new Dictionary<AlignmentItem, double>();
                var errorFactorAcc = 0.0;
                foreach (AlignmentItem alignmentItem in looseScannerAlignmentItems)
                {
                    var errorFactor = factor((looseScannerCenter - alignmentItem.FeatureResult.ExpectedWorkspacePosition).Length / sigma);
                    errorFactorMap[alignmentItem] = errorFactor;
                    errorFactorAcc += errorFactor;
                }
                // Rescales the weights so they average 1; for example, raw weights 1.0 and 0.5
                // become about 1.33 and 0.67.
                var errorFactorNormalizationFactor = looseScannerAlignmentItems.Count() / errorFactorAcc;
                foreach (AlignmentItem alignmentItem in looseScannerAlignmentItems)
                {
                    errorFactorMap[alignmentItem] *= errorFactorNormalizationFactor;
                }

                // initialGuess is reused as a three-element start at zero, and the objective sizes
                // its gradient from it.
                initialGuess = Vector<double>.Build.Dense(3);

                // Objective of each loose fit. The item's actual position goes through plate
                // scaling, plate transform and the already fitted transform of the plate's primary
                // scanner. The loose transform is applied only to the nominal expected position,
                // and the weighted squared difference is minimized over that transform alone.
                Func<Vector<double>, (double objective, Vector<double> gradient)> looseErrorAndGradient = input =>
                {
                    sseCounter = 0;
                    sse = 0;
                    gradient = Vector<double>.Build.Dense(initialGuess.Count);

                    // Update the loose scanner alignment matrix.
                    looseScannerAlignmentTransform = ComputeRigidAlignmentTransform(input[0], input[1], input[2]);
                    looseScannerGradientMatrix = ComputeRigidAlignmentGradientMatrix(looseScannerAlignmentTransform);

                    {
                        // Loop on the expected datapoints for the error boundings.
                        foreach (AlignmentItem item in looseScannerAlignmentItems)
                        {
                            // Scanner alignment.
                            {
                                int plateIdx = item.PlateIdx;
                                int scannerID = plateToPrimaryScannerMap[plateIdx];
                                int fixedScannerIdx = itemsManager.GetFixedScannerIdx(scannerID);
                                dvec2 actual = item.FeatureResult.ActualWorkspacePosition;
                                dvec2 scaled = zerothAlignmentTransforms[plateIdx].Transform(zerothScalings[plateIdx] * actual);
                                dvec2 alignedActual = primaryRigidAlignmentTransforms[fixedScannerIdx].Transform(scaled);

                                dvec2 expected = item.FeatureResult.ExpectedWorkspacePosition;
                                dvec2 alignedExpected = looseScannerAlignmentTransform.Transform(expected);

                                // Compute error and gradient.
                                {
                                    dvec2 error;
                                    {
                                        dvec2 errorTemp = alignedActual - alignedExpected;
                                        error = errorTemp;
                                        sse += errorFactorMap[item] * errorTemp.LengthSqr;
                                        sseCounter++;
                                    }
                                    // Gradient of the loose scanner alignment parameters.
                                    {
                                        // The weight scales the error vector, which gives the
                                        // gradient of the weighted squared term. The signs are
                                        // negative because the loose transform acts on the
                                        // subtracted side.
                                        AddGradient(0, errorFactorMap[item] * error, -dvec2.UnitX);
                                        AddGradient(1, errorFactorMap[item] * error, -dvec2.UnitY);
                                        var gradientContribution = looseScannerGradientMatrix * expected;
                                        AddGradient(2, errorFactorMap[item] * error, -gradientContribution);
                                    }
                                }
                            }
                        }

                        void AddGradient(int coeffIdx, dvec2 error, dvec2 deriv)
                        {
                            gradient[coeffIdx] += 2.0 * dvec2.Dot(error, deriv);
                        }
                    }

                    return (sse, gradient);
                };

                Vector<double> looseResult = FindMinimum.OfFunctionGradient(looseErrorAndGradient, initialGuess, gradientTolerance, stepTolerance, 1e-5, maximumIterations);
                // The logged value is the weighted sum divided by the item count, then divided by
                // the normalization factor.
                Calibrations.MarkerAPI.Logger.Info($"Second optimization RMS for scanner {looseScanner}: {Math.Sqrt(sse / sseCounter) / itemsManager.NormalizationFactor}.");
                // Rebuilt from the result, because the closure's transform holds the last
                // evaluated point rather than the optimum.
                looseScannerAlignmentTransforms[i] = ComputeRigidAlignmentTransform(looseResult[0], looseResult[1], looseResult[2]);
            }

            // Apply global offset correcting for the complete scanners. 

            var avgTranslation = primaryRigidAlignmentTransforms.Concat(looseScannerAlignmentTransforms).Aggregate(dvec2.Zero, (agg, n) => agg + n.Offset) / itemsManager.ScannersCount;
            // The mean offset and mean rotation over all fixed and loose transforms are subtracted
            // from each one, which removes the shared shift and turn that the fits leave
            // undetermined.
            var avgRotation = primaryRigidAlignmentTransforms.Concat(looseScannerAlignmentTransforms).Sum(n => n.Rotation) / itemsManager.ScannersCount;
            foreach (RigidTransform2D transform in primaryRigidAlignmentTransforms.Concat(looseScannerAlignmentTransforms))
            {
                // This edits the transform objects in place, so both arrays see the corrected
                // values.
                transform.Translate(-avgTranslation);
                transform.Rotate(-avgRotation);
            }

            Calibrations.MarkerAPI.Logger.Info("Alignment computation completed successfully.");

            #endregion
            #region Apply the rigid transforms to the scanner alignment transforms list.

            // A new list indexed by scanner id. Each entry is a copy, so the offset rescaling
            // below leaves the fitted arrays untouched.
            ScannerAlignmentTransforms = Enumerable.Range(0, itemsManager.ScannersCount).Select(_ => new RigidTransform2D()).ToList();
            for (int scannerIdx = 0; scannerIdx < itemsManager.ScannersCount; scannerIdx++)
            {
                if (itemsManager.FixedScanners.Contains(scannerIdx))
                {
                    int fixedScannerIdx = itemsManager.GetFixedScannerIdx(scannerIdx);
                    ScannerAlignmentTransforms[scannerIdx] = CopyRigidAlignmentTransform(primaryRigidAlignmentTransforms[fixedScannerIdx]);
                }
                else
                {
                    int looseScannerIdx = itemsManager.GetLooseScannerIdx(scannerIdx);
                    ScannerAlignmentTransforms[scannerIdx] = CopyRigidAlignmentTransform(looseScannerAlignmentTransforms[looseScannerIdx]);
                }
                // Only the offset is divided, because rotation carries no length unit. This must
                // run before RestoreAlignmentItems, after which NormalizationFactor throws.
                ScannerAlignmentTransforms[scannerIdx].Offset /= itemsManager.NormalizationFactor;
            }

            PlateAlignmentTransforms = Enumerable.Range(0, itemsManager.PlatesCount).Select(_ => new RigidTransform2D()).ToList();
            for (int plateIdx = 0; plateIdx < itemsManager.PlatesCount; plateIdx++)
            {
                PlateAlignmentTransforms[plateIdx] = CopyRigidAlignmentTransform(zerothAlignmentTransforms[plateIdx]);
                PlateAlignmentTransforms[plateIdx].Offset /= itemsManager.NormalizationFactor;
            }

            PlateScalings = Enumerable.Range(0, itemsManager.PlatesCount).Select(_ => dvec2.Ones).ToList();
            for (int plateIdx = 0; plateIdx < itemsManager.PlatesCount; plateIdx++)
            {
                PlateScalings[plateIdx] = zerothScalings[plateIdx];
                Calibrations.MarkerAPI.Logger.Info($"Alignment scaling for plate {plateIdx}: {PlateScalings[plateIdx]}");
            }

            // Undoes the normalization on the manager's copies, so the compensation and the RMS
            // below work in original units.
            itemsManager.RestoreAlignmentItems();

            #endregion

            // Applies plate scaling and plate transform to the manager's copies only;
            // ComputeAndApplyAlignment compensates the caller's items separately.
            CompensatePlateTransforms(itemsManager.AlignmentItems);

            // Root of the mean squared distance between the aligned expected and the aligned actual positions.
            IEnumerable<double> squaredErrors = itemsManager.AlignmentItems
                .Select(n => (expected: ScannerAlignmentTransforms[n.FeatureResult.ScannerID].Transform(n.FeatureResult.ExpectedWorkspacePosition),
                    actual: ScannerAlignmentTransforms[plateToPrimaryScannerMap[n.PlateIdx]].Transform(n.FeatureResult.ActualWorkspacePosition)))
                .Select(alignedPositions => (alignedPositions.actual - alignedPositions.expected).LengthSqr);
            // squaredErrors is deferred, so Sum and Count each run the whole projection.
            RootOfMeanSquaredErrors = Math.Sqrt(squaredErrors.Sum() / squaredErrors.Count());
        }

        /// <summary>
        /// Rotation first, then translation, in the same order the first fit uses when it rebuilds
        /// plate transforms.
        /// </summary>
        private static RigidTransform2D ComputeRigidAlignmentTransform(double offsetX, double offsetY, double rotation)
        {
            RigidTransform2D transform = new RigidTransform2D();
            transform.Rotate(rotation);
            transform.Translate(new dvec2(offsetX, offsetY));
            return transform;
        }

        /// <summary>
        /// Builds an independent transform with the same offset and rotation, so later edits to the
        /// copy do not reach the source.
        /// </summary>
        private static RigidTransform2D CopyRigidAlignmentTransform(RigidTransform2D transform)
        {
            return ComputeRigidAlignmentTransform(transform.Offset.x, transform.Offset.y, transform.Rotation);
        }

        private static void UpdateRigidAlignmentTransform(RigidTransform2D transform, double offsetX, double offsetY, double rotation)
        {
            transform.Rotate(rotation);
            transform.Translate(new dvec2(offsetX, offsetY));
        }

        private static void UpdateRigidAlignmentTransform(RigidTransform2D transform, RigidTransform2D updateWith)
        {
            UpdateRigidAlignmentTransform(transform, updateWith.Offset.x, updateWith.Offset.y, updateWith.Rotation);
        }

        /// <summary>
        /// The same angle-derivative matrix as in the first fit, built from entries (0,0) and (1,0)
        /// of the transform.
        /// </summary>
        private static dmat2 ComputeRigidAlignmentGradientMatrix(RigidTransform2D transform)
        {
            double m00 = transform[0, 0];
            double m10 = transform[1, 0];
            return new dmat2(-m10, m00, -m00, -m10);
        }

        // Normalizing positions to the scanner views was necessary for the computation, but now the positions need to be in plate view. IMPORTANT: that this is executed before the error calculations! In fact, plate position errors are meant to be computed ignoring field scaling.
        private void CompensatePlateTransforms(List<AlignmentItem> alignmentItems)
        {
            // Overwrites each actual position in place: a componentwise scale by the plate
            // scaling, then the plate transform. Calling it twice on the same items would apply
            // both steps twice.
            foreach (AlignmentItem item in alignmentItems)
            {
                item.FeatureResult.ActualWorkspacePosition = PlateAlignmentTransforms[item.PlateIdx].Transform(PlateScalings[item.PlateIdx] * item.FeatureResult.ActualWorkspacePosition);
            }
        }
        /// <summary>
        /// Builds one map per distinct scanner id and indexes them by id, so ids must run from zero
        /// without gaps; ids {0,1,3} would create three maps and then fail on id 3.
        /// </summary>
        private void ComputeResidualErrorMaps(List<AlignmentItem> alignmentItems, List<int> plateToPrimaryScannerMap)
        {
            int scanners = alignmentItems.Select(n => n.FeatureResult.ScannerID).Distinct().Count();
            ResidualErrorMaps.AddRange(Enumerable.Range(0, scanners).Select(n => new List<PositionValue2D>()));
            foreach (AlignmentItem item in alignmentItems)
            {
                // Compute the alignment error.
                RigidTransform2D platePrimaryAlignmentTransform = ScannerAlignmentTransforms[plateToPrimaryScannerMap[item.PlateIdx]];
                RigidTransform2D plateAlignmentTransform = ScannerAlignmentTransforms[item.FeatureResult.ScannerID];

                dvec2 actual = item.FeatureResult.ActualWorkspacePosition;
                // The actual position is aligned with the transform of the plate's primary
                // scanner, since compensation has already put it into that plate's view.
                dvec2 alignedPlateActual = platePrimaryAlignmentTransform.Transform(actual); // Plate view.

                dvec2 expected = item.FeatureResult.ExpectedWorkspacePosition;
                // The expected position is aligned with the transform of the scanner that imaged
                // the feature.
                dvec2 alignedExpected = plateAlignmentTransform.Transform(expected); // Expected positions in the scanner view (aligning only need to consider the scanner).

                // For a perfectly aligned feature both sides coincide and the residual is (0,0).
                dvec2 residualError = alignedPlateActual - alignedExpected;

                int scannerID = item.FeatureResult.ScannerID;
                ResidualErrorMaps[scannerID].Add(new PositionValue2D() { Position = expected, Value = residualError });
            }
        }
        private void ComputeErrorStatistics(List<AlignmentItem> alignmentItems, List<int> plateToPrimaryScannerMap)
        {
            int scanners = alignmentItems.Select(n => n.FeatureResult.ScannerID).Distinct().Count();
            // Three statistics per scanner (x, y, length) come first, followed by three that pool
            // all scanners. With two scanners there are nine entries, and entries 6 to 8 hold the
            // pooled values.
            ErrorStatistics.AddRange(Enumerable.Range(0, 3 * (scanners + 1)).Select(n => new Statistics()));
            // Scanners.
            for (int scanner = 0; scanner < scanners; scanner++)
            {
                // Data points.
                foreach (PositionValue2D positionValue in ResidualErrorMaps[scanner])
                {
                    // Scanners.
                    ErrorStatistics[3 * scanner + 0].Add(positionValue.Value.x);
                    ErrorStatistics[3 * scanner + 1].Add(positionValue.Value.y);
                    ErrorStatistics[3 * scanner + 2].Add(positionValue.Value.Length);
                    // Everything.
                    ErrorStatistics[3 * scanners + 0].Add(positionValue.Value.x);
                    ErrorStatistics[3 * scanners + 1].Add(positionValue.Value.y);
                    ErrorStatistics[3 * scanners + 2].Add(positionValue.Value.Length);
                }
            }
        }
        /// <summary>
        /// Grid bounds come from the design positions assigned to this scanner across all plates.
        /// The pitch starts as the smallest design pitch per axis and is capped by distances from
        /// the first position.
        /// </summary>
        private ErrorTable CreateErrorTable(int scannerID, AnalysisTicket analysisTicket)
        {
            ScanControllerSetup scanController = analysisTicket.WorkspaceSetup.ScanControllers[scannerID];
            IList<AnalysisItem> analysisItems = analysisTicket.AnalysisItems;

            // The pitch is the smallest design pitch, reduced by the smallest distance between the scanner positions.
            dvec2 pitch = new dvec2(
                analysisItems.Min(n => n.Plate.DesignParameters.Pitch.x),
                analysisItems.Min(n => n.Plate.DesignParameters.Pitch.y));
            // Layer data is read from the first plate's design only.
            CalibrationPlate designParameters = analysisItems.First().Plate.DesignParameters;
            int[] numberOfLayersByScanner = MultiFieldXYPlateDesigner.GetNumberOfLayersByScanner(designParameters);
            // Missing layer data yields 0, which is handled below like a single layer.
            int numberOfLayers = numberOfLayersByScanner != null ? numberOfLayersByScanner[scannerID] : 0;

            IEnumerable<MultiFieldXYPlateDesigner.ScannerAndPositions> scannerPositions = analysisItems.SelectMany(n => MultiFieldXYPlateDesigner.GetScannerPositionsMap(n.Plate.DesignParameters));
            IEnumerable<dvec2> positions = scannerPositions.Where(n => n.ScannerIndex == scannerID).SelectMany(n => n.Positions);
            // First throws if no plate design assigns any positions to this scanner.
            dvec2 firstPosition = positions.First();
            dvec2 minimum = firstPosition;
            dvec2 maximum = firstPosition;
            foreach (dvec2 position in positions.Skip(1))
            {
                minimum = dvec2.Min(minimum, position);
                maximum = dvec2.Max(maximum, position);
                // Only distances from the first position are checked, and those of 1 or less are
                // ignored. Example: design pitch (5,4), first position (0,0) and another at (3,0)
                // give a distance of 3, which caps the pitch to (3,3).
                double distance = (firstPosition - position).Length;
                if (distance > 1)
                {
                    pitch = dvec2.Min(pitch, distance);
                }
            }

            Transform2D fieldTransform = scanController.FieldTransform;
            dvec2 offset = scanController.Offset.xy;

            if (numberOfLayers == 0)
            {
                Calibrations.MarkerAPI.Logger.Warn("Number of layers not found in the plate data. Defaulting to single layer.");
            }

            ErrorTable errorTable;
            // Zero or one layer gives a plain XY table. More than one layer gives a scaled table,
            // which also needs ScaleErrors and ScaleCenters from CalculateScaleErrors.
            if (numberOfLayers == 0 || numberOfLayers == 1)
            {
                Calibrations.MarkerAPI.Logger.Info("Creating error table without scaling.");
                errorTable = ErrorTable.CreateXY(minimum, maximum, pitch, offset, fieldTransform, ErrorTable.InterpolationPolicy.Interpolation);
            }
            else if (numberOfLayers > 1)
            {
                Calibrations.MarkerAPI.Logger.Info("Creating error table with scaling.");
                double distanceScannerToMiddleLayer = MultiFieldXYPlateDesigner.GetDistanceScannerToMiddleLayerByScanner(designParameters)[scannerID];
                double fieldSizeZ = scanController.FieldSize.z;
                double heightMeasuredLayer = MultiFieldXYPlateDesigner.GetHeightMeasuredLayerByScanner(designParameters)[scannerID];
                dvec2 scaleError = ScaleErrors[scannerID];
                dvec2 scaleCenter = ScaleCenters[scannerID];
                errorTable = ErrorTable.CreateScaledXY(minimum, maximum, pitch, offset, fieldTransform, numberOfLayers, distanceScannerToMiddleLayer, fieldSizeZ, heightMeasuredLayer, scaleError, scaleCenter, ErrorTable.InterpolationPolicy.Interpolation);
            }
            else
            {
                throw new InvalidOperationException("Number of layers saved in plate data is negative.");
            }
            return errorTable;
        }
        #endregion
        /// <summary>
        /// Pairs one detected feature with the index of its plate; PlateIdx indexes the
        /// primary-scanner map, the plate scalings and the plate transforms.
        /// </summary>
        protected class AlignmentItem
        {
            public int PlateIdx { get; set; }

            public string PlateID { get; set; }

            public FeatureResult FeatureResult { get; set; }

            /// <summary>
            /// Deep copy that builds a new FeatureResult holding only the two positions and the
            /// scanner id, so normalizing or compensating the copy leaves the original untouched.
            /// </summary>
            public AlignmentItem Copy()
            {
                return new AlignmentItem()
                {
                    PlateIdx = this.PlateIdx,
                    PlateID = this.PlateID,
                    FeatureResult = new FeatureResult()
                    {
                        ActualWorkspacePosition = new dvec2(this.FeatureResult.ActualWorkspacePosition),
                        ExpectedWorkspacePosition = new dvec2(this.FeatureResult.ExpectedWorkspacePosition),
                        ScannerID = this.FeatureResult.ScannerID,
                    },
                };
            }

            public override string ToString()
            {
                return $"PlateIdx={PlateIdx}, " +
                    $"ActualWorkspace={FeatureResult.ActualWorkspacePosition}, " +
                    $"ExpectedWorkspace={FeatureResult.ExpectedWorkspacePosition}";
            }
        }

        /// <summary>
        /// Owns normalized copies of the items and the scanner classification: fixed scanners are
        /// the primary scanners of the plates, and loose scanners are all other ids. Use it in this
        /// order: constructor, NormalizeAlignmentItems, ComputeAnchors, lookups, then
        /// RestoreAlignmentItems.
        /// </summary>
        private class AlignmentItemsManager
        {
            /// <summary>
            /// If any fixed scanner has fewer anchored items than this after datapoint and averaged
            /// anchoring, interpolated anchors are added.
            /// </summary>
            private const int MinimumNumberOfAnchoredItemsPerScanner = 30;

            private List<AlignmentItem> _alignmentItems;
            private List<AlignmentItem> _fixedAlignmentItems;
            private List<AlignmentItem> _looseAlignmentItems;

            /// <summary>
            /// A deferred flattening of the per-scanner anchor lists, assigned at the end of
            /// ComputeAnchors.
            /// </summary>
            private IEnumerable<Anchor> _anchors;
            /// <summary>
            /// Groups anchors by exact expected position.
            /// </summary>
            private Dictionary<dvec2, List<Anchor>> _expectedToAnchorsMap;

            private List<Anchor>[] _anchorsByFixedScannerIdx;

            /// <summary>
            /// Keys are references to this manager's item copies, not to the caller's items.
            /// </summary>
            private Dictionary<AlignmentItem, Anchor> _itemToAnchorMap;
            private Dictionary<(int, dvec2), List<AlignmentItem>> _scannerAndExpectedToAlignmentItemsMap;

            /// <summary>
            /// Lazily cached counts: each is computed on first read and never refreshed afterwards.
            /// </summary>
            private int? _alignmentItemsCount = null;
            private int? _fixedAlignmentItemsCount = null;
            private int? _looseAlignmentItemsCount = null;
            private int? _anchoredItemsCount = null;
            private int? _fixedAnchoredItemsCount = null;
            private int? _looseAnchoredItemsCount = null;

            private int[] _scanners;
            private int[] _fixedScanners;
            private int[] _looseScanners;
            private int[] _plateToPrimaryScanner;
            private Dictionary<int, int> _scannerToFixedScannerIdx;
            private Dictionary<int, int> _scannerToLooseScannerIdx;

            /// <summary>
            /// For each plate, the position of its primary scanner within FixedScanners.
            /// </summary>
            private int[] _plateIdxToFixedScannerIdx;

            /// <summary>
            /// Null before NormalizeAlignmentItems and again after RestoreAlignmentItems; both the
            /// getter and the restore method check it.
            /// </summary>
            private double? _normalizationFactor;

            #region Public properties

            public List<AlignmentItem> AlignmentItems => _alignmentItems;

            public List<AlignmentItem> FixedAlignmentItems => _fixedAlignmentItems;

            public List<AlignmentItem> LooseAlignmentItems => _looseAlignmentItems;

            public int AlignmentItemsCount
            {
                get
                {
                    if (_alignmentItemsCount is int value)
                    {
                        return value;
                    }
                    else
                    {
                        _alignmentItemsCount = _alignmentItems.Count();
                        return _alignmentItemsCount.Value;
                    }
                }
            }

            public int FixedAlignmentItemsCount
            {
                get
                {
                    if (_fixedAlignmentItemsCount is int value)
                    {
                        return value;
                    }
                    else
                    {
                        _fixedAlignmentItemsCount = _fixedAlignmentItems.Count();
                        return _fixedAlignmentItemsCount.Value;
                    }
                }
            }

            public int LooseAlignmentItemsCount
            {
                get
                {
                    if (_looseAlignmentItemsCount is int value)
                    {
                        return value;
                    }
                    else
                    {
                        _looseAlignmentItemsCount = _looseAlignmentItems.Count();
                        return _looseAlignmentItemsCount.Value;
                    }
                }
            }

            public IEnumerable<Anchor> Anchors => _anchors;

            public Dictionary<dvec2, List<Anchor>> ExpectedToAnchorsMap => _expectedToAnchorsMap;

            /// <summary>
            /// Needs ComputeAnchors to have run, since it reads the item-to-anchor map.
            /// </summary>
            public int AnchoredItemsCount
            {
                get
                {
                    if (_anchoredItemsCount is int value)
                    {
                        return value;
                    }
                    else
                    {
                        _anchoredItemsCount = _itemToAnchorMap.Count;
                        return _anchoredItemsCount.Value;
                    }
                }
            }
            public int FixedAnchoredItemsCount
            {
                get
                {
                    if (_fixedAnchoredItemsCount is int value)
                    {
                        return value;
                    }
                    else
                    {
                        // Counts items whose anchor is of the datapoint, averaged or interpolated
                        // kind.
                        _fixedAnchoredItemsCount = _itemToAnchorMap.Where(n => n.Value.IsFixed).Count();
                        return _fixedAnchoredItemsCount.Value;
                    }
                }
            }

            public int LooseAnchoredItemsCount
            {
                get
                {
                    if (_looseAnchoredItemsCount is int value)
                    {
                        return value;
                    }
                    else
                    {
                        _looseAnchoredItemsCount = _itemToAnchorMap.Where(n => !n.Value.IsFixed).Count();
                        return _looseAnchoredItemsCount.Value;
                    }
                }
            }

            public int[] Scanners => _scanners;

            public int[] FixedScanners => _fixedScanners;

            public int[] LooseScanners => _looseScanners;

            public int[] PlateToPrimaryScanner => _plateToPrimaryScanner;

            public int ScannersCount => _scanners.Length;

            public int FixedScannersCount => _fixedScanners.Length;

            public int LooseScannersCount => _looseScanners.Length;

            /// <summary>
            /// The plate count comes from the primary-scanner map, not from the items.
            /// </summary>
            public int PlatesCount => _plateToPrimaryScanner.Length;

            private Dictionary<(int, dvec2), List<AlignmentItem>> ScannerAndExpectedToAlignmentItemsMap => _scannerAndExpectedToAlignmentItemsMap;

            public double NormalizationFactor
            {
                get
                {
                    if (_normalizationFactor is double value)
                    {
                        return value;
                    }
                    else
                    {
                        throw new InvalidOperationException("The items have not been normalized.");
                    }
                }
            }

            public bool IsNormalized => _normalizationFactor is double;

            #endregion

            #region Constructors

            public AlignmentItemsManager(List<AlignmentItem> alignmentItems, List<int> plateToPrimaryScannerMap)
            {
                // Copies each item, so normalization and compensation never touch the caller's
                // feature results.
                _alignmentItems = alignmentItems.Select(n => n.Copy()).ToList();

                _plateToPrimaryScanner = plateToPrimaryScannerMap.ToArray();

                // Scanners are indexed [0, N).
                _scanners = Enumerable.Range(0, (_alignmentItems.Max(n => n.FeatureResult.ScannerID) + 1)).ToArray();
                // Scanner ids run from 0 to the largest id among the items, and Max throws on an
                // empty list. Fixed scanners are the distinct primary scanners in ascending order;
                // loose scanners are the remaining ids.
                _fixedScanners = _plateToPrimaryScanner.Distinct().OrderBy(n => n).ToArray();
                _looseScanners = _scanners.Except(_fixedScanners).ToArray();
                // Maps a scanner id to its position in the fixed or loose array; those positions
                // index coefficient blocks and transforms.
                _scannerToFixedScannerIdx = _fixedScanners.Select((scanner, idx) => (scanner, idx)).ToDictionary(entry => entry.scanner, entry => entry.idx);
                _scannerToLooseScannerIdx = _looseScanners.Select((scanner, idx) => (scanner, idx)).ToDictionary(entry => entry.scanner, entry => entry.idx);

                // Every primary scanner is in the fixed array by construction, so each lookup here
                // finds its key.
                _plateIdxToFixedScannerIdx = _plateToPrimaryScanner.Select(n => _scannerToFixedScannerIdx[n]).ToArray();

                // An item counts as fixed or loose by the scanner that imaged it, not by its
                // plate.
                _fixedAlignmentItems = _alignmentItems.Where(n => _fixedScanners.Contains(n.FeatureResult.ScannerID)).ToList();
                _looseAlignmentItems = _alignmentItems.Where(n => _looseScanners.Contains(n.FeatureResult.ScannerID)).ToList();

                {
                    var result = new Dictionary<(int, dvec2), List<AlignmentItem>>();
                    foreach (AlignmentItem item in _alignmentItems)
                    {
                        if (result.TryGetValue((item.FeatureResult.ScannerID, item.FeatureResult.ExpectedWorkspacePosition), out var list))
                        {
                            list.Add(item);
                        }
                        else
                        {
                            result[(item.FeatureResult.ScannerID, item.FeatureResult.ExpectedWorkspacePosition)] = new List<AlignmentItem>() { item };
                        }
                    }
                    _scannerAndExpectedToAlignmentItemsMap = result;
                }
            }
            #endregion

            #region Public methods

            /// <summary>
            /// Pools the x and y values of actual and expected positions over all items into one
            /// accumulator, then scales every coordinate by the constant divided by their standard
            /// deviation. This gives every run the same spread; for example, a deviation of 10
            /// gives a factor of about 0.00689.
            /// </summary>
            public void NormalizeAlignmentItems()
            {
                var statisticsAccumulator = new Statistics();
                statisticsAccumulator.AddRange(_alignmentItems.Select(n => n.FeatureResult.ActualWorkspacePosition.x));
                statisticsAccumulator.AddRange(_alignmentItems.Select(n => n.FeatureResult.ActualWorkspacePosition.y));
                statisticsAccumulator.AddRange(_alignmentItems.Select(n => n.FeatureResult.ExpectedWorkspacePosition.x));
                statisticsAccumulator.AddRange(_alignmentItems.Select(n => n.FeatureResult.ExpectedWorkspacePosition.y));
                // Stored before scaling, because the loop below reads it through
                // NormalizationFactor.
                _normalizationFactor = 0.06891600798124559 / statisticsAccumulator.Deviation;
                foreach (AlignmentItem item in _alignmentItems)
                {
                    item.FeatureResult.ActualWorkspacePosition *= NormalizationFactor;
                    item.FeatureResult.ExpectedWorkspacePosition *= NormalizationFactor;
                }
            }

            /// <summary>
            /// Divides by the same factor and then clears it; calling this without an earlier
            /// normalization throws. Anchors keep the normalized positions they captured.
            /// </summary>
            public void RestoreAlignmentItems()
            {
                if (IsNormalized)
                {
                    foreach (AlignmentItem item in _alignmentItems)
                    {
                        item.FeatureResult.ActualWorkspacePosition /= NormalizationFactor;
                        item.FeatureResult.ExpectedWorkspacePosition /= NormalizationFactor;
                    }
                    _normalizationFactor = null;
                }
                else
                {
                    throw new InvalidOperationException("The items are not normalized.");
                }
            }

            /// <summary>
            /// Assigns anchors in stages. Items imaged by their plate's primary scanner become
            /// datapoint anchors. With several plates, fixed items get a datapoint anchor or a
            /// plate average at the same nominal position, and interpolation fills the rest if any
            /// fixed scanner is below the minimum. Loose items get anchors interpolated from the
            /// datapoints of their plate's primary scanner.
            /// </summary>
            public void ComputeAnchors()
            {
                Calibrations.MarkerAPI.Logger.Info("Starting anchoring process.");

                // This is a list of item entries per "fixed scanner" containing the "datapoint anchors" (i.e., features whose expected position exactly correspond to data points on the plate).
                var datapointAnchorsByFixedScannerIdx = Enumerable.Range(0, FixedScannersCount).Select(n => new List<Anchor>()).ToArray();
                var averagedAnchorsByFixedScannerIdx = Enumerable.Range(0, FixedScannersCount).Select(n => new List<Anchor>()).ToArray();
                var interpolatedAnchorsByFixedScannerIdx = Enumerable.Range(0, FixedScannersCount).Select(n => new List<Anchor>()).ToArray();
                var extrapolatedAnchorsByFixedScannerIdx = Enumerable.Range(0, FixedScannersCount).Select(n => new List<Anchor>()).ToArray();

                _itemToAnchorMap = new Dictionary<AlignmentItem, Anchor>();

                // Indexed by scanner id over all scanners, so fixed and loose counts both land
                // here.
                int[] anchoredCountByScanner = new int[ScannersCount]; // number of anchored occurrences per scanner.

                List<AlignmentItem> toAnchorizeItems = new List<AlignmentItem>();

                // Snapshot of the loose items, used by the extrapolation stage.
                List<AlignmentItem> tmpLooseAlignmentItems = new List<AlignmentItem>(_looseAlignmentItems);

                // A datapoint item is one imaged by its own plate's primary scanner.
                bool IsDatapointItem(AlignmentItem item)
                {
                    return item.FeatureResult.ScannerID == _plateToPrimaryScanner[item.PlateIdx];
                }
                bool IsFixedScannerItem(AlignmentItem item)
                {
                    return _fixedScanners.Contains(item.FeatureResult.ScannerID);
                }
                static Anchor InterpolateAnchor(AlignmentItem item, Anchor[] corners)
                {
                    var anchor = new Anchor(item.FeatureResult.ExpectedWorkspacePosition, corners);
                    return anchor;
                }
                static Anchor ExtrapolateAnchor(AlignmentItem item, Anchor[] corners)
                {
                    var anchor = new Anchor(item.FeatureResult.ExpectedWorkspacePosition, corners);
                    return anchor;
                }

                // Tries the plates in the pool in ascending index. For each plate it keeps the
                // nearest anchor in each quadrant around the item, and it succeeds with the first
                // plate whose four corners are all filled and convex, so all corners share one
                // plate.
                static bool LookupCorners(AlignmentItem item, IEnumerable<Anchor> anchorsPool, out Anchor[] corners)
                {
                    dvec2 expected = item.FeatureResult.ExpectedWorkspacePosition;
                    var anchorIndices = anchorsPool.Select(n => n.PlateIdx).Distinct().OrderBy(n => n);
                    foreach (var plateIdx in anchorIndices)
                    {
                        corners = new Anchor[4];
                        foreach (Anchor anchor in anchorsPool.Where(n => n.PlateIdx == plateIdx))
                        {
                            dvec2 expectedPosition = anchor.ExpectedPosition;
                            // Quadrant index: 0 left-below, 1 right-below, 2 left-above, 3
                            // right-above, with a tie on a coordinate counted as right or above.
                            // Example: item (5,5) and anchor (7,3) give 1 + 0 = 1.
                            int idx = (expectedPosition.x < expected.x ? 0 : 1) + (expectedPosition.y < expected.y ? 0 : 2);
                            if (corners[idx] is null || (expectedPosition - expected).LengthSqr < (corners[idx].ExpectedPosition - expected).LengthSqr)
                            {
                                corners[idx] = anchor;
                            }
                        }
                        if (corners.All(n => n is not null) && IsConvexQuadrilateral(corners.Select(n => n.ExpectedPosition).ToArray()))
                        {
                            return true;
                        }
                    }
                    corners = null;
                    return false;
                }

                // Only fixed, non-datapoint items qualify, and the pool is the datapoint anchors
                // of the item's own scanner.
                bool LookupInterpolationCorners(AlignmentItem item, out Anchor[] corners)
                {
                    if (IsDatapointItem(item) || !_fixedScanners.Contains(item.FeatureResult.ScannerID))
                    {
                        corners = null;
                        return false;
                    }
                    List<Anchor> anchorsPool = datapointAnchorsByFixedScannerIdx[_scannerToFixedScannerIdx[item.FeatureResult.ScannerID]];
                    return LookupCorners(item, anchorsPool, out corners);
                }

                // Only loose items qualify. The pool is the datapoint anchors of the item's
                // plate's primary scanner, because a loose scanner has no datapoints of its own.
                bool LookupExtrapolationCorners(AlignmentItem item, out Anchor[] corners)
                {
                    if (!_looseScanners.Contains(item.FeatureResult.ScannerID))
                    {
                        corners = null;
                        return false;
                    }
                    List<Anchor> anchorsPool = datapointAnchorsByFixedScannerIdx[_plateIdxToFixedScannerIdx[item.PlateIdx]];
                    return LookupCorners(item, anchorsPool, out corners);
                }

                // Matches the datapoint anchors of the item's scanner that lie within squared
                // distance 1e-6 of its nominal position, in normalized units.
                Anchor GetAveragedAnchor(AlignmentItem item)
                {
                    IEnumerable<Anchor> matchingAnchors = datapointAnchorsByFixedScannerIdx[_scannerToFixedScannerIdx[item.FeatureResult.ScannerID]]
                        .Where(n => (n.ExpectedPosition - item.FeatureResult.ExpectedWorkspacePosition).LengthSqr < 1e-6);
                    // With no match, the item is left for later stages.
                    if (matchingAnchors.Count() == 0)
                    {
                        return null;
                    }
                    else if (IsDatapointItem(item) && matchingAnchors.Count() == 1)
                    {
                        return null;
                    }
                    else if (!IsDatapointItem(item) && matchingAnchors.Count() == 1)
                    {
                        // A datapoint item's own anchor is always in this pool, so a single match
                        // only counts for non-datapoint items, which reuse that datapoint anchor
                        // directly.
                        return matchingAnchors.First();
                    }
                    else
                    {
                        // Average the anchors of the plate holding most of the matching anchors.
                        int[] anchorsCountByPlate = new int[PlatesCount];
                        foreach (Anchor matchingAnchor in matchingAnchors)
                        {
                            anchorsCountByPlate[matchingAnchor.PlateIdx]++;
                        }
                        // With several matches, it averages those from the plate with the most
                        // matches; a tie goes to the lowest plate index because the ordering is
                        // stable. Example: matches on plates 0, 1 and 1 average the two from plate
                        // 1.
                        int selectedPlate = anchorsCountByPlate.Select((n, index) => (count: n, plateIdx: index)).OrderByDescending(pair => pair.count).First().plateIdx;
                        return new Anchor(matchingAnchors.Where(n => n.PlateIdx == selectedPlate));
                    }
                }

                Calibrations.MarkerAPI.Logger.Info("Computing the datapoint anchors.");
                // Only datapoint items become anchors here; no item is mapped to an anchor in this
                // stage.
                foreach (var item in _fixedAlignmentItems)
                {
                    if (IsDatapointItem(item))
                    {
                        Anchor anchor = new Anchor(item);
                        // For a datapoint item the plate's primary scanner is the item's own
                        // scanner, so this is the list for that scanner.
                        int fixedScannerIdx = _plateIdxToFixedScannerIdx[item.PlateIdx];
                        datapointAnchorsByFixedScannerIdx[fixedScannerIdx].Add(anchor);
                    }
                    else
                    {
                        toAnchorizeItems.Add(item);
                    }
                }

                Calibrations.MarkerAPI.Logger.Info("Datapoint anchors computed succesfully.");
                Calibrations.MarkerAPI.Logger.Info("Datapoint anchors per fixed scanner: " + string.Join("; ", Enumerable.Range(0, FixedScannersCount).Select(n => $"Scanner {_fixedScanners[n]} -> {datapointAnchorsByFixedScannerIdx[n].Count}")));

                // With one plate the only fixed scanner is that plate's primary scanner, so every
                // fixed item is a datapoint item with just itself as a match.
                if (PlatesCount > 1)
                {
                    // Anchor to average point. i.e., when the same point is imaged by different scanners, we place the alignment anchor in the midpoint.
                    Calibrations.MarkerAPI.Logger.Info("Starting anchoring process using datapoint and average anchors.");
                    List<AlignmentItem> toAnchorizeItemsPhase3 = new List<AlignmentItem>();
                    foreach (var item in _fixedAlignmentItems)
                    {
                        if (IsFixedScannerItem(item))
                        {
                            // A datapoint item gets an anchor here only when another plate has a
                            // datapoint at the same nominal position.
                            var anchor = GetAveragedAnchor(item);
                            if (anchor != null)
                            {
                                _itemToAnchorMap[item] = anchor;
                                // A reused datapoint anchor is already in the datapoint lists, so
                                // only new averaged anchors are recorded.
                                if (anchor.Type == Anchor.AnchorType.Averaged)
                                {
                                    averagedAnchorsByFixedScannerIdx[_plateIdxToFixedScannerIdx[item.PlateIdx]].Add(anchor);
                                }
                                anchoredCountByScanner[item.FeatureResult.ScannerID]++;
                            }
                            else
                            {
                                toAnchorizeItemsPhase3.Add(item);
                            }
                        }
                        else
                        {
                            toAnchorizeItemsPhase3.Add(item);
                        }
                    }
                    toAnchorizeItems = toAnchorizeItemsPhase3;
                    Calibrations.MarkerAPI.Logger.Info("Anchoring process using datapoint and average anchors completed succesfully.");
                    Calibrations.MarkerAPI.Logger.Info("Number of anchored elements per fixed scanner: " + string.Join("; ", Enumerable.Range(0, FixedScannersCount).Select(n => $"Scanner {_fixedScanners[n]} -> {anchoredCountByScanner[_fixedScanners[n]]}")));

                    // Takes the minimum over fixed scanners only, so a single sparsely anchored
                    // scanner triggers interpolation for all remaining items.
                    if (_fixedScanners.Select(n => anchoredCountByScanner[n]).Min() < MinimumNumberOfAnchoredItemsPerScanner)
                    {
                        Calibrations.MarkerAPI.Logger.Info($"Insufficient number of anchored items using only datapoint and average anchors.");
                        // Interpolate anchor for each feature position if its anchor was not computed in the previous steps.
                        Calibrations.MarkerAPI.Logger.Info("Starting anchoring process using interpolated anchors.");
                        foreach (var item in toAnchorizeItems)
                        {
                            if (LookupInterpolationCorners(item, out var corners))
                            {
                                var anchor = InterpolateAnchor(item, corners);
                                if (anchor != null)
                                {
                                    _itemToAnchorMap[item] = anchor;
                                    // Filed under the fixed scanner of the corners' plate.
                                    interpolatedAnchorsByFixedScannerIdx[_plateIdxToFixedScannerIdx[anchor.PlateIdx]].Add(anchor);
                                    anchoredCountByScanner[item.FeatureResult.ScannerID]++;
                                }
                            }
                        }
                        Calibrations.MarkerAPI.Logger.Info("Anchoring process using interpolated anchors completed succesfully.");
                        Calibrations.MarkerAPI.Logger.Info("Number of anchored elements per fixed scanner: " + string.Join("; ", Enumerable.Range(0, FixedScannersCount).Select(n => $"Scanner {_fixedScanners[n]} -> {anchoredCountByScanner[_fixedScanners[n]]}")));
                    }
                    else
                    {
                        Calibrations.MarkerAPI.Logger.Info($"Number of anchored elements sufficient for the calibration. Skipping anchoring process using interpolated anchors.");
                    }
                }
                else
                {
                    Calibrations.MarkerAPI.Logger.Info($"Only one calibration plate. Skipping anchoring process for fixed scanners.");
                }

                // Loose items are anchored here even when the fixed-scanner stages were skipped.
                if (LooseScannersCount > 0)
                {
                    Calibrations.MarkerAPI.Logger.Info("Starting anchoring process using extrapolated anchors.");
                    foreach (var item in tmpLooseAlignmentItems)
                    {
                        if (LookupExtrapolationCorners(item, out var corners))
                        {
                            var anchor = ExtrapolateAnchor(item, corners);
                            if (anchor != null)
                            {
                                _itemToAnchorMap[item] = anchor;
                                extrapolatedAnchorsByFixedScannerIdx[_plateIdxToFixedScannerIdx[anchor.PlateIdx]].Add(anchor);
                                anchoredCountByScanner[item.FeatureResult.ScannerID]++;
                            }
                        }
                    }
                    Calibrations.MarkerAPI.Logger.Info("Anchoring process using extrapolated anchors completed succesfully.");
                    Calibrations.MarkerAPI.Logger.Info("Number of anchored elements per loose scanner: " + string.Join("; ", Enumerable.Range(0, LooseScannersCount).Select(n => $"Scanner {_looseScanners[n]} -> {anchoredCountByScanner[_looseScanners[n]]}")));
                }
                else
                {
                    Calibrations.MarkerAPI.Logger.Info("No loose scanners present. Skipping anchoring process using extrapolated anchors.");
                }

                // Collects every anchor created above, grouped by the fixed scanner of its plate;
                // a reused datapoint anchor appears only once, through the datapoint list.
                _anchorsByFixedScannerIdx = Enumerable.Range(0, FixedScannersCount).Select(n => new List<Anchor>()).ToArray();
                for (int i = 0; i < FixedScannersCount; i++)
                {
                    _anchorsByFixedScannerIdx[i].AddRange(datapointAnchorsByFixedScannerIdx[i]);
                    _anchorsByFixedScannerIdx[i].AddRange(averagedAnchorsByFixedScannerIdx[i]);
                    _anchorsByFixedScannerIdx[i].AddRange(interpolatedAnchorsByFixedScannerIdx[i]);
                    _anchorsByFixedScannerIdx[i].AddRange(extrapolatedAnchorsByFixedScannerIdx[i]);
                }

                // Deferred, so _anchors flattens the lists again on every enumeration.
                _anchors = _anchorsByFixedScannerIdx.SelectMany(n => n);
                _expectedToAnchorsMap = new Dictionary<dvec2, List<Anchor>>();
                foreach (Anchor anchor in _anchors)
                {
                    if (_expectedToAnchorsMap.TryGetValue(anchor.ExpectedPosition, out var list))
                    {
                        list.Add(anchor);
                    }
                    else
                    {
                        _expectedToAnchorsMap[anchor.ExpectedPosition] = new List<Anchor>() { anchor };
                    }
                }

                Calibrations.MarkerAPI.Logger.Info("Anchoring process completed succesfully.");
                Calibrations.MarkerAPI.Logger.Info("Number of anchored elements per scanner: " + string.Join("; ", Enumerable.Range(0, ScannersCount).Select(n => $"Scanner {_scanners[n]} -> {anchoredCountByScanner[_scanners[n]]}")));
            }

            /// <summary>
            /// Returns false for items left unanchored, which includes every datapoint item without
            /// a match on another plate.
            /// </summary>
            public bool TryGetAnchor(AlignmentItem item, out Anchor anchor)
            {
                return _itemToAnchorMap.TryGetValue(item, out anchor);
            }

            /// <summary>
            /// The dictionary indexer throws KeyNotFoundException for a scanner that is not fixed.
            /// </summary>
            public int GetFixedScannerIdx(int scanner)
            {
                return _scannerToFixedScannerIdx[scanner];
            }

            public int GetLooseScannerIdx(int scanner)
            {
                return _scannerToLooseScannerIdx[scanner];
            }

            #endregion

            #region Private (static) methods

            /// <summary>
            /// Accepts the four points when none lies inside the triangle formed by the other
            /// three, so the order of the points does not matter.
            /// </summary>
            private static bool IsConvexQuadrilateral(dvec2[] vertices)
            {
                foreach (int idx in Enumerable.Range(0, 4))
                {
                    var point = vertices[idx];
                    var triangleVertices = vertices.Where((_, i) => idx != i).ToArray();
                    if (IsPointInTriangle(point, triangleVertices))
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// The point is inside when it lies on the same side of all three directed edges, which
            /// works for either winding. Example: triangle (0,0), (1,0), (0,1) and point (0.2,0.2)
            /// give crosses 0.2, 0.6 and 0.2, all non-negative, so the point is inside.
            /// </summary>
            private static bool IsPointInTriangle(dvec2 point, dvec2[] triangleVertices)
            {
                bool[] deviations = new bool[]
                {
                    TriangleSide(triangleVertices[1] - triangleVertices[0], point - triangleVertices[0]),
                    TriangleSide(triangleVertices[2] - triangleVertices[1], point - triangleVertices[1]),
                    TriangleSide(triangleVertices[0] - triangleVertices[2], point - triangleVertices[2]),
                };
                return deviations.All(n => n == true) || deviations.All(n => n == false);
            }

            /// <summary>
            /// A zero cross product also returns true, so a point on an edge's line counts as the
            /// left side.
            /// </summary>
            private static bool TriangleSide(dvec2 reference, dvec2 vector)
            {
                // The cross product of r x a is defined as r.x * a.y - a.x * r.y.
                return reference.x * vector.y - vector.x * reference.y >= 0;
            }
            #endregion

            /// <summary>
            /// A reference point that an item is aligned to: a nominal position, the actual
            /// position tied to it, and the plate whose transforms place that actual position.
            /// </summary>
            public class Anchor
            {
                /// <summary>
                /// The numeric values index the per-kind counters in the second fit.
                /// </summary>
                public enum AnchorType
                {
                    Datapoint,
                    Averaged,
                    Interpolated,
                    Extrapolated,
                }
                /// <summary>
                /// The second fit sends the anchor's actual position through this plate's scaling,
                /// transform and primary-scanner transform.
                /// </summary>
                public int PlateIdx;
                public AnchorType Type { get; private set; }
                public AlignmentItem AnchorItem { get; private set; } // Only set for datapoint anchors.
                public dvec2 ExpectedPosition { get; private set; }
                public dvec2 ActualPosition { get; private set; }

                /// <summary>
                /// Extrapolated is the only kind that does not count as fixed.
                /// </summary>
                public bool IsFixed => Type is AnchorType.Datapoint or AnchorType.Averaged or AnchorType.Interpolated;

                /// <summary>
                /// Copies the item's two positions at construction time, so later changes to the
                /// item do not reach the anchor.
                /// </summary>
                public Anchor(AlignmentItem anchorItem)
                {
                    Type = AnchorType.Datapoint;

                    PlateIdx = anchorItem.PlateIdx;
                    AnchorItem = anchorItem;
                    ExpectedPosition = anchorItem.FeatureResult.ExpectedWorkspacePosition;
                    ActualPosition = anchorItem.FeatureResult.ActualWorkspacePosition;
                }
                /// <summary>
                /// Averages anchors that must share one plate and the exact same expected position;
                /// otherwise it throws.
                /// </summary>
                public Anchor(IEnumerable<Anchor> anchors)
                {
                    Type = AnchorType.Averaged;

                    PlateIdx = anchors.First().PlateIdx;
                    if (anchors.Any(n => n.PlateIdx != PlateIdx))
                    {
                        throw new InvalidOperationException("The anchors provided need to have the same associated plate.");
                    }
                    AnchorItem = null;
                    ExpectedPosition = anchors.First().ExpectedPosition;
                    if (anchors.Any(n => n.ExpectedPosition != ExpectedPosition))
                    {
                        throw new InvalidOperationException("The anchors provided need to have the same expected position.");
                    }
                    // The actual position is the componentwise mean.
                    ActualPosition = new dvec2(anchors.Average(n => n.ActualPosition.x), anchors.Average(n => n.ActualPosition.y));
                }
                /// <summary>
                /// Keeps the requested expected position and inverts the bilinear map of the
                /// expected corners to place it among the actual corners; all corners must share
                /// one plate.
                /// </summary>
                public Anchor(dvec2 expected, Anchor[] corners)
                {
                    Type = AnchorType.Interpolated;

                    PlateIdx = corners.First().PlateIdx;
                    if (corners.Any(n => n.PlateIdx != PlateIdx))
                    {
                        throw new InvalidOperationException("The anchors provided need to have the same associated plate.");
                    }
                    AnchorItem = null;
                    ExpectedPosition = expected;
                    ActualPosition = ComputeBilinearInterpolation(expected, corners);
                }
                public Anchor(int plateIdx, IEnumerable<dvec2> expectedPositions, IEnumerable<dvec2> actualPositions)
                {
                    Type = AnchorType.Extrapolated;

                    PlateIdx = plateIdx;
                    AnchorItem = null;
                    ExpectedPosition = new dvec2(expectedPositions.Average(n => n.x), expectedPositions.Average(n => n.y));
                    ActualPosition = new dvec2(actualPositions.Average(n => n.x), actualPositions.Average(n => n.y));
                }
                /// <summary>
                /// Corners must come in the order left-below, right-below, left-above, right-above,
                /// as LookupCorners produces them. It solves expected = (1−ux)((1−uy)E0 + uy·E2) +
                /// ux((1−uy)E1 + uy·E3) for ux and uy, then applies the same weights to the actual
                /// corners.
                /// </summary>
                private dvec2 ComputeBilinearInterpolation(dvec2 expected, Anchor[] corners)
                {
                    dvec2[] expectedCorners = corners.Select(n => n.ExpectedPosition).ToArray();
                    dvec2[] actualCorners = corners.Select(n => n.ActualPosition).ToArray();

                    if (!IsConvexQuadrilateral(expectedCorners))
                    {
                        throw new InvalidOperationException("Not a convex quadrilateral!");
                    }
                    double ux;
                    double uy;

                    // e and g point from the item to the two lower corners; f and h are the left
                    // and right edges, each taken as the lower corner minus the upper corner.
                    var e = expectedCorners[0] - expected;
                    var f = expectedCorners[0] - expectedCorners[2];
                    var g = expectedCorners[1] - expected;
                    var h = expectedCorners[1] - expectedCorners[3];

                    // The item lies on the edge blend at ux when cross((1−ux)e + ux·g, (1−ux)f +
                    // ux·h) = 0, which expands to k·ux² − 2(k2 − k1)·ux + k2 = 0.
                    var k2 = dvec2.Cross(e, f);
                    var k1 = 0.5 * (dvec2.Cross(e, h) + dvec2.Cross(g, f));
                    var k0 = dvec2.Cross(g, h);

                    var k = k2 - 2 * k1 + k0;

                    // A near-zero k leaves a linear equation with root k2/(k2 − k0). Example:
                    // unit-square corners and the item (0.25,0.5) give k2 = 0.25, k1 = −0.25, k0 =
                    // −0.75 and k = 0, so ux = 0.25.
                    if (Math.Abs(k) < 1e-16)
                    {
                        ux = k2 / (k2 - k0);
                    }
                    else
                    {
                        // The quadratic's roots are w ± v, with discriminant k1² − k2·k0.
                        var w = (k2 - k1) / k;
                        var v = Math.Sqrt(k1 * k1 - k2 * k0) / k;

                        // Uses w + v when it falls in [0,1] and w − v otherwise.
                        if (w + v >= 0 && w + v <= 1)
                        {
                            ux = w + v;
                        }
                        else
                        {
                            ux = w - v;
                        }
                    }

                    // aux is the edge vector at ux, lower corner minus upper. uy divides along
                    // whichever axis has the larger component; in the square example aux = (0,−1),
                    // so uy = (0.75·(−0.5) + 0.25·(−0.5))/(−1) = 0.5.
                    var aux_x = (1 - ux) * (expectedCorners[0].x - expectedCorners[2].x) + ux * (expectedCorners[1].x - expectedCorners[3].x);
                    var aux_y = (1 - ux) * (expectedCorners[0].y - expectedCorners[2].y) + ux * (expectedCorners[1].y - expectedCorners[3].y);
                    if (Math.Abs(aux_x) > Math.Abs(aux_y))
                    {
                        uy = ((1 - ux) * (expectedCorners[0].x - expected.x) + ux * (expectedCorners[1].x - expected.x)) / aux_x;
                    }
                    else
                    {
                        uy = ((1 - ux) * (expectedCorners[0].y - expected.y) + ux * (expectedCorners[1].y - expected.y)) / aux_y;
                    }

                    // Applies the same bilinear weights to the actual corners; in the square
                    // example they are 0.375, 0.125, 0.375 and 0.125.
                    return (1 - ux) * ((1 - uy) * actualCorners[0] + uy * actualCorners[2]) + ux * ((1 - uy) * actualCorners[1] + uy * actualCorners[3]);
                }
            }
        }
    }
}
