// Stand-in for the Xsens DOT PC SDK native library (cyvotiadot_pc_sdk): binding of XsDotDevice,
// a sensor reached over Bluetooth (see XsDotStandIn.cs).
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Wraps a native sensor pointer and forwards every call to cyvotiadot_pc_sdkPINVOKE; Dispose
/// deletes the native object only when the wrapper was built as its owner, as the copy constructor
/// and the accessors returning port info, strings, ids and versions are.
/// </summary>
public class XsDotDevice : IDisposable
{
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal XsDotDevice(IntPtr cPtr, bool cMemoryOwn)
	{
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	internal static HandleRef getCPtr(XsDotDevice obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}

	~XsDotDevice()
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
					cyvotiadot_pc_sdkPINVOKE.delete_XsDotDevice(swigCPtr);
				}
				swigCPtr = new HandleRef(null, IntPtr.Zero);
			}
		}
	}

	public XsDotDevice(XsDotDevice other) : this(cyvotiadot_pc_sdkPINVOKE.new_XsDotDevice(XsDotDevice.getCPtr(other)), true)
	{
		if(cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending)
			throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
	}

	public XsPortInfo portInfo()
	{
		return new XsPortInfo(cyvotiadot_pc_sdkPINVOKE.XsDotDevice_portInfo(swigCPtr), true);
	}

	public XsString bluetoothAddress()
	{
		return new XsString(cyvotiadot_pc_sdkPINVOKE.XsDotDevice_bluetoothAddress(swigCPtr), true);
	}

	public XsString deviceTagName()
	{
		return new XsString(cyvotiadot_pc_sdkPINVOKE.XsDotDevice_deviceTagName(swigCPtr), true);
	}

	public XsDeviceId deviceId()
	{
		return new XsDeviceId(cyvotiadot_pc_sdkPINVOKE.XsDotDevice_deviceId(swigCPtr), true);
	}

	public XsDeviceState deviceState()
	{
		return (XsDeviceState)cyvotiadot_pc_sdkPINVOKE.XsDotDevice_deviceState(swigCPtr);
	}

	public bool setOutputRate(ushort rate)
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotDevice_setOutputRate(swigCPtr, rate);
	}

	public bool setOnboardFilterProfile(XsString profile)
	{
		bool ret = cyvotiadot_pc_sdkPINVOKE.XsDotDevice_setOnboardFilterProfile(swigCPtr, XsString.getCPtr(profile));
		if(cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending)
			throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	}

	public bool setPowerSavingOptions(int powerOffTimeout, int radioOffTimeout)
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotDevice_setPowerSavingOptions(swigCPtr, powerOffTimeout, radioOffTimeout);
	}

	public bool startMeasurement(XsPayloadMode mode)
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotDevice_startMeasurement(swigCPtr, (int)mode);
	}

	public bool stopMeasurement()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotDevice_stopMeasurement(swigCPtr);
	}

	public bool startRecording()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotDevice_startRecording(swigCPtr);
	}

	public bool startTimedRecording(int seconds)
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotDevice_startTimedRecording(swigCPtr, seconds);
	}

	public bool stopRecording()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotDevice_stopRecording(swigCPtr);
	}

	public bool resetOrientation(XsResetMethod method)
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotDevice_resetOrientation(swigCPtr, (int)method);
	}

	public int recordingCount()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotDevice_recordingCount(swigCPtr);
	}

	/// <summary>
	/// True when the recording (1 to recordingCount) is there.
	/// </summary>
	public bool getRecordingInfo(int recordingIndex)
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotDevice_getRecordingInfo(swigCPtr, recordingIndex);
	}

	/// <summary>
	/// Takes XsRecordingExportDataField values.
	/// </summary>
	public bool selectExportData(XsIntArray fields)
	{
		bool ret = cyvotiadot_pc_sdkPINVOKE.XsDotDevice_selectExportData(swigCPtr, XsIntArray.getCPtr(fields));
		if(cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending)
			throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	}

	public bool startExportRecording(int recordingIndex)
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotDevice_startExportRecording(swigCPtr, recordingIndex);
	}

	public bool stopExportRecording()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotDevice_stopExportRecording(swigCPtr);
	}

	public bool eraseFlash()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotDevice_eraseFlash(swigCPtr);
	}

	public bool identify()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotDevice_identify(swigCPtr);
	}

	public int batteryLevel()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotDevice_batteryLevel(swigCPtr);
	}

	/// <summary>
	/// Bytes of flash that the recordings take.
	/// </summary>
	public uint usedFlashSizeTotal()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDotDevice_usedFlashSizeTotal(swigCPtr);
	}

	public XsVersion hardwareVersion()
	{
		return new XsVersion(cyvotiadot_pc_sdkPINVOKE.XsDotDevice_hardwareVersion(swigCPtr), true);
	}

	public XsVersion firmwareVersion()
	{
		return new XsVersion(cyvotiadot_pc_sdkPINVOKE.XsDotDevice_firmwareVersion(swigCPtr), true);
	}
}

}
