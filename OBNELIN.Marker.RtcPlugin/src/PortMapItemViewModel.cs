/*
 * Holds one row of a port map for data binding: logical name, polarity, data size, bit offset and
 * selection, tied to a physical port whose size and blocked pin count come from two
 * caller-supplied dictionaries. Each stored property goes through SetProperty, which skips equal
 * values, raises PropertyChanging, stores the value, then raises PropertyChanged. Both
 * dictionaries must be set before PhysicalPortName is assigned or BlockedBits is read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using OBNELIN.Marker.Device.IOController;
using IOController = OBNELIN.Marker.Device.IOController;

namespace OBNELIN.Marker.RtcPlugin;

public class PortMapItemViewModel : INotifyPropertyChanged
{
    public string LogicalPortName
    {
        get => _logicalPortName;
        set => SetProperty(ref _logicalPortName, value);
    }

    public IOController.Polarity Polarity
    {
        get => _polarity;
        set => SetProperty(ref _polarity, value);
    }

    public int DataSize
    {
        get => _dataSize;
        set => SetProperty(ref _dataSize, value);
    }

    public int PortSize
    {
        get => _portSize;
        set => SetProperty(ref _portSize, value);
    }

    public IOPort PhysicalPortName
    {
        get => _physicalPortName;
        set
        {
            // A port missing from PortSizeMap is rejected: the previous port stays and PortSize
            // drops to 0.
            if (!PortSizeMap.ContainsKey(value))
            {
                PortSize = 0;
            }
            else
            {
                // The port is stored before PortSize, so the size change events already see the
                // new port; a port mapped to 8 raises events for the port, then for size 8.
                SetProperty(ref _physicalPortName, value);
                PortSize = PortSizeMap[value];
            }
        }
    }

    public int StartingBitOffset
    {
        get => _startingBitOffset;
        set => SetProperty(ref _startingBitOffset, value);
    }

    /// <summary>
    /// Derived from the current port, 0 without an entry; changing the port raises no notice for
    /// it, so callers use RefreshBlockedBits or Refresh.
    /// </summary>
    public int BlockedBits => PortBlockedPinsMap.ContainsKey(_physicalPortName) ? PortBlockedPinsMap[_physicalPortName] : 0;

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // SelectionChanged fires even when the value was unchanged, since SetProperty's early
            // return does not stop it.
            SetProperty(ref _isSelected, value);
            SelectionChanged?.Invoke();
        }
    }

    private string _logicalPortName;
    private int _dataSize;
    private int _portSize;
    private IOPort _physicalPortName;
    private int _startingBitOffset;
    private bool _isSelected;
    private IOController.Polarity _polarity;

    public Dictionary<IOPort,int> PortSizeMap { get; set; }
    public Dictionary<IOPort, int> PortBlockedPinsMap { get; set; }

    public event PropertyChangedEventHandler PropertyChanged;

    public event Action SelectionChanged;
    /// <summary>
    /// The first argument still holds the current values; the second is a copy with the new value
    /// applied.
    /// </summary>
    public event Action<PortMapItemViewModel, PortMapItemViewModel> PropertyChanging;

    /// <summary>
    /// Raises PropertyChanged for every bound property, including the derived BlockedBits, with no
    /// PropertyChanging.
    /// </summary>
    public void Refresh()
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LogicalPortName)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Polarity)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DataSize)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PortSize)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PhysicalPortName)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StartingBitOffset)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BlockedBits)));
    }

    public void RefreshBlockedBits()
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BlockedBits)));
    }
    
    private void SetProperty<T>(ref T backingField, T value, [CallerMemberName]string propertyName = null)
    {

        // Two nulls, or Equals reporting a match, count as no change and raise nothing.
        if ((value == null && backingField == null) || (value != null && value.Equals(backingField)))
        {
            return;
        }
        // The copy takes only the seven backing fields; its dictionaries and event handlers stay
        // unset.
        PortMapItemViewModel oldValue = new PortMapItemViewModel{_logicalPortName = _logicalPortName, _polarity=_polarity, _dataSize = _dataSize, _portSize = _portSize, _physicalPortName = _physicalPortName, _startingBitOffset = _startingBitOffset, _isSelected = _isSelected};
        // Writes the incoming value into the copy's matching field; the casts through object unbox
        // to that field's type.
        switch (propertyName)
        {
            case nameof(LogicalPortName):
                oldValue._logicalPortName = (string)(object)value;
                break;
            case nameof(Polarity):
                oldValue._polarity = (IOController.Polarity)(object)value;
                break;
            case nameof(DataSize):
                oldValue._dataSize = (int)(object)value;
                break;
            case nameof(PortSize):
                oldValue._portSize = (int)(object)value;
                break;
            case nameof(PhysicalPortName):
                oldValue._physicalPortName = (IOPort)(object)value;
                break;
            case nameof(StartingBitOffset):
                oldValue._startingBitOffset = (int)(object)value;
                break;
            case nameof(IsSelected):
                oldValue._isSelected = (bool)(object)value;
                break;
        } 
        // Handlers run before backingField is assigned, so reading this gives the old state.
        PropertyChanging?.Invoke(this,oldValue);
        backingField = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
