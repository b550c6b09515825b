// Stand-in for the marking host's correction library, the part the Multi Point Editor uses: tables of board commands
// in bits (X and Y span 2^20 bits over the field, Z 2^20 bits over the lens travel; power tables hold factors) per
// axis, magnification, layer, row and column, and the plain operations on them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GlmSharp;
using OBNELIN.SPICE3;
using OBNELIN.SPICE3.Utils;

namespace OBNELIN.Marker.Corrections
{
    public partial class FieldCorrection
    {
        private const double FullScale = 1 << 20;
        private bool _hasValidCorrections;

        /// <summary>An empty 65 × 65 table of the given type.</summary>
        public FieldCorrection(CorrectionType correctionType)
        {
            Init(correctionType, new OpticalParameters(), 65, 65, 1, 1);
        }

        public static FieldCorrection Create(CorrectionType correctionType, int rows, int columns) => Create(correctionType, rows, columns, 1);

        public static FieldCorrection Create(CorrectionType correctionType, int rows, int columns, int layers)
        {
            var fieldCorrection = new FieldCorrection(correctionType);
            fieldCorrection.Init(correctionType, new OpticalParameters(), rows, columns, layers, 1);
            return fieldCorrection;
        }

        /// <summary>A table of the grid and field the optical parameters give, every node at its nominal position.</summary>
        public static FieldCorrection Create(CorrectionType correctionType, OpticalParameters opticalParameters)
        {
            var fieldCorrection = new FieldCorrection(correctionType);
            fieldCorrection.Init(correctionType, opticalParameters, opticalParameters.YLayers.ToLayerCount(), opticalParameters.XLayers.ToLayerCount(),
                opticalParameters.ZLayers.ToLayerCount(), opticalParameters.MLayers.ToLayerCount());
            fieldCorrection._hasValidCorrections = true;
            return fieldCorrection;
        }

        public int Axes => Values.GetLength(0);
        public int ActiveLayer { get; set; }
        public int ActiveMagnification { get; set; }
        public bool HasMagnificationAxis => CorrectionType != CorrectionType.Pc3 && ScannerConfig.HasOpticalZoom(OpticalParam.HeadFormat);
        public bool HasSensorAxis => CorrectionType != CorrectionType.Pc3 && ScannerConfig.IsExtended(OpticalParam.HeadFormat);
        public bool HasAuxiliaryAxis => CorrectionType != CorrectionType.Pc3 && ScannerConfig.HasAuxiliary(OpticalParam.HeadFormat);
        public int AxisSensor => HasMagnificationAxis ? 4 : 3;
        public int AxisAuxiliary => AxisSensor + (HasSensorAxis ? 1 : 0);

        /// <summary>Whether the table was loaded, imported or calculated rather than only laid out.</summary>
        public bool HasValidCorrections => _hasValidCorrections;

        public double MaxLensTravel { get => OpticalParam.MaxLensTravel; set => OpticalParam.MaxLensTravel = value; }
        public double MaxAngleX { get => OpticalParam.MaxAngleX; set => OpticalParam.MaxAngleX = value; }
        public double MaxAngleY { get => OpticalParam.MaxAngleY; set => OpticalParam.MaxAngleY = value; }
        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();
        public string ExtraInfo { get; set; } = "";

        public double this[int axis, int magnification, int layer, int row, int column]
        {
            get => Values[axis, magnification, layer, row, column];
            set => Values[axis, magnification, layer, row, column] = value;
        }

        public double this[int axis, int layer, int row, int column]
        {
            get => Values[axis, ActiveMagnification, layer, row, column];
            set => Values[axis, ActiveMagnification, layer, row, column] = value;
        }

        public double this[int axis, int row, int column]
        {
            get => Values[axis, ActiveMagnification, ActiveLayer, row, column];
            set => Values[axis, ActiveMagnification, ActiveLayer, row, column] = value;
        }

        /// <summary>All axes of a node of the active layer and magnification.</summary>
        public double[] this[int row, int column] => Enumerable.Range(0, Axes).Select(a => this[a, row, column]).ToArray();

        public void Load(string path)
        {
            Read(path);
            OpticalParam.XLayers = (LAYERS)Columns;
            OpticalParam.YLayers = (LAYERS)Rows;
            OpticalParam.ZLayers = (LAYERS)Layers;
            OpticalParam.MLayers = (LAYERS)Magnifications;
            _hasValidCorrections = true;
            ActiveLayer = ActiveMagnification = 0;
        }

