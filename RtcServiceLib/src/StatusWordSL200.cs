/*
 * Carries a native StatusWordSL200 pointer; if constructed as owner, it deletes the native object
 * through RtcServicePINVOKE.delete_StatusWordSL200 the first time it is disposed or finalized.
 */
using System;
using System.Runtime.InteropServices;

public class StatusWordSL200 : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal StatusWordSL200(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(StatusWordSL200 obj) {
    // Null maps to a zero handle, which native calls see as a null pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~StatusWordSL200() {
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
          RtcServicePINVOKE.delete_StatusWordSL200(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

}
