/*
 * Lays out a plate for Z calibration. DesignGrid sizes one group of marks from the settings,
 * widens the grid padding until one padded group fits, and sets the plate's columns, rows, pitch
 * and first feature. DesignPattern then runs three steps. It records which grid groups can be
 * included, stores four corner fiducials per grid point, and turns the Z range into a per-line
 * step in marking and analysis bits. Results are stored on the plate under string keys and read
 * back through the public static getters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;
using OBNELIN.Marker.Common;
using OBNELIN.Marker.Device;
using OBNELIN.Marker.Device.ScanController;
using OBNELIN.Marker.Device.ScanHead;
using OBNELIN.Marker.JobElement;
using OBNELIN.Marker.VectorGraphicElement;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class ZCalibrationDesigner : DesignerBase
    {
        private const string _groupSizePath = "GroupSize";
        private const string _includedGroupsPath = "IncludeGroups";
        private const string _groupFiducialPositionsPath = "GroupFiducialPositions";
        private const string _deltaZInBitsPath = "DeltaZ";
        private const string _markingDeltaZInBits = "MarkingDeltaZ";
        public const double MarkPadding = 4000;

        public ZCalibrationDesigner(WorkspaceSetup workspaceSetup, ZCalibrationSettings calibrationSettings, MarkSettings markSettings) : base(workspaceSetup, calibrationSettings, markSettings)
        {
        }

        /// <summary>
        /// Set by DesignGrid and read by DesignGroupsToInclude, so the grid must be designed before
        /// the pattern.
        /// </summary>
        private dvec2 _groupSize;

        private ZCalibrationSettings CalibrationSettings => _calibrationSettings as ZCalibrationSettings;

        public static dvec2 GetGroupSize(CalibrationPlate plate) => plate.GetValue<dvec2>(_groupSizePath);
        private static void SetGroupSize(CalibrationPlate plate, dvec2 size) => plate.SetValue(_groupSizePath, size);

        public static List<ivec2> GetIncludedGroups(CalibrationPlate plate) => plate.GetValue<List<ivec2>>(_includedGroupsPath);
        private static void SetIncludedGroups(CalibrationPlate plate, List<ivec2> groups) => plate.SetValue(_includedGroupsPath, groups);

        public static Dictionary<int, dvec2[]> GetGroupFiducialPositions(CalibrationPlate plate) => plate.GetValue<Dictionary<int, dvec2[]>>(_groupFiducialPositionsPath);
        private static void SetGroupFiducialPositions(CalibrationPlate plate, Dictionary<int, dvec2[]> positionsByGridPoint) => plate.SetValue(_groupFiducialPositionsPath, positionsByGridPoint);

        public static double GetDeltaZInBits(CalibrationPlate plate) => plate.GetValue<double>(_deltaZInBitsPath);
        private static void SetDeltaZInBits(CalibrationPlate plate, double deltaZ) => plate.SetValue(_deltaZInBitsPath, deltaZ);

        public static double GetMarkingDeltaZInBits(CalibrationPlate plate) => plate.GetValue<double>(_markingDeltaZInBits);
        private static void SetMarkingDeltaZInBits(CalibrationPlate plate, double markingDeltaZ) => plate.SetValue(_markingDeltaZInBits, markingDeltaZ);

        protected override void DesignGrid()
        {
            _groupSize = CalculateGroupSize();

            // Each cell holds one group plus a cross length on every side. For example, a 7000
            // wide group with 500 crosses takes 8000.
            dvec2 groupPadding = _groupSize + 2 * CalibrationSettings.CrossLength;
            GridPadding = dvec2.Max(GridPadding, 0.5 * groupPadding); //We must at least be able to fit one group, without getting an error

            var (gridSize, gridOffset) = GetGridRectangle();

            // Truncation counts whole padded groups. A 50000 wide grid with 8000 cells gives 6
            // columns.
            int columns = (int)(gridSize.x / groupPadding.x);
            int rows = (int)(gridSize.y / groupPadding.y);
            _plate.Columns = columns;
            _plate.Rows = rows;
            // Pitch spreads the points across the full grid size, so the outer groups sit on its
            // edges. Max(..., 1) avoids dividing by zero when one column or row fits. For example,
            // 6 columns over 50000 gives a pitch of 10000.
            _plate.Pitch = new dvec2(gridSize.x / Math.Max(columns - 1, 1), gridSize.y / Math.Max(rows - 1, 1));
            // Feature0 is the grid rectangle's minimum corner, with the rectangle centred on
            // gridOffset.
            _plate.Feature0 = -0.5 * gridSize + gridOffset;
            SetGroupSize(_plate, _groupSize);
        }

        private dvec2 CalculateGroupSize()
        {
            // Allowance for gain error, added to both width and height.
            double maxDistanceSurface = 2 * GetMaxDistance() * CalibrationSettings.MaxGainError;
            // There are LineCount + 1 spacings plus one cross at each side. For example, 5 lines
            // spaced 1000 with 500 crosses and no allowance give 7000.
            double width = (CalibrationSettings.LineCount + 1) * CalibrationSettings.LineSpacing + 2 * CalibrationSettings.CrossLength + maxDistanceSurface;
            // Two line lengths and two cross lengths stacked vertically.
            double height = 2 * (CalibrationSettings.LineLength + CalibrationSettings.CrossLength) + maxDistanceSurface;
            return new dvec2(width, height);
        }

        private void DesignGroupsToInclude()
        {
            IEnumerable<dvec2> groupPositionsWithinField =
                _plate.AllGridPositions
                .Select(gridPosition => _plate.ToPosition(gridPosition))
                .Where(position => CanBeIncluded(position, _groupSize));

            // The round trip back to grid coordinates is rounded to cancel floating-point error
            // before the cast to ivec2.
            List<ivec2> includedGroups =
                groupPositionsWithinField
                .Select(n => (ivec2)dvec2.Round(_plate.ToGridPosition(n)))
                .ToList();
            SetIncludedGroups(_plate, includedGroups);
        }
        private void DesignGroupFiducials()
        {
            // Reads the size stored by DesignGrid, so DesignGrid must have run.
            dvec2 groupSize = GetGroupSize(_plate);
            // Offset from the group centre to each corner cross, keeping the whole cross inside
            // the group.
            dvec2 cornerDistance = 0.5 * (groupSize - CalibrationSettings.CrossLength);

            // Every grid index gets fiducials, not just the included groups.
            Dictionary<int, dvec2[]> positionFiducials =
                Enumerable.Range(0, _plate.Columns * _plate.Rows)
                    .ToDictionary(n => n,
                    n => CornerFiducialIterator(n).ToArray());

            SetGroupFiducialPositions(_plate, positionFiducials);

            IEnumerable<dvec2> CornerFiducialIterator(int n)
            {
                _plate.FromGridIndex(out int column, out int row, n);
                dvec2 centre = _plate.ToPosition(column, row);
                for (int yMul = -1; yMul <= 1; yMul += 2)
                {
                    // Yields corners in the order (-x,-y), (+x,-y), (+x,+y), (-x,+y), because xMul
                    // * yMul flips the x sign on the second row.
                    for (int xMul = 1; xMul >= -1; xMul -= 2)
                    {
                        dvec2 corner = new dvec2(xMul * yMul * cornerDistance.x, yMul * cornerDistance.y);
                        dvec2 position = centre + corner;
                        yield return position;
                    }
                }
            }
        }

        private void DetermineDeltaZ()
        {
            // Zero or negative line counts are rejected.
            if (CalibrationSettings.LineCount <= 0)
                throw new ArgumentOutOfRangeException(nameof(CalibrationSettings.LineCount), $"LineCount must be positive, but it is set to {CalibrationSettings.LineCount}");

            // A single line has no spacing, so the step is zero and the correction file is not
            // read.
            if (CalibrationSettings.LineCount == 1)
            {
                SetDeltaZInBits(_plate, 0);
                return;
            }

            // The bit scale comes from the correction file of the first scan head on the
            // workspace's scan controller.
            var scanController = Calibrations.MarkerAPI.DeviceManager.GetDevice(typeof(BaseScanController), _workspaceSetup.ScanController.Name) as BaseScanController;
            string correctionFile = scanController.ScanHeads.First().CorrectionFile;
            var correction = new OBNELIN.Marker.Corrections.Correction(correctionFile);

            // Both scales are taken at the marking Z position.
            double markingBitsPerMicron = correction.GetMarkingBitsPerMicron(_markSettings.PositionZ);
            double analysisBitsPerMicron = correction.GetAnalysisBitsPerMicron(_markSettings.PositionZ);

            double rangeInMicrons = CalibrationSettings.RayleighLength * CalibrationSettings.RangeInRayleighs;
            // The range is split into LineCount - 1 steps, so the lines span it end to end. A 500
            // µm Rayleigh length, 4 Rayleighs and 5 lines give 500 µm per step.
            double deltaZ = rangeInMicrons / (CalibrationSettings.LineCount - 1);

            SetMarkingDeltaZInBits(_plate, deltaZ * markingBitsPerMicron);
            SetDeltaZInBits(_plate, deltaZ * analysisBitsPerMicron);
        }

        protected override void DesignPattern()
        {
            DesignGroupsToInclude();
            DesignGroupFiducials();
            DetermineDeltaZ();
        }
    }
}
