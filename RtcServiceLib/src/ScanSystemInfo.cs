/*
 * Wraps one native scan-system record in a managed class. Every property getter and setter calls
 * the matching RtcServicePINVOKE accessor on the held pointer, then rethrows any exception the
 * native side left pending. The swigCPtr handle and the swigCMemOwn flag together decide whether
 * Dispose or the finalizer deletes the native object. Enum-typed properties cross the boundary as
 * int, and Reference returns a DataInfo built with its ownership flag false.
 */
using System;
using System.Runtime.InteropServices;

public class ScanSystemInfo : IDisposable {
  /// <summary>
  /// HandleRef ties the native pointer to this wrapper, so the wrapper stays reachable, and its
  /// finalizer cannot run, while a P/Invoke call that received swigCPtr is still in progress.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True only when this wrapper must delete the native object. Dispose clears it before the
  /// delete, so a second Dispose or the finalizer cannot delete twice.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Adopts an existing pointer with the given ownership. The vector wrappers pass false from
  /// getitem and true from getitemcopy.
  /// </summary>
  internal ScanSystemInfo(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ScanSystemInfo obj) {
    // A null wrapper maps to a zero handle, so LessThan(null) or a vector Add(null) sends a null
    // pointer to native code instead of failing here.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ScanSystemInfo() {
    // The finalizer reaches the same cleanup as Dispose, so an owning wrapper that was never
    // disposed still frees its native object when collected.
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    // After an explicit Dispose the native object is already released, so the finalizer is
    // skipped.
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock serializes concurrent Dispose calls on one wrapper, and the zero-handle test turns
    // any repeat into a no-op.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RtcServicePINVOKE.delete_ScanSystemInfo(swigCPtr);
        }
        // The handle is zeroed whether or not this wrapper owned the object, so a borrowing
        // wrapper is also detached after Dispose.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public ScanSystemType Type {
    set {
      RtcServicePINVOKE.ScanSystemInfo_Type_set(swigCPtr, (int)value);
      // Each accessor checks the pending-exception slot right after the native call, so a native
      // failure is thrown from the property itself instead of surfacing on some later call.
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      // The native int is cast straight to ScanSystemType; a number with no matching member still
      // comes back as that numeric enum value.
      ScanSystemType ret = (ScanSystemType)RtcServicePINVOKE.ScanSystemInfo_Type_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public uint ArticleNumber {
    set {
      RtcServicePINVOKE.ScanSystemInfo_ArticleNumber_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      uint ret = RtcServicePINVOKE.ScanSystemInfo_ArticleNumber_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public uint SerialNumber {
    set {
      RtcServicePINVOKE.ScanSystemInfo_SerialNumber_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      uint ret = RtcServicePINVOKE.ScanSystemInfo_SerialNumber_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public ScanHead ConnectedOnHead {
    set {
      RtcServicePINVOKE.ScanSystemInfo_ConnectedOnHead_set(swigCPtr, (int)value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      ScanHead ret = (ScanHead)RtcServicePINVOKE.ScanSystemInfo_ConnectedOnHead_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public ScanAxes Axis1 {
    set {
      RtcServicePINVOKE.ScanSystemInfo_Axis1_set(swigCPtr, (int)value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      ScanAxes ret = (ScanAxes)RtcServicePINVOKE.ScanSystemInfo_Axis1_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public ScanAxes Axis2 {
    set {
      RtcServicePINVOKE.ScanSystemInfo_Axis2_set(swigCPtr, (int)value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      ScanAxes ret = (ScanAxes)RtcServicePINVOKE.ScanSystemInfo_Axis2_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public double Calibration {
    set {
      RtcServicePINVOKE.ScanSystemInfo_Calibration_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      double ret = RtcServicePINVOKE.ScanSystemInfo_Calibration_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public int Aperture {
    set {
      RtcServicePINVOKE.ScanSystemInfo_Aperture_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      int ret = RtcServicePINVOKE.ScanSystemInfo_Aperture_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public int Wavelength {
    set {
      RtcServicePINVOKE.ScanSystemInfo_Wavelength_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      int ret = RtcServicePINVOKE.ScanSystemInfo_Wavelength_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public bool IsMuted {
    set {
      RtcServicePINVOKE.ScanSystemInfo_IsMuted_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = RtcServicePINVOKE.ScanSystemInfo_IsMuted_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public DataInfo Reference {
    set {
      // The native setter receives the handle produced by DataInfo.getCPtr; this wrapper keeps no
      // managed reference to value.
      RtcServicePINVOKE.ScanSystemInfo_Reference_set(swigCPtr, DataInfo.getCPtr(value));
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      IntPtr cPtr = RtcServicePINVOKE.ScanSystemInfo_Reference_get(swigCPtr);
      // A zero pointer gives null; otherwise the DataInfo is built with its ownership flag false.
      DataInfo ret = (cPtr == IntPtr.Zero) ? null : new DataInfo(cPtr, false);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public bool LessThan(ScanSystemInfo Comp) {
    // The ordering is decided natively; a null Comp crosses as a zero handle.
    bool ret = RtcServicePINVOKE.ScanSystemInfo_LessThan(swigCPtr, ScanSystemInfo.getCPtr(Comp));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Creates a fresh native object with ownership true, so this wrapper is the one that deletes it
  /// on Dispose or finalization.
  /// </summary>
  public ScanSystemInfo() : this(RtcServicePINVOKE.new_ScanSystemInfo(), true) {
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

}
