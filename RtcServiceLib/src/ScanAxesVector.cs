/*
 * Holds a native ScanAxesVector pointer; when the wrapper owns it, the first Dispose or the
 * finalizer frees it through RtcServicePINVOKE.delete_ScanAxesVector.
 */
using System;
using System.Runtime.InteropServices;

public class ScanAxesVector : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ScanAxesVector(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ScanAxesVector obj) {
    // A null wrapper passes a zero handle, so native code receives a null pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ScanAxesVector() {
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
          // Ownership is dropped before deleting, so a repeated Dispose never frees the object
          // twice.
          swigCMemOwn = false;
          RtcServicePINVOKE.delete_ScanAxesVector(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

}