        /// <summary>Reads the companion info file (text) as the table's extra information.</summary>
        public void LoadInfo(string path) => ExtraInfo = File.ReadAllText(path);

        /// <summary>
        /// Reads a table in the stand-in's plain import format: one line per node, "row column value…" (bits, one value
        /// per axis); lines starting with '#' are comments.
        /// </summary>
        public void Import(string path)
        {
            var nodes = File.ReadAllLines(path).Where(n => n.Trim() != "" && !n.StartsWith("#"))
                .Select(n => n.Split(new[] { ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray())
                .ToList();
            int rows = (int)nodes.Max(n => n[0]) + 1, columns = (int)nodes.Max(n => n[1]) + 1, axes = nodes.Max(n => n.Length) - 2;
            Values = new double[axes, 1, 1, rows, columns];
            foreach (var node in nodes)
                for (int a = 0; a < node.Length - 2; a++)
                    Values[a, 0, 0, (int)node[0], (int)node[1]] = node[a + 2];
            OpticalParam.XLayers = (LAYERS)columns;
            OpticalParam.YLayers = (LAYERS)rows;
            OpticalParam.ZLayers = LAYERS.DEFAULT;
            _hasValidCorrections = true;
            ActiveLayer = ActiveMagnification = 0;
        }

        /// <summary>One axis of the active layer and magnification, [row, column].</summary>
        public double[,] ToArray(int axis)
        {
            var array = new double[Rows, Columns];
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Columns; c++)
                    array[r, c] = this[axis, r, c];
            return array;
        }

        /// <summary>Nominal position (µm) of a node.</summary>
        public double[] ToPosition(int row, int column)
        {
            var position = NodePosition(row, column);
            return new[] { position.x, position.y };
        }

        /// <summary>Z bits per µm of height at z: the Z axis' mean slope between the layers around z, or over the lens travel.</summary>
        public double GetApproximateConversionFactorZ(double z)
        {
            if (Layers < 2)
                return double.IsNaN(MaxLensTravel) ? 1 : (FullScale - 1) / MaxLensTravel;
            int l = Math.Max(0, Math.Min(Layers - 2, (int)Math.Floor((z - LayerHeight(0)) / (LayerHeight(1) - LayerHeight(0)))));
            return Math.Abs(MeanSlope(2, l, l + 1)) / (LayerHeight(l + 1) - LayerHeight(l));
        }

        /// <summary>Rotates (radians), scales and shifts (µm) the X and Y commands about the field centre.</summary>
        public void ApplyTransformation(double rotation, dvec2 scale, dvec2 offset) => ForEachXY(p => (p * scale).Rotated(rotation) + offset * BitsPerMicronXY);

        public void ApplyOffset(double[] offset) => ApplyTransformation(0, new dvec2(1, 1), new dvec2(offset[0], offset[1]));

        public void ApplyRotation(double angle) => ApplyTransformation(angle, new dvec2(1, 1), dvec2.Zero);

        public void ApplyScale(double scaleX, double scaleY) => ApplyTransformation(0, new dvec2(scaleX, scaleY), dvec2.Zero);

        /// <summary>Scales the axis by a factor running linearly from near (negative side) to far along the other axis.</summary>
        public void ApplyTrapezoid(double scaleNear, double scaleFar, int axis) => ForEachXY(p =>
        {
            var t = axis == 0 ? p.y / FullScale + 0.5 : p.x / FullScale + 0.5;
            var factor = scaleNear + (scaleFar - scaleNear) * t;
            return axis == 0 ? new dvec2(p.x * factor, p.y) : new dvec2(p.x, p.y * factor);
        });

        /// <summary>
        /// Evens out a barrel or pincushion: widths measured (µm) at the bottom, centre and top, heights at the left,
        /// centre and right are interpolated quadratically across the field, and each node is scaled by nominal / measured.
        /// </summary>
        public void ApplyBarrel(double widthCenter, double widthBottom, double widthTop, double heightCenter, double heightLeft, double heightRight) => ForEachXY(p =>
        {
            double Quadratic(double low, double center, double high, double t) => center + (high - low) / 2 * t + ((high + low) / 2 - center) * t * t;
            var u = 2 * p.x / FullScale;
            var v = 2 * p.y / FullScale;
            return new dvec2(p.x * FieldSizeX / Quadratic(widthBottom, widthCenter, widthTop, v), p.y * FieldSizeY / Quadratic(heightLeft, heightCenter, heightRight, u));
        });

        /// <summary>Compensates position errors (µm) measured over the whole field.</summary>
        public void ApplyErrors(double?[,,,,] errors, double[] layersSelected, double[] magnificationsSelected) =>
            ApplyErrors(new dvec2(-FieldSizeX / 2, -FieldSizeY / 2), new dvec2(FieldSizeX / 2, FieldSizeY / 2), errors, layersSelected, magnificationsSelected);

        /// <summary>Compensates position errors (µm) measured on a grid spanning bottomLeft..topRight.</summary>
        public void ApplyErrors(dvec2 bottomLeft, dvec2 topRight, double?[,,,,] errors, double[] layersSelected, double[] magnificationsSelected) =>
            Apply(errors, ToIndexes(layersSelected), ToIndexes(magnificationsSelected), bottomLeft, topRight, true, a => a < 2 ? 1 / BitsPerMicronXY : 1 / BitsPerMicronLensTravel);

        /// <summary>Compensates errors given in bits, over the given rectangle or the whole field.</summary>
        public void ApplyBitErrors(double?[,,,,] errors, double[] layersSelected, double[] magnificationsSelected, dvec2? bottomLeft, dvec2? topRight) =>
            Apply(errors, ToIndexes(layersSelected), ToIndexes(magnificationsSelected), bottomLeft ?? new dvec2(-FieldSizeX / 2, -FieldSizeY / 2),
                topRight ?? new dvec2(FieldSizeX / 2, FieldSizeY / 2), true, a => 1);

        /// <summary>
        /// Divides each power factor by the measured relative power (1: as wanted) of its node; factors are limited to 4.
        /// Returns whether any was limited.
        /// </summary>
        public bool ApplyPowerErrors(double?[,,,,] powerErrors)
        {
            var clipped = false;
            for (int a = 0; a < Math.Min(Axes, powerErrors.GetLength(0)); a++)
                for (int m = 0; m < Magnifications; m++)
                    for (int l = 0; l < Layers; l++)
                        for (int r = 0; r < Rows; r++)
                            for (int c = 0; c < Columns; c++)
                            {
                                var measured = Sample(powerErrors, a, Math.Min(m, powerErrors.GetLength(1) - 1), Math.Min(l, powerErrors.GetLength(2) - 1),
                                    c * (powerErrors.GetLength(4) - 1.0) / Math.Max(1, Columns - 1), r * (powerErrors.GetLength(3) - 1.0) / Math.Max(1, Rows - 1), true);
                                if (!measured.HasValue || measured.Value <= 0)
                                    continue;
                                var value = Values[a, m, l, r, c] / measured.Value;
                                clipped |= value > 4;
                                Values[a, m, l, r, c] = Math.Min(4, value);
                            }
            return clipped;
        }

        /// <summary>Takes the given values [axis, magnification, layer, row, column] as the table.</summary>
        public void SetCommands(double[,,,,] commands)
        {
            Values = new double[Math.Max(Axes, commands.GetLength(0)), commands.GetLength(1), commands.GetLength(2), commands.GetLength(3), commands.GetLength(4)];
            foreach (var (a, m, l, r) in RowIndexes().Where(i => i.axis < commands.GetLength(0)))
                for (int c = 0; c < Columns; c++)
                    Values[a, m, l, r, c] = commands[a, m, l, r, c];
        }

        public void Interpolate(int rows, int columns, int layers) => Interpolate(rows, columns, layers, Magnifications);

        /// <summary>Resamples the table to the given grid, linearly between the nodes.</summary>
        public void Interpolate(int rows, int columns, int layers, int magnifications)
        {
            Values = Resample(Values, magnifications, layers, rows, columns, (m, l, r, c) => (
                Scale(m, magnifications, Magnifications), Scale(l, layers, Layers), Scale(r, rows, Rows), Scale(c, columns, Columns)));
            OpticalParam.XLayers = (LAYERS)columns;
            OpticalParam.YLayers = (LAYERS)rows;
            OpticalParam.ZLayers = (LAYERS)layers;
            OpticalParam.MLayers = (LAYERS)magnifications;
            ActiveLayer = Math.Min(ActiveLayer, layers - 1);
            ActiveMagnification = Math.Min(ActiveMagnification, magnifications - 1);
        }

        /// <summary>Keeps only the given layer.</summary>
        public void ConvertTo2D(int layer)
        {
            Values = Resample(Values, Magnifications, 1, Rows, Columns, (m, l, r, c) => (m, layer, r, c));
            FieldSizeZ = 0;
            OpticalParam.ZLayers = LAYERS.DEFAULT;
            ActiveLayer = 0;
        }

        /// <summary>
        /// Cuts out the box of the given size (µm) around offset (from the table's centre) and samples it on a new grid. A
        /// calibrated table keeps its commands; otherwise they are taken relative to the new field (its centre and size
        /// become the full range).
        /// </summary>
        public void ChangeSize(dvec3 size, dvec3 offset, int columns, int rows, int layers, bool isCalibrated)
        {
            double Position(int index, int count, double length, double center, double oldLength, int oldCount) =>
                oldCount < 2 || oldLength == 0 ? 0 : ((count < 2 ? center : center - length / 2 + index * length / (count - 1)) + oldLength / 2) / oldLength * (oldCount - 1);
            var oldSize = new dvec3(FieldSizeX, FieldSizeY, FieldSizeZ);
            Values = Resample(Values, Magnifications, layers, rows, columns, (m, l, r, c) => (m,
                Position(l, layers, size.z, offset.z, oldSize.z, Layers), Position(r, rows, size.y, offset.y, oldSize.y, Rows), Position(c, columns, size.x, offset.x, oldSize.x, Columns)));
            if (!isCalibrated)
                ForEachXY(p => new dvec2((p.x - offset.x * FullScale / oldSize.x) * oldSize.x / size.x, (p.y - offset.y * FullScale / oldSize.y) * oldSize.y / size.y));
            FieldSizeX = size.x;
            FieldSizeY = size.y;
            FieldSizeZ = size.z;
            OpticalParam.XLayers = (LAYERS)columns;
            OpticalParam.YLayers = (LAYERS)rows;
            OpticalParam.ZLayers = (LAYERS)layers;
            ActiveLayer = 0;
        }

        /// <summary>Largest marking speed (µm/s) at which no axis moves faster than its speed (bits/s).</summary>
        public double GetHorizontalSpeedLimit(double axisSpeedXY, double? axisSpeedZ)
        {
            var limit = axisSpeedXY / Math.Max(MaxGradient(0), MaxGradient(1));
            return axisSpeedZ.HasValue ? Math.Min(limit, axisSpeedZ.Value / MaxGradient(2)) : limit;
        }

        /// <summary>Largest focus speed (µm/s) the Z axis speed (bits/s) allows.</summary>
        public double GetVerticalSpeedLimit(double axisSpeedZ) => axisSpeedZ / GetApproximateConversionFactorZ(0);

        /// <summary>Largest magnification change per second the zoom axis speed (bits/s) allows.</summary>
        public double GetMagnificationSpeedLimt(double axisSpeedZ)
        {
            if (!HasMagnificationAxis || Magnifications < 2)
                return double.PositiveInfinity;
            var step = (OpticalParam.MaxMagnification - 1) / (Magnifications - 1);
            var largest = Enumerable.Range(0, Magnifications - 1).Max(m => Math.Abs(MeanSlope(3, 0, 0, m, m + 1)));
            return axisSpeedZ / (largest / step);
        }

        private double BitsPerMicronXY => FullScale / FieldSizeX;
        private double BitsPerMicronLensTravel => double.IsNaN(MaxLensTravel) ? 1 : (FullScale - 1) / MaxLensTravel;

        private void Init(CorrectionType correctionType, OpticalParameters opticalParameters, int rows, int columns, int layers, int magnifications)
        {
            CorrectionType = correctionType;
            OpticalParam = opticalParameters;
            BitsPerMicron = BitsPerMicronZ = 1;
            MaxBits = FullScale / 2;
            var axes = correctionType == CorrectionType.Pc3 ? 2 : 3 + (HasMagnificationAxis ? 1 : 0) + (HasSensorAxis ? 1 : 0) + (HasAuxiliaryAxis ? 1 : 0);
            Values = new double[axes, magnifications, layers, rows, columns];
            foreach (var (a, m, l, r) in RowIndexes())
                for (int c = 0; c < columns; c++)
                    Values[a, m, l, r, c] = correctionType == CorrectionType.Pc3 ? 1 : a < 2 ? NodePosition(r, c)[a] * FullScale / (a == 0 ? FieldSizeX : FieldSizeY) : 0;
        }

        private void ForEachXY(Func<dvec2, dvec2> transform)
        {
            foreach (var (a, m, l, r) in RowIndexes().Where(i => i.axis == 0))
                for (int c = 0; c < Columns; c++)
                {
                    var p = transform(new dvec2(Values[0, m, l, r, c], Values[1, m, l, r, c]));
                    Values[0, m, l, r, c] = p.x;
                    Values[1, m, l, r, c] = p.y;
                }
        }

        /// <summary>Mean change of an axis between two layers (or magnifications) of the table.</summary>
        private double MeanSlope(int axis, int layer0, int layer1, int magnification0 = 0, int magnification1 = 0)
        {
            double sum = 0;
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Columns; c++)
                    sum += Values[axis, magnification1, layer1, r, c] - Values[axis, magnification0, layer0, r, c];
            return sum / (Rows * Columns);
        }

