/*
 * Wraps a native controller object so managed code can drive it: each operation method forwards
 * its arguments through RtcServicePINVOKE with swigCPtr as the target, then checks
 * RtcServicePINVOKE.SWIGPendingException and rethrows anything the native call recorded before
 * returning. Enum arguments travel as their int values, object arguments as handles from their own
 * getCPtr, and class-typed results come back as new wrapper objects around returned native
 * pointers. The only state is the handle and the ownership flag, set by the internal constructor
 * and cleared by Dispose. Operations cover laser signals, jumps and marks, list control, I/O,
 * steppers, encoders, transforms and diagnostics, many in an immediate and a list-prefixed form.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Implements IDisposable so the native object can be released at a known point, with the finalizer
/// as the fallback when Dispose is never called. Operation methods are virtual except getValues,
/// checkRtcVersions and getRtcVersionErrors, so a subclass can intercept almost every native call
/// but not those three.
/// </summary>
public class IRTC : IDisposable {
  /// <summary>
  /// Pairs the native pointer with this wrapper; HandleRef keeps the wrapper reachable for the
  /// whole P/Invoke call, so the finalizer cannot run and delete the native object while a call
  /// using it is still in progress. A zero handle means the wrapper was disposed or built around a
  /// null pointer.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True only when this wrapper is responsible for deleting the native object; Dispose issues the
  /// native delete only while it is true and clears it first, so ownership is given up exactly
  /// once.
  /// </summary>
  private bool swigCMemOwnBase;

  /// <summary>
  /// Internal, so only this assembly can bind a wrapper to a raw pointer. Passing cMemoryOwn true
  /// hands deletion to this wrapper; false means the pointer belongs elsewhere and Dispose will
  /// only detach from it. A zero cPtr is accepted and gives a wrapper whose Dispose does nothing.
  /// </summary>
  internal IRTC(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Supplies the handle used when an IRTC is itself an argument to a native call. A null obj
  /// becomes a zero handle with no wrapper instead of a NullReferenceException, so the native side
  /// receives a null pointer.
  /// </summary>
  internal static HandleRef getCPtr(IRTC obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Runs only when Dispose() was never called, because Dispose() suppresses finalization. It
  /// passes false, but Dispose(bool) does not branch on that flag, so finalizer cleanup is the same
  /// as explicit cleanup.
  /// </summary>
  ~IRTC() {
    Dispose(false);
  }

  public void Dispose() {
    // Cleanup runs before finalization is suppressed; if Dispose(true) threw, the finalizer would
    // stay registered, and since the ownership flag is cleared before the delete, that later run
    // would only zero the handle.
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Subclasses that hold their own native resources override this and should call the base so the
  /// handle is still released. The lock makes two threads disposing at once perform the
  /// check-and-clear one after the other, so only one of them can reach the delete.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // A zero handle means there is nothing left to release, which makes a second Dispose, or
      // Dispose after the finalizer, a no-op.
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          // Cleared before calling delete_IRTC so that, even if this block were reached again with
          // the same pointer, no second native delete would be issued.
          swigCMemOwnBase = false;
          RtcServicePINVOKE.delete_IRTC(swigCPtr);
        }
        // The handle is zeroed whether or not the memory was owned, so a non-owning wrapper also
        // detaches; any method called afterwards still runs but passes IntPtr.Zero to the native
        // function.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Native failures are not returned as codes: the native layer records an exception, and the
  /// Pending check right after the call rethrows it here. The check must directly follow each
  /// native call, otherwise a failure of that call would not be reported at that call.
  /// </summary>
  public virtual void setCalibrationFactor20Bit(double CalFactor) {
    RtcServicePINVOKE.IRTC_setCalibrationFactor20Bit(swigCPtr, CalFactor);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The result is read before the pending check; if an exception is pending the value is dropped
  /// and the exception thrown, so a caller never receives a value from a failed call.
  /// </summary>
  public virtual double getCalibrationFactor20Bit() {
    double ret = RtcServicePINVOKE.IRTC_getCalibrationFactor20Bit(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Vel goes to the native side unchanged and the double that comes back is returned as is; this
  /// wrapper applies no scaling or unit conversion.
  /// </summary>
  public virtual double dbgGetRawSpeed(double Vel) {
    double ret = RtcServicePINVOKE.IRTC_dbgGetRawSpeed(swigCPtr, Vel);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The result wrapper is built with true as its second argument, which for this class's own
  /// constructor means the wrapper owns the native memory; the caller's RTCError is therefore the
  /// object that should be disposed, not this IRTC.
  /// </summary>
  public virtual RTCError getLastError() {
    RTCError ret = new RTCError(RtcServicePINVOKE.IRTC_getLastError(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Reaches a different native entry than getLastError, and each call builds a fresh owning
  /// RTCError, so two calls give two independent objects that must each be released.
  /// </summary>
  public virtual RTCError getError() {
    RTCError ret = new RTCError(RtcServicePINVOKE.IRTC_getError(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Code is forwarded as a raw uint; which codes are valid and what happens for an unknown one is
  /// decided by the native function.
  /// </summary>
  public virtual void resetError(uint Code) {
    RtcServicePINVOKE.IRTC_resetError(swigCPtr, Code);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Returns a new owning EthernetErrorDump per call; like the other owning getters, the object is
  /// created even if the pending check then throws, in which case the caller never receives it.
  /// </summary>
  public virtual EthernetErrorDump getErrorDumpEth() {
    EthernetErrorDump ret = new EthernetErrorDump(RtcServicePINVOKE.IRTC_getErrorDumpEth(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual BoardVersionInfo getBoardVersionInfo() {
    // Built with false as the second argument, so the BoardVersionInfo wrapper does not own the
    // native data it points to; unlike the getters that pass true, the caller has nothing of its
    // own to release.
    BoardVersionInfo ret = new BoardVersionInfo(RtcServicePINVOKE.IRTC_getBoardVersionInfo(swigCPtr), false);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual BoardInfo getBoardInfo() {
    // Same non-owning construction as getBoardVersionInfo: disposing the returned BoardInfo never
    // deletes the native data behind it.
    BoardInfo ret = new BoardInfo(RtcServicePINVOKE.IRTC_getBoardInfo(swigCPtr), false);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual BoardNetworkSettings getBoardNetworkSettings() {
    // Also non-owning; BoardNetworkSettings, BoardVersionInfo and BoardInfo are the only getters
    // in this class that pass false.
    BoardNetworkSettings ret = new BoardNetworkSettings(RtcServicePINVOKE.IRTC_getBoardNetworkSettings(swigCPtr), false);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns the native value as a plain uint; any packing of version parts into its bits is left
  /// to the caller to interpret, this wrapper splits nothing.
  /// </summary>
  public virtual uint getHexVersion() {
    uint ret = RtcServicePINVOKE.IRTC_getHexVersion(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Distinct native entry from getHexVersion; the two numbers are not derived from each other
  /// here.
  /// </summary>
  public virtual uint getRtcVersion() {
    uint ret = RtcServicePINVOKE.IRTC_getRtcVersion(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Serial number arrives as a uint, so it cannot be negative and tops out at 4294967295.
  /// </summary>
  public virtual uint getSerialNumber() {
    uint ret = RtcServicePINVOKE.IRTC_getSerialNumber(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Another raw uint read with no caching; each call goes to the native side again.
  /// </summary>
  public virtual uint getBiosVersion() {
    uint ret = RtcServicePINVOKE.IRTC_getBiosVersion(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual McuFirmwareVersion getMcuVersion() {
    // Returns an owning McuFirmwareVersion, unlike the uint version getters above.
    McuFirmwareVersion ret = new McuFirmwareVersion(RtcServicePINVOKE.IRTC_getMcuVersion(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// StoreProgramMode crosses as its int value; C# enum casts do not validate, so a value outside
  /// the declared members is passed through unchanged.
  /// </summary>
  public virtual void storeProgram(StoreProgramMode Mode) {
    RtcServicePINVOKE.IRTC_storeProgram(swigCPtr, (int)Mode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// BootControl is also passed as int with no range check in this wrapper.
  /// </summary>
  public virtual void setBootControl(BootControl Mode) {
    RtcServicePINVOKE.IRTC_setBootControl(swigCPtr, (int)Mode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Head and Axis are both reduced to ints and Value is forwarded as is. Note the spelling
  /// MultiPlexing here against Multiplexing in the high-bandwidth variant; each matches its native
  /// entry name exactly, so renaming either side would break the binding.
  /// </summary>
  public virtual uint getReturnChannelMultiPlexingLowBwValue(ScanHead Head, ScanAxes Axis, uint Value) {
    uint ret = RtcServicePINVOKE.IRTC_getReturnChannelMultiPlexingLowBwValue(swigCPtr, (int)Head, (int)Axis, Value);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// High-bandwidth counterpart to the method above, reaching a separate native function with the
  /// same argument order Head, Axis, Value.
  /// </summary>
  public virtual uint getReturnChannelMultiplexingHighBwValue(ScanHead Head, ScanAxes Axis, uint Value) {
    uint ret = RtcServicePINVOKE.IRTC_getReturnChannelMultiplexingHighBwValue(swigCPtr, (int)Head, (int)Axis, Value);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns the native bool as marshalled by the P/Invoke declaration; no caching, each call asks
  /// again.
  /// </summary>
  public virtual bool isProgramFileLoadedOnInit() {
    bool ret = RtcServicePINVOKE.IRTC_isProgramFileLoadedOnInit(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Takes one table choice per head and sends both in a single native call, so both heads are set
  /// together rather than one at a time.
  /// </summary>
  public virtual void selectCorTable(HeadCorTable HeadA, HeadCorTable HeadB) {
    RtcServicePINVOKE.IRTC_selectCorTable(swigCPtr, (int)HeadA, (int)HeadB);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// TableNo and ParaNo are unsigned indices; they cannot be negative, and any upper bound is
  /// enforced, if at all, by the native function.
  /// </summary>
  public virtual double getTableParameter(uint TableNo, uint ParaNo) {
    double ret = RtcServicePINVOKE.IRTC_getTableParameter(swigCPtr, TableNo, ParaNo);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// LaserModes is passed as its int value; adding members to the enum only works if the native
  /// side knows the same numbers.
  /// </summary>
  public virtual void setLaserMode(LaserModes Mode) {
    RtcServicePINVOKE.IRTC_setLaserMode(swigCPtr, (int)Mode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// LaserControl enum forwarded as int, same rule as the other enum parameters.
  /// </summary>
  public virtual void setLaserControl(LaserControl Ctrl) {
    RtcServicePINVOKE.IRTC_setLaserControl(swigCPtr, (int)Ctrl);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// One of two setStandby overloads; C# picks this one for two doubles, and it reaches the native
  /// entry suffixed __SWIG_0.
  /// </summary>
  public virtual void setStandby(double HalfPeriod, double PulseLength) {
    RtcServicePINVOKE.IRTC_setStandby__SWIG_0(swigCPtr, HalfPeriod, PulseLength);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Object form of setStandby, reaching the __SWIG_1 entry; it passes the handle from
  /// StandbyParameters.getCPtr, so the native side reads the object the wrapper points at, not
  /// managed copies of its fields.
  /// </summary>
  public virtual void setStandby(StandbyParameters Parameters) {
    RtcServicePINVOKE.IRTC_setStandby__SWIG_1(swigCPtr, StandbyParameters.getCPtr(Parameters));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual StandbyParameters getStandby() {
    // Returns a new owning StandbyParameters, which can be handed straight back to the object
    // overload of setStandby.
    StandbyParameters ret = new StandbyParameters(RtcServicePINVOKE.IRTC_getStandby(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// List form of standby setup; only the two-double shape exists as a list variant, there is no
  /// list overload taking StandbyParameters.
  /// </summary>
  public virtual void listSetStandby(double HalfPeriod, double PulseLength) {
    RtcServicePINVOKE.IRTC_listSetStandby(swigCPtr, HalfPeriod, PulseLength);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Separate native entry from setLaserPulses below, though both take HalfPeriod then PulseLength
  /// in the same order.
  /// </summary>
  public virtual void listSetLaserPulses(double HalfPeriod, double PulseLength) {
    RtcServicePINVOKE.IRTC_listSetLaserPulses(swigCPtr, HalfPeriod, PulseLength);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Two delays passed on unchanged in the order on, then off; swapping the arguments at a call
  /// site is not detected here.
  /// </summary>
  public virtual void listSetLaserDelays(double LaserOnDelay, double LaserOffDelay) {
    RtcServicePINVOKE.IRTC_listSetLaserDelays(swigCPtr, LaserOnDelay, LaserOffDelay);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Passes the configuration object's handle; the list variant below takes the same type and
  /// reaches its own native entry.
  /// </summary>
  public virtual void configLaserSignals(LaserSignalConfig Config) {
    RtcServicePINVOKE.IRTC_configLaserSignals(swigCPtr, LaserSignalConfig.getCPtr(Config));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// List counterpart of configLaserSignals with an identical argument shape.
  /// </summary>
  public virtual void listConfigLaserSignals(LaserSignalConfig Config) {
    RtcServicePINVOKE.IRTC_listConfigLaserSignals(swigCPtr, LaserSignalConfig.getCPtr(Config));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Immediate counterpart of listSetLaserPulses, with the same HalfPeriod, PulseLength order.
  /// </summary>
  public virtual void setLaserPulses(double HalfPeriod, double PulseLength) {
    RtcServicePINVOKE.IRTC_setLaserPulses(swigCPtr, HalfPeriod, PulseLength);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Enabled and Delay go in one call, so Delay is sent even when Enabled is false; what the native
  /// side does with it then is up to that side.
  /// </summary>
  public virtual void setLaserPulseSync(bool Enabled, double Delay) {
    RtcServicePINVOKE.IRTC_setLaserPulseSync(swigCPtr, Enabled, Delay);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// TimeLength is a double while Laser2SkipCount is an unsigned count, so a negative skip count
  /// cannot be expressed.
  /// </summary>
  public virtual void setLaserPulsePick(double TimeLength, uint Laser2SkipCount) {
    RtcServicePINVOKE.IRTC_setLaserPulsePick(swigCPtr, TimeLength, Laser2SkipCount);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Single double forwarded unchanged.
  /// </summary>
  public virtual void setQswitchDelay(double Delay) {
    RtcServicePINVOKE.IRTC_setQswitchDelay(swigCPtr, Delay);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Immediate form; listSetFirstpulseKiller below is the list form with the same single
  /// PulseLength argument.
  /// </summary>
  public virtual void setFirstpulseKiller(double PulseLength) {
    RtcServicePINVOKE.IRTC_setFirstpulseKiller(swigCPtr, PulseLength);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// List form of setFirstpulseKiller.
  /// </summary>
  public virtual void listSetFirstpulseKiller(double PulseLength) {
    RtcServicePINVOKE.IRTC_listSetFirstpulseKiller(swigCPtr, PulseLength);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Takes no arguments beyond the handle; laserSignalOff is its separate opposite entry.
  /// </summary>
  public virtual void laserSignalOn() {
    RtcServicePINVOKE.IRTC_laserSignalOn(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Opposite of laserSignalOn, a separate native entry.
  /// </summary>
  public virtual void laserSignalOff() {
    RtcServicePINVOKE.IRTC_laserSignalOff(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// List-prefixed variant of laserSignalOn, reaching its own native function.
  /// </summary>
  public virtual void listLaserSignalOn() {
    RtcServicePINVOKE.IRTC_listLaserSignalOn(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// List-prefixed variant of laserSignalOff.
  /// </summary>
  public virtual void listLaserSignalOff() {
    RtcServicePINVOKE.IRTC_listLaserSignalOff(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// One double Period forwarded; no unit conversion happens in this wrapper.
  /// </summary>
  public virtual void listLaserOn(double Period) {
    RtcServicePINVOKE.IRTC_listLaserOn(swigCPtr, Period);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// MaxPeriod is a double and NrExtPulses an unsigned count.
  /// </summary>
  public virtual void listLaserOnPulses(double MaxPeriod, uint NrExtPulses) {
    RtcServicePINVOKE.IRTC_listLaserOnPulses(swigCPtr, MaxPeriod, NrExtPulses);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// No arguments; enableLaser and disableLaser are separate native entries rather than one call
  /// with a flag.
  /// </summary>
  public virtual void enableLaser() {
    RtcServicePINVOKE.IRTC_enableLaser(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void disableLaser() {
    RtcServicePINVOKE.IRTC_disableLaser(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// DigitalPins overload, mapped to native entry __SWIG_0; the uint overload below maps to
  /// __SWIG_1.
  /// </summary>
  public virtual void setLaserPinOut(DigitalPins Output) {
    RtcServicePINVOKE.IRTC_setLaserPinOut__SWIG_0(swigCPtr, DigitalPins.getCPtr(Output));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Raw bit-pattern overload, native entry __SWIG_1.
  /// </summary>
  public virtual void setLaserPinOut(uint Pins) {
    RtcServicePINVOKE.IRTC_setLaserPinOut__SWIG_1(swigCPtr, Pins);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The list pair numbers its entries the other way round from setLaserPinOut: here the uint form
  /// is __SWIG_0 and the DigitalPins form is __SWIG_1, so when adding or editing overloads match
  /// entries by parameter types, not by suffix.
  /// </summary>
  public virtual void listSetLaserPinOut(uint Output) {
    RtcServicePINVOKE.IRTC_listSetLaserPinOut__SWIG_0(swigCPtr, Output);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// DigitalPins list overload, native entry __SWIG_1.
  /// </summary>
  public virtual void listSetLaserPinOut(DigitalPins Output) {
    RtcServicePINVOKE.IRTC_listSetLaserPinOut__SWIG_1(swigCPtr, DigitalPins.getCPtr(Output));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Three delays sent together in the order jump, mark, polygon; there is no immediate counterpart
  /// in this class.
  /// </summary>
  public virtual void listSetScannerDelays(double JumpDelay, double MarkDelay, double PolygonDelay) {
    RtcServicePINVOKE.IRTC_listSetScannerDelays(swigCPtr, JumpDelay, MarkDelay, PolygonDelay);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Read from the native library once during type initialization and held for the life of the
  /// process; later native changes would not be seen through this field.
  /// </summary>
  public static readonly double ResetEdgeLevel = RtcServicePINVOKE.IRTC_ResetEdgeLevel_get();

  /// <summary>
  /// Five settings sent in one call; the order VarPoly, DirectMove3D, EdgeLevel, MinJumpDelay,
  /// JumpLengthLimit must match the native signature.
  /// </summary>
  public virtual void setDelayMode(bool VarPoly, bool DirectMove3D, double EdgeLevel, double MinJumpDelay, double JumpLengthLimit) {
    RtcServicePINVOKE.IRTC_setDelayMode(swigCPtr, VarPoly, DirectMove3D, EdgeLevel, MinJumpDelay, JumpLengthLimit);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// List counterpart of setDelayMode with the identical five-argument order.
  /// </summary>
  public virtual void listSetDelayMode(bool VarPoly, bool DirectMove3D, double EdgeLevel, double MinJumpDelay, double JumpLengthLimit) {
    RtcServicePINVOKE.IRTC_listSetDelayMode(swigCPtr, VarPoly, DirectMove3D, EdgeLevel, MinJumpDelay, JumpLengthLimit);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// List form; setJumpSpeed below is the immediate form with the same single argument.
  /// </summary>
  public virtual void listSetJumpSpeed(double JumpSpeed) {
    RtcServicePINVOKE.IRTC_listSetJumpSpeed(swigCPtr, JumpSpeed);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void setJumpSpeed(double JumpSpeed) {
    RtcServicePINVOKE.IRTC_setJumpSpeed(swigCPtr, JumpSpeed);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The jump family varies along three lines, each a separate native entry: absolute or relative,
  /// 2D or 3d (adds Z), and timed (adds T as the last argument) or not. This is the timed absolute
  /// 2D form.
  /// </summary>
  public virtual void listTimedJumpAbs(double X, double Y, double T) {
    RtcServicePINVOKE.IRTC_listTimedJumpAbs(swigCPtr, X, Y, T);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Timed absolute 3d form; Z is inserted before T, so T stays last.
  /// </summary>
  public virtual void listTimedJumpAbs3d(double X, double Y, double Z, double T) {
    RtcServicePINVOKE.IRTC_listTimedJumpAbs3d(swigCPtr, X, Y, Z, T);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Timed relative 2D form.
  /// </summary>
  public virtual void listTimedJumpRel(double X, double Y, double T) {
    RtcServicePINVOKE.IRTC_listTimedJumpRel(swigCPtr, X, Y, T);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Timed relative 3d form.
  /// </summary>
  public virtual void listTimedJumpRel3d(double X, double Y, double Z, double T) {
    RtcServicePINVOKE.IRTC_listTimedJumpRel3d(swigCPtr, X, Y, Z, T);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Plain absolute 2D jump with no time argument.
  /// </summary>
  public virtual void listJumpAbs(double X, double Y) {
    RtcServicePINVOKE.IRTC_listJumpAbs(swigCPtr, X, Y);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Absolute 3d jump.
  /// </summary>
  public virtual void listJumpAbs3d(double X, double Y, double Z) {
    RtcServicePINVOKE.IRTC_listJumpAbs3d(swigCPtr, X, Y, Z);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Relative 2D jump.
  /// </summary>
  public virtual void listJumpRel(double X, double Y) {
    RtcServicePINVOKE.IRTC_listJumpRel(swigCPtr, X, Y);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Relative 3d jump.
  /// </summary>
  public virtual void listJumpRel3d(double X, double Y, double Z) {
    RtcServicePINVOKE.IRTC_listJumpRel3d(swigCPtr, X, Y, Z);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// RelPos is a signed int, so negative offsets reach the native side; listMgmtListjumpPos below
  /// takes an unsigned AbsPos instead.
  /// </summary>
  public virtual void listMgmtListjumpRel(int RelPos) {
    RtcServicePINVOKE.IRTC_listMgmtListjumpRel(swigCPtr, RelPos);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Unsigned absolute position; a negative value cannot be expressed.
  /// </summary>
  public virtual void listMgmtListjumpPos(uint AbsPos) {
    RtcServicePINVOKE.IRTC_listMgmtListjumpPos(swigCPtr, AbsPos);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Immediate form takes Flag, a Length and a tuning object handle; the list form below only
  /// carries Flag.
  /// </summary>
  public virtual void setJumpMode(JumpModeFlag Flag, uint Length, JumpModeTuningParameters Parameters) {
    RtcServicePINVOKE.IRTC_setJumpMode(swigCPtr, (int)Flag, Length, JumpModeTuningParameters.getCPtr(Parameters));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// List form carrying only the mode flag.
  /// </summary>
  public virtual void listSetJumpMode(JumpModeFlag Flag) {
    RtcServicePINVOKE.IRTC_listSetJumpMode(swigCPtr, (int)Flag);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The path string is passed to the native side as is, with no null or existence check here; the
  /// uint result is returned unchanged.
  /// </summary>
  public virtual uint loadJumpTable(string FilePathUtf8, uint TableNumber) {
    uint ret = RtcServicePINVOKE.IRTC_loadJumpTable(swigCPtr, FilePathUtf8, TableNumber);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Six values in a fixed order: Head as int, then PosAck, Offset, MinDelay, MaxDelay and
  /// ListPosition.
  /// </summary>
  public virtual void createJumpTable(ScanHead Head, uint PosAck, double Offset, double MinDelay, double MaxDelay, uint ListPosition) {
    RtcServicePINVOKE.IRTC_createJumpTable(swigCPtr, (int)Head, PosAck, Offset, MinDelay, MaxDelay, ListPosition);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// List form of mark speed, mirroring listSetJumpSpeed.
  /// </summary>
  public virtual void listSetMarkSpeed(double MarkSpeed) {
    RtcServicePINVOKE.IRTC_listSetMarkSpeed(swigCPtr, MarkSpeed);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Immediate form of mark speed.
  /// </summary>
  public virtual void setMarkSpeed(double MarkSpeed) {
    RtcServicePINVOKE.IRTC_setMarkSpeed(swigCPtr, MarkSpeed);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Mark family mirrors the jump family: absolute or relative, 2D or 3d, timed with T last or
  /// untimed, each a separate native entry. This is timed absolute 2D.
  /// </summary>
  public virtual void listTimedMarkAbs(double X, double Y, double T) {
    RtcServicePINVOKE.IRTC_listTimedMarkAbs(swigCPtr, X, Y, T);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Timed absolute 3d; Z sits before T.
  /// </summary>
  public virtual void listTimedMarkAbs3d(double X, double Y, double Z, double T) {
    RtcServicePINVOKE.IRTC_listTimedMarkAbs3d(swigCPtr, X, Y, Z, T);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Untimed absolute 2D mark.
  /// </summary>
  public virtual void listMarkAbs(double X, double Y) {
    RtcServicePINVOKE.IRTC_listMarkAbs(swigCPtr, X, Y);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Untimed absolute 3d mark.
  /// </summary>
  public virtual void listMarkAbs3d(double X, double Y, double Z) {
    RtcServicePINVOKE.IRTC_listMarkAbs3d(swigCPtr, X, Y, Z);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Timed relative 2D mark.
  /// </summary>
  public virtual void listTimedMarkRel(double X, double Y, double T) {
    RtcServicePINVOKE.IRTC_listTimedMarkRel(swigCPtr, X, Y, T);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Timed relative 3d mark.
  /// </summary>
  public virtual void listTimedMarkRel3d(double X, double Y, double Z, double T) {
    RtcServicePINVOKE.IRTC_listTimedMarkRel3d(swigCPtr, X, Y, Z, T);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Untimed relative 2D mark.
  /// </summary>
  public virtual void listMarkRel(double X, double Y) {
    RtcServicePINVOKE.IRTC_listMarkRel(swigCPtr, X, Y);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Untimed relative 3d mark.
  /// </summary>
  public virtual void listMarkRel3d(double X, double Y, double Z) {
    RtcServicePINVOKE.IRTC_listMarkRel3d(swigCPtr, X, Y, Z);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Takes X, Y and Alpha only; the shape parameters A, B, Phi0 and Phi are set through the
  /// separate listSetEllipse call.
  /// </summary>
  public virtual void listMarkEllipseAbs(double X, double Y, double Alpha) {
    RtcServicePINVOKE.IRTC_listMarkEllipseAbs(swigCPtr, X, Y, Alpha);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// All four values are doubles, including Nprev and Npost, and are forwarded unchanged in this
  /// order.
  /// </summary>
  public virtual void setSkyWritingPara(double TimeLag, double LaserOnShift, double Nprev, double Npost) {
    RtcServicePINVOKE.IRTC_setSkyWritingPara(swigCPtr, TimeLag, LaserOnShift, Nprev, Npost);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// SkyWritingModes passed as its int value.
  /// </summary>
  public virtual void setSkyWritingMode(SkyWritingModes Mode) {
    RtcServicePINVOKE.IRTC_setSkyWritingMode(swigCPtr, (int)Mode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Immediate limit; the list form follows below.
  /// </summary>
  public virtual void setSkyWritingLimit(double Limit) {
    RtcServicePINVOKE.IRTC_setSkyWritingLimit(swigCPtr, Limit);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// List form of setSkyWritingLimit.
  /// </summary>
  public virtual void listSetSkyWritingLimit(double Limit) {
    RtcServicePINVOKE.IRTC_listSetSkyWritingLimit(swigCPtr, Limit);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// List form of setSkyWritingMode.
  /// </summary>
  public virtual void listSetSkyWritingMode(SkyWritingModes Mode) {
    RtcServicePINVOKE.IRTC_listSetSkyWritingMode(swigCPtr, (int)Mode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// List form of setSkyWritingPara with the same four-double order.
  /// </summary>
  public virtual void listSetSkyWritingPara(double TimeLag, double LaserOnShift, double Nprev, double Npost) {
    RtcServicePINVOKE.IRTC_listSetSkyWritingPara(swigCPtr, TimeLag, LaserOnShift, Nprev, Npost);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Four ellipse values A, B, Phi0, Phi forwarded in order.
  /// </summary>
  public virtual void listSetEllipse(double A, double B, double Phi0, double Phi) {
    RtcServicePINVOKE.IRTC_listSetEllipse(swigCPtr, A, B, Phi0, Phi);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Micro-vector family: absolute or relative, 2D or 3d, each ending with LasOn then LasOff; this
  /// is absolute 2D.
  /// </summary>
  public virtual void listMicroVectorAbs(double X, double Y, double LasOn, double LasOff) {
    RtcServicePINVOKE.IRTC_listMicroVectorAbs(swigCPtr, X, Y, LasOn, LasOff);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Absolute 3d micro-vector; Z is inserted before the two laser times.
  /// </summary>
  public virtual void listMicroVectorAbs3d(double X, double Y, double Z, double LasOn, double LasOff) {
    RtcServicePINVOKE.IRTC_listMicroVectorAbs3d(swigCPtr, X, Y, Z, LasOn, LasOff);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Relative 2D micro-vector.
  /// </summary>
  public virtual void listMicroVectorRel(double X, double Y, double LasOn, double LasOff) {
    RtcServicePINVOKE.IRTC_listMicroVectorRel(swigCPtr, X, Y, LasOn, LasOff);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Relative 3d micro-vector.
  /// </summary>
  public virtual void listMicroVectorRel3d(double X, double Y, double Z, double LasOn, double LasOff) {
    RtcServicePINVOKE.IRTC_listMicroVectorRel3d(swigCPtr, X, Y, Z, LasOn, LasOff);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Absolute jump with DrillTime; the Drill2 form below adds XOff and YOff at the end.
  /// </summary>
  public virtual void listJumpAbsDrill(double X, double Y, double DrillTime) {
    RtcServicePINVOKE.IRTC_listJumpAbsDrill(swigCPtr, X, Y, DrillTime);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Absolute drill form with two extra offsets, a separate native entry.
  /// </summary>
  public virtual void listJumpAbsDrill2(double X, double Y, double DrillTime, double XOff, double YOff) {
    RtcServicePINVOKE.IRTC_listJumpAbsDrill2(swigCPtr, X, Y, DrillTime, XOff, YOff);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Relative drill form.
  /// </summary>
  public virtual void listJumpRelDrill(double X, double Y, double DrillTime) {
    RtcServicePINVOKE.IRTC_listJumpRelDrill(swigCPtr, X, Y, DrillTime);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Relative drill form with offsets.
  /// </summary>
  public virtual void listJumpRelDrill2(double X, double Y, double DrillTime, double XOff, double YOff) {
    RtcServicePINVOKE.IRTC_listJumpRelDrill2(swigCPtr, X, Y, DrillTime, XOff, YOff);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Only an absolute arc exists in this class; ArcAngle is forwarded unchanged.
  /// </summary>
  public virtual void listArcAbs(double X, double Y, double ArcAngle) {
    RtcServicePINVOKE.IRTC_listArcAbs(swigCPtr, X, Y, ArcAngle);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Mode is a plain int rather than an enum, so any int value reaches the native side without even
  /// enum typing to guide callers.
  /// </summary>
  public virtual void listSetWobbelMode(double Transversal, double Longitudinal, double Freq, int Mode) {
    RtcServicePINVOKE.IRTC_listSetWobbelMode(swigCPtr, Transversal, Longitudinal, Freq, Mode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Immediate store; the list variant below reaches a separate native entry.
  /// </summary>
  public virtual void storeTimeStampCounter() {
    RtcServicePINVOKE.IRTC_storeTimeStampCounter(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listStoreTimeStampCounter() {
    RtcServicePINVOKE.IRTC_listStoreTimeStampCounter(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Takes a 32-bit counter, so it can express values only up to 4294967295; the Long variant below
  /// takes a 64-bit ulong for larger counter values.
  /// </summary>
  public virtual void listWaitForTimeStampCounter(uint TimeStampCounter) {
    RtcServicePINVOKE.IRTC_listWaitForTimeStampCounter(swigCPtr, TimeStampCounter);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Same 32-bit counter with a TimeoutMode passed as int.
  /// </summary>
  public virtual void listWaitForTimeStampCounterMode(uint TimeStampCounter, TimeoutMode Mode) {
    RtcServicePINVOKE.IRTC_listWaitForTimeStampCounterMode(swigCPtr, TimeStampCounter, (int)Mode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// 64-bit form that also takes MaxTimeout as an unsigned value; it pairs with getTimeStampLong,
  /// which also returns ulong.
  /// </summary>
  public virtual void listWaitForTimeStampCounterLong(ulong TimeStampCounter, TimeoutMode Mode, uint MaxTimeout) {
    RtcServicePINVOKE.IRTC_listWaitForTimeStampCounterLong(swigCPtr, TimeStampCounter, (int)Mode, MaxTimeout);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Returns the full 64-bit value, so unlike a uint it will not wrap after 4294967295.
  /// </summary>
  public virtual ulong getTimeStampLong() {
    ulong ret = RtcServicePINVOKE.IRTC_getTimeStampLong(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Single double delay forwarded unchanged.
  /// </summary>
  public virtual void listLongDelay(double Delay) {
    RtcServicePINVOKE.IRTC_listLongDelay(swigCPtr, Delay);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The following list management calls take no arguments beyond the handle and each reach their
  /// own native entry.
  /// </summary>
  public virtual void listNext() {
    RtcServicePINVOKE.IRTC_listNext(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listNop() {
    RtcServicePINVOKE.IRTC_listNop(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listContinue() {
    RtcServicePINVOKE.IRTC_listContinue(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listMgmtRepeat() {
    RtcServicePINVOKE.IRTC_listMgmtRepeat(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listMgmtReturn() {
    RtcServicePINVOKE.IRTC_listMgmtReturn(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Number is unsigned, so a negative count cannot be sent.
  /// </summary>
  public virtual void listMgmtUntil(uint Number) {
    RtcServicePINVOKE.IRTC_listMgmtUntil(swigCPtr, Number);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listMgmtSetEndOfList() {
    RtcServicePINVOKE.IRTC_listMgmtSetEndOfList(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// WaitID is forwarded as a raw uint.
  /// </summary>
  public virtual void listMgmtSetWait(uint WaitID) {
    RtcServicePINVOKE.IRTC_listMgmtSetWait(swigCPtr, WaitID);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// ListNumber as int plus an unsigned position; setStartList below is the same without a
  /// position.
  /// </summary>
  public virtual void setStartListPos(ListNumber ListNo, uint Pos) {
    RtcServicePINVOKE.IRTC_setStartListPos(swigCPtr, (int)ListNo, Pos);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void setStartList(ListNumber ListNo) {
    RtcServicePINVOKE.IRTC_setStartList(swigCPtr, (int)ListNo);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void releaseWait() {
    RtcServicePINVOKE.IRTC_releaseWait(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Returns the native status as a raw uint; any bit meanings are not decoded here.
  /// </summary>
  public virtual uint getWaitStatus() {
    uint ret = RtcServicePINVOKE.IRTC_getWaitStatus(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Two unsigned masks followed by a signed Pos, unlike the Pos variant below whose position is
  /// unsigned.
  /// </summary>
  public virtual void listMgmtListjumpCond(uint Ext1InMask1, uint Ext1InMask0, int Pos) {
    RtcServicePINVOKE.IRTC_listMgmtListjumpCond(swigCPtr, Ext1InMask1, Ext1InMask0, Pos);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Masks then a signed relative position.
  /// </summary>
  public virtual void listMgmtListjumpRelCond(uint Ext1InMask1, uint Ext1InMask0, int RelPos) {
    RtcServicePINVOKE.IRTC_listMgmtListjumpRelCond(swigCPtr, Ext1InMask1, Ext1InMask0, RelPos);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Masks then an unsigned absolute position.
  /// </summary>
  public virtual void listMgmtListjumpPosCond(uint Ext1InMask1, uint Ext1InMask0, uint AbsPos) {
    RtcServicePINVOKE.IRTC_listMgmtListjumpPosCond(swigCPtr, Ext1InMask1, Ext1InMask0, AbsPos);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The call family splits into plain, Abs, Cond (two masks before the position) and Repeat (a
  /// Repeats count after it), each its own native entry.
  /// </summary>
  public virtual void listMgmtCall(uint Pos) {
    RtcServicePINVOKE.IRTC_listMgmtCall(swigCPtr, Pos);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listMgmtCallAbs(uint Pos) {
    RtcServicePINVOKE.IRTC_listMgmtCallAbs(swigCPtr, Pos);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listMgmtCallCond(uint Ext1InMask1, uint Ext1InMask0, uint Pos) {
    RtcServicePINVOKE.IRTC_listMgmtCallCond(swigCPtr, Ext1InMask1, Ext1InMask0, Pos);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Pos then Repeats, both unsigned.
  /// </summary>
  public virtual void listMgmtCallRepeat(uint Pos, uint Repeats) {
    RtcServicePINVOKE.IRTC_listMgmtCallRepeat(swigCPtr, Pos, Repeats);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listMgmtCallAbsCond(uint Ext1InMask1, uint Ext1InMask0, uint Pos) {
    RtcServicePINVOKE.IRTC_listMgmtCallAbsCond(swigCPtr, Ext1InMask1, Ext1InMask0, Pos);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listMgmtCallAbsRepeat(uint Pos, uint Repeats) {
    RtcServicePINVOKE.IRTC_listMgmtCallAbsRepeat(swigCPtr, Pos, Repeats);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Sub-call family addressed by SubIndex instead of a position, with the same Abs, Cond and
  /// Repeat split as listMgmtCall.
  /// </summary>
  public virtual void listMgmtSubCall(uint SubIndex) {
    RtcServicePINVOKE.IRTC_listMgmtSubCall(swigCPtr, SubIndex);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listMgmtSubCallAbs(uint SubIndex) {
    RtcServicePINVOKE.IRTC_listMgmtSubCallAbs(swigCPtr, SubIndex);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listMgmtSubCallAbsCond(uint Ext1InMask1, uint Ext1InMask0, uint SubIndex) {
    RtcServicePINVOKE.IRTC_listMgmtSubCallAbsCond(swigCPtr, Ext1InMask1, Ext1InMask0, SubIndex);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listMgmtSubCallAbsRepeat(uint SubIndex, uint Repeats) {
    RtcServicePINVOKE.IRTC_listMgmtSubCallAbsRepeat(swigCPtr, SubIndex, Repeats);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listMgmtSubCallCond(uint Ext1InMask1, uint Ext1InMask0, uint SubIndex) {
    RtcServicePINVOKE.IRTC_listMgmtSubCallCond(swigCPtr, Ext1InMask1, Ext1InMask0, SubIndex);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listMgmtSubCallRepeat(uint SubIndex, uint Repeats) {
    RtcServicePINVOKE.IRTC_listMgmtSubCallRepeat(swigCPtr, SubIndex, Repeats);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Mem1 and Mem2 are unsigned sizes sent together in one call.
  /// </summary>
  public virtual void configList(uint Mem1, uint Mem2) {
    RtcServicePINVOKE.IRTC_configList(swigCPtr, Mem1, Mem2);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The returned int is cast back to ListNumber without validation, so a number outside the enum's
  /// members comes back as an unnamed ListNumber value rather than an error.
  /// </summary>
  public virtual ListNumber loadList(ListNumber ListNo, uint Pos) {
    ListNumber ret = (ListNumber)RtcServicePINVOKE.IRTC_loadList(swigCPtr, (int)ListNo, Pos);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// SubIndex forwarded as a raw uint.
  /// </summary>
  public virtual void loadSub(uint SubIndex) {
    RtcServicePINVOKE.IRTC_loadSub(swigCPtr, SubIndex);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual OutPointerState getListPointer() {
    // Returns an owning OutPointerState; getOutPointer returns the same type from a different
    // native entry.
    OutPointerState ret = new OutPointerState(RtcServicePINVOKE.IRTC_getListPointer(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Raw uint read from the native side on each call.
  /// </summary>
  public virtual uint getListSpace() {
    uint ret = RtcServicePINVOKE.IRTC_getListSpace(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void pauseList() {
    RtcServicePINVOKE.IRTC_pauseList(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void restartList() {
    RtcServicePINVOKE.IRTC_restartList(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void autoChangePos(uint Pos) {
    RtcServicePINVOKE.IRTC_autoChangePos(swigCPtr, Pos);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// List form; setControlMode below is the immediate form with the same enum.
  /// </summary>
  public virtual void listSetControlMode(ControlMode Mode) {
    RtcServicePINVOKE.IRTC_listSetControlMode(swigCPtr, (int)Mode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void disableExtStart() {
    RtcServicePINVOKE.IRTC_disableExtStart(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void setControlMode(ControlMode Mode) {
    RtcServicePINVOKE.IRTC_setControlMode(swigCPtr, (int)Mode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Immediate form; listSetExtstartpos below is the list form.
  /// </summary>
  public virtual void setExtstartpos(uint Pos) {
    RtcServicePINVOKE.IRTC_setExtstartpos(swigCPtr, Pos);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listSetExtstartpos(uint Pos) {
    RtcServicePINVOKE.IRTC_listSetExtstartpos(swigCPtr, Pos);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual OverallStatus getStatus() {
    // Returns a new owning OverallStatus per call, so a status snapshot does not change after it
    // is read.
    OverallStatus ret = new OverallStatus(RtcServicePINVOKE.IRTC_getStatus(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual OutPointerState getOutPointer() {
    OutPointerState ret = new OutPointerState(RtcServicePINVOKE.IRTC_getOutPointer(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// getInputPointer and setInputPointer are separate entries; nothing here ties a value read to a
  /// later write.
  /// </summary>
  public virtual uint getInputPointer() {
    uint ret = RtcServicePINVOKE.IRTC_getInputPointer(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void setInputPointer(uint InputPointer) {
    RtcServicePINVOKE.IRTC_setInputPointer(swigCPtr, InputPointer);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual StartStopInfo getStartstopInfo() {
    // Like loadList, the result is cast from int without checking it is a declared StartStopInfo
    // member.
    StartStopInfo ret = (StartStopInfo)RtcServicePINVOKE.IRTC_getStartstopInfo(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint getCounts() {
    // Raw uint count from the native side.
    uint ret = RtcServicePINVOKE.IRTC_getCounts(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual MarkingInfo getMarkingInfo() {
    // Unchecked int-to-enum cast into MarkingInfo.
    MarkingInfo ret = (MarkingInfo)RtcServicePINVOKE.IRTC_getMarkingInfo(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint getHeadStatus(ScanHead Head) {
    // Head goes in as int; the status comes back as an undecoded uint.
    uint ret = RtcServicePINVOKE.IRTC_getHeadStatus(swigCPtr, (int)Head);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual int getValue(SignalType Signal) {
    // Returns a raw int for Signal; getValueConv uses the same SignalType but a different native
    // entry and returns a double.
    int ret = RtcServicePINVOKE.IRTC_getValue(swigCPtr, (int)Signal);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint getOverrun() {
    // Raw uint read.
    uint ret = RtcServicePINVOKE.IRTC_getOverrun(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual MeasurementStatus getMeasurementStatus() {
    // Returns an owning MeasurementStatus.
    MeasurementStatus ret = new MeasurementStatus(RtcServicePINVOKE.IRTC_getMeasurementStatus(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Both Mode and Signal are cast to int and sent in one call.
  /// </summary>
  public virtual void setMeasurementMode(MeasureMode Mode, MeasureSignal Signal) {
    RtcServicePINVOKE.IRTC_setMeasurementMode(swigCPtr, (int)Mode, (int)Signal);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual uint waitForMeasurementNotBusy() {
    // Returns the native uint result; how long the call blocks is decided by the native function.
    uint ret = RtcServicePINVOKE.IRTC_waitForMeasurementNotBusy(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual ConnectionStatus checkConnection() {
    // Unchecked cast from the native int to ConnectionStatus.
    ConnectionStatus ret = (ConnectionStatus)RtcServicePINVOKE.IRTC_checkConnection(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Both values are forwarded as raw uints; this wrapper does not check PackageSizeInPowersOf2 or
  /// Flags.
  /// </summary>
  public virtual void ethConfigWaveformStreaming(uint PackageSizeInPowersOf2, uint Flags) {
    RtcServicePINVOKE.IRTC_ethConfigWaveformStreaming(swigCPtr, PackageSizeInPowersOf2, Flags);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Written as MasterSlaveConfig but getMasterSlave returns MasterSlaveStatus, a different enum
  /// type, so a value read back is not typed as the one written.
  /// </summary>
  public virtual void setMasterSlave(MasterSlaveConfig Flags) {
    RtcServicePINVOKE.IRTC_setMasterSlave(swigCPtr, (int)Flags);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual MasterSlaveStatus getMasterSlave() {
    // Unchecked cast to MasterSlaveStatus.
    MasterSlaveStatus ret = (MasterSlaveStatus)RtcServicePINVOKE.IRTC_getMasterSlave(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual SyncStatus getSyncStatus() {
    // Returns an owning SyncStatus.
    SyncStatus ret = new SyncStatus(RtcServicePINVOKE.IRTC_getSyncStatus(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void syncSlaves() {
    RtcServicePINVOKE.IRTC_syncSlaves(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void simulateExtStart() {
    RtcServicePINVOKE.IRTC_simulateExtStart(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void simulateExtStop() {
    RtcServicePINVOKE.IRTC_simulateExtStop(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// ListNumber passed as int.
  /// </summary>
  public virtual void executeList(ListNumber ListNo) {
    RtcServicePINVOKE.IRTC_executeList(swigCPtr, (int)ListNo);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void stopExecution() {
    RtcServicePINVOKE.IRTC_stopExecution(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Unsigned position forwarded unchanged.
  /// </summary>
  public virtual void executeAtPointer(uint Pos) {
    RtcServicePINVOKE.IRTC_executeAtPointer(swigCPtr, Pos);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void bounceSupp(double SuppLength) {
    RtcServicePINVOKE.IRTC_bounceSupp(swigCPtr, SuppLength);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Double form of setPisoControl, native entry __SWIG_0; the CableLengthRange overload near the
  /// end of the class maps to __SWIG_1.
  /// </summary>
  public virtual void setPisoControl(double L1, double L2) {
    RtcServicePINVOKE.IRTC_setPisoControl__SWIG_0(swigCPtr, L1, L2);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Three coordinates in X, Y, Z order; gotoXY below is the 2D form.
  /// </summary>
  public virtual void gotoXYZ(double X, double Y, double Z) {
    RtcServicePINVOKE.IRTC_gotoXYZ(swigCPtr, X, Y, Z);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void gotoXY(double X, double Y) {
    RtcServicePINVOKE.IRTC_gotoXY(swigCPtr, X, Y);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual StepperStatus getStepperStatus() {
    // Returns an owning StepperStatus.
    StepperStatus ret = new StepperStatus(RtcServicePINVOKE.IRTC_getStepperStatus(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Positions are signed ints and WaitTime unsigned; the list form below drops WaitTime.
  /// </summary>
  public virtual void stepperAbs(int Pos1, int Pos2, uint WaitTime) {
    RtcServicePINVOKE.IRTC_stepperAbs(swigCPtr, Pos1, Pos2, WaitTime);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listStepperAbs(int Pos1, int Pos2) {
    RtcServicePINVOKE.IRTC_listStepperAbs(swigCPtr, Pos1, Pos2);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// StepperMotorPort selects one motor, passed as int, with a signed Pos and an unsigned WaitTime.
  /// </summary>
  public virtual void stepperAbsNo(StepperMotorPort No, int Pos, uint WaitTime) {
    RtcServicePINVOKE.IRTC_stepperAbsNo(swigCPtr, (int)No, Pos, WaitTime);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listStepperAbsNo(StepperMotorPort No, int Pos) {
    RtcServicePINVOKE.IRTC_listStepperAbsNo(swigCPtr, (int)No, Pos);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Two periods sent together, one per motor.
  /// </summary>
  public virtual void stepperControl(double Period1, double Period2) {
    RtcServicePINVOKE.IRTC_stepperControl(swigCPtr, Period1, Period2);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listStepperControl(double Period1, double Period2) {
    RtcServicePINVOKE.IRTC_listStepperControl(swigCPtr, Period1, Period2);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Two enables passed as ints in one call.
  /// </summary>
  public virtual void stepperEnable(StepperMotorEnable Enable1, StepperMotorEnable Enable2) {
    RtcServicePINVOKE.IRTC_stepperEnable(swigCPtr, (int)Enable1, (int)Enable2);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listStepperEnable(StepperMotorEnable Enable1, StepperMotorEnable Enable2) {
    RtcServicePINVOKE.IRTC_listStepperEnable(swigCPtr, (int)Enable1, (int)Enable2);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Seven arguments in a fixed order: port, Period, direction, Pos, Tol, enable, WaitTime; the
  /// enum arguments are cast to int in place.
  /// </summary>
  public virtual void stepperInit(StepperMotorPort No, double Period, StepperMotorDirection Dir, int Pos, uint Tol, StepperMotorEnable Enable, uint WaitTime) {
    RtcServicePINVOKE.IRTC_stepperInit(swigCPtr, (int)No, Period, (int)Dir, Pos, Tol, (int)Enable, WaitTime);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Relative steps are signed, so either direction can be requested.
  /// </summary>
  public virtual void stepperRel(int DPos1, int DPos2, uint WaitTime) {
    RtcServicePINVOKE.IRTC_stepperRel(swigCPtr, DPos1, DPos2, WaitTime);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listStepperRel(int DPos1, int DPos2) {
    RtcServicePINVOKE.IRTC_listStepperRel(swigCPtr, DPos1, DPos2);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Single-motor relative move with a signed DPos.
  /// </summary>
  public virtual void stepperRelNo(StepperMotorPort No, int DPos, uint WaitTime) {
    RtcServicePINVOKE.IRTC_stepperRelNo(swigCPtr, (int)No, DPos, WaitTime);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listStepperRelNo(StepperMotorPort No, int DPos) {
    RtcServicePINVOKE.IRTC_listStepperRelNo(swigCPtr, (int)No, DPos);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Only a list form exists for this wait.
  /// </summary>
  public virtual void listStepperWait(StepperMotorPort No) {
    RtcServicePINVOKE.IRTC_listStepperWait(swigCPtr, (int)No);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Two switch settings passed as ints.
  /// </summary>
  public virtual void stepperDisableSwitch(StepperMotorSwitchSignal Disable1, StepperMotorSwitchSignal Disable2) {
    RtcServicePINVOKE.IRTC_stepperDisableSwitch(swigCPtr, (int)Disable1, (int)Disable2);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void writeIOPort(uint Value) {
    RtcServicePINVOKE.IRTC_writeIOPort(swigCPtr, Value);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Value and Mask are sent together; how the mask is applied is decided natively.
  /// </summary>
  public virtual void writeIOPortMask(uint Value, uint Mask) {
    RtcServicePINVOKE.IRTC_writeIOPortMask(swigCPtr, Value, Mask);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void write8bitPort(uint Value) {
    RtcServicePINVOKE.IRTC_write8bitPort(swigCPtr, Value);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Generic output form with AnalogPins cast to int; writeDA1 and writeDA2 below are separate
  /// native entries, not routed through this one.
  /// </summary>
  public virtual void writeDAx(AnalogPins Output, double Value) {
    RtcServicePINVOKE.IRTC_writeDAx(swigCPtr, (int)Output, Value);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void writeDA1(double Value) {
    RtcServicePINVOKE.IRTC_writeDA1(swigCPtr, Value);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void writeDA2(double Value) {
    RtcServicePINVOKE.IRTC_writeDA2(swigCPtr, Value);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual uint readIOPort() {
    // Returns the raw port bits as a uint.
    uint ret = RtcServicePINVOKE.IRTC_readIOPort(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual AnalogValues readAnalogIn() {
    // Returns an owning AnalogValues.
    AnalogValues ret = new AnalogValues(RtcServicePINVOKE.IRTC_readAnalogIn(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void listWriteIOPort(uint Value) {
    RtcServicePINVOKE.IRTC_listWriteIOPort(swigCPtr, Value);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listWriteIOPortMask(uint Value, uint Mask) {
    RtcServicePINVOKE.IRTC_listWriteIOPortMask(swigCPtr, Value, Mask);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual uint getLaserPinIn() {
    uint ret = RtcServicePINVOKE.IRTC_getLaserPinIn(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Takes IOPorts as int plus a DefaultPortValue handle; setPortDefault later in the class is a
  /// different entry taking two uints.
  /// </summary>
  public virtual void setPortDefaults(IOPorts Port, DefaultPortValue Val) {
    RtcServicePINVOKE.IRTC_setPortDefaults(swigCPtr, (int)Port, DefaultPortValue.getCPtr(Val));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listWriteDA1(double Value) {
    RtcServicePINVOKE.IRTC_listWriteDA1(swigCPtr, Value);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listWriteDA2(double Value) {
    RtcServicePINVOKE.IRTC_listWriteDA2(swigCPtr, Value);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listWrite8bitPort(uint Value) {
    RtcServicePINVOKE.IRTC_listWrite8bitPort(swigCPtr, Value);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// List form of writeDAx.
  /// </summary>
  public virtual void listWriteDAx(AnalogPins Output, double Value) {
    RtcServicePINVOKE.IRTC_listWriteDAx(swigCPtr, (int)Output, Value);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Head and Axis cast to int, then Data forwarded unchanged.
  /// </summary>
  public virtual void controlCommand(ScanHead Head, ScanAxes Axis, uint Data) {
    RtcServicePINVOKE.IRTC_controlCommand(swigCPtr, (int)Head, (int)Axis, Data);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listControlCommand(ScanHead Head, ScanAxes Axis, uint Data) {
    RtcServicePINVOKE.IRTC_listControlCommand(swigCPtr, (int)Head, (int)Axis, Data);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Head plus separate XY and Z values.
  /// </summary>
  public virtual void setTimelagCompensation(ScanHead Head, double TimelagXY, double TimelagZ) {
    RtcServicePINVOKE.IRTC_setTimelagCompensation(swigCPtr, (int)Head, TimelagXY, TimelagZ);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Immediate defocus; the list form follows.
  /// </summary>
  public virtual void setDefocus(double Shift) {
    RtcServicePINVOKE.IRTC_setDefocus(swigCPtr, Shift);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listSetDefocus(double Shift) {
    RtcServicePINVOKE.IRTC_listSetDefocus(swigCPtr, Shift);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Head as int, three offsets, then ApplyMode as int.
  /// </summary>
  public virtual void listSetOffsetXYZ(ScanHead HeadNo, double XOffset, double YOffset, double ZOffset, TrafoApplyMode ApplyMode) {
    RtcServicePINVOKE.IRTC_listSetOffsetXYZ(swigCPtr, (int)HeadNo, XOffset, YOffset, ZOffset, (int)ApplyMode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void setOffsetXYZ(ScanHead HeadNo, double XOffset, double YOffset, double ZOffset, TrafoApplyMode ApplyMode) {
    RtcServicePINVOKE.IRTC_setOffsetXYZ(swigCPtr, (int)HeadNo, XOffset, YOffset, ZOffset, (int)ApplyMode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// 2D offset form without Z.
  /// </summary>
  public virtual void setOffset(ScanHead HeadNo, double XOffset, double YOffset, TrafoApplyMode ApplyMode) {
    RtcServicePINVOKE.IRTC_setOffset(swigCPtr, (int)HeadNo, XOffset, YOffset, (int)ApplyMode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Matrix entries in row order M11, M12, M21, M22, then ApplyMode.
  /// </summary>
  public virtual void setMatrix(ScanHead HeadNo, double M11, double M12, double M21, double M22, TrafoApplyMode ApplyMode) {
    RtcServicePINVOKE.IRTC_setMatrix(swigCPtr, (int)HeadNo, M11, M12, M21, M22, (int)ApplyMode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void setScale(ScanHead HeadNo, double Scale, TrafoApplyMode ApplyMode) {
    RtcServicePINVOKE.IRTC_setScale(swigCPtr, (int)HeadNo, Scale, (int)ApplyMode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Immediate angle; listSetAngle below is the list form with the same arguments.
  /// </summary>
  public virtual void setAngle(ScanHead HeadNo, double Angle, TrafoApplyMode ApplyMode) {
    RtcServicePINVOKE.IRTC_setAngle(swigCPtr, (int)HeadNo, Angle, (int)ApplyMode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listSetAngle(ScanHead HeadNo, double Angle, TrafoApplyMode ApplyMode) {
    RtcServicePINVOKE.IRTC_listSetAngle(swigCPtr, (int)HeadNo, Angle, (int)ApplyMode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Eight-signal overload with TriggerOptions, native entry __SWIG_0; the overload without options
  /// is __SWIG_1. The four- and two-signal variants below follow the same pairing.
  /// </summary>
  public virtual void listSetTrigger8(uint Period, SignalType Signal1, SignalType Signal2, SignalType Signal3, SignalType Signal4, SignalType Signal5, SignalType Signal6, SignalType Signal7, SignalType Signal8, TriggerOptions Option) {
    RtcServicePINVOKE.IRTC_listSetTrigger8__SWIG_0(swigCPtr, Period, (int)Signal1, (int)Signal2, (int)Signal3, (int)Signal4, (int)Signal5, (int)Signal6, (int)Signal7, (int)Signal8, TriggerOptions.getCPtr(Option));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Eight-signal overload without options.
  /// </summary>
  public virtual void listSetTrigger8(uint Period, SignalType Signal1, SignalType Signal2, SignalType Signal3, SignalType Signal4, SignalType Signal5, SignalType Signal6, SignalType Signal7, SignalType Signal8) {
    RtcServicePINVOKE.IRTC_listSetTrigger8__SWIG_1(swigCPtr, Period, (int)Signal1, (int)Signal2, (int)Signal3, (int)Signal4, (int)Signal5, (int)Signal6, (int)Signal7, (int)Signal8);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Four-signal overload with options.
  /// </summary>
  public virtual void listSetTrigger4(uint Period, SignalType Signal1, SignalType Signal2, SignalType Signal3, SignalType Signal4, TriggerOptions Option) {
    RtcServicePINVOKE.IRTC_listSetTrigger4__SWIG_0(swigCPtr, Period, (int)Signal1, (int)Signal2, (int)Signal3, (int)Signal4, TriggerOptions.getCPtr(Option));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listSetTrigger4(uint Period, SignalType Signal1, SignalType Signal2, SignalType Signal3, SignalType Signal4) {
    RtcServicePINVOKE.IRTC_listSetTrigger4__SWIG_1(swigCPtr, Period, (int)Signal1, (int)Signal2, (int)Signal3, (int)Signal4);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Two-signal overload with options.
  /// </summary>
  public virtual void listSetTrigger(uint Period, SignalType Signal1, SignalType Signal2, TriggerOptions Option) {
    RtcServicePINVOKE.IRTC_listSetTrigger__SWIG_0(swigCPtr, Period, (int)Signal1, (int)Signal2, TriggerOptions.getCPtr(Option));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listSetTrigger(uint Period, SignalType Signal1, SignalType Signal2) {
    RtcServicePINVOKE.IRTC_listSetTrigger__SWIG_1(swigCPtr, Period, (int)Signal1, (int)Signal2);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void stopTrigger() {
    RtcServicePINVOKE.IRTC_stopTrigger(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listSaveAndRestartTimer() {
    RtcServicePINVOKE.IRTC_listSaveAndRestartTimer(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// getTime and getLapTime are separate native reads returning doubles.
  /// </summary>
  public virtual double getTime() {
    double ret = RtcServicePINVOKE.IRTC_getTime(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual double getLapTime() {
    double ret = RtcServicePINVOKE.IRTC_getLapTime(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Converted counterpart of getValue, returning a double.
  /// </summary>
  public virtual double getValueConv(SignalType Signal) {
    double ret = RtcServicePINVOKE.IRTC_getValueConv(swigCPtr, (int)Signal);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void listFlyReturn(double X, double Y) {
    RtcServicePINVOKE.IRTC_listFlyReturn(swigCPtr, X, Y);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual Encoder getEncoder() {
    // Returns an owning Encoder.
    Encoder ret = new Encoder(RtcServicePINVOKE.IRTC_getEncoder(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void listStoreEncoder(EncoderStorage Pos) {
    RtcServicePINVOKE.IRTC_listStoreEncoder(swigCPtr, (int)Pos);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Value is signed; EncoderNo and EncoderWaitMode are cast to int.
  /// </summary>
  public virtual void listWaitForEncoderMode(int Value, EncoderNo Nr, EncoderWaitMode Mode) {
    RtcServicePINVOKE.IRTC_listWaitForEncoderMode(swigCPtr, Value, (int)Nr, (int)Mode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual EncoderCounters readEncoder() {
    // Returns an owning EncoderCounters.
    EncoderCounters ret = new EncoderCounters(RtcServicePINVOKE.IRTC_readEncoder(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Delay is a signed int paired with an EncoderNo.
  /// </summary>
  public virtual void setExtStartDelay(int Delay, EncoderNo Nr) {
    RtcServicePINVOKE.IRTC_setExtStartDelay(swigCPtr, Delay, (int)Nr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listSetExtStartDelay(int Delay, EncoderNo Nr) {
    RtcServicePINVOKE.IRTC_listSetExtStartDelay(swigCPtr, Delay, (int)Nr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void simulateEncoder(EncoderSelect Select) {
    RtcServicePINVOKE.IRTC_simulateEncoder(swigCPtr, (int)Select);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// List form; setEncoderSpeed below is the immediate form with the same three arguments.
  /// </summary>
  public virtual void listSetEncoderSpeed(EncoderSelect Select, double EncSpeed, double Smooth) {
    RtcServicePINVOKE.IRTC_listSetEncoderSpeed(swigCPtr, (int)Select, EncSpeed, Smooth);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void setEncoderSpeed(EncoderSelect Select, double EncSpeed, double Smooth) {
    RtcServicePINVOKE.IRTC_setEncoderSpeed(swigCPtr, (int)Select, EncSpeed, Smooth);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Signed offsets and an unsigned No.
  /// </summary>
  public virtual void initFly2d(int OffsetX, int OffsetY, uint No) {
    RtcServicePINVOKE.IRTC_initFly2d(swigCPtr, OffsetX, OffsetY, No);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual uint readStatus() {
    // Raw status uint.
    uint ret = RtcServicePINVOKE.IRTC_readStatus(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void listSetFly2d(double ScaleX, double ScaleY) {
    RtcServicePINVOKE.IRTC_listSetFly2d(swigCPtr, ScaleX, ScaleY);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void setFlyTrackingError(double TrackingErrorX, double TrackingErrorY) {
    RtcServicePINVOKE.IRTC_setFlyTrackingError(swigCPtr, TrackingErrorX, TrackingErrorY);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual AutoDelayMode getScanaheadAutodelays() {
    // Unchecked int-to-enum cast into AutoDelayMode.
    AutoDelayMode ret = (AutoDelayMode)RtcServicePINVOKE.IRTC_getScanaheadAutodelays(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void activateScanaheadAutodelays(AutoDelayMode Mode) {
    RtcServicePINVOKE.IRTC_activateScanaheadAutodelays(swigCPtr, (int)Mode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listActivateScanaheadAutodelays(AutoDelayMode Mode) {
    RtcServicePINVOKE.IRTC_listActivateScanaheadAutodelays(swigCPtr, (int)Mode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual bool isScanaheadActive(ScanHead HeadNo) {
    // Head cast to int; bool result returned unchanged.
    bool ret = RtcServicePINVOKE.IRTC_isScanaheadActive(swigCPtr, (int)HeadNo);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual ScanaheadParams getScanaheadParams(ScanHead HeadNo) {
    // Returns an owning ScanaheadParams for one head, which can be passed back to
    // setScanaheadParams.
    ScanaheadParams ret = new ScanaheadParams(RtcServicePINVOKE.IRTC_getScanaheadParams(swigCPtr, (int)HeadNo), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Mode, head and table are cast to int and Params is passed as a handle, in that order.
  /// </summary>
  public virtual void setScanaheadParams(ScanAheadMode Mode, ScanHead HeadNo, HeadCorTable TableNo, ScanaheadParams Params) {
    RtcServicePINVOKE.IRTC_setScanaheadParams(swigCPtr, (int)Mode, (int)HeadNo, (int)TableNo, ScanaheadParams.getCPtr(Params));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void setScanaheadLaserShift(double LaserOn, double LaserOff) {
    RtcServicePINVOKE.IRTC_setScanaheadLaserShift(swigCPtr, LaserOn, LaserOff);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listSetScanaheadLaserShift(double LaserOn, double LaserOff) {
    RtcServicePINVOKE.IRTC_listSetScanaheadLaserShift(swigCPtr, LaserOn, LaserOff);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Three unsigned scale values sent together.
  /// </summary>
  public virtual void setScanaheadLineParams(uint CornerScale, uint EndScale, uint AccScale) {
    RtcServicePINVOKE.IRTC_setScanaheadLineParams(swigCPtr, CornerScale, EndScale, AccScale);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listSetScanaheadLineParams(uint CornerScale, uint EndScale, uint AccScale) {
    RtcServicePINVOKE.IRTC_listSetScanaheadLineParams(swigCPtr, CornerScale, EndScale, AccScale);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void setScanaheadSpeedControl(ScanAheadSpeedMode Mode) {
    RtcServicePINVOKE.IRTC_setScanaheadSpeedControl(swigCPtr, (int)Mode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void spotDistance(double Dist) {
    RtcServicePINVOKE.IRTC_spotDistance(swigCPtr, Dist);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listSpotDistance(double Dist) {
    RtcServicePINVOKE.IRTC_listSpotDistance(swigCPtr, Dist);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Two raw uints; unlike setPortDefaults, the port is a number rather than an IOPorts value.
  /// </summary>
  public virtual void setPortDefault(uint Port, uint Value) {
    RtcServicePINVOKE.IRTC_setPortDefault(swigCPtr, Port, Value);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// readFpgaPortValue and readFpgaPort take the same argument but reach separate native entries.
  /// </summary>
  public virtual uint readFpgaPortValue(uint Port) {
    uint ret = RtcServicePINVOKE.IRTC_readFpgaPortValue(swigCPtr, Port);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint readFpgaPort(uint Port) {
    uint ret = RtcServicePINVOKE.IRTC_readFpgaPort(swigCPtr, Port);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool isSnifferModeEnabled() {
    // Each of these mode calls is a separate entry: query, enable and disable, with no flag
    // argument.
    bool ret = RtcServicePINVOKE.IRTC_isSnifferModeEnabled(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void enableSnifferMode() {
    RtcServicePINVOKE.IRTC_enableSnifferMode(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void disableSnifferMode() {
    RtcServicePINVOKE.IRTC_disableSnifferMode(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void enableDebugMode() {
    RtcServicePINVOKE.IRTC_enableDebugMode(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void disableDebugMode() {
    RtcServicePINVOKE.IRTC_disableDebugMode(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual bool isDebugModeEnabled() {
    bool ret = RtcServicePINVOKE.IRTC_isDebugModeEnabled(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// MultiAxisMode passed as int; getMultiAxisMode returns it through an unchecked cast.
  /// </summary>
  public virtual void setMultiAxisMode(MultiAxisMode NewMode) {
    RtcServicePINVOKE.IRTC_setMultiAxisMode(swigCPtr, (int)NewMode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void setTemporaryScandevice_Only() {
    RtcServicePINVOKE.IRTC_setTemporaryScandevice_Only(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual MultiAxisMode getMultiAxisMode() {
    MultiAxisMode ret = (MultiAxisMode)RtcServicePINVOKE.IRTC_getMultiAxisMode(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void jobResetMultiAxisCounter() {
    RtcServicePINVOKE.IRTC_jobResetMultiAxisCounter(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Positions goes as a Double4DArray handle, then the laser times, Power, Port as int and
  /// Velocity.
  /// </summary>
  public virtual void listMultiAxisModeMicroVector(Double4DArray Positions, double LasOn, double LasOff, double Power, LaserControlPort Port, double Velocity) {
    RtcServicePINVOKE.IRTC_listMultiAxisModeMicroVector(swigCPtr, Double4DArray.getCPtr(Positions), LasOn, LasOff, Power, (int)Port, Velocity);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Subcycle form: LasOn and LasOff become LaserSwitch10DArray handles and LaserEndState is added
  /// before Power.
  /// </summary>
  public virtual void listMultiAxisModeMicroVectorSubcycle(Double4DArray Positions, LaserSwitch10DArray LasOn, LaserSwitch10DArray LasOff, bool LaserEndState, double Power, LaserControlPort Port, double Velocity) {
    RtcServicePINVOKE.IRTC_listMultiAxisModeMicroVectorSubcycle(swigCPtr, Double4DArray.getCPtr(Positions), LaserSwitch10DArray.getCPtr(LasOn), LaserSwitch10DArray.getCPtr(LasOff), LaserEndState, Power, (int)Port, Velocity);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual MultiAxisModeStageInfo getMultiAxisModeStageValues() {
    // Returns an owning MultiAxisModeStageInfo.
    MultiAxisModeStageInfo ret = new MultiAxisModeStageInfo(RtcServicePINVOKE.IRTC_getMultiAxisModeStageValues(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual TimeoutSettings ethGetComTimeoutSettings() {
    // Returns an owning TimeoutSettings.
    TimeoutSettings ret = new TimeoutSettings(RtcServicePINVOKE.IRTC_ethGetComTimeoutSettings(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// No is a variable index and Value its new content, both unsigned; getFreeVariable reads by the
  /// same index.
  /// </summary>
  public virtual void setFreeVariable(uint No, uint Value) {
    RtcServicePINVOKE.IRTC_setFreeVariable(swigCPtr, No, Value);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void listSetFreeVariable(uint No, uint Value) {
    RtcServicePINVOKE.IRTC_listSetFreeVariable(swigCPtr, No, Value);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual uint getFreeVariable(uint No) {
    uint ret = RtcServicePINVOKE.IRTC_getFreeVariable(swigCPtr, No);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void ensureExecutionStopped() {
    RtcServicePINVOKE.IRTC_ensureExecutionStopped(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void waitForRTCIdle() {
    RtcServicePINVOKE.IRTC_waitForRTCIdle(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The native call may record an exception, which the following check then throws here.
  /// </summary>
  public virtual void throwErrorFlags() {
    RtcServicePINVOKE.IRTC_throwErrorFlags(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual double getTemperature() {
    // Double read from the native side on each call.
    double ret = RtcServicePINVOKE.IRTC_getTemperature(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void configureEthLinkLoss(LinkLossMode Mode) {
    RtcServicePINVOKE.IRTC_configureEthLinkLoss(swigCPtr, (int)Mode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Head and Axis select one servo board; the result is a raw uint.
  /// </summary>
  public virtual uint getServoBoardArticleNumber(ScanHead Head, ScanAxes Axis) {
    uint ret = RtcServicePINVOKE.IRTC_getServoBoardArticleNumber(swigCPtr, (int)Head, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint getServoBoardSerialNumber(ScanHead Head, ScanAxes Axis) {
    uint ret = RtcServicePINVOKE.IRTC_getServoBoardSerialNumber(swigCPtr, (int)Head, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual int getServoBoardValue(ScanHead Head, ScanAxes Axis, ServoBoardReturnValue ReturnValueType) {
    int ret = RtcServicePINVOKE.IRTC_getServoBoardValue(swigCPtr, (int)Head, (int)Axis, (int)ReturnValueType);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Same arguments as getServoBoardValue but a separate native entry.
  /// </summary>
  public virtual int getServoBoardValueFast(ScanHead Head, ScanAxes Axis, ServoBoardReturnValue ReturnValueType) {
    int ret = RtcServicePINVOKE.IRTC_getServoBoardValueFast(swigCPtr, (int)Head, (int)Axis, (int)ReturnValueType);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Nine unsigned values forwarded in this exact order; this wrapper checks none of them.
  /// </summary>
  public virtual void writeOptions(uint A, uint B, uint C, uint SerialNumber, uint Day, uint Month, uint Year, uint Abbreviation, uint Option) {
    RtcServicePINVOKE.IRTC_writeOptions(swigCPtr, A, B, C, SerialNumber, Day, Month, Year, Abbreviation, Option);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Each address is one uint; this wrapper does no conversion, so the caller must pack the address
  /// in the layout the native side expects.
  /// </summary>
  public virtual void setStaticIp(uint Ip, uint NetMask, uint Gateway) {
    RtcServicePINVOKE.IRTC_setStaticIp(swigCPtr, Ip, NetMask, Gateway);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// CableLengthRange overload of setPisoControl, native entry __SWIG_1.
  /// </summary>
  public virtual void setPisoControl(CableLengthRange Length1, CableLengthRange Length2) {
    RtcServicePINVOKE.IRTC_setPisoControl__SWIG_1(swigCPtr, (int)Length1, (int)Length2);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Not virtual, so subclasses cannot override it; returns an owning Int4DArray holding the four
  /// requested signals.
  /// </summary>
  public Int4DArray getValues(SignalType Signal1, SignalType Signal2, SignalType Signal3, SignalType Signal4) {
    Int4DArray ret = new Int4DArray(RtcServicePINVOKE.IRTC_getValues(swigCPtr, (int)Signal1, (int)Signal2, (int)Signal3, (int)Signal4), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Not virtual; returns the native bool unchanged.
  /// </summary>
  public bool checkRtcVersions() {
    bool ret = RtcServicePINVOKE.IRTC_checkRtcVersions(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Not virtual; the returned string is whatever the P/Invoke marshaling produces, with no
  /// trimming or null replacement here.
  /// </summary>
  public string getRtcVersionErrors() {
    string ret = RtcServicePINVOKE.IRTC_getRtcVersionErrors(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Path passed as is; no null or existence check in this wrapper.
  /// </summary>
  public virtual void loadProgramFile(string PathUtf8) {
    RtcServicePINVOKE.IRTC_loadProgramFile(swigCPtr, PathUtf8);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// File name plus two unsigned values No and Dim, in that order.
  /// </summary>
  public virtual void loadCorrectionFile(string FileNameUtf8, uint No, uint Dim) {
    RtcServicePINVOKE.IRTC_loadCorrectionFile(swigCPtr, FileNameUtf8, No, Dim);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void upgradeOptions(string UpgradeFileName) {
    RtcServicePINVOKE.IRTC_upgradeOptions(swigCPtr, UpgradeFileName);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual intVector_t getWaveform(WaveformChannel Channel, uint Size) {
    // Returns an owning intVector_t of the requested Size; getWaveformOffset below adds a starting
    // Offset.
    intVector_t ret = new intVector_t(RtcServicePINVOKE.IRTC_getWaveform(swigCPtr, (int)Channel, Size), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual intVector_t getWaveformOffset(WaveformChannel Channel, uint Offset, uint Size) {
    intVector_t ret = new intVector_t(RtcServicePINVOKE.IRTC_getWaveformOffset(swigCPtr, (int)Channel, Offset, Size), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uintVector_t getReturnChannelMultiPlexingLowBwBlock(ScanHead Head, ScanAxes Axis, uint Size) {
    // Returns an owning uintVector_t; Size is forwarded unchanged.
    uintVector_t ret = new uintVector_t(RtcServicePINVOKE.IRTC_getReturnChannelMultiPlexingLowBwBlock(swigCPtr, (int)Head, (int)Axis, Size), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uintVector_t demuxReturnChannelMultiplexingHighBw_wrapper(uintVector_t DataIn, uint SignalCount, uint SignalId, DemultiplexSettings DemuxSettings, uint OutputSize) {
    // DataIn goes as a vector handle, DemuxSettings as int; the result is a new owning vector,
    // separate from DataIn.
    uintVector_t ret = new uintVector_t(RtcServicePINVOKE.IRTC_demuxReturnChannelMultiplexingHighBw_wrapper(swigCPtr, uintVector_t.getCPtr(DataIn), SignalCount, SignalId, (int)DemuxSettings, OutputSize), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint16Vector_t getJumpTable() {
    // Returns an owning uint16Vector_t; setJumpTable below accepts the same type.
    uint16Vector_t ret = new uint16Vector_t(RtcServicePINVOKE.IRTC_getJumpTable(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Passes the vector's handle, so the native side reads the vector the wrapper points at.
  /// </summary>
  public virtual void setJumpTable(uint16Vector_t DelayValues) {
    RtcServicePINVOKE.IRTC_setJumpTable(swigCPtr, uint16Vector_t.getCPtr(DelayValues));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

}
