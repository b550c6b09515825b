// Stand-in for the marking host's metafile commands (OBNELIN.Marker.VectorGraphicElement.MetafileCommand): the vector
// commands a job is turned into and that a scan controller marks. Coordinates are job coordinates (µm).
using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;

namespace OBNELIN.Marker.VectorGraphicElement.MetafileCommand
{
    public abstract class BaseMetafileCommand
    {
        /// <summary>Where the command starts (Item1) and ends (Item2).</summary>
        public Tuple<dvec3, dvec3> SegmentEndPointPair { get; set; }
    }

    /// <summary>Marks from the start point through each of the points in turn.</summary>
    public class PolyLineMetafileCommand : BaseMetafileCommand
    {
        public IList<dvec3> Points { get; set; } = new List<dvec3>();
    }

    /// <summary>Marks an arc from the start point around the centre point by an angle (radians, counter-clockwise).</summary>
    public class ArcToMetafileCommand : BaseMetafileCommand
    {
        public dvec3 CenterPoint { get; set; }
        public double Angle { get; set; }
    }

    /// <summary>Marks an elliptic arc from the start point around the centre point.</summary>
    public class EllipseToMetafileCommand : BaseMetafileCommand
    {
        public dvec3 CenterPoint { get; set; }
        public double AxesRatio { get; set; }
        public double SweepAngle { get; set; }
        public double OrientationAngle { get; set; }
    }

    public abstract class CurveToMetafileCommand : BaseMetafileCommand
    {
        protected abstract dvec3 PointAt(double t);

        protected abstract IEnumerable<dvec3> ControlPolygon { get; }

        /// <summary>The curve as a polyline of segments no longer than maxSegmentLength, and at most maxSegments of them.</summary>
        public PolyLineMetafileCommand CreatePolyline(int maxSegments, double maxSegmentLength)
        {
            var polygon = ControlPolygon.ToList();
            var length = polygon.Zip(polygon.Skip(1), (a, b) => (b - a).Length).Sum();
            var segments = Math.Max(1, Math.Min(maxSegments, (int)Math.Ceiling(length / maxSegmentLength)));
            return new PolyLineMetafileCommand
            {
                SegmentEndPointPair = SegmentEndPointPair,
                Points = Enumerable.Range(1, segments).Select(i => PointAt((double)i / segments)).ToList(),
            };
        }
    }

    public class QuadraticCurveToMetafileCommand : CurveToMetafileCommand
    {
        public dvec3 ControlPoint { get; set; }

        protected override IEnumerable<dvec3> ControlPolygon => new[] { SegmentEndPointPair.Item1, ControlPoint, SegmentEndPointPair.Item2 };

        protected override dvec3 PointAt(double t) =>
            (1 - t) * (1 - t) * SegmentEndPointPair.Item1 + 2 * (1 - t) * t * ControlPoint + t * t * SegmentEndPointPair.Item2;
    }

    public class CubicCurveToMetafileCommand : CurveToMetafileCommand
    {
        public dvec3 ControlPoint1 { get; set; }
        public dvec3 ControlPoint2 { get; set; }

        protected override IEnumerable<dvec3> ControlPolygon => new[] { SegmentEndPointPair.Item1, ControlPoint1, ControlPoint2, SegmentEndPointPair.Item2 };

        protected override dvec3 PointAt(double t) =>
            (1 - t) * (1 - t) * (1 - t) * SegmentEndPointPair.Item1 + 3 * (1 - t) * (1 - t) * t * ControlPoint1
            + 3 * (1 - t) * t * t * ControlPoint2 + t * t * t * SegmentEndPointPair.Item2;
    }

    public class SetPenMetafileCommand : BaseMetafileCommand
    {
        public int PenNumber { get; set; }
    }

    public enum SetDataMetafileCommandCode
    {
        DA1,
        RGBias,
        Sleep,
        JumpSpeed,
        MarkSpeed,
        DashedLines,
    }

    public class SetDataMetafileCommand : BaseMetafileCommand
    {
        public SetDataMetafileCommandCode Code { get; set; }
        public IList<double> Data { get; set; } = new List<double>();
    }

    public class LaserOnMetafileCommand : BaseMetafileCommand
    {
    }

    public class LaserOffMetafileCommand : BaseMetafileCommand
    {
    }

    public class SetBitmapMetafileCommand : BaseMetafileCommand
    {
    }
}
