/*
 * Holds a native pointer as an opaque HandleRef, owning nothing; XsByteArray.data returns one, and
 * getCPtr maps null to a zero handle.
 */
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_unsigned_char
{
	private HandleRef swigCPtr;

	internal SWIGTYPE_p_unsigned_char(IntPtr cPtr, bool futureUse)
	{
		swigCPtr = new HandleRef(this, cPtr);
	}

	protected SWIGTYPE_p_unsigned_char()
	{
		swigCPtr = new HandleRef(null, IntPtr.Zero);
	}

	internal static HandleRef getCPtr(SWIGTYPE_p_unsigned_char obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}
}
}
