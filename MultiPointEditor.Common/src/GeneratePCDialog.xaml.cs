/*
 * Builds a brightness map over a grid of rows, columns and layers chosen in combo boxes. The
 * constructor shows the given field sizes divided by 1000 and keeps the FieldParameter. Apply
 * turns the edited sizes back into an OpticalParameters with only sizes and layers set, then
 * creates a top/bottom FieldCorrection from it. Every grid point gets brightness 1, or 0 when the
 * subfield option is on and the point lies outside the field's bounds. The caller reads FieldCorr
 * after the dialog returns true.
 */
using System.Text.RegularExpressions;
using OBNELIN.Marker.Corrections;
using OBNELIN.SPICE3;
using OBNELIN.SPICE3.Utils;

namespace MultiPointEditor.Common
{
    /// <summary>
    /// Interaction logic for GeneratePCDialog.xaml
    /// </summary>
    public partial class GeneratePcDialog : Controls.MetroDialog
    {
      public FieldCorrection FieldCorr { get; private set; }


      private readonly FieldParameter _fieldParameter;

      public GeneratePcDialog(FieldParameter fieldParameter)
      {
         InitializeComponent();
         tbFieldSizeX.Text = (fieldParameter.FieldSizeX / 1000).ToString();
         tbFieldSizeY.Text = (fieldParameter.FieldSizeY / 1000).ToString();
         tbFieldSizeZ.Text = (fieldParameter.FieldSizeZ / 1000).ToString();
         _fieldParameter = fieldParameter;
      }

      private void btnApply_Click(object sender, System.Windows.RoutedEventArgs e)
      {
         var rows = cmbRows.PointCount;
         var columns = cmbColumns.PointCount;
         var layers = cmbLayers.PointCount;

         // Failed parses leave the size at 0 instead of throwing.
         double.TryParse(tbFieldSizeX.Text, out var fieldSizeX);
         double.TryParse(tbFieldSizeY.Text, out var fieldSizeY);
         double.TryParse(tbFieldSizeZ.Text, out var fieldSizeZ);

         var op = new OpticalParameters
         {
            FieldSize = new Point3D(fieldSizeX * 1000, fieldSizeY * 1000, fieldSizeZ * 1000),
            MaxAngleX = double.NaN,
            MaxAngleY = double.NaN,
            MaxLensTravel = double.NaN,
            FocalLength = double.NaN,
            XLayers = cmbColumns.GetLayers(),
            YLayers = cmbRows.GetLayers(),
            ZLayers = cmbLayers.GetLayers(),
            Aperture = double.NaN,
            WorkingDistance = double.NaN,
            FieldOffset = new Point3D(0, 0, 0)
         };

         FieldCorr = FieldCorrection.Create(CorrectionType.FIELDCORR_TOPBOTTOM, op);

         // Grid positions come from the stored FieldParameter, not from the edited boxes, and run
         // evenly from -size/2 to +size/2. For example, with FieldSizeY 100000 and 3 rows, yPos is
         // -50000, 0 and 50000.
         double xPosBegin = -_fieldParameter.FieldSizeX / 2;
         double yPosBegin = -_fieldParameter.FieldSizeY / 2;

         // Both values of the first index receive the same brightness.
         for (int i = 0; i < 2; i++)
         {
            for (int iLayer = 0; iLayer < layers; iLayer++)
            {
               for (int iRow = 0; iRow < rows; iRow++)
               {
                  var yPos = yPosBegin + _fieldParameter.FieldSizeY / (rows - 1) * iRow;
                  // The X bounds depend on the row's Y position, so they are looked up once per
                  // row.
                  var (minX, maxX) = _fieldParameter.GetXBounds(yPos);
                  for (int iColumn = 0; iColumn < columns; iColumn++)
                  {
                     var brightness = 1.0;
                     if (cbSubfield.IsChecked == true)
                     {
                        var xPos = xPosBegin + _fieldParameter.FieldSizeX / (columns - 1) * iColumn;
                        var (minY, maxY) = _fieldParameter.GetYBounds(xPos);
                        // A point outside either the X range for its row or the Y range for its
                        // column is switched off.
                        if (xPos < minX || xPos > maxX || yPos < minY || yPos > maxY)
                        {
                           brightness = 0.0;
                        }
                     }
                     
                     FieldCorr[i, iLayer, iRow, iColumn] = brightness;
                  }
               }
            }
         }

         this.DialogResult = true;
         this.Close();
      }

      /// <summary>
      /// Only digits pass, so decimal points and minus signs cannot be typed.
      /// </summary>
      private static bool IsTextAllowed(string text) =>
          !Regex.IsMatch(text, "[^0-9]+");

      private void PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
      {
          e.Handled = !IsTextAllowed(e.Text);
      }
   }
}
