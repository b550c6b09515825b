/*
 * Lays out a calibration plate's grid, QR code, fiducials and pattern within the intersection of
 * the workspace, the primary scanner field and the plate. Design binds the plate to _plate, runs
 * DesignGrid, DesignQrCode, DesignFiducials and DesignPattern in that order, and unbinds it in a
 * finally block. Element sizes are rounded up to whole multiples of the plate pitch. A position is
 * accepted only if the element still fits each region after scaling by the maximum gain error
 * about the plate offset. Each region is reduced by its own margin. Margins and paddings default
 * lazily from mark and calibration settings unless set.
 */
using System;
using System.Linq;
using GlmSharp;

using OBNELIN.MarkerPlugin.JobElements;
using OBNELIN.Marker.VectorGraphicElement.Barcode;

namespace OBNELIN.ScanfieldManager.Calibration
{
	public abstract class DesignerBase
	{
		/// <summary>
		/// Multiplied by the QR code's row count and the mark width in GetMinQrSize.
		/// </summary>
		protected const int _minQrLineCount = 4;

		/// <summary>
		/// Lower and upper bounds passed to GetElementSize for the fiducial diameter.
		/// </summary>
		protected const double _minFiducialSize = 3000;
		protected const double _maxFiducialSize = 10000;
		/// <summary>
		/// Floors for the default margins; the default is raised above these when the skywriting
		/// overshoot is longer.
		/// </summary>
		protected const double _minPlateMargin = 1000;
		protected const double _minWorkspaceMargin = 1000;
		protected const double _minScanfieldMargin = 1000;
		protected const double _minGridPadding = 1000;

		protected readonly WorkspaceSetup _workspaceSetup;
		protected readonly CommonCalibrationSettings _calibrationSettings;
		protected readonly MarkSettings _markSettings;

		private dvec2? _elementPadding = null;
		protected dvec2 ElementPadding
		{
			// The default is computed on first read and then cached, so later changes to the
			// settings no longer affect it; assigning a value replaces the cache.
			get => _elementPadding ?? (_elementPadding = GetDefaultElementPadding()).Value;
			set => _elementPadding = value;
		}

		private dvec2? _plateMargin = null;
		public virtual dvec2 PlateMargin
		{
			get => _plateMargin ?? (_plateMargin = GetDefaultPlateMargin()).Value;
			set => _plateMargin = value;
		}

		private dvec2? _workspaceMargin = null;
		public virtual dvec2 WorkspaceMargin
		{
			get => _workspaceMargin ?? (_workspaceMargin = GetDefaultWorkspaceMargin()).Value;
			set => _workspaceMargin = value;
		}

		private dvec2? _scanfieldMargin = null;
		public virtual dvec2 ScanfieldMargin
		{
			get => _scanfieldMargin ?? (_scanfieldMargin = GetDefaultScanfieldMargin()).Value;
			set => _scanfieldMargin = value;
		}

		private dvec2? _gridPadding = null;
		public virtual dvec2 GridPadding
		{
			get => _gridPadding ?? (_gridPadding = GetDefaultGridPadding()).Value;
			set => _gridPadding = value;
		}

		protected ScanControllerSetup _primaryScanner = null;
		public ScanControllerSetup PrimaryScanner
		{
			// Falls back to the workspace's scan controller while no scanner has been assigned.
			get => _primaryScanner ?? _workspaceSetup.ScanController;
			set => _primaryScanner = value;
		}

		/// <summary>
		/// Non-null only while Design runs; the helpers that dereference it (GetElementSize,
		/// TryPlaceElement, CanBeIncludedInPlate, CanBeIncluded) need a plate to be bound.
		/// </summary>
		protected CalibrationPlate _plate = null;

		protected abstract void DesignGrid();
		protected abstract void DesignPattern();

		public DesignerBase(WorkspaceSetup workspaceSetup, CommonCalibrationSettings calibrationSettings, MarkSettings markSettings)
		{
			_workspaceSetup = workspaceSetup;
			_calibrationSettings = calibrationSettings;
			_markSettings = markSettings;
		}

		private dvec2 GetDefaultElementPadding()
			=> new dvec2(_calibrationSettings.CrossLength);

