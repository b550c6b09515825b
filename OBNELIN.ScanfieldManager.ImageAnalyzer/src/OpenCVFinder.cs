/*
 * Finds laser-projected crosses or line marks in an image file by matching it against a synthetic
 * white-on-black template, and writes diagnostic images into the current working directory.
 * FindMatches2, FindMatches and FindFiducials share one pipeline: load the image and convert it to
 * grayscale, draw a template sized from _dpi, score every template offset with normalized
 * correlation, keep high-scoring offsets as Candidate entries, group nearby candidates greedily,
 * and reduce each group to one sub-pixel point shifted to the template centre. FindCrosses instead
 * runs Canny edges, Hough segments and contour polygon tests, and only saves images. The only
 * state the methods share is the read-only _dpi.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;

using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;

using MathNet.Numerics.LinearAlgebra;
using LinearAlgebra = MathNet.Numerics.LinearAlgebra;

namespace OBNELIN.ScanfieldManager.ImageAnalyzer
{
    /// <summary>Find fiducials in an image of projected laser light using OpenCV.</summary>
    public class OpenCVFinder
    {
		/// <summary>Number of projection dots per inch.</summary>
		private readonly int _dpi = 1200;

		/// <summary>
		/// One above-threshold cell of a MatchTemplate result map.
		/// </summary>
		private class Candidate
		{
			/// <summary>
			/// Match-map column, which is the x offset of the template's top-left corner in the
			/// grayscale image, not the template centre.
			/// </summary>
			public int Column;
			/// <summary>
			/// Match-map row, which is the y offset of the template's top-left corner.
			/// </summary>
			public int Row;
			/// <summary>
			/// Normalized correlation score; under CcoeffNormed it lies in [-1, 1], and 1 is a
			/// perfect match.
			/// </summary>
			public float Value;

			public override string ToString()
			{
				return $"Col={Column}, Row={Row}, Value={Value}";
			}
		}

		/// <summary>Find crosses in image of projected laser light.</summary>
		public void FindCrosses(string imageFilename)
		{
			// A timing entry is appended to this builder after each timed stage.
			StringBuilder builder = new StringBuilder("Performance: ");

			// load image
			Image<Bgr, Byte> image = new Image<Bgr, Byte>(imageFilename);

			// convert to grayscale
			UMat grayImage = new UMat();
			CvInvoke.CvtColor(image, grayImage, ColorConversion.Bgr2Gray);

			// reduce noise: blur the image twice
			UMat pyrDown = new UMat();
			// PyrDown halves each dimension with Gaussian smoothing, and PyrUp restores the size
			// into grayImage. This replaces the grayscale image with a smoothed copy before edge
			// detection.
			CvInvoke.PyrDown(grayImage, pyrDown);
			CvInvoke.PyrUp(pyrDown, grayImage);

			// perform Canny edge detection
			Stopwatch sw = Stopwatch.StartNew();
			// Canny starts edges at gradients above 180 and extends them through pixels above 120.
			double cannyThreshold = 180.0;
			double cannyThresholdLinking = 120.0;
			UMat cannyEdges = new UMat();
			// The edge map feeds both HoughLinesP below and FindContours. HoughLinesP uses a
			// 1-pixel distance step and a π/45 (4°) angle step, needs 20 votes, keeps segments at
			// least 30 px long and bridges gaps up to 10 px.
			CvInvoke.Canny(grayImage, cannyEdges, cannyThreshold, cannyThresholdLinking);

			// find Hough lines
			LineSegment2D[] lines = CvInvoke.HoughLinesP(cannyEdges, 1, Math.PI / 45.0, 20, 30.0, 10.0);
			// The first timing covers only Canny plus Hough.
			sw.Stop();
			builder.Append(string.Format("Canny & Hough lines - {0} ms; ", sw.ElapsedMilliseconds));

			// find rectangles and triangles
            sw.Restart();
            // Triangles and near-rectangles found by the contour test are collected here.
            List<Triangle2DF> triangleList = new List<Triangle2DF>();
            List<RotatedRect> boxList = new List<RotatedRect>(); 
            using (VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint())
            {
                // RetrType.List returns every contour as a flat list with no hierarchy, and
                // ChainApproxSimple stores only the end points of straight runs.
                CvInvoke.FindContours(cannyEdges, contours, null, RetrType.List, ChainApproxMethod.ChainApproxSimple);
                int count = contours.Size;
                for (int i = 0; i < count; i++)
                {
                    // Each contour element is disposed at the end of its iteration.
                    using (VectorOfPoint contour = contours[i])
                    using (VectorOfPoint approxContour = new VectorOfPoint())
                    {
                        // The polygon tolerance is 5% of the closed perimeter, so a contour 200 px
                        // around may deviate 10 px. This collapses ragged edges to a few vertices.
                        CvInvoke.ApproxPolyDP(contour, approxContour, CvInvoke.ArcLength(contour, true) * 0.05, true);
                        if (CvInvoke.ContourArea(approxContour, false) > 250.0) //only consider contours with area greater than 250
                        {
                            if (approxContour.Size == 3) //The contour has 3 vertices, it is a triangle
                            {
                                Point[] pts = approxContour.ToArray();
                                triangleList.Add(new Triangle2DF(pts[0], pts[1], pts[2]));
                            }
                            else if (approxContour.Size == 4) //The contour has 4 vertices.
                            {
                                //determine if all the angles in the contour are within [80, 100] degree
                                Boolean isRectangle = true;
                                Point[] pts = approxContour.ToArray();
                                // Closing the polyline yields four edges, including the edge from
                                // the last vertex back to the first.
                                LineSegment2D[] edges = PointCollection.PolyLine(pts, true);

                                for (int j = 0; j < edges.Length; j++)
                                {
                                    // Each edge is compared with the next one, wrapping around
                                    // with the modulo. Any corner outside 80°–100° rejects the
                                    // quadrilateral.
                                    double angle = Math.Abs(
                                       edges[(j + 1) % edges.Length].GetExteriorAngleDegree(edges[j]));
                                    if (angle < 80 || angle > 100)
                                    {
                                        isRectangle = false;
                                        break;
                                    }
                                }
                                if (isRectangle)
                                {
                                    // An accepted quadrilateral is stored as its minimum-area
                                    // rotated rectangle.
                                    boxList.Add(CvInvoke.MinAreaRect(approxContour));
                                }
                            }
                        }
                    }
                }
            }
            sw.Stop();
            builder.Append(string.Format("Triangles & Rectangles - {0} ms; ", sw.ElapsedMilliseconds));

            // draw canny edges
			String cannyImageFilename = System.IO.Path.GetFileNameWithoutExtension(imageFilename)
				+ "-canny" + System.IO.Path.GetExtension(imageFilename); 
			// Only the file name is kept, so the output lands in the working directory. For
			// example, input C:\img\shot.png produces shot-canny.png there.
			cannyEdges.Save(cannyImageFilename);

			// draw lines
			Image<Bgr, Byte> lineImage = image.CopyBlank();
			// Segments are drawn on a black image of the same size as the input.
			foreach (LineSegment2D line in lines)
			{
				lineImage.Draw(line, new Bgr(Color.Green), 1);
			}
			String lineImageFilename = System.IO.Path.GetFileNameWithoutExtension(imageFilename)
				+ "-line" + System.IO.Path.GetExtension(imageFilename); 
			lineImage.Save(lineImageFilename);
		}

		/// <summary>Find matches in image of projected laser light.</summary>
		/// <remarks>Not robust.
		/// threshold value 0.8 sensitive to contrasts of individual images.
		/// sensitive to resolution of corner detector.
		/// cross-correlation requires dark center spot.
		/// cross-correlation sensitive to cross thickness and size.
		/// </remarks>
		public List<PointF> FindMatches2(String imageFilename)
		{
			// load image
			using (Image<Bgr, Byte> image = new Image<Bgr, Byte>(imageFilename))
			{
				// determine dimensions, thickness
				int crossSize; // side length of the cross template including surrounding black pixels
				int thickness; // line thickness of the cross template
				// Only 600 and 1200 dpi have template sizes, and any other value throws. With _dpi
				// fixed at 1200, the template is 127 px square with 4 px lines.
				switch (_dpi)
				{
				case 600:
					crossSize = 63;
					thickness = 2;
					break;
				case 1200:
					crossSize = 127;
					thickness = 4;
					break;
				default:
					throw new NotSupportedException();
				}

				// prepare list of match candidates
				List<Candidate> candidates = new List<Candidate>();
				
				// convert to grayscale
				using (Image<Gray, Byte> gray = new Image<Gray, byte>(image.Size))
				{
					CvInvoke.CvtColor(image, gray, ColorConversion.Bgr2Gray);

					// create templates
					using (Image<Bgr, Byte> templateColor = new Image<Bgr, Byte>(crossSize, crossSize))
					{
						// The cross is centred on the middle pixel, (63, 63) for a 127 px
						// template, and its arms span the full template width and height.
						Cross2DF cross = new Cross2DF(new PointF(0.5f * (crossSize - 1), 0.5f * (crossSize - 1)),
							crossSize, crossSize);
						templateColor.Draw(cross, new Bgr(Color.White), thickness);
						// A relative path, so each call overwrites the same template file in the
						// working directory.
						templateColor.Save("cross-template.bmp");
						using (Image<Gray, Byte> template = new Image<Gray, byte>(templateColor.Size))
						{
							CvInvoke.CvtColor(templateColor, template, ColorConversion.Bgr2Gray);

							// find matches
							using (Image<Gray, float> match = gray.MatchTemplate(template, TemplateMatchingType.CcoeffNormed))
							{
								// With a 127 px template, the match map is (W−126) × (H−126) for a
								// W × H image.
								float threshold = 0.8f;
								// Both loops run from the last row and column down to 0, so the
								// candidate list ends with the entries of smallest row.
								for (int j = match.Rows; (--j) >= 0; )
								{
									for (int i = match.Cols; (--i) >= 0; )
									{
										// Data is indexed as [row, column, channel].
										float value = match.Data[j, i, 0];
										if (value >= threshold)
										{
											candidates.Add(new Candidate
											{
												Column = i,
												Row = j,
												Value = value
											});
										}
									}
								}

								// display results
								using (Image<Gray, float> matchRange = match.Mul(255))
								{
									// The saved map is scaled by 255 so that a perfect score of 1
									// maps to 255.
									String matchFilename = System.IO.Path.GetFileNameWithoutExtension(imageFilename)
										+ "-match" + System.IO.Path.GetExtension(imageFilename); 
									matchRange.Save(matchFilename);
								}
							}
						}
					}
				}

				// determine match positions
				List<PointF> points = new List<PointF>();
				// A cluster's bounding box may span at most half the template in each direction,
				// 63 px at 1200 dpi.
				int clusterSize = crossSize / 2;
				// Each pass seeds a cluster from the last remaining candidate and ends when the
				// list is empty.
				for (int pc; (pc = candidates.Count - 1) >= 0; )
				{
					// determine cluster
					int columnMinimum = candidates[pc].Column;
					int columnMaximum = columnMinimum;
					int rowMinimum = candidates[pc].Row;
					int rowMaximum = rowMinimum;
					// Running sums for a score-weighted centroid. The seed contributes its own
					// value times its position.
					float valueMaximum = candidates[pc].Value;
					float valueSum = valueMaximum;
					PointF point = new PointF
					{
						X = valueMaximum * candidates[pc].Column,
						Y = valueMaximum * candidates[pc].Row
					};
					// Prints column, row, score and the running weighted sums for each candidate
					// absorbed into the cluster.
					Console.Out.WriteLine($"{candidates[pc].Column}\t{candidates[pc].Row}"
						+ $"\t{valueMaximum}\t{point.X}\t{point.Y}\t{valueSum}");
					candidates.RemoveAt(pc);

					// The scan walks downward from the seed's old index. Removing the entry at pc
					// leaves all lower indices valid, so no element is skipped.
					for (; (--pc) >= 0; )
					{
						int i = candidates[pc].Column;
						int min = Math.Min(columnMinimum, i);
						int max = Math.Max(columnMaximum, i);
						// A candidate joins only if the grown bounding box stays within
						// clusterSize. For example, with columns 100–130 and a candidate at 170
						// the span is 70 > 63, so it is left for a later cluster.
						if (max - min > clusterSize)
						{
							continue;
						}
						int j = candidates[pc].Row;
						int ming = Math.Min(rowMinimum, j);
						int maxg = Math.Max(rowMaximum, j);
						if (maxg - ming > clusterSize)
						{
							continue;
						}
						// The box grows only after both axes pass, so rejected candidates never
						// widen it.
						columnMinimum = min;
						columnMaximum = max;
						rowMinimum = ming;
						rowMaximum = maxg;
						float value = candidates[pc].Value;
						valueSum += value;
						point.X += value * candidates[pc].Column;
						point.Y += value * candidates[pc].Row;
						Console.Out.WriteLine($"{candidates[pc].Column}\t{candidates[pc].Row}"
							+ $"\t{value}\t{point.X}\t{point.Y}\t{valueSum}");
						candidates.RemoveAt(pc);
					}

					// Dividing by the score sum gives the weighted centroid in match-map
					// coordinates. Adding half the template size moves it to the cross centre. For
					// example, equal scores at columns 100 and 102 give 101, plus 63.5, which is
					// 164.5.
					point.X /= valueSum;
					point.X += 0.5f * crossSize;
					point.Y /= valueSum;
					point.Y += 0.5f * crossSize;
					points.Add(point);
				}

				// draw found crosses
				using (Image<Bgr, Byte> matchesImage = image.Copy())
				{
					Bgr color = new Bgr(Color.Green);
					// Found crosses are drawn full template size, one pixel thick, on a copy of
					// the input.
					Cross2DF cross = new Cross2DF(PointF.Empty, crossSize, crossSize);
					foreach (PointF point in points)
					{
						cross.Center = point;
						matchesImage.Draw(cross, color, 1);
					}
					String matchesFilename = System.IO.Path.GetFileNameWithoutExtension(imageFilename)
						+ "-out cv" + System.IO.Path.GetExtension(imageFilename);
					// The output name is the input name plus "-out cv", saved in the working
					// directory.
					matchesImage.Save(matchesFilename);
				}
				return points;
			}
		}

		/// <summary>Find matches in image of projected laser light.</summary>
		/// <remarks>
		/// Cross-correlation coefficient still sensitive to threshold level, value 0.5 is rather low.
		/// </remarks>
		public List<PointF> FindMatches(String imageFilename)
		{
			// load image
			using (Image<Bgr, Byte> image = new Image<Bgr, Byte>(imageFilename))
			{
				// determine dimensions, thickness
				int crossSize; // side length of the cross template including surrounding black pixels
				int thickness; // line thickness of the cross template
				// At 1200 dpi this method uses a 114 px template with 6 px arms, which differs
				// from FindMatches2.
				switch (_dpi)
				{
				case 600:
					crossSize = 63;
					thickness = 2;
					break;
				case 1200:
					crossSize = 114;
					thickness = 6;
					break;
				default:
					throw new NotSupportedException($"Unexpected resolution: {_dpi} dpi");
				}

				// prepare list of match candidates
				List<Candidate> candidates = new List<Candidate>();
				
				// convert to grayscale
				using (Image<Gray, Byte> gray = new Image<Gray, byte>(image.Size))
				{
					CvInvoke.CvtColor(image, gray, ColorConversion.Bgr2Gray);

					// create templates
					using (Image<Bgr, Byte> templateColor = new Image<Bgr, Byte>(crossSize, crossSize))
					{
						Bgr whiteColor = new Bgr(Color.White);
						// The horizontal arm is built from `thickness` one-pixel lines. For 114/6
						// the first row is (114−6)/2 = 54, so rows 54–59 become white across
						// columns 0–113.
						Point[] positions = new Point[2];
						positions[0].X = 0;
						positions[0].Y = (crossSize - thickness) / 2;
						positions[1].X = crossSize - 1;
						positions[1].Y = positions[0].Y;
						for (int j = thickness; (--j) >= 0; )
						{
							templateColor.Draw(positions, whiteColor, 1);
							++positions[0].Y;
							++positions[1].Y;
						}
						// The vertical arm uses the same offset, so columns 54–59 become white
						// over the full height.
						positions[0].X = (crossSize - thickness) / 2;
						positions[0].Y = 0;
						positions[1].X = positions[0].X;
						positions[1].Y = crossSize - 1;
						for (int i = thickness; (--i) >= 0; )
						{
							templateColor.Draw(positions, whiteColor, 1);
							++positions[0].X;
							++positions[1].X;
						}
						templateColor.Save("cross-template.bmp");
						using (Image<Gray, Byte> template = new Image<Gray, byte>(templateColor.Size))
						{
							CvInvoke.CvtColor(templateColor, template, ColorConversion.Bgr2Gray);

							// find matches
							using (Image<Gray, float> match = gray.MatchTemplate(template, TemplateMatchingType.CcoeffNormed))
							{
								// The low threshold keeps enough neighbours around each peak for
								// the parabola fits. A cluster still needs a peak of at least 0.8
								// to produce a point.
								float threshold = 0.5f;
								for (int j = match.Rows; (--j) >= 0; )
								{
									for (int i = match.Cols; (--i) >= 0; )
									{
										float value = match.Data[j, i, 0];
										if (value >= threshold)
										{
											candidates.Add(new Candidate
											{
												Column = i,
												Row = j,
												Value = value
											});
										}
									}
								}

								// display results
								using (Image<Gray, float> matchRange = match.Mul(255))
								{
									String matchFilename = System.IO.Path.GetFileNameWithoutExtension(imageFilename)
										+ "-match" + System.IO.Path.GetExtension(imageFilename); 
									matchRange.Save(matchFilename);
								}
							}
						}
					}
				}

				// determine match positions
				List<PointF> points = new List<PointF>();
				// One list is reused for every cluster and cleared at the start of each pass.
				List<Candidate> cluster = new List<Candidate>();
				// At 1200 dpi, a cluster's bounding box may span at most 57 px per axis.
				int maximumDistance = crossSize / 2;
				for (int currentIndex; (currentIndex = candidates.Count - 1) >= 0; )
				{
					cluster.Clear();

					// determine cluster
					Candidate referenceCandidate = candidates[currentIndex];
					int columnMinimum = referenceCandidate.Column;
					int columnMaximum = columnMinimum;
					int rowMinimum = referenceCandidate.Row;
					int rowMaximum = rowMinimum;
					cluster.Add(referenceCandidate);
					candidates.RemoveAt(currentIndex);
					for (; (--currentIndex) >= 0; )
					{
						Candidate currentCandidate = candidates[currentIndex];
						// check if element inside maximum cross dimension
						int rowColumn = currentCandidate.Column;
						int minimumColumn = Math.Min(columnMinimum, rowColumn);
						int maximumColumn = Math.Max(columnMaximum, rowColumn);
						if (maximumColumn - minimumColumn > maximumDistance)
						{
							continue;
						}
						int rowRow = currentCandidate.Row;
						int minimumRow = Math.Min(rowMinimum, rowRow);
						int maximumRow = Math.Max(rowMaximum, rowRow);
						if (maximumRow - minimumRow > maximumDistance)
						{
							continue;
						}
						columnMinimum = minimumColumn;
						columnMaximum = maximumColumn;
						rowMinimum = minimumRow;
						rowMaximum = maximumRow;
						cluster.Add(currentCandidate);
						Console.Out.WriteLine($"{rowColumn}\t{rowRow}");
						candidates.RemoveAt(currentIndex);
					}
					// Picks the highest score in the cluster; on a tie the later element wins. The
					// cluster always holds at least the seed, so Aggregate never sees an empty
					// sequence.
					Candidate peakCandidate = cluster.Aggregate(
						(currMax, n) => (currMax.Value > n.Value ? currMax : n));
					// Clusters whose best score is below 0.8 produce no point.
					if (peakCandidate.Value >= 0.8f)
					{
						// Takes candidates in the peak's row within ±3 columns, with columns
						// rewritten relative to the peak. The peak sits at 0 and is included.
						var horizontalCluster = cluster.Where(n => n.Row == peakCandidate.Row)
							.Select(n => new Candidate()
							{ Column = n.Column - peakCandidate.Column, Row = n.Row, Value = n.Value })
							.Where(n => Math.Abs(n.Column) <= 3).ToArray();
						// The same selection along the peak's column, with rows relative to the
						// peak.
						var verticalCluster = cluster.Where(n => n.Column == peakCandidate.Column)
							.Select(n => new Candidate()
							{ Column = n.Column, Row = n.Row - peakCandidate.Row, Value = n.Value })
							.Where(n => Math.Abs(n.Row) <= 3).ToArray();
						PointF point = new PointF();
						// Each row of the design matrix is [1, x, x²], so solving fits score ≈ c0
						// + c1·x + c2·x² through the horizontal neighbours.
						LinearAlgebra.Matrix<float> matrix = LinearAlgebra.Matrix<float>.Build.Dense(horizontalCluster.Length, 3);
						Vector<float> values = Vector<float>.Build.Dense(horizontalCluster.Length);
						for (int i = 0; i < horizontalCluster.Length; ++i)
						{
							matrix[i, 0] = 1.0f;
							matrix[i, 1] = horizontalCluster[i].Column;
							matrix[i, 2] = matrix[i, 1] * matrix[i, 1];
							values[i] = horizontalCluster[i].Value;
						}
						// Multiplying by the pseudo-inverse gives the least-squares coefficients,
						// or the minimum-norm solution when there are fewer than three distinct
						// offsets.
						Vector<float> coefficients = matrix.PseudoInverse() * values;
						point.X = peakCandidate.Column;
						// The parabola's vertex is at x = −c1 / (2·c2). For example, c1 = 0.02 and
						// c2 = −0.01 shift the peak by +1 column.
						point.X -= 0.5f * coefficients[1] / coefficients[2];
						// Adding half the template size converts the top-left offset to the cross
						// centre.
						point.X += 0.5f * crossSize;
						matrix = LinearAlgebra.Matrix<float>.Build.Dense(verticalCluster.Length, 3);
						values = Vector<float>.Build.Dense(verticalCluster.Length);
						for (int i = 0; i < verticalCluster.Length; ++i)
						{
							matrix[i, 0] = 1.0f;
							matrix[i, 1] = verticalCluster[i].Row;
							matrix[i, 2] = matrix[i, 1] * matrix[i, 1];
							values[i] = verticalCluster[i].Value;
						}
						// The vertical fit repeats the same steps along rows to refine Y.
						coefficients = matrix.PseudoInverse() * values;
						point.Y = peakCandidate.Row;
						point.Y -= 0.5f * coefficients[1] / coefficients[2];
						point.Y += 0.5f * crossSize;
						points.Add(point);
					}
				}

				// draw found crosses
				using (Image<Bgr, Byte> matchesImage = image.Copy())
				{
					Bgr color = new Bgr(Color.Green);
					// Half the diagonal of an X mark as wide as the template: 0.5 × 114 × 0.7071 ≈
					// 40.3 px. Since cos and sin of π/4 are equal, both offsets match.
					double partial = 0.5 * crossSize * Math.Cos(Math.PI/4.0);
					double partialy = 0.5 * crossSize * Math.Sin(Math.PI/4.0);
					Point[] linePoints = new Point[2];
					foreach (PointF point in points)
					{
						// Adding 0.5 before the int cast rounds to the nearest pixel for
						// non-negative coordinates.
						linePoints[0].X = (int)(point.X - partial + 0.5);
						linePoints[0].Y = (int)(point.Y - partialy + 0.5);
						linePoints[1].X = (int)(point.X + partial + 0.5);
						linePoints[1].Y = (int)(point.Y + partialy + 0.5);
						// The first stroke runs top-left to bottom-right, and the second (below)
						// runs bottom-left to top-right.
						matchesImage.Draw(linePoints, color, 1);
						linePoints[0].X = (int)(point.X - partial + 0.5);
						linePoints[0].Y = (int)(point.Y + partialy + 0.5);
						linePoints[1].X = (int)(point.X + partial + 0.5);
						linePoints[1].Y = (int)(point.Y - partialy + 0.5);
						matchesImage.Draw(linePoints, color, 1);
					}
					String matchesFilename = System.IO.Path.GetFileNameWithoutExtension(imageFilename)
						+ "-out cv" + System.IO.Path.GetExtension(imageFilename);
					matchesImage.Save(matchesFilename);
				}
				return points;
			}
		}

		/// <summary>Find fiducials in image of projected laser light.</summary>
		public List<PointF> FindFiducials(string imageFilename)
		{
			// load image
			using (Image<Bgr, Byte> image = new Image<Bgr, Byte>(imageFilename))
			{
				// determine dimensions, thickness
				int linesPerCross = 4; // number of lines
				// These sizes are converted to pixels below by multiplying by _dpi and dividing by
				// 25400, then rounding.
				double widthMillimeter = 900.0; // width of fiducial in millimeter
				double thicknessMillimeter = 300.0; // thickness of fiducial in millimeter
				double distanceMillimeter = 50.0; // space between fiducials in millimeter
                int width; // width of the fiducial template
				int height; // height of the fiducial template
				int thickness; // line thickness of the fiducial template
				int distance; // distance between fiducials
				// Both supported resolutions share one formula. At 1200 dpi this gives thickness
				// 14, distance 2, width 4 × 14 = 56 and height 43; at 600 dpi it gives 7, 1, 28
				// and 21.
				switch (_dpi)
				{
				case 600:
				case 1200:
					thickness = (int)(thicknessMillimeter * _dpi / 25400.0 + 0.5);
					distance = (int)(distanceMillimeter * _dpi / 25400.0 + 0.5);
					width = linesPerCross * thickness;
					height = (int)(widthMillimeter * _dpi / 25400.0 + 0.5);
					break;
				default:
					throw new NotSupportedException($"Unexpected resolution: {_dpi} dpi");
				}

				// prepare list of match candidates
				List<Candidate> candidates = new List<Candidate>();
				
				// convert to grayscale
				using (Image<Gray, Byte> gray = new Image<Gray, byte>(image.Size))
				{
					CvInvoke.CvtColor(image, gray, ColorConversion.Bgr2Gray);

					// create templates
					using (Image<Bgr, Byte> templateColor = new Image<Bgr, Byte>(width, height))
					{
						Bgr whiteColor = new Bgr(Color.White);
						Point[] positions = new Point[2];
						// Draws linesPerCross vertical bars, each `distance` pixels wide, starting
						// every `thickness` pixels over the full height. At 1200 dpi the bars
						// cover columns 0–1, 14–15, 28–29 and 42–43.
						for (int i = linesPerCross; (--i) >= 0; )
						{
							positions[0].X = i * thickness;
							positions[0].Y = 0;
							positions[1].X = positions[0].X;
							positions[1].Y = height - 1;
							for (int j = distance; (--j) >= 0; )
							{
								templateColor.Draw(positions, whiteColor, 1);
								++positions[0].X;
								++positions[1].X;
							}
						}
						// Written to the working directory and overwritten on every call.
						templateColor.Save("lines-template.bmp");
						using (Image<Gray, Byte> template = new Image<Gray, byte>(templateColor.Size))
						{
							CvInvoke.CvtColor(templateColor, template, ColorConversion.Bgr2Gray);

							// find matches
							using (Image<Gray, float> match = gray.MatchTemplate(template, TemplateMatchingType.CcoeffNormed))
							{
								float threshold = 0.5f;
								for (int j = match.Rows; (--j) >= 0; )
								{
									for (int i = match.Cols; (--i) >= 0; )
									{
										float value = match.Data[j, i, 0];
										if (value >= threshold)
										{
											candidates.Add(new Candidate
											{
												Column = i,
												Row = j,
												Value = value
											});
										}
									}
								}

								// display results
								using (Image<Gray, float> matchRange = match.Mul(255))
								{
									// The score map is saved with a "-fiducial" suffix, so it does
									// not collide with the "-match" files of the cross methods.
									String matchFilename = System.IO.Path.GetFileNameWithoutExtension(imageFilename)
										+ "-fiducial" + System.IO.Path.GetExtension(imageFilename); 
									matchRange.Save(matchFilename);
								}
							}
						}
					}
				}

				// determine match positions
				List<PointF> points = new List<PointF>();
				List<Candidate> cluster = new List<Candidate>();
				// The cluster span limit here is half the bar pitch, 7 px at 1200 dpi, so it is
				// much tighter than in the cross methods.
				int maximumDistance = thickness / 2;
				for (int currentIndex; (currentIndex = candidates.Count - 1) >= 0; )
				{
					cluster.Clear();

					// determine cluster
					Candidate referenceCandidate = candidates[currentIndex];
					int columnMinimum = referenceCandidate.Column;
					int columnMaximum = columnMinimum;
					int rowMinimum = referenceCandidate.Row;
					int rowMaximum = rowMinimum;
					cluster.Add(referenceCandidate);
					candidates.RemoveAt(currentIndex);
					for (; (--currentIndex) >= 0; )
					{
						Candidate currentCandidate = candidates[currentIndex];
						// check if element inside maximum cross dimension
						int rowColumn = currentCandidate.Column;
						int minimumColumn = Math.Min(columnMinimum, rowColumn);
						int maximumColumn = Math.Max(columnMaximum, rowColumn);
						if (maximumColumn - minimumColumn > maximumDistance)
						{
							continue;
						}
						int rowRow = currentCandidate.Row;
						int minimumRow = Math.Min(rowMinimum, rowRow);
						int maximumRow = Math.Max(rowMaximum, rowRow);
						if (maximumRow - minimumRow > maximumDistance)
						{
							continue;
						}
						columnMinimum = minimumColumn;
						columnMaximum = maximumColumn;
						rowMinimum = minimumRow;
						rowMaximum = maximumRow;
						cluster.Add(currentCandidate);
						Console.Out.WriteLine($"{rowColumn}\t{rowRow}");
						candidates.RemoveAt(currentIndex);
					}
					Candidate peakCandidate = cluster.Aggregate(
						(currMax, n) => (currMax.Value > n.Value ? currMax : n));
					if (peakCandidate.Value >= 0.8f)
					{
						var horizontalCluster = cluster.Where(n => n.Row == peakCandidate.Row)
							.Select(n => new Candidate()
							{ Column = n.Column - peakCandidate.Column, Row = n.Row, Value = n.Value })
							.Where(n => Math.Abs(n.Column) <= 3).ToArray();
						var verticalCluster = cluster.Where(n => n.Column == peakCandidate.Column)
							.Select(n => new Candidate()
							{ Column = n.Column, Row = n.Row - peakCandidate.Row, Value = n.Value })
							.Where(n => Math.Abs(n.Row) <= 3).ToArray();
						PointF point = new PointF();
						LinearAlgebra.Matrix<float> matrix = LinearAlgebra.Matrix<float>.Build.Dense(horizontalCluster.Length, 3);
						Vector<float> values = Vector<float>.Build.Dense(horizontalCluster.Length);
						for (int i = 0; i < horizontalCluster.Length; ++i)
						{
							matrix[i, 0] = 1.0f;
							matrix[i, 1] = horizontalCluster[i].Column;
							matrix[i, 2] = matrix[i, 1] * matrix[i, 1];
							values[i] = horizontalCluster[i].Value;
						}
						Vector<float> coefficients = matrix.PseudoInverse() * values;
						point.X = peakCandidate.Column;
						point.X -= 0.5f * coefficients[1] / coefficients[2];
						// Centre offsets use the template's own sides: +28 in X and, below, +21.5
						// in Y at 1200 dpi.
						point.X += 0.5f * width;
						matrix = LinearAlgebra.Matrix<float>.Build.Dense(verticalCluster.Length, 3);
						values = Vector<float>.Build.Dense(verticalCluster.Length);
						for (int i = 0; i < verticalCluster.Length; ++i)
						{
							matrix[i, 0] = 1.0f;
							matrix[i, 1] = verticalCluster[i].Row;
							matrix[i, 2] = matrix[i, 1] * matrix[i, 1];
							values[i] = verticalCluster[i].Value;
						}
						coefficients = matrix.PseudoInverse() * values;
						point.Y = peakCandidate.Row;
						point.Y -= 0.5f * coefficients[1] / coefficients[2];
						point.Y += 0.5f * height;
						points.Add(point);
					}
				}

				// draw found fiducials
				using (Image<Bgr, Byte> matchesImage = image.Copy())
				{
					Bgr color = new Bgr(Color.Green);
					// The X mark's half-diagonal is based on the template height: 0.5 × 43 ×
					// 0.7071 ≈ 15.2 px at 1200 dpi.
					double partialX = 0.5 * height * Math.Cos(Math.PI/4.0);
					double partialY = 0.5 * height * Math.Sin(Math.PI/4.0);
					Point[] linePoints = new Point[2];
					foreach (PointF point in points)
					{
						linePoints[0].X = (int)(point.X - partialX + 0.5);
						linePoints[0].Y = (int)(point.Y - partialY + 0.5);
						linePoints[1].X = (int)(point.X + partialX + 0.5);
						linePoints[1].Y = (int)(point.Y + partialY + 0.5);
						matchesImage.Draw(linePoints, color, 1);
						linePoints[0].X = (int)(point.X - partialX + 0.5);
						linePoints[0].Y = (int)(point.Y + partialY + 0.5);
						linePoints[1].X = (int)(point.X + partialX + 0.5);
						linePoints[1].Y = (int)(point.Y - partialY + 0.5);
						matchesImage.Draw(linePoints, color, 1);
					}
					String matchesFilename = System.IO.Path.GetFileNameWithoutExtension(imageFilename)
						+ "-out cv" + System.IO.Path.GetExtension(imageFilename);
					matchesImage.Save(matchesFilename);
				}
				return points;
			}
		}
	}
}
