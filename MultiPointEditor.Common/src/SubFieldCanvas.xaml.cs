/*
 * User control that draws a field and its sub-field as a scaled rectangle or ellipse, taking its
 * figures from a FieldParameter kept as its DataContext. The setter moves the property-change
 * subscription from the old parameter to the new one and lays the shapes out once right away.
 * After that, any change on the parameter redraws the shapes.
 */
using OBNELIN.Marker.Corrections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MultiPointEditor.Common {
    /// <summary>
    /// Interaction logic for SubFieldCanvas.xaml
    /// </summary>
    public partial class SubFieldCanvas : UserControl {
        public OBNELIN.Marker.Corrections.FieldParameter FieldParameter {
            get { return DataContext as FieldParameter; }
            set {
                var oldParameter = FieldParameter;
                if (oldParameter != null) oldParameter.PropertyChanged -= fieldParameter_PropertyChanged;
                DataContext = value;
                if (value != null) {
                    value.PropertyChanged += fieldParameter_PropertyChanged;
                    fieldParameter_PropertyChanged(value, null);
                }
            }
        }

        private void fieldParameter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            var fp = sender as FieldParameter;
            // Canvas and field height keep the field's aspect ratio against 100 units of width,
            // e.g. FieldSizeX 100000 and FieldSizeY 50000 give 50; sub-field sizes are the same
            // fractions of the field rectangle.
            rectField.Height = canvas.Height = (100 * fp.FieldSizeY / fp.FieldSizeX);
            ellipseSubfield.Width = rectSubfield.Width = rectField.Width * fp.SubFieldSizeX / fp.FieldSizeX;
            ellipseSubfield.Height = rectSubfield.Height = rectField.Height * fp.SubFieldSizeY / fp.FieldSizeY;
            // The sub-field shape is centred in the field, then moved by its offset scaled by 100
            // divided by the field size on each axis.
            xformSubEllipse.Matrix = xformSub.Matrix = new Matrix(1.0, 0, 0, 1.0, 
                100 * fp.OffsetX / fp.FieldSizeX + (rectField.Width - rectSubfield.Width) / 2,
                 100 * fp.OffsetY / fp.FieldSizeY + (rectField.Height - rectSubfield.Height) / 2);
            // At most one shape shows: the rectangle for a rectangular sub-field, the ellipse for
            // a circular one, and neither when sub-fields are off.
            rectSubfield.Visibility = fp.UseSubField & ! fp.IsCircularField ?Visibility.Visible : Visibility.Collapsed;
            ellipseSubfield.Visibility= fp.UseSubField &  fp.IsCircularField ?Visibility.Visible : Visibility.Collapsed;
        }

        public SubFieldCanvas() {
            InitializeComponent();
        }
    }
}
