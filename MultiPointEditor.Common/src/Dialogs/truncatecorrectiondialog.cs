/*
 * Lets the user choose a box-shaped sub-region of a field and a target grid of columns, rows and
 * layers. Size and Offset come from the caller's field parameters. Edits to the Min and Max
 * corners flow back into them through PointChanged, and a preview canvas mirrors the X/Y result.
 * OK accepts only a square X/Y footprint.
 */
using System;
using System.Windows;
using GlmSharp;
using OBNELIN.Marker.Corrections;
using OBNELIN.Shared;
using OBNELIN.Shared.GUI;

namespace MultiPointEditor.Common.Dialogs
{
    using System.Windows.Controls;
    
    /// <summary>
    /// Interaction logic for TruncateCorrectionDialog.xaml
    /// </summary>
    public partial class TruncateCorrectionDialog
    {
        private ivec3 _dimensions;

        public BindablePoint Size { get; set; }

        public BindablePoint Offset { get; set; }

        public BindablePoint Min { get; set; }

        public BindablePoint Max { get; set; }

        public BindablePoint FieldMin { get; set; }

        public BindablePoint FieldMax { get; set; }

        public bool IsCalibrated { get; set; }

        public ivec3 Dimensions
        {
            get => _dimensions;
            // Writes into the point-count boxes, so it only works once InitializeComponent has
            // created them, that is, after construction.
            set
            {
                _dimensions = value;
                tbTargetColumns.PointCount = value.x;
                tbTargetRows.PointCount = value.y;
                tbTargetLayers.PointCount = value.z;
            }
        }

        public TruncateCorrectionDialog(FieldParameter fieldParameter, double fieldSizeZ, double zOffset)
        {
            Size = new BindablePoint(fieldParameter.SubFieldSizeX, fieldParameter.SubFieldSizeY, fieldSizeZ) {LockXyRatio = true};
            // Z offset is the negated zOffset, so the Z range uses the same sign as FieldMin and
            // FieldMax.
            Offset = new BindablePoint(fieldParameter.OffsetX, fieldParameter.OffsetY, -zOffset);
            // Corners are Offset ± Size/2; for example, size 10 at offset 0 gives Min -5 and Max
            // 5.
            Min = new BindablePoint(Offset - Size / 2);
            Max = new BindablePoint(Offset + Size / 2);

            FieldMin = new BindablePoint(-fieldParameter.FieldSizeX / 2, -fieldParameter.FieldSizeY / 2, -fieldParameter.FieldSizeZ / 2 - zOffset);
            FieldMax = new BindablePoint(fieldParameter.FieldSizeX / 2, fieldParameter.FieldSizeY / 2, fieldParameter.FieldSizeZ / 2 - zOffset);

            // Set before InitializeComponent so bindings find their source when the XAML loads.
            DataContext = this;

            InitializeComponent();

            // The preview gets its own FieldParameter instance, forced to a non-circular field
            // with a sub-field shown.
            var newFieldParameter = new FieldParameter();
            newFieldParameter.CopyFrom(fieldParameter);

            newFieldParameter.IsCircularField = false;
            newFieldParameter.UseSubField = true;

            cvsSubField.FieldParameter = newFieldParameter;

            // Subscribed last, so setting the initial corners never triggers a recalculation.
            Min.PointChanged += PointChanged;
            Max.PointChanged += PointChanged;
        }

        private void PointChanged()
        {
            // Min (-5,-3) and Max (5,3) give Size (10,6) and Offset (0,0). Only X and Y reach the
            // canvas.
            Size.CopyFrom(Max - Min);
            Offset.CopyFrom(Min + Size / 2);

            cvsSubField.FieldParameter.SubFieldSizeX = Size.X;
            cvsSubField.FieldParameter.SubFieldSizeY = Size.Y;
            cvsSubField.FieldParameter.OffsetX = Offset.X;
            cvsSubField.FieldParameter.OffsetY = Offset.Y;
        }

        

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            _dimensions = new ivec3(tbTargetColumns.PointCount, tbTargetRows.PointCount, tbTargetLayers.PointCount);

            // A 0.1 tolerance lets X 10 and Y 10.05 pass. Confirming resets the corners, which
            // fires PointChanged, but the dialog stays open for a second OK. Sizes are divided by
            // 1000 so they display in mm.
            if (Math.Abs(Size.X - Size.Y) > 0.1)
            {
                var newSize = Math.Max(Size.X, Size.Y);
                var result = MessageBox.Show($"Truncated field must be squared.\nSet size to (x={newSize/1000.0}, y={newSize/1000.0}, z={Size.Z/1000.0} mm)?", 
                    "Correction file not squared", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK)
                {
                    var newSizeSet = new dvec3(newSize, newSize, Size.Z);
                    var offset = Offset.ToDvec3();

                    Min.CopyFrom(offset - newSizeSet / 2);
                    Max.CopyFrom(offset + newSizeSet / 2);
                }
            }
            else
            {
                DialogResult = true;
            }
        }

        /// <summary>
        /// Places the box against the field's top in Z; field depth 20 and box depth 6 give
        /// Offset.Z 7. Only Offset changes.
        /// </summary>
        private void OnAlignTop(object sender, RoutedEventArgs e) => Offset.Z = (cvsSubField.FieldParameter.FieldSizeZ - Size.Z) / 2;

        private void OnAlignCenter(object sender, RoutedEventArgs e) => Offset.Z = 0;

        private void OnAlignBottom(object sender, RoutedEventArgs e) => Offset.Z = -(cvsSubField.FieldParameter.FieldSizeZ - Size.Z) / 2;
    }
}
