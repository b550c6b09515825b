/*
 * View model for picking a database file. The open and create buttons show a file dialog, pass the
 * chosen path to the DatabaseAccess singleton and set Request only when that call returns. Cancel
 * sets Request directly, so the view can react to Request changing.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Prism.Mvvm;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// Behind InitializeDatabaseView: asks for a database file, opens or creates it through DatabaseAccess and
    /// reports the outcome in Request. A failure is shown in Message and the dialog stays open.
    /// </summary>
    public class DatabaseAccessViewModel : BindableBase
    {
        public enum RequestType
        {
            Cancel,
            Create,
            Open,
            Update
        }

        private const string _fileFilter = "Database files (*.db)|*.db|All files (*.*)|*.*";
        private readonly string _currentDatabasePath;
        private string _message;
        private RequestType _request;

        public string Message { get => _message; set => SetProperty(ref _message, value); }

        public RequestType Request
        {
            get => _request;
            // PropertyChanged is raised even when the value stays the same, so pressing cancel
            // twice still notifies the view.
            private set
            {
                _request = value;
                RaisePropertyChanged();
            }
        }

        public DatabaseAccessViewModel(string currentDatabasePath)
        {
            _currentDatabasePath = currentDatabasePath;
        }

        public void OnOpenDatabase(object sender, RoutedEventArgs args)
        {
            // The dialog starts at the current full path; a null path becomes an empty file name.
            var dialog = new OpenFileDialog { Filter = _fileFilter, FileName = _currentDatabasePath ?? "" };
            if (dialog.ShowDialog() == true)
                Try(() => DatabaseAccess.Instance.Open(dialog.FileName), RequestType.Open);
        }

        public void OnCreateDatabase(object sender, RoutedEventArgs args)
        {
            // Only the file name of the current database is proposed, not its directory.
            var dialog = new SaveFileDialog { Filter = _fileFilter, FileName = Path.GetFileName(_currentDatabasePath ?? "") };
            if (dialog.ShowDialog() == true)
                Try(() => DatabaseAccess.Instance.Create(dialog.FileName), RequestType.Create);
        }

        public void OnCancel(object sender, RoutedEventArgs args) => Request = RequestType.Cancel;

        private void Try(Action action, RequestType request)
        {
            // Request changes only after the action returns. Exceptions other than the two
            // database exceptions propagate to the caller.
            try
            {
                action();
                Request = request;
            }
            catch (Exception e) when (e is DatabaseOpenException || e is DatabaseCreateException)
            {
                Message = e.Message;
            }
        }
    }
}
