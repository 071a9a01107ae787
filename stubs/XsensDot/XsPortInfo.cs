// Stand-in for the Xsens DOT PC SDK native library (cyvotiadot_pc_sdk): binding of XsPortInfo,
// a port where a device was found: Bluetooth (empty port name) or USB.
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class XsPortInfo : IDisposable
{
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal XsPortInfo(IntPtr cPtr, bool cMemoryOwn)
	{
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	internal static HandleRef getCPtr(XsPortInfo obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}

	~XsPortInfo()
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
					cyvotiadot_pc_sdkPINVOKE.delete_XsPortInfo(swigCPtr);
				}
				swigCPtr = new HandleRef(null, IntPtr.Zero);
			}
		}
	}

	public XsString bluetoothAddress()
	{
		return new XsString(cyvotiadot_pc_sdkPINVOKE.XsPortInfo_bluetoothAddress(swigCPtr), true);
	}

	public XsString portName()
	{
		return new XsString(cyvotiadot_pc_sdkPINVOKE.XsPortInfo_portName(swigCPtr), true);
	}

	public XsDeviceId deviceId()
	{
		return new XsDeviceId(cyvotiadot_pc_sdkPINVOKE.XsPortInfo_deviceId(swigCPtr), true);
	}
}

}
