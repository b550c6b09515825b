/*
 * Builds three marking jobs for a scanfield calibration (a QR code job, a fiducials job and a
 * pattern job) and fills them with elements placed at given positions. The constructor creates all
 * three jobs from the shared MarkSettings and gives each the same numbered pens, so the Add
 * methods only choose a pen number. Each Add method tags its elements with the scan controller
 * named by ScanControllerName, if it is set, and registers that controller on the job. Wide lines
 * are drawn as several parallel strokes whose offsets come from GetLineOffsets. The jerk-optimized
 * patterns switch to a pen without skywriting where the path turns sharply.
 */
using GlmSharp;
using OBNELIN.Marker.Common;
using OBNELIN.Marker.Device.ScanController;
using OBNELIN.Marker.JobElement;
using OBNELIN.Marker.Job;
using OBNELIN.Marker.Profile.Model;
using OBNELIN.Marker.VectorGraphicElement;
using OBNELIN.Marker.VectorGraphicElement.Barcode;
using OBNELIN.Marker.VectorGraphicElement.Filling;
using OBNELIN.MarkerPlugin.JobElements;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBNELIN.ScanfieldManager.Calibration
{
    internal class JobBuilder
    {
        public WorkspaceSetup WorkspaceSetup { get; private set; }
        public MarkSettings MarkSettings { get; private set; }
        /// <summary>
        /// Each job is created once in the constructor and only grows as the Add methods append
        /// elements to it.
        /// </summary>
        public JobDefinition QRJobDefinition { get; private set; }
        public JobDefinition FiducialsJobDefinition { get; private set; }
        public JobDefinition PatternJobDefinition { get; private set; }

        private string _scanControllerName;
        /// <summary>
        /// Read on every Add call and in ToScanController; when it is null, elements get no allowed
        /// scan controller and no controller is added to a job.
        /// </summary>
        public string ScanControllerName {
            get { return _scanControllerName; }
            set { _scanControllerName = value; }
        }

        /// <summary>
        /// These index into each job's PenSet; CreateJob tunes pens 1 to 4 and 6, while
        /// ZLinesPenNumber keeps the default pen settings.
        /// </summary>
        public const int QrPenNumber = 1;
        public const int FiducialPenNumber = 2;
        public const int CrossTurningSharplyPenNumber = 3;
        public const int CrossHeadingStraightPenNumber = 4;
        public const int ZLinesPenNumber = 5;
        public const int ZCalibrationCrossesPenNumber = 6;

        /// <summary>
        /// 15 degrees in radians (about 0.2618). It serves as the pens' skywriting minimum angle
        /// and, through its cosine of about 0.966, as the turn threshold in
        /// GetHeadingsAndPositions.
        /// </summary>
        protected const double MinimumCoH = 15 * Math.PI / 180;

        /// <summary>
        /// WorkspaceSetup and MarkSettings must be assigned before the CreateJob calls, because
        /// CreateJob and CreateDefaultPen read them.
        /// </summary>
        public JobBuilder(string name, WorkspaceSetup workspaceSetup, MarkSettings markSettings)
        {
            this.WorkspaceSetup = workspaceSetup;
            this.MarkSettings = markSettings;

            QRJobDefinition = CreateJob(name + " QR");
            FiducialsJobDefinition = CreateJob(name + " Fiducials");
            PatternJobDefinition = CreateJob(name + " Pattern");
        }

        /// <summary>
        /// Looks the controller up by name again on every call and adds it only when it is found
        /// and not already listed, so calling this once per element still leaves a single entry.
        /// </summary>
        private void AddScanControllerToJobDefinition(JobDefinition jobDefinition)
        {
            BaseScanController scanController = ToScanController();
            if (scanController != null && !jobDefinition.ScanControllers.Contains(scanController))
            {
                jobDefinition.ScanControllers.Add(scanController);
            }
        }
        
        /// <summary>
        /// Seeds every pen of a new job from MarkSettings. LmWidth is half the period of
        /// LmFrequency, so a frequency of 1000 gives 0.0005.
        /// </summary>
        private MarkerPen CreateDefaultPen()
        {
            return new MarkerPen
            {
                LaserFrequency = MarkSettings.LmFrequency,
                LmWidth = 0.5 / MarkSettings.LmFrequency,
                LaserPower = MarkSettings.LaserPower,
                JumpSpeed = MarkSettings.JumpSpeed,
                MarkSpeed = MarkSettings.MarkSpeed,
                JumpDelay = MarkSettings.JumpDelay,
                MarkDelay = MarkSettings.MarkDelay,
                LaserOnDelay = MarkSettings.LaserOnDelay,
                LaserOffDelay = MarkSettings.LaserOffDelay,
                SkyWritingMode = SkyWritingMode.ConstantAngular,
                SkyWritingMinCoH = MinimumCoH,
                SkyWritingExtensionTime = MarkSettings.SkywritingExtensionTime,
                SkyWritingLaserOnDelay = MarkSettings.SkywritingLaserOnDelay,
                SkyWritingLaserOffDelay = MarkSettings.SkywritingLaserOffDelay
            };
        }

        private JobDefinition CreateJob(string name)
        {
            JobDefinition jobDefinition = Calibrations.MarkerAPI.JobManager.CreateNewJob(name);
            jobDefinition.WorkspaceConfiguration = WorkspaceSetup.Name;
            jobDefinition.Workspace = WorkspaceSetup.Size;
            jobDefinition.WorkspaceOffset = WorkspaceSetup.Offset;
            // The default pen must be set before InheritFromDefault so that all pens start from
            // these values; the overrides below then change only what differs.
            jobDefinition.PenSet.CopyToDefaultPen(CreateDefaultPen());
            jobDefinition.PenSet.InheritFromDefault();

            // Pen for QR Code
            MarkerPen penQR = jobDefinition.PenSet[QrPenNumber];

            // The QR pen jumps at its own mark speed and runs without skywriting and without jump
            // or mark delays.
            penQR.LaserPower = MarkSettings.QrLaserPower;
            penQR.JumpSpeed = MarkSettings.QrMarkSpeed;
            penQR.MarkSpeed = MarkSettings.QrMarkSpeed;
            penQR.SkyWritingMode = SkyWritingMode.Disabled;
            penQR.JumpDelay = 0;
            penQR.MarkDelay = 0;

            // Pen for fiducial
            MarkerPen penFiducial = jobDefinition.PenSet[FiducialPenNumber];
            // Only power and mark speed change, so the fiducial pen keeps the default pen's
            // skywriting and delays.
            penFiducial.LaserPower = MarkSettings.FiducialLaserPower;
            penFiducial.MarkSpeed = MarkSettings.FiducialMarkSpeed;

            // Pen for crosses 1
            MarkerPen penXTurningSharply = jobDefinition.PenSet[CrossTurningSharplyPenNumber];
            // Used for segments at sharp turns and for the finish marker: skywriting is off, jumps
            // run at mark speed and there are no delays.
            penXTurningSharply.SkyWritingMode = SkyWritingMode.Disabled;
            penXTurningSharply.JumpSpeed = MarkSettings.MarkSpeed;
            penXTurningSharply.JumpDelay = 0;
            penXTurningSharply.MarkDelay = 0;

            // Pen for crosses 2
            MarkerPen penXHeadingStraight = jobDefinition.PenSet[CrossHeadingStraightPenNumber];
            // Set up like the sharp-turn pen but with constant-angular skywriting, for segments
            // that continue nearly straight.
            penXHeadingStraight.SkyWritingMode = SkyWritingMode.ConstantAngular;
            penXHeadingStraight.JumpSpeed = MarkSettings.MarkSpeed;
            penXHeadingStraight.JumpDelay = 0;
            penXHeadingStraight.MarkDelay = 0;

            // Pen for AddCrossesZCalibration, set up like the straight-heading pen.
            MarkerPen penZCalibrationCrosses = jobDefinition.PenSet[ZCalibrationCrossesPenNumber];
            penZCalibrationCrosses.SkyWritingMode = SkyWritingMode.ConstantAngular;
            penZCalibrationCrosses.JumpSpeed = MarkSettings.MarkSpeed;
            penZCalibrationCrosses.JumpDelay = 0;
            penZCalibrationCrosses.MarkDelay = 0;

            return jobDefinition;
        }

        /// <summary>
        /// Returns null when no device has this name or when that device is not a
        /// BaseScanController.
        /// </summary>
        private BaseScanController ToScanController()
        {
            return Calibrations.MarkerAPI.DeviceManager.GetDevice(ScanControllerName) as BaseScanController;
        }

        public void AddQrCode(dvec2 position, double size, string data)
        {
            // The QR element is filled rather than outlined, and its first execution sequence
            // draws the fill with the QR pen.
            MarkableBarcode jobElement = new MarkableBarcode
            {
                BarcodeProfile = new QrCodeProfile()
                {
                    Data = data,
                    Size = size
                }
            };

            jobElement.PluginMetadata.ShortLabel = "QR Code";
            jobElement.Initialize();
            jobElement.MarkerProfile.MarkingMode = MarkingMode.Filled;
            // Lines is the number of hatch lines per cell, chosen so their spacing is at most 0.8
            // mark widths. With size 10, 25 rows and mark width 0.05, each cell is 0.4 wide and
            // gets ceil(10 / 1) = 10 lines. NumberOfRows is read only after Initialize.
            jobElement.AddFilling(new CellHatchFillingProfile()
            {
                Lines = (int)Math.Ceiling(size / (jobElement.NumberOfRows * 0.8 * MarkSettings.MarkWidth)),
                Padding = 0
            });

            jobElement.ExecutionSequences.First().FillingPenNumber = QrPenNumber;
            // Z comes from MarkSettings.PositionZ, and every Add method marks at that same height.
            jobElement.MoveTo(new dvec3(position, MarkSettings.PositionZ));
            if (ScanControllerName != null) jobElement.AllowedScanControllers.Add(ToScanController());
            QRJobDefinition.AddJobElement(jobElement);
            AddScanControllerToJobDefinition(QRJobDefinition);
        }

        /// <summary>
        /// Creates one separate element per position, each filled with the fiducial pen; an empty
        /// sequence adds nothing.
        /// </summary>
        public void AddFiducials(IEnumerable<dvec2> positions, double diameter)
        {
            double radius = 0.5 * diameter;

            foreach (dvec2 position in positions)
            {
                MarkableVectorGraphic jobElement = new MarkableVectorGraphic
                {
                    PenNumber = FiducialPenNumber
                };

                jobElement.PluginMetadata.ShortLabel = "Fiducial";

                VectorGraphicLayer layer = jobElement.VectorGraphicEngine.AddLayer();
                // The outline is built around the origin and moved into place afterwards. With
                // positive angles turning counterclockwise, it runs along the horizontal diameter,
                // makes a quarter arc to (0, r), goes back through the centre down to (0, -r) and
                // closes with a quarter arc to (-r, 0), giving two opposite quarter discs.
                VectorGraphicPath path = layer.AddPath(new dvec3(-radius, 0, 0), false, false);
                path.LineTo(new dvec3(radius, 0, 0));
                path.ArcTo(Math.PI / 2, new dvec3(0, 0, 0), false);
                path.LineTo(new dvec3(0, -radius, 0));
                path.ArcTo(-Math.PI / 2, new dvec3(0, 0, 0), false);

                jobElement.AddFilling(new HatchFillingProfile
                {
                    Pitch = 0.8 * MarkSettings.MarkWidth,
                    Offset = 0.5 * MarkSettings.MarkWidth
                });

                jobElement.MoveTo(new dvec3(position, MarkSettings.PositionZ));
                
                if (ScanControllerName != null) jobElement.AllowedScanControllers.Add(ToScanController());
                FiducialsJobDefinition.AddJobElement(jobElement);
                // Runs once per fiducial, but the controller is added to the job only once.
                AddScanControllerToJobDefinition(FiducialsJobDefinition);
            }
        }

        /// <summary>
        /// Splits a wide line into strokes one mark width wide. Each pass adds a symmetric pair
        /// whose outer edges lie on the current width, then shrinks that width by 1.6 mark widths
        /// (0.8 per side). With mark width 0.1 and line width 0.4, the offsets are ±0.15, ±0.07 and
        /// 0. A width equal to the mark width gives only 0, and a narrower width throws.
        /// </summary>
        private List<double> GetLineOffsets(double lineWidth)
        {
            if (lineWidth < MarkSettings.MarkWidth)
                throw new ArgumentException(string.Format("The line width of {0} must not be smaller than the (effective) mark width of {1}.", lineWidth, MarkSettings.MarkWidth));

            List<double> lineOffsets = new List<double>();

            double width = lineWidth;
            while (width > MarkSettings.MarkWidth)
            {
                double offset = 0.5 * (width - MarkSettings.MarkWidth);
                lineOffsets.Add(offset);
                lineOffsets.Add(-offset);
                width -= 1.6 * MarkSettings.MarkWidth;
            }
            // The remaining width can reach zero or less, for example a line width of 0.16 with
            // mark width 0.1. In that case the pair already covers the line and no centre stroke
            // is added.
            if (width > 0)
                lineOffsets.Add(0);

            return lineOffsets;
        }

        /// <summary>
        /// Lazily yields every position in order with a flag. The flag is true for the first and
        /// last position and for any inner position where the heading turns by more than
        /// MinimumCoH, that is, where the cosine between the incoming and outgoing unit directions
        /// is below cos 15°. An empty list yields nothing, and a single position is yielded
        /// flagged. For (0,0),(1,0),(2,0),(0,1), only (1,0) is unflagged; at (2,0) the cosine is
        /// about -0.89.
        /// </summary>
        private static IEnumerable<(bool isDirectionChange, dvec2 position)> GetHeadingsAndPositions(IList<dvec2> positions)
        {
            (dvec2 current, dvec2 previous, dvec2 next, double minCoH) VertexInfo;

            if (positions.Count == 1)
            {
                var position = positions[0];
                yield return (true, position);
            }
            else if (positions.Count > 1)
            {
                VertexInfo.minCoH = Math.Cos(MinimumCoH);
                VertexInfo.current = positions[0];
                yield return (true, VertexInfo.current);
                VertexInfo.previous = VertexInfo.current;
                VertexInfo.current = positions[1];
                for (int i = 2; i < positions.Count; i++)
                {
                    VertexInfo.next = positions[i];
                    bool isDirectionChange = IsDirectionChange(ref VertexInfo);
                    yield return (isDirectionChange, VertexInfo.current);
                    VertexInfo.previous = VertexInfo.current;
                    VertexInfo.current = VertexInfo.next;
                }

                yield return (true, VertexInfo.current);
                // Uses the dot product of the normalized directions rather than an angle, so the
                // threshold is the cosine computed once at the start.
                static bool IsDirectionChange(ref (dvec2 current, dvec2 previous, dvec2 next, double minCoH) vertexInfo)
                {
                    dvec2 inDirection = (vertexInfo.current - vertexInfo.previous).Normalized;
                    dvec2 outDirection = (vertexInfo.next - vertexInfo.current).Normalized;
                    double cosineOfHeading = inDirection.x * outDirection.x + inDirection.y * outDirection.y;
                    return cosineOfHeading < vertexInfo.minCoH;
                }
            }

        }

        /// <summary>
        /// Adds one element in the Z-calibration pen. For every position it holds a horizontal and
        /// a vertical bundle of parallel strokes, each crossLength long and centred on the
        /// position. It returns before GetLineOffsets when there are no positions, so crossWidth is
        /// not checked in that case.
        /// </summary>
        public void AddCrossesZCalibration(IEnumerable<dvec2> positions, double crossLength, double crossWidth)
        {
            if (!positions.Any())
                return;

            List<double> offsets = GetLineOffsets(crossWidth);

            MarkableVectorGraphic jobElement = new MarkableVectorGraphic()
            {
                PenNumber = ZCalibrationCrossesPenNumber
            };

            jobElement.PluginMetadata.ShortLabel = "Crosses";

            VectorGraphicLayer layer = jobElement.VectorGraphicEngine.AddLayer();

            dvec2[] headings = new dvec2[] { new dvec2(1, 0), new dvec2(0, 1) };
            foreach (dvec2 position in positions)
            {
                for (int hi = 0; hi < headings.Length; hi++)
                {
                    dvec2 heading = headings[hi];
                    // Swapping the components gives the perpendicular of an axis heading, so (1,0)
                    // becomes (0,1).
                    dvec2 orthogonalHeading = new dvec2(heading.y, heading.x);
                    foreach (double offset in offsets)
                    {
                        dvec2 start = position - 0.5 * crossLength * heading + orthogonalHeading * offset;
                        dvec2 end = start + crossLength * heading;
                        // Reversing the local heading after each stroke makes consecutive parallel
                        // strokes run in opposite directions. The array entry is not changed, so
                        // every position and axis starts in the same direction.
                        heading *= -1;

                        VectorGraphicPath path = layer.AddPath(new dvec3(start, MarkSettings.PositionZ), false, false);
                        path.LineTo(new dvec3(end, MarkSettings.PositionZ));
                    }
                }
            }

            if (ScanControllerName != null) jobElement.AllowedScanControllers.Add(ToScanController());
            PatternJobDefinition.AddJobElement(jobElement);
            AddScanControllerToJobDefinition(PatternJobDefinition);
        }


        /// <summary>
        /// Draws every offset stroke through every position with the straight-heading pen.
        /// Horizontal lines come first, in row order (by y, then x), and vertical lines follow in
        /// column order (by x, then y), so strokes through aligned positions follow one another
        /// without turning. startendFunc sets each segment's ends from a centre and an axis
        /// heading.
        /// </summary>
        private void AddJerkOptimized(string shortLabel, IEnumerable<dvec2> positions, double width, Func<dvec2, dvec2, (dvec2 start, dvec2 end)> startendFunc)
        {
            // Return directly when there are no positions.
            if (!positions.Any())
                return;

            // Retrieve all "parallel" lines described by their offset from the "center" lines
            // through the given positions. No offset, i.e. offset = 0, corresponds to the original
            // center lines.
            List<double> lineOffsets = GetLineOffsets(width);

            MarkableVectorGraphic jobElement = new MarkableVectorGraphic()
            {
                PenNumber = CrossHeadingStraightPenNumber
            };

            jobElement.PluginMetadata.ShortLabel = shortLabel;

            VectorGraphicLayer layer = jobElement.VectorGraphicEngine.AddLayer();

            // Add all horizontal (parallel) lines.
            AddLines(positions
                .OrderBy(n => n.y)
                .ThenBy(n => n.x)
                .ToList(), new dvec2(1, 0));

            // Add all vertical (parallel) lines.
            AddLines(positions
                .OrderBy(n => n.x)
                .ThenBy(n => n.y)
                .ToList(), new dvec2(0, 1));
                     
            // Add finish marker at someposition.
            VectorGraphicPath vectorGraphicPath = layer.AddPath(new dvec3(positions.ElementAt(0), MarkSettings.PositionZ), true, false);
            // The finish path starts at the first position in the caller's order, not in the
            // sorted order.
            vectorGraphicPath.SetPen(CrossTurningSharplyPenNumber);

            if (ScanControllerName != null) jobElement.AllowedScanControllers.Add(ToScanController());
            PatternJobDefinition.AddJobElement(jobElement);
            AddScanControllerToJobDefinition(PatternJobDefinition);

            // Walks the whole ordered list once per offset, so a width giving five offsets makes
            // five passes. Each stroke is shifted perpendicular to its heading.
            void AddLines(IList<dvec2> orderedPositions, dvec2 lineHeading)
            {
                dvec2 offsetHeading = new dvec2(lineHeading.y, lineHeading.x);
                foreach (double offset in lineOffsets)
                {
                    foreach ((bool isDirectionChange, dvec2 position) in GetHeadingsAndPositions(orderedPositions))
                    {
                        var (start, end) = startendFunc.Invoke(position, lineHeading);
                        start += offsetHeading * offset;
                        end += offsetHeading * offset;
                        VectorGraphicPath path = layer.AddPath(new dvec3(start, MarkSettings.PositionZ), false, false);
                        // Segments at the list ends or after a turn of more than 15° get the
                        // sharp-turn pen, which has skywriting off.
                        if (isDirectionChange)
                            path.PenNumber = CrossTurningSharplyPenNumber;
                        path.LineTo(new dvec3(end, MarkSettings.PositionZ));
                    }
                }   // of foreach (double offset in lineOffsets)    
            }   // of void AddLines(IList<dvec2> orderedPositions, dvec2 lineHeading)
        }   // of private void AddJerkOptimized(string shortLabel, IEnumerable<dvec2> positions, double width, Func<dvec2, dvec2, (dvec2 start, dvec2 end)> startendFunc)

        /// <summary>
        /// Each segment is centred on its position and is crossLength long along the heading.
        /// </summary>
        public void AddCrossesJerkOptimized(IEnumerable<dvec2> positions, double crossLength, double crossWidth)
        {
            AddJerkOptimized("Crosses", positions, crossWidth, (center, heading) => (center - 0.5 * crossLength * heading, center + 0.5 * crossLength * heading));
        }

        /// <summary>
        /// Works like the crosses, except that one arm is a full crossLength instead of half.
        /// Orientation 0 extends +x, 1 extends +y, 2 extends -x and 3 extends -y. With crossLength
        /// 2, orientation 0 and centre (5,5), the horizontal stroke runs from (4,5) to (7,5).
        /// </summary>
        public void AddSwordsJerkOptimized(IEnumerable<dvec2> positions, double crossLength, double crossWidth, int orientation)
        {
            // The remainder keeps its sign, so a negative orientation such as -1 stays -1, matches
            // no case and gives a plain cross.
            orientation = orientation % 4;
            AddJerkOptimized("Swords", positions, crossWidth, ((dvec2 center, dvec2 heading) => SwordsStartEnd(center, heading)));

            (dvec2 start, dvec2 end) SwordsStartEnd(dvec2 center, dvec2 lineHeading)
            {
                // use heading and orientation to determine start and endpoints
                dvec2 start, end;

                // A non-zero x component selects the horizontal branch; AddLines only passes (1,0)
                // or (0,1).
                if (lineHeading.x != 0)
                {
                    start = orientation == 2 ? new dvec2(-1 * crossLength, 0) : new dvec2(-0.5 * crossLength, 0);
                    end = orientation == 0 ? new dvec2(1 * crossLength, 0) : new dvec2(0.5 * crossLength, 0);
                }
                else
                {
                    start = orientation == 3 ? new dvec2(0, -1 * crossLength) : new dvec2(0, -0.5 * crossLength);
                    end = orientation == 1 ? new dvec2(0, 1 * crossLength) : new dvec2(0, 0.5 * crossLength);
                }

                start += center;
                end += center;

                return (start, end);
            }
        }
    }
}
