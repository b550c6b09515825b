/*
 * Wraps a native AnalogValues object through a HandleRef, with lifetime handling as its only
 * members. swigCMemOwn decides whether Dispose frees it. Only an owning wrapper passes the pointer
 * to delete_AnalogValues.
 */
using System;
using System.Runtime.InteropServices;

public class AnalogValues : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal AnalogValues(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(AnalogValues obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~AnalogValues() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // A zero handle means the object is already released, so a second Dispose does nothing.
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RtcServicePINVOKE.delete_AnalogValues(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

}
