/*
 * Collects what an import of a field or power correction file needs: the path, the correction type
 * and, for the calibration type, a maximum galvo angle and lens travel. Those two limits can be
 * typed or read from a UTF-16 configuration file. The import button parses the boxes in the
 * current culture and falls back to defaults. It stores the results in the public properties and
 * closes with DialogResult true.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;


using OBNELIN.Marker.Corrections;

namespace MultiPointEditor.Common
{
    /// <summary>
    /// Interaction logic for ImportDialog.xaml
    /// </summary>
    public partial class ImportDialog
    {
        /// <summary>
        /// The name of the selected importfile.
        /// </summary>
        public string FileName { get; private set; }

        public CorrectionType CorType { get; private set; }
        public double MaxLensTravel { get; private set; }
        public double MaxAngle { get; private set; }

        public ImportDialog(string filePath)
        {
            InitializeComponent();

            if (filePath != null)
                tbFilepath.Text = filePath;

            // Defaults are written in the current culture, the same culture btImport_Click parses
            // with.
            tbmaxAngle.Text = 22.5.ToString();
            tbMaxLensTravel.Text = 11.ToString();
        }

        private void btOpenCfg_Click(object sender, RoutedEventArgs e)
        {
            var configFile = new OpenFileDialog
            {
                Filter = "CFG Files|*.cfg|All Files (*.*)|*.*"
            };
            if (!configFile.ShowDialog().Value)
                return;
            var configFilePath = configFile.FileName;

            string configText;
            using (var fs = System.IO.File.Open(configFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            using (var br = new System.IO.BinaryReader(fs))
            {
                // The whole file is read at once and decoded as UTF-16 little-endian.
                var bytes = br.ReadBytes(Convert.ToInt32(fs.Length));
                var encoding = System.Text.Encoding.Unicode;
                configText = encoding.GetString(bytes);
            }

            var fromDecimalSeperator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            var lines = configText.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            var maxLensTravelFound = false;
            var maxGalvoAngleFound = false;

            foreach (var line in lines)
            {
                var splits = line.Split('=');
                // Lines are split on CRLF only and empty ones removed, so line[0] always exists.
                // Lines starting with '/' or lacking '=' are skipped.
                if (line[0] == '/' || splits.Length < 2)
                {
                    continue;
                }
                // Keys must match exactly, and only the text between the first and second '=' is
                // used. Dots become the current decimal separator so the later culture-aware parse
                // reads them.
                switch (splits[0])
                {
                    case "XYMaxGalvoAngles":
                        tbmaxAngle.Text = splits[1].Replace(".", fromDecimalSeperator);
                        maxGalvoAngleFound = true;
                        break;
                    case "MaxLensTravel":
                        tbMaxLensTravel.Text = splits[1].Replace(".", fromDecimalSeperator);
                        maxLensTravelFound = true;
                        break;
                    // Lens travel is 65536 divided by the scale factor, rounded to 3 places, so
                    // 4096 gives 16. An unparsable factor gives 11. Whichever of this and
                    // MaxLensTravel comes last in the file wins.
                    case "taxiscalfactor":
                        var taxisscalfactor = 0d;
                        var value = double.TryParse(splits[1].Replace(".", fromDecimalSeperator), out taxisscalfactor) ? Math.Round(65536d / taxisscalfactor, 3) : 11;
                        tbMaxLensTravel.Text = value.ToString();
                        maxLensTravelFound = true;
                        break;
                }
            }

            // Missing values leave their boxes unchanged and are reported together in one message.
            var notFoundParameters = "";
            if (!maxLensTravelFound) notFoundParameters += "Max Lens Travel not found in configfile (Default value: 11).\n";
            if (!maxGalvoAngleFound) notFoundParameters += "Max Galvo Angle not found in configfile.\n";
            if (notFoundParameters != "")
                MessageBox.Show(notFoundParameters, "Value not found");
        }

        private void btImport_Click(object sender, RoutedEventArgs e)
        {
            FileName = tbFilepath.Text;
            // An empty path leaves the dialog open.
            if (FileName == "")
                return;

            MaxAngle = double.TryParse(tbmaxAngle.Text, out var maxAngle) ? maxAngle : 22.5;
            // Lens travel is multiplied by 1000, so the default 11 becomes 11000, while the angle
            // is stored as typed.
            MaxLensTravel = double.TryParse(tbMaxLensTravel.Text, out var maxLensTravel) ? maxLensTravel * 1000 : 11000;

            DialogResult = true;
            Close();
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            var openFile = new OpenFileDialog
            {
                Title = "Import Field/Power Corrections",
                Filter = "Correction Files|*.txz;*.rmx|" + "All Files|*.*"
            };
            if (!openFile.ShowDialog().Value)
                return;

            FileName = openFile.FileName;
            tbFilepath.Text = FileName;
        }

        /// <summary>
        /// Rejects text with any character other than digits, '.' and ','; DotAllowed must accept
        /// it too.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            var regex = new Regex("[^0-9.,]+");
            return !regex.IsMatch(text)
                && DotAllowed(text);
        }

        private void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled stops rejected text from reaching the box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void cobCorrType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The controls can still be null if this fires while the XAML is loading.
            if (tbmaxAngle != null && tbMaxLensTravel != null && btOpenCfg != null)
            {
                // Angle, lens travel, config button and info are enabled only for the first
                // correction type.
                lbMaxAngle.IsEnabled = tbmaxAngle.IsEnabled = lbMaxLensTravel.IsEnabled = tbMaxLensTravel.IsEnabled = btOpenCfg.IsEnabled = lbInfo.IsEnabled = cobCorrType.SelectedIndex == 0;
            }

            // Any index other than 1 or 2 maps to CalibX0CalibY1.
            CorType = cobCorrType.SelectedIndex switch
            {
                0 => CorrectionType.CalibX0CalibY1,
                1 => CorrectionType.MarkerMask,
                2 => CorrectionType.MarkerResonanceMask,
                _ => CorrectionType.CalibX0CalibY1
            };
        }
    }
}