		private dvec2 GetDefaultPlateMargin()
			=> new dvec2(Math.Max(_minPlateMargin, _markSettings.SkywritingExtensionTime
				* _markSettings.MarkSpeed + 500));

		private dvec2 GetDefaultWorkspaceMargin()
			=> new dvec2(Math.Max(_minWorkspaceMargin, _markSettings.SkywritingExtensionTime
				* _markSettings.MarkSpeed + 500));

		private dvec2 GetDefaultScanfieldMargin()
			=> new dvec2(Math.Max(_minScanfieldMargin, _markSettings.SkywritingExtensionTime
				* _markSettings.MarkSpeed + 500));

		/// <summary>
		/// For a cross length of 3000 this gives max(1000, 1500) = 1500.
		/// </summary>
		private dvec2 GetDefaultGridPadding()
			=> new dvec2(Math.Max(_minGridPadding, 0.5 * _calibrationSettings.CrossLength));

		private dvec2 ExpandPositionByGainError(dvec2 position)
		{
			var origin = _plate != null ? _plate.Offset : dvec2.Zero;
			// Scales the offset from the plate origin. With origin (0,0) and MaxGainError 0.01,
			// (10000, 0) becomes (10100, 0); ContractPositionByGainError divides instead and maps
			// it back.
			return (position - origin) * (1 + _calibrationSettings.MaxGainError) + origin;
		}

		private dvec2 ContractPositionByGainError(dvec2 position)
		{
			var origin = _plate != null ? _plate.Offset : dvec2.Zero;
			return (position - origin) / (1 + _calibrationSettings.MaxGainError) + origin;
		}

		private dvec2 ExpandSizeByGainError(dvec2 size)
			=> size * (1 + _calibrationSettings.MaxGainError);

		protected (dvec2 Size, dvec2 Position) GetGridRectangle(CalibrationPlate plate = null)
			=> GetGridRectangle(PrimaryScanner, plate);

		protected (dvec2 Size, dvec2 Position) GetGridRectangle(ScanControllerSetup scanControllerSetup,
			CalibrationPlate plate = null)
		{
			// Each region is shrunk by its own margin plus the grid padding before intersecting.
			var margin = WorkspaceMargin + GridPadding;
			var leftBottom = _workspaceSetup.LeftBottom + margin;
			var rightTop = _workspaceSetup.RightTop - margin;

			margin = ScanfieldMargin + GridPadding;
			leftBottom = dvec2.Max(leftBottom, scanControllerSetup.LeftBottom + margin);
			rightTop = dvec2.Min(rightTop, scanControllerSetup.RightTop - margin);

			if (plate != null) {
				margin = PlateMargin + GridPadding;
				leftBottom = dvec2.Max(leftBottom, plate.LeftBottom + margin);
				rightTop = dvec2.Min(rightTop, plate.RightTop - margin);
			}

			// Contracting the corners means the grid, once expanded by the worst-case gain, still
			// ends at the reduced borders. If the regions do not overlap, a size component comes
			// out zero or negative.
			leftBottom = ContractPositionByGainError(leftBottom);
			rightTop = ContractPositionByGainError(rightTop);

			var size = rightTop - leftBottom;
			var position = 0.5 * (leftBottom + rightTop);
			return (size, position);
		}

		/// <summary>
		/// Same intersection as GetGridRectangle, but without grid padding or gain contraction.
		/// </summary>
		protected double GetMaxDistance(ScanControllerSetup scanControllerSetup, CalibrationPlate plate = null)
		{
			var leftBottom = _workspaceSetup.LeftBottom + WorkspaceMargin;
			var rightTop = _workspaceSetup.RightTop - WorkspaceMargin;

			leftBottom = dvec2.Max(leftBottom, scanControllerSetup.LeftBottom + ScanfieldMargin);
			rightTop = dvec2.Min(rightTop, scanControllerSetup.RightTop - ScanfieldMargin);

			if (plate != null) {
				leftBottom = dvec2.Max(leftBottom, plate.LeftBottom + PlateMargin);
				rightTop = dvec2.Min(rightTop, plate.RightTop - PlateMargin);
			}

			// Largest absolute coordinate of either corner. For corners (-40000,-30000) and
			// (35000,50000) the result is 50000.
			return Math.Max(leftBottom.NormMax, rightTop.NormMax);
		}

