/*
 * Turns an image of a marked single-field cross plate into XY distortion data. Crosses are found,
 * converted to workspace coordinates and snapped to their nearest design grid cell. The offset
 * between each cross's measured position and its design position becomes the error map, and the
 * lengths of those offsets feed the error statistics. The error map then drives a least-squares
 * fit of one scale center and one per-axis scale factor, and an error table built over the
 * bounding box of the included design positions. DoAnalysis reads the crosses stored by
 * DetectTransformFeatures, and the table step needs ErrorMap and, for several layers, the fitted
 * scale values, so these steps depend on that order.
 */
using GlmSharp;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using OBNELIN.ScanfieldManager.ImageAnalyzer;
using OBNELIN.SPICE3.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// Analyzes the result of marking <see cref="SingleFieldXYCalibration"/> by detecting crosses
    /// and estimating the corresponding XY-distortion and scale-errors.
    /// </summary>
    class SingleFieldXYAnalyzer : PlateAnalyzer
    {
        #region Members

        /// <summary>
        /// Crosses detected by the image processor (and possibly converted to workspace coordinates).
        /// </summary>
        FeatureResult[] _crosses;

        #endregion Members

        #region Properties

        /// <summary>
        /// Gets the cross-features extracted from the provided image.
        /// </summary>
        public IEnumerable<FeatureResult> Crosses => _crosses;

        /// <summary>
        /// Gets the cached calibration settings.
        /// </summary>
        private SingleFieldXYSettings CalibrationSettings => _calibrationSettings as SingleFieldXYSettings;

        /// <summary>
        /// Gets the XY-errors per grid location.
        /// </summary>
        public List<LocationValue2D> ErrorMap { get; private set; } = new List<LocationValue2D>();

        /// <summary>
        /// Gets the statistics of the error lengths.
        /// </summary>
        public Statistics ErrorStatistics { get; private set; } = new Statistics();

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleFieldXYAnalyzer"/> class.
        /// </summary>
        public SingleFieldXYAnalyzer(
            WorkspaceSetup workspaceSetup,
            SettingsBase calibrationSettings,
            Plate plate
            ) : base(workspaceSetup, calibrationSettings, plate)
        { }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Assigns expected workspace positions to the features in the array provided
        /// </summary>
        /// <param name="features"></param>
        void AssignExpectedWorkspacePositions(IEnumerable<FeatureResult> features)
        {
            // Counts how many crosses land in each cell, indexed [column, row], so duplicates can
            // be reported after every cross has been placed.
            int[,] count = new int[_plate.DesignParameters.Columns, _plate.DesignParameters.Rows];

            //assign expected workspace position
            foreach (FeatureResult feature in features)
            {
                // Snaps the measured position to the nearest grid column: e.g. Feature0.x = 0,
                // Pitch.x = 5 and a cross at x = 10.3 give 2.06, rounded to column 2; Math.Round
                // rounds midpoints to even, so 2.5 also gives column 2.
                int column = (int)Math.Round((feature.ActualWorkspacePosition.x - _plate.DesignParameters.Feature0.x) / _plate.DesignParameters.Pitch.x);
                int row = (int)Math.Round((feature.ActualWorkspacePosition.y - _plate.DesignParameters.Feature0.y) / _plate.DesignParameters.Pitch.y);

                // A cross outside the design grid aborts the whole assignment, with crosses
                // handled before it already assigned; the message gives both pixel and workspace
                // position to locate it.
                if ((column < 0) || (column >= _plate.DesignParameters.Columns))
                {
                    string message = string.Format("Error assigning ID for feature @ pixel position={0} (workspace position={1}): ", feature.ActualImagePosition, feature.ActualWorkspacePosition)
                        + string.Format("the calculated column {0} lies outside the permissible range of 0 and {1}", column, _plate.DesignParameters.Columns - 1);
                    throw new ArithmeticException(message);
                }

                if ((row < 0) || (row >= _plate.DesignParameters.Rows))
                {
                    string message = string.Format("Error assigning ID for feature @ pixel position={0} (workspace position={1}): ", feature.ActualImagePosition, feature.ActualWorkspacePosition)
                        + string.Format("the calculated row {0} lies outside the permissible range of 0 and {1}", row, _plate.DesignParameters.Rows - 1);
                    throw new ArithmeticException(message);
                }

                // The expected position is the exact grid node, so the later error actual -
                // expected stays within half a pitch per axis, e.g. 10.3 snaps to 10 and yields an
                // error of 0.3.
                feature.ExpectedWorkspacePosition = new dvec2(
                    _plate.DesignParameters.Feature0.x + _plate.DesignParameters.Pitch.x * column,
                    _plate.DesignParameters.Feature0.y + _plate.DesignParameters.Pitch.y * row
                );

                ++count[column, row];
            }

            // The second pass reports cells holding two or more crosses, and any such cell makes
            // the method throw once the list is built, so ambiguous cells never reach the
            // analysis.
            int occurrences = 0;
            int maxOccurrences = 10;
            StringBuilder message2 = new StringBuilder();
            message2.AppendLine("The following cells were assigned two or more features:");
            for (int row = 0; row < _plate.DesignParameters.Rows; ++row)
            {
                for (int column = 0; column < _plate.DesignParameters.Columns; ++column)
                {
                    int cnt;
                    if ((cnt = count[column, row]) <= 1) continue;

                    //if we reach this line, the feature at this column+row exists more than once
                    message2.AppendLine(String.Format("Column {0}, row {1}: {2} features", column, row, cnt));

                    // At the tenth reported cell the counter reaches maxOccurrences, so the note
                    // is appended and both loops break; at most ten cells are listed, and exactly
                    // ten duplicates also produce the note.
                    if (++occurrences < maxOccurrences) continue;
                    message2.AppendLine("Too many assignment errors.");
                    break;
                }
                if (occurrences >= maxOccurrences) break;
            }
            if (occurrences > 0) throw new ArithmeticException(message2.ToString());
        }

        /// <summary>
        /// Detects transform features by extracting and labeling crosses in the image.
        /// </summary>
        protected override FeatureResult[] DetectTransformFeatures()
        {
            // Cross length and width from the settings parameterize the detector; conversion is
            // skipped when nothing was found, and an empty array then passes the assignment
            // without any exception.
            _crosses = _processor.FindCrosses(CalibrationSettings.CrossLength, CalibrationSettings.CrossWidth).ToArray();
            if (_crosses.Length > 0) _processor.ConvertToWorkspace(_crosses);

            // Assignment throws on out-of-grid or duplicate crosses, so this method returns only
            // when every cross has its own cell.
            AssignExpectedWorkspacePositions(_crosses);

            return _crosses;
        }

        /// <summary>
        /// Computes the XY-errors.
        /// </summary>
        protected override void DoAnalysis()
        {
            //cleanup
            ErrorMap.Clear();
            // Both results are cleared first, so repeated runs on the same analyzer do not
            // accumulate entries.
            ErrorStatistics.Clear();

            foreach (FeatureResult item in _crosses)
            {
                dvec2 actual = item.ActualWorkspacePosition;
                dvec2 expected = item.ExpectedWorkspacePosition;
                dvec2 error = actual - expected;
                // Converts the snapped expected position back to its column and row, which
                // CalculateScaleErrors and CalculateErrorTables turn into a position again with
                // ToPosition.
                _plate.DesignParameters.FromPosition(out int column, out int row, expected); // workspace position to column,row

                ErrorMap.Add(new LocationValue2D() { Column = column, Row = row, Value = error });
                // The statistics take the Euclidean length of each error vector, so the average
                // and maximum used for pass/fail are magnitudes regardless of direction.
                ErrorStatistics.Add(error.Length);
            }
        }

        /// <summary>
        /// Computes scale center and scale errors in x and y by minimizing the sum of squared errors
        /// of equality of absolute vectors of the original expected positions and their linearly scaled counterparts.
        /// </summary>
        protected override void CalculateScaleErrors()
        {
            try
            {
                // The start point puts the scale center at the scan controller offset and both
                // scale factors at 1, i.e. no scaling; the parameter vector is laid out as (center
                // x, center y, scale x, scale y).
                dvec2 o = _workspaceSetup.ScanController.Offset.xy;
                var initialGuess = Vector<double>.Build.Dense(new double[] { o.x, o.y, 1, 1 });

                double sse = 0;
                // Rebuilds each measurement as a pair of design position and measured position,
                // with actual = design + error.
                var datapoints =
                    ErrorMap.Select(n =>
                    {
                        dvec2 expected = _plate.DesignParameters.ToPosition(n.Column, n.Row);
                        dvec2 actual = expected + n.Value;
                        return (expected, actual);
                    }).ToList();

                Vector<double> gradient = null;
                // The objective is the sum of squared distances between each measured position and
                // its design position scaled about the center, (expected - center) * scale +
                // center; e.g. center (0,0) and scale (1.001, 1) predict (100.1, 0) for a design
                // point at (100, 0).
                Func<Vector<double>, (double, Vector<double>)> objectiveFunction = input =>
                {
                    sse = 0;
                    // A new gradient vector is created on every evaluation, so sums from earlier
                    // calls do not carry over.
                    gradient = Vector<double>.Build.Dense(initialGuess.Count);

                    dvec2 center = new dvec2(input[0], input[1]);
                    dvec2 scale = new dvec2(input[2], input[3]);
                    foreach (var (expected, actual) in datapoints)
                    {
                        dvec2 expectedDist = expected - center;
                        dvec2 actualDist = expectedDist * scale + center;
                        dvec2 diff = actualDist - actual;
                        sse += diff.LengthSqr;

                        // These are the partial derivatives of the squared residual: for the
                        // center the factor is (1 - scale) per axis, which vanishes at scale 1 and
                        // then leaves the center undetermined; for the scale it is the distance
                        // from the center.
                        gradient[0] += 2 * diff.x * (1 - scale.x);
                        gradient[1] += 2 * diff.y * (1 - scale.y);
                        gradient[2] += 2 * diff.x * expectedDist.x;
                        gradient[3] += 2 * diff.y * expectedDist.y;
                    }

                    return (sse, gradient);
                };

                // MathNet's gradient-based minimizer is called with the objective, the start
                // vector, three tolerances and a cap of 1000 iterations; any exception it raises
                // lands in the catch below.
                var result = FindMinimum.OfFunctionGradient(
                    objectiveFunction,
                    initialGuess,
                    1e-15, 1e-12, 1e-5, 1000
                );

                Calibrations.MarkerAPI.Logger.Info("Scale parameters computed succesfully.");
                dvec2 scaleCenter = new dvec2(result[0], result[1]);
                // The fitted scale is stored as a factor, not a deviation: 1 means no scaling
                // error, while 1.001 means marks lie 0.1 % farther from the center than designed.
                dvec2 error = new dvec2(result[2], result[3]);
                Calibrations.MarkerAPI.Logger.Info($"Computed scale center: ({scaleCenter.x}, {scaleCenter.y}).");
                Calibrations.MarkerAPI.Logger.Info($"Computed scale error: ({error.x}, {error.y}).");

                // Exactly one center and one scale are stored because a single field is
                // calibrated; CalculateErrorTables reads them with Single().
                ScaleErrors = new dvec2[] { error };
                ScaleCenters = new dvec2[] { scaleCenter };
            }
            catch
            {
                // Any exception falls back to no scaling, with the center at the scan offset and a
                // factor of 1 on both axes, so later steps still find one entry each.
                Calibrations.MarkerAPI.Logger.Info("Could not compute scale parameters. Possible cause: no scaling error detected (i.e., scanner already calibrated for scaling).");
                dvec2 center = _workspaceSetup.ScanController.Offset.xy;
                dvec2 scale = dvec2.Ones;
                ScaleCenters = new dvec2[] { center };
                ScaleErrors = new dvec2[] { scale };
                Calibrations.MarkerAPI.Logger.Info($"Setting default scale center: ({center.x}, {center.y}).");
                Calibrations.MarkerAPI.Logger.Info($"Setting default scale error: ({scale.x}, {scale.y}).");
            }
        }

        /// <summary>
        /// Calculates XY error tables (one for each scale error)
        /// </summary>
        protected override void CalculateErrorTables()
        {
            Transform2D scanTransform = _workspaceSetup.ScanController.FieldTransform;
            dvec2 scanOffset = _workspaceSetup.ScanController.Offset.xy;

            IEnumerable<PositionValue2D> measurements = ErrorMap.Select(n => new PositionValue2D()
            {
                Position = _plate.DesignParameters.ToPosition(n.Column, n.Row),
                Value = n.Value,
            });

            // Layer count and included positions come from the plate's design parameters; zero
            // marks invalid layer data and is treated below like a single layer.
            int numberOfLayers = SinglefieldXYDesigner.GetNumberOfLayers(_plate.DesignParameters); // number of layers or zero if invalid
            List<dvec2> includedPositions = SinglefieldXYDesigner.GetIncludedPositions(_plate.DesignParameters);
            // The component-wise minimum and maximum over the included positions give the table's
            // bounding box; the MaxValue/MinValue seeds are replaced by the first position, and
            // with no positions they stay as they are.
            dvec2 lowerLeft = includedPositions.Aggregate(dvec2.MaxValue, (acc, n) => dvec2.Min(acc, n));
            dvec2 upperRight = includedPositions.Aggregate(dvec2.MinValue, (acc, n) => dvec2.Max(acc, n));

            if (numberOfLayers == 0) Calibrations.MarkerAPI.Logger.Warn("Number of layers not found in the plate data. Defaulting to single layer.");

            ErrorTable errorTable;
            // A single layer gets a plain XY table; with more layers, the table spans
            // numberOfLayers layers using the field depth as interval, the marked and measured
            // layer heights, and the fitted scale factor and center.
            if ((numberOfLayers == 0) || (numberOfLayers == 1))
            {
                Calibrations.MarkerAPI.Logger.Info("Creating error table without scaling.");
                errorTable = ErrorTable.CreateXY(
                    lowerLeft,
                    upperRight,
                    _plate.DesignParameters.Pitch,
                    scanOffset,
                    scanTransform,
                    ErrorTable.InterpolationPolicy.Interpolation
                    );
            }
            else
            if (numberOfLayers > 1)
            {
                Calibrations.MarkerAPI.Logger.Info("Creating error table with scaling.");
                var markedLayerPosition = SinglefieldXYDesigner.GetDistanceScannerToMiddleLayer(_plate.DesignParameters);
                var layerInterval = _workspaceSetup.ScanController.FieldSize.z;
                var measuredLayerPosition = SinglefieldXYDesigner.GetHeightMeasuredLayer(_plate.DesignParameters);
                // Single() requires exactly one entry, which both paths of CalculateScaleErrors
                // provide.
                var scaleError = ScaleErrors.Single();
                var scaleCenter = ScaleCenters.Single();
                errorTable = ErrorTable.CreateScaledXY(
                    lowerLeft,
                    upperRight,
                    _plate.DesignParameters.Pitch,
                    scanOffset,
                    scanTransform,
                    numberOfLayers,
                    markedLayerPosition,
                    layerInterval,
                    measuredLayerPosition,                    
                    scaleError,
                    scaleCenter,
                    ErrorTable.InterpolationPolicy.Interpolation);
            }
            else throw new InvalidOperationException("Number of layers saved in plate data is negative.");

            // Writes each measured error at the design position of its cell; cells without a
            // detected cross receive no value here.
            foreach (LocationValue2D item in ErrorMap)
            {
                dvec2 pos = _plate.DesignParameters.ToPosition(item.Column, item.Row);
                dvec2 error = item.Value;
                errorTable.SetErrorXY(pos, error);
            }

            // Stored as a one-element array because this calibration yields one table for its one
            // scale factor.
            ErrorTables = new[] { errorTable };
        }

        /// <summary>
        /// Determines the calibration result by comparing the statistics against required values.
        /// </summary>
        /// <param name="passCriteria"></param>
        /// <returns></returns>
        protected override CalibrationResult DetermineCalibrationResult(PassCriteria passCriteria)
        {
            CalibrationResult result = new CalibrationResult();
            int expectedFeatures = SinglefieldXYDesigner.GetIncludedPositions(_plate.DesignParameters).Count;
            // Strictly more than 90 % of the included positions must yield a cross: with 100
            // expected crosses, 91 pass and 90 fail.
            bool enoughFeaturesFound = ((double)ErrorStatistics.Count > 0.9 * expectedFeatures); // at least 90% of the features should be correctly detected

            if (enoughFeaturesFound)
            {
                // The state is within limits only if both the maximum and the average error length
                // are strictly below their limits, otherwise optimization is advised; Info is set
                // only in the fail case.
                result.State = ErrorStatistics.Maximum < passCriteria.MaximumErrorSingleFieldXY
                    ? CalibrationState.WithinLimits
                    : CalibrationState.OptimizationAdvised;
                if (result.State == CalibrationState.WithinLimits) result.State = ErrorStatistics.Average < passCriteria.AverageErrorSingleFieldXY ? CalibrationState.WithinLimits : CalibrationState.OptimizationAdvised;
            }
            else
            {
                result.State = CalibrationState.Fail;
                result.Info = "detected features less than 90%";
            }
            Calibrations.MarkerAPI.Logger.Info($"Calibration result: {result}");
            return result;
        }

        /// <summary>
        /// Logs a summary of the comparison results.
        /// </summary>
        /// <param name="passCriteria"></param>
        protected override void LogSummary(PassCriteria passCriteria)
        {
            // Values are labelled in µm and printed with two decimals; the deviation has no limit
            // to compare against.
            Calibrations.MarkerAPI.Logger.Info($"Average Error   [µm]: {ErrorStatistics.Average:F2}, Error Limit [µm]: {passCriteria.AverageErrorSingleFieldXY:F2}");
            Calibrations.MarkerAPI.Logger.Info($"Deviation Error [µm]: {ErrorStatistics.Deviation:F2}");
            Calibrations.MarkerAPI.Logger.Info($"Maximum Error   [µm]: {ErrorStatistics.Maximum:F2}, Error Limit [µm]: {passCriteria.MaximumErrorSingleFieldXY:F2}");
        }

        #endregion Methods
    }
}
