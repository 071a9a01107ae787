/*
 * Wraps a native pointer in an opaque HandleRef, never freeing it; the protected constructor and
 * getCPtr on null both give a zero handle.
 */
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_p_XsDataPacket
{
	private HandleRef swigCPtr;

	internal SWIGTYPE_p_p_XsDataPacket(IntPtr cPtr, bool futureUse)
	{
		swigCPtr = new HandleRef(this, cPtr);
	}

	protected SWIGTYPE_p_p_XsDataPacket()
	{
		swigCPtr = new HandleRef(null, IntPtr.Zero);
	}

	internal static HandleRef getCPtr(SWIGTYPE_p_p_XsDataPacket obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}
}
}
