using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using GlmSharp;
using OBNELIN.Marker;
using OBNELIN.Marker.Device.ScanController;
using OBNELIN.Marker.RtcPlugin;
using OBNELIN.MarkerPlugin.JobElements;
using ScanfieldSuite.Tests;

namespace RtcPluginHost
{
    /// <summary>
    /// Does the marking host's part for the RTC plug-in: finds it through the plug-in manager, has the device manager
    /// create its scan controller, connects the emulator board and marks a small job, then prints the board's log lines
    /// that the marking wrote.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // The plug-in's types name WPF types, which only load under Mono once the resolver is in place.
            WpfResolver.Install();
            Run();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Run()
        {
            var marker = new MarkerAPI();
            var scanControllerType = marker.PluginManager.GetPluginMap()[typeof(BaseScanController)].Keys.First();
            var scanController = (SLRTCScanController) marker.DeviceManager.AddDevice("RTC", scanControllerType);

            scanController.LogPath = Path.Combine(Path.GetTempPath(), "RtcPluginHost-board.log");
            File.Delete(scanController.LogPath);
            scanController.EnableLogging = true;
            scanController.SelectedCard = new RTCConfig(); // the "Emulator" entry of the card list
            scanController.Connect();
            scanController.Initialize();
            var linesBeforeJob = File.ReadAllLines(scanController.LogPath).Length;

            var job = marker.JobManager.CreateNewJob("RtcPluginHost");
            job.ScanControllers.Add(scanController);
            var pen1 = job.PenSet[1];
            pen1.JumpSpeed = 2000;
            pen1.MarkSpeed = 500;
            pen1.JumpDelay = 100;
            pen1.MarkDelay = 50;
            pen1.PolyDelay = 20;
            job.PenSet[2].MarkSpeed = 250;

            var graphic = new MarkableVectorGraphic { PenNumber = 1 };
            var layer = graphic.VectorGraphicEngine.AddLayer();
            var polyline = layer.AddPath(new dvec3(0, 0, 0));
            polyline.LineTo(new dvec3(10000, 0, 0));
            polyline.LineTo(new dvec3(10000, 10000, 0));
            var arc = layer.AddPath(new dvec3(5000, 0, 0));
            arc.SetPen(2);
            arc.ArcTo(Math.PI / 2, new dvec3(0, 0, 0));
            job.AddJobElement(graphic);

            Console.WriteLine($"Marking job {job} on {scanController.SelectedCard} ({scanController.Name}):");
            marker.JobManager.RunAsync(job).Wait();
            foreach (var line in File.ReadAllLines(scanController.LogPath).Skip(linesBeforeJob))
                Console.WriteLine(line);

            scanController.Disconnect();
        }
    }
}
