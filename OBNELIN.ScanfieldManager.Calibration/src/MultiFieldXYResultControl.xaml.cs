/*
 * Code-behind for the multi-field XY result view. It hands user actions to the view model it finds
 * in DataContext. Ctrl+Shift+M toggles the expert view, and the two plot-mode combo boxes write
 * their selected index into the matching view-model property, which then recomputes the plots.
 */
using System.Windows.Controls;
using System.Windows.Input;
using OBNELIN.UI.Common.ChartMessage;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// Interaction logic for MultiFieldXYResultControl.xaml
    /// </summary>
    public partial class MultiFieldXYResultControl : UserControl
    {
        public MultiFieldXYResultControl()
        {
            InitializeComponent();

            // Registered on the tunnelling preview event, so the shortcut reaches this control
            // before any focused child can handle the key.
            AddHandler(Keyboard.PreviewKeyDownEvent, new KeyEventHandler(ControlKeyDownEvent));
        }

        private void ChartMessageReceived(object sender, EventArgs args)
        {
            // Forwards the chart message unchanged to the shared calibration log.
            Calibrations.LogChartMessage(args);
        }

        private void ControlKeyDownEvent(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.M &&
                e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) &&
                e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift))
            {
                var vm = DataContext as MultiFieldXYResultViewModel;
                vm.ToggleExpertView();
            }
        }

        private void AlignmentPlotModeCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MultiFieldXYResultViewModel vm = this.DataContext as MultiFieldXYResultViewModel;
            if (vm != null)
            {
                ComboBox combobox = sender as ComboBox;
                // SelectedIndex is cast straight to the enum, so the combo box items must be
                // listed in the same order as AlignmentPlotMode's members; index 0 maps to the
                // first member.
                vm.SelectedAlignmentPlotMode = (AlignmentPlotMode)combobox.SelectedIndex;
            }
        }

        private void CoordinatesPlotModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MultiFieldXYResultViewModel vm = this.DataContext as MultiFieldXYResultViewModel;
            if (vm != null)
            {
                ComboBox combobox = sender as ComboBox;
                // Same index-to-enum mapping as above: the item order must match the order of
                // CoordinatesPlotMode's members.
                vm.SelectedCoordinatesPlotMode = (CoordinatesPlotMode)combobox.SelectedIndex;
            }
        }
    }
}
