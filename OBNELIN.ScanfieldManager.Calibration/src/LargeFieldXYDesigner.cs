/*
 * Lays out the Large Field XY pattern: a square lattice of cross positions over the grid
 * rectangle, tiled by as few plates as possible that still overlap by a minimum number of grid
 * steps. DesignGrid stores the common grid in _commonGrid, which ArrangePlates and DesignPattern
 * read, so it has to run before them. ArrangePlates chooses each plate's first lattice column and
 * row and returns the plate centers. DesignPattern turns each center into a CalibrationPlate that
 * carries the common grid and is finished by LargeFieldXYPlateDesigner. The nested Grid and
 * Gridposition classes convert between metres and integer lattice coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;
using OBNELIN.Marker.Configuration;
using OBNELIN.Shared;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class LargeFieldXYDesigner : DesignerBase
    {
        private LargeFieldXYSettings CalibrationSettings => _calibrationSettings as LargeFieldXYSettings;

        /// <summary>
        /// the common grid for all plates on the workspace
        /// </summary>
        protected class Grid
        {
            /// <summary>
            /// the constant pitch in both directions [m]
            /// </summary>
            public dvec2 Pitch { get; private set; }

            /// <summary>
            /// global offset of the grid values [m]
            /// </summary>
            public dvec2 Offset { get; private set; }

            /// <summary>
            /// Initializes the grid with specified pitch and offset
            /// </summary>
            /// <param name="pitch">the pitch [m]</param>
            /// <param name="offset">the offset [m]</param>
            public Grid(dvec2 pitch, dvec2 offset)
            {
                Pitch = pitch;
                Offset = offset;
            }

            /// <summary>
            /// Converts a position [m] into its gridposition
            /// </summary>
            /// <param name="position">the position [m]</param>
            /// <returns>the gridposition (may be non-integer values)</returns>
            public dvec2 ToGridposition(dvec2 position)
            {
                // This is the unrounded inverse of FromGridposition. With offset 0.001 and pitch
                // 0.006, x = 0.016 maps to 2.5.
                return new dvec2((position.x - this.Offset.x) / Pitch.x, (position.y - this.Offset.y) / Pitch.y);
            }

            /// <summary>
            /// Converts a gridposition into its corresponding position [m]
            /// </summary>
            /// <param name="gridposition">the gridposition</param>
            /// <returns>the actual position [m]</returns>
            public dvec2 FromGridposition(Gridposition gridposition)
            {
                return new dvec2(Offset.x + gridposition.Column * Pitch.x, Offset.y + gridposition.Row * Pitch.y);
            }

            public dvec2 FromGridposition(int column, int row)
            {
                return FromGridposition(new Gridposition(column, row));
            }

            /// <summary>
            /// Returns the inclusive range of lattice points inside the rectangle, which is given
            /// by its center and size. The lower corner is rounded up and the upper corner down.
            /// With offset 0, pitch 0.01, center 0 and size 0.05, the corners map to -2.5 and 2.5,
            /// giving columns -2 to 2. If no lattice point falls inside along an axis, the upper
            /// index ends up below the lower one.
            /// </summary>
            public (Gridposition lowerleft, Gridposition upperright) ComputeSubgridContainedInRectangle(dvec2 center, dvec2 size)
            {
                // compute the lower left coordinate
                var lowerleftAbs = center - 0.5 * size;
                var lowerleftGrid = ToGridposition(lowerleftAbs);
                var lowerleft = new Gridposition((int)Math.Ceiling(lowerleftGrid.x), (int)Math.Ceiling(lowerleftGrid.y));

                // compute the upper right coordinate
                var upperrightAbs = center + 0.5 * size;
                var upperrightGrid = ToGridposition(upperrightAbs);
                var upperright = new Gridposition((int)Math.Floor(upperrightGrid.x), (int)Math.Floor(upperrightGrid.y));

                return (lowerleft, upperright);
            }
        }

        /// <summary>
        /// representation of a gridposition (column-row coordinate)
        /// </summary>
        protected class Gridposition : IComparable
        {
            // Column coordinate
            public int Column;
            // Row coordinate
            public int Row;

            public Gridposition(int column, int row)
            {
                this.Column = column;
                this.Row = row;
            }

            /// <summary>
            /// Equal positions always give equal hashes. Different positions can collide, for
            /// example column 1 &lt;&lt; 24 with row 0 and column 0 with row 1, and Equals tells
            /// them apart. Column and Row are public fields, so changing them while the object is a
            /// dictionary or set key breaks lookups.
            /// </summary>
            public override int GetHashCode()
            {
                return Column + (1 << 24) * Row;
            }
            public override bool Equals(object obj)
            {
                return Equals(obj as Gridposition);
            }
            public bool Equals(Gridposition obj)
            {
                if (obj == null) return false;
                return (obj.Column == this.Column && obj.Row == this.Row);
            }

            /// <summary>
            /// Orders by column, then by row, so (1, 5) comes before (2, 0). Any argument that is
            /// not a Gridposition throws ArgumentException.
            /// </summary>
            public int CompareTo(object obj)
            {
                var other = obj as Gridposition;
                if (other != null)
                {
                    var colcmp = Column.CompareTo(other.Column);
                    return (colcmp == 0) ? Row.CompareTo(other.Row) : colcmp;
                }
                else throw new ArgumentException("The object provided is null");
            }

            public override string ToString()
            {
                return $"({Column}, {Row})";
            }
        }

        /// <summary>
        /// Set by DesignGrid and null until then.
        /// </summary>
        protected Grid _commonGrid;

        /// <summary>
        /// Filled by DesignPattern and read by LargeFieldXYCalibration.PreparePattern after
        /// Design().
        /// </summary>
        public List<CalibrationPlate> CalibrationPlates { get; private set; } = new List<CalibrationPlate>();

        public LargeFieldXYDesigner(WorkspaceSetup workspaceSetup, LargeFieldXYSettings calibrationSettings, MarkSettings markSettings) : base(workspaceSetup, calibrationSettings, markSettings)
        {
        }
        protected override void DesignGrid()
        {
            var bb = GetGridRectangle();
            // Both axes use the same pitch, which is 1.5 cross lengths but never below MinPitch.
            // CrossLength 0.004 and MinPitch 0.005 give max(0.006, 0.005) = 0.006.
            var designPitch = new dvec2(Math.Max(1.5 * CalibrationSettings.CrossLength, CalibrationSettings.MinPitch));
            // Reducing the rectangle position modulo the pitch keeps a lattice point exactly on
            // that position, which ArrangePlates treats as the rectangle center. Position 0.013
            // with pitch 0.006 gives offset 0.001, and 0.001 + 2 × 0.006 = 0.013.
            var offset = dvec2.Modulo(bb.Position, designPitch); // we choose a square lattice scheme (is ready for full anamorphic case)
            _commonGrid = new Grid(designPitch, offset);
        }

        protected override void DesignQrCode()
        {

        }

        protected override void DesignFiducials()
        {

        }

        /// <summary>
        /// Provides the effective size of a plate, that is the size in which the positions are located 
        /// </summary>
        /// <returns></returns>
        protected dvec2 GetEffectivePlateSize()
        {
            // The plate size minus PlateMargin on each side. ArrangePlates counts the lattice
            // points per plate within this size.
            return new dvec2(CalibrationSettings.PlateSizeX, CalibrationSettings.PlateSizeY) - 2 * PlateMargin;
        }

        private dvec2[] ArrangePlates()
        {
            // compute the maximum contained area
            int minOverlap = CalibrationSettings.MinPlateOverlap;
            // Checked before any layout is done: neighbouring plates must share at least 2 lattice
            // steps.
            if (minOverlap < 2) throw new InvalidOperationException("The minimum overlap needs to be at least 2. Increase the minimum plate overlap.");

            // fill with plates, row first
            var rectangle = GetGridRectangle();
            var (scangridLB, scangridRT) = _commonGrid.ComputeSubgridContainedInRectangle(rectangle.Position, rectangle.Size);

            // gather plate attributes
            int scangridColumns = scangridRT.Column - scangridLB.Column + 1;
            int scangridRows = scangridRT.Row - scangridLB.Row + 1;
            var effectivePlateSize = GetEffectivePlateSize();
            // The lattice points that fit across one plate are floor(size / pitch) + 1, so a plate
            // 19 pitches wide holds 20 points. A plate must span at least three times the overlap,
            // otherwise the layout is refused.
            int columnsInPlate = (int)Math.Floor(effectivePlateSize.x / _commonGrid.Pitch.x) + 1;
            if (columnsInPlate < 3 * minOverlap) throw new InvalidOperationException("The number of columns per plate is too small. Reduce the pitch of the plate or decrease the minimum plate overlap.");
            int rowsInPlate = (int)Math.Floor(effectivePlateSize.y / _commonGrid.Pitch.y) + 1;
            if (rowsInPlate < 3 * minOverlap) throw new InvalidOperationException("The number of rows per plate is too small. Reduce the pitch of the plate or decrease the minimum plate overlap.");

            // adjust the plates, keeping the number of overlapping pitches
            int numberOfColumns = (int)Math.Ceiling((float)(scangridColumns - minOverlap) / (columnsInPlate - minOverlap));
            int numberOfRows = (int)Math.Ceiling((float)(scangridRows - minOverlap) / (rowsInPlate - minOverlap));

            // define starting columns and rows
            List<int> feature0Columns;
            // A single plate starts at the left scan grid column and can extend past the scan grid
            // on the right.
            if (numberOfColumns == 1) feature0Columns = new List<int> { scangridLB.Column };
            else
            {
                // Interior start columns are spread evenly and rounded. The last start is set so
                // that its plate ends exactly on the scan grid's right column. In the example, the
                // increment is (50 - 20) / 2 = 15, giving starts 0, 15 and 30 relative to the left
                // column. The plates then cover 0-19, 15-34 and 30-49, overlapping by 5.
                double columnIncrease = (double)(scangridColumns - columnsInPlate) / (numberOfColumns - 1);
                feature0Columns = Enumerable.Range(0, numberOfColumns - 1).Select(plateColumn => (int)Math.Round(scangridLB.Column + columnIncrease * plateColumn)).ToList();
                feature0Columns.Add(scangridRT.Column - columnsInPlate + 1);
            }
            List<int> feature0Rows;
            if (numberOfRows == 1) feature0Rows = new List<int> { scangridLB.Row };
            else
            {
                // Rows follow the same scheme as columns.
                double rowIncrease = (double)(scangridRows - rowsInPlate) / (numberOfRows - 1);
                feature0Rows = Enumerable.Range(0, numberOfRows - 1).Select(plateRow => (int)Math.Round(scangridLB.Row + rowIncrease * plateRow)).ToList();
                feature0Rows.Add(scangridRT.Row - rowsInPlate + 1);
            }

            // gather the centers of the plates
            dvec2 GetCenter(int feature0Column, int feature0Row)
            {
                // A plate's center is the midpoint of its first and last lattice point, so its
                // points sit symmetrically around the center.
                var feature0 = _commonGrid.FromGridposition(feature0Column, feature0Row); // position from the least possible grid column / row
                var featureLast = _commonGrid.FromGridposition(feature0Column + columnsInPlate - 1, feature0Row + rowsInPlate - 1);
                return 0.5 * (feature0 + featureLast);
            }

            // combine to all needed
            List<dvec2> plateCenters = new List<dvec2>();
            // Plates are listed column by column: all start rows for the first start column, then
            // all start rows for the next.
            foreach (var feature0Column in feature0Columns)
            {
                foreach (var feature0Row in feature0Rows)
                {
                    plateCenters.Add(GetCenter(feature0Column, feature0Row));
                }
            }
            return plateCenters.ToArray();
        }

        protected override void DesignPattern()
        {
            // Cleared first so that a repeated Design does not add a second set of plates.
            CalibrationPlates.Clear();
            var plateCenters = ArrangePlates();

            // One plate designer is reused for all plates.
            var designer = new LargeFieldXYPlateDesigner(_workspaceSetup, CalibrationSettings, _markSettings);
            foreach (var plateCenter in plateCenters)
            {
                var cp = new CalibrationPlate();
                LargeFieldXYPlateDesigner.SetCenterPosition(cp, plateCenter);
                LargeFieldXYPlateDesigner.SetEffectivePlateSize(cp, GetEffectivePlateSize());
                // Center, size and common grid are stored on the plate before designer.Design(cp).
                // Every plate gets the same offset and pitch, which
                // LargeFieldXYCalibration.Analyze reads back to decide whether the plates share
                // one grid.
                LargeFieldXYPlateDesigner.SetCommonGridOffset(cp, _commonGrid.Offset);
                LargeFieldXYPlateDesigner.SetCommonGridPitch(cp, _commonGrid.Pitch);

                designer.Design(cp);
                CalibrationPlates.Add(cp);
            }
        }
    }
}
