// Stand-in for GlmSharp's dvec3 (GlmSharp is not served by the package registry): only the members this program calls.
using System;
using System.Runtime.Serialization;

namespace GlmSharp
{
    /// <summary>A vector of three doubles. Equality compares with double.Equals, so NaN equals NaN.</summary>
    [Serializable]
    [DataContract(Namespace = "vec")]
    public struct dvec3 : IEquatable<dvec3>
    {
        /// <summary>
        /// GlmSharp's dvec3 is a read-only list of its components, but this stub is not enumerable,
        /// so Newtonsoft reads and writes it as an object of x, y and z fields rather than as a
        /// JSON array.
        /// </summary>
        [DataMember] public double x;
        [DataMember] public double y;
        [DataMember] public double z;

        public dvec3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public dvec3(double v) { x = v; y = v; z = v; }
        public dvec3(dvec2 v, double z) { x = v.x; y = v.y; this.z = z; }

        public static dvec3 Zero => new dvec3(0.0);
        public static dvec3 UnitX => new dvec3(1.0, 0.0, 0.0);
        public static dvec3 UnitY => new dvec3(0.0, 1.0, 0.0);
        public static dvec3 UnitZ => new dvec3(0.0, 0.0, 1.0);
        public static dvec3 MaxValue => new dvec3(double.MaxValue);
        public static dvec3 MinValue => new dvec3(double.MinValue);

        public dvec2 xy { get => new dvec2(x, y); set { x = value.x; y = value.y; } }
        public double Length => Math.Sqrt(x * x + y * y + z * z);
        /// <summary>Euclidean norm (same as Length).</summary>
        public double Norm => Length;
        public dvec3 Normalized => this / Length;

        public static dvec3 Min(dvec3 a, dvec3 b) => new dvec3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static dvec3 Max(dvec3 a, dvec3 b) => new dvec3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));

        public static dvec3 operator +(dvec3 l, dvec3 r) => new dvec3(l.x + r.x, l.y + r.y, l.z + r.z);
        public static dvec3 operator -(dvec3 l, dvec3 r) => new dvec3(l.x - r.x, l.y - r.y, l.z - r.z);
        public static dvec3 operator *(dvec3 l, double r) => new dvec3(l.x * r, l.y * r, l.z * r);
        public static dvec3 operator *(double l, dvec3 r) => new dvec3(l * r.x, l * r.y, l * r.z);
        public static dvec3 operator /(dvec3 l, double r) => new dvec3(l.x / r, l.y / r, l.z / r);

        public static bool operator ==(dvec3 l, dvec3 r) => l.Equals(r);
        public static bool operator !=(dvec3 l, dvec3 r) => !l.Equals(r);
        public bool Equals(dvec3 rhs) => x.Equals(rhs.x) && y.Equals(rhs.y) && z.Equals(rhs.z);
        public override bool Equals(object obj) => obj is dvec3 v && Equals(v);
        public override int GetHashCode() { unchecked { return (((x.GetHashCode() * 397) ^ y.GetHashCode()) * 397) ^ z.GetHashCode(); } }

        /// <summary>"x, y, z" in the current culture.</summary>
        public override string ToString() => ToString(", ");
        public string ToString(string sep) => x + sep + y + sep + z;
        public string ToString(string sep, IFormatProvider provider) => x.ToString(provider) + sep + y.ToString(provider) + sep + z.ToString(provider);
    }
}
