/*
 * Serializable settings for a multi-field XY calibration. It adds position and rotation error
 * limits, plate size, minimum plate overlap and a different-layers switch to the common
 * calibration settings. Every setter goes through SetProperty for change notification, and
 * ToString appends the values to the base text.
 */
using System;
using System.Globalization;

namespace OBNELIN.ScanfieldManager.Calibration
{
    [Serializable]
    public class MultiFieldXYSettings : CommonCalibrationSettings
    {
        /// <summary>
        /// Passed to the base constructor, so every new instance is stamped with settings version
        /// 2.
        /// </summary>
        public static readonly int CurrentVersion = 2;

        /// <summary>
        /// Default values apply to every newly constructed instance until a setter overrides them.
        /// </summary>
        protected double _maxPositionError = 20000;
        protected double _maxRotationError = 0.01;
        private double _plateSizeX = 600000;
        private double _plateSizeY = 600000;
        private int _minPlateOverlap = 2;
        private bool _isCalibrationOnDifferentLayers = false;

        #region Lifecycle

        public MultiFieldXYSettings() : base(CurrentVersion)
        {
        }

        #endregion Lifecycle

        #region Attributes

        public double MaxPositionError
        {
            get { return _maxPositionError; }
            set { SetProperty(ref _maxPositionError, value); }
        }

        public double MaxRotationError
        {
            get { return _maxRotationError; }
            set { SetProperty(ref _maxRotationError, value); }
        }

        public double PlateSizeX
        {
            get { return _plateSizeX; }
            set { SetProperty(ref _plateSizeX, value); }
        }

        public double PlateSizeY
        {
            get { return _plateSizeY; }
            set { SetProperty(ref _plateSizeY, value); }
        }

        public int MinPlateOverlap
        {
            get { return _minPlateOverlap; }
            set { SetProperty(ref _minPlateOverlap, value); }
        }

        public bool IsCalibrationOnDifferentLayers
        {
            get { return _isCalibrationOnDifferentLayers; }
            set { SetProperty(ref _isCalibrationOnDifferentLayers, value); }
        }

        #endregion Attributes

        public override string ToString()
        {
            // The invariant culture keeps the decimal separator a '.' whatever the user's locale,
            // so 0.01 never becomes "0,01".
            return base.ToString() +
                string.Format(CultureInfo.InvariantCulture, " Maximum position error: {0}; Maximum rotation error: {1}; ", MaxPositionError, MaxRotationError) +
                string.Format(CultureInfo.InvariantCulture, "Plate size: X={0}, Y={1}; Minimum plate overlap: {2};", PlateSizeX, PlateSizeY, MinPlateOverlap);

        }
    }
}
