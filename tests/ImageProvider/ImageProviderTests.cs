/*
 * Runs the image providers against real pixels: the Widetek tests start a local ScannerServer that
 * serves a prepared bed image, while the SFC and emulated providers are given only a config. xUnit
 * builds a new instance for each test, so each test gets its own folder, log directory and
 * database from the constructor, and Dispose deletes that folder. Each provider is made through
 * Create and then asked to Acquire an area. The tests check the size, resolution, pixels and
 * device calibration of what comes back.
 */
using Newtonsoft.Json;
using OBNELIN.ScanfieldManager;
using OBNELIN.ScanfieldManager.Calibration;
using OBNELIN.ScanfieldManager.ImageAnalyzer;
using OBNELIN.ScanfieldManager.ImageProvider;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.Serialization;
using ScanfieldSuite.Tests.ImageAnalyzer;
using WidetekScanner;
using Xunit;

namespace ScanfieldSuite.Tests.ImageProvider
{
    public class ImageProviderTests : IDisposable
    {
        /// <summary>
        /// The Guid gives each instance a new folder, so no test sees another test's log or
        /// database.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "ImageProviderTests_" + Guid.NewGuid().ToString("N"));

        public ImageProviderTests()
        {
            Directory.CreateDirectory(_directory);
            // Points the shared log and database singletons at the folder of this test, so the
            // calibrations that StoreCalibration writes land in a database of their own.
            SystemIO.Instance.LogDirectory = _directory;
            DatabaseAccess.Instance.Create(Path.Combine(_directory, "test.db"));
        }

        public void Dispose() => Directory.Delete(_directory, true);

        /// <summary>Each provider builds its WPF setup control in its constructor, and WPF does not run under Mono.</summary>
        private static T Create<T>(string config) where T : IImageProvider
        {
            // GetUninitializedObject skips both the constructor and the field initializers, so the
            // provider holds only what SetConfig and Init put into it.
            var provider = (T)FormatterServices.GetUninitializedObject(typeof(T));
            provider.SetConfig(config);
            provider.Init();
            return provider;
        }

        private static DeviceCalibration StoreCalibration(string label)
        {
            // The values are not the defaults, so a provider that returned a fresh
            // DeviceCalibration instead of the stored one would fail the JSON comparison.
            var calibration = new DeviceCalibration(3, 2, 1.5f, 2.5f);
            DatabaseAccess.Instance.StoreDeviceCalibration(calibration, label);
            return calibration;
        }

        /// <summary>
        /// A 1 inch square at scanner x 1..2 inch, which is image y (96 dpi bed), on white; a requested inch there at
        /// 50 dpi is 50 px of red.
        /// </summary>
        private static Bitmap RedSquare()
        {
            var bitmap = new Bitmap(400, 200);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                // The bitmap is 400 × 200 px at the default 96 dpi, and the red fill covers x
                // 0..96 and y 96..192: one inch of bed, starting one inch in.
                graphics.FillRectangle(Brushes.Red, 0, 96, 96, 96);
            }
            return bitmap;
        }

        private ScannerServer StartScanner(Bitmap bitmap)
        {
            var bed = Path.Combine(_directory, "bed.png");
            // The using disposes the caller's bitmap, so StartScanner takes ownership of it; its
            // resolution is read before it is disposed.
            using (bitmap)
            {
                bitmap.Save(bed, ImageFormat.Png);
                // Mono's GDI+ writes no resolution into the PNG.
                using (var png = PngSerializer.Deserialize(bed))
                {
                    // Copies the bitmap's resolution into the PNG metadata, so the file carries
                    // the dpi the drawing assumed, e.g. 96 for RedSquare.
                    png.Metadata.DpiX = png.Metadata.DpiY = bitmap.HorizontalResolution;
                    PngSerializer.Serialize(bed, png);
                }
            }
            // Binding port 0 lets the OS pick a free loopback port. The listener is stopped at
            // once to free the port for the ScannerServer, which is handed only the number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new ScannerServer(port, bed);
            server.Start();
            return server;
        }

        /// <summary>
        /// StartX 25400 with both sizes 25400 asks for one inch square, starting one inch along x.
        /// At 50 dpi that is 50 × 50 px, which on RedSquare lies wholly in red.
        /// </summary>
        private static AcquisitionConfig Inch(bool color) => new AcquisitionConfig
        {
            Dpi = 50, UseMaximumArea = false, StartX = 25400, StartY = 0, SizeX = 25400, SizeY = 25400, Illumination = 50, ColorImage = color,
        };

