/*
 * Finds and assigns calibration-plate features for a multi-field XY calibration, where one primary
 * scanner marks crosses and every other scanner marks swords. Fiducial detection mirrors X when
 * the primary scanner's field transform has a negative determinant. DetectTransformFeatures
 * matches crosses to the primary scanner's expected positions and resets FeaturesByScanner with
 * them. DoAnalysis then matches swords to each other scanner's positions, appends them to that
 * shared dictionary, and divides every feature by the transformation scale. PrimaryScanner and
 * PrimaryScannerID must be set by one of the detect methods before DoAnalysis, which reads
 * PrimaryScannerID without setting it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;
using OBNELIN.ScanfieldManager.ImageAnalyzer;
using static OBNELIN.ScanfieldManager.Calibration.MultiFieldXYPlateDesigner;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// Plate analyzer that groups detected features by the scanner whose expected positions they
    /// matched.
    /// </summary>
    public class MultiFieldXYPlateAnalyzer : PlateAnalyzer
    {
        private static slf4net.ILogger Logger => Calibrations.MarkerAPI.Logger;
        public string PrimaryScanner { get; private set; }
        public int PrimaryScannerID { get; private set; }

        /// <summary>
        /// The as-cast yields null when the settings are not MultiFieldXYSettings, so any member
        /// access through it would then throw.
        /// </summary>
        private MultiFieldXYSettings CalibrationSettings => _calibrationSettings as MultiFieldXYSettings;

        /// <summary>
        /// Keyed by scanner name; each list holds features already converted to workspace
        /// coordinates and tagged with that scanner's index.
        /// </summary>
        public Dictionary<string, List<FeatureResult>> FeaturesByScanner { get; private set; } =
            new Dictionary<string, List<FeatureResult>>();

        public MultiFieldXYPlateAnalyzer(WorkspaceSetup workspaceSetup, SettingsBase calibrationSettings, Plate plate)
            : base(workspaceSetup, calibrationSettings, plate)
        {
        }

        /// <summary>
        /// Resolves the primary scanner once and caches it, since a non-null PrimaryScanner makes
        /// later calls return at once. The ID is the position of that name in the plate's scanner
        /// list. IndexOf gives -1 when no scanner has that name.
        /// </summary>
        private void DeterminePrimaryScanner()
        {
            if (PrimaryScanner != null)
                return;

            PrimaryScanner = GetPrimaryScanner(_plate.DesignParameters).Name;
            PrimaryScannerID = GetScanners(_plate.DesignParameters).Select(n => n.Name).ToList().IndexOf(PrimaryScanner);
        }

        protected override FeatureResult[] DetectFiducials()
        {
            DeterminePrimaryScanner();

            var primaryScanner = _workspaceSetup.ScanControllers.Single(n => n.Name == PrimaryScanner);
            var fieldTransform = primaryScanner.FieldTransform;
            // A negative determinant means the field transform mirrors one axis, so fiducial
            // detection is told to flip X.
            var invertX = fieldTransform.Determinant < 0;

            return DetectFiducials(invertX);
        }

        protected override FeatureResult[] DetectTransformFeatures()
        {
            var crosses = _processor.FindCrosses(CalibrationSettings.CrossLength, CalibrationSettings.CrossWidth).ToList();
            // Conversion is only run when crosses were found.
            if (crosses.Count > 0)
                _processor.ConvertToWorkspace(crosses);

            DeterminePrimaryScanner();
            var scannerPositionsMap = GetScannerPositionsMap(_plate.DesignParameters);
            var expectedPositions = scannerPositionsMap.Where(n => n.ScannerIndex == PrimaryScannerID).SelectMany(n => n.Positions).ToArray();

            // A cross counts for an expected position only within half a pitch of it, so a pitch
            // of 4 gives a 2 unit radius and neighbouring grid points cannot both claim it.
            var featureMapResult = FeatureMapper.MapAndAssignExpectedWorkspacePositions(crosses, expectedPositions, 0.5 * _plate.DesignParameters.Pitch);
            crosses = featureMapResult.AssignedFeatures;

            crosses.ForEach(n => n.ScannerID = PrimaryScannerID);

            // Clearing here drops features from any earlier run; the sword pass later appends to
            // this dictionary rather than resetting it.
            FeaturesByScanner.Clear();
            FeaturesByScanner[PrimaryScanner] = crosses;

            Logger.Info($"Detected {crosses.Count} cross(es)");

            Logger.Info($"Expected {expectedPositions.Count()} cross(es) for scanner id {PrimaryScannerID}");

            var scanners = GetScanners(_plate.DesignParameters);

            LogUnassignedPositions(scanners[PrimaryScannerID], featureMapResult.UnassignedPositions);
            LogDuplicatedPositions(scanners[PrimaryScannerID], featureMapResult.DuplicateFeatures);

            return crosses.ToArray();
        }

        private void LogUnassignedFeatures(IEnumerable<FeatureResult> unassignedFeatures)
        {
            if (!unassignedFeatures.Any())
                return;

            Logger.Warn($"{unassignedFeatures.Count()} feature(s) could not be assigned");

            Logger.Info("The following feature(s) could not be assigned:");
            Logger.Info("Column; Row; PositionX; PositionY");

            // Each leftover feature is reported by its measured workspace position, converted to a
            // grid column and row from Feature0 and the pitch.
            foreach (var unassignedFeature in unassignedFeatures.Select(n => n.ActualWorkspacePosition))
            {
                var (column, row) = FeatureMapper.MapToColumnRow(unassignedFeature, _plate.DesignParameters.Feature0,
                    _plate.DesignParameters.Pitch);
                Logger.Info($"{column,2}; {row,2}; {unassignedFeature.x}; {unassignedFeature.y}");
            }
        }

        private void LogUnassignedPositions(ScanControllerSetup scanController, IEnumerable<dvec2> unassignedPositions)
        {
            if (!unassignedPositions.Any())
                return;

            Logger.Warn($"{unassignedPositions.Count()} feature(s) associated with scanner '{scanController.Name}' could not be detected");
            Logger.Info("The following position(s) could not be detected:");
            Logger.Info("Column; Row; PositionX; PositionY");

            foreach (var unassignedFeature in unassignedPositions)
            {
                var (column, row) = FeatureMapper.MapToColumnRow(unassignedFeature, _plate.DesignParameters.Feature0,
                    _plate.DesignParameters.Pitch);
                Logger.Info($"{column,2}; {row,2}; {unassignedFeature.x}; {unassignedFeature.y}");
            }
        }

        private void LogDuplicatedPositions(ScanControllerSetup scanController, IEnumerable<(int, dvec2)> duplicatePositions)
        {
            if (!duplicatePositions.Any())
                return;

            // Counts expected positions that had several candidate features, not the number of
            // surplus features.
            Logger.Warn($"{duplicatePositions.Count()} feature(s) associated with scanner '{scanController.Name}' have more than one feature detected");

            Logger.Info("The following image position(s) are duplicated:");
            Logger.Info("Ident; Column; Row; PositionX; PositionY");

            foreach (var (ident, duplicatePosition) in duplicatePositions)
            {
                var (column, row) = FeatureMapper.MapToColumnRow(duplicatePosition, _plate.DesignParameters.Feature0,
                    _plate.DesignParameters.Pitch);
                Logger.Info($"{ident}; {column,2}; {row,2}; {duplicatePosition.x}; {duplicatePosition.y}");
            }
        }

        private void DetectAndAssignSecondaryFeatures()
        {
            var swords = _processor.FindSwords(CalibrationSettings.CrossLength, CalibrationSettings.CrossWidth).ToList();

            Logger.Info($"Detected {swords.Count} sword(s)");

            if (swords.Count > 0)
                _processor.ConvertToWorkspace(swords);

            var scannerPositionsMap = GetScannerPositionsMap(_plate.DesignParameters);
            var primaryScanner = GetPrimaryScanner(_plate.DesignParameters);
            var scanners = GetScanners(_plate.DesignParameters);
            // The primary scanner is skipped because its positions were covered by the cross pass.
            var scannerIndices = Enumerable.Range(0, scanners.Length).Where(n => n != PrimaryScannerID).ToArray();

            var factorSuccess = 0.1;
            var failedScanners = new List<int>();

            // Missing-feature count per scanner index, used only for the error text; the primary
            // scanner's entry stays 0.
            var featureResultsByScanner = new int[scanners.Length];

            foreach (var scannerIndex in scannerIndices)
            {
                var expectedPositions = scannerPositionsMap.Where(n => n.ScannerIndex == scannerIndex).SelectMany(n => n.Positions).ToArray();
                Logger.Info($"Expected {expectedPositions.Count()} sword(s) for scanner id {scannerIndex}");

                var featureMapResult = FeatureMapper.MapAndAssignExpectedWorkspacePositions(swords, expectedPositions, 0.5 * _plate.DesignParameters.Pitch);

                LogUnassignedPositions(scanners[scannerIndex], featureMapResult.UnassignedPositions);
                LogDuplicatedPositions(scanners[scannerIndex], featureMapResult.DuplicateFeatures);

                // A scanner fails when fewer than 10% of its positions were matched: with 40
                // expected and 37 unassigned, 3 < 4 fails, while 36 unassigned gives 4, which
                // passes.
                if (expectedPositions.Length - featureMapResult.UnassignedPositions.Count < factorSuccess * expectedPositions.Length)
                {
                    failedScanners.Add(scannerIndex);
                }

                featureResultsByScanner[scannerIndex] = featureMapResult.UnassignedPositions.Count;

                featureMapResult.AssignedFeatures.ForEach(n => n.ScannerID = scannerIndex);

                // Existing lists are extended; otherwise the mapper's AssignedFeatures list itself
                // is stored.
                if (FeaturesByScanner.TryGetValue(scanners[scannerIndex].Name, out var scannerFeatures))
                {
                    scannerFeatures.AddRange(featureMapResult.AssignedFeatures);
                }
                else
                {
                    FeaturesByScanner.Add(scanners[scannerIndex].Name, featureMapResult.AssignedFeatures);
                }

                // Removing matched swords means each sword goes to at most one scanner, with lower
                // scanner indices taking priority. Except also drops duplicate entries.
                swords = swords.Except(featureMapResult.AssignedFeatures).ToList();
            }

            // Whatever remains matched no scanner's expected positions.
            LogUnassignedFeatures(swords);

            // The exception is raised only after all scanners are processed, so every scanner is
            // logged and FeaturesByScanner is already filled. A single failed scanner gets the
            // short message s1, and several get the list in s2.
            if (failedScanners.Any())
            {
                var s1 = $"Too many missing features.\n\n" +
                         $"Less than {factorSuccess * 100}% of the features associated with scanner " +
                         $"'{scanners[failedScanners[0]].Name}' were detected. " +
                         $"({featureResultsByScanner[failedScanners[0]]} missing features)";

                var s2 = $"Too many missing features. \n\n" +
                         $"For each scanner listed below less than {factorSuccess * 100}% of its associated features were detected:";

                foreach (var failedScanner in failedScanners)
                {
                    s2 += $"\n'{scanners[failedScanner].Name}': {featureResultsByScanner[failedScanner]} missing features";
                }

                throw new ArithmeticException(failedScanners.Count > 1 ? s2 : s1);
            }
        }

        /// <summary>
        /// Divides every stored feature by the scale from _transformationResult, for example a
        /// scale x of 1.25 gives a factor of 0.8, so that result must exist before DoAnalysis runs.
        /// </summary>
        private void RevertScale()
        {
            var featureCount = FeaturesByScanner.Select(n => n.Value.Count).Sum();

            var sxRevert = 1 / _transformationResult.Scale.x;
            var syRevert = 1 / _transformationResult.Scale.y;

            Logger.Info($"Revert scale of all {featureCount} features: sx={sxRevert}, sy={syRevert}");

            foreach (var scannerFeatures in FeaturesByScanner.Values)
            {
                _processor.Scale(scannerFeatures, sxRevert, syRevert);
            }
        }

        /// <summary>
        /// Sword assignment must precede the scale revert so the swords are included in the
        /// rescaling.
        /// </summary>
        protected override void DoAnalysis()
        {
            DetectAndAssignSecondaryFeatures();
            RevertScale();
        }

        protected override void CalculateScaleErrors()
        {
        }

        protected override void CalculateErrorTables()
        {
        }

        protected override CalibrationResult DetermineCalibrationResult(PassCriteria passCriteria)
        {
            return new CalibrationResult {State = CalibrationState.Unknown};
        }
    }
}
