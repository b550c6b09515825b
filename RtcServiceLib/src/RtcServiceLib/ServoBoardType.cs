
/// <summary>
/// Board kinds take implicit values 0 to 6, so DSCB is the default.
/// </summary>
public enum ServoBoardType : uint
{
    DSCB,
    ISB_1,
    ISB_2,
    ISB_3,
    MICRO_ISB,
    MUTED_SERVO,
    NO_TYPE
}
