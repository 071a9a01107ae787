/*
 * Holds a native pointer as an opaque handle with no members to read or free its target; getCPtr
 * maps a null wrapper to a zero handle.
 */
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_XsArrayDescriptor
{
	private HandleRef swigCPtr;

	internal SWIGTYPE_p_XsArrayDescriptor(IntPtr cPtr, bool futureUse)
	{
		swigCPtr = new HandleRef(this, cPtr);
	}

	protected SWIGTYPE_p_XsArrayDescriptor()
	{
		swigCPtr = new HandleRef(null, IntPtr.Zero);
	}

	internal static HandleRef getCPtr(SWIGTYPE_p_XsArrayDescriptor obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}
}
}
