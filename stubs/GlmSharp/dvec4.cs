// Stand-in for GlmSharp's dvec4 (GlmSharp is not served by the package registry): only the members this program calls.
using System;
using System.Runtime.Serialization;

namespace GlmSharp
{
    /// <summary>A vector of four doubles (homogeneous coordinates).</summary>
    [Serializable]
    [DataContract(Namespace = "vec")]
    public struct dvec4
    {
        [DataMember] public double x;
        [DataMember] public double y;
        [DataMember] public double z;
        [DataMember] public double w;

        public dvec4(double x, double y, double z, double w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public dvec4(dvec3 v, double w) { x = v.x; y = v.y; z = v.z; this.w = w; }

        public dvec2 xy => new dvec2(x, y);
        public dvec3 xyz => new dvec3(x, y, z);

        public static dvec4 operator *(dvec4 l, double r) => new dvec4(l.x * r, l.y * r, l.z * r, l.w * r);

        /// <summary>"x, y, z, w" in the current culture.</summary>
        public override string ToString() => x + ", " + y + ", " + z + ", " + w;
    }
}
