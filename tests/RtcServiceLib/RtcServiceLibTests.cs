/*
 * Drives the first board of an emulated RTC6 with list commands while logging is on. It then
 * checks three things: each command reaches the board as one log line, a board error comes back as
 * its exception type, and any call after Dispose fails.
 */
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
            // The board provider is built on a package manager for the requested board type, with
            // the directory of the assembly holding RtcService as its base path.
            return RtcService.createBoardProvider(RtcService.createRtcPackageManager(type, basePath));
        }

        [Fact]
        public void ListCommandsReachTheBoardAndItsErrorsComeBackAsTheirExceptions()
        {
            string log = Path.GetTempFileName();
            RtcService.enableLogging(log);
            IRTC rtc = CreateBoardProvider(RtcType.RTC6).getDevAccessOfFirst();
            try
            {
                rtc.configList(2000, 0);
                rtc.setStartList(ListNumber.List1);
                rtc.loadSub(3);
                rtc.listJumpAbs3d(1.5, -2, 0);
                rtc.listMarkAbs3d(10, 20.25, 0.125);
                rtc.listMgmtReturn();

                // With the list configured to 2000, an input pointer of 2000 is refused and 1999
                // is accepted.
                Assert.Throws<InvalidInputException>(() => rtc.setInputPointer(2000));
                // The pending exception was taken with the throw: the next call goes through.
                rtc.setInputPointer(1999);
            }
            finally
            {
                // Logging is turned off in finally, so it stops even when a call throws, and
                // before the log is read below.
                RtcService.disableLogging();
            }
            // Only the first six lines are compared, which leaves out whatever the input-pointer
            // calls log; the list number is written as 1 and the doubles in short form, such as
            // 1.5 and -2.
            Assert.Equal(new[] { "configList 2000 0", "setStartList 1", "loadSub 3", "listJumpAbs3d 1.5 -2 0",
                "listMarkAbs3d 10 20.25 0.125", "listMgmtReturn" }, File.ReadAllLines(log).Take(6));
            File.Delete(log);

            rtc.Dispose();
            // Once the handle is disposed, a list command throws RtcDllCallException instead of
            // reaching the board.
            Assert.Throws<RtcDllCallException>(() => rtc.listMgmtReturn());
        }
    }
}
