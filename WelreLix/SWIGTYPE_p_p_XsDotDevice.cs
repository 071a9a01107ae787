/*
 * Opaque wrapper around a native pointer held in a HandleRef; it owns nothing, and getCPtr gives a
 * zero handle for null.
 */
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_p_XsDotDevice
{
	private HandleRef swigCPtr;

	internal SWIGTYPE_p_p_XsDotDevice(IntPtr cPtr, bool futureUse)
	{
		swigCPtr = new HandleRef(this, cPtr);
	}

	protected SWIGTYPE_p_p_XsDotDevice()
	{
		swigCPtr = new HandleRef(null, IntPtr.Zero);
	}

	internal static HandleRef getCPtr(SWIGTYPE_p_p_XsDotDevice obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}
}
}
