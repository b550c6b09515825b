/*
 * Collects three widths and three heights; the constructor seeds each width with the field's X
 * size and each height with its Y size, and OK returns true so the caller reads the properties.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using MultiPointEditor.Common.Controls;

namespace MultiPointEditor.Common.Dialogs
{
    /// <summary>
    /// Interaction logic for BarrelDialog.xaml
    /// </summary>
    public partial class BarrelDialog : MetroDialog
    {
        public double WidthCenter { get; set; }

        public double WidthTop { get; set; }

        public double WidthBottom { get; set; }

        public double HeightCenter { get; set; }

        public double HeightLeft { get; set; }

        public double HeightRight { get; set; }

        public BarrelDialog(double fieldSizeX, double fieldSizeY)
        {
            InitializeComponent();

            WidthTop = WidthBottom = WidthCenter = fieldSizeX;
            HeightRight = HeightLeft = HeightCenter = fieldSizeY;

            // Assigned after seeding, since these plain properties send no change notice to
            // bindings.
            DataContext = this;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
