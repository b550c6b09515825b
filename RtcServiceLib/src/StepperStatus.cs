/*
 * Wraps a native StepperStatus pointer, freeing it with RtcServicePINVOKE.delete_StepperStatus on
 * Dispose or finalization when cMemoryOwn was true at construction.
 */
using System;
using System.Runtime.InteropServices;

public class StepperStatus : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal StepperStatus(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(StepperStatus obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~StepperStatus() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        // A non-owning wrapper never deletes; it only forgets the pointer below.
        if (swigCMemOwn) {
          // Clearing the flag first keeps a repeat call from deleting twice.
          swigCMemOwn = false;
          RtcServicePINVOKE.delete_StepperStatus(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

}
