/*
 * Collects focus shifter coefficients and a Z range from text boxes that start empty and can be
 * filled from a UTF-16 .cfg file of key=value lines. On Generate, the Z layers text is converted
 * with ToLayer and the gain and A, B, C factors are parsed as they stand. The Z limits are scaled
 * by 1000, and all of these values are passed to the FocusShifterParameter constructor. The dialog
 * then closes with a true result for the caller to read. Typed characters are filtered through
 * IsTextAllowed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using OBNELIN.Marker.Corrections;
using OBNELIN.SPICE3;

namespace MultiPointEditor.Common
{
   /// <summary>
   /// Interaktionslogik für GenerateFocusShifterFCDialog.xaml
   /// </summary>
   public partial class GenerateFocusShifterFcDialog : Controls.MetroDialog
   {

      public FocusShifterParameter FocusShifterParameter { get; private set; }

      public string Filename { get; private set; }

      public GenerateFocusShifterFcDialog()
      {
         InitializeComponent();
      }

      /// <summary>
      /// Only digits, '.' and ',' pass, so a minus sign cannot be typed; DotAllowed must also
      /// accept the text.
      /// </summary>
      private static bool IsTextAllowed(string text)
      {
         Regex regex = new Regex("[^0-9.,]+");  // regex that matches disallowed text
         return !regex.IsMatch(text)
            && DotAllowed(text);
      }

      private void PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
      {
         e.Handled = !IsTextAllowed(e.Text);
      }

      private void BtGenerate_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            FocusShifterParameter = new FocusShifterParameter(tbZLayers.Text.ToLayer(), 
                Convert.ToDouble(tbXZGainFactor.Text),
                Convert.ToDouble(tbYZGainFactor.Text),
                Convert.ToDouble(tbAFactor.Text),
                Convert.ToDouble(tbBFactor.Text),
                Convert.ToDouble(tbCFactor.Text),
                Convert.ToDouble(tbZMin.Text) * 1000d,
                Convert.ToDouble(tbZMax.Text) * 1000d);
         }
         catch (FormatException ex)
         {
            MessageBox.Show(ex.Message);
            return;
         }
         this.DialogResult = true;
         this.Close();
      }

      private void BtOpenCfg_Click(object sender, RoutedEventArgs e)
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
               // Reads the whole file and decodes it as UTF-16 little-endian.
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
            // Skips lines starting with '/' and lines without '='. Empty lines never reach this
            // point because the split drops them, so line[0] always has a character to read.
            if (line[0] == '/' || fieldLine.Length < 2)
            {
               continue;
            }

            // Keys must match exactly, including case. The Z layers box is never set from the
            // file, and unknown keys are ignored.
            switch (fieldLine[0])
            {
               case "name": Filename = fieldLine[1].Trim().Replace("/", " "); break;

               case "XZGainFactor":
                  tbXZGainFactor.Text = fieldLine[1].Replace(".", numSep);
                  break;

               case "YZGainFactor":
                  tbYZGainFactor.Text = fieldLine[1].Replace(".", numSep);
                  break;

               case "AFactor":
                  tbAFactor.Text = fieldLine[1].Replace(".", numSep);
                  break;

               case "BFactor":
                  tbBFactor.Text = fieldLine[1].Replace(".", numSep);
                  break;

               case "CFactor":
                  tbCFactor.Text = fieldLine[1].Replace(".", numSep);
                  break;

               case "Zmin":
                  tbZMin.Text = fieldLine[1].Replace(".", numSep);
                  break;

               case "Zmax":
                  tbZMax.Text = fieldLine[1].Replace(".", numSep);
                  break;
            }
         }
      }
   }
}
