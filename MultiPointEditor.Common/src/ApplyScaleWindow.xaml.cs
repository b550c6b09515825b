/*
 * Dialog that relates an expected and an actual size per axis through a scale factor equal to
 * expected divided by actual, with index 0 for X and 1 for Y. The public properties and the text
 * box focus-loss handler both go through the three setters. Each setter stores its value, rewrites
 * its text box and recomputes the dependent quantity, so the fields and the boxes stay in step.
 * Sizes are held at 1000 times the number shown in their boxes. Text that does not parse becomes
 * NaN, which spreads into the scale factor and makes the closing handler refuse an OK until both
 * factors are numbers.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using MultiPointEditor.Common.Controls;

namespace MultiPointEditor.Common {
    /// <summary>
    /// Interaction logic for ApplyScaleDialog.xaml
    /// </summary>
    public partial class ApplyScaleWindow : MetroDialog {
        public double ExpectedSizeX
        {
            get { return _ExpectedSize[0]; }
            set { setExpectedSize(0, value); }
        }
        public double ExpectedSizeY
        {
            get { return _ExpectedSize[1]; }
            set { setExpectedSize(1, value); }
        }
        public double ActualSizeX
        {
            get { return _ActualSize[0]; }
            set { setActualSize(0, value); }
        }
        public double ActualSizeY
        {
            get { return _ActualSize[1]; }
            set { setActualSize(1, value); }
        }
        public double ScaleFactorX
        {
            get { return _ScaleFactor[0]; }
            set { setScaleFactor(0, value); }
        }
        public double ScaleFactorY
        {
            get { return _ScaleFactor[1]; }
            set { setScaleFactor(1, value); }
        }
        /// <summary>
        /// Each array holds the X box at index 0 and the Y box at index 1, matching the value
        /// arrays below.
        /// </summary>
        private readonly TextBox[] _ExpectedSizeTb;
        private readonly TextBox[] _ActualSizeTb;
        private readonly TextBox[] _ScaleFactorTb;
        private readonly double[] _ExpectedSize = new double[2];
        private readonly double[] _ActualSize = new double[2];
        private readonly double[] _ScaleFactor = new double[2];

        public ApplyScaleWindow() {
            // The XAML language comes from the thread's UI culture, so formatting done by the
            // window's XAML follows that culture.
            Language = XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
            InitializeComponent();
            _ExpectedSizeTb = new[] { txtExpSizeX, txtExpSizeY };
            _ActualSizeTb = new[] { txtActSizeX, txtActSizeY };
            _ScaleFactorTb = new[] {txtScaleX, txtScaleY};
            // The order sets the start state: actual 100 first gives scale 0/100 = 0, expected 100
            // then gives 100/100 = 1, and setScaleFactor(1) returns at its equality check.
            for (int axis = 0; axis < 2; axis++) {
                setActualSize(axis, 100);
                setExpectedSize(axis, 100);
                setScaleFactor(axis,1);
            }
        }

        /// <summary>
        /// The equality check skips redundant text updates; NaN never equals itself, so an invalid
        /// entry always passes through and turns the scale factor into NaN.
        /// </summary>
        private void setExpectedSize(int axis, double value) {
            if (_ExpectedSize[axis] == value) return;
            _ExpectedSize[axis] = value;
            _ExpectedSizeTb[axis].Text = (value * 1e-3).ToString();
            _ScaleFactor[axis] = _ExpectedSize[axis] / _ActualSize[axis];
            _ScaleFactorTb[axis].Text = _ScaleFactor[axis].ToString("F6");

        }
        private void setActualSize(int axis, double value) {
            if (_ActualSize[axis] == value) return;
            _ActualSize[axis] = value;
            _ActualSizeTb[axis].Text = (value * 1e-3).ToString();
            _ScaleFactor[axis] = _ExpectedSize[axis] / _ActualSize[axis];
            _ScaleFactorTb[axis].Text = _ScaleFactor[axis].ToString("F6");

        }
        /// <summary>
        /// Here the expected size is held fixed and the actual size follows; e.g. expected 100 and
        /// factor 2 give actual 50, shown as 0.05.
        /// </summary>
        private void setScaleFactor(int axis, double value) {
            if (_ScaleFactor[axis] == value) return;
            _ScaleFactor[axis] = value;
            _ScaleFactorTb[axis].Text = value.ToString("F6");
            _ActualSize[axis] = _ExpectedSize[axis] / _ScaleFactor[axis];
            _ActualSizeTb[axis].Text = (0.001*_ActualSize[axis]).ToString();

        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e) {
            if (!(sender is TextBox)) return;
            // Parsing uses the current culture; unparsable text becomes NaN rather than being
            // ignored, so Window_Closing can catch it.
            if (!double.TryParse(((TextBox)sender).Text, out var value))
                value = double.NaN;
            // Sizes typed in the boxes are multiplied by 1000 to undo the 1e-3 display factor,
            // while the scale factor is taken as typed.
            if (sender == txtExpSizeX)
                setExpectedSize(0, 1000.0*value);
            else if (sender == txtActSizeX) setActualSize(0, 1000.0 * value);
            else if (sender == txtScaleX) setScaleFactor(0, value);
            else if (sender == txtExpSizeY) setExpectedSize(1, 1000.0 * value);
            else if (sender == txtActSizeY) setActualSize(1, 1000.0 * value);
            else if (sender == txtScaleY) setScaleFactor(1, value);

        }

        private void btnOK_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
        }

        /// <summary>
        /// Only a close through OK (DialogResult true) is checked; closing any other way is never
        /// blocked.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e) {
            if(DialogResult != true)
                return;
            e.Cancel = double.IsNaN(ScaleFactorX) || double.IsNaN(ScaleFactorY);
            if (e.Cancel)
                MessageBox.Show("The scale factor is not a valid number", "ERROR");
        }
    }
}
