/*
 * Drives a scan board's digital IO for the marker's IO instructions. MapPort turns each logical
 * port named in PortMaps into a physical port, bit offset, mask and polarity, and the write,
 * toggle, read and wait methods work on those bits through the IRTC instance given to
 * SetRTCInstance. Output writes go through WritePhysicalPort, which merges the masked bits into a
 * shadow value kept per output port before sending to the board, so toggles and timed restores
 * start from the last written value, not from a board read. SwitchLaserPin drives one
 * special-function pin. The settings UI is filled from PortMaps; its callback rebuilds Ports and
 * PortMaps and reapplies the configuration when connected.
 */
using OBNELIN.Marker.Device;
using OBNELIN.Marker.Device.IOController;
using OBNELIN.Marker.Plugin.GUI;
using OBNELIN.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Controls;

namespace OBNELIN.Marker.RtcPlugin
{
    /// <summary>
    /// The board instance must be set with SetRTCInstance before Initialize or any IO method runs,
    /// since they reach the board only through _devAccess.
    /// </summary>
    public class RTCIOController : OBNELIN.Marker.Device.IOController.BaseIOController
    {
        /// <summary>
        /// Set only by SetRTCInstance and cleared by Disconnect.
        /// </summary>
        private IRTC _devAccess = null;
        /// <summary>
        /// Shadow copies of what was last written to the laser, extension 1 and extension 2 output
        /// ports; GetOutput reads them in place of the board.
        /// </summary>
        private uint _outLaser = 0;
        private uint _outExt1 = 0;
        private uint _outExt2 = 0;

        /// <summary>
        /// Gets a list of PortMapItems - a mapping between logical/physica IO ports for use by io instructutions
        /// </summary>
        public IList<PortMapItem> PortMaps { get; }

        /// <summary>
        /// The constructor points each of these at the matching method of this class through
        /// SetIODelegates; Initialize and DoShowUICallback call the configuration step through its
        /// delegate.
        /// </summary>
        internal Func<PortDefinition, bool, int, int, IOPortCondition, Guid?, Guid> WritePortNDelegate { get; set; }
        internal Func<PortDefinition, uint, int, int, IOPortCondition, Guid?, Guid> WritePortDelegate { get; set; }
        internal Func<PortDefinition, uint, IOPortCondition, Guid?, Guid> TogglePortDelegate { get; set; }
        internal Func<double, IOPortCondition, Guid?, (Guid InstructionGuid, bool TimedOut)> WaitForExternalStartDelegate { get; set; }
        internal Func<PortDefinition, uint, double, IOPortCondition, Guid?, (Guid InstructionGuid, bool TimedOut)> WaitPortDelegate { get; set; }
        internal Func<PortDefinition, bool> ReadPortNDelegate { get; set; }
        internal Func<PortDefinition, uint> ReadPortDelegate { get; set; }
        internal Action<IList<PortMapItem>, SpecialFunctions, bool> ApplyPortConfigurationDelegate { get; set; }
        /// <summary>
        /// Handed to ApplyPortConfigurationDelegate with PortMaps and SpecialFunctions.
        /// </summary>
        public bool AssignUnusedIOPins { get; set; } = true;
        /// <summary>
        /// Bit widths of the physical ports; DoShowUI shows them and gives them to the view as its
        /// port size map.
        /// </summary>
        public IDictionary<IOPort, int> InputPhysicalPorts { get; }
        public IDictionary<IOPort, int> OutputPhysicalPorts { get; }
        public SpecialFunctions SpecialFunctions { get; }

        public RTCIOController()
        {
            // Starts with no logical ports; they are added back only by DoShowUICallback, together
            // with PortMaps.
            Ports.Clear();
            PortMaps = new List<PortMapItem>();
            InputPhysicalPorts = new Dictionary<IOPort, int>
            {
                {IOPort.InExtension1, 16 }
            };
            OutputPhysicalPorts = new Dictionary<IOPort, int>
            {
                {IOPort.OutExtension1, 16},
                {IOPort.OutExtension2, 8},
            };
            SpecialFunctions = new SpecialFunctions();
            SetIODelegates();
        }

