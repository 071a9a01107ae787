// Stand-in for the Xsens DOT PC SDK native library (cyvotiadot_pc_sdk): binding of XsDotUsbDevice,
// a sensor reached over its USB port (see XsDotStandIn.cs).
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Each method passes its handle to the matching cyvotiadot_pc_sdkPINVOKE function and wraps the
/// result in a new wrapper that owns it. Dispose frees the object only while this wrapper owns it,
/// then zeroes the handle so a second Dispose or the finalizer does nothing.
/// </summary>
public class XsDotUsbDevice : IDisposable
{
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal XsDotUsbDevice(IntPtr cPtr, bool cMemoryOwn)
	{
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	internal static HandleRef getCPtr(XsDotUsbDevice obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}

	~XsDotUsbDevice()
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
					cyvotiadot_pc_sdkPINVOKE.delete_XsDotUsbDevice(swigCPtr);
				}
				swigCPtr = new HandleRef(null, IntPtr.Zero);
			}
		}
	}

	public XsDotUsbDevice(XsDotUsbDevice other) : this(cyvotiadot_pc_sdkPINVOKE.new_XsDotUsbDevice(XsDotUsbDevice.getCPtr(other)), true)
	{
		if(cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending)
			throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
	}

	public XsPortInfo portInfo()
	{
		return new XsPortInfo(cyvotiadot_pc_sdkPINVOKE.XsDotUsbDevice_portInfo(swigCPtr), true);
	}

	public XsString portName()
	{
		return new XsString(cyvotiadot_pc_sdkPINVOKE.XsDotUsbDevice_portName(swigCPtr), true);
	}

	public XsString bluetoothAddress()
	{
		return new XsString(cyvotiadot_pc_sdkPINVOKE.XsDotUsbDevice_bluetoothAddress(swigCPtr), true);
	}

	public XsDeviceId deviceId()
	{
		return new XsDeviceId(cyvotiadot_pc_sdkPINVOKE.XsDotUsbDevice_deviceId(swigCPtr), true);
	}

	public XsDeviceState deviceState()
	{
		return (XsDeviceState)cyvotiadot_pc_sdkPINVOKE.XsDotUsbDevice_deviceState(swigCPtr);
	}

	public int recordingCount()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotUsbDevice_recordingCount(swigCPtr);
	}

	/// <summary>
	/// True when the recording (1 to recordingCount) is there.
	/// </summary>
	public bool getRecordingInfo(int recordingIndex)
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotUsbDevice_getRecordingInfo(swigCPtr, recordingIndex);
	}

	/// <summary>
	/// Takes XsRecordingExportDataField values.
	/// </summary>
	public bool selectExportData(XsIntArray fields)
	{
		bool ret = cyvotiadot_pc_sdkPINVOKE.XsDotUsbDevice_selectExportData(swigCPtr, XsIntArray.getCPtr(fields));
		if(cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending)
			throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	}

	public bool startExportRecording(int recordingIndex)
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotUsbDevice_startExportRecording(swigCPtr, recordingIndex);
	}

	public bool stopExportRecording()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotUsbDevice_stopExportRecording(swigCPtr);
	}
}

}
