// Stand-in for GlmSharp's dmat4 (GlmSharp is not served by the package registry): only the members this program calls.
using System;
using System.Runtime.Serialization;

namespace GlmSharp
{
    /// <summary>
    /// A 4x4 matrix of doubles, column-major: field mCR is column C, row R, the constructor takes the values column by
    /// column, and the translation sits in column 3 (m30, m31, m32). Matrix * vector is the usual linear map.
    /// Equality compares with double.Equals.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "mat")]
    public struct dmat4 : IEquatable<dmat4>
    {
        [DataMember] public double m00, m01, m02, m03;
        [DataMember] public double m10, m11, m12, m13;
        [DataMember] public double m20, m21, m22, m23;
        [DataMember] public double m30, m31, m32, m33;

        public dmat4(double m00, double m01, double m02, double m03,
                     double m10, double m11, double m12, double m13,
                     double m20, double m21, double m22, double m23,
                     double m30, double m31, double m32, double m33)
        {
            this.m00 = m00; this.m01 = m01; this.m02 = m02; this.m03 = m03;
            this.m10 = m10; this.m11 = m11; this.m12 = m12; this.m13 = m13;
            this.m20 = m20; this.m21 = m21; this.m22 = m22; this.m23 = m23;
            this.m30 = m30; this.m31 = m31; this.m32 = m32; this.m33 = m33;
        }

        private dmat4(double[] v)
            : this(v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8], v[9], v[10], v[11], v[12], v[13], v[14], v[15]) { }

        /// <summary>The 16 values in column-major order.</summary>
        private double[] Values => new[] { m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33 };

        public static dmat4 Identity => new dmat4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

        public dvec4 Column3 => new dvec4(m30, m31, m32, m33);

        public dmat4 Transposed => new dmat4(m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33);

        /// <summary>Scaling by the components of <paramref name="v"/>.</summary>
        public static dmat4 Scale(dvec3 v) => new dmat4(v.x, 0, 0, 0, 0, v.y, 0, 0, 0, 0, v.z, 0, 0, 0, 0, 1);

        /// <summary>Translation by (x, y, z).</summary>
        public static dmat4 Translate(double x, double y, double z) => new dmat4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1);

        /// <summary>Counter-clockwise (right-handed) rotation by <paramref name="angle"/> radians about the axis <paramref name="v"/>, which is normalized here.</summary>
        public static dmat4 Rotate(double angle, dvec3 v)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            var a = v.Normalized;
            var t = (1 - c) * a;
            return new dmat4(
                c + t.x * a.x, t.x * a.y + s * a.z, t.x * a.z - s * a.y, 0,
                t.y * a.x - s * a.z, c + t.y * a.y, t.y * a.z + s * a.x, 0,
                t.z * a.x + s * a.y, t.z * a.y - s * a.x, c + t.z * a.z, 0,
                0, 0, 0, 1);
        }

        /// <summary>Counter-clockwise rotation by <paramref name="angle"/> radians about the z axis.</summary>
        public static dmat4 RotateZ(double angle) => Rotate(angle, dvec3.UnitZ);

        public static dmat4 operator *(dmat4 l, dmat4 r)
        {
            double[] a = l.Values, b = r.Values, m = new double[16];
            for (int col = 0; col < 4; col++)
                for (int row = 0; row < 4; row++)
                    for (int k = 0; k < 4; k++)
                        m[col * 4 + row] += a[k * 4 + row] * b[col * 4 + k];
            return new dmat4(m);
        }

        public static dvec4 operator *(dmat4 m, dvec4 v) => new dvec4(
            m.m00 * v.x + m.m10 * v.y + m.m20 * v.z + m.m30 * v.w,
            m.m01 * v.x + m.m11 * v.y + m.m21 * v.z + m.m31 * v.w,
            m.m02 * v.x + m.m12 * v.y + m.m22 * v.z + m.m32 * v.w,
            m.m03 * v.x + m.m13 * v.y + m.m23 * v.z + m.m33 * v.w);

        public static bool operator ==(dmat4 l, dmat4 r) => l.Equals(r);
        public static bool operator !=(dmat4 l, dmat4 r) => !l.Equals(r);
        public bool Equals(dmat4 rhs)
        {
            double[] a = Values, b = rhs.Values;
            for (int i = 0; i < 16; i++)
                if (!a[i].Equals(b[i])) return false;
            return true;
        }
        public override bool Equals(object obj) => obj is dmat4 m && Equals(m);
        public override int GetHashCode()
        {
            unchecked
            {
                int h = 0;
                foreach (var v in Values) h = (h * 397) ^ v.GetHashCode();
                return h;
            }
        }

        /// <summary>Row by row: "m00, m10, m20, m30; m01, ...".</summary>
        public override string ToString()
        {
            var v = Values;
            var rows = new string[4];
            for (int r = 0; r < 4; r++) rows[r] = v[r] + ", " + v[4 + r] + ", " + v[8 + r] + ", " + v[12 + r];
            return string.Join("; ", rows);
        }
    }
}
