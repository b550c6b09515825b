using OBNELIN.Marker.Device.IOController;

namespace OBNELIN.Marker.RtcPlugin
{
	/// <summary>
	/// Pins that may carry the arm-laser or pilot signal. A value packs the port above bit 8 and the pin in the low byte;
	/// None (0x10000) is no pin.
	/// </summary>
	public enum ArmLaserPin
	{
		Laser_0 = (int) IOPort.Laser << 8 | 0,
		Laser_1 = (int) IOPort.Laser << 8 | 1,
		None = SpecialFunctions.NoPin,
	}
}
