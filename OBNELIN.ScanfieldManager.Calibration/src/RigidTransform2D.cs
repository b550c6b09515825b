using System;

namespace OBNELIN.ScanfieldManager
{
    /// <summary>
    /// A <see cref="Transform2D"/> that only rotates (radians, counter-clockwise) and translates. Two transforms are
    /// equal when rotation and offset are.
    /// </summary>
    public class RigidTransform2D : Transform2D
    {
        public static RigidTransform2D Identity => new RigidTransform2D();

        public double Rotation => Math.Atan2(Matrix.m01, Matrix.m00);

        public Transform2D ToTransform2D() => new Transform2D { Matrix = Matrix, Offset = Offset };

        public static bool operator ==(RigidTransform2D a, RigidTransform2D b) => a?.Equals(b) ?? b is null;
        public static bool operator !=(RigidTransform2D a, RigidTransform2D b) => !(a == b);
        public override bool Equals(object obj) => obj is RigidTransform2D other && Rotation == other.Rotation && Offset == other.Offset;
        public override int GetHashCode() => Rotation.GetHashCode() ^ Offset.GetHashCode();
    }
}
