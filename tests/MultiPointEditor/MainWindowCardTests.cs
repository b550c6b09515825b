using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using MultiPointEditor.Common;
using MultiPointEditor.Common.Controls;
using OBNELIN.Marker;
using OBNELIN.Marker.Corrections;
using OBNELIN.Marker.Device.ScanController;
using Xunit;
using static ScanfieldSuite.Tests.MainWindowFileTests;

namespace ScanfieldSuite.Tests
{
    /// <summary>
    /// MainWindow's card and view jobs as far as they run without WPF, on the emulated board of the RTC plug-in. The
    /// window and its connection panel are made without their constructors, which need WPF; the controls those would
    /// build are missing, so under Mono the step that reaches one may fail, and only that step.
    /// </summary>
    public class MainWindowCardTests
    {
        private static object Get(object window, string field) =>
            typeof(MainWindow).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);

        /// <summary>Runs a job up to the step that reaches a control, which only fails under Mono, where WPF is missing.</summary>
        private static void UntilWpf(Action action)
        {
            try { action(); }
            catch (Exception e) when (Type.GetType("Mono.Runtime") != null && (e is NullReferenceException || e.InnerException is NullReferenceException)) { }
        }

        /// <summary>The stand-alone window as InitMarkerLib sets it up, with its board log in a new temporary folder.</summary>
        private static object NewWindow()
        {
            var window = FormatterServices.GetUninitializedObject(typeof(MainWindow));
            Set(window, "_marker", new MarkerAPI());
            Set(window, "_logPath", Path.Combine(Path.GetTempPath(), "mpe-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar);
            Directory.CreateDirectory((string)Get(window, "_logPath"));
            Set(window, "usrConnection", FormatterServices.GetUninitializedObject(typeof(CardConnection)));
            // Adds the scan controller and hands it to the connection panel, whose address box needs WPF.
            UntilWpf(() => Call(window, "CreateSPICE3"));
            return window;
        }

        private static string[] CloseBoardLog(object window)
        {
            var controller = (BaseScanController)Get(window, "_primaryScanController");
            controller.EnableLogging = false;
            var log = File.ReadAllLines(controller.LogPath);
            Directory.Delete((string)Get(window, "_logPath"), true);
            return log;
        }

        [Fact]
        public void ConnectTakesTheFoundOrTheTypedCardAndInitializesIt()
        {
            var window = NewWindow();
            var controller = (OBNELIN.Marker.RtcPlugin.SLRTCScanController)Get(window, "_primaryScanController");

            // No address: the card that discovery finds; an address: the card there (the emulator answers at 127.0.0.1).
            foreach (var (address, card) in new[] { ("", "RTC6 (SN=1)"), ("127.0.0.1", "RTC6 (SN=0, IP=127.0.0.1)") })
            {
                UntilWpf(() => ((MainWindow)window).Connect(address));
                Assert.True(controller.IsConnected);
                Assert.Equal(card, controller.SelectedCard.ToString());
                controller.Disconnect();
            }

            // Initialize sets the card's lists up after each connect.
            Assert.Equal(2, CloseBoardLog(window).Count(n => n == "setStartList 1"));
        }

        [Fact]
        public void LayerSelectorChangesTheLayerTheCorrectionGridShows()
        {
            var window = FormatterServices.GetUninitializedObject(typeof(MainWindow));
            var correction = FieldCorrection.Create(CorrectionType.Xml2D, 3, 3, 3);
            correction[2, 0, 2, 1, 1] = 500;
            Set(window, "_fieldCorrection", correction);

            // What the layer selectors' ValueChanged calls; the grid it then fills needs WPF.
            UntilWpf(() => Call(window, "ShowCorrection", 2, null));

            Assert.Equal(500, correction.ToArray(2)[1, 1]);
        }
    }
}
