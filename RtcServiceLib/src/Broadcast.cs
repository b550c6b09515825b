/*
 * Wraps a native pair of a subnet address and a subnet mask, both stored as uint. The accessors
 * read and write the native fields directly and rethrow native errors through
 * SWIGPendingException. Both constructors create a native object that the wrapper owns, one empty
 * and one copied from another Broadcast.
 */
using System;
using System.Runtime.InteropServices;

public class Broadcast : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Broadcast(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Broadcast obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Broadcast() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // A zero handle marks an already-disposed wrapper, and the ownership flag is cleared before
      // the delete, so nothing is deleted twice.
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RtcServicePINVOKE.delete_Broadcast(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public uint SubnetIp { 
    get {
      uint ret = RtcServicePINVOKE.Broadcast_SubnetIp_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
    set {
      // Nothing here checks that SubnetIp agrees with SubnetMask.
      RtcServicePINVOKE.Broadcast_SubnetIp_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
  }

  public uint SubnetMask { 
    get {
      uint ret = RtcServicePINVOKE.Broadcast_SubnetMask_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
    set {
      RtcServicePINVOKE.Broadcast_SubnetMask_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
  }

  public Broadcast() : this(RtcServicePINVOKE.new_Broadcast__SWIG_0(), true) {
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The new wrapper owns its own native object. A null other is sent as a zero pointer.
  /// </summary>
  public Broadcast(Broadcast other) : this(RtcServicePINVOKE.new_Broadcast__SWIG_1(Broadcast.getCPtr(other)), true) {
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

}
