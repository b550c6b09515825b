// Stand-in for Emgu.CV's CvInvoke: each function hands on to the OpenCvSharp4 function of the same name.
using System;
using System.Drawing;
using System.Linq;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Cv2 = OpenCvSharp.Cv2;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        /// <summary>
        /// Only a CvArray passes this cast, and any other IInputArray throws InvalidCastException,
        /// while Emgu takes every IInputArray, such as a ScalarArray.
        /// </summary>
        internal static OpenCvSharp.Mat In(IInputArray array) => ((CvArray)array).CvMat;
        internal static OpenCvSharp.Mat InOrNull(IInputArray array) => array == null ? null : In(array);
        internal static OpenCvSharp.Mat Out(IOutputArray array) => ((CvArray)array).CvMat;

        private static OpenCvSharp.Size Cv(Size s) => new OpenCvSharp.Size(s.Width, s.Height);
        private static OpenCvSharp.Point Cv(Point p) => new OpenCvSharp.Point(p.X, p.Y);
        private static Rectangle ToRectangle(OpenCvSharp.Rect r) => new Rectangle(r.X, r.Y, r.Width, r.Height);

        /// <summary>The border value that means "use the image itself" in morphology (all DBL_MAX).</summary>
        public static MCvScalar MorphologyDefaultBorderValue => new MCvScalar(double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue);

        public static void CvtColor(IInputArray src, IOutputArray dst, ColorConversion code, int dstCn = 0)
            => Cv2.CvtColor(In(src), Out(dst), (OpenCvSharp.ColorConversionCodes)code, dstCn);

        public static void GaussianBlur(IInputArray src, IOutputArray dst, Size ksize, double sigmaX, double sigmaY = 0, BorderType borderType = BorderType.Reflect101)
            => Cv2.GaussianBlur(In(src), Out(dst), Cv(ksize), sigmaX, sigmaY, (OpenCvSharp.BorderTypes)borderType);

        public static void Canny(IInputArray image, IOutputArray edges, double threshold1, double threshold2)
            => Cv2.Canny(In(image), Out(edges), threshold1, threshold2);

        public static double Threshold(IInputArray src, IOutputArray dst, double threshold, double maxValue, ThresholdType thresholdType)
            => Cv2.Threshold(In(src), Out(dst), threshold, maxValue, (OpenCvSharp.ThresholdTypes)thresholdType);

        public static void Dilate(IInputArray src, IOutputArray dst, IInputArray element, Point anchor, int iterations, BorderType borderType, MCvScalar borderValue)
            => Cv2.Dilate(In(src), Out(dst), InOrNull(element), Cv(anchor), iterations, (OpenCvSharp.BorderTypes)borderType, borderValue.ToScalar());

        public static void Erode(IInputArray src, IOutputArray dst, IInputArray element, Point anchor, int iterations, BorderType borderType, MCvScalar borderValue)
            => Cv2.Erode(In(src), Out(dst), InOrNull(element), Cv(anchor), iterations, (OpenCvSharp.BorderTypes)borderType, borderValue.ToScalar());

        public static void MorphologyEx(IInputArray src, IOutputArray dst, MorphOp operation, IInputArray kernel, Point anchor, int iterations, BorderType borderType, MCvScalar borderValue)
            => Cv2.MorphologyEx(In(src), Out(dst), (OpenCvSharp.MorphTypes)operation, In(kernel), Cv(anchor), iterations, (OpenCvSharp.BorderTypes)borderType, borderValue.ToScalar());

        public static Mat GetStructuringElement(ElementShape shape, Size ksize, Point anchor)
            => new Mat(Cv2.GetStructuringElement((OpenCvSharp.MorphShapes)shape, Cv(ksize), Cv(anchor)));

        public static void BitwiseNot(IInputArray src, IOutputArray dst, IInputArray mask = null)
            => Cv2.BitwiseNot(In(src), Out(dst), InOrNull(mask));

        public static void BitwiseAnd(IInputArray src1, IInputArray src2, IOutputArray dst, IInputArray mask = null)
            => Cv2.BitwiseAnd(In(src1), In(src2), Out(dst), InOrNull(mask));

        public static void AbsDiff(IInputArray src1, IInputArray src2, IOutputArray dst)
            => Cv2.Absdiff(In(src1), In(src2), Out(dst));

        public static void WarpAffine(IInputArray src, IOutputArray dst, IInputArray mapMatrix, Size dsize, Inter interpMethod = Inter.Linear, Warp warpMethod = Warp.Default, BorderType borderMode = BorderType.Constant, MCvScalar borderValue = default)
            => Cv2.WarpAffine(In(src), Out(dst), In(mapMatrix), Cv(dsize), (OpenCvSharp.InterpolationFlags)((int)interpMethod | (int)warpMethod), (OpenCvSharp.BorderTypes)borderMode, borderValue.ToScalar());

        public static MCvScalar Mean(IInputArray src, IInputArray mask = null)
            => MCvScalar.From(Cv2.Mean(In(src), InOrNull(mask)));

        public static void Rectangle(IInputOutputArray img, Rectangle rect, MCvScalar color, int thickness = 1, LineType lineType = LineType.EightConnected, int shift = 0)
            => Cv2.Rectangle(In(img), new OpenCvSharp.Rect(rect.X, rect.Y, rect.Width, rect.Height), color.ToScalar(), thickness, (OpenCvSharp.LineTypes)lineType, shift);

        /// <summary>
        /// This stub's Line has no line-type or shift parameter, so lines always get OpenCvSharp's
        /// defaults for them, while Emgu's Line takes both as optional arguments.
        /// </summary>
        public static void Line(IInputOutputArray img, Point pt1, Point pt2, MCvScalar color, int thickness = 1)
            => Cv2.Line(In(img), Cv(pt1), Cv(pt2), color.ToScalar(), thickness);

        /// <summary>
        /// Emgu's Circle also takes a line type and a shift, which this stub neither accepts nor
        /// passes on.
        /// </summary>
        public static void Circle(IInputOutputArray img, Point center, int radius, MCvScalar color, int thickness = 1)
            => Cv2.Circle(In(img), Cv(center), radius, color.ToScalar(), thickness);

        /// <summary>Replaces the content of <paramref name="contours"/>; no hierarchy is returned.</summary>
        public static void FindContours(IInputOutputArray image, VectorOfVectorOfPoint contours, IOutputArray hierarchy, RetrType mode, ChainApproxMethod method)
        {
            Cv2.FindContours(In(image), out OpenCvSharp.Point[][] found, out OpenCvSharp.HierarchyIndex[] _, (OpenCvSharp.RetrievalModes)mode, (OpenCvSharp.ContourApproximationModes)method);
            contours.Items.Clear();
            contours.Items.AddRange(found.Select(c => new VectorOfPoint(c.Select(p => new Point(p.X, p.Y)).ToArray())));
        }

        /// <summary>
        /// Emgu's DrawContours also takes a line type, a hierarchy, a maximum level and an offset,
        /// which this stub neither accepts nor passes on, so OpenCvSharp's defaults apply to them.
        /// </summary>
        public static void DrawContours(IInputOutputArray image, VectorOfVectorOfPoint contours, int contourIdx, MCvScalar color, int thickness = 1)
            => Cv2.DrawContours(In(image), contours.CvPoints, contourIdx, color.ToScalar(), thickness);

        public static Rectangle BoundingRectangle(VectorOfPoint points) => ToRectangle(Cv2.BoundingRect(points.CvPoints));

        public static double ContourArea(VectorOfPoint contour, bool oriented = false) => Cv2.ContourArea(contour.CvPoints, oriented);

        public static RotatedRect MinAreaRect(VectorOfPoint points) => new RotatedRect(Cv2.MinAreaRect(points.CvPoints));

        public static Moments Moments(VectorOfPoint contour, bool binaryImage = false) => new Moments(Cv2.Moments(contour.CvPoints, binaryImage));

        public static double ArcLength(VectorOfPoint curve, bool isClosed) => Cv2.ArcLength(curve.CvPoints, isClosed);

        public static void ApproxPolyDP(VectorOfPoint curve, VectorOfPoint approxCurve, double epsilon, bool closed)
            => approxCurve.Points = Cv2.ApproxPolyDP(curve.CvPoints, epsilon, closed).Select(p => new Point(p.X, p.Y)).ToArray();

        public static int FloodFill(IInputOutputArray src, IInputOutputArray mask, Point seedPoint, MCvScalar newVal, out Rectangle rect, MCvScalar loDiff, MCvScalar upDiff, Connectivity connectivity = Connectivity.FourConnected, FloodFillType flags = FloodFillType.Default)
        {
            OpenCvSharp.FloodFillFlags cvFlags = (OpenCvSharp.FloodFillFlags)((int)connectivity | (int)flags);
            int area = mask == null
                ? Cv2.FloodFill(In(src), Cv(seedPoint), newVal.ToScalar(), out OpenCvSharp.Rect r, loDiff.ToScalar(), upDiff.ToScalar(), cvFlags)
                : Cv2.FloodFill(In(src), In(mask), Cv(seedPoint), newVal.ToScalar(), out r, loDiff.ToScalar(), upDiff.ToScalar(), cvFlags);
            rect = ToRectangle(r);
            return area;
        }

        public static void MatchTemplate(IInputArray image, IInputArray templ, IOutputArray result, TemplateMatchingType method, IInputArray mask = null)
            => Cv2.MatchTemplate(In(image), In(templ), Out(result), (OpenCvSharp.TemplateMatchModes)method, InOrNull(mask));

        public static void PyrDown(IInputArray src, IOutputArray dst) => Cv2.PyrDown(In(src), Out(dst));

        public static void PyrUp(IInputArray src, IOutputArray dst) => Cv2.PyrUp(In(src), Out(dst));

        public static LineSegment2D[] HoughLinesP(IInputArray image, double rho, double theta, int threshold, double minLineLength = 0, double maxGap = 0)
            => Cv2.HoughLinesP(In(image), rho, theta, threshold, minLineLength, maxGap)
                  .Select(s => new LineSegment2D(new Point(s.P1.X, s.P1.Y), new Point(s.P2.X, s.P2.Y))).ToArray();

        public static void Normalize(IInputArray src, IOutputArray dst, double alpha = 1, double beta = 0, NormType normType = NormType.L2, DepthType dType = DepthType.Default, IInputArray mask = null)
            => Cv2.Normalize(In(src), Out(dst), alpha, beta, (OpenCvSharp.NormTypes)normType, (int)dType, InOrNull(mask));

        public static bool Imwrite(string filename, IInputArray image) => Cv2.ImWrite(filename, In(image));
    }
}
