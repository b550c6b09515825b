// Stand-in for GlmSharp's bvec2 (GlmSharp is not served by the package registry): only the members this program calls.
using System;
using System.Runtime.Serialization;

namespace GlmSharp
{
    /// <summary>A vector of two bools, as returned by the component-wise comparisons.</summary>
    [Serializable]
    [DataContract(Namespace = "vec")]
    public struct bvec2
    {
        [DataMember] public bool x;
        [DataMember] public bool y;

        public bvec2(bool x, bool y) { this.x = x; this.y = y; }

        /// <summary>True when both components are true.</summary>
        public bool All => x && y;
        /// <summary>True when at least one component is true.</summary>
        public bool Any => x || y;

        public override string ToString() => x + ", " + y;
    }
}
