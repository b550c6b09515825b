/*
 * Dialog window that lets the user open or create a database, or cancel, by wiring its buttons to
 * a DatabaseAccessViewModel and reacting when the model's Request property changes. Cancel sets
 * DialogResult to false, while Create and Open set it to true, which in WPF closes a window shown
 * with ShowDialog and hands that result to the caller.
 */
using MahApps.Metro.Controls;
using System;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// Interaction logic for InitializeDatabaseView.xaml
    /// </summary>
    public partial class InitializeDatabaseView : MetroWindow
    {
        public InitializeDatabaseView(string currentDatabasePath, string message)
        {
            InitializeComponent();
            var vm = new DatabaseAccessViewModel(currentDatabasePath);
            this.DataContext = vm;
            this.OpenDatabaseButton.Click += vm.OnOpenDatabase;
            this.CreateDatabaseButton.Click += vm.OnCreateDatabase;
            this.CloseButton.Click += vm.OnCancel;
            // Only changes to Request are acted on; notifications for other properties, such as
            // the Message assignment below, fall through the switch.
            vm.PropertyChanged += OnViewModelPropertyChanged;
            vm.Message = message;
        }

        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            var vm = sender as DatabaseAccessViewModel;
            switch (args.PropertyName)
            {
                case nameof(DatabaseAccessViewModel.Request):
                    OnUpdateRequest(vm);
                    break;
            }
        }

        private void OnUpdateRequest(DatabaseAccessViewModel vm)
        {
            switch (vm.Request)
            {
                case DatabaseAccessViewModel.RequestType.Cancel:
                    DialogResult = false;
                    break;
                case DatabaseAccessViewModel.RequestType.Create:
                case DatabaseAccessViewModel.RequestType.Open:
                    DialogResult = true;
                    break;
                case DatabaseAccessViewModel.RequestType.Update:
                    // Update has no dialog outcome, so it throws rather than leaving the window
                    // open with no result.
                    throw new InvalidOperationException("The request state assigned is not handled by this view.");
            }
        }
    }
}
