/*
 * Holds the pin choices for two special functions, arm laser and pilot, each packing an IO port
 * and a pin into one integer. GetPortPin unpacks that integer, treating NoPin as a disabled
 * function, and GetSettings hands both settings out together in a fixed order.
 */
using System.Collections.Generic;
using OBNELIN.Marker.Device.IOController;

namespace OBNELIN.Marker.RtcPlugin
{
    public class SpecialFunctions
    {
        public const int NoPin = 65536;

        public ArmLaserSettings ArmLaser { get; } = new ArmLaserSettings();
        public PilotSettings Pilot { get; } = new PilotSettings();

        /// <summary>
        /// Builds a new read-only list on each call, always arm laser first and pilot second.
        /// </summary>
        public IReadOnlyList<BaseSpecialFunctionSettings> GetSettings() => new List<BaseSpecialFunctionSettings>
        {
            ArmLaser,
            Pilot
        }.AsReadOnly();
    }

    public abstract class BaseSpecialFunctionSettings
    {
        public Polarity Polarity { get; set; }

        internal abstract int GetValue { get; }
        internal virtual int Function { get; } = 1;
        public abstract string Label { get; }

        internal virtual void GetPortPin(out IOPort port, out int pin, out bool enabled)
        {
            var value = GetValue;
            // NoPin yields pin 0 on the Laser port with enabled false, so callers must check
            // enabled before using port or pin.
            if (value == SpecialFunctions.NoPin)
            {
                pin = 0;
                port = IOPort.Laser;
                enabled = false;
                return;
            }
            enabled = true;
            // The low 8 bits are the pin and the bits above them the port: a value of 0x0203 gives
            // pin 3 on (IOPort)2.
            pin = value & 0xff;
            port = (IOPort)(value >> 8);
        }
    }

    public class ArmLaserSettings : BaseSpecialFunctionSettings
    {
        public ArmLaserPin Pin { get; set; } = ArmLaserPin.None;
        internal override int GetValue => (int)Pin;
        /// <summary>
        /// Returns 2 only for Laser_0 and 1 for every other pin.
        /// </summary>
        internal override int Function => Pin == ArmLaserPin.Laser_0 ? 2 : 1;
        public override string Label => "Arm laser";
    }

    public class PilotSettings : BaseSpecialFunctionSettings
    {
        public ArmLaserPin Pin { get; set; } = ArmLaserPin.None;
        internal override int GetValue => (int)Pin;
        /// <summary>
        /// Returns 2 only for Laser_1, the opposite of the arm laser rule.
        /// </summary>
        internal override int Function => Pin == ArmLaserPin.Laser_1 ? 2 : 1;
        public override string Label => "Pilot";
    }
}
