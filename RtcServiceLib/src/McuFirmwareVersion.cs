/*
 * Wraps a native McuFirmwareVersion object, with members for its lifetime only. swigCMemOwn, fixed
 * at construction, decides whether disposal runs the native delete.
 */
using System;
using System.Runtime.InteropServices;

public class McuFirmwareVersion : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal McuFirmwareVersion(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(McuFirmwareVersion obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// The finalizer covers owned objects that were never disposed, calling Dispose with false.
  /// </summary>
  ~McuFirmwareVersion() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RtcServicePINVOKE.delete_McuFirmwareVersion(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

}