        [Fact]
        public void Widetek_ScansTheRequestedAreaInColourOrGrey()
        {
            var stored = StoreCalibration("Scanner");
            using (var server = StartScanner(RedSquare()))
            {
                var provider = Create<WidetekProvider>("{\"Label\":\"Scanner\",\"Hostname\":\"127.0.0.1:" + server.Port + "\"}");

                var color = provider.Acquire(Inch(true));
                var grey = provider.Acquire(Inch(false));

                // Compared as JSON because the calibration comes back through the database as
                // another object; the serialized text compares its values.
                Assert.Equal(JsonConvert.SerializeObject(stored), JsonConvert.SerializeObject(color.DeviceCalibration));
                foreach (var image in new[] { color.Bitmap, grey.Bitmap })
                {
                    Assert.Equal(new Size(50, 50), image.Size);
                    Assert.Equal(50, image.HorizontalResolution);
                }
                // Pixel (25, 25) is the middle of the 50 px scan, well inside the red.
                Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), color.Bitmap.GetPixel(25, 25).ToArgb());
                Assert.Equal(PixelFormat.Format8bppIndexed, grey.Bitmap.PixelFormat);
                // 76 is 0.299 × 255 rounded down, the red weight of the common luma sum, so pure
                // red becomes this grey.
                Assert.Equal(Color.FromArgb(76, 76, 76).ToArgb(), grey.Bitmap.GetPixel(25, 25).ToArgb());
            }
        }

        [Fact]
        public void Widetek_AScanWithUnequalStartsFindsThePlateWhereOneWithEqualStartsDoes()
        {
            DatabaseAccess.Instance.StoreDeviceCalibration(new DeviceCalibration(), "Scanner");
            var plate = new PlateImage();
            using (var server = StartScanner(plate.Draw()))
            {
                var provider = Create<WidetekProvider>("{\"Label\":\"Scanner\",\"Hostname\":\"127.0.0.1:" + server.Port + "\"}");
                // StartX stays 1270 while StartY takes 1270 (equal starts) and 2540 (unequal
                // starts); both scans must yield the same fiducial positions.
                foreach (var startY in new[] { 1270.0, 2540.0 })
                    using (var processor = new ImageProcessor())
                    {
                        processor.Open(provider.Acquire(new AcquisitionConfig { Dpi = 600, StartX = 1270, StartY = startY, SizeX = 30000, SizeY = 30000 }));
                        var fiducials = processor.FindFiducials(PlateImage.Grid.FiducialDiameter, PlateImage.MarkWidth, 0.9, 1.1).ToArray();

                        // The plate lies at camera position workspace + shift on the bed, however the scan was cut.
                        Assert.Equal(PlateImage.Fiducials.Length, fiducials.Length);
                        foreach (var fiducial in PlateImage.Fiducials)
                            Assert.Contains(fiducials, n => (n.ActualCameraPosition - (fiducial + plate.Shift)).Length < 50);
                    }
            }
        }

        [Fact]
        public void Widetek_FailsWhenTheScannerIsStopped()
        {
            StoreCalibration("Scanner");
            int port;
            // The server is disposed before the provider is made, so nothing listens on its port
            // when Acquire runs.
            using (var server = StartScanner(RedSquare()))
                port = server.Port;
            var provider = Create<WidetekProvider>("{\"Label\":\"Scanner\",\"Hostname\":\"127.0.0.1:" + port + "\"}");

            // The HTTP failure surfaces wrapped in an AggregateException, with
            // HttpRequestException as its inner exception.
            var error = Assert.Throws<AggregateException>(() => provider.Acquire(Inch(true)));
            Assert.IsType<HttpRequestException>(error.InnerException);
        }

        [Fact]
        public void Sfc_AcquiresWithTheCalibrationStoredOnTheDevice()
        {
            var provider = Create<SfcProvider>("{\"Label\":\"SFC\",\"HostName\":\"sfc-1234\"}");
            var stored = new DeviceCalibration(4, 1, 1, 1);
            // The calibration is stored on the provider itself. Assert.Same below requires Acquire
            // to hand back that very instance, unlike the database-backed providers, which are
            // checked by JSON.
            provider.StoreDeviceCalibration(stored);

            var container = provider.Acquire(Inch(true));

            Assert.Equal(new Size(50, 50), container.Bitmap.Size);
            Assert.Same(stored, container.DeviceCalibration);
        }

        [Fact]
        public void Emulated_AcquiresABlankScanWithTheStoredCalibration()
        {
            var stored = StoreCalibration("Emulated");
            // The emulated provider is configured only with the "Emulated" label under which
            // StoreCalibration put the calibration; the 50 × 50 size at 50 dpi follows from Inch,
            // as for the scanner.
            var provider = Create<EmulatedProvider>("{\"Label\":\"Emulated\"}");

            var container = provider.Acquire(Inch(false));

            Assert.Equal(new Size(50, 50), container.Bitmap.Size);
            Assert.Equal(50, container.Bitmap.HorizontalResolution);
            Assert.Equal(JsonConvert.SerializeObject(stored), JsonConvert.SerializeObject(container.DeviceCalibration));
        }
    }
}
