// Stand-in for the Xsens DOT PC SDK native library (cyvotiadot_pc_sdk): binding of XsVector,
// a vector of doubles (base of XsVector3).
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class XsVector : IDisposable
{
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal XsVector(IntPtr cPtr, bool cMemoryOwn)
	{
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	internal static HandleRef getCPtr(XsVector obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}

	~XsVector()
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
					cyvotiadot_pc_sdkPINVOKE.delete_XsVector(swigCPtr);
				}
				swigCPtr = new HandleRef(null, IntPtr.Zero);
			}
		}
	}

	public double value(uint i)
	{
		return cyvotiadot_pc_sdkPINVOKE.XsVector_value(swigCPtr, i);
	}
}

}
