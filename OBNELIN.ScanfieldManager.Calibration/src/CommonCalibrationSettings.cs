using System.Globalization;
using System.Text;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public abstract class CommonCalibrationSettings : SettingsBase
    {
        /// <summary>
        /// The length of the cross we use for alignment.
        /// </summary>
        public double CrossLength
        {
            get => _crossLength;
            set => SetProperty(ref _crossLength, value);
        }
        /// <summary>
        /// The width of the cross we use for alignment.
        /// </summary>
        public double CrossWidth
        {
            get => _crossWidth;
            set => SetProperty(ref _crossWidth, value);
        }

        /// <summary>
        /// The maximum gain error. It is used in the calibration process to check if the calibration is within the acceptable tolerance. If not, the calibration fails.
        /// </summary>
        public double MaxGainError
        {
            get => _maxGainError;
            set => SetProperty(ref _maxGainError, value);
        }

        private double _crossLength = 1000;

        private double _crossWidth = 150;

        /// <summary>
        /// Protected so derived settings can set their own default without raising a property
        /// change. Default tolerance is 1E-2.
        /// </summary>
        protected double _maxGainError = 1E-2;



        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Invariant culture keeps the decimal separator fixed, so 1E-2 prints as 0.01 whatever
            // the locale.
            sb.AppendFormat(CultureInfo.InvariantCulture, "Cross [um]: Length {0}, Width {1}; Maximum gain error: {2};", CrossLength, CrossWidth, MaxGainError);
            return sb.ToString();
        }

        /// <summary>
        /// The version is passed to SettingsBase; derived settings supply it.
        /// </summary>
        protected CommonCalibrationSettings(int version) : base(version)
        {
        }
    }
}
