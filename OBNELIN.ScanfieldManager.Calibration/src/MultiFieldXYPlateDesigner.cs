/*
 * Lays out a multi-scanner calibration plate on a grid shared by all scanners and stores the
 * per-scanner mark positions on the plate. Per-plate inputs and results are kept on the plate
 * under fixed string keys, through the static get/set pairs. DesignGrid snaps the plate's
 * effective area onto the common grid and records the grid index of the first feature.
 * DesignPattern then uses that index, the plate's Rows and Columns and the
 * AssignedScannerByGridposition callback to build one position list per scanner, with the primary
 * scanner first.
 */
using GlmSharp;

using System;
using System.Collections.Generic;
using System.Linq;

namespace OBNELIN.ScanfieldManager.Calibration
{
	public class MultiFieldXYPlateDesigner : DesignerBase
	{
		/// <summary>
		/// Keys under which plate values are stored; each get/set pair below reads and writes the
		/// same key.
		/// </summary>
		private const string _primaryScannerPath = "PrimaryScanner";

		private const string _scannersPath = "Scanners";

		private const string _areasPath = "Areas";

		private const string _gridCoverages = "GridCoverages";

		private const string _centerPositionPath = "CenterPosition";

		private const string _effectivePlateSizePath = "EffectivePlateSize";

		private const string _numberOfLayersByScannerPath = "NumberOfLayersByScanner";

		private const string _distanceScannerToMiddleLayerByScannerPath = "DistanceScannerToMiddleLayerByScanner";

		private const string _heightMeasuredLayerByScannerPath = "HeightMeasuredLayerByScanner";

		private const string _scannerPositionsMapPath = "ScannerPositionMap";

		private dvec2 _commonGridPitch;

		private dvec2 _commonGridOffset;

		/// <summary>
		/// Common-grid index of the plate's first feature, written by DesignGrid;
		/// BuildGridToScannerMap adds plate column and row to it to get common-grid indices.
		/// </summary>
		private ivec2 _gridPositionFeature0;

		/// <summary>
		/// Maps a common-grid index (p, q) to the owning scanner, or null for none;
		/// BuildGridToScannerMap calls it without a null check, so it must be set before
		/// DesignPattern runs.
		/// </summary>
		private Func<int, int, ScanControllerSetup> _assignedScannerByGridposition;


		public dvec2 CommonGridPitch
		{
			get => _commonGridPitch;
			set => _commonGridPitch = value;
		}


		public dvec2 CommonGridOffset
		{
			get => _commonGridOffset;
			set => _commonGridOffset = value;
		}


		/// <summary>
		/// The constructor only accepts MultiFieldXYSettings, so this cast yields the settings
		/// passed in.
		/// </summary>
		private new MultiFieldXYSettings CalibrationSettings => base._calibrationSettings as MultiFieldXYSettings;


		public Func<int, int, ScanControllerSetup> AssignedScannerByGridposition
		{
			get => _assignedScannerByGridposition;
			set => _assignedScannerByGridposition = value;
		}


		public MultiFieldXYPlateDesigner(WorkspaceSetup workspaceSetup, MultiFieldXYSettings calibrationSettings,
		                                 MarkSettings markSettings)
			: base(workspaceSetup, calibrationSettings, markSettings)
		{}


		public static ScanControllerSetup GetPrimaryScanner(CalibrationPlate plate)
			=> plate.GetValue<ScanControllerSetup>(_primaryScannerPath);


		public static void SetPrimaryScanner(CalibrationPlate plate, ScanControllerSetup scanner)
			=> plate.SetValue(_primaryScannerPath, scanner);


		public static ScanControllerSetup[] GetScanners(CalibrationPlate plate)
			=> plate.GetValue<ScanControllerSetup[]>(_scannersPath);


		public static void SetScanners(CalibrationPlate plate, ScanControllerSetup[] scanners)
			=> plate.SetValue(_scannersPath, scanners);


		public static double[] GetAreas(CalibrationPlate plate)
			=> plate.GetValue<double[]>(_areasPath);


		public static void SetAreas(CalibrationPlate plate, double[] areas)
			=> plate.SetValue(_areasPath, areas);


		public static double[] GetGridCoverages(CalibrationPlate plate)
			=> plate.GetValue<double[]>(_gridCoverages);


