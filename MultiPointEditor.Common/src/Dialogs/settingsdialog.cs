/*
 * Holds the backup path, backup flag and display units, with the window bound to its own
 * properties. OK sets DialogResult to true and closes it, so callers read the properties after
 * ShowDialog returns true.
 */
namespace MultiPointEditor.Common.Dialogs
{
    using System.Windows;
    using System.Windows.Controls;
    using MultiPointEditor.Common.Controls;
    
    public partial class SettingsDialog : MetroDialog
    {
        public SettingsDialog()
        {
            InitializeComponent();

            DataContext = this;
        }

        public string BackupPath { get; set; }

        public bool CreateBackup { get; set; }

        public DisplayUnits DisplayUnits { get; set; }

        /// <summary>
        /// Exposes DisplayUnits as its underlying integer, so a selected list index maps straight
        /// onto the enum value.
        /// </summary>
        public int UnitIndex
        {
            get => (int) DisplayUnits;
            set => DisplayUnits = (DisplayUnits) value;
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
