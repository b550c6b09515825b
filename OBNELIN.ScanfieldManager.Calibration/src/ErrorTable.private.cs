/*
 * Holds the working state and the steps of the table computation that ComputeTable drives. Errors
 * are centred by their average and scaled by 1/(3σ), then fitted by polynomial models, and the
 * residual each model leaves is grouped per grid cell. Each active cell then takes a deviation
 * from nearby residuals along its column for x and its row for y. The final pass adds model and
 * deviation, undoes the normalization, and folds in the layer scale for multi-layer tables. The
 * fields are overwritten on each run and are read in the order ComputeTable sets them.
 */
using GlmSharp;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;
using OBNELIN.SPICE3.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public partial class ErrorTable
    {
        #region computation state
        /// <summary>
        /// Filled by ComputeTable in this order and read by the later steps. None of them is set
        /// before the first computation that finds at least one in-grid item.
        /// </summary>
        private List<ErrorItem> validErrorItems;
        private Statistics dataStatistics;
        private dvec2 average;
        private double norm;
        /// <summary>
        /// Positions are fractional grid indexes; errors are normalized as (error - average) *
        /// norm.
        /// </summary>
        private IEnumerable<(dvec2 position, dvec2 error)> dataPoints;
        private IEnumerable<(dvec2 position, dvec2 error)> deviationPoints;
        /// <summary>
        /// The key is (rounded x index, rounded y index), i.e. (column, row), matching the lookups
        /// in ComputeDeviationOnActiveIndex.
        /// </summary>
        private Dictionary<(int column, int row), List<(dvec2 position, dvec2 error)>> deviationPointsByCell;
        private List<Func<dvec2, dvec2>> candidateModelFunctions;
        private List<Statistics> candidateModelStatistics;
        /// <summary>
        /// Half-width, in cells, of the strip searched around each active cell for residuals.
        /// </summary>
        private int interpolationSubareaSize;
        /// <summary>
        /// Looks up the interpolated deviation of a cell and returns zero for cells outside the
        /// active set.
        /// </summary>
        private Func<int, int, dvec2> deviationFunction;
        private Func<dvec2, dvec2> modelFunction;
        private IEnumerable<(int column, int row)> activeIndexes;
        private Dictionary<(int column, int row), dvec2> deviationOnActiveIndexes;
        #endregion computation state

        #region descriptive statistics estimators
        /// <summary>
        /// Averages each component only when there is more than one item. A single item gets a zero
        /// average, so its error is scaled but not centred; x errors 1, 2 and 6 give an x average
        /// of 3.
        /// </summary>
        private dvec2 ComputeAverageErrorVector()
        {
            var statX = new Statistics();
            statX.AddRange(validErrorItems.Select(n => n.Error.x));
            var averageX = statX.Count > 1 ? statX.Average : 0.0;
            var statY = new Statistics();
            statY.AddRange(validErrorItems.Select(n => n.Error.y));
            var averageY = statY.Count > 1 ? statY.Average : 0.0;
            return new dvec2(averageX, averageY);
        }

        /// <summary>
        /// Z tables use the x component, which holds the Z error; XY tables use the error length.
        /// The scale is 1/(3σ): σ = 0.5 gives about 0.667, so an error 3σ from the average maps to
        /// 1. With one sample or zero spread the scale is 1.
        /// </summary>
        private double ComputeNormEstimation()
        {
            var stat = new Statistics();
            if (_applyBits)
            {
                stat.AddRange(validErrorItems.Select(n => n.Error.x));
            }
            else
            {
                stat.AddRange(validErrorItems.Select(n => n.Error.Length));
            }
            return (stat.Count <= 1 || stat.Deviation == 0) ? 1.0 : 1.0 / (3.0 * stat.Deviation);
        }
        #endregion descriptive statistics estimators

        #region data point transforms
        /// <summary>
        /// Compute descriptive statistics of the supplied samples and returns the data points dervied from initial samples
        /// for later fitting (or other) analysis.
        /// </summary>
        private IEnumerable<(dvec2 position, dvec2 error)> GetDataPoints()
        {
            // A deferred iterator: each enumeration adds every error length to dataStatistics
            // again and uses average and norm as they are at that moment.
            foreach (var errorItem in validErrorItems)
            {
                dataStatistics.Add(errorItem.Error.Length);
                yield return (errorItem.GridPosition, (errorItem.Error - average) * norm);
            }
        }

        private IEnumerable<PositionCount> GetErrorItemsAtWorkspacePositionCount()
        {
            // counts is indexed [column, row], and every in-grid item is counted, so several
            // measurements in one cell give a count above one.
            int[,] counts = new int[Columns, Rows];
            foreach (var errorItem in validErrorItems)
            {
                counts[errorItem.Column, errorItem.Row]++;
            }

            // Emits every cell column by column with its workspace position, including cells with
            // a count of zero.
            for (int column = 0; column < Columns; ++column)
            {
                for (int row = 0; row < Rows; ++row)
                {
                    yield return new PositionCount { Position = ToWorkspacePosition(column, row), Count = counts[column, row] };
                }
            }
        }
        #endregion data point transforms

        #region functions and estimators

        /// <summary>
        /// Computes the parameters of the provided model function based on the initial guesses of the
        /// optimization function parameters.
        /// </summary>
        /// <exception cref="MathNet.Numerics.Optimization.MaximumIterationsException"></exception>
        private (Func<dvec2, dvec2>, MathNet.Numerics.LinearAlgebra.Vector<double>) ComputeModelFunctionForOptimizationFunction(EFG2D optimizationFunction, MathNet.Numerics.LinearAlgebra.Vector<double> initialGuess)
        {
            // The optimizer gets the sum of squared errors and its gradient. It stops at a
            // gradient tolerance of 1e-15 or a parameter or function-progress tolerance of 1e-12;
            // reaching 1000 iterations first raises MaximumIterationsException.
            var derivativeRmsError = ParametricFunctions.SseOptimizationTransform(dataPoints, optimizationFunction.Function, optimizationFunction.Gradient);
            var computedCoefficients = FindMinimum.OfFunctionGradient(derivativeRmsError, initialGuess, 1e-15, 1e-12, 1e-12, 1000);
            // The model closes over the found coefficients and evaluates at grid positions in
            // normalized units.
            return (position => { return optimizationFunction.Function(computedCoefficients, position); }, computedCoefficients);
        }

        /// <summary>
        /// Computes the model function deviation.
        /// Holds several internal collections: all pertaining to the computation of the model function deviation.
        /// </summary>
        private Statistics ComputeModelDeviations(Func<dvec2, dvec2> modelFunction)
        {
            var stat = new Statistics();
            // Residuals are data minus model in normalized units. The sequence is deferred and is
            // walked once below.
            deviationPoints = dataPoints.Select(dataPoint => (dataPoint.position, dataPoint.error - modelFunction(dataPoint.position)));

            deviationPointsByCell = new Dictionary<(int, int), List<(dvec2 position, dvec2 error)>>();
            foreach (var dp in deviationPoints)
            {
                // The first key part is the rounded x index and the second the rounded y index.
                int row = (int)Math.Round(dp.position.x);
                int column = (int)Math.Round(dp.position.y);
                // Recorded in input units by dividing by norm: a residual of 0.3 with norm 0.667
                // counts as 0.45. Z tables use |x| because only x carries the Z error.
                stat.Add((!_applyBits ? dp.error.Length : Math.Abs(dp.error.x)) / norm);
                if (!deviationPointsByCell.ContainsKey((row, column)))
                {
                    deviationPointsByCell[(row, column)] = new List<(dvec2 position, dvec2 error)>();
                }
                deviationPointsByCell[(row, column)].Add(dp);
            }

            return stat;
        }
        #endregion functions and estimators

        #region grid interpolations
        private IEnumerable<(int, int)> GetActiveIndexes()
        {
            switch (_interpolationPolicy)
            {
                case InterpolationPolicy.None:
                    interpolationSubareaSize = 0;
                    // Only the measured cells, listed once per measurement when a cell has
                    // several. A subarea size of 0 makes each cell look only at its own residuals.
                    return validErrorItems.Select(n => (n.Column, n.Row));
                case InterpolationPolicy.Interpolation:
                    // The bounding box of the measured cells, grown by one on the right and top
                    // only and clamped to the table: columns 2..5 and rows 1..3 in a 10×10 table
                    // give columns 2..6 and rows 1..4.
                    var left = Math.Max(0, validErrorItems.Select(n => n.Column).Min());
                    var right = Math.Min(Columns - 1, validErrorItems.Select(n => n.Column).Max() + 1);
                    var bottom = Math.Max(0, validErrorItems.Select(n => n.Row).Min());
                    var top = Math.Min(Rows - 1, validErrorItems.Select(n => n.Row).Max() + 1);
                    var interpolationArea = ErrorTable.GridIndexes(left, right, bottom, top);
                    interpolationSubareaSize = ComputeInterpolationSubareaSize(interpolationArea);
                    return interpolationArea;
                case InterpolationPolicy.Extrapolation:
                    // Every cell of the table.
                    var interpolationArea2 = ErrorTable.GridIndexes(0, Columns - 1, 0, Rows - 1);
                    interpolationSubareaSize = ComputeInterpolationSubareaSize(interpolationArea2);
                    return interpolationArea2;
                default:
                    throw new InvalidEnumArgumentException(string.Format("Invalid argument for the interpolation policy ({0}).", _interpolationPolicy));
            }
        }

        /// <summary>
        /// Given the table subarea as a collection in (column, row) format, return the computed
        /// interpolation sub area size.
        /// </summary>
        private int ComputeInterpolationSubareaSize(IEnumerable<(int column, int row)> grid)
        {
            ///  Valid corresponds to the presense of a defined deviation on that entry while progressing. Even if,
            ///  as sometimes is the case in this routine, the actual row and/or column
            ///  are not populated directly from the source data.
            (int? column, int? row, bool isValid)[,] grid2 = new (int?, int?, bool)[Columns, Rows];
            // Each measured cell is a seed with step counts (0, 0).
            foreach (var index in validErrorItems)
            {
                grid2[index.Column, index.Row] = (0, 0, true);
            }

            // Each pass grows the reached region by one ring of neighbours. A horizontal step adds
            // one to the first count and a vertical step adds one to the second, and a cell keeps
            // the counts of whichever neighbour reaches it first. The frontier snapshot stops
            // cells reached in this pass from spreading until the next pass.
            var isDirty = true;
            while (isDirty)
            {
                isDirty = false;
                var frontier = ((int? column, int? row, bool isValid)[,])grid2.Clone();
                for (int column = 0; column < Columns; ++column)
                {
                    for (int row = 0; row < Rows; ++row)
                    {
                        if (frontier[column, row].isValid)
                        {
                            grid2[column, row].isValid = false;
                            isDirty = true;
                            // A neighbour is taken only if it has not been reached yet, which is
                            // tested through its first count.
                            if (column - 1 >= 0 && grid2[column - 1, row].column == null)
                            {
                                grid2[column - 1, row] = (grid2[column, row].column + 1, grid2[column, row].row, true);
                            }
                            if (column + 1 < Columns && grid2[column + 1, row].column == null)
                            {
                                grid2[column + 1, row] = (grid2[column, row].column + 1, grid2[column, row].row, true);
                            }
                            if (row - 1 >= 0 && grid2[column, row - 1].column == null)
                            {
                                grid2[column, row - 1] = (grid2[column, row].column, grid2[column, row].row + 1, true);
                            }
                            if (row + 1 < Rows && grid2[column, row + 1].column == null)
                            {
                                grid2[column, row + 1] = (grid2[column, row].column, grid2[column, row].row + 1, true);
                            }
                        }
                    }
                }
            }

            // find resulting interpolation area where missing spots would be filled.
            var maxDistance = -1;
            // Returns the largest single count over the whole table: one seed at (0, 0) in a 3×2
            // table gives counts up to (2, 1), so the result is 2. A cell left unreached throws.
            foreach (var cr in grid2)
            {
                if (cr.column != null) maxDistance = Math.Max(maxDistance, (int)cr.column); else throw new Exception("Big booboo.");
                if (cr.row != null) maxDistance = Math.Max(maxDistance, (int)cr.row); else throw new Exception("Big booboo.");
            }
            return maxDistance;
        }

        private dvec2 ComputeDeviationOnActiveIndex(int pivotColumn, int pivotRow, int interpolationSubareaSize)
        {
            var deviation = dvec2.Zero;

            /// Compute and parse deviation on the X axis (first coordinate)
            var column = pivotColumn;
            // Get the deviation values from the table entries assoicated with...
            var doubleChainX = new List<(dvec2 position, dvec2 error)>();
            // Gathers residuals from cells in the pivot's column, up to interpolationSubareaSize
            // rows below and above.
            for (var interpolationSubareaRow = pivotRow - interpolationSubareaSize; interpolationSubareaRow <= pivotRow + interpolationSubareaSize; ++interpolationSubareaRow)
            {
                // get Deviations at the table positions of the active cells associated with the interpolation sub area
                if (deviationPointsByCell.TryGetValue((column, interpolationSubareaRow), out var devs))
                    doubleChainX.AddRange(devs);
            }
            // Residuals lying on the pivot row are averaged directly. Otherwise an
            // inverse-distance mean over the row distance is used: x residuals of 2 at one row
            // away and 5 at two rows away give (2/1 + 5/2) / (1 + 1/2) = 3. With no residuals the
            // x deviation stays 0.
            var colocatedChainX = doubleChainX.Where(n => Math.Abs(n.position.y - pivotRow) < + 1e-12);
            if (colocatedChainX.Any())
                deviation.x = colocatedChainX.Average(n => n.error.x);
            else if (doubleChainX.Count > 0)
            {
                var minRow = doubleChainX.Min(n => Math.Abs(n.position.y - pivotRow));
                var numerator = doubleChainX.Sum(n => n.error.x / Math.Abs(n.position.y - pivotRow));
                var denumerator = doubleChainX.Sum(n => 1.0 / Math.Abs(n.position.y - pivotRow));
                deviation.x = numerator / denumerator;
            }

            /// Compute and parse deviation on the Y axis (second coordinate)
            var row = pivotRow;
            var doubleChainY = new List<(dvec2 position, dvec2 error)>();
            // The same for y, over cells in the pivot's row up to interpolationSubareaSize columns
            // to each side, weighted by column distance.
            for (var interpolationSubareaColumn = pivotColumn - interpolationSubareaSize; interpolationSubareaColumn <= pivotColumn + interpolationSubareaSize; ++interpolationSubareaColumn)
                // get Deviations at the table positions of the active cells associated with the interpolation sub area
                if (deviationPointsByCell.TryGetValue((interpolationSubareaColumn, row), out var devs))
                    doubleChainY.AddRange(devs);
            var colocatedChainY = doubleChainY.Where(n => Math.Abs(n.position.x - pivotColumn) < 1e-12);

            if (colocatedChainY.Any())
                deviation.y = colocatedChainY.Average(n => n.error.y);
            else if (doubleChainY.Count > 0)
            {
                var minColumn = doubleChainY.Min(n => Math.Abs(n.position.x - pivotColumn));
                var numerator = doubleChainY.Sum(n => n.error.y / Math.Abs(n.position.x - pivotColumn));
                var denumerator = doubleChainY.Sum(n => 1.0 / Math.Abs(n.position.x - pivotColumn));
                deviation.y = numerator / denumerator;
            }

            return deviation;
        }

        /// <summary>
        /// Bilinearly interpolates the deviation at the given scanner position and returns
        /// the denormalized error of the model function plus the interpolated deviation.
        /// </summary>
        private dvec2 InterpolateErrorAtScannerPosition(dvec2 positionSc)
        {
            // Bilinear weights come from the fractional grid index: 3.25 gives left 3, right 4 and
            // weight 0.25. An index clamped at an edge, such as -0.5, collapses to one column with
            // weight 0, so outside the grid the edge deviation is held while the model is still
            // evaluated at the unclamped position.
            var gridPosition = (positionSc - ScannerLeftBottom) / ScannerPitch;
            var left = Clamp(0, Columns - 1, (int)Math.Floor(gridPosition.x));
            var right = Clamp(0, Columns - 1, (int)Math.Ceiling(gridPosition.x));
            var weightX = (right != 0 && left != Columns - 1) ? gridPosition.x - left : 0.0;
            var bottom = Clamp(0, Rows - 1, (int)Math.Floor(gridPosition.y));
            var top = Clamp(0, Rows - 1, (int)Math.Ceiling(gridPosition.y));
            var weightY = (top != 0 && bottom != Rows - 1) ? gridPosition.y - bottom : 0.0;
            var interpolatedDeviation = (1.0 - weightX) * (1.0 - weightY) * deviationFunction(left, bottom)
                + (1.0 - weightX) * weightY * deviationFunction(left, top)
                + weightX * (1.0 - weightY) * deviationFunction(right, bottom)
                + weightX * weightY * deviationFunction(right, top);
            // Undoes the normalization: divide by norm, then add the average.
            return (modelFunction(gridPosition) + interpolatedDeviation) / norm + average;
        }
        #endregion grid interpolations

        #region final error and scale table computation
        /// <summary>
        /// The final error transform is computed as the sum of the model function and the interpolated deviation, then denormalized.
        /// For every layer the scale error relative to the measured layer is computed around a scale center that moves with the layer height;
        /// the error transform is evaluated at the position scaled back to the measured layer, the scale error of the measurement stage is removed
        /// and both corrections are combined in scanner coordinates.
        /// </summary>
        private void ComputeErrorAndScalingCorrections()
        {
            // The inverse of Workspace2Scanner, used below to turn interpolated errors from
            // scanner axes back to workspace axes.
            var ws2scan = Workspace2Scanner.Inverse();

            // The geometric mean of the measured x and y scales, and each axis's ratio to it:
            // (1.002, 0.998) gives a mean of about 0.999998.
            var measuredAvgScale = Math.Sqrt(_scaleAtMeasuredLayer.x * _scaleAtMeasuredLayer.y);
            var monoScaleRatio = _scaleAtMeasuredLayer / measuredAvgScale;
            // dScan is the distance from the scanner to the measured layer, and dmeasured is that
            // distance with the scale error added as a length. A distance of 500, a height of 0
            // and a mean scale of 1.001 give dScaleErr 0.5 and dmeasured 500.5.
            var dScan = _nominalScannerDistance - _measuredLayerHeight;
            var dScaleErr = dScan * (measuredAvgScale - 1);
            var dmeasured = dScan + dScaleErr;

            for (var zpos = 0; zpos < _table.GetLength(2); ++zpos)
            {
                // Each layer gets the same extra length: with the numbers above, a layer at height
                // 10 has dlayer 490 and z_ 490.5, so zRatio is the axis ratio times about 1.00102.
                var layerHeight = _lowestLayerHeight + zpos * _layerPitch;
                var dlayer = _nominalScannerDistance - layerHeight;
                var z_ = dlayer + dScaleErr;
                var zRatio = monoScaleRatio * z_ / dlayer;
                // The scale center moves along the line from ScannerCenter in proportion to z_ /
                // dmeasured.
                var zScaleCenterInScanCoords = (_scaleCenterAtMeasuredLayer - ScannerCenter) * z_ / dmeasured + ScannerCenter;

                // Compute scale corrections and corresponding error corrections on an unexcited Z table
                foreach (var ai in activeIndexes)
                {
                    var workspacePosition = ToWorkspacePosition(ai.column, ai.row);
                    // The scale correction grows with the distance from the layer's scale center.
                    // It is stored in scanner axes in _scaleErrorsTable.
                    var scaleCorrection = (workspacePosition - zScaleCenterInScanCoords) * (zRatio - 1);
                    var scaleCorrInScanCoords = Workspace2Scanner.TransformWithoutTranslation(scaleCorrection);
                    _scaleErrorsTable[0, 0, zpos, ai.row, ai.column] = scaleCorrInScanCoords.x;
                    _scaleErrorsTable[1, 0, zpos, ai.row, ai.column] = scaleCorrInScanCoords.y;

                    // Compute error corrections using scale errors and transform them to scan coordinates
                    var zPositionInStageCoords = ((workspacePosition - zScaleCenterInScanCoords) * dmeasured) / z_ + _scaleCenterAtMeasuredLayer;
                    var positionInScannerCoords = Workspace2Scanner.Transform(zPositionInStageCoords);
                    var errorAtzPos = InterpolateErrorAtScannerPosition(positionInScannerCoords);
                    var errorInScanCoords = ws2scan.TransformWithoutTranslation(errorAtzPos);
                    // Removes the measured layer's own scale error from the interpolated error,
                    // turns the rest into scanner axes and adds the layer's scale correction. Only
                    // active cells are written; the others stay null.
                    var measurementStageScaleErrorCompensation = (zPositionInStageCoords - _scaleCenterAtMeasuredLayer) * (_scaleAtMeasuredLayer - 1);
                    var measurementStageErrorWoScaleeFfect = errorInScanCoords - measurementStageScaleErrorCompensation;
                    var scannerCoordinateErrorCompensation = Workspace2Scanner.TransformWithoutTranslation(measurementStageErrorWoScaleeFfect);
                    _table[0, 0, zpos, ai.row, ai.column] = scaleCorrInScanCoords.x + scannerCoordinateErrorCompensation.x;
                    _table[1, 0, zpos, ai.row, ai.column] = scaleCorrInScanCoords.y + scannerCoordinateErrorCompensation.y;
                }
            }
        }

        /// <summary>
        /// Evaluates the model and the cell's deviation at each active integer cell and undoes the
        /// normalization. Z tables store only the x component, in axis 2; XY tables store both
        /// components, in axes 0 and 1.
        /// </summary>
        private void ComputeErrorCorrections()
        {
            foreach (var ai in activeIndexes)
            {
                var normalizedError = (modelFunction(new dvec2(ai.column, ai.row)) + deviationFunction(ai.column, ai.row)) / norm + average;
                if (_applyBits)
                {
                    _table[2, 0, 0, ai.row, ai.column] = normalizedError.x;
                }
                else
                {
                    _table[0, 0, 0, ai.row, ai.column] = normalizedError.x;
                    _table[1, 0, 0, ai.row, ai.column] = normalizedError.y;
                }
            }
        }

        /// <summary>
        /// Align the corrections such that rotations are always around the origin of
        /// the workspace; unless specified otherwise.
        /// Following procedure computes ErrorTable.Table[i,mag,z,r,c] = R(Wr * Wc) - (Wr * Wc) + ErrorTable.Table[i,mag,z,r,c], such that:
        /// R = alignment transform, Wr = workspace row index, Wc = workspace column index, ErrorTable.Table = error matrix
        /// </summary>
        private void AlignCorrections()
        {
            // Z tables are never aligned, and an identity alignment leaves the table unchanged.
            if (_applyBits || this._alignmentTransform == RigidTransform2D.Identity)
                return;

            for (int l = 0; l < Layers; ++l)
            {
                for (int r = 0; r < Rows; ++r)
                {
                    for (int c = 0; c < Columns; ++c)
                    {
                        Nullable<double> xDist;
                        Nullable<double> yDist;
                        // Cells with a null on either axis are left as they are.
                        if (!((xDist = _table[0, 0, l, r, c]) is null) && !((yDist = _table[1, 0, l, r, c]) is null))
                        {
                            var wsPosition = ToWorkspacePosition(c, r);
                            // Adds the displacement that the alignment gives the cell's workspace
                            // position, turned into scanner axes without the offset.
                            var rotatedWorkspacePosition = _alignmentTransform.Transform(wsPosition) - wsPosition;
                            var transform = Workspace2Scanner.TransformWithoutTranslation(rotatedWorkspacePosition);
                            _table[0, 0, l, r, c] = transform.x + (double)xDist;
                            _table[1, 0, l, r, c] = transform.y + (double)yDist;
                        }
                    }
                }
            }
        }
        #endregion computation of final error and scale table computation
    }
}
