using GlmSharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OBNELIN.Marker.Configuration;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;
using OBNELIN.Marker.Device.ScanController;
using OBNELIN.Marker.Corrections;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <inheritdoc />
    /// <summary>
    ///     This class packs the all features into a common grid.
    /// </summary>
    public class MultiFieldXYDesigner : DesignerBase
    {
        /// <summary>
        ///     The scanners of the workspace, ordered by the angle and distance of their offsets.
        /// </summary>
        private List<ScanControllerSetup> OrderedScanners;

        #region protected fields

        protected Grid _commonGrid;
        protected List<PlatePlacement> _platePlacements;

        #endregion protected fields

        #region public properties

        /// <summary>
        ///     The intervals between features and the offset of the common grid.
        /// </summary>
        public (dvec2, dvec2) CommonGrid => (_commonGrid.Pitch, _commonGrid.Offset);

        /// <summary>
        ///     The calibration settings.
        /// </summary>
        private MultiFieldXYSettings CalibrationSettings => _calibrationSettings as MultiFieldXYSettings;

        /// <summary>
        ///     The calibration plates.
        /// </summary>
        public List<CalibrationPlate> CalibrationPlates { get; private set; } = new List<CalibrationPlate>();

        #endregion public properties

        #region public methods

        public MultiFieldXYDesigner(WorkspaceSetup workspaceSetup, MultiFieldXYSettings calibrationSettings,
            MarkSettings markSettings)
            : base(workspaceSetup, calibrationSettings, markSettings)
        {
            OrderedScanners = OrderScannersByAngleAndDistance();
        }

        /// <summary>
        ///     Wraps the designing procedures.
        /// </summary>
        public void ComputeDesignInformation()
        {
            DesignGrid();
        }

        #endregion public methods

        #region protected methods

        /// <summary>
        ///     Design the common grid.
        /// </summary>
        protected override void DesignGrid()
        {
            // to compute the pitch of the grid, consider the scanner with the largest distance to the plate
            // surface to obtain the largest possible distance between two features
            // this is necessary because it is impossible to design two features that are initially overlapping
            var maxDistance = OrderedScanners.Select(n => GetMaxDistance(n)).Max();
            // first estimation of the maximum distance
            maxDistance = maxDistance + maxDistance * CalibrationSettings.MaxGainError;
            // take the maximum error in rotation to compute the maximum rotation of a cross in x-direction
            var rotationErrorX = 2.0 * Math.Tan(CalibrationSettings.MaxRotationError) * maxDistance;
            // Both sides of a feature may be shifted by the maximum position error, so the spacing
            // reserves twice that error.
            var maxAlignmentError = 2.0 * CalibrationSettings.MaxPositionError;
            // Three cross lengths leave at least one cross length of free space between
            // neighbouring crosses before the error terms are added.
            var dimension = 3.0 * CalibrationSettings.CrossLength;
            // an error in Y cannot contribute to the rotation in X and vice versa
            dimension += rotationErrorX + maxAlignmentError; // > 2 * CrossLength
            var pitch = new dvec2(dimension, dimension);
            // always a critical point, check and compute the offset of a common grid
            var minAreaSize = new dvec2(2.0 * CalibrationSettings.CrossLength);
            //  make sure that the offset does not create a feature that is not fully included in the workspace
            var offset = _workspaceSetup.Offset.xy;
            // The walk below starts from the workspace offset, so that point must already hold a
            // full feature; otherwise the loops would step once and then undo the step, leaving an
            // offset that does not fit.
            if (!CanBeIncludedInWorkspace(offset, minAreaSize))
                throw new InvalidOperationException(
                    "The center of the workspace is not a valid position to place a feature.");
            while (CanBeIncludedInWorkspace(offset, minAreaSize)) offset -= 0.5 * pitch.x * dvec2.UnitX;
            // Undoes the last step, which was the first position that no longer fits.
            offset += 0.5 * pitch.x * dvec2.UnitX;
            while (CanBeIncludedInWorkspace(offset, minAreaSize)) offset -= 0.5 * pitch.y * dvec2.UnitY;
            // Same step back for y as for x, so both coordinates of the offset lie inside the
            // workspace.
            offset += 0.5 * pitch.y * dvec2.UnitY;
            // grid pitch, grid offset
            _commonGrid = new Grid(pitch, offset);
        }

        /// <summary>
        ///     Design the QR code.
        /// </summary>
        protected override void DesignQrCode()
        {
            // there is no qr code in the multi field calibration
        }

        /// <summary>
        /// This calibration places no fiducials, so the override is kept empty on purpose.
        /// </summary>
        protected override void DesignFiducials()
        {
        }

        protected dvec2 GetEffectivePlateSize()
        {
            // The margin is removed on both sides. Example: a plate 100 wide with a margin of 5
            // leaves 90 usable.
            return new dvec2(CalibrationSettings.PlateSizeX, CalibrationSettings.PlateSizeY) - 2 * PlateMargin;
        }

        /// <summary>
        ///     This method arranges the multiple encodings on the workspace. It takes several parameters for realizing a
        ///     multi-setup calibration:
        ///     The minimum overlap between plated (as a minimum number of columns/rows), the number of scanners, the workspace
        ///     and field size and the areas placed by the scanners.
        /// </summary>
        /// <returns>The list of plate placements.</returns>
        private List<PlatePlacement> ArrangePlates()
        {
            // In dual-head mode the workspace has to lie inside the field shared by both heads, so
            // it is checked against the stored configuration before any plate is placed.
            if (_workspaceSetup.MultiHeadMode == MultiHeadMode.DualHeadCalibration)
            {
                var configList = Calibrations.MarkerAPI.ConfigurationManager.LoadConfiguration<List<WorkspaceConfiguration>>("WorkspaceConfiguration").ToArray();
                // SingleOrDefault gives null when no configuration has this name, and the next
                // line then fails; it also throws when two configurations share the name.
                var sourceConfiguration = configList.SingleOrDefault(n => n.Name == _workspaceSetup.Name);

                // Half of the intersected field size, which is compared as a bound around the
                // origin.
                var fieldSizeXY = sourceConfiguration.IntersectedField.Size.xy * 0.5;

                var workspaceBottomLeft = sourceConfiguration.Workspace.Offset.xy - sourceConfiguration.Workspace.Size.xy * 0.5;
                var workspaceTopRight = sourceConfiguration.Workspace.Offset.xy + sourceConfiguration.Workspace.Size.xy * 0.5;

                //1. (x/y-) If the workspace > FieldSize --> Should not be possible and cause a problem!
                //2. (x/y+) If the workspace > FieldSize --> Should not be possible and cause a problem!

                if (workspaceBottomLeft.x < -fieldSizeXY.x || workspaceBottomLeft.y < -fieldSizeXY.y
                                                           || workspaceTopRight.x > fieldSizeXY.x || workspaceTopRight.y > fieldSizeXY.y)
                {
                    var problemText = "Workspace must be identical or inside the intersected field.\n";
                    problemText +=
                        "Go to \"Job presets...\" and reduce the workspace size.";
                    throw new NotSupportedException(problemText);
                }
            }

            var placements = new List<PlatePlacement>();

            // check if plates cover scanfields
            DetermineIfPlatesCoverFields(out var plateCoverFields);

            // When every plate is at least as large as every scanner field, plates are placed one
            // scanner at a time by optimisation; otherwise they are tiled over the union of the
            // fields.
            if (plateCoverFields)
            {
                // create scanner sorting
                var sortedIndex = OrderedScanners.Select((n, index) => (index, n)).ToList();
                // Each pass places one plate and removes only the scanners that this plate covers
                // fully. If a pass covers no scanner fully, the list never shrinks and the loop
                // does not end.
                while (sortedIndex.Count() > 0)
                {   // sort next
                    // The first remaining scanner in angle and distance order becomes the primary
                    // of the next plate.
                    var primaryIdx = sortedIndex.First().index;
                    var placement = new PlatePlacement(this);
                    var center = placement.DetermineTentativePlacement(primaryIdx);
                    placement.Place(primaryIdx, center);
                    placements.Add(placement);

                    // get ordered indices
                    var orderedScanners = Enumerable.Range(0, placement.Scanners.Count)
                        .Select(i => (
                            i,
                            Scanner: placement.Scanners[i],                 // scanner connected
                            Area: placement.Areas[i],                       // intersection area with this scanner's fieldsize
                            GridCoverage: placement.GridCoverages[i]        // grid-covered area by this scanner
                        ))
                        .OrderByDescending(n => n.GridCoverage)             // first sorting criterion: the larger the better (better less empty space in the grid; should be after the first area - but we have no area inside fields ...)
                        .ThenByDescending(n => n.Area)                      // second sorting criterion: the larger the better (interesction area)
                        .ThenBy(n => Math.Abs(n.i - primaryIdx));           // third sorting criterion: distance from primary index (user wants scanner to cover the most area (based on which scanner could not cover the whole plate))

                    // take all scanners until they sort of cover 50 percent of the plate either multiple times but also extremely overlapping, which is ok here
                    var anchoringScanners = orderedScanners.TakeWhile((n, i) => i < 2 || n.GridCoverage > 0.5).ToArray();
                    // get the fully covered scanners
                    var fullyCovered = anchoringScanners.Where(n => n.GridCoverage >= 1).ToList();

                    // sort the ones covered fully out
                    sortedIndex.RemoveAll(n => fullyCovered.Any(m => m.Scanner.Name == n.Item2.Name));
                }
            }
            else
            {
                // The overlap counts shared grid columns or rows between neighbouring plates.
                var minPlateOverlap = CalibrationSettings.MinPlateOverlap;
                // Fewer than two shared columns or rows between plates is rejected before any
                // tiling is done.
                if (minPlateOverlap < 2)
                {
                    throw new InvalidOperationException(
                        "The minimum overlap needs to be at least 2. Increase the minimum plate overlap.");
                }

                // The tiling must span the grid positions covered by the fields of all scanners.
                DetermineGrid(out var gridBL, out var gridTR);

                // determine how many columns and rows create the minimum overlap
                DeterminePlateDimensionalities(out var feature0Columns, out var feature0Rows, out var columnsInPlate, out var rowsInPlate);

                // compute the plate placements
                ComputePlatePlacements();
                // remove sparsely covered plates that add no gridposition of their own
                postArrangePlates();

                void DeterminePlateDimensionalities(out List<int> plateColumns, out List<int> plateRows,
                    out int plateColumnCount, out int plateRowCount)
                {
                    var plateSize = GetEffectivePlateSize();
                    // Counts the grid columns that fit on one plate, fence-post style. Example: a
                    // usable width of 90 with a pitch of 10 gives 9 + 1 = 10 columns.
                    plateColumnCount = (int)Math.Floor(plateSize.x / _commonGrid.Pitch.x) + 1;
                    // A plate must hold at least three times the overlap, so the overlaps on both
                    // sides still leave columns in between.
                    if (plateColumnCount < 3 * minPlateOverlap)
                    {
                        throw new InvalidOperationException(
                            "The number of columns per plate is too small. Reduce the pitch of the plate or decrease the minimum plate overlap.");
                    }

                    plateRowCount = (int)Math.Floor(plateSize.y / _commonGrid.Pitch.y) + 1;
                    if (plateRowCount < 3 * minPlateOverlap)
                    {
                        throw new InvalidOperationException(
                            "The number of rows per plate is too small. Reduce the pitch of the plate or decrease the minimum plate overlap.");
                    }

                    var gridColumns = gridTR.x - gridBL.x + 1;
                    var gridRows = gridTR.y - gridBL.y + 1;
                    // Each extra plate adds (columns per plate - overlap) new columns. Example: 40
                    // grid columns, 10 per plate and an overlap of 2 give ceil(38 / 8) = 5 plates.
                    var plateColumnsNeeded = (int)Math.Ceiling((float)(gridColumns - minPlateOverlap) / (plateColumnCount - minPlateOverlap));
                    var plateRowsNeeded = (int)Math.Ceiling((float)(gridRows - minPlateOverlap) / (plateRowCount - minPlateOverlap));

                    // With a single plate, the plate starts at the first grid column.
                    if (plateColumnsNeeded == 1)
                    {
                        plateColumns = new List<int> { gridBL.x };
                    }
                    else
                    {
                        // spread the plates evenly, the last one ends at the last grid column
                        var columnIncrease = (double)(gridColumns - plateColumnCount) / (plateColumnsNeeded - 1);
                        // Places the first plates at rounded, evenly spaced starts.
                        plateColumns = Enumerable.Range(0, plateColumnsNeeded - 1)
                            .Select(plateColumn => (int)Math.Round(gridBL.x + columnIncrease * plateColumn)).ToList();
                        // The last plate is anchored so that its final column is the last grid
                        // column.
                        plateColumns.Add(gridTR.x - plateColumnCount + 1);
                    }

                    // With a single plate, the plate starts at the first grid row.
                    if (plateRowsNeeded == 1)
                    {
                        plateRows = new List<int> { gridBL.y };
                    }
                    else
                    {
                        // spread the plates evenly, the last one ends at the last grid row
                        var rowIncrease = (double)(gridRows - plateRowCount) / (plateRowsNeeded - 1);
                        plateRows = Enumerable.Range(0, plateRowsNeeded - 1)
                            .Select(plateRow => (int)Math.Round(gridBL.y + rowIncrease * plateRow)).ToList();
                        // The last plate is anchored so that its final row is the last grid row.
                        plateRows.Add(gridTR.y - plateRowCount + 1);
                    }
                }

                void ComputePlatePlacements()
                {
                    foreach (var feature0Column in feature0Columns)
                    {
                        foreach (var feature0Row in feature0Rows)
                        {
                            // The plate center is the midpoint between its first and last feature,
                            // so the plate is snapped to the grid.
                            var plateCenter = ComputePlateCenter(feature0Column, feature0Row);
                            // the scanner whose field is covered the most by the plate becomes its primary scanner
                            var primaryIdx = OrderedScanners
                                .Select((scanner, index) => (index, ComputeFieldCoverage(scanner, plateCenter)))
                                .OrderByDescending(pair => pair.Item2)
                                .First().index;
                            // Place snaps the center to the grid again and clears the cached
                            // coverages.
                            var placement = new PlatePlacement(this);
                            placement.Place(primaryIdx, plateCenter);
                            placements.Add(placement);
                        }
                    }
                }

                // Gives the midpoint between the first and last feature of a plate starting at the
                // given grid column and row.
                dvec2 ComputePlateCenter(int feature0Column, int feature0Row)
                {
                    var firstFeature = _commonGrid.FromGridposition(feature0Column, feature0Row);
                    var lastFeature = _commonGrid.FromGridposition(feature0Column + columnsInPlate - 1,
                        feature0Row + rowsInPlate - 1);
                    return 0.5 * (firstFeature + lastFeature);
                }
            }

            // The local functions below are captured by the code above and are only called through
            // it.
            return placements;

            // the range of gridpositions covered by the fields of all scanners
            void DetermineGrid(out ivec2 bottomLeft, out ivec2 topRight)
            {
                // Starting from the extreme values makes the first scanner set both bounds.
                bottomLeft = ivec2.MaxValue;
                topRight = ivec2.MinValue;
                foreach (var scanner in OrderedScanners)
                {
                    var (scannerPitch, scannerOffset) = GetGridRectangle(scanner);
                    // Rounds inward (ceiling at the bottom left, floor at the top right), so only
                    // grid positions fully inside the rectangle count.
                    var scannerBottomLeft = (ivec2)dvec2.Ceiling(_commonGrid.ToGridposition(scannerOffset - 0.5 * scannerPitch));
                    var scannerTopRight = (ivec2)dvec2.Floor(_commonGrid.ToGridposition(scannerOffset + 0.5 * scannerPitch));
                    bottomLeft = ivec2.Min(bottomLeft, scannerBottomLeft);
                    topRight = ivec2.Max(topRight, scannerTopRight);
                }
            }

            // the fraction of the scanner field that is covered by a plate at the given center
            double ComputeFieldCoverage(ScanControllerSetup scanner, dvec2 plateCenter)
            {
                var plateSize = GetEffectivePlateSize();
                // Intersects the scanner field with the usable plate area.
                var bottomLeft = dvec2.Max(scanner.Offset.xy - 0.5 * scanner.FieldSize.xy, plateCenter - 0.5 * plateSize);
                var topRight = dvec2.Min(scanner.Offset.xy + 0.5 * scanner.FieldSize.xy, plateCenter + 0.5 * plateSize);
                // Clamped to zero so that disjoint rectangles give no coverage instead of a
                // negative area.
                var intersection = dvec2.Max(topRight - bottomLeft, dvec2.Zero);
                // The ratio is taken over the field size, so 1 means the plate covers the whole
                // field.
                return intersection.x * intersection.y / scanner.FieldSize.x / scanner.FieldSize.y;
            }

            // Plates are removed only when every covered grid position is also covered by another
            // plate that is still kept, so no position is lost.
            void postArrangePlates()
            {
                // Sorting by coverage first lets the sparsest plates be removed before denser
                // ones.
                var sortedPlacements = placements.OrderBy(n => n.PlateGridCoverage).ToList();
                foreach (var placement in sortedPlacements.Where(n => n.PlateGridCoverage < 0.5))
                {
                    var exclusiveGridpositions = placement.CoveredPlateGridpositions;
                    // This compares against the live list, so plates removed earlier no longer
                    // count as covering anything.
                    foreach (var otherPlacement in placements.Except(new[] { placement }))
                    {
                        exclusiveGridpositions = exclusiveGridpositions.Except(otherPlacement.CoveredPlateGridpositions).ToList();
                    }

                    if (!exclusiveGridpositions.Any())
                    {
                        placements.Remove(placement);
                    }
                }
            }

            // The full plate size is compared with each field, without margins. A single field
            // larger than the plate is enough to switch to tiling.
            void DetermineIfPlatesCoverFields(out bool coverFields)
            {
                coverFields = true;
                var plateSize = new dvec2(CalibrationSettings.PlateSizeX, CalibrationSettings.PlateSizeY);
                foreach (var scanner in OrderedScanners)
                {
                    if (plateSize.x < scanner.FieldSize.x || plateSize.y < scanner.FieldSize.y)
                    {
                        coverFields = false;
                    }
                }
            }
        }

        /// <summary>
        ///     Returns the list of scanners ordered by their angles, such that the first is the one that is closer to the positive
        ///     x-axis and has the fartest offset to the center,
        ///     so that it can always be possible to start calibrating from the first scanner in the list.
        /// </summary>
        /// <returns></returns>
        protected List<ScanControllerSetup> OrderScannersByAngleAndDistance()
        {
            // Each entry holds the scanner, the angle of its offset in radians and the squared
            // length of its offset.
            var angleDistanceDict = new List<(ScanControllerSetup, double, double)>();

            // Compute angle in radians for each scanner offset
            // and also store the squared lenght (it is cheaper to compute)
            foreach (var scanner in _workspaceSetup.ScanControllers)
            {
                // Atan2 returns angles in (-pi, pi], so sorting starts near the negative x-axis
                // and runs counter-clockwise.
                var angle = Math.Atan2(scanner.Offset.y, scanner.Offset.x);
                // The squared length keeps the same order as the length, so no square root is
                // needed.
                angleDistanceDict.Add((scanner, angle, scanner.Offset.xy.LengthSqr));
            }

            // Among scanners at the same angle, the farthest comes first.
            var orderedScanners = angleDistanceDict
                // Sort by angle and then by distance
                .OrderBy(n =>
                    n.Item2)
                .ThenByDescending(n => n.Item3)
                // Select only the scanner object
                .Select(n => n.Item1)
                .ToList();
            return orderedScanners;
        }

        protected override void DesignPattern()
        {
            // Cleared first, so designing again does not add plates to those from an earlier run.
            CalibrationPlates.Clear();

            // create plate placements
            _platePlacements = ArrangePlates();

            // collect the scanners and plates present at each gridposition
            var designData = new DesignData(this, _platePlacements);

            // dictionary of gridposition's of plate, to its assigned scanner (if any)
            var assignedGridpositionsByPlate = new Dictionary<Gridposition, ScanControllerSetup>[_platePlacements.Count];
            // Each plate has its own map from grid position to the scanner marking it there.
            for (var i = 0; i < _platePlacements.Count; ++i)
            {
                assignedGridpositionsByPlate[i] = new Dictionary<Gridposition, ScanControllerSetup>();
            }

            // A grid position that only one fixed scanner can mark is given to that scanner on
            // every plate that sees it.
            foreach (var gridposition in designData.ActiveGridpositions)
            {
                var scanners = designData.GetFixedScannersMarkingGridposition(gridposition).ToList();
                if (scanners.Count == 1)
                {
                    var scanner = scanners.Single();
                    foreach (var plate in designData.Plates(gridposition))
                    {
                        assignedGridpositionsByPlate[_platePlacements.IndexOf(plate)][gridposition] = scanner;
                    }
                }
            }

            // strategy is to let the scanners build an overlapping graph with each other
            // fixed scanners have at least one plate that they have on distance -> find out which scanners have observed what
            var overlapGraph = new OverlapGraph(designData.FixedScanners);
            // first we identify which single scanner is marking any gridposition (all will be marked by this scanner alone)
            // all scanners observing that gridposition will gain (at least) a possible overlap on the edge
            foreach (var gridposition in designData.ActiveGridpositions)
            {
                var scanners = designData.GetFixedScannersMarkingGridposition(gridposition).ToList();
                // One marking scanner seen by other primaries gives overlaps that are certain.
                // Several marking scanners only give possible overlaps.
                if (scanners.Count == 1)
                {
                    var scanner = scanners.Single();
                    var observingPlates = designData.GetFixedScannersAndPlatesObservingGridposition(gridposition)
                        .Where(n => n.Item1 != scanner); // tuple of scanner and observed plate
                    foreach (var scanner0scanner1Plate in observingPlates)
                    {
                        var observer = scanner0scanner1Plate.Item1;
                        overlapGraph.AddPossibleOverlaps(scanner, observer, 1, true);
                    }
                }
                else
                {
                    var observingPlates = designData.GetFixedScannersAndPlatesObservingGridposition(gridposition)
                        .ToList(); // tuple of scanner and observed plate
                    for (var i = 0; i < scanners.Count; ++i)
                    {
                        var scanner0 = scanners[i];
                        var scanner0Plates = observingPlates.Where(n => n.Item1 == scanner0).Count();
                        for (var j = i + 1; j < scanners.Count; ++j)
                        {
                            var scanner1 = scanners[j];
                            var scanner1Plates = observingPlates.Where(n => n.Item1 == scanner1).Count();
                            // The pair may share at most as many observations as the better
                            // represented scanner has plates there.
                            var overlaps = Math.Max(scanner0Plates, scanner1Plates);
                            overlapGraph.AddPossibleOverlaps(scanner0, scanner1, overlaps, false);
                        }
                    }
                }
            }

            // The number of shared features required for each scanner pair, used both for trimming
            // and as the anchor target.
            var minimumOverlap = 15;

            //trim - analyze
            overlapGraph.Trim(minimumOverlap);
            // check connectivity - analyze
            {
                // Every scanner must be linked to the others directly or through other scanners,
                // otherwise the mutual alignment cannot be determined.
                var isConnected = overlapGraph.IsConnected();
                if (!isConnected)
                {
                    throw new InvalidOperationException(
                        "The number of common features on different plates is not high enough to determine the mutual alignment between scanners.");
                }
            }
            // distribute anchors along scanners
            foreach (var scannerOnlyEdge in overlapGraph.ScannerOnlyEdges())
            {
                var scanner0 = scannerOnlyEdge.Item1;
                var scanner1 = scannerOnlyEdge.Item2;

                var exclusivePlates = ExclusivePlatesSorted(scanner0, scanner1).ToList();

                // Anchors are added until the pair reaches the target or no candidate positions
                // are left.
                while (overlapGraph.AssignedOverlaps(scanner0, scanner1) < minimumOverlap)
                {
                    var exclusivePlate = exclusivePlates.FirstOrDefault();
                    if (exclusivePlate != null)
                    {
                        var gridposition = (Gridposition)exclusivePlate;
                        // A grid position is used at most once for this pair.
                        exclusivePlates.Remove(gridposition);
                        var scanner0Plates = designData.Plates(gridposition).Where(n => n.PrimaryScanner == scanner0).ToList();
                        var scanner1Plates = designData.Plates(gridposition).Where(n => n.PrimaryScanner == scanner1).ToList();

                        // the other scanner marks the gridposition on the plates observed by the better represented one
                        ScanControllerSetup scanner;
                        int assignedOverlaps;
                        // On a tie, scanner1 marks the position.
                        if (scanner0Plates.Count >= scanner1Plates.Count)
                        {
                            scanner = scanner1;
                            assignedOverlaps = scanner0Plates.Count;
                        }
                        else
                        {
                            scanner = scanner0;
                            assignedOverlaps = scanner1Plates.Count;
                        }

                        foreach (var plate in scanner0Plates.Concat(scanner1Plates))
                        {
                            assignedGridpositionsByPlate[_platePlacements.IndexOf(plate)][gridposition] = scanner;
                        }
                        // The overlaps are added once per grid position, after its plates are
                        // assigned.
                        overlapGraph.AddAssignedOverlaps(scanner0, scanner1, assignedOverlaps);
                    }
                    else
                    {
                        // Not reaching the target only logs a warning; the design continues with
                        // fewer anchors.
                        Calibrations.MarkerAPI.Logger.Warn(string.Format(
                            "The algorithm was not able to find the desired number of anchors for the alignment of scanners {0} and {1}.",
                            scanner0, scanner1));
                        break;
                    }
                }
            }

            // orders indices by their lowest set bit and the quotient by it
            static (int, int) diagonal(int i) { if (i == 0) { return (0, 0); } var diamondSize = i & ~(i - 1); var firstIndexInDiamond = i / diamondSize; return (diamondSize, firstIndexInDiamond); }

            // Grid positions that both scanners can mark, ordered so that consecutive picks are
            // far apart in the list.
            IEnumerable<Gridposition> ExclusivePlatesSorted(ScanControllerSetup scanner0, ScanControllerSetup scanner1)
            {
                return designData.ActiveGridpositions
                    .Where(gridposition => {
                        var scanners = designData.MarkingScanners(gridposition);
                        return scanners.Contains(scanner0) && scanners.Contains(scanner1);
                    })
                    .Select((gridposition, i) => (gridposition, diagonal(i)))
                    .OrderByDescending(n => n.Item2.Item1)
                    .ThenBy(n => n.Item2.Item2)
                    .Select(n => n.gridposition);
            }

            // stripe along columns and rows of 1-scanner markings
            {
                var scannerCount = OrderedScanners.Count;
                if (scannerCount < 1)
                {
                    throw new InvalidOperationException("No scanners provided.");
                }
                // The factor shifts the scanner assignment from row to row, so that neighbouring
                // rows do not repeat the same column pattern.
                int rowBadnessFactor;
                if (scannerCount < 3)
                {
                    rowBadnessFactor = 1;
                } else if (scannerCount % 4 == 0)
                {
                    // 4n
                    rowBadnessFactor = scannerCount / 2 - 1;
                }
                else if (scannerCount % 2 == 0)
                {
                    // 4n+2
                    rowBadnessFactor = scannerCount / 2 - 2;
                }
                else
                {
                    // 2n+1
                    rowBadnessFactor = (scannerCount - 1) / 2;
                }
                // This pass runs after the anchors and keeps their entries; every other plate entry
                // at an active position is set here, including the single-scanner assignments above.
                foreach (var gridposition in designData.ActiveGridpositions)
                {
                    var controllersAtGridposition = designData.MarkingScanners(gridposition).ToList();
                    if (!controllersAtGridposition.Any())
                    {
                        continue;
                    }

                    var platesAtGridposition = designData.Plates(gridposition).ToList();
                    // Only anchors are set where several fixed scanners can mark.
                    var anchored = designData.GetFixedScannersMarkingGridposition(gridposition).Count > 1;
                    // The index runs over plates, but it is used as an offset into the list of
                    // marking scanners.
                    for (var controllerIndex = 0; controllerIndex < platesAtGridposition.Count; ++controllerIndex)
                    {
                        var plate = platesAtGridposition[controllerIndex];
                        if (anchored && assignedGridpositionsByPlate[_platePlacements.IndexOf(plate)].ContainsKey(gridposition)) continue;
                        // The modulo is taken twice so that negative columns or rows still give an
                        // index in range. Example: -7 with 3 scanners gives ((-7 % 3) + 3) % 3 =
                        // 2.
                        int striped = ((gridposition.Column + gridposition.Row * rowBadnessFactor + controllerIndex) % controllersAtGridposition.Count + controllersAtGridposition.Count ) % controllersAtGridposition.Count;
                        var scanner = controllersAtGridposition[striped];
                        assignedGridpositionsByPlate[_platePlacements.IndexOf(plate)][gridposition] = scanner;
                    }
                }
            }

            var designer = new MultiFieldXYPlateDesigner(_workspaceSetup, CalibrationSettings, _markSettings)
            {
                WorkspaceMargin = WorkspaceMargin,
                ScanfieldMargin = ScanfieldMargin,
                PlateMargin = PlateMargin,
                CommonGridPitch = _commonGrid.Pitch,
                CommonGridOffset = _commonGrid.Offset
            };
            // These repeat the values already set in the initializer.
            designer.CommonGridPitch = _commonGrid.Pitch;
            designer.CommonGridOffset = _commonGrid.Offset;
            // get number of layers for each scanner as an array
            var layerArray = new int[_workspaceSetup.ScanControllers.Count];
            // get correction for each scanner
            var distance0Array = new double[_workspaceSetup.ScanControllers.Count];
            // measurement layer
            var measurementLayer = new double[_workspaceSetup.ScanControllers.Count];
            for (int i = 0; i < _workspaceSetup.ScanControllers.Count; i++)
            {
                var scannerName = _workspaceSetup.ScanControllers[i].Name;
                var scanController = Calibrations.MarkerAPI.DeviceManager.GetDevice(typeof(BaseScanController), scannerName) as BaseScanController;
                // get correction file
                var correctionFile = scanController.ScanHeads.First().CorrectionFile;
                var fieldCorrection = new FieldCorrection(correctionFile);

                // does the user want to calibrate on different layers? does the scanner have more than one layer to calibrate? (also user can do it by setting max layer to 1)
                var isMultiLayer = fieldCorrection.FieldSizeZ != 0 && fieldCorrection.Layers > 1 && CalibrationSettings.IsCalibrationOnDifferentLayers;
                layerArray[i] = isMultiLayer ? fieldCorrection.Layers : 1;
                Calibrations.MarkerAPI.Logger.Warn($"Scanner {i} calibration on different layers: {isMultiLayer}.");
                // read x2y from correction
                var distance0 = MultiFieldXYDesigner.GetDistanceFromCorrection(fieldCorrection);

                // check if value in correction is plausible
                if (double.IsNaN(distance0))
                {
                    // A NaN distance is logged and also stored in the array.
                    Calibrations.MarkerAPI.Logger.Warn($"Scanner {scanController}, could not determine the nominal scanner distance.");
                    // Falls back to a single layer instead of failing the design.
                    if (isMultiLayer)
                    {   // reset, because we don't need to fail here
                        layerArray[i] = 1;
                        Calibrations.MarkerAPI.Logger.Warn($"Defaulting to calibration on single layer.");
                    }
                }
                distance0Array[i] = distance0;
                // measured from design point
                measurementLayer[i] = _markSettings.PositionZ + fieldCorrection.OpticalParam.FieldOffset.Z;
            }

            // copy the marking distribution into the plates
            for (var plateIdx = 0; plateIdx < _platePlacements.Count; ++plateIdx)
            {
                var placement = _platePlacements[plateIdx];
                var plate = new CalibrationPlate
                {
                    Offset = placement.Center,
                    Size = new dvec2(CalibrationSettings.PlateSizeX, CalibrationSettings.PlateSizeY),
                };
                designer.PrimaryScanner = placement.PrimaryScanner;

                // set for multi field xy designer
                MultiFieldXYPlateDesigner.SetPrimaryScanner(plate, placement.PrimaryScanner);
                // Every plate receives all scanners, not only the ones that cover it.
                MultiFieldXYPlateDesigner.SetScanners(plate, _workspaceSetup.ScanControllers.ToArray());                // all
                MultiFieldXYPlateDesigner.SetAreas(plate, placement.Areas.ToArray());
                MultiFieldXYPlateDesigner.SetGridCoverages(plate, placement.GridCoverages.ToArray());
                MultiFieldXYPlateDesigner.SetCenterPosition(plate, placement.Center);
                MultiFieldXYPlateDesigner.SetEffectivePlateSize(plate, GetEffectivePlateSize());
                
                MultiFieldXYPlateDesigner.SetNumberOfLayersByScanner(plate, layerArray);
                MultiFieldXYPlateDesigner.SetDistanceScannerToMiddleLayerByScanner(plate, distance0Array);
                MultiFieldXYPlateDesigner.SetHeightMeasuredLayerByScanner(plate, measurementLayer);

                // The lambda captures plateIdx, which is declared in the loop header and not
                // copied inside the body, so it is only correct while Design runs inside this
                // iteration.
                designer.AssignedScannerByGridposition = (column, row) => {
                    // Grid positions that have no assignment give null.
                    assignedGridpositionsByPlate[plateIdx].TryGetValue(new Gridposition(column, row), out var scanner);
                    return scanner;
                };
                designer.Design(plate);
                CalibrationPlates.Add(plate);
            }

            return;
        }

        /// <summary>
        /// The fallback order is X2Y + Y2Z0, then Y2Z0 alone, then the working distance, each with
        /// the field Z offset added. NaN is returned only when none of these values is set.
        /// </summary>
        internal static double GetDistanceFromCorrection(FieldCorrection correction)
        {
            var distance0 = 0.0;
            if (!double.IsNaN(correction.OpticalParam.X2Y) && !double.IsNaN(correction.OpticalParam.Y2Z0))
                distance0 = correction.OpticalParam.X2Y + correction.OpticalParam.Y2Z0
                                                 + correction.OpticalParam.FieldOffset.Z;
            else if (!double.IsNaN(correction.OpticalParam.Y2Z0))
                distance0 = correction.OpticalParam.Y2Z0 + correction.OpticalParam.FieldOffset.Z;
            else if (!double.IsNaN(correction.OpticalParam.WorkingDistance))
                distance0 = correction.OpticalParam.WorkingDistance + correction.OpticalParam.FieldOffset.Z;
            else
                distance0 = double.NaN;
            return distance0;
        }
        #endregion protected methods

        #region private classes

        /// <summary>
        /// A plate position with cached coverage data for every scanner. Place clears the caches
        /// when the center changes.
        /// </summary>
        protected class PlatePlacement
        {
            private readonly MultiFieldXYDesigner _designer;

            public dvec2 Center { get; private set; }

            public ScanControllerSetup PrimaryScanner { get; private set; }

            /// <summary>
            /// This shares the designer's ordered list, so indices here match the scanner indices
            /// used elsewhere.
            /// </summary>
            public IList<ScanControllerSetup> Scanners => _designer.OrderedScanners;

            private List<double> _areas;
            public IList<double> Areas
            {
                get
                {
                    if (_areas == null)
                    {
                        UpdateAreasAndCoverages();
                    }
                    return _areas;
                }
            }

            private List<double>? _gridCoverages;

            public IList<double> GridCoverages
            {
                get
                {
                    if (_gridCoverages == null)
                    {   
                        UpdateAreasAndCoverages();
                    }
                    return _gridCoverages;
                }
            }
            public double PlateGridCoverage
            {
                get
                {
                    if (_plateGridCoverage == null)
                    {
                        UpdateAreasAndCoverages();
                    }
                    // Setting the area and coverage data also fills this value.
                    return (double)_plateGridCoverage;
                }
            }

            private double? _plateGridCoverage = null;        

            // get all grid positions this plate covers
            private List<ivec2> _plateGridpositions = null;
            public List<ivec2> PlateGridpositions
            {
                get
                {
                    if (_plateGridpositions == null)
                    {
                        // Cached until the next call to Place.
                        _plateGridpositions = _designer._commonGrid.ComputeGridpositionsCovered(Center, _designer.GetEffectivePlateSize()).ToList();
                    }
                    return _plateGridpositions;
                }
            }

            private List<ivec2>? _coveredPlateGridpositions = null;

            public List<ivec2> CoveredPlateGridpositions
            {
                get
                {
                    if (_coveredPlateGridpositions == null) {
                        // Keeps only the plate positions that at least one scanner grid rectangle
                        // covers.
                        _coveredPlateGridpositions = PlateGridpositions.Except(UncoveredPlateGridpositions).ToList();
                    }
                    return _coveredPlateGridpositions;
                }
            }

            public List<ivec2> UncoveredPlateGridpositions
            {
                get {
                    var allUncovered = PlateGridpositions.AsEnumerable();
                    // A position stays uncovered only if it lies outside the grid rectangle of
                    // every scanner.
                    foreach (var scanner in Scanners)
                    {
                        var (scannerPitch, scannerOffset) = _designer.GetGridRectangle(scanner);
                        allUncovered = allUncovered.Except(_designer._commonGrid.ComputeGridpositionsCovered(scannerOffset, scannerPitch));
                    }
                    return allUncovered.ToList();
                }
            }

            public PlatePlacement(MultiFieldXYDesigner designer)
            {
                _designer = designer;
            }

            // get me a list of grid coverages, areas and plate grid coverage
            // each one has a count of how much the area of each scanner at the current placement overlap
            private void UpdateAreasAndCoverages()
            {
                var thisSize = _designer.GetEffectivePlateSize();

                var thisBottomLeft = Center - 0.5 * thisSize;
                var thisTopRight = Center + 0.5 * thisSize;

                var areas = new List<double>();
                var gridCoverages = new List<double>();
                foreach (var scanner in Scanners)
                {
                    var (scannerPitch, scannerOffset) = _designer.GetGridRectangle(scanner);
                    var thatBL = scannerOffset - 0.5 * scannerPitch;
                    var thatTR = scannerOffset + 0.5 * scannerPitch;

                    // lengths of the intersection part. The raw numbers are overlap lengths, (max - min), and they could be negative.    
                    var thisThatIntersectionBottomLeft = new dvec2(Math.Max(thisBottomLeft.x, thatBL.x), Math.Max(thisBottomLeft.y, thatBL.y));
                    var thisThatIntersectionTopRight = new dvec2(Math.Min(thisTopRight.x, thatTR.x), Math.Min(thisTopRight.y, thatTR.y));


                    var xOverlap = Math.Max(0, thisThatIntersectionTopRight.x - thisThatIntersectionBottomLeft.x);
                    // Normalised by the scanner rectangle, so 1 means the plate spans the whole
                    // scanner in x.
                    xOverlap /= (thatTR.x - thatBL.x);

                    var yOverlap = Math.Max(0, thisThatIntersectionTopRight.y - thisThatIntersectionBottomLeft.y);
                    yOverlap /= (thatTR.y - thatBL.y);

                    areas.Add(xOverlap * yOverlap);

                    var thisGridBottomLeft = _designer._commonGrid.ToGridposition(thisThatIntersectionBottomLeft);
                    var thisGridTopRight = _designer._commonGrid.ToGridposition(thisThatIntersectionTopRight);

                    var thatGridBottomLeft = _designer._commonGrid.ToGridposition(thatBL);
                    var thatGridTopRight = _designer._commonGrid.ToGridposition(thatTR);

                    // Counts the grid steps that fit inside the intersection and divides by the
                    // steps inside the scanner rectangle.
                    double xGridOverlap = Math.Max(0, (int)Math.Floor(thisGridTopRight.x) - (int)Math.Ceiling(thisGridBottomLeft.x));
                    // A scanner rectangle narrower than one pitch gives a zero divisor here, so
                    // the coverage becomes infinite or NaN.
                    xGridOverlap /= ((int)Math.Floor(thatGridTopRight.x) - (int)Math.Ceiling(thatGridBottomLeft.x));

                    double yGridOverlap = Math.Max(0, (int)Math.Floor(thisGridTopRight.y) - (int)Math.Ceiling(thisGridBottomLeft.y));
                    yGridOverlap /= ((int)Math.Floor(thatGridTopRight.y) - (int)Math.Ceiling(thatGridBottomLeft.y));

                    gridCoverages.Add(xGridOverlap * yGridOverlap);
                }
                this._areas = areas;
                // The fraction of plate grid positions that any scanner covers.
                this._plateGridCoverage = (double)CoveredPlateGridpositions.Count() / PlateGridpositions.Count();
                this._gridCoverages = gridCoverages;
            }

            /// <summary>
            /// Place a plate and relieve cached data, change area computation and get evaluated plate grid coverage.
            /// </summary>
            /// <param name="primaryIdx">the index of the primary scanner of the plate</param>
            /// <param name="tentativeCenter">the proposed center position of the temporary plate position</param>
            public void Place(int primaryIdx, dvec2 tentativeCenter)
            {
                // snap to the grid
                Center = AlignToGrid(tentativeCenter);

                // reset stuff
                _areas = null;
                _gridCoverages = null;
                // The plate grid coverage cache is not cleared here, so it can keep a value from
                // an earlier center.
                _plateGridpositions = null;
                _coveredPlateGridpositions = null;
                PrimaryScanner = Scanners[primaryIdx];
            }

            /// <summary>
            /// The search starts at the primary scanner offset and minimises a cost of squared
            /// uncovered fractions over all scanners.
            /// </summary>
            public dvec2 DetermineTentativePlacement(int primaryIdx) {
                var plateSize = _designer.GetEffectivePlateSize();
                var targetFunction = ObjectiveFunction.Value(localCoeffs =>
                    {
                        var thisBottomLeft = new dvec2(localCoeffs[0] - 0.5 * plateSize.x, localCoeffs[1] - 0.5 * plateSize.y);
                        var thisTopRight = new dvec2(localCoeffs[0] + 0.5 * plateSize.x, localCoeffs[1] + 0.5 * plateSize.y);

                        var currentCost = 0.0;
                        var scannerIndex = 0;
                        foreach (var scanner in Scanners)
                        {
                            var (scannerPitch, scannerOffset) = _designer.GetGridRectangle(scanner);
                            var thatBL = scannerOffset - 0.5 * scannerPitch;
                            var thatTR = scannerOffset + 0.5 * scannerPitch;

                            // maximize overlap area
                            var thisThatIntersectionBottomLeft = new dvec2(Math.Max(thisBottomLeft.x, thatBL.x), Math.Max(thisBottomLeft.y, thatBL.y));
                            var thisThatIntersectionTopRight = new dvec2(Math.Min(thisTopRight.x, thatTR.x), Math.Min(thisTopRight.y, thatTR.y));

                            var xOverlap = Math.Max(0, thisThatIntersectionTopRight.x - thisThatIntersectionBottomLeft.x);
                            xOverlap /= (thatTR.x - thatBL.x);

                            var yOverlap = Math.Max(0, thisThatIntersectionTopRight.y - thisThatIntersectionBottomLeft.y);
                            yOverlap /= (thatTR.y - thatBL.y);

                            // boundary must cover the scanner
                            if (scannerIndex == primaryIdx && (xOverlap < 1 || yOverlap < 1))
                            {
                                // A fixed penalty of 10 whenever the primary field is not fully
                                // covered. Against this flat cost, the simplex can only move
                                // within the covering region to gain coverage of the other
                                // scanners.
                                currentCost += 10;
                            }
                            else {
                                currentCost += Math.Pow(1 - xOverlap, 2) + Math.Pow(1 - yOverlap, 2);
                            }
                            ++scannerIndex;
                        }
                        return currentCost;
                    }
                    );
                // Tolerance 1e-12 with at most 3000 iterations.
                var optimizer = new NelderMeadSimplex(1E-12, 3000);
                var scannerOffset = Vector<double>.Build.Dense(2);
                scannerOffset[0] = Scanners[primaryIdx].Offset.x;
                scannerOffset[1] = Scanners[primaryIdx].Offset.y;
                var result = optimizer.FindMinimum(targetFunction, scannerOffset);
                var solutionVector = result.MinimizingPoint;
                // The optimised center is not snapped to the grid yet; Place does that.
                return new dvec2(solutionVector.ToArray());
            }

            /// <summary>
            /// human readable
            /// </summary>
            public override string ToString()
            {
                return $"Center=({Center.x}, {Center.y}), Primary='{PrimaryScanner?.Name}', {Scanners?.Count} scanner(s), {Areas?.Count} area(s)";
            }

            dvec2 AlignToGrid(dvec2 center)
            {
                var effectivePlateSize = _designer.GetEffectivePlateSize();
                var gridPitch = _designer._commonGrid.Pitch;
                var gridOffset = _designer._commonGrid.Offset;

                // distribute the remainder of the plate size over both sides
                var distributableOverlap = 0.5 * dvec2.Modulo(effectivePlateSize, gridPitch);
                var plateOffset = center - 0.5 * effectivePlateSize + distributableOverlap;
                var fromGridToPlateOffset = dvec2.Div(plateOffset - gridOffset, gridPitch);
                // round to the nearest grid intersection and place the plate such that it is covered by it
                var fromGridToFatsPlateOffset = dvec2.Round(fromGridToPlateOffset) * gridPitch + gridOffset;
                var fatCenter = center + fromGridToFatsPlateOffset - plateOffset;

                return fatCenter;
            }
        }

        #endregion private classes

        #region private classes

        protected class Gridposition : IComparable
        {
            public int Column;

            public int Row;

            public Gridposition(int column, int row)
            {
                Column = column;
                Row = row;
            }

            public override int GetHashCode()
            {
                // Rows are shifted 2^24 apart, so the hash only stays unique while columns stay
                // within that range.
                return Column + (1 << 24) * Row;
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as Gridposition);
            }

            public bool Equals(Gridposition obj)
            {
                return obj != null && obj.Column == Column && obj.Row == Row;
            }

            public int CompareTo(object obj)
            {
                if (obj is Gridposition ob)
                {
                    var compareColumns = Column.CompareTo(ob.Column);
                    return compareColumns == 0 ? Row.CompareTo(ob.Row) : compareColumns;
                }

                // Comparing with anything other than a Gridposition throws, including null.
                throw new ArgumentException("The object provided is null");
            }

            public override string ToString()
            {
                return $"({Column}, {Row})";
            }
        }

        protected class Grid
        {
            public dvec2 Pitch { get; private set; }

            public dvec2 Offset { get; private set; }

            /// <summary>
            ///     Wraps the grid pitch and offset.
            /// </summary>
            /// <param name="pitch"></param>
            /// <param name="offset">The lower bottomleft position of the grid that is included in the workspace.</param>
            public Grid(dvec2 pitch, dvec2 offset)
            {
                Pitch = pitch;
                Offset = offset;
            }

            /// <summary>
            ///     Transforms a xy positions into a grid position.
            /// </summary>
            /// <param name="position">The xy position.</param>
            /// <returns></returns>
            public dvec2 ToGridposition(dvec2 position)
            {
                // Returns fractional grid coordinates; callers round them inward with ceiling and
                // floor.
                return new dvec2((position.x - Offset.x) / Pitch.x, (position.y - Offset.y) / Pitch.y);
            }

            /// <summary>
            ///     Transforms a grid position into a xy position.
            /// </summary>
            /// <param name="gridposition"></param>
            /// <returns></returns>
            public dvec2 FromGridposition(Gridposition gridposition)
            {
                return new dvec2(Offset.x + gridposition.Column * Pitch.x, Offset.y + gridposition.Row * Pitch.y);
            }

            public dvec2 FromGridposition(int column, int row)
            {
                return FromGridposition(new Gridposition(column, row));
            }

            /// <summary>
            ///     Computes which grid positions are within the provided rectangle.
            /// </summary>
            /// <param name="center"></param>
            /// <param name="size"></param>
            /// <returns></returns>
            public IEnumerable<ivec2> ComputeGridpositionsCovered(dvec2 center, dvec2 size)
            {
                // get handles for the corners of the rectangle
                var bottomLeft = center - 0.5 * size;
                var topright = center + 0.5 * size;

                // deduce in which gridpositions these bounds are included
                var gridBottomLeft = (ivec2)dvec2.Ceiling(ToGridposition(bottomLeft));
                // Only grid positions strictly within the rectangle are produced; an empty
                // rectangle produces none.
                var gridTopRight = (ivec2)dvec2.Floor(ToGridposition(topright));

                for (var column = gridBottomLeft.x; column <= gridTopRight.x; column += 1)
                {
                    for (var row = gridBottomLeft.y; row <= gridTopRight.y; row += 1)
                    {
                        yield return new ivec2(column, row);
                    }
                }
            }
        }

        /// <summary>
        ///     Represents the different data collections obtained from specifying the plate placement.
        /// </summary>
        protected class DesignData
        {
            private MultiFieldXYDesigner _designer;
            private Grid _grid;
            private List<PlatePlacement> _platePlacements;

            /// <summary>
            ///     Indices corresponding to scanners that are guaranteed to
            ///     count on exclusive encodings with at least one other scanner.
            ///     A fixed scanner is not necessarily active in most gridpositions, such that it could be the
            ///     case that the optimization algorithm decides that is better to take another scanner as
            ///     representative of the encoding. However, the proper behaviour is guaranteed by the
            ///     perfect alignment to itself.
            /// </summary>
            private List<int> _fixedScanners;
            private SortedSet<Gridposition> _activeGridpositions;
            private SortedList<Gridposition, List<int>> _scannersAtGridposition; // index of ordered scanners list
            private SortedList<Gridposition, List<int>> _platesAtGridposition;

            #region public properties

            /// <summary>
            /// Every access builds a new copy of the list, so index lookups through this property
            /// repeat the copy.
            /// </summary>
            private List<ScanControllerSetup> Scanners => _designer.OrderedScanners.ToList();
            public SortedSet<Gridposition> ActiveGridpositions => _activeGridpositions;
            public List<ScanControllerSetup> FixedScanners => _fixedScanners.Select(n => Scanners[n]).ToList();

            #endregion public properties

            #region public methods

            public DesignData(MultiFieldXYDesigner designer, List<PlatePlacement> platePlacements)
            {
                _designer = designer;
                _platePlacements = platePlacements;
                _grid = _designer._commonGrid;
                _fixedScanners = new List<int>();
                _activeGridpositions = new SortedSet<Gridposition>();
                _scannersAtGridposition = new SortedList<Gridposition, List<int>>();
                _platesAtGridposition = new SortedList<Gridposition, List<int>>();
                DetermineFixedScanners();
                TryGridpositionsForPlates();
                // This must follow TryGridpositionsForPlates, because it only visits positions
                // already made active there.
                TryGridpositionsForAll(); // it must be after the plates however, to take into account that not all gridpositions covered by the plates are active (needed for the sizes)
                FixPendingIssues();
            }

            /// <summary>
            ///     Gets the scanners that are marking at a gridposition.
            /// </summary>
            /// <param name="gridposition"></param>
            /// <returns></returns>
            public List<ScanControllerSetup> MarkingScanners(Gridposition gridposition)
            {
                return _scannersAtGridposition[gridposition].Select(n => Scanners[n]).ToList();
            }

            /// <summary>
            ///     Gets the plates placed at a gridposition.
            /// </summary>
            /// <param name="gridposition"></param>
            /// <returns></returns>
            public List<PlatePlacement> Plates(Gridposition gridposition)
            {
                return _platesAtGridposition[gridposition].Select(n => _platePlacements[n]).ToList();
            }

            /// <summary>
            ///     Gets the primary scanners of plates that see the gridposition.
            /// </summary>
            /// <param name="gridposition"></param>
            /// <returns></returns>
            public List<ScanControllerSetup> ObservingScanners(Gridposition gridposition)
            {
                return _platesAtGridposition[gridposition]
                    .Select(n => _platePlacements[n].PrimaryScanner).Distinct()
                    .OrderBy(n => Scanners.IndexOf(n)).ToList();
            }

            /// <summary>
            /// Get fixed scanners and plates observing the gridposition.
            /// A scanner can observe the gridposition with two different plates.
            /// </summary>
            /// <param name="gridposition"></param>
            /// <returns></returns>
            public List<(ScanControllerSetup, PlatePlacement)> GetFixedScannersAndPlatesObservingGridposition(Gridposition gridposition)
            {
                var plates = _platesAtGridposition[gridposition];
                var tupleList = plates
                    .Select(n => (_platePlacements[n].PrimaryScanner, _platePlacements[n]))
                    .ToList();
                return tupleList;
            }

            public List<ScanControllerSetup> GetFixedScannersMarkingGridposition(Gridposition gridposition)
            {
                return _platesAtGridposition[gridposition]
                    .Select(plate => Scanners.IndexOf(_platePlacements[plate].PrimaryScanner)).Distinct()
                    .Where(n => _scannersAtGridposition[gridposition].Contains(n))
                    .Select(n => Scanners[n]).ToList();
            }

            public List<(ScanControllerSetup, PlatePlacement)> GetFixedScannersAndPlatesMarkingGridposition(
                Gridposition gridposition)
            {
                return _platesAtGridposition[gridposition]
                    .Select(plate => (Scanners.IndexOf(_platePlacements[plate].PrimaryScanner), plate))
                    .Where(n => _scannersAtGridposition[gridposition].Contains(n.Item1))
                    .Select(n => (Scanners[n.Item1], _platePlacements[n.Item2])).ToList();
            }

            #endregion public methods

            #region private methods

            private void DetermineFixedScanners()
            {
                // determine the scanners of all plates
                foreach (var plate in _platePlacements)
                {
                    _fixedScanners.Add(Scanners.IndexOf(plate.PrimaryScanner));
                }

                // order and delete redundancy
                _fixedScanners = _fixedScanners.Distinct().OrderBy(n => n).ToList();
            }

            private void TryGridpositionsForPlates()
            {
                var effectivePlateSize = _designer.GetEffectivePlateSize();
                var minAreaSize = new dvec2(2 * _designer.CalibrationSettings.CrossLength);
                for (var plateIdx = 0; plateIdx < _platePlacements.Count; ++plateIdx)
                {
                    var placement = _platePlacements[plateIdx];
                    // The current plate is set on the designer so that CanBeIncludedInPlate checks
                    // against it.
                    _designer._plate = new CalibrationPlate()
                    {
                        Offset = placement.Center,
                        Size = new dvec2(_designer.CalibrationSettings.PlateSizeX,
                            _designer.CalibrationSettings.PlateSizeY)
                    };
                    var bottomLeft = _grid.ToGridposition(placement.Center - 0.5 * effectivePlateSize);
                    var topright = _grid.ToGridposition(placement.Center + 0.5 * effectivePlateSize);

                    var gridBottomLeft = (ivec2)dvec2.Ceiling(bottomLeft);
                    var gridTopRight = (ivec2)dvec2.Floor(topright);

                    // check at each gridposition if all markings generated by these gridpositions will be within workspace and plates
                    for (var column = gridBottomLeft.x; column <= gridTopRight.x; column += 1)
                    {
                        for (var row = gridBottomLeft.y; row <= gridTopRight.y; row += 1)
                        {
                            var gridposition = new Gridposition(column, row);
                            var position = _designer._commonGrid.FromGridposition(gridposition);
                            if (_designer.CanBeIncludedInWorkspace(position, minAreaSize) &&
                                _designer.CanBeIncludedInPlate(position, minAreaSize))
                            {
                                TryAddActiveGridposition(gridposition);
                                // Called after TryAddActiveGridposition so that the list exists.
                                _platesAtGridposition[gridposition].Add(plateIdx);
                            }
                        }
                    }
                }
            }

            /// <summary>
            ///     Adds the gridposition to the active ones and prepares its scanner and plate lists.
            /// </summary>
            /// <param name="gridposition"></param>
            /// <returns>Whether the gridposition was not active before.</returns>
            private bool TryAddActiveGridposition(Gridposition gridposition)
            {
                var isNewEntry = _activeGridpositions.Add(gridposition);
                if (isNewEntry)
                {
                    _scannersAtGridposition[gridposition] = new List<int>();
                    _platesAtGridposition[gridposition] = new List<int>();
                }

                return isNewEntry;
            }

            private void TryGridpositionsForAll()
            {
                // Clears the plate set during the per-plate pass.
                _designer._plate = null;
                var minAreaSize = new dvec2(2 * _designer.CalibrationSettings.CrossLength);
                // distribute scanners along the grid
                for (var idx = 0; idx < Scanners.Count; idx++)
                {
                    var scanner = Scanners[idx];
                    foreach (var gridposition in _activeGridpositions)
                    {
                        var position = _grid.FromGridposition(gridposition);
                        if (_designer.CanBeIncludedInWorkspace(position, minAreaSize) &&
                            _designer.CanBeIncludedInScanfield(position, minAreaSize, scanner))
                            _scannersAtGridposition[gridposition].Add(idx);
                    }
                }
            }

            private void FixPendingIssues()
            {
                var newGridpositions = new SortedSet<Gridposition>();
                foreach (var gridposition in ActiveGridpositions)
                {
                    // remove gridpositions that do not have any scanner able to address it
                    if (_scannersAtGridposition[gridposition].Any())
                        newGridpositions.Add(gridposition);
                }

                _activeGridpositions = newGridpositions;
            }

            #endregion private methods
        }

        /// <summary>
        ///     Provides with facilities to understand an encoding graph of scanners in the workspace.
        /// </summary>
        protected class OverlapGraph
        {
            /// <summary>
            ///     Represents an overlapping edge between two scanners that are fixed at representing any anchoring surface.
            /// </summary>
            private class Edge
            {
                public int Scanner0;

                public int Scanner1;

                public int PossibleOverlaps;

                /// <summary>
                /// Certain overlaps are also counted in AssignedOverlaps when they are added.
                /// </summary>
                public int CertainOverlaps; // only for checking the overlaps that actually have seen of each other

                public int AssignedOverlaps;
            }

            /// <summary>
            ///     List of scanners that are expected to be exclusively associated to at least one anchoring plate.
            /// </summary>
            private List<ScanControllerSetup> _fixedScanners;

            /// <summary>
            ///     List of edges between those scanners at least at one gridposition they are encoding to each other.
            /// </summary>
            private Dictionary<(int, int), Edge> _edges;

            public OverlapGraph(IEnumerable<ScanControllerSetup> fixedScanners)
            {
                if (!fixedScanners.Any())
                {
                    throw new InvalidOperationException("No scanners were provided to compute the overlaph graph.");
                }
                _fixedScanners = fixedScanners.ToList();
                _edges = new Dictionary<(int, int), Edge>();
            }

            public int AssignedOverlaps(ScanControllerSetup scanner0, ScanControllerSetup scanner1)
            {
                // Throws KeyNotFoundException when no edge exists; the lookup does not normalise
                // the index order.
                return _edges[(_fixedScanners.IndexOf(scanner0), _fixedScanners.IndexOf(scanner1))].AssignedOverlaps;
            }

            /// <summary>
            ///     Create an empty graph edge between scanner0 and scanner1. If it is not created, create the edge with empty
            ///     parameters.
            /// </summary>
            /// <param name="scanner0"></param>
            /// <param name="scanner1"></param>
            public void CreateEdge(ScanControllerSetup scanner0, ScanControllerSetup scanner1)
            {
                // check at the same time if both are really members of the list
                var indexedIdx0 = _fixedScanners.IndexOf(scanner0);
                var indexedIdx1 = _fixedScanners.IndexOf(scanner1);
                CreateEdge(indexedIdx0, indexedIdx1);
            }

            private Edge CreateEdge(int scanner0Idx, int scanner1Idx)
            {
                // Keys are always stored with the smaller index first, so each pair has one key.
                if (scanner0Idx > scanner1Idx)
                {
                    var swap = scanner1Idx;
                    scanner1Idx = scanner0Idx;
                    scanner0Idx = swap;
                }
                var edge = new Edge
                {
                    Scanner0 = scanner0Idx,
                    Scanner1 = scanner1Idx
                };
                // Replaces any existing edge, resetting its counts.
                _edges[(scanner0Idx, scanner1Idx)] = edge;
                return edge;
            }

            /// <summary>
            ///     Gets the scanners connected to the given scanner by an edge.
            /// </summary>
            /// <param name="scannerIdx">The index of the scanner.</param>
            /// <returns></returns>
            private IEnumerable<int> Star(int scannerIdx)
            {
                foreach (var edge in _edges.Values)
                    if (edge.Scanner0 == scannerIdx)
                        yield return edge.Scanner1;
                    else if (edge.Scanner1 == scannerIdx)
                        yield return edge.Scanner0;
            }

            /// <summary>
            ///     Gets the edges connecting two scanners
            /// </summary>
            /// <returns></returns>
            public List<(ScanControllerSetup, ScanControllerSetup)> ScannerOnlyEdges()
            {
                return _edges.Keys.Select(n => (_fixedScanners[n.Item1], _fixedScanners[n.Item2])).ToList();
            }

            /// <summary>
            ///     Adds a number of potential overlaps. If the edge between scanner0 and scanner1 does not yet exist,
            ///     it creates an edge with 0 certain and assigned overlaps.
            ///     Additionally, one might specify that the amount of overlaps is certain, meaning that the overlap was actually
            ///     observed.
            ///     Certain overlaps are also counted as assigned.
            /// </summary>
            /// <param name="scanner0"></param>
            /// <param name="scanner1"></param>
            /// <param name="overlaps"></param>
            /// <param name="certain"></param>
            public void AddPossibleOverlaps(ScanControllerSetup scanner0, ScanControllerSetup scanner1,
                int overlaps, bool certain)
            {
                // check at the same time if both are really members of the list
                var indexedIdx0 = _fixedScanners.IndexOf(scanner0);
                var indexedIdx1 = _fixedScanners.IndexOf(scanner1);
                // Normalises the order so that (a, b) and (b, a) update the same edge.
                if (indexedIdx0 > indexedIdx1)
                {
                    var swap = indexedIdx1;
                    indexedIdx1 = indexedIdx0;
                    indexedIdx0 = swap;
                }
                if (!_edges.TryGetValue((indexedIdx0, indexedIdx1), out var edge))
                {
                    edge = CreateEdge(indexedIdx0, indexedIdx1);
                }
                edge.PossibleOverlaps += overlaps;
                if (certain)
                {
                    edge.CertainOverlaps += overlaps;
                    edge.AssignedOverlaps += overlaps;
                }
            }

            public void AddAssignedOverlaps(ScanControllerSetup scanner0, ScanControllerSetup scanner1, int overlaps)
            {
                // check at the same time if both are really members of the list
                var indexedIdx0 = _fixedScanners.IndexOf(scanner0);
                var indexedIdx1 = _fixedScanners.IndexOf(scanner1);
                if (indexedIdx0 > indexedIdx1)
                {
                    var swap = indexedIdx1;
                    indexedIdx1 = indexedIdx0;
                    indexedIdx0 = swap;
                }
                if (!_edges.TryGetValue((indexedIdx0, indexedIdx1), out var edge))
                {
                    edge = CreateEdge(indexedIdx0, indexedIdx1);
                }
                edge.AssignedOverlaps += overlaps;
            }

            /// <summary>
            ///     Removes all edges that have a number of possible overlaps below the provided limit.
            /// </summary>
            /// <param name="minimumPossibleOverlap">The minimum number of overlaps an edge must have after this procedure.</param>
            public void Trim(int minimumPossibleOverlap, int minimumCertainOverlap = int.MinValue)
            {
                // A copy of the values is taken, so edges can be removed while iterating.
                foreach (var edge in _edges.Values.ToList())
                    if (edge.PossibleOverlaps < minimumPossibleOverlap
                        || edge.CertainOverlaps < minimumCertainOverlap) _edges.Remove((edge.Scanner0, edge.Scanner1));
            }

            /// <summary>
            ///     Computes if all nodes are connected between each other, i.e. all scanners see each other directly or indirectly
            ///     through others.
            ///     To gain connectivity, one should trim the graph again and make edges bigger.
            /// </summary>
            /// <returns></returns>
            public bool IsConnected()
            {
                // Zero or one scanner counts as connected.
                if (_fixedScanners.Count < 2) return true;
                var visited = new bool[_fixedScanners.Count];
                // Breadth-first search starting at scanner 0.
                var toVisit = new List<int> { 0 };
                while (toVisit.Any())
                {
                    var node = toVisit.First();
                    toVisit.Remove(node);
                    // A node can be queued several times; it is skipped after the first visit.
                    if (visited[node])
                    {
                        continue;
                    }
                    visited[node] = true;
                    toVisit.AddRange(Star(node));
                }
                return !visited.Contains(false);
            }
        }

        #endregion private classes
    }
}
