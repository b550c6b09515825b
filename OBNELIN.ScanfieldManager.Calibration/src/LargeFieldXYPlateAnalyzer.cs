/*
 * Analyzes one Large Field XY plate. Crosses found in the image are converted to workspace
 * coordinates, matched to the plate's designed grid positions, and rescaled by the inverse of the
 * fitted transform scale. This class computes no scale errors or error tables, and its result
 * state is Unknown.
 */
using GlmSharp;
using System.Collections.Generic;
using System.Linq;
using OBNELIN.Marker.Configuration;
using OBNELIN.ScanfieldManager.ImageAnalyzer;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class LargeFieldXYPlateAnalyzer : PlateAnalyzer
    {
        LargeFieldXYSettings CalibrationSettings => (_calibrationSettings as LargeFieldXYSettings);

        /// <summary>
        /// the detected features with removed scaling
        /// </summary>
        public List<FeatureResult> Features { get; private set; } = new List<FeatureResult>();

        public LargeFieldXYPlateAnalyzer(WorkspaceSetup workspaceSetup, SettingsBase calibrationSettings, Plate plate) : base(workspaceSetup, calibrationSettings, plate)
        {
        }

        protected override FeatureResult[] DetectTransformFeatures()
        {
            // Features is replaced on each call, and later steps modify this list in place.
            Features = _processor.FindCrosses(CalibrationSettings.CrossLength, CalibrationSettings.CrossWidth).ToList();
            if (Features.Count > 0)
            {
                // scale to work surface coordinates
                _processor.ConvertToWorkspace(Features);
            }

            // infer the workspace positions
            var expectedPositions = _plate.DesignParameters.AllGridPositions.Select(n => _plate.DesignParameters.ToPosition(n.x, n.y)).ToArray();
            // Expected positions come from the plate's design grid, and half the design pitch is
            // the matching distance. Only features assigned to a position are kept and returned.
            Features = FeatureMapper.MapAndAssignExpectedWorkspacePositions(Features, expectedPositions, 0.5 * _plate.DesignParameters.Pitch).AssignedFeatures;
            return Features.ToArray();
        }

        void RevertScale()
        {
            // Scale receives the inverse of the fitted scale for each axis, so a fitted x scale of
            // 1.002 gives 1 / 1.002 ≈ 0.998.
            double scaleX = 1 / _transformationResult.Scale.x;
            double scaleY = 1 / _transformationResult.Scale.y;
            _processor.Scale(Features, scaleX, scaleY);
        }

        protected override void DoAnalysis()
        {
            RevertScale();
        }

        protected override void CalculateScaleErrors()
        {
            Calibrations.MarkerAPI.Logger.Warn("Scale error calculation skipped (not yet implemented for this calibration type).");
        }

        protected override void CalculateErrorTables()
        {
        }

        protected override CalibrationResult DetermineCalibrationResult(PassCriteria passCriteria)
        {
            CalibrationResult result = new CalibrationResult() { State = CalibrationState.Unknown };
            return result;
        }
    }
}
