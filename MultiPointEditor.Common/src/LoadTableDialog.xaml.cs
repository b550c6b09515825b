/*
 * Lets the user choose a measurement table file and a keep-table flag, both exposed as bindable
 * properties. The Open button fills FileName from a file picker, each setter raises
 * PropertyChanged so bound controls refresh, and OK sets a true DialogResult only once FileName is
 * non-empty.
 */
using Microsoft.Win32;
using MultiPointEditor.Common.Controls;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MultiPointEditor.Common
{
    public partial class LoadTableDialog : MetroDialog, INotifyPropertyChanged
    {
        private string _fileName;
        /// <summary>
        /// Backing field for the KeepTable property.
        /// </summary>
        private bool _singleLayer;

        #region PROPERTIES

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
                OnPropertyChanged();
            }
        }

        public bool KeepTable
        {
            get
            {
                return _singleLayer;
            }
            set
            {
                _singleLayer = value;
                OnPropertyChanged();
            }
        }

        #endregion     
        public event PropertyChangedEventHandler PropertyChanged;

        public LoadTableDialog()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this dialog's
            // own properties.
            DataContext = this;
            
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // A null or empty name shows the error and keeps the dialog open.
            if (string.IsNullOrEmpty(FileName))
            {
                MessageBox.Show("A table file must be selected.", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            DialogResult = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog()
            {
                Title = "Open Measurement Table",
                Filter = "Measurement Table Files|*.mtf;*.txt|All Files|*.*"
            };

            // Cancelling the picker returns early and leaves any earlier FileName unchanged.
            if (!(bool)dlg.ShowDialog()) return;

            FileName = dlg.FileName;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The compiler fills propertyName with the calling setter's name, such as "FileName".
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
