namespace MultiPointEditor.Common
{
    /// <summary>What a <see cref="CorrectionCanvasLegend"/> shows the scale of.</summary>
    public enum LegendType
    {
        FieldCorrection,
        PowerCorrection,
        ErrorCloud
    }
}
