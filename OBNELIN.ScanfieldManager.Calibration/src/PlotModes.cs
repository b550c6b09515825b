namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>The order matches the items of the coordinates combo box, whose index is cast to this enum.</summary>
    public enum CoordinatesPlotMode
    {
        WorkspaceCoordinates,
        ScannerCoordinates
    }

    public enum AlignmentPlotMode
    {
        ErrorsPreAlignment,
        ErrorsPostAlignment
    }
}
