/*
 * Pairs a logical port definition with a physical I/O port.
 */
using OBNELIN.Marker.Device.IOController;

namespace OBNELIN.Marker.RtcPlugin
{
	public class PortMapItem
	{
		public PortDefinition LogicalPort { get; set; }

		public IOPort PhysicalPort { get; set; }
	}
}
