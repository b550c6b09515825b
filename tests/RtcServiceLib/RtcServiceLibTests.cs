using System.IO;
using System.Linq;
using Xunit;

namespace ScanfieldSuite.Tests.RtcServiceLib
{
    /// <summary>
    /// The board library wrappers, called as the RTC plug-in calls them, against the emulated board of stubs/RtcService.
    /// </summary>
    public class RtcServiceLibTests
    {
        private static BoardProvider CreateBoardProvider(RtcType type)
        {
            string basePath = Path.GetDirectoryName(typeof(RtcService).Assembly.Location);
            return RtcService.createBoardProvider(RtcService.createRtcPackageManager(type, basePath));
        }

        [Fact]
        public void DiscoveryFindsTheEmulatorBoard()
        {
            BoardProvider provider = CreateBoardProvider(RtcType.RTC6);
            provider.ethBroadcastSearch("127.0.0.1", "255.0.0.0");

            BoardInfo board = Assert.Single(provider.getAllControllerBoardInfos());
            Assert.Equal(RtcType.RTC6, board.Type);
            Assert.Equal(ConnectionType.Pci, board.Connection);
            Assert.NotNull(provider.getDevAccessBySerialNumber(board.SerialNumber));
            Assert.Empty(CreateBoardProvider(RtcType.RTC5).getAllControllerBoardInfos());
        }

        [Fact]
        public void ListCommandsArriveInOrderInTheBoardLog()
        {
            string log = Path.GetTempFileName();
            RtcService.enableLogging(log);
            try
            {
                using (IRTC rtc = CreateBoardProvider(RtcType.RTC6).getDevAccessOfFirst())
                {
                    rtc.configList(2000, 0);
                    rtc.setStartList(ListNumber.List1);
                    rtc.loadSub(3);
                    rtc.listJumpAbs3d(1.5, -2, 0);
                    rtc.listMarkAbs3d(10, 20.25, 0.125);
                    rtc.listMgmtReturn();
                }
            }
            finally
            {
                RtcService.disableLogging();
            }
            Assert.Equal(new[] { "configList 2000 0", "setStartList 1", "loadSub 3", "listJumpAbs3d 1.5 -2 0",
                "listMarkAbs3d 10 20.25 0.125", "listMgmtReturn" }, File.ReadAllLines(log));
            File.Delete(log);
        }

        [Fact]
        public void BoardErrorsComeBackAsTheirExceptions()
        {
            IRTC rtc = CreateBoardProvider(RtcType.RTC6).getDevAccessOfFirst();
            rtc.configList(2000, 0);

            Assert.Throws<InvalidInputException>(() => rtc.setInputPointer(2000));
            // The pending exception was taken with the throw: the next call goes through.
            rtc.setInputPointer(1999);

            rtc.Dispose();
            Assert.Throws<RtcDllCallException>(() => rtc.listMgmtReturn());
        }
    }
}
