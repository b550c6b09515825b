// Stand-in for the marking host's SP-ICE-3 library (OBNELIN.SPICE3): the optical design values of a correction, the
// grid point counts (LAYERS) and the scan head formats.
using System;
using System.Globalization;

namespace OBNELIN.SPICE3.Utils
{
    public class Point3D
    {
        public Point3D()
        {
        }

        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}

namespace OBNELIN.SPICE3
{
    using OBNELIN.SPICE3.Utils;

    /// <summary>A number of grid points along an axis; the value is the count.</summary>
    public enum LAYERS
    {
        DEFAULT = 1,
        L1 = 1,
        L2 = 2,
        L3 = 3,
        L5 = 5,
        L9 = 9,
        L17 = 17,
        L33 = 33,
        L65 = 65,
        L129 = 129,
        L257 = 257,
    }

    public static class LayersExtensions
    {
        public static int ToLayerCount(this LAYERS layers) => (int)layers;

        /// <summary>A count written as text; text that is no count gives the default.</summary>
        public static LAYERS ToLayer(this string text) =>
            int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out var count) && count > 0 ? (LAYERS)count : LAYERS.DEFAULT;
    }

    /// <summary>The axes a scan head drives besides X, Y and Z.</summary>
    [Flags]
    public enum HeadFormat
    {
        Standard = 0,
        OpticalZoom = 1,
        Extended = 2,
        Auxiliary = 4,
    }

    public static class ScannerConfig
    {
        public static bool HasOpticalZoom(HeadFormat headFormat) => headFormat.HasFlag(HeadFormat.OpticalZoom);
        public static bool IsExtended(HeadFormat headFormat) => headFormat.HasFlag(HeadFormat.Extended);
        public static bool HasAuxiliary(HeadFormat headFormat) => headFormat.HasFlag(HeadFormat.Auxiliary);
    }

    /// <summary>The optical design values stored with a correction (µm, radians); NaN where unknown.</summary>
    public class OpticalParameters
    {
        public Point3D FieldSize { get; set; } = new Point3D(100000, 100000, 0);
        public Point3D FieldOffset { get; set; } = new Point3D();
        public double WorkingDistance { get; set; } = double.NaN;
        public double Aperture { get; set; } = double.NaN;
        public double MaxAngleX { get; set; } = double.NaN;
        public double MaxAngleY { get; set; } = double.NaN;
        public double MaxLensTravel { get; set; } = double.NaN;
        public double O2X { get; set; } = double.NaN;
        public double X2Y { get; set; } = double.NaN;
        public double Y2Z0 { get; set; } = double.NaN;
        public double FocalLength { get; set; } = double.NaN;
        public LAYERS XLayers { get; set; } = LAYERS.L65;
        public LAYERS YLayers { get; set; } = LAYERS.L65;
        public LAYERS ZLayers { get; set; } = LAYERS.DEFAULT;
        public LAYERS MLayers { get; set; } = LAYERS.DEFAULT;
        public HeadFormat HeadFormat { get; set; }
        public double MaxMagnification { get; set; } = 1;
        public double Wavelength { get; set; } = double.NaN;

        public OpticalParameters Clone()
        {
            var clone = (OpticalParameters)MemberwiseClone();
            clone.FieldSize = new Point3D(FieldSize.X, FieldSize.Y, FieldSize.Z);
            clone.FieldOffset = new Point3D(FieldOffset.X, FieldOffset.Y, FieldOffset.Z);
            return clone;
        }
    }
}
