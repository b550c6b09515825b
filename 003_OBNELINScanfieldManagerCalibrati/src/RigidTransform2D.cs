using System;
using GlmSharp;

namespace OBNELIN.ScanfieldManager
{
    /// <summary>
    /// A rotation (radians, counter-clockwise) followed by a translation. Rotate and Translate act after the
    /// current transform, as on <see cref="Transform2D"/>. Two transforms are equal when rotation and offset are.
    /// </summary>
    public class RigidTransform2D
    {
        public static RigidTransform2D Identity => new RigidTransform2D();

        public double Rotation { get; private set; }
        public dvec2 Offset { get; set; } = dvec2.Zero;

        private dmat2 Matrix => new dmat2(Math.Cos(Rotation), Math.Sin(Rotation), -Math.Sin(Rotation), Math.Cos(Rotation));

        /// <summary>The element of the rotation matrix in the given row and column.</summary>
        public double this[int row, int column] => column == 0 ? (row == 0 ? Matrix.m00 : Matrix.m01) : (row == 0 ? Matrix.m10 : Matrix.m11);

        public void SetIdentity()
        {
            Rotation = 0;
            Offset = dvec2.Zero;
        }

        public void Rotate(double angle)
        {
            Rotation += angle;
            Offset = new dmat2(Math.Cos(angle), Math.Sin(angle), -Math.Sin(angle), Math.Cos(angle)) * Offset;
        }

        public void Translate(dvec2 offset) => Offset += offset;

        public dvec2 Transform(dvec2 position) => Matrix * position + Offset;

        public dvec2 TransformWithoutTranslation(dvec2 vector) => Matrix * vector;

        public Transform2D ToTransform2D()
        {
            var transform = new Transform2D();
            transform.Rotate(Rotation);
            transform.Translate(Offset);
            return transform;
        }

        public static bool operator ==(RigidTransform2D a, RigidTransform2D b) => a?.Equals(b) ?? b is null;
        public static bool operator !=(RigidTransform2D a, RigidTransform2D b) => !(a == b);
        public override bool Equals(object obj) => obj is RigidTransform2D other && Rotation == other.Rotation && Offset == other.Offset;
        public override int GetHashCode() => Rotation.GetHashCode() ^ Offset.GetHashCode();
    }
}
