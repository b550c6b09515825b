// Stand-in for the marking host's correction tables (OBNELIN.Marker.Corrections). A correction is a grid of commanded
// values per axis (X, Y position and Z focus shift, in µm), magnification, layer, row and column over the scan field,
// kept in the stand-in's own plain text file format. Its hash is the SHA-256 of the file's bytes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using GlmSharp;
using OBNELIN.SPICE3;

namespace OBNELIN.Marker.Corrections
{
    public enum CorrectionType
    {
        Unknown,
        Field,
        Xml2D,
        Fc3,
        Pc3,
        Uhss16,
        Uhss20,
        Ctb,
        Ct5,
        Xml,
        Ucf,
        Standard = Xml2D,
        CalibX0CalibY1 = Xml2D,
        FIELDCORR_TOPBOTTOM = Pc3,
        MarkerMask = Pc3,
        MarkerResonanceMask = Pc3,
    }

    public static class CorrectionTypesManager
    {
        public static bool SupportsCorrectionType(CorrectionType correctionType) => correctionType == CorrectionType.Field;

        public static string GetFileExtension(CorrectionType correctionType) => SupportsCorrectionType(correctionType)
            ? ".fcor"
            : throw new NotSupportedException($"Correction type '{correctionType}' is not supported.");
    }

    public class Correction
    {
        private const string ValuesLine = "Values";
        private static readonly string[] Axes = { "X", "Y", "Z" };
        private string _hash;

        /// <summary>Commanded values [axis, magnification, layer, row, column] in µm.</summary>
        protected double[,,,,] Values;

        public CorrectionType CorrectionType { get; set; }
        public double FieldSizeX { get => OpticalParam.FieldSize.X; protected set => OpticalParam.FieldSize.X = value; }
        public double FieldSizeY { get => OpticalParam.FieldSize.Y; protected set => OpticalParam.FieldSize.Y = value; }
        public double FieldSizeZ { get => OpticalParam.FieldSize.Z; protected set => OpticalParam.FieldSize.Z = value; }
        public int Columns => Values.GetLength(4);
        public int Rows => Values.GetLength(3);
        public int Layers => Values.GetLength(2);
        public int Magnifications => Values.GetLength(1);
        public double BitsPerMicron { get; protected set; }
        public double BitsPerMicronZ { get; protected set; }
        /// <summary>The largest deflection the board takes, in bits either side of the centre.</summary>
        public double MaxBits { get; protected set; }
        public OpticalParameters OpticalParam { get; set; } = new OpticalParameters();

        protected Correction()
        {
        }

        public Correction(string path)
        {
            Read(path);
        }

        protected void Read(string path)
        {
            var bytes = File.ReadAllBytes(path);
            _hash = ComputeHash(bytes);
            var lines = File.ReadAllLines(path);
            var header = lines.TakeWhile(n => n != ValuesLine).Where(n => n.Contains('='))
                .ToDictionary(n => n.Substring(0, n.IndexOf('=')), n => n.Substring(n.IndexOf('=') + 1));
            double Number(string key) => double.Parse(header[key], CultureInfo.InvariantCulture);
            int Count(string key) => int.Parse(header[key], CultureInfo.InvariantCulture);
            CorrectionType = (CorrectionType)Enum.Parse(typeof(CorrectionType), header["CorrectionType"]);
            FieldSizeX = Number("FieldSizeX");
            FieldSizeY = Number("FieldSizeY");
            FieldSizeZ = Number("FieldSizeZ");
            BitsPerMicron = Number("BitsPerMicron");
            BitsPerMicronZ = Number("BitsPerMicronZ");
            MaxBits = Number("MaxBits");
            OpticalParam.FieldOffset.X = Number("FieldOffsetX");
            OpticalParam.FieldOffset.Y = Number("FieldOffsetY");
            OpticalParam.FieldOffset.Z = Number("FieldOffsetZ");
            OpticalParam.X2Y = Number("X2Y");
            OpticalParam.Y2Z0 = Number("Y2Z0");
            OpticalParam.WorkingDistance = Number("WorkingDistance");
            ReadHeader(header);
            Values = new double[header.ContainsKey("Axes") ? Count("Axes") : 3, Count("Magnifications"), Count("Layers"), Count("Rows"), Count("Columns")];
            var valueLines = lines.SkipWhile(n => n != ValuesLine).Skip(1).GetEnumerator();
            foreach (var (a, m, l, r) in RowIndexes())
            {
                valueLines.MoveNext();
                var values = valueLines.Current.Split(' ');
                for (int c = 0; c < Columns; c++)
                    Values[a, m, l, r, c] = double.Parse(values[c], CultureInfo.InvariantCulture);
            }
        }

        public string GetHash() => _hash;

        /// <summary>Reads what a kind of correction adds to the file's header.</summary>
        protected virtual void ReadHeader(IDictionary<string, string> header)
        {
        }

        /// <summary>The header lines a kind of correction adds to the file.</summary>
        protected virtual IEnumerable<string> WriteHeader() => Enumerable.Empty<string>();

