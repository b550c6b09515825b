/*
 * Code-behind for a WPF user control that loads its XAML and, when Return is pressed in a text
 * box, pushes the typed text to its bound source.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace OBNELIN.ScanfieldManager.Calibration {
    /// <summary>
    /// Interaction logic for MarkControl.xaml.
    /// </summary>
    public partial class MarkControl : UserControl {

        public MarkControl() {
            InitializeComponent();
        }

        private void WorkspaceCornerRadiusTextBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                TextBox b = (TextBox)sender;
                BindingExpression bindingExpr = BindingOperations.GetBindingExpression(b, TextBox.TextProperty);
                // Forces the update now instead of waiting for the binding's own update trigger; a
                // box with no Text binding gives null and is skipped.
                bindingExpr?.UpdateSource();
            }
        }

    }
}
