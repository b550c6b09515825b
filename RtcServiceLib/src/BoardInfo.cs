/*
 * Reads a native board record through RtcServicePINVOKE. Each of the four getters reads one field
 * and then checks for a pending native exception. An owning wrapper frees the record once, on
 * Dispose or finalization.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// One board found by a BoardProvider: its type, how it is connected, its serial number and (for an Ethernet board) its
/// IP address in the uint form of BoardProvider.convertStringToIpAddress.
/// </summary>
public class BoardInfo : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  /// <summary>
  /// cMemoryOwn is true for copies handed out by BoardInfoVector, so those wrappers free their
  /// record.
  /// </summary>
  internal BoardInfo(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(BoardInfo obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~BoardInfo() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // Dispose and the finalizer both lock this, so they cannot release the record twice.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RtcServicePINVOKE.delete_BoardInfo(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public RtcType Type {
    get {
      // The raw value is cast to RtcType without a range check, so unknown codes pass through as
      // undefined enum values.
      RtcType ret = (RtcType)RtcServicePINVOKE.BoardInfo_Type_get(swigCPtr);
      // A failure raised on the native side is rethrown here as a .NET exception instead of
      // returning a meaningless value.
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }
  }

  public ConnectionType Connection {
    get {
      ConnectionType ret = (ConnectionType)RtcServicePINVOKE.BoardInfo_Connection_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }
  }

  public uint SerialNumber {
    get {
      uint ret = RtcServicePINVOKE.BoardInfo_SerialNumber_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }
  }

  public uint IpAddress {
    get {
      uint ret = RtcServicePINVOKE.BoardInfo_IpAddress_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }
  }
}
