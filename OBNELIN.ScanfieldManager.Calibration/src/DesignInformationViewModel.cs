/*
 * Holds a bindable list of label/value rows, each carrying a validity flag.
 */
using System.Collections.ObjectModel;

using Prism.Mvvm;

namespace OBNELIN.ScanfieldManager.Calibration
{
	internal class DesignInformationViewModel : BindableBase
	{
		public struct ValueEntry
		{
			public string Label { get; set; }
			public string Value { get; set; }
			public bool IsValid { get; set; }
		}

		public ObservableCollection<ValueEntry> ValueEntries { get; } = new();

		/// <summary>
		/// Any add, remove or replace in the collection also raises a change notification for the
		/// ValueEntries property itself, so bindings on the property refresh too.
		/// </summary>
		public DesignInformationViewModel()
			=> ValueEntries.CollectionChanged += (_, _) => RaisePropertyChanged(nameof(ValueEntries));
	}
}
