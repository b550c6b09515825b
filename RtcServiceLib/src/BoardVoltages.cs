/*
 * Wraps a native record of four voltage readings, each a double: DSP core, DSP I/O, analog section
 * and A/D converter. The properties read and write the native fields on every access, with no
 * managed copy, and rethrow any exception stored in SWIGPendingException. The only public
 * constructor allocates the native record and owns it.
 */
using System;
using System.Runtime.InteropServices;

public class BoardVoltages : IDisposable {
  /// <summary>
  /// HandleRef keeps this wrapper alive for the length of each native call.
  /// </summary>
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal BoardVoltages(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(BoardVoltages obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~BoardVoltages() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The ownership flag is cleared before the delete and the handle zeroed after it, so repeated
    // Dispose calls are harmless.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          RtcServicePINVOKE.delete_BoardVoltages(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public double DspCore { 
    get {
      double ret = RtcServicePINVOKE.BoardVoltages_DspCore_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
    set {
      // No range check is made here, so any double, NaN included, is passed straight to the native
      // field.
      RtcServicePINVOKE.BoardVoltages_DspCore_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
  }

  public double DspIo { 
    get {
      double ret = RtcServicePINVOKE.BoardVoltages_DspIo_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
    set {
      RtcServicePINVOKE.BoardVoltages_DspIo_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
  }

  public double AnalogSection { 
    get {
      double ret = RtcServicePINVOKE.BoardVoltages_AnalogSection_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
    set {
      RtcServicePINVOKE.BoardVoltages_AnalogSection_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
  }

  public double AdConverter { 
    get {
      double ret = RtcServicePINVOKE.BoardVoltages_AdConverter_get(swigCPtr);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
    set {
      RtcServicePINVOKE.BoardVoltages_AdConverter_set(swigCPtr, value);
      if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    } 
  }

  /// <summary>
  /// Creates and owns a new native record, which Dispose deletes.
  /// </summary>
  public BoardVoltages() : this(RtcServicePINVOKE.new_BoardVoltages(), true) {
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

}
