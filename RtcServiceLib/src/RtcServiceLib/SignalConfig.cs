
/// <summary>
/// The four signal choices take implicit values 0 to 3 in declaration order.
/// </summary>
public enum SignalConfig : uint
{
    LASER_ON,
    LASER_1,
    LASER_2,
    FIRST_PULSE_KILLER
}
