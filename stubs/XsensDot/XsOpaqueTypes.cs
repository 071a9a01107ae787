// Stand-in for the Xsens DOT PC SDK native library (cyvotiadot_pc_sdk): bindings of the types that
// WelreLix only passes as pointers (elements of XsCanOutputConfigurationArray and
// XsSyncSettingArray, and the double pointer of XsVector3.assign). Nothing here makes one.
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class XsCanOutputConfiguration
{
	private HandleRef swigCPtr;

	internal XsCanOutputConfiguration(IntPtr cPtr, bool futureUse)
	{
		swigCPtr = new HandleRef(this, cPtr);
	}

	internal static HandleRef getCPtr(XsCanOutputConfiguration obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}
}

public class XsSyncSetting
{
	private HandleRef swigCPtr;

	internal XsSyncSetting(IntPtr cPtr, bool futureUse)
	{
		swigCPtr = new HandleRef(this, cPtr);
	}

	internal static HandleRef getCPtr(XsSyncSetting obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}
}

public class SWIGTYPE_p_double
{
	private HandleRef swigCPtr;

	internal SWIGTYPE_p_double(IntPtr cPtr, bool futureUse)
	{
		swigCPtr = new HandleRef(this, cPtr);
	}

	internal static HandleRef getCPtr(SWIGTYPE_p_double obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}
}

}
