/*
 * Carries a native pointer as an opaque HandleRef with nothing to read, change or release its
 * target.
 */
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_XsArrayImplT_XsDotDevicePtr_g_xsDotDevicePtrArrayDescriptor_XsDotDevicePtrArray_t__ArrayImpl
{
	private HandleRef swigCPtr;

	/// <summary>
	/// The HandleRef ties the pointer to this wrapper, so the wrapper stays reachable until a
	/// native call that takes the handle returns.
	/// </summary>
	internal SWIGTYPE_p_XsArrayImplT_XsDotDevicePtr_g_xsDotDevicePtrArrayDescriptor_XsDotDevicePtrArray_t__ArrayImpl(IntPtr cPtr, bool futureUse)
	{
		swigCPtr = new HandleRef(this, cPtr);
	}

	protected SWIGTYPE_p_XsArrayImplT_XsDotDevicePtr_g_xsDotDevicePtrArrayDescriptor_XsDotDevicePtrArray_t__ArrayImpl()
	{
		swigCPtr = new HandleRef(null, IntPtr.Zero);
	}

	/// <summary>
	/// Null becomes a zero handle, so passing no object sends a null pointer to the native side
	/// without throwing.
	/// </summary>
	internal static HandleRef getCPtr(SWIGTYPE_p_XsArrayImplT_XsDotDevicePtr_g_xsDotDevicePtrArrayDescriptor_XsDotDevicePtrArray_t__ArrayImpl obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}
}
}
