/*
 * Holds a native pointer in an opaque HandleRef that this class never releases; getCPtr converts a
 * null wrapper to a zero handle.
 */
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_ptrdiff_t
{
	private HandleRef swigCPtr;

	internal SWIGTYPE_p_ptrdiff_t(IntPtr cPtr, bool futureUse)
	{
		swigCPtr = new HandleRef(this, cPtr);
	}

	protected SWIGTYPE_p_ptrdiff_t()
	{
		swigCPtr = new HandleRef(null, IntPtr.Zero);
	}

	internal static HandleRef getCPtr(SWIGTYPE_p_ptrdiff_t obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}
}
}
