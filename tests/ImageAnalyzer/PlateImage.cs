/*
 * Produces synthetic scanner images of a calibration plate for the image analyzer tests. ToPixel
 * maps workspace microns to pixels: rotate by Rotation, add Shift, swap camera x and y into pixel
 * columns and rows at 600 dpi, then apply Distortion. Draw places every mark through ToPixel, so
 * tests compare found features with ToPixel of the same design points. Draw paints fiducials, grid
 * crosses, extra lines and dots, then a QR code, all on white. Contain wraps the bitmap as an
 * image provider would, and ToGray8 re-encodes it as an indexed gray image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using GlmSharp;
using OBNELIN.ScanfieldManager;
using OBNELIN.ScanfieldManager.ImageAnalyzer;

namespace ScanfieldSuite.Tests.ImageAnalyzer
{
    /// <summary>
    /// Draws a calibration plate (dark marks on white) as a scanner would image it: each workspace
    /// position w (µm) lies at camera position R(rotation) w + shift, and camera (x, y) is image
    /// pixel (y, x) at <see cref="Dpi"/>, as ImageProcessor.ConvertToCamera has it.
    /// </summary>
    internal sealed class PlateImage
    {
        public const double Dpi = 600;
        public const double MarkWidth = 150;
        /// <summary>
        /// About 0.02362 px per µm, so 5000 µm is about 118 px.
        /// </summary>
        public static readonly double PixelPerMicron = Dpi / 25400.0;

        /// <summary>
        /// Crosses 5000 µm apart from (-7500, -7500) span -7500 to 7500 µm on each axis, centred on
        /// the origin.
        /// </summary>
        public static readonly GridDefinition Grid = new GridDefinition
        {
            CrossLength = 2000, CrossWidth = 150, Columns = 4, Rows = 4,
            Pitch = new dvec2(5000, 5000), Feature0 = new dvec2(-7500, -7500), FiducialDiameter = 2000,
        };
        /// <summary>
        /// Three corners of a 25000 µm square hold fiducials, and the fourth corner is left for the
        /// QR code.
        /// </summary>
        public static readonly dvec2[] Fiducials = { new dvec2(12500, -12500), new dvec2(12500, 12500), new dvec2(-12500, 12500) };
        public static readonly dvec2 QrCodePosition = new dvec2(-12500, -12500);

        public GridDefinition PlateGrid { get; set; } = Grid;
        public IEnumerable<dvec2> PlateFiducials { get; set; } = Fiducials;
        public dvec2 QrPosition { get; set; } = QrCodePosition;
        /// <summary>The scanner's device error: where it shows a true pixel.</summary>
        public Func<PointF, PointF> Distortion { get; set; } = p => p;
        public double Rotation { get; set; }
        /// <summary>
        /// With no rotation this shift puts the workspace origin at pixel (389.8, 401.6), near the
        /// middle of the default 800 px image.
        /// </summary>
        public dvec2 Shift { get; set; } = new dvec2(17000, 16500);
        public bool DrawFiducials { get; set; } = true;
        public bool DrawCrosses { get; set; } = true;
        public string QrText { get; set; }
        public List<(dvec2 Position, double Diameter)> Dots { get; } = new List<(dvec2, double)>();
        public List<(dvec2 Start, dvec2 End, double Width)> Lines { get; } = new List<(dvec2, dvec2, double)>();

        /// <summary>
        /// One cross per grid index, in the order PlateGrid.ToPosition assigns.
        /// </summary>
        public IEnumerable<dvec2> Crosses => Enumerable.Range(0, PlateGrid.Columns * PlateGrid.Rows).Select(i => PlateGrid.ToPosition(i));

        public PointF ToPixel(dvec2 workspace)
        {
            dvec2 camera = new dvec2(Math.Cos(Rotation) * workspace.x - Math.Sin(Rotation) * workspace.y,
                                     Math.Sin(Rotation) * workspace.x + Math.Cos(Rotation) * workspace.y) + Shift;
            // Pixel x comes from camera y and pixel y from camera x. Distortion acts last, on
            // positions only, so it moves marks without reshaping them.
            return Distortion(new PointF((float)(camera.y * PixelPerMicron), (float)(camera.x * PixelPerMicron)));
        }

        /// <summary>
        /// Converts a length, so no rotation or shift applies.
        /// </summary>
        private static float Px(double micron) => (float)(micron * PixelPerMicron);

        public Bitmap Draw(int size = 800)
        {
            // 24-bit RGB keeps R, G and B equal for black, white and anti-aliased gray, which
            // ToGray8 relies on when it reads only green.
            var bitmap = new Bitmap(size, size, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(bitmap))
            using (var pen = new Pen(Color.Black, Px(MarkWidth)))
            {
                g.Clear(Color.White);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                if (DrawFiducials)
                {
                    // The fiducial ImageProcessor's template describes: a disc of the fiducial
                    // diameter plus one mark width, of which two opposite quarters are filled, each
                    // reaching half a mark width past the centre.
                    float r = Px(0.5 * PlateGrid.FiducialDiameter + MarkWidth), h = Px(0.5 * MarkWidth);
                    foreach (dvec2 fiducial in PlateFiducials)
                    {
                        PointF c = ToPixel(fiducial);
                        GraphicsState state = g.Save();
                        g.TranslateTransform(c.X, c.Y);
                        // Swapping axes between camera and pixel reverses the turning sense, so a
                        // camera rotation by Rotation becomes -Rotation in pixel space, given to
                        // GDI+ in degrees.
                        g.RotateTransform((float)(-Rotation * 180 / Math.PI));
                        // Each pie's centre is pushed by h along the pixel diagonal. The 180 to
                        // 270 degree sweep fills the upper-left quarter and 0 to 90 the
                        // lower-right one, so each overlaps the centre by half a mark width.
                        g.FillPie(Brushes.Black, h - r, h - r, 2 * r, 2 * r, 180, 90);
                        g.FillPie(Brushes.Black, -h - r, -h - r, 2 * r, 2 * r, 0, 90);
                        g.Restore(state);
                    }
                }
                if (DrawCrosses)
                {
                    double half = 0.5 * PlateGrid.CrossLength;
                    foreach (dvec2 cross in Crosses)
                    {
                        // Each arm spans a full CrossLength through the cross centre, and its ends
                        // go through ToPixel so the arms turn with the plate.
                        g.DrawLine(pen, ToPixel(cross - new dvec2(half, 0)), ToPixel(cross + new dvec2(half, 0)));
                        g.DrawLine(pen, ToPixel(cross - new dvec2(0, half)), ToPixel(cross + new dvec2(0, half)));
                    }
                }
                foreach (var (start, end, width) in Lines)
                    using (var linePen = new Pen(Color.Black, Px(width)))
                        g.DrawLine(linePen, ToPixel(start), ToPixel(end));
                foreach (var (position, diameter) in Dots)
                {
                    PointF c = ToPixel(position);
                    float r = Px(0.5 * diameter);
                    g.FillEllipse(Brushes.Black, c.X - r, c.Y - r, 2 * r, 2 * r);
                }
                if (QrText != null)
                {
                    // A 120 by 120 px code with a one-module margin.
                    var writer = new ZXing.BarcodeWriter
                    {
                        Format = ZXing.BarcodeFormat.QR_CODE,
                        Options = new ZXing.Common.EncodingOptions { Width = 120, Height = 120, Margin = 1 },
                    };
                    using (Bitmap qr = writer.Write(QrText))
                    {
                        PointF c = ToPixel(QrPosition);
                        // Anti-aliasing and interpolation are switched off so the modules keep
                        // hard black and white edges. This is the last drawing step, so the marks
                        // above are unaffected.
                        g.SmoothingMode = SmoothingMode.None;
                        g.InterpolationMode = InterpolationMode.NearestNeighbor;
                        // Centred on QrPosition and drawn axis-aligned, whatever Rotation is.
                        g.DrawImage(qr, (int)(c.X - 0.5f * qr.Width), (int)(c.Y - 0.5f * qr.Height), qr.Width, qr.Height);
                    }
                }
            }
            // Stamps 600 dpi, matching the DPI that Contain writes into the metadata.
            bitmap.SetResolution((float)Dpi, (float)Dpi);
            return bitmap;
        }

        /// <summary>An image container as an image provider hands it on (no device correction, not saved).</summary>
        public static ImageContainer Contain(Bitmap bitmap, double positionX = 0, double positionY = 0)
        {
            // PositionX and PositionY give the scan's origin in µm and default to zero.
            var metadata = new ImageMetadata { DpiX = Dpi, DpiY = Dpi, PositionX = positionX, PositionY = positionY, Source = "test" };
            return new ImageContainer(bitmap, new DeviceCalibration(), metadata, saveImage: false);
        }

        /// <summary>The 8-bit gray palette bitmap the Widetek provider makes of a scan.</summary>
        public static Bitmap ToGray8(Bitmap source)
        {
            var gray = new Bitmap(source.Width, source.Height, PixelFormat.Format8bppIndexed);
            // The palette is read out, filled so index i shows gray level i, and assigned back;
            // entries edited without that assignment do not reach the bitmap.
            ColorPalette palette = gray.Palette;
            for (int i = 0; i < 256; i++)
                palette.Entries[i] = Color.FromArgb(255, i, i, i);
            gray.Palette = palette;
            BitmapData data = gray.LockBits(new Rectangle(0, 0, gray.Width, gray.Height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            // A buffer of one full stride is reused for every row, and its padding bytes past
            // Width stay zero.
            byte[] row = new byte[data.Stride];
            for (int y = 0; y < gray.Height; y++)
            {
                for (int x = 0; x < gray.Width; x++)
                    row[x] = (byte)source.GetPixel(x, y).G;
                // Copies the whole stride to the row's start in the locked pixel memory.
                System.Runtime.InteropServices.Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
            }
            gray.UnlockBits(data);
            // Copies the source's resolution, so the gray image keeps 600 dpi.
            gray.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            return gray;
        }
    }
}