        /// <summary>
        /// Must run before any board access, and again after each Disconnect.
        /// </summary>
        public void SetRTCInstance(IRTC Inst) {

            _devAccess = Inst;
        }

        public override void Initialize()
        {
            // Needs _devAccess set, because ApplyPortConfiguration writes to the board.
            ApplyPortConfigurationDelegate?.Invoke(PortMaps, SpecialFunctions, AssignUnusedIOPins);
        }

        /// <summary>
        /// Only sets the flag and raises the event; the board itself is not touched here.
        /// </summary>
        public override void Connect()
        {
            Logger?.Info("RTC IO Controler connect");
            IsConnected = true;
            InvokeConnected();
        }

        public override void Disconnect()
        {
            Logger?.Info("RTC IO Controler disconnect");
            // From here on the IO methods have no board to use until SetRTCInstance is called
            // again.
            _devAccess = null;
            IsConnected = false;
            InvokeDisconnected();
        }

        internal void SetIODelegates()
        {
            WritePortNDelegate = WritePortN;
            WritePortDelegate = WritePort;
            TogglePortDelegate = TogglePort;
            WaitForExternalStartDelegate = WaitForExternalStart;
            WaitPortDelegate = WaitPort;
            ReadPortNDelegate = ReadPortN;
            ReadPortDelegate = ReadPort;
            ApplyPortConfigurationDelegate = ApplyPortConfiguration;
        }

        // The IO instructions below run at once on the board. What an IOPortCondition asks for and which list a
        // parentListGuid names can't be worked out here: both are taken and left unused. Delay, duration and timeout
        // are in ms.

        /// <summary>
        /// Writes true (1) or false (0) to the logical port.
        /// </summary>
        public Guid WritePortN(PortDefinition port, bool value, int delay, int duration, IOPortCondition condition, Guid? parentListGuid) =>
            WritePort(port, value ? 1u : 0u, delay, duration, condition, parentListGuid);

        /// <summary>
        /// After the delay, writes the value to the logical port's bits of its physical port; with a duration, the bits
        /// are put back as they were once it has passed.
        /// </summary>
        public Guid WritePort(PortDefinition port, uint value, int delay, int duration, IOPortCondition condition, Guid? parentListGuid)
        {
            // Example: DataSize 4 at StartingBitOffset 2 gives the mask 0x3C.
            var (physicalPort, offset, mask, polarity) = MapPort(port);
            // Shift binds tighter than &, so this is (value << offset) & mask: value 5 gives 0x14,
            // and bits of value wider than the port are dropped.
            var bits = value << offset & mask;
            // Active-low inverts only the port's own bits: 0x14 ^ 0x3C = 0x28.
            if (polarity == Polarity.ActiveLow)
                bits ^= mask;
            // A negative delay is treated as zero.
            Thread.Sleep(Math.Max(0, delay));
            // Taken from the shadow after the delay, so the restore below puts back what was set
            // just before this write.
            var previous = GetOutput(physicalPort);
            WritePhysicalPort(physicalPort, bits, mask);
            if (duration > 0)
            {
                Thread.Sleep(duration);
                // Only the port's masked bits go back; bits of other logical ports written
                // meanwhile are left as they are.
                WritePhysicalPort(physicalPort, previous, mask);
            }
            return Guid.NewGuid();
        }

        /// <summary>
        /// Inverts the bits of the logical port that the mask selects.
        /// </summary>
        public Guid TogglePort(PortDefinition port, uint mask, IOPortCondition condition, Guid? parentListGuid)
        {
            // Polarity is not used: a toggle inverts the current level whatever the port's
            // polarity.
            var (physicalPort, offset, portMask, _) = MapPort(port);
            var bits = mask << offset & portMask;
            // Passing bits as the write mask means only the selected bits change; mask 0b01 on a
            // port at offset 2 flips bit 2 alone.
            WritePhysicalPort(physicalPort, GetOutput(physicalPort) ^ bits, bits);
            return Guid.NewGuid();
        }

