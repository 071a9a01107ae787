// Stand-in for the Xsens DOT PC SDK native library (cyvotiadot_pc_sdk): binding of XsDotCallback,
// the director class whose virtual methods the app overrides. The stand-in library calls them
// through the SwigDirector entry points below, from its own threads.
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class XsDotCallback : IDisposable
{
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal XsDotCallback(IntPtr cPtr, bool cMemoryOwn)
	{
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	internal static HandleRef getCPtr(XsDotCallback obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}

	~XsDotCallback()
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
					cyvotiadot_pc_sdkPINVOKE.delete_XsDotCallback(swigCPtr);
				}
				swigCPtr = new HandleRef(null, IntPtr.Zero);
			}
		}
	}

	public XsDotCallback() : this(cyvotiadot_pc_sdkPINVOKE.new_XsDotCallback(), true)
	{
		cyvotiadot_pc_sdkPINVOKE.XsDotCallback_director_connect(swigCPtr);
	}

	/// <summary>
	/// The port info stays valid while the connection manager that found it lives.
	/// </summary>
	protected virtual void onAdvertisementFound(XsPortInfo portInfo)
	{
	}

	/// <summary>
	/// Sent when a device is opened; chargingStatus is 1 while it is plugged into USB.
	/// </summary>
	protected virtual void onBatteryUpdated(XsDotDevice device, int batteryLevel, int chargingStatus)
	{
	}

	protected virtual void onError(XsResultValue result, XsString error)
	{
	}

	protected virtual void onDeviceStateChanged(XsDotDevice device, XsDeviceState newState, XsDeviceState oldState)
	{
	}

	/// <summary>
	/// The packet is valid during the call only: copy it to keep it.
	/// </summary>
	protected virtual void onLiveDataAvailable(XsDotDevice device, XsDataPacket packet)
	{
	}

	protected virtual void onRecordedDataAvailable(XsDotDevice device, XsDataPacket packet)
	{
	}

	protected virtual void onRecordedDataAvailable(XsDotUsbDevice device, XsDataPacket packet)
	{
	}

	protected virtual void onProgressUpdated(XsDotDevice device, int current, int total, XsString identifier)
	{
	}

	protected virtual void onProgressUpdated(XsDotUsbDevice device, int current, int total, XsString identifier)
	{
	}

	protected virtual void onRecordedDataDone(XsDotDevice device)
	{
	}

	protected virtual void onRecordedDataDone(XsDotUsbDevice device)
	{
	}

	internal void SwigDirectoronAdvertisementFound(IntPtr portInfo)
	{
		onAdvertisementFound(new XsPortInfo(portInfo, false));
	}

	internal void SwigDirectoronBatteryUpdated(IntPtr device, int batteryLevel, int chargingStatus)
	{
		onBatteryUpdated(new XsDotDevice(device, false), batteryLevel, chargingStatus);
	}

	internal void SwigDirectoronError(int result, IntPtr error)
	{
		onError((XsResultValue)result, new XsString(error, false));
	}

	internal void SwigDirectoronDeviceStateChanged(IntPtr device, int newState, int oldState)
	{
		onDeviceStateChanged(new XsDotDevice(device, false), (XsDeviceState)newState, (XsDeviceState)oldState);
	}

	internal void SwigDirectoronLiveDataAvailable(IntPtr device, IntPtr packet)
	{
		onLiveDataAvailable(new XsDotDevice(device, false), new XsDataPacket(packet, false));
	}

	internal void SwigDirectoronRecordedDataAvailable__SWIG_0(IntPtr device, IntPtr packet)
	{
		onRecordedDataAvailable(new XsDotDevice(device, false), new XsDataPacket(packet, false));
	}

	internal void SwigDirectoronRecordedDataAvailable__SWIG_1(IntPtr device, IntPtr packet)
	{
		onRecordedDataAvailable(new XsDotUsbDevice(device, false), new XsDataPacket(packet, false));
	}

	internal void SwigDirectoronProgressUpdated__SWIG_0(IntPtr device, int current, int total, IntPtr identifier)
	{
		onProgressUpdated(new XsDotDevice(device, false), current, total, new XsString(identifier, false));
	}

	internal void SwigDirectoronProgressUpdated__SWIG_1(IntPtr device, int current, int total, IntPtr identifier)
	{
		onProgressUpdated(new XsDotUsbDevice(device, false), current, total, new XsString(identifier, false));
	}

	internal void SwigDirectoronRecordedDataDone__SWIG_0(IntPtr device)
	{
		onRecordedDataDone(new XsDotDevice(device, false));
	}

	internal void SwigDirectoronRecordedDataDone__SWIG_1(IntPtr device)
	{
		onRecordedDataDone(new XsDotUsbDevice(device, false));
	}
}

}
