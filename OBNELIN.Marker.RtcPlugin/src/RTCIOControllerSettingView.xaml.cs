/*
 * Edits the list of logical-to-physical port mappings for an IO controller, plus the arm-laser and
 * pilot pin choices, with the view serving as its own binding source. Each PortMapItemViewModel
 * added to PortMaps gets selection and property-changing handlers, and each one removed loses
 * them. A proposed item change is checked against every other mapping's pin range, and an
 * exception rejects it. The arm-laser and pilot pins are turned into per-port bitmasks in a
 * dictionary that all items share. Logical-name edits and deletions are tracked from original name
 * to current name, so names that existed at load can trigger a warning in IdValidationRule.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuickConverter;
using OBNELIN.Shared.GUI;
using OBNELIN.Marker.Device.IOController;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;

namespace OBNELIN.Marker.RtcPlugin
{
    public partial class RTCIOControllerSettingView : BaseBindableView
    {
        /// <summary>
        /// Every change to this collection goes through OnCollectionChanged, which wires or unwires
        /// the item handlers.
        /// </summary>
        public ObservableCollection<PortMapItemViewModel> PortMaps { get; }
        
        /// <summary>
        /// Set during mass deletion so that single removals raise no events, and one combined
        /// Remove event is raised afterwards.
        /// </summary>
        private bool _suppressCollectionChanged;
        /// <summary>
        /// Set while select-all writes every item, so that OnSelectionChanged does not recompute
        /// the tri-state once per item.
        /// </summary>
        private bool _suppressSelectionChanged;
        /// <summary>
        /// Logical-name text captured on focus; HandleRenamingHistory compares against it to detect
        /// a rename.
        /// </summary>
        private string _logicalPortNameGotFocusText;
        /// <summary>
        /// Logical names present when the view loaded, used to decide whether an edited name is an
        /// existing ID.
        /// </summary>
        private readonly List<string> _initialOrgIds = new List<string>();
        /// <summary>
        /// Maps an original name to its current name, or to an empty string once that mapping is
        /// deleted.
        /// </summary>
        private readonly Dictionary<string, string> _orgIdToNewIdMap = new Dictionary<string, string>();
        /// <summary>
        /// Reverse of the original-to-current map, keyed by current name, so a chain of renames
        /// resolves back to its first name.
        /// </summary>
        private readonly Dictionary<string, string> _newIdToOrgIdMap = new Dictionary<string, string>();


        /// <summary>
        /// Bitmask per port of pins taken by arm laser or pilot; it is cleared and refilled in
        /// place, so items holding this instance see updates.
        /// </summary>
        private readonly Dictionary<IOPort, int> _portBlockedPinsMap;
        private ObservableCollection<Tuple<IOPort, int, string>> _physicalPortTypes;
        public ObservableCollection<Tuple<IOPort, int, string>> PhysicalPortTypes
        {
            get => _physicalPortTypes;
            set => SetProperty(ref _physicalPortTypes, value);
        }

        public ObservableCollection<Tuple<IOPort, int, string>> EmptyPhysicalPortTypes { get; set; }

        private ObservableCollection<Tuple<ArmLaserPin, string>> _laserPinTypes;
        public ObservableCollection<Tuple<ArmLaserPin, string>> LaserPinTypes
        {
            get => _laserPinTypes;
            set => SetProperty(ref _laserPinTypes, value);
        }

        private bool? _isAllSelected;
        /// <summary>
        /// Tri-state: true when all items are selected, false when none are, null when mixed.
        /// </summary>
        public bool? IsAllSelected
        {
            get => _isAllSelected;
            set
            {
                SetProperty(ref _isAllSelected, value);
                RaisePropertyChanged(nameof(HasSelection));
            }
        }

        private Polarity _armLaserPolarity;
        public Polarity ArmLaserPolarity 
        {
            get => _armLaserPolarity ;
            set => SetProperty(ref _armLaserPolarity, value);
        }
        private Polarity _pilotPolarity;
        public Polarity PilotPolarity
        {
            get => _pilotPolarity ;
            set => SetProperty(ref _pilotPolarity, value);
        }
        private ArmLaserPin _armLaserPin = ArmLaserPin.None;
        public ArmLaserPin ArmLaserPin
        {
            get => _armLaserPin;
            set
            {
                // Rejects assigning the same real pin to both outputs; None may be shared.
                if (value != ArmLaserPin.None && value == _pilotPin)
                {
                    throw new Exception("Pin already used by \"Pilot\"");
                }

                SetProperty(ref _armLaserPin, value);
                // Recomputed after every assignment, including an unchanged one, so items refresh
                // their blocked bits.
                UpdateBlockedPins();
            }
        }

        private ArmLaserPin _pilotPin = ArmLaserPin.None;
        public ArmLaserPin PilotPin
        {
            get => _pilotPin;
            set
            {
                if (value != ArmLaserPin.None && value == _armLaserPin)
                {
                    throw new Exception("Pin already used by \"Arm Laser\"");
                }

                SetProperty(ref _pilotPin, value);
                UpdateBlockedPins();
            }
        }

        public bool HasSelection => PortMaps.Any(x => x.IsSelected);
        
        public bool HasItem => PortMaps.Any();

        public Dictionary<IOPort, int> PortSizeMap { get; set; }
        public Dictionary<IOPort, int> PortBlockedPinsMap => _portBlockedPinsMap;

        public RTCIOControllerSettingView()
        {
            _portBlockedPinsMap = new Dictionary<IOPort, int>();

            PortMaps = new ObservableCollection<PortMapItemViewModel>();
            EmptyPhysicalPortTypes = new ObservableCollection<Tuple<IOPort, int, string>>();

            // One entry per ArmLaserPin enum value, with its name as the display text.
            LaserPinTypes = new ObservableCollection<Tuple<ArmLaserPin, string>>();
            foreach (ArmLaserPin value in Enum.GetValues(typeof (ArmLaserPin)))
            {
                LaserPinTypes.Add(Tuple.Create(value, value.ToString()));
            }

            // Registers types and LINQ extension methods with QuickConverter's tokenizer so
            // converter expressions can resolve them.
            EquationTokenizer.AddNamespace(typeof(object));
            EquationTokenizer.AddNamespace(typeof(PortDirection));
            EquationTokenizer.AddExtensionMethods(typeof(Enumerable));

            // Hooked up before InitializeComponent so that items added during initialization also
            // get their handlers.
            PortMaps.CollectionChanged += OnCollectionChanged;
            DataContext = this;

            InitializeComponent();
        }

        private void AddCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Picks a name no existing item uses, ignoring case, such as "User port_1" when "User
            // port" is taken.
            var name = GetNewName("User port");
            var item = new PortMapItemViewModel
            {
                PortSizeMap = PortSizeMap,
                PortBlockedPinsMap = _portBlockedPinsMap,
                LogicalPortName = name,
                DataSize = 0,
                PhysicalPortName = IOPort.InExtension1,
                StartingBitOffset = 0,
                Polarity = Polarity.ActiveLow
            };
            PortMaps.Add(item);
        }

        private void DeleteCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var item = (PortMapItemViewModel)e.Parameter;
            PortMaps.Remove(item);
        }

        private void MassDeleteCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Remove without event and raise once for massive removal.
            _suppressCollectionChanged = true;
            var removedItems = PortMaps.Where(x => x.IsSelected).ToList();
            foreach (var removeItem in removedItems) PortMaps.Remove(removeItem);
            _suppressCollectionChanged = false;

            OnCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems));
        }

        private void ToggleSelectAllCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // null or false becomes true, and true becomes false.
            _isAllSelected = !_isAllSelected ?? true;

            _suppressSelectionChanged = true;
            // Writes the backing field directly and raises the notifications once afterwards,
            // rather than once per item.
            foreach (var portMap in PortMaps) portMap.IsSelected = _isAllSelected.Value;
            _suppressSelectionChanged = false;

            RaisePropertyChanged(nameof(IsAllSelected));
            RaisePropertyChanged(nameof(HasSelection));
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Skipped during mass deletion; the caller then invokes this method itself with every
            // removed item.
            if (_suppressCollectionChanged) return;

            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    foreach (var item in notifyCollectionChangedEventArgs.NewItems)
                    {
                        var portMapItemViewModel = (PortMapItemViewModel) item;
                        portMapItemViewModel.SelectionChanged += OnSelectionChanged;
                        portMapItemViewModel.PropertyChanging += OnPortMapItemViewModelPropertyChanging;
                    }

                    break;
                }
                case NotifyCollectionChangedAction.Remove:
                {
                    foreach (var item in notifyCollectionChangedEventArgs.OldItems)
                    {
                        var portMapItemViewModel = (PortMapItemViewModel) item;
                        // Records the deletion under the item's current name before the handlers
                        // are detached.
                        HandleDeletionHistory(portMapItemViewModel.LogicalPortName);
                        portMapItemViewModel.SelectionChanged -= OnSelectionChanged;
                        portMapItemViewModel.PropertyChanging -= OnPortMapItemViewModelPropertyChanging;
                    }

                    break;
                }
            }
            // Raised for every action that is not suppressed, including ones with no case above.
            RaisePropertyChanged(nameof(HasItem));
        }

        private void OnSelectionChanged()
        {
            if (_suppressSelectionChanged) return;

            // With an empty list both checks are true, so the first branch sets IsAllSelected to
            // true.
            var isAllSelected  = PortMaps.All(x => x.IsSelected);
            var isAllUnselected = PortMaps.All(x => !x.IsSelected);

            if (isAllSelected) IsAllSelected = true;
            else if (isAllUnselected) IsAllSelected = false;
            else IsAllSelected = null;
        }

        /// <summary>
        /// Called before a pending change is applied; the exception rejects the change, and on
        /// success the edited item is refreshed.
        /// </summary>
        private void OnPortMapItemViewModelPropertyChanging(PortMapItemViewModel oldPortMapItemViewModel, PortMapItemViewModel newPortMapItemViewModel)
        {
            var (isValid, errorMessage) = ValidatePortMap(oldPortMapItemViewModel, newPortMapItemViewModel);
            if (!isValid) throw new ApplicationException(errorMessage);
            oldPortMapItemViewModel.Refresh();
        }

        private (bool isValid, string message) ValidatePortMap(PortMapItemViewModel oldPortMapItemViewModel, PortMapItemViewModel newPortMapItemViewModel)
        {
            // Filled with (port, pin) pairs in order, so a collision is reported against whichever
            // mapping claimed the pin first.
            var usedPortIndices = new HashSet<(IOPort, int)>();

            foreach (var portMapItemViewModel in PortMaps)
            {
                // The item being edited is skipped, so its old values are not counted; its
                // proposed values are checked last below.
                if (portMapItemViewModel == oldPortMapItemViewModel) continue;

                // A conflict between two existing items also fails here, not only a conflict with
                // the proposed item.
                var (isValid, message) = Check(portMapItemViewModel, ref usedPortIndices);
                if (!isValid) return (false, message);

                portMapItemViewModel.Refresh();
            }

            {
                var (isValid, message) = Check(newPortMapItemViewModel, ref usedPortIndices);
                if (!isValid) return (false, message);
            }

            return (true, string.Empty);
        }

        private static (bool isValid, string message) Check(PortMapItemViewModel currentPortMapItemViewModel, ref HashSet<(IOPort, int)> usedPortIndices)
        {
            var offset = currentPortMapItemViewModel.StartingBitOffset;
            var portSize = currentPortMapItemViewModel.PortSize;
            var endIndex = offset + currentPortMapItemViewModel.DataSize;
            // Example: port size 8, offset 6, data size 3 gives end index 9, which exceeds 8 and
            // is rejected. An offset equal to the port size fails even when the data size is 0.
            if (offset >= portSize || endIndex > portSize) return (false, "Bit offset and data size could not fit into the allowable range.");

            for (var bit = 0; bit < currentPortMapItemViewModel.DataSize; bit++)
            {
                var portIndex = (currentPortMapItemViewModel.PhysicalPortName,
                                 currentPortMapItemViewModel.StartingBitOffset + bit);
                // A linear scan of the set compares the port and pin fields one by one.
                if (usedPortIndices.Any(x => x.Item1 == portIndex.Item1 && x.Item2 == portIndex.Item2))
                {
                    return (false, $"Invalid mapping. {currentPortMapItemViewModel.PhysicalPortName} pin {currentPortMapItemViewModel.StartingBitOffset + bit} is already assigned to another mapping.");
                }

                usedPortIndices.Add(portIndex);
            }

            return (true, string.Empty);
        }

        private void UpdateBlockedPins()
        {
            _portBlockedPinsMap.Clear();

            // Both pins are re-added from scratch, so a pin that was cleared or changed leaves no
            // stale bit behind.
            AddBlockedPin((int)_armLaserPin);
            AddBlockedPin((int)_pilotPin);

            foreach (var portMapItemViewModel in PortMaps)
            {
                portMapItemViewModel.RefreshBlockedBits();
            }

            return;

            void AddBlockedPin(int value)
            {
                // This value is skipped and adds no blocked pin.
                if (value == 0x10000) return;
                // The low 8 bits give the pin and the bits above give the port. Example: 0x0203
                // gives port (IOPort)2, pin 3, mask 1 << 3 = 8.
                var pin = value & 0xff;
                var port = (IOPort) (value >> 8);

                AddPinMap(port, pin);
            }

            void AddPinMap(IOPort port, int pin)
            {
                var pinMask = 1 << pin;

                // When both pins fall on the same port, their masks are ORed into one entry.
                if (_portBlockedPinsMap.ContainsKey(port))
                    _portBlockedPinsMap[port] = _portBlockedPinsMap[port] |= pinMask;
                else
                    _portBlockedPinsMap[port] = pinMask;
            }
        }

        private void LogicalPortName_GotFocus(object sender, RoutedEventArgs e)
        {
            // The text is captured before any edit, so the original can be compared on lost focus.
            _logicalPortNameGotFocusText = ((TextBox) sender).Text;
            var currentId = _logicalPortNameGotFocusText;

            // A name that was already renamed is resolved to its first name, so "existing at load"
            // is judged by that first name.
            var orgId = _newIdToOrgIdMap.ContainsKey(currentId) ? _newIdToOrgIdMap[currentId] : currentId;
            // These are static fields, so the flags apply to every IdValidationRule instance until
            // focus changes again.
            IdValidationRule.IsOldId = _initialOrgIds.Contains(orgId);
            IdValidationRule.IsRuleEnabled = true;
        }

        private void LogicalPortName_LostFocus(object sender, RoutedEventArgs e)
        {
            var currentId = ((TextBox) sender).Text;

            // The rule is switched off before pushing the value, so this final update validates as
            // valid.
            IdValidationRule.IsRuleEnabled = false;
            ((TextBox) sender).GetBindingExpression(TextBox.TextProperty)?.UpdateSource();

            // Example: A renamed to B stores A to B and B to A. Renaming B to C then finds A under
            // B, stores A to C, drops B and adds C to A.
            HandleRenamingHistory(currentId);
        }

        private void HandleRenamingHistory(string currentId)
        {
            // Leaving focus without changing the text records nothing.
            if (currentId == _logicalPortNameGotFocusText) return;

            if (_newIdToOrgIdMap.ContainsKey(_logicalPortNameGotFocusText))
            {
                var orgId = _newIdToOrgIdMap[_logicalPortNameGotFocusText];
                var newId = _orgIdToNewIdMap[orgId];
                _orgIdToNewIdMap[orgId] = currentId;
                _newIdToOrgIdMap.Remove(newId);

                _newIdToOrgIdMap[currentId] = orgId;
            }
            else
            {
                _orgIdToNewIdMap[_logicalPortNameGotFocusText] = currentId;
                _newIdToOrgIdMap[currentId] = _logicalPortNameGotFocusText;
            }
        }

        private void HandleDeletionHistory(string currentId)
        {
            // A renamed item clears its original's entry and drops its reverse link. An item that
            // was never renamed is recorded under its own name.
            if (_newIdToOrgIdMap.ContainsKey(currentId))
            {
                var orgId = _newIdToOrgIdMap[currentId];
                var newId = _orgIdToNewIdMap[orgId];
                _orgIdToNewIdMap[orgId] = "";
                _newIdToOrgIdMap.Remove(newId);
            }
            else
            {
                _orgIdToNewIdMap[currentId] = "";
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Snapshot of the names present at load; names added later count as new IDs.
            foreach (var portMap in PortMaps) _initialOrgIds.Add(portMap.LogicalPortName);
        }


        private string GetNewName(string name)
        {
            while (PortMaps.Any(x => string.Equals(x.LogicalPortName, name, StringComparison.CurrentCultureIgnoreCase)))
            {
                // The part after the last underscore is incremented, so "User port_1" becomes
                // "User port_2". A non-numeric last part parses as 0 and is replaced by 1, so
                // "a_b" becomes "a_1".
                if (name.Contains("_"))
                {
                    var nameSplitted = name.Split('_');
                    int.TryParse(nameSplitted.Last(), out var index);
                    ++index;
                    nameSplitted[nameSplitted.Length - 1] = index.ToString();
                    name = string.Join("_", nameSplitted);
                }
                else
                {
                    name += $"_1";
                }
            }

            return name;
        }
    }

    public class IdValidationRule : ValidationRule
    {
        public static bool IsOldId = false;
        public static bool IsRuleEnabled = true;

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Returns a warning only while a logical-name box has focus and its name resolves to
            // an ID present at load.
            if (IsOldId && IsRuleEnabled)
                return new ValidationResult(false, "Attention: When renaming an ID, all job elements referencing the ID will lose that reference.");

            return ValidationResult.ValidResult;
        }
    }

    /// <summary>
    /// Static routed command instances, so one instance of each serves every view.
    /// </summary>
    public static class RTCIOSettingCommands
    {
        public static RoutedCommand AddCommand { get; } = new RoutedCommand();
        public static RoutedCommand DeleteCommand { get; } = new RoutedCommand();
        public static RoutedCommand MassDeleteCommand { get; } = new RoutedCommand();
        public static RoutedCommand ToggleSelectAllCommand { get; } = new RoutedCommand();
    }
}
