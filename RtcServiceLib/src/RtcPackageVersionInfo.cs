/*
 * Wraps a native version record behind a handle and exposes its fields as properties. Each
 * property reads or writes the native field on every access, so nothing is cached in managed code.
 * Each wrapper tracks whether it owns its native record. The factory and both public constructors
 * create owning wrappers, which free the record on dispose or finalization. The internal
 * constructor lets the caller pass false for a pointer owned elsewhere. After every native call,
 * any pending interop exception is retrieved and thrown, so native errors surface as managed
 * exceptions.
 */
using System;
using System.Runtime.InteropServices;

public class RtcPackageVersionInfo : IDisposable {
  /// <summary>
  /// The native pointer is held in a HandleRef so that this wrapper stays reachable until a
  /// P/Invoke call using it returns.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must delete the native record; it is cleared before the delete, so the
  /// delete happens at most once.
  /// </summary>
  protected bool swigCMemOwn;
	
  /// <summary>
  /// With cMemoryOwn set to false, the native record is never deleted through this wrapper.
  /// </summary>
  internal RtcPackageVersionInfo(IntPtr cPtr, bool cMemoryOwn) {
	swigCMemOwn = cMemoryOwn;
	swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle instead of throwing, so native calls receive a null
  /// pointer for an absent argument.
  /// </summary>
  internal static HandleRef getCPtr(RtcPackageVersionInfo obj) {
	return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// The finalizer runs for wrappers that were never disposed and frees the record only if this
  /// wrapper still owns it.
  /// </summary>
  ~RtcPackageVersionInfo() {
	Dispose(false);
  }

  public void Dispose() {
	Dispose(true);
	// Finalization is skipped because the native side has already been released.
	GC.SuppressFinalize(this);
  }

  /// <summary>
  /// The disposing flag is not consulted: explicit and finalizer releases take the same path.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
	// Locking serializes concurrent Dispose calls, and the zero-handle check turns every call
	// after the first into a no-op.
	lock(this) {
	  if(swigCPtr.Handle != IntPtr.Zero) {
		if (swigCMemOwn) {
		  // Ownership is dropped before the delete so that no later path can free the same record
		  // again.
		  swigCMemOwn = false;
		  RtcServicePINVOKE.delete_RtcPackageVersionInfo(swigCPtr);
		}
		// The handle is zeroed for non-owned pointers too, which marks the wrapper as released
		// either way.
		swigCPtr = new HandleRef(null, IntPtr.Zero);
	  }
	}
  }

  public string FullVersionName {
	set {
	  RtcServicePINVOKE.RtcPackageVersionInfo_FullVersionName_set(swigCPtr, value);
	  // The check comes right after the native call, so an error raised there is thrown here
	  // rather than going unnoticed.
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	} 
	get {
	  string ret = RtcServicePINVOKE.RtcPackageVersionInfo_FullVersionName_get(swigCPtr);
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	  return ret;
	} 
  }

  public uint FwVersion {
	set {
	  RtcServicePINVOKE.RtcPackageVersionInfo_FwVersion_set(swigCPtr, value);
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	} 
	get {
	  uint ret = RtcServicePINVOKE.RtcPackageVersionInfo_FwVersion_get(swigCPtr);
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	  return ret;
	} 
  }

  public uint DspPcieVersion {
	set {
	  RtcServicePINVOKE.RtcPackageVersionInfo_DspPcieVersion_set(swigCPtr, value);
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	} 
	get {
	  uint ret = RtcServicePINVOKE.RtcPackageVersionInfo_DspPcieVersion_get(swigCPtr);
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	  return ret;
	} 
  }

  public uint DspEthVersion {
	set {
	  RtcServicePINVOKE.RtcPackageVersionInfo_DspEthVersion_set(swigCPtr, value);
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	} 
	get {
	  uint ret = RtcServicePINVOKE.RtcPackageVersionInfo_DspEthVersion_get(swigCPtr);
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	  return ret;
	} 
  }

  public uint AuxVersion {
	set {
	  RtcServicePINVOKE.RtcPackageVersionInfo_AuxVersion_set(swigCPtr, value);
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	} 
	get {
	  uint ret = RtcServicePINVOKE.RtcPackageVersionInfo_AuxVersion_get(swigCPtr);
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	  return ret;
	} 
  }

  public uint DllVersion {
	set {
	  RtcServicePINVOKE.RtcPackageVersionInfo_DllVersion_set(swigCPtr, value);
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	} 
	get {
	  uint ret = RtcServicePINVOKE.RtcPackageVersionInfo_DllVersion_get(swigCPtr);
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	  return ret;
	} 
  }

  public uint DllNetVersion {
	set {
	  RtcServicePINVOKE.RtcPackageVersionInfo_DllNetVersion_set(swigCPtr, value);
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	} 
	get {
	  uint ret = RtcServicePINVOKE.RtcPackageVersionInfo_DllNetVersion_get(swigCPtr);
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	  return ret;
	} 
  }

  public uint BiosPcieVersion {
	set {
	  RtcServicePINVOKE.RtcPackageVersionInfo_BiosPcieVersion_set(swigCPtr, value);
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	} 
	get {
	  uint ret = RtcServicePINVOKE.RtcPackageVersionInfo_BiosPcieVersion_get(swigCPtr);
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	  return ret;
	} 
  }

  public uint BiosEthVersion {
	set {
	  RtcServicePINVOKE.RtcPackageVersionInfo_BiosEthVersion_set(swigCPtr, value);
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	} 
	get {
	  uint ret = RtcServicePINVOKE.RtcPackageVersionInfo_BiosEthVersion_get(swigCPtr);
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	  return ret;
	} 
  }

  /// <summary>
  /// IsValid is a stored flag, set and read like the version fields; it is not computed from them
  /// here.
  /// </summary>
  public bool IsValid {
	set {
	  RtcServicePINVOKE.RtcPackageVersionInfo_IsValid_set(swigCPtr, value);
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	} 
	get {
	  bool ret = RtcServicePINVOKE.RtcPackageVersionInfo_IsValid_get(swigCPtr);
	  if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	  return ret;
	} 
  }

  /// <summary>
  /// The returned wrapper owns its native record, so callers dispose it like any other instance.
  /// </summary>
  public static RtcPackageVersionInfo createInvalidVersionInfo() {
	RtcPackageVersionInfo ret = new RtcPackageVersionInfo(RtcServicePINVOKE.RtcPackageVersionInfo_createInvalidVersionInfo(), true);
	if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	return ret;
  }

  /// <summary>
  /// This static method turns a version string into a single ulong on the native side, with no
  /// instance and no wrapper needed.
  /// </summary>
  public static ulong compareableFullVersion(string FullVersion) {
	ulong ret = RtcServicePINVOKE.RtcPackageVersionInfo_compareableFullVersion(FullVersion);
	if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	return ret;
  }

  /// <summary>
  /// The new native record is owned by this wrapper.
  /// </summary>
  public RtcPackageVersionInfo() : this(RtcServicePINVOKE.new_RtcPackageVersionInfo__SWIG_0(), true) {
	if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// other goes through getCPtr, so a null other becomes a zero pointer. The returned record is
  /// owned by the new wrapper, whatever other's own flag says.
  /// </summary>
  public RtcPackageVersionInfo(RtcPackageVersionInfo other) : this(RtcServicePINVOKE.new_RtcPackageVersionInfo__SWIG_1(RtcPackageVersionInfo.getCPtr(other)), true) {
	if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

}
