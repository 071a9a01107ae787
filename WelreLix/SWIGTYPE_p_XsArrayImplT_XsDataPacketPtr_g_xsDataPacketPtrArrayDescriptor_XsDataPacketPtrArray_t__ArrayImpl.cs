/*
 * Carries a native pointer as an opaque HandleRef with nothing to read, change or release its
 * target.
 */
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_XsArrayImplT_XsDataPacketPtr_g_xsDataPacketPtrArrayDescriptor_XsDataPacketPtrArray_t__ArrayImpl
{
	private HandleRef swigCPtr;

	/// <summary>
	/// Pairing the pointer with this wrapper in a HandleRef keeps the wrapper from being collected
	/// while a native call still uses it.
	/// </summary>
	internal SWIGTYPE_p_XsArrayImplT_XsDataPacketPtr_g_xsDataPacketPtrArrayDescriptor_XsDataPacketPtrArray_t__ArrayImpl(IntPtr cPtr, bool futureUse)
	{
		swigCPtr = new HandleRef(this, cPtr);
	}

	protected SWIGTYPE_p_XsArrayImplT_XsDataPacketPtr_g_xsDataPacketPtrArrayDescriptor_XsDataPacketPtrArray_t__ArrayImpl()
	{
		swigCPtr = new HandleRef(null, IntPtr.Zero);
	}

	/// <summary>
	/// A null argument yields a zero handle, so native calls receive a null pointer instead of a
	/// .NET exception.
	/// </summary>
	internal static HandleRef getCPtr(SWIGTYPE_p_XsArrayImplT_XsDataPacketPtr_g_xsDataPacketPtrArrayDescriptor_XsDataPacketPtrArray_t__ArrayImpl obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}
}
}
