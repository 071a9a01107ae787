// Stand-in for the Xsens DOT PC SDK native library (cyvotiadot_pc_sdk): the functions that the
// bindings call, managed instead of native. A native object is a managed object kept in a handle
// table, and a pointer is its handle. The devices and the connection manager are in
// XsDotStandIn.cs; these functions hand on to them.
namespace WelreLix
{

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Device = XsDotStandIn.Device;
using Manager = XsDotStandIn.Manager;
using Packet = XsDotStandIn.Packet;
using Port = XsDotStandIn.Port;

/// <summary>
/// Every function resolves its pointer arguments through one locked table. Self resolves the object
/// a method is called on, Ref resolves objects passed by reference, and Keep returns each result
/// under a new handle. Arrays are NArray lists, vectors and quaternions are double arrays, strings
/// and versions are .NET strings, and device ids are ulongs. So any getter that returns an object
/// gives a fresh handle instead of the stored one.
/// </summary>
internal static class cyvotiadot_pc_sdkPINVOKE
{
	/// <summary>
	/// An error of a call whose wrapper checks for it afterwards, one a thread, as the native
	/// library leaves it.
	/// </summary>
	internal class SWIGPendingException
	{
		[ThreadStatic]
		private static Exception pending;

		public static bool Pending => pending != null;

		/// <summary>
		/// A second error set while one is pending is dropped and the first is kept. SWIG's own Set
		/// instead throws an ApplicationException about the missed one.
		/// </summary>
		public static void Set(Exception e)
		{
			pending = pending ?? e;
		}

		public static Exception Retrieve()
		{
			Exception e = pending;
			pending = null;
			return e;
		}
	}

	/// <summary>
	/// A native array. Its elements are values that are never changed in place (boxed numbers,
	/// pointers, records without members), so copying the list copies the array.
	/// </summary>
	internal sealed class NArray
	{
		internal readonly List<object> Items;
		// The pointer to the first element, made when data() is first asked for.
		internal IntPtr Data;

		internal NArray(IEnumerable<object> items)
		{
			Items = new List<object>(items);
		}
	}

	private static readonly Dictionary<IntPtr, object> table = new Dictionary<IntPtr, object>();
	private static long lastHandle;
	private static IntPtr zero3;
	// The element of XsCanOutputConfigurationArray and XsSyncSettingArray: nothing reads them.
	private static readonly object record = new object();

	/// <summary>
	/// Makes a native object: a new handle to o.
	/// </summary>
	internal static IntPtr Keep(object o)
	{
		lock(table)
		{
			// Handles count up from 1 and are never reused, so a freed pointer finds nothing
			// instead of a later object, and IntPtr.Zero is never a handle. Native addresses, by
			// contrast, can be handed out again after a delete.
			IntPtr h = new IntPtr(++lastHandle);
			table.Add(h, o);
			return h;
		}
	}

	internal static object Find(IntPtr h)
	{
		lock(table)
		{
			table.TryGetValue(h, out object o);
			return o;
		}
	}

	/// <summary>
	/// Deletes a native object. The shared zero3 is never deleted; an array takes its data pointer.
	/// </summary>
	internal static void Free(IntPtr h)
	{
		lock(table)
		{
			if(h == zero3)
				return;
			if(table.TryGetValue(h, out object o) && o is NArray a && a.Data != IntPtr.Zero)
				table.Remove(a.Data);
			table.Remove(h);
		}
	}

	private static void Free(HandleRef h)
	{
		Free(h.Handle);
	}

	/// <summary>
	/// The object a method is called on.
	/// </summary>
	private static T Self<T>(HandleRef self)
	{
		// A freed or null pointer throws ObjectDisposedException here at once, while the SDK's
		// generated wrappers pass the pointer they are called on to native code unchecked.
		return Find(self.Handle) is T o ? o : throw new ObjectDisposedException(typeof(T).Name, "No native object at this pointer.");
	}

