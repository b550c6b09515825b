using OBNELIN.Marker.Common;
using OBNELIN.Marker.GUI.Common.AttachedMouseControls;
using System.Globalization;
using System.Xml.Schema;
using System.Windows;
using System.Windows.Controls;
using GlmSharp;
using Prism.Events;
using Prism.Mvvm;
using OBNELIN.Shared.Prism.Events;
using OBNELIN.SPICE3.Utils;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public class MarkSettings : SettingsBase
    {
        // (for the new calibration there's only one version that will be serialized)
        public static readonly int CurrentVersion = 2;

        /// <summary>
        /// Default mark and jump delays are 100.
        /// </summary>
        public double MarkDelay { get { return _markDelay; } set { SetProperty(ref _markDelay, value); } }
        public double JumpDelay { get { return _jumpDelay; } set { SetProperty(ref _jumpDelay, value); } }

        public double MarkSpeed { get { return _markSpeed; } set { SetProperty(ref _markSpeed, value); } }
        public double JumpSpeed { get { return _jumpSpeed; } set { SetProperty(ref _jumpSpeed, value); } }

        public double QrMarkSpeed { get { return _qrMarkSpeed; } set { SetProperty(ref _qrMarkSpeed, value); } }
        public double FiducialMarkSpeed { get { return _fiducialMarkSpeed; } set { SetProperty(ref _fiducialMarkSpeed, value); } }
        public double MarkWidth { get { return _markWidth; } set { SetProperty(ref _markWidth, value); } }
        /// <summary>
        /// Powers are stored as fractions; ToString multiplies by 100, so 0.4 is shown as 40 %.
        /// </summary>
        public double LaserPower { get { return _laserPower; } set { SetProperty(ref _laserPower, value); } }
        public double QrLaserPower { get { return _qrLaserPower; } set { SetProperty(ref _qrLaserPower, value); } }
        public double FiducialLaserPower { get { return _fiducialLaserPower; } set { SetProperty(ref _fiducialLaserPower, value); } }
        /// <summary>
        /// Defaults to 0.05; its unit is not stated.
        /// </summary>
        public double LmFrequency { get { return _lmFrequency; } set { SetProperty(ref _lmFrequency, value); } }

        /// <summary> [µs] Laser-on time before the first marked point. </summary>
        public double LaserOnDelay { get { return _laserOnDelay; } set { SetProperty(ref _laserOnDelay, value); } }

        /// <summary> [µs] Laser-off time after last marked point. </summary>
        public double LaserOffDelay { get { return _laserOffDelay; } set { SetProperty(ref _laserOffDelay, value); } }

        /// <summary> [µs] Laser-on time (advance) before the first marked point. </summary>
        public double SkywritingLaserOnDelay { get { return _skywritingLaserOnDelay; } set { SetProperty(ref _skywritingLaserOnDelay, value); } }

        /// <summary> [µs] Laser-off time (advance) after last marked point. </summary>
        public double SkywritingLaserOffDelay { get { return _skywritingLaserOffDelay; } set { SetProperty(ref _skywritingLaserOffDelay, value); } }

        /// <summary> [µs] Skywriting extension time (advance to lengthen marking lines for better post-pulse settling). </summary>
        public double SkywritingExtensionTime { get { return _skywritingExtensionTime; } set { SetProperty(ref _skywritingExtensionTime, value); } }

        /// <summary> [bit] Z height of the marking plane. </summary>
        public double PositionZ { get { return _positionZ; } set { SetProperty(ref _positionZ, value); } }

        /// <summary> Default constructor for deserialization. </summary>
        public MarkSettings() : base(CurrentVersion) { }

        /// <summary>
        /// Speeds are printed in m/s, width in μm and delays in μs; invariant culture keeps the
        /// number format independent of the locale.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                $"Speed [m/s] : Mark {MarkSpeed}, Jump {JumpSpeed}, QR-Code {QrMarkSpeed}, Fiducial {FiducialMarkSpeed};" +
                $" MarkWidth [μm]: {MarkWidth};" +
                $" Power [%]: Mark {LaserPower * 100.0}, QR-Code {QrLaserPower * 100.0}, Fiducial {FiducialLaserPower * 100.0};" +
                $" Delay [μs]: Mark {MarkDelay}, Jump {JumpDelay}, LaserOn {LaserOnDelay}, LaserOff {LaserOffDelay};" +
                $" SkyWriting [μs]: ExtTime {SkywritingExtensionTime}, OnDelay {SkywritingLaserOnDelay}, OffDelay {SkywritingLaserOffDelay};" +
                $" Z={PositionZ}");
        }

        /// <summary>
        /// Defaults: delays 100, speeds 1, width 50, powers 0.4, all laser and skywriting on/off
        /// delays 0, skywriting extension 1320 μs, Z 0.
        /// </summary>
        private double _markDelay = 100;
        private double _jumpDelay = 100;

        private double _markSpeed = 1;
        private double _jumpSpeed = 1;

        private double _qrMarkSpeed = 1;
        private double _fiducialMarkSpeed = 1;

        private double _markWidth = 50;

        private double _laserPower = 0.4;
        private double _qrLaserPower = 0.4;
        private double _fiducialLaserPower = 0.4;

        private double _lmFrequency = 0.05;

        /// <summary> [µs] Laser-on time before the first marked point. </summary>
        private double _laserOnDelay = 0;

        /// <summary> [µs] Laser-off time after last marked point. </summary>
        private double _laserOffDelay = 0;

        /// <summary> [µs] Laser-on time (advance) before the first marked point. </summary>
        private double _skywritingLaserOnDelay = 0;

        /// <summary> [µs] Laser-off time (advance) after last marked point. </summary>
        private double _skywritingLaserOffDelay = 0;

        /// <summary> [µs] Skywriting extension time (advance to lengthen marking lines for better post-pulse settling). </summary>
        private double _skywritingExtensionTime = 1320;

        /// <summary> [bit] Z height of the marking plane. </summary>
        private double _positionZ = 0;
    }
}
