// Stand-in for GlmSharp's dvec2 (GlmSharp is not served by the package registry): only the members this program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace GlmSharp
{
    /// <summary>
    /// A vector of two doubles. Equality compares with double.Equals, so NaN equals NaN.
    /// It enumerates its components (x, y), so LINQ works on it and Newtonsoft writes it as a JSON array.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "vec")]
    public struct dvec2 : IReadOnlyList<double>, IEquatable<dvec2>
    {
        [DataMember] public double x;
        [DataMember] public double y;

        public dvec2(double x, double y) { this.x = x; this.y = y; }
        public dvec2(double v) { x = v; y = v; }
        public dvec2(dvec2 v) { x = v.x; y = v.y; }
        /// <summary>From the first two values, missing ones 0 (also lets Newtonsoft read back the JSON array it writes).</summary>
        public dvec2(IEnumerable<double> v)
        {
            var a = v.Take(2).ToArray();
            x = a.Length > 0 ? a[0] : 0.0;
            y = a.Length > 1 ? a[1] : 0.0;
        }

        public static dvec2 Zero => new dvec2(0.0, 0.0);
        public static dvec2 Ones => new dvec2(1.0, 1.0);
        public static dvec2 UnitX => new dvec2(1.0, 0.0);
        public static dvec2 UnitY => new dvec2(0.0, 1.0);
        public static dvec2 MaxValue => new dvec2(double.MaxValue);
        public static dvec2 MinValue => new dvec2(double.MinValue);
        public static dvec2 NaN => new dvec2(double.NaN);
        public static dvec2 NegativeInfinity => new dvec2(double.NegativeInfinity);
        public static dvec2 PositiveInfinity => new dvec2(double.PositiveInfinity);

        public double this[int index]
        {
            get { switch (index) { case 0: return x; case 1: return y; default: throw new ArgumentOutOfRangeException(nameof(index)); } }
        }

        public int Count => 2;
        public IEnumerator<double> GetEnumerator() { yield return x; yield return y; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public double Length => Math.Sqrt(x * x + y * y);
        public double LengthSqr => x * x + y * y;
        /// <summary>Euclidean norm (same as Length).</summary>
        public double Norm => Length;
        /// <summary>Largest absolute component.</summary>
        public double NormMax => Math.Max(Math.Abs(x), Math.Abs(y));
        public dvec2 Normalized => this / Length;
        /// <summary>Normalized, or zero for the zero vector.</summary>
        public dvec2 NormalizedSafe => this == Zero ? Zero : this / Length;
        /// <summary>Angle in radians from the x axis (atan2(y, x)).</summary>
        public double Angle => Math.Atan2(y, x);
        /// <summary>Rotated counter-clockwise by the angle in radians.</summary>
        public dvec2 Rotated(double angleInRad)
        {
            double c = Math.Cos(angleInRad), s = Math.Sin(angleInRad);
            return new dvec2(x * c - y * s, x * s + y * c);
        }

        public static double Dot(dvec2 lhs, dvec2 rhs) => lhs.x * rhs.x + lhs.y * rhs.y;
        /// <summary>z component of the 3D cross product of (l, 0) and (r, 0).</summary>
        public static double Cross(dvec2 l, dvec2 r) => l.x * r.y - l.y * r.x;
        public static dvec2 Min(dvec2 a, dvec2 b) => new dvec2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
        public static dvec2 Min(dvec2 a, double b) => new dvec2(Math.Min(a.x, b), Math.Min(a.y, b));
        public static dvec2 Max(dvec2 a, dvec2 b) => new dvec2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        public static dvec2 Max(double a, dvec2 b) => new dvec2(Math.Max(a, b.x), Math.Max(a, b.y));
        public static dvec2 Abs(dvec2 v) => new dvec2(Math.Abs(v.x), Math.Abs(v.y));
        public static dvec2 Floor(dvec2 v) => new dvec2(Math.Floor(v.x), Math.Floor(v.y));
        public static dvec2 Ceiling(dvec2 v) => new dvec2(Math.Ceiling(v.x), Math.Ceiling(v.y));
        /// <summary>Rounds each component with Math.Round (halves to even).</summary>
        public static dvec2 Round(dvec2 v) => new dvec2(Math.Round(v.x), Math.Round(v.y));
        /// <summary>Component-wise remainder (C# %, sign of the dividend).</summary>
        public static dvec2 Modulo(dvec2 lhs, dvec2 rhs) => lhs % rhs;
        public static dvec2 Modulo(dvec2 lhs, double rhs) => lhs % rhs;
        public static dvec2 Div(dvec2 lhs, dvec2 rhs) => lhs / rhs;

        public static bvec2 IsNaN(dvec2 v) => new bvec2(double.IsNaN(v.x), double.IsNaN(v.y));
        public static bvec2 IsPositiveInfinity(dvec2 v) => new bvec2(double.IsPositiveInfinity(v.x), double.IsPositiveInfinity(v.y));
        public static bvec2 GreaterThan(dvec2 l, dvec2 r) => new bvec2(l.x > r.x, l.y > r.y);
        public static bvec2 LesserThan(dvec2 l, dvec2 r) => new bvec2(l.x < r.x, l.y < r.y);
        public static bvec2 LesserThan(dvec2 l, double r) => new bvec2(l.x < r, l.y < r);
        public static bvec2 LesserThanEqual(dvec2 l, dvec2 r) => new bvec2(l.x <= r.x, l.y <= r.y);

        public static dvec2 operator -(dvec2 v) => new dvec2(-v.x, -v.y);
        public static dvec2 operator +(dvec2 l, dvec2 r) => new dvec2(l.x + r.x, l.y + r.y);
        public static dvec2 operator +(dvec2 l, double r) => new dvec2(l.x + r, l.y + r);
        public static dvec2 operator +(double l, dvec2 r) => new dvec2(l + r.x, l + r.y);
        public static dvec2 operator -(dvec2 l, dvec2 r) => new dvec2(l.x - r.x, l.y - r.y);
        public static dvec2 operator -(dvec2 l, double r) => new dvec2(l.x - r, l.y - r);
        public static dvec2 operator -(double l, dvec2 r) => new dvec2(l - r.x, l - r.y);
        public static dvec2 operator *(dvec2 l, dvec2 r) => new dvec2(l.x * r.x, l.y * r.y);
        public static dvec2 operator *(dvec2 l, double r) => new dvec2(l.x * r, l.y * r);
        public static dvec2 operator *(double l, dvec2 r) => new dvec2(l * r.x, l * r.y);
        public static dvec2 operator /(dvec2 l, dvec2 r) => new dvec2(l.x / r.x, l.y / r.y);
        public static dvec2 operator /(dvec2 l, double r) => new dvec2(l.x / r, l.y / r);
        public static dvec2 operator /(double l, dvec2 r) => new dvec2(l / r.x, l / r.y);
        public static dvec2 operator %(dvec2 l, dvec2 r) => new dvec2(l.x % r.x, l.y % r.y);
        public static dvec2 operator %(dvec2 l, double r) => new dvec2(l.x % r, l.y % r);

        public static bool operator ==(dvec2 l, dvec2 r) => l.Equals(r);
        public static bool operator !=(dvec2 l, dvec2 r) => !l.Equals(r);
        public bool Equals(dvec2 rhs) => x.Equals(rhs.x) && y.Equals(rhs.y);
        public override bool Equals(object obj) => obj is dvec2 v && Equals(v);
        public override int GetHashCode() { unchecked { return (x.GetHashCode() * 397) ^ y.GetHashCode(); } }

        /// <summary>Truncates each component toward zero.</summary>
        public static explicit operator ivec2(dvec2 v) => new ivec2((int)v.x, (int)v.y);

        /// <summary>"x, y" in the current culture.</summary>
        public override string ToString() => ToString(", ");
        public string ToString(string sep) => x + sep + y;
        public string ToString(string sep, IFormatProvider provider) => x.ToString(provider) + sep + y.ToString(provider);
    }
}