	/// <summary>
	/// An object passed by reference. A null or dead pointer leaves a pending exception.
	/// </summary>
	private static T Ref<T>(HandleRef arg, string type)
	{
		if(Find(arg.Handle) is T o)
			return o;
		SWIGPendingException.Set(new ArgumentNullException(type, type + " const & is null or deleted"));
		return default(T);
	}

	/// <summary>
	/// A new array of sz elements read at src: an array's data, a single element object, or null
	/// for blank elements.
	/// </summary>
	private static IntPtr NewArray(object blank, uint sz, HandleRef src)
	{
		object o = Find(src.Handle);
		List<object> from = o == null ? null : (o as NArray)?.Items ?? new List<object> { o };
		if(from != null && from.Count < sz)
			throw new ArgumentOutOfRangeException(nameof(sz), "The source holds fewer elements.");
		return Keep(new NArray(Enumerable.Range(0, (int)sz).Select(i => from == null ? blank : from[i])));
	}

	private static IntPtr NewArray(object blank, uint sz)
	{
		return NewArray(blank, sz, new HandleRef(null, IntPtr.Zero));
	}

	private static IntPtr CopyArray(HandleRef other, string type)
	{
		NArray a = Ref<NArray>(other, type);
		return a == null ? IntPtr.Zero : Keep(new NArray(a.Items));
	}

	// XsByteArray
	internal static IntPtr XsByteArray_SWIGUpcast(IntPtr p) => p;
	internal static void delete_XsByteArray(HandleRef self) => Free(self);
	internal static IntPtr new_XsByteArray__SWIG_0(uint sz, HandleRef src) => NewArray((byte)0, sz, src);
	internal static IntPtr new_XsByteArray__SWIG_1(uint sz) => NewArray((byte)0, sz);
	internal static IntPtr new_XsByteArray__SWIG_2() => NewArray((byte)0, 0);
	internal static IntPtr new_XsByteArray__SWIG_3(HandleRef other) => CopyArray(other, "XsByteArray");
	/// <summary>
	/// flags is ignored, and the elements are always copied from ref_ (or blank when ref_ is null).
	/// The SDK's by-reference constructor can instead use the caller's memory in place.
	/// </summary>
	internal static IntPtr new_XsByteArray__SWIG_4(HandleRef ref_, uint sz, int flags) => NewArray((byte)0, sz, ref_);

	internal static IntPtr new_XsByteArray__SWIG_5(HandleRef src)
	{
		string s = Ref<string>(src, "XsString");
		return s == null ? IntPtr.Zero : Keep(new NArray(Encoding.UTF8.GetBytes(s).Cast<object>()));
	}

	internal static IntPtr XsByteArray_data__SWIG_0(HandleRef self)
	{
		NArray a = Self<NArray>(self);
		lock(a)
		{
			if(a.Items.Count == 0)
				return IntPtr.Zero;
			// The data pointer is a second handle to this same NArray, not the address of its
			// first byte, so Marshal cannot read bytes through it as it could a native pointer. It
			// is made once and removed by Free along with the array.
			if(a.Data == IntPtr.Zero)
				a.Data = Keep(a);
			return a.Data;
		}
	}

	internal static IntPtr XsByteArray_toXsString(HandleRef self) => Keep(Encoding.UTF8.GetString(Self<NArray>(self).Items.Cast<byte>().ToArray()));

	/// <summary>
	/// The elements from start on, count at most; empty when start is past the end.
	/// </summary>
	internal static IntPtr XsByteArray_mid(HandleRef self, uint start, uint count)
	{
		List<object> items = Self<NArray>(self).Items;
		int from = (int)Math.Min(start, (uint)items.Count);
		return Keep(new NArray(items.GetRange(from, (int)Math.Min(count, (uint)(items.Count - from)))));
	}

