/*
 * Finds marks, template shapes and QR codes in one grayscale image held by the analyzer. Open
 * copies the container's bitmap into a single-channel Mat; every search reads that Mat, and
 * InvertImage, TranslateImage and Fill change it in place. The contour searches share a cache
 * built on first use by FindAllContours: fine contours of a closed, Otsu-thresholded image,
 * coarser contours of a dilated version, and a spatial map that attaches each fine contour to the
 * coarse contours around it. Any method that changes pixels drops the cache so that the next
 * search rebuilds it. FindShapes correlates a template with each coarse region and refines the
 * peak to subpixel precision with a quadratic fit, FindDot filters the fine contours by size and
 * roundness, and FindQRCodes decodes squares around dense detail with ZXing. Open must come before
 * any analysis, and Close or Dispose releases the native memory.
 */
using GlmSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Features2D;
using Emgu.CV.Flann;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using ZXing;
using ZXing.Windows.Compatibility;
using LinearAlgebra = MathNet.Numerics.LinearAlgebra;

namespace OBNELIN.ScanfieldManager.ImageAnalyzer
{
    /// <summary>
    /// Holds one grayscale image at a time plus the contour data derived from it. Between Open and
    /// Close, the searches below can run in any order; each one fetches or rebuilds the contour
    /// cache as it needs.
    /// </summary>
    internal class OpenCvAnalyzer: IDisposable
    {
        /// <summary>
        /// Set to true only after the bitmap has been converted, and set back to false by Close and
        /// Dispose. Open refuses to run while it is true.
        /// </summary>
        public bool IsOpen { get; private set; } = false;

        /// <summary>
        /// Makes Dispose(bool) run its release steps at most once.
        /// </summary>
        private bool _disposed = false;
        /// <summary>
        /// Single-channel image that Open produces and that all analysis reads. InvertImage,
        /// TranslateImage and Fill overwrite it in place.
        /// </summary>
        private Mat _inputImage = null;
        /// <summary>
        /// Contours of the closed, thresholded image whose bounding box is larger than 5x5 pixels.
        /// A null value means the cache is not built. FindAllContours tests only this field, so the
        /// three cache fields must always be cleared together, as DisposeContours does.
        /// </summary>
        private VectorOfVectorOfPoint _contours = null;
        /// <summary>
        /// Contours, again larger than 5x5, of the same image after one further dilation. The map
        /// below stores positions in this vector, so its order must not change while the map is in
        /// use.
        /// </summary>
        private VectorOfVectorOfPoint _dilatedContours = null;
        /// <summary>
        /// Groups the dilated contours by centroid into spatial bins. Each entry pairs a dilated
        /// contour's index with the indices in _contours of the fine contours whose bounding box
        /// lies inside the dilated one's box, allowing 10 pixels of slack. Once built, it keeps
        /// only entries that have at least one fine contour.
        /// </summary>
        private XYBinsContainer<(int dilatedContourIndex, List<int> contourIndices)> _dilatedContourToSubcontoursMap = null;

        /// <summary>
        /// Finalizer path. Dispose(bool) releases the native Mats and contour vectors whatever the
        /// disposing flag is, so they are freed here too.
        /// </summary>
        ~OpenCvAnalyzer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running a second release after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the contour cache and then the image. The disposing flag does not change which
        /// resources are freed, and _disposed turns later calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
            }

            // The contour vectors are native objects, so they are released explicitly rather than
            // left to the collector.
            DisposeContours();

            _inputImage?.Dispose();
            _inputImage = null;

