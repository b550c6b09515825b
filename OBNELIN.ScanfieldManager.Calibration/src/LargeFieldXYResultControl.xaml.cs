/*
 * Code-behind for a calibration results view. It passes chart messages on to the calibration log
 * and switches the view model's expert view when Ctrl+Shift+M is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OBNELIN.ScanfieldManager.Calibration;
using OBNELIN.UI.Common;

namespace OBNELIN.ScanfieldManager.Calibration
{
    /// <summary>
    /// UserControl for displaying calibration results.
    /// </summary>
    public partial class LargeFieldXYResultControl : UserControl
    {
        public LargeFieldXYResultControl()
        {
            InitializeComponent();
            // Registered as a preview (tunneling) handler so the control sees the shortcut before
            // its focused child controls do.
            AddHandler(Keyboard.PreviewKeyDownEvent, new KeyEventHandler(ControlKeyDownEvent));
        }

        private void ChartMessageReceived(object sender, UI.Common.ChartMessage.EventArgs args)
        {
            Calibrations.LogChartMessage(args);
        }

        private void ControlKeyDownEvent(object sender, KeyEventArgs e)
        {
            // HasFlag only checks that Control and Shift are held, so extra modifiers such as Alt
            // still trigger the toggle.
            if (e.Key == Key.M && e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control) && e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift))
            {
                LargeFieldXYResultViewModel vm = DataContext as LargeFieldXYResultViewModel;
                vm.ToggleExpertView();
            }
        }
    }
}
