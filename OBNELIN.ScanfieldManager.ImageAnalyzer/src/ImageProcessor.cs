/*
 * Locates printed features in one scanned image and turns their positions into workspace
 * coordinates. Open takes a container, fixes the resolution and the image Reference, and hands the
 * image to an OpenCvAnalyzer. The Find methods build float templates (rings, lines, line pairs,
 * crosses, swords), let the analyzer match them, and add Reference to each hit before converting
 * it to camera microns with the container's calibration. Expected workspace positions are assigned
 * to found features, and a rigid, scaled or affine fit is composed into Camera2WorkspaceTransform,
 * whose inverse is kept in Workspace2CameraTransform. Open must come before any search or
 * conversion that reads Container or Reference.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Numerics;
using GlmSharp;
using MathNet.Numerics;
using MathNet.Numerics.IntegralTransforms;
using MathNet.Numerics.LinearAlgebra;

namespace OBNELIN.ScanfieldManager.ImageAnalyzer
{
    /// <summary>
    /// Owns its OpenCvAnalyzer and holds at most one open container at a time, so Close must be
    /// called before the next Open. The transforms persist across searches and are reset only by
    /// ResetTransform, which Open calls.
    /// </summary>
    public class ImageProcessor : IDisposable
    {
        /// <summary>
        /// The two conversion factors are caches derived from _dpi by the Dpi setter and are
        /// reciprocals of each other: at 600 dpi one pixel is 25400 / 600 = 42.333 microns, and one
        /// micron is 0.023622 pixels.
        /// </summary>
        private double _dpi, _micronPerPixel, _pixelPerMicron;
        public ImageContainer Container { get; private set; }
        public double Dpi 
        {
            get { return _dpi; }
            // Assigning through the property is what keeps both caches in step with _dpi. A value
            // of 0 gives an infinite micron-per-pixel factor and a zero pixel-per-micron factor,
            // as plain double division.
            set { _dpi = value; _micronPerPixel = ToMicronPerPixel(Dpi); _pixelPerMicron = ToPixelPerMicron(Dpi); }
        }
        /// <summary>
        /// Offset in pixels of the opened image, built in Open from the metadata position with its
        /// axes swapped. Analyzer positions are relative to the opened image; adding Reference
        /// gives the ActualImagePosition used for camera conversion, and subtracting it goes back.
        /// </summary>
        public PointF Reference { get; private set; }

        /// <summary>
        /// Maps camera microns to workspace coordinates. Every Update method composes a new fit
        /// after the current one, so fits accumulate until ResetTransform sets both transforms back
        /// to identity.
        /// </summary>
        public Transform2D Camera2WorkspaceTransform { get; private set; } = new Transform2D();
        /// <summary>
        /// Replaced by the inverse of Camera2WorkspaceTransform after each composition; it is never
        /// updated on its own.
        /// </summary>
        public Transform2D Workspace2CameraTransform { get; private set; } = new Transform2D();

        private bool _disposed = false;
        /// <summary>
        /// Created with the processor and released in Dispose, after which the field is null.
        /// </summary>
        private OpenCvAnalyzer _imageAnalyzer = new OpenCvAnalyzer();

        #region Construction/Destruction

        public ImageProcessor()
        {
            // Setting Dpi through the property fills both conversion caches (25400 microns per
            // pixel at 1 dpi), so conversions made before Open still use finite factors.
            Dpi = 1.0;
        }

        ~ImageProcessor()
        {
            // On the finalizer path Container is left alone, but the analyzer is still disposed.
            Dispose( false );
        }

        // Implement IDisposable.
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        protected virtual void Dispose( bool disposing )
        {
            // Repeated calls return here, so the analyzer is disposed only once.
            if( _disposed )
                return;
            if( disposing )
            {
                // Only the managed reference is dropped here; the analyzer below is released on
                // both the explicit and the finalizer path.
                Container = null;
            }

            _imageAnalyzer?.Dispose();
            _imageAnalyzer = null;

            _disposed = true;
        } 
        #endregion

        #region Operation
        /// <summary>
        /// The order of steps matters: transforms are reset, the resolution is validated and set,
        /// Reference is computed with the new pixel factor, the analyzer is opened and possibly
        /// inverted, and Container is assigned last. Any exception therefore leaves Container null,
        /// and a later Open is still allowed.
        /// </summary>
        public void Open(ImageContainer container)
        {
            if (Container != null)
            {
                throw new InvalidOperationException("Cannot open: another image container is already open.");
            }

            // Runs before validation, so even an Open that throws discards the previous
            // transforms.
            ResetTransform();

            ImageMetadata metadata = container.Metadata;
            // One Dpi value serves both axes, so images with different X and Y resolutions are
            // rejected.
            if (metadata.DpiX != metadata.DpiY)
            {
                throw new ArgumentException(String.Format("Unable to open: the resolution in X (={0}dpi) and Y (={1}dpi) must match.", metadata.DpiX, metadata.DpiY));
            }

            // After the equality check both values are the same, so this only catches a resolution
            // of 0, which would otherwise make every micron length zero pixels.
            if (metadata.DpiX == 0 && metadata.DpiY==0)
            {
                metadata.DpiX = 600;
                metadata.DpiY = 600;
                Console.Out.WriteLine("MW_TODO: DPI are set to 0. Will use 600 dpi instead");
            }

            // Must come before the Reference line, which reads the refreshed _pixelPerMicron.
            Dpi = metadata.DpiX;
            // PositionY becomes the pixel X and PositionX the pixel Y, matching the axis swap in
            // ConvertToCamera. At 600 dpi, PositionX 1000 and PositionY 2000 give Reference
            // (47.24, 23.62).
            Reference = new PointF((float)(metadata.PositionY * _pixelPerMicron),
                                   (float)(metadata.PositionX * _pixelPerMicron));

            _imageAnalyzer.Open(container);
            // Templates drawn in this class put 1 on the mark and 0 around it; an image whose
            // markings the analyzer does not report as white is inverted once here, before any
            // search.
            if (!_imageAnalyzer.HasWhiteMarkings())
            {
                _imageAnalyzer.InvertImage();
            }
            Container = container;
        }

        /// <summary>
        /// Releases the analyzer's image and clears Container so that Open can run again;
        /// Reference, Dpi and the transforms stay until the next Open.
        /// </summary>
        public void Close()
        {
            _imageAnalyzer.Close();
            Container = null;
        }

        public void InvertImage()
        {
            // Forwards to the analyzer, which Open also calls when the markings are not white.
            _imageAnalyzer.InvertImage();
        }

        /// <summary>
        /// Offsets are in microns, and each is scaled by _pixelPerMicron on its own axis, without
        /// the X/Y swap that ConvertToPixel(dvec2) applies. At 600 dpi, 100 microns become 2.362
        /// pixels.
        /// </summary>
        internal void TranslateImage(double offsetX, double offsetY)
        {
            float pixelOffsetX = ConvertToPixel(offsetX);
            float pixelOffsetY = ConvertToPixel(offsetY);
            _imageAnalyzer.TranslateImage(pixelOffsetX, pixelOffsetY);
        }

        public void RemoveQRCode()
        {
            // FindQRCode throws ApplicationException when no code is found; otherwise only the
            // first code is removed, and its ActualImagePosition already includes Reference.
            BarcodeResult barcode = FindQRCode();
            int width = barcode.PixelSize.Width;
            int height = barcode.PixelSize.Height;
            // The barcode position is taken as its centre, so the rectangle extends half the size
            // each way. For example, centre 100 and width 40 give left 80. Reference is removed
            // again to get pixels of the opened image. Filling with 0 paints the area as background.
            int left = (int)(barcode.ActualImagePosition.X - Reference.X - 0.5 * width);
            int top = (int)(barcode.ActualImagePosition.Y - Reference.Y - 0.5 * height);
            _imageAnalyzer.Fill(new Rectangle(left, top, width, height), 0);
        }
        #endregion


        #region Conversion
        /// <summary>
        /// Converts dpi to micron per pixel.
        /// </summary>
        /// <param name="dpi">Dots per inch of an image.</param>
        /// <returns>Width of one image pixel in the sample space.</returns>
        public static double ToMicronPerPixel(double dpi)
        {
            // There are 25400 microns in an inch, so 600 dpi gives 42.333 microns per pixel; a dpi
            // of 0 gives positive infinity.
            return 25400 / dpi;
        }

        public double ConvertToMicron(float pixel)
        {
            // Uses the cached factor only, with no calibration and no axis swap.
            return _micronPerPixel * pixel;
        }

        public static double ToPixelPerMicron(double dpi)
        {
            // Reciprocal of ToMicronPerPixel: 600 dpi gives 0.023622 pixels per micron.
            return dpi / 25400.0;
        }

        public dvec2 ConvertToCamera(PointF pixelPosition)
        {
            // Requires an open Container, since the calibration comes from it. The position passed
            // in is expected to include Reference.
            PointF correctedPosition = Container.DeviceCalibration.Correct(pixelPosition);

            // The corrected pixel Y becomes camera x and the pixel X becomes camera y. At 600 dpi,
            // corrected (10, 20) gives camera (846.67, 423.33).
            dvec2 cameraPosition = new dvec2(correctedPosition.Y * _micronPerPixel, 
                                             correctedPosition.X * _micronPerPixel);
            return cameraPosition;
        }

        public float ConvertToPixel(double micron)
        {
            // Scales a length only; callers round or truncate the float themselves.
            return (float) (_pixelPerMicron * micron);
        }

        public PointF ConvertToPixel(dvec2 position)
        {
            // Swaps the axes back (camera x to pixel Y) and applies no calibration, so it undoes
            // ConvertToCamera(PointF) only where the correction leaves a point unchanged. The
            // result is an actual image position that still includes Reference.
            PointF pixelPosition = new PointF((float)(position.y * _pixelPerMicron), 
                                              (float)(position.x * _pixelPerMicron));
            return pixelPosition;
        }
        #endregion

        #region TemplateGeneration
        /// <summary>
        /// Renders an anti-aliased shape into a square float array; the diameter is given in
        /// microns and the mark width in pixels. Coverage is computed column by column, for columns
        /// 0 up to the 45 degree diagonal of one quadrant, shifted by halfweight. The rest is
        /// filled by copying those values to their transposed and centre-reflected cells. Cells
        /// that are never written stay 0.
        /// </summary>
        private float[,] MakeFiducialTemplate(double diameter, int markWidthInPixel)
        {
            // This method calculates an anti-aliased description of a 
            // ring with a specified diameter (in microns) and a 
            // mark width (in pixels).

            // 1.) first step: calculate a crossection of the ring

            //半分の線幅(ピクセル単位)
            int halfweight = markWidthInPixel / 2;
            // The diameter in pixels plus the mark width, rounded and padded by 2, then made even.
            // At 600 dpi a 1000 micron diameter with a 4 pixel width gives (int)(23.622 + 4 + 0.5)
            // + 2 = 30.
            int size = (int)(diameter * _pixelPerMicron + markWidthInPixel + 0.5) + 2;   // create an even sized template

            // An odd size is bumped by one so that size / 2 splits the array into equal halves
            // around the centre.
            if ((size & 0x01) != 0)
            {
                ++size;
            }

            float[,] template = new float[size, size];

            // the radius of the ring is 1/2 the ring diameter + the width of the ring border;
            // in units of microns, everything else is calculated from here
            double radius = 0.5 * diameter + markWidthInPixel * _micronPerPixel;

            // offset of the center location with respect to the size of the template
            int symmetryOffset = size / 2;

            // determine the position of the (45 degree) diagonal
            int diagonalPosition = (int)(0.707 * radius / _micronPerPixel);

            // the squared radius is used for comparison to the squared norm of a point
            double normSqr = radius * radius;
            // radiusLast is the distance, in microns, at which coverage of the current cell
            // starts; it begins at the outer radius. In the example, radius = 500 + 4 × 42.333 =
            // 669.33 microns, about 15.8 pixels, so lessThanOffset is 15 and diagonalPosition is
            // (int)(0.707 × 15.81) = 11.
            double radiusLast = radius;

            // offset to the point up to which antialiasing is still necessary
            int lessThanOffset = (int)(radiusLast / _micronPerPixel);

            // Each i is one column up to the diagonal; the remaining columns are filled later by
            // the transpose.
            for (int i = 0; i <= diagonalPosition; ++i)
            {
                // py is where a circle of this radius crosses the far edge of column i, at (i + 1)
                // pixels from the centre.
                double py = Math.Sqrt(normSqr - Math.Pow((i + 1) * _micronPerPixel, 2));
                // Rows from lessThanOffset down to this index are cut by the boundary within this
                // column and get partial coverage.
                int greaterThanOffset = (int)(py / _micronPerPixel);

                // 2.) second step: antialiasing

                // parameters of a linear function approximating the ring border locally
                double p = 0;
                // y = m·px + n is 0 at px = radiusLast and 1 at px = py, so it rises linearly
                // across the boundary inside this column.
                double m = 1.0 / (py - radiusLast);
                double n = 1 - m * py;

                int j = lessThanOffset;
                for (; j >= greaterThanOffset; --j)
                {
                    double px = j * _micronPerPixel;

                    // generate a parameter of the linear function
                    double y = m * px + n;

                    // Cells below py lie beyond the point where the line reaches 1, so the
                    // fraction is capped there.
                    if (y > 1)
                    {
                        y = 1;
                    }

                    // y - 0.5·(y - p) is the mean of the fractions at both ends of the cell, so
                    // the first term is the trapezoid area between radiusLast and max(py, px). The
                    // second term adds the part below py, which is fully covered. Multiplying by
                    // _pixelPerMicron turns microns into a fraction of one pixel.
                    double value = (radiusLast - Math.Max(py, px)) * (y - 0.5 * (y - p));
                    value += Math.Max(py, px) - px;
                    value *= _pixelPerMicron;

                    // The first index is the row j and the second the column i, both shifted by
                    // halfweight from the centre. In the example, j = 15 reaches index 15 + 15 - 2
                    // = 28 of the 30 cells.
                    template[symmetryOffset + j - halfweight, symmetryOffset + i - halfweight] = (float)value;

                    // The next, lower cell starts where this one ended, at the fraction reached
                    // here.
                    radiusLast = px;
                    p = y;
                }

                // assume full intensity for the remaining pixels without any antialiasing
                for (; j >= 0; --j)
                {
                    // Cells nearer the centre than the boundary crossing get full coverage.
                    template[symmetryOffset + j - halfweight, symmetryOffset + i - halfweight] = 1f;
                }

                // assume the result of the last iteration to be the result of the next one coming
                radiusLast = py;
                // The next column starts its partial range at the row where this one stopped, with
                // radiusLast at py.
                lessThanOffset = greaterThanOffset;
            }

            // 3.) third step: mirror the template over the diagonal

            int corner = size / 2 + halfweight;
            
            // apply the mirroring
            for (int i = 0; i < corner; ++i)
            {
                // corner = size / 2 + halfweight spans the written quadrant including the
                // halfweight shift, so the source indices run from symmetryOffset - halfweight up
                // to size - 1.
                for (int j = 0; j < corner; ++j)
                {
                    float val = template[symmetryOffset + j - halfweight, symmetryOffset + i - halfweight];

                    // write the mirrored result to the mirror location
                    template[symmetryOffset - j - 1 + halfweight, symmetryOffset - i - 1 + halfweight] = val;
                    // Each value goes to its reflection through the centre and to its transposed
                    // cell. Reads and writes share the array, so cells filled by the transpose can
                    // be read again later in the loop.
                    template[symmetryOffset + i - halfweight, symmetryOffset + j - halfweight] = val;
                }
            }

            // debug
            if (DebugConfiguration.Instance.ProduceMakeFiducialTemplateDebugImage)
            {
                string filename = Path.Combine( DebugConfiguration.Instance.TemplateImagesDirectory, "MakeFiducialTemplate.png" );
                // Written only when the debug configuration asks for it; the same file name is
                // overwritten on every call.
                DebugImageCreator.Save( filename, template, true );
            }

            return template;
        }

        /// <summary>
        /// Uses the same column-wise anti-aliasing as MakeFiducialTemplate, but the centre sits at
        /// index 1 instead of the middle and there is no halfweight shift, so only one quadrant is
        /// drawn, and mirroring is a transpose only. At 600 dpi, 1000 microns and 4 pixels give
        /// (int)(11.811 + 4 + 0.5) + 2 = 18 cells per side.
        /// </summary>
        private float[,] MakeHalfFiducialTemplate(double diameter, int markWidthInPixel)
        {
            int size = (int)(0.5 * diameter * _pixelPerMicron + markWidthInPixel + 0.5) + 2;
            float[,] template = new float[size, size];

            // everything else is calculated from here
            double radius = 0.5 * diameter + markWidthInPixel * _micronPerPixel;

            // offset of the center location with respect to the size of the template
            int symmetryOffset = 1;

            // determine the position of the diagonal
            int diagonalPosition = (int)(0.707 * radius / _micronPerPixel);

            // the squared radius is used for comparison to the squared norm of a point
            double normSqr = radius * radius;
            double radiusLast = radius;

            // offset to the point up to which antialiasing is still necessary
            int lessThanOffset = (int)(radiusLast / _micronPerPixel);

            for (int i = 0; i <= diagonalPosition; ++i)
            {
                double py = Math.Sqrt(normSqr - Math.Pow((i + 1) * _micronPerPixel, 2));
                int greaterThanOffset = (int)(py / _micronPerPixel);

                // parameters of a linear function approximating the ring border locally
                double p = 0;
                double m = 1.0 / (py - radiusLast);
                double n = 1 - m * py;

                int j = lessThanOffset;
                for (; j >= greaterThanOffset; --j)
                {
                    double px = j * _micronPerPixel;

                    // generate a parameter of the linear function
                    double y = m * px + n;

                    if (y > 1)
                    {
                        y = 1;
                    }
                    
                    double value = (radiusLast - Math.Max(py, px)) * (y - 0.5 * (y - p));
                    value += Math.Max(py, px) - px;
                    value *= _pixelPerMicron;

                    // Index 1 + j, with j up to the radius in pixels (15 in the example), stays
                    // inside the 18 cells.
                    template[symmetryOffset + j, symmetryOffset + i] = (float)value;

                    radiusLast = px;
                    p = y;
                }

                // assume full intensity for the remaining pixels without any antialiasing
                for (; j >= 0; --j)
                {
                    template[symmetryOffset + j, symmetryOffset + i] = 1f;
                }

                // assume the result of the last iteration to be the result of the next one coming
                radiusLast = py;
                lessThanOffset = greaterThanOffset;
            }

            // 3.) third step: mirror the template over the diagonal

            int corner = (int)(Math.Ceiling(radius * _pixelPerMicron));

            // apply the mirroring
            for (int i = 0; i < corner; ++i)
            {
                // corner = ceil(radius in pixels), 16 in the example, so the copies reach index 16
                // of 18. Only [j, i] to [i, j] is written, with no point reflection.
                for (int j = 0; j < corner; ++j)
                {
                    float val = template[symmetryOffset + j, symmetryOffset + i];

                    // write the mirrored result to the mirror location
                    template[symmetryOffset + i, symmetryOffset + j] = val;
                }
            }

            return template;
        }

        /// <summary>
        /// Adds an anti-aliased band of the given thickness, centred at position in pixels. Cells
        /// keep the larger of their old and new values, so overlapping lines do not add up. A
        /// horizontal band varies along the second index and spans the first index from from to to
        /// inclusive; a vertical band varies along the first index and spans the second. Cell i
        /// covers [i, i + 1), so position 5 with thickness 2 fully covers cells 4 and 5.
        /// </summary>
        private void DrawLine(float[,] template, int from, int to, double position, double thickness, bool vertical)
        {
            if (vertical)
            {
                // For a vertical band the range is counted from the far end of the second index,
                // so 0 maps to GetLength(1) - 1.
                from = template.GetLength(1) - 1 - from;
                to = template.GetLength(1) - 1 - to;
            }

            // Either order of from and to is accepted; the range is always walked upward.
            if(from > to)
            {
                int dummy = to;
                to = from;
                from = dummy;
            }

            if (!vertical)
            {
                // The band is shifted by one so that its overlap with [i - 1, i] below measures
                // cell i.
                double offsetfrom = position - 0.5 * thickness - 1;
                double offsetto = position + 0.5 * thickness - 1;

                for (int i = 0; i < template.GetLength(1); ++i)
                {
                    // offsetstart and offsetstop clamp the band to [i - 1, i], and their
                    // difference is the covered part of cell i, between 0 and 1. For example, a
                    // 2.362 pixel band at 2.5 gives 0.681, 1 and 0.681 for cells 1 to 3.
                    double offsetstart = (double)Math.Max(Math.Min(offsetfrom, i), i - 1);
                    double offsetstop = (double)Math.Max(Math.Min(offsetto, i), offsetstart);

                    float value = (float)(1.0 * (offsetstop - offsetstart));

                    for (int j = from; j <= to; ++j)
                    {
                        template[j, i] = Math.Max(template[j, i], value);
                    }
                }
            }
            else
            {
                double offsetfrom = position - 0.5 * thickness - 1;
                double offsetto = position + 0.5 * thickness - 1;

                for (int i = 0; i < template.GetLength(0); ++i)
                {
                    double offsetstart = (double)Math.Max(Math.Min(offsetfrom, i), i - 1);
                    double offsetstop = (double)Math.Max(Math.Min(offsetto, i), offsetstart);

                    float value = (float)(1.0 * (offsetstop - offsetstart));

                    for (int j = from; j <= to; ++j)
                    {
                        template[i, j] = Math.Max(template[i, j], value);
                    }
                }
            }
        }

        private void DrawLine(float[,] template, double position, double thickness, bool vertical)
        {
            // Spans the whole template: for a vertical band the far-end mapping turns 0 and
            // GetLength(1) - 1 into each other, and the swap in DrawLine restores their order.
            DrawLine(template, 0, template.GetLength(!vertical ? 0 : 1) - 1, position, thickness, vertical);
        }

        private float[,] MakeLineTemplate(double length, double thickness, bool vertical)
        {
            // The length is rounded to pixels, and the cross section is twice the thickness, which
            // leaves background on both sides of the band. At 600 dpi a 500 × 100 micron line
            // gives 12 cells along and (int)(4.724 + 0.5) = 5 across.
            int width = (int)(length * _pixelPerMicron + 0.5);
            double px = thickness * _pixelPerMicron;
            int height = (int)(2 * px + 0.5);

            // Horizontal templates are [length, cross section] and vertical ones the transpose,
            // matching the index that each DrawLine mode varies.
            float[,] template = vertical ? new float[height, width] : new float[width, height];
            // The band is centred at half the cross section, 2.5 in the example, so the coverage
            // comes out as 0.681, 1, 0.681 over cells 1 to 3.
            DrawLine(template, 0.5 * height, px, vertical);

            // debug
            if (DebugConfiguration.Instance.ProduceMakeLineTemplateDebugImage)
            {
                string filename = Path.Combine(DebugConfiguration.Instance.TemplateImagesDirectory, "MakeLineTemplate.png");
                DebugImageCreator.Save(filename, template, true);
            }

            return template;
        }


        private float[,] MakeLinePairTemplate(double length, double thickness, double spacing, bool vertical)
        {

            int width = (int)(length * _pixelPerMicron + 0.5);
            double px = thickness * _pixelPerMicron;
            double py = spacing * _pixelPerMicron;

            int height = (int)(px + py + 0.5);

            float[,] template = vertical ? new float[height, width] : new float[width, height];
            DrawLine(template, 0.5 * (height - py), px, vertical);
            DrawLine(template, 0.5 * (height + py), px, vertical);


            // debug
            if (DebugConfiguration.Instance.ProduceMakeLinePairTemplateDebugImage)
            {
                string filename = Path.Combine(DebugConfiguration.Instance.TemplateImagesDirectory, "MakeLinePairTemplate.png");
                DebugImageCreator.Save(filename, template, true);
            }

            return template;
        }

        private float[,] MakeCrossTemplate(double length, double thickness)
        {
            // A square of the rounded length. Both bands pass through the centre, and the max rule
            // in DrawLine keeps the crossing at full coverage instead of doubling it.
            int width = (int)(length * _pixelPerMicron + 0.5);
            float[,] template = new float[width, width];
            double center = 0.5 * width;
            double px = thickness * _pixelPerMicron;

            DrawLine(template, center, px, false);
            DrawLine(template, center, px, true);

            // debug
            if (DebugConfiguration.Instance.ProduceMakeCrossTemplateDebugImage)
            {
                string filename = Path.Combine(DebugConfiguration.Instance.TemplateImagesDirectory, "MakeCrossTemplate.png");
                DebugImageCreator.Save(filename, template, true);
            }

            return template;
        }

        /// <summary>
        /// Draws two perpendicular bands that cross at the centre of a square template. One arm
        /// reaches from half the length behind the crossing to the template edge; the other spans
        /// half the length on each side. Even orientations draw the long arm in the vertical
        /// DrawLine mode and odd ones in the horizontal mode, and orientations 2 and 3 reverse the
        /// direction the arms extend.
        /// </summary>
        private float[,] MakeSwordTemplate(double length, double thickness, double swordFactor, int orientation)
        {
            // Only the low two bits count, so 5 acts as 1 and -1 as 3.
            orientation &= 3; // limit orientation to [0,3]
            double px = thickness * _pixelPerMicron;
            int width = (int)(length * _pixelPerMicron + 0.5);
            // At 600 dpi a 500 micron length with factor 1.5 gives width 12 and height 18.
            int height = (int)(length * swordFactor * _pixelPerMicron + 0.5);

            bool vertical = (orientation & 1) == 0;

            // must have equally sized templates
            int templatesize = 2 * height - width;
            // templatesize = 2·height - width, which is 24 in the example; the long arm then runs
            // height cells, from 6 to 23.
            float[,] template = new float[templatesize, templatesize];

            // the factor is either +1 or -1 depending on the orientation
            double orientationfactor = Math.Sign(1.5 - orientation);

            // the center is where the lines cross, given by half the template size
            double center = 0.5 * templatesize;
            // orientationfactor is +1 for orientations 0 and 1 and -1 for 2 and 3. The 1e-12 keeps
            // the truncated end off the edge: 12 + 12 would index cell 24 of 24, while 12 +
            // 11.999… truncates to 23.
            double position = 0.5 * width - 1e-12;
            double position2 = 0.5 * templatesize - 1e-12;

            // With orientation 0 in the example, the long arm range is 6 to 23 and the short arm
            // range 6 to 17, both through the centre 12. With orientationfactor -1 the long arm
            // range runs from 17 down to 0, and DrawLine reorders it.
            int segment1position = (int)(center - orientationfactor * position);
            int segment2position = (int)(center + orientationfactor * position2);
            DrawLine(template, segment1position, segment2position, center, px, vertical);

            segment2position = (int)(center + orientationfactor * position);
            DrawLine(template, segment1position, segment2position, center, px, !vertical);

            // debug
            if (DebugConfiguration.Instance.ProduceMakeSwordTemplateDebugImage)
            {
                string filename = Path.Combine(DebugConfiguration.Instance.TemplateImagesDirectory, "MakeSwordTemplate.png");
                DebugImageCreator.Save(filename, template, true);
            }

            return template;
        }


        /// <summary>
        /// Clusters nearby matches and keeps, for each cluster, the match with the highest
        /// Correlation, then converts it to a FeatureResult with Reference added and camera
        /// coordinates. The bins are built right away, but the last grouping and the conversion run
        /// only when the result is enumerated.
        /// </summary>
        private IEnumerable<FeatureResult> SelectBestMatch(IEnumerable<TemplateMatch> matches, int unitSize)
        {
            // put all matches into a position-ordered list. since they can be off by a bit, this is done bin-wise.
            int GetPositionLabel(PointF position)
            {
                // Rounds each coordinate to a bin of unitSize pixels and packs the two as xbin +
                // 65536·ybin, so bins stay distinct while xbin is below 65536. With unitSize 12,
                // position (30, 50) gives bins 3 and 4 and label 262147.
                return (int)(position.X / unitSize + 0.5) + (int)(position.Y / unitSize + 0.5) * 65536;
            }

            // only one branch of a sword features should be detected, so we need to match the best valued of them.
            var groupedMatches = matches.GroupBy(match => GetPositionLabel(match.Position), match => match)
                                        .ToDictionary(n => n.Key, n => n.ToList());
            // neighbouring bins are merged into one cluster
            var possibleClusters = groupedMatches.ToDictionary(n => n.Key, n => n.Key);
            // Each bin relabels its right neighbour (+1), the bin below (+65536) and the diagonal
            // (+65537) to itself. Only one step is taken: a relabelled key holds the last bin that
            // claimed it in groupedMatches' enumeration order, and chains of neighbours are not
            // followed.
            int key;
            foreach (int n in groupedMatches.Select(n => n.Key))
            {
                if (possibleClusters.ContainsKey(key = n + 1)) { possibleClusters[key] = n; }
                if (possibleClusters.ContainsKey(key = n + 65536)) { possibleClusters[key] = n; }
                if (possibleClusters.ContainsKey(key = n + (65536 + 1))) { possibleClusters[key] = n; }
            }
            // Keys that share a label form one cluster; their matches are pooled, and each cluster
            // yields exactly one result, the highest Correlation. Correlation and Scale are not
            // copied into the result.
            var results = possibleClusters.GroupBy(n => n.Value, n => n.Key)
                                 .Select(n => n.SelectMany(clusterKey => groupedMatches[clusterKey]).OrderByDescending(match => match.Correlation).First())
                                 .Select(match =>
                                 {
                                     PointF actualImagePosition = new PointF(match.Position.X + Reference.X, match.Position.Y + Reference.Y);
                                     return new FeatureResult()
                                     {
                                         Orientation = match.Orientation,
                                         ActualImagePosition = actualImagePosition,
                                         ActualCameraPosition = ConvertToCamera(actualImagePosition),
                                     };
                                 });
            return results;
        }

        public IEnumerable<BarcodeResult> FindQRCodes()
        {
            // Lazy: the analyzer is queried when enumeration starts, and again on every new
            // enumeration. Each BarcodeResult is updated in place, first adding Reference to its
            // position and then deriving the camera position from it.
            foreach (BarcodeResult barcode in _imageAnalyzer.FindQRCodes())
            {
                barcode.ActualImagePosition = new PointF(barcode.ActualImagePosition.X + Reference.X, barcode.ActualImagePosition.Y + Reference.Y);
                barcode.ActualCameraPosition = ConvertToCamera(barcode.ActualImagePosition);
                yield return barcode;
            }
        }

        public bool TryFindQRCode(out BarcodeResult barcode)
        {
            // FirstOrDefault stops after the first yielded code, so only that one is shifted by
            // Reference; an empty result gives null and false.
            barcode = FindQRCodes().FirstOrDefault();
            return barcode != null;
        }

        public BarcodeResult FindQRCode()
        {
            if( !TryFindQRCode( out BarcodeResult barcode ) )
            {
                throw new ApplicationException( "Unable to detect any QR code" );
            }

            return barcode;
        }

        /// <summary>
        /// Runs a first match with the template at the nominal diameter, accepting all candidates.
        /// If the mean of their Scale lies strictly between minScale and maxScale, the diameter is
        /// multiplied by it, the match is redone without accepting all candidates, and each new
        /// Scale is multiplied back so that it refers to the nominal size. With the defaults 1.0
        /// and 1.0 the test can never pass, so only the first pass runs.
        /// </summary>
        public IEnumerable<FeatureResult> FindFiducials(
            double diameter, 
            double markWidth,
            double minScale = 1.0, 
            double maxScale = 1.0)
        {
            double templateDiameter = diameter;
            // The mark width is converted to pixels and rounded once; the rescaled pass keeps this
            // width and changes only the diameter.
            int templateMarkWidthInPixel = (int)Math.Round(ConvertToPixel(markWidth));
            MakeFiducialTemplate(templateDiameter, templateMarkWidthInPixel, out float[,] template, out float[,] rotatedTemplate);

            List<FeatureResult> results = FeatureMatch(template, rotatedTemplate, true);

            // if the fiducial match could be succesfully located,
            // perform a second step of position improvement and check the scale.
            if (results.Count != 0)
            {
                // The mean covers hits of the plain and the reversed template alike.
                double scale = results.Average(n => n.Scale);
                // Example: minScale 0.9, maxScale 1.1 and a mean scale of 1.05 redo the match with
                // 1050 microns for a 1000 micron diameter, and a second-pass scale of 0.98 is
                // reported as 1.029. A mean outside the range keeps the first-pass results.
                if(minScale < scale && scale < maxScale)
                {
                    // rescale the template and redo the match
                    templateDiameter *= scale;
                    MakeFiducialTemplate(templateDiameter, templateMarkWidthInPixel, out template, out rotatedTemplate);
                    results = FeatureMatch(template, rotatedTemplate, false);
                    if(results.Count == 0)
                    {
                        // A rescaled pass that finds nothing gives an empty list, even though the
                        // first pass had results.
                        return new List<FeatureResult>();
                    }
                    // rescale the scales respectively
                    foreach(FeatureResult fr in results)
                    {
                        fr.Scale *= scale;
                    }
                }
            }
            return results;
        }


        /// <summary>
        /// Lazy iterator: the horizontal template is built and matched first, and the vertical one
        /// only when enumeration gets past all horizontal hits. Matches of the vertical template
        /// get a quarter turn added to their orientation, and every position gets Reference added
        /// before the camera conversion.
        /// </summary>
        public IEnumerable<FeatureResult> FindLines(double length, double thickness)
        {
            // make templates for all 2 orientations 
            for (int iteration = 0; iteration < 2; ++iteration)
            {
                // in this loop we have a template pointing horizontally (iteration==0) and vertically (iteration==1)
                bool vertical = iteration != 0;

                // make the template
                float[,] template = MakeLineTemplate(length, thickness, vertical);

                // iterate over all matches of the current template orientation
                foreach (TemplateMatch match in _imageAnalyzer.FindShapes(template, false))
                {
                    // rotate the match as necessary
                    PointF actualImagePosition = new PointF(match.Position.X + Reference.X, match.Position.Y + Reference.Y);
                    yield return new FeatureResult()
                    {
                        Orientation = match.Orientation + 0.5 * Math.PI * iteration,
                        ActualImagePosition = actualImagePosition,
                        ActualCameraPosition = ConvertToCamera(actualImagePosition),
                    };
                }

            }
        }

        /// <summary>
        /// Same two-orientation scheme as FindLines, using the line-pair template; Scale and
        /// Correlation of the matches are not carried over.
        /// </summary>
        public IEnumerable<FeatureResult> FindLinePairs(double length, double thickness, double spacing)
        {
            // make templates for all 2 orientations 
            for (int iteration = 0; iteration < 2; ++iteration)
            {
                // in this loop we have a template pointing horizontally (iteration==0) and vertically (iteration==1)
                bool vertical = iteration != 0;

                // make the template
                float[,] template = MakeLinePairTemplate(length, thickness, spacing, vertical);

                // iterate over all matches of the current template orientation
                foreach (TemplateMatch match in _imageAnalyzer.FindShapes(template, false))
                {
                    // rotate the match as necessary
                    PointF actualImagePosition = new PointF(match.Position.X + Reference.X, match.Position.Y + Reference.Y);
                    yield return new FeatureResult()
                    {
                        Orientation = match.Orientation + 0.5 * Math.PI * iteration,
                        ActualImagePosition = actualImagePosition,
                        ActualCameraPosition = ConvertToCamera(actualImagePosition),
                    };
                }

            }
        }

        /// <summary>
        /// One template serves every orientation, so the analyzer's orientation is passed through
        /// unchanged; enumeration is lazy.
        /// </summary>
        public IEnumerable<FeatureResult> FindCrosses(double length, double thickness)
        {
            // make the template
            float[,] template = MakeCrossTemplate(length, thickness);

            // iterate over all matches of the template
            foreach (TemplateMatch match in _imageAnalyzer.FindShapes(template, false))
            {
                PointF actualImagePosition = new PointF(match.Position.X + Reference.X, match.Position.Y + Reference.Y);
                yield return new FeatureResult()
                {
                    Orientation = match.Orientation,
                    ActualImagePosition = actualImagePosition,
                    ActualCameraPosition = ConvertToCamera(actualImagePosition),
                };
            }
        }
        
        /// <summary>
        /// Unlike the other finders, this one runs eagerly and returns a list. unitSize is the
        /// sword length in pixels (12 at 600 dpi for 500 microns) and sets the bin size used to
        /// merge nearby matches. Orientations 0 and 2 form one group and 1 and 3 another, so
        /// best-match selection never compares hits across the two groups.
        /// </summary>
        public IEnumerable<FeatureResult> FindSwords(double length, double thickness)
        {
            List<FeatureResult> results = new List<FeatureResult>();

            // Passed to MakeSwordTemplate, where it makes the long arm 1.5 times the length.
            double swordLengthFactor = 1.5;
            int unitSize = (int)(length * _pixelPerMicron + 0.5);

            // AddRange enumerates SelectBestMatch's deferred query here, so the camera conversion
            // happens during this call.
            results.AddRange(FindSwordsInDirection(length, thickness, new[] { 0, 2 }, swordLengthFactor, unitSize));
            results.AddRange(FindSwordsInDirection(length, thickness, new[] { 1, 3 }, swordLengthFactor, unitSize));

            return results;
        }

        // note: helper method
        private IEnumerable<FeatureResult> FindSwordsInDirection(double length, double thickness, int[] orientations, double swordLengthFactor, int unitSize)
        {
            // Collects the matches for each given orientation into one list before clustering, so
            // hits from both orientations of a pair can fall into the same cluster.
            List<TemplateMatch> results = new List<TemplateMatch>();
            // create templates for all given orientations
            foreach (int orientation in orientations)
            {
                // make the template
                float[,] template = MakeSwordTemplate(length, thickness, swordLengthFactor, orientation);

                // iterate over all matches of the current template orientation
                results.AddRange(_imageAnalyzer.FindShapes(template, false)
                .Select(n =>
                {
                    // Adds a quarter turn per orientation step (π for orientation 2) to the
                    // match's orientation before it is returned; AddRange enumerates the query at
                    // once, so this runs once per match.
                    n.Orientation += 0.5 * Math.PI * orientation;
                    return n;
                })
                );
            }

            return SelectBestMatch(results, unitSize);
        }

        /// <summary>
        /// minDiameter and maxDiameter are passed to the analyzer without unit conversion; only the
        /// resulting positions get Reference added and camera conversion.
        /// </summary>
        public IEnumerable<FeatureResult> FindDots(double minDiameter, double maxDiameter)
        {
            // iterate over all matches
            foreach (TemplateMatch match in _imageAnalyzer.FindDot(minDiameter, maxDiameter))
            {
                PointF actualImagePosition = new PointF(match.Position.X + Reference.X, match.Position.Y + Reference.Y);
                yield return new FeatureResult()
                {
                    Orientation = match.Orientation,
                    ActualImagePosition = actualImagePosition,
                    ActualCameraPosition = ConvertToCamera(actualImagePosition),
                };
            }
        }
        #endregion



        /// <summary>
        /// Called by Open, so each image starts from the identity in both directions.
        /// </summary>
        public void ResetTransform()
        {
            Camera2WorkspaceTransform.SetIdentity();
            Workspace2CameraTransform.SetIdentity();
        }

        private void Swap(ref int a, ref int b)
        {
            int dummy = a;
            a = b;
            b = dummy;
        }

        /// <summary>
        /// Backtracking generator: at each index every remaining element is swapped in, the rest is
        /// permuted recursively, and the swap is undone, so option is back in its original order on
        /// return. A copy is stored at each leaf because option itself keeps changing. n elements
        /// give n! copies, 6 for 3.
        /// </summary>
        private void Permutate(List<int[]> permutations, int[] option, int index)
        {
            if(index == option.Length)
            {
                permutations.Add(option.Clone() as int[]);
                return;
            }

            for(int i = index; i < option.Length; ++i)
            {
                Swap(ref option[index], ref option[i]);
                Permutate(permutations, option, index + 1);
                Swap(ref option[index], ref option[i]);
            }
        }

        private List<int[]> CompileAllMappings(int count)
        {
            // the identity represents the identity mapping: basically 
            // create a list [0, 1, 2, ..., count - 1]
            int[] identity = Enumerable.Range(0, count).ToArray();

            // For count 3 the list holds [0,1,2], [0,2,1], [1,0,2], [1,2,0], [2,1,0] and [2,0,1],
            // in that order.
            List<int[]> permutations = new List<int[]>();
            Permutate(permutations, identity, 0);
            return permutations;
        }

        /// <summary>
        /// Assigns each fiducial the expected workspace position that the private overload picks
        /// for it. fiducials is enumerated twice and must give the same items in the same order
        /// both times. Exactly three expected positions are required, and the mapped array has
        /// three entries, so a fourth fiducial runs past its end.
        /// </summary>
        public void MapExpectedPositions(IEnumerable<FeatureResult> fiducials, IEnumerable<dvec2> expectedWorkspacePositions, bool isMirrored)
        {
            // Deferred: the camera positions are read when the overload's ToArray runs.
            var actualPositions = fiducials.Select(n => n.ActualCameraPosition);
            var mappedExpectedPositions = MapExpectedPositions(actualPositions, 
                                                               expectedWorkspacePositions,
                                                               isMirrored).ToArray();

            int position = 0;
            foreach(FeatureResult fiducial in fiducials)
            {
                fiducial.ExpectedWorkspacePosition = mappedExpectedPositions[position++];
            }
        }

        /// <summary>
        /// Matches three detected points to three expected ones by shape. For each detected point j
        /// it records the dot product of the edges to its cyclic neighbours and the direction they
        /// turn. Every permutation of the expected points is scored by the same properties at
        /// permutation[j]: it is rejected when any turn differs, and otherwise scored by the summed
        /// dot-product differences. The expected points come back in the best permutation's order,
        /// so result j belongs to detected point j.
        /// </summary>
        private IEnumerable<dvec2> MapExpectedPositions(IEnumerable<dvec2> actualPositions, IEnumerable<dvec2> expectedPositions, bool isMirrored)
        {
            // for every fiducial, the vectors pointing to its previous and next neighbour
            // define its orientation (CW or CCW) and their scalar product.

            int count = expectedPositions.Count();
            // Only the expected count is checked, and because this is an iterator, the exception
            // surfaces on enumeration.
            if(count != 3)
            {
                throw new NotSupportedException($"Cannot map the positions: the number of fiducials (={count}) must be 3");
            }

            // Detected and expected dot products are multiplied by the same 1e-6: two parallel
            // 50000 micron edges give 2.5e9 × 1e-6 = 2500.
            const double factor = 1e-6;
            // isMirrored flips the detected turn direction, so a mirrored image is compared
            // against the expected layout with its handedness reversed.
            var featureProps = Enumerable.Range(0, count)
                .Select(idx => new
                {
                    prev = actualPositions.ElementAt((idx + count - 1) % count),
                    curr = actualPositions.ElementAt(idx),
                    next = actualPositions.ElementAt((idx + 1) % count),
                })
                .Select(n => new { a = n.prev - n.curr, b = n.next - n.curr })
                .Select(n => new
                {
                    scalar = (n.a.x * n.b.x + n.a.y * n.b.y) * factor,
                    isCCW = (n.a.x * n.b.y - n.a.y * n.b.x > 0) ^ isMirrored
                }).ToArray();


            // permutate all combinations
            List<int[]> permutations = CompileAllMappings(count);

            // compile all possbile mappings from the perspective of the expected positions
            double min_deviation = double.MaxValue;
            int[] best_option = null;
            // For points not on one line, the three cyclic orders of the expected triangle share
            // one turn direction and the three reversed orders share the other, so exactly three
            // permutations pass the turn test and the dot products choose among them.
            foreach (var permutation in permutations)
            {
                double deviation = 0;
                for (int j = 0; j < permutation.Length; ++j)
                {
                    // calculate the deviation from the ideal feature property values
                    dvec2 prev = expectedPositions.ElementAt(permutation[(j + count - 1) % count]);
                    dvec2 curr = expectedPositions.ElementAt(permutation[j]);
                    dvec2 next = expectedPositions.ElementAt(permutation[(j + 1) % count]);
                    dvec2 a = prev - curr;
                    dvec2 b = next - curr;
                    bool isCCW = ((a.x * b.y - a.y * b.x) > 0);
                    if(isCCW != featureProps[j].isCCW)
                    {
                        // NaN marks the permutation as rejected, and the loop stops early.
                        deviation = double.NaN;
                        break;
                    }

                    double scalar = a.x * b.x + a.y * b.y;
                    scalar *= factor;
                    deviation += Math.Abs(scalar - featureProps[j].scalar);
                }

                // invalidate permutations with wrongly ordered positions
                if (double.IsNaN(deviation))
                {
                    continue;
                }

                // collect the best option
                if(deviation < min_deviation)
                {
                    min_deviation = deviation;
                    best_option = permutation;
                }
            }

            // If every permutation was rejected, best_option is still null and this loop throws
            // NullReferenceException. On a tie the earlier permutation is kept, because the
            // comparison is strict.
            foreach(int position in best_option)
            {
                yield return expectedPositions.ElementAt(position);
            }
        }

        /// <summary>
        /// Walks both closed polygons in step and, at each vertex, takes the cross product of the
        /// previous edge direction with the current one. A turn counts only when that product
        /// exceeds 0.25882, so straight runs and turns the other way look the same. It returns true
        /// at the first vertex where the detected and expected flags differ, and false if none
        /// does. The expected sequence must hold at least as many points as the detected one.
        /// </summary>
        private static bool IsMirrored( IEnumerable<dvec2> actualPositions, IEnumerable<dvec2> expectedPositions )
        {
            int count = actualPositions.Count();
            dvec2 prev = actualPositions.ElementAt( count - 1 );
            // The crosscheck vectors start at zero, so the first step gives product 0 in both
            // sequences and never reports a mirror.
            dvec2 prev_crosscheck = new dvec2();
            dvec2 prevExpected = expectedPositions.ElementAt( count - 1 );
            dvec2 prevExpected_crosscheck = new dvec2();
            for( int i = 0; i < count; ++i )
            {
                dvec2 curr = actualPositions.ElementAt( i );
                dvec2 currDelta = curr - prev;
                // Edges are normalised, so the cross product is the sine of the turn angle and the
                // threshold does not depend on edge length.
                currDelta = currDelta.NormalizedSafe;
                double product = prev_crosscheck.x * currDelta.y - prev_crosscheck.y * currDelta.x;
                bool isClockwise = Math.Abs( product ) > 0.25882 && product > 0;
                dvec2 currExpected = expectedPositions.ElementAt( i );
                dvec2 currExpectedDelta = currExpected - prevExpected;
                currExpectedDelta = currExpectedDelta.NormalizedSafe;
                product = prevExpected_crosscheck.x * currExpectedDelta.y - prevExpected_crosscheck.y * currExpectedDelta.x;
                bool isClockwiseExpected = Math.Abs( product ) > 0.25882 && product > 0;
                bool isMirrored = isClockwise ^ isClockwiseExpected;
                if( isMirrored )
                    return true;

                prev = curr;
                prev_crosscheck = currDelta;
                prevExpected = currExpected;
                prevExpected_crosscheck = currExpectedDelta;
            }

            return false;
        }

        /// <summary>
        /// Fills a starting point for the solvers. The rotation is the mean angle difference
        /// between matching edges of the two closed polygons, and the translation is the mean of
        /// transformed_i minus original_i rotated by that angle through a Transform2D. The vector
        /// gets tx, ty and the angle in its first three entries and, when it has five, scales of 1
        /// and 1.
        /// </summary>
        private static void CalculateInitialGuess( 
            Vector<double> initialGuess, 
            IEnumerable<dvec2> originalPositions, 
            IEnumerable<dvec2> transformedPositions )
        {
            //
            // let's calculate the average angle between the edges of the
            // original and the transformed positions, which represents
            // the rotation of the initial guess
            //
            double totalRotationAngle = 0;
            dvec2 prev_workSpace = originalPositions.Last();
            dvec2 prev_camera = transformedPositions.Last();
            int count = originalPositions.Count();
            for (int i = 0; i < count; ++i)
            {
                dvec2 curr_workSpace = originalPositions.ElementAt( i );
                dvec2 delta_workSpace = curr_workSpace - prev_workSpace;

                dvec2 curr_camera = transformedPositions.ElementAt( i );
                dvec2 delta_camera = curr_camera - prev_camera;

                // Angle is the direction of a dvec2. Differences above 2.0 are shifted down by 2π
                // and those at or below -2.0 up by 2π; for example, an edge at 3.0 radians against
                // one at -3.0 gives 6.0, which becomes 6.0 - 2π = -0.283.
                double deltaRotationAngle = delta_workSpace.Angle - delta_camera.Angle;
                while( deltaRotationAngle > 2.0 )
                    deltaRotationAngle -= 2.0 * Math.PI;
                while( deltaRotationAngle <= -2.0 )
                    deltaRotationAngle += 2.0 * Math.PI;
                // Subtracting makes the sum the angle of the transformed edges minus that of the
                // original ones, which is the rotation taking the originals onto the transformed
                // points.
                totalRotationAngle -= deltaRotationAngle;

                prev_workSpace = curr_workSpace;
                prev_camera = curr_camera;
            }
            totalRotationAngle /= count;

            //
            // we have to apply this rotation as follows:
            //
            //        R = [[cos(a), -sin(a)]
            //             [sin(a),  cos(a)]]
            //
            // and the translation is the average of:
            //
            //        t_i = u_i - R v_i
            //
            Transform2D rotationDummy = new Transform2D();
            rotationDummy.Rotate(totalRotationAngle);
            dvec2 guessTranslation = new dvec2();
            for (int i = 0; i < count; ++i)
            {
                dvec2 workSpace = originalPositions.ElementAt(i);
                // Accumulates transformed_i - R·original_i; for originals already rotated and
                // shifted by (10, 20), each term is (10, 20), and so is the mean.
                guessTranslation = guessTranslation - (rotationDummy.Transform(workSpace) - transformedPositions.ElementAt(i));
            }
            guessTranslation /= count;


            //
            // and the initial guess is:
            //
            initialGuess[0] = guessTranslation.x;
            initialGuess[1] = guessTranslation.y;
            initialGuess[2] = totalRotationAngle;
            if( initialGuess.Count >= 5 )
            {
                initialGuess[3] = 1.0;
                initialGuess[4] = 1.0; 
            }
        }

        /// <summary>
        /// Least-squares fit of a rotation a and a translation t with R(a)·original + t ≈
        /// transformed, solved by Math.NET's Newton-type minimiser with the analytic gradient and
        /// Hessian, tolerance 1e-8 and at most 1000 iterations. initialGuess must have three
        /// entries and is changed in place.
        /// </summary>
        internal static TransformationResult EstimateRigidTransformation(
            IEnumerable<dvec2> originalPositions,
            IEnumerable<dvec2> transformedPositions,
            Vector<double> initialGuess)
        {
            if (initialGuess.Count != 3)
            {
                throw new ArgumentException($"Initial guess has wrong dimensions. Expected an input with {3} dimensions. The provided input has {initialGuess.Count} dimensions.");
            }



            // apply the factor naively without solving the non-linear problem
            const double factor = 1e-5;
            // The positions and the translation guess are scaled by 1e-5, so a translation of
            // 100000 microns becomes 1; a uniform scale leaves the angle unchanged. The result's
            // translation is divided back below.
            initialGuess[0] *= factor;
            initialGuess[1] *= factor;
            originalPositions = originalPositions.Select(n => factor * n);
            // Select is deferred and re-runs on each ElementAt inside the objective, so every
            // evaluation scales the points again.
            transformedPositions = transformedPositions.Select(n => factor * n);



            // pre-define the resulting objects
            Vector<double> gradient = Vector<double>.Build.Dense(3);
            // Created once and cleared at the start of every evaluation; each call returns the
            // same instances.
            Matrix<double> hessian = Matrix<double>.Build.Dense(3, 3);

            // minimize the error metric expressed as the difference of
            // transformed positions (by a matrix) to expected postions
            int count = originalPositions.Count();
            Vector<double> result = FindMinimum.OfFunctionGradientHessian(
                input =>
                {
                    // trig functions from the rotation factor
                    double offset_x = input[0];
                    double offset_y = input[1];
                    double cosine = Math.Cos(input[2]);
                    double sine = Math.Sin(input[2]);

                    double deviation_total = 0.0;
                    gradient.Clear();
                    hessian.Clear();

                    for (int i = 0; i < count; ++i)
                    {
                        dvec2 workspacePosition = transformedPositions.ElementAt(i);
                        dvec2 cameraPosition = originalPositions.ElementAt(i);

                        // the residuals are:
                        //   axx = tx + xi cos(a) - yi sin(a) - ui
                        //   ayy = ty + xi sin(a) + yi cos(a) - vi
                        double axx = cosine * cameraPosition.x - sine * cameraPosition.y + offset_x;
                        // axx and ayy are the residuals of one point pair; their squares add to
                        // the objective.
                        axx -= workspacePosition.x;
                        double ayy = sine * cameraPosition.x + cosine * cameraPosition.y + offset_y;
                        ayy -= workspacePosition.y;
                        deviation_total += axx * axx + ayy * ayy;

                        // the gradient of the squared residuals with respect to tx and ty
                        gradient[0] += 2 * axx;
                        gradient[1] += 2 * ayy;

                        // and with respect to a
                        double dxda = -sine * cameraPosition.x - cosine * cameraPosition.y;
                        double dyda = cosine * cameraPosition.x - sine * cameraPosition.y;
                        // dxda and dyda are the derivatives of the rotated point with respect to
                        // a, and the chain rule gives 2·residual·derivative.
                        gradient[2] += 2 * axx * dxda + 2 * ayy * dyda;

                        // the Hessian of the squared residuals (upper triangle)
                        double dxdaa = -cameraPosition.x * cosine + cameraPosition.y * sine;
                        // Second derivatives of the rotated point with respect to a, used in the
                        // angle term of the Hessian.
                        double dyday = -cameraPosition.x * sine - cameraPosition.y * cosine;
                        // Entry [0, 1] stays 0, because the x and y residuals depend on tx and ty
                        // separately.
                        hessian[0, 0] += 2;
                        hessian[0, 2] += 2 * dxda;
                        hessian[1, 1] += 2;
                        hessian[1, 2] += 2 * dyda;
                        hessian[2, 2] += 2 * (dxda * dxda + axx * dxdaa + dyda * dyda + ayy * dyday);
                    }

                    // Only the upper triangle is accumulated; copying it down makes the Hessian
                    // symmetric before it is returned.
                    hessian[1, 0] = hessian[0, 1];
                    hessian[2, 0] = hessian[0, 2];
                    hessian[2, 1] = hessian[1, 2];

                    return (deviation_total, gradient, hessian);
                }, 
                initialGuess, 
                1e-8, 
                1000);
            
            // revert the factor in the projected values
            result[0] /= factor;
            // Undoes the 1e-5 scaling of the translation; the angle needs no correction.
            result[1] /= factor;

            return new TransformationResult(new dvec2(result[0], result[1]), result[2]);
        }

        /// <summary>
        /// Fits per-axis scales S on top of the rigid model, S ⊙ (R(a)·original + t) ≈ transformed,
        /// with a bound-constrained minimiser that uses only the gradient. The translation sits
        /// inside the scale, which is why PrependTransformation multiplies it by S. initialGuess
        /// must have five entries and is scaled in place.
        /// </summary>
        internal static TransformationResult EstimateScaledRigidTransformation(
            IEnumerable<dvec2> originalPositions,
            IEnumerable<dvec2> transformedPositions,
            Vector<double> initialGuess)
        {
            if (initialGuess.Count != 5)
            {
                throw new ArgumentException($"Initial guess has wrong dimensions. Expected an input with {5} dimensions. The provided input has {initialGuess.Count} dimensions.");
            }

            // apply the factor naively without solving the non-linear problem
            const double factor = 1e-5;
            initialGuess[0] *= factor;
            initialGuess[1] *= factor;
            originalPositions = originalPositions.Select(n => factor * n);
            transformedPositions = transformedPositions.Select(n => factor * n);



            //
            // since scaling is involved we defined some constraints to the
            // parameters accordingly
            //
            Vector<double> constraintMin = Vector<double>.Build.Dense(5);
            Vector<double> constraintMax = Vector<double>.Build.Dense(5);
            constraintMin[0] = double.MinValue;
            constraintMax[0] = double.MaxValue;
            constraintMin[1] = double.MinValue;
            constraintMax[1] = double.MaxValue;
            constraintMin[2] = double.MinValue;
            constraintMax[2] = double.MaxValue;
            // Both scales are held at 0.6 or more; the translation and angle are unbounded.
            constraintMin[3] = 0.6;
            constraintMax[3] = double.MaxValue;
            constraintMin[4] = 0.6;
            constraintMax[4] = double.MaxValue;




            // minimize the error metric expressed as the difference of
            // transformed positions (by a matrix) to expected postions
            int count = originalPositions.Count();
            // The arguments after the bounds and the guess are the minimiser's three tolerances
            // and its limit of 1000 iterations.
            Vector<double> result = FindMinimum.OfFunctionGradientConstrained(
                input =>
                {
                    double deviation_total = 0.0;
                    Vector<double> gradient = Vector<double>.Build.Dense(5);

                    for (int i = 0; i < count; ++i)
                    {
                        // Here the originals are read into workspacePosition and the transformed
                        // points into cameraPosition, the reverse of the rigid fit's naming;
                        // either way the model maps the first onto the second.
                        dvec2 workspacePosition = originalPositions.ElementAt(i);
                        dvec2 cameraPosition = transformedPositions.ElementAt(i);

                        // trig functions from the rotation factor
                        double offset_x = input[0];
                        double offset_y = input[1];
                        double cosine = Math.Cos(input[2]);
                        double sine = Math.Sin(input[2]);
                        double scale_x = input[3];
                        double scale_y = input[4];

                        // the residuals are:
                        //   axx = Sx (tx + xi cos(a) - yi sin(a)) - ui
                        //   ayy = Sy (ty + xi sin(a) + yi cos(a)) - vi
                        double axx = scale_x * (cosine * workspacePosition.x - sine * workspacePosition.y + offset_x);
                        axx -= cameraPosition.x;
                        double ayy = scale_y * (sine * workspacePosition.x + cosine * workspacePosition.y + offset_y);
                        ayy -= cameraPosition.y;
                        deviation_total += axx * axx + ayy * ayy;

                        // the partial derivatives of the residuals with respect to tx, ty, a, Sx and Sy
                        double daxx_dtx = scale_x;
                        double dayy_dty = scale_y;
                        double daxx_da = -scale_x * sine * workspacePosition.x - scale_x * cosine * workspacePosition.y;
                        double dayy_da = scale_y * cosine * workspacePosition.x - scale_y * sine * workspacePosition.y;
                        // The derivative of each residual with respect to its own scale is the
                        // unscaled rotated-and-shifted point; x residuals do not depend on Sy, nor
                        // y residuals on Sx.
                        double daxx_dsx = cosine * workspacePosition.x - sine * workspacePosition.y + offset_x;
                        double dayy_dsy = sine * workspacePosition.x + cosine * workspacePosition.y + offset_y;


                        gradient[0] += 2 * axx * daxx_dtx;
                        gradient[1] += 2 * ayy * dayy_dty;
                        gradient[2] += 2 * axx * daxx_da
                                     + 2 * ayy * dayy_da;
                        gradient[3] += 2 * axx * daxx_dsx;
                        gradient[4] += 2 * ayy * dayy_dsy;
                    }

                    return (deviation_total, gradient);
                },
                constraintMin,
                constraintMax,
                initialGuess,
                1e-6,
                1e-5,
                1e-5,
                1000);

            // revert the factor in the projected values
            result[0] /= factor;
            result[1] /= factor;

            // The translation is divided by 1e-5 back to microns; the scales are ratios and need
            // no correction.
            return new TransformationResult(new dvec2(result[0], result[1]), result[2], new dvec2(result[3], result[4]));
        }

        /// <summary>
        /// Linear least squares for a full affine map u = t1·x + t2·y + t5, v = t3·x + t4·y + t6,
        /// with two rows per point. The pseudo-inverse gives the least-squares solution of smallest
        /// norm, so fewer than three non-collinear points still produce an answer, though not a
        /// unique fit. A pure shift by (10, 20) returns [1, 0, 0, 1, 10, 20].
        /// </summary>
        private static double[] EstimateGeneralTransformation(IEnumerable<dvec2> originalPositions, IEnumerable<dvec2> transformedPositions)
        {
            int count = originalPositions.Count();
            Matrix<double> A = Matrix<double>.Build.Dense(count * 2, 6); // 6 unknowns
            Vector<double> B = Vector<double>.Build.Dense(count * 2);
            for (int i = 0, idx = 0; i < count; ++i)
            {
                // workspace = transformationMatrix * camera, where:
                //        
                //    workspace = [u1 .. un]
                //                [v1 .. vn],
                //
                //    camera    = [x1 .. xn]
                //                [y1 .. yn],
                //
                //    transformationMatrix = [t1 t2 t5]
                //                           [t3 t4 t6],
                //
                //  note that for the scaling and rigid transformation alike matrices
                //  will have [t5 t6] = [tx ty] respectively, and [t1 t2 t3 t4], will
                //  have different linearly dependent properties.
                dvec2 workspacePosition = transformedPositions.ElementAt(i);
                dvec2 cameraPosition = originalPositions.ElementAt(i);

                // set up the rows:
                //
                //       [xi yi 0  0  1  0] t = ui
                //       [0  0  xi yi 0  1] t = vi
                //
                A[idx, 0] = cameraPosition.x;
                A[idx, 1] = cameraPosition.y;
                A[idx, 4] = 1.0;
                B[idx] = workspacePosition.x;
                ++idx;
                A[idx, 2] = cameraPosition.x;
                A[idx, 3] = cameraPosition.y;
                A[idx, 5] = 1.0;
                B[idx] = workspacePosition.y;
                ++idx;
            }

            // moore-penrose inverse
            var result = A.PseudoInverse() * B;
            // The entries are t1 to t6 in the order of the rows above, the layout that
            // PrependTransformation(double[]) reads.
            return result.AsArray();
        }

        /// <summary>
        /// Composes the given affine map after the current Camera2WorkspaceTransform: the new
        /// matrix is T·M and the new translation is T·t + (t5, t6), so a camera point goes through
        /// the old map first. Each column is read before it is written, which keeps the in-place
        /// update correct, and Workspace2CameraTransform is then rebuilt as the inverse. The
        /// indexer [k] addresses the translation and [r, c] the matrix.
        /// </summary>
        private void PrependTransformation( double[] items )
        {
            // scalar/ vector calculation
            double t1 = items[0];
            double t2 = items[1];
            double t3 = items[2];
            double t4 = items[3];
            double t5 = items[4];
            double t6 = items[5];

            // translational part
            double ut = t1 * Camera2WorkspaceTransform[0] + t2 * Camera2WorkspaceTransform[1];
            double vt = t3 * Camera2WorkspaceTransform[0] + t4 * Camera2WorkspaceTransform[1];
            // The translation is updated from the old translation only, so doing it before the
            // matrix columns does not change the result.
            Camera2WorkspaceTransform[0] = ut + t5;
            Camera2WorkspaceTransform[1] = vt + t6;

            // first column
            double r11 = t1 * Camera2WorkspaceTransform[0, 0] + t2 * Camera2WorkspaceTransform[1, 0];
            double r21 = t3 * Camera2WorkspaceTransform[0, 0] + t4 * Camera2WorkspaceTransform[1, 0];
            Camera2WorkspaceTransform[0, 0] = r11;
            Camera2WorkspaceTransform[1, 0] = r21;

            // second column
            double r12 = t1 * Camera2WorkspaceTransform[0, 1] + t2 * Camera2WorkspaceTransform[1, 1];
            double r22 = t3 * Camera2WorkspaceTransform[0, 1] + t4 * Camera2WorkspaceTransform[1, 1];
            Camera2WorkspaceTransform[0, 1] = r12;
            Camera2WorkspaceTransform[1, 1] = r22;

            // update
            Workspace2CameraTransform = Camera2WorkspaceTransform.Inverse();
        }
        private void PrependTransformation(TransformationResult result, bool flipX)
        {
            double mirror = flipX ? -1.0 : 1.0;

            double[] items = new double[6];
            // Builds S·R·diag(mirror, 1): the mirror multiplies the first column, matching the
            // negated x of the positions the fit was made on. Rows are scaled by Sx and Sy, and so
            // is the translation, since the scaled model applies S after the shift.
            items[0] = result.Scale.x * Math.Cos(result.Rotation) * mirror;
            items[1] = -result.Scale.x * Math.Sin(result.Rotation);
            items[2] = result.Scale.y * Math.Sin(result.Rotation) * mirror;
            items[3] = result.Scale.y * Math.Cos(result.Rotation);
            items[4] = result.Scale.x * result.Offset.x;
            items[5] = result.Scale.y * result.Offset.y;

            PrependTransformation( items );
        }

        /// <summary>
        /// Runs every camera position through the current composed Camera2WorkspaceTransform and
        /// throws ArithmeticException at the first one whose distance to its expected position
        /// exceeds maximumError. ElementAt re-enumerates the inputs at each step, so they must give
        /// the same order every time.
        /// </summary>
        private void CheckTransformation(IEnumerable<dvec2> actualCameraPositions, IEnumerable<dvec2> expectedWorkspacePositions, double maximumError)
        {
            for (int i = 0; i < actualCameraPositions.Count(); ++i)
            {
                dvec2 actualCameraPosition = actualCameraPositions.ElementAt(i);
                dvec2 transformedPosition = ConvertToWorkspace(actualCameraPosition);
                dvec2 expectedWorkspacePosition = expectedWorkspacePositions.ElementAt(i);

                // determine the point deviation
                dvec2 deviation = transformedPosition - expectedWorkspacePosition;
                // The distance is the Euclidean length in workspace units; a deviation exactly
                // equal to maximumError passes.
                if (deviation.Length > maximumError)
                {
                    string message = "Could not successfully match the detected features with their expected positions:\n";
                    message += $"The feature's camera coordinate X={actualCameraPosition.x:F1} Y={actualCameraPosition.y:F1} is transformed to X={transformedPosition.x:F1} Y={transformedPosition.y:F1}, ";
                    message += $"which deviates from the expected X={expectedWorkspacePosition.x:F1} Y={expectedWorkspacePosition.y:F1} by {deviation.Length:F1} and thus exceeds the limit of {maximumError:F1}";
                    throw new ArithmeticException(message);
                }
            }
        }

        /// <summary>
        /// Fits and composes a rigid transform, or with addScaling a per-axis scaled one. A
        /// mirrored layout is handled by negating camera x before fitting and putting the same flip
        /// into the composed matrix. The check afterwards uses the original camera positions,
        /// because the flip is then part of the transform.
        /// </summary>
        public TransformationResult UpdateRigidTransformation(
            IEnumerable<dvec2> actualCameraPositions, 
            IEnumerable<dvec2> expectedWorkspacePositions,
            double maximumError,
            bool addScaling = false)
        {
            int count = actualCameraPositions.Count();
            // Checked before any fitting, so a mismatch leaves the transforms untouched.
            if (count != expectedWorkspacePositions.Count())
            {
                throw new ArgumentException($"Cannot update the transformation: the number of camera positions (={count}) does not match the number of expected workspace positions (={expectedWorkspacePositions.Count()})");
            }

            // the touchy part is, that we need to cross-check whether the
            // given workspace positions are mirrored themselves.
            bool isMirrored = IsMirrored(actualCameraPositions, expectedWorkspacePositions);

            // mirrored positions are flipped before the estimation
            IEnumerable<dvec2> actualPositions = isMirrored
                ? actualCameraPositions.Select(p => new dvec2(-p.x, p.y))
                : actualCameraPositions;

            // guess the initial values and solve the transformation
            Vector<double> initialGuess = Vector<double>.Build.Dense(addScaling 
                ? 5 
                : 3);
            // With addScaling the vector has five entries, so CalculateInitialGuess also seeds
            // both scales with 1; the estimators reject any other length.
            CalculateInitialGuess(initialGuess, actualPositions, expectedWorkspacePositions);
            TransformationResult result = addScaling 
                ? EstimateScaledRigidTransformation(actualPositions, expectedWorkspacePositions, initialGuess) 
                : EstimateRigidTransformation(actualPositions, expectedWorkspacePositions, initialGuess);

            // updating the transformation with regard to it's scale is a little tricky
            PrependTransformation(result, isMirrored);

            // double check the transformation in order to pinpoint bugs like coordinate miss matches
            CheckTransformation(actualCameraPositions, expectedWorkspacePositions, maximumError);

            // When a mirror was detected, the returned rotation and offset refer to the x-flipped
            // positions, and they describe this fit alone, not the composed transform.
            return result;
        }

        public TransformationResult UpdateRigidTransformation(IEnumerable<FeatureResult> features, double maximumError, bool addScaling = false)
        {
            // Both projections are deferred and read the features' current ActualCameraPosition
            // and ExpectedWorkspacePosition; MapExpectedPositions is one way to fill the latter.
            return UpdateRigidTransformation(features.Select(n => n.ActualCameraPosition), 
                                             features.Select(n => n.ExpectedWorkspacePosition),
                                             maximumError,
                                             addScaling);
        }

        /// <summary>
        /// Needs no mirror detection or initial guess, because the affine fit can express a
        /// reflection directly.
        /// </summary>
        public void UpdateGeneralTransformation(IEnumerable<dvec2> actualCameraPositions, IEnumerable<dvec2> expectedWorkspacePositions, double maximumError)
        {
            int count = actualCameraPositions.Count();
            // Checked before any fitting, so a mismatch leaves the transforms untouched.
            if (count != expectedWorkspacePositions.Count())
            {
                throw new ArgumentException($"Cannot update the transformation: the number of camera positions (={count}) does not match the number of expected workspace positions (={expectedWorkspacePositions.Count()})");
            }
            double[] lineReferences = EstimateGeneralTransformation(actualCameraPositions, expectedWorkspacePositions);
            PrependTransformation( lineReferences );
            CheckTransformation(actualCameraPositions, expectedWorkspacePositions, maximumError);
        }

        public void UpdateGeneralTransformation(IEnumerable<FeatureResult> features, double maximumError)
        {
            UpdateGeneralTransformation(features.Select(n => n.ActualCameraPosition), features.Select(n => n.ExpectedWorkspacePosition), maximumError);
        }

        public dvec2 ConvertToCamera(dvec2 workspacePosition)
        {
            // Uses the inverse kept by PrependTransformation, which is the identity after
            // ResetTransform.
            return Workspace2CameraTransform.Transform(workspacePosition);
        }

        public dvec2 ConvertToWorkspace(dvec2 cameraPosition)
        {
            return Camera2WorkspaceTransform.Transform(cameraPosition);
        }

        public void ConvertToWorkspace(IEnumerable<FeatureResult> features)
        {
            foreach (FeatureResult feature in features)
            {
                // Sets ActualWorkspacePosition from the current composed transform for each
                // feature; nothing else is changed.
                feature.ActualWorkspacePosition = ConvertToWorkspace(feature.ActualCameraPosition);
            }
        }

        public void Scale(IEnumerable<FeatureResult> features, double scaleX, double scaleY)
        {
            foreach (FeatureResult feature in features)
            {
                // Multiplies the existing workspace positions per axis, so ConvertToWorkspace must
                // run first.
                feature.ActualWorkspacePosition = new dvec2(feature.ActualWorkspacePosition.x * scaleX, feature.ActualWorkspacePosition.y * scaleY);
            }
        }

        /// <summary>
        /// Averages the image across the short side of the rectangle into a profile along the long
        /// side, transforms it with an FFT, and finds the strongest non-zero frequency below half
        /// the sample count. It returns that amplitude over twice the zero-frequency amplitude,
        /// both divided by the sample count. A square rectangle is sampled along its height.
        /// </summary>
        public double DetermineMTF(Rectangle rectangle)
        {
            // A side of 0 would leave the profile or each average empty.
            if (rectangle.Width == 0 || rectangle.Height == 0)
            {
                throw new ArgumentException($"Invalid rectangle {rectangle}: 'Width' and 'Height' must be greater than 0");
            }

            // collect all image intensities along the greater measurement axis
            int size;
            Complex[] profile;
            bool horizontal = rectangle.Width > rectangle.Height;
            if (horizontal)
            {
                size = rectangle.Width;
                profile = new Complex[size];
                // Sample i is the mean intensity of column X + i over all rows of the rectangle;
                // the rectangle's coordinates go to GetIntensityAt unchanged.
                for (int i = 0, pixelX = rectangle.X; i < size; ++i, ++pixelX)
                {
                    // calculate the average along one-dimensional profile
                    profile[i] = new Complex(Enumerable.Range(rectangle.Y, rectangle.Height)
                                                       .Average(pixelY => _imageAnalyzer.GetIntensityAt(pixelX, pixelY)), 0);
                }
            }
            else
            {
                size = rectangle.Height;
                profile = new Complex[size];
                for (int i = 0, pixelY = rectangle.Y; i < size; ++i, ++pixelY)
                {
                    // calculate the average along one-dimensional profile
                    profile[i] = new Complex(Enumerable.Range(rectangle.X, rectangle.Width)
                                                       .Average(pixelX => _imageAnalyzer.GetIntensityAt(pixelX, pixelY)), 0);
                }
            }

            // fast-fourier-transform
            FourierOptions options = FourierOptions.NoScaling;
            // NoScaling keeps the raw sums, so a bin's magnitude grows with size; both amplitudes
            // are divided by size below.
            Fourier.Forward(profile, options);


            // find the index of the frequency's amplitude
            double max_amplitude = 0.0;
            int max_index = -1;
            int index_half = (size / 2);
            // Checks bins from size / 2 - 1 down to 1, so bin 0 and bin size / 2 are left out.
            // With fewer than 4 samples, or an exactly constant profile, no bin wins and max_index
            // stays -1.
            while (--index_half > 0)
            {
                double amplitude = profile[index_half].Magnitude;
                if (amplitude > max_amplitude)
                {
                    max_amplitude = amplitude;
                    max_index = index_half;
                }
            }

            // compile the oscillation frequency
            double frequency = (double)max_index / size;

            // determine the period of the oscillation
            double period = 1.0 / frequency;

            // frequency is in cycles per pixel: for 64 samples with the peak at bin 8 it is 0.125,
            // and the period is 8 pixels.
            Console.Out.WriteLine($"MTF calculated with data @ f = {frequency} [per pixel], period = {period} [pixels]");


            // Example: the profile 0.5 + 0.5·sin(2π·8·i/64) has a peak magnitude of 16 and a DC of
            // 32; divided by 64 they are 0.25 and 0.5, giving 0.25 / (2·0.5) = 0.25.
            max_amplitude /= size;

            // get the amplitude of the ground band
            double max_ampl_0 = profile[0].Magnitude / size;

            // determine dampening towards the high pass
            double equalizer = max_amplitude / (2 * max_ampl_0);

            return equalizer;
        }

        public double[] GetProfile(dvec2 center, double angle, double width, double height)
        {
            // Width and height are microns rounded to whole pixels.
            int imageWidth = (int)(ConvertToPixel(width) + 0.5f);
            int imageHeight = (int)(ConvertToPixel(height) + 0.5f);
            // The profile angle is shifted by a quarter turn before it is handed to the analyzer.
            // Reference is removed to get pixels of the opened image.
            PointF pixel = ConvertToPixel(center);
            return _imageAnalyzer.GetProfile(new PointF(pixel.X - Reference.X, pixel.Y - Reference.Y), angle - 0.5 * Math.PI, imageWidth, imageHeight);
        }

        public double[] GetProfile(IEnumerable<FeatureResult> features, double angle, double width, double height)
        {
            int imageWidth = (int)(ConvertToPixel(width) + 0.5f);
            int imageHeight = (int)(ConvertToPixel(height) + 0.5f);
            // Enumerable.Average throws on an empty sequence. The averaged position is in image
            // pixels; Reference is removed to get pixels of the opened image.
            PointF averageImagePosition = new PointF(features.Average(n => n.ActualImagePosition.X) - Reference.X, features.Average(n => n.ActualImagePosition.Y) - Reference.Y);
            return _imageAnalyzer.GetProfile(averageImagePosition, angle - 0.5 * Math.PI, imageWidth, imageHeight);
        }



        /// <summary>
        /// Single-pass version of FindFiducials without the scale check: it builds the same
        /// template pair, matches each with FindTemplate, and adds a quarter turn to hits of the
        /// second template. It is lazy, and markWidthInPixel is taken in pixels directly.
        /// </summary>
        [Obsolete]
        public IEnumerable<FeatureResult> FindFiducialsByTemplate(double diameter, int markWidthInPixel = 2)
        {
            // make the template
            float[,] template = MakeFiducialTemplate(diameter, markWidthInPixel);

            int wdt = template.GetLength(0);
            int hgt = template.GetLength(1);
            // The second template is the first reversed along its first index, the same pair that
            // the private MakeFiducialTemplate overload produces.
            float[,] rotatedTemplate = new float[wdt, hgt];
            for (int x = 0; x < wdt; ++x)
            {
                for (int y = 0; y < hgt; ++y)
                {
                    rotatedTemplate[wdt - 1 - x, y] = template[x, y];
                }
            }

            // match the template and the rotated template
            for (int iteration = 0; iteration < 2; ++iteration)
            {
                // FindTemplate is used here instead of FindShapes, with no candidate flag.
                var features = iteration == 0 ? _imageAnalyzer.FindTemplate(template) : _imageAnalyzer.FindTemplate(rotatedTemplate);

                // iterate over all matches of the current template orientation
                foreach (TemplateMatch match in features)
                {
                    // rotate the match as necessary
                    PointF actualImagePosition = new PointF(match.Position.X + Reference.X, match.Position.Y + Reference.Y);
                    yield return new FeatureResult()
                    {
                        Orientation = match.Orientation + 0.5 * Math.PI * iteration,
                        ActualImagePosition = actualImagePosition,
                        ActualCameraPosition = ConvertToCamera(actualImagePosition),
                    };
                }

            }
        }

        /// <summary>
        /// Builds the ring template and a copy reversed along the first index; FeatureMatch treats
        /// hits of the copy as turned by a quarter turn.
        /// </summary>
        private void MakeFiducialTemplate(double templateDiameter, int templateMarkWidthInPixel, out float[,] template, out float[,] rotatedTemplate)
        {
            template = MakeFiducialTemplate(templateDiameter, templateMarkWidthInPixel);

            int wdt = template.GetLength(0);
            int hgt = template.GetLength(1);
            rotatedTemplate = new float[wdt, hgt];

            for (int x = 0; x < wdt; ++x)
            {
                for (int y = 0; y < hgt; ++y)
                {
                    rotatedTemplate[wdt - 1 - x, y] = template[x, y];
                }
            }
        }

        /// <summary>
        /// Runs both templates through FindShapes and keeps every hit, forwarding
        /// acceptAllCandidates unchanged. Results of the plain template come first and those of the
        /// reversed one after them.
        /// </summary>
        private List<FeatureResult> FeatureMatch(float[,] template, float[,] rotatedTemplate,bool acceptAllCandidates)
        {

            var results = new List<FeatureResult>();

            // iterate over all matches of the current template orientation
            foreach (TemplateMatch match in _imageAnalyzer.FindShapes(template, acceptAllCandidates))
            {
                FeatureResult result = CompileFeatureMatch(match, false);
                results.Add(result); //結果をためるリストに入れておく。
            }

            // iterate over all matches of the current template orientation
            foreach (TemplateMatch match in _imageAnalyzer.FindShapes(rotatedTemplate, acceptAllCandidates))
            {
                FeatureResult result = CompileFeatureMatch(match, true);
                results.Add(result); //回転したときの結果もためておく。
            }

            return results;
        }

        /// <summary>
        /// Hits of the reversed template get a quarter turn added. The analyzer's Scale is copied,
        /// which FindFiducials averages, and Reference is added before the camera conversion, so
        /// Container must be open.
        /// </summary>
        private FeatureResult CompileFeatureMatch(TemplateMatch match, bool isRotated)
        {
            double orientation = match.Orientation + (isRotated ? 0.5 * Math.PI : 0.0);
            PointF actualImagePosition = new PointF(match.Position.X + Reference.X, match.Position.Y + Reference.Y);
            return new FeatureResult()
            {
                Orientation = orientation,
                Scale = match.Scale,
                ActualImagePosition = actualImagePosition,
                ActualCameraPosition = ConvertToCamera(actualImagePosition),
            };

        }

    }
}