            _disposed = true;
            // Makes the object report itself as closed after disposal.
            IsOpen = false;
        }

        /// <summary>
        /// Frees both native contour vectors and drops the map. Setting all three fields to null
        /// signals FindAllContours to rebuild them from the current pixels. Every method that
        /// changes _inputImage calls this first.
        /// </summary>
        private void DisposeContours()
        {
            if (_contours != null)
            {
                _contours.Dispose();
                _contours = null;
            }
            if (_dilatedContours != null)
            {
                _dilatedContours.Dispose();
                _dilatedContours = null;
            }

            // The map holds only managed indices and lists, so dropping the reference is enough.
            _dilatedContourToSubcontoursMap = null;
        }

        /// <summary>
        /// Loads the image. Throws if an image is already open. Any failure during conversion is
        /// rethrown as an InvalidOperationException that carries the original exception as its
        /// inner exception.
        /// </summary>
        public void Open(ImageContainer container)
        {
            if (IsOpen)
            {
                throw new InvalidOperationException("Cannot open image: already open.");
            }

            try
            {
                // use only luminance
                _inputImage = new Mat();
                // Copies the bitmap's pixels into a new Mat. The number of channels follows the
                // bitmap's format.
                container.Bitmap.ToMat(_inputImage);
                // Converts in place to one luminance channel. GetIntensityAt reads exactly one
                // value per pixel, and FindContours and Otsu thresholding need single-channel
                // input, so later code depends on this step.
                CvInvoke.CvtColor(_inputImage, _inputImage, ColorConversion.Bgr2Gray, 0);

                // Reached only when both the copy and the conversion succeeded.
                IsOpen = true;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"The following exception has been encountered when opening the image.", ex);
            }
        }

        /// <summary>
        /// Releases the cache and the image but does not mark the object as disposed, so Open can
        /// load a new image afterwards. Calling Close when nothing is open throws
        /// ObjectDisposedException.
        /// </summary>
        public void Close()
        {
            if (!IsOpen)
            {
                throw new ObjectDisposedException("Cannot close: the object is not open.");
            }

            DisposeContours();

            _inputImage?.Dispose();
            _inputImage = null;

            IsOpen = false;
        }

        /// <summary>
        /// Compares brightness in a band around edges with brightness in the ring just outside that
        /// band. The band is the Canny edge mask dilated twice; the ring is that band dilated twice
        /// more, minus the band. Returns true when the band's mean gray value is strictly greater.
        /// With no edges at all, both masks are empty, both means come out as 0, and the result is
        /// false.
        /// </summary>
        public bool HasWhiteMarkings()
        {
            using (Mat testMat = new Mat())
            {
                // A 3x3 blur suppresses single-pixel noise so that Canny reports fewer spurious
                // edges.
                CvInvoke.GaussianBlur(_inputImage, testMat, new Size(3, 3), 0, 0, BorderType.Reflect101);
                double cannyThreshold1 = 120.0;
                double cannyThreshold2 = 180.0;
                // Hysteresis thresholds: gradients above 180 start an edge, and gradients above
                // 120 continue an edge that has already started. The output holds only the values
                // 0 and 255.
                CvInvoke.Canny(testMat, testMat, cannyThreshold1, cannyThreshold2);
                // On an image that holds only 0 and 255, Otsu places its level between the two
                // values, so the mask stays binary.
                CvInvoke.Threshold(testMat, testMat, 0, 255, ThresholdType.Binary | ThresholdType.Otsu);
                // Iteration count for both dilations. With the default 3x3 kernel, each iteration
                // grows the mask by one pixel per side, so the band reaches about two pixels past
                // each edge and the ring about two more.
                const int i = 2;
                CvInvoke.Dilate(testMat, testMat, null, new Point(-1, -1), i, BorderType.Constant, CvInvoke.MorphologyDefaultBorderValue);
                // Averages the unblurred input under the edge band.
                double intensity0 = GetAverage<Gray>(_inputImage, testMat).Intensity;
                // A clone is needed because testMat is inverted next, while the band itself is
                // still needed to cut out the ring.
                Mat testMat2 = testMat.Clone();
                try
                {
                    // Grows the copy by another two iterations. ANDing it with the inverted band
                    // leaves only the outer ring.
                    CvInvoke.Dilate(testMat2, testMat2, null, new Point(-1, -1), i, BorderType.Constant, CvInvoke.MorphologyDefaultBorderValue);
                    CvInvoke.BitwiseNot(testMat, testMat);
                    CvInvoke.BitwiseAnd(testMat, testMat2, testMat2);
                    double intensity1 = GetAverage<Gray>(_inputImage, testMat2).Intensity;
                    // A tie counts as no white markings.
                    return intensity0 > intensity1;
                }
                finally
                {
                    testMat2?.Dispose();
                }
            }
        }

        /// <summary>
        /// Inverts gray levels in place, for example 30 becomes 225. The Otsu foreground flips with
        /// them, so the cached contours are dropped.
        /// </summary>
        public void InvertImage()
        {
            DisposeContours();

            CvInvoke.BitwiseNot(_inputImage, _inputImage);
        }

        /// <summary>
        /// Shifts the image content by (shiftX, shiftY) pixels through the matrix [1 0 shiftX; 0 1
        /// shiftY]. Fractional shifts are interpolated linearly. Uncovered borders repeat the
        /// nearest edge pixel; for example, shiftX = 3 fills the three left columns with copies of
        /// the old first column.
        /// </summary>
        public void TranslateImage(float shiftX, float shiftY)
        {
            DisposeContours();

            using (Mat transformMatrix = new Mat(2, 3, DepthType.Cv32F, 1))
            {
                // The six floats fill the 2x3 matrix row by row.
                transformMatrix.SetTo(new[] { 1.0f, 0.0f, shiftX, 0.0f, 1.0f, shiftY });
                CvInvoke.WarpAffine(_inputImage, _inputImage, transformMatrix, _inputImage.Size, Inter.Linear, Warp.Default, BorderType.Replicate);
            }
        }

        /// <summary>
        /// Reads one pixel of the current image, with x as the column and y as the row. No bounds
        /// check happens here.
        /// </summary>
        public double GetIntensityAt(int x, int y)
        {
            return GetIntensityAt(_inputImage, x, y);
        }

        private double GetIntensityAt(Mat mat, int x, int y)
        {
            switch (mat.Depth)
            {
                case DepthType.Cv8U:
                    // GetRawData returns the bytes of one element, and Single() requires exactly
                    // one byte, so this branch handles only single-channel 8-bit data. The value
                    // is scaled to 0..1; for example, 128 becomes 0.502.
                    return mat.GetRawData(y, x).Single() / 255.0;
                case DepthType.Cv32F:
                    // For float depths the stored value is returned without any scaling, so its
                    // range depends on the data.
                    return BitConverter.ToSingle(mat.GetRawData(y, x), 0);
                case DepthType.Cv64F:
                    return BitConverter.ToDouble(mat.GetRawData(y, x), 0);
                default:
                    // Any other depth is rejected instead of being read as the wrong width.
                    throw new InvalidOperationException("Currently the only supported DepthTypes are Cv8U, Cv32F and Cv64F.");
            }
        }

        /// <summary>
        /// Wraps CvInvoke.Mean in a color struct. A null mask averages the whole image; otherwise
        /// only pixels where the mask is nonzero count. The result is not scaled, so for 8-bit data
        /// Gray.Intensity lies in 0..255, unlike GetIntensityAt.
        /// </summary>
        public TColor GetAverage<TColor>(Mat image, Mat mask) where TColor : struct, IColor
        {
            TColor res = new TColor();
            res.MCvScalar = CvInvoke.Mean(image, mask);

            return res;
        }

        /// <summary>
        /// Samples a width-by-height window of the image, rotated by angle (in radians) about
        /// center, and returns one value per column: the mean over the window's height. The result
        /// is a line profile along the rotated x axis, smoothed across the rotated y axis.
        /// </summary>
        public double[] GetProfile(PointF center, double angle, int width, int height)
        {
            using (Matrix<double> rotTranslMat = new Matrix<double>(2, 3))
            {
                double cosAngle = Math.Cos(angle);
                double sinAngle = Math.Sin(angle);

                // The matrix [cos -sin tx; sin cos ty] rotates, and tx, ty are chosen so that
                // center lands on the window's middle, ((width-1)/2, (height-1)/2). Example: angle
                // 0, center (100, 50), width 21, height 5 gives tx = -90 and ty = -48, so output
                // column 10 samples image x = 100 and output rows 0..4 sample y = 48..52.
                rotTranslMat[0, 0] = cosAngle;
                rotTranslMat[1, 0] = sinAngle;
                rotTranslMat[0, 1] = -sinAngle;
                rotTranslMat[1, 1] = cosAngle;
                rotTranslMat[0, 2] = 0.5 * (width - 1) - (cosAngle * center.X - sinAngle * center.Y);
                rotTranslMat[1, 2] = 0.5 * (height - 1) - (sinAngle * center.X + cosAngle * center.Y);

                using (Mat tmpMat = new Mat(width, height, _inputImage.Depth, _inputImage.NumberOfChannels))
                {
                    // The output takes width columns and height rows from the Size argument.
                    // Sampling is bilinear. Samples that fall outside the image read as 0, which
                    // pulls the averages down near the image border.
                    CvInvoke.WarpAffine(_inputImage, tmpMat, rotTranslMat, new Size(width, height), Inter.Linear, Warp.Default, BorderType.Constant, new MCvScalar());

                    // Debug output is written to the same file name on every call, so only the
                    // last profile is kept.
                    if (DebugConfiguration.Instance.ProduceZCalibrationProfileAnnotations)
                    {
                        string temporaryFileName = Path.Combine(DebugConfiguration.Instance.ZCalibrationDirectory, "tmp.png");
                        DebugImageCreator.Save(temporaryFileName, tmpMat);
                    }

                    // The loop runs from the last column to the first. Each entry keeps the
                    // image's own units, for example 0..255 for 8-bit data.
                    double[] potentialProfile = new double[width];
                    for (int x = width; --x >= 0; )
                    {
                        potentialProfile[x] = GetAverage<Gray>(tmpMat.Col(x), null).Intensity;
                    }

                    return potentialProfile;
                }
            }
        }

        /// <summary>
        /// Thickness -1 fills the rectangle. The value goes into the first channel, and the drawing
        /// is clipped to the image. The cache is cleared because the pixels change.
        /// </summary>
        public void Fill(Rectangle rectangle, double value)
        {
            DisposeContours();

            CvInvoke.Rectangle(_inputImage, rectangle, new MCvScalar(value), -1, LineType.EightConnected, 0);
        }

        /// <summary>
        /// Finds all contours and saves them internally.
        /// </summary>
        private void FindAllContours()
        {
            // Builds the cache lazily. It stays valid until DisposeContours resets _contours.
            if (_contours == null)
            {
                _contours = new VectorOfVectorOfPoint();
                _dilatedContours = new VectorOfVectorOfPoint();
                const double maxDistance = 100.0;
                // The vector holds 100 in each axis and is handed to the bin container.
                // Sub-contours are later matched only against the dilated contours that
                // GetNeighborBins returns for the sub-contour's centroid.
                dvec2 origin = new dvec2(maxDistance);

                _dilatedContourToSubcontoursMap = new XYBinsContainer<(int dilatedContourIndex, List<int> contourIndices)>(dvec2.Zero, origin);

                using (VectorOfVectorOfPoint tmpContours = new VectorOfVectorOfPoint())
                using (Mat opened = Mat.Zeros(_inputImage.Rows, _inputImage.Cols, _inputImage.Depth, _inputImage.NumberOfChannels))
                using (Mat element = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new Size(5, 5), new Point(-1, -1)))
                {
                    // Morphological closing with a 5x5 rectangle: a dilation followed by an
                    // erosion. It bridges dark gaps of up to about four pixels inside bright
                    // areas, so nearby strokes join into one contour. The result goes into opened.
                    CvInvoke.MorphologyEx(
                        _inputImage,
                        opened,
                        MorphOp.Close,
                        element,
                        new Point(-1, -1),
                        1,
                        BorderType.Reflect101,
                        new MCvScalar(0.0, 0.0, 0.0)
                    );

                    using (Mat threshResult = new Mat())
                    {
                        // Otsu chooses the level from the histogram. Pixels brighter than the
                        // level become 255, the foreground that FindContours traces.
                        CvInvoke.Threshold(
                            opened,
                            threshResult,
                            0,
                            255,
                            ThresholdType.Binary | ThresholdType.Otsu
                        );

                        // RetrType.List returns every outer and hole outline without a hierarchy.
                        // ChainApproxSimple reduces straight runs to their end points, so a
                        // rectangle's outline can be as few as four points.
                        CvInvoke.FindContours(
                            threshResult,
                            tmpContours,
                            null,
                            RetrType.List,
                            ChainApproxMethod.ChainApproxSimple
                        );

                        // Saves the binary image of the first thresholding pass, used for the fine
                        // contours.
                        if (DebugConfiguration.Instance.ProduceThresholdDebugImage)
                        {
                            string fileName = Path.Combine(DebugConfiguration.Instance.ImageRecognitionDirectory, "Threshold.png");
                            DebugImageCreator.Save(fileName, threshResult, true);
                        }

                        // Keeps only contours whose bounding box is larger than 5x5 in at least
                        // one direction; see IsTinyContour.
                        for (int i = 0; i < tmpContours.Size; i++)
                        {
                            if (!IsTinyContour(tmpContours[i]))
                            {
                                _contours.Push(tmpContours[i]);
                            }
                        }

                        // One more 3x3 dilation of the closed gray image merges blobs that lie
                        // close together. The result is thresholded with its own Otsu level.
                        CvInvoke.Dilate(opened, opened, null, new Point(-1, -1), 1, BorderType.Constant, CvInvoke.MorphologyDefaultBorderValue);

                        CvInvoke.Threshold(
                            opened,
                            threshResult,
                            0,
                            255,
                            ThresholdType.Binary | ThresholdType.Otsu
                        );

                        // Finds the coarse outlines, which group several fine contours into one
                        // region.
                        CvInvoke.FindContours(
                            threshResult,
                            tmpContours,
                            null,
                            RetrType.List,
                            ChainApproxMethod.ChainApproxSimple
                        );

                        for (int i = 0; i < tmpContours.Size; i++)
                        {
                            if (!IsTinyContour(tmpContours[i]))
                            {
                                // The centroid is the mean of the contour's vertices, not its area
                                // centroid. With ChainApproxSimple the vertices are unevenly
                                // spaced; for an axis-aligned rectangle, the mean of its four
                                // corners is the box center.
                                dvec2 center = tmpContours[i].ToArray().Aggregate(dvec2.Zero, (agg, n) => agg + new dvec2(n.X, n.Y)) / tmpContours[i].Size;
                                _dilatedContours.Push(tmpContours[i]);
                                // The index is the contour's position in _dilatedContours, which
                                // the list of fine-contour indices will refer to. Each list starts
                                // empty.
                                _dilatedContourToSubcontoursMap.Add(center, (_dilatedContours.Size - 1, new List<int>()));
                            } // if (!IsTinyContour(tmpContours[i]))
                        } // for i

                        // Attaches each fine contour to every nearby dilated contour whose
                        // bounding box contains its own, with 10 pixels of slack. A fine contour
                        // can be attached to more than one dilated contour.
                        for (int i = 0; i < _contours.Size; i++)
                        {
                            VectorOfPoint contour = _contours[i];
                            Rectangle contourRectangle = CvInvoke.BoundingRectangle(contour);
                            dvec2 subContourCenter = contour.ToArray().Aggregate(dvec2.Zero, (agg, n) => agg + new dvec2(n.X, n.Y)) / contour.Size;
                            // Flattens the entries of all bins that the container reports as
                            // neighbors of the fine contour's vertex centroid.
                            foreach ((int dilatedContourIndex, List<int> contourIndices) pair in _dilatedContourToSubcontoursMap.GetNeighborBins(subContourCenter).SelectMany(bin => bin.Item2))
                            {
                                int dilatedContourIndex = pair.dilatedContourIndex;
                                // The list is held by reference, so the Add below changes the list
                                // stored in the map.
                                List<int> contourIndices = pair.contourIndices;
                                VectorOfPoint dilatedContour = _dilatedContours[dilatedContourIndex];
                                Rectangle dilatedContourRectangle = CvInvoke.BoundingRectangle(dilatedContour);
                                if (ContainsRectangle(dilatedContourRectangle, contourRectangle))
                                {
                                    contourIndices.Add(i);
                                }
                            } // for each bin
                        } // for i

                        // Removes dilated regions that received no fine contour, so ContourSearch
                        // only sees regions with at least one outline inside.
                        _dilatedContourToSubcontoursMap.FilterElements(pair => pair.contourIndices.Count > 0);

                        // The debug image shows only the fine contours, drawn one pixel wide in
                        // white.
                        if (DebugConfiguration.Instance.ProduceContoursFoundDebugImage)
                        {
                            using (Mat contoursFoundMat = Mat.Zeros(_inputImage.Rows, _inputImage.Cols, _inputImage.Depth, _inputImage.NumberOfChannels))
                            {
                                CvInvoke.DrawContours(contoursFoundMat, _contours, -1, new Bgr(Color.White).MCvScalar, 1);

                                string temporaryFileName = Path.Combine(DebugConfiguration.Instance.ImageRecognitionDirectory, "ContoursFound.png");
                                DebugImageCreator.Save(temporaryFileName, contoursFoundMat, true);
                            }
                        }
                    } // using threshResult
                } // using tmpContours, opened, element
            } // if _contours == null
        } // FindAllContours()

        /// <summary>
        /// Finds contours based on a square template.
        /// </summary>
        /// <param name="templateMat">The template matrix.</param>
        /// <param name="templateContour">The template contour (which must have been retrieved from the template matrix).</param>
        private IEnumerable<(Mat mat, Rectangle rectangle, Point topLeftROI, double templateArea)> FindContours(Mat templateMat, VectorOfPoint templateContour)
        {
            // create helper class with all necessary and precalculated members (tuple doesn't work because it results in the error CS8179
            // predefined type 'System.Runtime.CompilerServices.TupleElementNamesAttribute' is not defined or imported
            ContourSearch contourSearch = new ContourSearch()
            {
                analyzer = this,
                templateMat = templateMat,
                templateRectangle = CvInvoke.BoundingRectangle(templateContour)
            };

            // This zero image is written to only when ProduceShapeCandidatesDebugImage is on; it
            // then collects every candidate region.
            using (Mat contoursFoundMat = Mat.Zeros(_inputImage.Rows, _inputImage.Cols, _inputImage.Depth, _inputImage.NumberOfChannels))
            {
                // ContourSearch reads the analyzer's private cache fields, so the cache must exist
                // before the search starts.
                FindAllContours();

                // display the source contour
                if (DebugConfiguration.Instance.ProduceTemplateContourDebugImage)
                {
                    using (Mat debugContourMat = Mat.Zeros(contourSearch.templateMat.Rows, contourSearch.templateMat.Cols, contourSearch.templateMat.Depth, contourSearch.templateMat.NumberOfChannels))
                    using (VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint(new[] { templateContour }))
                    {
                        CvInvoke.DrawContours(debugContourMat, contours, -1, new Bgr(Color.White).MCvScalar, 1);

                        string temporaryFileName = Path.Combine(DebugConfiguration.Instance.ImageRecognitionDirectory, "TemplateContour.png");
                        DebugImageCreator.Save(temporaryFileName, debugContourMat, true);
                    }
                }

                foreach ((VectorOfPoint contour, double templateArea) in contourSearch.FindFittingContourIndices())
                {
                    using (contour)
                    {
                        // The window is centered on the contour and is twice the larger of the
                        // contour's size and the template's size in each direction, clipped to the
                        // image.
                        Rectangle rectangle = contourSearch.GetEnlargedContourRectangle(contour);
                        // Because the window is already clipped to the image, rectangle00 covers
                        // the whole of enlargedContourMat, so the copy below fills all of it.
                        Rectangle rectangle00 = new Rectangle(0, 0, rectangle.Width, rectangle.Height);

                        // build empty version of mat that's large enough to host contour
                        // (since the contour with thresholds may be partially outside the field depending on the location, we calculate a larger mat and later clip it)
                        using (Mat enlargedContourMat = Mat.Zeros(rectangle.Height, rectangle.Width, _inputImage.Depth, _inputImage.NumberOfChannels))
                        using (Mat enlargedContourMat00 = new Mat(enlargedContourMat, rectangle00))
                        using (Mat tmpInputMat = new Mat(_inputImage, rectangle))
                        {
                            // Copies the input pixels of the window into the working mat.
                            tmpInputMat.CopyTo(enlargedContourMat00);

                            // center and move the contour
                            VectorOfPoint shiftedContour = ShiftContour(contour, rectangle);

                            // draw the contour
                            using (Mat contourMat = Mat.Zeros(rectangle.Height, rectangle.Width, _inputImage.Depth, _inputImage.NumberOfChannels))
                            {
                                // Thickness -1 fills the contour's inside with 255, turning it
                                // into a mask.
                                CvInvoke.DrawContours(contourMat, new VectorOfVectorOfPoint(new[] { shiftedContour }), 0, new Bgr(Color.White).MCvScalar, -1);

                                // enlarge it a bit to account for the threshold, then mask it
                                CvInvoke.Dilate(contourMat, contourMat, null, new Point(-1, -1), 1, BorderType.Constant, CvInvoke.MorphologyDefaultBorderValue);
                                // Pixels outside the dilated mask become 0. Pixels inside keep
                                // their gray value, because ANDing an 8-bit value with 255 leaves
                                // it unchanged.
                                CvInvoke.BitwiseAnd(contourMat, enlargedContourMat, enlargedContourMat);

                                // all else should be transparent
                                using (Mat transparentMat = Mat.Zeros(rectangle.Height, rectangle.Width, _inputImage.Depth, _inputImage.NumberOfChannels))
                                {
                                    // The inverted mask selects everything in the window that lies
                                    // outside the contour.
                                    CvInvoke.BitwiseNot(contourMat, transparentMat);

                                    // we can't use 0 because it's used in our masked version (because black and transparency are treated identically),
                                    // so we have to come up with a color that's not used :-/
                                    using (Mat backgroundMat = new Mat(_inputImage, rectangle))
                                    {
                                        // Mean gray value of the surroundings, rounded to the
                                        // nearest integer; for example, 37.6 becomes 38.
                                        MCvScalar color = CvInvoke.Mean(backgroundMat, transparentMat);
                                        int thresholdColor = (int)(color.V0 + 0.5);
                                        // With zero tolerance, the fill replaces the 4-connected
                                        // area that has exactly the seed pixel's value and touches
                                        // (0,0). When the corner lies outside the mask, that area
                                        // is the zeroed surround, so MatchTemplate sees average
                                        // background instead of black there.
                                        CvInvoke.FloodFill(enlargedContourMat, null, new Point(0, 0), new MCvScalar(thresholdColor), out Rectangle floodFillRectangle0, new MCvScalar(0.0), new MCvScalar(0.0), Connectivity.FourConnected, FloodFillType.Default);

                                        if (DebugConfiguration.Instance.ProduceShapeCandidatesDebugImage)
                                        {
                                            // Pastes the prepared window into the debug image at
                                            // its image position.
                                            using (Mat roi = new Mat(contoursFoundMat, rectangle))
                                            {
                                                enlargedContourMat.CopyTo(roi);
                                            }
                                        } // if (DebugConfiguration.Instance.ProduceShapeCandidatesDebugImage)

                                        // The yielded mat is disposed by the enclosing using
                                        // blocks once enumeration resumes, so a consumer must
                                        // finish with it before requesting the next item.
                                        // templateArea here is the summed area of the region's
                                        // fine contours, not the template's area.
                                        yield return (enlargedContourMat, rectangle, new Point(rectangle.X, rectangle.Y), templateArea);
                                    } // using backgroundMat
                                } // using transparentMat
                            } // using contourMat
                        } // using enlargedContourMat, enlargedContourMat00, tmpInputMat
                    } // using contour
                } // foreach contour

                // display all affected contours
                if (DebugConfiguration.Instance.ProduceShapeCandidatesDebugImage)
                {
                    // This step runs only after the loop finishes, so the candidates image is not
                    // saved if the caller stops enumerating early.
                    string temporaryFileName = Path.Combine(DebugConfiguration.Instance.ImageRecognitionDirectory, "ShapeCandidates.png");
                    DebugImageCreator.Save(temporaryFileName, contoursFoundMat, true);
                }
            } // using contoursFoundMat
        } // FindContours()

        /// <summary>
        /// Train a template based on a 2D array
        /// </summary>
        /// <param name="template">Column-major 2D array of float values (0: no data, 1: filled).</param>
        /// <returns>Matrix containing the template.</returns>
        private Mat TrainTemplate(float[,] template)
        {
            // The first dimension is x (columns) and the second is y (rows).
            int width = template.GetLength(0);
            int height = template.GetLength(1);
            // Builds the bytes row by row, scaling 0..1 to 0..255 and truncating; for example, 0.5
            // becomes 127.
            byte[] array = Enumerable.Range(0, height).SelectMany(y => Enumerable.Range(0, width).Select(x => (byte)(255.0f * template[x, y]))).ToArray();

            // A newly allocated Mat has no row padding, so copying width*height bytes fills it
            // exactly.
            Mat result = new Mat(height, width, DepthType.Cv8U, 1);
            System.Runtime.InteropServices.Marshal.Copy(array, 0, result.DataPointer, width * height);

            // The caller owns the returned Mat and must dispose it.
            return result;
        }

        /// <summary>
        /// Finds shapes, i.e. best fitting contours for a given convolution kernel.
        /// The method works as follows:
        /// 1. Retrieve all contours in the image, which we call candidates
        /// 2. Reject candidates that don't have the same area as the template (as a result of multiple eroding/dilating operations; see base implementation).
        /// 3. Calculate the shift required to overlay the template to each candidate, in such a way that the points that are overlapped by the template are as many as possible
        /// </summary>
        /// <param name="template">Column-major 2D array of float values (0: no data, 1: filled).</param>
        /// <param name="acceptAllCandidates">if true, the method overrules all tolerances and accepts all candidates.</param>
        public IEnumerable<TemplateMatch> FindShapes(float[,] template, bool acceptAllCandidates)
        {
            // which parameters do we need:
            // - contour detection first
            // - we need all points of the contour
            // - we need the contour rectangle and create a submat from it
            // - we load the neighborhood of the contour, fill any holes, create a matrix from just the contour, then superimpose it with the stencil/template

            // parameters for acceptance of contours as candidates
            CandidateAcceptance candidateAcceptance = new CandidateAcceptance()
            {
                acceptAllCandidates = acceptAllCandidates // if false, we refuse contours that are "completely off"
            };

            // Integer halves of the template size; for example, a 15x11 template gives 7 and 5.
            // They place the debug peaks and size the debug cross.
            int width = template.GetLength(0);
            int halfWidth = width / 2;
            int height = template.GetLength(1);
            int halfHeight = height / 2;

            // A float image of the input's size. It is filled only when
            // ProduceShapesFoundDebugImage is on and saved only when
            // ProduceTemplateMatchDebugImage is on.
            using (Mat imageOfPeaks = Mat.Zeros(_inputImage.Rows, _inputImage.Cols, DepthType.Cv32F, _inputImage.NumberOfChannels))
            {
                Bgr debugColor = new Bgr(Color.Green);
                // Half-diagonal of the debug cross. It stays empty unless the shapes debug image
                // is produced.
                PointF dx = PointF.Empty;
                Point[] debugPoints = new Point[2];

                using (Mat debugMat = new Mat())
                {
                    try
                    {
                        if (DebugConfiguration.Instance.ProduceShapesFoundDebugImage)
                        {
                            CvInvoke.CvtColor(_inputImage, debugMat, ColorConversion.Gray2Rgb);
                            // 70% of the smaller half-size, split evenly over both axes at 45
                            // degrees. Halves of 7 and 5 give 3.5, so dx is about (2.47, 2.47).
                            float dlen = 0.7f * Math.Min(halfWidth, halfHeight);
                            dx = new PointF(
                                (float)Math.Cos(Math.PI / 4.0) * dlen,
                                (float)Math.Sin(Math.PI / 4.0) * dlen
                            );
                        }

                        // templateContour is the template's outer outline, shifted so that its
                        // bounding box starts at (0,0).
                        using (Mat templateMat = TrainTemplate(template))
                        using (VectorOfPoint templateContour = GetExternalContour(templateMat))
                        {
                            // Absolute enclosed area of the template outline. It is the
                            // denominator of Scale below.
                            double templateArea = CvInvoke.ContourArea(templateContour, false);

                            // The list is reused for each region and cleared before that region's
                            // scores are collected.
                            List<Candidate> candidates = new List<Candidate>();
                            // The regions are produced lazily, one per loop iteration. Each
                            // region's mat is valid only for that iteration.
                            IEnumerable<(Mat mat, Rectangle rectangle, Point topLeftROI, double templateArea)> matContours = FindContours(templateMat, templateContour);
                            foreach ((Mat mat, Rectangle rectangle, Point topLeftROI, double templateArea) matContour in matContours)
                            {
                                // since we can't use ref local variables in iterator methods and lambda expressions, we have to move these variables to a helper class
                                MatchState matchState = new MatchState();

                                using (Mat resultMat = new Mat())
                                {
                                    // Normalized correlation coefficient in -1..1. Result cell (x,
                                    // y) scores the template placed with its top-left corner at
                                    // (x, y) in the region, so the result is smaller than the
                                    // region by the template size minus one.
                                    CvInvoke.MatchTemplate(matContour.mat, templateMat, resultMat, TemplateMatchingType.CcoeffNormed, null);

                                    if (DebugConfiguration.Instance.ProduceShapesFoundDebugImage)
                                    {
                                        // Shifts the scores by half the template size so that each
                                        // one sits roughly under the template's center in image
                                        // coordinates, then clips them to the image.
                                        Rectangle newRectangle = new Rectangle(
                                            matContour.topLeftROI.X + halfWidth,
                                            matContour.topLeftROI.Y + halfHeight,
                                            resultMat.Width,
                                            resultMat.Height
                                        );

                                        newRectangle.Intersect(new Rectangle(0, 0, imageOfPeaks.Width, imageOfPeaks.Height));
                                        using (Mat roi = new Mat(imageOfPeaks, newRectangle))
                                        {
                                            resultMat.ConvertTo(roi, roi.Depth, 1.0, 0.0);
                                        }
                                    } // if (DebugConfiguration.Instance.ProduceShapesFoundDebugImage)

                                    // since we can't directly enumerate pointers, we need to either manually use them in an "unsafe" block (which we'd rather avoid)
                                    // or copy the data into a float array like so:
                                    candidates.Clear();
                                    // Copies the scores into a managed array indexed [row,
                                    // column].
                                    float[,] correlationData = (float[,])resultMat.GetData(true);
                                    // Collects every cell scoring at least 0.4, scanning from the
                                    // bottom-right corner towards the top-left.
                                    for (int y = resultMat.Rows; --y >= 0;)
                                    {
                                        for (int x = resultMat.Cols; --x >= 0;)
                                        {
                                            float val = correlationData[y, x];
                                            if (val >= 0.4f)
                                            {
                                                candidates.Add(new Candidate() { Column = x, Row = y, Correlation = val });
                                                // More than 10000 cells above 0.4 in one region ends
                                                // the enumeration with an exception.
                                                if (candidates.Count > 10000)
                                                {
                                                    throw new ApplicationException("The template has been detected too many times. Please verify template and/or image");
                                                }
                                            }
                                        }
                                    }

                                    // if we don't have any peaks, abort the operation
                                    if (candidates.Count == 0)
                                        continue;

                                    // Highest score in the region. On a tie, the later element in
                                    // the list wins, because only a strictly greater score keeps
                                    // the current maximum.
                                    matchState.peakCandidate = candidates.Aggregate((currMax, n) => (currMax.Correlation > n.Correlation) ? currMax : n);

                                    // previously we had an overall threshold of 0.4; setting it at 0.5 * max (as done in past implementations) still estimates
                                    // the width correctly, but due to pixel noise it tends to be estimated wrongly (and usually too small)
                                    // setting the threshold at 0.75 * max seems to be a good middle ground.
                                    if (matchState.peakCandidate.Correlation < 0.75)
                                        continue;

                                    // instead of using a fixed threshold, we use one that's relative to the peak.
                                    matchState.minThreshold = 0.6667f * matchState.peakCandidate.Correlation;

                                    // we're interested in the points along the column and row of the peak with half as many. these points should give us a good estimate
                                    // for the shape of the peak, so that we can fit this to a 2nd-order polynomial and calculate its offset where it assumes a maximum or minimum.
                                    matchState.profileHalfWidth = 1;

                                    // create sets of points
                                    IEnumerable<(int Column, float Correlation)> xCandidates = candidates.Where(n => Math.Abs(n.Row - matchState.peakCandidate.Row) <= matchState.profileHalfWidth)
                                        .GroupBy(n => n.Column - matchState.peakCandidate.Column)
                                        .Select(g => (Column: g.Key, Correlation: (float)g.Average(n => n.Correlation)));
                                    // Like the X profile above, this averages the candidates
                                    // within one column of the peak, a band three columns wide,
                                    // per row offset from the peak. Example: with the peak at
                                    // column 10, row 7, cells at row 9 in columns 9, 10 and 11 are
                                    // averaged into offset +2. Both queries are lazy and run
                                    // inside GetShapeOffset, after minThreshold is set.
                                    IEnumerable<(int Row, float Correlation)> yCandidates = candidates.Where(n => Math.Abs(n.Column - matchState.peakCandidate.Column) <= matchState.profileHalfWidth)
                                        .GroupBy(n => n.Row - matchState.peakCandidate.Row)
                                        .Select(g => (Row: g.Key, Correlation: (float)g.Average(n => n.Correlation)));

                                    // Reset per region. Each axis fit can set isExcessive and adds
                                    // its peak height to correlation.
                                    matchState.isExcessive = false;
                                    matchState.correlation = 0;

                                    // by default, the center of the template placed at the peak candidate is assumed to be the shape
                                    PointF position = new PointF(
                                        matchState.peakCandidate.Column + matContour.topLeftROI.X + 0.5f * width,
                                        matchState.peakCandidate.Row + matContour.topLeftROI.Y + 0.5f * height);

                                    // Estimates the subpixel offset of the correlation peak along
                                    // one axis from the averaged profile. Only points within 5
                                    // pixels of the peak and at or above minThreshold are used.
                                    // The value added to matchState.correlation is the fitted
                                    // peak height, so after both axes the match correlation is
                                    // their mean.
                                    float GetShapeOffset(IEnumerable<(int Offset, float Correlation)> items, string axisString)
                                    {
                                        // only use points with a sufficient correlation close to the peak
                                        (int Offset, float Correlation)[] points = items
                                            .Where(n => n.Correlation >= matchState.minThreshold)
                                            .Where(n => Math.Abs(n.Offset) <= 5)
                                            .ToArray();

                                        // Two or fewer points cannot define a parabola, so the
                                        // offset is the correlation-weighted mean. Example:
                                        // offsets 0 at 0.9 and 1 at 0.6 give 0.6 / 1.5 = 0.4.
                                        if (points.Length <= 2)
                                        {
                                            matchState.correlation += points.Average(n => n.Correlation);
                                            return points.Sum(n => n.Offset * n.Correlation) / points.Sum(n => n.Correlation);
                                        }
                                        else
                                        {
                                            // Least-squares fit of correlation = c0 + c1*o +
                                            // c2*o^2. Each row of the matrix is [1, o, o^2],
                                            // solved through the pseudo-inverse.
                                            LinearAlgebra.Matrix<float> tmpMatrix = LinearAlgebra.Matrix<float>.Build.Dense(points.Length, 3);
                                            LinearAlgebra.Vector<float> coeffVector = LinearAlgebra.Vector<float>.Build.Dense(points.Length);

                                            for (int i = 0; i < points.Length; i++)
                                            {
                                                tmpMatrix[i, 0] = 1.0f;
                                                tmpMatrix[i, 1] = points[i].Offset;
                                                tmpMatrix[i, 2] = tmpMatrix[i, 1] * tmpMatrix[i, 1];
                                                coeffVector[i] = points[i].Correlation;
                                            }

                                            var coeffs = tmpMatrix.PseudoInverse() * coeffVector;
                                            // A near-zero quadratic term means the fit has no
                                            // vertex to use.
                                            if (Math.Abs(coeffs[2]) > 1e-12)
                                            {
                                                // y = coeffs[0] + coeffs[1] * x + coeffs[2] * x * x - therefore min/max at dy/dx = 0: x = offset = -0.5 * coeffs[1] / coeffs[2]
                                                float offset = -0.5f * coeffs[1] / coeffs[2];
                                                // A vertex more than one pixel from the integer peak
                                                // is flagged, but the offset is still returned and
                                                // applied.
                                                if (Math.Abs(offset) > 1f)
                                                {
                                                    matchState.isExcessive = true;

                                                    Console.Out.WriteLine($"Warning: excessive offset: axis={axisString}, offset={offset}, accept={candidateAcceptance.acceptAllCandidates}");
                                                }

                                                // Adds the fitted height at the vertex; in the
                                                // example above, 0.9 + 0.025*0.167 - 0.075*0.028 =
                                                // 0.902.
                                                matchState.correlation += coeffs[0] + coeffs[1] * offset + coeffs[2] * offset * offset;
                                                return offset;
                                            }
                                            else
                                            {
                                                // A straight, sloped fit is flagged too. The offset
                                                // is 0 and no height is added, so the final
                                                // correlation then reflects only the other axis,
                                                // halved.
                                                if (Math.Abs(coeffs[1]) > 1e-12)
                                                {
                                                    matchState.isExcessive = true;

                                                    Console.Out.WriteLine($"Warning: excessive coeff: axis={axisString}, C1={coeffs[1]}, accept={candidateAcceptance.acceptAllCandidates}");
                                                }

                                                return 0.0f;
                                            }
                                        }
                                    }

                                    // Position starts as the peak cell plus the region's origin
                                    // plus half the template size. For example, peak column 4,
                                    // region x 120 and width 15 give 131.5, to which the fitted X
                                    // offset is added; Y follows the same way.
                                    position.X += GetShapeOffset(xCandidates, "X");
                                    position.Y += GetShapeOffset(yCandidates, "Y");

                                    // sometimes a fit will fail by returning an excessive offset; reject the candidate if matchState.isExcessive is true,
                                    // unless all candidates are to be accepted.
                                    // Combining the correlation of both curve fittings is rather arbitrary as well.
                                    if (matchState.isExcessive && !candidateAcceptance.acceptAllCandidates)
                                        continue;

                                    // Draws a diagonal cross and a thick circle of radius 25 at
                                    // the position, rounding the coordinates by adding 0.5 before
                                    // truncating.
                                    if (DebugConfiguration.Instance.ProduceShapesFoundDebugImage)
                                    {
                                        debugPoints[0].X = (int)(position.X - dx.X + 0.5);
                                        debugPoints[0].Y = (int)(position.Y - dx.Y + 0.5);
                                        debugPoints[1].X = (int)(position.X + dx.X + 0.5);
                                        debugPoints[1].Y = (int)(position.Y + dx.Y + 0.5);
                                        CvInvoke.Line(debugMat, debugPoints[0], debugPoints[1], debugColor.MCvScalar, 1);
                                        debugPoints[0].X = (int)(position.X - dx.X + 0.5);
                                        debugPoints[0].Y = (int)(position.Y + dx.Y + 0.5);
                                        debugPoints[1].X = (int)(position.X + dx.X + 0.5);
                                        debugPoints[1].Y = (int)(position.Y - dx.Y + 0.5);
                                        CvInvoke.Line(debugMat, debugPoints[0], debugPoints[1], debugColor.MCvScalar, 1);
                                        CvInvoke.Circle(debugMat, new Point((int)position.X, (int)position.Y), 25, debugColor.MCvScalar, 8);
                                    }

                                    // Scale is the square root of the area ratio; for example,
                                    // fine contours totaling 400 against a template area of 100
                                    // give 2.0. Correlation is half the sum of both axis heights,
                                    // which is their mean when both axes contributed.
                                    TemplateMatch match = new TemplateMatch()
                                    {
                                        Position = position,
                                        Orientation = 0.0,
                                        Scale = Math.Sqrt(matContour.templateArea / templateArea),
                                        Correlation = 0.5 * matchState.correlation
                                    };

                                    // The result is yielded inside the try, so the finally block
                                    // below runs when enumeration ends or the enumerator is
                                    // disposed.
                                    yield return match;
                                } // using resultMat
                            } // for each matContour
                        } // using templateMat, templateContour
                    }
                    finally
                    {
                        // debugMat is filled only under this same flag, so the save never sees an
                        // empty image.
                        if (DebugConfiguration.Instance.ProduceShapesFoundDebugImage)
                        {
                            string temporaryFileName = Path.Combine(DebugConfiguration.Instance.ImageRecognitionDirectory, "ShapesFound.png");
                            DebugImageCreator.Save(temporaryFileName, debugMat, true);
                        }
                    }

                    if (DebugConfiguration.Instance.ProduceTemplateMatchDebugImage)
                    {
                        // Scales the correlation scores by 255 in place for saving. This step is
                        // outside the finally, so it runs only when enumeration completes.
                        imageOfPeaks.ConvertTo(imageOfPeaks, imageOfPeaks.Depth, 255.0, 0.0);

                        string temporaryFileName = Path.Combine(DebugConfiguration.Instance.ImageRecognitionDirectory, "TemplateMatch.png");
                        DebugImageCreator.Save(temporaryFileName, imageOfPeaks, true);
                    }
                } // using debugMat
            } // using imageOfPeaks
        }

        /// <summary>
        /// Finds filled, round marks whose diameter in pixels (that of a circle of the contour's
        /// area) lies within minDiameter and maxDiameter. The position is the contour's centroid.
        /// </summary>
        public IEnumerable<TemplateMatch> FindDot(double minDiameter, double maxDiameter)
        {
            // Uses the shared cache, which includes hole outlines because it was built with
            // RetrType.List.
            FindAllContours();

            for (int i = 0; i < _contours.Size; i++)
            {
                VectorOfPoint contour = _contours[i];
                double area = CvInvoke.ContourArea(contour);
                // Diameter of a circle with the same area; an area of 314.16 gives 20.
                double diameter = 2.0 * Math.Sqrt(area / Math.PI);
                // Round: the bounding box is about square and the contour fills about the circle
                // inscribed in it.
                Rectangle box = CvInvoke.BoundingRectangle(contour);
                // For a 20x20 box, the sides may differ by at most 4 pixels, and the area must be
                // at least 0.75 * 314.16 = 235.6.
                bool isRound = Math.Abs(box.Width - box.Height) <= 0.2 * Math.Max(box.Width, box.Height)
                    && area >= 0.75 * 0.25 * Math.PI * box.Width * box.Height;
                if (diameter < minDiameter || diameter > maxDiameter || !isRound)
                    continue;

                // Area centroid from the contour's moments.
                Emgu.CV.Moments moments = CvInvoke.Moments(contour);
                yield return new TemplateMatch()
                {
                    Position = new PointF((float)(moments.M10 / moments.M00), (float)(moments.M01 / moments.M00)),
                    Orientation = 0.0,
                    Scale = 1.0,
                    Correlation = 1.0
                };
            }
        }

        /// <summary>
        /// Treats a contour as filled when its area is within 25% of its minimum-area rotated
        /// rectangle. A 10x10 rectangle accepts areas above 75, and a circle, at about 78.5% of its
        /// box, also passes.
        /// </summary>
        private static bool IsContourFilled(VectorOfPoint contour)
        {
            double realArea = CvInvoke.ContourArea(contour);
            RotatedRect rectangle = CvInvoke.MinAreaRect(contour);
            double boundingArea = (double)rectangle.Size.Width * rectangle.Size.Height;

            return Math.Abs(boundingArea - realArea) < boundingArea * 0.25;
        }

        /// <summary>
        /// MinAreaRect() on the RotatedRect gives the integer axis-aligned box around the rotated
        /// rectangle. The shape counts as square when the sides differ by less than 25% of each
        /// side; 40x48 differs by 8, which is below 10 and 12, so it passes.
        /// </summary>
        private static bool IsContourSquare(VectorOfPoint contour)
        {
            RotatedRect rectangle = CvInvoke.MinAreaRect(contour);
            int deltaLength = Math.Abs(rectangle.MinAreaRect().Width - rectangle.MinAreaRect().Height);

            return deltaLength < rectangle.MinAreaRect().Width * 0.25 && deltaLength < rectangle.MinAreaRect().Height * 0.25;
        }

        /// <summary>
        /// True only when both sides of the axis-aligned box around the rotated rectangle reach the
        /// given size.
        /// </summary>
        private static bool DoesContourExceedSize(VectorOfPoint contour, Size size)
        {
            RotatedRect rectangle = CvInvoke.MinAreaRect(contour);
            return rectangle.MinAreaRect().Width >= size.Width && rectangle.MinAreaRect().Height >= size.Height;
        }

        /// <summary>
        /// Finds QR codes by where fine detail concentrates. The difference between a 3x3 and a 9x9
        /// blur marks busy areas. For structuring-element sizes 3 to 18 in steps of 3, the masked
        /// image is closed into blobs; blobs spanning nearly the whole image are erased, and
        /// filled, roughly square blobs of at least 27x27 are tried for decoding. Results from
        /// different sizes are not merged.
        /// </summary>
        public IEnumerable<BarcodeResult> FindQRCodes()
        {
            using (Mat matGaussBlurLarge = new Mat())
            using (Mat matGaussBlurSmall = new Mat())
            using (Mat matDiff = new Mat())
            using (Mat matQR = new Mat())
            using (Mat matQRContours = _inputImage.Clone())
            using (VectorOfVectorOfPoint vectorOfVectorOfPoints = new VectorOfVectorOfPoint())
            {
                // The absolute difference of the two blurs is large where the detail is finer than
                // the larger blur, such as module edges.
                CvInvoke.GaussianBlur(_inputImage, matGaussBlurSmall, new Size(3, 3), 0, 0, BorderType.Reflect101);
                CvInvoke.GaussianBlur(_inputImage, matGaussBlurLarge, new Size(9, 9), 0, 0, BorderType.Reflect101);
                CvInvoke.AbsDiff(matGaussBlurSmall, matGaussBlurLarge, matGaussBlurSmall);
                // Otsu turns the difference into a 0/255 detail mask.
                CvInvoke.Threshold(matGaussBlurSmall, matGaussBlurSmall, 0, 255, ThresholdType.Binary | ThresholdType.Otsu);
                // Keeps the input's gray values inside the detail mask and sets every other pixel
                // to 0.
                CvInvoke.BitwiseAnd(_inputImage, matGaussBlurSmall, matDiff);

                // Minimum blob size accepted by DoesContourExceedSize.
                Size structuringElementSize = new Size(27, 27);
                // Six passes, with extents 3, 6, 9, 12, 15 and 18.
                for (int structuringElementExtent = 3; structuringElementExtent <= 18; structuringElementExtent += 3)
                {
                    SquaresCenter squaresCenter = new SquaresCenter();
                    using (Mat structuringElement = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new Size(structuringElementExtent, structuringElementExtent), new Point(-1, -1)))
                    {
                        // Three closing iterations with the current extent merge nearby detail
                        // into solid blobs.
                        CvInvoke.MorphologyEx(
                            matDiff,
                            matQR,
                            MorphOp.Close,
                            structuringElement,
                            new Point(-1, -1),
                            3,
                            BorderType.Reflect101,
                            new MCvScalar(0.0, 0.0, 0.0)
                        );
                        // Binarizes again, because the closing leaves gray values.
                        CvInvoke.Threshold(matQR, matQR, 0.0, 255.0, ThresholdType.Binary | ThresholdType.Otsu);

                        CvInvoke.FindContours(matQR, vectorOfVectorOfPoints, null, RetrType.External, ChainApproxMethod.ChainApproxSimple);

                        for (int i = 0; i < vectorOfVectorOfPoints.Size; i++)
                        {
                            Point[] innerPoints = vectorOfVectorOfPoints[i].ToArray();
                            // Inclusive extents; for example, x from 0 to 639 gives 640.
                            int x0 = innerPoints.Max(n => n.X) - innerPoints.Min(n => n.X) + 1;
                            int y0 = innerPoints.Max(n => n.Y) - innerPoints.Min(n => n.Y) + 1;
                            // A blob whose width or height is within 3% of the image's is treated
                            // as spanning it; for a 640-pixel-wide image, that means an extent
                            // above 620.8.
                            if ((Math.Abs(x0 - _inputImage.Width) < _inputImage.Width * 0.03) || (Math.Abs(y0 - _inputImage.Height) < _inputImage.Height * 0.03))
                            {
                                // delete all holes so that we don't encounter any errors (this could happen when we would drawprematurely)
                                CvInvoke.FloodFill(matQR, null, innerPoints[0], new MCvScalar(0.0), out Rectangle rect, new MCvScalar(0.0), new MCvScalar(0.0), Connectivity.FourConnected, FloodFillType.Default);
                            } // if x0 or y0 almost spans the whole image
                        } // for each innerPoints

                        // One debug image per extent, named after the extent.
                        if (DebugConfiguration.Instance.ProduceQrCodeDebugImage)
                        {
                            string temporaryFileName = Path.Combine(DebugConfiguration.Instance.ImageRecognitionDirectory, $"Morph{structuringElementExtent:D2}.png");
                            DebugImageCreator.Save(temporaryFileName, matQR, true);
                        }

                        // find the external contours again, now that the contours spanning the image have been removed
                        CvInvoke.FindContours(matQR, vectorOfVectorOfPoints, null, RetrType.External, ChainApproxMethod.ChainApproxSimple);

                        // copy the squares to a list and determine the center of all squares
                        List<(PointF point, VectorOfPoint contour)> squares = new List<(PointF point, VectorOfPoint contour)>();

                        // Running sums for the mean centroid of the accepted squares.
                        double xSquaresSum = 0, ySquaresSum = 0;
                        for (int i = 0; i < vectorOfVectorOfPoints.Size; i++)
                        {
                            // The size, squareness and fill tests are applied in that order, and
                            // && skips the later tests once one fails.
                            if (DoesContourExceedSize(vectorOfVectorOfPoints[i], structuringElementSize) && IsContourSquare(vectorOfVectorOfPoints[i]) && IsContourFilled(vectorOfVectorOfPoints[i]))
                            {
                                Emgu.CV.Moments moments = CvInvoke.Moments(vectorOfVectorOfPoints[i]);
                                float x = (float)(moments.M10 / moments.M00);
                                float y = (float)(moments.M01 / moments.M00);
                                xSquaresSum += x;
                                ySquaresSum += y;
                                squares.Add((new PointF(x, y), vectorOfVectorOfPoints[i]));
                            } // if contour is a square
                        } // for i

                        // With no accepted squares, both sums and the count are 0, which gives
                        // NaN, and the loop below has nothing to process.
                        squaresCenter.center = new PointF((float)(xSquaresSum / squares.Count()), (float)(ySquaresSum / squares.Count));

                        // Orders the squares by squared distance from their mean centroid,
                        // farthest first. For centroids (100,100), (300,100) and (200,400), the
                        // mean is (200,200), the distances are 20000, 20000 and 40000, and
                        // (200,400) comes first.
                        IEnumerable<VectorOfPoint> squaresSorted = squares.Select(n => (dist: (n.point.X - squaresCenter.center.X) * (n.point.X - squaresCenter.center.X) + (n.point.Y - squaresCenter.center.Y) * (n.point.Y - squaresCenter.center.Y), vectorOfVectorOfPoint: n.contour)).OrderByDescending(m => m.dist)
                            .Select(n => n.vectorOfVectorOfPoint);
                        foreach (VectorOfPoint vectorOfPoint in squaresSorted)
                        {
                            Point[] innerPoints = vectorOfPoint.ToArray();
                            int minX = innerPoints.Min(n => n.X);
                            int maxX = innerPoints.Max(n => n.X);
                            int minY = innerPoints.Min(n => n.Y);
                            int maxY = innerPoints.Max(n => n.Y);
                            // Margin equal to 2/19 of the larger side, rounded; a 190-pixel side
                            // gives 20.
                            int width = (int)(Math.Max(maxX - minX, maxY - minY) / 19.0 * 2.0 + 0.5);

                            // build an integer rectangle
                            Rectangle qrCodeRectangle = new Rectangle()
                            {
                                X = Math.Max(0, minX - width),
                                Y = Math.Max(0, minY - width)
                            };
                            // The origin is clamped at 0 and the size at the image edge. The width
                            // is not reduced when X was clamped, so the right margin grows on the
                            // left border.
                            qrCodeRectangle.Width = Math.Min(maxX - minX + 2 * width, _inputImage.Width - qrCodeRectangle.X);
                            qrCodeRectangle.Height = Math.Min(maxY - minY + 2 * width, _inputImage.Height - qrCodeRectangle.Y);

                            // draw a rectangle with some extra spacing for fail-safe decoding
                            CvInvoke.Rectangle(matQRContours, qrCodeRectangle, new Bgr(Color.White).MCvScalar, 2);

                            // A new reader for each square, restricted to QR codes. It also tries
                            // inverted colors, more thorough scanning and rotations.
                            ZXing.Windows.Compatibility.BarcodeReader barcodeReader = new ZXing.Windows.Compatibility.BarcodeReader()
                            {
                                Options =
                                {
                                    PossibleFormats = new List<BarcodeFormat>()
                                    {
                                        BarcodeFormat.QR_CODE
                                    },
                                    TryInverted = true,
                                    TryHarder = true
                                },
                                AutoRotate = true
                            };

                            // try to decode the QR-code
                            using (Mat inputMemorySubmat = new Mat(_inputImage, qrCodeRectangle))
                            using (Mat thresholdMat = new Mat())
                            using (Mat transformMat = new Mat())
                            {
                                // Up to 12 decoding attempts, from 3 binarizations times 4
                                // morphological variants, stopping at the first success. The
                                // reported position is the center of the search rectangle, and the
                                // size is that rectangle's size in pixels.
                                BarcodeResult QRCodeExtraction()
                                {
                                    for (int algo = 0; algo < 3; algo++)
                                    {
                                        switch (algo)
                                        {
                                            // no thresholding at all
                                            case 0:
                                                // The first attempt uses the gray sub-image
                                                // unchanged.
                                                inputMemorySubmat.CopyTo(thresholdMat);
                                                break;
                                            // Otsu thresholding
                                            case 1:
                                                // With the Otsu flag set, the 100 is ignored and the
                                                // level is computed from the histogram.
                                                CvInvoke.Threshold(inputMemorySubmat, thresholdMat, 100.0, 255, ThresholdType.Binary | ThresholdType.Otsu);
                                                break;
                                            // triangle thresholding
                                            case 2:
                                                // The triangle method likewise ignores the 100 and
                                                // computes its own level; Binary is the default
                                                // mode.
                                                CvInvoke.Threshold(inputMemorySubmat, thresholdMat, 100.0, 255, ThresholdType.Triangle);
                                                break;
                                        }

                                        for (int structureType = 0; structureType < 4; structureType++)
                                        {
                                            // Each variant starts from the same binarized copy, so
                                            // the variants never stack on each other.
                                            thresholdMat.CopyTo(transformMat);

                                            switch (structureType)
                                            {
                                                case 0:
                                                    break;
                                                case 1:
                                                    // Variant 1 is a closing, which fills one-pixel dark
                                                    // gaps. Variant 2 dilates twice and erodes once,
                                                    // growing bright areas by a net one pixel. Variant 3
                                                    // erodes once, thickening the dark modules.
                                                    CvInvoke.Dilate(transformMat, transformMat, null, new Point(-1, -1), 1, BorderType.Constant, CvInvoke.MorphologyDefaultBorderValue);
                                                    CvInvoke.Erode(transformMat, transformMat, null, new Point(-1, -1), 1, BorderType.Constant, CvInvoke.MorphologyDefaultBorderValue);
                                                    break;
                                                case 2:
                                                    CvInvoke.Dilate(transformMat, transformMat, null, new Point(-1, -1), 2, BorderType.Constant, CvInvoke.MorphologyDefaultBorderValue);
                                                    CvInvoke.Erode(transformMat, transformMat, null, new Point(-1, -1), 1, BorderType.Constant, CvInvoke.MorphologyDefaultBorderValue);
                                                    break;
                                                case 3:
                                                    CvInvoke.Erode(transformMat, transformMat, null, new Point(-1, -1), 1, BorderType.Constant, CvInvoke.MorphologyDefaultBorderValue);
                                                    break;
                                            }

                                            Bitmap barcodeBitmap = transformMat.ToBitmap();
                                            ZXing.Result res = barcodeReader.Decode(barcodeBitmap);

                                            // Decode returns null when nothing was read, and the
                                            // next variant is then tried.
                                            if (res != null)
                                            {
                                                return new BarcodeResult()
                                                {
                                                    Text = res.Text,
                                                    ActualImagePosition = new PointF(qrCodeRectangle.X + 0.5f * qrCodeRectangle.Width, qrCodeRectangle.Y + 0.5f * qrCodeRectangle.Height),
                                                    PixelSize = new Size(qrCodeRectangle.Width, qrCodeRectangle.Height)
                                                };
                                            } // res != null
                                        } // for structureType
                                    } // for algo

                                    return null;
                                } // QRCodeExtraction()

                                try
                                {
                                    // we let QRCodeExtraction return an instance of BarcodeResult at any time (it should be only 1 per QR-code)
                                    BarcodeResult barcodeResult = QRCodeExtraction();
                                    // At most one result per square.
                                    if (barcodeResult != null)
                                        yield return barcodeResult;
                                }
                                finally
                                {
                                    // The debug image is overwritten after every square of an
                                    // extent, even when the caller stops right after receiving a
                                    // result.
                                    if (DebugConfiguration.Instance.ProduceQrCodeDebugImage)
                                    {
                                        string temporaryFileName = Path.Combine(DebugConfiguration.Instance.ImageRecognitionDirectory, $"QRCode{structuringElementExtent:D2}.png");
                                        DebugImageCreator.Save(temporaryFileName, matQRContours, true);
                                    }
                                }
                            } // using inputMemorySubmat, thresholdMat and transformMat
                        } // for each square
                    } // using structuringElement
                } // for structuringElementExtent
            } // using matContours, matQRThreshold and vectorOfVectorOfPoints
        } // FindQRCodes

        /// <summary>
        /// Retrieves the external contour from an image (matrix is reduced so that the contour exactly fits)
        /// </summary>
        /// <param name="mat">The image containing the contour.</param>
        /// <returns>A vector of points corresponding to the external contour.</returns>
        private VectorOfPoint GetExternalContour(Mat mat)
        {
            using (Mat resultMat = new Mat())
            {
                // Otsu splits the template into 0 and 255 before tracing.
                CvInvoke.Threshold(mat, resultMat, 0, 255, ThresholdType.Binary | ThresholdType.Otsu);

                // find the external contour
                using (VectorOfVectorOfPoint tmpContours = new VectorOfVectorOfPoint())
                {
                    // RetrType.External returns only outer outlines. Only the first one found is
                    // used below.
                    CvInvoke.FindContours(resultMat, tmpContours, null, RetrType.External, ChainApproxMethod.ChainApproxSimple);
                    Point[] tmpPoints = tmpContours[0].ToArray();

                    // shift the points so that the upper left point lies at (0, 0)
                    int pointMinX = tmpPoints.Min(n => n.X);
                    // Shifts all points by the minimum x and y; for example, a minimum of (3, 2)
                    // moves every point left by 3 and up by 2.
                    int pointMinY = tmpPoints.Min(n => n.Y);
                    tmpPoints = tmpPoints.Select(n => new Point(n.X - pointMinX, n.Y - pointMinY)).ToArray();

                    // The caller owns the returned vector and must dispose it.
                    return new VectorOfPoint(tmpPoints);
                }
            }
        }

        /// <summary>
        /// Obsolete method of finding fitting templates.
        /// </summary>
        /// <param name="template">Column-major 2D array of float values (0: no data, 1: filled).</param>
        [Obsolete]
        public IEnumerable<TemplateMatch> FindTemplate(float[,] template)
        {
            // A full-size image whose ROI is the whole image, so topLeftROI below is (0, 0).
            using (Image<Gray, byte> imageInput = _inputImage.ToImage<Gray, byte>(false))
            {
                // create an image from the template
                List<Candidate> candidates = new List<Candidate>();

                using (Mat matTemplate = TrainTemplate(template))
                {
                    using (Image<Gray, byte> imageTemplate = matTemplate.ToImage<Gray, byte>(false))
                    {
                        // get correlation
                        using (Image<Gray, float> imageCorrelation = imageInput.MatchTemplate(imageTemplate, TemplateMatchingType.CcoeffNormed))
                        {
                            // find maximum of a certain threshold
                            const float candidateThreshold = 0.6f;
                            // Keeps every score of at least 0.6, scanning from the bottom-right
                            // corner, so the cell nearest the top-left ends up at the end of the
                            // list.
                            for (int row = imageCorrelation.Rows; --row >= 0;)
                            {
                                for (int col = imageCorrelation.Cols; --col >= 0;)
                                {
                                    float data = imageCorrelation.Data[row, col, 0];
                                    if (data >= candidateThreshold)
                                    {
                                        candidates.Add(new Candidate { Column = col, Row = row, Correlation = data });
                                        // More than a million hits ends the enumeration with an
                                        // exception.
                                        if (candidates.Count > 1000000)
                                        {
                                            throw new ApplicationException("The template has been detected too many times. Please verify template and/or image");
                                        }
                                    }
                                }
                            }
                        } // using imageCorrelation
                    } // using imageTemplate
                } // using matTemplate

                // calculate offset in TopLeft ROI
                // the logic is, since MatchTemplate has a certain offset out to the template, we have to correct this by using ROI and its topleft position
                // also, because we have different sizes in x and y, we only do a single operation for this (rather than the 2 that we did in older releases)
                Point topLeftROI = new Point(imageInput.ROI.Left, imageInput.ROI.Top);
                // The half sizes limit the span of a cluster, and the full sizes shift the
                // position to the template's center.
                int width = template.GetLength(0);
                int halfWidth = width / 2;
                int height = template.GetLength(1);
                int halfHeight = height / 2;

                // find fitting peak candidates within a certain threshold
                const float peakThreshold = 0.75f;
                // Reused for each cluster and cleared before each new one.
                List<Candidate> cluster = new List<Candidate>();
                // After each cluster, idx moves back to the last remaining candidate. The loop
                // ends when every candidate has been removed into some cluster.
                for (int idx = candidates.Count - 1; idx >= 0; idx = candidates.Count - 1)
                {
                    // algorithm: start at the highest value, then cluster around it, then once we have a peak, extract the row of the maximum and determine its
                    // subpixel offset along the column.
                    cluster.Clear();
                    // The seed is the last remaining candidate. Because of the scan order, this is
                    // the remaining cell nearest the top-left, not necessarily the best score.
                    Candidate candidate = candidates[idx];
                    int column = candidate.Column, minX = column, maxX = column;
                    int row = candidate.Row, minY = row, maxY = row;
                    cluster.Add(candidate);
                    // Removing at a descending index leaves the lower indices still to be visited
                    // valid.
                    candidates.RemoveAt(idx);
                    for (; --idx >= 0;)
                    {
                        candidate = candidates[idx];

                        // ignore any candidates that form a cluster that's invalid
                        column = candidate.Column;
                        int newMinX = Math.Min(minX, column);
                        int newMaxX = Math.Max(maxX, column);
                        // A candidate joins only if the cluster's column span stays at or below
                        // halfWidth; with halfWidth 7, columns 10..17 fit but column 18 is
                        // skipped.
                        if (newMaxX - newMinX > halfWidth)
                            continue;
                        row = candidate.Row;
                        int newMinY = Math.Min(minY, row);
                        int newMaxY = Math.Max(maxY, row);
                        if (newMaxY - newMinY > halfHeight)
                            continue;
                        minX = newMinX;
                        maxX = newMaxX;
                        minY = newMinY;
                        maxY = newMaxY;
                        cluster.Add(candidate);
                        candidates.RemoveAt(idx);
                    }

                    // determine the peak
                    Candidate peakCandidate = cluster.Aggregate((currMax, n) => (currMax.Correlation > n.Correlation) ? currMax : n);

                    // due to resolution artifacts, a template may be misdetected, so we can default to ignoring candidates with a correlation that is insufficient
                    if (peakCandidate.Correlation < peakThreshold)
                        continue;

                    // get all values along the column or row along the optimal peak; catch future exceptions by having a threshold fallback
                    const float minThreshold = 0.5f;
                    // This method uses a fixed floor of 0.5 and a band of three rows or columns,
                    // rather than a floor relative to the peak.
                    int profileHalfWidth = 1;
                    // The averaged profile is filtered after averaging. Unlike FindShapes, there
                    // is no five-pixel limit on the offset.
                    Candidate[] xCandidates = cluster.Where(n => Math.Abs(n.Row - peakCandidate.Row) <= profileHalfWidth)
                        .GroupBy(n => n.Column - peakCandidate.Column)
                        .Select(g => new Candidate { Column = g.Key, Row = peakCandidate.Row, Correlation = g.Average(n => n.Correlation) })
                        .Where(n => n.Correlation >= minThreshold)
                        .ToArray();
                    // The same profile along the rows, within one column of the peak.
                    Candidate[] yCandidates = cluster.Where(n => Math.Abs(n.Column - peakCandidate.Column) <= profileHalfWidth)
                        .GroupBy(n => n.Row - peakCandidate.Row)
                        .Select(g => new Candidate { Column = peakCandidate.Column, Row = g.Key, Correlation = g.Average(n => n.Correlation) })
                        .Where(n => n.Correlation >= minThreshold)
                        .ToArray();

                    // The peak cell marks the template's top-left corner. Half the template size
                    // is added after each axis fit.
                    PointF position = new PointF(peakCandidate.Column + topLeftROI.X, peakCandidate.Row + topLeftROI.Y);

                    double correlation = 0;
                    // Two or fewer points: the offset is the correlation-weighted mean of the
                    // column offsets, because Column holds the group key.
                    if (xCandidates.Length <= 2)
                    {
                        position.X += (float)(xCandidates.Sum(n => n.Column * n.Correlation) / xCandidates.Sum(n => n.Correlation));
                        correlation += xCandidates.Average(n => n.Correlation);
                    } // else we have a "peak"
                    else
                    {
                        // The same quadratic least-squares fit as in FindShapes, over the column
                        // offsets.
                        LinearAlgebra.Matrix<float> tmpMatrix = LinearAlgebra.Matrix<float>.Build.Dense(xCandidates.Length, 3);
                        LinearAlgebra.Vector<float> coeffVector = LinearAlgebra.Vector<float>.Build.Dense(xCandidates.Length);

                        for (int i = 0; i < xCandidates.Length; i++)
                        {
                            tmpMatrix[i, 0] = 1.0f;
                            tmpMatrix[i, 1] = xCandidates[i].Column;
                            tmpMatrix[i, 2] = tmpMatrix[i, 1] * tmpMatrix[i, 1];
                            coeffVector[i] = xCandidates[i].Correlation;
                        }

                        var coeffs = tmpMatrix.PseudoInverse() * coeffVector;
                        if (Math.Abs(coeffs[2]) > 1e-12)
                        {
                            // y = coeffs[0] + coeffs[1] * x + coeffs[2] * x * x - therefore min/max at dy/dx = 0: x = offset = -0.5 * coeffs[1] / coeffs[2]
                            float offset = -0.5f * coeffs[1] / coeffs[2];
                            // The vertex offset is applied even beyond one pixel; such offsets are
                            // only logged.
                            position.X += offset;
                            if (Math.Abs(offset) > 1f)
                            {
                                Console.Out.WriteLine($"MW_DEBUG: excessive X offset");
                            }
                            // NOTE: using polynomals may not be the optimum solution; using an erf-function is probably best!
                            // values s[i] are errf((x-x[i]) / (sqrt(2.0) * sigma)) + baseline
                            correlation += coeffs[0] + coeffs[1] * offset + coeffs[2] * offset * offset;
                        } // else no maximum at all
                        else
                        {
                            // No vertex: only a log message, with no offset and no height added.
                            if (Math.Abs(coeffs[1]) > 1e-12)
                            {
                                Console.Out.WriteLine($"MW_DEBUG: excessive coeffs (X)");
                            }
                        }
                    }

                    // fix offset with an offset of 1/2 the width and height, otherwise we would see misdetection errors in the next iteration of our algorithm (we'd
                    // detect a new position that's not centered in our QRc ell, thus breaking logic)
                    position.X += 0.5f * width;

                    // Same handling for the Y profile, using the row offsets.
                    if (yCandidates.Length <= 2)
                    {
                        position.Y += (float)(yCandidates.Sum(n => n.Row * n.Correlation) / yCandidates.Sum(n => n.Correlation));
                        correlation += yCandidates.Average(n => n.Correlation);
                    } // else we have a "peak"
                    else
                    {
                        // Quadratic fit of the Y profile.
                        LinearAlgebra.Matrix<float> tmpMatrix = LinearAlgebra.Matrix<float>.Build.Dense(yCandidates.Length, 3);
                        LinearAlgebra.Vector<float> coeffVector = LinearAlgebra.Vector<float>.Build.Dense(yCandidates.Length);

                        for (int i = 0; i < yCandidates.Length; i++)
                        {
                            tmpMatrix[i, 0] = 1.0f;
                            tmpMatrix[i, 1] = yCandidates[i].Row;
                            tmpMatrix[i, 2] = tmpMatrix[i, 1] * tmpMatrix[i, 1];
                            coeffVector[i] = yCandidates[i].Correlation;
                        }

                        var coeffs = tmpMatrix.PseudoInverse() * coeffVector;
                        if (Math.Abs(coeffs[2]) > 1e-12)
                        {
                            // y = coeffs[0] + coeffs[1] * x + coeffs[2] * x * x - therefore min/max at dy/dx = 0: x = offset = -0.5 * coeffs[1] / coeffs[2]
                            float offset = -0.5f * coeffs[1] / coeffs[2];
                            // Applied even beyond one pixel, as for X.
                            position.Y += offset;
                            if (Math.Abs(offset) > 1f)
                            {
                                Console.Out.WriteLine($"MW_DEBUG: excessive Y offset");
                            }
                            // NOTE: using polynomals may not be the optimum solution; using an erf-function is probably best!
                            // values s[i] are errf((x-x[i]) / (sqrt(2.0) * sigma)) + baseline
                            correlation += coeffs[0] + coeffs[1] * offset + coeffs[2] * offset * offset;
                        } // else no maximum at all
                        else
                        {
                            // No vertex along Y: only a log message.
                            if (Math.Abs(coeffs[1]) > 1e-12)
                            {
                                Console.Out.WriteLine($"MW_DEBUG: excessive coeffs (Y)");
                            }
                        }
                    }

                    // see comment about the same problem above (for X)
                    position.Y += 0.5f * height;

                    // Scale is fixed at 1. Correlation is half the sum of the fitted heights of
                    // both axes.
                    TemplateMatch match = new TemplateMatch()
                    {
                        Position = position,
                        Orientation = 0.0,
                        Scale = 1.0,
                        Correlation = 0.5 * correlation
                    };

                    // Each cluster is yielded as soon as it is formed; clustering continues only
                    // when the caller asks for the next match.
                    yield return match;
                } // for idx
            } // using imageInput
        } // FindTemplate

        /// <summary>
        /// A contour is tiny only when its bounding box is at most 5 pixels in both directions; a
        /// 5x40 line is kept.
        /// </summary>
        internal static bool IsTinyContour(VectorOfPoint contour)
        {
            Rectangle rectangle = CvInvoke.BoundingRectangle(contour);
            return rectangle.Width <= 5 && rectangle.Height <= 5;
        }

        /// <summary>
        /// Containment with 10 pixels of slack on every side, where Right and Bottom are exclusive.
        /// A container spanning 100..200 accepts a rectangle spanning 95..205.
        /// </summary>
        internal static bool ContainsRectangle(Rectangle container, Rectangle rectangle)
        {
            return rectangle.Left >= container.Left - 10
                && rectangle.Right <= container.Right + 10
                && rectangle.Top >= container.Top - 10
                && rectangle.Bottom <= container.Bottom + 10;
        }

        /// <summary>
        /// Translates the points into the rectangle's local coordinates and returns a new vector,
        /// which the caller owns.
        /// </summary>
        internal static VectorOfPoint ShiftContour(VectorOfPoint contour, Rectangle rectangle)
        {
            Point[] shiftedPoints = contour.ToArray().Select(n => new Point(n.X - rectangle.X, n.Y - rectangle.Y)).ToArray();
            return new VectorOfPoint(shiftedPoints);
        }

        /// <summary>
        /// One correlation cell. In the profile queries, Column and Row are reused to hold offsets
        /// from the peak.
        /// </summary>
        private class Candidate
        {
            public int Column;
            public int Row;
            public float Correlation;

            public override string ToString()
            {
                return string.Format("Col={0}, Row={1}, Value={2}", Column, Row, Correlation);
            }
        }

        /// <summary>
        /// Bundles the template data with the analyzer for the iterators. It reads the analyzer's
        /// private cache, so FindAllContours must have run first.
        /// </summary>
        private sealed class ContourSearch
        {
            public Rectangle templateRectangle;
            public OpenCvAnalyzer analyzer;
            public Mat templateMat;

            internal IEnumerable<(VectorOfPoint contour, double templateArea)> FindFittingContourIndices()
            {
                // The tolerance is half the template's size but at least 5; a 40x30 template gives
                // 20 and 15, and an 8x8 template gives 5 and 5.
                int toleranceWidth = Math.Max(5, templateRectangle.Width / 2);
                int toleranceHeight = Math.Max(5, templateRectangle.Height / 2);
                // The aspect ratio window is ±25% of the template's ratio; 40x30 has a ratio of
                // 1.333, so accepted ratios lie strictly between 1.0 and 1.667.
                double minAspectRatio = templateRectangle.Width * 0.75 / templateRectangle.Height;
                double maxAspectRatio = templateRectangle.Width * 1.25 / templateRectangle.Height;

                // Walks every bin. Only regions that kept at least one fine contour remain after
                // the filter in FindAllContours.
                foreach (var (_, elements) in analyzer._dilatedContourToSubcontoursMap.GetBins())
                {
                    foreach ((int dilatedContourIndex, List<int> contourIndices) in elements)
                    {
                        Rectangle dilatedContourRectangle = CvInvoke.BoundingRectangle(analyzer._dilatedContours[dilatedContourIndex]);
                        double aspectRatio = dilatedContourRectangle.Width * 1.0 / dilatedContourRectangle.Height;
                        // All four tests are strict; a 60-pixel-wide region against a 40-pixel
                        // template with a tolerance of 20 is rejected.
                        if (Math.Abs(dilatedContourRectangle.Width - templateRectangle.Width) < toleranceWidth
                            && Math.Abs(dilatedContourRectangle.Height - templateRectangle.Height) < toleranceHeight
                            && aspectRatio > minAspectRatio
                            && aspectRatio < maxAspectRatio)
                        {
                            // Sums the areas of the fine contours inside the region. Hole
                            // outlines, which RetrType.List includes, add their area as well.
                            double area = contourIndices.Sum(idx => CvInvoke.ContourArea(analyzer._contours[idx], false));
                            yield return (analyzer._dilatedContours[dilatedContourIndex], area);
                        }
                    }
                }
            }

            /// <summary>
            /// The variables named halfWidth and halfHeight hold full sizes, so the window is twice
            /// the larger size. Example: contour box (100, 50, 20, 10) with a 30x30 template gives
            /// (80, 25, 60, 60) before clipping.
            /// </summary>
            internal Rectangle GetEnlargedContourRectangle(VectorOfPoint contour)
            {
                Rectangle rectangle = CvInvoke.BoundingRectangle(contour);
                int halfWidth = Math.Max(rectangle.Width, templateMat.Width);
                int halfHeight = Math.Max(rectangle.Height, templateMat.Height);
                rectangle.X = rectangle.X + rectangle.Width / 2 - halfWidth;
                rectangle.Y = rectangle.Y + rectangle.Height / 2 - halfHeight;
                rectangle.Width = halfWidth * 2;
                rectangle.Height = halfHeight * 2;
                rectangle.Intersect(new Rectangle(0, 0, analyzer._inputImage.Width, analyzer._inputImage.Height));
                return rectangle;
            }
        }

        /// <summary>
        /// A holder for the flag, so that the local function and the iterator body can both read
        /// it.
        /// </summary>
        private sealed class CandidateAcceptance
        {
            public bool acceptAllCandidates;
        }

        /// <summary>
        /// Mutable per-region state shared between FindShapes' loop body and GetShapeOffset.
        /// </summary>
        private sealed class MatchState
        {
            public Candidate peakCandidate;
            public int profileHalfWidth;
            public float minThreshold;
            public double correlation;
            public bool isExcessive;
        }

        /// <summary>
        /// Holds the mean centroid that the sorting lambda reads.
        /// </summary>
        private sealed class SquaresCenter
        {
            public PointF center;
        }
    } // class Analyzer
} // namespace
