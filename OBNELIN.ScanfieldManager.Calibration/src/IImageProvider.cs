namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// A device that scans a marked plate into an image. The database stores each provider by its label,
    /// its type and its configuration (GetConfig/SetConfig); providers are created by their parameterless constructor.
    /// </summary>
    public interface IImageProvider
    {
        string Label { get; }

        void Init();

        string GetConfig();
        void SetConfig(string configuration);

        ImageContainer Acquire(AcquisitionConfig config);
    }

    /// <summary>
    /// What to scan: the area (um, from the scanner's origin) or the scanner's maximum area, the resolution and the lighting.
    /// </summary>
    public class AcquisitionConfig
    {
        public int Dpi { get; set; } = 600;
        public bool UseMaximumArea { get; set; }
        public double StartX { get; set; }
        public double StartY { get; set; }
        public double SizeX { get; set; }
        public double SizeY { get; set; }
        public int Illumination { get; set; }
        public bool ColorImage { get; set; }
    }
}
