/*
 * Code-behind for the XY result view that passes user input to the SingleFieldXYResultViewModel
 * held in DataContext and sends chart messages to the calibration log.
 */
using OBNELIN.UI.Common;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace OBNELIN.ScanfieldManager.Calibration
{
    public partial class SingleFieldXYResultControl : System.Windows.Controls.UserControl
	{
		public SingleFieldXYResultControl()
		{
			this.InitializeComponent();
			// A preview handler receives Ctrl+Shift+M before any focused child control can consume
			// it.
			this.AddHandler(System.Windows.Input.Keyboard.PreviewKeyDownEvent, new System.Windows.Input.KeyEventHandler(this.ControlKeyDownEvent));
		}

		private void ControlKeyDownEvent(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.M && e.KeyboardDevice.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Control) && e.KeyboardDevice.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Shift))
			{
				SingleFieldXYResultViewModel singleFieldXYResultViewModel = this.DataContext as SingleFieldXYResultViewModel;
				singleFieldXYResultViewModel.ToggleExpertView();
			}
		}

		private void ChartMessageReceived(object sender, UI.Common.ChartMessage.EventArgs args)
		{
			Calibrations.LogChartMessage(args);
		}

		private void CoordinatesPlotModeComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			SingleFieldXYResultViewModel singleFieldXYResultViewModel = this.DataContext as SingleFieldXYResultViewModel;
			// A DataContext that is null or of another type is ignored here.
			if (singleFieldXYResultViewModel != null)
			{
				System.Windows.Controls.ComboBox comboBox = sender as System.Windows.Controls.ComboBox;
				// The item index is cast straight to CoordinatesPlotMode, so the combo box items
				// must follow the enum's order.
				singleFieldXYResultViewModel.SelectedCoordinatesPlotMode = (CoordinatesPlotMode)comboBox.SelectedIndex;
			}
		}
	}
}
