/// <summary>
/// Enums of the board library that Enumeration.cs lacks, with the members this program uses. A value crosses to the
/// native side as its int.
/// </summary>
public enum RtcType : uint { RTC4, RTC5, RTC6, RTC4_ETH }
public enum ConnectionType : uint { Pci, IpAddress }
public enum ListNumber : uint { List1 = 1, List2 = 2 }
public enum LaserControl : uint { DISABLE_LASER }
/// <summary>
/// Zero means no axis (RtcPlugin's Utilities.TryMapRGAxesoSLAxes).
/// </summary>
public enum ScanAxes : uint { X = 1, Y = 2 }
public enum AnalogPins : uint { }
public enum AutoDelayMode : uint { }
public enum BootControl : uint { }
public enum CableLengthRange : uint { }
public enum ConnectionStatus : uint { }
public enum ControlMode : uint { }
public enum DemultiplexSettings : uint { }
public enum DownScalingOptions : uint { }
public enum EncoderNo : uint { }
public enum EncoderSelect : uint { }
public enum EncoderStorage : uint { }
public enum EncoderWaitMode : uint { }
public enum Features : uint { }
public enum FlashType : uint { }
public enum HeadCorTable : uint { }
public enum IOPorts : uint { }
public enum JumpModeFlag : uint { }
public enum LaserControlPort : uint { }
public enum LaserModes : uint { }
public enum LinkLossMode : uint { }
public enum LoadProgramFileMode : uint { }
public enum MarkingInfo : uint { }
public enum MasterSlaveConfig : uint { }
public enum MasterSlaveStatus : uint { }
public enum MeasureMode : uint { }
public enum MeasureSignal : uint { }
public enum MultiAxisMode : uint { }
public enum ScanAheadMode : uint { }
public enum ScanAheadSpeedMode : uint { }
public enum ScanHead : uint { }
public enum ScanSystemType : uint { }
public enum ServoBoardControlCommand : uint { }
