/*
 * Wraps a native board-provider object so .NET code can use it. Each member passes the native
 * pointer to its matching RtcServicePINVOKE entry, then rethrows any exception the native side
 * stored in SWIGPendingException. The members cover capability queries, Ethernet search setup,
 * board listing and acquisition checks, address conversion, package paths and device access.
 * Wrappers returned for boards, devices, vectors and settings are built with ownership true, so
 * the caller must dispose them. Disposing the provider zeroes its handle, and any later call then
 * passes a zero pointer.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Holds exactly one native pointer and one ownership flag, and has no other managed state.
/// </summary>
public class BoardProvider : IDisposable {
  /// <summary>
  /// HandleRef keeps this wrapper reachable until each P/Invoke call that receives it returns, so
  /// the finalizer cannot delete the native object in the middle of a call.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must delete the native object when disposed, and false when the pointer
  /// belongs to something else.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Internal, so only the interop layer builds wrappers from raw pointers. cMemoryOwn decides
  /// whether Dispose will call delete_BoardProvider.
  /// </summary>
  internal BoardProvider(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Lets native entry points take a null wrapper: null becomes a zero pointer instead of throwing
  /// NullReferenceException.
  /// </summary>
  internal static HandleRef getCPtr(BoardProvider obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Runs only if Dispose was never called, and it still deletes an owned native object.
  /// </summary>
  ~BoardProvider() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    // After an explicit dispose, this stops the finalizer from running Dispose(false) a second
    // time.
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock makes user-code Dispose and finalizer-thread Dispose take turns, so the handle is
    // checked and cleared as one step.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // Cleared before the delete, so a repeated Dispose never deletes the same native object
          // twice.
          swigCMemOwn = false;
          RtcServicePINVOKE.delete_BoardProvider(swigCPtr);
        }
        // Zeroed even for non-owned pointers, which marks the wrapper as disposed.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public virtual uint getDllVersion() {
    uint ret = RtcServicePINVOKE.BoardProvider_getDllVersion(swigCPtr);
    // Every member follows this order: read the native result first, then rethrow any error the
    // call left in SWIGPendingException, and only then return.
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual RtcType getRtcType() {
    // The native int is cast straight to RtcType. C# casts do not check the value, so an unlisted
    // code arrives as an undefined enum value rather than an error.
    RtcType ret = (RtcType)RtcServicePINVOKE.BoardProvider_getRtcType(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint getMaxListCommandSize() {
    uint ret = RtcServicePINVOKE.BoardProvider_getMaxListCommandSize(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool hasShortListCommands() {
    bool ret = RtcServicePINVOKE.BoardProvider_hasShortListCommands(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint getMaxShortsPerCycle() {
    uint ret = RtcServicePINVOKE.BoardProvider_getMaxShortsPerCycle(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint getMaxShortsPerNormal() {
    uint ret = RtcServicePINVOKE.BoardProvider_getMaxShortsPerNormal(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint getListMemorySize() {
    uint ret = RtcServicePINVOKE.BoardProvider_getListMemorySize(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool hasWaitCommands() {
    bool ret = RtcServicePINVOKE.BoardProvider_hasWaitCommands(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint getListCommandBufferSize() {
    uint ret = RtcServicePINVOKE.BoardProvider_getListCommandBufferSize(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual double getRtcClockCycle() {
    double ret = RtcServicePINVOKE.BoardProvider_getRtcClockCycle(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint getMaxNumberOfCards() {
    uint ret = RtcServicePINVOKE.BoardProvider_getMaxNumberOfCards(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Addresses are passed as packed uint values here. The string overload below takes text instead,
  /// and convertStringToIpAddress converts between the two forms.
  /// </summary>
  public virtual void ethBroadcastSearch(uint BroadcastIP, uint BroadcastNetMask) {
    RtcServicePINVOKE.BoardProvider_ethBroadcastSearch__SWIG_0(swigCPtr, BroadcastIP, BroadcastNetMask);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Not virtual, unlike the uint overload, so a subclass that overrides the uint version leaves
  /// this one unchanged.
  /// </summary>
  public void ethBroadcastSearch(string BroadcastIP, string BroadcastNetMask) {
    RtcServicePINVOKE.BoardProvider_ethBroadcastSearch__SWIG_1(swigCPtr, BroadcastIP, BroadcastNetMask);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void ethRangeSearch(uint StartIP, uint EndIP) {
    RtcServicePINVOKE.BoardProvider_ethRangeSearch__SWIG_0(swigCPtr, StartIP, EndIP);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Not virtual either, while both ethSaveRangeSearch overloads are virtual.
  /// </summary>
  public void ethRangeSearch(string StartIP, string EndIP) {
    RtcServicePINVOKE.BoardProvider_ethRangeSearch__SWIG_1(swigCPtr, StartIP, EndIP);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void ethSetSearchTimeout(double Timeout) {
    RtcServicePINVOKE.BoardProvider_ethSetSearchTimeout(swigCPtr, Timeout);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void ethSetComTimeoutSettings(TimeoutSettings Settings) {
    // getCPtr turns a null Settings into a zero pointer. Settings keeps its own ownership flag, so
    // the caller still disposes it.
    RtcServicePINVOKE.BoardProvider_ethSetComTimeoutSettings(swigCPtr, TimeoutSettings.getCPtr(Settings));
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual TimeoutSettings ethGetComTimeoutSettings() {
    // The result is wrapped with ownership true, so disposing it deletes the native object it
    // points to.
    TimeoutSettings ret = new TimeoutSettings(RtcServicePINVOKE.BoardProvider_ethGetComTimeoutSettings(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void ethSaveBroadcastSearch(uint BroadcastIP, uint BroadcastNetMask) {
    RtcServicePINVOKE.BoardProvider_ethSaveBroadcastSearch__SWIG_0(swigCPtr, BroadcastIP, BroadcastNetMask);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void ethSaveBroadcastSearch(string BroadcastIP, string BroadcastNetMask) {
    RtcServicePINVOKE.BoardProvider_ethSaveBroadcastSearch__SWIG_1(swigCPtr, BroadcastIP, BroadcastNetMask);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void ethSaveRangeSearch(uint StartIP, uint EndIP) {
    RtcServicePINVOKE.BoardProvider_ethSaveRangeSearch__SWIG_0(swigCPtr, StartIP, EndIP);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void ethSaveRangeSearch(string StartIP, string EndIP) {
    RtcServicePINVOKE.BoardProvider_ethSaveRangeSearch__SWIG_1(swigCPtr, StartIP, EndIP);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual BoardInfoVector getAllControllerBoardInfos() {
    // Both vector results are owned by the caller and are freed when disposed.
    BoardInfoVector ret = new BoardInfoVector(RtcServicePINVOKE.BoardProvider_getAllControllerBoardInfos(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual ControllerBoardVector getAllControllerBoards() {
    ControllerBoardVector ret = new ControllerBoardVector(RtcServicePINVOKE.BoardProvider_getAllControllerBoards(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual ControllerBoard getControllerBoard(BoardInfo Info) {
    IntPtr cPtr = RtcServicePINVOKE.BoardProvider_getControllerBoard(swigCPtr, BoardInfo.getCPtr(Info));
    // A zero pointer becomes null, so callers must check before use. A non-zero pointer is wrapped
    // with ownership.
    ControllerBoard ret = (cPtr == IntPtr.Zero) ? null : new ControllerBoard(cPtr, true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool isAcquired(uint SerialNumber) {
    bool ret = RtcServicePINVOKE.BoardProvider_isAcquired(swigCPtr, SerialNumber);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Static: no swigCPtr is passed, so these converters need no BoardProvider instance.
  /// </summary>
  public static uint convertStringToIpAddress(string IpAddressString) {
    uint ret = RtcServicePINVOKE.BoardProvider_convertStringToIpAddress(IpAddressString);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static string convertIpAddressToString(uint IpAddress) {
    string ret = RtcServicePINVOKE.BoardProvider_convertIpAddressToString(IpAddress);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// A MAC address is 48 bits, so it needs a ulong rather than a uint.
  /// </summary>
  public static ulong convertStringToMacAddress(string MacAddressString) {
    ulong ret = RtcServicePINVOKE.BoardProvider_convertStringToMacAddress(MacAddressString);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static string convertMacAddressToString(ulong MacAddress) {
    string ret = RtcServicePINVOKE.BoardProvider_convertMacAddressToString(MacAddress);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void setLoadProgramFileMode(LoadProgramFileMode Mode) {
    // The enum crosses the boundary as its underlying int.
    RtcServicePINVOKE.BoardProvider_setLoadProgramFileMode(swigCPtr, (int)Mode);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual RtcPackageVersionInfo getPackageVersionInfo() {
    RtcPackageVersionInfo ret = new RtcPackageVersionInfo(RtcServicePINVOKE.BoardProvider_getPackageVersionInfo(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual string getPackageError() {
    string ret = RtcServicePINVOKE.BoardProvider_getPackageError(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void setPackagePath(string BasePathUtf8) {
    RtcServicePINVOKE.BoardProvider_setPackagePath__SWIG_0(swigCPtr, BasePathUtf8);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Takes each directory separately instead of the single base path used by the overload above.
  /// </summary>
  public virtual void setPackagePath(string Revision, string DLLDirUtf8, string BIOSDirUtf8, string ProgramFileDirUtf8, string Corr1to1FileDirUtf8) {
    RtcServicePINVOKE.BoardProvider_setPackagePath__SWIG_1(swigCPtr, Revision, DLLDirUtf8, BIOSDirUtf8, ProgramFileDirUtf8, Corr1to1FileDirUtf8);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// This getter and the two below are not virtual, so subclasses cannot replace them.
  /// </summary>
  public string getProgramFileDirectory() {
    string ret = RtcServicePINVOKE.BoardProvider_getProgramFileDirectory(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public string getCorr1to1File() {
    string ret = RtcServicePINVOKE.BoardProvider_getCorr1to1File(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public string getEthBiosFile() {
    string ret = RtcServicePINVOKE.BoardProvider_getEthBiosFile(swigCPtr);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public IRTC getDevAccessBySerialNumber(uint SerialNumber) {
    IntPtr cPtr = RtcServicePINVOKE.BoardProvider_getDevAccessBySerialNumber(swigCPtr, SerialNumber);
    // This getDevAccess method and the three after it turn a zero pointer into null and wrap any
    // other pointer with ownership true.
    IRTC ret = (cPtr == IntPtr.Zero) ? null : new IRTC(cPtr, true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public IRTC getDevAccessByIpAddress(uint Ip) {
    IntPtr cPtr = RtcServicePINVOKE.BoardProvider_getDevAccessByIpAddress(swigCPtr, Ip);
    IRTC ret = (cPtr == IntPtr.Zero) ? null : new IRTC(cPtr, true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public IRTC getDevAccessOfFirst() {
    IntPtr cPtr = RtcServicePINVOKE.BoardProvider_getDevAccessOfFirst(swigCPtr);
    IRTC ret = (cPtr == IntPtr.Zero) ? null : new IRTC(cPtr, true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public IRTC getDevAccessByBoardInfo(BoardInfo Info) {
    IntPtr cPtr = RtcServicePINVOKE.BoardProvider_getDevAccessByBoardInfo(swigCPtr, BoardInfo.getCPtr(Info));
    IRTC ret = (cPtr == IntPtr.Zero) ? null : new IRTC(cPtr, true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public DevAccessVector getDevAccessByIpList(uintVector_t IpList) {
    // getCPtr maps a null IpList to a zero pointer. The returned vector is owned by the caller.
    DevAccessVector ret = new DevAccessVector(RtcServicePINVOKE.BoardProvider_getDevAccessByIpList(swigCPtr, uintVector_t.getCPtr(IpList)), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public DevAccessVector getDevAccessToAll() {
    DevAccessVector ret = new DevAccessVector(RtcServicePINVOKE.BoardProvider_getDevAccessToAll(swigCPtr), true);
    if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}
