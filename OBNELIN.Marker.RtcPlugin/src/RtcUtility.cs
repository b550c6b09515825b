/*
 * Converts values between the RG and SL conventions: positions, distances and times are scaled by
 * 0.001 through MicroToMilli, transforms are split into a 2x2 matrix and an offset, and axis flags
 * become SL axes or signal types. It also names RTC types, reads the assembly folder, lists local
 * IPv4 subnets and converts IP addresses between text, uint and IPAddress. The methods are static
 * and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using slf4net;
using GlmSharp;
using System.Net.NetworkInformation;
using System.Net;
using System.Linq.Expressions;
using System.Net.Sockets;
using System.Text;
using System.Runtime.Remoting.Messaging;
using static OBNELIN.Marker.RtcPlugin.NetUtilities;
using System.Windows.Media.Animation;
using System.Reflection.Emit;
using System.Security.Policy;
using System.Net.Mail;
using OBNELIN.Marker.Common;


namespace OBNELIN.Marker.RtcPlugin
{
    class Utilities
    {
        static public string ConvRtcTypToStr(RtcType type)
        {
            switch(type)
            {
                case RtcType.RTC4:
                    return "RTC4";
                case RtcType.RTC5:
                    return "RTC5";
                case RtcType.RTC6:
                    return "RTC6";
                case RtcType.RTC4_ETH:
                    return "RTC4eth";
            }
            // Any value outside the four cases reaches this throw, and RTCConfig.ToString passes
            // the exception on to its caller.
            throw new ApplicationException($"Unknown RTC type encountered {type}");
        }
        static public string GetBasePathUTF8( ILogger logger)
        {
            string execPath = Assembly.GetExecutingAssembly().Location;
            string basePath = System.IO.Path.GetDirectoryName(execPath);
            var bs = System.Text.Encoding.Default.GetBytes(basePath);
            var strBasePathUTF8 = System.Text.Encoding.UTF8.GetString(bs, 0, bs.Length);
            logger.Info("BasePath " + basePath);
            logger.Info("BasePathUTF8 " + strBasePathUTF8);
            return strBasePathUTF8;
        }

        static double MicroToMilli { get { return (double)0.001; } }
        static public double GetDistInSLUnits(dvec3 rayguidePos1, dvec3 rayguidPos2)
        {
            // Euclidean length of the difference, scaled by 0.001: the points (3000, 4000, 0) and
            // the origin are 5000 apart, giving 5.0.
            var diff = rayguidePos1 - rayguidPos2;
            var len = diff.Norm;
            return (double)(len) * MicroToMilli;
        }
        static public double[] ConvertPosToSLUnits(dvec2 rayguidePos)
        {
            var posConv = new double[2];
            posConv[0] = (double)(rayguidePos.x) * MicroToMilli;
            posConv[1] = (double)(rayguidePos.y) * MicroToMilli;

            return posConv;
        }
        static public double[] ConvertPosToSLUnits(dvec3 rayguidePos)
        {
            var posConv = new double[3];
            posConv[0] = (double)(rayguidePos.x) * MicroToMilli;
            posConv[1] = (double)(rayguidePos.y) * MicroToMilli;
            posConv[2] = (double)(rayguidePos.z) * MicroToMilli;

            return posConv;
        }
        static public double[] ConvertTrafoPosToSLUnits(dmat4 trafo, dvec3 rayguidePos)
        {
            var posConv = new double[3];
            // Appending w = 1 lets the matrix translation take effect; the resulting w is dropped
            // without dividing by it.
            var posRes4 = (trafo * new dvec4(rayguidePos, 1.0)).xyz;
            posConv[0] = (double)(posRes4.x) * MicroToMilli;
            posConv[1] = (double)(posRes4.y) * MicroToMilli;
            posConv[2] = (double)(posRes4.z) * MicroToMilli;

            return posConv;
        }

        static public double ConvertRadiansToDegrees(double radians)
        {
            return 180.0 / Math.PI * radians;
        }


        static public double ConvertRGToSLTime(double rayguideTime)
        {
            return rayguideTime * MicroToMilli;
        }

        static public double ConvertRGFeqToSLHalfPeriod(double rayguideFreq)
        {
            // Half of 0.001 / f: a frequency of 10 gives 0.00005, and a frequency of zero gives
            // infinity under double division rather than an exception.
            return Utilities.MicroToMilli / rayguideFreq * 0.5;
        }

        static public uint ConvIDriveValue(Int32 Raw, UInt32 Cmd)
        {
            uint value = 0;
            // Commands 1281 to 1283 keep the raw value; every other command divides by 16 with
            // integer division, truncating toward zero, so a raw 100 becomes 6.
            if (Cmd >= 1281u && Cmd <= 1283u)
            {
                value = (uint)Raw;
            }
            else
            {
                value = (uint)(Raw / (1 << 4));
            }

            return value;
        }

        static public dmat2 ConvertRGTrafoToSLMatrix(dmat4 rayguideTrafo)
        {
            // The upper-left 2x2 block is taken from the transposed matrix and then multiplied on
            // the right by the fixed correction matrix.
            var matReducedRaw = rayguideTrafo.Transposed;
            // axes are swapped on the SL, but it starts at lower left corner, so invert y
            var matReducedCorr = new dmat2(0, 1, -1, 0);
            var matSL = new dmat2(matReducedRaw) * matReducedCorr;

            return matSL;
        }

        static public (double, double) ConvertRGTrafoToSLOffset(dmat4 rayguideTrafo)
        {
            // In GlmSharp's column-major naming m30 and m31 sit in column 3, the translation of
            // the untransposed transform.
            var offX = rayguideTrafo.m30 * Utilities.MicroToMilli;
            var offY = rayguideTrafo.m31 * Utilities.MicroToMilli;
            return (offX, offY);
        }

        static public double ConvertRGBiasToSL(double rayguideBias, double calibrationFactor)
        {
            // A bias of 0.5 with a calibration factor of 1048576 (2^20) gives 0.5.
            return (rayguideBias * Math.Pow(2.0, 20.0)) / calibrationFactor;
        }
        static public bool TryMapRGAxesoSLAxes(Axes axes, out ScanAxes scanAxes)
        {
            scanAxes = 0;
            // X is checked first, so with both X and Y set the result is X; with neither, scanAxes
            // stays 0 and the method returns false.
            if ((axes & Axes.X) != 0) scanAxes = ScanAxes.X;
            else if ((axes & Axes.Y) != 0) scanAxes = ScanAxes.Y;
            return scanAxes != 0;
        }
        static public bool TryMapRGAxesToSLSignalType(Axes axes, out SignalType? signalType)
        {
            signalType = null;
            // Same precedence as the axis mapping; null means neither flag was set.
            if ((axes & Axes.X) != 0) signalType = SignalType.STATUS_AX;
            else if ((axes & Axes.Y) != 0) signalType = SignalType.STATUS_AY;
            return signalType != null;
        }

    }

    class NetUtilities
    {
        public struct SubnetInfo
        {
            public IPAddress IP;
            public IPAddress Mask;

            public override string ToString() =>
                $"{IP}({Mask})";
        }

        public static IList<SubnetInfo> GetAllIPV4AdapterSubnets()
        {
            List<SubnetInfo> addrList = new List<SubnetInfo>();
            // Keeps every non-loopback interface that supports IPv4, whatever its status, and adds
            // one entry per IPv4 unicast address; with none found the list is empty.
            foreach(var adapter in NetworkInterface.GetAllNetworkInterfaces().Where(Iface => Iface.Supports(NetworkInterfaceComponent.IPv4) && Iface.NetworkInterfaceType != NetworkInterfaceType.Loopback))
            {
                foreach(var addr in adapter.GetIPProperties().UnicastAddresses.Where(Info => Info.Address.AddressFamily == AddressFamily.InterNetwork))
                {
                    addrList.Add(new SubnetInfo() { IP = addr.Address, Mask = addr.IPv4Mask });
                }
            }
            return addrList;
        }

        public static uint ConvIPAddrToInt(IPAddress Addr)
        {
            return BoardProvider.convertStringToIpAddress(Addr.ToString());
        }

        public static uint ConvIPStrToInt(string Addr)
        {
            return BoardProvider.convertStringToIpAddress(Addr);
        }

        public static string ConvIntToIPStr(uint IP)
        {
            // The uint widens to the long constructor of IPAddress, and MapToIPv4 gives the IPv4
            // text form.
            IPAddress cvtIp = new IPAddress(IP);
            return cvtIp.MapToIPv4().ToString();
        }

    }
}
