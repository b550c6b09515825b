// Stand-in for Emgu.CV, handing on to OpenCvSharp4: Mat, UMat, Matrix<> and Image<,>, each held as an
// OpenCvSharp.Mat. Functions that write into one of them write into that Mat.
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public interface IInputArray { }
    public interface IOutputArray : IInputArray { }
    public interface IInputOutputArray : IOutputArray { }

    /// <summary>Common base: the OpenCvSharp matrix that every call hands on.</summary>
    public abstract class CvArray : IInputOutputArray, IDisposable
    {
        internal OpenCvSharp.Mat CvMat;

        public int Rows => CvMat.Rows;
        public int Cols => CvMat.Cols;
        public int Width => CvMat.Cols;
        public int Height => CvMat.Rows;
        public Size Size => new Size(CvMat.Cols, CvMat.Rows);

        public virtual void Dispose()
        {
            CvMat?.Dispose();
            CvMat = null;
        }

        internal static OpenCvSharp.MatType TypeOf(DepthType depth, int channels) => OpenCvSharp.MatType.MakeType((int)depth, channels);
    }

    public class Mat : CvArray
    {
        internal Mat(OpenCvSharp.Mat mat) { CvMat = mat; }

        public Mat() : this(new OpenCvSharp.Mat()) { }

        public Mat(int rows, int cols, DepthType type, int channels) : this(new OpenCvSharp.Mat(rows, cols, TypeOf(type, channels))) { }

        /// <summary>A view of <paramref name="mat"/> that shares its pixels.</summary>
        public Mat(Mat mat, Rectangle roi) : this(new OpenCvSharp.Mat(mat.CvMat, new OpenCvSharp.Rect(roi.X, roi.Y, roi.Width, roi.Height))) { }

        public static Mat Zeros(int rows, int cols, DepthType type, int channels)
            => new Mat(new OpenCvSharp.Mat(rows, cols, TypeOf(type, channels), OpenCvSharp.Scalar.All(0)));

        public DepthType Depth => (DepthType)CvMat.Depth();
        public int NumberOfChannels => CvMat.Channels();
        public IntPtr DataPointer => CvMat.Data;

        public Mat Clone() => new Mat(CvMat.Clone());

        /// <summary>
        /// OpenCvSharp's `CopyTo` reallocates the destination Mat as needed, as Emgu CV does.
        /// </summary>
        public void CopyTo(IOutputArray m, IInputArray mask = null) => CvMat.CopyTo(CvInvoke.Out(m), CvInvoke.InOrNull(mask));

        public void ConvertTo(IOutputArray m, DepthType rtype, double alpha = 1, double beta = 0)
            => CvMat.ConvertTo(CvInvoke.Out(m), TypeOf(rtype, NumberOfChannels), alpha, beta);

        /// <summary>Copies <paramref name="data"/> into the matrix, element after element.</summary>
        public void SetTo(float[] data) => Marshal.Copy(data, 0, CvMat.Data, data.Length);

        public Mat Col(int x) => new Mat(CvMat.Col(x));

        /// <summary>The bytes of the element at (row, col).</summary>
        public byte[] GetRawData(params int[] indices)
        {
            byte[] bytes = new byte[CvMat.ElemSize()];
            // Only the first two indices are read here; Emgu CV's `GetRawData` takes one index per
            // dimension.
            Marshal.Copy(CvMat.Ptr(indices[0], indices[1]), bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>A managed copy: [rows, cols] for one channel, [rows, cols, channels] otherwise.</summary>
        public Array GetData(bool jagged = true)
        {
            // The `jagged` argument is ignored in this stub.
            switch (Depth)
            {
                case DepthType.Cv8U: return GetData<byte>();
                case DepthType.Cv32F: return GetData<float>();
                case DepthType.Cv64F: return GetData<double>();
                default: throw new NotSupportedException($"GetData of depth {Depth}");
            }
        }

        private Array GetData<T>() where T : unmanaged
        {
            int channels = NumberOfChannels;
            Array result = channels == 1 ? new T[Rows, Cols] : (Array)new T[Rows, Cols, channels];
            GCHandle handle = GCHandle.Alloc(result, GCHandleType.Pinned);
            try
            {
                using (var dst = OpenCvSharp.Mat.FromPixelData(Rows, Cols, CvMat.Type(), handle.AddrOfPinnedObject()))
                    CvMat.CopyTo(dst);
            }
            finally { handle.Free(); }
            return result;
        }

        /// <summary>
        /// `tryShareData` is ignored here: the pixels are always copied, while Emgu CV may share
        /// the Mat's data when it is true.
        /// </summary>
        public Image<TColor, TDepth> ToImage<TColor, TDepth>(bool tryShareData = false)
            where TColor : struct, IColor where TDepth : new()
        {
            var image = new Image<TColor, TDepth>(Cols, Rows);
            image.CopyFrom(CvMat);
            return image;
        }
    }

    /// <summary>OpenCL is not used: a UMat is a Mat here.</summary>
    public class UMat : CvArray
    {
        public UMat() { CvMat = new OpenCvSharp.Mat(); }

        public void Save(string fileName) => OpenCvSharp.Cv2.ImWrite(fileName, CvMat);
    }

    public class Matrix<TDepth> : CvArray where TDepth : unmanaged
    {
        public Matrix(int rows, int cols) { CvMat = new OpenCvSharp.Mat(rows, cols, TypeOf(Image<Gray, TDepth>.DepthOf(), 1), OpenCvSharp.Scalar.All(0)); }

        public TDepth this[int row, int col]
        {
            get => CvMat.At<TDepth>(row, col);
            set => CvMat.Set(row, col, value);
        }
    }

    /// <summary>
    /// An image whose pixels live in the managed array <see cref="Data"/> [row, column, channel]; the
    /// OpenCvSharp matrix is a header over that pinned array.
    /// </summary>
    public class Image<TColor, TDepth> : CvArray where TColor : struct, IColor where TDepth : new()
    {
        private GCHandle _handle;

        public TDepth[,,] Data { get; private set; }

        public Image(int width, int height)
        {
            Data = new TDepth[height, width, new TColor().Dimension];
            _handle = GCHandle.Alloc(Data, GCHandleType.Pinned);
            CvMat = OpenCvSharp.Mat.FromPixelData(height, width, TypeOf(DepthOf(), new TColor().Dimension), _handle.AddrOfPinnedObject());
        }

        public Image(Size size) : this(size.Width, size.Height) { }

        public Image(string fileName)
        {
            using (var loaded = OpenCvSharp.Cv2.ImRead(fileName, new TColor().Dimension == 1 ? OpenCvSharp.ImreadModes.Grayscale : OpenCvSharp.ImreadModes.Color))
            {
                if (loaded.Empty())
                    throw new ArgumentException($"Unable to load image '{fileName}'");
                Data = new TDepth[loaded.Rows, loaded.Cols, new TColor().Dimension];
                _handle = GCHandle.Alloc(Data, GCHandleType.Pinned);
                CvMat = OpenCvSharp.Mat.FromPixelData(loaded.Rows, loaded.Cols, TypeOf(DepthOf(), new TColor().Dimension), _handle.AddrOfPinnedObject());
                CopyFrom(loaded);
            }
        }

        internal static DepthType DepthOf()
        {
            if (typeof(TDepth) == typeof(byte)) return DepthType.Cv8U;
            if (typeof(TDepth) == typeof(float)) return DepthType.Cv32F;
            if (typeof(TDepth) == typeof(double)) return DepthType.Cv64F;
            throw new NotSupportedException($"Image depth {typeof(TDepth).Name}");
        }

        /// <summary>Copies <paramref name="source"/> in, converting the colour (gray/BGR) and the depth as needed.</summary>
        internal void CopyFrom(OpenCvSharp.Mat source)
        {
            using (var converted = new OpenCvSharp.Mat())
            {
                int channels = new TColor().Dimension;
                if (source.Channels() == channels)
                    source.CopyTo(converted);
                else
                    OpenCvSharp.Cv2.CvtColor(source, converted, channels == 1 ? OpenCvSharp.ColorConversionCodes.BGR2GRAY : OpenCvSharp.ColorConversionCodes.GRAY2BGR);
                converted.ConvertTo(CvMat, CvMat.Type());
            }
        }

        /// <summary>The whole image: this program sets no region of interest.</summary>
        public Rectangle ROI => new Rectangle(0, 0, Width, Height);

        public Image<Gray, float> MatchTemplate(Image<TColor, TDepth> template, TemplateMatchingType method)
        {
            var result = new Image<Gray, float>(Width - template.Width + 1, Height - template.Height + 1);
            CvInvoke.MatchTemplate(this, template, result, method);
            return result;
        }

        public Image<TColor, TDepth> Mul(double scale)
        {
            var result = new Image<TColor, TDepth>(Width, Height);
            CvMat.ConvertTo(result.CvMat, CvMat.Type(), scale);
            return result;
        }

        public Image<TColor, TDepth> Copy()
        {
            var result = new Image<TColor, TDepth>(Width, Height);
            CvMat.CopyTo(result.CvMat);
            return result;
        }

        public Image<TColor, TDepth> CopyBlank() => new Image<TColor, TDepth>(Width, Height);

        public void Save(string fileName) => OpenCvSharp.Cv2.ImWrite(fileName, CvMat);

        public void Draw(LineSegment2D line, TColor color, int thickness)
            => CvInvoke.Line(this, line.P1, line.P2, color.MCvScalar, thickness);

        /// <summary>Draws both arms of the cross through its centre.</summary>
        public void Draw(Cross2DF cross, TColor color, int thickness)
        {
            PointF c = cross.Center;
            float w = 0.5f * cross.Size.Width, h = 0.5f * cross.Size.Height;
            CvInvoke.Line(this, Point.Round(new PointF(c.X - w, c.Y)), Point.Round(new PointF(c.X + w, c.Y)), color.MCvScalar, thickness);
            CvInvoke.Line(this, Point.Round(new PointF(c.X, c.Y - h)), Point.Round(new PointF(c.X, c.Y + h)), color.MCvScalar, thickness);
        }

        /// <summary>Draws the closed polyline through <paramref name="contour"/>.</summary>
        public void Draw(Point[] contour, TColor color, int thickness)
            => OpenCvSharp.Cv2.Polylines(CvMat, new[] { contour.Select(p => new OpenCvSharp.Point(p.X, p.Y)) }, true, color.MCvScalar.ToScalar(), thickness);

        public override void Dispose()
        {
            base.Dispose();
            if (_handle.IsAllocated)
                _handle.Free();
        }
    }

    /// <summary>Spatial moments of a contour.</summary>
    public class Moments
    {
        /// <summary>
        /// Only the raw moments up to second order are kept here; Emgu CV's `Moments` also carries
        /// third-order, central and normalized moments.
        /// </summary>
        public double M00, M10, M01, M20, M11, M02;

        internal Moments(OpenCvSharp.Moments m)
        {
            M00 = m.M00; M10 = m.M10; M01 = m.M01; M20 = m.M20; M11 = m.M11; M02 = m.M02;
        }
    }

    public static class PointCollection
    {
        /// <summary>The segments between consecutive points, plus the closing one when <paramref name="closed"/>.</summary>
        public static LineSegment2D[] PolyLine(Point[] points, bool closed)
        {
            int count = closed ? points.Length : points.Length - 1;
            return Enumerable.Range(0, Math.Max(0, count)).Select(i => new LineSegment2D(points[i], points[(i + 1) % points.Length])).ToArray();
        }
    }
}
