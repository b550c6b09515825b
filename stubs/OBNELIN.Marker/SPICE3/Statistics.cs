// Stand-in for the marking host's SPICE3 utilities (OBNELIN.SPICE3.Utils): running statistics of a series of values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace OBNELIN.SPICE3.Utils
{
    /// <summary>Count, average, (population) standard deviation and maximum of the values added; NaN while empty.</summary>
    public class Statistics
    {
        private readonly List<double> _values = new List<double>();

        public int Count => _values.Count;
        public double Average => Count == 0 ? double.NaN : _values.Average();
        public double Deviation
        {
            get
            {
                var average = Average;
                return Count == 0 ? double.NaN : Math.Sqrt(_values.Sum(n => (n - average) * (n - average)) / Count);
            }
        }
        public double Maximum => Count == 0 ? double.NaN : _values.Max();

        public void Add(double value) => _values.Add(value);

        public void AddRange(IEnumerable<double> values) => _values.AddRange(values);

        public void Clear() => _values.Clear();

        public override string ToString() => string.Format(CultureInfo.InvariantCulture,
            "Count={0}, Average={1}, Deviation={2}, Maximum={3}", Count, Average, Deviation, Maximum);
    }
}
