// Stand-in for the marking host's laser device base (OBNELIN.Marker.Device.LaserController).
namespace OBNELIN.Marker.Device.LaserController
{
    public abstract partial class BaseLaserController : BaseDeviceController
    {
    }
}
