using System.Globalization;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class ZCalibrationSettings : CommonCalibrationSettings
    {
        public static readonly int CurrentVersion = 1;

        private int _lineCount = 11;
        private double _lineLength = 2000;
        private double _lineSpacing = 200;
        private double _rayleighLength = 500;
        private double _rangeInRayleighs = 4;

        public ZCalibrationSettings() : base(CurrentVersion)
        {
        }

        /// <summary>
        /// The number of lines per group, each marked at its own focus height.
        /// </summary>
        public int LineCount
        {
            get => _lineCount;
            set => SetProperty(ref _lineCount, value);
        }

        public double LineLength
        {
            get => _lineLength;
            set => SetProperty(ref _lineLength, value);
        }

        public double LineSpacing
        {
            get => _lineSpacing;
            set => SetProperty(ref _lineSpacing, value);
        }

        /// <summary>
        /// The Rayleigh length of the laser focus [um].
        /// </summary>
        public double RayleighLength
        {
            get => _rayleighLength;
            set => SetProperty(ref _rayleighLength, value);
        }

        /// <summary>
        /// The focus range the lines of a group span, in Rayleigh lengths.
        /// </summary>
        public double RangeInRayleighs
        {
            get => _rangeInRayleighs;
            set => SetProperty(ref _rangeInRayleighs, value);
        }

        public override string ToString()
        {
            return base.ToString() + string.Format(CultureInfo.InvariantCulture, " Lines: {0}, Length {1}, Spacing {2}; Rayleigh length: {3}; Range [zR]: {4};",
                LineCount, LineLength, LineSpacing, RayleighLength, RangeInRayleighs);
        }
    }
}
