/*
 * Asks for a rotation angle in a modal dialog; OK closes it with a true DialogResult so the caller
 * can read Angle.
 */
using MetroDialog = MultiPointEditor.Common.Controls.MetroDialog;


using System.Windows;

namespace MultiPointEditor.Common
{
    /// <summary>
    /// Interaction logic for RotationDialog.xaml
    /// </summary>
    public partial class RotationDialog : MetroDialog
    {
        public double Angle { get; set; }

        public RotationDialog()
        {
            this.InitializeComponent();
            // Makes the dialog's own properties, such as Angle, the source for its XAML bindings.
            this.DataContext = this;
        }

  
        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
