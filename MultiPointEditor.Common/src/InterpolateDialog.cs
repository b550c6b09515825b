/*
 * Lets the user resample a field correction to new column, row and layer counts, starting from its
 * current dimensions, with digit-only input.
 */
using MultiPointEditor.Common.Controls;
using OBNELIN.Marker;
using OBNELIN.Marker.Corrections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace MultiPointEditor.Common
{
    /// <summary>
    /// Interaction logic for InterpolateDialog.xaml
    /// </summary>
    public partial class InterpolateDialog
    {
        public FieldCorrection FieldCorrection { get; private set; }

        public InterpolateDialog(FieldCorrection fieldCorrection)
        {
            InitializeComponent();

            FieldCorrection = fieldCorrection;
            lbCurrentColumns.Content = fieldCorrection.Columns.ToString();
            lbCurrentRows.Content = fieldCorrection.Rows.ToString();
            lbCurrentLayers.Content = fieldCorrection.Layers.ToString();
            // Targets start at the current size, so applying unchanged values requests the same
            // grid.
            tbTargetColumns.PointCount = fieldCorrection.Columns;
            tbTargetRows.PointCount = fieldCorrection.Rows;
            tbTargetLayers.PointCount = fieldCorrection.Layers;
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // Interpolate takes rows first, then columns, then layers. The correction passed in
            // stays exposed through the FieldCorrection property.
            FieldCorrection.Interpolate(tbTargetRows.PointCount, tbTargetColumns.PointCount, tbTargetLayers.PointCount);
            DialogResult = true;
            Close();
        }
        private static bool IsTextAllowed(string text)
        {
            // Any non-digit character rejects the input, so signs and decimals cannot be typed.
            var regex = new Regex("[^0-9]+");
            return !regex.IsMatch(text);
        }

        private void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

    }
}
