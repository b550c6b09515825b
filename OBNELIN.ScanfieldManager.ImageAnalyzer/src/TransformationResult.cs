/*
 * Bundles an offset, rotation and per-axis scale into one result, printable with the rotation also
 * given in degrees.
 */
using GlmSharp;

namespace OBNELIN.ScanfieldManager.ImageAnalyzer
{
    public class TransformationResult
    {
        public dvec2 Offset { get; set; }
        public double Rotation { get; set; }
        public dvec2 Scale { get; set; }

        public TransformationResult(dvec2 offset, double rotation, dvec2 scale)
        {
            Offset = offset;
            Rotation = rotation;
            Scale = scale;
        }

        /// <summary>
        /// Scale defaults to (1, 1), leaving an offset and rotation with unchanged size.
        /// </summary>
        public TransformationResult(dvec2 offset, double rotation) : this(offset, rotation, new dvec2(1, 1))
        {
        }

        public override string ToString()
        {
            // Rotation is read as radians, so PI/2 prints as 90deg.
            const double rad2deg = 180.0 / System.Math.PI;
            return $"Offset={{X={Offset.x}, Y={Offset.y}}}, Scale={{X={Scale.x}, Y={Scale.y}}}, Rotation={Rotation} ({rad2deg * Rotation}deg)";
        }
    }
}
