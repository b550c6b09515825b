// Stand-in for the marking host's vector graphic model (OBNELIN.Marker.VectorGraphicElement): layers of paths made of
// lines and arcs, the fillings and the barcode profiles, and how they turn into metafile commands.
using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;
using OBNELIN.Marker.VectorGraphicElement.MetafileCommand;

namespace OBNELIN.Marker.VectorGraphicElement
{
    public class VectorGraphicEngine
    {
        internal IList<VectorGraphicLayer> Layers { get; } = new List<VectorGraphicLayer>();

        public VectorGraphicLayer AddLayer()
        {
            var layer = new VectorGraphicLayer();
            Layers.Add(layer);
            return layer;
        }
    }

    public class VectorGraphicLayer
    {
        internal IList<VectorGraphicPath> Paths { get; } = new List<VectorGraphicPath>();

        /// <summary>Starts a path; a relative start is taken from the end of the layer's previous path.</summary>
        public VectorGraphicPath AddPath(dvec3 start, bool closed = false, bool relative = false)
        {
            var path = new VectorGraphicPath(relative && Paths.Any() ? Paths.Last().End + start : start, closed);
            Paths.Add(path);
            return path;
        }
    }

    public class VectorGraphicPath
    {
        private readonly List<(dvec3 end, dvec3 center, double angle, bool isArc)> _segments = new List<(dvec3, dvec3, double, bool)>();

        internal VectorGraphicPath(dvec3 start, bool closed)
        {
            Start = start;
            IsClosed = closed;
        }

        public dvec3 Start { get; }
        public bool IsClosed { get; }

        /// <summary>The pen of this path; null takes the element's pen.</summary>
        public int? PenNumber { get; set; }

        internal dvec3 End => _segments.Any() ? _segments.Last().end : Start;

        public void SetPen(int penNumber) => PenNumber = penNumber;

        public void LineTo(dvec3 end) => _segments.Add((end, default(dvec3), 0, false));

        /// <summary>An arc by angle (radians, counter-clockwise) around the centre; a relative centre is taken from the current point.</summary>
        public void ArcTo(double angle, dvec3 center = default(dvec3), bool relative = false)
        {
            var current = End;
            var c = relative ? current + center : center;
            var start = current - c;
            var end = new dvec3(start.x * Math.Cos(angle) - start.y * Math.Sin(angle), start.x * Math.Sin(angle) + start.y * Math.Cos(angle), start.z) + c;
            _segments.Add((end, c, angle, true));
        }

        /// <summary>The path as metafile commands, moved by offset.</summary>
        internal IEnumerable<BaseMetafileCommand> CreateMetafile(dvec3 offset)
        {
            var current = Start + offset;
            PolyLineMetafileCommand polyline = null;
            var segments = IsClosed && End != Start ? _segments.Concat(new[] { (Start, default(dvec3), 0.0, false) }) : _segments;
            foreach (var (end, center, angle, isArc) in segments)
            {
                if (isArc)
                {
                    if (polyline != null)
                        yield return polyline;
                    polyline = null;
                    yield return new ArcToMetafileCommand { SegmentEndPointPair = Tuple.Create(current, end + offset), CenterPoint = center + offset, Angle = angle };
                }
                else
                {
                    polyline = polyline ?? new PolyLineMetafileCommand { SegmentEndPointPair = Tuple.Create(current, current) };
                    polyline.Points.Add(end + offset);
                    polyline.SegmentEndPointPair = Tuple.Create(polyline.SegmentEndPointPair.Item1, end + offset);
                }
                current = end + offset;
            }
            if (polyline != null || !_segments.Any())
                yield return polyline ?? new PolyLineMetafileCommand { SegmentEndPointPair = Tuple.Create(current, current) };
        }

        /// <summary>The closed outline of the path as a polygon, arcs flattened.</summary>
        internal IEnumerable<dvec2> Outline()
        {
            yield return Start.xy;
            var current = Start;
            foreach (var (end, center, angle, isArc) in _segments)
            {
                if (isArc)
                {
                    var steps = Math.Max(1, (int)Math.Ceiling(Math.Abs(angle) / (2 * Math.PI) * 72));
                    var radius = current - center;
                    for (int i = 1; i < steps; i++)
                    {
                        var a = angle * i / steps;
                        yield return new dvec2(radius.x * Math.Cos(a) - radius.y * Math.Sin(a), radius.x * Math.Sin(a) + radius.y * Math.Cos(a)) + center.xy;
                    }
                }
                yield return end.xy;
                current = end;
            }
        }
    }
}

namespace OBNELIN.Marker.VectorGraphicElement.Filling
{
    public abstract class FillingProfile
    {
    }

    /// <summary>Parallel lines across the area inside the outlines (even-odd), Pitch apart and kept Offset inside them.</summary>
    public class HatchFillingProfile : FillingProfile
    {
        public double Pitch { get; set; }
        public double Offset { get; set; }

        internal IEnumerable<(dvec2 start, dvec2 end)> Hatch(IList<IList<dvec2>> outlines)
        {
            var points = outlines.SelectMany(n => n).ToList();
            if (!points.Any())
                yield break;
            double minY = points.Min(n => n.y) + Offset, maxY = points.Max(n => n.y) - Offset;
            if (maxY < minY)
                yield break;
            int count = (int)Math.Floor((maxY - minY) / Pitch) + 1;
            double firstY = minY + 0.5 * (maxY - minY - (count - 1) * Pitch);
            for (int i = 0; i < count; i++)
            {
                double y = firstY + i * Pitch;
                var crossings = outlines.SelectMany(outline => outline.Select((p, k) => (a: p, b: outline[(k + 1) % outline.Count])))
                    .Where(e => (e.a.y <= y) != (e.b.y <= y))
                    .Select(e => e.a.x + (y - e.a.y) / (e.b.y - e.a.y) * (e.b.x - e.a.x))
                    .OrderBy(x => x).ToList();
                for (int k = 0; k + 1 < crossings.Count; k += 2)
                    if (crossings[k + 1] - crossings[k] > 2 * Offset)
                        yield return (new dvec2(crossings[k] + Offset, y), new dvec2(crossings[k + 1] - Offset, y));
            }
        }
    }

    /// <summary>Lines per barcode cell row, kept Padding inside the cells' ends.</summary>
    public class CellHatchFillingProfile : FillingProfile
    {
        public int Lines { get; set; }
        public double Padding { get; set; }
    }
}

namespace OBNELIN.Marker.VectorGraphicElement.Barcode
{
    public abstract class BarcodeProfile
    {
        public string Data { get; set; }

        /// <summary>Edge length of the code.</summary>
        public double Size { get; set; }

        internal abstract ZXing.BarcodeFormat Format { get; }
    }

    public class QrCodeProfile : BarcodeProfile
    {
        internal override ZXing.BarcodeFormat Format => ZXing.BarcodeFormat.QR_CODE;
    }
}
