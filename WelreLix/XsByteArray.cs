/*
 * Managed wrapper over a native byte array that every public constructor creates natively and
 * owns, freeing it once in Dispose. The internal constructor hands the base class an upcast
 * pointer while keeping the original for this class's own calls. data returns a borrowed pointer,
 * while toXsString and mid return new owned objects.
 */
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class XsByteArray : XsByteArrayImpl
{
	private HandleRef swigCPtr;

	internal XsByteArray(IntPtr cPtr, bool cMemoryOwn) : base(cyvotiadot_pc_sdkPINVOKE.XsByteArray_SWIGUpcast(cPtr), cMemoryOwn)
	{
		swigCPtr = new HandleRef(this, cPtr);
	}

	internal static HandleRef getCPtr(XsByteArray obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}

	/// <summary>
	/// The lock serialises disposal; clearing the ownership flag before the delete and zeroing the
	/// handle afterwards make any later call skip the native delete, and the base class is always
	/// disposed as well.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		lock(this)
		{
			if(swigCPtr.Handle != IntPtr.Zero)
			{
				if(swigCMemOwn)
				{
					swigCMemOwn = false;
					cyvotiadot_pc_sdkPINVOKE.delete_XsByteArray(swigCPtr);
				}
				swigCPtr = new HandleRef(null, IntPtr.Zero);
			}
			base.Dispose(disposing);
		}
	}

	public XsByteArray(uint sz, SWIGTYPE_p_unsigned_char src) : this(cyvotiadot_pc_sdkPINVOKE.new_XsByteArray__SWIG_0(sz, SWIGTYPE_p_unsigned_char.getCPtr(src)), true)
	{
	}

	public XsByteArray(uint sz) : this(cyvotiadot_pc_sdkPINVOKE.new_XsByteArray__SWIG_1(sz), true)
	{
	}

	public XsByteArray() : this(cyvotiadot_pc_sdkPINVOKE.new_XsByteArray__SWIG_2(), true)
	{
	}

	/// <summary>
	/// After the native copy or conversion, a pending native error is rethrown here as a .NET
	/// exception.
	/// </summary>
	public XsByteArray(XsByteArray other) : this(cyvotiadot_pc_sdkPINVOKE.new_XsByteArray__SWIG_3(XsByteArray.getCPtr(other)), true)
	{
		if(cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending)
			throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
	}

	public XsByteArray(SWIGTYPE_p_unsigned_char ref_, uint sz, XsDataFlags flags) : this(cyvotiadot_pc_sdkPINVOKE.new_XsByteArray__SWIG_4(SWIGTYPE_p_unsigned_char.getCPtr(ref_), sz, (int)flags), true)
	{
	}

	public XsByteArray(XsString src) : this(cyvotiadot_pc_sdkPINVOKE.new_XsByteArray__SWIG_5(XsString.getCPtr(src)), true)
	{
		if(cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending)
			throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
	}

	public SWIGTYPE_p_unsigned_char data()
	{
		IntPtr cPtr = cyvotiadot_pc_sdkPINVOKE.XsByteArray_data__SWIG_0(swigCPtr);
		// The wrapper is built with ownership false, so it never frees the bytes and is valid only
		// while this array lives; a null native pointer gives null.
		SWIGTYPE_p_unsigned_char ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_unsigned_char(cPtr, false);
		return ret;
	}

	public XsString toXsString()
	{
		return new XsString(cyvotiadot_pc_sdkPINVOKE.XsByteArray_toXsString(swigCPtr), true);
	}

	public XsByteArray mid(uint start, uint count)
	{
		// The result owns its own native array, so disposing it does not touch this one.
		return new XsByteArray(cyvotiadot_pc_sdkPINVOKE.XsByteArray_mid(swigCPtr, start, count), true);
	}

}
}
