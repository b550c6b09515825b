// Stand-in for the marking host's calibration pattern plug-in (OBNELIN.CalibrationPlugin.JobElements) and the
// markable vector graphic base it builds on: grids of marks over the field (or the sub field) that the Multi Point
// Editor marks and measures. Labels are not drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;
using OBNELIN.Marker.Common;
using OBNELIN.Marker.Corrections;
using OBNELIN.Marker.Profile.Model;
using OBNELIN.Marker.VectorGraphicElement.MetafileCommand;

namespace OBNELIN.Marker.JobElement
{
    /// <summary>The settings an element is marked with: its profile and the pens it brings.</summary>
    public class MarkableConfiguration
    {
        public MarkerProfile MarkerProfile { get; } = new MarkerProfile();
    }

    /// <summary>A vector graphic that brings its own pens: pen numbers it marks with come from its configuration.</summary>
    public abstract class BaseMarkableVectorGraphic : MarkableJobElement
    {
        public MarkableConfiguration MarkableConfiguration { get; } = new MarkableConfiguration();
    }
}

namespace OBNELIN.CalibrationPlugin.JobElements
{
    using OBNELIN.Marker.JobElement;

    /// <summary>
    /// A grid of GridPoints nodes spread over Width × Height centred on zero (or over the sub field's corners), at
    /// height ZPosition; each node gets <see cref="MarkNode"/>'s vectors.
    /// </summary>
    public abstract class MarkableCalibrationPatternBase : BaseMarkableVectorGraphic
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public double ZPosition { get; set; }
        public bool LabelGridPoints { get; set; }
        public bool ReduceGridPointsLabels { get; set; }
        public bool LabelAxes { get; set; }
        public bool SmallAxesLabel { get; set; }
        public bool UseSubfield { get; set; }
        /// <summary>Lower left and upper right corner of the sub field.</summary>
        public dvec2[] Subfield { get; set; }
        public bool TruncateToSubfield { get; set; }
        public double Magnification { get; set; } = 1;
        public bool UseCircularField { get; set; }

        protected abstract ivec2 Nodes { get; }

        /// <summary>Size of a node's mark: a fifth of the node spacing.</summary>
        protected double MarkSize => 0.2 * Math.Min(Width / Math.Max(1, Nodes.x - 1), Height / Math.Max(1, Nodes.y - 1));

        protected abstract IEnumerable<(dvec3 start, dvec3 end)> MarkNode(dvec3 node);

        public override IList<BaseMetafileCommand> CreateMetafile()
        {
            var commands = new List<BaseMetafileCommand>();
            var low = UseSubfield && !TruncateToSubfield ? Subfield[0] : new dvec2(-Width / 2, -Height / 2);
            var high = UseSubfield && !TruncateToSubfield ? Subfield[1] : new dvec2(Width / 2, Height / 2);
            var lines = new List<(dvec3, dvec3)>();
            for (int row = 0; row < Nodes.y; row++)
                for (int column = 0; column < Nodes.x; column++)
                {
                    var node = new dvec2(Nodes.x < 2 ? 0 : low.x + column * (high.x - low.x) / (Nodes.x - 1),
                                         Nodes.y < 2 ? 0 : low.y + row * (high.y - low.y) / (Nodes.y - 1));
                    if (UseSubfield && TruncateToSubfield && !InSubfield(node))
                        continue;
                    lines.AddRange(MarkNode(new dvec3(node, ZPosition) + Position));
                }
            AddLines(commands, PenNumber, lines);
            return commands;
        }

        private bool InSubfield(dvec2 p)
        {
            var center = (Subfield[0] + Subfield[1]) * 0.5;
            var half = (Subfield[1] - Subfield[0]) * 0.5;
            if (UseCircularField)
                return Math.Pow((p.x - center.x) / half.x, 2) + Math.Pow((p.y - center.y) / half.y, 2) <= 1 + 1e-9;
            return Math.Abs(p.x - center.x) <= half.x + 1e-9 && Math.Abs(p.y - center.y) <= half.y + 1e-9;
        }

