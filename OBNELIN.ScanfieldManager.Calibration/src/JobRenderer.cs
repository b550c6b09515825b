/*
 * Turns the calibration jobs of a marking ticket into output files: one 600 dpi PNG, one saved job
 * file and one JSON plate description per job. For a PNG, the QR, fiducial and pattern jobs are
 * merged into one combined job definition, dry-run, recoloured and rendered, and the PNG's
 * metadata is then rewritten. Each batch method numbers its files from zero, so one job's files
 * share a name and differ only in extension.
 */
using OBNELIN.Marker.Device.ScanController;
using OBNELIN.Marker.Job;
using OBNELIN.Marker.Job.Executor;
using OBNELIN.Marker.JobElement;
using OBNELIN.Shared;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class JobRenderer
    {
        public string FilenamePrefix { get; set; } = "";
        public string FilenameSuffix { get; set; } = "";

        /// <summary>
        /// Only a non-blank suffix gets an underscore in front of it, so an empty suffix leaves no
        /// trailing separator.
        /// </summary>
        private string Separator
        {
            get => string.IsNullOrWhiteSpace(FilenameSuffix) ? string.Empty : "_";
        }

        /// <summary>
        /// Example: prefix "cal", index 3, suffix "x" and extension "png" give "cal03_x.png", while
        /// an empty suffix gives "cal03.png". D2 pads to two digits but doesn't cut, so index 100
        /// gives "100". The name has no folder, so it is relative unless the prefix holds one.
        /// </summary>
        private string ToFilename(int idx, string extension) => $"{FilenamePrefix}{idx:D2}{Separator}{FilenameSuffix}.{extension}";

        /// <summary>
        /// The loop starts at index 1, so pen 0 keeps its colour.
        /// </summary>
        internal static void SetPenColor(JobDefinition jobDefinition, Color color)
        {
            // We do not care about the DRY/BLANK pen, just the visible settings.
            for (int index = 1; index < jobDefinition.PenSet.PenMap.Count; index++)
            {
                jobDefinition.PenSet[index].Color = color;
            }
        }

        /// <summary>
        /// Workspace, offset and configuration come only from the QR ticket. The fiducial and
        /// pattern definitions add just their elements.
        /// </summary>
        private static JobDefinition PreparePhonyJobDefinition(MarkingTicket.CalibrationJob calibrationJob)
        {
            var result = new JobDefinition
            {
                Label = "Phony Job",
                Workspace = calibrationJob.QRTicket.JobDefinition.Workspace,
                WorkspaceOffset = calibrationJob.QRTicket.JobDefinition.WorkspaceOffset,
                WorkspaceConfiguration = calibrationJob.QRTicket.JobDefinition.WorkspaceConfiguration,
            };
            result.ScanControllers.AddRange(calibrationJob.ScanControllers);
            // Elements are added in order: QR first, then fiducials, then pattern.
            foreach (BaseJobElement jobElementHolder in calibrationJob.QRTicket.JobDefinition.JobElements.Select(m => m.JobElement)
                                                   .Concat(calibrationJob.FiducialsTicket.JobDefinition.JobElements.Select(m => m.JobElement))
                                                   .Concat(calibrationJob.PatternTicket.JobDefinition.JobElements.Select(m => m.JobElement)))
            {
                result.AddJobElement(jobElementHolder);
            }
            return result;
        }

        /// <summary>
        /// Renders the job to the file, then loads that PNG back and saves it with new metadata
        /// over the same path.
        /// </summary>
        private static void SaveBitmap(JobDefinition jobDefinition, string filename, double markWidth, ImageMetadata imageMetadata = null)
        {
            // Every pen but the first is set to near-white, which draws against the black
            // background passed to the render call.
            SetPenColor(jobDefinition, new Color { A = 255, R = 254, G = 254, B = 254 });
            Calibrations.MarkerAPI.JobManager.RenderAsBitmapDpi(jobDefinition, filename, 600, markWidth, Colors.Black);
            // The DPI written into the metadata is the same 600 used for rendering.
            using (var pngStructure = PngSerializer.Deserialize(filename))
            {
                pngStructure.Metadata.DpiX = 600;
                pngStructure.Metadata.DpiY = 600;
                if (imageMetadata == null)
                    pngStructure.Metadata.Source = "JobRenderer";
                else
                {
                    pngStructure.Metadata.Author = imageMetadata.Author;
                    pngStructure.Metadata.Source = "JobRenderer";
                    pngStructure.Metadata.Comment = imageMetadata.Comment;
                    // The list is cleared before copying, so the file ends up with exactly the
                    // supplied temperatures.
                    pngStructure.Metadata.Temperatures.Clear();
                    foreach (var temperature in imageMetadata.Temperatures)
                        pngStructure.Metadata.Temperatures.Add(temperature);
                }
                PngSerializer.Serialize(filename, pngStructure);
            }
        }

        /// <summary>
        /// Blocks on the dry run with Wait() before rendering. The bitmap is only saved after the
        /// dry run on the same definition has finished.
        /// </summary>
        public static void WriteBitmap(MarkingTicket.CalibrationJob calibrationJob, string filename, double markWidth, ImageMetadata imageMetadata = null)
        {
            JobDefinition phonyJobDefinition = PreparePhonyJobDefinition(calibrationJob);
            Calibrations.MarkerAPI.JobManager.DryRunAsync(phonyJobDefinition).Wait();
            SaveBitmap(phonyJobDefinition, filename, markWidth, imageMetadata);
        }

        /// <summary>
        /// Same steps as WriteBitmap, but the dry run is awaited instead of blocked on.
        /// </summary>
        public static async Task WriteBitmapAsync(MarkingTicket.CalibrationJob calibrationJob, string filename, double markWidth, ImageMetadata imageMetadata = null)
        {
            JobDefinition phonyJobDefinition = PreparePhonyJobDefinition(calibrationJob);
            await Calibrations.MarkerAPI.JobManager.DryRunAsync(phonyJobDefinition);
            SaveBitmap(phonyJobDefinition, filename, markWidth, imageMetadata);
        }

        /// <summary>
        /// Writes one PNG per job, one at a time and in job order.
        /// </summary>
        public void WriteBitmaps(MarkingTicket markingTicket, double markWidth)
        {
            int idx = 0;
            foreach (MarkingTicket.CalibrationJob calibrationJob in markingTicket.Jobs)
            {
                string filename = ToFilename(idx++, "png");
                WriteBitmap(calibrationJob, filename, markWidth);
            }
        }

        /// <summary>
        /// Saves only each job's pattern definition, not the merged one used for bitmaps.
        /// </summary>
        public void WriteRGJobs(MarkingTicket markingTicket)
        {
            int idx = 0;
            foreach (JobDefinition jobDefinition in markingTicket.Jobs.Select(n => n.PatternTicket.JobDefinition))
            {
                string filename = ToFilename(idx++, "rg");
                Calibrations.MarkerAPI.JobManager.SaveJob(jobDefinition, filename);
            }
        }

        /// <summary>
        /// Writes the pattern ticket's calibration plate as JSON text, replacing any file that
        /// already has that name.
        /// </summary>
        public void WriteJsons(MarkingTicket markingTicket)
        {
            int idx = 0;
            foreach (var calibrationJob in markingTicket.Jobs.Select(n => n.PatternTicket))
            {
                var filename = ToFilename(idx++, "json");
                File.WriteAllText(filename, calibrationJob.CalibrationPlate.ConvertToJSON());
            }
        }
    }
}
