using GlmSharp;

namespace OBNELIN.ScanfieldManager
{
    /// <summary>
    /// A 2D affine transform p -> Matrix * p + Offset. Rotate and Translate act after what the
    /// transform already does. The indexers are [row, column] of the matrix and [axis] of the
    /// offset.
    /// </summary>
    public class Transform2D
    {
        public dmat2 Matrix { get; set; } = dmat2.Identity;
        public dvec2 Offset { get; set; } = dvec2.Zero;

        public double Determinant => Matrix.Determinant;

        public double this[int axis]
        {
            get => axis == 0 ? Offset.x : Offset.y;
            set => Offset = axis == 0 ? new dvec2(value, Offset.y) : new dvec2(Offset.x, value);
        }

        public double this[int row, int column]
        {
            get => column == 0 ? (row == 0 ? Matrix.m00 : Matrix.m01) : (row == 0 ? Matrix.m10 : Matrix.m11);
            set
            {
                dmat2 m = Matrix;
                if (column == 0) { if (row == 0) m.m00 = value; else m.m01 = value; }
                else { if (row == 0) m.m10 = value; else m.m11 = value; }
                Matrix = m;
            }
        }

        public void SetIdentity()
        {
            Matrix = dmat2.Identity;
            Offset = dvec2.Zero;
        }

        public void CopyFrom(Transform2D other)
        {
            Matrix = other.Matrix;
            Offset = other.Offset;
        }

        /// <summary>Rotates counter-clockwise by angle (radians) after the current transform.</summary>
        public void Rotate(double angle)
        {
            double c = System.Math.Cos(angle), s = System.Math.Sin(angle);
            dmat2 rotation = new dmat2(c, s, -s, c);
            Matrix = rotation * Matrix;
            Offset = rotation * Offset;
        }

        public void Translate(dvec2 offset)
        {
            Offset += offset;
        }

        public dvec2 Transform(dvec2 position) => Matrix * position + Offset;

        public dvec2 TransformWithoutTranslation(dvec2 vector) => Matrix * vector;

        public Transform2D Inverse()
        {
            dmat2 inverse = Matrix.Inverse;
            return new Transform2D { Matrix = inverse, Offset = -(inverse * Offset) };
        }
    }
}