	// XsCanOutputConfigurationArray
	internal static IntPtr XsCanOutputConfigurationArray_SWIGUpcast(IntPtr p) => p;
	internal static void delete_XsCanOutputConfigurationArray(HandleRef self) => Free(self);
	internal static IntPtr new_XsCanOutputConfigurationArray__SWIG_0(uint sz, HandleRef src) => NewArray(record, sz, src);
	internal static IntPtr new_XsCanOutputConfigurationArray__SWIG_1(uint sz) => NewArray(record, sz);
	internal static IntPtr new_XsCanOutputConfigurationArray__SWIG_2() => NewArray(record, 0);
	internal static IntPtr new_XsCanOutputConfigurationArray__SWIG_3(HandleRef other) => CopyArray(other, "XsCanOutputConfigurationArray");
	internal static IntPtr new_XsCanOutputConfigurationArray__SWIG_4(HandleRef ref_, uint sz, int flags) => NewArray(record, sz, ref_);

	// XsDataPacketPtrArray
	internal static IntPtr XsDataPacketPtrArray_SWIGUpcast(IntPtr p) => p;
	internal static void delete_XsDataPacketPtrArray(HandleRef self) => Free(self);
	internal static IntPtr new_XsDataPacketPtrArray__SWIG_0(uint sz, HandleRef src) => NewArray(IntPtr.Zero, sz, src);
	internal static IntPtr new_XsDataPacketPtrArray__SWIG_1(uint sz) => NewArray(IntPtr.Zero, sz);
	internal static IntPtr new_XsDataPacketPtrArray__SWIG_2() => NewArray(IntPtr.Zero, 0);
	internal static IntPtr new_XsDataPacketPtrArray__SWIG_3(HandleRef other) => CopyArray(other, "XsDataPacketPtrArray");
	internal static IntPtr new_XsDataPacketPtrArray__SWIG_4(HandleRef ref_, uint sz, int flags) => NewArray(IntPtr.Zero, sz, ref_);

	// XsDeviceIdArray
	internal static IntPtr XsDeviceIdArray_SWIGUpcast(IntPtr p) => p;
	internal static void delete_XsDeviceIdArray(HandleRef self) => Free(self);
	internal static IntPtr new_XsDeviceIdArray__SWIG_0(uint sz, HandleRef src) => NewArray(0UL, sz, src);
	internal static IntPtr new_XsDeviceIdArray__SWIG_1(uint sz) => NewArray(0UL, sz);
	internal static IntPtr new_XsDeviceIdArray__SWIG_2() => NewArray(0UL, 0);
	internal static IntPtr new_XsDeviceIdArray__SWIG_3(HandleRef other) => CopyArray(other, "XsDeviceIdArray");
	internal static IntPtr new_XsDeviceIdArray__SWIG_4(HandleRef ref_, uint sz, int flags) => NewArray(0UL, sz, ref_);

	// XsDotDevicePtrArray
	internal static IntPtr XsDotDevicePtrArray_SWIGUpcast(IntPtr p) => p;
	internal static void delete_XsDotDevicePtrArray(HandleRef self) => Free(self);
	internal static IntPtr new_XsDotDevicePtrArray__SWIG_0(uint sz, HandleRef src) => NewArray(IntPtr.Zero, sz, src);
	internal static IntPtr new_XsDotDevicePtrArray__SWIG_1(uint sz) => NewArray(IntPtr.Zero, sz);
	internal static IntPtr new_XsDotDevicePtrArray__SWIG_2() => NewArray(IntPtr.Zero, 0);
	internal static IntPtr new_XsDotDevicePtrArray__SWIG_3(HandleRef other) => CopyArray(other, "XsDotDevicePtrArray");
	internal static IntPtr new_XsDotDevicePtrArray__SWIG_4(HandleRef ref_, uint sz, int flags) => NewArray(IntPtr.Zero, sz, ref_);

	// XsIntArray
	internal static IntPtr XsIntArray_SWIGUpcast(IntPtr p) => p;
	internal static void delete_XsIntArray(HandleRef self) => Free(self);
	internal static IntPtr new_XsIntArray__SWIG_0(uint sz, HandleRef src) => NewArray(0, sz, src);
	internal static IntPtr new_XsIntArray__SWIG_1(uint sz) => NewArray(0, sz);
	internal static IntPtr new_XsIntArray__SWIG_2() => NewArray(0, 0);
	internal static IntPtr new_XsIntArray__SWIG_3(HandleRef other) => CopyArray(other, "XsIntArray");
	internal static IntPtr new_XsIntArray__SWIG_4(HandleRef ref_, uint sz, int flags) => NewArray(0, sz, ref_);
	internal static void XsIntArrayImpl_push_back(HandleRef self, int value) => Self<NArray>(self).Items.Add(value);

