using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;

namespace MultiPointEditor.Common.Dialogs
{
    public partial class AboutDialog : Window
    {
        private readonly string _markerFolder;

        public string MpeVersion { get; }
        public string Copyright { get; }
        public string BuildDate { get; }

        public AboutDialog(string markerFolder)
        {
            Assembly mpeAssembly = Assembly.GetAssembly(typeof(MainWindow));
            MpeVersion = mpeAssembly.GetName().Version.ToString();

            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly.GetCustomAttribute(typeof(AssemblyCopyrightAttribute)) is AssemblyCopyrightAttribute companyAttribute)
                Copyright = companyAttribute.Copyright;
            else
                Copyright = "Unknown";
            BuildDate = GetBuildDateTime(mpeAssembly).ToShortDateString();

            DataContext = this;

            InitializeComponent();

            SetOpacity(0.3);
            _markerFolder = markerFolder;
        }

        /// <summary>
        /// Uses the file's last write time in UTC as the build date; when the file is not found,
        /// the default DateTime (year 1) is returned.
        /// </summary>
        public static DateTime GetBuildDateTime(Assembly assembly)
        {
            string filePath = assembly.Location;

            if (File.Exists(filePath))
            {
                DateTime lastWriteTime = File.GetLastWriteTimeUtc(assembly.Location);
                return lastWriteTime;
            }
            else
                return new DateTime();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SetOpacity(1);
            Close();
        }

        private void SetOpacity(double opacity)
        {
            if (this.Owner != null)
            {
                Owner.Opacity = opacity;
                // Set opacity of other modal windows too
                foreach (Window window in Application.Current.Windows.OfType<Window>().Where(x => x.Owner == Owner && x != this))
                    window.Opacity = opacity;
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // For example, marker folder C:\M\Markers and link Docs\a.pdf give
            // C:\M\Markers\..\Docs\a.pdf; a missing file returns early and leaves the event
            // unhandled.
            string path = Path.Combine(_markerFolder, "..", e.Uri.OriginalString);
            if (!File.Exists(path))
                return;
            Process.Start(new ProcessStartInfo() { UseShellExecute = true, FileName = path });
            e.Handled = true;
        }
    }
}
