/*
 * Describes a rectangular grid of cross-shaped features in workspace units, plus fiducials and an
 * optional QR code on the same plate. Grid indices run row-major and map to node positions through
 * Feature0 and Pitch. CanBeIncluded rejects nodes whose surrounding square would reach a fiducial
 * or the QR code. The nested ErrorCompensation corrects distances for thermal expansion and, after
 * LoadErrorTable, for a per-node plate error.
 */
using System;
using System.Collections.Generic;
using GlmSharp;

namespace OBNELIN.ScanfieldManager.ImageAnalyzer
{
	public class GridDefinition
	{
		public GridDefinition() { }

		public string Label { get; set; } = "";
		public double CrossWidth { get; set; } = 100.0;
		public double CrossLength { get; set; } = 1000.0;
		public int Columns { get; set; } = 5;
		public int Rows { get; set; } = 5;
		public dvec2 Pitch { get; set; } = new dvec2(5000.0, 5000.0);
		public dvec2 Feature0 { get; set; } = new dvec2(0.0, 0.0);
		public double FiducialDiameter { get; set; } = 2000.0;
		public List<dvec2> FiducialPositions { get; private set; } = new List<dvec2>();

		/// <summary>
		/// The QR code counts as present only for a positive size, so size 0 skips the QR test in
		/// CanBeIncluded.
		/// </summary>
		public bool HasQrCode { get { return QrCodeSize > 0.0; } }
		public dvec2 QrCodePosition { get; set; }
		public double QrCodeSize { get; set; }

		public int ToGridIndex(int column, int row)
		{
			if (column < 0 || column >= Columns) { throw new ArgumentOutOfRangeException("column", column, $"Must be within 0 and {Columns - 1}"); }
			if (row < 0 || row >= Rows) { throw new ArgumentOutOfRangeException("row", row, $"Must be within 0 and {Rows - 1}"); }

			// Row-major order: with 5 columns, column 3, row 2 gives index 13.
			return column + (row * Columns);
		}

		public void FromGridIndex(out int column, out int row, int index)
		{
			// Inverts ToGridIndex by integer division without a range check: index 13 with 5
			// columns gives row 2, column 3.
			row = index / Columns;
			column = index - (row * Columns);
		}

		public dvec2 ToPosition(int column, int row)
		{
			return new dvec2(Feature0.x + (column * Pitch.x), Feature0.y + (row * Pitch.y));
		}

		public dvec2 ToPosition(int gridIndex)
		{
			this.FromGridIndex(out int column, out int row, gridIndex);
			return this.ToPosition(column, row);
		}

		private struct LeftBottom_RightTop
		{
			public dvec2 leftBottom;
			public dvec2 rightTop;
		}

		private static bool IsPointWithNreaSquare(dvec2 position, ref LeftBottom_RightTop lbrt)
		{
			return  lbrt.leftBottom.x <= position.x && lbrt.rightTop.x >= position.x &&
					lbrt.leftBottom.y <= position.y && lbrt.rightTop.y >= position.y;
		}

		public bool CanBeIncluded(int column, int row, dvec2 margin)
		{
			LeftBottom_RightTop rect;

			rect.leftBottom = this.ToPosition(column, row);
			rect.rightTop = rect.leftBottom;
			rect.leftBottom -= margin;
			rect.rightTop += margin;

			// Widening by half the fiducial diameter makes a fiducial centre inside the square
			// equivalent to the fiducial's bounding box overlapping the margin square.
			dvec2 halfFiducialSize = new dvec2(0.5 * this.FiducialDiameter, 0.5 * this.FiducialDiameter);
			rect.leftBottom -= halfFiducialSize;
			rect.rightTop += halfFiducialSize;

			foreach (var fiducial in this.FiducialPositions)
			{
				if (IsPointWithNreaSquare(fiducial, ref rect)) { return false; }
			}

			if (this.HasQrCode)
			{
				// Grows the square so its half-extent becomes margin plus half the QR size. With
				// margin 500, diameter 2000 and QR size 3000, the half-extent goes from 1500 to
				// 2000.
				halfFiducialSize.x = halfFiducialSize.y = 0.5 * (this.QrCodeSize - this.FiducialDiameter);
				rect.leftBottom -= halfFiducialSize;
				rect.rightTop += halfFiducialSize;
				if (IsPointWithNreaSquare(this.QrCodePosition, ref rect)) { return false; }
			}
			return true;
		}
		public bool CanBeIncluded(int column, int row)
		{
			// The default margin is half the cross length on each axis.
			return this.CanBeIncluded(column, row, new dvec2(0.5 * this.CrossLength, 0.5 * this.CrossLength));
		}
		public override string ToString()
		{
			return $"Label='{Label}'; Cross: " +
				$"Length={CrossLength}, Width={CrossWidth}; " +
				$"Columns={Columns}, Rows={Rows}; Pitch=({Pitch}); Feature0=({Feature0}); " +
				$"Fiducial Diam={FiducialDiameter}, {FiducialPositions.Count} fiducial(s); " +
				$"QR: Size={QrCodeSize}, Position=({QrCodePosition})";
		}

		public class ErrorCompensation
		{
			public double ActualTemperature { get; set; } = 20;
			public double NormalTemperature { get; set; } = 20;
			public double ExpansionCoefficient { get; set; } = 7e-6;

			public dvec2 Transform(dvec2 distance)
			{
				// Linear expansion: 10 degrees above normal at 7e-6 scales a distance by 1.00007.
				return distance * (1.0 + ((ActualTemperature - NormalTemperature) * ExpansionCoefficient));
			}

			private dvec2[,] _plateErrorTable = null;
			private int _columns = -1;
			private int _rows = -1;
			public dvec2 Transform(dvec2 distance, int column, int row)
			{
				// Without a table only thermal scaling applies; with one, the node's plate error
				// is added before scaling, and indices outside the table throw.
				distance = (_plateErrorTable == null) ? distance : (distance + _plateErrorTable[column, row]);
				return this.Transform(distance);
			}
			public void LoadErrorTable(string fileName)
			{
				// A missing file leaves the table null.
				_plateErrorTable = null;
				if (System.IO.File.Exists(fileName))
				{
					using (var sr = new System.IO.StreamReader(System.IO.File.OpenRead(fileName)))
					{
						// The first pass only sizes the table from the largest column and row
						// found. The first line is skipped as a header, and data lines are
						// column;row;x;y.
						_columns = -1; _rows = -1;
						sr.ReadLine();
						while (!sr.EndOfStream)
						{
							var s = sr.ReadLine().Split(';');
							_columns = Math.Max(_columns, int.Parse(s[0]) + 1);
							_rows = Math.Max(_rows, int.Parse(s[1]) + 1);
						}
					}

					// The second pass fills the entries, and nodes absent from the file stay zero
					// vectors. Only x and y are parsed with the invariant culture.
					_plateErrorTable = new dvec2[_columns, _rows];
					using (var sr = new System.IO.StreamReader(System.IO.File.OpenRead(fileName)))
					{
						sr.ReadLine();
						while (!sr.EndOfStream)
						{
							var s = sr.ReadLine().Split(';');
							int column = int.Parse(s[0]);
							int row = int.Parse(s[1]);
							double x = double.Parse(s[2], System.Globalization.CultureInfo.InvariantCulture);
							double y = double.Parse(s[3], System.Globalization.CultureInfo.InvariantCulture);
							_plateErrorTable[column, row] = new dvec2(x, y);
						}
					}
				}
			}
		}
	}
}