        protected static IEnumerable<(dvec3, dvec3)> Cross(dvec3 node, double size)
        {
            yield return (node - new dvec3(size / 2, 0, 0), node + new dvec3(size / 2, 0, 0));
            yield return (node - new dvec3(0, size / 2, 0), node + new dvec3(0, size / 2, 0));
        }
    }

    public class MarkableCalibrationGridPattern : MarkableCalibrationPatternBase
    {
        public ivec2 GridPoints { get; set; }
        protected override ivec2 Nodes => GridPoints;
        protected override IEnumerable<(dvec3, dvec3)> MarkNode(dvec3 node) => Cross(node, MarkSize);
    }

    /// <summary>Each node is a dot fired Pulses times.</summary>
    public class MarkableCalibrationDrillPattern : MarkableCalibrationPatternBase
    {
        public ivec2 GridPoints { get; set; }
        public int Pulses { get; set; } = 1;
        public bool HighlightCenter { get; set; }
        protected override ivec2 Nodes => GridPoints;

        protected override IEnumerable<(dvec3, dvec3)> MarkNode(dvec3 node)
        {
            var dots = Enumerable.Repeat((node, node), Pulses);
            return HighlightCenter && node.xy == Position.xy ? dots.Concat(Cross(node, MarkSize)) : dots;
        }
    }

    /// <summary>Each node is a cross, optionally in a box BoxCrossRatio times its size.</summary>
    public class MarkableCalibrationCrossPattern : MarkableCalibrationPatternBase
    {
        public ivec2 GridPoints { get; set; }
        public bool SurroundingBox { get; set; }
        public double BoxCrossRatio { get; set; } = 1;
        protected override ivec2 Nodes => GridPoints;

        protected override IEnumerable<(dvec3, dvec3)> MarkNode(dvec3 node)
        {
            var lines = Cross(node, MarkSize).ToList();
            if (SurroundingBox)
            {
                var h = MarkSize * BoxCrossRatio / 2;
                var corners = new[] { new dvec3(-h, -h, 0), new dvec3(h, -h, 0), new dvec3(h, h, 0), new dvec3(-h, h, 0) };
                for (int i = 0; i < 4; i++)
                    lines.Add((node + corners[i], node + corners[(i + 1) % 4]));
            }
            return lines;
        }
    }

    /// <summary>Each node is a circle of Radius, drawn as 36 chords.</summary>
    public class MarkableCalibrationCirclePattern : MarkableCalibrationPatternBase
    {
        public ivec2 GridPoints { get; set; }
        public double Radius { get; set; }
        protected override ivec2 Nodes => GridPoints;

        protected override IEnumerable<(dvec3, dvec3)> MarkNode(dvec3 node)
        {
            dvec3 Point(int i) => node + new dvec3(Radius * Math.Cos(i * Math.PI / 18), Radius * Math.Sin(i * Math.PI / 18), 0);
            return Enumerable.Range(0, 36).Select(i => (Point(i), Point(i + 1)));
        }
    }

    /// <summary>
    /// Focus pattern: at each node GridPoints.z parallel lines LineSpacing apart, line i marked DeltaZ × (i − centre)
    /// above ZPosition, so the sharpest line shows the focus. DeltaZ is in Z bits of the correction file, turned into µm
    /// with the table's bits per µm at ZPosition. A ramping pen (SetRampingPen) marks each line when given.
    /// </summary>
    public class MarkableCalibrationPattern3D : MarkableCalibrationPatternBase
    {
        public ivec3 GridPoints { get; set; }
        public double LineSpacing { get; set; }
        public double DeltaZ { get; set; }
        public string CorrectionFile { get; set; }
        public double LineLengthScale { get; set; } = 1;
        public bool Horizontal { get; set; }
        public double BiasDelay { get; set; }
        public Func<double, int> SetRampingPen { get; set; }
        private double _deltaZMicrons;
        protected override ivec2 Nodes => new ivec2(GridPoints.x, GridPoints.y);

        protected override IEnumerable<(dvec3, dvec3)> MarkNode(dvec3 node)
        {
            var length = LineLengthScale * GridPoints.z * LineSpacing;
            for (int i = 0; i < GridPoints.z; i++)
            {
                var offset = (i - (GridPoints.z - 1) / 2.0) * LineSpacing;
                var center = node + (Horizontal ? new dvec3(0, offset, 0) : new dvec3(offset, 0, 0));
                center.z += (i - (GridPoints.z - 1) / 2.0) * _deltaZMicrons;
                var half = Horizontal ? new dvec3(length / 2, 0, 0) : new dvec3(0, length / 2, 0);
                yield return (center - half, center + half);
            }
        }

        public override IList<BaseMetafileCommand> CreateMetafile()
        {
            var table = new FieldCorrection(CorrectionFile);
            _deltaZMicrons = DeltaZ / table.GetApproximateConversionFactorZ(ZPosition + table.OpticalParam.FieldOffset.Z);
            if (SetRampingPen == null)
                return base.CreateMetafile();
            var commands = new List<BaseMetafileCommand>();
            foreach (var line in base.CreateMetafile().OfType<PolyLineMetafileCommand>())
                AddLines(commands, SetRampingPen((line.Points.Last() - line.SegmentEndPointPair.Item1).Length), new[] { (line.SegmentEndPointPair.Item1, line.Points.Last()) });
            return commands;
        }
    }
}
