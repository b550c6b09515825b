// Stand-in for the marking host's correction calculations the Multi Point Editor uses. The optical designs and surface
// projections are not rebuilt: each gives the plainest table derived from its input (nominal positions, and the focus
// moved by the surface's height), in bits as the editor's tables are.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using GlmSharp;
using OBNELIN.Marker.VectorGraphicElement;
using OBNELIN.Marker.VectorGraphicElement.Importer;
using OBNELIN.Marker.VectorGraphicElement.Solid;
using OBNELIN.SPICE3;

namespace OBNELIN.Marker.Corrections
{
    public partial class FieldCorrection
    {
        /// <summary>A copy of the table with its header.</summary>
        internal FieldCorrection Copy()
        {
            var copy = (FieldCorrection)MemberwiseClone();
            copy.Values = (double[,,,,])Values.Clone();
            copy.OpticalParam = OpticalParam.Clone();
            copy.Metadata = new Dictionary<string, string>(Metadata);
            return copy;
        }

        /// <summary>Nominal position (µm) of a node and the height of a layer.</summary>
        internal dvec3 NodePosition3D(int layer, int row, int column) => new dvec3(NodePosition(row, column), LayerHeight(layer));

        protected override IEnumerable<string> WriteHeader()
        {
            string N(double value) => value.ToString("R", CultureInfo.InvariantCulture);
            yield return "MaxLensTravel=" + N(MaxLensTravel);
            yield return "MaxAngleX=" + N(MaxAngleX);
            yield return "MaxAngleY=" + N(MaxAngleY);
            yield return "MaxMagnification=" + N(OpticalParam.MaxMagnification);
            yield return "HeadFormat=" + OpticalParam.HeadFormat;
            yield return "ExtraInfo=" + Uri.EscapeDataString(ExtraInfo ?? "");
            foreach (var item in Metadata)
                yield return "Metadata." + Uri.EscapeDataString(item.Key) + "=" + Uri.EscapeDataString(item.Value);
        }

        protected override void ReadHeader(IDictionary<string, string> header)
        {
            double Number(string key) => header.TryGetValue(key, out var value) ? double.Parse(value, CultureInfo.InvariantCulture) : double.NaN;
            MaxLensTravel = Number("MaxLensTravel");
            MaxAngleX = Number("MaxAngleX");
            MaxAngleY = Number("MaxAngleY");
            OpticalParam.MaxMagnification = header.ContainsKey("MaxMagnification") ? Number("MaxMagnification") : 1;
            OpticalParam.HeadFormat = header.TryGetValue("HeadFormat", out var format) ? (HeadFormat)Enum.Parse(typeof(HeadFormat), format) : HeadFormat.Standard;
            ExtraInfo = header.TryGetValue("ExtraInfo", out var extraInfo) ? Uri.UnescapeDataString(extraInfo) : "";
            Metadata = header.Where(n => n.Key.StartsWith("Metadata."))
                .ToDictionary(n => Uri.UnescapeDataString(n.Key.Substring("Metadata.".Length)), n => Uri.UnescapeDataString(n.Value));
        }
    }

    /// <summary>Calculates the correction of a scan head from its optical design.</summary>
    public static class AxialscanCorrection
    {
        /// <summary>The grid of the design with every node at its nominal position, and Z following the layer height over the lens travel.</summary>
        public static FieldCorrection CalculateCorrection(OpticalParameters opticalParameters)
        {
            var type = opticalParameters.ZLayers.ToLayerCount() > 1 ? CorrectionType.Fc3 : CorrectionType.Xml2D;
            var fieldCorrection = FieldCorrection.Create(type, opticalParameters);
            if (!double.IsNaN(fieldCorrection.MaxLensTravel))
                for (int m = 0; m < fieldCorrection.Magnifications; m++)
                    for (int l = 0; l < fieldCorrection.Layers; l++)
                        for (int r = 0; r < fieldCorrection.Rows; r++)
                            for (int c = 0; c < fieldCorrection.Columns; c++)
                                fieldCorrection[2, m, l, r, c] = fieldCorrection.NodePosition3D(l, r, c).z * ((1 << 20) - 1) / fieldCorrection.MaxLensTravel;
            return fieldCorrection;
        }
    }

