// Stand-in for the marking host's jobs (OBNELIN.Marker.Job): the job definition and the job manager, which builds
// jobs, runs them by handing their metafile commands to the scan controllers, renders them to a bitmap and saves them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GlmSharp;
using OBNELIN.Marker.Common;
using OBNELIN.Marker.Device.ScanController;
using OBNELIN.Marker.JobElement;
using OBNELIN.Marker.VectorGraphicElement.MetafileCommand;

namespace OBNELIN.Marker.Job
{
    public class JobElementHolder
    {
        public BaseJobElement JobElement { get; set; }
    }

    public class JobDefinition
    {
        public string Label { get; set; }

        /// <summary>Size of the workspace (µm); its centre is at <see cref="WorkspaceOffset"/>.</summary>
        public dvec3 Workspace { get; set; }
        public dvec3 WorkspaceOffset { get; set; }
        public string WorkspaceConfiguration { get; set; }
        public PenSet PenSet { get; } = new PenSet();
        public List<BaseScanController> ScanControllers { get; } = new List<BaseScanController>();
        public IList<JobElementHolder> JobElements { get; } = new List<JobElementHolder>();

        public void AddJobElement(BaseJobElement jobElement) => JobElements.Add(new JobElementHolder { JobElement = jobElement });

        /// <summary>The metafile commands of the elements the given scan controller may mark (null: all elements).</summary>
        internal IList<BaseMetafileCommand> CreateMetafile(BaseScanController scanController) => JobElements
            .Select(n => n.JobElement)
            .Where(n => scanController == null || !n.AllowedScanControllers.Any() || n.AllowedScanControllers.Contains(scanController))
            .SelectMany(n => n.CreateMetafile())
            .ToList();

        public override string ToString() => $"'{Label}', {JobElements.Count} element(s)";
    }

    public partial class JobManager
    {
        public JobDefinition CreateNewJob(string label) => new JobDefinition { Label = label };

        /// <summary>Marks the job: each of its scan controllers gets the commands of the elements it may mark.</summary>
        public Task RunAsync(JobDefinition job) => Task.Run(() =>
        {
            foreach (var scanController in job.ScanControllers)
                scanController.ExecuteMetafile(job.PenSet, dmat4.Identity, job.CreateMetafile(scanController));
        });

        /// <summary>Goes through the job as a run does, building every element's commands, without handing them to a device.</summary>
        public Task DryRunAsync(JobDefinition job) => Task.Run(() => job.CreateMetafile(null));

        /// <summary>
        /// Draws the job's workspace as a PNG at the given dpi: the background colour, and every marked vector as a line
        /// of the mark width in its pen's colour (a pen without colour draws in the background's complement).
        /// </summary>
        public void RenderAsBitmapDpi(JobDefinition job, string filename, int dpi, double markWidth, System.Windows.Media.Color background)
        {
            double scale = dpi / 25400.0; // pixels per µm
            var leftTop = new dvec2(job.WorkspaceOffset.x - 0.5 * job.Workspace.x, job.WorkspaceOffset.y + 0.5 * job.Workspace.y);
            PointF ToPixel(dvec3 p) => new PointF((float)((p.x - leftTop.x) * scale), (float)((leftTop.y - p.y) * scale));
            var backgroundColor = ToDrawingColor(background);
            using (var bitmap = new Bitmap((int)Math.Ceiling(job.Workspace.x * scale), (int)Math.Ceiling(job.Workspace.y * scale), PixelFormat.Format24bppRgb))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                bitmap.SetResolution(dpi, dpi);
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.Clear(backgroundColor);
                var pen = job.PenSet.DefaultPen;
                foreach (var command in job.CreateMetafile(null))
                {
                    if (command is SetPenMetafileCommand setPen)
                    {
                        pen = setPen.PenNumber < job.PenSet.PenMap.Count ? job.PenSet.PenMap[setPen.PenNumber] : job.PenSet.DefaultPen;
                        continue;
                    }
                    if (!(pen.ShouldMark ?? job.PenSet.DefaultPen.ShouldMark ?? true))
                        continue;
                    var color = pen.Color ?? job.PenSet.DefaultPen.Color;
                    var drawingColor = color.HasValue ? ToDrawingColor(color.Value)
                        : Color.FromArgb(255, 255 - backgroundColor.R, 255 - backgroundColor.G, 255 - backgroundColor.B);
                    using (var drawingPen = new Pen(drawingColor, (float)(markWidth * scale)) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
                    {
                        var points = Vectors(command).Select(ToPixel).ToArray();
                        if (points.Length > 1)
                            graphics.DrawLines(drawingPen, points);
                    }
                }
                bitmap.Save(filename, ImageFormat.Png);
            }
        }

