using System;
using GlmSharp;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// dirty solution: we need something like a Tuple&lt;int, int, dvec2&gt;, but it does not bind correctly in XAML filters...
    /// </summary>
    public struct LocationValue2D
    {
        /// <summary>
        /// Struct with named properties instead of a tuple so XAML filters can bind to it.
        /// </summary>
        public int Column { get; set; }
        public int Row { get; set; }
        public dvec2 Value { get; set; }

        public override string ToString()
        {
            return string.Format($@"Column={Column}, Row={Row}, Value=({Value.x}/{Value.y})");
        }
    }

    /// <summary>
    /// Number of entries found at a grid column and row.
    /// </summary>
    public struct LocationCount
    {
        public int Column { get; set; }
        public int Row { get; set; }
        public int Count { get; set; }

        public override string ToString()
        {
            return string.Format($@"Column={Column}, Row={Row}, Count={Count}");
        }
    }
}