    /// <summary>The design of a focus shifter: XY gains per µm of height and the Z polynomial A + B·z + C·z², over zMin..zMax (µm).</summary>
    public class FocusShifterParameter
    {
        public FocusShifterParameter(LAYERS layers, double xzGain, double yzGain, double a, double b, double c, double zMin, double zMax)
        {
            Layers = layers;
            XzGain = xzGain;
            YzGain = yzGain;
            A = a;
            B = b;
            C = c;
            ZMin = zMin;
            ZMax = zMax;
        }

        public LAYERS Layers { get; }
        public double XzGain { get; }
        public double YzGain { get; }
        public double A { get; }
        public double B { get; }
        public double C { get; }
        public double ZMin { get; }
        public double ZMax { get; }
    }

    public static class FocusShifterCorrection
    {
        /// <summary>
        /// A 3D table from a one-layer correction: each layer at height z (zMin..zMax) takes the layer's X and Y scaled by
        /// 1 + gain·z and the Z command A + B·z + C·z².
        /// </summary>
        public static FieldCorrection CalculateCorrection(FocusShifterParameter parameter, FieldCorrection fieldCorrection)
        {
            var layers = parameter.Layers.ToLayerCount();
            var opticalParameters = fieldCorrection.OpticalParam.Clone();
            opticalParameters.ZLayers = parameter.Layers;
            opticalParameters.FieldSize = new SPICE3.Utils.Point3D(fieldCorrection.FieldSizeX, fieldCorrection.FieldSizeY, parameter.ZMax - parameter.ZMin);
            opticalParameters.FieldOffset = new SPICE3.Utils.Point3D(0, 0, -(parameter.ZMax + parameter.ZMin) / 2);
            var result = FieldCorrection.Create(CorrectionType.Fc3, opticalParameters);
            result.Interpolate(fieldCorrection.Rows, fieldCorrection.Columns, layers, fieldCorrection.Magnifications);
            for (int m = 0; m < result.Magnifications; m++)
                for (int l = 0; l < layers; l++)
                {
                    var z = layers < 2 ? parameter.ZMin : parameter.ZMin + l * (parameter.ZMax - parameter.ZMin) / (layers - 1);
                    for (int r = 0; r < result.Rows; r++)
                        for (int c = 0; c < result.Columns; c++)
                        {
                            result[0, m, l, r, c] = fieldCorrection[0, m, 0, r, c] * (1 + parameter.XzGain * z);
                            result[1, m, l, r, c] = fieldCorrection[1, m, 0, r, c] * (1 + parameter.YzGain * z);
                            result[2, m, l, r, c] = parameter.A + parameter.B * z + parameter.C * z * z;
                        }
                }
            return result;
        }
    }

    public static class FieldCorrectionComparer
    {
        /// <summary>How many of the 20 bits of X, Y and Z the two tables agree in: 20 less the bits of their largest difference.</summary>
        public static int GetPrecision(FieldCorrection reference, FieldCorrection fieldCorrection)
        {
            double largest = 0;
            for (int a = 0; a < 3; a++)
                for (int l = 0; l < reference.Layers; l++)
                    for (int r = 0; r < reference.Rows; r++)
                        for (int c = 0; c < reference.Columns; c++)
                            largest = Math.Max(largest, Math.Abs(reference[a, l, r, c] - fieldCorrection[a, l, r, c]));
            return Math.Max(0, 20 - (int)Math.Ceiling(Math.Log(largest + 1, 2)));
        }
    }

    /// <summary>
    /// Moves the focus of a correction onto a surface: each node's Z command is shifted by the surface's height (µm)
    /// above the node, in Z bits per µm of the correction.
    /// </summary>
    public class FieldCorrectionTransfomation
    {
        private double[,] _heights;

        /// <summary>A cylinder of radius r lying along X (horizontal) or Y, turned by azimuth and tilted by elevation (degrees).</summary>
        public FieldCorrection CylinderFlatPattern(FieldCorrection fieldCorrection, double offsetSecondary, double offsetZ, double radius, double azimuth,
            double elevation, bool isHorizontal, bool isBottom) => Project(fieldCorrection, p =>
        {
            var q = p.Rotated(-azimuth * Math.PI / 180);
            var across = (isHorizontal ? q.y : q.x) - offsetSecondary;
            var along = isHorizontal ? q.x : q.y;
            if (Math.Abs(across) > radius)
                return null;
            var sag = radius - Math.Sqrt(radius * radius - across * across);
            return offsetZ + along * Math.Tan(elevation * Math.PI / 180) + (isBottom ? sag : -sag);
        });

