/*
 * Lets the user pick a layer from a combo listing layer numbers highest first, and turns the
 * chosen index back into that number.
 */
using System.Windows;
using MultiPointEditor.Common.Controls;

namespace MultiPointEditor.Common.Dialogs
{
    /// <summary>
    /// Interaction logic for ConvertTo2DDialog.xaml
    /// </summary>
    public partial class ConvertTo2DDialog : MetroDialog
    {
        /// <summary>
        /// Reverses the list order: with 3 layers, index 0 gives 2 and index 2 gives 0.
        /// </summary>
        public int SelectedLayer => _layers - SelectedIndex - 1;

        public int SelectedIndex { get; set; }

        private readonly int _layers;

        public ConvertTo2DDialog(int layers)
        {
            DataContext = this;

            InitializeComponent();

            for (int i = layers; --i >= 0;)
            {
                cmbLayers.Items.Add(i.ToString());
            }

            _layers = layers;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
