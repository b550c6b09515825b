/*
 * Builds calibration patterns (grid, drill, cross, circle, or a 3D line pattern) from the current
 * field correction and user settings, shows them as a preview image, and marks them with a scan
 * controller. Property setters record edits in _isDirty. generatePattern turns the current
 * settings into a fresh job holding one pattern element and clears the flag. btnMark_Click
 * regenerates when needed, then runs the job once per selected layer and magnification on a
 * background task. createLayerGrid rebuilds the layer and magnification lists whenever FieldCorr
 * is set, and their checked items feed the preview, marking, measurement tables and the Z
 * conversion factor. LaserActivated is raised around each run to swap the Mark/Abort buttons, and
 * a scan controller error cancels the runs still pending.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using GlmSharp;
using OBNELIN.Marker;
using OBNELIN.Marker.Corrections;
using OBNELIN.Marker.Common;
using OBNELIN.CalibrationPlugin.JobElements;
using OBNELIN.Marker.Job;
using OBNELIN.Marker.JobElement;

namespace MultiPointEditor.Common
{
    /// <summary>
    /// Interaction logic for CorrectionPattern.xaml
    /// </summary>
    public partial class CorrectionPattern : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as a standard correction so createLayerGrid and the derived properties have
        /// optical parameters to read before a real correction is assigned.
        /// </summary>
        private FieldCorrection _fieldCorr = new FieldCorrection(CorrectionType.Standard);
        private FieldParameter _fieldParameter = new FieldParameter();

        /// <summary>
        /// Set by nearly every setting change and cleared by generatePattern; btnMark_Click and its
        /// loop regenerate the job only while this is true.
        /// </summary>
        private bool _isDirty = true;
        private bool _labelAxes = true;
        private bool _labelMeasurementPoints = true;
        private bool _highlightCenter = true;
        private bool _truncate = false;

        private double _lineSpacing = 500.0;
        private double _z = 0.0;
        private double _m = 1.0;
        /// <summary>
        /// Passed to the 3D pattern and to the measurement table; changing it also raises a DeltaZ
        /// notification from OnConversionChanged so bindings re-run the scale converter.
        /// </summary>
        private double _deltaZ = 14299.0;
        private double _radius = 1000.0;
        private bool _surroundingBox = false;
        private double _boxCrossRatio = 1;
        /// <summary>
        /// Kept odd by the Lines setter; the initial value of 11 is what makes that rule hold from
        /// the start.
        /// </summary>
        private int _lines = 11;
        private int _pulses = 10;
        private int _rows = 3;
        private int _columns = 3;
        /// <summary>
        /// Index 1 means marking over several checked layers (IsMultiLayer); 0 means the single Z
        /// value.
        /// </summary>
        private int _zModeIndex = 0;
        private int _mModeIndex = 0;

        /// <summary>
        /// Selects the pattern kind in generatePattern; the values handled there are "2d",
        /// "2dDrill", "2dCross", "2dCircle" and "3d".
        /// </summary>
        private string _gridType = "2d";

        private double _lineLengthScale = 0.6;
        public bool btnMarkEnable { get; set; } = true;
        /// <summary>
        /// When true, changing Rows or Columns scales the other by the same ratio, using integer
        /// division.
        /// </summary>
        public bool IsRatioLocked { get; set; } = true;

        public CorrectionPattern()
        {
            // DataContext is set to the control itself, so the XAML binds directly to these
            // properties, and the own LaserActivated event is handled here to swap the Mark/Abort
            // enable state.
            InitializeComponent();
            this.DataContext = this;
            usrMarkingSettings.ParameterChanged += UsrMarkingSettings_ParameterChanged;
            LaserActivated += CorrectionPattern_LaserActivated;
        }

        private void CorrectionPattern_LaserActivated(object sender, EventArgs e)
        {
            // The event is raised with true when a mark task starts and false when it ends, so
            // Mark is disabled exactly while a job runs, and btnAbortEnable is its inverse.
            btnMarkEnable = !((LaserEventArgs)e).isActive;
            OnPropertyChanged("btnMarkEnable");
            OnPropertyChanged("btnAbortEnable");
        }

        private void Controller_ScanControllerError(object sender, OBNELIN.Marker.Device.ScanController.ScannerErrorEventArgs e)
        {
            // Cancelling makes the marking loop in btnMark_Click stop before its next confirmation
            // dialog; a job already running is not affected by this token.
            _cancellationTokenSource?.Cancel();
        }

        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler NewTable;

        /// <summary>
        /// Copied component by component into a dvec3 and used as the job workspace and as the
        /// pattern width and height.
        /// </summary>
        public dvec3 FieldSize => new dvec3(FieldCorr.OpticalParam.FieldSize.X, FieldCorr.OpticalParam.FieldSize.Y, FieldCorr.OpticalParam.FieldSize.Z);
        private double _lensTravel = 11000.0;
        public double LensTravel
        {
            get { return _lensTravel; }
            // LensTravel also feeds the converter scale in OnConversionChanged when the focus
            // option is not selected, but that scale is only refreshed when OnConversionChanged
            // runs again.
            set { _lensTravel = value; OnPropertyChanged(); }
        }

        private MarkerAPI _marker = null;

        public MarkerAPI Marker
        {
            get { return _marker; }
            // Passed on to the marking settings child control so it works against the same marker
            // instance.
            set { _marker = value; usrMarkingSettings.Marker = _marker; }
        }

        public JobDefinition Job { get; set; }
        
        public event EventHandler LaserActivated;

        private string _correctionFile;
        private CancellationTokenSource _cancellationTokenSource;
        private CancellationToken _cancellationToken;
        private BaseMarkableVectorGraphic _3dPattern;
        private OBNELIN.Marker.Device.ScanController.BaseScanController _controller;

        public OBNELIN.Marker.Device.ScanController.BaseScanController Controller
        {
            get { return _controller; }
            set 
            {
                _controller = value;
                // Each assignment adds another subscription to the error event; the handler
                // cancels the current marking run.
                Controller.ScanControllerError += Controller_ScanControllerError;
                usrMarkingSettings.Controller = _controller;
                // The stroke width setting is shown only when the laser profile's width mode is
                // Strokewidth; with no laser controller the lifted comparison is false, so it is
                // collapsed.
                usrMarkingSettings.LmVis = _controller.LaserController?.LaserProfile.LmWidthMode == OBNELIN.Marker.Profile.Model.LmWidthDefinition.Strokewidth ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public FieldCorrection FieldCorr
        {
            get { return _fieldCorr; }
            set
            {
                _fieldCorr = value;
                // Rebuilding the layer grid first can set Z, which already recomputes the
                // conversion factor; the final call repeats that with the new correction in place.
                createLayerGrid();
                _isDirty = true;
                OnPropertyChanged();
                OnPropertyChanged("Is4D");
                UpdateConversionFactor();
            }
        }

        public double LineSpacing
        {
            get { return _lineSpacing; }
            set
            {
                _lineSpacing = value;
                _isDirty = true;
                OnPropertyChanged();
            }
        }

        public double LineLengthScale
        {
            get { return _lineLengthScale; }
            set
            {
                _lineLengthScale = value;
                _isDirty = true;
                OnPropertyChanged();
            }
        }

        public string CorrectionFile
        {
            get { return _correctionFile; }
            set
            {
                _correctionFile = value;
                _isDirty = true;
                OnPropertyChanged();
            }
        }

        public double Z
        {
            get { return _z; }
            set
            {
                _z = value;
                _isDirty = true;
                OnPropertyChanged();
                UpdateConversionFactor();
            }
        }

        public double M
        {
            get { return _m; }
            set
            {
                _m = value;
                _isDirty = true;
                OnPropertyChanged();
            }
        }

        public double DeltaZ
        {
            get { return _deltaZ; }
            set
            {
                _deltaZ = value;
                _isDirty = true;
                OnPropertyChanged();
            }
        }

        private double _conversionFactor;
        public double ConversionFactor
        {
            get { return _conversionFactor; }
            set { _conversionFactor = value; OnPropertyChanged(); }
        }

        public double Radius
        {
            get { return _radius; }
            set
            {
                _radius = value;
                _isDirty = true;
                OnPropertyChanged();
            }
        }

        public bool SurroundingBox
        {
            get { return _surroundingBox; }
            set
            {
                _surroundingBox = value;
                _isDirty = true;
                OnPropertyChanged();
            }
        }

        public double BoxCrossRatio
        {
            get { return _boxCrossRatio; }
            set
            {
                _boxCrossRatio = value;
                _isDirty = true;
                OnPropertyChanged();
            }
        }


        public int Lines
        {
            get { return _lines; }
            set
            {
                // Even values are pushed one step further in the direction of the change, so the
                // count stays odd. With _lines at 11, setting 12 gives 12 + 1 = 13, and setting 10
                // gives 10 - 1 = 9. Odd values are stored as given.
                _lines = value % 2 == 0 ? value + Math.Sign(value - _lines) : value;
                _isDirty = true;
                OnPropertyChanged();
            }
        }


        public int Pulses
        {
            get { return _pulses; }
            set
            {
                _pulses = value;
                _isDirty = true;
                OnPropertyChanged();
            }
        }


        public int ZModeIndex
        {
            get { return _zModeIndex; }
            set
            {
                _zModeIndex = value;
                _isDirty = true;
                OnPropertyChanged();
                // ShowZ depends on the mode, so its binding is refreshed here too.
                OnPropertyChanged("ShowZ");
            }
        }

        public int MModeIndex
        {
            get { return _mModeIndex; }
            set
            {
                _mModeIndex = value;
                _isDirty = true;
                OnPropertyChanged();
            }
        }

        public bool IsMultiLayer => ZModeIndex == 1;

        public bool IsMultiMagnification => MModeIndex == 1;

        public int Rows
        {
            get => _rows;
            set
            {
                // _suspendUpdate stops the Columns setter from scaling Rows back in turn. Example:
                // with 3 rows and 4 columns, setting Rows to 6 makes Columns 4 * 6 / 3 = 8.
                // Setting Rows to 4 gives 16 / 3 = 5 after integer truncation.
                if (IsRatioLocked && !_suspendUpdate)
                {
                    _suspendUpdate = true;
                    // Columns is computed from the old _rows, so _rows must be assigned only after
                    // this block.
                    Columns = _columns * value / _rows;
                    _suspendUpdate = false;
                }
                _rows = value;
                _isDirty = true;
                OnPropertyChanged();
            }
        }

        public int Columns
        {
            get => _columns;
            set
            {
                // Mirror of the Rows setter: Rows is scaled from the old _columns before _columns
                // changes. From 3 rows and 4 columns, setting Columns to 8 makes Rows 3 * 8 / 4 =
                // 6.
                if (IsRatioLocked && !_suspendUpdate)
                {
                    _suspendUpdate = true;
                    Rows = _rows * value / _columns;
                    _suspendUpdate = false;
                }
                _columns = value;

                _isDirty = true;
                OnPropertyChanged();
            }
        }
       
        public string GridType
        {
            get { return _gridType; }
            set
            {
                _gridType = value;
                _isDirty = true;
                
                // Ramping options in the marking settings apply only to the 3D pattern, which is
                // the only kind that sets up ramping pens.
                usrMarkingSettings.ShowRamping = value == "3d";
                OnPropertyChanged();
                OnPropertyChanged("LabelMesurementVisible");
                // The conversion factor is computed only for the "3d" grid type, so switching type
                // may start or skip that update.
                UpdateConversionFactor();
            }
        }

        public bool CorrFileDirty { get; set; }
        private bool _labelAxesSmall = false;
        private bool _labelMeasurementPointsReduced = false;
        /// <summary>
        /// Maps an integer-truncated line length to the pen number created for it by SetRampingPen;
        /// generatePattern replaces it with an empty map for every 3D pattern.
        /// </summary>
        private Dictionary<int, int> _rampingMap;
        /// <summary>
        /// Remembers the layer count and Z range of the last built layer list, so createLayerGrid
        /// rebuilds it only when these change.
        /// </summary>
        private Tuple<int, double, double> _layersCreated;
        /// <summary>
        /// Same role as _layersCreated for the magnification list: count and maximum magnification.
        /// </summary>
        private Tuple<int, double> _magnificationsCreated;
        private bool _horzontal;

        public bool LabelAxes
        {
            get { return _labelAxes; }
            set { _labelAxes = value; _isDirty = true; OnPropertyChanged(); }
        }
        public bool LabelAxesSmall
        {
            get { return _labelAxesSmall; }
            set { _labelAxesSmall = value; _isDirty = true; OnPropertyChanged(); }
        }

        public bool LabelMeasurementPoints
        {
            get { return _labelMeasurementPoints; }
            set { _labelMeasurementPoints = value; _isDirty = true; OnPropertyChanged(); }
        }
        public bool LabelMeasurementPointsReduced
        {
            get { return _labelMeasurementPointsReduced; }
            set { _labelMeasurementPointsReduced = value; _isDirty = true; OnPropertyChanged(); }
        }

        public bool HighlightCenter
        {
            get { return _highlightCenter; }
            set { _highlightCenter = value; _isDirty = true; OnPropertyChanged(); }
        }
        public bool Truncate
        {
            get { return _truncate; }
            set { _truncate = value; _isDirty = true; OnPropertyChanged(); }
        }

        public FieldParameter FieldParameter
        {
            get { return _fieldParameter; }
            // Only TruncateVisible is notified, since it is the one derived property that reads
            // the field parameter.
            set { _fieldParameter = value; _isDirty = true; OnPropertyChanged("TruncateVisible"); }
        }

        public bool btnAbortEnable => !btnMarkEnable;
        public bool LabelMesurementVisible => true;
        /// <summary>
        /// Truncation to the subfield is offered only for custom or circular fields, and never when
        /// no field parameter is set.
        /// </summary>
        public bool TruncateVisible => FieldParameter != null && (FieldParameter.IsCustomField || FieldParameter.IsCircularField);
        /// <summary>
        /// A correction with a magnification axis adds the zoom factor to the marking confirmation
        /// text.
        /// </summary>
        public bool Is4D => FieldCorr.HasMagnificationAxis;

        private bool _laserArmed;
        public bool LaserArmed
        {
            get { return _laserArmed; }
            set { _laserArmed = value; _isDirty = true; OnPropertyChanged(); }
        }

        public PenSet PenSet
        {
            get => usrMarkingSettings.PenSet;
            set => usrMarkingSettings.PenSet = value;
        }

        public Action ResetTranformation
        {
            get;
            set;
        }

        private bool _suspendUpdate = false;
        private bool _showLayerSelection;

        public bool Horizontal
        {
            get => _horzontal;
            set
            {
                _horzontal = value;
                OnPropertyChanged();
            }
        }

        public bool ShowLayerSelection
        {
            get => _showLayerSelection;
            set
            {
                _showLayerSelection = value;
                OnPropertyChanged();
                OnPropertyChanged("ShowZ");
            }
        }
        /// <summary>
        /// The single Z input is shown only when there are several layers to choose from and the
        /// single-layer mode is active.
        /// </summary>
        public bool ShowZ => ShowLayerSelection && ZModeIndex == 0;

        #endregion

        /// <summary>
        /// Any change in the marking settings child control forces the next mark to rebuild the job
        /// with the new pen values.
        /// </summary>
        private void UsrMarkingSettings_ParameterChanged(object sender, EventArgs e) => _isDirty = true;

        private void createLayerGrid()
        {
            // The Z range is centred on the field, shifted by the negative Z offset. With
            // FieldSize.Z 10000 and offset 0 it spans -5000 to 5000.
            double zMin = -_fieldCorr.OpticalParam.FieldSize.Z / 2 - _fieldCorr.OpticalParam.FieldOffset.Z;
            double zMax = _fieldCorr.OpticalParam.FieldSize.Z / 2 - _fieldCorr.OpticalParam.FieldOffset.Z;

            // A 0.001 tolerance on the range bounds stops rounding noise from rebuilding the list
            // and dropping the user's checked and custom items.
            if (_layersCreated == null || _layersCreated.Item1 != _fieldCorr.Layers || Math.Abs(_layersCreated.Item2 - zMin) > 0.001 || Math.Abs(_layersCreated.Item3 - zMax) > 0.001)
            {
                _layersCreated = Tuple.Create(_fieldCorr.Layers, zMin, zMax);

                spLayers.Children.Clear();
                // Items are added from the highest layer index down, so the list shows the top
                // layer first, and the last item in Children has the lowest index.
                for (var i = _fieldCorr.Layers - 1; i >= 0; i--)
                {
                    var item = new Controls.LayerItem() { ZMin = zMin, ZMax = zMax, LayerIndex = i, LayerCount = _fieldCorr.Layers, IsLayerReadOnly = true };
                    // Checking or editing a layer can change the Z used for the conversion factor,
                    // so each item triggers a recompute.
                    item.Changed += (_, _) => UpdateConversionFactor();
                    spLayers.Children.Add(item);
                }
            }
            // With a single layer there is nothing to choose. Z is pinned to that layer's height
            // and the single-Z mode is forced, which also hides the layer list.
            if (_fieldCorr.Layers == 1)
            {
                Z = layerToHeight(0);
                ShowLayerSelection = false;
                ZModeIndex = 0;
            }
            else ShowLayerSelection = true;

            // Magnifications run from 1 to MaxMagnification; this list has no Changed hookup
            // because the conversion factor depends only on Z.
            if (_magnificationsCreated == null || _magnificationsCreated.Item1 != _fieldCorr.Magnifications || Math.Abs(_magnificationsCreated.Item2 - _fieldCorr.OpticalParam.MaxMagnification) > 0.001)
            {
                _magnificationsCreated = Tuple.Create(_fieldCorr.Magnifications, _fieldCorr.OpticalParam.MaxMagnification);

                spMagnifications.Children.Clear();
                for (var i = _fieldCorr.Magnifications - 1; i >= 0; i--)
                {
                    var item = new Controls.LayerItem() { ZMin = 1, ZMax = _fieldCorr.OpticalParam.MaxMagnification, LayerIndex = i, LayerCount = _fieldCorr.Magnifications, IsLayerReadOnly = true, Unit = "x"};
                    spMagnifications.Children.Add(item);
                }
            }
        }

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            double z = Z;
            if (IsMultiLayer)
            {
                // LastOrDefault over the list, which runs from the highest index down, picks the
                // lowest checked layer for the preview; the nullable cast turns "none checked"
                // into null rather than 0.
                var value = spLayers.Children.OfType<Controls.LayerItem>()
                    .Where(item => item.IsChecked)
                    .Select(item => (double?)item.GetValue())
                    .LastOrDefault();
                if (value == null)
                {
                    MessageBox.Show("Please select at least one layer.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                z = layerToHeight(value.Value);
            }
            var m = M;
            if (IsMultiMagnification)
            {
                var value = spMagnifications.Children.OfType<Controls.LayerItem>()
                    .Where(item => item.IsChecked)
                    .Select(item => (double?)item.GetValue())
                    .LastOrDefault();
                if (value == null)
                {
                    MessageBox.Show("Please select at least one magnification.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                // As with layers, the preview uses one checked magnification, the last one in the
                // list's order.
                m = magnificationToFactor(value.Value);
            }

            // The same checks are repeated in btnMark_Click; generatePattern itself only checks
            // the correction file, and throws instead of showing a message.
            if (Rows < 2 || Columns < 2)
            {
                MessageBox.Show("Number of columns/rows must be at least two.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (CorrectionFile == null && GridType == "3d")
            {
                MessageBox.Show("A correction file must be loaded to generate the correction pattern.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            generatePattern(z, m, true);
        }

        private double layerToHeight(double layer)
        {
            // One layer has no spacing, so its height is just the negated Z offset.
            if (_fieldCorr.Layers == 1) return -_fieldCorr.OpticalParam.FieldOffset.Z;

            var zMin = -_fieldCorr.OpticalParam.FieldSize.Z / 2 - _fieldCorr.OpticalParam.FieldOffset.Z;
            // Layers are spread evenly over the field depth. With FieldSize.Z 10000, offset 0 and
            // 3 layers: zMin = -5000, and layer 1 gives -5000 + 1 * 5000 = 0, layer 2 gives 5000.
            return zMin + layer * (_fieldCorr.OpticalParam.FieldSize.Z / (_fieldCorr.Layers - 1));
        }

        /// <summary>
        /// Maps a magnification index linearly onto 1..MaxMagnification. With MaxMagnification 3
        /// and 5 magnifications, index 2 gives 1 + 2 * 2 / 4 = 2.
        /// </summary>
        private double magnificationToFactor(double magnification) => 1 + magnification * (_fieldCorr.OpticalParam.MaxMagnification - 1) / (_fieldCorr.Magnifications - 1);

        private void generatePattern(double z, double m, bool updateUi)
        {
            // Throws rather than showing a message because this also runs on the marking
            // background task.
            if (CorrectionFile == null && GridType == "3d") { throw new InvalidOperationException("A correction file must be loaded to generate the correction pattern."); }
            // Cursor changes go through the dispatcher because the method is also called from the
            // marking task; the finally block restores the arrow even when building or rendering
            // throws.
            Application.Current.Dispatcher.Invoke(() => { Cursor = Cursors.Wait; });
            try
            {
                // Every call replaces Job with a new one, so a job captured earlier by the marking
                // loop is not changed by a later regeneration.
                Job = Marker.JobManager.CreateNewJob("Mark calibration pattern");
                Job.ScanControllers.Add(Controller);
                Job.Workspace = FieldSize;

                BaseMarkableVectorGraphic pattern = null;
                // The subfield is a rectangle centred on its offset. SubFieldSizeX 20000 with
                // OffsetX 1000 gives x from -9000 to 11000.
                var subFieldMin = new dvec2((-FieldParameter.SubFieldSizeX / 2) + FieldParameter.OffsetX, (-FieldParameter.SubFieldSizeY / 2) + FieldParameter.OffsetY);
                var subFieldMax = new dvec2(FieldParameter.SubFieldSizeX / 2 + FieldParameter.OffsetX, FieldParameter.SubFieldSizeY / 2 + FieldParameter.OffsetY);
                // A GridType not listed here adds no element, so the job and its preview stay
                // empty.
                switch (GridType)
                {
                    case "2d":
                        {
                            var test = new MarkableCalibrationGridPattern
                            {
                                PluginMetadata = { ShortLabel = "grid pattern" },
                                Width = FieldSize.x,
                                Height = FieldSize.y,
                                ZPosition = z,
                                GridPoints = new ivec2(Columns, Rows),
                                LabelGridPoints = LabelMeasurementPoints,
                                ReduceGridPointsLabels = LabelMeasurementPointsReduced,
                                LabelAxes = LabelAxes,
                                SmallAxesLabel = LabelAxesSmall,
                                UseSubfield = FieldParameter.UseSubField,
                                Subfield = new dvec2[] { subFieldMin, subFieldMax },
                                TruncateToSubfield = Truncate,
                                Magnification = m,
                                UseCircularField = _fieldParameter.IsCircularField
                            };
                            pattern = test;
                            // All 2D kinds share init2dPattern, which sets up the default pen and
                            // adds the element to the job.
                            init2dPattern(pattern, m);
                            break;
                        }
                    case "2dDrill":
                        {
                            var test = new MarkableCalibrationDrillPattern
                            {
                                PluginMetadata = { ShortLabel = "test pattern" },
                                Width = FieldSize.x,
                                Height = FieldSize.y,
                                ZPosition = z,
                                GridPoints = new ivec2(Columns, Rows),
                                LabelGridPoints = LabelMeasurementPoints,
                                ReduceGridPointsLabels = LabelMeasurementPointsReduced,
                                LabelAxes = LabelAxes,
                                SmallAxesLabel = LabelAxesSmall,
                                UseSubfield = FieldParameter.UseSubField,
                                Subfield = new dvec2[] { subFieldMin, subFieldMax },
                                TruncateToSubfield = Truncate,
                                Pulses = Pulses,
                                HighlightCenter = HighlightCenter,
                                Magnification = m,
                                UseCircularField = _fieldParameter.IsCircularField
                            };
                            pattern = test;
                            init2dPattern(pattern, m);
                            break;
                        }
                    case "2dCross":
                        {
                            var test = new MarkableCalibrationCrossPattern
                            {
                                PluginMetadata = { ShortLabel = "test pattern" },
                                Width = FieldSize.x,
                                Height = FieldSize.y,
                                ZPosition = z,
                                GridPoints = new ivec2(Columns, Rows),
                                LabelGridPoints = LabelMeasurementPoints,
                                ReduceGridPointsLabels = LabelMeasurementPointsReduced,
                                LabelAxes = LabelAxes,
                                SmallAxesLabel = LabelAxesSmall,
                                UseSubfield = FieldParameter.UseSubField,
                                Subfield = new dvec2[] { subFieldMin, subFieldMax },
                                TruncateToSubfield = Truncate,
                                Magnification = m,
                                SurroundingBox = SurroundingBox,
                                BoxCrossRatio = BoxCrossRatio,
                                UseCircularField = _fieldParameter.IsCircularField
                            };
                            pattern = test;
                            init2dPattern(pattern, m);
                            break;
                        }
                    case "2dCircle":
                        {
                            var test = new MarkableCalibrationCirclePattern
                            {
                                PluginMetadata = { ShortLabel = "test pattern" },
                                Width = FieldSize.x,
                                Height = FieldSize.y,
                                ZPosition = z,
                                GridPoints = new ivec2(Columns, Rows),
                                LabelGridPoints = LabelMeasurementPoints,
                                ReduceGridPointsLabels = LabelMeasurementPointsReduced,
                                LabelAxes = LabelAxes,
                                SmallAxesLabel = LabelAxesSmall,
                                UseSubfield = FieldParameter.UseSubField,
                                Subfield = new dvec2[] { subFieldMin, subFieldMax },
                                TruncateToSubfield = Truncate,
                                Magnification = m,
                                Radius = Radius,
                                UseCircularField = _fieldParameter.IsCircularField
                            };
                            pattern = test;
                            init2dPattern(pattern, m);
                            break;
                        }
                    case "3d":
                        {
                            // The 3D pattern is kept in _3dPattern because SetRampingPen adds its
                            // pens to this element's pen set while the pattern is being built.
                            _3dPattern = pattern = new MarkableCalibrationPattern3D
                            {
                                PluginMetadata = { ShortLabel = "test pattern" },
                                Width = FieldSize.x,
                                Height = FieldSize.y,
                                ZPosition = z,
                                LineSpacing = LineSpacing,
                                DeltaZ = DeltaZ,
                                GridPoints = new ivec3(Columns, Rows, Lines),
                                LabelGridPoints = LabelMeasurementPoints,
                                ReduceGridPointsLabels = LabelMeasurementPointsReduced,
                                LabelAxes = LabelAxes,
                                SmallAxesLabel = LabelAxesSmall,
                                CorrectionFile = CorrectionFile,
                                UseSubfield = FieldParameter.UseSubField,
                                Subfield = new dvec2[] { subFieldMin, subFieldMax },
                                TruncateToSubfield = Truncate,
                                UseCircularField = _fieldParameter.IsCircularField,
                                LineLengthScale = LineLengthScale,
                                Horizontal = Horizontal,
                                BiasDelay = usrMarkingSettings.Pen.JumpDelay.GetValueOrDefault(1000) / 0.6,
                                SetRampingPen = usrMarkingSettings.EnableRamping ? SetRampingPen : (Func<double, int>)null
                            };
                            // A fresh map per pattern keeps ramping pen numbers from one build
                            // from leaking into the next.
                            _rampingMap = new Dictionary<int, int>();

                            // The default pen for the 3D pattern is a copy with ramping switched
                            // off; ramped lines get their own pens from SetRampingPen.
                            var pen = new MarkerPen();
                            pen.CopyFrom(usrMarkingSettings.Pen);
                            pen.RampingMode = RampingMode.None;
                            pen.Color = Colors.Black;
                            pattern.MarkableConfiguration.MarkerProfile.PenSet.AddPen(Job.PenSet.DefaultPenNumber, pen);

                            Job.AddJobElement(pattern);
                            break;
                        }
                }

                // Rendering is skipped on the marking task, which calls this with false. The
                // preview is sized to fit beside the parameter panel: min(available width - 10,
                // panel height - 5).
                if (updateUi)
                {
                    int size = Math.Min((int)ActualWidth - (int)spParameters.ActualWidth - 10, (int)spParameters.ActualHeight - 5);
                    var img = _marker.JobManager.RenderAsImage(Job, size);
                    imgJobPreview.Source = img.Source;
                }
                // Cleared only when the build completed without throwing, so a failed build is
                // retried on the next mark.
                _isDirty = false;
            }
            finally
            {
                Application.Current.Dispatcher.Invoke(() => { Cursor = Cursors.Arrow; });
            }
        }

        /// <summary>
        /// Returns a pen for a line of the given length, creating one per distinct integer length.
        /// Lengths 1500.7 and 1500.2 share key 1500 and so the pen made for the first of them.
        /// </summary>
        private int SetRampingPen(double length)
        {
            int penIndex;
            if(_rampingMap.ContainsKey((int)length)) penIndex = _rampingMap[(int)length];
            else
            {
                // New pens are numbered after the highest one handed out, starting just above the
                // job's default pen number, so each length gets its own slot.
                penIndex = (_rampingMap.Any() ? _rampingMap.Values.Max() : Job.PenSet.DefaultPenNumber) + 1;
                _rampingMap[(int)length] = penIndex;

                var pen = new MarkerPen();
                pen.CopyFrom(usrMarkingSettings.Pen);
                pen.RampingMode = RampingMode.Custom;
                // Power ramps from the start over half the line length to MinPower, and the end
                // ramp mirrors it, so the two ramps meet at the middle of the line.
                pen.RampingStartSegments = new List<Tuple<double, double>>(2)
                {
                    new Tuple<double, double>(0.0, -1.0),
                    new Tuple<double, double>(length / 2, usrMarkingSettings.MinPower)
                };
                pen.RampingEndSegments = new List<Tuple<double, double>>(2)
                {
                    new Tuple<double, double>(0.0, -1.0),
                    new Tuple<double, double>(length / 2, usrMarkingSettings.MinPower)
                };
                pen.Color = Colors.Black;
                _3dPattern.MarkableConfiguration.MarkerProfile.PenSet.AddPen(penIndex, pen);
            }
            return penIndex;
        }

        private double LensTravelToBit(double lensTravelMetric)
        {
            // Scales a metric travel linearly so that the full LensTravel maps to 1048575. With
            // LensTravel 11000, a travel of 5500 gives 524287.5.
            return lensTravelMetric * 1048575.0 / LensTravel;
        }

        private void init2dPattern(BaseMarkableVectorGraphic pattern, double m)
        {
            // The pattern's own default pen receives the current marking pen, with zoom set to m
            // and applied synchronously.
            pattern.MarkableConfiguration.MarkerProfile.PenSet[Job.PenSet.DefaultPenNumber].CopyFrom(usrMarkingSettings.Pen);
            pattern.MarkableConfiguration.MarkerProfile.PenSet[Job.PenSet.DefaultPenNumber].ZoomFactor = m;
            pattern.MarkableConfiguration.MarkerProfile.PenSet[Job.PenSet.DefaultPenNumber].ZoomAsync = false;
            pattern.MarkableConfiguration.MarkerProfile.PenSet[Job.PenSet.DefaultPenNumber].Color = Colors.Black;

            Job.AddJobElement(pattern);
        }

        private void btnMark_Click(object sender, RoutedEventArgs e)
        {
            // Marking uses the correction file last saved to disk, so the user may cancel here to
            // save first.
            if (CorrFileDirty)
            {
                var result = MessageBox.Show("The correction file has unsaved changes. To send the modified correction file to the card, please save the file.\nOtherwise the pattern will be marked with the last saved file.",
                    "Unsaved changes.", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.Cancel)
                    return;
            }

            // A new source per mark, so an error cancel from a previous run does not block this
            // one; the error handler cancels whichever source is current.
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;
            // Layers are marked from the highest checked value down, while magnifications below
            // run in ascending order.
            var layersSelected = spLayers.Children.OfType<Controls.LayerItem>()
                    .Where(item => item.IsChecked)
                    .Select(item => item.GetValue())
                    .OrderByDescending(x => x)
                    .ToList();
            // Outside multi-layer mode the checked items are ignored and one pass uses Z; in
            // multi-layer mode an empty selection stops here.
            int layers = IsMultiLayer ? layersSelected.Count : 1;
            if (layers == 0)
            {
                MessageBox.Show("Please select at least one layer.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            var magnificationsSelected = spMagnifications.Children.OfType<Controls.LayerItem>()
                    .Where(item => item.IsChecked)
                    .Select(item => (double)item.GetValue())
                    .OrderBy(x => x)
                    .ToList();
            int magnifications = IsMultiMagnification ? magnificationsSelected.Count : 1;
            if (magnifications == 0)
            {
                MessageBox.Show("Please select at least one magnification.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (Rows < 2 || Columns < 2)
            {
                MessageBox.Show("Number of columns/rows must be at least two.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (CorrectionFile == null && GridType == "3d")
            {
                MessageBox.Show("A correction file must be loaded to generate the correction pattern.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Builds and previews the job on the UI thread before any marking, so a pattern that
            // fails to build throws here rather than on the task.
            if (_isDirty)
                generatePattern(Z, M, true);

            ResetTranformation?.Invoke();

            // The loop runs off the UI thread so the window stays usable; dialogs and cursor
            // changes are marshalled back through the dispatcher.
            Task.Factory.StartNew(() =>
            {
                Task markTask = null;
                try
                {
                    for (int i = 0; i < layers; i++)
                    {
                        // In multi-layer mode each layer sets _isDirty, so generatePattern
                        // rebuilds the job at that layer's height.
                        double z = Z;
                        if (IsMultiLayer)
                        {
                            var layer = layersSelected[i];
                            z = layerToHeight(layer);
                            _isDirty = true;
                        }

                        for (var j = 0; j < magnifications; j++)
                        {
                            var m = M;
                            if (IsMultiMagnification)
                            {
                                var magnification = magnificationsSelected[j];
                                m = magnificationToFactor(magnification);
                                _isDirty = true;
                            }

                            // Waiting for the previous mark task before the next dialog means only
                            // one job runs at a time, and a cancel raised during that run is seen
                            // just below.
                            markTask?.Wait();
                            if (_cancellationToken.IsCancellationRequested)
                                return;
                            var magnificationMsg = Is4D ? $",  Zoom: {m:N2} x" : ""; 
                            // Z is shown divided by 1000 with the "mm" label; with z = 2500 the
                            // dialog reads "Z: 2.50 mm".
                            var result = Application.Current.Dispatcher.Invoke(() => MessageBox.Show(Application.Current.MainWindow, $"Pattern will be marked for Z: {z/1000:N2} mm{magnificationMsg}",
                            "Mark Calibration Pattern", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation));
                            if (result == MessageBoxResult.Cancel)
                                return;

                            if (_isDirty)
                                generatePattern(z, m, false);

                            // The job is captured before the inner task starts, so a later
                            // regeneration replacing Job cannot change what this task runs.
                            var job = Job;
                            // Raised before the run and again in the finally block, so the buttons
                            // return to their idle state even when the job fails.
                            LaserActivated?.Invoke(this, new LaserEventArgs(true));
                            markTask = Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    // The job runs with the on-host executor, and the wait ties
                                    // the inner task's lifetime to the whole run, so markTask.Wait
                                    // above blocks until marking ends.
                                    Marker.JobManager.RunAsync(job, typeof(OBNELIN.Marker.InternalPlugin.JobExecutors.OnHostJobExecutor)).Wait();
                                }
                                catch (Exception ex)
                                {
                                    showException(ex);
                                }
                                finally
                                {
                                    LaserActivated?.Invoke(this, new LaserEventArgs(false));
                                }
                            });
                            // Forces a rebuild on the next pass, which keeps every layer, and
                            // every magnification within it, marked with its own job.
                            if (IsMultiLayer)
                                _isDirty = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    showException(ex);
                }
                try
                {
                    // Errors from the last run were already reported inside its task, so only
                    // completion matters here.
                    markTask?.Wait();
                }
                catch { }
                // Laser configuration is re-sent once the whole marking run has finished or
                // thrown.
                _controller.UpdateConfiguration(OBNELIN.Marker.Device.ScanController.BaseScanController.ConfigurationType.Laser);
            }, _cancellationToken);

        }

        private void showException(Exception e)
        {
            var msg = "The following error has occurred:\n";
            while (e != null)
            {
                // An abort anywhere in the inner exception chain is treated as a user action, and
                // no dialog is shown.
                if (e is OBNELIN.Marker.Common.ExecutionAbortedException) return;
                // The message lists every exception in the chain, from the outermost one inward.
                msg += "\n" + e.Message;
                e = e.InnerException;
            }
            MessageBox.Show(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private void btnMeasure_Click(object sender, RoutedEventArgs e)
        {
            // Checked layers and magnifications are passed in ascending order; the counts passed
            // are at least 1, so single-value setups still get one layer and one magnification.
            double[] layers = spLayers.Children.OfType<Controls.LayerItem>()
                .Where(item => item.IsChecked)
                .Select(item => item.GetValue())
                    .OrderBy(x => x)
                .ToArray();
            double[] magnifications = spMagnifications.Children.OfType<Controls.LayerItem>()
                .Where(item => item.IsChecked)
                .Select(item => item.GetValue())
                .OrderBy(x => x)
                .ToArray();
            // A 3D grid produces a distortion table, and the other kinds produce measurement-point
            // tables.
            NewTable?.Invoke(this, new NewTableEventArgs(Rows, Columns, Math.Max(1,layers.Length), Math.Max(1,magnifications.Length), layers, magnifications, true, GridType == "3d" ? OBNELIN.Marker.Corrections.MeasurementTable.MeasurementType.Distortion : OBNELIN.Marker.Corrections.MeasurementTable.MeasurementType.MeasurementPoints, DeltaZ));
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves both "select all" buttons; the sender decides which list is
            // affected, and any other sender falls back to the magnification list.
            var spList = ReferenceEquals(sender, btnSelectAll) ? spLayers : spMagnifications;
            foreach (Controls.LayerItem item in spList.Children)
                item.IsChecked = true;
        }

        private void btnDeselectAll_Click(object sender, RoutedEventArgs e)
        {
            var spList = ReferenceEquals(sender, btnDeselectAll) ? spLayers : spMagnifications;
            foreach (Controls.LayerItem item in spList.Children)
                item.IsChecked = false;
        }

        private void btnCustom_Click(object sender, RoutedEventArgs e)
        {
            // Custom items are editable entries added to either list. A layer gets the field's Z
            // range with its value starting at the top, and a magnification gets
            // 1..MaxMagnification with its value starting at 1000.0.
            var isLayer = sender == btnCustomLayer;

            double min = isLayer ? -_fieldCorr.OpticalParam.FieldSize.Z / 2 - _fieldCorr.OpticalParam.FieldOffset.Z : 1;
            double max = isLayer ? _fieldCorr.OpticalParam.FieldSize.Z / 2 - _fieldCorr.OpticalParam.FieldOffset.Z : _fieldCorr.OpticalParam.MaxMagnification;
            var d = isLayer ? max : 1000.0;
            
            Controls.LayerItem item = new Controls.LayerItem()
            {
                ZMin = min,
                ZMax = max,
                LayerCount = isLayer ? _fieldCorr.Layers : _fieldCorr.Magnifications, 
                Unit = isLayer ? "mm" : "x",
                IsChecked = true,
                Z = d,
                IsLayerReadOnly = false
            };
            if(isLayer)
                item.Changed += (_, _) => UpdateConversionFactor();

            var spList = isLayer ? spLayers : spMagnifications;
            spList.Children.Add(item);
        }


        protected void OnPropertyChanged([CallerMemberName] String propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void btnAbort_Click(object sender, RoutedEventArgs e)
        {
            // Passing false to AbortExecution ends the current job; any remaining layers still
            // reach their confirmation dialog unless the resulting error cancels the run.
            Controller.AbortExecution(false);
        }

        private void tglArmLaser_Click(object sender, RoutedEventArgs e)
        {
            // The pointer is switched off before arming and switched back on only after disarming,
            // so the two are never active together.
            if (LaserArmed)
            {
                Controller.LaserController.EnablePointer(false);
                Controller.LaserController.ArmLaser(true);
            }
            else
            {
                Controller.LaserController.ArmLaser(false);
                Controller.LaserController.EnablePointer(true);
            }
        }

        private static bool IsTextAllowed(string text)
        {
            // Matches any run of non-digit characters, so signs, decimal points and spaces are all
            // rejected.
            var regex = new System.Text.RegularExpressions.Regex("[^0-9]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        private void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed text before it reaches the box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void UpdateConversionFactor()
        {
            // Only the 3D pattern uses the Z conversion, and it needs a correction with more than
            // one row.
            if (GridType == "3d" && _fieldCorr?.Rows > 1)
            {
                double z = Z;
                if (IsMultiLayer)
                {
                    // Uses the same lowest checked layer as the preview; with none checked, Z is
                    // used.
                    var value = spLayers.Children.OfType<Controls.LayerItem>()
                        .Where(item => item.IsChecked)
                        .Select(item => (double?)item.GetValue())
                        .LastOrDefault();
                    if (value != null)
                        z = layerToHeight(value.Value);
                }

                // The factor is looked up at z plus the Z offset, which removes the offset that
                // layerToHeight subtracted.
                var factor = _fieldCorr.GetApproximateConversionFactorZ(z + _fieldCorr.OpticalParam.FieldOffset.Z);
                // Written to the field directly, so no change notification is raised for
                // ConversionFactor; the visible result comes from the converter scale set next.
                _conversionFactor = 1 / factor;
                OnConversionChanged(null, null);
            }
        }
        private void OnConversionChanged(object sender, SelectionChangedEventArgs e)
        {
            ScaleConverter cfc = this.Resources["LtmConverter"] as ScaleConverter;

            // With focus selected, the scale is the conversion factor; otherwise it is LensTravel
            // / 1048575. Either is multiplied by 0.001, so LensTravel 11000 gives about 1.049e-5.
            cfc.Scale = ((cbiFocus.IsSelected ? _conversionFactor : (LensTravel / 1048575.0)) * 0.001);
            // The converter does not notify by itself, so raising DeltaZ makes the bound value
            // re-run through the new scale.
            OnPropertyChanged("DeltaZ");
        }

    }
}
