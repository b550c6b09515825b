/*
 * Collects the optical setup for a field correction from text boxes that the constructor pre-fills
 * with defaults and that a UTF-16 .cfg file can overwrite. On Generate, every box is parsed with
 * the current culture, lengths are scaled by 1000 and angles turned from degrees to radians. The
 * result is stored in OpticalParameter together with the layer settings, and the dialog closes
 * with a true result so the caller can read OpticalParameter and Filename. Typed input is filtered
 * in PreviewTextInput before it reaches the boxes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using OBNELIN.SPICE3;
using OBNELIN.SPICE3.Utils;

namespace MultiPointEditor.Common
{
   /// <summary>
   /// Interaktionslogik für GenerateFCDialog.xaml
   /// </summary>
   public partial class GenerateFcDialog : Controls.MetroDialog
   {
      public OpticalParameters OpticalParameter { get; private set; }

      /// <summary>
      /// Set only from the config file's name entry, trimmed and with slashes turned into spaces;
      /// it stays empty when no loaded file has a name entry.
      /// </summary>
      public string Filename { get; private set; }

      public GenerateFcDialog()
      {
         InitializeComponent();
      
         Filename = "";
         
         tbFieldX.Text = 300.ToString();
         tbFieldY.Text = tbFieldX.Text;
         tbFieldZ.Text = 99.14.ToString();
         tbX2Y.Text = 37.ToString();
         tbY2Z0.Text = 371.26.ToString();
         tbO2X.Text = 120.85.ToString();
         tbmaxAngleX.Text = tbmaxAngleY.Text = 22.5.ToString();
         tbFocalLength.Text = 126.3598.ToString();
         tbMaxLensTravel.Text = 11.ToString();
         tbAperture.Text = 20.ToString();
         tbWorkingDistance.Text = 500.ToString();
         tbZOffset.Text = 49.57.ToString();

      }

      /// <summary>
      /// Rejects input holding any character other than digits, '.', ',' or '-', and also requires
      /// DotAllowed to accept the text.
      /// </summary>
      private static bool IsTextAllowed(string text) =>
          !System.Text.RegularExpressions.Regex.IsMatch(text, "[^0-9.,-]+")
          && DotAllowed(text);

      private void PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
      {
          // Marking the event handled keeps rejected text out of the box.
          e.Handled = !IsTextAllowed(e.Text);
      }

       private void btGenerate_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            // Parsed values are scaled by 1000, so a field of 300 becomes 300000, and angles go
            // from degrees to radians, so 22.5 becomes about 0.3927. An empty required box throws
            // FormatException, an empty aperture or working distance gives NaN, and an empty Z
            // offset gives 0.
            OpticalParameter = new OpticalParameters
            {
               FieldSize = new Point3D(Convert.ToDouble(tbFieldX.Text) * 1000d, Convert.ToDouble(tbFieldY.Text) * 1000d, Convert.ToDouble(tbFieldZ.Text) * 1000d),
               MaxAngleX = Convert.ToDouble(tbmaxAngleX.Text) * System.Math.PI / 180.0,
               MaxAngleY = Convert.ToDouble(tbmaxAngleY.Text) * System.Math.PI / 180.0,
               MaxLensTravel = Convert.ToDouble(tbMaxLensTravel.Text) * 1000d,
               O2X = Convert.ToDouble(tbO2X.Text) * 1000d,
               X2Y = Convert.ToDouble(tbX2Y.Text)  * 1000d,
               Y2Z0 = Convert.ToDouble(tbY2Z0.Text) * 1000d,
               FocalLength = Convert.ToDouble(tbFocalLength.Text) * 1000d,
               XLayers = tbLayersX.GetLayers(),
               YLayers = tbLayersY.GetLayers(),
               ZLayers = tbLayersZ.GetLayers(),
               Aperture = tbAperture.Text != "" ? Convert.ToDouble(tbAperture.Text) * 1000d : double.NaN,
               WorkingDistance = tbWorkingDistance.Text != "" ? Convert.ToDouble(tbWorkingDistance.Text) * 1000d : double.NaN,
               FieldOffset = new Point3D(0d, 0d, tbZOffset.Text != "" ? Convert.ToDouble(tbZOffset.Text) * 1000d : 0.0)
            };
         }
         catch (FormatException ex)
         {
            // Returning here leaves the dialog open so the user can correct the entry.
            MessageBox.Show(ex.Message);
            return;
         }

         this.DialogResult = true;
         this.Close();
      }

      private void btOpenCfg_Click(object sender, RoutedEventArgs e)
      {
         var dlgOpen = new OpenFileDialog { Filter = "CFG Files|*.cfg|All Files (*.*)|*.*" };
         if (dlgOpen.ShowDialog() != true)
            return;

         var filename = dlgOpen.FileName;

         string buffer;
         using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read))
         {
            using (var br = new BinaryReader(fs))
            {
               // The whole file is read at once and decoded as UTF-16 little-endian.
               var bytes = br.ReadBytes(Convert.ToInt32(fs.Length));
               Encoding enc = Encoding.Unicode;
               buffer = enc.GetString(bytes);
            }
         }

         string numSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
         var lines = buffer.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

         foreach (var line in lines)
         {
            var fieldLine = line.Split('=');
            // Lines starting with '/' are skipped, as are lines without '='. Only the text between
            // the first '=' and any second '=' is taken as the value.
            if (line[0] == '/' || fieldLine.Length < 2)
            {
               continue;
            }

            // Keys must match exactly, including case and with no trimming. Unknown keys and
            // MidFocPosition change nothing, and a later line with the same key overwrites an
            // earlier one.
            switch (fieldLine[0])
            {
               case "name": Filename = fieldLine[1].Trim().Replace("/", " "); break;
               case "XYReqField": 
                  // One value fills both the X and Y boxes.
                  tbFieldY.Text = tbFieldX.Text = fieldLine[1].Replace(".", numSep); 
                  break;
               case "XYMaxGalvoAngles":
                  tbmaxAngleY.Text = tbmaxAngleX.Text = fieldLine[1].Replace(".", numSep);
                  break;
               case "Yrad": tbY2Z0.Text = fieldLine[1].Replace(".", numSep); break;
               case "XtoY": tbX2Y.Text = fieldLine[1].Replace(".", numSep); break;
               case "ObjToX": tbO2X.Text = fieldLine[1].Replace(".", numSep); break;
               case "FocalLength": tbFocalLength.Text = fieldLine[1].Replace(".", numSep); break;
               case "MidFocPosition": break;
               case "MaxLensTravel": tbMaxLensTravel.Text = fieldLine[1].Replace(".", numSep); break;
               case "ZVolume": tbFieldZ.Text = fieldLine[1].Replace(".", numSep); break;

            }
         }
      }
   }
}
