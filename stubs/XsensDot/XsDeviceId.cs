// Stand-in for the Xsens DOT PC SDK native library (cyvotiadot_pc_sdk): binding of XsDeviceId,
// a device's number (the hex digits of its Bluetooth address).
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class XsDeviceId : IDisposable
{
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal XsDeviceId(IntPtr cPtr, bool cMemoryOwn)
	{
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	internal static HandleRef getCPtr(XsDeviceId obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}

	~XsDeviceId()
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
					cyvotiadot_pc_sdkPINVOKE.delete_XsDeviceId(swigCPtr);
				}
				swigCPtr = new HandleRef(null, IntPtr.Zero);
			}
		}
	}

	public XsString toXsString()
	{
		return new XsString(cyvotiadot_pc_sdkPINVOKE.XsDeviceId_toXsString(swigCPtr), true);
	}
}

}