        /// <summary>Board bits per µm of focus shift as this correction marks at height z: the Z axis' slope between the layers around z.</summary>
        public double GetMarkingBitsPerMicron(double z)
        {
            if (Layers < 2)
                return BitsPerMicronZ;
            int l = Math.Max(0, Math.Min(Layers - 2, (int)Math.Floor((z - LayerHeight(0)) / (LayerHeight(1) - LayerHeight(0)))));
            double slope = 0;
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Columns; c++)
                    slope += (Values[2, 0, l + 1, r, c] - Values[2, 0, l, r, c]) / (LayerHeight(l + 1) - LayerHeight(l));
            return BitsPerMicronZ * slope / (Rows * Columns);
        }

        /// <summary>Board bits per µm of focus shift as the analysis counts them: the nominal Z scale.</summary>
        public double GetAnalysisBitsPerMicron(double z) => BitsPerMicronZ;

        /// <summary>Layers are spread evenly over the Z field size, centred on zero.</summary>
        protected double LayerHeight(int layer) => Layers < 2 ? 0 : -0.5 * FieldSizeZ + layer * FieldSizeZ / (Layers - 1);

        /// <summary>Nominal position of a grid node; the grid spans the field, centred on zero.</summary>
        protected dvec2 NodePosition(int row, int column) => new dvec2(
            Columns < 2 ? 0 : -0.5 * FieldSizeX + column * FieldSizeX / (Columns - 1),
            Rows < 2 ? 0 : -0.5 * FieldSizeY + row * FieldSizeY / (Rows - 1));

        protected IEnumerable<(int axis, int magnification, int layer, int row)> RowIndexes() =>
            from a in Enumerable.Range(0, Values.GetLength(0))
            from m in Enumerable.Range(0, Magnifications)
            from l in Enumerable.Range(0, Layers)
            from r in Enumerable.Range(0, Rows)
            select (a, m, l, r);

        protected void WriteFile(string path)
        {
            string N(double value) => value.ToString("R", CultureInfo.InvariantCulture);
            var lines = new List<string>
            {
                "# Correction table (marking host stand-in format)",
                "CorrectionType=" + CorrectionType,
                "FieldSizeX=" + N(FieldSizeX),
                "FieldSizeY=" + N(FieldSizeY),
                "FieldSizeZ=" + N(FieldSizeZ),
                "Axes=" + Values.GetLength(0),
                "Columns=" + Columns,
                "Rows=" + Rows,
                "Layers=" + Layers,
                "Magnifications=" + Magnifications,
                "BitsPerMicron=" + N(BitsPerMicron),
                "BitsPerMicronZ=" + N(BitsPerMicronZ),
                "MaxBits=" + N(MaxBits),
                "FieldOffsetX=" + N(OpticalParam.FieldOffset.X),
                "FieldOffsetY=" + N(OpticalParam.FieldOffset.Y),
                "FieldOffsetZ=" + N(OpticalParam.FieldOffset.Z),
                "X2Y=" + N(OpticalParam.X2Y),
                "Y2Z0=" + N(OpticalParam.Y2Z0),
                "WorkingDistance=" + N(OpticalParam.WorkingDistance),
            };
            lines.AddRange(WriteHeader());
            lines.Add(ValuesLine);
            foreach (var (a, m, l, r) in RowIndexes())
                lines.Add(string.Join(" ", Enumerable.Range(0, Columns).Select(c => N(Values[a, m, l, r, c]))));
            File.WriteAllLines(path, lines);
            _hash = ComputeHash(File.ReadAllBytes(path));
        }

