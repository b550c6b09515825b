/*
 * Owns or borrows a native ScanaheadParams pointer; an owning wrapper releases it through
 * RtcServicePINVOKE.delete_ScanaheadParams when disposed or finalized.
 */
using System;
using System.Runtime.InteropServices;

public class ScanaheadParams : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ScanaheadParams(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ScanaheadParams obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ScanaheadParams() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    // After Dispose(true) has released the native object, the finalizer is suppressed because it
    // would have nothing left to free.
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RtcServicePINVOKE.delete_ScanaheadParams(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

}
