// Stand-in for the Xsens DOT PC SDK native library (cyvotiadot_pc_sdk): binding of XsPortInfoArray,
// the ports that detectUsbDevices found.
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class XsPortInfoArray : IDisposable
{
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal XsPortInfoArray(IntPtr cPtr, bool cMemoryOwn)
	{
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	~XsPortInfoArray()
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
					cyvotiadot_pc_sdkPINVOKE.delete_XsPortInfoArray(swigCPtr);
				}
				swigCPtr = new HandleRef(null, IntPtr.Zero);
			}
		}
	}

	public uint size()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsPortInfoArray_size(swigCPtr);
	}

	/// <summary>
	/// Returns a copy of the element, so it stays valid after this array is gone.
	/// </summary>
	public XsPortInfo at(uint i)
	{
		return new XsPortInfo(cyvotiadot_pc_sdkPINVOKE.XsPortInfoArray_at(swigCPtr, i), true);
	}
}

}
