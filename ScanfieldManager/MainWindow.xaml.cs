/*
 * Connects the window's lists and buttons to a calibration workflow and its image providers. On
 * load it opens the command-line or last-used database, backs up and upgrades an older one, loads
 * the first workspace configuration, and fills the image-provider and calibration lists. Selecting
 * a calibration replaces `_workflow` and copies the workspace setup's sizes and scan fields into
 * the workspace view model. The Acquire, Analyze, Apply and Mark handlers then act on that one
 * workflow. Most handlers go through `Run`, so an exception is logged and shown in a message box
 * rather than escaping the handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using OBNELIN.Marker.Configuration;
using OBNELIN.Marker.GUI.Common.Interactivity;
using OBNELIN.ScanfieldManager.Calibration;
using OBNELIN.UI.Common;

namespace OBNELIN.ScanfieldManager
{
    /// <summary>
    /// Opens the calibration database, lists the licensed calibrations in the MarkControl with the workspace, and runs
    /// the selected calibration's <see cref="CalibrationWorkflow"/> from its buttons. The DeviceCalibrationControl chooses,
    /// sets up and stores the image provider the steps acquire with, and calibrates its scanner.
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Holds only the path of the last database, under local application data; the auto-save
        /// callback rewrites it.
        /// </summary>
        private static readonly string _databasePathFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OBNELIN", "ScanfieldManager", "database.txt");

        private readonly ListBox _calibrationList;
        private readonly ComboBox _imageProviderList;
        private readonly ContentControl _imageProviderSetup;
        /// <summary>
        /// Compared by reference in `InitializedImageProvider`: choosing A, then B, then A again
        /// calls `Init` on A a second time.
        /// </summary>
        private IImageProvider _initializedImageProvider;
        private readonly WorkspaceViewModel _workspaceViewModel = new WorkspaceViewModel();
        private readonly MarkSettings _markSettings = new MarkSettings();
        /// <summary>
        /// Stays null if loading it in `OnLoaded` fails; `SelectCalibration` passes it on as it is.
        /// </summary>
        private WorkspaceConfiguration _workspaceConfiguration;
        /// <summary>
        /// Null while no calibration is selected; `RunStep` and `OnMark` then do nothing.
        /// </summary>
        private CalibrationWorkflow _workflow;
        private bool _expertMode;

        public MainWindow()
        {
            InitializeComponent();
            // If a name is not found, the cast yields null and the next member access throws.
            _calibrationList = (ListBox)MarkControl.FindName("lstCalibrations");
            _calibrationList.DisplayMemberPath = nameof(ICalibration.Name);
            // `ShowNextPlate` runs outside `Run`, so the plate text still updates when selecting
            // fails; a failure before the workflow is built leaves it null and clears the text.
            _calibrationList.SelectionChanged += (sender, e) => { Run(SelectCalibration); ShowNextPlate(); };
            ((FrameworkElement)MarkControl.FindName("WorkspaceView")).DataContext = _workspaceViewModel;
            _imageProviderList = (ComboBox)DeviceCalibrationControl.FindName("cmbImageProviders");
            _imageProviderList.SelectionChanged += (sender, e) => Run(ShowImageProviderSetup);
            _imageProviderSetup = (ContentControl)DeviceCalibrationControl.FindName("ImageProviderSetup");
            ((Button)DeviceCalibrationControl.FindName("btnStoreImageProvider")).Click += OnStoreImageProvider;
            ((Button)DeviceCalibrationControl.FindName("btnCalibrateScanner")).Click += OnCalibrateScanner;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var database = DatabaseAccess.Instance;
            // The last database opened is opened again, unless one is given on the command line.
            database.SetAutoSave(path =>
            {
                // `WriteAllText` creates no folders, so the folder is made first; this does
                // nothing if it already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(_databasePathFile));
                File.WriteAllText(_databasePathFile, path);
            });
            // `Skip(1)` drops the executable path, so the first real argument wins over the stored
            // path; with neither, null is passed on.
            var databasePath = Environment.GetCommandLineArgs().Skip(1).FirstOrDefault()
                               ?? (File.Exists(_databasePathFile) ? File.ReadAllText(_databasePathFile) : null);
            // On false the window closes and none of the loading below runs.
            if (!database.OpenOrRequestDatabasePath(databasePath, error => error.Message))
            {
                Close();
                return;
            }
            Run(() =>
            {
                // For a database file "cal.db" at version 3, the backup is "cal.db.v3.bak"; it is
                // written before the upgrade, so the old file survives a failed update.
                if (database.GetVersion() < DatabaseAccess.DatabaseVersion)
                {
                    database.BackupDatabase($"{database.Filename}.v{database.GetVersion()}.bak");
                    database.UpdateDatabase(CancellationToken.None);
                }
                // `First()` throws on an empty list; `Run` reports it, and a failed upgrade above
                // also skips this load.
                _workspaceConfiguration = Calibrations.MarkerAPI.ConfigurationManager
                    .LoadConfiguration<List<WorkspaceConfiguration>>("WorkspaceConfiguration").First();
            });
            // A separate `Run`, so the provider list is filled even when the configuration step
            // failed.
            Run(() => _imageProviderList.ItemsSource = CalibrationWorkflow.GetImageProviders());
            ShowCalibrations();
        }

        /// <summary>Ctrl+Shift+M shows or hides the expert calibrations.</summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Equality demands exactly Ctrl+Shift; with Alt also held, nothing toggles.
            if (e.Key == Key.M && Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
            {
                _expertMode = !_expertMode;
                ShowCalibrations();
            }
        }

        private void ShowCalibrations()
        {
            _calibrationList.ItemsSource = CalibrationWorkflow.GetAvailableCalibrations(_expertMode);
        }

        private void SelectCalibration()
        {
            // Cleared first, so a failure below leaves no workflow from the previously selected
            // calibration.
            _workflow = null;
            var calibration = _calibrationList.SelectedItem as ICalibration;
            // Shows the setup control, or clears the view when nothing is selected, before the
            // early return.
            CalibrationView.Content = calibration?.SetupControl;
            if (calibration == null)
                return;
            calibration.SetDialogService(new RayguideDialogService());
            // The same workspace setup feeds the design information and the workflow, and one
            // `_markSettings` instance is shared by every calibration for the window's lifetime.
            var workspaceSetup = CalibrationWorkflow.CreateWorkspaceSetup(calibration, _workspaceConfiguration);
            calibration.UpdateDesignInformation(workspaceSetup, _markSettings);
            _workflow = new CalibrationWorkflow(calibration, workspaceSetup, _markSettings);

            // `.xy` keeps X and Y of the setup's vectors; Z is dropped for the 2D view.
            _workspaceViewModel.WorkspaceSize = workspaceSetup.Size.xy;
            _workspaceViewModel.WorkspaceOffset = workspaceSetup.Offset.xy;
            _workspaceViewModel.WorkspaceCornerRadius = workspaceSetup.CornerRadius;
            // Cleared before filling, so fields of the previous calibration don't linger; one
            // field is added per scan controller.
            _workspaceViewModel.FieldDefinitions.Clear();
            foreach (var scanController in workspaceSetup.ScanControllers)
            {
                _workspaceViewModel.FieldDefinitions.Add(new WorkspaceViewModel.FieldDefinition
                {
                    Name = scanController.Name,
                    Offset = scanController.Offset.xy,
                    Size = scanController.FieldSize.xy,
                    CornerRadius = scanController.CornerRadius,
                });
            }
        }

        private async void OnMark(object sender, RoutedEventArgs e)
        {
            try
            {
                // `Run` cannot await, so this handler catches on its own; with no workflow it
                // awaits a completed task.
                await (_workflow?.MarkAsync() ?? Task.CompletedTask);
            }
            catch (Exception error)
            {
                Report(error);
            }
            // Runs after success or failure. `NextPlate` counts from zero, so 2 with 5 jobs reads
            // "Next plate: 3 of 5".
            ShowNextPlate();
        }

        /// <summary>Says which plate the next Mark marks; the first one starts a new job.</summary>
        private void ShowNextPlate() => NextPlateText.Text = _workflow == null ? ""
            : _workflow.NextPlate == 0 ? "Next plate: 1 of a new job"
            : $"Next plate: {_workflow.NextPlate + 1} of {_workflow.MarkingTicket.Jobs.Count}";

        /// <summary>
        /// With no provider chosen, `SelectedImageProvider` throws and `Run` reports it.
        /// </summary>
        private void OnAcquire(object sender, RoutedEventArgs e) => RunStep(workflow => workflow.Acquire(InitializedImageProvider()));

        private void OnAnalyze(object sender, RoutedEventArgs e) => RunStep(workflow =>
        {
            workflow.Analyze();
            // Fills the result control from this analysis and swaps it in for the setup control;
            // selecting the calibration again brings the setup control back.
            workflow.Calibration.UpdateResultControl(workflow.AnalysisTicket, workflow.PassCriteria, workflow.Analyzer);
            CalibrationView.Content = workflow.Calibration.ResultControl;
        });

        private void OnApply(object sender, RoutedEventArgs e) => RunStep(workflow => workflow.Apply());

        /// <summary>Shows the chosen image provider's setup control (Label and Hostname) bound to its configuration.</summary>
        private void ShowImageProviderSetup()
        {
            var imageProvider = _imageProviderList.SelectedItem;
            // Read by reflection because the item is typed as object; a provider type without a
            // public `SetupControl` property makes `GetValue` throw, which `Run` reports.
            var setupControl = imageProvider?.GetType().GetProperty("SetupControl").GetValue(imageProvider) as UserControl;
            _imageProviderSetup.Content = setupControl;
            if (setupControl == null)
                return;
            // SetConfig replaced the configuration the control was bound to when the provider was made.
            setupControl.DataContext = null;
            setupControl.DataContext = imageProvider;
        }

        /// <summary>
        /// Stores the chosen provider whether or not it was initialized; with none chosen, the call
        /// throws.
        /// </summary>
        private void OnStoreImageProvider(object sender, RoutedEventArgs e) => Run(() => DatabaseAccess.Instance.UpdateImageProvider(SelectedImageProvider()));

        /// <summary>Calibrates the chosen image provider's scanner from a calibration grid plate and shows the remaining errors.</summary>
        private void OnCalibrateScanner(object sender, RoutedEventArgs e) => Run(() =>
        {
            var viewModel = new DeviceCalibrationResultViewModel { IsCalibration = true };
            viewModel.SetData(CalibrationWorkflow.CalibrateDevice(InitializedImageProvider()).After);
            // The view model builds the plot of its tab index (surface 2, vector 3); the control shows both.
            viewModel.TabIndex = 2;
            viewModel.TabIndex = 3;
            // A new control per calibration replaces whatever the calibration view showed.
            CalibrationView.Content = new DeviceCalibrationResultControl { DataContext = viewModel };
        });

        private IImageProvider SelectedImageProvider() =>
            _imageProviderList.SelectedItem as IImageProvider ?? throw new InvalidOperationException("No image provider is chosen.");

        /// <summary>The chosen image provider, initialized before its first acquisition.</summary>
        private IImageProvider InitializedImageProvider()
        {
            var imageProvider = SelectedImageProvider();
            if (imageProvider != _initializedImageProvider)
            {
                // If `Init` throws, the field keeps its old value, so the next acquisition tries
                // `Init` again.
                imageProvider.Init();
                _initializedImageProvider = imageProvider;
            }
            return imageProvider;
        }

        /// <summary>A step runs only once a calibration is selected.</summary>
        private void RunStep(Action<CalibrationWorkflow> step) => Run(() =>
        {
            if (_workflow != null)
                step(_workflow);
        });

        /// <summary>
        /// Swallows after reporting, so the caller carries on with its next statement.
        /// </summary>
        private void Run(Action step)
        {
            try
            {
                step();
            }
            catch (Exception error)
            {
                Report(error);
            }
        }

        private void Report(Exception error)
        {
            // The log gets the full exception text with its stack trace; the message box shows
            // only `Message`.
            Calibrations.MarkerAPI.Logger.Error(error.ToString());
            MessageBox.Show(this, error.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
