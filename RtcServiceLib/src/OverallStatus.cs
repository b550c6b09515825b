/*
 * Wraps a native OverallStatus object with lifetime handling as its only members. If swigCMemOwn
 * is set, the first Dispose or the finalizer frees it and zeroes the handle.
 */
using System;
using System.Runtime.InteropServices;

public class OverallStatus : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal OverallStatus(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(OverallStatus obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~OverallStatus() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    // Once explicit disposal has run, the finalizer is not needed.
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RtcServicePINVOKE.delete_OverallStatus(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

}
