/*
 * Controls a networked scanner through a plain-text HTTP CGI interface. Each Acquire opens a
 * session and sends one 'set' request carrying all scan parameters. It then checks readiness,
 * scans, checks the image and downloads it, and closes the session in a finally block. Responses
 * are 'key: value' lines parsed into a dictionary, and every step except the close must report
 * Status OK or an exception ends the acquisition. _sessionID and _source are set only between
 * OpenSession and CloseSession, and opening a second session while one is set throws. When a gray
 * image is requested, the download is converted to an 8-bit indexed bitmap with a gray palette.
 */
using Newtonsoft.Json;
using OBNELIN.ScanfieldManager.Calibration;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace OBNELIN.ScanfieldManager.ImageProvider
{
    #region Provider

    public class WidetekProvider : IImageProvider
    {
        /// <summary>
        /// The session ID returned by s2nopen; while it is set, it is put in front of every
        /// request's query string. Null means no session is open.
        /// </summary>
        private string _sessionID;
        /// <summary>
        /// Device description built in OpenSession and used as the Source in the image metadata.
        /// </summary>
        private string _source;

        public event EventHandler Acquired;

        public UserControl SetupControl { get; set; } = new WidetekProviderSetupControl();

        public WidetekProviderConfig Config { get; set; } = new WidetekProviderConfig();

        public string Name { get => Config.Name; set => Config.Name = value; }

        public string Label { get => Config.Label; set => Config.Label = value; }

        public WidetekProvider()
        {
            SetupControl.DataContext = this;
        }

        #region Image provider

        public void Init()
        { }

        public void Shutdown()
        { }

        public void Reset()
        {
            Shutdown();
            Init();
        }

        public string GetConfig()
        {
            return JsonConvert.SerializeObject(Config);
        }

        public void SetConfig(string configuration)
        {
            Config = JsonConvert.DeserializeObject<WidetekProviderConfig>(configuration);
        }

        public DeviceCalibration RetrieveDeviceCalibration()
        {
            return DatabaseAccess.Instance.RetrieveDeviceCalibration(Label);
        }

        public void StoreDeviceCalibration(DeviceCalibration calibration)
        {
            DatabaseAccess.Instance.StoreDeviceCalibration(calibration, Label);
        }

        private Dictionary<string, string> SendRequest(string page, string queryString)
        {
            var url = "http://" + Config.Hostname + "/cgi/" + page + "?";
            if (_sessionID != null)
                url += _sessionID + "+";
            url += queryString;

            System.Diagnostics.Debug.WriteLine("Request: " + url);

            var client = new HttpClient();
            var responseMessage = client.GetAsync(url).Result;
            responseMessage.EnsureSuccessStatusCode();
            var message = responseMessage.Content.ReadAsStringAsync().Result;

            System.Diagnostics.Debug.WriteLine(message);

            var pairs = new Dictionary<string, string>();
            // Each non-empty line, such as 'Status: OK', becomes one entry; lines without ': ' are
            // skipped, and a repeated key keeps its last value.
            foreach (var line in message.Split(new char[] { '\r', '\n' }).Where(n => !string.IsNullOrEmpty(n)))
            {
                // The key is the run of text without colons just before ': ', and the value is
                // everything after it.
                var match = Regex.Match(line, @"([^:]*): (.*)");
                if (!match.Success)
                    continue;
                pairs[match.Groups[1].Value] = match.Groups[2].Value;
            }

            System.Diagnostics.Debug.WriteLine(string.Join(Environment.NewLine, pairs.Keys.Select(n => n + ": " + pairs[n])));
            return pairs;
        }

        /// <summary>
        /// A missing key is treated as a malformed response.
        /// </summary>
        private static string RetrieveValue(Dictionary<string, string> mappings, string key)
        {
            if (!mappings.TryGetValue(key, out var value))
                throw new FormatException("Unable to retrieve '" + key + "' from scanner's response");
            return value;
        }

        private static void CheckStatus(Dictionary<string, string> mappings)
        {
            var status = RetrieveValue(mappings, "Status");
            // Any value other than exactly 'OK', including one in a different case, counts as an
            // error.
            if (status != "OK")
                throw new InvalidOperationException("Scanner reports an error: 'Status' = '" + status + "'");
        }

        private void OpenSession()
        {
            if (_sessionID != null)
                throw new InvalidOperationException("Cannot open session: another session is already ongoing");

            Dictionary<string, string> response;

            // s2ninfo is sent before a session exists, so it carries no ID; its hostname, firmware
            // and device type fields make up the source text.
            response = SendRequest("s2ninfo", "");
            CheckStatus(response);
            var modelAndSN = RetrieveValue(response, "hostname");
            var source = "Model & SN: " + modelAndSN
                + ", Firmware: " + RetrieveValue(response, "FirmwareVersion")
                + ", Device: " + RetrieveValue(response, "DeviceType") + " (Type) " + RetrieveValue(response, "SubDeviceType") + " (SubType)"
                ;

            response = SendRequest("s2nopen", "");
            CheckStatus(response);
            var sessionID = RetrieveValue(response, "ID");

            // Both fields are set only after both requests succeed, so a failed open leaves no
            // session recorded.
            _sessionID = sessionID;
            _source = source;
        }

        private void CloseSession()
        {
            // CloseSession is called from Acquire's finally block and from Cancel, so a missing
            // session is ignored rather than treated as an error.
            if (_sessionID == null)
            {
                System.Diagnostics.Debug.WriteLine("CloseSession: no active session. Ignore command.");
                return;
            }

            // The status of the close response is not checked; the fields are cleared once the
            // request returns.
            SendRequest("s2nclose", "");
            _sessionID = null;
            _source = null;
        }
        private System.Drawing.Bitmap FetchImage()
        {
            // Unlike in SendRequest, the ID is appended without a trailing '+' and no query
            // follows it.
            var url = "http://" + Config.Hostname + "/cgi/image?";
            if (_sessionID != null)
                url += _sessionID;

            System.Diagnostics.Debug.WriteLine("Request: " + url);

            var client = new HttpClient();
            var responseMessage = client.GetAsync(url).Result;
            responseMessage.EnsureSuccessStatusCode();
            var content = responseMessage.Content.ReadAsStreamAsync().Result;
            // The stream is decoded by GDI+; the cast yields null if the decoded image is not a
            // Bitmap.
            var bitmap = System.Drawing.Image.FromStream(content) as System.Drawing.Bitmap;
            return bitmap;
        }

        /// <summary>
        /// OpenSession runs inside the try, so the finally closes the session even when a later
        /// step fails; if OpenSession throws because a session is already set, that finally closes
        /// the earlier session.
        /// </summary>
        public ImageContainer Acquire(AcquisitionConfig config)
        {
            try
            {
                OpenSession();

                Dictionary<string, string> response;

                // Start and size go out in mils through ToMil; a SizeX of 25400 micrometres, for
                // example, becomes user_w:1000.
                string queryString = string.Format("dpi:{0}+docsize:{1}", config.Dpi, config.UseMaximumArea ? "maxl" : "user");
                queryString += string.Format("+user_unit:mil+user_x:{0}+user_y:{1}+user_w:{2}+user_h:{3}",
                   ToMil(config.StartX), ToMil(config.StartY), ToMil(config.SizeX), ToMil(config.SizeY));
                queryString += "+image_x:0+image_y:0+image_w:2147483647+image_h:2147483647";
                queryString += "+docmode:0+quality:high+bidirectional:off+scanmode:direct";
                // aexp_white is three times config.Illumination, so 10 is sent as 30.
                queryString += string.Format("+aexp:off+aexp_black:0+aexp_white:{0}+illumination:default",
                    config.Illumination*3);
                queryString += "+colorspace:sRGB+colormode:truecolor+gain_r:0+gain_g:0+gain_b:0+bright:127+contr:127+gamma:22+sharpen:0";
                queryString += "+despeckle:off+splitting:off+invert:off+rotation:0+mirror:off+fileformat:png";
                queryString += "+edge_removal:off+hole_removal:off";

                // The order is required: set the parameters, then 'check scan' must report OK
                // before 'scan', and 'check image' must report OK before the image is fetched.
                response = SendRequest("set", queryString);
                ShowInHookBox("set/" + queryString);
                CheckStatus(response);

                response = SendRequest("check", "scan");
                ShowInHookBox("check/scan");
                CheckStatus(response);

                response = SendRequest("scan", null);
                ShowInHookBox("scan");
                CheckStatus(response);

                response = SendRequest("check", "image");
                ShowInHookBox("check/image");
                CheckStatus(response);

                var image = FetchImage();
                // The bitmap's resolution is set to the requested dpi, whatever the downloaded
                // file held.
                image.SetResolution(config.Dpi, config.Dpi);

                if (!config.ColorImage)
                {
                    // First step is to generate a 8 bit image with a grayscale palette
                    // we create the image here so we can set the palette in the constructor
                    var inpixfmt = PixelFormat.Format24bppRgb;
                    // Locking as Format24bppRgb gives three bytes per pixel in blue, green, red
                    // order for any decoded format, so the loop reads blue at i, green at i+1 and
                    // red at i+2.
                    var inimagedat = image.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height),
                        System.Drawing.Imaging.ImageLockMode.ReadOnly,
                        inpixfmt);
                    var outpixfmt = PixelFormat.Format8bppIndexed;
                    var outimage = new System.Drawing.Bitmap(image.Width, image.Height,
                        outpixfmt);
                    outimage.SetResolution(config.Dpi, config.Dpi);
                    var outimagedat = outimage.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height),
                        System.Drawing.Imaging.ImageLockMode.WriteOnly,
                        outpixfmt);

                    try
                    {
                        // get image values
                        var linebuff = new byte[inimagedat.Stride];
                        // One output row the length of the full stride; only the first Width bytes
                        // are filled, and the padding stays zero.
                        var gray = new byte[outimagedat.Stride];
                        for (var j = 0; j < image.Height; j++)
                        {
                            // Rows are addressed by stride, which can exceed the pixel bytes
                            // because GDI+ pads rows to four bytes.
                            var src = inimagedat.Scan0 + j * inimagedat.Stride;
                            var dst = outimagedat.Scan0 + j * outimagedat.Stride;
                            Marshal.Copy(src, linebuff, 0, linebuff.Length);

                            var no_byte_px = 0;
                            for (var i = 0; i < image.Width * 3; i += 3)
                            {
                                // Luminance weighting of red, green and blue gives the lightness value of a grayscale image
                                var graydouble = (double)(0.298999999999999999 * linebuff[i + 2] + 0.587000000000000000 * linebuff[i + 1]
                                    + 0.114000000000000000 * linebuff[i]);
                                // Rounds half up: pure red gives 0.299 * 255 = 76.2, plus 0.5 is
                                // 76.7, stored as 76; white gives 255.
                                var graybyte = (byte)(graydouble + 0.5);
                                gray[no_byte_px++] = graybyte;
                            }

                            Marshal.Copy(gray, 0, dst, gray.Length);
                        }
                    }
                    finally
                    {
                        // Unlocked in the finally so both bitmaps are released even if a copy
                        // fails.
                        outimage.UnlockBits(outimagedat);
                        image.UnlockBits(inimagedat);
                    }

                    // Palette returns a copy, so the edited copy must be assigned back; entry i
                    // becomes gray level i, which matches the byte values written above.
                    var pal = outimage.Palette;
                    for (var i = 0; i < 256; i++)
                        pal.Entries[i] = System.Drawing.Color.FromArgb(255, i, i, i);
                    outimage.Palette = pal;

                    // The 8-bit image replaces the downloaded 24-bit one from here on.
                    image = outimage;
                }

                // Raised once the final image, gray or colour, is ready, while the session is
                // still open.
                Acquired?.Invoke(this, EventArgs.Empty);

                // Source carries the model, serial number, firmware and device type text gathered
                // in OpenSession.
                var metadata = new ImageMetadata()
                {
                    DpiX = config.Dpi,
                    DpiY = config.Dpi,
                    PositionX = config.StartX,
                    PositionY = config.StartY,
                    Author = "ImageAccess",
                    Comment = "",
                    Source = _source,
                };
                // The calibration comes from the database under Label, not from the scanner.
                return new ImageContainer(image, RetrieveDeviceCalibration(), metadata, saveImage: true);
            }
            finally
            {
                CloseSession();
            }
        }

        /// <summary>
        /// Closes the ongoing session, so the scanner refuses the acquisition's next step.
        /// </summary>
        public void Cancel()
        {
            CloseSession();
        }

        internal static int ToMil(double microMeter)
        {
            // Divides by 25.4 micrometres per mil and truncates toward zero, so 1000 micrometres
            // is 39.37 mil and becomes 39.
            return (int)(microMeter * (1.0 / 25.4));
        }

        internal static void ShowInHookBox(string title)
        {
        }

        #endregion Image provider
    }

    #endregion Provider

    #region Configuration

    public class WidetekProviderConfig
    {
        public string Name { get; set; } = "Widetek Image Provider";
        public string Label { get; set; } = "";
        public string Hostname { get; set; } = "";
    }

    #endregion Configuration
}
