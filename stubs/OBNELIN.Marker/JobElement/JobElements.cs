// Stand-in for the marking host's job elements (OBNELIN.Marker.JobElement, OBNELIN.Marker.Profile.Model and the
// markable elements of OBNELIN.MarkerPlugin.JobElements): what a job marks and the metafile commands it turns into.
using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;
using OBNELIN.Marker.Device.ScanController;
using OBNELIN.Marker.JobElement;
using OBNELIN.Marker.Plugin;
using OBNELIN.Marker.Profile.Model;
using OBNELIN.Marker.VectorGraphicElement;
using OBNELIN.Marker.VectorGraphicElement.Barcode;
using OBNELIN.Marker.VectorGraphicElement.Filling;
using OBNELIN.Marker.VectorGraphicElement.MetafileCommand;

namespace OBNELIN.Marker.Profile.Model
{
    /// <summary>Whether an element marks its outlines or its fillings.</summary>
    public enum MarkingMode
    {
        Outline,
        Filled,
    }

    public partial class MarkerProfile
    {
        public MarkingMode MarkingMode { get; set; }
    }
}

namespace OBNELIN.Marker.JobElement
{
    public abstract class BaseJobElement : BasePlugin
    {
        /// <summary>The scan controllers that may mark this element; empty: any.</summary>
        public IList<BaseScanController> AllowedScanControllers { get; } = new List<BaseScanController>();

        /// <summary>Prepares the element's content from its settings.</summary>
        public virtual void Initialize()
        {
        }

        /// <summary>The element as metafile commands in job coordinates, each run of vectors after the pen it takes.</summary>
        public abstract IList<BaseMetafileCommand> CreateMetafile();
    }

    /// <summary>A filling and the pen it is marked with.</summary>
    public class ExecutionSequence
    {
        public FillingProfile Filling { get; set; }
        public int FillingPenNumber { get; set; }
    }

    /// <summary>An element placed in the job by <see cref="MoveTo"/>, marked with its pen or filled.</summary>
    public abstract class MarkableJobElement : BaseJobElement
    {
        public int PenNumber { get; set; }
        public MarkerProfile MarkerProfile { get; } = new MarkerProfile();
        public IList<ExecutionSequence> ExecutionSequences { get; } = new List<ExecutionSequence>();

        /// <summary>Where the element's origin lies in the job.</summary>
        public dvec3 Position { get; private set; }

        public void MoveTo(dvec3 position) => Position = position;

        /// <summary>Adds a filling, marked with the element's pen; the element is then marked filled.</summary>
        public void AddFilling(FillingProfile filling)
        {
            ExecutionSequences.Add(new ExecutionSequence { Filling = filling, FillingPenNumber = PenNumber });
            MarkerProfile.MarkingMode = MarkingMode.Filled;
        }

        protected static void AddLines(IList<BaseMetafileCommand> commands, int penNumber, IEnumerable<(dvec3 start, dvec3 end)> lines)
        {
            if (commands.OfType<SetPenMetafileCommand>().LastOrDefault()?.PenNumber != penNumber)
                commands.Add(new SetPenMetafileCommand { PenNumber = penNumber });
            foreach (var (start, end) in lines)
                commands.Add(new PolyLineMetafileCommand { SegmentEndPointPair = Tuple.Create(start, end), Points = { end } });
        }
    }
}

namespace OBNELIN.MarkerPlugin.JobElements
{
    public class MarkableVectorGraphic : MarkableJobElement
    {
        public VectorGraphicEngine VectorGraphicEngine { get; } = new VectorGraphicEngine();

        public override IList<BaseMetafileCommand> CreateMetafile()
        {
            var commands = new List<BaseMetafileCommand>();
            var paths = VectorGraphicEngine.Layers.SelectMany(n => n.Paths).ToList();
            if (MarkerProfile.MarkingMode == MarkingMode.Filled)
            {
                IList<IList<dvec2>> outlines = paths.Select(n => (IList<dvec2>)n.Outline().ToList()).ToList();
                foreach (var sequence in ExecutionSequences.Where(n => n.Filling is HatchFillingProfile))
                    AddLines(commands, sequence.FillingPenNumber, ((HatchFillingProfile)sequence.Filling).Hatch(outlines)
                        .Select(n => (new dvec3(n.start, 0) + Position, new dvec3(n.end, 0) + Position)));
                return commands;
            }
            foreach (var path in paths)
            {
                AddLines(commands, path.PenNumber ?? PenNumber, Enumerable.Empty<(dvec3, dvec3)>());
                foreach (var command in path.CreateMetafile(Position))
                    commands.Add(command);
            }
            return commands;
        }
    }

    /// <summary>A barcode of <see cref="BarcodeProfile.Size"/>, centred on its origin, whose dark cells are hatched.</summary>
    public class MarkableBarcode : MarkableJobElement
    {
        private ZXing.Common.BitMatrix _cells;

        public BarcodeProfile BarcodeProfile { get; set; }

        /// <summary>Cell rows of the code; known after <see cref="Initialize"/>.</summary>
        public int NumberOfRows => _cells.Height;

        /// <summary>Encodes the profile's data (ZXing.Net writes the code).</summary>
        public override void Initialize()
        {
            var hints = new Dictionary<ZXing.EncodeHintType, object> { { ZXing.EncodeHintType.MARGIN, 0 } };
            _cells = new ZXing.MultiFormatWriter().encode(BarcodeProfile.Data, BarcodeProfile.Format, 0, 0, hints);
        }

        public override IList<BaseMetafileCommand> CreateMetafile()
        {
            var commands = new List<BaseMetafileCommand>();
            double cell = BarcodeProfile.Size / _cells.Height;
            var topLeft = new dvec2(-0.5 * cell * _cells.Width, 0.5 * BarcodeProfile.Size);
            foreach (var sequence in ExecutionSequences.Where(n => n.Filling is CellHatchFillingProfile))
            {
                var filling = (CellHatchFillingProfile)sequence.Filling;
                var lines = new List<(dvec3, dvec3)>();
                for (int row = 0; row < _cells.Height; row++)
                    for (int line = 0; line < filling.Lines; line++)
                    {
                        double y = topLeft.y - (row + (line + 0.5) / filling.Lines) * cell;
                        for (int column = 0; column < _cells.Width; column++)
                        {
                            if (!_cells[column, row] || (column > 0 && _cells[column - 1, row]))
                                continue;
                            int last = column;
                            while (last + 1 < _cells.Width && _cells[last + 1, row])
                                last++;
                            lines.Add((new dvec3(topLeft.x + column * cell + filling.Padding, y, 0) + Position,
                                       new dvec3(topLeft.x + (last + 1) * cell - filling.Padding, y, 0) + Position));
                        }
                    }
                AddLines(commands, sequence.FillingPenNumber, lines);
            }
            return commands;
        }
    }
}
