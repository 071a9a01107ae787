// Stand-in for the Xsens DOT PC SDK native library (cyvotiadot_pc_sdk): binding of XsQuaternion,
// an orientation quaternion.
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Reads the four components through the handle, which holds them in the order w, x, y, z; Dispose
/// frees them only when owned.
/// </summary>
public class XsQuaternion : IDisposable
{
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal XsQuaternion(IntPtr cPtr, bool cMemoryOwn)
	{
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	~XsQuaternion()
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
					cyvotiadot_pc_sdkPINVOKE.delete_XsQuaternion(swigCPtr);
				}
				swigCPtr = new HandleRef(null, IntPtr.Zero);
			}
		}
	}

	public double w()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsQuaternion_w(swigCPtr);
	}

	public double x()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsQuaternion_x(swigCPtr);
	}

	public double y()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsQuaternion_y(swigCPtr);
	}

	public double z()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsQuaternion_z(swigCPtr);
	}
}

}
