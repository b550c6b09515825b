/*
 * Static entry points into the native library; each one makes a single native call and then
 * rethrows any pending interop exception. Package managers and controller boards come back as
 * owning wrappers, or as null when the native call returns a zero pointer. Board providers are
 * wrapped without ownership and without a null check, so their native lifetime lies outside the
 * wrapper. The package manager returned by createRtcPackageManager is the input that
 * createBoardProvider takes.
 */
using System;

public class RtcService {
  public static BoardProvider createBoardProvider(RtcPackageManager PackageManager) {
	// Because ownership is false, disposing this provider never deletes the native object.
	BoardProvider ret = new BoardProvider(RtcServicePINVOKE.createBoardProvider(RtcPackageManager.getCPtr(PackageManager)), false);
	if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	return ret;
  }

  public static ControllerBoard sharedControllerBoardFromJson(string Input) {
	IntPtr cPtr = RtcServicePINVOKE.sharedControllerBoardFromJson(Input);
	// A zero pointer gives null rather than an empty wrapper; otherwise the caller owns the
	// returned board.
	ControllerBoard ret = (cPtr == IntPtr.Zero) ? null : new ControllerBoard(cPtr, true);
	if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	return ret;
  }

  public static RtcPackageManager createRtcPackageManager(RtcType Type, string BasePathUtf8) {
	// The enum is passed as its underlying int, and the caller owns the returned manager and
	// should dispose it.
	IntPtr cPtr = RtcServicePINVOKE.createRtcPackageManager((int)Type, BasePathUtf8);
	RtcPackageManager ret = (cPtr == IntPtr.Zero) ? null : new RtcPackageManager(cPtr, true);
	if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	return ret;
  }

  public static void enableLogging(string FilePathUtf8) {
	RtcServicePINVOKE.enableLogging(FilePathUtf8);
	if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public static string getLogPath() {
	string ret = RtcServicePINVOKE.getLogPath();
	if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	return ret;
  }

  public static void enableLoggingWithoutLogger() {
	RtcServicePINVOKE.enableLoggingWithoutLogger();
	if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public static void disableLogging() {
	RtcServicePINVOKE.disableLogging();
	if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
  }

  public static bool isLogging() {
	bool ret = RtcServicePINVOKE.isLogging();
	if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	return ret;
  }

  public static BoardProvider getBoardProvider(RtcType Type) {
	// As with createBoardProvider, the result is not owned, so disposing it does not free the
	// native provider.
	BoardProvider ret = new BoardProvider(RtcServicePINVOKE.getBoardProvider((int)Type), false);
	if (RtcServicePINVOKE.SWIGPendingException.Pending) throw RtcServicePINVOKE.SWIGPendingException.Retrieve();
	return ret;
  }

}
