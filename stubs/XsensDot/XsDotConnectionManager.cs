// Stand-in for the Xsens DOT PC SDK native library (cyvotiadot_pc_sdk): binding of XsDotConnectionManager,
// which finds, opens and closes the sensors (see XsDotStandIn.cs).
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class XsDotConnectionManager : IDisposable
{
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal XsDotConnectionManager(IntPtr cPtr, bool cMemoryOwn)
	{
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	~XsDotConnectionManager()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		lock(this)
		{
			if(swigCPtr.Handle != IntPtr.Zero)
			{
				if(swigCMemOwn)
				{
					swigCMemOwn = false;
					cyvotiadot_pc_sdkPINVOKE.delete_XsDotConnectionManager(swigCPtr);
				}
				swigCPtr = new HandleRef(null, IntPtr.Zero);
			}
		}
	}

	public XsDotConnectionManager() : this(cyvotiadot_pc_sdkPINVOKE.new_XsDotConnectionManager(), true)
	{
	}

	public void addXsDotCallbackHandler(XsDotCallback callback)
	{
		cyvotiadot_pc_sdkPINVOKE.XsDotConnectionManager_addXsDotCallbackHandler(swigCPtr, XsDotCallback.getCPtr(callback));
		if(cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending)
			throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
	}

	/// <summary>
	/// Each device that is not connected is reported once to onAdvertisementFound while detection
	/// is on. False (see lastResult) when the devices file cannot be read.
	/// </summary>
	public bool enableDeviceDetection()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotConnectionManager_enableDeviceDetection(swigCPtr);
	}

	public void disableDeviceDetection()
	{
		cyvotiadot_pc_sdkPINVOKE.XsDotConnectionManager_disableDeviceDetection(swigCPtr);
	}

	public bool openPort(XsPortInfo portInfo)
	{
		bool ret = cyvotiadot_pc_sdkPINVOKE.XsDotConnectionManager_openPort(swigCPtr, XsPortInfo.getCPtr(portInfo));
		if(cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending)
			throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	}

	public void closePort(XsPortInfo portInfo)
	{
		cyvotiadot_pc_sdkPINVOKE.XsDotConnectionManager_closePort(swigCPtr, XsPortInfo.getCPtr(portInfo));
		if(cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending)
			throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
	}

	public XsResultValue lastResult()
	{
		return (XsResultValue)cyvotiadot_pc_sdkPINVOKE.XsDotConnectionManager_lastResult(swigCPtr);
	}

	public XsString lastResultText()
	{
		return new XsString(cyvotiadot_pc_sdkPINVOKE.XsDotConnectionManager_lastResultText(swigCPtr), true);
	}

	/// <summary>
	/// The device opened by this manager, or null. It stays this manager's: do not dispose it.
	/// </summary>
	public XsDotDevice device(XsDeviceId deviceId)
	{
		IntPtr cPtr = cyvotiadot_pc_sdkPINVOKE.XsDotConnectionManager_device(swigCPtr, XsDeviceId.getCPtr(deviceId));
		XsDotDevice ret = (cPtr == IntPtr.Zero) ? null : new XsDotDevice(cPtr, false);
		if(cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending)
			throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	}

	/// <summary>
	/// The device opened by this manager, or null. It stays this manager's: do not dispose it.
	/// </summary>
	public XsDotUsbDevice usbDevice(XsDeviceId deviceId)
	{
		IntPtr cPtr = cyvotiadot_pc_sdkPINVOKE.XsDotConnectionManager_usbDevice(swigCPtr, XsDeviceId.getCPtr(deviceId));
		XsDotUsbDevice ret = (cPtr == IntPtr.Zero) ? null : new XsDotUsbDevice(cPtr, false);
		if(cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending)
			throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	}

	public XsPortInfoArray detectUsbDevices()
	{
		return new XsPortInfoArray(cyvotiadot_pc_sdkPINVOKE.XsDotConnectionManager_detectUsbDevices(swigCPtr), true);
	}
}

}
