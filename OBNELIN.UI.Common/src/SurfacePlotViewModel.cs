using GlmSharp;
using System.Windows;

namespace OBNELIN.UI.Common
{
    /// <summary>
    /// Values over a [column, row] grid for a <see cref="SurfacePlot"/>; a null cell is a gap in the surface. Cell
    /// (column, row) lies at Origin + (column, row) * Pitch, and its value is shown multiplied by DataScale.
    /// </summary>
    public class SurfacePlotViewModel
    {
        public double?[,] Data { get; set; }

        public dvec2 Origin { get; set; }

        public dvec2 Pitch { get; set; }

        public double DataScale { get; set; } = 1.0;

        public string XAxisTitle { get; set; }

        public string YAxisTitle { get; set; }

        public string ValueAxisTitle { get; set; }

        /// <summary>The values as shown.</summary>
        public double?[,] ScaledData
        {
            get
            {
                var scaled = new double?[Data.GetLength(0), Data.GetLength(1)];
                for (int column = 0; column < Data.GetLength(0); column++)
                    for (int row = 0; row < Data.GetLength(1); row++)
                        scaled[column, row] = DataScale * Data[column, row];
                return scaled;
            }
        }

        /// <summary>The area the grid covers, from its first to its last cell.</summary>
        public Rect Area => new Rect(new Point(Origin.x, Origin.y),
            new Point(Origin.x + (Data.GetLength(0) - 1) * Pitch.x, Origin.y + (Data.GetLength(1) - 1) * Pitch.y));
    }
}
