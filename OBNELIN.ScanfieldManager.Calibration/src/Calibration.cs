/*
 * Defines the contract every calibration offers and a base class with the shared steps: the
 * calibration marks a pattern, analyzes it, shows the result and then writes the correction back.
 * ApplyResults takes an analyzer's per-controller error tables and rewrites each scan controller's
 * correction file in place. Static helpers convert between stored workspace configurations and the
 * workspace setups used here, and read a field size out of a correction kept in the database.
 * Protected helpers build the marking pieces shared by derived calibrations: a default pen, QR
 * codes, fiducials and offsets for concentric lines.
 */
using OBNELIN.Marker.Common;
using OBNELIN.Marker.Configuration;
using OBNELIN.Marker.Corrections;
using OBNELIN.Marker.Device.ScanController;
using OBNELIN.Marker.GUI.Common.Interactivity;
using OBNELIN.Marker.JobElement;
using OBNELIN.Marker.Profile.Model;
using OBNELIN.Marker.VectorGraphicElement;
using OBNELIN.Marker.VectorGraphicElement.Barcode;
using OBNELIN.Marker.VectorGraphicElement.Filling;
using OBNELIN.MarkerPlugin.JobElements;
using OBNELIN.Shared;
using GlmSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public interface ICalibration
    {
        string Name { get; }
        string ShortDescription { get; }
        string DetailedDescription { get; }
        bool OperatesOnSingleScanController { get; }
        LicenseFeature RequiredLicense { get; }
        bool IsStoredInDatabase { get; }
        bool IsExpertCalibration { get; }
        UserControl SetupControl { get; }
        System.Windows.Controls.Control Icon { get; }
        SettingsBase Settings { get; set; }
        UserControl ResultControl { get; }
        IErrorResult ResultViewModel { get; }

        /// <summary>
        /// This property provides additional information regarding the used design parameters
        /// No need to implement this property if calibration does not require this information.
        /// </summary>
        DesignInformationView DesignInformation { get; }

        void SetDialogService(RayguideDialogService dialogService);

        MarkingTicket PreparePattern(WorkspaceSetup workspaceSetup, MarkSettings markSettings);
        Analyzer Analyze(AnalysisTicket analysisTicket, PassCriteria passCriteria);
        void UpdateResultControl(AnalysisTicket analysisTicket, PassCriteria passCriteria, Analyzer analyzer);
        void ApplyResults(AnalysisTicket analysisTicket, Analyzer analyzer);

        /// <summary>
        /// This method provides the currently entered calibration settings in JSON format.
        /// </summary>
        string GetConfig();
        /// <summary>
        /// This method loads calibration settings which can be obtained via <see cref="GetConfig"/>.
        /// </summary>
        void SetConfig(string configuration);

        /// <summary>
        /// Update control that displays missing design parameters or not required in case of no required parameter.
        /// No need to implement this method if calibration does not require the design can use <see cref="DesignInformation"/> instead.
        /// </summary>
        /// <param name="workspaceSetup">workspace setup</param>
        /// <param name="markSettings">mark settings</param>
        void UpdateDesignInformation(WorkspaceSetup workspaceSetup, MarkSettings markSettings);
    }

    /// <summary>
    /// Derived classes supply the descriptive properties, pattern preparation and analysis, and
    /// this base class adds result application, JSON config passthrough and the geometry helpers.
    /// </summary>
    public abstract class CalibrationBase : ICalibration
    {
        public abstract string Name { get; }
        public abstract string ShortDescription { get; }
        public abstract string DetailedDescription { get; }
        public abstract bool OperatesOnSingleScanController { get; }
        public abstract LicenseFeature RequiredLicense { get; }
        public abstract bool IsStoredInDatabase { get; }
        public abstract bool IsExpertCalibration { get; }
        public abstract UserControl SetupControl { get; }
        public abstract System.Windows.Controls.Control Icon { get; }
        public abstract SettingsBase Settings { get; set; }
        public abstract UserControl ResultControl { get; }
        public abstract IErrorResult ResultViewModel { get; }
        public virtual DesignInformationView DesignInformation => null;

        public abstract MarkingTicket PreparePattern(
            WorkspaceSetup workspaceSetup,
            MarkSettings markSettings);

        public abstract Analyzer Analyze(
            AnalysisTicket analysisTicket,
            PassCriteria passCriteria);

        public abstract void UpdateResultControl(
            AnalysisTicket analysisTicket,
            PassCriteria passCriteria,
            Analyzer analyzer);

        /// <summary>
        /// ResultViewModel is abstract, so it must already be non-null when this is called.
        /// </summary>
        public void SetDialogService(RayguideDialogService dialogService)
        {
            ResultViewModel.SetDialogService(dialogService);
        }

        /// <summary>
        /// Each scan controller in the ticket's workspace setup is paired by index with
        /// analyzer.ErrorTables, so both lists must have the same order. ErrorTables must also be
        /// at least as long as ScanControllers, or the indexer throws.
        /// </summary>
        public void ApplyResults(AnalysisTicket analysisTicket, Analyzer analyzer)
        {
            for (int i = 0; i < analysisTicket.WorkspaceSetup.ScanControllers.Count; i++)
            {
                var scanControllerName = analysisTicket.WorkspaceSetup.ScanControllers[i].Name;
                // The "as" cast yields null if the named device is not a BaseScanController, and
                // the following member access would then throw.
                var baseScanController = Calibrations.MarkerAPI
                    .DeviceManager
                    .GetDevice(typeof(BaseScanController), scanControllerName) as BaseScanController;
                // Only the first scan head's correction file is read and rewritten, and the same
                // path is used for every step below.
                var path = baseScanController.ScanHeads.First().CorrectionFile;
                // A Correction object is opened here only to log the file hash, so the change can
                // be traced in the log.
                var oldCorrection = new Correction(path);
                Calibrations.MarkerAPI.Logger.Info("Modifying correction of scanner '" + baseScanController.PluginMetadata.ShortLabel + "'. Path='" + path + "'");
                Calibrations.MarkerAPI.Logger.Info("Hash before modification: " + oldCorrection.GetHash());
                var errorTable = analyzer.ErrorTables[i];
                var fieldCorrection = new FieldCorrection(path);
                // The error table modifies the loaded field correction in memory, and Save then
                // overwrites the original file at the same path.
                errorTable.Apply(fieldCorrection);
                fieldCorrection.Save(path);
                // The file is re-read after saving, so the second hash reflects what is actually
                // on disk.
                oldCorrection = new Correction(path);
                Calibrations.MarkerAPI.Logger.Info("Hash after modification: " + oldCorrection.GetHash());
                if (baseScanController.IsConnected)
                {
                    // scan head field transformation/correction may have been changed,
                    // so make sure that the new scan head settings are loaded;
                    // if the device is no longer connected, then this step will be executed upon reconnect instead anyway
                    baseScanController.UpdateScanHeadConfiguration();
                }
            }
        }

        /// <summary>
        /// Settings is abstract, so both config methods depend on the derived class providing a
        /// non-null Settings instance.
        /// </summary>
        public string GetConfig()
        {
            return Settings.ConvertToJSON();
        }
        public void SetConfig(string configuration)
        {
            Settings.LoadFromJSON(configuration);
        }

        /// <summary>
        /// At least four hatch lines per QR module row, which GetMinQrSize uses to size codes.
        /// </summary>
        private const int _minQrLineCount = 4;
        protected const double _minFiducialSize = 3e3;
        protected const double _maxFiducialSize = 10e3;

        /// <summary>
        /// Copies the workspace geometry and adds one ScanControllerSetup per enabled controller,
        /// each with the field transformation read from its first scan head. When a controller name
        /// is given, only that controller is taken, and an ArgumentException is thrown if it is
        /// unknown or disabled. An ArgumentException is also thrown when no enabled controller
        /// remains or when a controller has no scan heads.
        /// </summary>
        public static WorkspaceSetup ToWorkspaceSetupWithoutCorrection(
            WorkspaceConfiguration workspaceConfiguration,
            string selectedScanControllerName = null)
        {
            var workspaceSetup = new WorkspaceSetup()
            {
                Name = workspaceConfiguration.Name,
                MultiHeadMode = workspaceConfiguration.MultiHeadMode,
                Size = workspaceConfiguration.Workspace.Size,
                Offset = workspaceConfiguration.Workspace.Offset,
                CornerRadius = workspaceConfiguration.CornerRadius,
            };

            if (selectedScanControllerName != null)
            {
                // This check runs before filtering, so a misspelled name gets its own message
                // instead of the generic "no enabled scan controllers" error.
                if (!workspaceConfiguration.ScanControllers.Any(n => n.Name == selectedScanControllerName))
                {
                    throw new ArgumentException("The workspace '" + workspaceConfiguration.Name + "' does not contain a scan controller with name '" + selectedScanControllerName + "'.");
                }
            }

            // The query is lazy, so Any() and the foreach below each evaluate it again over the
            // same configuration.
            var enabledScanControllers = workspaceConfiguration.ScanControllers
                .Where(n => n.IsEnabled && (selectedScanControllerName == null || selectedScanControllerName == n.Name));
            if (!enabledScanControllers.Any())
            {
                throw new ArgumentException("The workspace '" + workspaceConfiguration.Name + "' does not contain any enabled scan controllers.");
            }

            foreach (var scanController in enabledScanControllers)
            {
                var baseScanController = Calibrations.MarkerAPI
                    .DeviceManager
                    .GetDevice(scanController.Name)
                    as BaseScanController;

                workspaceSetup.ScanControllers.Add(new ScanControllerSetup()
                {
                    Name = scanController.Name,
                    FieldSize = scanController.FieldSize,
                    Offset = scanController.Offset,
                    FieldTransform = GetFieldTransformation(),
                    CornerRadius = scanController.CornerRadius,
                });

                // This local function captures baseScanController and scanController from the
                // current loop iteration.
                Transform2D GetFieldTransformation()
                {
                    var scanHead = baseScanController.ScanHeads.FirstOrDefault()
                                   ?? throw new ArgumentException($"Scan controller '{scanController.Name}' does not contain any scan heads.\nPlease navigate to the device configuration and add one or more scan heads.");
                    // The 4x4 field matrix is reduced to the 2D linear part plus translation, and
                    // the Z row and column are dropped.
                    var fieldMatrix = scanHead.GetFieldTransformation();
                    var transform = new Transform2D();
                    // GlmSharp names fields mColumnRow, so m10 is column 1, row 0, and lands in
                    // transform[0, 1]; the copy keeps the layout and is not a transpose.
                    transform[0, 0] = fieldMatrix.m00;
                    transform[0, 1] = fieldMatrix.m10;
                    transform[1, 0] = fieldMatrix.m01;
                    transform[1, 1] = fieldMatrix.m11;
                    // In a GlmSharp 4x4 matrix the translation sits in column 3, so m30 and m31
                    // are the X and Y offsets.
                    transform[0] = fieldMatrix.m30;
                    transform[1] = fieldMatrix.m31;
                    return transform;
                }
            }
            return workspaceSetup;
        }

        /// <summary>
        /// This is the reverse of ToWorkspaceSetupWithoutCorrection, but it copies fewer fields.
        /// Field transforms and corner radii are not carried over, and every controller is marked
        /// as enabled.
        /// </summary>
        public static WorkspaceConfiguration ToWorkspaceConfiguration(WorkspaceSetup workspaceSetup)
        {
            // Create a settings class to save the settings
            var workspaceConfiguration = new WorkspaceConfiguration()
            {
                Name = workspaceSetup.Name,
                MultiHeadMode = workspaceSetup.MultiHeadMode,
            };

            // Store the workspace settings
            workspaceConfiguration.Workspace.Size = workspaceSetup.Size;
            workspaceConfiguration.Workspace.Offset = workspaceSetup.Offset;
            // This call comes after Size and Offset are assigned, so it works on the copied
            // values.
            workspaceConfiguration.UpdateSize();

            // Store the scan controller settings
            foreach (var scanControllerSetup in workspaceSetup.ScanControllers)
            {
                var scanControllerConfiguration = new WorkspaceConfiguration.ScanControllerSettings()
                {
                    FieldSize = scanControllerSetup.FieldSize,
                    Name = scanControllerSetup.Name,
                    Offset = scanControllerSetup.Offset,
                    IsEnabled = true,
                };
                workspaceConfiguration.ScanControllers.Add(scanControllerConfiguration);
            }
            return workspaceConfiguration;
        }

        /// <summary>
        /// LmWidth is half the period of LmFrequency, giving a 50 % duty cycle; for example, 20000
        /// gives 0.5 / 20000 = 2.5e-5. The minimum skywriting angle is a fixed 15 degrees, which is
        /// 15 / 180 * pi ≈ 0.262 rad.
        /// </summary>
        protected MarkerPen CreateDefaultPen(MarkSettings markSettings)
        {
            return new MarkerPen()
            {
                LaserFrequency = markSettings.LmFrequency,
                LmWidth = 0.5 / markSettings.LmFrequency,
                LaserPower = markSettings.LaserPower,
                JumpSpeed = markSettings.JumpSpeed,
                MarkSpeed = markSettings.MarkSpeed,
                JumpDelay = markSettings.JumpDelay,
                MarkDelay = markSettings.MarkDelay,
                LaserOnDelay = markSettings.LaserOnDelay,
                LaserOffDelay = markSettings.LaserOffDelay,
                SkyWritingMode = SkyWritingMode.ConstantAngular,
                SkyWritingMinCoH = 15 / 180.0 * Math.PI,
                SkyWritingExtensionTime = markSettings.SkywritingExtensionTime,
                SkyWritingLaserOnDelay = markSettings.SkywritingLaserOnDelay,
                SkyWritingLaserOffDelay = markSettings.SkywritingLaserOffDelay,
            };
        }

        /// <summary>
        /// A QR code is built from fixed placeholder data only to learn its module row count. The
        /// minimum size is the one at which each row gets four hatch lines spaced 0.8 mark widths
        /// apart. For example, 25 rows and a mark width of 0.1 give 25 * 4 * 0.8 * 0.1 = 8.
        /// </summary>
        protected double GetMinQrSize(double markWidth)
        {
            var qrCode = new MarkableBarcode
            {
                BarcodeProfile = new QrCodeProfile
                {
                    Data = default(Guid).ToString(),
                },
            };
            // NumberOfRows is read after Initialize, so Initialize has to run first here.
            qrCode.Initialize();

            // ensure at least 4 lines for reliable reading
            return qrCode.NumberOfRows * _minQrLineCount * 0.8 * markWidth;
        }

        /// <summary>
        /// Builds a filled QR code whose cell hatch line count keeps the line pitch at no more than
        /// 0.8 mark widths per module row. For example, a size of 8 with 25 rows and a mark width
        /// of 0.1 gives ceil(8 / 2) = 4 lines. The filling pen is set on the first execution
        /// sequence only.
        /// </summary>
        protected MarkableBarcode CreateQrCode(
            string qrData,
            double qrSize,
            double markWidth,
            int penNumber)
        {
            var qrCode = new MarkableBarcode
            {
                BarcodeProfile = new QrCodeProfile
                {
                    Data = qrData,
                    Size = qrSize,
                },
            };
            qrCode.Initialize();

            // calculate number of needed horizontal lines to achieve a full qr code
            var lineCount = (int)Math.Ceiling(qrSize / (qrCode.NumberOfRows * 0.8 * markWidth));
            // The code must be switched to filled mode before the cell hatch filling is added,
            // since the filling defines how the modules are marked.
            qrCode.MarkerProfile.MarkingMode = MarkingMode.Filled;
            qrCode.AddFilling(new CellHatchFillingProfile
            {
                Lines = lineCount,
                Padding = 0,
            });
            qrCode.ExecutionSequences.First().FillingPenNumber = penNumber;
            return qrCode;
        }

        /// <summary>
        /// Draws an outline made of two straight segments and two quarter-turn arcs of radius
        /// diameter / 2 around the origin, then hatch-fills it. The hatch uses the same
        /// 0.8-mark-width pitch as the QR codes, with an inset of half a mark width.
        /// </summary>
        protected MarkableVectorGraphic CreateFiducialElement(
            double diameter,
            double markWidth)
        {
            var fiducial = new MarkableVectorGraphic();
            var layer = fiducial.VectorGraphicEngine.AddLayer();

            var r = 0.5 * diameter;
            var path = layer.AddPath(new dvec3(-r, 0, 0));
            path.LineTo(new dvec3(r, 0, 0));
            path.ArcTo(Math.PI / 2);
            path.LineTo(new dvec3(0, -r, 0));
            path.ArcTo(-Math.PI / 2);

            fiducial.AddFilling(new HatchFillingProfile
            {
                Pitch = 0.8 * markWidth,
                Offset = 0.5 * markWidth,
            });
            return fiducial;
        }

        /// <summary>
        /// Returns symmetric offsets for concentric strokes that fill a line of lineWidth. Each
        /// pair steps inward by 0.8 mark widths per side, and a center stroke is added when some
        /// width remains. For example, a line width of 1.0 and a mark width of 0.2 give ±0.4, ±0.24
        /// and ±0.08, and the leftover 0.04 adds 0. If lineWidth equals markWidth, only a single 0
        /// is returned.
        /// </summary>
        protected List<double> GetLineOffsets(double lineWidth, double markWidth)
        {
            // This guard keeps the first offset from being negative, which would place strokes
            // outside the line.
            if (lineWidth < markWidth)
            {
                throw new ArgumentException(
                    $"The line width of {lineWidth} must not be smaller than the (effective) mark width of {markWidth}.");
            }

            List<double> lineOffsets = new List<double>();
            double lw = lineWidth;
            while (lw > markWidth)
            {
                // for each concentric circle, calculate the offset from the center;
                // this way we don't need to create individual paths but can use the same path and just set the correct offset
                double offset = 0.5 * (lw - markWidth);
                lineOffsets.Add(offset);
                lineOffsets.Add(-offset);
                lw -= 1.6 * markWidth; // jump to the next circle
            }

            if (lw > 0)
            {
                // the remaining width is smaller than the (improved) mark width, but larger than 0;
                // instead of leaving a small gap, we orientate ourselves on matic and draw another line in the middle
                lineOffsets.Add(0);
            }

            return lineOffsets;
        }

        /// <summary>
        /// Loads the correction with the given hash from the database into a temporary file and
        /// reads its field size. When the stored correction type is not supported, the
        /// field-correction extension is used and a warning is logged. The temporary file is
        /// deleted in the finally block even when loading or parsing fails.
        /// </summary>
        public static dvec2 GetFieldSize(string correctionFileHash)
        {
            var correctionType = DatabaseAccess.Instance.GetCorrectionType(correctionFileHash);
            string fileExtension;
            if (CorrectionTypesManager.SupportsCorrectionType(correctionType))
            {
                fileExtension = CorrectionTypesManager.GetFileExtension(correctionType);
            }
            else
            {
                fileExtension = CorrectionTypesManager.GetFileExtension(CorrectionType.Field);
                Calibrations.MarkerAPI.Logger.Warn(
                    $"Cannot get file extension for a correction of type '{correctionType}'. Assigning extension '{fileExtension}' instead.");
            }
            // The extension must match the correction type, presumably because FieldCorrection
            // infers the file format from the file name.
            var tempFile = Path.ChangeExtension(Path.GetTempFileName(), fileExtension);
            try
            {
                DatabaseAccess.Instance.LoadCorrectionFile(correctionFileHash, tempFile);
                var correction = new FieldCorrection(tempFile);
                var size = new dvec2(correction.FieldSizeX, correction.FieldSizeY);
                return size;
            }
            finally { File.Delete(tempFile); }
        }

        /// <summary>
        /// Settings is abstract, so the text shown depends entirely on the derived settings class.
        /// </summary>
        public override string ToString()
        {
            return Settings.ToString();
        }

        /// <summary>
        /// By default this does nothing; calibrations that need design information override it.
        /// </summary>
        public virtual void UpdateDesignInformation(WorkspaceSetup workspaceSetup, MarkSettings markSettings)
        {
        }
    }
}
