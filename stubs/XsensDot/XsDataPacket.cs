// Stand-in for the Xsens DOT PC SDK native library (cyvotiadot_pc_sdk): binding of XsDataPacket,
// one sample of a device, live or exported.
namespace WelreLix
{

using System;
using System.Runtime.InteropServices;

public class XsDataPacket : IDisposable
{
	private HandleRef swigCPtr;
	protected bool swigCMemOwn;

	internal XsDataPacket(IntPtr cPtr, bool cMemoryOwn)
	{
		swigCMemOwn = cMemoryOwn;
		swigCPtr = new HandleRef(this, cPtr);
	}

	internal static HandleRef getCPtr(XsDataPacket obj)
	{
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	}

	~XsDataPacket()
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
		lock(this)
		{
			if(swigCPtr.Handle != IntPtr.Zero)
			{
				if(swigCMemOwn)
				{
					swigCMemOwn = false;
					cyvotiadot_pc_sdkPINVOKE.delete_XsDataPacket(swigCPtr);
				}
				swigCPtr = new HandleRef(null, IntPtr.Zero);
			}
		}
	}

	public XsDataPacket() : this(cyvotiadot_pc_sdkPINVOKE.new_XsDataPacket__SWIG_0(), true)
	{
	}

	public XsDataPacket(XsDataPacket other) : this(cyvotiadot_pc_sdkPINVOKE.new_XsDataPacket__SWIG_1(XsDataPacket.getCPtr(other)), true)
	{
		if(cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Pending)
			throw cyvotiadot_pc_sdkPINVOKE.SWIGPendingException.Retrieve();
	}

	public bool containsOrientation()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDataPacket_containsOrientation(swigCPtr);
	}

	public bool containsCalibratedGyroscopeData()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDataPacket_containsCalibratedGyroscopeData(swigCPtr);
	}

	public bool containsCalibratedAcceleration()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDataPacket_containsCalibratedAcceleration(swigCPtr);
	}

	/// <summary>
	/// An empty vector when the packet has no acceleration.
	/// </summary>
	public XsVector calibratedAcceleration()
	{
		return new XsVector(cyvotiadot_pc_sdkPINVOKE.XsDataPacket_calibratedAcceleration(swigCPtr), true);
	}

	public XsVector calibratedGyroscopeData()
	{
		return new XsVector(cyvotiadot_pc_sdkPINVOKE.XsDataPacket_calibratedGyroscopeData(swigCPtr), true);
	}

	/// <summary>
	/// All zeros when the packet has no orientation.
	/// </summary>
	public XsQuaternion orientationQuaternion()
	{
		return new XsQuaternion(cyvotiadot_pc_sdkPINVOKE.XsDataPacket_orientationQuaternion(swigCPtr), true);
	}

	/// <summary>
	/// The device's sample clock in microseconds; 0 when the packet has no time.
	/// </summary>
	public uint sampleTimeFine()
	{
		return cyvotiadot_pc_sdkPINVOKE.XsDataPacket_sampleTimeFine(swigCPtr);
	}
}

}
