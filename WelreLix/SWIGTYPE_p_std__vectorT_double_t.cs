/*
 * Holds a native pointer inside an opaque HandleRef, offering no access to its contents and no
 * release; getCPtr returns a zero handle for null.
 */
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_std__vectorT_double_t
{
	private HandleRef swigCPtr;

	internal SWIGTYPE_p_std__vectorT_double_t(IntPtr cPtr, bool futureUse)
	{
		swigCPtr = new HandleRef(this, cPtr);
	}

	protected SWIGTYPE_p_std__vectorT_double_t()
	{
		swigCPtr = new HandleRef(null, IntPtr.Zero);
	}

	internal static HandleRef getCPtr(SWIGTYPE_p_std__vectorT_double_t obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}
}
}