	// XsSyncSettingArray
	internal static IntPtr XsSyncSettingArray_SWIGUpcast(IntPtr p) => p;
	internal static void delete_XsSyncSettingArray(HandleRef self) => Free(self);
	internal static IntPtr new_XsSyncSettingArray__SWIG_0(uint sz, HandleRef src) => NewArray(record, sz, src);
	internal static IntPtr new_XsSyncSettingArray__SWIG_1(uint sz) => NewArray(record, sz);
	internal static IntPtr new_XsSyncSettingArray__SWIG_2() => NewArray(record, 0);
	internal static IntPtr new_XsSyncSettingArray__SWIG_3(HandleRef other) => CopyArray(other, "XsSyncSettingArray");
	internal static IntPtr new_XsSyncSettingArray__SWIG_4(HandleRef ref_, uint sz, int flags) => NewArray(record, sz, ref_);

	// XsVector and XsVector3: a double[] (3 long for XsVector3).
	internal static void delete_XsVector(HandleRef self) => Free(self);
	internal static double XsVector_value(HandleRef self, uint i) => Self<double[]>(self)[i];
	internal static IntPtr XsVector3_SWIGUpcast(IntPtr p) => p;
	internal static void delete_XsVector3(HandleRef self) => Free(self);
	internal static IntPtr new_XsVector3__SWIG_0() => Keep(new double[3]);
	internal static IntPtr new_XsVector3__SWIG_1(HandleRef other) => CopyVector(other, "XsVector3");
	internal static IntPtr new_XsVector3__SWIG_2(HandleRef other) => CopyVector(other, "XsVector");
	internal static IntPtr new_XsVector3__SWIG_3(double x, double y, double z) => Keep(new[] { x, y, z });

	private static IntPtr CopyVector(HandleRef other, string type)
	{
		double[] v = Ref<double[]>(other, type);
		if(v != null && v.Length != 3)
			SWIGPendingException.Set(new ArgumentException("An XsVector3 is made from 3 values, not " + v.Length + ".", type));
		return v == null || v.Length != 3 ? IntPtr.Zero : Keep(v.Clone());
	}

	internal static IntPtr XsVector3_zero3()
	{
		lock(table)
		{
			if(zero3 == IntPtr.Zero)
				zero3 = Keep(new double[3]);
			return zero3;
		}
	}

	private static void Assign(HandleRef self, double[] values)
	{
		if(self.Handle == zero3)
			throw new InvalidOperationException("zero3 is shared and cannot be assigned.");
		values.CopyTo(Self<double[]>(self), 0);
	}

	internal static void XsVector3_assign__SWIG_0_0(HandleRef self, uint sz, HandleRef src)
	{
		if(sz != 3)
			throw new ArgumentOutOfRangeException(nameof(sz), "An XsVector3 holds 3 values.");
		object o = Find(src.Handle);
		double[] values = o as double[] ?? (o as NArray)?.Items.Take(3).Select(Convert.ToDouble).ToArray();
		if(values == null || values.Length < 3)
			throw new ArgumentException("No 3 doubles at this pointer.", nameof(src));
		Assign(self, values.Take(3).ToArray());
	}

	internal static void XsVector3_assign__SWIG_1(HandleRef self, double x, double y, double z) => Assign(self, new[] { x, y, z });

