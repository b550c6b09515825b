/*
 * Keeps a HandleRef to a native ControllerBoard object, with lifetime handling as its only
 * members. Only an owning wrapper calls delete_ControllerBoard, guarded by a lock and by clearing
 * the flag first.
 */
using System;
using System.Runtime.InteropServices;

public class ControllerBoard : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ControllerBoard(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ControllerBoard obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ControllerBoard() {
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
          // Clearing the flag before the delete call means a second pass can never delete again.
          swigCMemOwn = false;
          RtcServicePINVOKE.delete_ControllerBoard(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

}
