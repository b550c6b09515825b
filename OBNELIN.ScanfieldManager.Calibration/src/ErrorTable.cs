/*
 * Builds a correction table for a scan field from scattered measured errors, either as an XY table
 * (two axes) or a Z table (three axes, of which only the third is computed). SetErrorXY and
 * SetErrorZ map workspace positions into scanner coordinates and then into fractional grid
 * indexes, and each call marks the table stale. The next read of Table, ScaleErrorsTable,
 * ErrorItemsAtWorkspacePositionCount or GetValidTableEntriesAtLayer runs ComputeTable. It fits
 * polynomial models to normalized errors, interpolates the leftover deviations per cell, then
 * writes and aligns the table. The result can be applied to a FieldCorrection, saved and reloaded
 * as text, or converted to a MeasurementTable.
 */
using GlmSharp;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;
using OBNELIN.Marker.Corrections;
using OBNELIN.SPICE3.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public partial class ErrorTable
    {
        #region type definitions
        /// <summary>
        /// Chooses which cells GetActiveIndexes fills. None fills only the cells holding
        /// measurements. Interpolation fills the bounding box of the measurements, grown by one
        /// column and one row toward the top right. Extrapolation fills every cell of the table.
        /// </summary>
        public enum InterpolationPolicy
        {
            None,
            Interpolation,
            Extrapolation,
        }

        /// <summary>
        /// Only XY tables convert; ConvertToMeasurementTable throws NotSupportedException for Z
        /// tables.
        /// </summary>
        public bool SupportsConversionToMeasurementTable { get { return !_applyBits; } }
        public dvec2 ScannerCenter { get; private set; }
        public Transform2D Field2Scanner { get; private set; }
        public dvec2 FieldCenter { get; private set; }
        public Transform2D Workspace2Field { get; private set; }
        public Transform2D Workspace2Scanner { get; private set; }
        IEnumerable<PositionCount> _errorItemsAtWorkspacePositionCount = null;
        /// <summary>
        /// Reading this recomputes the table when it is stale. It stays null until a computation
        /// finds at least one error item inside the grid. It is a deferred sequence, so the items
        /// are counted again on every enumeration, against the valid items of the latest
        /// computation.
        /// </summary>
        public IEnumerable<PositionCount> ErrorItemsAtWorkspacePositionCount
        {
            get
            {
                if (!_isValid)
                {
                    ComputeTable();
                    _isValid = true;
                }
                return _errorItemsAtWorkspacePositionCount;
            }
            private set { _errorItemsAtWorkspacePositionCount = value; }
        }

        /// <summary>
        /// Workspace dimensions are the caller's rectangle as given. Field dimensions are the same
        /// corners moved by Workspace2Field. Scanner dimensions are the axis-aligned box around the
        /// corners moved on by Field2Scanner, and that box sets the size of the table arrays.
        /// </summary>
        public dvec2 WorkspaceLeftBottom { get { return _workspaceDims.LeftBottom; } }
        public dvec2 WorkspaceRightTop { get { return _workspaceDims.RightTop; } }
        public dvec2 WorkspacePitch { get { return _workspaceDims.Pitch; } }
        public int WorkspaceColumns { get { return _workspaceDims.Columns; } }
        public int WorkspaceRows { get { return _workspaceDims.Rows; } }

        public dvec2 FieldLeftBottom { get { return _fieldDims.LeftBottom; } }
        public dvec2 FieldRightTop { get { return _fieldDims.RightTop; } }
        public dvec2 FieldPitch { get { return _fieldDims.Pitch; } }
        public int FieldColumns { get { return _fieldDims.Columns; } }
        public int FieldRows { get { return _fieldDims.Rows; } }

        public dvec2 ScannerLeftBottom { get { return _scannerDims.LeftBottom; } }
        public dvec2 ScannerRightTop { get { return _scannerDims.RightTop; } }
        public dvec2 ScannerPitch { get { return _scannerDims.Pitch; } }
        public int ScannerColumns { get { return _scannerDims.Columns; } }
        public int ScannerRows { get { return _scannerDims.Rows; } }

        /// <summary>
        /// These read the allocated array, sized from the scanner box with the same rounding as
        /// ScannerColumns and ScannerRows, so the pairs agree.
        /// </summary>
        public int TableColumns { get { return _table.GetLength(4); } }
        public int TableRows { get { return _table.GetLength(3); } }

        /// <summary>
        /// These keep their defaults unless CreateScaledXY sets them. Only
        /// ComputeErrorAndScalingCorrections reads them, and it runs only for tables with more than
        /// one layer.
        /// </summary>
        private double _lowestLayerHeight = 0.0;
        private double _highestLayerHeight = 0.0;
        private double _measuredLayerHeight = 0.0;
        private double _layerPitch = 0.0;
        private dvec2 _scaleAtMeasuredLayer = dvec2.Ones;
        private dvec2 _scaleCenterAtMeasuredLayer = dvec2.Zero;
        private double _nominalScannerDistance = 0.0;
        public double LowestLayerHeight { get { return _lowestLayerHeight; } }
        public double HighestLayerHeight { get { return _highestLayerHeight; } }
        public double MeasuredLayerHeight { get { return _measuredLayerHeight; } }
        public double LayerPitch { get { return _layerPitch; } }
        public dvec2 ScaleAtMeasuredLayer { get { return _scaleAtMeasuredLayer; } }
        public dvec2 ScaleCenterAtMeasuredLayer { get { return _scaleCenterAtMeasuredLayer; } }
        public double NominalScannerDistance { get { return _nominalScannerDistance; } }

        /// <summary>
        /// One measured error at a fractional grid index in scanner coordinates. Column and Row
        /// round with Math.Round's to-even rule, so an index of 2.5 falls in column 2 and 3.5 in
        /// column 4.
        /// </summary>
        private class ErrorItem
        {
            public dvec2 GridPosition;
            public dvec2 Error;
            public int Column { get { return (int)Math.Round(GridPosition.x); } }
            public int Row { get { return (int)Math.Round(GridPosition.y); } }
            public override string ToString()
            {
                return string.Format("Column={0}, Row={1}, Error={2}", Column, Row, Error);
            }
        }

        /// <summary>
        /// A rectangular grid given by its corners and pitch. Columns and Rows count grid points
        /// including both ends: LeftBottom.x -50, RightTop.x 50 and Pitch.x 10 give round(100 / 10)
        /// + 1 = 11 columns.
        /// </summary>
        private class Dimension
        {
            public dvec2 LeftBottom { get; set; }
            public dvec2 RightTop { get; set; }
            public dvec2 Pitch { get; set; }
            public int Columns { get { return (int)Math.Round((RightTop.x - LeftBottom.x) / Pitch.x) + 1; } }
            public int Rows { get { return (int)Math.Round((RightTop.y - LeftBottom.y) / Pitch.y) + 1; } }

            public override string ToString()
            {
                return string.Format("LeftBottom={0}, RightTop={1}, Pitch={2}", LeftBottom, RightTop, Pitch);
            }
        }

        /// <summary>
        /// True for Z tables (three axes). It switches the fitted model, the norm estimation, the
        /// axis that receives results, the Apply path, and whether alignment runs.
        /// </summary>
        private readonly bool _applyBits;
        private readonly Dimension _workspaceDims;
        private readonly Dimension _fieldDims;
        private readonly Dimension _scannerDims;
        /// <summary>
        /// Set to false by every SetError call. The lazily computing getters run ComputeTable and
        /// then set it back to true. LoadTableValues also sets it to true, so loaded values are not
        /// recomputed over.
        /// </summary>
        private bool _isValid;
        /// <summary>
        /// Changed only through SetAlignmentTransform, Rotate and Translate. AlignCorrections skips
        /// its work while this equals RigidTransform2D.Identity.
        /// </summary>
        private readonly RigidTransform2D _alignmentTransform = new RigidTransform2D();
        private readonly List<ErrorItem> _errorItems = new List<ErrorItem>();
        /// <summary>
        /// Indexed as [axis, magnification, layer, row, column]. The magnification dimension is
        /// allocated with length 1. A null cell means no correction was computed for it.
        /// </summary>
        private readonly Nullable<double>[,,,,] _table;
        private int Axes { get { return _table.GetLength(0); } } // 0 - X, 1 - Y, 2 - Z
        private int Magnifications { get { return _table.GetLength(1); } }
        private int Layers { get { return _table.GetLength(2); } }
        private int Rows { get { return _table.GetLength(3); } }
        private int Columns { get { return _table.GetLength(4); } }

        /// <summary>
        /// Returns the live array, so a caller that writes into it changes this table's contents
        /// until the next recomputation.
        /// </summary>
        public Nullable<double>[,,,,] Table
        {
            get
            {
                if (!_isValid)
                {
                    ComputeTable();
                    _isValid = true;
                }
                return _table;
            }
        }

        /// <summary>
        /// Same shape as _table. Only ComputeErrorAndScalingCorrections writes it, so it stays all
        /// null for single-layer tables.
        /// </summary>
        private readonly Nullable<double>[,,,,] _scaleErrorsTable;
        // Scaling error table must be computed in tangent with error table (see ComputeTable())
        public Nullable<double>[,,,,] ScaleErrorsTable
        {
            get
            {
                if (!_isValid)
                {
                    ComputeTable();
                    _isValid = true;
                }
                return _scaleErrorsTable;
            }
        }

        private readonly InterpolationPolicy _interpolationPolicy;
        #endregion type definitions

        #region constructors

        /// <summary>
        /// Builds the three coordinate frames and sizes both arrays from the scanner box, so the
        /// table layout is fixed here and later error items only fill cells of it.
        /// </summary>
        private ErrorTable(dvec2 leftBottom, dvec2 rightTop, dvec2 pitch, dvec2 scannerCenter, Transform2D field2Scanner, int axes, int layers, InterpolationPolicy interpolationPolicy = InterpolationPolicy.Interpolation)
        {
            // There are applications for XY and Z; otherwise (the empty table case) table dimensions are net used.
            // Other applications may be added here (take care, the part which applying results is hardcoded)
            _applyBits = axes == 3;
            Field2Scanner = new Transform2D();
            Field2Scanner.CopyFrom(field2Scanner);
            ScannerCenter = scannerCenter;
            // FieldCenter is the scanner center shifted by the field offset, taken back through
            // the inverse of the linear part. Workspace2Field then moves workspace points so that
            // FieldCenter becomes the origin.
            FieldCenter = ScannerCenter + field2Scanner.Inverse().TransformWithoutTranslation(Field2Scanner.Offset);//computed
            Workspace2Field = new Transform2D();//computed
            Workspace2Field.Translate(-FieldCenter); //remove offset
            Workspace2Scanner = new Transform2D();
            // Composes Workspace2Scanner as Workspace2Field followed by Field2Scanner. The
            // matrices multiply, and the first offset is carried through the second matrix before
            // the second offset is added.
            Workspace2Scanner.Matrix = Field2Scanner.Matrix * Workspace2Field.Matrix;
            Workspace2Scanner.Offset = Field2Scanner.Matrix * Workspace2Field.Offset + Field2Scanner.Offset;

            _workspaceDims = new Dimension { LeftBottom = leftBottom, RightTop = rightTop, Pitch = pitch };
            _fieldDims = new Dimension
            {
                LeftBottom = Workspace2Field.Transform(_workspaceDims.LeftBottom),
                RightTop = Workspace2Field.Transform(_workspaceDims.RightTop),
                Pitch = _workspaceDims.Pitch,
            };
            var a = Field2Scanner.Transform(_fieldDims.LeftBottom);
            var b = Field2Scanner.Transform(_fieldDims.RightTop);
            // The transformed corners are re-sorted with Min and Max because Field2Scanner may
            // mirror or rotate the axes; a mirrored x, for example, makes a.x larger than b.x. The
            // pitch uses absolute values for the same reason.
            _scannerDims = new Dimension { LeftBottom = new dvec2(Math.Min(a.x, b.x), Math.Min(a.y, b.y)), RightTop = new dvec2(Math.Max(a.x, b.x), Math.Max(a.y, b.y)), Pitch = (dvec2.Abs(Field2Scanner.TransformWithoutTranslation(_fieldDims.Pitch))) };
            _interpolationPolicy = interpolationPolicy;

            // Same rounding as Dimension.Columns and Rows: a scanner box 100 wide with pitch 10
            // gives round(100 / 10) + 1 = 11 columns.
            int nrScannerColumns = (int)Math.Round((_scannerDims.RightTop.x - _scannerDims.LeftBottom.x) / _scannerDims.Pitch.x) + 1;
            int nrScannerRows = (int)Math.Round((_scannerDims.RightTop.y - _scannerDims.LeftBottom.y) / _scannerDims.Pitch.y) + 1;
            _scaleErrorsTable = new Nullable<double>[axes, 1, layers, nrScannerRows, nrScannerColumns];
            _table = new Nullable<double>[axes, 1, layers, nrScannerRows, nrScannerColumns];
        }

        /// <summary>
        /// Two axes and one layer, so ComputeTable takes the single-layer path and writes axes 0
        /// and 1.
        /// </summary>
        public static ErrorTable CreateXY(dvec2 leftBottom, dvec2 rightTop, dvec2 pitch, dvec2 scannerCenter, Transform2D field2Scanner, InterpolationPolicy interpolationPolicy = InterpolationPolicy.Interpolation)
        {
            return new ErrorTable(leftBottom, rightTop, pitch, scannerCenter, field2Scanner, 2, 1, interpolationPolicy);
        }

        /// <summary>
        /// Two axes with the given number of layers, plus the distance and scale settings that the
        /// multi-layer path reads.
        /// </summary>
        public static ErrorTable CreateScaledXY(dvec2 leftBottom, dvec2 rightTop, dvec2 pitch, dvec2 scannerCenter, Transform2D field2Scanner, int layers, double nominalScannerDistance, double fieldSizeZ, double measuredLayerHeight, dvec2 scaleError, dvec2 scaleCenter, InterpolationPolicy interpolationPolicy = InterpolationPolicy.Interpolation)
        {
            var errorTable = new ErrorTable(leftBottom, rightTop, pitch, scannerCenter, field2Scanner, 2, layers, interpolationPolicy);
            errorTable._nominalScannerDistance = nominalScannerDistance;
            errorTable._highestLayerHeight = 0.5 * fieldSizeZ;
            errorTable._lowestLayerHeight = -0.5 * fieldSizeZ;
            // Layers are spread evenly from -fieldSizeZ/2 to +fieldSizeZ/2: fieldSizeZ 20 with 5
            // layers gives a pitch of 5 and heights -10, -5, 0, 5, 10. With one layer this divides
            // by zero, but ComputeTable then takes the single-layer path, which never reads the
            // pitch.
            errorTable._layerPitch = fieldSizeZ / (errorTable.Layers - 1);
            errorTable._measuredLayerHeight = measuredLayerHeight;
            errorTable._scaleAtMeasuredLayer = scaleError;
            errorTable._scaleCenterAtMeasuredLayer = scaleCenter;
            return errorTable;
        }

        /// <summary>
        /// Three axes and one layer: axes 0 and 1 stay zero, and only axis 2 receives the fitted Z
        /// error.
        /// </summary>
        public static ErrorTable CreateZ(dvec2 leftBottom, dvec2 rightTop, dvec2 pitch, dvec2 scannerCenter, Transform2D field2Scanner, InterpolationPolicy interpolationPolicy = InterpolationPolicy.Interpolation)
        {
            return new ErrorTable(leftBottom, rightTop, pitch, scannerCenter, field2Scanner, 3, 1, interpolationPolicy);
        }
        #endregion constructors

        #region table manipulation
        /// <summary>
        /// Runs at the start of every computation, so cells that were active in an earlier run but
        /// are not active now end up null again.
        /// </summary>
        private void ResetTable()
        {
            for (var a = 0; a < Axes; ++a)
                for (var mag = 0; mag < Magnifications; ++mag)
                    for (var l = 0; l < Layers; ++l)
                        for (var r = 0; r < Rows; ++r)
                            for (var c = 0; c < Columns; ++c)
                                _table[a, mag, l, r, c] = null;
            if (_applyBits)
            {
                // initialize z-bits matrix with zeroes, since it won't be touched by any computations afterwards
                for (var mag = 0; mag < Magnifications; ++mag)
                    for (var l = 0; l < Layers; ++l)
                        for (var r = 0; r < Rows; ++r)
                            for (var c = 0; c < Columns; ++c)
                            {
                                _table[0, mag, l, r, c] = 0.0; //x
                                _table[1, mag, l, r, c] = 0.0; //y
                            }
            }
        }

        /// <summary>
        /// The steps run in a fixed order because each fills computation state that the next one
        /// reads. It filters the items, normalizes them, fits models, picks the best one,
        /// interpolates deviations per active cell, and finally writes and aligns the table.
        /// </summary>
        private void ComputeTable()
        {
            ResetTable();
            // Items whose rounded index falls outside the grid are ignored. If none remain, the
            // table keeps its reset values, and the statistics, models and
            // ErrorItemsAtWorkspacePositionCount keep whatever an earlier run left.
            validErrorItems = _errorItems.Where(n => (n.Column >= 0) && (n.Column < Columns) && (n.Row >= 0) && (n.Row < Rows)).ToList();
            if (validErrorItems.Count == 0)
            {
                return;
            }

            ErrorItemsAtWorkspacePositionCount = GetErrorItemsAtWorkspacePositionCount();

            #region normalize population
            // average and norm must be set before dataPoints is enumerated, since each data point
            // is (error - average) * norm.
            average = ComputeAverageErrorVector();
            norm = ComputeNormEstimation();
            #endregion normalize population

            #region initialize computations
            dataStatistics = new Statistics();
            // dataPoints is deferred. Every time the optimizer or ComputeModelDeviations walks it,
            // it is evaluated again and dataStatistics is added to again.
            dataPoints = GetDataPoints();
            modelFunction = null;
            deviationPoints = null;
            deviationPointsByCell = null;
            // Pairs the index of the best candidate so far with its statistics; -1 means none has
            // been chosen yet.
            var candidateModelIndex = (-1, (Statistics)null);
            candidateModelFunctions = new List<Func<dvec2, dvec2>>();
            candidateModelStatistics = new List<Statistics>();
            #endregion

            deviationOnActiveIndexes = new Dictionary<(int column, int row), dvec2>(); // populated after the active indexes are computed at the end of this call.

            #region Sum of Squared Errors (SSE) SSE optimization for aggregate explicit-gradient 2D functions

            EFG2D[] aggregateCoefficientCandidates;
            // Z tables fit a single model, linear in x with nothing fitted for y, because only the
            // x component carries the Z error. XY tables try linear, quadratic and cubic models in
            // EvaluateWithDefaultModel and leave the loop below with nothing to run.
            if (_applyBits)
            {
                aggregateCoefficientCandidates = new EFG2D[]
                {
                    ParametricFunctions.AggregateErrorFunctionGradient(ParametricFunctions.LinearFunctionGradient, ParametricFunctions.EmptyFunctionGradient),
                };
            }
            else
            {
                aggregateCoefficientCandidates = Array.Empty<EFG2D>();
                EvaluateWithDefaultModel();
            }

            MathNet.Numerics.LinearAlgebra.Vector<double> coefficients = null;
            for (var gf = 0; gf < aggregateCoefficientCandidates.Length; ++gf)
            {
                var initialGuess = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(aggregateCoefficientCandidates[gf].NumberOfCoefficients);
                ComputeModelAndDeviationsForEvaluationFunction(aggregateCoefficientCandidates[gf], initialGuess, out coefficients);
                // Stops trying further models once the last accepted fit has an average deviation
                // of at most 10. That statistic is kept in the units of the input errors, not in
                // normalized units.
                if (candidateModelStatistics.Count > 0 && candidateModelStatistics.Last().Average <= 10.0)
                {
                    break;
                }
            }
            #endregion

            #region determine the best candidate model deviation
            // select best candidate from aggregate explicit-gradient 2D functions SSE optimization
            for (var cm = 0; cm < candidateModelFunctions.Count; ++cm)
            {
                // Keeps the lowest average deviation. Because the comparison is strict, the
                // earlier candidate wins on a tie.
                if (((candidateModelIndex.Item1 == -1) || (candidateModelStatistics[cm].Average < candidateModelIndex.Item2.Average)))
                {
                    candidateModelIndex = (cm, candidateModelStatistics[cm]);
                    modelFunction = candidateModelFunctions[cm];
                }
            }

            // Reached only when every fit ran out of iterations: that is the one failure
            // ComputeModelAndDeviationsForEvaluationFunction absorbs, and any other exception has
            // already propagated.
            if (modelFunction == null)
            {
                // This exception is raised thay actually missed some errors while optimization. Which mean this function should be overhauled.
                throw new ArithmeticException("The optimization procedure could not determine a model function fitting the errors provided.");
            }

            // The relative deviation divides the model's average deviation by the average error
            // length of the input data.
            Calibrations.MarkerAPI.Logger.Info(String.Join(" ",
                String.Format("Model function {0} has been selected.", candidateModelIndex.Item1),
                String.Format("Average deviation from model: {0};", candidateModelIndex.Item2.Average),
                String.Format("Relative deviation: {0};", (candidateModelIndex.Item2.Average / dataStatistics.Average)),
                String.Format("Max deviation: {0}.", candidateModelIndex.Item2.Maximum)));
            #endregion

            #region interpolate deviations in active cells of the origin table
            // GetActiveIndexes also sets interpolationSubareaSize, which
            // ComputeDeviationOnActiveIndex needs in the loop below.
            activeIndexes = GetActiveIndexes();

            foreach (var ai in activeIndexes)
            {
                deviationOnActiveIndexes[ai] = ComputeDeviationOnActiveIndex(ai.column, ai.row, interpolationSubareaSize);
            }

            // Cells outside the active set count as zero deviation, so bilinear lookups at the
            // edge of the active area blend toward the pure model.
            deviationFunction = (column, row) =>
            {
                dvec2 devfun;
                return deviationOnActiveIndexes.TryGetValue((column, row), out devfun) ? devfun : dvec2.Zero;
            };
            #endregion interpolate deviations in active cells of the origin table

            #region compose final error correction map with scale correction map and pad the error correction boundaries with zero

            // Multi-layer tables come only from CreateScaledXY and need its scale settings.
            // Single-layer tables write the correction at each active cell directly.
            if (Layers > 1)
                ComputeErrorAndScalingCorrections();
            else
                // Compute the error table entries of the origin table
                ComputeErrorCorrections();

            // Apply alignment transformation offset and rotation.
            AlignCorrections();
            #endregion
        }
        #endregion table manipulation

        #region function definitions and estimators
        #region maximum likelihood optimization for aggregate explicit gradient functions
        /// <summary>
        /// Per-axis polynomial models, each giving its value and its partial derivative by every
        /// coefficient, plus the builder that pairs two such models into one 2D model.
        /// </summary>
        private class ParametricFunctions
        {
            /// <summary>
            /// Concatenates the coefficients as [x-model coefficients, y-model coefficients]; two
            /// linear models, for example, give 6 coefficients, with x using 0..2 and y using 3..5.
            /// The returned functions share the coefficientsX, coefficientsY, gradientX and
            /// gradientY buffers, so they must not be evaluated from several threads at once.
            /// </summary>
            public static EFG2D AggregateErrorFunctionGradient(EFG1D efcX, EFG1D efcY)
            {
                var numberOfCoefficients = efcX.NumberOfCoefficients + efcY.NumberOfCoefficients;
                var coefficientsX = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(efcX.NumberOfCoefficients);
                var coefficientsY = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(efcY.NumberOfCoefficients);
                MathNet.Numerics.LinearAlgebra.Vector<double> gradientX = null, gradientY = null;

                // Splits the combined vector into the two per-axis buffers before each evaluation.
                void CopyCoefficients(MathNet.Numerics.LinearAlgebra.Vector<double> coefficients)
                {
                    for (int i = 0; i < efcX.NumberOfCoefficients; ++i)
                    {
                        coefficientsX[i] = coefficients[i];
                    }
                    for (int i = 0; i < efcY.NumberOfCoefficients; ++i)
                    {
                        coefficientsY[i] = coefficients[efcX.NumberOfCoefficients + i];
                    }
                }

                void ComputeGradients(MathNet.Numerics.LinearAlgebra.Vector<double> coefficients, dvec2 position)
                {
                    gradientX = efcX.Gradient(coefficients, position);
                    gradientY = efcY.Gradient(coefficients, position);
                }

                // The gradient has one row per coefficient and one column per output: column 0
                // holds the x output's partials and column 1 the y output's. The cross terms are
                // zero because each output depends only on its own coefficients. An axis with no
                // coefficients, such as EmptyFunctionGradient, adds no rows, so its null gradient
                // is never indexed.
                return new EFG2D
                {
                    NumberOfCoefficients = numberOfCoefficients,
                    Function = (coefficients, position) =>
                    {
                        CopyCoefficients(coefficients);
                        return new dvec2(efcX.Function(coefficientsX, position), efcY.Function(coefficientsY, position));
                    },
                    Gradient = (coefficients, position) =>
                    {
                        CopyCoefficients(coefficients);
                        ComputeGradients(coefficients, position);
                        var gradient = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.Dense(numberOfCoefficients, 2);
                        for (var i = 0; i < efcX.NumberOfCoefficients; ++i)
                        {
                            gradient[i, 0] = gradientX[i];
                            gradient[i, 1] = 0.0;
                        }
                        for (var i = 0; i < efcY.NumberOfCoefficients; ++i)
                        {
                            gradient[i + efcX.NumberOfCoefficients, 0] = 0.0;
                            gradient[i + efcX.NumberOfCoefficients, 1] = gradientY[i];
                        }

                        return gradient;
                    },
                };
            }

            /// <summary>
            /// using the method of least squares SSE (sum square-error) we can compute the optimum coefficients for function models
            /// by transforming our optimization problem using the explicit gradients; setting the gradient to zero and find the coefficients
            /// that minimize the function (assuming our error is minimized with respect to correct coefficients - standard convex minimization procedure)
            /// </summary>
            public static Func<IEnumerable<(dvec2 position, dvec2 error)>, Func<MathNet.Numerics.LinearAlgebra.Vector<double>, dvec2, dvec2>, Func<MathNet.Numerics.LinearAlgebra.Vector<double>, dvec2, MathNet.Numerics.LinearAlgebra.Matrix<double>>,
            Func<MathNet.Numerics.LinearAlgebra.Vector<double>, (double error, MathNet.Numerics.LinearAlgebra.Vector<double> gradient)>> SseOptimizationTransform = (dataPoints, func, gradient) =>
            {
                (double error, MathNet.Numerics.LinearAlgebra.Vector<double> gradient) OptimizationFunctionGradient(MathNet.Numerics.LinearAlgebra.Vector<double> coefficients)
                {
                    // Returns the sum of squared distances between predicted and given errors,
                    // together with its gradient: 2 * ((fx - dx) * dfx/dc + (fy - dy) * dfy/dc),
                    // summed over the points for each coefficient c. Each call walks dataPoints
                    // once more.
                    var g = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(coefficients.Count);
                    var e = 0.0;
                    foreach (var (position, deviation) in dataPoints)
                    {
                        var predictedDeviation = func(coefficients, position);
                        var functionGradient = gradient(coefficients, position);
                        var errorVector = predictedDeviation - deviation;
                        e += errorVector.LengthSqr;

                        for (var c = 0; c < coefficients.Count; ++c)
                        {
                            g[c] += 2.0 * (errorVector.x * functionGradient[c, 0] + errorVector.y * functionGradient[c, 1]);
                        }
                    }

                    var rmse = Math.Sqrt(e / dataPoints.Count());
                    return (e, g);
                }
                return OptimizationFunctionGradient;
            };

            /// <summary>
            /// Model for an axis that is not fitted: its value is 0 and it has no coefficients.
            /// </summary>
            public static EFG1D EmptyFunctionGradient = new EFG1D()
            {
                NumberOfCoefficients = 0,
                Function = (coefficients, position) => 0.0,
                Gradient = (coefficients, position) => null
            };

            /// <summary>
            /// c0 * x + c1 * y + c2. Its gradient depends only on the position, not on the
            /// coefficients.
            /// </summary>
            public static EFG1D LinearFunctionGradient = new EFG1D()
            {
                NumberOfCoefficients = 3,
                Function = (coefficients, position) => coefficients[0] * position.x + coefficients[1] * position.y + coefficients[2],
                Gradient = (coefficients, position) =>
                {
                    var gradient = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(3);
                    gradient[0] = position.x;
                    gradient[1] = position.y;
                    gradient[2] = 1.0;
                    return gradient;
                }
            };

            /// <summary>
            /// Coefficient order is x², y², xy, x, y, 1. EvaluateWithDefaultModel relies on this
            /// order when it seeds the quadratic fit from the linear one.
            /// </summary>
            public static EFG1D QuadraticFunctionGradient = new EFG1D()
            {
                NumberOfCoefficients = 6,
                Function = (coefficients, position) =>
                {
                    return coefficients[0] * position.x * position.x + coefficients[1] * position.y * position.y
                    + coefficients[2] * position.x * position.y + coefficients[3] * position.x + coefficients[4] * position.y
                    + coefficients[5];
                },
                Gradient = (coefficients, position) =>
                {
                    var gradient = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(6);
                    gradient[0] = position.x * position.x;
                    gradient[1] = position.y * position.y;
                    gradient[2] = position.x * position.y;
                    gradient[3] = position.x;
                    gradient[4] = position.y;
                    gradient[5] = 1.0;
                    return gradient;
                }
            };

            /// <summary>
            /// Coefficient order is x³, x²y, xy², y³, x², xy, y², x, y, 1. The last six hold the
            /// quadratic terms in a different order, which EvaluateWithDefaultModel maps when it
            /// seeds the cubic fit.
            /// </summary>
            public static EFG1D CubicFunctionGradient = new EFG1D()
            {
                NumberOfCoefficients = 10,
                Function = (coefficients, position) =>
                {
                    var xSqr = position.x * position.x;
                    var ySqr = position.y * position.y;
                    return coefficients[0] * xSqr * position.x + coefficients[1] * xSqr * position.y + coefficients[2] * position.x * ySqr + coefficients[3] * ySqr * position.y
                        + coefficients[4] * xSqr + coefficients[5] * position.x * position.y + coefficients[6] * ySqr + coefficients[7] * position.x + coefficients[8] * position.y
                        + coefficients[9];
                },
                Gradient = (coefficients, position) =>
                {
                    var xSqr = position.x * position.x;
                    var ySqr = position.y * position.y;
                    var gradient = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(10);
                    gradient[0] = xSqr * position.x;
                    gradient[1] = xSqr * position.y;
                    gradient[2] = position.x * ySqr;
                    gradient[3] = ySqr * position.y;
                    gradient[4] = xSqr;
                    gradient[5] = position.x * position.y;
                    gradient[6] = ySqr;
                    gradient[7] = position.x;
                    gradient[8] = position.y;
                    gradient[9] = 1.0;
                    return gradient;
                }
            };
        }
        #endregion maximum likelihood estimation

        /// <summary>
        /// This call computes the model function with the given parameters and compares the result
        /// of applying the model function with the error transform - which it models.
        /// Sets the error table based on the computed best models.
        /// </summary>
        private void ComputeModelAndDeviationsForEvaluationFunction(EFG2D optimizationFunction, MathNet.Numerics.LinearAlgebra.Vector<double> initialGuess, out MathNet.Numerics.LinearAlgebra.Vector<double> coefficients)
        {
            // The attempt number is one-based and counts only candidates already accepted, so a
            // failed attempt shares its number with the next one.
            var candidateModelIndex = candidateModelFunctions.Count + 1;
            Func<dvec2, dvec2> modelFunction = null;
            Statistics modelStatistics = null;
            // Pre-set to zeros of the right length, so a caller that seeds the next model from
            // this result gets a zero guess after a failed fit.
            coefficients = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(optimizationFunction.NumberOfCoefficients);
            try
            {
                (modelFunction, coefficients) = ComputeModelFunctionForOptimizationFunction(optimizationFunction, initialGuess);
                modelStatistics = ComputeModelDeviations(modelFunction);
            }
            catch (MathNet.Numerics.Optimization.MaximumIterationsException ex)
            {
                // An iteration-limit failure drops only this candidate; the rethrow below lets any
                // other exception stop the whole computation.
                Console.WriteLine(String.Format("Attempt {0}. ", candidateModelIndex) + ex.Message);
                Calibrations.MarkerAPI.Logger.Info(String.Format("Attempt {0}. ", candidateModelIndex) + ex.Message);
                return;
            }
            catch (Exception)
            {
                throw;
            }

            Calibrations.MarkerAPI.Logger.Info(String.Join(" ",
                String.Format("Attempt {0}, coefficients found succesfully.", candidateModelIndex),
                String.Format("Average deviation from model: {0};", modelStatistics.Average),
                String.Format("Max deviation: {0}.", modelStatistics.Maximum)));

            // Functions and statistics are appended in pairs, so one index addresses both lists.
            candidateModelFunctions.Add(modelFunction);
            candidateModelStatistics.Add(modelStatistics);
        }

        /// <summary>
        /// Fits linear, then quadratic, then cubic models to both axes, seeding each fit from the
        /// previous coefficients. It stops early once a fit's average deviation is at most 10.
        /// </summary>
        private void EvaluateWithDefaultModel()
        {
            EFG2D[] aggregateDefaultCoefficientcandidates = {
                ParametricFunctions.AggregateErrorFunctionGradient(ParametricFunctions.LinearFunctionGradient, ParametricFunctions.LinearFunctionGradient),
                ParametricFunctions.AggregateErrorFunctionGradient(ParametricFunctions.QuadraticFunctionGradient, ParametricFunctions.QuadraticFunctionGradient),
                ParametricFunctions.AggregateErrorFunctionGradient(ParametricFunctions.CubicFunctionGradient, ParametricFunctions.CubicFunctionGradient) };

            MathNet.Numerics.LinearAlgebra.Vector<double> coefficients = null;
            for (var gf = 0; gf < aggregateDefaultCoefficientcandidates.Length; ++gf)
            {
                var initialGuess = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(aggregateDefaultCoefficientcandidates[gf].NumberOfCoefficients);
                if (gf == 1)
                {
                    // Maps the linear result [ax, bx, cx, ay, by, cy] to the x, y and constant
                    // slots of each quadratic, indexes 3..5 and 9..11. The quadratic terms start
                    // at 0.
                    initialGuess = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(new double[] { 0, 0, 0, coefficients[0], coefficients[1], coefficients[2], 0, 0, 0, coefficients[3], coefficients[4], coefficients[5] });
                }
                else if (gf == 2)
                {
                    // Maps each quadratic's x², y², xy, x, y, 1 to cubic slots 4, 6, 5, 7, 8, 9
                    // for x and 14, 16, 15, 17, 18, 19 for y. The cubic terms start at 0.
                    initialGuess = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(new double[] { 0, 0, 0, 0, coefficients[0], coefficients[2], coefficients[1], coefficients[3], coefficients[4], coefficients[5], 0, 0, 0, 0, coefficients[6], coefficients[8], coefficients[7], coefficients[9], coefficients[10], coefficients[11] });
                }
                ComputeModelAndDeviationsForEvaluationFunction(aggregateDefaultCoefficientcandidates[gf], initialGuess, out coefficients);
                if (candidateModelStatistics.Count > 0 && candidateModelStatistics.Last().Average <= 10.0)
                {
                    break;
                }
            }
        }

        #endregion function definitions and estimators

        #region range adjustments
        /// <summary>
        /// Resets the alignment to identity, then applies the argument's rotation and offset. None
        /// of the alignment methods marks the table stale, so a change takes effect only at the
        /// next computation, which follows the next SetError call or the first read.
        /// </summary>
        public void SetAlignmentTransform(RigidTransform2D alignmentTransform)
        {
            _alignmentTransform.SetIdentity();
            _alignmentTransform.Rotate(alignmentTransform.Rotation);
            _alignmentTransform.Translate(alignmentTransform.Offset);
        }

        /// <summary>
        /// Rotate and Translate add onto the current alignment instead of replacing it.
        /// </summary>
        public void Rotate(double angle)
        {
            _alignmentTransform.Rotate(angle);
        }

        public void Translate(dvec2 offset)
        {
            _alignmentTransform.Translate(offset);
        }
        #endregion

        #region getters
        public dvec2 ToScannerPosition(int tableColumn, int tableRow)
        {
            return ToScannerPosition(new dvec2(tableColumn, tableRow));
        }

        /// <summary>
        /// Converts a grid index to a scanner position component by component: LeftBottom (-50,
        /// -50), Pitch (10, 10) and index (3, 2) give (-20, -30). Fractional indexes are accepted.
        /// </summary>
        public dvec2 ToScannerPosition(dvec2 gridPosition)
        {
            return _scannerDims.Pitch * gridPosition + _scannerDims.LeftBottom;
        }

        public dvec2 ToWorkspacePosition(int tableColumn, int tableRow)
        {
            return ToWorkspacePosition(new dvec2(tableColumn, tableRow));
        }

        /// <summary>
        /// Maps back through the inverse of Workspace2Scanner, which is recomputed on every call.
        /// </summary>
        public dvec2 ToWorkspacePosition(dvec2 gridPosition)
        {
            return Workspace2Scanner.Inverse().Transform(ToScannerPosition(gridPosition));
        }

        /// <summary>
        /// Computes the table if stale, checks that the layer lies in 0..Layers-1, then lists cells
        /// column by column, skipping any cell with a null on any axis. For Z tables axes 0 and 1
        /// are zero, so a cell is listed exactly when axis 2 has a value.
        /// </summary>
        public List<(int column, int row, double[] correction)> GetValidTableEntriesAtLayer(int layer)
        {
            #region check/complete table, throw exceptions

            if (!_isValid)
            {
                ComputeTable();
                _isValid = true;
            }
            if (layer < 0)
                throw new InvalidOperationException(String.Format("The layer number must be positive, layer {0} requested instead.", layer));
            if (!(Layers > layer))
                throw new InvalidOperationException(String.Format("Data from layer {0} was requested, but the error table contains {1} layers.", layer, Layers));
            #endregion

            var corrections = new List<(int column, int row, double[] correction)>();
            for (int column = 0; column < Columns; ++column)
            {
                for (int row = 0; row < Rows; ++row)
                {
                    if (Enumerable.Range(0, Axes).Any(axis => !Table[axis, 0, layer, row, column].HasValue))
                    {
                        continue;
                    }
                    var correction = Enumerable.Range(0, Axes).Select(axis => (double)Table[axis, 0, layer, row, column]).ToArray();
                    corrections.Add((column, row, correction));
                }
            }
            return corrections;
        }

        #endregion getters

        #region setter
        /// <summary>
        /// Turns a scanner position into a fractional grid index: (-25, 0) with LeftBottom (-50,
        /// -50) and Pitch (10, 10) becomes (2.5, 5). No range check happens here, because
        /// ComputeTable drops items outside the grid. Items accumulate, and several items in one
        /// cell are all kept.
        /// </summary>
        private void SetError(dvec2 scanner, dvec2 error)
        {
            var indexF = new dvec2((scanner.x - _scannerDims.LeftBottom.x) / _scannerDims.Pitch.x, (scanner.y - _scannerDims.LeftBottom.y) / _scannerDims.Pitch.y);
            var item = new ErrorItem { GridPosition = indexF, Error = error };
            _errorItems.Add(item);
            _isValid = false;
        }

        /// <summary>
        /// The error is a displacement, so only the linear part of Workspace2Scanner turns it. The
        /// position gets the full transform, offset included.
        /// </summary>
        public void SetErrorXY(dvec2 workspace, dvec2 error)
        {
            var corrWs = Workspace2Scanner.TransformWithoutTranslation(error);
            var workspaceInScanner = Workspace2Scanner.Transform(workspace);
            SetError(workspaceInScanner, corrWs);
        }

        /// <summary>
        /// The Z error goes into both components, and the later Z steps read only x.
        /// </summary>
        public void SetErrorZ(dvec2 workspace, double error)
        {
            var workspaceInScanner = Workspace2Scanner.Transform(workspace);
            SetError(workspaceInScanner, new dvec2(error));
        }
        #endregion setters

        #region other operations
        /// <summary>
        /// Z tables go through ApplyBitErrors and XY tables through ApplyErrors, each given the
        /// scanner box corners. Reading Table here computes the table if it is stale.
        /// </summary>
        public void Apply(FieldCorrection fieldCorrection)
        {
            Calibrations.MarkerAPI.Logger.Info("Applying correction table: Columns=" + Columns + ", Rows=" + Rows + " to field (in scanner coordinates): " +
                                                "LeftBottom=(" + _scannerDims.LeftBottom + "), RightTop=(" + _scannerDims.RightTop + "), Pitch=(" + _scannerDims.Pitch + ")");

            if (_applyBits)
            {
                fieldCorrection.ApplyBitErrors(Table, null, null, _scannerDims.LeftBottom, _scannerDims.RightTop, true);
            }
            else
            {
                fieldCorrection.ApplyErrors(_scannerDims.LeftBottom, _scannerDims.RightTop, Table);
            }
            // If we are far away from the limits when clipping, limit back to the safety value.
            if (fieldCorrection.ExceedsLimit())
                fieldCorrection.ClipCorrections();
        }

        /// <summary>
        /// The first line holds the workspace rectangle, pitch, scanner center, the 2x2 matrix, the
        /// offset and the axis count. Then one line per table row follows, looping over axis,
        /// magnification and layer in that order. Numbers are written in the invariant culture, and null
        /// cells as empty fields.
        /// </summary>
        public void Save(string filepath)
        {
            using (var sw = new System.IO.StreamWriter(filepath))
            {
                // The header holds 15 numbers, with Axes written as a number too. LoadTableValues
                // skips this line, so within this class it is informational only.
                sw.WriteLine(string.Join(",", new double[] { WorkspaceLeftBottom.x, WorkspaceLeftBottom.y, WorkspaceRightTop.x, WorkspaceRightTop.y, WorkspacePitch.x, WorkspacePitch.y, ScannerCenter.x, ScannerCenter.y,
                                                             Field2Scanner[0,0], Field2Scanner[0,1], Field2Scanner[1,0], Field2Scanner[1,1], Field2Scanner[0], Field2Scanner[1],
                                                             Axes }.Select(n => n.ToString("R", CultureInfo.InvariantCulture))));
                for (int a = 0; a < Axes; ++a)
                {
                    for (int mag = 0; mag < Magnifications; ++mag)
                    {
                        for (int l = 0; l < Layers; ++l)
                        {
                            // One line per grid row with Columns fields; a null prints as an empty
                            // field between commas.
                            for (int r = 0; r < Rows; ++r)
                                sw.WriteLine(string.Join(",", Enumerable.Range(0, Columns).Select(column => Table[a, mag, l, r, column]?.ToString("R", CultureInfo.InvariantCulture))));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the layout written by Save into the existing array. The header is not checked, so
        /// the table must have been built with the same dimensions as the file; a missing line or a
        /// row shorter than Columns raises an exception. Marking the table valid stops a later read
        /// from recomputing over the loaded values.
        /// </summary>
        public void LoadTableValues(string filepath)
        {
            using (var sw = new System.IO.StreamReader(filepath))
            {
                sw.ReadLine();//skip first line - info about table dims
                for (var a = 0; a < Axes; ++a)
                {
                    for (var mag = 0; mag < Magnifications; ++mag)
                    {
                        for (var l = 0; l < Layers; ++l)
                        {
                            for (var row = 0; row < Rows; ++row)
                            {
                                // An empty field becomes null; anything else is parsed in the
                                // invariant culture.
                                var values = sw.ReadLine().Split(new char[] { ',' }).Select(n => n.Length == 0 ? (double?)null : double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
                                for (var col = 0; col < Columns; ++col)
                                    _table[a, mag, l, row, col] = values[col];
                            }
                        }
                    }
                }
                _isValid = true;
            }
        }

        public MeasurementTable ConvertToMeasurementTable(dvec2 fieldSize)
        {
            if (!SupportsConversionToMeasurementTable)
                throw new NotSupportedException("Conversion to measurement table is not supported for the supplied error type. If you need this functionality please contact OBNELIN.");
            // The offset is the center of the scanner box.
            var offset = ScannerLeftBottom + 0.5 * (ScannerRightTop - ScannerLeftBottom);

            var table = new MeasurementTable()
            {
                FieldParameter = new FieldParameter()
                {
                    Columns = Columns,
                    Rows = Rows,
                    FieldSizeX = fieldSize.x,
                    FieldSizeY = fieldSize.y,
                    SubFieldSizeX = ScannerRightTop.x - ScannerLeftBottom.x,
                    SubFieldSizeY = ScannerRightTop.y - ScannerLeftBottom.y,
                    OffsetX = offset.x,
                    OffsetY = offset.y
                }
            };
            // A sub field is used when the scanner box is smaller than the given field size on
            // either axis.
            table.FieldParameter.UseSubField = table.FieldParameter.SubFieldSizeX < table.FieldParameter.FieldSizeX || table.FieldParameter.SubFieldSizeY < table.FieldParameter.FieldSizeY;
            // Raster positions start at minus half the sub field, or of the whole field, so the
            // grid is centred on zero: with a sub field 100 wide and pitch 10, column 3 lies at
            // -50 + 30 = -20.
            var fieldLeftBottom = -0.5 * (table.FieldParameter.UseSubField ? new dvec2(table.FieldParameter.SubFieldSizeX, table.FieldParameter.SubFieldSizeY) : new dvec2(table.FieldParameter.FieldSizeX, table.FieldParameter.FieldSizeY));

            // Holds absolute corrected positions: the raster position plus the correction, or NaN
            // where the table has no value. The third axis is never written and stays at zero.
            var data = new double[3, Magnifications, Layers, Rows, Columns];
            for (int magnification = 0; magnification < Magnifications; ++magnification)
            {
                for (int l = 0; l < Layers; ++l)
                {
                    for (int column = 0; column < Columns; ++column)
                    {
                        for (int row = 0; row < Rows; ++row)
                        {
                            var rasterPositionInScanner = fieldLeftBottom + new dvec2(column * ScannerPitch.x, row * ScannerPitch.y);
                            var xCorrection = Table[0, magnification, l, row, column];
                            var yCorrection = Table[1, magnification, l, row, column];
                            data[0, magnification, l, row, column] = xCorrection.HasValue ? rasterPositionInScanner.x + xCorrection.Value : Double.NaN;
                            data[1, magnification, l, row, column] = yCorrection.HasValue ? rasterPositionInScanner.y + yCorrection.Value : Double.NaN;
                        }
                    }
                }
            }

            table.SetData(data);
            return table;
        }
        #endregion other operations

        /// <summary>
        /// Rounds to the nearest workspace grid point.
        /// </summary>
        public (int, int) ConvertTableGridpositionToWorkspaceGridposition(int column, int row)
        {
            var workspacePosition = ToWorkspacePosition(column, row);
            return ((int)Math.Round((workspacePosition.x - _workspaceDims.LeftBottom.x) / _workspaceDims.Pitch.x),
                    (int)Math.Round((workspacePosition.y - _workspaceDims.LeftBottom.y) / _workspaceDims.Pitch.y));
        }

        public override string ToString()
        {
            return string.Format("Columns={0}, Rows={1}, LeftBottom=({2}), RightTop=({3}), Pitch=({4}), {5} error item(s)", Columns, Rows, _workspaceDims.LeftBottom, _workspaceDims.RightTop, _workspaceDims.Pitch, _errorItems.Count);
        }

        /// <summary>
        /// Bounds are inclusive and the order is column-major: (0, 1, 0, 2) yields (0,0), (0,1),
        /// (0,2), (1,0), (1,1), (1,2). The sequence is deferred and rebuilt on each enumeration.
        /// </summary>
        internal static IEnumerable<(int, int)> GridIndexes(int left, int right, int bottom, int top)
        {
            return Enumerable.Range(left, (right - left + 1)).SelectMany(column => Enumerable.Range(bottom, top - bottom + 1).Select(row => (column, row)));
        }

        /// <summary>
        /// Clamp(0, 9, 12) is 9 and Clamp(0, 9, -3) is 0.
        /// </summary>
        internal static int Clamp(int floor, int ceiling, int val) => Math.Max(floor, Math.Min(ceiling, val));
    }
}
