/*
 * Lets managed code enumerate a native BoardInfo vector. GetEnumerator asks the native vector for
 * its size and fetches item copies by index. The vector itself is freed only if this wrapper owns
 * it.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Native vector of BoardInfo. Enumerating hands out copies that own their pointers.
/// </summary>
public class BoardInfoVector : IDisposable, IEnumerable, IEnumerable<BoardInfo> {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal BoardInfoVector(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(BoardInfoVector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~BoardInfoVector() {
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
          RtcServicePINVOKE.delete_BoardInfoVector(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public IEnumerator<BoardInfo> GetEnumerator() {
    // size() is called again before each item, so the loop follows the count the native side
    // reports at each step.
    for (int i = 0; i < size(); i++)
      yield return getitemcopy(i);
  }

  IEnumerator IEnumerable.GetEnumerator() {
    return GetEnumerator();
  }

  private uint size() {
    uint ret = RtcServicePINVOKE.BoardInfoVector_size(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Each call makes a new copy, so every BoardInfo yielded holds its own native record and should
  /// be disposed by the caller; a zero pointer gives null.
  /// </summary>
  private BoardInfo getitemcopy(int index) {
    IntPtr cPtr = RtcServicePINVOKE.BoardInfoVector_getitemcopy(swigCPtr, index);
    BoardInfo ret = (cPtr == IntPtr.Zero) ? null : new BoardInfo(cPtr, true);
    // The pending-exception check runs after the wrapper is built, so a native failure still ends
    // the enumeration with an exception.
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
}
