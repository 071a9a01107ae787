/*
 * Keeps a native pointer inside an opaque HandleRef that nothing here frees; getCPtr answers a
 * null wrapper with a zero handle.
 */
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_long_long
{
	private HandleRef swigCPtr;

	internal SWIGTYPE_p_long_long(IntPtr cPtr, bool futureUse)
	{
		swigCPtr = new HandleRef(this, cPtr);
	}

	protected SWIGTYPE_p_long_long()
	{
		swigCPtr = new HandleRef(null, IntPtr.Zero);
	}

	internal static HandleRef getCPtr(SWIGTYPE_p_long_long obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}
}
}