		protected double GetMaxDistance(CalibrationPlate plate = null)
			=> GetMaxDistance(PrimaryScanner, plate);

		protected double GetElementSize(double minSize, double maxSize = double.MaxValue)
		{
			if (maxSize <= minSize)
				throw new InvalidOperationException("The minimum size of the element has to be strictly smaller than the maximum size.");

			// Element plus padding on both sides, rounded up to whole pitch cells. The result is
			// the largest size filling those cells, taken over the smaller axis and clamped to
			// [minSize, maxSize]. With padding 1000, minSize 3000 and pitch 4000: 5000 needs 2
			// cells, and 8000 - 2000 gives 6000.
			var margin = minSize + 2 * ElementPadding;
			var patternIndex = (ivec2)dvec2.Ceiling(margin / _plate.Pitch);
			var maxTaggedSize = ((dvec2)patternIndex * _plate.Pitch - 2 * ElementPadding).Min();

			return Math.Max(minSize, Math.Min(maxTaggedSize, maxSize));
		}

		protected double GetMinQrSize(double markWidth)
		{
			// Uses the fixed-length text of a GUID as data, so the row count depends only on the
			// QR profile. For example, 25 rows at mark width 50 give 25 × 4 × 0.8 × 50 = 4000.
			var placeholderQRCode = new MarkableBarcode
			{
				BarcodeProfile = new QrCodeProfile { Data = Guid.Empty.ToString() },
			};
			placeholderQRCode.Initialize();
			return placeholderQRCode.NumberOfRows * _minQrLineCount * 0.8 * markWidth;
		}