        /// <summary>A plane at offsetZ rising by the elevation (degrees) towards the azimuth.</summary>
        public FieldCorrection SlantedPlane(FieldCorrection fieldCorrection, double offsetZ, double azimuth, double elevation) => Project(fieldCorrection, p =>
            offsetZ + p.Rotated(-azimuth * Math.PI / 180).x * Math.Tan(elevation * Math.PI / 180));

        /// <summary>The STL surface (transformed): the highest facet above each node, less targetZ.</summary>
        public FieldCorrection SurfaceProjection(FieldCorrection fieldCorrection, string stlPath, dmat4 transformation, double targetZ)
        {
            var facets = new List<Facet>();
            new CadSurfaceImporter().Import(new SolidImportSettings { FilePath = stlPath }, facets);
            var triangles = facets.Select(f => Enumerable.Range(0, 3).Select(i => Utils.TransformPoint(f[i], transformation)).ToArray()).ToList();
            return Project(fieldCorrection, p =>
            {
                double? height = null;
                foreach (var t in triangles)
                {
                    var d = (t[1].y - t[2].y) * (t[0].x - t[2].x) + (t[2].x - t[1].x) * (t[0].y - t[2].y);
                    if (d == 0)
                        continue;
                    var u = ((t[1].y - t[2].y) * (p.x - t[2].x) + (t[2].x - t[1].x) * (p.y - t[2].y)) / d;
                    var v = ((t[2].y - t[0].y) * (p.x - t[2].x) + (t[0].x - t[2].x) * (p.y - t[2].y)) / d;
                    if (u >= 0 && v >= 0 && u + v <= 1)
                        height = Math.Max(height ?? double.MinValue, u * t[0].z + v * t[1].z + (1 - u - v) * t[2].z - targetZ);
                }
                return height;
            });
        }

        /// <summary>The upper half of the sphere, less targetZ.</summary>
        public FieldCorrection SphereProjection(FieldCorrection fieldCorrection, dvec3 center, double radius, double targetZ) => Project(fieldCorrection, p =>
        {
            var d2 = (p.x - center.x) * (p.x - center.x) + (p.y - center.y) * (p.y - center.y);
            return d2 > radius * radius ? (double?)null : center.z + Math.Sqrt(radius * radius - d2) - targetZ;
        });

        /// <summary>The heights of the last projection as a grey image (black: lowest, white: highest; nodes off the surface black).</summary>
        public void CreateHeightBitmap(string path)
        {
            int rows = _heights.GetLength(0), columns = _heights.GetLength(1);
            var values = _heights.Cast<double>().Where(n => !double.IsNaN(n)).DefaultIfEmpty(0).ToList();
            double low = values.Min(), span = Math.Max(1e-9, values.Max() - low);
            using (var bitmap = new Bitmap(columns, rows))
            {
                for (int r = 0; r < rows; r++)
                    for (int c = 0; c < columns; c++)
                    {
                        var grey = double.IsNaN(_heights[r, c]) ? 0 : (int)Math.Round(255 * (_heights[r, c] - low) / span);
                        bitmap.SetPixel(c, rows - 1 - r, Color.FromArgb(grey, grey, grey));
                    }
                bitmap.Save(path);
            }
        }

        private FieldCorrection Project(FieldCorrection fieldCorrection, Func<dvec2, double?> height)
        {
            var result = fieldCorrection.Copy();
            _heights = new double[result.Rows, result.Columns];
            for (int r = 0; r < result.Rows; r++)
                for (int c = 0; c < result.Columns; c++)
                {
                    var p = fieldCorrection.NodePosition3D(0, r, c);
                    var h = height(p.xy);
                    _heights[r, c] = h ?? double.NaN;
                    if (!h.HasValue)
                        continue;
                    for (int m = 0; m < result.Magnifications; m++)
                        for (int l = 0; l < result.Layers; l++)
                            result[2, m, l, r, c] += h.Value * result.GetApproximateConversionFactorZ(fieldCorrection.NodePosition3D(l, r, c).z);
                }
            return result;
        }
    }
}
