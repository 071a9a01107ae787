// Stand-in for the Xsens DOT PC SDK native library (cyvotiadot_pc_sdk): the array base classes of
// WelreLix's arrays. The derived array deletes the native array (it clears swigCMemOwn before
// it calls the base), so a base only lets go of its pointer.
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class XsByteArrayImpl : IDisposable
{
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal XsByteArrayImpl(IntPtr cPtr, bool cMemoryOwn)
	{
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	~XsByteArrayImpl()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		// In this stub the base only drops its pointer, whatever swigCMemOwn holds, and takes no
		// lock. The SDK's binding calls the native delete when swigCMemOwn is still set.
		swigCPtr = new HandleRef(null, IntPtr.Zero);
	}
}

public class XsCanOutputConfigurationArrayImpl : IDisposable
{
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal XsCanOutputConfigurationArrayImpl(IntPtr cPtr, bool cMemoryOwn)
	{
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	~XsCanOutputConfigurationArrayImpl()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		swigCPtr = new HandleRef(null, IntPtr.Zero);
	}
}

public class XsDataPacketPtrArrayImpl : IDisposable
{
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal XsDataPacketPtrArrayImpl(IntPtr cPtr, bool cMemoryOwn)
	{
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	~XsDataPacketPtrArrayImpl()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		swigCPtr = new HandleRef(null, IntPtr.Zero);
	}
}

public class XsDeviceIdArrayImpl : IDisposable
{
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal XsDeviceIdArrayImpl(IntPtr cPtr, bool cMemoryOwn)
	{
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	~XsDeviceIdArrayImpl()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		swigCPtr = new HandleRef(null, IntPtr.Zero);
	}
}

public class XsDotDevicePtrArrayImpl : IDisposable
{
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal XsDotDevicePtrArrayImpl(IntPtr cPtr, bool cMemoryOwn)
	{
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	~XsDotDevicePtrArrayImpl()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		swigCPtr = new HandleRef(null, IntPtr.Zero);
	}
}

public class XsIntArrayImpl : IDisposable
{
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal XsIntArrayImpl(IntPtr cPtr, bool cMemoryOwn)
	{
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	~XsIntArrayImpl()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		swigCPtr = new HandleRef(null, IntPtr.Zero);
	}

	public void push_back(int value)
	{
		cyvotiadot_pc_sdkPINVOKE.XsIntArrayImpl_push_back(swigCPtr, value);
	}
}

public class XsSyncSettingArrayImpl : IDisposable
{
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal XsSyncSettingArrayImpl(IntPtr cPtr, bool cMemoryOwn)
	{
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	~XsSyncSettingArrayImpl()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		swigCPtr = new HandleRef(null, IntPtr.Zero);
	}
}

}
