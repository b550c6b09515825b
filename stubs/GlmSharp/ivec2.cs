// Stand-in for GlmSharp's ivec2 (GlmSharp is not served by the package registry): only the members this program calls.
using System;
using System.Runtime.Serialization;

namespace GlmSharp
{
    /// <summary>A vector of two ints.</summary>
    [Serializable]
    [DataContract(Namespace = "vec")]
    public struct ivec2 : IEquatable<ivec2>
    {
        /// <summary>
        /// GlmSharp's ivec2 enumerates its components, but this stub does not, so Newtonsoft writes
        /// it as an x, y object, not an array.
        /// </summary>
        [DataMember] public int x;
        [DataMember] public int y;

        public ivec2(int x, int y) { this.x = x; this.y = y; }

        public static ivec2 MaxValue => new ivec2(int.MaxValue, int.MaxValue);
        public static ivec2 MinValue => new ivec2(int.MinValue, int.MinValue);

        public static ivec2 Min(ivec2 a, ivec2 b) => new ivec2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
        public static ivec2 Max(ivec2 a, ivec2 b) => new ivec2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));

        public static ivec2 operator +(ivec2 l, int r) => new ivec2(l.x + r, l.y + r);

        public static bool operator ==(ivec2 l, ivec2 r) => l.Equals(r);
        public static bool operator !=(ivec2 l, ivec2 r) => !l.Equals(r);
        public bool Equals(ivec2 rhs) => x == rhs.x && y == rhs.y;
        public override bool Equals(object obj) => obj is ivec2 v && Equals(v);
        public override int GetHashCode() { unchecked { return (x * 397) ^ y; } }

        public static implicit operator dvec2(ivec2 v) => new dvec2(v.x, v.y);

        /// <summary>"x, y".</summary>
        public override string ToString() => x + ", " + y;
    }
}
