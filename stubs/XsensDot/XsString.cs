// Stand-in for the Xsens DOT PC SDK native library (cyvotiadot_pc_sdk): binding of XsString,
// the library's text.
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

/// <summary>
/// The string constructor stores the managed text as a new object that toString reads back; Dispose
/// frees it only when owned.
/// </summary>
public class XsString : IDisposable
{
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal XsString(IntPtr cPtr, bool cMemoryOwn)
	{
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	internal static HandleRef getCPtr(XsString obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}

	~XsString()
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
					cyvotiadot_pc_sdkPINVOKE.delete_XsString(swigCPtr);
				}
				swigCPtr = new HandleRef(null, IntPtr.Zero);
			}
		}
	}

	public XsString(string src) : this(cyvotiadot_pc_sdkPINVOKE.new_XsString(src), true)
	{
	}

	public string toString()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsString_toString(swigCPtr);
	}
}

}
