/*
 * Dialog that keeps, for a near and a far side, an expected size, an actual size and a scale
 * factor equal to expected divided by actual. Sizes are stored at 1000 times the number shown in
 * their text boxes. Editing an expected or actual size recomputes the scale factor, and editing a
 * scale factor recomputes the actual size. Text edits are applied when a box loses focus, and
 * closing the dialog is refused while either scale factor is NaN.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MultiPointEditor.Common.Controls;

namespace MultiPointEditor.Common
{
	public partial class TrapezoidDialog : MetroDialog
	{
        readonly TextBox[] _ExpectedSizeTb;
        readonly TextBox[] _ActualSizeTb;
        readonly TextBox[] _ScaleFactorTb;
        readonly double[] _ExpectedSize = new double[2];
        readonly double[] _ActualSize = new double[2];
        readonly double[] _ScaleFactor = new double[2];

        // Expected size for the side
        public double ExpectedSizeNear { get { return _ExpectedSize[0]; } set { setExpectedSize(0, value); } }
        public double ExpectedSizeFar  { get { return _ExpectedSize[1]; } set { setExpectedSize(1, value); } }

        // Actual measured size for the side
        public double ActualSizeNear { get { return _ActualSize[0]; } set { setActualSize(0, value); } }
        public double ActualSizeFar  { get { return _ActualSize[1]; } set { setActualSize(1, value); } }

        // Computed scale factor for side
        public double ScaleFactorNear { get { return _ScaleFactor[0]; } set { setScaleFactor(0, value); } }
        public double ScaleFactorFar  { get { return _ScaleFactor[1]; } set { setScaleFactor(1, value); } }

        // The selected axis, (0) x, (1) y
        public int Axis { get; set; }

        // Construct the trapezoid dialog
        public TrapezoidDialog()
        {
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
            InitializeComponent();

            // The box arrays must be filled before the setters below run, because every setter
            // writes to them.
            _ExpectedSizeTb = new TextBox[] { txtExpSizeX, txtExpSizeY };
            _ActualSizeTb   = new TextBox[] { txtActSizeX, txtActSizeY };
            _ScaleFactorTb  = new TextBox[] { txtScaleX,   txtScaleY   };
            
            // Fields start at 0, so setActualSize(100) first gives scale 0/100 = 0,
            // setExpectedSize(100) then gives 100/100 = 1, and setScaleFactor(1) finds no change
            // and does nothing.
            for (int side=0; side < 2; side++)
            {
                setActualSize(side, 100);
                setExpectedSize(side, 100);
                setScaleFactor(side, 1);
            }
        }

        private void setExpectedSize(int side, double value)
        {
            // Setting an unchanged value neither refreshes the text nor recomputes the scale; NaN
            // never equals itself, so it always passes.
            if (_ExpectedSize[side] != value)
            {
                _ExpectedSize[side] = value;

                _ExpectedSizeTb[side].Text = (0.001 * value).ToString();

                _ScaleFactor[side] = _ExpectedSize[side] / _ActualSize[side];
                _ScaleFactorTb[side].Text = _ScaleFactor[side].ToString("F6");
            }
        }

        private void setActualSize(int side, double value)
        {
            if (_ActualSize[side] != value)
            {
                _ActualSize[side] = value;

                _ActualSizeTb[side].Text = (0.001 * value).ToString();

                _ScaleFactor[side] = _ExpectedSize[side] / _ActualSize[side];
                _ScaleFactorTb[side].Text = _ScaleFactor[side].ToString("F6");
            }
        }

        private void setScaleFactor(int side, double value)
        {
            if (_ScaleFactor[side] != value)
            {
                _ScaleFactor[side] = value;
                _ScaleFactorTb[side].Text = value.ToString("F6");

                // Example: expected 100 and scale 0.5 give actual 200, shown as "0.2"; a scale of
                // 0 gives an infinite actual size.
                _ActualSize[side] = _ExpectedSize[side] / _ScaleFactor[side];
                _ActualSizeTb[side].Text = (0.001 * _ActualSize[side]).ToString();
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null) return;

            double value;
            // Unparsable text becomes NaN, which flows into the scale factor and blocks closing
            // with OK.
            if (!double.TryParse(tb.Text, out value)) value = double.NaN;

                 // Size text is multiplied back by 1000, so "0.1" is stored as 100, while scale
                 // text is used as typed.
                 if (tb == txtExpSizeX) setExpectedSize(0, 1000.0 * value);
            else if (tb == txtActSizeX) setActualSize  (0, 1000.0 * value);
            else if (tb == txtScaleX  ) setScaleFactor (0, value);

            else if (tb == txtExpSizeY) setExpectedSize(1, 1000.0 * value);
            else if (tb == txtActSizeY) setActualSize  (1, 1000.0 * value);
            else if (tb == txtScaleY  ) setScaleFactor (1, value);

        }

        private void cmbAxis_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Axis = cmbAxis.SelectedIndex;

            // Side 0 is "Near" and side 1 is "Far"
            if (lblNear != null && lblFar != null)
            {
                // Any index other than 0, including -1 for no selection, takes the Y labels.
                if (Axis == 0)   // X axis selected
                {
                    lblNear.Content = "Bottom";
                    lblFar.Content = "Top";
                }
                else          // Y axis selected
                {
                    lblNear.Content = "Left";
                    lblFar.Content = "Right";
                }
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, which raises Window_Closing and its NaN
            // check.
            DialogResult = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // DialogResult is nullable, so a close that leaves it null, such as from the title
            // bar, still runs the check.
            if (DialogResult == false) return; // If the Cancel button was used to close, don't check
            // Only NaN is rejected; an infinite scale factor passes.
            e.Cancel = Double.IsNaN(ScaleFactorNear) || Double.IsNaN(ScaleFactorFar);
            if (e.Cancel) MessageBox.Show("The scale factor is not a valid number", "ERROR");
        }
	}
}
