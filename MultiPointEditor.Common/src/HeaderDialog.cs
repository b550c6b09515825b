/*
 * Shows the header of an optical correction for viewing or editing, and hands back the edited
 * values. The constructor wraps the given OpticalParameters in a HeaderUI view model bound as
 * DataContext and remembers the starting Z offset. Outside internal mode it also lists the
 * metadata as label rows. OK raises DialogSuccess before the window closes, so a handler can call
 * GetResult. GetResult writes the edits back, filters the metadata and shifts the working-distance
 * entry by any Z offset change.
 */
using MahApps.Metro.Controls;
using OBNELIN.Marker;
using OBNELIN.Marker.Corrections;
using OBNELIN.Marker.JobElement;
using OBNELIN.SPICE3;
using OBNELIN.SPICE3.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace MultiPointEditor.Common
{
    /// <summary>
    /// Interaction logic for HeaderDialog.xaml
    /// </summary>
   
    public partial class HeaderDialog 
    {
        /// <summary>
        /// Raised only by the OK button, just before closing. Cancel closes without it, so
        /// subscribers use it as the cue to read GetResult.
        /// </summary>
        public event EventHandler DialogSuccess;
       
        public HeaderDialog(OpticalParameters opticalParams, string extraInfo, Dictionary<string, string> metaData, bool internalMode)          
		{
			InitializeComponent();

			var vm = new HeaderUI(opticalParams)
			{
				ExtraInfo = extraInfo,
				MetaData = new ObservableCollection<MetaDataViewModel>(metaData.Select(x => new MetaDataViewModel() { Key = x.Key, Value = x.Value})),
				IsReadOnly = !internalMode,
				ShowWavelength = internalMode || opticalParams.Wavelength > 0,
			};

			DataContext = vm;

			// Kept as a plain double so GetResult can still measure the user's Z change after
			// Update replaces FieldOffset.
			_initialZOffset = opticalParams.FieldOffset.Z;

			if (!internalMode)
            {
                // In read-only mode each pair, sorted by key, becomes a new Auto-height row of two
                // labels. The key goes in column 0 and the value in column 1, after any rows the
                // grid already has.
                foreach (var item in metaData.OrderBy(x => x.Key))
                {
                    var row = tblProperties.RowDefinitions.Count;
                    tblProperties.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = System.Windows.GridLength.Auto });

                    var key = new System.Windows.Controls.Label()
                    {
                        Content = item.Key,
                    };
                    System.Windows.Controls.Grid.SetRow(key, row);
                    tblProperties.Children.Add(key);

                    var value = new System.Windows.Controls.Label()
                    {
                        Content = item.Value
                    };
                    System.Windows.Controls.Grid.SetRow(value, row);
                    System.Windows.Controls.Grid.SetColumn(value, 1);
                    tblProperties.Children.Add(value);
                }
            }
        }

        double _initialZOffset;

        public (OpticalParameters opticalParams, string extraInfo, Dictionary<string, string> metaData) GetResult()
        {
            var vm = DataContext as HeaderUI;

            // Copies the bound field size and Z offset into OpticalParams before anything reads
            // them.
            vm.Update();

            var metaDataResult = new Dictionary<string, string>();
            // Entries with a blank key are dropped. If the edited list repeats a key, the later
            // entry wins.
            foreach (var item in vm.MetaData)
            {
                if (!string.IsNullOrWhiteSpace(item.Key))
                    metaDataResult[item.Key] = item.Value;
            }

            // The working distance moves by the Z change divided by 1000: initial Z 0, edited Z
            // 500 and stored "12.5" give "13". The base always comes from the metadata list, so a
            // second call does not add the change twice. AllowDecimalPoint takes no sign, and a
            // missing or unparsable entry counts as 0.
            if (vm.OpticalParams.FieldOffset.Z != _initialZOffset) 
            {
                var deltaZ = vm.OpticalParams.FieldOffset.Z - _initialZOffset;
                if (!metaDataResult.TryGetValue("Z0 to working distance [mm]", out string strDistance) || 
                    !double.TryParse(strDistance, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out double distance))
                    distance = 0;
                distance += deltaZ / 1000;
                metaDataResult["Z0 to working distance [mm]"] = distance.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            return (vm.OpticalParams, vm.ExtraInfo, metaDataResult);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogSuccess?.Invoke(this, new EventArgs());
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) => Close();
        
        /// <summary>
        /// Copies editable values out of OpticalParameters on construction and writes them back
        /// only when Update is called.
        /// </summary>
        public class HeaderUI
        {
            public OpticalParameters OpticalParams { get; }

            public double FieldSizeX { get; set; }
            public double FieldSizeY { get; set; }
            public double FieldSizeZ { get; set; }

            public double OffsetZ { get; set; }
            public string LayersX { get; set; }
            public string LayersY { get; set; }
            public string LayersZ { get; set; }
            public string LayersM { get; set; }

            public string ExtraInfo { get; set; }

            /// <summary>
            /// The axis flags are recomputed from HeadFormat on every read.
            /// </summary>
            public bool ZoomAxisEnabled
            {
                get
                {
                    var headFormat = OpticalParams.HeadFormat;
                    return ScannerConfig.HasOpticalZoom(headFormat);
                }
            }
            public bool CameraAxisEnabled
            {
                get
                {
                    var headFormat = OpticalParams.HeadFormat;
                    return ScannerConfig.IsExtended(headFormat);
                }
            }
            public bool AuxAxisEnabled
            {
                get
                {
                    var headFormat = OpticalParams.HeadFormat;
                    return ScannerConfig.HasAuxiliary(headFormat);
                }
            }

            public bool IsReadOnly { get; set; }
            public int BorderThickness => IsReadOnly ? 0 : 1;

            public ObservableCollection<MetaDataViewModel> MetaData { get; set; }
            public bool ShowWavelength { get; set; }

            public HeaderUI(OpticalParameters opticalParams)
            {
                OpticalParams = opticalParams;

                FieldSizeX = opticalParams.FieldSize.X;
                FieldSizeY = opticalParams.FieldSize.Y;
                FieldSizeZ = opticalParams.FieldSize.Z;

                OffsetZ = opticalParams.FieldOffset.Z;

                // Each layer setting is shown as "L" followed by its layer count.
                LayersX = "L" + opticalParams.XLayers.ToLayerCount().ToString();
                LayersY = "L" + opticalParams.YLayers.ToLayerCount().ToString();
                LayersZ = "L" + opticalParams.ZLayers.ToLayerCount().ToString();
                LayersM = "L" + opticalParams.MLayers.ToLayerCount().ToString();
            }

            public void Update()
            {               
                OpticalParams.FieldSize = new Point3D(FieldSizeX, FieldSizeY, FieldSizeZ);

                // X and Y of the offset are kept from the current parameters, and Z comes from the
                // edited OffsetZ.
                OpticalParams.FieldOffset = new Point3D(OpticalParams.FieldOffset.X, OpticalParams.FieldOffset.Y, OffsetZ);
            }
        }

        /// <summary>
        /// Editable row whose key may be blank or repeated; GetResult sorts that out.
        /// </summary>
        public class MetaDataViewModel
        {
            public string Key { get; set; }
            public string Value { get; set; }            
        }
    }

   
}
