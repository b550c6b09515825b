// Stand-in for Emgu.CV (Emgu.CV.Structure), handing on to OpenCvSharp4: colours, scalars and the small
// geometric structures this program uses.
using System;
using System.Drawing;

namespace Emgu.CV.Structure
{
    public struct MCvScalar
    {
        public double V0, V1, V2, V3;

        public MCvScalar(double v0, double v1 = 0, double v2 = 0, double v3 = 0)
        {
            V0 = v0; V1 = v1; V2 = v2; V3 = v3;
        }

        internal OpenCvSharp.Scalar ToScalar() => new OpenCvSharp.Scalar(V0, V1, V2, V3);
        internal static MCvScalar From(OpenCvSharp.Scalar s) => new MCvScalar(s.Val0, s.Val1, s.Val2, s.Val3);
    }

    /// <summary>A colour with as many values as the image has channels.</summary>
    public interface IColor
    {
        MCvScalar MCvScalar { get; set; }
        int Dimension { get; }
    }

    public struct Gray : IColor
    {
        public Gray(double intensity) { Intensity = intensity; }
        public double Intensity { get; set; }
        public MCvScalar MCvScalar { get => new MCvScalar(Intensity); set => Intensity = value.V0; }
        public int Dimension => 1;
    }

    public struct Bgr : IColor
    {
        public Bgr(Color color) { Blue = color.B; Green = color.G; Red = color.R; }
        public double Blue { get; set; }
        public double Green { get; set; }
        public double Red { get; set; }
        public MCvScalar MCvScalar { get => new MCvScalar(Blue, Green, Red); set { Blue = value.V0; Green = value.V1; Red = value.V2; } }
        public int Dimension => 3;
    }

    public struct RotatedRect
    {
        public PointF Center;
        public SizeF Size;
        public float Angle;

        internal RotatedRect(OpenCvSharp.RotatedRect r)
        {
            Center = new PointF(r.Center.X, r.Center.Y);
            Size = new SizeF(r.Size.Width, r.Size.Height);
            Angle = r.Angle;
        }

        /// <summary>The upright rectangle that encloses this box.</summary>
        public Rectangle MinAreaRect()
        {
            var r = new OpenCvSharp.RotatedRect(new OpenCvSharp.Point2f(Center.X, Center.Y), new OpenCvSharp.Size2f(Size.Width, Size.Height), Angle).BoundingRect();
            return new Rectangle(r.X, r.Y, r.Width, r.Height);
        }
    }

    public struct LineSegment2D
    {
        public Point P1;
        public Point P2;

        public LineSegment2D(Point p1, Point p2) { P1 = p1; P2 = p2; }

        /// <summary>Angle in degrees from the direction of <paramref name="otherLine"/> to this one, in (-180, 180].</summary>
        public double GetExteriorAngleDegree(LineSegment2D otherLine)
        {
            double a = Math.Atan2(P2.Y - P1.Y, P2.X - P1.X) - Math.Atan2(otherLine.P2.Y - otherLine.P1.Y, otherLine.P2.X - otherLine.P1.X);
            double degree = a * 180.0 / Math.PI;
            while (degree <= -180.0) degree += 360.0;
            while (degree > 180.0) degree -= 360.0;
            return degree;
        }
    }

    public struct Triangle2DF
    {
        public PointF V0, V1, V2;
        public Triangle2DF(PointF v0, PointF v1, PointF v2) { V0 = v0; V1 = v1; V2 = v2; }
    }

    public struct Cross2DF
    {
        public PointF Center { get; set; }
        public SizeF Size { get; set; }

        public Cross2DF(PointF center, float width, float height)
        {
            Center = center;
            Size = new SizeF(width, height);
        }
    }
}