		private bool TryPlaceElement(double elementSize, Alignment alignment, out dvec2 position)
		{
			// The direction points from the aligned edge or corner into the plate, and the search
			// walks along it.
			var direction = alignment switch
			{
				Alignment.LeftBottom => new ivec2(1, 1),
				Alignment.Bottom => new ivec2(0, 1),
				Alignment.RightBottom => new ivec2(-1, 1),
				Alignment.Left => new ivec2(1, 0),
				Alignment.Center => throw new InvalidOperationException("Center placement currently not supported."),
				Alignment.Right => new ivec2(-1, 0),
				Alignment.LeftTop => new ivec2(1, -1),
				Alignment.Top => new ivec2(0, -1),
				Alignment.RightTop => new ivec2(-1, -1),
				_ => throw new ArgumentException("Value not recognized.", nameof(alignment)),
			};
			position = dvec2.Zero;

			// Each region's margin is widened by the element padding; these values are used by
			// IsPositionValid below.
			var workspaceMargin = WorkspaceMargin + ElementPadding;
			var scanfieldMargin = ScanfieldMargin + ElementPadding;
			var plateMargin = PlateMargin + ElementPadding;
			var valid = false;

			// Steps along the direction, diagonally for corner alignments, until an index leaves
			// the plate's rows or columns; the first acceptable position ends the search.
			for (var index = GetGridIndexOrigin();
				ContainsIndex(index); index += (dvec2)direction) {
				position = _plate.ToPosition(index);
				if (IsPositionValid(position)) {
					valid = true;
					break;
				}

				// Also tries the neighbour one step along x only, then along y only. This lets a
				// corner search slide along an edge when the diagonal cell fails.
				position = _plate.ToPosition(index + direction.x * dvec2.UnitX);
				if (IsPositionValid(position)) {
					valid = true;
					break;
				}

				position = _plate.ToPosition(index + direction.y * dvec2.UnitY);
				if (IsPositionValid(position)) {
					valid = true;
					break;
				}
			}

			if (valid) {
				// shift the position by half a pitch along the placement direction
				// where the element spans an even number of pattern cells
				var elementIndex = elementSize + (2 * ElementPadding);
				var test = position;
				var patternIndex = (ivec2)dvec2.Ceiling(elementIndex / _plate.Pitch);
				// For example, size 3000 with padding 1000 and pitch 2500 spans 2 cells. Being
				// even, it moves by 1250 on each axis where the direction is non-zero; the shift
				// is kept only if that position is still valid.
				test += (1 - dvec2.Modulo((dvec2)patternIndex, 2)) * (dvec2)direction * 0.5 * _plate.Pitch;
				if (IsPositionValid(test))
					position = test;
			};

			return valid;

			// Helper functions

			// The origin index in the grid is taken from the intersection of the workspace,
			// the scanfield and the plate grid area, on the side opposite to the alignment direction.
			// For example a LeftBottom alignment starts at the left-bottom point of that intersection.
			dvec2 GetGridIndexOrigin()
			{
				var leftBottom = dvec2.Max(_workspaceSetup.LeftBottom,
					dvec2.Max(PrimaryScanner.LeftBottom, _plate.GridLeftBottom));
				// Rounding the lower corner up and the upper corner down keeps the start index
				// inside the intersection; the centre is rounded to the nearest index.
				var gridLeftBottomIndex = dvec2.Ceiling(_plate.ToGridPosition(leftBottom));

				var rightTop = dvec2.Min(_workspaceSetup.RightTop,
					dvec2.Min(PrimaryScanner.RightTop, _plate.GridRightTop));
				var gridRightTopIndex = dvec2.Floor(_plate.ToGridPosition(rightTop));

				var center = 0.5 * (leftBottom + rightTop);
				var gridCenterIndex = dvec2.Round(_plate.ToGridPosition(center));

				return alignment switch
				{
					Alignment.LeftBottom => gridLeftBottomIndex,
					Alignment.Bottom => new dvec2(gridCenterIndex.x, gridLeftBottomIndex.y),
					Alignment.RightBottom => new dvec2(gridRightTopIndex.x, gridLeftBottomIndex.y),
					Alignment.Left => new dvec2(gridLeftBottomIndex.x, gridCenterIndex.y),
					Alignment.Center => throw new InvalidOperationException("Center placement currently not supported."),
					Alignment.Right => new dvec2(gridRightTopIndex.x, gridCenterIndex.y),
					Alignment.LeftTop => new dvec2(gridLeftBottomIndex.x, gridRightTopIndex.y),
					Alignment.Top => new dvec2(gridCenterIndex.x, gridRightTopIndex.y),
					Alignment.RightTop => gridRightTopIndex,
					_ => throw new ArgumentException("Value not recognized.", nameof(alignment)),
				};
			}

			// Valid indices run from 0 to Columns - 1 and from 0 to Rows - 1.
			bool ContainsIndex(dvec2 gridIndex)
				=> 0 <= gridIndex.x && gridIndex.x <= _plate.Columns - 1 &&
				   0 <= gridIndex.y && gridIndex.y <= _plate.Rows - 1;

			bool IsPositionValid(dvec2 position)
			{
				// Only the centre is scaled by the gain error here. It must fit the workspace, the
				// scanner field and the plate, each with its margin plus element padding.
				var expandedPosition = ExpandPositionByGainError(position);
				var size = new dvec2(elementSize);
				var workspaceContains = _workspaceSetup.Contains(expandedPosition, size, workspaceMargin);
				var scanfieldContains = PrimaryScanner.Contains(expandedPosition, size, scanfieldMargin);
				var plateContains = _plate.Contains(expandedPosition, size, plateMargin);
				return workspaceContains && scanfieldContains && plateContains;
			}
		}

		public bool CanBeIncludedInWorkspace(dvec2 position, dvec2 size)
		{
			// Unlike IsPositionValid, these checks scale both position and size by the gain error
			// and use the bare region margin without element padding.
			var expandedPosition = ExpandPositionByGainError(position);
			var expandedSize = ExpandSizeByGainError(size);
			return _workspaceSetup.Contains(expandedPosition, expandedSize, WorkspaceMargin);
		}

		public bool CanBeIncludedInScanfield(dvec2 position, dvec2 size, ScanControllerSetup scanner = null)
		{
			scanner ??= PrimaryScanner;
			var expandedPosition = ExpandPositionByGainError(position);
			var expandedSize = ExpandSizeByGainError(size);
			return scanner.Contains(expandedPosition, expandedSize, ScanfieldMargin);
		}

