// Stand-in for the marking host's shared library: the licensed features the program names.
namespace OBNELIN.Shared
{
    public enum LicenseFeature
    {
        Recalibration,
        MULTI_FIELD_CALIB,
        Calibration,
        Correction,
        MpeProfessional,
    }
}