        /// <summary>
        /// Waits until the board reports a list started by its external start input.
        /// </summary>
        public (Guid InstructionGuid, bool TimedOut) WaitForExternalStart(double timeout, IOPortCondition condition, Guid? parentListGuid) =>
            WaitFor(() => (_devAccess.getStartstopInfo() & StartStopInfo.EXTERNAL_LIST_EXECUTION_STARTED) != 0, timeout);

        /// <summary>
        /// Waits until the logical port reads the value.
        /// </summary>
        public (Guid InstructionGuid, bool TimedOut) WaitPort(PortDefinition port, uint value, double timeout, IOPortCondition condition, Guid? parentListGuid) =>
            WaitFor(() => ReadPort(port) == value, timeout);

        /// <summary>
        /// Any nonzero value of the port, after polarity, counts as true.
        /// </summary>
        public bool ReadPortN(PortDefinition port) => ReadPort(port) != 0;

        /// <summary>
        /// Reads the logical port's bits of the board's input port (extension 1).
        /// </summary>
        public uint ReadPort(PortDefinition port)
        {
            var (_, offset, mask, polarity) = MapPort(port);
            // Always reads the board's input port, whatever physical port the mapping names.
            var bits = _devAccess.readIOPort() & mask;
            // Example with mask 0x3C: a raw 0x28 inverted for active-low is 0x14, and shifting
            // right by 2 gives 5.
            return (polarity == Polarity.ActiveLow ? bits ^ mask : bits) >> offset;
        }

        /// <summary>
        /// The physical port that PortMaps gives the logical port, and the port's bits and polarity there.
        /// </summary>
        private (IOPort Port, int Offset, uint Mask, Polarity Polarity) MapPort(PortDefinition port)
        {
            // First throws when no PortMaps entry has this name, so an unmapped port fails before
            // any board access.
            var logicalPort = PortMaps.First(n => n.LogicalPort.Name == port.Name);
            var size = logicalPort.LogicalPort.DataSize;
            var offset = logicalPort.LogicalPort.StartingBitOffset;
            // Sizes of 32 and up take the full mask because C# reduces a uint shift count to its
            // low five bits, so 1u << 32 would be 1 and give a zero-width mask.
            return (logicalPort.PhysicalPort, offset, (size >= 32 ? uint.MaxValue : (1u << size) - 1) << offset, logicalPort.LogicalPort.Polarity);
        }

        /// <summary>
        /// Any port other than Laser and OutExtension1 reads the extension 2 shadow.
        /// </summary>
        private uint GetOutput(IOPort port) => port == IOPort.Laser ? _outLaser : port == IOPort.OutExtension1 ? _outExt1 : _outExt2;

        /// <summary>
        /// Writes the masked bits of an output port, by the same board writes SwitchLaserPin makes.
        /// </summary>
        private void WritePhysicalPort(IOPort port, uint value, uint mask)
        {
            switch (port)
            {
                case IOPort.Laser:
                    // The laser port is sent whole from its shadow after the merge.
                    _outLaser = _outLaser & ~mask | value & mask;
                    _devAccess.setLaserPinOut(_outLaser);
                    break;
                case IOPort.OutExtension1:
                    _outExt1 = _outExt1 & ~mask | value & mask;
                    // Extension 1 is written through a masked board write, so only the masked bits
                    // change there.
                    _devAccess.writeIOPortMask(value & mask, mask);
                    break;
                case IOPort.OutExtension2:
                    // Extension 2 is an 8-bit port: the shadow is kept to its low byte and the
                    // whole byte is written.
                    _outExt2 = (_outExt2 & ~mask | value & mask) & 0xFF;
                    _devAccess.write8bitPort(_outExt2);
                    break;
            }
        }