		public bool CanBeIncludedInPlate(dvec2 position, dvec2 size)
		{
			var expandedPosition = ExpandPositionByGainError(position);
			var expandedSize = ExpandSizeByGainError(size);
			return _plate.Contains(expandedPosition, expandedSize, PlateMargin);
		}

		public bool CanBeIncluded(dvec2 position, double size, ScanControllerSetup scanner = null)
			=> CanBeIncluded(position, new dvec2(size), scanner);

		public bool CanBeIncluded(dvec2 position, dvec2 size, ScanControllerSetup scanner = null)
		{
			var qrDistance = _plate.ComputeVectorDistanceToQrCode(position, size);
			var fiducialDistance = _plate.ComputeVectorDistanceToFiducials(position, size).vec;
			// Fails only when both axes of the distance to the QR code, or both axes of the
			// distance to the fiducials, are below the padding. A distance of (500, 3000) against
			// padding (1000, 1000) still passes.
			var higherSizeThanPadding = !dvec2.LesserThan(qrDistance, ElementPadding).All &&
				!dvec2.LesserThan(fiducialDistance, ElementPadding).All;
			var insideWorkspace = CanBeIncludedInWorkspace(position, size);
			var insideScanfield = CanBeIncludedInScanfield(position, size, scanner ?? PrimaryScanner);
			var insidePlate = CanBeIncludedInPlate(position, size);
			return higherSizeThanPadding && insideWorkspace && insidePlate && insideScanfield;
		}

		protected virtual void DesignQrCode()
		{
			// The QR size has no upper bound, and the code is searched from the left-bottom
			// corner; failure is logged and then thrown.
			var minQrSize = GetMinQrSize(_markSettings.MarkWidth);
			_plate.QrCodeSize = GetElementSize(minQrSize, double.MaxValue);

			if (TryPlaceElement(_plate.QrCodeSize, Alignment.LeftBottom, out var position))
				_plate.QrCodePosition = position;
			else {
				Calibrations.MarkerAPI.Logger.Error("Unable to find a suitable position for the QR code on the plate.");
				throw new InvalidOperationException("Unable to find a suitable position for the QR code on the plate.");
			}
		}

		protected virtual void DesignFiducials()
		{
			// Fiducials take the remaining three corners, with the left-bottom one already
			// searched for the QR code.
			_plate.FiducialDiameter = GetElementSize(_minFiducialSize, _maxFiducialSize);

			var validFiducials = true;
			var fiducialPositions = new dvec2[3];
			// Non-short-circuit &= makes every placement run; positions are stored only if all
			// three succeed.
			validFiducials &= TryPlaceElement(_plate.FiducialDiameter, Alignment.LeftTop, out fiducialPositions[0]);
			validFiducials &= TryPlaceElement(_plate.FiducialDiameter, Alignment.RightTop, out fiducialPositions[1]);
			validFiducials &= TryPlaceElement(_plate.FiducialDiameter, Alignment.RightBottom, out fiducialPositions[2]);

			if (validFiducials)
				_plate.FiducialPositions = fiducialPositions;
			else {
				Calibrations.MarkerAPI.Logger.Error("Unable to find a suitable position for the fiducials on the plate.");
				throw new InvalidOperationException("Unable to find a suitable position for the fiducials on the plate.");
			}
		}

		/// <summary>
		/// For the designers of a whole workspace, which lay out their plates in DesignPattern: the grid is
		/// checked against a default plate of infinite size.
		/// </summary>
		public void Design() => Design(new CalibrationPlate());

		public void Design(CalibrationPlate plate)
		{
			// The finally block clears the plate even when a step throws, so no later call sees
			// it.
			_plate = plate;
			try {
				DesignGrid();
				DesignQrCode();
				DesignFiducials();
				DesignPattern();
			}
			finally {
				_plate = null;
			}
		}

		/// <summary>
		/// Values run row by row from bottom to top, left to right within each row.
		/// </summary>
		private enum Alignment
		{
			LeftBottom = 0,
			Bottom = 1,
			RightBottom = 2,
			Left = 3,
			Center = 4,
			Right = 5,
			LeftTop = 6,
			Top = 7,
			RightTop = 8,
		}
	}
}
