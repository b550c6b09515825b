/*
 * Keeps a native LaserSwitch10DArray behind a HandleRef with no element access shown. Disposal or
 * finalization frees it once, and only if this wrapper owns it.
 */
using System;
using System.Runtime.InteropServices;

public class LaserSwitch10DArray : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal LaserSwitch10DArray(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(LaserSwitch10DArray obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~LaserSwitch10DArray() {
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
          RtcServicePINVOKE.delete_LaserSwitch10DArray(swigCPtr);
        }
        // The pointer is forgotten even when it is not owned, so the disposed wrapper stops
        // referring to it.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

}
