/*
 * Binds the board library's exported functions to static extern methods and sets up the error path
 * they share. SetPendingException maps the int code reported by the native side onto an exception
 * type, and SWIGPendingException keeps one such exception per thread until Retrieve takes it. The
 * callback is registered once, as a side effect of the first use of this class running its static
 * field initializer. Native objects travel as HandleRef in and IntPtr out, strings and bools use
 * the default marshaler, and values the enums file declares as uint cross here as int or uint.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// The native entry points of the board library (RtcService.dll; libRtcService.so from stubs/RtcService elsewhere).
/// A native error is not thrown across the boundary: the library calls back into SWIGExceptionHelper, which parks the
/// matching exception in SWIGPendingException for the wrapper to throw after the call returns.
/// </summary>
class RtcServicePINVOKE {

  /// <summary>
  /// Owns the callback half of the error path: it holds the delegate, hands it to the native side
  /// once from its static constructor, and builds the exception object for each code it receives.
  /// </summary>
  protected class SWIGExceptionHelper {
    // The codes the native side raises with, in the order of this enum.
    enum ExceptionCode { DummyHardwareOperation, DummyOperation, InitFailed, InvalidInput, NotCompatible, RtcConnection, RtcDllCall }

    /// <summary>
    /// The shape the native side calls back with; the message arrives as a native string that the
    /// default marshaler copies into a managed string before SetPendingException runs.
    /// </summary>
    public delegate void ExceptionDelegate(int code, string message);

    // Held in a static field so the collector never frees the delegate the native side calls.
    static ExceptionDelegate exceptionDelegate = new ExceptionDelegate(SetPendingException);

    /// <summary>
    /// Called only from the static constructor below, so within one application domain the delegate
    /// is handed over a single time.
    /// </summary>
    [DllImport("RtcService")]
    public static extern void SWIGRegisterExceptionCallback_RtcService(ExceptionDelegate exceptionDelegate);

    static void SetPendingException(int code, string message) {
      // The int is cast without a range check, so any code outside the six explicit cases reaches
      // default. Example: code 3 is InvalidInput and yields InvalidInputException, while 6
      // (RtcDllCall) and an unknown 9 or -1 all yield RtcDllCallException.
      switch ((ExceptionCode)code) {
        // Each branch keeps only the message; the numeric code is not stored in the exception, so
        // afterwards it can be told only from the exception's type.
        case ExceptionCode.DummyHardwareOperation: SWIGPendingException.Set(new DummyHardwareOperationException(message)); break;
        case ExceptionCode.DummyOperation: SWIGPendingException.Set(new DummyOperationException(message)); break;
        case ExceptionCode.InitFailed: SWIGPendingException.Set(new InitFailedException(message)); break;
        case ExceptionCode.InvalidInput: SWIGPendingException.Set(new InvalidInputException(message)); break;
        case ExceptionCode.NotCompatible: SWIGPendingException.Set(new NotCompatibleException(message)); break;
        case ExceptionCode.RtcConnection: SWIGPendingException.Set(new RtcConnectionException(message)); break;
        default: SWIGPendingException.Set(new RtcDllCallException(message)); break;
      }
    }

    /// <summary>
    /// Static field initializers run before this body, so exceptionDelegate is already assigned
    /// when it is passed on; the body runs on the first access to SWIGExceptionHelper, which here
    /// is the instance creation in swigExceptionHelper.
    /// </summary>
    static SWIGExceptionHelper() {
      SWIGRegisterExceptionCallback_RtcService(exceptionDelegate);
    }
  }

  /// <summary>
  /// Creating the instance is what triggers the helper's static constructor; the field's value is
  /// not read anywhere in this class.
  /// </summary>
  protected static SWIGExceptionHelper swigExceptionHelper = new SWIGExceptionHelper();

  /// <summary>
  /// Per-thread holder between the native callback and the throw after the call. The initializer of
  /// the [ThreadStatic] field runs only on the first thread that touches the class, but null is
  /// also the default on every other thread, so each thread starts with nothing pending.
  /// </summary>
  public class SWIGPendingException {
    // One pending exception per thread: the check after each call reads the one its own call raised.
    [ThreadStatic]
    private static Exception pendingException = null;

    /// <summary>
    /// True from Set until the next Retrieve on the same thread; reading it clears nothing.
    /// </summary>
    public static bool Pending {
      get {
        return pendingException != null;
      }
    }

    public static void Set(Exception e) {
      // Refuses to overwrite: with one already pending it throws an ApplicationException whose
      // message holds the earlier exception and whose inner exception is the new one, and the
      // earlier one stays pending because the assignment below is never reached.
      if (pendingException != null)
        throw new ApplicationException("An earlier pending exception from unmanaged code was missed and thus not thrown (" + pendingException.ToString() + ")", e);
      pendingException = e;
    }

    public static Exception Retrieve() {
      // Read then clear, so each stored exception is handed out exactly once; on a thread with
      // nothing pending the result is null and Pending stays false afterwards.
      Exception e = pendingException;
      pendingException = null;
      return e;
    }
  }

  // The explicit static constructor makes the helper above register before the first native call.
  static RtcServicePINVOKE() {
  }

  /// <summary>
  /// Release entry point for a provider object, in the same form as delete_RTCError, which
  /// RTCError.Dispose calls once with the handle it owns before zeroing that handle.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void delete_BoardProvider(HandleRef jarg1);

  /// <summary>
  /// Provider members take the provider's HandleRef as jarg1; the HandleRef keeps its managed owner
  /// reachable until the native call returns, so that owner's finalizer cannot release the native
  /// object in the middle of the call.
  /// </summary>
  [DllImport("RtcService")]
  public static extern uint BoardProvider_getDllVersion(HandleRef jarg1);

  /// <summary>
  /// Returned as int although RtcType is declared uint, so the caller casts; with RtcType's members
  /// numbered from zero in declaration order, 2 maps to RTC6 and 3 to RTC4_ETH.
  /// </summary>
  [DllImport("RtcService")]
  public static extern int BoardProvider_getRtcType(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern uint BoardProvider_getMaxListCommandSize(HandleRef jarg1);

  /// <summary>
  /// bool results and arguments use the default marshaling as a 4-byte Win32 BOOL, where any
  /// nonzero value reads as true and false is sent as 0.
  /// </summary>
  [DllImport("RtcService")]
  public static extern bool BoardProvider_hasShortListCommands(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern uint BoardProvider_getMaxShortsPerCycle(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern uint BoardProvider_getMaxShortsPerNormal(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern uint BoardProvider_getListMemorySize(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern bool BoardProvider_hasWaitCommands(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern uint BoardProvider_getListCommandBufferSize(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern double BoardProvider_getRtcClockCycle(HandleRef jarg1);

  /// <summary>
  /// Each of these provider queries takes only the handle and returns its value directly, with no
  /// pointer to wrap and nothing to release.
  /// </summary>
  [DllImport("RtcService")]
  public static extern uint BoardProvider_getMaxNumberOfCards(HandleRef jarg1);

  /// <summary>
  /// One search in two forms: this one takes two uint values, the _1 form below the same two
  /// arguments as strings; convertStringToIpAddress turns a string into the uint form.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void BoardProvider_ethBroadcastSearch__SWIG_0(HandleRef jarg1, uint jarg2, uint jarg3);

  /// <summary>
  /// String arguments use the default Ansi charset: on Windows they are converted to the system
  /// code page, on other platforms to UTF-8, and a null reference arrives as a null pointer.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void BoardProvider_ethBroadcastSearch__SWIG_1(HandleRef jarg1, string jarg2, string jarg3);

  [DllImport("RtcService")]
  public static extern void BoardProvider_ethRangeSearch__SWIG_0(HandleRef jarg1, uint jarg2, uint jarg3);

  [DllImport("RtcService")]
  public static extern void BoardProvider_ethRangeSearch__SWIG_1(HandleRef jarg1, string jarg2, string jarg3);

  [DllImport("RtcService")]
  public static extern void BoardProvider_ethSetSearchTimeout(HandleRef jarg1, double jarg2);

  /// <summary>
  /// A HandleRef argument carries another object's native pointer; helpers like RTCError.getCPtr
  /// turn a null wrapper into a zero pointer, which is what the native side then receives.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void BoardProvider_ethSetComTimeoutSettings(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// Returns a raw pointer with no wrapper around it; ownership is settled by the wrapper built on
  /// it, through a cMemoryOwn flag like the one the RtcPackageManager constructor takes.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr BoardProvider_ethGetComTimeoutSettings(HandleRef jarg1);

  /// <summary>
  /// Same uint and string pair of forms as ethBroadcastSearch; at this boundary the Save variants
  /// differ from the plain searches only by their exported names.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void BoardProvider_ethSaveBroadcastSearch__SWIG_0(HandleRef jarg1, uint jarg2, uint jarg3);

  [DllImport("RtcService")]
  public static extern void BoardProvider_ethSaveBroadcastSearch__SWIG_1(HandleRef jarg1, string jarg2, string jarg3);

  [DllImport("RtcService")]
  public static extern void BoardProvider_ethSaveRangeSearch__SWIG_0(HandleRef jarg1, uint jarg2, uint jarg3);

  [DllImport("RtcService")]
  public static extern void BoardProvider_ethSaveRangeSearch__SWIG_1(HandleRef jarg1, string jarg2, string jarg3);

  /// <summary>
  /// Both collection queries return a pointer to a native object; no managed array is built at this
  /// boundary, so reading elements takes further native calls.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr BoardProvider_getAllControllerBoardInfos(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern IntPtr BoardProvider_getAllControllerBoards(HandleRef jarg1);

  /// <summary>
  /// Takes a second handle besides the provider's and returns a raw pointer, so both argument
  /// objects must stay alive for the call, which their HandleRefs ensure.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr BoardProvider_getControllerBoard(HandleRef jarg1, HandleRef jarg2);

  [DllImport("RtcService")]
  public static extern bool BoardProvider_isAcquired(HandleRef jarg1, uint jarg2);

  /// <summary>
  /// The four converters take no provider handle, so they need no provider object; an IPv4 address
  /// fits the 32-bit uint and a 48-bit MAC address fits the 64-bit ulong.
  /// </summary>
  [DllImport("RtcService")]
  public static extern uint BoardProvider_convertStringToIpAddress(string jarg1);

  /// <summary>
  /// A string result is copied into a managed string and the native buffer is then freed with
  /// CoTaskMemFree (free on Unix), so the native side has to return memory owned by that allocator.
  /// </summary>
  [DllImport("RtcService")]
  public static extern string BoardProvider_convertIpAddressToString(uint jarg1);

  [DllImport("RtcService")]
  public static extern ulong BoardProvider_convertStringToMacAddress(string jarg1);

  [DllImport("RtcService")]
  public static extern string BoardProvider_convertMacAddressToString(ulong jarg1);

  /// <summary>
  /// LoadProgramFileMode is declared as uint but this parameter is int, so the caller casts; an
  /// unchecked cast keeps the bit pattern unchanged.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void BoardProvider_setLoadProgramFileMode(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern IntPtr BoardProvider_getPackageVersionInfo(HandleRef jarg1);

  /// <summary>
  /// Returns text through the same copy-and-free string marshaling as convertIpAddressToString.
  /// </summary>
  [DllImport("RtcService")]
  public static extern string BoardProvider_getPackageError(HandleRef jarg1);

  /// <summary>
  /// One path string in the _0 form or five strings in the _1 form below, each converted with the
  /// default Ansi marshaling.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void BoardProvider_setPackagePath__SWIG_0(HandleRef jarg1, string jarg2);

  [DllImport("RtcService")]
  public static extern void BoardProvider_setPackagePath__SWIG_1(HandleRef jarg1, string jarg2, string jarg3, string jarg4, string jarg5, string jarg6);

  [DllImport("RtcService")]
  public static extern string BoardProvider_getProgramFileDirectory(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern string BoardProvider_getCorr1to1File(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern string BoardProvider_getEthBiosFile(HandleRef jarg1);

  /// <summary>
  /// The getDevAccess family returns raw pointers and differs only in the selector: a uint here,
  /// another uint next, nothing, a board-info handle, an IP-list handle, and nothing again for the
  /// last.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr BoardProvider_getDevAccessBySerialNumber(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern IntPtr BoardProvider_getDevAccessByIpAddress(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern IntPtr BoardProvider_getDevAccessOfFirst(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern IntPtr BoardProvider_getDevAccessByBoardInfo(HandleRef jarg1, HandleRef jarg2);

  [DllImport("RtcService")]
  public static extern IntPtr BoardProvider_getDevAccessByIpList(HandleRef jarg1, HandleRef jarg2);

  [DllImport("RtcService")]
  public static extern IntPtr BoardProvider_getDevAccessToAll(HandleRef jarg1);

  /// <summary>
  /// BoardVersionInfo fields are exposed as _get and _set pairs on the object's handle; a scalar
  /// field crosses by value, while an object field such as McuVersion or Reference comes out as a
  /// pointer and goes in as a HandleRef.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void delete_BoardVersionInfo(HandleRef jarg1);

  /// <summary>
  /// UnlockedOptions is read and written as a signed int, unlike the uint version fields that
  /// follow.
  /// </summary>
  [DllImport("RtcService")]
  public static extern int BoardVersionInfo_UnlockedOptions_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void BoardVersionInfo_UnlockedOptions_set(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern bool BoardVersionInfo_Enabled3D_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void BoardVersionInfo_Enabled3D_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern uint BoardVersionInfo_FwVersion_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void BoardVersionInfo_FwVersion_set(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern uint BoardVersionInfo_DspVersion_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void BoardVersionInfo_DspVersion_set(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern uint BoardVersionInfo_BiosVersion_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void BoardVersionInfo_BiosVersion_set(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern IntPtr BoardVersionInfo_McuVersion_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void BoardVersionInfo_McuVersion_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport("RtcService")]
  public static extern uint BoardVersionInfo_RtcMode_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void BoardVersionInfo_RtcMode_set(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern int BoardVersionInfo_BoardMasterSlaveStatus_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void BoardVersionInfo_BoardMasterSlaveStatus_set(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern IntPtr BoardVersionInfo_Reference_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void BoardVersionInfo_Reference_set(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// Two constructors: _0 takes nothing and _1 takes an existing object's handle; each returns the
  /// new object's raw pointer for a wrapper to adopt and later release through
  /// delete_BoardVersionInfo.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr new_BoardVersionInfo__SWIG_0();

  [DllImport("RtcService")]
  public static extern IntPtr new_BoardVersionInfo__SWIG_1(HandleRef jarg1);

  /// <summary>
  /// Each voltage is a double read and written by value through the object's handle;
  /// new_BoardVoltages has only the argument-free form.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void delete_BoardVoltages(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern double BoardVoltages_DspCore_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void BoardVoltages_DspCore_set(HandleRef jarg1, double jarg2);

  [DllImport("RtcService")]
  public static extern double BoardVoltages_DspIo_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void BoardVoltages_DspIo_set(HandleRef jarg1, double jarg2);

  [DllImport("RtcService")]
  public static extern double BoardVoltages_AnalogSection_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void BoardVoltages_AnalogSection_set(HandleRef jarg1, double jarg2);

  [DllImport("RtcService")]
  public static extern double BoardVoltages_AdConverter_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void BoardVoltages_AdConverter_set(HandleRef jarg1, double jarg2);

  [DllImport("RtcService")]
  public static extern IntPtr new_BoardVoltages();

  /// <summary>
  /// SubnetIp and SubnetMask are uints, the same 32-bit width that convertStringToIpAddress
  /// produces.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void delete_Broadcast(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern uint Broadcast_SubnetIp_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void Broadcast_SubnetIp_set(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern uint Broadcast_SubnetMask_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void Broadcast_SubnetMask_set(HandleRef jarg1, uint jarg2);

  /// <summary>
  /// As with BoardVersionInfo, the _1 constructor takes another Broadcast's handle and the _0 form
  /// nothing.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr new_Broadcast__SWIG_0();

  [DllImport("RtcService")]
  public static extern IntPtr new_Broadcast__SWIG_1(HandleRef jarg1);

  /// <summary>
  /// IRTC members from here to IRTC_setJumpTable take the board object's handle first, with one
  /// exception, IRTC_ResetEdgeLevel_get, which takes no handle at all.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void delete_IRTC(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_setCalibrationFactor20Bit(HandleRef jarg1, double jarg2);

  [DllImport("RtcService")]
  public static extern double IRTC_getCalibrationFactor20Bit(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern double IRTC_dbgGetRawSpeed(HandleRef jarg1, double jarg2);

  /// <summary>
  /// getLastError and getError hand back raw pointers rather than throwing, so their results are
  /// ordinary objects to wrap and release.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getLastError(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getError(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_resetError(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getErrorDumpEth(HandleRef jarg1);

  /// <summary>
  /// The info queries return pointers to objects, while the version and serial queries just below
  /// return plain uints.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getBoardVersionInfo(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getBoardInfo(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getBoardNetworkSettings(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern uint IRTC_getHexVersion(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern uint IRTC_getRtcVersion(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern uint IRTC_getSerialNumber(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern uint IRTC_getBiosVersion(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getMcuVersion(HandleRef jarg1);

  /// <summary>
  /// storeProgram and setBootControl each take a single int, the form every enum-like argument of
  /// the IRTC members takes here.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_storeProgram(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_setBootControl(HandleRef jarg1, int jarg2);

  /// <summary>
  /// Exported names are matched exactly because no EntryPoint is given: MultiPlexing here and
  /// Multiplexing below are two different symbols, so renaming either method makes its first call
  /// fail with EntryPointNotFoundException.
  /// </summary>
  [DllImport("RtcService")]
  public static extern uint IRTC_getReturnChannelMultiPlexingLowBwValue(HandleRef jarg1, int jarg2, int jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern uint IRTC_getReturnChannelMultiplexingHighBwValue(HandleRef jarg1, int jarg2, int jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern bool IRTC_isProgramFileLoadedOnInit(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_selectCorTable(HandleRef jarg1, int jarg2, int jarg3);

  /// <summary>
  /// Two uints in, one double out; no other state passes through this call.
  /// </summary>
  [DllImport("RtcService")]
  public static extern double IRTC_getTableParameter(HandleRef jarg1, uint jarg2, uint jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_setLaserMode(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_setLaserControl(HandleRef jarg1, int jarg2);

  /// <summary>
  /// setStandby takes two doubles in _0 or a parameters object's handle in _1, and getStandby
  /// returns a pointer to an object of that parameter kind.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_setStandby__SWIG_0(HandleRef jarg1, double jarg2, double jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_setStandby__SWIG_1(HandleRef jarg1, HandleRef jarg2);

  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getStandby(HandleRef jarg1);

  /// <summary>
  /// Many list-prefixed entry points share their counterpart's signature, as listSetStandby does
  /// with setStandby__SWIG_0; at this boundary the pairing exists only in the names.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_listSetStandby(HandleRef jarg1, double jarg2, double jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetLaserPulses(HandleRef jarg1, double jarg2, double jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetLaserDelays(HandleRef jarg1, double jarg2, double jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_configLaserSignals(HandleRef jarg1, HandleRef jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listConfigLaserSignals(HandleRef jarg1, HandleRef jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_setLaserPulses(HandleRef jarg1, double jarg2, double jarg3);

  /// <summary>
  /// The bool crosses as a 4-byte BOOL and the double by value, so argument order matters and is
  /// fixed by this declaration.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_setLaserPulseSync(HandleRef jarg1, bool jarg2, double jarg3);

  /// <summary>
  /// Takes a double followed by a uint, the only laser-pulse call here with an integer argument.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_setLaserPulsePick(HandleRef jarg1, double jarg2, uint jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_setQswitchDelay(HandleRef jarg1, double jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_setFirstpulseKiller(HandleRef jarg1, double jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetFirstpulseKiller(HandleRef jarg1, double jarg2);

  /// <summary>
  /// The laser signal calls take no arguments beyond the handle and return nothing; any failure
  /// reaches the caller only through the pending-exception path.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_laserSignalOn(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_laserSignalOff(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_listLaserSignalOn(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_listLaserSignalOff(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_listLaserOn(HandleRef jarg1, double jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listLaserOnPulses(HandleRef jarg1, double jarg2, uint jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_enableLaser(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_disableLaser(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_setLaserPinOut__SWIG_0(HandleRef jarg1, HandleRef jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_setLaserPinOut__SWIG_1(HandleRef jarg1, uint jarg2);

  /// <summary>
  /// The overload numbers run opposite ways: setLaserPinOut takes a handle in _0 and a uint in _1,
  /// while listSetLaserPinOut takes a uint in _0 and a handle in _1, so matching forms by suffix
  /// picks the wrong argument type.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_listSetLaserPinOut__SWIG_0(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetLaserPinOut__SWIG_1(HandleRef jarg1, HandleRef jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetScannerDelays(HandleRef jarg1, double jarg2, double jarg3, double jarg4);

  /// <summary>
  /// Takes no object handle, unlike every IRTC member around it, so the result cannot depend on a
  /// particular board object.
  /// </summary>
  [DllImport("RtcService")]
  public static extern double IRTC_ResetEdgeLevel_get();

  /// <summary>
  /// Two BOOLs and three doubles; listSetDelayMode below has exactly the same argument list.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_setDelayMode(HandleRef jarg1, bool jarg2, bool jarg3, double jarg4, double jarg5, double jarg6);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetDelayMode(HandleRef jarg1, bool jarg2, bool jarg3, double jarg4, double jarg5, double jarg6);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetJumpSpeed(HandleRef jarg1, double jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_setJumpSpeed(HandleRef jarg1, double jarg2);

  /// <summary>
  /// The jump family varies by argument count: a plain 2D jump takes two doubles, 3d adds a third,
  /// and Timed adds one more double to each, so listTimedJumpAbs3d takes four.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_listTimedJumpAbs(HandleRef jarg1, double jarg2, double jarg3, double jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listTimedJumpAbs3d(HandleRef jarg1, double jarg2, double jarg3, double jarg4, double jarg5);

  [DllImport("RtcService")]
  public static extern void IRTC_listTimedJumpRel(HandleRef jarg1, double jarg2, double jarg3, double jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listTimedJumpRel3d(HandleRef jarg1, double jarg2, double jarg3, double jarg4, double jarg5);

  [DllImport("RtcService")]
  public static extern void IRTC_listJumpAbs(HandleRef jarg1, double jarg2, double jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_listJumpAbs3d(HandleRef jarg1, double jarg2, double jarg3, double jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listJumpRel(HandleRef jarg1, double jarg2, double jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_listJumpRel3d(HandleRef jarg1, double jarg2, double jarg3, double jarg4);

  /// <summary>
  /// The relative list jump takes a signed int while the positional one below takes a uint, so a
  /// negative value is expressible only in the relative form.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtListjumpRel(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtListjumpPos(HandleRef jarg1, uint jarg2);

  /// <summary>
  /// An int, a uint and a handle; the handle argument must outlive the call, which its HandleRef
  /// ensures.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_setJumpMode(HandleRef jarg1, int jarg2, uint jarg3, HandleRef jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetJumpMode(HandleRef jarg1, int jarg2);

  /// <summary>
  /// Takes a file path as an Ansi-marshaled string plus a uint and returns a uint.
  /// </summary>
  [DllImport("RtcService")]
  public static extern uint IRTC_loadJumpTable(HandleRef jarg1, string jarg2, uint jarg3);

  /// <summary>
  /// Seven arguments after the handle: an int, a uint, three doubles and a final uint, in that
  /// order.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_createJumpTable(HandleRef jarg1, int jarg2, uint jarg3, double jarg4, double jarg5, double jarg6, uint jarg7);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetMarkSpeed(HandleRef jarg1, double jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_setMarkSpeed(HandleRef jarg1, double jarg2);

  /// <summary>
  /// The mark family mirrors the jump family's shape, two doubles for 2D, three for 3d and one
  /// extra for Timed.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_listTimedMarkAbs(HandleRef jarg1, double jarg2, double jarg3, double jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listTimedMarkAbs3d(HandleRef jarg1, double jarg2, double jarg3, double jarg4, double jarg5);

  [DllImport("RtcService")]
  public static extern void IRTC_listMarkAbs(HandleRef jarg1, double jarg2, double jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_listMarkAbs3d(HandleRef jarg1, double jarg2, double jarg3, double jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listTimedMarkRel(HandleRef jarg1, double jarg2, double jarg3, double jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listTimedMarkRel3d(HandleRef jarg1, double jarg2, double jarg3, double jarg4, double jarg5);

  [DllImport("RtcService")]
  public static extern void IRTC_listMarkRel(HandleRef jarg1, double jarg2, double jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_listMarkRel3d(HandleRef jarg1, double jarg2, double jarg3, double jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listMarkEllipseAbs(HandleRef jarg1, double jarg2, double jarg3, double jarg4);

  /// <summary>
  /// Sky-writing setup comes as four doubles, a mode int and a limit double, and each has a list
  /// form with identical arguments.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_setSkyWritingPara(HandleRef jarg1, double jarg2, double jarg3, double jarg4, double jarg5);

  [DllImport("RtcService")]
  public static extern void IRTC_setSkyWritingMode(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_setSkyWritingLimit(HandleRef jarg1, double jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetSkyWritingLimit(HandleRef jarg1, double jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetSkyWritingMode(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetSkyWritingPara(HandleRef jarg1, double jarg2, double jarg3, double jarg4, double jarg5);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetEllipse(HandleRef jarg1, double jarg2, double jarg3, double jarg4, double jarg5);

  /// <summary>
  /// Micro vectors take four doubles in 2D and five in 3d, for both the absolute and relative
  /// forms.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_listMicroVectorAbs(HandleRef jarg1, double jarg2, double jarg3, double jarg4, double jarg5);

  [DllImport("RtcService")]
  public static extern void IRTC_listMicroVectorAbs3d(HandleRef jarg1, double jarg2, double jarg3, double jarg4, double jarg5, double jarg6);

  [DllImport("RtcService")]
  public static extern void IRTC_listMicroVectorRel(HandleRef jarg1, double jarg2, double jarg3, double jarg4, double jarg5);

  [DllImport("RtcService")]
  public static extern void IRTC_listMicroVectorRel3d(HandleRef jarg1, double jarg2, double jarg3, double jarg4, double jarg5, double jarg6);

  /// <summary>
  /// The drill jumps take three doubles, and the Drill2 forms five.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_listJumpAbsDrill(HandleRef jarg1, double jarg2, double jarg3, double jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listJumpAbsDrill2(HandleRef jarg1, double jarg2, double jarg3, double jarg4, double jarg5, double jarg6);

  [DllImport("RtcService")]
  public static extern void IRTC_listJumpRelDrill(HandleRef jarg1, double jarg2, double jarg3, double jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listJumpRelDrill2(HandleRef jarg1, double jarg2, double jarg3, double jarg4, double jarg5, double jarg6);

  [DllImport("RtcService")]
  public static extern void IRTC_listArcAbs(HandleRef jarg1, double jarg2, double jarg3, double jarg4);

  /// <summary>
  /// Three doubles then an int; the int comes last, unlike most calls here that put the mode first.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_listSetWobbelMode(HandleRef jarg1, double jarg2, double jarg3, double jarg4, int jarg5);

  [DllImport("RtcService")]
  public static extern void IRTC_storeTimeStampCounter(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_listStoreTimeStampCounter(HandleRef jarg1);

  /// <summary>
  /// The time-stamp waits take the count as a uint, or in the Long form as a ulong followed by an
  /// int and a uint; getTimeStampLong returns the full 64-bit ulong.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_listWaitForTimeStampCounter(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listWaitForTimeStampCounterMode(HandleRef jarg1, uint jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_listWaitForTimeStampCounterLong(HandleRef jarg1, ulong jarg2, int jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern ulong IRTC_getTimeStampLong(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_listLongDelay(HandleRef jarg1, double jarg2);

  /// <summary>
  /// These list management calls take only the handle; their effect is set entirely on the native
  /// side.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_listNext(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_listNop(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_listContinue(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtRepeat(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtReturn(HandleRef jarg1);

  /// <summary>
  /// listMgmtUntil and listMgmtSetWait each take one uint and nothing else.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtUntil(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtSetEndOfList(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtSetWait(HandleRef jarg1, uint jarg2);

  /// <summary>
  /// setStartListPos takes an int and a uint, setStartList only the int.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_setStartListPos(HandleRef jarg1, int jarg2, uint jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_setStartList(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_releaseWait(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern uint IRTC_getWaitStatus(HandleRef jarg1);

  /// <summary>
  /// The three conditional list jumps take three values after the handle; Cond and RelCond end in a
  /// signed int, PosCond in a uint.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtListjumpCond(HandleRef jarg1, uint jarg2, uint jarg3, int jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtListjumpRelCond(HandleRef jarg1, uint jarg2, uint jarg3, int jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtListjumpPosCond(HandleRef jarg1, uint jarg2, uint jarg3, uint jarg4);

  /// <summary>
  /// In the call family the plain forms take one uint, the Cond forms three uints and the Repeat
  /// forms two.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtCall(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtCallAbs(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtCallCond(HandleRef jarg1, uint jarg2, uint jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtCallRepeat(HandleRef jarg1, uint jarg2, uint jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtCallAbsCond(HandleRef jarg1, uint jarg2, uint jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtCallAbsRepeat(HandleRef jarg1, uint jarg2, uint jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtSubCall(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtSubCallAbs(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtSubCallAbsCond(HandleRef jarg1, uint jarg2, uint jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtSubCallAbsRepeat(HandleRef jarg1, uint jarg2, uint jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtSubCallCond(HandleRef jarg1, uint jarg2, uint jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listMgmtSubCallRepeat(HandleRef jarg1, uint jarg2, uint jarg3);

  /// <summary>
  /// configList takes two uints and returns nothing, while loadList below returns an int.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_configList(HandleRef jarg1, uint jarg2, uint jarg3);

  [DllImport("RtcService")]
  public static extern int IRTC_loadList(HandleRef jarg1, int jarg2, uint jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_loadSub(HandleRef jarg1, uint jarg2);

  /// <summary>
  /// getListPointer returns a pointer to an object while getListSpace returns a plain uint.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getListPointer(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern uint IRTC_getListSpace(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_pauseList(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_restartList(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_autoChangePos(HandleRef jarg1, uint jarg2);

  /// <summary>
  /// These control calls each take a single int or uint or nothing, and return nothing.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_listSetControlMode(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_disableExtStart(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_setControlMode(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_setExtstartpos(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetExtstartpos(HandleRef jarg1, uint jarg2);

  /// <summary>
  /// getStatus returns a pointer to a status object, unlike readStatus further down, which returns
  /// a plain uint.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getStatus(HandleRef jarg1);

  /// <summary>
  /// getOutPointer returns a pointer to an object, while getInputPointer returns a uint and
  /// setInputPointer takes one, so the two sides differ in form.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getOutPointer(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern uint IRTC_getInputPointer(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_setInputPointer(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern int IRTC_getStartstopInfo(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern uint IRTC_getCounts(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern int IRTC_getMarkingInfo(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern uint IRTC_getHeadStatus(HandleRef jarg1, int jarg2);

  /// <summary>
  /// getValue returns a signed int for an int selector, while getValueConv further down takes the
  /// same int and returns a double.
  /// </summary>
  [DllImport("RtcService")]
  public static extern int IRTC_getValue(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern uint IRTC_getOverrun(HandleRef jarg1);

  /// <summary>
  /// getMeasurementStatus returns a pointer; setMeasurementMode takes two ints;
  /// waitForMeasurementNotBusy returns a uint.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getMeasurementStatus(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_setMeasurementMode(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern uint IRTC_waitForMeasurementNotBusy(HandleRef jarg1);

  /// <summary>
  /// The connection check returns an int, so the caller compares or casts it; ConnectionStatus is
  /// declared uint in the enums file.
  /// </summary>
  [DllImport("RtcService")]
  public static extern int IRTC_checkConnection(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_ethConfigWaveformStreaming(HandleRef jarg1, uint jarg2, uint jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_setMasterSlave(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern int IRTC_getMasterSlave(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getSyncStatus(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_syncSlaves(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_simulateExtStart(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_simulateExtStop(HandleRef jarg1);

  /// <summary>
  /// executeList takes an int, executeAtPointer a uint; stopExecution takes nothing.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_executeList(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_stopExecution(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_executeAtPointer(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_bounceSupp(HandleRef jarg1, double jarg2);

  /// <summary>
  /// setPisoControl has its _0 form here with two doubles and its _1 form far below with two ints;
  /// only the suffix tells them apart.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_setPisoControl__SWIG_0(HandleRef jarg1, double jarg2, double jarg3);

  /// <summary>
  /// gotoXYZ takes three doubles and gotoXY two, both by value.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_gotoXYZ(HandleRef jarg1, double jarg2, double jarg3, double jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_gotoXY(HandleRef jarg1, double jarg2, double jarg3);

  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getStepperStatus(HandleRef jarg1);

  /// <summary>
  /// Direct stepper calls end in a uint that the list forms lack: stepperAbs takes an int, an int
  /// and a uint, listStepperAbs only the two ints.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_stepperAbs(HandleRef jarg1, int jarg2, int jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listStepperAbs(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_stepperAbsNo(HandleRef jarg1, int jarg2, int jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listStepperAbsNo(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_stepperControl(HandleRef jarg1, double jarg2, double jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_listStepperControl(HandleRef jarg1, double jarg2, double jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_stepperEnable(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_listStepperEnable(HandleRef jarg1, int jarg2, int jarg3);

  /// <summary>
  /// stepperInit takes seven values after the handle in a fixed order: int, double, int, int, uint,
  /// int, uint.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_stepperInit(HandleRef jarg1, int jarg2, double jarg3, int jarg4, int jarg5, uint jarg6, int jarg7, uint jarg8);

  [DllImport("RtcService")]
  public static extern void IRTC_stepperRel(HandleRef jarg1, int jarg2, int jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listStepperRel(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_stepperRelNo(HandleRef jarg1, int jarg2, int jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listStepperRelNo(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_listStepperWait(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_stepperDisableSwitch(HandleRef jarg1, int jarg2, int jarg3);

  /// <summary>
  /// writeIOPort takes one uint, writeIOPortMask two, and write8bitPort one.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_writeIOPort(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_writeIOPortMask(HandleRef jarg1, uint jarg2, uint jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_write8bitPort(HandleRef jarg1, uint jarg2);

  /// <summary>
  /// writeDAx takes an int selector plus a double, while writeDA1 and writeDA2 take only the
  /// double.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_writeDAx(HandleRef jarg1, int jarg2, double jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_writeDA1(HandleRef jarg1, double jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_writeDA2(HandleRef jarg1, double jarg2);

  /// <summary>
  /// readIOPort returns a uint directly, while readAnalogIn returns a pointer to an object.
  /// </summary>
  [DllImport("RtcService")]
  public static extern uint IRTC_readIOPort(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern IntPtr IRTC_readAnalogIn(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_listWriteIOPort(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listWriteIOPortMask(HandleRef jarg1, uint jarg2, uint jarg3);

  [DllImport("RtcService")]
  public static extern uint IRTC_getLaserPinIn(HandleRef jarg1);

  /// <summary>
  /// setPortDefaults (int plus a handle) and setPortDefault further down (two uints) are separate
  /// exports despite their near-identical names.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_setPortDefaults(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_listWriteDA1(HandleRef jarg1, double jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listWriteDA2(HandleRef jarg1, double jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listWrite8bitPort(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listWriteDAx(HandleRef jarg1, int jarg2, double jarg3);

  /// <summary>
  /// controlCommand and listControlCommand both take an int, an int and a uint.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_controlCommand(HandleRef jarg1, int jarg2, int jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listControlCommand(HandleRef jarg1, int jarg2, int jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_setTimelagCompensation(HandleRef jarg1, int jarg2, double jarg3, double jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_setDefocus(HandleRef jarg1, double jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetDefocus(HandleRef jarg1, double jarg2);

  /// <summary>
  /// The offset and transformation calls take an int first and an int last, with the doubles
  /// between them.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_listSetOffsetXYZ(HandleRef jarg1, int jarg2, double jarg3, double jarg4, double jarg5, int jarg6);

  [DllImport("RtcService")]
  public static extern void IRTC_setOffsetXYZ(HandleRef jarg1, int jarg2, double jarg3, double jarg4, double jarg5, int jarg6);

  [DllImport("RtcService")]
  public static extern void IRTC_setOffset(HandleRef jarg1, int jarg2, double jarg3, double jarg4, int jarg5);

  /// <summary>
  /// setMatrix takes an int, four doubles and an int.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_setMatrix(HandleRef jarg1, int jarg2, double jarg3, double jarg4, double jarg5, double jarg6, int jarg7);

  [DllImport("RtcService")]
  public static extern void IRTC_setScale(HandleRef jarg1, int jarg2, double jarg3, int jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_setAngle(HandleRef jarg1, int jarg2, double jarg3, int jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetAngle(HandleRef jarg1, int jarg2, double jarg3, int jarg4);

  /// <summary>
  /// Trigger setup comes in three widths: Trigger8 takes eight ints after the uint, Trigger4 four
  /// and plain Trigger two; each _0 form adds a trailing handle that its _1 form omits.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_listSetTrigger8__SWIG_0(HandleRef jarg1, uint jarg2, int jarg3, int jarg4, int jarg5, int jarg6, int jarg7, int jarg8, int jarg9, int jarg10, HandleRef jarg11);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetTrigger8__SWIG_1(HandleRef jarg1, uint jarg2, int jarg3, int jarg4, int jarg5, int jarg6, int jarg7, int jarg8, int jarg9, int jarg10);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetTrigger4__SWIG_0(HandleRef jarg1, uint jarg2, int jarg3, int jarg4, int jarg5, int jarg6, HandleRef jarg7);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetTrigger4__SWIG_1(HandleRef jarg1, uint jarg2, int jarg3, int jarg4, int jarg5, int jarg6);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetTrigger__SWIG_0(HandleRef jarg1, uint jarg2, int jarg3, int jarg4, HandleRef jarg5);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetTrigger__SWIG_1(HandleRef jarg1, uint jarg2, int jarg3, int jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_stopTrigger(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_listSaveAndRestartTimer(HandleRef jarg1);

  /// <summary>
  /// getTime, getLapTime and getValueConv return doubles directly.
  /// </summary>
  [DllImport("RtcService")]
  public static extern double IRTC_getTime(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern double IRTC_getLapTime(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern double IRTC_getValueConv(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listFlyReturn(HandleRef jarg1, double jarg2, double jarg3);

  /// <summary>
  /// getEncoder and readEncoder both return pointers to objects rather than plain values.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getEncoder(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_listStoreEncoder(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listWaitForEncoderMode(HandleRef jarg1, int jarg2, int jarg3, int jarg4);

  [DllImport("RtcService")]
  public static extern IntPtr IRTC_readEncoder(HandleRef jarg1);

  /// <summary>
  /// The external start delay takes two ints in both its direct and list forms.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_setExtStartDelay(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetExtStartDelay(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_simulateEncoder(HandleRef jarg1, int jarg2);

  /// <summary>
  /// The encoder speed setters take an int and two doubles; the list and direct forms match.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_listSetEncoderSpeed(HandleRef jarg1, int jarg2, double jarg3, double jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_setEncoderSpeed(HandleRef jarg1, int jarg2, double jarg3, double jarg4);

  /// <summary>
  /// initFly2d takes two ints and a uint.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_initFly2d(HandleRef jarg1, int jarg2, int jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern uint IRTC_readStatus(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetFly2d(HandleRef jarg1, double jarg2, double jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_setFlyTrackingError(HandleRef jarg1, double jarg2, double jarg3);

  /// <summary>
  /// getScanaheadAutodelays returns an int; the activate calls take one int.
  /// </summary>
  [DllImport("RtcService")]
  public static extern int IRTC_getScanaheadAutodelays(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_activateScanaheadAutodelays(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listActivateScanaheadAutodelays(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern bool IRTC_isScanaheadActive(HandleRef jarg1, int jarg2);

  /// <summary>
  /// getScanaheadParams returns a pointer; setScanaheadParams takes three ints and a handle.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getScanaheadParams(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_setScanaheadParams(HandleRef jarg1, int jarg2, int jarg3, int jarg4, HandleRef jarg5);

  [DllImport("RtcService")]
  public static extern void IRTC_setScanaheadLaserShift(HandleRef jarg1, double jarg2, double jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetScanaheadLaserShift(HandleRef jarg1, double jarg2, double jarg3);

  /// <summary>
  /// The line parameters cross as three uints in both forms.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_setScanaheadLineParams(HandleRef jarg1, uint jarg2, uint jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetScanaheadLineParams(HandleRef jarg1, uint jarg2, uint jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_setScanaheadSpeedControl(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_spotDistance(HandleRef jarg1, double jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_listSpotDistance(HandleRef jarg1, double jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_setPortDefault(HandleRef jarg1, uint jarg2, uint jarg3);

  /// <summary>
  /// readFpgaPortValue and readFpgaPort have the same signature, a uint in and a uint out.
  /// </summary>
  [DllImport("RtcService")]
  public static extern uint IRTC_readFpgaPortValue(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern uint IRTC_readFpgaPort(HandleRef jarg1, uint jarg2);

  /// <summary>
  /// Sniffer and debug mode each have an enable call, a disable call and a BOOL query.
  /// </summary>
  [DllImport("RtcService")]
  public static extern bool IRTC_isSnifferModeEnabled(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_enableSnifferMode(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_disableSnifferMode(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_enableDebugMode(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_disableDebugMode(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern bool IRTC_isDebugModeEnabled(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_setMultiAxisMode(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_setTemporaryScandevice_Only(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern int IRTC_getMultiAxisMode(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_jobResetMultiAxisCounter(HandleRef jarg1);

  /// <summary>
  /// The multi-axis micro vector takes a second handle as its first argument after the board; the
  /// Subcycle form takes three handles and a BOOL.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_listMultiAxisModeMicroVector(HandleRef jarg1, HandleRef jarg2, double jarg3, double jarg4, double jarg5, int jarg6, double jarg7);

  [DllImport("RtcService")]
  public static extern void IRTC_listMultiAxisModeMicroVectorSubcycle(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3, HandleRef jarg4, bool jarg5, double jarg6, int jarg7, double jarg8);

  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getMultiAxisModeStageValues(HandleRef jarg1);

  /// <summary>
  /// Has the same shape as BoardProvider_ethGetComTimeoutSettings but reads through the board
  /// handle, and there is no IRTC setter to match it.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr IRTC_ethGetComTimeoutSettings(HandleRef jarg1);

  /// <summary>
  /// Free variables use a uint index and a uint value; getFreeVariable returns the uint.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_setFreeVariable(HandleRef jarg1, uint jarg2, uint jarg3);

  [DllImport("RtcService")]
  public static extern void IRTC_listSetFreeVariable(HandleRef jarg1, uint jarg2, uint jarg3);

  [DllImport("RtcService")]
  public static extern uint IRTC_getFreeVariable(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern void IRTC_ensureExecutionStopped(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_waitForRTCIdle(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_throwErrorFlags(HandleRef jarg1);

  /// <summary>
  /// getTemperature returns a double; configureEthLinkLoss takes an int.
  /// </summary>
  [DllImport("RtcService")]
  public static extern double IRTC_getTemperature(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_configureEthLinkLoss(HandleRef jarg1, int jarg2);

  /// <summary>
  /// These servo board queries take two ints and return a uint; the value queries below take three
  /// ints and return an int.
  /// </summary>
  [DllImport("RtcService")]
  public static extern uint IRTC_getServoBoardArticleNumber(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern uint IRTC_getServoBoardSerialNumber(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern int IRTC_getServoBoardValue(HandleRef jarg1, int jarg2, int jarg3, int jarg4);

  [DllImport("RtcService")]
  public static extern int IRTC_getServoBoardValueFast(HandleRef jarg1, int jarg2, int jarg3, int jarg4);

  /// <summary>
  /// writeOptions takes nine uints after the handle, all by value and in a fixed order.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_writeOptions(HandleRef jarg1, uint jarg2, uint jarg3, uint jarg4, uint jarg5, uint jarg6, uint jarg7, uint jarg8, uint jarg9, uint jarg10);

  /// <summary>
  /// setStaticIp takes three uint values.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_setStaticIp(HandleRef jarg1, uint jarg2, uint jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_setPisoControl__SWIG_1(HandleRef jarg1, int jarg2, int jarg3);

  /// <summary>
  /// getValues takes four ints and returns a pointer to an object.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getValues(HandleRef jarg1, int jarg2, int jarg3, int jarg4, int jarg5);

  /// <summary>
  /// checkRtcVersions returns a BOOL and getRtcVersionErrors a string, which goes through the usual
  /// copy-and-free marshaling.
  /// </summary>
  [DllImport("RtcService")]
  public static extern bool IRTC_checkRtcVersions(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern string IRTC_getRtcVersionErrors(HandleRef jarg1);

  /// <summary>
  /// Paths and option text cross as Ansi-marshaled strings, so characters outside the Windows code
  /// page do not survive the conversion there.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_loadProgramFile(HandleRef jarg1, string jarg2);

  /// <summary>
  /// A path string followed by two uints.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void IRTC_loadCorrectionFile(HandleRef jarg1, string jarg2, uint jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern void IRTC_upgradeOptions(HandleRef jarg1, string jarg2);

  /// <summary>
  /// getWaveform takes an int and a uint; the Offset form adds another uint; both return pointers.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getWaveform(HandleRef jarg1, int jarg2, uint jarg3);

  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getWaveformOffset(HandleRef jarg1, int jarg2, uint jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getReturnChannelMultiPlexingLowBwBlock(HandleRef jarg1, int jarg2, int jarg3, uint jarg4);

  /// <summary>
  /// The demux call takes a second handle plus a uint, a uint, an int and a uint.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr IRTC_demuxReturnChannelMultiplexingHighBw_wrapper(HandleRef jarg1, HandleRef jarg2, uint jarg3, uint jarg4, int jarg5, uint jarg6);

  /// <summary>
  /// getJumpTable returns a pointer and setJumpTable takes a handle.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr IRTC_getJumpTable(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void IRTC_setJumpTable(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// RtcPackageVersionInfo fields are set and read as _set and _get pairs; FullVersionName is a
  /// string and IsValid a BOOL, the rest uints.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void delete_RtcPackageVersionInfo(HandleRef jarg1);

  /// <summary>
  /// The string is converted into a native copy for the duration of the call.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void RtcPackageVersionInfo_FullVersionName_set(HandleRef jarg1, string jarg2);

  /// <summary>
  /// The result goes through the copy-and-free marshaling used for every string return here.
  /// </summary>
  [DllImport("RtcService")]
  public static extern string RtcPackageVersionInfo_FullVersionName_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void RtcPackageVersionInfo_FwVersion_set(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern uint RtcPackageVersionInfo_FwVersion_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void RtcPackageVersionInfo_DspPcieVersion_set(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern uint RtcPackageVersionInfo_DspPcieVersion_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void RtcPackageVersionInfo_DspEthVersion_set(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern uint RtcPackageVersionInfo_DspEthVersion_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void RtcPackageVersionInfo_AuxVersion_set(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern uint RtcPackageVersionInfo_AuxVersion_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void RtcPackageVersionInfo_DllVersion_set(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern uint RtcPackageVersionInfo_DllVersion_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void RtcPackageVersionInfo_DllNetVersion_set(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern uint RtcPackageVersionInfo_DllNetVersion_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void RtcPackageVersionInfo_BiosPcieVersion_set(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern uint RtcPackageVersionInfo_BiosPcieVersion_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void RtcPackageVersionInfo_BiosEthVersion_set(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern uint RtcPackageVersionInfo_BiosEthVersion_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void RtcPackageVersionInfo_IsValid_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool RtcPackageVersionInfo_IsValid_get(HandleRef jarg1);

  /// <summary>
  /// createInvalidVersionInfo takes no handle and returns a pointer to a new object.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr RtcPackageVersionInfo_createInvalidVersionInfo();

  /// <summary>
  /// Takes a string and returns a ulong; no handle is involved.
  /// </summary>
  [DllImport("RtcService")]
  public static extern ulong RtcPackageVersionInfo_compareableFullVersion(string jarg1);

  /// <summary>
  /// Two constructors as for BoardVersionInfo: no arguments in _0, a handle of an existing object
  /// in _1.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr new_RtcPackageVersionInfo__SWIG_0();

  [DllImport("RtcService")]
  public static extern IntPtr new_RtcPackageVersionInfo__SWIG_1(HandleRef jarg1);

  /// <summary>
  /// createBoardProvider takes a handle and returns a raw pointer; getBoardProvider below takes an
  /// int instead.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr createBoardProvider(HandleRef jarg1);

  /// <summary>
  /// sharedControllerBoardFromJson takes a JSON string and returns a pointer.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr sharedControllerBoardFromJson(string jarg1);

  /// <summary>
  /// Takes an int and a string and returns the raw pointer that the internal
  /// RtcPackageManager(IntPtr, bool) constructor is shaped to wrap; delete_RtcPackageManager is the
  /// matching release.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr createRtcPackageManager(int jarg1, string jarg2);

  /// <summary>
  /// The logging calls take no handle; enableLogging takes a string and getLogPath returns one.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void enableLogging(string jarg1);

  [DllImport("RtcService")]
  public static extern string getLogPath();

  [DllImport("RtcService")]
  public static extern void enableLoggingWithoutLogger();

  [DllImport("RtcService")]
  public static extern void disableLogging();

  [DllImport("RtcService")]
  public static extern bool isLogging();

  [DllImport("RtcService")]
  public static extern IntPtr getBoardProvider(int jarg1);

  /// <summary>
  /// ScanSystemInfo fields are _set and _get pairs on the object's handle, mixing ints, uints, a
  /// double and a BOOL.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void delete_ScanSystemInfo(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfo_Type_set(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern int ScanSystemInfo_Type_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfo_ArticleNumber_set(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern uint ScanSystemInfo_ArticleNumber_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfo_SerialNumber_set(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern uint ScanSystemInfo_SerialNumber_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfo_ConnectedOnHead_set(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern int ScanSystemInfo_ConnectedOnHead_get(HandleRef jarg1);

  /// <summary>
  /// Axis1 and Axis2 cross as int while ScanAxes is uint with X = 1 and Y = 2; a get returning 2
  /// casts to ScanAxes.Y, and 0 matches no declared member.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void ScanSystemInfo_Axis1_set(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern int ScanSystemInfo_Axis1_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfo_Axis2_set(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern int ScanSystemInfo_Axis2_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfo_Calibration_set(HandleRef jarg1, double jarg2);

  [DllImport("RtcService")]
  public static extern double ScanSystemInfo_Calibration_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfo_Aperture_set(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern int ScanSystemInfo_Aperture_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfo_Wavelength_set(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern int ScanSystemInfo_Wavelength_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfo_IsMuted_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ScanSystemInfo_IsMuted_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfo_Reference_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport("RtcService")]
  public static extern IntPtr ScanSystemInfo_Reference_get(HandleRef jarg1);

  /// <summary>
  /// LessThan compares two objects by their handles and returns a BOOL.
  /// </summary>
  [DllImport("RtcService")]
  public static extern bool ScanSystemInfo_LessThan(HandleRef jarg1, HandleRef jarg2);

  [DllImport("RtcService")]
  public static extern IntPtr new_ScanSystemInfo();

  /// <summary>
  /// ScanSystemInfoVector reports size and capacity as uint while every index and count passed in
  /// is an int, so a loop over size casts it to int.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void delete_ScanSystemInfoVector(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfoVector_Clear(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfoVector_Add(HandleRef jarg1, HandleRef jarg2);

  [DllImport("RtcService")]
  public static extern uint ScanSystemInfoVector_size(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern uint ScanSystemInfoVector_capacity(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfoVector_reserve(HandleRef jarg1, uint jarg2);

  /// <summary>
  /// Three constructors: no arguments, an existing vector's handle, or an int.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr new_ScanSystemInfoVector__SWIG_0();

  [DllImport("RtcService")]
  public static extern IntPtr new_ScanSystemInfoVector__SWIG_1(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern IntPtr new_ScanSystemInfoVector__SWIG_2(int jarg1);

  /// <summary>
  /// getitemcopy and getitem have the same signature and both return pointers; any difference
  /// between them is on the native side.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr ScanSystemInfoVector_getitemcopy(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern IntPtr ScanSystemInfoVector_getitem(HandleRef jarg1, int jarg2);

  /// <summary>
  /// setitem takes an int index and an element handle.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void ScanSystemInfoVector_setitem(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfoVector_AddRange(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// GetRange and Repeat each return a pointer to a new vector, which needs its own wrapper and
  /// release.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr ScanSystemInfoVector_GetRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfoVector_Insert(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfoVector_InsertRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfoVector_RemoveAt(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfoVector_RemoveRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern IntPtr ScanSystemInfoVector_Repeat(HandleRef jarg1, int jarg2);

  /// <summary>
  /// Reverse reverses the whole vector in _0, or a range given by two ints in _1.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void ScanSystemInfoVector_Reverse__SWIG_0(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfoVector_Reverse__SWIG_1(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern void ScanSystemInfoVector_SetRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  /// <summary>
  /// ScanSystemVector has the same member set and argument types as ScanSystemInfoVector.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void delete_ScanSystemVector(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ScanSystemVector_Clear(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ScanSystemVector_Add(HandleRef jarg1, HandleRef jarg2);

  [DllImport("RtcService")]
  public static extern uint ScanSystemVector_size(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern uint ScanSystemVector_capacity(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ScanSystemVector_reserve(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern IntPtr new_ScanSystemVector__SWIG_0();

  [DllImport("RtcService")]
  public static extern IntPtr new_ScanSystemVector__SWIG_1(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern IntPtr new_ScanSystemVector__SWIG_2(int jarg1);

  [DllImport("RtcService")]
  public static extern IntPtr ScanSystemVector_getitemcopy(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern IntPtr ScanSystemVector_getitem(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void ScanSystemVector_setitem(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("RtcService")]
  public static extern void ScanSystemVector_AddRange(HandleRef jarg1, HandleRef jarg2);

  [DllImport("RtcService")]
  public static extern IntPtr ScanSystemVector_GetRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern void ScanSystemVector_Insert(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("RtcService")]
  public static extern void ScanSystemVector_InsertRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  [DllImport("RtcService")]
  public static extern void ScanSystemVector_RemoveAt(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void ScanSystemVector_RemoveRange(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern IntPtr ScanSystemVector_Repeat(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void ScanSystemVector_Reverse__SWIG_0(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ScanSystemVector_Reverse__SWIG_1(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern void ScanSystemVector_SetRange(HandleRef jarg1, int jarg2, HandleRef jarg3);

  /// <summary>
  /// ServoBoard members take the servo board's handle first.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void delete_ServoBoard(HandleRef jarg1);

  /// <summary>
  /// getInfo and retrieveInfo share a signature and both return pointers.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr ServoBoard_getInfo(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern IntPtr ServoBoard_retrieveInfo(HandleRef jarg1);

  /// <summary>
  /// lockDeveloperMode and isDeveloperMode take an int; unlockDeveloperMode further down takes a
  /// handle and an int.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void ServoBoard_lockDeveloperMode(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoard_isDeveloperMode(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void ServoBoard_mute(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoard_unMute(HandleRef jarg1);

  /// <summary>
  /// These servo queries take one int and return a double or an int by value.
  /// </summary>
  [DllImport("RtcService")]
  public static extern double ServoBoard_getAgcVoltage(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern double ServoBoard_getAgcCurrent(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void ServoBoard_disableMotorControl(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void ServoBoard_enableMotorControl(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern int ServoBoard_getPositionDetectorType(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoard_eraseFailureMemory(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoard_setDownScaling(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern void ServoBoard_saveStartupTuning(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern IntPtr ServoBoard_getStatus(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern int ServoBoard_getRealPosition(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern int ServoBoard_getSetPosition(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern int ServoBoard_getPositionError(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern int ServoBoard_getCurrent(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern int ServoBoard_getPwm(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern double ServoBoard_getSpeed(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern IntPtr ServoBoard_getVoltageSignals(HandleRef jarg1, int jarg2);

  /// <summary>
  /// getDiagnosticFlagsValue and getStopEvent return uints; getStopEventsFromValue takes a uint
  /// back and returns an int.
  /// </summary>
  [DllImport("RtcService")]
  public static extern uint ServoBoard_getDiagnosticFlagsValue(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern uint ServoBoard_getStopEvent(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern uint ServoBoard_getDiagnosticFlagsOnStopEventValue(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern int ServoBoard_getStopEventsFromValue(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern double ServoBoard_getGalvoTemperature(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern double ServoBoard_getBoardTemperature(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern double ServoBoard_getExtTemperature(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern IntPtr ServoBoard_getGalvoControl(HandleRef jarg1, int jarg2);

  /// <summary>
  /// getRunningTime returns a pointer; convertDscbRunningTime takes a handle and returns another
  /// pointer.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr ServoBoard_getRunningTime(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern IntPtr ServoBoard_convertDscbRunningTime(HandleRef jarg1, HandleRef jarg2);

  [DllImport("RtcService")]
  public static extern int ServoBoard_getDownScalingOptions(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern void ServoBoard_controlCommand(HandleRef jarg1, int jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern void ServoBoard_setValue(HandleRef jarg1, int jarg2, int jarg3, uint jarg4);

  [DllImport("RtcService")]
  public static extern int ServoBoard_getValue(HandleRef jarg1, int jarg2);

  /// <summary>
  /// Takes an int and a byte, the only byte argument in this class.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void ServoBoard_switchActiveTuning(HandleRef jarg1, int jarg2, byte jarg3);

  [DllImport("RtcService")]
  public static extern void ServoBoard_saveSettingsPermanently(HandleRef jarg1, int jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoard_isAcquired(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern bool ServoBoard_isResponsive(HandleRef jarg1);

  /// <summary>
  /// getAllValidAxes returns a pointer; setSingleAxis takes an int.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr ServoBoard_getAllValidAxes(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoard_setSingleAxis(HandleRef jarg1, int jarg2);

  /// <summary>
  /// readFile takes a path string and returns a pointer.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr ServoBoard_readFile(HandleRef jarg1, string jarg2);

  /// <summary>
  /// flashFirmware has four forms: a handle and an int, the same plus a handle, a string and a
  /// handle, or a string alone.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void ServoBoard_flashFirmware__SWIG_0(HandleRef jarg1, HandleRef jarg2, int jarg3);

  [DllImport("RtcService")]
  public static extern void ServoBoard_flashFirmware__SWIG_1(HandleRef jarg1, HandleRef jarg2, int jarg3, HandleRef jarg4);

  [DllImport("RtcService")]
  public static extern void ServoBoard_flashFirmware__SWIG_2(HandleRef jarg1, string jarg2, HandleRef jarg3);

  [DllImport("RtcService")]
  public static extern void ServoBoard_flashFirmware__SWIG_3(HandleRef jarg1, string jarg2);

  [DllImport("RtcService")]
  public static extern IntPtr ServoBoard_readFailureMemory(HandleRef jarg1, uint jarg2);

  [DllImport("RtcService")]
  public static extern void ServoBoard_unlockDeveloperMode(HandleRef jarg1, HandleRef jarg2, int jarg3);

  /// <summary>
  /// ServoBoardDiagnosticFlags fields are BOOL _set and _get pairs on the object's handle.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void delete_ServoBoardDiagnosticFlags(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_StartGalvoControl_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_StartGalvoControl_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_DevelopmentMode_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_DevelopmentMode_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_ExtensionBoardDetected_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_ExtensionBoardDetected_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_ExtensionBoardInterlock_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_ExtensionBoardInterlock_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_ControlParametersValid_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_ControlParametersValid_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_NoCriticalPosition_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_NoCriticalPosition_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_PosAdcOk_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_PosAdcOk_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_NoCriticalTemperature_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_NoCriticalTemperature_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_NoExternalPowerDown_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_NoExternalPowerDown_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_NoFatalError_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_NoFatalError_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_StartUpDone_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_StartUpDone_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_TemperatureStatus_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_TemperatureStatus_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_PositionAcknowledge_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_PositionAcknowledge_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_PowerStatus_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_PowerStatus_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_HeaterControlActive_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_HeaterControlActive_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_GalvoControlActive_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_GalvoControlActive_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_EnableEStopCriticalPosition_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_EnableEStopCriticalPosition_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_EnableEStopOverTemperature_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_EnableEStopOverTemperature_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_EnableAutoRestart_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_EnableAutoRestart_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_StartUpNoStartGalvoControl_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_StartUpNoStartGalvoControl_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_EnableEStopPosAckTimeOut_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_EnableEStopPosAckTimeOut_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_EnableEStopEkBulged_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_EnableEStopEkBulged_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_ReservedDiagnosticFlag_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_ReservedDiagnosticFlag_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_StateReceiveData_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_StateReceiveData_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_ValidControlDef_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_ValidControlDef_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_GalvoTempInRange_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_GalvoTempInRange_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_PcbTempInRange_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_PcbTempInRange_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_Measurement0InRange_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_Measurement0InRange_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_Measurement1InRange_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_Measurement1InRange_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_Measurement2InRange_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_Measurement2InRange_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_Measurement3InRange_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_Measurement3InRange_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_Measurement4InRange_set(HandleRef jarg1, bool jarg2);

  [DllImport("RtcService")]
  public static extern bool ServoBoardDiagnosticFlags_Measurement4InRange_get(HandleRef jarg1);

  /// <summary>
  /// Sets the flags from a single uint.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void ServoBoardDiagnosticFlags_setDiagnosticFlagsFromValue(HandleRef jarg1, uint jarg2);

  /// <summary>
  /// Two constructors: no arguments in _0, an existing object's handle in _1.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr new_ServoBoardDiagnosticFlags__SWIG_0();

  [DllImport("RtcService")]
  public static extern IntPtr new_ServoBoardDiagnosticFlags__SWIG_1(HandleRef jarg1);

  /// <summary>
  /// From here the release entry points take one form: the object's HandleRef in, nothing back.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void delete_AnalogValues(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_BoardNetworkSettings(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_ControllerBoard(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_ControllerBoardVector(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_DataInfo(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_DefaultPortValue(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_DevAccessVector(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_DigitalPins(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_Double4DArray(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_Encoder(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_EncoderCounters(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_EthernetErrorDump(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_FailureMemoryPair(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_GalvoControl(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_HourMeter(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_Int4DArray(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_JumpModeTuningParameters(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_LaserSignalConfig(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_LaserSwitch10DArray(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_McuFirmwareVersion(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_MeasurementStatus(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_MultiAxisModeStageInfo(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_OutPointerState(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_OverallStatus(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_ProgressCallback(HandleRef jarg1);

  /// <summary>
  /// Called by RTCError.Dispose only while that wrapper owns the pointer, after it clears
  /// swigCMemOwn, so each owned RTCError is released once.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void delete_RTCError(HandleRef jarg1);

  /// <summary>
  /// Called by RtcPackageManager.Dispose under the same rule: only when owned, and at most once.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void delete_RtcPackageManager(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_ScanAxesVector(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_ScanSystem(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_ScanaheadParams(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_ServoBoardInfo(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_StandbyParameters(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_StatusWordSL200(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_StepperStatus(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_SyncStatus(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_TimeoutSettings(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_TriggerOptions(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_intVector_t(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_uint16Vector_t(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_uint8Vector_t(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_uintVector_t(HandleRef jarg1);

  /// <summary>
  /// BoardInfo here has only getters; its fields can be read through these calls but not set.
  /// </summary>
  [DllImport("RtcService")]
  public static extern void delete_BoardInfo(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern void delete_BoardInfoVector(HandleRef jarg1);

  /// <summary>
  /// Type comes back as int; with RtcType's order RTC4, RTC5, RTC6, RTC4_ETH, a 1 casts to RTC5.
  /// </summary>
  [DllImport("RtcService")]
  public static extern int BoardInfo_Type_get(HandleRef jarg1);

  /// <summary>
  /// ConnectionType has Pci = 0 and IpAddress = 1, so a 1 from this call casts to IpAddress.
  /// </summary>
  [DllImport("RtcService")]
  public static extern int BoardInfo_Connection_get(HandleRef jarg1);

  [DllImport("RtcService")]
  public static extern uint BoardInfo_SerialNumber_get(HandleRef jarg1);

  /// <summary>
  /// The address comes back as a uint; convertIpAddressToString turns it into text.
  /// </summary>
  [DllImport("RtcService")]
  public static extern uint BoardInfo_IpAddress_get(HandleRef jarg1);

  /// <summary>
  /// size is a uint while the index below is an int, so iterating needs a cast.
  /// </summary>
  [DllImport("RtcService")]
  public static extern uint BoardInfoVector_size(HandleRef jarg1);

  /// <summary>
  /// Takes an int index and returns a raw pointer.
  /// </summary>
  [DllImport("RtcService")]
  public static extern IntPtr BoardInfoVector_getitemcopy(HandleRef jarg1, int jarg2);

}
