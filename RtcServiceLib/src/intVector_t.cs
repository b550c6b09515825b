/*
 * Wraps a native intVector_t pointer; an owning wrapper deletes the native object via
 * RtcServicePINVOKE.delete_intVector_t the first time it is disposed or finalized.
 */
using System;
using System.Runtime.InteropServices;

public class intVector_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal intVector_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(intVector_t obj) {
    // A null argument gives a zero handle for the native side.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~intVector_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        // Only the owner deletes; a borrowed pointer is just dropped.
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RtcServicePINVOKE.delete_intVector_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

}
