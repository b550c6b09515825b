/*
 * Wraps a native servo board object behind a pointer and forwards each call to a matching
 * RtcServicePINVOKE entry point, casting enum arguments to int and passing other wrapper objects
 * by their handles. After every native call it checks RtcServicePINVOKE.SWIGPendingException and
 * rethrows any exception recorded during that call, so a return value is only handed back when the
 * native side reported no error. Every result of class type is wrapped with true as its ownership
 * flag. The instance deletes its own native object only when it owns it, and Dispose and the
 * finalizer share one guarded teardown so that deletion happens at most once.
 */
using System;
using System.Runtime.InteropServices;

public class ServoBoard : IDisposable {
  /// <summary>
  /// Native pointer to the board object. HandleRef ties it to this wrapper so the wrapper is not
  /// collected while a native call that received the pointer is still running.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper is responsible for deleting the native object. Cleared before deletion
  /// so no later teardown deletes it again.
  /// </summary>
  private bool swigCMemOwnBase;

  /// <summary>
  /// Internal only: instances come from native-returning code that knows whether the pointer is
  /// owned. With cMemoryOwn false, disposing just forgets the pointer and leaves the native object
  /// alive.
  /// </summary>
  internal ServoBoard(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Gives native calls a handle for an optional wrapper; a null wrapper becomes a zero pointer
  /// instead of a NullReferenceException.
  /// </summary>
  internal static HandleRef getCPtr(ServoBoard obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Runs only if Dispose was never called, since Dispose suppresses finalization. It passes false,
  /// although the teardown ignores that flag.
  /// </summary>
  ~ServoBoard() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    // Once native memory is released, finalization is unnecessary, and suppressing it avoids a
    // second pass through the teardown.
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock keeps a Dispose on one thread and a finalizer or second Dispose from both seeing a
    // nonzero handle and deleting twice.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          // The flag is cleared before delete_ServoBoard runs. Trace: owned with a nonzero handle,
          // the first call clears the flag, deletes, then zeroes the handle. A second call sees a
          // zero handle and does nothing.
          swigCMemOwnBase = false;
          RtcServicePINVOKE.delete_ServoBoard(swigCPtr);
        }
        // The handle is zeroed whether or not the object was owned, so a non-owning wrapper also
        // drops its pointer when disposed.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Each call builds a new ServoBoardInfo around the native result, so two calls give two separate
  /// wrappers.
  /// </summary>
  public virtual ServoBoardInfo getInfo() {
    ServoBoardInfo ret = new ServoBoardInfo(RtcServicePINVOKE.ServoBoard_getInfo(swigCPtr), true);
    // The native layer records an error instead of throwing across the boundary. Retrieve hands it
    // back here, and the wrapper built above is dropped without being returned.
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Same result type and ownership as getInfo, but backed by a separate native entry point.
  /// </summary>
  public virtual ServoBoardInfo retrieveInfo() {
    ServoBoardInfo ret = new ServoBoardInfo(RtcServicePINVOKE.ServoBoard_retrieveInfo(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Counterpart of unlockDeveloperMode further down, which needs a password vector.
  /// isDeveloperMode reports the current state per axis.
  /// </summary>
  public virtual void lockDeveloperMode(ScanAxes Axis) {
    RtcServicePINVOKE.ServoBoard_lockDeveloperMode(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual bool isDeveloperMode(ScanAxes Axis) {
    bool ret = RtcServicePINVOKE.ServoBoard_isDeveloperMode(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void mute() {
    RtcServicePINVOKE.ServoBoard_mute(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void unMute() {
    RtcServicePINVOKE.ServoBoard_unMute(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual double getAgcVoltage(ScanAxes Axis) {
    double ret = RtcServicePINVOKE.ServoBoard_getAgcVoltage(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual double getAgcCurrent(ScanAxes Axis) {
    double ret = RtcServicePINVOKE.ServoBoard_getAgcCurrent(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void disableMotorControl(ScanAxes Axis) {
    RtcServicePINVOKE.ServoBoard_disableMotorControl(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void enableMotorControl(ScanAxes Axis) {
    RtcServicePINVOKE.ServoBoard_enableMotorControl(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The native int is cast straight to the enum, so a value outside the enum's members still comes
  /// back as that number.
  /// </summary>
  public virtual ServoPositionDetectorType getPositionDetectorType() {
    ServoPositionDetectorType ret = (ServoPositionDetectorType)RtcServicePINVOKE.ServoBoard_getPositionDetectorType(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void eraseFailureMemory() {
    RtcServicePINVOKE.ServoBoard_eraseFailureMemory(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The option and axis are both passed as ints. getDownScalingOptions reads the setting back for
  /// one axis.
  /// </summary>
  public virtual void setDownScaling(DownScalingOptions Option, ScanAxes Axis) {
    RtcServicePINVOKE.ServoBoard_setDownScaling(swigCPtr, (int)Option, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void saveStartupTuning(ScanAxes Axis) {
    RtcServicePINVOKE.ServoBoard_saveStartupTuning(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Returns an owned StatusWordSL200 built fresh on every call.
  /// </summary>
  public virtual StatusWordSL200 getStatus() {
    StatusWordSL200 ret = new StatusWordSL200(RtcServicePINVOKE.ServoBoard_getStatus(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual int getRealPosition(ScanAxes Axis) {
    int ret = RtcServicePINVOKE.ServoBoard_getRealPosition(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual int getSetPosition(ScanAxes Axis) {
    int ret = RtcServicePINVOKE.ServoBoard_getSetPosition(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual int getPositionError(ScanAxes Axis) {
    int ret = RtcServicePINVOKE.ServoBoard_getPositionError(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual int getCurrent(ScanAxes Axis) {
    int ret = RtcServicePINVOKE.ServoBoard_getCurrent(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual int getPwm(ScanAxes Axis) {
    int ret = RtcServicePINVOKE.ServoBoard_getPwm(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual double getSpeed(ScanAxes Axis) {
    double ret = RtcServicePINVOKE.ServoBoard_getSpeed(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual BoardVoltages getVoltageSignals(ScanAxes Axis) {
    BoardVoltages ret = new BoardVoltages(RtcServicePINVOKE.ServoBoard_getVoltageSignals(swigCPtr, (int)Axis), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Raw flag word as an unsigned integer, with no decoding done here.
  /// </summary>
  public virtual uint getDiagnosticFlagsValue(ScanAxes Axis) {
    uint ret = RtcServicePINVOKE.ServoBoard_getDiagnosticFlagsValue(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// getStopEvent returns a raw uint. getStopEventsFromValue below turns such a value into the
  /// StopEvent enum through a native call.
  /// </summary>
  public virtual uint getStopEvent(ScanAxes Axis) {
    uint ret = RtcServicePINVOKE.ServoBoard_getStopEvent(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Raw flags as a uint, like getDiagnosticFlagsValue, but from its own native entry point.
  /// </summary>
  public virtual uint getDiagnosticFlagsOnStopEventValue(ScanAxes Axis) {
    uint ret = RtcServicePINVOKE.ServoBoard_getDiagnosticFlagsOnStopEventValue(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Decoding is done natively. The returned int is cast to StopEvent without a range check.
  /// </summary>
  public virtual StopEvent getStopEventsFromValue(uint Value) {
    StopEvent ret = (StopEvent)RtcServicePINVOKE.ServoBoard_getStopEventsFromValue(swigCPtr, Value);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual double getGalvoTemperature(ScanAxes Axis) {
    double ret = RtcServicePINVOKE.ServoBoard_getGalvoTemperature(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual double getBoardTemperature() {
    double ret = RtcServicePINVOKE.ServoBoard_getBoardTemperature(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual double getExtTemperature() {
    double ret = RtcServicePINVOKE.ServoBoard_getExtTemperature(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual GalvoControl getGalvoControl(ScanAxes Axis) {
    GalvoControl ret = new GalvoControl(RtcServicePINVOKE.ServoBoard_getGalvoControl(swigCPtr, (int)Axis), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual HourMeter getRunningTime() {
    HourMeter ret = new HourMeter(RtcServicePINVOKE.ServoBoard_getRunningTime(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The input HourMeter is passed by its native handle via HourMeter.getCPtr, and a new owned
  /// HourMeter is built from the result.
  /// </summary>
  public virtual HourMeter convertDscbRunningTime(HourMeter RawHourMeter) {
    HourMeter ret = new HourMeter(RtcServicePINVOKE.ServoBoard_convertDscbRunningTime(swigCPtr, HourMeter.getCPtr(RawHourMeter)), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The native int is cast to DownScalingOptions as is.
  /// </summary>
  public virtual DownScalingOptions getDownScalingOptions(ScanAxes Axis) {
    DownScalingOptions ret = (DownScalingOptions)RtcServicePINVOKE.ServoBoard_getDownScalingOptions(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Both the axis and the command are sent as their enum's int value.
  /// </summary>
  public virtual void controlCommand(ScanAxes Axis, ServoBoardControlCommand Cmd) {
    RtcServicePINVOKE.ServoBoard_controlCommand(swigCPtr, (int)Axis, (int)Cmd);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Sends a command with an unsigned value for one axis. Whatever getValue returns comes from its
  /// own native entry point, which takes only the axis.
  /// </summary>
  public virtual void setValue(ScanAxes Axis, ServoBoardSetCommand Cmd, uint Value) {
    RtcServicePINVOKE.ServoBoard_setValue(swigCPtr, (int)Axis, (int)Cmd, Value);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual int getValue(ScanAxes Axis) {
    int ret = RtcServicePINVOKE.ServoBoard_getValue(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// TuningNumber is a byte, so only 0 to 255 can be passed.
  /// </summary>
  public virtual void switchActiveTuning(ScanAxes Axis, byte TuningNumber) {
    RtcServicePINVOKE.ServoBoard_switchActiveTuning(swigCPtr, (int)Axis, TuningNumber);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void saveSettingsPermanently(ScanAxes Axis) {
    RtcServicePINVOKE.ServoBoard_saveSettingsPermanently(swigCPtr, (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Both this and isResponsive return a native bool without further checks.
  /// </summary>
  public virtual bool isAcquired() {
    bool ret = RtcServicePINVOKE.ServoBoard_isAcquired(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool isResponsive() {
    bool ret = RtcServicePINVOKE.ServoBoard_isResponsive(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns an owned ScanAxesVector built from the native result.
  /// </summary>
  public virtual ScanAxesVector getAllValidAxes() {
    ScanAxesVector ret = new ScanAxesVector(RtcServicePINVOKE.ServoBoard_getAllValidAxes(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void setSingleAxis(ScanAxes ConnectedAxis) {
    RtcServicePINVOKE.ServoBoard_setSingleAxis(swigCPtr, (int)ConnectedAxis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Not virtual, unlike most members here. The string goes to native code unchanged and the bytes
  /// come back in an owned uint8Vector_t.
  /// </summary>
  public uint8Vector_t readFile(string Utf8String) {
    uint8Vector_t ret = new uint8Vector_t(RtcServicePINVOKE.ServoBoard_readFile(swigCPtr, Utf8String), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// There are four non-virtual overloads: byte data or a string, each with or without a
  /// ProgressCallback. This one sends the data vector by its handle along with the flash type as an
  /// int.
  /// </summary>
  public void flashFirmware(uint8Vector_t FlashData, FlashType FlashType) {
    RtcServicePINVOKE.ServoBoard_flashFirmware__SWIG_0(swigCPtr, uint8Vector_t.getCPtr(FlashData), (int)FlashType);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The callback is passed by its native handle through ProgressCallback.getCPtr.
  /// </summary>
  public void flashFirmware(uint8Vector_t FlashData, FlashType FlashType, ProgressCallback handler) {
    RtcServicePINVOKE.ServoBoard_flashFirmware__SWIG_1(swigCPtr, uint8Vector_t.getCPtr(FlashData), (int)FlashType, ProgressCallback.getCPtr(handler));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Takes a string instead of a data vector, and sends no FlashType argument.
  /// </summary>
  public void flashFirmware(string Utf8String, ProgressCallback handler) {
    RtcServicePINVOKE.ServoBoard_flashFirmware__SWIG_2(swigCPtr, Utf8String, ProgressCallback.getCPtr(handler));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// String-only form with no callback and no flash type.
  /// </summary>
  public void flashFirmware(string Utf8String) {
    RtcServicePINVOKE.ServoBoard_flashFirmware__SWIG_3(swigCPtr, Utf8String);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Size is forwarded unchanged as a uint. The result comes back as an owned FailureMemoryPair.
  /// </summary>
  public virtual FailureMemoryPair readFailureMemory(uint Size) {
    FailureMemoryPair ret = new FailureMemoryPair(RtcServicePINVOKE.ServoBoard_readFailureMemory(swigCPtr, Size), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The password vector is passed by its native handle. Any failure reported by the native side is
  /// thrown here after the call returns.
  /// </summary>
  public virtual void unlockDeveloperMode(uintVector_t DeveloperPass, ScanAxes Axis) {
    RtcServicePINVOKE.ServoBoard_unlockDeveloperMode(swigCPtr, uintVector_t.getCPtr(DeveloperPass), (int)Axis);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

}
