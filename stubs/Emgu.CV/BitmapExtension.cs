// Stand-in for the Emgu.CV.Bitmap package's BitmapExtension: System.Drawing.Bitmap <-> Mat, handing the
// pixels on to an OpenCvSharp matrix. As in Emgu, an 8-bit indexed bitmap becomes a 4-channel BGRA Mat
// (through its palette), a 24-bit one a 3-channel BGR Mat and a 32-bit one a 4-channel BGRA Mat.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Emgu.CV
{
    public static class BitmapExtension
    {
        public static void ToMat(this Bitmap bitmap, Mat mat)
        {
            if (bitmap.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                using (var indices = Copy(bitmap, PixelFormat.Format8bppIndexed, OpenCvSharp.MatType.CV_8UC1))
                using (var lut = new OpenCvSharp.Mat(1, 256, OpenCvSharp.MatType.CV_8UC4, OpenCvSharp.Scalar.All(0)))
                using (var indices4 = new OpenCvSharp.Mat())
                {
                    Color[] palette = bitmap.Palette.Entries;
                    for (int i = 0; i < palette.Length && i < 256; i++)
                        lut.Set(0, i, new OpenCvSharp.Vec4b(palette[i].B, palette[i].G, palette[i].R, palette[i].A));
                    OpenCvSharp.Cv2.Merge(new[] { indices, indices, indices, indices }, indices4);
                    OpenCvSharp.Cv2.LUT(indices4, lut, mat.CvMat);
                }
            }
            else if (bitmap.PixelFormat == PixelFormat.Format24bppRgb)
            {
                using (var bgr = Copy(bitmap, PixelFormat.Format24bppRgb, OpenCvSharp.MatType.CV_8UC3))
                    bgr.CopyTo(mat.CvMat);
            }
            else
            {
                using (var bgra = Copy(bitmap, PixelFormat.Format32bppArgb, OpenCvSharp.MatType.CV_8UC4))
                    bgra.CopyTo(mat.CvMat);
            }
        }

        /// <summary>Copies the bitmap's rows, read in <paramref name="format"/>, into a new matrix.</summary>
        private static OpenCvSharp.Mat Copy(Bitmap bitmap, PixelFormat format, OpenCvSharp.MatType type)
        {
            var result = new OpenCvSharp.Mat(bitmap.Height, bitmap.Width, type);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, format);
            try
            {
                using (var view = OpenCvSharp.Mat.FromPixelData(bitmap.Height, bitmap.Width, type, data.Scan0, data.Stride))
                    view.CopyTo(result);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return result;
        }

        /// <summary>One channel gives an 8-bit gray-palette bitmap, three a 24-bit and four a 32-bit one.</summary>
        public static Bitmap ToBitmap(this Mat mat)
        {
            using (var bytes = new OpenCvSharp.Mat())
            {
                mat.CvMat.ConvertTo(bytes, OpenCvSharp.MatType.MakeType(0, mat.NumberOfChannels));
                PixelFormat format = mat.NumberOfChannels == 1 ? PixelFormat.Format8bppIndexed
                                   : mat.NumberOfChannels == 3 ? PixelFormat.Format24bppRgb
                                   : PixelFormat.Format32bppArgb;
                var bitmap = new Bitmap(mat.Width, mat.Height, format);
                if (format == PixelFormat.Format8bppIndexed)
                {
                    ColorPalette palette = bitmap.Palette;
                    for (int i = 0; i < 256; i++)
                        palette.Entries[i] = Color.FromArgb(255, i, i, i);
                    bitmap.Palette = palette;
                }
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, format);
                try
                {
                    using (var view = OpenCvSharp.Mat.FromPixelData(bitmap.Height, bitmap.Width, bytes.Type(), data.Scan0, data.Stride))
                        bytes.CopyTo(view);
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }
                return bitmap;
            }
        }
    }
}
