/*
 * Describes one RTC board by type, connection, serial number and IP address, and derives a display
 * label from those values through ToString. Each constructor sets Label once at its end, so
 * changing a property afterwards leaves Label unchanged.
 */
using System;

namespace OBNELIN.Marker.RtcPlugin
{
    public class RTCConfig
    {
        public string Label { get; set; } = "";
        public RtcType Type { get; set; } = RtcType.RTC6;
        public ConnectionType Connection { get; set; } = ConnectionType.Pci;
        public uint SerialNumber { get; set; } = 0;
        public uint IpAddress { get; set; } = 0;

        /// <summary>
        /// With every default in place, serial number and IP are both zero, so Label becomes
        /// "Emulator".
        /// </summary>
        public RTCConfig()
        {
            Label = ToString();

        }
        public RTCConfig(BoardInfo boardInfo)
        {
            this.Type = boardInfo.Type;
            this.Connection = boardInfo.Connection;
            this.SerialNumber = boardInfo.SerialNumber;
            this.IpAddress = boardInfo.IpAddress;
            Label = ToString();
        }

        public bool IsEmulator()
        {
            return SerialNumber == 0 && IpAddress == 0;
        }

        public override string ToString()
        {
            // This check runs first, so a zero serial and a zero IP give "Emulator" even when
            // Connection is IpAddress.
            if (IsEmulator())
            {
                return "Emulator";
            }
            else if (Connection == ConnectionType.IpAddress)
            {
                return $"{Utilities.ConvRtcTypToStr(Type)} (SN={SerialNumber}, IP={NetUtilities.ConvIntToIPStr(IpAddress)})";
            }
            else
            {
                return $"{Utilities.ConvRtcTypToStr(Type)} (SN={SerialNumber})";
            }
        }

    }
}
