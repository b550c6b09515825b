
/// <summary>
/// Detector kinds are numbered 0 to 6 by order, and UNKNOWN is the default.
/// </summary>
public enum ServoPositionDetectorType : uint
{
    UNKNOWN,
    ANALOG,
    SE_ENCODER,
    DE_ENCODER,
    HE_ENCODER,
    NO_POSTION_DETECTOR,
    EN_ENCODER
}
