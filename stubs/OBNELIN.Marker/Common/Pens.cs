// Stand-in for the marking host's pens (OBNELIN.Marker.Common): a pen's settings, the pen set of a job, and the
// sky-writing modes. An unset (null) pen value means "as the default pen".
using System.Collections.Generic;
using System.Windows.Media;

namespace OBNELIN.Marker.Common
{
    public enum SkyWritingMode
    {
        Disabled,
        ConstantAngular,
        SinusEmulation,
    }

    public partial class MarkerPen
    {
        public bool? DashedLine { get; set; }
        public bool? ShouldMark { get; set; }
        public double? JumpSpeed { get; set; }
        public double? MarkSpeed { get; set; }
        public double? JumpDelay { get; set; }
        public double? MarkDelay { get; set; }
        public double? PolyDelay { get; set; }
        public double? LaserOnDelay { get; set; }
        public double? LaserOffDelay { get; set; }
        public double? LaserFrequency { get; set; }
        public double? LmWidth { get; set; }
        public double? LaserPower { get; set; }
        public SkyWritingMode? SkyWritingMode { get; set; }
        public double? SkyWritingMinCoH { get; set; }
        public double? SkyWritingExtensionTime { get; set; }
        public double? SkyWritingLaserOnDelay { get; set; }
        public double? SkyWritingLaserOffDelay { get; set; }
        public Color? Color { get; set; }

        internal MarkerPen Clone() => (MarkerPen)MemberwiseClone();

        /// <summary>Takes every value this pen leaves unset from the given pen.</summary>
        internal void InheritFrom(MarkerPen pen)
        {
            DashedLine = DashedLine ?? pen.DashedLine;
            ShouldMark = ShouldMark ?? pen.ShouldMark;
            JumpSpeed = JumpSpeed ?? pen.JumpSpeed;
            MarkSpeed = MarkSpeed ?? pen.MarkSpeed;
            JumpDelay = JumpDelay ?? pen.JumpDelay;
            MarkDelay = MarkDelay ?? pen.MarkDelay;
            PolyDelay = PolyDelay ?? pen.PolyDelay;
            LaserOnDelay = LaserOnDelay ?? pen.LaserOnDelay;
            LaserOffDelay = LaserOffDelay ?? pen.LaserOffDelay;
            LaserFrequency = LaserFrequency ?? pen.LaserFrequency;
            LmWidth = LmWidth ?? pen.LmWidth;
            LaserPower = LaserPower ?? pen.LaserPower;
            SkyWritingMode = SkyWritingMode ?? pen.SkyWritingMode;
            SkyWritingMinCoH = SkyWritingMinCoH ?? pen.SkyWritingMinCoH;
            SkyWritingExtensionTime = SkyWritingExtensionTime ?? pen.SkyWritingExtensionTime;
            SkyWritingLaserOnDelay = SkyWritingLaserOnDelay ?? pen.SkyWritingLaserOnDelay;
            SkyWritingLaserOffDelay = SkyWritingLaserOffDelay ?? pen.SkyWritingLaserOffDelay;
            Color = Color ?? pen.Color;
        }
    }

    /// <summary>The pens of a job, by number. A pen asked for the first time starts as a copy of the default pen.</summary>
    public partial class PenSet
    {
        public MarkerPen DefaultPen { get; private set; } = new MarkerPen();

        public IList<MarkerPen> PenMap { get; } = new List<MarkerPen>();

        public MarkerPen this[int penNumber]
        {
            get
            {
                while (PenMap.Count <= penNumber)
                    PenMap.Add(DefaultPen.Clone());
                return PenMap[penNumber];
            }
        }

        public void CopyToDefaultPen(MarkerPen pen) => DefaultPen = pen.Clone();

        public void InheritFromDefault()
        {
            foreach (var pen in PenMap)
                pen.InheritFrom(DefaultPen);
        }
    }
}
