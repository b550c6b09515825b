/*
 * Wraps a native record of one board's version and status data: firmware, DSP, BIOS and MCU
 * versions, unlocked options, 3D enablement, mode, master/slave status and a reference data block.
 * Every property getter and setter reads or writes the native field directly through
 * RtcServicePINVOKE, with no managed copy, and rethrows any exception left in
 * SWIGPendingException. Both public constructors allocate a native object and own it, and Dispose
 * deletes it once.
 */
using System;
using System.Runtime.InteropServices;

public class BoardVersionInfo : IDisposable {
  /// <summary>
  /// HandleRef keeps this wrapper alive across each native call that uses the pointer.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// Decides whether Dispose deletes the native record.
  /// </summary>
  protected bool swigCMemOwn;

  internal BoardVersionInfo(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(BoardVersionInfo obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~BoardVersionInfo() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // Clears the ownership flag before the delete and zeroes the handle afterwards, so a second
    // Dispose deletes nothing.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RtcServicePINVOKE.delete_BoardVersionInfo(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public Features UnlockedOptions { 
    get {
      // Cast from the raw int without any check, so any int value passes through as it is.
      Features ret = (Features)RtcServicePINVOKE.BoardVersionInfo_UnlockedOptions_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
    set {
      // Written back as the enum's int value.
      RtcServicePINVOKE.BoardVersionInfo_UnlockedOptions_set(swigCPtr, (int)value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
  }

  public bool Enabled3D { 
    get {
      bool ret = RtcServicePINVOKE.BoardVersionInfo_Enabled3D_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
    set {
      RtcServicePINVOKE.BoardVersionInfo_Enabled3D_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
  }

  public uint FwVersion { 
    get {
      uint ret = RtcServicePINVOKE.BoardVersionInfo_FwVersion_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
    set {
      RtcServicePINVOKE.BoardVersionInfo_FwVersion_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
  }

  public uint DspVersion { 
    get {
      uint ret = RtcServicePINVOKE.BoardVersionInfo_DspVersion_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
    set {
      RtcServicePINVOKE.BoardVersionInfo_DspVersion_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
  }

  public uint BiosVersion { 
    get {
      uint ret = RtcServicePINVOKE.BoardVersionInfo_BiosVersion_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
    set {
      RtcServicePINVOKE.BoardVersionInfo_BiosVersion_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
  }

  public McuFirmwareVersion McuVersion { 
    get {
      IntPtr cPtr = RtcServicePINVOKE.BoardVersionInfo_McuVersion_get(swigCPtr);
      // Wrapped with ownership false, so disposing the returned McuFirmwareVersion never deletes
      // the native memory it refers to.
      McuFirmwareVersion ret = (cPtr == IntPtr.Zero) ? null : new McuFirmwareVersion(cPtr, false);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
    set {
      // Passes value's native pointer. A null value becomes a zero pointer through getCPtr.
      RtcServicePINVOKE.BoardVersionInfo_McuVersion_set(swigCPtr, McuFirmwareVersion.getCPtr(value));
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
  }

  public uint RtcMode { 
    get {
      uint ret = RtcServicePINVOKE.BoardVersionInfo_RtcMode_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
    set {
      RtcServicePINVOKE.BoardVersionInfo_RtcMode_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
  }

  public MasterSlaveStatus BoardMasterSlaveStatus { 
    get {
      // The native int is cast to MasterSlaveStatus unchecked, just like UnlockedOptions.
      MasterSlaveStatus ret = (MasterSlaveStatus)RtcServicePINVOKE.BoardVersionInfo_BoardMasterSlaveStatus_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
    set {
      RtcServicePINVOKE.BoardVersionInfo_BoardMasterSlaveStatus_set(swigCPtr, (int)value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
  }

  public DataInfo Reference { 
    get {
      IntPtr cPtr = RtcServicePINVOKE.BoardVersionInfo_Reference_get(swigCPtr);
      // Also non-owning, like McuVersion: disposing the returned DataInfo deletes nothing.
      DataInfo ret = (cPtr == IntPtr.Zero) ? null : new DataInfo(cPtr, false);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
    set {
      RtcServicePINVOKE.BoardVersionInfo_Reference_set(swigCPtr, DataInfo.getCPtr(value));
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
  }

  /// <summary>
  /// Allocates a new native record and takes ownership of it. The internal constructor runs before
  /// the pending-exception check.
  /// </summary>
  public BoardVersionInfo() : this(RtcServicePINVOKE.new_BoardVersionInfo__SWIG_0(), true) {
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// This wrapper owns whatever pointer new_BoardVersionInfo__SWIG_1 returns, whatever other's
  /// ownership flag is. A null other is sent as a zero pointer.
  /// </summary>
  public BoardVersionInfo(BoardVersionInfo other) : this(RtcServicePINVOKE.new_BoardVersionInfo__SWIG_1(BoardVersionInfo.getCPtr(other)), true) {
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

}
