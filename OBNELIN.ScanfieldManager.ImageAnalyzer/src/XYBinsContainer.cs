using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;

namespace OBNELIN.ScanfieldManager
{
    /// <summary>
    /// Sorts elements into a grid of bins of binSize, laid from offset; a position belongs to the
    /// bin whose centre offset + index * binSize is nearest. An axis with a bin size of 0 has one bin.
    /// </summary>
    public class XYBinsContainer<T>
    {
        private readonly dvec2 _offset;
        private readonly dvec2 _binSize;
        private readonly Dictionary<(long, long), List<T>> _bins = new Dictionary<(long, long), List<T>>();

        public XYBinsContainer(dvec2 offset, dvec2 binSize)
        {
            _offset = offset;
            _binSize = binSize;
        }

        private static long ToIndex(double position, double offset, double binSize)
            => binSize > 0 ? (long)Math.Round((position - offset) / binSize) : 0;

        private (long, long) ToKey(dvec2 position)
            => (ToIndex(position.x, _offset.x, _binSize.x), ToIndex(position.y, _offset.y, _binSize.y));

        private dvec2 ToPosition((long x, long y) key)
            => _offset + new dvec2(key.x, key.y) * _binSize;

        public void Add(dvec2 position, T element)
        {
            var key = ToKey(position);
            if (!_bins.TryGetValue(key, out List<T> bin))
            {
                _bins[key] = bin = new List<T>();
            }
            bin.Add(element);
        }

        /// <summary>Every non-empty bin as (bin centre, elements).</summary>
        public IEnumerable<(dvec2, IEnumerable<T>)> GetBins()
            => _bins.Select(n => (ToPosition(n.Key), (IEnumerable<T>)n.Value)).ToList();

        /// <summary>The bin of position and its eight neighbours, where not empty.</summary>
        public IEnumerable<(dvec2, IEnumerable<T>)> GetNeighborBins(dvec2 position)
        {
            var (x, y) = ToKey(position);
            for (long dy = -1; dy <= 1; dy++)
            {
                for (long dx = -1; dx <= 1; dx++)
                {
                    if (_bins.TryGetValue((x + dx, y + dy), out List<T> bin))
                    {
                        yield return (ToPosition((x + dx, y + dy)), bin);
                    }
                }
            }
        }

        /// <summary>Keeps the elements that match; bins left empty are removed.</summary>
        public void FilterElements(Func<T, bool> predicate)
        {
            foreach (var key in _bins.Keys.ToList())
            {
                _bins[key].RemoveAll(n => !predicate(n));
                if (_bins[key].Count == 0)
                {
                    _bins.Remove(key);
                }
            }
        }

        /// <summary>Keeps the bins that match (bin centre, elements).</summary>
        public void FilterBins(Func<dvec2, IEnumerable<T>, bool> predicate)
        {
            foreach (var key in _bins.Keys.ToList())
            {
                if (!predicate(ToPosition(key), _bins[key]))
                {
                    _bins.Remove(key);
                }
            }
        }
    }
}
