namespace MultiPointEditor.Common
{
    /// <summary>How field correction values are shown: 20-bit, 16-bit or percent of the range.</summary>
    public enum DisplayUnits
    {
        Bit20,
        Bit16,
        Percent
    }
}