        private static string ComputeHash(byte[] bytes)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(bytes).Select(n => n.ToString("x2")));
        }
    }

    public partial class FieldCorrection : Correction
    {
        public FieldCorrection(string path) : base(path)
        {
        }

        /// <summary>A correction that commands every node at its nominal position (X, Y) and layer height (Z).</summary>
        public FieldCorrection(dvec3 fieldSize, int columns, int rows, int layers, double bitsPerMicron, double bitsPerMicronZ, double maxBits)
        {
            CorrectionType = CorrectionType.Field;
            FieldSizeX = fieldSize.x;
            FieldSizeY = fieldSize.y;
            FieldSizeZ = fieldSize.z;
            BitsPerMicron = bitsPerMicron;
            BitsPerMicronZ = bitsPerMicronZ;
            MaxBits = maxBits;
            Values = new double[3, 1, layers, rows, columns];
            foreach (var (a, m, l, r) in RowIndexes())
                for (int c = 0; c < columns; c++)
                    Values[a, m, l, r, c] = a < 2 ? NodePosition(r, c)[a] : LayerHeight(l);
        }

        public void Save(string path) => WriteFile(path);

        /// <summary>
        /// Compensates position errors (µm) measured on a grid [axis, magnification, layer, row, column] that spans
        /// leftBottom..rightTop of the field: every node in that rectangle is commanded the interpolated error less.
        /// </summary>
        public void ApplyErrors(dvec2 leftBottom, dvec2 rightTop, double?[,,,,] errors) =>
            Apply(errors, null, null, leftBottom, rightTop, true, a => 1.0);

        /// <summary>
        /// As <see cref="ApplyErrors"/>, for errors in board bits. The table's layers and magnifications go to the given
        /// ones of this correction (null or empty: one to one, or a single table layer to all); without interpolation
        /// each node takes its nearest cell.
        /// </summary>
        public void ApplyBitErrors(double?[,,,,] bitErrors, int[] layers, int[] magnifications, dvec2 leftBottom, dvec2 rightTop, bool interpolate) =>
            Apply(bitErrors, layers, magnifications, leftBottom, rightTop, interpolate, a => a < 2 ? BitsPerMicron : BitsPerMicronZ);

        public bool ExceedsLimit() => RowIndexes().Any(i => Enumerable.Range(0, Columns).Any(c => Math.Abs(Bits(i.axis, Values[i.axis, i.magnification, i.layer, i.row, c])) > MaxBits));

        /// <summary>Limits every commanded value to the board's range.</summary>
        public void ClipCorrections()
        {
            foreach (var (a, m, l, r) in RowIndexes())
                for (int c = 0; c < Columns; c++)
                {
                    var limit = MaxBits / (a < 2 ? BitsPerMicron : BitsPerMicronZ);
                    Values[a, m, l, r, c] = Math.Max(-limit, Math.Min(limit, Values[a, m, l, r, c]));
                }
        }

        private double Bits(int axis, double value) => value * (axis < 2 ? BitsPerMicron : BitsPerMicronZ);

        private void Apply(double?[,,,,] errors, int[] layers, int[] magnifications, dvec2 leftBottom, dvec2 rightTop, bool interpolate, Func<int, double> unitsPerMicron)
        {
            int tableMagnifications = errors.GetLength(1), tableLayers = errors.GetLength(2), tableRows = errors.GetLength(3), tableColumns = errors.GetLength(4);
            var pitch = new dvec2(tableColumns < 2 ? 1 : (rightTop.x - leftBottom.x) / (tableColumns - 1),
                                  tableRows < 2 ? 1 : (rightTop.y - leftBottom.y) / (tableRows - 1));
            var tolerance = 1e-9 * Math.Max(FieldSizeX, FieldSizeY); // rounding of the node positions
            var targetMagnifications = magnifications?.Length > 0 ? magnifications : Enumerable.Range(0, tableMagnifications == 1 ? Magnifications : tableMagnifications).ToArray();
            var targetLayers = layers?.Length > 0 ? layers : Enumerable.Range(0, tableLayers == 1 ? Layers : tableLayers).ToArray();
            for (int m = 0; m < targetMagnifications.Length; m++)
                for (int l = 0; l < targetLayers.Length; l++)
                    for (int r = 0; r < Rows; r++)
                        for (int c = 0; c < Columns; c++)
                        {
                            var position = NodePosition(r, c);
                            if (position.x < leftBottom.x - tolerance || position.y < leftBottom.y - tolerance || position.x > rightTop.x + tolerance || position.y > rightTop.y + tolerance)
                                continue;
                            var u = (position.x - leftBottom.x) / pitch.x;
                            var v = (position.y - leftBottom.y) / pitch.y;
                            for (int a = 0; a < Math.Min(3, errors.GetLength(0)); a++)
                            {
                                var error = Sample(errors, a, Math.Min(m, tableMagnifications - 1), Math.Min(l, tableLayers - 1), u, v, interpolate);
                                if (error.HasValue)
                                    Values[a, targetMagnifications[m], targetLayers[l], r, c] -= error.Value / unitsPerMicron(a);
                            }
                        }
        }

        /// <summary>Bilinear interpolation at grid coordinates (u, v) over the neighbouring cells that hold a value.</summary>
        private static double? Sample(double?[,,,,] table, int axis, int magnification, int layer, double u, double v, bool interpolate)
        {
            int rows = table.GetLength(3), columns = table.GetLength(4);
            if (!interpolate)
                return table[axis, magnification, layer, Math.Min(rows - 1, (int)Math.Round(v)), Math.Min(columns - 1, (int)Math.Round(u))];
            int c0 = Math.Min(columns - 1, (int)Math.Floor(u)), r0 = Math.Min(rows - 1, (int)Math.Floor(v));
            double sum = 0, weights = 0;
            for (int r = r0; r <= Math.Min(rows - 1, r0 + 1); r++)
                for (int c = c0; c <= Math.Min(columns - 1, c0 + 1); c++)
                {
                    var value = table[axis, magnification, layer, r, c];
                    var weight = (1 - Math.Abs(u - c)) * (1 - Math.Abs(v - r));
                    if (value.HasValue && weight > 0)
                    {
                        sum += weight * value.Value;
                        weights += weight;
                    }
                }
            return weights > 0 ? sum / weights : (double?)null;
        }
    }
}
