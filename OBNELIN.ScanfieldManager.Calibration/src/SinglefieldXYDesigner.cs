/*
 * Designs a single-field XY calibration plate. It lays out a grid of crosses sized to fit the grid
 * rectangle, then records which grid positions to mark, plus layer and distance values read from
 * the first scan head's correction file. These values are stored on the CalibrationPlate under
 * string keys, so the static getters can read them back from a plate alone.
 * ComputeDesignInformation replaces _plate and runs DesignGrid. DesignPattern reads the grid
 * positions of _plate, so it needs a plate whose grid has already been designed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;
using OBNELIN.Marker.Device;
using OBNELIN.Marker.Device.ScanController;
using OBNELIN.Marker.Corrections;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class SinglefieldXYDesigner : DesignerBase
    {
        #region constants
        /// <summary>
        /// Upper limits on the grid size in each direction; DesignGrid clamps the computed counts
        /// to these.
        /// </summary>
        private const int _maxColumns = 65;
        private const int _maxRows = 65; 

        /// <summary>
        /// Keys under which the design values are stored on the plate through GetValue and
        /// SetValue.
        /// </summary>
        private const string _includedPositionsPath = "IncludePositions";
        private const string _numberOfLayersPath = "NumberOfLayers";
        private const string _distanceScannerToMiddleLayerPath = "DistanceScannerToMiddleLayer"; 
        private const string _heightMeasuredLayerPath = "HeightMeasuredLayer"; 
        #endregion

        #region properties
        public dvec2 Offset { get { return _plate.Offset; } }
        public dvec2 Pitch { get { return _plate.Pitch; } } 
        #endregion

        #region static getters and setters
        /// <summary>
        /// Static so that any plate can be queried without a designer instance; the getters are
        /// public while the setters stay private or protected.
        /// </summary>
        public static List<dvec2> GetIncludedPositions(CalibrationPlate plate) => plate.GetValue<List<dvec2>>(_includedPositionsPath);
        private static void SetIncludedPositions(CalibrationPlate plate, List<dvec2> positions) => plate.SetValue(_includedPositionsPath, positions);

        public static int GetNumberOfLayers(CalibrationPlate plate) => plate.GetValue<int>(_numberOfLayersPath);
        protected static void SetNumberOfLayers(CalibrationPlate plate, int numberOfLayers) => plate.SetValue(_numberOfLayersPath, numberOfLayers);

        public static double GetDistanceScannerToMiddleLayer(CalibrationPlate plate) => plate.GetValue<double>(_distanceScannerToMiddleLayerPath);
        protected static void SetDistanceScannerToMiddleLayer(CalibrationPlate plate, double distance) => plate.SetValue(_distanceScannerToMiddleLayerPath, distance);

        public static double GetHeightMeasuredLayer(CalibrationPlate plate) => plate.GetValue<double>(_heightMeasuredLayerPath);
        protected static void SetHeightMeasuredLayer(CalibrationPlate plate, double height) => plate.SetValue(_heightMeasuredLayerPath, height);
        #endregion

        /// <summary>
        /// The base class holds the settings; the `as` cast yields null if they are not
        /// SingleFieldXYSettings.
        /// </summary>
        private SingleFieldXYSettings CalibrationSettings => _calibrationSettings as SingleFieldXYSettings;

        #region constructor
        public SinglefieldXYDesigner(WorkspaceSetup workspaceSetup, SingleFieldXYSettings calibrationSettings, MarkSettings markSettings)
          : base(workspaceSetup, calibrationSettings, markSettings)
        {

        }
        #endregion

        #region public functions
        public void ComputeDesignInformation()
        {
            // A fresh plate on each call means no grid or stored values from an earlier design
            // carry over.
            _plate = new CalibrationPlate();
            DesignGrid();
        }
        #endregion

        #region protected functions
        protected override void DesignGrid()
        {
            (dvec2 Size, dvec2 Center) = GetGridRectangle();
            // The cell spacing is the cross length with a 50% margin plus twice the maximum
            // distance scaled by the gain error, leaving room for displacement on both sides. For
            // example, CrossLength 2, max distance 50 and MaxGainError 0.01 give 3 + 1 = 4.
            double crossLength = 1.5 * CalibrationSettings.CrossLength;
            double maxDistance = 2.0 * GetMaxDistance() * CalibrationSettings.MaxGainError;
            crossLength += maxDistance;

            // The integer cast truncates: a width of 100 with spacing 4 gives 25 columns, and the
            // count never exceeds 65.
            int hCount = Math.Min((int)(Size.x / crossLength), _maxColumns);
            int vCount = Math.Min((int)(Size.y / crossLength), _maxRows);

            _plate.Columns = hCount;
            _plate.Rows = vCount;
            // Dividing by count minus one puts the first and last crosses on the rectangle edges:
            // 100 / 24 ≈ 4.167.
            _plate.Pitch = new dvec2(Size.x / (hCount - 1), Size.y / (vCount - 1));
            // Feature0 is the rectangle corner, the center minus half the size: size (100, 80)
            // around (0, 0) gives (-50, -40).
            _plate.Feature0 = -0.5 * Size + Center;
        }

        protected override void DesignPattern()
        {
            // Maps every grid index to a plate position and keeps only the positions CanBeIncluded
            // accepts for the cross length.
            List<dvec2> includedPositions = _plate.AllGridPositions.Select(gridPosition => _plate.ToPosition((dvec2)gridPosition)).Where(position => CanBeIncluded(position, _calibrationSettings.CrossLength)).ToList();
            SetIncludedPositions(_plate, includedPositions);

            string scanControllerName = _workspaceSetup.ScanController.Name;
            // Finds the scan controller device by the workspace's controller name. Only its first
            // scan head's correction file is used.
            BaseScanController scanController = Calibrations.MarkerAPI.DeviceManager.GetDevice(typeof(BaseScanController), scanControllerName) as BaseScanController;

            string correctionFileName = scanController.ScanHeads.First().CorrectionFile;
            FieldCorrection correction = new FieldCorrection(correctionFileName);
            // Multiple layers are used only if the correction has a nonzero Z field size and more
            // than one layer.
            bool onDifferentLayers = (correction.FieldSizeZ != 0.0 && (correction.Layers > 1));
            SetNumberOfLayers(_plate, onDifferentLayers ? correction.Layers : 1);
            Calibrations.MarkerAPI.Logger.Warn($"Calibration on different layers: {onDifferentLayers}.");

            var correctionFieldOffsetZ = correction.OpticalParam.FieldOffset.Z;
            double nominalScannerDistance;

            // Takes the distance from the first usable optical parameters: X2Y plus Y2Z0, then
            // Y2Z0 alone, then WorkingDistance. Each is shifted by the Z field offset, and the
            // result is NaN if none is available.
            if (!double.IsNaN(correction.OpticalParam.X2Y) && !double.IsNaN(correction.OpticalParam.Y2Z0))
            {
                nominalScannerDistance = correction.OpticalParam.X2Y + correction.OpticalParam.Y2Z0 + correctionFieldOffsetZ;
            }
            else if (!double.IsNaN(correction.OpticalParam.Y2Z0))
            {
                nominalScannerDistance = correction.OpticalParam.Y2Z0 + correctionFieldOffsetZ;
            }
            else if (!double.IsNaN(correction.OpticalParam.WorkingDistance))
            {
                nominalScannerDistance = correction.OpticalParam.WorkingDistance + correctionFieldOffsetZ;
            }
            else
            {
                nominalScannerDistance = double.NaN;
            }

            // Without a nominal distance, a multi-layer setup falls back to one layer, but the NaN
            // distance is still stored.
            if(double.IsNaN(nominalScannerDistance))
            {
                Calibrations.MarkerAPI.Logger.Warn($"Could not determine the nominal scanner distance.");
                if (onDifferentLayers)
                {
                    SetNumberOfLayers(_plate, 1);
                    Calibrations.MarkerAPI.Logger.Warn($"Defaulting to calibration on single layer.");
                }
            }
            
            SetDistanceScannerToMiddleLayer(_plate, nominalScannerDistance);

            // The measured layer height is the mark Z position shifted by the same field offset: 5
            // + (-2) = 3.
            double heightMeasuredLayer = _markSettings.PositionZ + correctionFieldOffsetZ;
            SetHeightMeasuredLayer(_plate, heightMeasuredLayer);
        }
        #endregion
    }
}