		public static void SetGridCoverages(CalibrationPlate plate, double[] gridCoverages)
			=> plate.SetValue(_gridCoverages, gridCoverages);


		public static dvec2 GetCenterPosition(CalibrationPlate plate)
			=> plate.GetValue<dvec2>(_centerPositionPath);


		public static void SetCenterPosition(CalibrationPlate plate, dvec2 center)
			=> plate.SetValue(_centerPositionPath, center);


		public static dvec2 GetEffectivePlateSize(CalibrationPlate plate)
			=> plate.GetValue<dvec2>(_effectivePlateSizePath);


		public static void SetEffectivePlateSize(CalibrationPlate plate, dvec2 size)
			=> plate.SetValue(_effectivePlateSizePath, size);


		public static int[] GetNumberOfLayersByScanner(CalibrationPlate plate)
			=> plate.GetValue<int[]>(_numberOfLayersByScannerPath);


		public static void SetNumberOfLayersByScanner(CalibrationPlate plate, int[] numberOfLayersByScanner)
			=> plate.SetValue(_numberOfLayersByScannerPath, numberOfLayersByScanner);


		public static double[] GetDistanceScannerToMiddleLayerByScanner(CalibrationPlate plate)
			=> plate.GetValue<double[]>(_distanceScannerToMiddleLayerByScannerPath);


		public static void SetDistanceScannerToMiddleLayerByScanner(CalibrationPlate plate, double[] distanceByScanner)
			=> plate.SetValue(_distanceScannerToMiddleLayerByScannerPath, distanceByScanner);


		public static double[] GetHeightMeasuredLayerByScanner(CalibrationPlate plate)
			=> plate.GetValue<double[]>(_heightMeasuredLayerByScannerPath);


		public static void SetHeightMeasuredLayerByScanner(CalibrationPlate plate, double[] heightByScanner)
			=> plate.SetValue(_heightMeasuredLayerByScannerPath, heightByScanner);


		/// <summary>
		/// Holds the list written by DesignPattern: primary scanner first, then the others in
		/// Scanners order.
		/// </summary>
		public static List<ScannerAndPositions> GetScannerPositionsMap(CalibrationPlate plate)
		{
			return plate.GetValue<List<ScannerAndPositions>>(_scannerPositionsMapPath);
		}


		private static void SetScannerPositionsMap(CalibrationPlate plate, List<ScannerAndPositions> map)
			=> plate.SetValue(_scannerPositionsMapPath, map);


		/// <summary>
		/// Picks the grid points inside the effective area. Example: center (0,0), effective size
		/// (100,80), pitch (10,10), grid offset (5,5): min (-50,-40) gives ceil(-5.5, -4.5) =
		/// (-5,-4); max (50,40) gives floor(4.5, 3.5) = (4,3). Feature0 is then (-45,-35), with 10
		/// columns and 8 rows.
		/// </summary>
		protected override void DesignGrid()
		{
			_plate.Offset = GetCenterPosition(_plate);
			// Size comes from the settings, while the grid bounds use the stored effective size.
			_plate.Size = new dvec2(CalibrationSettings.PlateSizeX, CalibrationSettings.PlateSizeY);
			var effectivePlateSize = GetEffectivePlateSize(_plate);
			var plateMin           = _plate.Offset - 0.5 * effectivePlateSize;
			dvec2 vector           = dvec2.Div(plateMin - CommonGridOffset, CommonGridPitch);
			// Ceiling takes the first grid line at or past the lower edge, so no feature lies
			// below it.
			_gridPositionFeature0 = (ivec2) dvec2.Ceiling(vector);
			// The effective size already keeps PlateMargin inside both edges.
			var plateMax = _plate.Offset + 0.5 * effectivePlateSize;
			dvec2 vector2         = dvec2.Div(plateMax - CommonGridOffset, CommonGridPitch);
			// Floor takes the last grid line at or before the upper edge; if no grid line falls in
			// between, Columns or Rows come out as zero.
			var     gridPositionMax       = (ivec2) dvec2.Floor(vector2);
			_plate.Feature0 = CommonGridOffset + (dvec2) _gridPositionFeature0 * CommonGridPitch;
			_plate.Pitch    = CommonGridPitch;
			_plate.Columns  = gridPositionMax.x - _gridPositionFeature0.x + 1;
			_plate.Rows     = gridPositionMax.y - _gridPositionFeature0.y + 1;
		}


