// Stand-in for the marking host's IO controller device model (OBNELIN.Marker.Device.IOController), as the RTC plug-in uses it.
using System.Collections.Generic;

namespace OBNELIN.Marker.Device
{
    /// <summary>Condition attached to a host IO instruction; the plug-in only passes it on.</summary>
    public class IOPortCondition
    {
    }
}

namespace OBNELIN.Marker.Device.IOController
{
    public enum PortDirection
    {
        Input,
        Output,
    }

    public enum Polarity
    {
        ActiveHigh,
        ActiveLow,
    }

    /// <summary>Physical ports of a controller board; the plug-in packs (port &lt;&lt; 8) | bit.</summary>
    public enum IOPort
    {
        Laser = 0,
        InExtension1 = 1,
        OutExtension1 = 2,
        OutExtension2 = 3,
    }

    /// <summary>The laser's digital pins a controller switches for the host.</summary>
    public enum LaserDigitalPin
    {
        LaserArm,
        Pilot,
    }

    /// <summary>A logical port the host's IO instructions address.</summary>
    public class PortDefinition
    {
        public string Name { get; set; }
        public PortDirection Direction { get; set; }
        public Polarity Polarity { get; set; }
        public int DataSize { get; set; }
        public int StartingBitOffset { get; set; }
        public int PortSize { get; set; }
    }

    /// <summary>Base of the host's IO controller devices: the logical ports a device offers to the host's IO instructions.</summary>
    public abstract class BaseIOController : BaseDeviceController
    {
        public IList<PortDefinition> Ports { get; } = new List<PortDefinition>();
    }
}
