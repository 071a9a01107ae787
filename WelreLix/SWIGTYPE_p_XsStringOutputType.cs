/*
 * Keeps a native pointer behind an opaque HandleRef; the protected constructor gives a zero handle
 * and getCPtr turns null into one too.
 */
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_XsStringOutputType
{
	private HandleRef swigCPtr;

	internal SWIGTYPE_p_XsStringOutputType(IntPtr cPtr, bool futureUse)
	{
		swigCPtr = new HandleRef(this, cPtr);
	}

	protected SWIGTYPE_p_XsStringOutputType()
	{
		swigCPtr = new HandleRef(null, IntPtr.Zero);
	}

	internal static HandleRef getCPtr(SWIGTYPE_p_XsStringOutputType obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}
}
}
