/*
 * Stores a native pointer in an opaque HandleRef with no members to inspect or free its target;
 * the protected constructor and getCPtr on null yield a zero handle.
 */
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_std__mapT_XsDataIdentifier_void_p_t
{
	private HandleRef swigCPtr;

	internal SWIGTYPE_p_std__mapT_XsDataIdentifier_void_p_t(IntPtr cPtr, bool futureUse)
	{
		swigCPtr = new HandleRef(this, cPtr);
	}

	protected SWIGTYPE_p_std__mapT_XsDataIdentifier_void_p_t()
	{
		swigCPtr = new HandleRef(null, IntPtr.Zero);
	}

	internal static HandleRef getCPtr(SWIGTYPE_p_std__mapT_XsDataIdentifier_void_p_t obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}
}
}
