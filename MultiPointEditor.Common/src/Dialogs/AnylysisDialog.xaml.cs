/*
 * Shows the extremes and speed limits of a FieldCorrection table. Assigning FieldCorrection scans
 * every grid entry for each axis's minimum and maximum, fills the bound collections and axis
 * labels, then computes the speed limits. The dialog is its own DataContext, and SetProperty
 * raises PropertyChanged so bindings refresh. Changing MaxAxisSpeedXY or MaxAxisSpeedZ recomputes
 * the dependent limits through FieldCorrection, so FieldCorrection must be assigned before either
 * axis speed changes. The unit combo box rescales the stored raw extremes into the displayed
 * collections.
 */
using MultiPointEditor.Common.Controls;
using OBNELIN.Marker.Corrections;
using OBNELIN.Shared;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace MultiPointEditor.Common.Dialogs
{
    /// <summary>
    /// Interaction logic for AnylysisDialog.xaml
    /// </summary>
    public partial class AnylysisDialog : MetroDialog, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both the store and the notification are skipped when the value is equal, so a binding
        /// that writes back the same value raises no extra event.
        /// </summary>
        internal void SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
            {
                return;
            }
            storage = value;
            RaisePropertyChanged(propertyName);
        }

        internal void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public double MaxMagnificationSpeed
        {
            get => _maxMagnificationSpeed;
            set => SetProperty(ref _maxMagnificationSpeed, value);
        }

        public double MaxHorizontalSpeed
        {
            get => _maxHorizontalSpeed;
            set => SetProperty(ref _maxHorizontalSpeed, value);
        }

        public double MaxHorizontalSpeedZ
        {
            get => _maxHorizontalSpeedZ;
            set => SetProperty(ref _maxHorizontalSpeedZ, value);
        }

        public double MaxVerticalSpeed
        {
            get => _maxVerticalSpeed;
            set => SetProperty(ref _maxVerticalSpeed, value);
        }

        /// <summary>
        /// These defaults feed the first limit computation that Initialize runs when
        /// FieldCorrection is assigned.
        /// </summary>
        private double _maxAxisSpeedZ = 0.9;
        private double _maxAxisSpeedXY = 50;
        public double MaxAxisSpeedXY
        {
            get => _maxAxisSpeedXY;
            set
            {
                // The limits are recomputed even when SetProperty found the value unchanged. XY
                // feeds both horizontal limits but not the magnification limit.
                SetProperty(ref _maxAxisSpeedXY, value);
                UpdateProcessingSpeed();
                UpdateProcessingSpeedZ();
            }
        }

        public double MaxAxisSpeedZ
        {
            get => _maxAxisSpeedZ;
            set
            {
                // Z feeds the magnification limit, the horizontal limit with Z motion and the
                // vertical limit, but not the XY-only horizontal limit.
                SetProperty(ref _maxAxisSpeedZ, value);
                UpdateMagnificationSpeed();
                UpdateProcessingSpeedZ();
            }
        }

        public bool HasZoom
        {
            get => _hasZoom;
            set => SetProperty(ref _hasZoom, value);
        }

        public bool HasLayers
        {
            get => _hasLayers;
            set => SetProperty(ref _hasLayers, value);
        }

        /// <summary>
        /// These hold one entry per axis in the currently selected unit. _minValues and _maxValues
        /// keep the raw values they are derived from.
        /// </summary>
        public ObservableCollection<double> MinValues { get; set; } = new ObservableCollection<double>();
        public ObservableCollection<double> MaxValues { get; set; } = new ObservableCollection<double>();
        public ObservableCollection<string> AxesLabel { get; set; } = new ObservableCollection<string> { "X", "Y", "Z" };

        private FieldCorrection _fieldCorrection;
        public FieldCorrection FieldCorrection
        {
            get => _fieldCorrection;
            set
            {
                // Setting this runs the full scan in Initialize, which appends to the collections
                // and labels.
                _fieldCorrection = value;
                Initialize();
            }
        }

        double[] _minValues;
        double[] _maxValues;
        private double _maxMagnificationSpeed;
        private bool _hasZoom;
        private double _maxHorizontalSpeed;
        private double _maxHorizontalSpeedZ;
        private double _maxVerticalSpeed;
        private bool _hasLayers;

        public AnylysisDialog()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void Initialize()
        {
            // Seeding with MaxValue and MinValue lets the first sample replace them. If
            // Magnifications, Layers, Rows or Columns is zero, no sample is read and the seeds
            // stay.
            _minValues = new double[_fieldCorrection.Axes];
            _maxValues = new double[_fieldCorrection.Axes];
            for (int axis = 0; axis < _fieldCorrection.Axes; axis++)
            {
                _minValues[axis] = double.MaxValue;
                _maxValues[axis] = double.MinValue;
            }
            for (int magnification = 0; magnification < FieldCorrection.Magnifications; magnification++)
            {
                for (int layer = 0; layer < FieldCorrection.Layers; layer++)
                {
                    for (int x = 0; x < FieldCorrection.Rows; x++)
                    {
                        for (int y = 0; y < FieldCorrection.Columns; y++)
                        {
                            for (int axis = 0; axis < _fieldCorrection.Axes; axis++)
                            {
                                // The indexer is addressed as axis, magnification, layer, row,
                                // column. Each axis keeps its extreme over all of the other four.
                                _minValues[axis] = Math.Min(_minValues[axis], FieldCorrection[axis, magnification, layer, x, y]);
                                _maxValues[axis] = Math.Max(_maxValues[axis], FieldCorrection[axis, magnification, layer, x, y]);
                            }
                        }
                    }
                }
            }

            MinValues.AddRange(_minValues);
            MaxValues.AddRange(_maxValues);
            // HasLayers is only ever set to true here, for tables with more than one layer.
            if (FieldCorrection.Layers > 1)
                HasLayers = true;
            if (FieldCorrection.HasMagnificationAxis)
            {
                // Extra labels are appended after X, Y and Z in the order zoom, sensor, auxiliary.
                // Only the magnification axis turns on HasZoom.
                AxesLabel.Add("ZoomZ");
                HasZoom = true;
            }
            if (FieldCorrection.HasSensorAxis)
                AxesLabel.Add("SensorZ");
            if (FieldCorrection.HasAuxiliaryAxis)
                AxesLabel.Add("AuxZ");

            UpdateMagnificationSpeed();
            UpdateProcessingSpeed();
            UpdateProcessingSpeedZ();
        }

        private void UpdateMagnificationSpeed()
        {
            MaxMagnificationSpeed = FieldCorrection.GetMagnificationSpeedLimt(MaxAxisSpeedZ);
        }

        private void UpdateProcessingSpeed()
        {
            MaxHorizontalSpeed = FieldCorrection.GetHorizontalSpeedLimit(MaxAxisSpeedXY, null);
        }

        private void UpdateProcessingSpeedZ()
        {
            // Passing MaxAxisSpeedZ gives the horizontal limit when Z also moves.
            // UpdateProcessingSpeed passes null for the XY-only case.
            MaxHorizontalSpeedZ = FieldCorrection.GetHorizontalSpeedLimit(MaxAxisSpeedXY, MaxAxisSpeedZ);
            MaxVerticalSpeed = FieldCorrection.GetVerticalSpeedLimit(MaxAxisSpeedZ);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void cmbUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This method is wired early.
            if (cbiBit20 == null || cbiPercent == null || cbiMargin == null)
                return;

            // Percent and margin share the divisor 10485.75, the 20-bit choice keeps raw values,
            // and any other selection divides by 16. For example, a raw 31457.25 shows as 3 in
            // percent, 31457.25 in 20-bit and about 1966.08 otherwise.
            double scale = cbiPercent.IsSelected || cbiMargin.IsSelected ? 10485.75 : cbiBit20.IsSelected ? 1 : 16;
            // Each switch rebuilds from the raw arrays, so repeated unit switches never compound
            // the scaling.
            MinValues.Clear();
            MaxValues.Clear();
            // Margin shows the distance to ±50. A scaled minimum of -3 becomes -47, and a scaled
            // maximum of 3 becomes 47.
            MinValues.AddRange(_minValues.Select(x => cbiMargin.IsSelected ? -50.0 - x / scale : x / scale));
            MaxValues.AddRange(_maxValues.Select(x => cbiMargin.IsSelected ? 50.0 - x / scale : x / scale));
        }
    }
}
