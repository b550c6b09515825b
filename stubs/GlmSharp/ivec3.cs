// Stand-in for GlmSharp's ivec3 (GlmSharp is not served by the package registry): only the members this program calls.
using System;
using System.Runtime.Serialization;

namespace GlmSharp
{
    /// <summary>A vector of three ints.</summary>
    [Serializable]
    [DataContract(Namespace = "vec")]
    public struct ivec3 : IEquatable<ivec3>
    {
        [DataMember] public int x;
        [DataMember] public int y;
        [DataMember] public int z;

        public ivec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

        public bool Equals(ivec3 rhs) => x == rhs.x && y == rhs.y && z == rhs.z;
        public override bool Equals(object obj) => obj is ivec3 v && Equals(v);
        public override int GetHashCode() { unchecked { return (((x * 397) ^ y) * 397) ^ z; } }

        /// <summary>"x, y, z".</summary>
        public override string ToString() => x + ", " + y + ", " + z;
    }
}
