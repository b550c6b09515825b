/*
 * Code-behind for the multi-field XY setup view. It keeps its own expert-mode flag, and
 * Ctrl+Shift+M flips it. The flag controls whether the different-layers label and checkbox are
 * visible.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// Interaction logic for MultiFieldXYSetupControl.xaml
    /// </summary>
    public partial class MultiFieldXYSetupControl : UserControl
    {
        /// <summary>
        /// Starts false to match the hidden state set in the constructor.
        /// </summary>
        private bool _isExpertModeEnabled = false;

        #region Lifecycle

        public MultiFieldXYSetupControl()
        {
            InitializeComponent();
            AddHandler(Keyboard.PreviewKeyDownEvent, new KeyEventHandler(ControlKeyDownEvent));

            // Hides some items by default (in the Visibility sense).
            CalDifferentLayersLabel.Visibility = System.Windows.Visibility.Hidden;
            // Hidden rather than Collapsed, so the row keeps its layout space and the form does
            // not shift when the items appear.
            CalDifferentLayersCheckBox.Visibility = System.Windows.Visibility.Hidden;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Turning expert mode off unchecks the box as well, so the different-layers option cannot
        /// stay selected while it is invisible.
        /// </summary>
        public void ToggleExpertView()
        {
            _isExpertModeEnabled = !_isExpertModeEnabled;
            if (_isExpertModeEnabled)
            {
                CalDifferentLayersLabel.Visibility = System.Windows.Visibility.Visible;
                CalDifferentLayersCheckBox.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                CalDifferentLayersLabel.Visibility = System.Windows.Visibility.Hidden;
                CalDifferentLayersCheckBox.Visibility = System.Windows.Visibility.Hidden;
                CalDifferentLayersCheckBox.IsChecked = false;
            }
        }

        private void ControlKeyDownEvent(object sender, KeyEventArgs e)
        {
            // Same shortcut as the result view, caught on the preview event before child controls
            // see the key.
            if (e.Key == Key.M &&
                e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) &&
                e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift))
                ToggleExpertView();
        }

        #endregion
    }

}
