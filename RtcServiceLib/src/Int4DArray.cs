/*
 * Wraps a native Int4DArray with no element access. Ownership is set at construction, and the
 * owning wrapper frees the array once, on Dispose or finalization.
 */
using System;
using System.Runtime.InteropServices;

public class Int4DArray : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Int4DArray(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    // Passing this to HandleRef keeps the wrapper alive for the length of each native call.
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Int4DArray obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Int4DArray() {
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
          RtcServicePINVOKE.delete_Int4DArray(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

}
