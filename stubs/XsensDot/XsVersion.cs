// Stand-in for the Xsens DOT PC SDK native library (cyvotiadot_pc_sdk): binding of XsVersion,
// a hardware or firmware version as the devices file gives it.
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class XsVersion : IDisposable
{
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal XsVersion(IntPtr cPtr, bool cMemoryOwn)
	{
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	~XsVersion()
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
					cyvotiadot_pc_sdkPINVOKE.delete_XsVersion(swigCPtr);
				}
				swigCPtr = new HandleRef(null, IntPtr.Zero);
			}
		}
	}

	public XsString toXsString()
	{
		return new XsString(cyvotiadot_pc_sdkPINVOKE.XsVersion_toXsString(swigCPtr), true);
	}
}

}
