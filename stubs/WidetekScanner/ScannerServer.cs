// Stand-in for the Widetek scanner (an HTTP device): a small HTTP server on 127.0.0.1 that answers the session protocol
// WidetekProvider speaks (s2ninfo, s2nopen, set, check, scan, image, s2nclose). Its scan bed holds one PNG file, given at
// its start: a scan cuts the requested area (in mil) out of it and scales it to the requested dpi.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace WidetekScanner
{
    public class ScannerServer : IDisposable
    {
        private class Session
        {
            public Dictionary<string, string> Settings;
            public byte[] Image;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Bitmap _bed;
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        private int _nextID = 1;

        public int Port { get; }

        /// <summary>The bed's resolution is the PNG's own; a file without one counts as 96 dpi, as GDI+ reads it.</summary>
        public ScannerServer(int port, string pngFile)
        {
            Port = port;
            _bed = new Bitmap(pngFile);
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
            _bed.Dispose();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception ex) { Reply(context, 500, "text/plain", Encoding.ASCII.GetBytes(ex.Message)); }
            }
        }

        /// <summary>
        /// The raw query is read as it stands: "+" separates the session ID and the key:value pairs and is not a space.
        /// </summary>
        private void Answer(HttpListenerContext context)
        {
            var raw = context.Request.RawUrl;
            var question = raw.IndexOf('?');
            var page = (question < 0 ? raw : raw.Substring(0, question)).TrimEnd('/');
            var parts = question < 0 ? new string[0] : raw.Substring(question + 1).Split('+');
            Session session = null;
            if (page != "/cgi/s2ninfo" && page != "/cgi/s2nopen" && (parts.Length == 0 || !_sessions.TryGetValue(parts[0], out session)))
            {
                if (page == "/cgi/image")
                    Reply(context, 404, "text/plain", Encoding.ASCII.GetBytes("Unknown session"));
                else
                    Text(context, "Status: Unknown session ID");
                return;
            }

            switch (page)
            {
                case "/cgi/s2ninfo":
                    Text(context, "Status: OK\r\nhostname: WidetekScanner stand-in 127.0.0.1:" + Port
                        + "\r\nFirmwareVersion: stand-in\r\nDeviceType: Scanner\r\nSubDeviceType: PNG bed");
                    break;
                case "/cgi/s2nopen":
                    var id = (_nextID++).ToString(CultureInfo.InvariantCulture);
                    _sessions[id] = new Session();
                    Text(context, "Status: OK\r\nID: " + id);
                    break;
                case "/cgi/set":
                    var settings = new Dictionary<string, string>();
                    foreach (var pair in parts.Skip(1).Select(n => n.Split(new[] { ':' }, 2)))
                    {
                        if (pair.Length != 2)
                        {
                            Text(context, "Status: Bad parameter '" + pair[0] + "'");
                            return;
                        }
                        settings[pair[0]] = pair[1];
                    }
                    session.Settings = settings;
                    session.Image = null;
                    Text(context, "Status: OK");
                    break;
                case "/cgi/check":
                    var what = parts.Length > 1 ? parts[1] : "";
                    var ready = what == "scan" ? session.Settings != null : what == "image" && session.Image != null;
                    Text(context, ready ? "Status: OK" : "Status: Not ready for '" + what + "'");
                    break;
                case "/cgi/scan":
                    string error = session.Settings == null ? "No parameters set" : Scan(session);
                    Text(context, "Status: " + (error ?? "OK"));
                    break;
                case "/cgi/image":
                    if (session.Image == null)
                        Reply(context, 404, "text/plain", Encoding.ASCII.GetBytes("No image scanned"));
                    else
                        Reply(context, 200, "image/png", session.Image);
                    break;
                case "/cgi/s2nclose":
                    _sessions.Remove(parts[0]);
                    Text(context, "Status: OK");
                    break;
                default:
                    Reply(context, 404, "text/plain", Encoding.ASCII.GetBytes("Unknown page"));
                    break;
            }
        }

        /// <summary>
        /// Cuts user_x/y/w/h (mil) out of the bed, or takes the whole bed for docsize "maxl", and draws it at the
        /// requested dpi on white. Returns an error text, or null when the image is ready. The scanner's x runs along
        /// the image's y and its y along the image's x, as ImageProcessor reads a scan's position.
        /// </summary>
        private string Scan(Session session)
        {
            var s = session.Settings;
            double dpi, x = 0, y = 0, w = _bed.Height * 1000.0 / _bed.VerticalResolution, h = _bed.Width * 1000.0 / _bed.HorizontalResolution;
            if (!s.TryGetValue("dpi", out var value) || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out dpi) || dpi <= 0)
                return "Bad parameter 'dpi'";
            if (!s.TryGetValue("docsize", out var docsize) || (docsize != "maxl" && docsize != "user"))
                return "Bad parameter 'docsize'";
            if (docsize == "user" && !(Mil(s, "user_x", out x) && Mil(s, "user_y", out y) && Mil(s, "user_w", out w) && Mil(s, "user_h", out h) && w > 0 && h > 0))
                return "Bad user area";

            using (var image = new Bitmap((int)Math.Round(h * dpi / 1000), (int)Math.Round(w * dpi / 1000), PixelFormat.Format24bppRgb))
            using (var graphics = Graphics.FromImage(image))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                graphics.DrawImage(_bed, new Rectangle(0, 0, image.Width, image.Height),
                    (float)(y * _bed.HorizontalResolution / 1000), (float)(x * _bed.VerticalResolution / 1000),
                    (float)(h * _bed.HorizontalResolution / 1000), (float)(w * _bed.VerticalResolution / 1000), GraphicsUnit.Pixel);
                image.SetResolution((float)dpi, (float)dpi);
                image.Save(stream, ImageFormat.Png);
                session.Image = stream.ToArray();
            }
            return null;
        }

        private static bool Mil(Dictionary<string, string> settings, string key, out double mil)
        {
            mil = 0;
            return settings.TryGetValue(key, out var value) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out mil) && mil >= 0;
        }

        private static void Text(HttpListenerContext context, string text)
        {
            Reply(context, 200, "text/plain", Encoding.ASCII.GetBytes(text + "\r\n"));
        }

        private static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
