/*
 * Wraps a native diagnostic-flags object in a managed class. The class holds a pointer to the
 * native instance, and every property getter and setter, and the bit-mask method, passes that
 * pointer to a matching entry point on RtcServicePINVOKE. After each native call the code checks
 * RtcServicePINVOKE.SWIGPendingException and throws whatever it retrieves, so a native failure
 * surfaces as a managed exception in the call that caused it. A flag set at construction records
 * who owns the native memory. Dispose or the finalizer deletes the native object only when that
 * flag is true, then zeroes the pointer so any later release does nothing.
 */
using System;
using System.Runtime.InteropServices;

public class ServoBoardDiagnosticFlags : IDisposable {
  /// <summary>
  /// Pairs the native pointer with this wrapper. HandleRef keeps the wrapper reachable while a
  /// native call that uses the handle is running, so the finalizer cannot free the object in the
  /// middle of a property access. After Dispose this holds a zero pointer.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True only when this wrapper must delete the native object. Dispose clears it before deleting,
  /// so a second release cannot delete the same native object twice. It is protected, so a derived
  /// class can read or change ownership.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Wraps a pointer that already exists. With cMemoryOwn false the wrapper never deletes it, so
  /// the pointer has to stay valid for as long as this wrapper is used.
  /// </summary>
  internal ServoBoardDiagnosticFlags(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Turns a wrapper into the handle that native calls expect; the copy constructor uses it. A null
  /// wrapper maps to a zero handle instead of throwing NullReferenceException, so the native side
  /// receives a null pointer.
  /// </summary>
  internal static HandleRef getCPtr(ServoBoardDiagnosticFlags obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Runs on the finalizer thread only if Dispose was never called, and releases the native object
  /// through the same path as Dispose.
  /// </summary>
  ~ServoBoardDiagnosticFlags() {
    Dispose(false);
  }

  /// <summary>
  /// Frees the native object first, then suppresses finalization so the finalizer does not repeat
  /// the work. Calling Dispose again is harmless because the handle is already zero.
  /// </summary>
  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Both the finalizer path and the explicit path do the same work; the disposing argument does
  /// not change what is released. The lock serializes this method against another Dispose call on a
  /// different thread.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // A zero handle means the object was already released or never set. Skipping the block makes
      // repeated calls no-ops.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // Ownership is cleared before the delete call, so no later pass through this method can
          // reach the delete again.
          swigCMemOwn = false;
          RtcServicePINVOKE.delete_ServoBoardDiagnosticFlags(swigCPtr);
        }
        // The pointer is reset even when the wrapper was not the owner. After this, the wrapper no
        // longer refers to memory that someone else manages.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Every bool property in this class follows the same pattern. The setter writes through to the
  /// native object, and the getter reads from it on each access. Nothing is cached, so a value
  /// changed on the native side, for example by setDiagnosticFlagsFromValue, shows up on the next
  /// read.
  /// </summary>
  public bool StartGalvoControl {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_StartGalvoControl_set(swigCPtr, value);
      // The check comes directly after the native call, so a native error is reported by the
      // setter that caused it rather than by some later call.
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      // The result is stored before the pending-exception check, so the value is returned only
      // when the native read raised no error.
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_StartGalvoControl_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Calls its own native getter and setter, independent of the other flags, with the same
  /// write-then-check order as StartGalvoControl.
  /// </summary>
  public bool DevelopmentMode {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_DevelopmentMode_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_DevelopmentMode_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Writable from managed code like every other flag, even though its value can also come from the
  /// native side.
  /// </summary>
  public bool ExtensionBoardDetected {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_ExtensionBoardDetected_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_ExtensionBoardDetected_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public bool ExtensionBoardInterlock {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_ExtensionBoardInterlock_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_ExtensionBoardInterlock_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Reads and writes cross into native code on every access, so reading several flags in a row
  /// gives values taken at slightly different moments.
  /// </summary>
  public bool ControlParametersValid {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_ControlParametersValid_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_ControlParametersValid_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// The name is used exactly as the native accessor defines it; the getter returns the stored bool
  /// unchanged, with no inversion applied here.
  /// </summary>
  public bool NoCriticalPosition {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_NoCriticalPosition_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_NoCriticalPosition_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public bool PosAdcOk {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_PosAdcOk_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_PosAdcOk_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Same write-then-check and read-then-check order as the other properties; an exception leaves
  /// the getter without a returned value.
  /// </summary>
  public bool NoCriticalTemperature {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_NoCriticalTemperature_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_NoCriticalTemperature_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public bool NoExternalPowerDown {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_NoExternalPowerDown_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_NoExternalPowerDown_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// The getter returns the native bool without interpreting it; any combination with other flags
  /// is up to the caller.
  /// </summary>
  public bool NoFatalError {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_NoFatalError_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_NoFatalError_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Like every flag here, it can be set directly without going through
  /// setDiagnosticFlagsFromValue.
  /// </summary>
  public bool StartUpDone {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_StartUpDone_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_StartUpDone_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public bool TemperatureStatus {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_TemperatureStatus_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_TemperatureStatus_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Calls the native accessors for this flag alone; setting it changes no other property on the
  /// managed side.
  /// </summary>
  public bool PositionAcknowledge {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_PositionAcknowledge_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_PositionAcknowledge_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public bool PowerStatus {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_PowerStatus_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_PowerStatus_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Follows the same per-access native read, so polling code sees the current native value each
  /// time it reads.
  /// </summary>
  public bool HeaterControlActive {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_HeaterControlActive_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_HeaterControlActive_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public bool GalvoControlActive {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_GalvoControlActive_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_GalvoControlActive_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// The EnableEStop and EnableAutoRestart properties follow the same native get and set pattern as
  /// the status flags above; nothing in this class separates them.
  /// </summary>
  public bool EnableEStopCriticalPosition {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_EnableEStopCriticalPosition_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_EnableEStopCriticalPosition_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public bool EnableEStopOverTemperature {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_EnableEStopOverTemperature_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_EnableEStopOverTemperature_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public bool EnableAutoRestart {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_EnableAutoRestart_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_EnableAutoRestart_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Its native accessors are separate from those of StartGalvoControl, so the two values are
  /// stored independently on the managed side.
  /// </summary>
  public bool StartUpNoStartGalvoControl {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_StartUpNoStartGalvoControl_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_StartUpNoStartGalvoControl_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public bool EnableEStopPosAckTimeOut {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_EnableEStopPosAckTimeOut_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_EnableEStopPosAckTimeOut_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// The name is used as it stands; the property forwards the bool unchanged in both directions.
  /// </summary>
  public bool EnableEStopEkBulged {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_EnableEStopEkBulged_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_EnableEStopEkBulged_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Readable and writable like every other flag; no managed check stops code from writing it.
  /// </summary>
  public bool ReservedDiagnosticFlag {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_ReservedDiagnosticFlag_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_ReservedDiagnosticFlag_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Each read goes through its own native getter and is then checked for a pending exception
  /// before the value is returned.
  /// </summary>
  public bool StateReceiveData {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_StateReceiveData_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_StateReceiveData_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Same forward-and-check pattern. A failed native write throws from the setter, and any value
  /// left behind is the one the native side kept.
  /// </summary>
  public bool ValidControlDef {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_ValidControlDef_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_ValidControlDef_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Both this property and PcbTempInRange call separate native accessors, one for each temperature
  /// flag.
  /// </summary>
  public bool GalvoTempInRange {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_GalvoTempInRange_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_GalvoTempInRange_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public bool PcbTempInRange {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_PcbTempInRange_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_PcbTempInRange_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// There is one property for each index from 0 through 4, each with its own native accessors.
  /// There is no indexed accessor, so code that loops over the measurements must name each property
  /// in turn.
  /// </summary>
  public bool Measurement0InRange {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_Measurement0InRange_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_Measurement0InRange_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Second of the five measurement flags; same pattern as Measurement0InRange.
  /// </summary>
  public bool Measurement1InRange {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_Measurement1InRange_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_Measurement1InRange_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Third of the five measurement flags; same pattern as Measurement0InRange.
  /// </summary>
  public bool Measurement2InRange {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_Measurement2InRange_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_Measurement2InRange_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Fourth of the five measurement flags; same pattern as Measurement0InRange.
  /// </summary>
  public bool Measurement3InRange {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_Measurement3InRange_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_Measurement3InRange_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Last of the five measurement flags; the native accessors stop at index 4.
  /// </summary>
  public bool Measurement4InRange {
    set {
      RtcServicePINVOKE.ServoBoardDiagnosticFlags_Measurement4InRange_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ServoBoardDiagnosticFlags_Measurement4InRange_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Passes the whole 32-bit mask to the native object in one call. The native side decides which
  /// bits set which flags. After the call returns, each getter above reads whatever that update
  /// stored.
  /// </summary>
  public void setDiagnosticFlagsFromValue(uint BitMask) {
    RtcServicePINVOKE.ServoBoardDiagnosticFlags_setDiagnosticFlagsFromValue(swigCPtr, BitMask);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Creates a new native object that this wrapper owns. The chained constructor runs first, so the
  /// wrapper already exists when the pending-exception check runs. If that check throws, the
  /// half-built object is left for the finalizer, which deletes any non-zero pointer it holds.
  /// </summary>
  public ServoBoardDiagnosticFlags() : this(RtcServicePINVOKE.new_ServoBoardDiagnosticFlags__SWIG_0(), true) {
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Copies another wrapper's native object into a new native object that this wrapper owns.
  /// Disposing either wrapper deletes only its own native object. A null argument passes a zero
  /// pointer through getCPtr instead of failing in managed code.
  /// </summary>
  public ServoBoardDiagnosticFlags(ServoBoardDiagnosticFlags other) : this(RtcServicePINVOKE.new_ServoBoardDiagnosticFlags__SWIG_1(ServoBoardDiagnosticFlags.getCPtr(other)), true) {
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

}
