using System;
using System.Drawing;

namespace OBNELIN.ScanfieldManager
{
    /// <summary>
    /// Pixel corrections of an image device, as fitted by DeviceCalibrator: one (x, y) correction
    /// per grid column (CorrectionTableX, sampled every GridSpacingX pixels along x) and one per
    /// grid row (CorrectionTableY, every GridSpacingY pixels along y), in pixels. Stored as JSON.
    /// </summary>
    public class DeviceCalibration
    {
        public int Columns { get; set; }
        public int Rows { get; set; }
        public float GridSpacingX { get; set; }
        public float GridSpacingY { get; set; }
        public PointF[] CorrectionTableX { get; set; } = new PointF[0];
        public PointF[] CorrectionTableY { get; set; } = new PointF[0];

        /// <summary>No correction.</summary>
        public DeviceCalibration()
        {
        }

        public DeviceCalibration(int columns, int rows, float gridSpacingX, float gridSpacingY)
        {
            Columns = columns;
            Rows = rows;
            GridSpacingX = gridSpacingX;
            GridSpacingY = gridSpacingY;
            CorrectionTableX = new PointF[columns];
            CorrectionTableY = new PointF[rows];
        }

        /// <summary>
        /// Adds the column correction interpolated at x and the row correction interpolated at y,
        /// the model DeviceCalibrator fits. Outside the tables the end cells are extrapolated.
        /// </summary>
        public PointF Correct(PointF pixel)
        {
            PointF dx = Interpolate(CorrectionTableX, Columns, pixel.X / GridSpacingX);
            PointF dy = Interpolate(CorrectionTableY, Rows, pixel.Y / GridSpacingY);
            return new PointF(pixel.X + dx.X + dy.X, pixel.Y + dx.Y + dy.Y);
        }

        private static PointF Interpolate(PointF[] table, int count, double position)
        {
            if (count < 2)
            {
                return count == 1 ? table[0] : PointF.Empty;
            }

            int index = Math.Min(Math.Max((int)Math.Floor(position), 0), count - 2);
            float t = (float)(position - index);
            return new PointF((1 - t) * table[index].X + t * table[index + 1].X,
                              (1 - t) * table[index].Y + t * table[index + 1].Y);
        }
    }
}
