/*
 * Keeps a native OutPointerState object behind a HandleRef with no readable members. The owning
 * wrapper deletes it once, through Dispose or the finalizer.
 */
using System;
using System.Runtime.InteropServices;

public class OutPointerState : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal OutPointerState(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(OutPointerState obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~OutPointerState() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // This lock serializes the release between Dispose and the finalizer.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RtcServicePINVOKE.delete_OutPointerState(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

}
