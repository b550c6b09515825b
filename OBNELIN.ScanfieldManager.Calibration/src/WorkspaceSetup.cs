using GlmSharp;
using OBNELIN.Marker.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// Workspace geometry in mm: an axis-aligned rectangle centred on Offset, with optional rounded
    /// corners, plus the scan controllers that serve it.
    /// </summary>
    public class WorkspaceSetup
    {
        private dvec3 _size;
        private dvec3 _offset;
        private double _cornerRadius;

        public string Name { get; set; }

        public MultiHeadMode MultiHeadMode { get; set; }

        public IList<ScanControllerSetup> ScanControllers { get; private set; } = new List<ScanControllerSetup>();

        public dvec3 Size { get => _size; set => _size = value; }

        public dvec3 Offset { get => _offset; set => _offset = value; }

        public double CornerRadius
        {
            get => _cornerRadius;
            set
            {
                // A negative radius is rejected; zero means square corners, which lets Contains
                // skip the corner tests.
                if (value < 0)
                    throw new InvalidOperationException("The workspace corner radius has to be non-negative.");

                // The check uses the current Size, so set Size before CornerRadius. A later Size
                // change is not re-checked against the radius.
                if ((value > 0.5 * Size.x) || (value > 0.5 * Size.y))
                    throw new InvalidOperationException("The workspace corner radius has to be smaller than half of the x and y sizes of the field.");

                _cornerRadius = value;
            }
        }

        /// <summary>
        /// Gets the left-bottom corner in XY
        /// </summary>
        public dvec2 LeftBottom => Offset.xy - 0.5 * Size.xy;

        /// <summary>
        /// Gets the right-top corner in XY
        /// </summary>
        public dvec2 RightTop => Offset.xy + 0.5 * Size.xy;

        /// <summary>
        /// (!) Assumes single scan controller
        /// </summary>
        public ScanControllerSetup ScanController => ScanControllers.Single();

        /// <summary>
        /// Determines whether an XY position including an XY size lies within the workspace.
        /// </summary>
        /// <param name="position">Position to test</param>
        /// <param name="size">Size</param>
        /// <param name="margin">Margin in mm. Either has to be non-negative to shrink the workspace, or negative for a larger workspace</param>
        /// <returns></returns>
        public bool Contains(dvec2 position, dvec2 size, double margin) => Contains(position, size, new dvec2(margin));

        /// <summary>
        /// Determines whether an XY position including an XY size lies within the workspace.
        /// </summary>
        /// <param name="position">Position to test</param>
        /// <param name="size">Size</param>
        /// <param name="margin">Margin in mm in X and Y for the workspace border</param>
        /// <returns></returns>
        public bool Contains(dvec2 position, dvec2 size, dvec2 margin)
        {
            // A positive margin shrinks the usable rectangle on every side and a negative one
            // grows it. For example, LeftBottom (-50,-50) with margin 2 gives an inner edge at
            // (-48,-48).
            var workspaceLeftBottom = LeftBottom + margin;
            var workspaceRightTop = RightTop - margin;
            // The item's half size has to fit between its centre and each shrunken edge. Touching
            // an edge exactly still counts as inside.
            if ((position.x - workspaceLeftBottom.x < 0.5 * size.x) ||
                (workspaceRightTop.x - position.x < 0.5 * size.x) ||
                (position.y - workspaceLeftBottom.y < 0.5 * size.y) ||
                (workspaceRightTop.y - position.y < 0.5 * size.y))
            {
                return false;
            }
            // The margin also eats into the corner rounding, using the smaller of the two axis
            // margins. For example, a radius of 10 with margin (2,3) leaves a radius of 8, and any
            // margin of 10 or more leaves square corners.
            var radius = Math.Max(0, CornerRadius - Math.Min(margin.x, margin.y));
            if (radius <= 0)
            {
                return true;
            }
            var tl = workspaceLeftBottom + radius;
            var tr = workspaceRightTop - radius;
            // For the corner tests the item is treated as a square whose side is its diagonal
            // length, so a size of (3,4) gives a side of 5.
            var distance = size.Length;
            var testPosition = tl;
            // Clamping each coordinate to the arc centre gives zero distance unless the item
            // reaches past the centre toward that corner. In that case, the distance from the
            // item's outer corner to the centre must not exceed the radius.
            var normal = dvec2.Min(position - 0.5 * distance, testPosition);
            if ((normal - testPosition).Length > radius)
            {
                return false;
            }
            testPosition = new dvec2(tr.x, tl.y);
            normal = new dvec2(Math.Max(position.x + 0.5 * distance, testPosition.x), Math.Min(position.y - 0.5 * distance, testPosition.y));
            if ((normal - testPosition).Length > radius)
            {
                return false;
            }
            testPosition = new dvec2(tl.x, tr.y);
            normal = new dvec2(Math.Min(position.x - 0.5 * distance, testPosition.x), Math.Max(position.y + 0.5 * distance, testPosition.y));
            if ((normal - testPosition).Length > radius)
            {
                return false;
            }
            testPosition = tr;
            normal = dvec2.Max(position + 0.5 * distance, testPosition);
            if ((normal - testPosition).Length > radius)
            {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            return $"'{Name}': Size=({Size.x}, {Size.y}, {Size.z}), Offset=({Offset.x}, {Offset.y}, {Offset.z}), " +
                (CornerRadius != 0 ? $"Corner Radius={CornerRadius}, " : string.Empty) +
                $"{ScanControllers.Count} scan controller(s)";
        }
    }
}
