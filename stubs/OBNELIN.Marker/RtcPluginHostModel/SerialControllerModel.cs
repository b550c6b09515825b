// Stand-in for the marking host's serial controller device model (OBNELIN.Marker.Device.SerialController), as the RTC plug-in uses it.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading;
using System.Threading.Tasks;

namespace OBNELIN.Marker.Device
{
    /// <summary>Features one device may request from another in a chain.</summary>
    public enum ChainableFeatureType
    {
    }
}

namespace OBNELIN.Marker.Device.SerialController
{
    public class SerialPortTextData
    {
    }

    public class SerialPortBinaryData
    {
    }

    public abstract class BaseSerialController : BaseDeviceController
    {
        public abstract Task HandleExternalDeviceRequestAsync(IList<Tuple<ChainableFeatureType, ExpandoObject>> chainRequests, CancellationToken cancellationToken);
        public abstract Guid WritePort(string portName, IList<SerialPortTextData> values, int delay, IOPortCondition condition, Guid? parentListGuid);
        public abstract Guid WritePort(string portName, IList<SerialPortBinaryData> values, int delay, IOPortCondition condition, Guid? parentListGuid);
    }
}
