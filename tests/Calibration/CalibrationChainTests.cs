using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using GlmSharp;
using OBNELIN.Marker.Common;
using OBNELIN.Marker.Configuration;
using OBNELIN.Marker.Corrections;
using OBNELIN.Marker.Device.ScanController;
using OBNELIN.Marker.Device.ScanHead;
using OBNELIN.Marker.Job;
using OBNELIN.Marker.JobElement;
using OBNELIN.Marker.VectorGraphicElement.MetafileCommand;
using OBNELIN.ScanfieldManager;
using OBNELIN.ScanfieldManager.Calibration;

namespace ScanfieldSuite.Tests.Calibration
{
    /// <summary>
    /// The host's part of a calibration's chain of jobs, shared by the calibration chain tests: scan controller devices
    /// whose heads hold a correction file, the workspace, a database for the plates, and the rendering of a marked plate.
    /// </summary>
    public sealed class CalibrationChain : IDisposable
    {
        public string Directory { get; } = Path.Combine(Path.GetTempPath(), "CalibrationChain_" + Guid.NewGuid().ToString("N"));
        public DatabaseAccess Database => DatabaseAccess.Instance;
        public WorkspaceConfiguration WorkspaceConfiguration { get; } = new WorkspaceConfiguration { Name = "Workspace" };
        public Dictionary<string, string> CorrectionFiles { get; } = new Dictionary<string, string>();

        /// <summary>A scan controller device that marks nothing and counts the jobs it is handed.</summary>
        internal class ScanController : BaseScanController
        {
            public int Runs { get; private set; }
            public override void Initialize() { }
            public override void Connect() { }
            public override void Disconnect() { }
            public override void UpdateScanHeadConfiguration() { }
            public override void ExecuteMetafile(PenSet penSet, dmat4 modelMatrix, IList<BaseMetafileCommand> commands) => Runs++;
        }

        public CalibrationChain(dvec3 workspaceSize)
        {
            System.IO.Directory.CreateDirectory(Directory);
            SystemIO.Instance.LogDirectory = Directory;
            Database.Create(Path.Combine(Directory, "calibration.db"));
            WorkspaceConfiguration.Workspace.Size = workspaceSize;
        }

        public void Dispose() => System.IO.Directory.Delete(Directory, true);

        /// <summary>Adds a scan controller of the given field to the host and the workspace; its head's correction is a fresh table.</summary>
        public string AddScanController(dvec3 fieldSize, dvec3 offset, double bitsPerMicronZ = 1)
        {
            var name = "SC " + Guid.NewGuid().ToString("N");
            var file = Path.Combine(Directory, name + CorrectionTypesManager.GetFileExtension(CorrectionType.Field));
            new FieldCorrection(fieldSize, 9, 9, 1, 1, bitsPerMicronZ, 1e6).Save(file);
            var device = (BaseScanController)Calibrations.MarkerAPI.DeviceManager.AddDevice(name, typeof(ScanController));
            device.AssignScanHead(new BaseScanHead { CorrectionFile = file });
            CorrectionFiles[name] = file;
            WorkspaceConfiguration.ScanControllers.Add(new WorkspaceConfiguration.ScanControllerSettings { Name = name, IsEnabled = true, FieldSize = fieldSize, Offset = offset });
            return name;
        }

