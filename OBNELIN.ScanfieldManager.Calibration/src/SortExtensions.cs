/*
 * Orders grid points row by row along a serpentine path: rows go by ascending y, with
 * even-numbered rows in ascending x and odd-numbered rows in descending x, so
 * (0,0),(1,0),(0,1),(1,1) becomes (0,0),(1,0),(1,1),(0,1). Parity counts the rows present, not
 * their y values. The dvec2 version truncates y toward zero when grouping, so -0.9 and 0.9 share
 * row 0.
 */
using System.Collections.Generic;
using System.Linq;
using GlmSharp;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public static class SortExtensions
    {
        public static IEnumerable<ivec2> OrderBidirectionally(this IEnumerable<ivec2> sequence)
        {
            return sequence
                .GroupBy(n => n.y)
                .OrderBy(n => n.Key)
                .SelectMany((n, i) =>
                    (i & 1) == 0 ?
                        n.OrderBy(a => a.x) :
                        n.OrderByDescending(c => c.x));
        }

        public static IEnumerable<dvec2> OrderBidirectionally(this IEnumerable<dvec2> sequence)
        {
            return sequence
                .GroupBy(n => (int)n.y)
                .OrderBy(n => n.Key)
                .SelectMany((n, i) =>
                    (i & 1) == 0 ?
                        n.OrderBy(a => a.x) :
                        n.OrderByDescending(c => c.x));
        }
    }
}
