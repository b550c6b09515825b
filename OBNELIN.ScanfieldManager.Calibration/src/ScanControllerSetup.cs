/*
 * Describes a scanner field: its size, center offset, 2D field transform and an optional corner
 * rounding. It can test whether a square feature with a margin fits inside the field. The test
 * first checks the straight edges of the field shrunk by the margin. It then checks each rounded
 * corner against a circle inset from that corner.
 */
using System;
using System.Linq;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class ScanControllerSetup
    {
        private double _cornerRadius;

        public string Name { get; set; }
        public GlmSharp.dvec3 FieldSize { get; set; }
        public GlmSharp.dvec3 Offset { get; set; }
        public Transform2D FieldTransform { get; set; } = new Transform2D();

        /// <summary>
        /// The check reads FieldSize, so FieldSize must be set before CornerRadius. For a 100 × 80
        /// field the radius may be at most 40.
        /// </summary>
        public double CornerRadius {
            get => _cornerRadius;
            set
            {
                if (value < 0.0)
                    throw new InvalidOperationException("The scanfield corner radius has to be non-negative.");
                else if (value > 0.5 * FieldSize.x  || value > 0.5 * FieldSize.y)
                    throw new InvalidOperationException("The scanfield corner radius has to be smaller than half of the x and y sizes of the field.");
                else
                    _cornerRadius = value;
            }
        }

        /// <summary>
        /// For FieldSize (100, 80) and Offset (0, 0), this gives (-50, -40), and RightTop gives
        /// (50, 40).
        /// </summary>
        public GlmSharp.dvec2 LeftBottom { get => Offset.xy - 0.5 * FieldSize.xy; }
        public GlmSharp.dvec2 RightTop { get => Offset.xy + 0.5 * FieldSize.xy; }

        public bool Contains(GlmSharp.dvec2 position, GlmSharp.dvec2 size, double margin)
            => Contains(position, size, new GlmSharp.dvec2(margin));

        public bool Contains(GlmSharp.dvec2 position, GlmSharp.dvec2 size, GlmSharp.dvec2 margin)
        {
            // calculate scanfield margins
            GlmSharp.dvec2 leftBottom = Offset.xy - 0.5 * FieldSize.xy + margin;
            GlmSharp.dvec2 rightTop = Offset.xy + 0.5 * FieldSize.xy - margin;

            // The feature's half size must fit between its center and each shrunk edge. With a
            // 100-wide field, margin 2 and size 4, the center x must lie in [-46, 46].
            if (position.x - leftBottom.x < 0.5 * size.x || rightTop.x - position.x < 0.5 * size.x || position.y - leftBottom.y < 0.5 * size.y || rightTop.y - position.y < 0.5 * size.y)
                return false;

            // The margin takes away part of the rounding: a corner radius of 10 with margins (2,
            // 3) leaves a radius of 8. If nothing is left, the straight edge test is enough.
            double radius = Math.Max(0.0, CornerRadius - Math.Min(margin.x, margin.y));
            if (radius <= 0.0)
                return true;

            // These are the centers of the corner circles, inset by the radius from the shrunk
            // corners on both axes.
            GlmSharp.dvec2 leftBottomCenter = leftBottom + radius;
            GlmSharp.dvec2 rightTopCenter = rightTop - radius;
            double length = size.Length;

            // check squircle across all four corners
            GlmSharp.dvec2 corner = leftBottomCenter;
            // The point is clamped outward toward the corner, so it only lies outside the circle
            // when it reaches into that corner's rounded area. The other three checks do the same
            // for the other corners.
            GlmSharp.dvec2 distancePt = GlmSharp.dvec2.Min(position - 0.5 * length, corner);
            if ((distancePt - corner).Length > radius) return false;

            corner = new GlmSharp.dvec2(rightTopCenter.x, leftBottomCenter.y);
            distancePt = new GlmSharp.dvec2(Math.Max(position.x + 0.5 * length, corner.x), Math.Min(position.y - 0.5 * length, corner.y));
            if ((distancePt - corner).Length > radius) return false;

            corner = new GlmSharp.dvec2(leftBottomCenter.x, rightTopCenter.y);
            distancePt = new GlmSharp.dvec2(Math.Min(position.x - 0.5 * length, corner.x), Math.Max(position.y + 0.5 * length, corner.y));
            if ((distancePt - corner).Length > radius) return false;

            corner = rightTopCenter;
            distancePt = GlmSharp.dvec2.Max(position + 0.5 * length, corner);
            if ((distancePt - corner).Length > radius) return false;

            return true;
        }

        public override string ToString()
        {
            return $"'{Name}': FS=({FieldSize.x}, {FieldSize.y}, {FieldSize.z}), " +
            ((CornerRadius != 0.0) ? $"Corner Radius={CornerRadius}, " : String.Empty) +
            $"Offset=({Offset.x}, {Offset.y}, {Offset.z}), FT={FieldTransform}";
        }
    }
}