        /// <summary>
        /// Polls the condition about every millisecond until it holds or the timeout in ms has
        /// passed; a new Guid is returned either way.
        /// </summary>
        private static (Guid InstructionGuid, bool TimedOut) WaitFor(Func<bool> condition, double timeout)
        {
            var watch = Stopwatch.StartNew();
            // The condition is checked before the timeout, so one that already holds returns
            // TimedOut false even with a timeout of zero.
            while (!condition())
            {
                if (watch.Elapsed.TotalMilliseconds >= timeout)
                    return (Guid.NewGuid(), true);
                Thread.Sleep(1);
            }
            return (Guid.NewGuid(), false);
        }

        /// <summary>
        /// Its arguments are not read; it puts the laser control and all laser pins into their off
        /// state and clears the laser shadow so later merges start from zero.
        /// </summary>
        private void ApplyPortConfiguration(IList<PortMapItem> portMaps, SpecialFunctions specialFunctions, bool assignUnusedIOPins)
        {
            _devAccess.setLaserControl(LaserControl.DISABLE_LASER);        //set all laser IO bits to default state
            _outLaser = 0;
            _devAccess.setLaserPinOut(0);
        }

        /// <summary>
        /// Builds the settings view: one row per input and output physical port with its width and
        /// a label such as "IN\tEXTENSION_1", then one view model per current PortMaps entry.
        /// </summary>
        protected override Control DoShowUI(string id)
        {
            var portDescription = new Dictionary<IOPort, string>
            {
                {IOPort.Laser, "LASER"},
                {IOPort.InExtension1, "EXTENSION_1"},
                {IOPort.OutExtension1, "EXTENSION_1"},
                {IOPort.OutExtension2, "EXTENSION_2"},
            };

            var portSizes = new ObservableCollection<Tuple<IOPort, int, string>>();
            portSizes.AddRange(from x in InputPhysicalPorts select Tuple.Create(x.Key, x.Value, $"IN\t{portDescription[x.Key]}"));
            portSizes.AddRange(from x in OutputPhysicalPorts select Tuple.Create(x.Key, x.Value, $"OUT\t{portDescription[x.Key]}"));

            RTCIOControllerSettingView settingsControl = new RTCIOControllerSettingView
            {
                PhysicalPortTypes = portSizes,
            };

            Dictionary<IOPort, int> portSizeMap = new Dictionary<IOPort, int>();
            // Tuples deconstruct into port, width and label; only port and width are kept for the
            // size map.
            foreach (var (k, v, desc) in settingsControl.PhysicalPortTypes)
            {
                portSizeMap[k] = v;
            }
            settingsControl.PortSizeMap = portSizeMap;
            settingsControl.ArmLaserPin = SpecialFunctions.ArmLaser.Pin;
            settingsControl.ArmLaserPolarity = SpecialFunctions.ArmLaser.Polarity;
            settingsControl.PilotPin = SpecialFunctions.Pilot.Pin;
            settingsControl.PilotPolarity = SpecialFunctions.Pilot.Polarity;

            foreach (var item in PortMaps)
            {
                // All view models share one size map and the view's blocked-pins map, so they see
                // the same port limits.
                settingsControl.PortMaps.Add(new PortMapItemViewModel
                {
                    PortSizeMap = portSizeMap,
                    PortBlockedPinsMap = settingsControl.PortBlockedPinsMap,
                    LogicalPortName = item.LogicalPort.Name,
                    Polarity = item.LogicalPort.Polarity,
                    DataSize = item.LogicalPort.DataSize,
                    PhysicalPortName = item.PhysicalPort,
                    StartingBitOffset = item.LogicalPort.StartingBitOffset
                });
            }

            return settingsControl;
        }

