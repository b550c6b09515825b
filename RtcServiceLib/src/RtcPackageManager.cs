/*
 * Wraps a pointer to a native package manager and releases it through
 * RtcServicePINVOKE.delete_RtcPackageManager only when constructed with cMemoryOwn true, at most
 * once across Dispose and finalization.
 */
using System;
using System.Runtime.InteropServices;

public class RtcPackageManager : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal RtcPackageManager(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle, so a native call receives a null pointer instead of the
  /// managed side throwing NullReferenceException.
  /// </summary>
  internal static HandleRef getCPtr(RtcPackageManager obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~RtcPackageManager() {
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
          RtcServicePINVOKE.delete_RtcPackageManager(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

}
