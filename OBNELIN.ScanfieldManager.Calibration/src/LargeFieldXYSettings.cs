/*
 * Holds the large-field XY calibration settings: plate size in X and Y, minimum pitch and minimum
 * plate overlap. Each property raises a change notification through SetProperty. The parameterless
 * constructor passes CurrentVersion to the base for deserialization, and ToString extends the base
 * summary with these four values.
 */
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
    public class LargeFieldXYSettings : CommonCalibrationSettings
    {
        // (for the new calibration there's only one version that will be serialized)
        public static readonly int CurrentVersion = 2;

        public double PlateSizeX { get { return _plateSizeX; } set { SetProperty(ref _plateSizeX, value); } }
        public double PlateSizeY { get { return _plateSizeY; } set { SetProperty(ref _plateSizeY, value); } }
        public double MinPitch { get { return _minPitch; } set { SetProperty(ref _minPitch, value); } }
        public int MinPlateOverlap { get { return _minPlateOverlap; } set { SetProperty(ref _minPlateOverlap, value); } }

        /// <summary>
        /// Appends the plate values to the base text. With the defaults it adds " Plate size:
        /// X=600000, Y=600000; Minimum pitch: 8000; Minimum plate overlap: 2;".
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + string.Format(CultureInfo.InvariantCulture, $" Plate size: X={PlateSizeX}, Y={PlateSizeY}; Minimum pitch: {MinPitch}; Minimum plate overlap: {MinPlateOverlap};");
        }

        /// <summary> Default constructor for deserialization. </summary>
        public LargeFieldXYSettings() : base(CurrentVersion) { }

        private double _plateSizeX = 600000;
        private double _plateSizeY = 600000;
        private double _minPitch = 8000;
        /// <summary>
        /// The setter does no range checking, so any int, including zero or a negative value,
        /// replaces this default of 2.
        /// </summary>
        private int _minPlateOverlap = 2;
    }
}