        /// <summary>
        /// Views of any other type are ignored and leave the settings unchanged.
        /// </summary>
        protected override void DoShowUICallback(PluginSettingsView settingsView)
        {
            if (settingsView.CustomSettingsView is RTCIOControllerSettingView settingsControl)
            {
                // Both lists are rebuilt from the view, so entries removed there are gone
                // afterwards.
                PortMaps.Clear();
                Ports.Clear();

                foreach (var item in settingsControl.PortMaps)
                {
                    var port = new PortDefinition
                    {
                        Name = item.LogicalPortName,
                        Direction = default(PortDirection),
                        Polarity = item.Polarity,
                        DataSize = item.DataSize,
                        StartingBitOffset = item.StartingBitOffset,
                        PortSize = item.PortSize,
                    };

                    // The same PortDefinition object is put into Ports and into its PortMapItem.
                    Ports.Add(port);
                    PortMaps.Add(new PortMapItem
                    {
                        LogicalPort = port,
                        PhysicalPort = item.PhysicalPortName
                    });
                }

                SpecialFunctions.ArmLaser.Pin = settingsControl.ArmLaserPin;
                SpecialFunctions.ArmLaser.Polarity = settingsControl.ArmLaserPolarity;
                SpecialFunctions.Pilot.Pin = settingsControl.PilotPin;
                SpecialFunctions.Pilot.Polarity = settingsControl.PilotPolarity;

                // When not connected, the new configuration is left for the next Initialize.
                if (IsConnected)
                    ApplyPortConfigurationDelegate?.Invoke(PortMaps, SpecialFunctions, AssignUnusedIOPins);
            }
        }

        /// <summary>
        /// The pin's level is high when enabling an active-high pin or disabling an active-low one,
        /// and low otherwise; ports other than the three output ports are left alone.
        /// </summary>
        public void SwitchLaserPin(LaserDigitalPin laserDigitalPin, BaseSpecialFunctionSettings specialFunction, bool enable)
        {
            // GetValue packs the physical port in the bits above the low byte and the bit number
            // in the low byte: 0x0203 is port value 2, bit 3, mask 0x08.
            var port = (IOPort)(specialFunction.GetValue >> 8);
            uint bitOffet = (uint)(specialFunction.GetValue & 0xFF);
            uint mask = 1u << (int)bitOffet;
            switch (port)
            {
                case IOPort.Laser:
                    if ((enable && specialFunction.Polarity == Polarity.ActiveHigh) ||
                       (!enable && specialFunction.Polarity == Polarity.ActiveLow))
                    {
                        if (laserDigitalPin == LaserDigitalPin.LaserArm) 
                        {
                            // Only the arm pin also switches the board's laser control, on before
                            // its pin is set and off before it is cleared.
                            _devAccess.enableLaser();   // set LaserControl to RTC to Enable RTC for Laser
                        } 
                        _outLaser |= mask;
                    }
                    else
                    {
                        if (laserDigitalPin == LaserDigitalPin.LaserArm) 
                        {
                            _devAccess.disableLaser();  // set LaserControl to 0 to switch Laser off
                        }
                        _outLaser &= ~mask;
                    }

                    _devAccess.setLaserPinOut(_outLaser);
                    break;

                case IOPort.OutExtension1:
                    // Only this one bit is written to the board, through the masked write.
                    uint value = (enable && specialFunction.Polarity == Polarity.ActiveHigh) ||
                                 (!enable && specialFunction.Polarity == Polarity.ActiveLow) ? mask : (uint)0;
                    _devAccess.writeIOPortMask(value, mask);
                    break;

                case IOPort.OutExtension2:
                    if ((enable && specialFunction.Polarity == Polarity.ActiveHigh) ||
                       (!enable && specialFunction.Polarity == Polarity.ActiveLow))
                    {
                        // The mask is cut to the low byte, so a bit number above 7 leaves the
                        // 8-bit port's value as it was, though it is still written out.
                        _outExt2 |= mask & 0xFF;
                    }
                    else
                    {
                        _outExt2 &= ~mask & 0xFF;
                    }
                    _devAccess.write8bitPort(_outExt2);
                    break;

            }
        }

    }
}