        public static IList<MarkingTicket.CalibrationJob> Jobs(MarkingTicket ticket) =>
            (IList<MarkingTicket.CalibrationJob>)typeof(MarkingTicket).GetProperty("Jobs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ticket);

        /// <summary>
        /// Renders a calibration job as JobRenderer.WriteBitmap does: the QR code, fiducials and pattern, dry run, drawn by
        /// the host at 600 dpi on black, with JobRenderer's PNG metadata. JobRenderer itself sets WPF colours, whose
        /// members have no bodies under Mono: here the pens keep no colour, which the host draws in the background's
        /// complement, and the black background is written into the colour's stored bytes.
        /// The pattern can be drawn as a marking head with errors would mark it: scaled by patternScale about the
        /// workspace centre (drawn at dpi × scale on a workspace ÷ scale), and the elements of one scan controller shifted.
        /// Each part is drawn on its own and the parts are laid over each other.
        /// </summary>
        public string Render(MarkingTicket.CalibrationJob calibrationJob, string name, double markWidth, double patternScale = 1, string shiftedScanController = null, dvec2 shift = default(dvec2))
        {
            IEnumerable<BaseJobElement> Elements(JobTicket ticket) => ticket.JobDefinition.JobElements.Select(n => n.JobElement);
            bool Shifted(BaseJobElement element) => element.AllowedScanControllers.Any(n => n.Name == shiftedScanController);
            var job = calibrationJob.QRTicket.JobDefinition;
            var file = Path.Combine(Directory, name + ".png");
            var parts = new (IEnumerable<BaseJobElement> elements, double scale, dvec2 shift)[]
            {
                (Elements(calibrationJob.QRTicket).Concat(Elements(calibrationJob.FiducialsTicket)), 1.0, dvec2.Zero),
                (Elements(calibrationJob.PatternTicket).Where(n => !Shifted(n)), patternScale, dvec2.Zero),
                (Elements(calibrationJob.PatternTicket).Where(Shifted), 1.0, shift),
            };
            var images = parts.Select((part, i) => RenderJob(job, part.elements, Path.Combine(Directory, $"{name}_{i}.png"), markWidth, part.scale, part.shift)).ToList();
            var area = new Rectangle(0, 0, images[0].Width, images[0].Height);
            var bytes = images.Select(image =>
            {
                var data = image.LockBits(area, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                var imageBytes = new byte[data.Stride * area.Height];
                Marshal.Copy(data.Scan0, imageBytes, 0, imageBytes.Length);
                image.UnlockBits(data);
                return imageBytes;
            }).ToList();
            // All drawn white on black: the lightest of the pixels.
            for (int i = 0; i < bytes[0].Length; i++)
                bytes[0][i] = bytes.Max(n => n[i]);
            var plate = images[0].LockBits(area, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            Marshal.Copy(bytes[0], 0, plate.Scan0, bytes[0].Length);
            images[0].UnlockBits(plate);
            images[0].Save(file, ImageFormat.Png);
            images.ForEach(n => n.Dispose());
            using (var png = PngSerializer.Deserialize(file))
            {
                png.Metadata.DpiX = 600;
                png.Metadata.DpiY = 600;
                png.Metadata.Source = "JobRenderer";
                PngSerializer.Serialize(file, png);
            }
            return file;
        }

        private static Bitmap RenderJob(JobDefinition workspace, IEnumerable<BaseJobElement> elements, string file, double markWidth, double scale, dvec2 shift)
        {
            var job = Calibrations.MarkerAPI.JobManager.CreateNewJob("Phony Job");
            job.Workspace = workspace.Workspace / scale;
            job.WorkspaceOffset = workspace.WorkspaceOffset - new dvec3(shift, 0);
            foreach (var element in elements)
                job.AddJobElement(element);
            object black = default(System.Windows.Media.Color);
            var field = black.GetType().GetField("sRgbColor", BindingFlags.Instance | BindingFlags.NonPublic);
            var stored = field.GetValue(black);
            stored.GetType().GetField("a").SetValue(stored, (byte)255);
            field.SetValue(black, stored);
            Calibrations.MarkerAPI.JobManager.DryRunAsync(job).Wait();
            Calibrations.MarkerAPI.JobManager.RenderAsBitmapDpi(job, file, (int)Math.Round(600 * scale), markWidth / scale, (System.Windows.Media.Color)black);
            return new Bitmap(new MemoryStream(File.ReadAllBytes(file)));
        }

        /// <summary>Stores the job and its plates as the program does when it marks them.</summary>
        public void Store(ICalibration calibration, WorkspaceSetup workspaceSetup, MarkSettings markSettings, MarkingTicket markingTicket)
        {
            var calID = Guid.NewGuid().ToString();
            Database.InsertJob(new Job { CalID = calID, User = "user", CreationDate = DateTime.Now, CalibrationType = calibration.Name, WorkspaceSetup = workspaceSetup, Parameters = calibration.GetConfig(), Status = JobStatus.Marked });
            Database.InsertWorkflow(calID, Workflow.Mark, DateTime.Now);
            foreach (var job in Jobs(markingTicket))
                Database.InsertPlate(new Plate { PlateID = job.QRTicket.PlateID, CalID = calID, DesignParameters = job.QRTicket.CalibrationPlate, MarkSettings = markSettings });
        }

        /// <summary>The analysis ticket of the marked plates: each plate as loaded from the database, with an image container of its PNG.</summary>
        public AnalysisTicket Ticket(MarkingTicket markingTicket, params string[] pngs)
        {
            var plates = Jobs(markingTicket).Select(n => Database.LoadPlate(n.QRTicket.PlateID)).ToList();
            var ticket = new AnalysisTicket { WorkspaceSetup = Database.LoadJob(plates[0].CalID).WorkspaceSetup };
            for (int i = 0; i < plates.Count; i++)
                ticket.AnalysisItems.Add(new AnalysisItem { Plate = plates[i], ImageContainer = new ImageContainer(new Bitmap(pngs[i]), new DeviceCalibration(), PngSerializer.Deserialize(pngs[i]).Metadata, false) });
            return ticket;
        }
    }
}