	// XsString and XsVersion: a string. XsDeviceId: a ulong. XsQuaternion: a double[] w, x, y, z.
	internal static IntPtr new_XsString(string src) => Keep(src ?? "");
	internal static void delete_XsString(HandleRef self) => Free(self);
	internal static string XsString_toString(HandleRef self) => Self<string>(self);
	internal static void delete_XsVersion(HandleRef self) => Free(self);
	internal static IntPtr XsVersion_toXsString(HandleRef self) => Keep(Self<string>(self));
	internal static void delete_XsDeviceId(HandleRef self) => Free(self);
	internal static IntPtr XsDeviceId_toXsString(HandleRef self) => Keep(Self<ulong>(self).ToString("X12"));
	internal static void delete_XsQuaternion(HandleRef self) => Free(self);
	internal static double XsQuaternion_w(HandleRef self) => Self<double[]>(self)[0];
	internal static double XsQuaternion_x(HandleRef self) => Self<double[]>(self)[1];
	internal static double XsQuaternion_y(HandleRef self) => Self<double[]>(self)[2];
	internal static double XsQuaternion_z(HandleRef self) => Self<double[]>(self)[3];

	// XsPortInfo and XsPortInfoArray (an NArray of Port).
	internal static void delete_XsPortInfo(HandleRef self) => Free(self);
	internal static IntPtr XsPortInfo_bluetoothAddress(HandleRef self) => Keep(Self<Port>(self).Address);
	internal static IntPtr XsPortInfo_portName(HandleRef self) => Keep(Self<Port>(self).PortName);
	internal static IntPtr XsPortInfo_deviceId(HandleRef self) => Keep(Self<Port>(self).Id);
	internal static void delete_XsPortInfoArray(HandleRef self) => Free(self);
	internal static uint XsPortInfoArray_size(HandleRef self) => (uint)Self<NArray>(self).Items.Count;
	internal static IntPtr XsPortInfoArray_at(HandleRef self, uint i) => Keep(Self<NArray>(self).Items[(int)i]);

	// XsDataPacket: a Packet, never changed once made, so a copy shares it.
	internal static IntPtr new_XsDataPacket__SWIG_0() => Keep(new Packet(null, null));
	internal static void delete_XsDataPacket(HandleRef self) => Free(self);
	internal static bool XsDataPacket_containsOrientation(HandleRef self) => Self<Packet>(self).Quaternion != null;
	internal static bool XsDataPacket_containsCalibratedGyroscopeData(HandleRef self) => Self<Packet>(self).Gyroscope != null;
	internal static bool XsDataPacket_containsCalibratedAcceleration(HandleRef self) => Self<Packet>(self).Acceleration != null;
	internal static IntPtr XsDataPacket_calibratedAcceleration(HandleRef self) => Keep(Self<Packet>(self).Acceleration?.Clone() ?? new double[0]);
	internal static IntPtr XsDataPacket_calibratedGyroscopeData(HandleRef self) => Keep(Self<Packet>(self).Gyroscope?.Clone() ?? new double[0]);
	internal static IntPtr XsDataPacket_orientationQuaternion(HandleRef self) => Keep(Self<Packet>(self).Quaternion?.Clone() ?? new double[4]);
	internal static uint XsDataPacket_sampleTimeFine(HandleRef self) => Self<Packet>(self).Time ?? 0;

	internal static IntPtr new_XsDataPacket__SWIG_1(HandleRef other)
	{
		Packet p = Ref<Packet>(other, "XsDataPacket");
		return p == null ? IntPtr.Zero : Keep(p);
	}

	// XsDotCallback: the handle leads to the binding object, whose SwigDirector methods are called.
	internal static IntPtr new_XsDotCallback() => Keep(new object());
	internal static void delete_XsDotCallback(HandleRef self) => Free(self);

	internal static void XsDotCallback_director_connect(HandleRef self)
	{
		// The placeholder object under this handle is replaced by the C# wrapper itself, so the
		// manager reaches the wrapper through the handle. SWIG's director_connect instead hands
		// native code a set of delegates.
		lock(table)
			table[self.Handle] = self.Wrapper;
	}

