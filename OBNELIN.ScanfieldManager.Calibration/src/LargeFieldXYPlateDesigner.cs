/*
 * Lays out a calibration plate's feature grid by snapping it onto a common grid, defined by an
 * offset and a pitch, so that the grid covers the plate's effective area. It then keeps the grid
 * coordinates that pass CanBeIncluded. Plate parameters are stored on the plate itself under
 * string keys through the static accessors. DesignGrid reads the center, size, offset and pitch
 * and writes Feature0, Pitch, Columns and Rows. DesignPattern turns the plate's grid positions
 * into coordinates and stores the accepted ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;

namespace OBNELIN.ScanfieldManager.Calibration;

public class LargeFieldXYPlateDesigner : DesignerBase
{
    #region Fields
    private const string _centerPositionPath = @"CenterPosition";
    private const string _effectivePlateSizePath = @"EffectivePlateSize";
    private const string _includedPositionsPath = @"IncludePositions";
    private const string _commonGridOffsetPath = @"CommonGridOffset";
    private const string _commonGridPitchPath = @"CommonGridPitch";

    /// <summary>
    /// Indices of Feature0 on the common grid, counted from the common offset in pitch steps, as
    /// computed by DesignGrid.
    /// </summary>
    private (int, int) _gridpositionFeature0;
    #endregion

    #region Properties
    /// <summary>
    /// Because of the `as` cast, this is null when the settings object is not a
    /// LargeFieldXYSettings.
    /// </summary>
    private LargeFieldXYSettings CalibrationSettings => _calibrationSettings as LargeFieldXYSettings;
    #endregion

    #region Constructors
    public LargeFieldXYPlateDesigner(WorkspaceSetup workspaceSetup, LargeFieldXYSettings calibrationSettings, MarkSettings markSettings) : base(workspaceSetup, calibrationSettings, markSettings)
    {
    }

    #endregion

    #region Methods 
    #region Public Methods
    public static dvec2 GetCenterPosition(CalibrationPlate plate) => plate.GetValue<dvec2>(_centerPositionPath);
    public static void SetCenterPosition(CalibrationPlate plate, dvec2 center) => plate.SetValue(_centerPositionPath, center);

    public static dvec2 GetEffectivePlateSize(CalibrationPlate plate) => plate.GetValue<dvec2>(_effectivePlateSizePath);
    public static void SetEffectivePlateSize(CalibrationPlate plate, dvec2 size) => plate.SetValue(_effectivePlateSizePath, size);

    public static dvec2 GetCommonGridOffset(CalibrationPlate plate) => plate.GetValue<dvec2>(_commonGridOffsetPath);
    public static void SetCommonGridOffset(CalibrationPlate plate, dvec2 offset) => plate.SetValue(_commonGridOffsetPath, offset);

    public static dvec2 GetCommonGridPitch(CalibrationPlate plate) => plate.GetValue<dvec2>(_commonGridPitchPath);
    public static void SetCommonGridPitch(CalibrationPlate plate, dvec2 pitch) => plate.SetValue(_commonGridPitchPath, pitch);

    public static List<dvec2> GetIncludedPositions(CalibrationPlate plate) => plate.GetValue<List<dvec2>>(_includedPositionsPath);
    /// <summary>
    /// Private, so the included positions are written only by DesignPattern.
    /// </summary>
    private static void SetIncludedPositions(CalibrationPlate plate, List<dvec2> positions) => plate.SetValue(_includedPositionsPath, positions);

    #endregion

    #region Protected Methods
    protected override void DesignGrid()
    {
        var plateCenter = GetCenterPosition(_plate);
        var plateEffectiveSize = GetEffectivePlateSize(_plate);
        var commonGridOffset = GetCommonGridOffset(_plate);
        var commonGridPitch = GetCommonGridPitch(_plate);

        // This is the minimum corner of the effective area. Example: center (0,0) and size
        // (100,80) give (-50,-40).
        var plateUpperLeftPosition = plateCenter - 0.5 * plateEffectiveSize;
        var gridPosition = (plateUpperLeftPosition - commonGridOffset) / commonGridPitch;
        // Ceiling picks the first common grid index at or past the corner. With offset (0,0) and
        // pitch (15,15), (-3.33,-2.67) becomes (-3,-2), so Feature0 is (-45,-30).
        _gridpositionFeature0.Item1 = (int)Math.Ceiling(gridPosition.x);
        _gridpositionFeature0.Item2 = (int)Math.Ceiling(gridPosition.y);

        _plate.Feature0 = new dvec2(commonGridOffset.x + _gridpositionFeature0.Item1 * commonGridPitch.x, commonGridOffset.y + _gridpositionFeature0.Item2 * commonGridPitch.y);
        _plate.Pitch = commonGridPitch;
        // This counts the whole pitches from Feature0 to the far edge, plus one. In the example, x
        // gives (50+45)/15 = 6.33, truncated to 6, so 7 columns (-45..45); y gives 70/15,
        // truncated to 4, so 5 rows.
        _plate.Columns = (int)((plateCenter.x + 0.5 * plateEffectiveSize.x - _plate.Feature0.x) / _plate.Pitch.x) + 1;
        _plate.Rows = (int)((plateCenter.y + 0.5 * plateEffectiveSize.y - _plate.Feature0.y) / _plate.Pitch.y) + 1;
        Calibrations.MarkerAPI.Logger.Info($@"Plate {_plate}, Grid: Feature0 {_plate.Feature0}, Pitch {_plate.Pitch}, Columns {_plate.Columns}, Rows {_plate.Rows}.");
    }

    protected override void DesignPattern()
    {
        // Each grid index is mapped to a plate coordinate and kept only if CanBeIncluded accepts
        // it with the configured cross length.
        var positions = _plate.AllGridPositions.Select(gridPosition => _plate.ToPosition((dvec2)gridPosition)).Where(position => CanBeIncluded(position, _calibrationSettings.CrossLength, null)).ToList();
        SetIncludedPositions(_plate, positions);
        Calibrations.MarkerAPI.Logger.Info($@"Plate {_plate}, Included positions: Count {GetIncludedPositions(_plate).Count}.");
    }

    #endregion
    #endregion
}
