/*
 * Holds one shared set of debug-image switches, all false unless set, and the three output
 * directories. The paths are built once, when Instance is created, from SystemIO's log directory,
 * and that read creates the log directory. A later change of the log directory does not move these
 * paths. The subdirectories themselves are not created here; DebugImageCreator creates them when
 * it saves into them.
 */
using System.IO;

namespace OBNELIN.ScanfieldManager
{
    /// <summary>
    /// Switches for the debug images of the image analysis (all off by default) and the
    /// directories they go to, below the log directory.
    /// </summary>
    public class DebugConfiguration
    {
        public static DebugConfiguration Instance { get; } = new DebugConfiguration();

        public bool ProduceMakeFiducialTemplateDebugImage { get; set; }
        public bool ProduceMakeLineTemplateDebugImage { get; set; }
        public bool ProduceMakeLinePairTemplateDebugImage { get; set; }
        public bool ProduceMakeCrossTemplateDebugImage { get; set; }
        public bool ProduceMakeSwordTemplateDebugImage { get; set; }
        public bool ProduceZCalibrationProfileAnnotations { get; set; }
        public bool ProduceThresholdDebugImage { get; set; }
        public bool ProduceContoursFoundDebugImage { get; set; }
        public bool ProduceTemplateContourDebugImage { get; set; }
        public bool ProduceShapeCandidatesDebugImage { get; set; }
        public bool ProduceShapesFoundDebugImage { get; set; }
        public bool ProduceTemplateMatchDebugImage { get; set; }
        public bool ProduceQrCodeDebugImage { get; set; }

        public string TemplateImagesDirectory { get; set; } = Path.Combine(SystemIO.Instance.LogDirectory, "Debug", "Templates");
        public string ZCalibrationDirectory { get; set; } = Path.Combine(SystemIO.Instance.LogDirectory, "Debug", "ZCalibration");
        public string ImageRecognitionDirectory { get; set; } = Path.Combine(SystemIO.Instance.LogDirectory, "Debug", "ImageRecognition");
    }
}
