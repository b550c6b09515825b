// Stand-in for Emgu.CV (Emgu.CV.Util), handing on to OpenCvSharp4: point vectors held as managed arrays.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Emgu.CV.Util
{
    /// <summary>
    /// Unlike Emgu's VectorOfPoint, this class is not an input or output array, so it can go only
    /// to the CvInvoke methods that take it by type.
    /// </summary>
    public class VectorOfPoint : IDisposable
    {
        internal Point[] Points;

        public VectorOfPoint() { Points = new Point[0]; }
        public VectorOfPoint(Point[] values) { Points = (Point[])values.Clone(); }

        public int Size => Points.Length;
        public Point[] ToArray() => (Point[])Points.Clone();

        internal IEnumerable<OpenCvSharp.Point> CvPoints => Points.Select(p => new OpenCvSharp.Point(p.X, p.Y));

        /// <summary>The points are managed memory; nothing is released.</summary>
        public void Dispose() { }
    }

    public class VectorOfVectorOfPoint : IDisposable
    {
        internal readonly List<VectorOfPoint> Items = new List<VectorOfPoint>();

        public VectorOfVectorOfPoint() { }
        public VectorOfVectorOfPoint(params VectorOfPoint[] values) { Items.AddRange(values.Select(v => new VectorOfPoint(v.Points))); }

        public int Size => Items.Count;
        public VectorOfPoint this[int index] => Items[index];

        public void Push(VectorOfPoint value) => Items.Add(new VectorOfPoint(value.Points));

        internal IEnumerable<IEnumerable<OpenCvSharp.Point>> CvPoints => Items.Select(v => v.CvPoints);

        public void Dispose() => Items.Clear();
    }
}
