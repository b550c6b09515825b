/*
 * Collects X, Y, Z1, Z2, camera and auxiliary offsets, a unit choice and a bit scale from a modal
 * dialog. The constructor hides the optional rows, PreviewTextInput filters typed characters, and
 * the OK handler parses every box, stores the results in the privately set properties and closes
 * with a true DialogResult. Callers should read the properties only after a true result.
 */
using MetroDialog = MultiPointEditor.Common.Controls.MetroDialog;
using System;
using System.Text.RegularExpressions;

using System.Windows;
using System.Windows.Input;

namespace MultiPointEditor.Common
{

    /// <summary>
    /// Interaction logic for OffSetDialog.xaml
    /// </summary>
    public partial class OffSetDialog : MetroDialog
    {
        public double XOffset { get; private set; }
        public double YOffset { get; private set; }
        public double Z1Offset { get; private set; }
        public double Z2Offset { get; private set; }
        public double ZCameraOffset { get; private set; }
        public double ZMiscOffset { get; private set; }
        public bool UnitMm { get; private set; }
        public double BitScale { get; private set; }

        public OffSetDialog(bool showZ2, bool showCamera, bool showMisc)
        {
            this.InitializeComponent();

            // Rows are collapsed rather than removed, so the OK handler still parses their text.
            lblZ2Offset.Visibility = tbZ2Offset.Visibility = showZ2 ? Visibility.Visible : Visibility.Collapsed;
            lblCameraOffset.Visibility = tbCameraOffset.Visibility = showCamera ? Visibility.Visible : Visibility.Collapsed;
            lblAuxiliaryOffset.Visibility = tbMiscOffset.Visibility = showMisc ? Visibility.Visible : Visibility.Collapsed;
        }

        private static bool IsTextAllowed(string text)
        {
            // Any character outside digits, '.', ',' and '-' rejects the input; for example "1a"
            // matches on "a".
            var regex = new Regex("[^0-9.,-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text)
                && DotAllowed(text);
        }

        private void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled keeps the rejected text out of the box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty box throws FormatException, which is caught below, and the decimal
                // separator accepted follows the current culture.
                this.XOffset = Convert.ToDouble(tbXOffset.Text);
                this.YOffset = Convert.ToDouble(tbYOffset.Text);
                this.Z1Offset = Convert.ToDouble(tbZ1Offset.Text);
                this.Z2Offset = Convert.ToDouble(tbZ2Offset.Text);
                this.ZCameraOffset = Convert.ToDouble(tbCameraOffset.Text);
                this.ZMiscOffset = Convert.ToDouble(tbMiscOffset.Text);
            }
            catch (FormatException ex)
            {
                // The dialog stays open, and offsets parsed before the failing box keep their new
                // values.
                MessageBox.Show(ex.Message);
                return;
            }
            this.UnitMm = cbiMm.IsSelected;
            // Percent gives 10485.75, 20-bit gives 1, and any other selection gives 16.
            this.BitScale = cbiPercent.IsSelected ? 10485.75 : (cbiBit20.IsSelected ? 1 : 16);

            this.DialogResult = true;
            this.Close();
        }
    }
}