        /// <summary>Writes the job as text: its settings, its pens and its metafile commands.</summary>
        public void SaveJob(JobDefinition job, string filename)
        {
            string V(dvec3 v) => string.Format(CultureInfo.InvariantCulture, "{0:R},{1:R},{2:R}", v.x, v.y, v.z);
            var lines = new List<string>
            {
                "# Job (marking host stand-in format)",
                "Label=" + job.Label,
                "Workspace=" + V(job.Workspace),
                "WorkspaceOffset=" + V(job.WorkspaceOffset),
                "WorkspaceConfiguration=" + job.WorkspaceConfiguration,
            };
            var pens = new[] { ("DefaultPen", job.PenSet.DefaultPen) }.Concat(job.PenSet.PenMap.Select((pen, i) => ("Pen" + i, pen)));
            foreach (var (name, pen) in pens)
                lines.Add(name + "=" + string.Join(";", typeof(MarkerPen).GetProperties()
                    .Where(p => p.GetValue(pen) != null).Select(p => p.Name + ":" + Convert.ToString(p.GetValue(pen), CultureInfo.InvariantCulture))));
            lines.Add("Commands");
            foreach (var command in job.CreateMetafile(null))
            {
                if (command is SetPenMetafileCommand setPen)
                    lines.Add("SetPen " + setPen.PenNumber);
                else
                    lines.Add(command.GetType().Name.Replace("MetafileCommand", "") + " " + string.Join(" ", Vectors(command).Select(V)));
            }
            File.WriteAllLines(filename, lines);
        }

        /// <summary>The points a drawing command passes through, from its start.</summary>
        private static IEnumerable<dvec3> Vectors(BaseMetafileCommand command)
        {
            switch (command)
            {
                case PolyLineMetafileCommand polyline:
                    return new[] { polyline.SegmentEndPointPair.Item1 }.Concat(polyline.Points);
                case CurveToMetafileCommand curve:
                    return Vectors(curve.CreatePolyline(500, 100.0));
                case ArcToMetafileCommand arc:
                    var radius = arc.SegmentEndPointPair.Item1 - arc.CenterPoint;
                    var steps = Math.Max(1, (int)Math.Ceiling(Math.Abs(arc.Angle) / (2 * Math.PI) * 72));
                    return Enumerable.Range(0, steps + 1).Select(i => arc.Angle * i / steps)
                        .Select(a => arc.CenterPoint + new dvec3(radius.x * Math.Cos(a) - radius.y * Math.Sin(a), radius.x * Math.Sin(a) + radius.y * Math.Cos(a), radius.z));
                default:
                    return Enumerable.Empty<dvec3>();
            }
        }

        /// <summary>
        /// Reads a WPF colour from its stored bytes: where WPF runs from its reference assemblies (Mono), the colour's
        /// members have no bodies.
        /// </summary>
        private static Color ToDrawingColor(System.Windows.Media.Color color)
        {
            var stored = typeof(System.Windows.Media.Color).GetField("sRgbColor", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(color);
            byte Channel(string name) => (byte)stored.GetType().GetField(name).GetValue(stored);
            return Color.FromArgb(Channel("a"), Channel("r"), Channel("g"), Channel("b"));
        }
    }
}