		/// <summary>
		/// Returns (plate grid index, scanner index) pairs for every grid point that has an owning
		/// scanner able to mark it. The scan is row-major, so k equals j * Columns + i, the same
		/// index that ToPosition(int) takes.
		/// </summary>
		private (int GridIndex, int ScannerIndex)[] BuildGridToScannerMap()
		{
			var scanners                             = GetScanners(_plate);
			var areas                                = GetAreas(_plate);
			var scannerMap                           = new int?[_plate.Columns * _plate.Rows];
			var k = 0;
			for (var j = 0; j < _plate.Rows; j++)
			{
				for (var i = 0; i < _plate.Columns; i++)
				{
					var position = _plate.ToPosition(i, j);

					var gridP = _gridPositionFeature0.x + i;
					var gridQ = _gridPositionFeature0.y + j;
					var assigned = AssignedScannerByGridposition(gridP, gridQ);
					// The cross must fit with a margin of twice CrossLength in the assigned
					// scanner's field; otherwise the point is left without an owner.
					if (assigned != null && CanBeIncluded(position, 2.0 * _calibrationSettings.CrossLength, assigned))
					{
						// The returned scanner must be an element of the plate's Scanners array;
						// otherwise IndexOf gives -1, which matches no scanner in DesignPattern.
						var index = Array.IndexOf<ScanControllerSetup>(scanners, assigned);
						scannerMap[k] = index;
					}
					else
						scannerMap[k] = null;
					k++;
				}
			}

			// Drops unowned points and keeps the rest in grid order.
			return (from n in scannerMap.Select((int? n, int i) => (n == null) ? null : new { Index = i, ScannerIndex = n.Value })
					where n != null
					select (n.Index, n.ScannerIndex)).ToArray();
		}


		protected override void DesignPattern()
		{
			var scanners             = GetScanners(_plate);
			var primaryScanner       = GetPrimaryScanner(_plate).Name;
			// The primary scanner is found by name; Single throws if no scanner, or more than one,
			// has that name.
			var primaryIndex         = scanners.Select((ScanControllerSetup n, int i) => new { Index = i, Name = n.Name }).Single(n => n.Name == primaryScanner).Index;
			var mapByGridIndex       = BuildGridToScannerMap();

			List<ScannerAndPositions> map = new List<ScannerAndPositions>
			{
				new ScannerAndPositions
				{
					ScannerIndex       = primaryIndex,
					ScanControllerName = scanners[primaryIndex].Name,
					Positions          = GetPositionForScanner(primaryIndex)
				}
			};
			// Adds the remaining scanners in array order and skips the primary.
			map.AddRange(from n in Enumerable.Range(0, scanners.Length)
						 where n != primaryIndex
						 select new ScannerAndPositions
						 {
							 ScannerIndex       = n,
							 ScanControllerName = scanners[n].Name,
							 Positions          = GetPositionForScanner(n)
						 });

			SetScannerPositionsMap(_plate, map);

			List<dvec2> GetPositionForScanner(int scannerIndex)
			{
				// Looks the scanner up in the workspace list by the same index as the plate's
				// Scanners array, so both lists must be in the same order.
				var scanControllerSetup = _workspaceSetup.ScanControllers[scannerIndex];

				// Positions are sorted by grid index, that is row by row. CanBeIncluded is checked
				// again against the workspace controller.
				var positions = mapByGridIndex
					.Where(n => n.ScannerIndex == scannerIndex)
					.OrderBy(n => n.GridIndex)
					.Select(n => _plate.ToPosition(n.GridIndex))
					.Where(position => CanBeIncluded(position, 2.0 * _calibrationSettings.CrossLength, scanControllerSetup))
					.ToList();
				return positions;
			}
		}


		/// <summary>
		/// One scanner's entry in the plate's position map; ScannerIndex points into the plate's
		/// Scanners array.
		/// </summary>
		public struct ScannerAndPositions
		{
			public int ScannerIndex { get; set; }


			public string ScanControllerName { get; set; }


			public List<dvec2> Positions { get; set; }


			public override string ToString()
				=> $"ScannerIndex={ScannerIndex}, Name={ScanControllerName}, {Positions?.Count} positions";
		}
	}
}