	// XsDotConnectionManager: a Manager.
	internal static IntPtr new_XsDotConnectionManager() => Keep(new Manager());
	internal static bool XsDotConnectionManager_enableDeviceDetection(HandleRef self) => Self<Manager>(self).EnableDetection();
	internal static void XsDotConnectionManager_disableDeviceDetection(HandleRef self) => Self<Manager>(self).DisableDetection();
	internal static int XsDotConnectionManager_lastResult(HandleRef self) => (int)Self<Manager>(self).LastResult;
	internal static IntPtr XsDotConnectionManager_lastResultText(HandleRef self) => Keep(Self<Manager>(self).LastResultText);
	internal static IntPtr XsDotConnectionManager_device(HandleRef self, HandleRef deviceId) => Self<Manager>(self).Opened(Ref<ulong>(deviceId, "XsDeviceId"), false);
	internal static IntPtr XsDotConnectionManager_usbDevice(HandleRef self, HandleRef deviceId) => Self<Manager>(self).Opened(Ref<ulong>(deviceId, "XsDeviceId"), true);
	internal static IntPtr XsDotConnectionManager_detectUsbDevices(HandleRef self) => Keep(new NArray(Self<Manager>(self).DetectUsb()));

	internal static void delete_XsDotConnectionManager(HandleRef self)
	{
		Self<Manager>(self).Destroy();
		Free(self);
	}

	internal static void XsDotConnectionManager_addXsDotCallbackHandler(HandleRef self, HandleRef callback)
	{
		if(Ref<XsDotCallback>(callback, "XsDotCallback") != null)
			Self<Manager>(self).AddCallback(callback.Handle);
	}

	internal static bool XsDotConnectionManager_openPort(HandleRef self, HandleRef portInfo)
	{
		Port port = Ref<Port>(portInfo, "XsPortInfo");
		return port != null && Self<Manager>(self).OpenPort(port);
	}

	internal static void XsDotConnectionManager_closePort(HandleRef self, HandleRef portInfo)
	{
		Port port = Ref<Port>(portInfo, "XsPortInfo");
		if(port != null)
			Self<Manager>(self).ClosePort(port);
	}

