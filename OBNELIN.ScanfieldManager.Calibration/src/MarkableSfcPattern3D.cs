using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;
using OBNELIN.Marker.Corrections;
using OBNELIN.MarkerPlugin.JobElements;

namespace OBNELIN.ScanfieldManager.JobElementsPlugin
{
    /// <summary>
    /// The line groups of the Z calibration: in each included group of the plate grid, GridPoints.z parallel lines
    /// of LineLength, LineSpacing apart and centred on the group, line i marked at the height
    /// ZPosition + (i - centre) * DeltaZ [bit] / (the correction's marking bits per µm at ZPosition) [µm]. A line that,
    /// extended by ExtensionDistance at both ends, leaves the field of the scan head (its correction file, placed at
    /// ScanHeadOffset and turned by ScanHeadRotation) is skipped and listed in SkippedLines as (group column, group row,
    /// line index).
    /// </summary>
    public class MarkableSfcPattern3D : MarkableVectorGraphic
    {
        public ivec3 GridPoints { get; set; }
        public List<ivec2> IncludedGroups { get; set; } = new List<ivec2>();
        public dvec2 Feature0 { get; set; }
        public dvec2 Pitch { get; set; }
        public double LineLength { get; set; }
        public double LineSpacing { get; set; }
        public double DeltaZ { get; set; }
        public double ExtensionDistance { get; set; }
        public double ZPosition { get; set; }
        public string CorrectionFile { get; set; }
        public dvec2 ScanHeadOffset { get; set; }
        public double ScanHeadRotation { get; set; }

        public List<(int, int, int)> SkippedLines { get; } = new List<(int, int, int)>();

        public override void Initialize()
        {
            SkippedLines.Clear();
            var correction = new FieldCorrection(CorrectionFile);
            var halfField = 0.5 * new dvec2(correction.FieldSizeX, correction.FieldSizeY);
            var layer = VectorGraphicEngine.AddLayer();
            double center = 0.5 * (GridPoints.z - 1);
            foreach (var group in IncludedGroups)
            {
                var groupCenter = Feature0 + new dvec2(group.x, group.y) * Pitch;
                for (int line = 0; line < GridPoints.z; line++)
                {
                    var x = groupCenter.x + (line - center) * LineSpacing;
                    var start = new dvec2(x, groupCenter.y - 0.5 * LineLength);
                    var end = new dvec2(x, groupCenter.y + 0.5 * LineLength);
                    if (!InField(start - ExtensionDistance * dvec2.UnitY, halfField) || !InField(end + ExtensionDistance * dvec2.UnitY, halfField))
                    {
                        SkippedLines.Add((group.x, group.y, line));
                        continue;
                    }
                    var z = ZPosition + (line - center) * DeltaZ / correction.GetMarkingBitsPerMicron(ZPosition);
                    var path = layer.AddPath(new dvec3(start, z));
                    path.LineTo(new dvec3(end, z));
                }
            }
        }

        private bool InField(dvec2 position, dvec2 halfField)
        {
            var p = position - ScanHeadOffset;
            var (cos, sin) = (Math.Cos(-ScanHeadRotation), Math.Sin(-ScanHeadRotation));
            var head = new dvec2(cos * p.x - sin * p.y, sin * p.x + cos * p.y);
            return Math.Abs(head.x) <= halfField.x && Math.Abs(head.y) <= halfField.y;
        }
    }
}
