/*
 * Hosts a WPF editor for scan-field and power correction tables: it opens, imports or generates a
 * FieldCorrection, shows it in grids and graphs, builds measurement tables whose errors are folded
 * back into the correction, saves it with optional backups, and sends the saved file to a
 * connected scan controller. The FieldCorrection property, FieldParameter, _measurementTable and
 * the persisted _settings are the state that most command handlers read and rewrite. Most handlers
 * then call UpdateMainView and UpdateStatusBar to push that state into the controls. A window that
 * creates its own MarkerAPI sets up devices in InitMarkerLib; a host that passes one in is
 * expected to call SetMarkerLib, which supplies the scan controller. Clearing IsDirty after a load
 * or save is what starts the upload of the file to the card.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using GlmSharp;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using MultiPointEditor.Common.Controls;
using MultiPointEditor.Common.Dialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using OBNELIN.Marker;
using OBNELIN.Marker.Common;
using OBNELIN.Marker.Corrections;
using OBNELIN.Marker.Device.LaserController;
using OBNELIN.Marker.Device.ScanController;
using OBNELIN.Marker.Device.ScanHead;
using OBNELIN.Marker.VectorGraphicElement;
using OBNELIN.Shared;
using PointD = System.Windows.Point;
using MessageBox = System.Windows.MessageBox;

namespace MultiPointEditor.Common
{
    public partial class MainWindow : MetroWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised through OnPropertyChanged; the XAML binds to this window because the constructor
        /// sets DataContext to it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// File name that Documentation_Executed looks for in the application folder and two
        /// fallback folders.
        /// </summary>
        private const string _manualName = "MN_MPE_EN.pdf";

        /// <summary>
        /// Captured from the XAML title in the constructor, before UpdateTitle first rewrites
        /// Title, so every later title starts from the same base text.
        /// </summary>
        private readonly string _productName;

        /// <summary>
        /// Backing path of the current correction. GenerateFC and GeneratePC write this field
        /// directly, and a value without a backslash makes DoSaveCorrections fall back to Save As.
        /// </summary>
        private string _filename;
        /// <summary>
        /// Initial table built at field initialisation (type Xml2D, 65 by 65), so the grids and
        /// graphs have data before any file is opened.
        /// </summary>
        private FieldCorrection _fieldCorrection = FieldCorrection.Create(CorrectionType.Xml2D, 65, 65);
        /// <summary>
        /// Snapshot taken by SetCompareTable; it stays null until then, and CompareTables_Executed
        /// refuses to run while it is null.
        /// </summary>
        private FieldCorrection _fieldCorrectionReference;
        private readonly MeasurementTable _measurementTable = new MeasurementTable();
        /// <summary>
        /// Divisor used for the MeasureFocus grid scale and for the focus line check in
        /// BtnApplyError_Click; it starts at 1.0, which leaves values unscaled until NewTableDialog
        /// supplies a value.
        /// </summary>
        private double _deltaZ = 1.0;

        /// <summary>
        /// The four file dialogs are kept as fields so that each reuse keeps the titles and filters
        /// assigned in the constructor and UpdateInternalMode.
        /// </summary>
        private readonly OpenFileDialog _openCorrectionDlg = new OpenFileDialog();
        private readonly SaveFileDialog _saveCorrectionDlg = new SaveFileDialog();
        private readonly OpenFileDialog _importMeasurementDlg = new OpenFileDialog();
        private readonly SaveFileDialog _saveMeasurementDlg = new SaveFileDialog();
        /// <summary>
        /// Axis visibility for ZCorrection tables, in the order X, Y, Z. By default only Z is
        /// shown; CreateNewTable replaces it with the dialog's choice, and BtnApplyError_Click uses
        /// the same flags to decide which axes it overwrites.
        /// </summary>
        private bool[] _measurementVisibility = { false, false, true };

        private bool _isDirty;
        /// <summary>
        /// True only when the measurement table was created silently from the pattern control's
        /// NewTable event; only then does applying MeasureFocus data warn about line indices out of
        /// range.
        /// </summary>
        private bool _validateLineRange;

        /// <summary>
        /// Start point of a left-button drag in scroll viewer coordinates; null whenever no drag is
        /// in progress.
        /// </summary>
        private PointD? _lastDragPoint;
        /// <summary>
        /// Zoom anchors: ScrollViewer_PreviewMouseWheel stores them and ScrollViewer_ScrollChanged
        /// uses them to keep the point under the mouse (or the viewport centre) fixed after the
        /// scroll extent changes.
        /// </summary>
        private PointD? _lastCenterPositionOnTarget;
        private PointD? _lastMousePositionOnTarget;

        /// <summary>
        /// Settings are kept under the machine-wide common application data folder, so all users of
        /// the machine share the same recent documents, backup options and stored field parameters.
        /// </summary>
        private readonly string _settingsFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "OBNELIN", "Multi Point Editor", "Configurations", "MultiPointEditor.json");
        /// <summary>
        /// A single resolver instance is used by both SaveConfiguration and LoadConfiguration, so
        /// settings are written and read with the same contract.
        /// </summary>
        private readonly FieldParameterJsonContractResolver _fieldParameterJsonContractResolver = new FieldParameterJsonContractResolver();

        private OBNELIN.Marker.MarkerAPI _marker;
        private OBNELIN.Marker.Device.ScanController.BaseScanController _primaryScanController;
        /// <summary>
        /// True when the constructor created the MarkerAPI itself. Window_Closing then disposes it
        /// instead of removing only the MPE_ devices, and uploads are skipped once closing has been
        /// requested.
        /// </summary>
        private readonly bool _disposeMarker;
        /// <summary>
        /// Counter appended to scan head device labels, giving MPE_ScanHead_0, MPE_ScanHead_1 and
        /// so on; it is never reset, so each label stays unique for the lifetime of the window.
        /// </summary>
        private int _scanHeadIndex = 0;
        private double _averageError;
        private double _maxError;
        /// <summary>
        /// Log directory set by SetPaths from the application configuration; Log_Executed opens it
        /// and the controller log file name is built from it.
        /// </summary>
        private string _logPath;
        private readonly MultiPointEditorSettings _settings;
        /// <summary>
        /// True while UpdateMarkingCorrectionFile is sending a file; nested calls made during that
        /// time return without sending.
        /// </summary>
        private bool _suspendSendingCorrectionFile;
        /// <summary>
        /// Scan heads last sent to the controller; the ResetTranformation delegate reassigns this
        /// same list.
        /// </summary>
        private List<BaseScanHead> _scanHeads;
        private bool _reduceGraph;
        /// <summary>
        /// Set during the save prompt in Window_Closing and kept only if the close goes ahead.
        /// </summary>
        private bool _closingRequested;
        /// <summary>
        /// Number of heads to configure: a value of 1 sends two scan heads with the same file, any
        /// other value sends one.
        /// </summary>
        private int _headIndex;

        /// <summary>
        /// Setting this property is the refresh path for every correction view: it re-reads all
        /// axes into arrays and pushes the table into the grid, both correction graphs and the
        /// pattern control. ShowCorrection and UpdateMainView assign the current table to itself
        /// purely to trigger this refresh.
        /// </summary>
        private FieldCorrection FieldCorrection
        {
            get => _fieldCorrection;
            set
            {
                _fieldCorrection = value;
                // One two-dimensional array per axis; the axis count grows when the table has a
                // sensor, auxiliary or magnification axis.
                var data = new double[_fieldCorrection.Axes][,];
                for (var i = 0; i < _fieldCorrection.Axes; i++)
                    data[i] = _fieldCorrection.ToArray(i);
                correctionGrid.HasSensor = _fieldCorrection.HasSensorAxis;
                correctionGrid.HasMisc = _fieldCorrection.HasAuxiliaryAxis;
                correctionGrid.HasZoom = _fieldCorrection.HasMagnificationAxis;
                // Overwrite UseSubField to false (this is internal varibele).
                // When UseSubField is true, the FC base is reduced by offset 
                // and fields size diminished by offset and subfield
                var subFieldParam = (FieldParameter)FieldParameter.Clone();
                subFieldParam.UseSubField = false;
                // The grid gets the clone, so the shared FieldParameter keeps its own UseSubField
                // value; the last argument tells the grid that it is showing power-correction
                // data.
                correctionGrid.SetData(subFieldParam, data,
                    _fieldCorrection.CorrectionType == CorrectionType.Pc3);
                cvFieldcorrection.FieldCorrection = value;
                cvPowercorrection.FieldCorrection = value;
                usrCorrectionPattern.FieldCorr = value;
                // Falls back to 11000 when the table has no optical parameters.
                usrCorrectionPattern.LensTravel = value.OpticalParam?.MaxLensTravel ?? 11000;
            }
        }

        /// <summary>
        /// Every assignment refreshes the window title, which shows the file name.
        /// </summary>
        private string Filename
        {
            get => _filename;
            set
            {
                _filename = value;
                UpdateTitle();
            }
        }

        /// <summary>
        /// Mirrors the flag into the pattern control and the title's trailing star. Clearing it
        /// sends the file to the card, so callers set Filename before they set IsDirty to false.
        /// </summary>
        private bool IsDirty
        {
            get => _isDirty;
            set
            {
                _isDirty = value;
                usrCorrectionPattern.CorrFileDirty = value;
                UpdateTitle();
                if (!_isDirty)
                    UpdateMarkingCorrectionFile();
            }
        }

        /// <summary>
        /// These derived flags do not raise PropertyChanged themselves; UpdateMainView raises their
        /// names after each change of table.
        /// </summary>
        public bool IsFc3 => FieldCorrection.CorrectionType == CorrectionType.Fc3;
        public bool IsExtended => FieldCorrection.HasSensorAxis;
        public bool IsAuxiliary => FieldCorrection.HasAuxiliaryAxis;
        public bool IsInternalMode { get; private set; }
        public bool IsZoom => FieldCorrection.HasMagnificationAxis;
        public bool IsZoomOrExtended => IsExtended || IsZoom;
        private bool _isFieldCorrection;

        /// <summary>
        /// True for every correction type except Pc3. The setter recomputes the display scale only
        /// when the value actually changes, because power tables always use a scale of 1. It raises
        /// no PropertyChanged itself; UpdateMainView does that.
        /// </summary>
        public bool IsFieldCorrection
        {
            get => _isFieldCorrection;
            private set
            {
                var sizeChanged = value != _isFieldCorrection;
                _isFieldCorrection = value;
                if (sizeChanged)
                    UpdateCorrectionScale();
            }
        }

        private bool _isErrorTable;

        /// <summary>
        /// True only while the measurement table is in FieldCorrection mode (see
        /// CreateMeasureTable).
        /// </summary>
        public bool IsErrorTable
        {
            get => _isErrorTable;
            private set
            {
                _isErrorTable = value;
                OnPropertyChanged();
            }
        }

        public bool IsConnected { get; set; }

        /// <summary>
        /// Stored inside the settings object, so SaveConfiguration persists it; AddRecentDocument
        /// keeps it at ten entries or fewer.
        /// </summary>
        public ObservableCollection<string> RecentDocuments => _settings.RecentDocuments;

        public bool LaserActive { get; set; } = false;

        public FieldParameter FieldParameter { get; set; } = new FieldParameter();

        public double AverageError
        {
            get => _averageError;
            set
            {
                _averageError = value;
                OnPropertyChanged();
            }
        }

        public double MaxError
        {
            get => _maxError;
            set
            {
                _maxError = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Forwards to the measurement table. OnMeasurmentModeChanged is wired to the table's
        /// TypeChanged event in the constructor, and CreateNewTable also calls it directly.
        /// </summary>
        public MeasurementTable.MeasurementType MeasurementType
        {
            get => _measurementTable.Type;
            set => _measurementTable.Type = value;
        }

        /// <summary>
        /// Invoked by SaveAsCorrections with the new path, only for field corrections.
        /// </summary>
        public Action<string> PathChanged { get; set; }
        /// <summary>
        /// Set true after any successful save and never reset in this window.
        /// </summary>
        public bool FileSaved { get; set; }

        /// <summary>
        /// Pushes the same reduced-drawing flag to all four graph canvases at once.
        /// </summary>
        public bool ReduceGraph
        {
            get => _reduceGraph;
            set
            {
                _reduceGraph = value;
                cvErrorCloud.Reduced = cvErrorVector.Reduced = cvPowercorrection.Reduced = cvFieldcorrection.Reduced = value;
            }
        }

        /// <summary>
        /// The file is sent again only when the value really changes. SetMarkerLib writes the
        /// backing field directly, so no upload happens there.
        /// </summary>
        public int HeadIndex
        {
            get => _headIndex;
            set
            {
                var effectiveChange = _headIndex != value;
                _headIndex = value;
                OnPropertyChanged();
                if (effectiveChange)
                    UpdateMarkingCorrectionFile();
            }
        }

        public bool IsStandAlone { get; set; }

        public slf4net.ILogger Logger => _marker.Logger;

        /// <summary>
        /// With no MarkerAPI given, the window runs standalone and creates and later disposes its
        /// own; otherwise the host owns the marker and is expected to call SetMarkerLib.
        /// </summary>
        public MainWindow(OBNELIN.Marker.MarkerAPI markerApi = null)
        {
            if (markerApi == null)
            {
                _disposeMarker = true;
                _marker = new OBNELIN.Marker.MarkerAPI();
                // Makes WPF bindings format numbers with the current culture instead of the
                // framework default; this global override is applied only on the standalone path.
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
                IsStandAlone = true;
            }
            else
                _marker = markerApi;
            // Set before InitializeComponent so that the XAML bindings resolve against this window
            // from the start.
            DataContext = this;
            // Loaded before InitializeComponent because RecentDocuments reads _settings, and a
            // binding to it would fail while the settings object is still null.
            _settings = LoadConfiguration();
            // Subscribed before the first CreateMeasureTable call so that mode changes already
            // update the grid's axes and labels.
            _measurementTable.TypeChanged += OnMeasurmentModeChanged;
            InitializeComponent();

            _openCorrectionDlg.Title = "Open Field Corrections";
            _openCorrectionDlg.Filter =
                    "All Files|*.*|Standard FieldCorrection Files|*.gcd|SP-ICE-3 Correction Files|*.fc3|UHSS Corrections Files (16-bit)|*.gcd|UHSS Corrections Files (20-bit)|*.fc3|PowerCorrection Files|*.pc3"
                ;
            _saveCorrectionDlg.Title = "Save Field Corrections";
            _saveCorrectionDlg.Filter = _openCorrectionDlg.Filter;
            _importMeasurementDlg.Title = "Import Measurement List";
            _importMeasurementDlg.Filter = "Measurement List Files|*.txt|All Files|*.*";
            _saveMeasurementDlg.Title = "Save Measurement Table";
            _saveMeasurementDlg.Filter = "Measurement Table Files|*.mtf;*.txt|All Files|*.*";

            // Copies the title set in XAML before UpdateTitle replaces it.
            _productName = Title;
            // FieldParameter is still new here, so its sizes differ from the initial table's; this
            // looks up stored subfield settings for that size and resets the measurement table.
            LoadFieldParameter();

            _fieldCorrection.OpticalParam.ZLayers = OBNELIN.SPICE3.LAYERS.DEFAULT;

            _measurementTable.FieldParameter = FieldParameter;
            // Starts with a 3 by 3, single-layer FieldCorrection table. CreateMeasureTable
            // switches to tab 1, and the tab is set back to 0 below.
            CreateMeasureTable(MeasurementTable.MeasurementType.FieldCorrection, 3, 3, 1);
            measureGrid.VisibilityAxes = new[] { true, true, false };
            // Edits in the measurement grid flow into the table and the error statistics through
            // OnMeasureGridValueChanged.
            measureGrid.ValueChanged = OnMeasureGridValueChanged;
            // The correction and graph sliders both go through ShowCorrection, and the measurement
            // sliders through ShowMeasurement; each passes only the value it changed and keeps the
            // other one.
            slCorrectionLayer.ValueChanged += (s, e) => ShowCorrection(layer: (int) e.NewValue);
            slGraphLayer.ValueChanged += (s, e) => ShowCorrection(layer: (int) e.NewValue);
            slCorrectionMagnification.ValueChanged += (s, e) => ShowCorrection(magnification: (int) e.NewValue);
            slGraphMagnification.ValueChanged += (s, e) => ShowCorrection(magnification: (int) e.NewValue);
            slMesureLayer.ValueChanged += (s, e) => ShowMeasurement(layer: (int) e.NewValue);
            slMesureMagnification.ValueChanged += (s, e) => ShowMeasurement(magnification: (int) e.NewValue);

            tabDataView.SelectedIndex = 0;
            cvErrorVector.Measurements = _measurementTable;
            cvErrorCloud.Measurements = _measurementTable;
            // The legend follows the z range the correction graph reports.
            cvFieldcorrection.ZRangeChanged += cvLegendFieldcorrection.UpdateZRange;
            UpdateTitle();
            UpdateMainView();
            UpdateStatusBar();
            UpdateCorrectionScale();
            // Only a standalone window sets up devices here; a hosted window gets its controller
            // through SetMarkerLib.
            if (markerApi == null)
                InitMarkerLib();

            var cmdLine = Environment.GetCommandLineArgs();
            // The command-line switch "-ri" starts the window in internal mode, which adds further
            // import formats to the file dialogs.
            if (cmdLine.Contains("-ri"))
                ToggleInternalMode_Executed(null, null); // easter egg for calibration tool
       }

        /// <summary>
        /// Order matters: SetPaths fills _logPath, which the controller setup uses for its log
        /// file, and DoInitMarkerLib needs the controller that CreateSPICE3 creates.
        /// </summary>
        private void InitMarkerLib()
        {
            SetPaths();
            CreateSPICE3();
            DoInitMarkerLib();
        }

        /// <summary>
        /// With a host-supplied controller, no controller is created: the connect panel is hidden,
        /// and Controller_Connected is called directly to mark the window connected and send the
        /// current file. _headIndex is written without the HeadIndex setter, so that call alone
        /// sends the file.
        /// </summary>
        public void SetMarkerLib(OBNELIN.Marker.MarkerAPI marker, BaseScanController scanController, int headIndex)
        {
            _marker = marker;
            _headIndex = headIndex;
            SetPaths();
            if (scanController == null)
                CreateSPICE3();
            else
            {
                _primaryScanController = scanController;
                doConnection.Visibility = Visibility.Collapsed;
                Controller_Connected(null, null);
            }
            DoInitMarkerLib();
        }

        private void SetPaths()
        {
            // The log directory is the configured logger folder below the application data
            // directory.
            var appCfgDir = _marker.ConfigurationManager.LoadApplicationConfiguration(OBNELIN.Marker.Configuration.ConfigurationLevel.ApplicationData);
            _logPath = Path.Combine(appCfgDir.ApplicationDataDirectory, appCfgDir.LoggerConfiguration.DirectoryName);
        }

        private void CreateSPICE3()
        {
            // Uses the first registered scan controller plugin type and throws
            // DllNotFoundException when none is registered. The laser controller must be a plugin
            // named CO2LaserDevice, or First throws InvalidOperationException. Both devices get
            // MPE_ labels, which Window_Closing uses to remove them again.
            var plugins = _marker.PluginManager.GetPluginMap();
            var scanControllerType = plugins[typeof(BaseScanController)].Keys.FirstOrDefault();
            if (scanControllerType == null)
                throw new System.DllNotFoundException("No scan controller plugin found, make sure at least OBNELIN.MarkerPlugin.dll is available");
            _primaryScanController = (BaseScanController) _marker.DeviceManager.AddDevice("MPE_SPICE3", scanControllerType);
            _primaryScanController.LogPath = _logPath + "SPICE3Mpe.log";
            _primaryScanController.EnableLogging = true;

            //Setup Laser
            _primaryScanController.UseLaserDeviceProfile = false;

            var laserControllerType =
                plugins[typeof(BaseLaserController)].Keys.First(x => x.Name == "CO2LaserDevice");
            _primaryScanController.LaserController =
                (BaseLaserController)_marker.DeviceManager.AddDevice("MPE_Laser", laserControllerType);
            _primaryScanController.LaserController.LaserProfile.LmWidthMode = OBNELIN.Marker.Profile.Model.LmWidthDefinition.LmWidth2;

            // The connection control shares the settings object, and Controller_Connected saves
            // the settings after each connect.
            usrConnection.Settings = _settings;
            usrConnection.Controller = _primaryScanController;
            _primaryScanController.Connected += Controller_Connected;
            _primaryScanController.Disconnected += Controller_Disconnected;
        }

        /// <summary>
        /// Hands the marker, controller and FieldParameter to the pattern control and subscribes to
        /// its NewTable and LaserActivated events; it must run after a controller exists.
        /// </summary>
        private void DoInitMarkerLib()
        {
            usrCorrectionPattern.Marker = _marker;
            usrCorrectionPattern.Controller = _primaryScanController;
            usrCorrectionPattern.NewTable += UsrCorrectionPattern_NewTable;
            usrCorrectionPattern.LaserActivated += UsrCorrectionPattern_LaserActivated;
            usrCorrectionPattern.FieldParameter = FieldParameter;

            // The delegate reads _scanHeads only when invoked, so it reassigns whatever heads were
            // last sent.
            usrCorrectionPattern.ResetTranformation = () => _primaryScanController.AssignScanHeads(_scanHeads);
        }

        /// <summary>
        /// Builds, for example, "&lt;product&gt; Pro - field.gcd* - &lt;serial&gt;": the Pro suffix
        /// depends on the license, the star appears while there are unsaved changes, and the serial
        /// number is added only once a controller reports one.
        /// </summary>
        private void UpdateTitle()
        {
            var excludeProFlag = _marker.LicenseManager.IsFeatureEnabled(LicenseFeature.MpeProfessional) ? " Pro" : "";

            Title = _productName + excludeProFlag + " - " + (string.IsNullOrEmpty(_filename) ? "<no file>" : Path.GetFileName(_filename)) +
                    (IsDirty ? "*" : "");
            if (_primaryScanController != null && !string.IsNullOrWhiteSpace(_primaryScanController.SerialNumber))
                Title += " - " + _primaryScanController.SerialNumber;
        }

        /// <summary>
        /// Brings every view in line with the current correction and measurement table: it chooses
        /// between field and power mode, sets graph visibility, refreshes the grids and sliders,
        /// raises the derived flags and redraws the scale bar.
        /// </summary>
        private void UpdateMainView()
        {
            // Reacts only when the type family changes, so the tab switch and the property
            // notification are not repeated on each refresh.
            if (IsFieldCorrection != (FieldCorrection.CorrectionType != CorrectionType.Pc3))
            {
                IsFieldCorrection = FieldCorrection.CorrectionType != CorrectionType.Pc3;
                OnPropertyChanged("IsFieldCorrection");
                // The marking tab is not offered for power corrections, so the view moves to the
                // correction tab.
                if (!IsFieldCorrection && tiMarking.IsSelected)
                    tiCorrection.IsSelected = true;
            }

            cvFieldcorrection.Visibility = IsFieldCorrection && rbGraphCorrection.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            cvPowercorrection.Visibility = !IsFieldCorrection ? Visibility.Visible : Visibility.Collapsed;
            cvErrorVector.Visibility = IsFieldCorrection && rbGraphErrorVector.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            cvErrorCloud.Visibility = IsFieldCorrection && rbGraphErrorCloud.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            // The reduce option is enabled only for grids wider than 65 columns: a 129-column
            // correction enables it while the correction graph is selected; otherwise the
            // measurement table's column count decides.
            cbReduced.IsEnabled = rbGraphCorrection.IsChecked == true && _fieldCorrection.Columns > 65 || rbGraphCorrection.IsChecked == false && _measurementTable.Columns > 65;

            // Self-assignment runs the FieldCorrection setter, which reloads all correction views.
            FieldCorrection = _fieldCorrection;

            // Cell positions are shown only for a custom subfield, and the measurement grid is
            // told when it holds power values.
            measureGrid.ShowFieldPosition = FieldParameter.UseSubField && FieldParameter.IsCustomField;
            measureGrid.SetData(FieldParameter, _measurementTable.GetValues(), !IsFieldCorrection);
            measureGrid.SetMaskedCells(_measurementTable.MaskedCells);

            // Both layer sliders are rebuilt from the table's layer count and z geometry; the
            // magnification sliders below are rebuilt the same way from the magnification count.
            slCorrectionLayer.SelectorConf = slGraphLayer.SelectorConf = new LayerSelector.SelectorConfig()
            {
                Type = LayerSelector.SelectorType.Layer,
                Layers = _fieldCorrection.Layers,
                FieldSizeZ = _fieldCorrection.OpticalParam.FieldSize.Z,
                FieldOffsetZ = _fieldCorrection.OpticalParam.FieldOffset.Z,
                LayersSelected = null
            };

            slCorrectionMagnification.SelectorConf = slGraphMagnification.SelectorConf = new LayerSelector.SelectorConfig()
            {
                Type = LayerSelector.SelectorType.Magnification,
                Layers = _fieldCorrection.Magnifications,
                MaxZoom = _fieldCorrection.OpticalParam.MaxMagnification,
                LayersSelected = null
            };

            // Keeps the layer slider on the layer the table currently shows.
            slCorrectionLayer.Value = _fieldCorrection.ActiveLayer;

            // The measurements tab can become disabled through its binding; if it was selected,
            // the view moves to the correction tab.
            if (!tiMeasurements.IsEnabled && tiMeasurements.IsSelected)
                tiCorrection.IsSelected = true;

            OnPropertyChanged("IsFc3");
            OnPropertyChanged("IsExtended");
            OnPropertyChanged("IsAuxiliary");
            OnPropertyChanged("IsZoom");
            OnPropertyChanged("IsZoomOrExtended");

            // The error graphs are redrawn explicitly because the measurement table object itself
            // did not change.
            cvErrorVector.InvalidateVisual();
            cvErrorCloud.InvalidateVisual();

            SetScale();
        }

        private void UpdateStatusBar()
        {
            // Clearing the DataContext first forces the status bar bindings to re-read
            // FieldParameter even though it is the same object.
            statusBar.DataContext = null;
            statusBar.DataContext = FieldParameter;

            lblCorrectionType.Content = _fieldCorrection.CorrectionType;

            pnlSubFieldSize.Visibility = FieldParameter.UseSubField ? Visibility.Visible : Visibility.Collapsed;
            pnlMaxAngle.Visibility = FieldParameter.IsCustomMaxAngle ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Internal mode appends four further formats as filter indices 7 to 10, matching
        /// ToCorrectionType and ToFilterIndex. The save dialog shares the filter so that both
        /// dialogs use the same indices.
        /// </summary>
        private void UpdateInternalMode()
        {
            if (IsInternalMode)
                _openCorrectionDlg.Filter =
                    "All Files|*.*|Standard FieldCorrection Files|*.gcd|SP-ICE-3 Correction Files|*.fc3|UHSS Corrections Files (16-bit)|*.gcd|UHSS Corrections Files (20-bit)|*.fc3|PowerCorrection Files|*.pc3|Scanlab RTC-4 Correction Files|*.ctb|Scanlab RTC-5 Correction Files|*.ct5|CTI Correction Files|*.xml|SCAPS Correction Files|*.ucf";
            else
                _openCorrectionDlg.Filter =
                    "All Files|*.*|Standard FieldCorrection Files|*.gcd|SP-ICE-3 Correction Files|*.fc3|UHSS Corrections Files (16-bit)|*.gcd|UHSS Corrections Files (20-bit)|*.fc3|PowerCorrection Files|*.pc3";
            _saveCorrectionDlg.Filter = _openCorrectionDlg.Filter;
            OnPropertyChanged("IsInternalMode");
        }

        /// <summary>
        /// Sends the current file to the connected controller as the correction of one or two new
        /// scan heads. It is async void, so callers continue while the send runs; the wait cursor
        /// and status text mark the send and are restored in the finally block even if it throws.
        /// </summary>
        private async void UpdateMarkingCorrectionFile()
        {
            // Once a standalone window is closing, nothing is sent, because the marker is about to
            // be disposed.
            if (_closingRequested && _disposeMarker)
                return;
            // Sends only when connected, when the file exists on disk (unsaved generated tables
            // have no file) and when no send is already running.
            if (_primaryScanController.IsConnected && File.Exists(_filename) && !_suspendSendingCorrectionFile)
            {
                // Power correction files are not sent to the card.
                if (Path.GetExtension(_filename) == ".pc3")
                    return;
                lblStatus.Content = "Sending correction file to card";
                Mouse.OverrideCursor = Cursors.Wait;
                // Set before ApplyCardTransformation, which can save the file and so clear
                // IsDirty; that would call this method again, and the flag makes that nested call
                // return at once.
                _suspendSendingCorrectionFile = true;
               
                try
                {
                    ApplyCardTransformation();
                    // New heads are created on each send; with HeadIndex 1 a second head is
                    // inserted in front, and both receive the same file.
                    _scanHeads = new List<BaseScanHead> { CreateScanHead() };
                    if (_headIndex == 1)
                        _scanHeads.Insert(0, CreateScanHead());

                    // The assignment runs on a worker task and is awaited, so the window stays
                    // responsive while the controller takes the heads.
                    await Task.Factory.StartNew(() =>
                    {
                        foreach (var scanHead in _scanHeads)
                        {
                            scanHead.CorrectionFile = Filename;
                        }
                        
                        _primaryScanController.AssignScanHeads(_scanHeads);
                        usrCorrectionPattern.CorrectionFile = Filename;
                    });
                    
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                    lblStatus.Content = "";
                    _suspendSendingCorrectionFile = false;
                }
            }
        }

        /// <summary>
        /// Creates a scan head device from the first registered scan head plugin type, throwing
        /// DllNotFoundException when none is registered; its label comes from the running counter.
        /// </summary>
        private BaseScanHead CreateScanHead()
        {
            var plugins = _marker.PluginManager.GetPluginMap();
            var scanHeadType = plugins[typeof(BaseScanHead)].Keys.FirstOrDefault() ??
                               throw new System.DllNotFoundException("No scan head plugin found, make sure at least OBNELIN.MarkerPlugin.dll is available");
            var scanHead = (BaseScanHead)_marker.DeviceManager.AddDevice($"MPE_ScanHead_{_scanHeadIndex++}", scanHeadType);
            // Scale and offset properties of the head are ignored so that only the correction file
            // shapes the field.
            scanHead.IgnoredProperties = ScannerProperties.XScale | ScannerProperties.YScale | ScannerProperties.OffSet;
            // Six flags, one per axis slot; none of the axes is disabled during preview.
            scanHead.DisableAxesOnPreview = new[] {false, false, false, false, false, false};

            return scanHead;
        }

        /// <summary>
        /// Sets which axes the measurement grid shows, its data scale and its column labels for the
        /// current table mode; an unknown mode throws InvalidEnumArgumentException.
        /// </summary>
        private void OnMeasurmentModeChanged()
        {
            switch (MeasurementType)
            {
                case MeasurementTable.MeasurementType.FieldCorrection:
                    measureGrid.VisibilityAxes = new[] {true, true, false};
                    measureGrid.DataScale = 0.001;
                    measureGrid.AxesLabel[0] = "X";
                    measureGrid.AxesLabel[1] = "Y";
                    break;

                case MeasurementTable.MeasurementType.ZCorrection:
                    // Uses the flags chosen in NewTableDialog, so a Z-only table shows just the
                    // third column.
                    measureGrid.VisibilityAxes = _measurementVisibility;
                    measureGrid.DataScale = 0.001;
                    measureGrid.AxesLabel[0] = "X";
                    measureGrid.AxesLabel[1] = "Y";
                    break;

                case MeasurementTable.MeasurementType.MeasureFocus:
                    measureGrid.VisibilityAxes = new[] {false, false, true};
                    // Grid values are divided by the focus step, for example a _deltaZ of 2 gives
                    // a scale of 0.5.
                    measureGrid.DataScale = 1.0 / _deltaZ;
                    measureGrid.AxesLabel[0] = "X";
                    measureGrid.AxesLabel[1] = "Y";
                    break;

                case MeasurementTable.MeasurementType.PowerCorrection:
                    measureGrid.VisibilityAxes = new[] {true, true, false};
                    measureGrid.DataScale = 1.0;
                    measureGrid.AxesLabel[0] = "Channel0";
                    measureGrid.AxesLabel[1] = "Channel1";
                    break;

                default:
                    throw new InvalidEnumArgumentException($"Unknown type: {MeasurementType}");
            }
        }

        /// <summary>
        /// Reads the field transformation and bias that the controller currently applies for head 0
        /// and, if any is noticeable, offers to bake it into the correction table, save the table
        /// and reset the process transformation. It runs at the start of each send.
        /// </summary>
        private void ApplyCardTransformation()
        {
            var transformation = _primaryScanController.GetActiveFieldTransformation(0);
            var bias = _primaryScanController.GetActiveBias(0);
            // The bias entry for the sensor axis sits at index 4 when a magnification axis
            // occupies index 3, otherwise at index 3.
            var magnificationIndex = FieldCorrection.HasMagnificationAxis ? 4 : 3;
            // Each bias entry is multiplied by the 20-bit full scale 2^20 − 1 = 1048575 to get bit
            // units, so 0.001 becomes about 1049; entries that are missing count as 0.
            var focusOffset = bias.Count > 2 ? bias[2] * ((1 << 20) - 1) : 0;
            var magnificationYOffset = bias.Count > 3 ? bias[3] * ((1 << 20) - 1) : 0;
            var fastzOffset = bias.Count > magnificationIndex ? bias[magnificationIndex] * ((1 << 20) - 1) : 0;
            transformation.GetScaleAbsRotation(out var scale, out var rotation);
            // Folds the rotation into ±45° by quarter turns, for example 100° becomes 10°, so that
            // a swap of axes is not reported as a rotation.
            while (rotation > Math.PI / 4)
                rotation -= Math.PI / 2;
            while (rotation < -Math.PI / 4)
                rotation += Math.PI / 2;

            // Below 0.1° of rotation, 0.1% of scale, 0.1 of translation and with all bias offsets
            // at zero, the card is treated as untransformed and nothing is asked.
            if (Math.Abs(rotation) < 0.1.ToRadians() && Math.Abs(scale.x - 1.0) < 0.001 && Math.Abs(scale.y - 1.0) < 0.001 &&
                Math.Abs(transformation.Column3.x) < 0.1 && Math.Abs(transformation.Column3.y) < 0.1 && focusOffset == 0 &&
                magnificationYOffset == 0 && fastzOffset == 0)
                return;
            // The magnification and sensor offsets appear in the message only when the table has
            // those axes; the tabs keep the columns aligned.
            var fastzMessage = FieldCorrection.HasSensorAxis ? fastzOffset.ToString("N0") : "";
            var magnificationMessage = FieldCorrection.HasMagnificationAxis ? $"{magnificationYOffset:N0}\t" : "\t";
            var msg = $"The following correction has been detected from the card:\nRotation [°]:\t{rotation * 180 / Math.PI:0.##}\n" +
                      $"Scale x,y [%]:\t{scale.x:0.###}\t{scale.y:0.###}" +
                      $"\nOffset x,y [µm] :\t{transformation.Column3.x:0.#}\t{transformation.Column3.y:0.#}" +
                      $"\nFocus offset [bit]:\t{focusOffset:N0}\t{magnificationMessage}{fastzMessage}" +
                      "\n\nShall they be applied to the correction file before resetting?";
            var res = MessageBox.Show(msg, "Apply current SP-ICE-3 field transformation to correction file", MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (res == MessageBoxResult.No)
                return;

            FieldCorrection.ApplyTransformation(rotation, scale, transformation.Column3.xy);
            // The bit offsets are added to every cell of every magnification and layer: focus to
            // axis 2, magnification to axis 3, and the sensor offset to the sensor axis.
            for (var magnification = 0; magnification < FieldCorrection.Magnifications; magnification++)
            {
                for (var layer = 0; layer < FieldCorrection.Layers; layer++)
                {
                    for (var row = 0; row < FieldCorrection.Rows; row++)
                    {
                        for (var column = 0; column < FieldCorrection.Columns; column++)
                        {
                            FieldCorrection[2, magnification, layer, row, column] += focusOffset;
                            if (FieldCorrection.HasMagnificationAxis)
                                FieldCorrection[3, magnification, layer, row, column] += magnificationYOffset;
                            if (FieldCorrection.HasSensorAxis)
                                FieldCorrection[FieldCorrection.AxisSensor, magnification, layer, row, column] += fastzOffset;
                        }
                    }
                }
            }

            // The controller gets a newly created scan head after the table has changed.
            _primaryScanController.AssignScanHead(CreateScanHead());
            MessageBox.Show("Transformation successfully applied.\nPlease save the updated correction file.", "Save transformed correction",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
            // The changed table must be saved before the card uses it; if Save As is cancelled, a
            // warning explains that marking will still use the untransformed file.
            var saveSucceed = SaveAsCorrections();
            if (!saveSucceed)
                MessageBox.Show("Be sure to save the correction file before marking.\nOtherwise the card will mark the pattern with the untransformed correction file.", "Correction file mismatch",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            // A process transformation other than identity is reset, and the user is told.
            if (_primaryScanController.GetProcessTransformation() != dmat4.Identity)
            {
                _primaryScanController.SetProcessTransformation(dmat4.Identity);
                MessageBox.Show("Process transformation reseted.", "Process transformation.",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ToggleInternalMode_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            IsInternalMode = !IsInternalMode;
            UpdateInternalMode();
        }

        /// <summary>
        /// Writes the table to the given path, truncating out-of-field values after confirmation
        /// and keeping a numbered backup of the previous file when backups are enabled. It returns
        /// false when the user cancels.
        /// </summary>
        private bool DoSaveCorrections(string filename)
        {
            // A name without a backslash, such as a generated "GeneratedFieldCorrection0100", has
            // no folder yet, so the user is sent to Save As instead.
            if (filename.IndexOf('\\') < 0)
                return SaveAsCorrections();

            // The field-limit check is skipped for power tables and for both 16-bit and 20-bit
            // types; for other types the user can cancel or let ClipCorrections cut values to the
            // field.
            if (_fieldCorrection.CorrectionType != CorrectionType.Pc3 && _fieldCorrection.CorrectionType != CorrectionType.Uhss16 && _fieldCorrection.CorrectionType != CorrectionType.Uhss20 && _fieldCorrection.ExceedsLimit())
            {
                var result = MessageBox.Show("The field correction exceeds the borders of the field.\nBy saving, the correction values will be truncated to fit the size of the field.", "Truncate correction values", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Cancel)
                    return false;
                _fieldCorrection.ClipCorrections();
                UpdateMainView();
            }

            // The file still on disk is copied to the backup folder before it is overwritten, and
            // the folder is created and opened to all users first.
            if (_settings.CreateBackup && File.Exists(Filename))
            {
                CreateDirectoryWithAccess(_settings.BackupPath);
                var backupPath = _settings.BackupPath + "\\" + Path.GetFileName(filename);
                // Finds a free backup name: "a.gcd" becomes "a_1.gcd", then "a_2.gcd"; a name like
                // "a_b" whose last part is not a number becomes "a_b_1".
                while (File.Exists(backupPath))
                {
                    string fileName = Path.GetFileNameWithoutExtension(backupPath);
                    if (fileName.Contains("_") && int.TryParse(fileName.Split('_').Last(), out _))
                    {
                        var parts = fileName.Split('_');
                        int.TryParse(parts.Last(), out int number);
                        number++;
                        parts[parts.Length - 1] = number.ToString();
                        fileName = string.Join("_", parts);
                    }
                    else
                        fileName += "_1";

                    backupPath = _settings.BackupPath + "\\" + fileName + Path.GetExtension(filename);
                }

                File.Copy(Filename, backupPath);
            }

            // Filename is set before IsDirty is cleared, so the upload triggered by clearing
            // IsDirty sends the new path.
            _fieldCorrection.Save(filename);
            FileSaved = true;
            Filename = filename;
            IsDirty = false;
            return true;
        }

        /// <summary>
        /// Maps a 1-based dialog filter index to a type. Index 1 (all files) decides by extension,
        /// and index 2 plus anything unknown gives Xml2D. The internal formats keep their own type
        /// only in internal mode, otherwise they also become Xml2D.
        /// </summary>
        private CorrectionType ToCorrectionType(int filterIndex, string fileName)
        {
            switch (filterIndex)
            {
                case 1: // all files
                    return Path.GetExtension(fileName).ToLower() switch
                    {
                        ".fc3" => CorrectionType.Fc3,
                        ".pc3" => CorrectionType.Pc3,
                        // internal modes
                        ".ctb" => IsInternalMode ? CorrectionType.Ctb : CorrectionType.Xml2D,
                        ".ct5" => IsInternalMode ? CorrectionType.Ct5 : CorrectionType.Xml2D,
                        ".xml" => IsInternalMode ? CorrectionType.Xml : CorrectionType.Xml2D,
                        ".ucf" => IsInternalMode ? CorrectionType.Ucf : CorrectionType.Xml2D,
                        _ => CorrectionType.Xml2D
                    };
                case 3:
                    return CorrectionType.Fc3;
                case 4:
                    return CorrectionType.Uhss16;
                case 5:
                    return CorrectionType.Uhss20;
                case 6:
                    return CorrectionType.Pc3;
                // internal modes: only stay in current mode
                case 7:
                    return IsInternalMode ? CorrectionType.Ctb : CorrectionType.Xml2D;
                case 8:
                    return IsInternalMode ? CorrectionType.Ct5 : CorrectionType.Xml2D;
                case 9:
                    return IsInternalMode ? CorrectionType.Xml : CorrectionType.Xml2D;
                case 10:
                    return IsInternalMode ? CorrectionType.Ucf : CorrectionType.Xml2D;
                default:
                    return CorrectionType.Xml2D;
            }
        }

        /// <summary>
        /// Inverse of ToCorrectionType, used to preselect the save filter: for example Uhss16 maps
        /// to 4, and 4 maps back to Uhss16. Internal types map to 2 unless internal mode is on.
        /// </summary>
        private int ToFilterIndex(CorrectionType type)
        {
            switch (type)
            {
                case CorrectionType.Xml2D:
                    return 2;
                case CorrectionType.Fc3:
                    return 3;
                case CorrectionType.Uhss16:
                    return 4;
                case CorrectionType.Uhss20:
                    return 5;
                case CorrectionType.Pc3:
                    return 6;
                // internal modes
                case CorrectionType.Ctb:
                    return IsInternalMode ? 7 : 2;
                case CorrectionType.Ct5:
                    return IsInternalMode ? 8 : 2;
                case CorrectionType.Xml:
                    return IsInternalMode ? 9 : 2;
                case CorrectionType.Ucf:
                    return IsInternalMode ? 10 : 2;
                default:
                    return 2;
            }
        }

        /// <summary>
        /// Asks for a path, converts the table to the type of the chosen filter, copies the Xml2D
        /// info file alongside, saves and records the path as a recent document. It returns false
        /// if the dialog or the save is cancelled.
        /// </summary>
        private bool SaveAsCorrections()
        {
            _saveCorrectionDlg.FilterIndex = ToFilterIndex(_fieldCorrection.CorrectionType);
            _saveCorrectionDlg.FileName = Path.GetFileName(Filename);
            if (_saveCorrectionDlg.ShowDialog() != true)
                return false;

            // Choosing a different filter changes the table type before saving, for example filter
            // 3 turns the table into Fc3.
            var type = ToCorrectionType(_saveCorrectionDlg.FilterIndex, _saveCorrectionDlg.FileName);

            if (type != FieldCorrection.CorrectionType)
            {
                FieldCorrection.CorrectionType = type;
                UpdateMainView();
                UpdateStatusBar();
            }

            var oldFilePath = Filename;
            // Xml2D tables carry a .txt info file with the same base name; it is copied to the new
            // location unless source and target are the same file.
            if (_fieldCorrection.CorrectionType == CorrectionType.Xml2D)
            {
                /* Copy the associated info file */
                var oldTxtFile = Path.GetDirectoryName(oldFilePath) + "\\" + Path.GetFileNameWithoutExtension(oldFilePath) + ".txt";
                if (File.Exists(oldTxtFile))
                {
                    var newTxtFile = Path.GetDirectoryName(_saveCorrectionDlg.FileName) + "\\" + Path.GetFileNameWithoutExtension(_saveCorrectionDlg.FileName) + ".txt";
                    if (oldTxtFile != newTxtFile)
                        File.Copy(oldTxtFile, newTxtFile, true);
                }
            }

            if (!DoSaveCorrections(_saveCorrectionDlg.FileName))
                return false;

            AddRecentDocument(_saveCorrectionDlg.FileName);
            // Hosts are told about the new path only for field corrections, not power corrections.
            if (IsFieldCorrection)
                PathChanged?.Invoke(_saveCorrectionDlg.FileName);
            return true;
        }

        /// <summary>
        /// Without a known file name, saving turns into Save As.
        /// </summary>
        private bool SaveCorrections()
        {
            if (string.IsNullOrEmpty(Filename))
                return SaveAsCorrections();
            return DoSaveCorrections(Filename);
        }

        /// <summary>
        /// Returns true when there is nothing to save, when the user chooses No, or when saving
        /// succeeds; Cancel or a cancelled save returns false, so the caller stops.
        /// </summary>
        private bool WarnAndSaveIfDirty()
        {
            if (!IsDirty)
                return true;

            var dlgResult = MessageBox.Show("You still have unsaved changes. Do you want to save them now?", "WARNING",
                MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (dlgResult == MessageBoxResult.Cancel)
                return false;
            return dlgResult == MessageBoxResult.No || SaveCorrections();
        }

        /// <summary>
        /// Opens a correction through the dialog, recreating the table only when the type differs.
        /// It reloads the field parameters, clears the dirty flag (which sends the file) and
        /// recreates a 3 by 3 measurement table of the matching mode.
        /// </summary>
        private void OpenFC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!WarnAndSaveIfDirty())
                return;

            if (_openCorrectionDlg.ShowDialog() != true)
                return;

            var type = ToCorrectionType(_openCorrectionDlg.FilterIndex, _openCorrectionDlg.FileName);

            if (type != FieldCorrection.CorrectionType)
                FieldCorrection = new FieldCorrection(type);

            // Both sliders go back to the first layer and magnification of the new table.
            slCorrectionLayer.Value = 0;
            slCorrectionMagnification.Value = 0;

            var filename = _openCorrectionDlg.FileName;
            var infoFile = string.Format("{0}{1}{2}.txt", Path.GetDirectoryName(filename), Path.DirectorySeparatorChar,
                Path.GetFileNameWithoutExtension(filename));

            FieldCorrection.Load(filename);
            Filename = filename;
            // Only Xml2D files use the companion .txt info file.
            if (File.Exists(infoFile) && type == CorrectionType.Xml2D)
                FieldCorrection.LoadInfo(infoFile);

            // Runs after Load so that the field sizes are compared against the newly loaded table.
            LoadFieldParameter();
            IsDirty = false;

            UpdateMainView();
            UpdateStatusBar();

            // CreateMeasureTable switches to the measurements tab, so the current tab is restored
            // afterwards.
            var tabIndex = tabDataView.SelectedIndex;
            MeasurementType = IsFieldCorrection ? MeasurementTable.MeasurementType.FieldCorrection : MeasurementTable.MeasurementType.PowerCorrection;
            CreateMeasureTable(IsFieldCorrection ? MeasurementTable.MeasurementType.FieldCorrection : MeasurementTable.MeasurementType.PowerCorrection, 3, 3, 1);
            tabDataView.SelectedIndex = tabIndex;

            AddRecentDocument(filename);
        }

        /// <summary>
        /// Moves the path to the front and caps the list at ten: opening an existing entry moves it
        /// up instead of duplicating it, and an eleventh new path drops the oldest. The settings
        /// are saved each time.
        /// </summary>
        private void AddRecentDocument(string path)
        {
            RecentDocuments.Remove(path);
            RecentDocuments.Insert(0, path);
            if (RecentDocuments.Count > 10)
                RecentDocuments.RemoveAt(10);
            SaveConfiguration();
        }

        private void OpenRecentFC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter == null || !WarnAndSaveIfDirty())
                return;
            OpenFile(e.Parameter.ToString());
        }

        /// <summary>
        /// Opens a file by extension alone, for recent documents, drag and drop and hosts. .txz and
        /// .rmx go through the import dialog; every other extension builds a new table, and unknown
        /// extensions load as Xml2D together with their .txt info file.
        /// </summary>
        public void OpenFile(string fileName)
        {
            bool infoFile = false;
            CorrectionType type;
            switch (Path.GetExtension(fileName).ToLower())
            {
                case ".txz":
                case ".rmx":
                    ImportFile(fileName);
                    return;
                case ".fc3":
                    type = CorrectionType.Fc3;
                    break;
                case ".pc3":
                    type = CorrectionType.Pc3;
                    break;
                case ".ctb":
                    type = IsInternalMode ? CorrectionType.Ctb : CorrectionType.Xml2D;
                    break;
                case ".ct5":
                    type = IsInternalMode ? CorrectionType.Ct5 : CorrectionType.Xml2D;
                    break;
                case ".xml":
                    type = IsInternalMode ? CorrectionType.Xml : CorrectionType.Xml2D;
                    break;
                case ".ucf":
                    type = IsInternalMode ? CorrectionType.Ucf : CorrectionType.Xml2D;
                    break;
                default:
                    type = CorrectionType.Xml2D;
                    infoFile = true;
                    break;
            }

            // A new table is always created here, even when the type is unchanged, so nothing from
            // the previous table remains.
            FieldCorrection = new FieldCorrection(type);

            var infoFileName = string.Format("{0}{1}{2}.txt", Path.GetDirectoryName(fileName), Path.DirectorySeparatorChar,
                Path.GetFileNameWithoutExtension(fileName));

            FieldCorrection.Load(fileName);
            Filename = fileName;
            if (infoFile && File.Exists(infoFileName))
                FieldCorrection.LoadInfo(infoFileName);

            LoadFieldParameter();
            IsDirty = false;

            UpdateMainView();
            UpdateStatusBar();

            AddRecentDocument(fileName);
        }

        private void ImportFC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!WarnAndSaveIfDirty())
                return;

            ImportFile(null);
        }

        /// <summary>
        /// Runs the import dialog, optionally preset to a file, and converts the foreign file into
        /// a native table. It stays dirty because nothing has been written yet.
        /// </summary>
        private void ImportFile(string filePath)
        {
            var dlg = new ImportDialog(filePath) {Title = "Import Field/Power Corrections", Owner = this};
            if (dlg.ShowDialog() != true)
                return;

            var type = dlg.CorType;
            var formatType = Path.GetExtension(dlg.FileName).ToLower();
            // Xml2D imports from .json or .rmx become Fc3 tables.
            if (type == CorrectionType.Xml2D && (formatType == ".json" || formatType == ".rmx"))
                type = CorrectionType.Fc3;

            if (type != FieldCorrection.CorrectionType)
                FieldCorrection.CorrectionType = type;

            // Half of the dialog's MaxAngle is stored for both X and Y, and the lens travel is
            // copied as given.
            FieldCorrection.MaxAngleX = FieldCorrection.MaxAngleY = dlg.MaxAngle / 2D;
            FieldCorrection.MaxLensTravel = dlg.MaxLensTravel;

            var filename = dlg.FileName;
            FieldCorrection.Import(filename);
            // After import, Xml2D always ends up as Fc3.
            if (dlg.CorType == CorrectionType.Xml2D)
                FieldCorrection.CorrectionType = CorrectionType.Fc3;

            // The extension is swapped for the native one, for example "data.json" becomes
            // "data.fc3", so a later save writes a native file instead of overwriting the imported
            // one.
            Filename = filename.Replace(Path.GetExtension(filename), FieldCorrection.CorrectionType == CorrectionType.Pc3 ? ".pc3" :
                FieldCorrection.CorrectionType == CorrectionType.Fc3 ? ".fc3" : ".gcd");
            FieldParameter.SetDefaultsFrom(FieldCorrection);
            IsDirty = true;

            UpdateMainView();
            UpdateStatusBar();
            UpdateMeasurementTable();
        }

        /// <summary>
        /// Copies defaults from the table into FieldParameter. When the field size changed, it
        /// restores the subfield settings stored for that X/Y size (or resets them) and clears the
        /// measured errors.
        /// </summary>
        private void LoadFieldParameter()
        {
            // Compared before SetDefaultsFrom, which would otherwise make the sizes equal.
            var subFieldSizeChanged = FieldParameter.FieldSizeX != FieldCorrection.FieldSizeX ||
                                      FieldParameter.FieldSizeY != FieldCorrection.FieldSizeY || FieldParameter.FieldSizeZ != FieldCorrection.FieldSizeZ;

            FieldParameter.SetDefaultsFrom(FieldCorrection);

            if (subFieldSizeChanged)
            {
                var fieldParameter = _settings.FieldParameters.FirstOrDefault(x =>
                    x.FieldSizeX == FieldCorrection.FieldSizeX && x.FieldSizeY == FieldCorrection.FieldSizeY);
                if (fieldParameter != null)
                    FieldParameter.CopySubfieldFrom(fieldParameter);
                else
                    FieldParameter.ResetSubfield();

                // Reset any measured errors on field size change
                _measurementTable.Reset();
            }
        }

        /// <summary>
        /// Keeps one stored parameter set per X/Y field size: any entry with the same size is
        /// removed before a copy of the current settings is added and saved.
        /// </summary>
        private void StoreFieldParameter()
        {
            _settings.FieldParameters.RemoveWhere(x =>
                x.FieldSizeX == FieldParameter.FieldSizeX && x.FieldSizeY == FieldParameter.FieldSizeY);
            var fieldParameter = new FieldParameter();
            fieldParameter.CopyFrom(FieldParameter);
            _settings.FieldParameters.Add(fieldParameter);
            SaveConfiguration();
        }

        /// <summary>
        /// Generates a field correction from optical parameters in a dialog. Without a file name
        /// from the dialog, a name such as "GeneratedFieldCorrection0100" is used for a 100000
        /// field size, and because it lacks a folder the first save opens Save As.
        /// </summary>
        private void GenerateFC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!WarnAndSaveIfDirty())
                return;

            var dlg = new GenerateFcDialog();
            if (dlg.ShowDialog() != true)
                return;

            FieldCorrection = AxialscanCorrection.CalculateCorrection(dlg.OpticalParameter);
            LoadFieldParameter();

            _filename = string.IsNullOrEmpty(dlg.Filename) ?
                "GeneratedFieldCorrection" + (FieldParameter.FieldSizeX / 1000.0).ToString("0000") : dlg.Filename;
            IsDirty = true;

            UpdateMainView();
            UpdateStatusBar();
        }

        /// <summary>
        /// Generates a power correction from the current field parameters, switches the measurement
        /// mode to power and recreates the 3 by 3 table only if the previous table was not already
        /// a power table.
        /// </summary>
        private void GeneratePC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!WarnAndSaveIfDirty())
                return;

            var dlg = new GeneratePcDialog(FieldParameter) {Owner = this};
            if (dlg.ShowDialog() != true)
                return;

            var createNew = FieldCorrection.CorrectionType != CorrectionType.Pc3;
            FieldCorrection = dlg.FieldCorr;
            LoadFieldParameter();

            _filename = "GeneratedPowerCorrection" + (FieldParameter.FieldSizeX / 1000.0).ToString("0000");
            IsDirty = true;
            MeasurementType = MeasurementTable.MeasurementType.PowerCorrection;
            if (createNew)
                CreateMeasureTable(MeasurementTable.MeasurementType.PowerCorrection, 3, 3, 1);

            UpdateMainView();
            UpdateStatusBar();
        }

        /// <summary>
        /// Derives a focus-shifter correction from the loaded table, which must hold valid
        /// corrections and exactly one layer.
        /// </summary>
        private void GenerateFsFC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!FieldCorrection.HasValidCorrections)
            {
                var msg = "Load the associated *.gcd or *.txz file first.";
                MessageBox.Show(msg, "Correction File missing", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (FieldCorrection.Layers != 1)
            {
                var msg = "The correction file should consist of only one layer.";
                MessageBox.Show(msg, "Wrong number of layers", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var dlg = new GenerateFocusShifterFcDialog();
            if (dlg.ShowDialog() != true)
                return;
            var focusShifterParameter = dlg.FocusShifterParameter;

            FieldCorrection = FocusShifterCorrection.CalculateCorrection(focusShifterParameter, FieldCorrection);
            LoadFieldParameter();
            IsDirty = true;
            UpdateMainView();
            UpdateStatusBar();
        }

        private void SaveFC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SaveCorrections();
        }

        private void SaveAsFC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SaveAsCorrections();
        }

        /// <summary>
        /// Cancels the close when the save prompt is cancelled. Otherwise it disposes a marker the
        /// window created, or removes only the MPE_ devices this window added to a host's marker.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Set during the prompt so that a save made here does not start an upload to a marker
            // that is about to be disposed.
            _closingRequested = true;
            e.Cancel = !WarnAndSaveIfDirty();
            _closingRequested = !e.Cancel;
            if (e.Cancel)
                _closingRequested = false;
            else if (_disposeMarker)
                _marker.Dispose();
            else
            {
                // Every device this window adds has an MPE_ label (controller, laser and each scan
                // head), so the prefix is enough to find them.
                var pluginsToRemove = _marker.DeviceManager.Devices.Select(x => x.PluginMetadata.ShortLabel)
                    .Where(x => x.StartsWith("MPE_")).ToList();
                foreach (var plugin in pluginsToRemove)
                    _marker.DeviceManager.RemoveDevice(plugin);
            }
        }

        private void Exit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Edits a clone of FieldParameter, so cancelling leaves the current values unchanged; the
        /// field size can be edited for every type except Fc3. Accepted values are applied to the
        /// table, shared with the measurement table and pattern control, and stored for the field
        /// size.
        /// </summary>
        private void ChangeField_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new FieldParameterDialog();
            dlg.FieldParameter = FieldParameter.Clone() as FieldParameter;
            dlg.Owner = this;
            dlg.CanEditFieldSize = FieldCorrection.CorrectionType != CorrectionType.Fc3;
            if (dlg.ShowDialog() != true)
                return;

            FieldParameter.CopyFrom(dlg.FieldParameter);
            FieldParameter.ApplyTo(_fieldCorrection);

            _measurementTable.FieldParameter = FieldParameter;
            usrCorrectionPattern.FieldParameter = FieldParameter;

            StoreFieldParameter();
            UpdateMainView();
            UpdateStatusBar();
        }

        /// <summary>
        /// Replaces the table with the interpolated one from the dialog and resets FieldParameter
        /// from it.
        /// </summary>
        private void ChangeDimension_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new InterpolateDialog(_fieldCorrection) {Owner = this};
            if (dlg.ShowDialog() != true)
                return;

            FieldCorrection = dlg.FieldCorrection;
            FieldParameter.SetDefaultsFrom(FieldCorrection);

            IsDirty = true;
            UpdateMainView();
            UpdateStatusBar();
        }

        /// <summary>
        /// The header dialog is modeless; its values are applied only when it raises DialogSuccess,
        /// and that callback then refreshes the views and sliders.
        /// </summary>
        private void ChangeHeader_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new HeaderDialog(FieldCorrection.OpticalParam, FieldCorrection.ExtraInfo, FieldCorrection.Metadata, IsInternalMode) {Owner = this};
            dlg.DialogSuccess += (m, s) =>
            {
                var header = (HeaderDialog) m;
                var (opticalParam, extraInfo, metadata) = header.GetResult();
                FieldCorrection.OpticalParam = opticalParam;
                FieldCorrection.ExtraInfo = extraInfo;
                FieldCorrection.Metadata = metadata;
                FieldParameter.SetDefaultsFrom(FieldCorrection);
                IsDirty = true;
                UpdateMainView();
                UpdateMeasurementSlider();
                UpdateStatusBar();
            };
            dlg.Show();
        }

        /// <summary>
        /// Reduces the table to the chosen layer; ConvertTo2D_CanExecute allows it only for tables
        /// with more than one layer.
        /// </summary>
        private void ConvertTo2D_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new ConvertTo2DDialog(FieldCorrection.Layers) {Owner = this};
            if (dlg.ShowDialog() != true)
                return;

            FieldCorrection.ConvertTo2D(dlg.SelectedLayer);
            IsDirty = true;
            UpdateMainView();
        }

        /// <summary>
        /// Cuts the table to the size, offset and grid dimensions chosen in the dialog. It asks
        /// before moving the origin or the z range, and records the initial size, the total offset
        /// and the working distance shift in the metadata.
        /// </summary>
        private void TruncateCorrection_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new TruncateCorrectionDialog(FieldParameter, FieldCorrection.FieldSizeZ, FieldCorrection.OpticalParam.FieldOffset.Z){
                Dimensions = new ivec3(FieldCorrection.Columns, FieldCorrection.Rows, FieldCorrection.Layers), Owner = this};
            if (dlg.ShowDialog() != true)
                return;

            var offset = dlg.Offset.ToDvec3();
            // The dialog offset is relative to the field; adding the table's z field offset makes
            // it an offset within the source file.
            var globalOffset = offset + new dvec3(0, 0, FieldCorrection.OpticalParam.FieldOffset.Z);
            var size = dlg.Size.ToDvec3();

            // Any XY shift moves the new origin, and the user must confirm that first.
            if (globalOffset.xy.Length > 0)
            {
                var message = $"Truncated field is not centered.\nOrigin (x=0, y=0 mm) of new correction file will be x={globalOffset.x / 1000}, y={globalOffset.y / 1000} mm of source correction file!";
                if (MessageBox.Show(message, "Correction file not centered", MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
                    return;
            }
            var centerBottomLayerAtZZero = false;
            // Asks when the new z range excludes 0, for example an offset of 5000 with a size of
            // 4000 covers 3000 to 7000.
            if (offset.z + size.z / 2 < 0 || offset.z - size.z / 2 > 0)
            {
                var message = "z=0 is not included in correction file. Should the top of the correction file be shifted to z=0?";
                var result = MessageBox.Show(message, "Correction file not centered", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.Cancel)
                    return;
                centerBottomLayerAtZZero = result == MessageBoxResult.Yes;
            }

            var initialSizeString = (FieldCorrection.FieldSizeX / 1000.0).ToString(CultureInfo.InvariantCulture) + ", " +
                                    (FieldCorrection.FieldSizeY / 1000.0).ToString(CultureInfo.InvariantCulture) + ", " +
                                    (FieldCorrection.FieldSizeZ / 1000.0).ToString(CultureInfo.InvariantCulture);
            FieldCorrection.ChangeSize(size, globalOffset, dlg.Dimensions.x, dlg.Dimensions.y, dlg.Dimensions.z, dlg.IsCalibrated);
            // The initial size is recorded only on the first truncation, so later truncations keep
            // the size of the very first source file.
            if (!FieldCorrection.Metadata.ContainsKey("Truncate initial size [mm]"))
                FieldCorrection.Metadata["Truncate initial size [mm]"] = initialSizeString;
            if (globalOffset != dvec3.Zero)
            {
                var truncateOffset = dvec3.Zero;
                // Offsets add up over repeated truncations: a stored "1, 0, 0" mm plus a new
                // offset of (2000, 0, 0) µm becomes "3, 0, 0".
                if (FieldCorrection.Metadata.TryGetValue("Truncate offset [mm]", out var initialOffsetString))
                {
                    var parts = initialOffsetString.Split(new[] {','});
                    if (double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var offsetX) &&
                        double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var offsetY) &&
                        double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var offsetZ))
                        truncateOffset = new dvec3(offsetX, offsetY, offsetZ);
                }

                var truncateToFileOffset = truncateOffset + globalOffset / 1000.0;
                FieldCorrection.Metadata["Truncate offset [mm]"] = truncateToFileOffset.ToString(", ", CultureInfo.InvariantCulture);
            }

            // Moves the field offset's Z to half the field depth and adds the change in mm to the
            // stored working distance value: with an offset of 0 and a depth of 10000, the offset
            // becomes 5000 and the metadata grows by 5.
            if (centerBottomLayerAtZZero)
            {
                var z0ToWd = FieldCorrection.OpticalParam.FieldOffset.Z;
                var wdToZ0 = FieldCorrection.OpticalParam.FieldSize.Z / 2;
                FieldCorrection.OpticalParam.FieldOffset = new OBNELIN.SPICE3.Utils.Point3D(FieldCorrection.OpticalParam.FieldOffset.X,
                    FieldCorrection.OpticalParam.FieldOffset.Y, wdToZ0);

                if (!FieldCorrection.Metadata.TryGetValue("Z0 to working distance [mm]", out var oldZ0ToWdString) ||
                    !Double.TryParse(oldZ0ToWdString, NumberStyles.Float, CultureInfo.InvariantCulture, out double oldZ0ToWd))
                    oldZ0ToWd = 0;
                oldZ0ToWd += (wdToZ0 - z0ToWd) / 1000;
                FieldCorrection.Metadata["Z0 to working distance [mm]"] = oldZ0ToWd.ToString(CultureInfo.InvariantCulture);
            }
            FieldParameter.SetDefaultsFrom(FieldCorrection);
            // The truncated table covers the new field exactly, so the subfield is switched off.
            FieldParameter.UseSubField = false;

            IsDirty = true;
            UpdateMainView();
            UpdateMeasurementSlider();
            UpdateStatusBar();
        }

        private void ConvertTo2D_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = FieldCorrection.Layers > 1;
        }

        /// <summary>
        /// Looks for the manual in the application folder, then in a sibling Documentation folder,
        /// then in a Doc folder five levels up, and opens the first match with the shell's default
        /// viewer.
        /// </summary>
        private void Documentation_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var folder = AppContext.BaseDirectory;
            var manualPath = Directory.GetFiles(folder, _manualName);
            if (manualPath.Length == 0 && Directory.Exists(Path.Combine(folder, "..", "Documentation")))
                manualPath = Directory.GetFiles(Path.Combine(folder, "..", "Documentation"), _manualName);
            if (manualPath.Length == 0 && Directory.Exists(Path.Combine(folder, "..", "..", "..", "..", "..", "Doc")))
                manualPath = Directory.GetFiles(Path.Combine(folder, "..", "..", "..", "..", "..", "Doc"), _manualName);
            if (manualPath.Length == 0)
            {
                MessageBox.Show("Documentation not found.", "Documentation", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Process.Start(new ProcessStartInfo {UseShellExecute = true, FileName = manualPath[0]});
        }

        /// <summary>
        /// Shared header for both clipboard exports; the subfield and angle lines appear only when
        /// they differ from the defaults.
        /// </summary>
        private void BuildCorrectionInfo(StringBuilder sb)
        {
            sb.AppendFormat("Filename:\t\t{0}\n", _filename);
            sb.AppendFormat("Correction Type:\t\t{0}\n", _fieldCorrection.CorrectionType);
            sb.AppendFormat("Field Size [um]:\t\t{0}\n", FieldParameter.FieldSizeX);
            if (FieldParameter.IsCustomField)
            {
                sb.AppendFormat("Sub Field Size [um]:\t\t{0}\t{1}\n", FieldParameter.SubFieldSizeX, FieldParameter.SubFieldSizeY);
                sb.AppendFormat("Sub Field Offset [um]:\t\t{0}\t{1}\n", FieldParameter.OffsetX, FieldParameter.OffsetY);
            }
            if (FieldParameter.IsCustomMaxAngle)
            {
                sb.AppendFormat("Max Scan Angle [deg]:\t\t{0}\t{1}\n", FieldParameter.MaxAngleX, FieldParameter.MaxAngleY);
            }
        }
        
        /// <summary>
        /// Copies one line per grid cell to the clipboard, with three axis values for field
        /// corrections or one value for power corrections, in row-major order starting at row 0.
        /// </summary>
        private void CopyCorrection1D()
        {
            var sb = new StringBuilder();
            BuildCorrectionInfo(sb);
            sb.AppendLine();
            sb.AppendLine("Row/Column 0/0 represents the bottom-left corner");
            sb.AppendLine();
            sb.AppendLine("Row\tColumn\t" + (IsFieldCorrection ? "Field X\tField Y\tField Z" : "Value"));
            for (var row = 0; row < FieldCorrection.Rows; row++)
            {
                for (var column = 0; column < FieldCorrection.Columns; column++)
                {
                    var pos = FieldCorrection[row, column];
                    if (IsFieldCorrection)
                        sb.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\n", row, column, pos[0], pos[1], pos[2]);
                    else
                        sb.AppendFormat("{0}\t{1}\t{2}\n", row, column, pos[0]);
                }
            }

            Clipboard.SetText(sb.ToString());
        }

        /// <summary>
        /// Rows are written from the highest index down, so the first text line is the +Y edge,
        /// which matches the corner legend in CopyCorrection2D.
        /// </summary>
        private void BuildCorrection2D(StringBuilder sb, int axis)
        {
            for (var row = FieldCorrection.Rows - 1; row >= 0; row--)
            {
                sb.AppendLine(string.Join("\t", Enumerable.Range(0, FieldCorrection.Columns)
                    .Select(column => FieldCorrection[axis, row, column].ToString()).ToArray()));
            }
        }

        /// <summary>
        /// Field corrections get X, Y and Z blocks; power corrections get only the first axis,
        /// without a heading.
        /// </summary>
        private void CopyCorrection2D()
        {
            var sb = new StringBuilder();
            BuildCorrectionInfo(sb);
            sb.AppendLine();
            sb.AppendLine("Top-Left item represents -X / +Y");
            sb.AppendLine("Top-Right item represents +X / +Y");
            sb.AppendLine("Bottom-Left item represents -X / -Y");
            sb.AppendLine("Bottom-Right item represents +X / -Y");
            sb.AppendLine();
            if (IsFieldCorrection)
                sb.AppendLine("X FieldCorrection");
            BuildCorrection2D(sb, 0);
            sb.AppendLine();
            if (IsFieldCorrection)
            {
                sb.AppendLine("Y FieldCorrection");
                BuildCorrection2D(sb, 1);
                sb.AppendLine();
                sb.AppendLine("Z FieldCorrection");
                BuildCorrection2D(sb, 2);
            }

            Clipboard.SetText(sb.ToString());
        }

        private void CopyAsTable_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CopyCorrection2D();
        }

        private void CopyAsList_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CopyCorrection1D();
        }

        private void UsrCorrectionPattern_LaserActivated(object sender, EventArgs e)
        {
            LaserActive = ((LaserEventArgs) e).isActive;
            OnPropertyChanged("LaserActive");
        }

        /// <summary>
        /// Resets the active layer and magnification before creating the table, so the grid cannot
        /// point past the new dimensions. It then refreshes the views and selects the measurements
        /// tab.
        /// </summary>
        private void CreateMeasureTable(MeasurementTable.MeasurementType mode, int rows, int columns, int layers, int magnifications = 1, double[] layersSelected = null,
            double[] magnificationsSelected = null)
        {
            _measurementTable.ActiveLayer = 0;
            _measurementTable.ActiveMagnification = 0;

            _measurementTable.Create(rows, columns, layers, magnifications, layersSelected, magnificationsSelected, mode);
            UpdateMainView();
            UpdateMeasurementSlider();
            tabDataView.SelectedIndex = 1;
            // Only FieldCorrection tables carry the error statistics shown in the view.
            IsErrorTable = mode == MeasurementTable.MeasurementType.FieldCorrection;
        }

        private void UsrCorrectionPattern_NewTable(object sender, EventArgs e)
        {
            // Request from the pattern control; the Silent flag lets it create the table without
            // showing the dialog.
            var arg = (NewTableEventArgs) e;
            CreateNewTable(arg.Columns, arg.Rows, arg.Layers, arg.Magnifications, arg.LayersSelected, arg.MagnificationsSelected, arg.Silent, arg.Mode,
                arg.DeltaZ);
        }

        private void NewMeasureTable_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Fixed defaults for a new table: 3 by 3 cells, one layer and one magnification in
            // FieldCorrection mode.
            CreateNewTable(3, 3, 1, 1, null, null, false, MeasurementTable.MeasurementType.FieldCorrection, 14298.75);
        }
        
        /// <summary>
        /// Creates a measurement table through NewTableDialog, or silently with the given values.
        /// ZCorrection tables are prefilled with the table's current Z values converted to lens
        /// travel, and MeasureFocus tables start at zero.
        /// </summary>
        private void CreateNewTable(int columns, int rows, int layers, int magnifications, double[] layersSelected, double[] magnificationsSelected, bool silent,
            MeasurementTable.MeasurementType type, double deltaZ)
        {
            var dlg = new NewTableDialog(FieldCorrection, columns, rows, layers, magnifications, layersSelected, magnificationsSelected, type, deltaZ) {Owner = this};
            if (!silent && dlg.ShowDialog() != true)
                return;

            _deltaZ = dlg.DeltaZ;
            _validateLineRange = silent;
            // A power correction always gets a PowerCorrection table, whatever mode the dialog
            // returns.
            type = IsFieldCorrection ? dlg.Mode : MeasurementTable.MeasurementType.PowerCorrection;
            CreateMeasureTable(type, dlg.Rows, dlg.Columns, dlg.Layers, dlg.Magnifications, dlg.LayersSelected, dlg.MagnificationsSelected);

            switch (MeasurementType)
            {
                case MeasurementTable.MeasurementType.ZCorrection:
                    FieldCorrection.MaxLensTravel = dlg.MaxLensTravel;
                    _measurementVisibility = dlg.Visability;
                    var data = new double[3, _measurementTable.Magnifications, _measurementTable.Layers, _measurementTable.Rows,
                        _measurementTable.Columns];
                    // The measurement grid samples every n-th correction cell: 65 correction
                    // columns and 9 measurement columns give a step of 64 / 8 = 8, so columns 0,
                    // 8, ..., 64. A single measurement layer takes layer 0.
                    var fcCols = (FieldCorrection.Columns - 1) / (_measurementTable.Columns - 1);
                    var fcRows = (FieldCorrection.Rows - 1) / (_measurementTable.Rows - 1);
                    var fcLayers = _measurementTable.Layers == 1 ? 1 : (FieldCorrection.Layers - 1) / (_measurementTable.Layers - 1);
                    for (var mag = 0; mag < _measurementTable.Magnifications; mag++)
                    {
                        for (var layer = 0; layer < _measurementTable.Layers; layer++)
                        {
                            for (var row = 0; row < _measurementTable.Rows; row++)
                            {
                                for (var column = 0; column < _measurementTable.Columns; column++)
                                {
                                    // Converts 20-bit Z commands to lens travel: 524288 / 1048575
                                    // × 11000 ≈ 5500. BtnApplyError_Click later undoes this
                                    // conversion.
                                    data[2, mag, layer, row, column] = (double) _fieldCorrection[2, mag, layer * fcLayers, row * fcRows, column * fcCols] / ((1 << 20) - 1) *
                                                                       FieldCorrection.MaxLensTravel;
                                    data[1, mag, layer, row, column] = data[0, mag, layer, row, column] = 0.0;
                                }
                            }
                        }
                    }

                    _measurementTable.SetData(data);
                    break;

                case MeasurementTable.MeasurementType.FieldCorrection:
                    break;

                case MeasurementTable.MeasurementType.MeasureFocus:
                    var measureFocusData = new double[3, _measurementTable.Magnifications, _measurementTable.Layers, _measurementTable.Rows, _measurementTable.Columns];
                    _measurementTable.SetData(measureFocusData);
                    break;
            }

            // Called directly because the mode may not have changed while the visibility flags
            // did.
            OnMeasurmentModeChanged();
            UpdateMainView();
            UpdateMeasurementSlider();
            tabDataView.SelectedIndex = 1;
        }

        private void LoadMeasureTable_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new LoadTableDialog() { Owner = this };
            if (dlg.ShowDialog() != true)
                return;

            // The dialog's KeepTable choice is passed to Load; the statistics are recomputed
            // afterwards.
            _measurementTable.Load(dlg.FileName, dlg.KeepTable);
            UpdateMeasurementSlider();
            UpdateMainView();

            tabDataView.SelectedIndex = 1;
            UpdateStatistics();
        }

        private void ImportMeasureList_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_importMeasurementDlg.ShowDialog() != true)
                return;

            // The list is imported into the current table's row and column layout.
            _measurementTable.ImportList(_importMeasurementDlg.FileName, _measurementTable.Rows, _measurementTable.Columns);
            UpdateMeasurementSlider();
            UpdateMainView();

            tabDataView.SelectedIndex = 1;
        }

        /// <summary>
        /// Grid edits are first pulled into the table, then the grid source is refreshed before the
        /// table is written.
        /// </summary>
        private void SaveMeasureTable_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            UpdateMeasurementTable();
            if (_saveMeasurementDlg.ShowDialog() != true)
                return;

            // Update table source and save
            measureGrid.UpdateSource();
            _measurementTable.Save(_saveMeasurementDlg.FileName);
        }

        /// <summary>
        /// Adds an offset to the whole table. In mm mode X and Y are multiplied by 1000 and handed
        /// to ApplyOffset. In bit mode every axis the table has gets its value times BitScale added
        /// in each cell.
        /// </summary>
        private void ApplyOffset_Executed(object sender, RoutedEventArgs e)
        {
            var dlg = new OffSetDialog(FieldCorrection.HasMagnificationAxis, FieldCorrection.HasSensorAxis, FieldCorrection.HasAuxiliaryAxis) {Owner = this};
            if (dlg.ShowDialog() != true)
                return;

            if (dlg.UnitMm)
            {
                var offset = new double[] {dlg.XOffset * 1000, dlg.YOffset * 1000};
                _fieldCorrection.ApplyOffset(offset);
                MessageBox.Show($"Successfully applied an offset of {dlg.XOffset} mm in X and {dlg.YOffset} mm in Y.", "Info", MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            else
            {
                var xOffset = dlg.XOffset * dlg.BitScale;
                var yOffset = dlg.YOffset * dlg.BitScale;
                var z1Offset = dlg.Z1Offset * dlg.BitScale;
                var z2Offset = dlg.Z2Offset * dlg.BitScale;
                var zCameraoffset = dlg.ZCameraOffset * dlg.BitScale;
                var zMiscOffset = dlg.ZMiscOffset * dlg.BitScale;

                // The active layer and magnification are saved before the loops and restored after
                // them, so the displayed slice stays the same.
                var layer = FieldCorrection.ActiveLayer;
                var magnification = FieldCorrection.ActiveMagnification;

                for (var mag = 0; mag < FieldCorrection.Magnifications; mag++)
                {
                    for (var f = 0; f < FieldCorrection.Layers; f++)
                    {
                        for (var r = 0; r < FieldCorrection.Rows; r++)
                        {
                            for (var c = 0; c < FieldCorrection.Columns; c++)
                            {
                                FieldCorrection[0, mag, f, r, c] += xOffset;
                                FieldCorrection[1, mag, f, r, c] += yOffset;
                                FieldCorrection[2, mag, f, r, c] += z1Offset;
                                if (FieldCorrection.HasMagnificationAxis)
                                    FieldCorrection[3, mag, f, r, c] += z2Offset;
                                if (FieldCorrection.HasSensorAxis)
                                    FieldCorrection[FieldCorrection.AxisSensor, mag, f, r, c] += zCameraoffset;
                                if (FieldCorrection.HasAuxiliaryAxis)
                                    FieldCorrection[FieldCorrection.AxisAuxiliary, mag, f, r, c] += zMiscOffset;
                            }
                        }
                    }
                }

                FieldCorrection.ActiveLayer = layer;
                FieldCorrection.ActiveMagnification = magnification;
                var msg = $"Successfully applied offsets in bit:\nX {xOffset}, Y {yOffset}, Z {z1Offset}";
                if (FieldCorrection.HasMagnificationAxis) msg += $", Z2 {z2Offset}";
                if (FieldCorrection.HasSensorAxis) msg += $", Z Extended {zCameraoffset}";
                msg += ".";
                MessageBox.Show(msg, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            IsDirty = true;
            UpdateMainView();
        }

        /// <summary>
        /// The angle is in radians; the message converts it to degrees, so π/2 is reported as 90°.
        /// </summary>
        private void ApplyRotation_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new RotationDialog() { Owner = this };
            if (dlg.ShowDialog() != true)
                return;

            _fieldCorrection.ApplyRotation(dlg.Angle);

            IsDirty = true;
            UpdateMainView();

            MessageBox.Show($"Successfully applied a rotation of {dlg.Angle / Math.PI * 180}°.", "Info", MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// The dialog starts with the subfield size as the expected size and factors of 1, so
        /// accepting it unchanged leaves the table as it is.
        /// </summary>
        private void ApplyScale_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new ApplyScaleWindow
            {
                ExpectedSizeX = FieldParameter.SubFieldSizeX,
                ExpectedSizeY = FieldParameter.SubFieldSizeY,
                ScaleFactorX = 1,
                ScaleFactorY = 1,
                Owner = this,
                ShowInTaskbar = false
            };
            if (dlg.ShowDialog() != true)
                return;

            var scaleFactorX = dlg.ScaleFactorX;
            var scaleFactorY = dlg.ScaleFactorY;
            _fieldCorrection.ApplyScale(scaleFactorX, scaleFactorY);

            IsDirty = true;
            UpdateMainView();

            var message = $"Successfully applied a scale factor of {scaleFactorX} in X and {scaleFactorY} in Y.";
            MessageBox.Show(message, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// The expected near and far sizes both start from the subfield's X size; the chosen axis
        /// index is shown through ToAxisString.
        /// </summary>
        private void ApplyTrapezoid_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new TrapezoidDialog
                {ExpectedSizeNear = FieldParameter.SubFieldSizeX, ExpectedSizeFar = FieldParameter.SubFieldSizeX, ScaleFactorNear = 1, ScaleFactorFar = 1, Owner = this};
            if (dlg.ShowDialog() != true)
                return;

            _fieldCorrection.ApplyTrapezoid(dlg.ScaleFactorNear, dlg.ScaleFactorFar, dlg.Axis);

            UpdateMainView();
            IsDirty = true;

            var message =
                $"Successfully applied a trapezoid scale factor of {dlg.ScaleFactorNear} and {dlg.ScaleFactorFar} for axis {ToAxisString(dlg.Axis)}.";

            MessageBox.Show(message, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ApplyBarrel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new BarrelDialog(_fieldCorrection.FieldSizeX, _fieldCorrection.FieldSizeY) { Owner = this };
            if (dlg.ShowDialog() != true)
                return;

            _fieldCorrection.ApplyBarrel(dlg.WidthCenter, dlg.WidthBottom, dlg.WidthTop, dlg.HeightCenter, dlg.HeightLeft, dlg.HeightRight);
            UpdateMainView();
            IsDirty = true;

            var message = $"Successfully applied correction.";
            MessageBox.Show(message, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Names axis indices 0 to 4; any other index throws ArgumentException.
        /// </summary>
        public static string ToAxisString(int index)
        {
            switch (index)
            {
                case 0:
                    return "X";
                case 1:
                    return "Y";
                case 2:
                    return "Z";
                case 3:
                    return "Z2";
                case 4:
                    return "Extended";
                default:
                    throw new ArgumentException($"Illegal axis: {index}");
            }
        }

        /// <summary>
        /// Creates the folder when it is missing and then opens it to all users; an empty name
        /// creates nothing.
        /// </summary>
        private void CreateDirectoryWithAccess(string directory)
        {
            if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            if (Directory.Exists(directory))
                SetFullAccess(directory);
        }

        /// <summary>
        /// Adds a full-control rule for the well-known everyone group, inherited by files and
        /// subfolders but not past the direct children; any failure is silently ignored.
        /// </summary>
        internal static void SetFullAccess(string fullPath)
        {
            try
            {
                var directory = new DirectoryInfo(fullPath);
                var access = directory.GetAccessControl();
                access.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                directory.SetAccessControl(access);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Folds the measured values into the correction according to the table mode, then marks
        /// the table dirty. Field errors go through ApplyErrors (with subfield corners for
        /// non-standard fields), Z values replace the chosen axes, focus values become bit
        /// corrections, and power values are capped.
        /// </summary>
        private void BtnApplyError_Click(object sender, RoutedEventArgs e)
        {
            UpdateMeasurementTable();
            // Update table source
            measureGrid.UpdateSource();
            switch (MeasurementType)
            {
                case MeasurementTable.MeasurementType.FieldCorrection:
                    var errors = _measurementTable.GetNullableErrors();
                    if (FieldParameter.IsStandardField)
                        FieldCorrection.ApplyErrors(errors, _measurementTable.LayersSelected, _measurementTable.MagnificationsSelected);
                    else
                        FieldCorrection.ApplyErrors(FieldParameter.BottomLeft, FieldParameter.TopRight, errors, _measurementTable.LayersSelected, _measurementTable.MagnificationsSelected);

                    UpdateStatistics();
                    MessageBox.Show($"The field corrections have been successfully updated.\n\n" +
                                    $"Average correction [µm]: {AverageError:F2}.\n" +
                                    $"Maximal correction [µm]: {MaxError:F2}.", "INFO", MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    break;

                case MeasurementTable.MeasurementType.ZCorrection:
                    var useX = _measurementVisibility[0];
                    var useY = _measurementVisibility[1];
                    var useZ = _measurementVisibility[2];

                    var zErrors = _measurementTable.GetErrors();
                    // Builds a temporary table at measurement resolution and interpolates it up to
                    // the correction's size, so every correction cell gets a value.
                    var tmp = FieldCorrection.Create(FieldCorrection.CorrectionType, _measurementTable.Rows, _measurementTable.Columns, _measurementTable.Layers);
                    tmp.SetCommands(zErrors);
                    tmp.Interpolate(FieldCorrection.Rows, FieldCorrection.Columns, FieldCorrection.Layers, tmp.Magnifications);
                    for (var layer = 0; layer < FieldCorrection.Layers; layer++)
                    {
                        for (var row = 0; row < FieldCorrection.Rows; row++)
                        {
                            for (var col = 0; col < FieldCorrection.Columns; col++)
                            {
                                if (useX)
                                    FieldCorrection[0, layer, row, col] = tmp[0, layer, row, col];
                                if (useY)
                                    FieldCorrection[1, layer, row, col] = tmp[1, layer, row, col];
                                // Inverse of the conversion in CreateNewTable: 5500 × 1048575 /
                                // 11000 ≈ 524288 bits.
                                if (useZ)
                                    FieldCorrection[2, layer, row, col] = tmp[2, layer, row, col] * ((1 << 20) - 1) / FieldCorrection.MaxLensTravel;
                            }
                        }
                    }

                    MessageBox.Show("The field corrections have been successfully updated", "INFO", MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    break;

                case MeasurementTable.MeasurementType.MeasureFocus:

                    var bitValues = _measurementTable.GetValues3D();
                    // Max and Min over nullable values skip empty cells; if every cell is empty
                    // both are null and no warning is shown.
                    var max = bitValues.Cast<double?>().Max() / _deltaZ;
                    var min = bitValues.Cast<double?>().Min() / _deltaZ;
                    // Half the pattern's line count is the allowed range, for example 20 lines
                    // allow −10 to 10.
                    var deltaZ = usrCorrectionPattern.Lines / 2;

                    if (_validateLineRange && (max > deltaZ || min < -deltaZ))
                        MessageBox.Show($"Provided line index (min: {min}, max: {max}) exceeds configured maximum ({deltaZ}).", "INFO", MessageBoxButton.OK,
                        MessageBoxImage.Information);

                    // The subfield corners are passed only when a subfield is in use; otherwise
                    // the whole field is meant.
                    _fieldCorrection.ApplyBitErrors(bitValues, _measurementTable.LayersSelected, _measurementTable.MagnificationsSelected,
                        FieldParameter.UseSubField ? FieldParameter.BottomLeft : (dvec2?) null,
                        FieldParameter.UseSubField ? FieldParameter.TopRight : (dvec2?) null);

                    MessageBox.Show("The field corrections have been successfully updated", "INFO", MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    break;

                case MeasurementTable.MeasurementType.PowerCorrection:
                    var powerErrors = _measurementTable.GetNullablePowerErrors();
                    // A true result selects the message that reports values capped at 4.
                    if (FieldCorrection.ApplyPowerErrors(powerErrors))
                        MessageBox.Show("The power corrections values can't be greater than 4.\nHigher values are set to 4.\n" +
                                        "The power corrections have been successfully updated", "INFO", MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    else
                        MessageBox.Show("The power corrections have been successfully updated", "INFO", MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    break;

                default:
                    throw new InvalidEnumArgumentException($"Unknown type: {MeasurementType}");
            }

            UpdateMainView();
            IsDirty = true;
        }

        private void BtnShowGraph_Click(object sender, RoutedEventArgs e)
        {
            tiGraph.IsSelected = true;
            rbGraphErrorVector.IsChecked = true;

            UpdateGraph();
        }

        private void OnRefreshGraph(object sender, RoutedEventArgs e)
        {
            UpdateGraph();
        }

        /// <summary>
        /// Pulls the grid into the table before redrawing both error graphs and the statistics, so
        /// they show the latest edits.
        /// </summary>
        private void UpdateGraph()
        {
            UpdateMeasurementTable();
            // Update table source
            measureGrid.UpdateSource();
            cvErrorCloud.InvalidateVisual();
            cvErrorVector.InvalidateVisual();
            UpdateStatistics();
        }

        /// <summary>
        /// Statistics exist only for FieldCorrection tables; other modes leave the last values in
        /// place.
        /// </summary>
        private void UpdateStatistics()
        {
            if (_measurementTable.Type != MeasurementTable.MeasurementType.FieldCorrection)
                return;
            double average, max;
            _measurementTable.GetStatistics(out average, out max);
            AverageError = average;
            MaxError = max;
        }

        private void OnMeasureGridValueChanged()
        {
            UpdateMeasurementTable();
            UpdateStatistics();
        }

        /// <summary>
        /// Copies axes 0 to 2 of every cell into a new table, which serves as a fixed reference for
        /// CompareTables.
        /// </summary>
        private void SetCompareTable_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _fieldCorrectionReference = FieldCorrection.Create(_fieldCorrection.CorrectionType, _fieldCorrection.Rows, _fieldCorrection.Columns, _fieldCorrection.Layers);

            for (var l = 0; l < _fieldCorrection.Layers; l++)
            {
                for (var r = 0; r < _fieldCorrection.Rows; r++)
                {
                    for (var c = 0; c < _fieldCorrection.Columns; c++)
                    {
                        for (int i = 0; i < 3; i++)
                            _fieldCorrectionReference[i, l, r, c] = _fieldCorrection[i, l, r, c];
                    }
                }
            }
        }

        /// <summary>
        /// Compares against the reference only when one exists and the layer, row and column counts
        /// match; the result is shown in bits.
        /// </summary>
        private void CompareTables_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_fieldCorrectionReference == null)
            {
                MessageBox.Show("Cannot compare the corrections: the reference table has not yet been set.", "ERROR", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            if (_fieldCorrectionReference.Layers != _fieldCorrection.Layers || _fieldCorrectionReference.Rows != _fieldCorrection.Rows ||
                _fieldCorrectionReference.Columns != _fieldCorrection.Columns)
            {
                MessageBox.Show("Cannot compare the corrections: the table dimensions are not matching.", "ERROR", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            var lsbPrecision = FieldCorrectionComparer.GetPrecision(_fieldCorrectionReference, _fieldCorrection);

            MessageBox.Show($"The precision is {lsbPrecision} bit.", "Bit precision", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void Log_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo {UseShellExecute = true, FileName = _logPath});
        }

        private void About_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new AboutDialog(_marker.ConfigurationManager.MarkerDirectory) { Owner = this };
            dlg.ShowDialog();
        }

        /// <summary>
        /// Settings are saved only when the dialog is accepted, but the scale is recomputed either
        /// way.
        /// </summary>
        private void EditSettings_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new SettingsDialog {Owner = this, CreateBackup = _settings.CreateBackup, BackupPath = _settings.BackupPath, DisplayUnits = _settings.DisplayUnits};
            if (dlg.ShowDialog() == true)
            {
                _settings.CreateBackup = dlg.CreateBackup;
                _settings.BackupPath = dlg.BackupPath;
                _settings.DisplayUnits = dlg.DisplayUnits;

                SaveConfiguration();
            }

            UpdateCorrectionScale();
        }

        /// <summary>
        /// Maps raw 20-bit values to the chosen units: Bit16 divides by 16 (1048560 shows as
        /// 65535), Percent multiplies by 100 / 2^20 (524288 shows as 50), and power tables always
        /// use 1.
        /// </summary>
        private void UpdateCorrectionScale()
        {
            double scale;
            if (IsFieldCorrection)
            {
                switch (_settings.DisplayUnits)
                {
                    case DisplayUnits.Bit16:
                        scale = 1 / 16D;
                        lblCorrectionUnit.Content = "16 bit";
                        break;
                    case DisplayUnits.Percent:
                        scale = 100D / Math.Pow(2, 20);
                        lblCorrectionUnit.Content = "%";
                        break;
                    default:
                        scale = 1;
                        lblCorrectionUnit.Content = "20 bit";
                        break;
                }
            }
            else
                scale = 1;
            correctionGrid.DataScale = scale;
            cvLegendFieldcorrection.DataScale = scale;
        }

        /// <summary>
        /// Write failures are ignored, so losing the settings file never stops the editor.
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                CreateDirectoryWithAccess(Path.GetDirectoryName(_settingsFileName));
                var json = JsonConvert.SerializeObject(_settings, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings {PreserveReferencesHandling = PreserveReferencesHandling.None, ContractResolver = _fieldParameterJsonContractResolver});
                // LoadConfiguration doubles every backslash before parsing, so the stored text and
                // the reader must keep treating backslashes the same way.
                File.WriteAllText(_settingsFileName, json.Replace("\\\\", "\\")); // fix backward compatibility when previously storing escaped backslashes
            }
            catch
            {
            }
        }

        /// <summary>
        /// A missing file gives default settings; parse errors are not caught here.
        /// </summary>
        private MultiPointEditorSettings LoadConfiguration()
        {
            if (!File.Exists(_settingsFileName))
                return new MultiPointEditorSettings();
            // Single backslashes in stored paths are doubled so they become valid JSON escapes,
            // for example C:\Data is read back as C:\Data.
            var json = File.ReadAllText(_settingsFileName).Replace("\\", "\\\\");
            return JsonConvert.DeserializeObject<MultiPointEditorSettings>(json, new JsonSerializerSettings { PreserveReferencesHandling = PreserveReferencesHandling.None, ContractResolver = _fieldParameterJsonContractResolver });
        }

        /// <summary>
        /// Each wheel step scales the graph by 1.2 in or out. The mouse and viewport-centre
        /// positions are stored so ScrollViewer_ScrollChanged can keep that spot in place once the
        /// extent changes.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            _lastMousePositionOnTarget = Mouse.GetPosition(canvasGrid);
            if (e.Delta > 0)
            {
                scaleTransform.ScaleX *= 1.2;
                scaleTransform.ScaleY *= 1.2;
            }

            if (e.Delta < 0)
            {
                scaleTransform.ScaleX /= 1.2;
                scaleTransform.ScaleY /= 1.2;
            }

            var centerOfViewport = new PointD(scrollViewer.ViewportWidth / 2, scrollViewer.ViewportHeight / 2);
            _lastCenterPositionOnTarget = scrollViewer.TranslatePoint(centerOfViewport, canvasGrid);
            SetScale();
        }

        /// <summary>
        /// Draws a scale bar about one screen centimetre long, rounded to one significant digit.
        /// Example at 96 dpi and zoom 1: a 500 px canvas is 13.23 cm, so a 100000 µm field gives
        /// 7559 per cm, rounded to 8000 ("8 mm"), and a bar of 40 px.
        /// </summary>
        private void SetScale()
        {
            var canvas = rbGraphCorrection.IsChecked == true ? cvFieldcorrection : rbGraphErrorVector.IsChecked == true ? (Canvas) cvErrorVector : cvErrorCloud;
            var pixelWidth = FieldCorrection.OpticalParam.FieldSize.X;
            // The error cloud uses its own plot width, which is computed first if it is still 0.
            if (rbGraphErrorCloud.IsChecked == true)
            {
                if (cvErrorCloud.PlotWidth == 0)
                    cvErrorCloud.CalculateSize();
                pixelWidth = cvErrorCloud.PlotWidth;
            }

            // Before layout the canvas has no ActualWidth, so the container width minus the
            // margins is used.
            var width = canvas.ActualWidth != 0 ? canvas.ActualWidth : canvasGrid.Width - canvas.Margin.Left - canvas.Margin.Right;
            var microns = (pixelWidth / (PixelToMicrons(width * scaleTransform.ScaleX) / 10000));
            int scale;
            // Rounds to the leading digit: 3456 becomes 3000 ("3 mm") and 456 becomes 500 µm.
            // Below 1 no bar is drawn.
            if (microns >= 1000)
            {
                scale = ((int) (microns / 1000 + 0.5)) * 1000;
                lbScale.Content = (scale / 1000) + " mm";
            }
            else if (microns >= 100)
            {
                scale = ((int) (microns / 100 + 0.5)) * 100;
                lbScale.Content = scale + " µm";
            }
            else if (microns >= 10)
            {
                scale = ((int) (microns / 10 + 0.5)) * 10;
                lbScale.Content = scale + " µm";
            }
            else if (microns >= 1)
            {
                scale = (int) (microns + 0.5);
                lbScale.Content = scale + " µm";
            }
            else
            {
                lbScale.Content = "";
                return;
            }

            // Screen microns per field unit times the rounded value gives the bar length, which is
            // then converted to pixels.
            var imageWidth = PixelToMicrons(width * scaleTransform.ScaleX) / pixelWidth * scale;
            imageWidth = MicronsToPixel(imageWidth);
            var drawingImage = new DrawingImage();
            var geometryDrawing =
                new GeometryDrawing {Brush = (Brush) Application.Current.FindResource("MahApps.Brushes.Accent5")};
            var ls = new LinkedList<PathFigure>();
            // One closed U-shaped outline, 10 px high with 2 px walls, drawn in the theme's accent
            // brush.
            ls.AddLast(new PathFigure
            {
                IsClosed = true,
                StartPoint = new PointD(0, 0),
                Segments =
                {
                    new LineSegment(new PointD(0, 10), false),
                    new LineSegment(new PointD(imageWidth, 10), false),
                    new LineSegment(new PointD(imageWidth, 0), false),
                    new LineSegment(new PointD(imageWidth - 2, 0), false),
                    new LineSegment(new PointD(imageWidth - 2, 8), false),
                    new LineSegment(new PointD(2, 8), false),
                    new LineSegment(new PointD(2, 0), false)
                }
            });
            var pathGeometry = new PathGeometry(ls);
            geometryDrawing.Geometry = pathGeometry;
            drawingImage.Drawing = geometryDrawing;

            scaleImage.Source = drawingImage;
        }

        /// <summary>
        /// Uses 96 dpi times the device scale, for example 144 at 150%, and truncates to whole
        /// pixels.
        /// </summary>
        private int MicronsToPixel(double microns)
        {
            var presentationSource = PresentationSource.FromVisual(this);
            var dpi = 96D;
            if (presentationSource != null)
                dpi *= presentationSource.CompositionTarget.TransformToDevice.M11;

            var geometricalDpi = microns * dpi / 25400.0;
            return (int) geometricalDpi;
        }

        /// <summary>
        /// Inverse of MicronsToPixel without truncation: at 96 dpi, 96 px is 25400 µm.
        /// </summary>
        private double PixelToMicrons(double pixels)
        {
            var presentationSource = PresentationSource.FromVisual(this);
            var dpi = 96D;
            if (presentationSource != null)
                dpi *= presentationSource.CompositionTarget.TransformToDevice.M11;
            return pixels * 2.54 * 10000 / dpi;
        }

        private void ScrollViewer_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mousePos = e.GetPosition(scrollViewer);
            // A drag starts only inside the viewport, so clicks on the scroll bars are left alone;
            // the mouse is captured so the drag continues outside the control.
            if (mousePos.X <= scrollViewer.ViewportWidth && mousePos.Y < scrollViewer.ViewportHeight)
            {
                scrollViewer.Cursor = Cursors.SizeAll;
                _lastDragPoint = mousePos;
                Mouse.Capture(scrollViewer);
            }
        }

        private void ScrollViewer_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_lastDragPoint.HasValue)
            {
                var posNow = e.GetPosition(scrollViewer);

                // Content moves with the mouse, so the offsets change opposite to the mouse
                // movement.
                var dX = posNow.X - _lastDragPoint.Value.X;
                var dY = posNow.Y - _lastDragPoint.Value.Y;

                _lastDragPoint = posNow;

                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - dX);
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - dY);
            }
        }

        private void ScrollViewer_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            scrollViewer.Cursor = Cursors.Arrow;
            scrollViewer.ReleaseMouseCapture();
            _lastDragPoint = null;
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Runs only when the extent changed, meaning after a zoom, not after ordinary
            // scrolling.
            if (e.ExtentHeightChange != 0 || e.ExtentWidthChange != 0)
            {
                PointD? targetBefore = null;
                PointD? targetNow = null;

                // The mouse anchor from the wheel wins; it is used once and cleared, while the
                // centre anchor serves as a fallback.
                if (!_lastMousePositionOnTarget.HasValue)
                {
                    if (_lastCenterPositionOnTarget.HasValue)
                    {
                        var centerOfViewport = new PointD(scrollViewer.ViewportWidth / 2,
                            scrollViewer.ViewportHeight / 2);
                        var centerOfTargetNow =
                            scrollViewer.TranslatePoint(centerOfViewport, canvasGrid);

                        targetBefore = _lastCenterPositionOnTarget;
                        targetNow = centerOfTargetNow;
                    }
                }
                else
                {
                    targetBefore = _lastMousePositionOnTarget;
                    targetNow = Mouse.GetPosition(canvasGrid);

                    _lastMousePositionOnTarget = null;
                }

                if (targetBefore.HasValue)
                {
                    var dXInTargetPixels = targetNow.Value.X - targetBefore.Value.X;
                    var dYInTargetPixels = targetNow.Value.Y - targetBefore.Value.Y;

                    // The ratio of the extent to the canvas size is the current zoom, which
                    // converts canvas pixels into scroll offsets.
                    var multiplicatorX = e.ExtentWidth / canvasGrid.Width;
                    var multiplicatorY = e.ExtentHeight / canvasGrid.Height;

                    var newOffsetX = scrollViewer.HorizontalOffset - dXInTargetPixels * multiplicatorX;
                    var newOffsetY = scrollViewer.VerticalOffset - dYInTargetPixels * multiplicatorY;

                    // A canvas with an automatic (NaN) size gives NaN offsets; scrolling is
                    // skipped then.
                    if (double.IsNaN(newOffsetX) || double.IsNaN(newOffsetY))
                    {
                        return;
                    }

                    scrollViewer.ScrollToHorizontalOffset(newOffsetX);
                    scrollViewer.ScrollToVerticalOffset(newOffsetY);
                }
            }
        }

        private void UpdateMeasurementSlider()
        {
            // A table without selected layers or magnifications is shown as a single entry at 0.
            var layersSelected = _measurementTable.LayersSelected ?? new double[1];
            slMesureLayer.SelectorConf = new LayerSelector.SelectorConfig()
            {
                Type = LayerSelector.SelectorType.Layer,
                Layers = _fieldCorrection.Layers,
                FieldSizeZ = _fieldCorrection.OpticalParam.FieldSize.Z,
                FieldOffsetZ = _fieldCorrection.OpticalParam.FieldOffset.Z,
                LayersSelected = layersSelected,
            };
            var magnificationsSelected = _measurementTable.MagnificationsSelected ?? new double[1];
            slMesureMagnification.SelectorConf = new LayerSelector.SelectorConfig()
            {
                Type = LayerSelector.SelectorType.Magnification,
                Layers = _fieldCorrection.Magnifications,
                MaxZoom = _fieldCorrection.OpticalParam.MaxMagnification,
                LayersSelected = magnificationsSelected
            };
        }

        /// <summary>
        /// Stores the grid's values in the table's active layer and magnification and replaces the
        /// table's masked cells with those of the grid.
        /// </summary>
        private void UpdateMeasurementTable()
        {
            var values = measureGrid.GetData();
            var layer = _measurementTable.ActiveLayer;
            var magnification = _measurementTable.ActiveMagnification;
            _measurementTable.SetData(magnification, layer, values);
            _measurementTable.MaskedCells.Clear();
            foreach (var coordinate in measureGrid.GetMaskedCells())
                _measurementTable.MaskedCells.Add(coordinate);
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsFc3;
        }

        /// <summary>
        /// Maps the combo item's tag to an axis index for the graph colours; an unknown tag throws.
        /// </summary>
        private void CmbGraphAxis_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var axisName = ((sender as ComboBox).SelectedItem as ComboBoxItem).Tag as string;
            cvFieldcorrection.AxisColorIndex = axisName switch
            {
                "Z" => cvFieldcorrection.AxisColorIndex = 2,
                "ZoomZ" => 3,
                "SensorZ" => FieldCorrection.AxisSensor,
                "Aux" => FieldCorrection.AxisAuxiliary,
                _ => throw new ArgumentException("Unknown axis: " + axisName)
            };
        }

        private void CmbChannel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A missing selection (index −1) shows channel 0.
            cvPowercorrection.Channel = Math.Max(0, cmbChannel.SelectedIndex);
        }

        /// <summary>
        /// Marks the window connected, reads the laser's armed state, enables the pattern control,
        /// sends the current file, adds the serial number to the title and saves the settings.
        /// </summary>
        private void Controller_Connected(object sender, EventArgs e)
        {
            IsConnected = true;
            OnPropertyChanged("IsConnected");
            if (IsConnected)
                usrCorrectionPattern.LaserArmed = _primaryScanController.LaserController.GetLaserArmed();
            usrCorrectionPattern.IsEnabled = IsConnected;
            UpdateMarkingCorrectionFile();
            UpdateTitle();
            SaveConfiguration();
        }

        private void Controller_Disconnected(object sender, EventArgs e)
        {
            IsConnected = false;
            OnPropertyChanged("IsConnected");
            usrCorrectionPattern.IsEnabled = IsConnected;
        }

        /// <summary>
        /// The correction grid and graph show the given layer and magnification (by default the active ones).
        /// </summary>
        private void ShowCorrection(int? layer = null, int? magnification = null)
        {
            FieldCorrection.ActiveLayer = layer ?? FieldCorrection.ActiveLayer;
            FieldCorrection.ActiveMagnification = magnification ?? FieldCorrection.ActiveMagnification;
            // Self-assignment reloads the views for the newly chosen layer and magnification.
            FieldCorrection = _fieldCorrection;
        }

        /// <summary>
        /// The measurement grid, its values kept in the table first, shows the given layer and magnification.
        /// </summary>
        private void ShowMeasurement(int? layer = null, int? magnification = null)
        {
            // The grid is saved into the old slice before the active layer or magnification
            // changes.
            UpdateMeasurementTable();
            _measurementTable.ActiveLayer = layer ?? _measurementTable.ActiveLayer;
            _measurementTable.ActiveMagnification = magnification ?? _measurementTable.ActiveMagnification;
            UpdateMainView();
        }

        private void SlVectorScale_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var value = ((Slider) sender).Value;
            lbMultiplierValue.Content = value.ToString("N1");
            // The slider is an exponent: a value of 1 gives a vector scale of 10, and 0.5 gives
            // about 3.2.
            lbMultiplier.ToolTip = Math.Pow(10, value).ToString("N1");
            lbMultiplierValue.ToolTip = Math.Pow(10, value).ToString("N1");
            cvErrorVector.Scale = Math.Pow(10.0, value);
        }

        private void RbGraph_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while the XAML is still being loaded, before all three buttons
            // exist.
            if (rbGraphCorrection == null || rbGraphErrorVector == null || rbGraphErrorCloud == null) return;
            UpdateMainView();
        }

        private void CmbBackground_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var darkMode = (string) ((ComboBoxItem) cmbBackground.SelectedItem).Tag == "dark";
            cvErrorCloud.DarkMode = darkMode;
            cvErrorVector.DarkMode = darkMode;
            cvFieldcorrection.DarkMode = darkMode;
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Note that you can have more than one file.
                string[] files = (string[]) e.Data.GetData(DataFormats.FileDrop);
                // Only the first dropped file is opened, and only after unsaved changes have been
                // handled.
                if (WarnAndSaveIfDirty())
                    OpenFile(files[0]);
            }
        }

        private void CbMaxContrast_Checked(object sender, RoutedEventArgs e)
        {
            cvFieldcorrection.MaxContrast = cbMaxContrast.IsChecked.GetValueOrDefault();
        }

        public void Connect(string ip)
        {
            usrConnection.Connect(ip);
        }

        public void SetPenSet(PenSet penSet)
        {
            usrCorrectionPattern.PenSet = penSet;
        }

        private void OnCenterCorrection(object sender, RoutedEventArgs e)
        {
            // Centres on the middle cell: 65 columns and rows give index 32.
            correctionGrid.CenterView((FieldCorrection.Columns - 1) / 2, (FieldCorrection.Rows - 1) / 2);
        }

        private void OnCornerCorrection(object sender, RoutedEventArgs e)
        {
            correctionGrid.ScrollIntoView(0, 0);
        }

        private void Analyze_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var analysisWindow = new AnylysisDialog {FieldCorrection = FieldCorrection, Owner = this};
            analysisWindow.Show();
        }

        /// <summary>
        /// Sets every cell of the grid's selected channel to 1 in all magnifications and layers,
        /// then marks the table dirty.
        /// </summary>
        private void OnResetChannel(object sender, RoutedEventArgs e)
        {
            var channel = correctionGrid.SelectedTab;
            for (var mag = 0; mag < FieldCorrection.Magnifications; mag++)
            {
                for (var layer = 0; layer < FieldCorrection.Layers; layer++)
                {
                    for (var row = 0; row < FieldCorrection.Rows; row++)
                    {
                        for (var column = 0; column < FieldCorrection.Columns; column++)
                            FieldCorrection[channel, mag, layer, row, column] = 1d;
                    }
                }
            }

            UpdateMainView();
            IsDirty = true;
        }

        /// <summary>
        /// Needs the professional license. It replaces the table with a cylinder or slanted-plane
        /// mapping built from the dialog values and the current field geometry.
        /// </summary>
        private void ApplyFlatPattern_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!_marker.LicenseManager.IsFeatureEnabled(LicenseFeature.MpeProfessional))
            {
                MessageBox.Show("MPE Professional license required.", "Missing license", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var sizeData = new dvec3(FieldCorrection.FieldSizeX, FieldCorrection.FieldSizeY, FieldCorrection.FieldSizeZ);
            var offsetData = new dvec3(FieldCorrection.OpticalParam.FieldOffset.X, FieldCorrection.OpticalParam.FieldOffset.Y, FieldCorrection.OpticalParam.FieldOffset.Z);
            var window = new FlatPatternDialog(sizeData, offsetData)
            {
                Owner = this
            };
            if (window.ShowDialog() != true)
                return;

            var fieldCorrectionTransfomation = new FieldCorrectionTransfomation();
            FieldCorrection = window.IsCylinder
                ? fieldCorrectionTransfomation.CylinderFlatPattern(FieldCorrection, window.OffsetSecondary, window.OffsetZ, window.Radius, window.Azimuth,
                    window.Elevation, window.IsHorizontal, window.IsBottom)
                : fieldCorrectionTransfomation.SlantedPlane(FieldCorrection, window.OffsetZ, window.Azimuth, window.Elevation);

            UpdateMainView();
            IsDirty = true;
            var message = $"Successfully applied wrapped surface.";
            MessageBox.Show(message, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Needs the professional license. It projects the table onto an STL surface or a sphere,
        /// optionally writes a height bitmap and opens it; the wait cursor is restored even if the
        /// projection throws.
        /// </summary>
        private void ApplyProjection_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!_marker.LicenseManager.IsFeatureEnabled(LicenseFeature.MpeProfessional))
            {
                MessageBox.Show("MPE Professional license required.", "Missing license", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var sizeData = new dvec3(FieldCorrection.FieldSizeX, FieldCorrection.FieldSizeY, FieldCorrection.FieldSizeZ);
            var offsetData = new dvec3(FieldCorrection.OpticalParam.FieldOffset.X, FieldCorrection.OpticalParam.FieldOffset.Y, FieldCorrection.OpticalParam.FieldOffset.Z);
            var window = new ProjectionDialog(sizeData, offsetData)
            {
                Owner = this
            };
            if (window.ShowDialog() != true)
                return;

            var fieldCorrectionTransfomation = new FieldCorrectionTransfomation();
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                FieldCorrection = window.IsSTL
                    ? fieldCorrectionTransfomation.SurfaceProjection(FieldCorrection, window.StlPath, window.Transformation, window.TargetZ)
                    : fieldCorrectionTransfomation.SphereProjection(FieldCorrection, window.SphereCenter.ToDvec3(), window.Radius, window.TargetZ);


                if (!string.IsNullOrWhiteSpace(window.BitmapPath))
                {
                    fieldCorrectionTransfomation.CreateHeightBitmap(window.BitmapPath);
                    Process.Start(window.BitmapPath);
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            UpdateMainView();
            IsDirty = true;
            var message = $"Successfully applied projection.";
            MessageBox.Show(message, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