	// XsDotDevice and XsDotUsbDevice: a Device; the Bluetooth and the USB side of it.
	internal static void delete_XsDotDevice(HandleRef self) => Free(self);
	internal static IntPtr XsDotDevice_portInfo(HandleRef self) => Keep(Self<Device>(self).BlePort);
	internal static IntPtr XsDotDevice_bluetoothAddress(HandleRef self) => Keep(Self<Device>(self).Address);
	internal static IntPtr XsDotDevice_deviceTagName(HandleRef self) => Keep(Self<Device>(self).Tag);
	internal static IntPtr XsDotDevice_deviceId(HandleRef self) => Keep(Self<Device>(self).BlePort.Id);
	internal static int XsDotDevice_deviceState(HandleRef self) => (int)Self<Device>(self).State;
	internal static bool XsDotDevice_setOutputRate(HandleRef self, ushort rate) => Self<Device>(self).SetOutputRate(rate);
	/// <summary>
	/// Both timeouts are ignored and the result is only IsOpen(false), while the SDK passes the
	/// options on to the sensor.
	/// </summary>
	internal static bool XsDotDevice_setPowerSavingOptions(HandleRef self, int powerOffTimeout, int radioOffTimeout) => Self<Device>(self).IsOpen(false);
	/// <summary>
	/// mode is ignored here, while the SDK starts measuring in the payload mode it is given.
	/// </summary>
	internal static bool XsDotDevice_startMeasurement(HandleRef self, int mode) => Self<Device>(self).StartMeasurement();
	internal static bool XsDotDevice_stopMeasurement(HandleRef self) => Self<Device>(self).StopMeasurement();
	internal static bool XsDotDevice_startRecording(HandleRef self) => Self<Device>(self).StartRecording(-1);
	internal static bool XsDotDevice_startTimedRecording(HandleRef self, int seconds) => seconds > 0 && Self<Device>(self).StartRecording(seconds);
	internal static bool XsDotDevice_stopRecording(HandleRef self) => Self<Device>(self).StopRecording();
	internal static bool XsDotDevice_resetOrientation(HandleRef self, int method) => Self<Device>(self).ResetOrientation((XsResetMethod)method);
	internal static int XsDotDevice_recordingCount(HandleRef self) => Self<Device>(self).RecordingCount(false);
	internal static bool XsDotDevice_getRecordingInfo(HandleRef self, int index) => Self<Device>(self).HasRecording(false, index);
	internal static bool XsDotDevice_selectExportData(HandleRef self, HandleRef fields) => SelectExportData(self, fields, false);
	internal static bool XsDotDevice_startExportRecording(HandleRef self, int index) => Self<Device>(self).StartExport(false, index);
	internal static bool XsDotDevice_stopExportRecording(HandleRef self) => Self<Device>(self).StopExport(false);
	internal static bool XsDotDevice_eraseFlash(HandleRef self) => Self<Device>(self).EraseFlash();
	/// <summary>
	/// This only reports IsOpen(false); no sensor is signalled, unlike the SDK's identify.
	/// </summary>
	internal static bool XsDotDevice_identify(HandleRef self) => Self<Device>(self).IsOpen(false);
	internal static int XsDotDevice_batteryLevel(HandleRef self) => Self<Device>(self).Battery;
	internal static uint XsDotDevice_usedFlashSizeTotal(HandleRef self) => Self<Device>(self).UsedFlash;
	internal static IntPtr XsDotDevice_hardwareVersion(HandleRef self) => Keep(Self<Device>(self).HardwareVersion);
	internal static IntPtr XsDotDevice_firmwareVersion(HandleRef self) => Keep(Self<Device>(self).FirmwareVersion);
	internal static void delete_XsDotUsbDevice(HandleRef self) => Free(self);
	internal static IntPtr XsDotUsbDevice_portInfo(HandleRef self) => Keep(Self<Device>(self).UsbPort);
	internal static IntPtr XsDotUsbDevice_portName(HandleRef self) => Keep(Self<Device>(self).UsbPort.PortName);
	internal static IntPtr XsDotUsbDevice_bluetoothAddress(HandleRef self) => Keep(Self<Device>(self).Address);
	internal static IntPtr XsDotUsbDevice_deviceId(HandleRef self) => Keep(Self<Device>(self).UsbPort.Id);
	internal static int XsDotUsbDevice_deviceState(HandleRef self) => (int)Self<Device>(self).State;
	internal static int XsDotUsbDevice_recordingCount(HandleRef self) => Self<Device>(self).RecordingCount(true);
	internal static bool XsDotUsbDevice_getRecordingInfo(HandleRef self, int index) => Self<Device>(self).HasRecording(true, index);
	internal static bool XsDotUsbDevice_selectExportData(HandleRef self, HandleRef fields) => SelectExportData(self, fields, true);
	internal static bool XsDotUsbDevice_startExportRecording(HandleRef self, int index) => Self<Device>(self).StartExport(true, index);
	internal static bool XsDotUsbDevice_stopExportRecording(HandleRef self) => Self<Device>(self).StopExport(true);

	internal static IntPtr new_XsDotDevice(HandleRef other) => CopyDevice(other, "XsDotDevice");
	internal static IntPtr new_XsDotUsbDevice(HandleRef other) => CopyDevice(other, "XsDotUsbDevice");

	/// <summary>
	/// A copy of a device object is another handle to the same device.
	/// </summary>
	private static IntPtr CopyDevice(HandleRef other, string type)
	{
		Device d = Ref<Device>(other, type);
		return d == null ? IntPtr.Zero : Keep(d);
	}

	internal static bool XsDotDevice_setOnboardFilterProfile(HandleRef self, HandleRef profile)
	{
		string name = Ref<string>(profile, "XsString");
		return name != null && Self<Device>(self).SetFilterProfile(name);
	}

	private static bool SelectExportData(HandleRef self, HandleRef fields, bool usb)
	{
		NArray a = Ref<NArray>(fields, "XsIntArray");
		return a != null && Self<Device>(self).SelectExportData(usb, a.Items.Cast<int>().ToArray());
	}
}

}
