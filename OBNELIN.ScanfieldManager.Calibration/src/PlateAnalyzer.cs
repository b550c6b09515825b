/*
 * Base for analyzers that measure a calibration plate from one captured image. Analyze runs a
 * fixed sequence: it finds the fiducials and fits a rigid transform to them, then refines that fit
 * with any extra features and converts the features to workspace coordinates. After that, derived
 * classes do their own measurement, scale errors and error tables, and the result is then judged
 * against the pass criteria. The image processor is created and disposed within each Analyze call,
 * so the virtual hooks may only use it while Analyze is running.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using OBNELIN.ScanfieldManager.ImageAnalyzer;
using GlmSharp;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public abstract class PlateAnalyzer : Analyzer
    {
        protected readonly Plate _plate;
        protected ImageContainer _imageContainer;
        protected TransformationResult _transformationResult;
        /// <summary>
        /// Null outside Analyze, so calling the detection or transform helpers on their own would
        /// fail.
        /// </summary>
        protected ImageProcessor _processor = null;

        public PlateAnalyzer(WorkspaceSetup workspaceSetup, SettingsBase calibrationSettings, Plate plate)
            : base(workspaceSetup, calibrationSettings)
        {
            _plate = plate;
        }

        /// <summary>
        /// Half the diagonal of one pitch cell on the larger axis: a pitch of (10, 8) gives sqrt(2)
        /// * 10 * 0.5 ≈ 7.07. This is passed as the largest fiducial deviation the rigid fit may
        /// accept.
        /// </summary>
        protected double GetMaximumError()
        {
            var maxPitch = Math.Max(_plate.DesignParameters.Pitch.x, _plate.DesignParameters.Pitch.y);
            var maxError = Math.Sqrt(2.0) * maxPitch * 0.5;
            return maxError;
        }

        protected virtual FeatureResult[] DetectFiducials(bool isMirrored)
        {
            var expectedFiducials = _plate.DesignParameters.FiducialPositions.ToArray();
            double minThreshold = 0.90;
            double maxThreshold = 1.10;

            // The 0.90 to 1.10 bounds are passed on to the processor as the allowed size ratio,
            // and the same bounds are used again below to check the average scale.
            var fiducials = _processor.FindFiducials(_plate.DesignParameters.FiducialDiameter, _plate.MarkSettings.MarkWidth, minThreshold, maxThreshold).ToArray();
            if (fiducials.Length > 0)
            {
                var scale = fiducials.Average(n => n.Scale);
                // A mean scale outside the band only logs a warning and does not stop the
                // analysis.
                if ((scale <= minThreshold) || (scale >= maxThreshold))
                {
                    Calibrations.MarkerAPI.Logger.Warn($"Fiducials found with a scale outside of the expected limits ({scale:F6}).");
                }
            }

            // The count is checked before mapping, because mapping to expected positions needs
            // exactly one detected fiducial for each designed one; any mismatch ends the analysis
            // with an exception.
            if (fiducials.Length != expectedFiducials.Length)
            {
                throw new ArgumentException($"Number of fiducials (={fiducials.Length}) doesn't match expected number of {expectedFiducials.Length}");
            }
            _processor.MapExpectedPositions(fiducials, expectedFiducials, isMirrored);

            return fiducials;
        }

        protected virtual FeatureResult[] DetectFiducials()
        {
            var T = _workspaceSetup.ScanController.FieldTransform;
            // A negative determinant means the field transform flips one axis, and the mapping of
            // detected to expected positions must take that into account.
            var isMirrored = T.Determinant < 0;

            return DetectFiducials(isMirrored);
        }

        protected virtual void ApplyTransform(IEnumerable<FeatureResult> fiducials)
        {
            // The transform is reset first so that the fit starts from scratch instead of building
            // on the previous image's result.
            _processor.ResetTransform();
            double maxFiducialError = GetMaximumError();
            _transformationResult = _processor.UpdateRigidTransformation(fiducials, maxFiducialError, true);
            Calibrations.MarkerAPI.Logger.Info($"TransformationResult: {_transformationResult}");
            Calibrations.MarkerAPI.Logger.Info($"Updating actual workspace positions: {fiducials.Count()} fiducials");
            // This converts the fiducials in place to workspace positions using the transform just
            // fitted, and later steps read these converted positions.
            _processor.ConvertToWorkspace(fiducials);
        }

        protected virtual FeatureResult[] DetectTransformFeatures()
        {
            return Array.Empty<FeatureResult>();
        }

        protected virtual void UpdateTransform(IEnumerable<FeatureResult> fiducials, IEnumerable<FeatureResult> transformFeatures)
        {
            // With no extra features, the fiducial-only fit from ApplyTransform is kept as it is.
            if (!transformFeatures.Any())
                return;

            _processor.ResetTransform();
            double maxFiducialError = GetMaximumError();
            // The fit is done again on fiducials and features together, with the last flag false
            // instead of true as in ApplyTransform. Both sets are then converted again so they
            // agree with the new transform.
            _transformationResult = _processor.UpdateRigidTransformation(fiducials.Concat(transformFeatures), maxFiducialError, false);
            Calibrations.MarkerAPI.Logger.Info($"TransformationResult: {_transformationResult}");
            Calibrations.MarkerAPI.Logger.Info($"Updating actual workspace positions: {fiducials.Count()} fiducials, {transformFeatures.Count()} feature(s)");
            _processor.ConvertToWorkspace(fiducials);
            _processor.ConvertToWorkspace(transformFeatures);
        }

        protected abstract void DoAnalysis();

        protected abstract void CalculateScaleErrors();

        protected abstract void CalculateErrorTables();

        private static void LogFiducials(FeatureResult[] fiducials)
        {
            foreach (var item in fiducials)
            {
                Calibrations.MarkerAPI.Logger.Info($"Fiducial: {item}");
            }
        }

        public void Analyze(ImageContainer imageContainer, PassCriteria passCriteria)
        {
            // Results are cleared first, so if any step throws, the caller sees IsValid false and
            // no stale tables.
            IsValid = false;
            ErrorTables = null;
            ScaleErrors = null;
            CalibrationResult.State = CalibrationState.Unknown;

            _imageContainer = imageContainer;
            try
            {
                _processor = new ImageProcessor();
                _processor.Open(imageContainer);
                try
                {
                    // The order matters: each step reads the positions or transform left by the
                    // step before it.
                    var fiducials = DetectFiducials();
                    ApplyTransform(fiducials);
                    LogFiducials(fiducials);

                    var transformFeatures = DetectTransformFeatures();
                    UpdateTransform(fiducials, transformFeatures);
                    LogFiducials(fiducials);

                    DoAnalysis();
                    CalculateScaleErrors();
                    CalculateErrorTables();

                    CalibrationResult = DetermineCalibrationResult(passCriteria);
                    // This is only reached when every step has succeeded, so a true IsValid means
                    // the whole sequence completed.
                    IsValid = true;
                    LogDetails();
                    LogSummary(passCriteria);
                }
                finally
                {
                    // This runs on success and on exception alike, which releases the processor
                    // and leaves the field null for the next call.
                    _processor.Dispose();
                    _processor = null;
                }
            }
            finally
            {
                _imageContainer = null;
            }
        }
    }
}
