// Stand-in for GlmSharp's dmat2 (GlmSharp is not served by the package registry): only the members this program calls.
using System;
using System.Runtime.Serialization;

namespace GlmSharp
{
    /// <summary>
    /// A 2x2 matrix of doubles, column-major: field mCR is column C, row R, and the constructor takes the values
    /// column by column (m00, m01, m10, m11). Matrix * vector is the usual linear map. The default value is all zeros.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "mat")]
    public struct dmat2
    {
        [DataMember] public double m00;
        [DataMember] public double m01;
        [DataMember] public double m10;
        [DataMember] public double m11;

        public dmat2(double m00, double m01, double m10, double m11)
        {
            this.m00 = m00; this.m01 = m01;
            this.m10 = m10; this.m11 = m11;
        }

        /// <summary>The upper-left 2x2 part of a 4x4 matrix.</summary>
        public dmat2(dmat4 m) : this(m.m00, m.m01, m.m10, m.m11) { }

        public static dmat2 Identity => new dmat2(1.0, 0.0, 0.0, 1.0);

        public dvec2 Column0 => new dvec2(m00, m01);
        public dvec2 Column1 => new dvec2(m10, m11);

        public double Determinant => m00 * m11 - m10 * m01;
        /// <summary>The inverse matrix (infinite or NaN entries when the matrix is singular).</summary>
        public dmat2 Inverse => new dmat2(m11, -m01, -m10, m00) / Determinant;

        public static dmat2 operator *(dmat2 l, dmat2 r) => new dmat2(
            l.m00 * r.m00 + l.m10 * r.m01, l.m01 * r.m00 + l.m11 * r.m01,
            l.m00 * r.m10 + l.m10 * r.m11, l.m01 * r.m10 + l.m11 * r.m11);
        public static dvec2 operator *(dmat2 m, dvec2 v) => new dvec2(m.m00 * v.x + m.m10 * v.y, m.m01 * v.x + m.m11 * v.y);
        public static dmat2 operator *(dmat2 m, double s) => new dmat2(m.m00 * s, m.m01 * s, m.m10 * s, m.m11 * s);
        public static dmat2 operator /(dmat2 m, double s) => new dmat2(m.m00 / s, m.m01 / s, m.m10 / s, m.m11 / s);

        /// <summary>Row by row: "m00, m10; m01, m11".</summary>
        public override string ToString() => m00 + ", " + m10 + "; " + m01 + ", " + m11;
    }
}