        /// <summary>Largest change of an axis per µm between neighbouring nodes.</summary>
        private double MaxGradient(int axis)
        {
            double pitchX = FieldSizeX / Math.Max(1, Columns - 1), pitchY = FieldSizeY / Math.Max(1, Rows - 1), max = 1e-12;
            foreach (var (a, m, l, r) in RowIndexes().Where(i => i.axis == axis))
                for (int c = 0; c < Columns; c++)
                {
                    if (c > 0) max = Math.Max(max, Math.Abs(Values[a, m, l, r, c] - Values[a, m, l, r, c - 1]) / pitchX);
                    if (r > 0) max = Math.Max(max, Math.Abs(Values[a, m, l, r, c] - Values[a, m, l, r - 1, c]) / pitchY);
                }
            return max;
        }

        private static int[] ToIndexes(double[] selected) => selected?.Select(n => (int)Math.Round(n)).ToArray();

        private static double Scale(int index, int count, int oldCount) => count < 2 ? 0 : index * (oldCount - 1.0) / (count - 1);

        /// <summary>A new table whose nodes sample the old one at the (fractional) indexes the map gives, linearly.</summary>
        private static double[,,,,] Resample(double[,,,,] values, int magnifications, int layers, int rows, int columns, Func<int, int, int, int, (double m, double l, double r, double c)> map)
        {
            var result = new double[values.GetLength(0), magnifications, layers, rows, columns];
            for (int a = 0; a < values.GetLength(0); a++)
                for (int m = 0; m < magnifications; m++)
                    for (int l = 0; l < layers; l++)
                        for (int r = 0; r < rows; r++)
                            for (int c = 0; c < columns; c++)
                            {
                                var (mi, li, ri, ci) = map(m, l, r, c);
                                result[a, m, l, r, c] = Linear(values, a, new[] { mi, li, ri, ci });
                            }
            return result;
        }

        /// <summary>Multilinear interpolation at fractional indexes (magnification, layer, row, column), held at the edges.</summary>
        private static double Linear(double[,,,,] values, int axis, double[] at)
        {
            var low = new int[4];
            var weight = new double[4];
            for (int d = 0; d < 4; d++)
            {
                var count = values.GetLength(d + 1);
                var x = Math.Max(0, Math.Min(count - 1, at[d]));
                low[d] = Math.Min(Math.Max(0, count - 2), (int)Math.Floor(x));
                weight[d] = count < 2 ? 0 : x - low[d];
            }
            double sum = 0;
            for (int corner = 0; corner < 16; corner++)
            {
                double w = 1;
                var index = new int[4];
                for (int d = 0; d < 4; d++)
                {
                    var high = (corner >> d & 1) == 1;
                    w *= high ? weight[d] : 1 - weight[d];
                    index[d] = Math.Min(values.GetLength(d + 1) - 1, low[d] + (high ? 1 : 0));
                }
                if (w != 0)
                    sum += w * values[axis, index[0], index[1], index[2], index[3]];
            }
            return sum;
        }
    }
}
