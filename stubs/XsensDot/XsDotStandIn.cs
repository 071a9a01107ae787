// Stand-in for the Xsens DOT PC SDK native library (cyvotiadot_pc_sdk): the sensors and the
// connection manager behind the bindings. The sensors come from the file named in the
// environment variable XSDOT_DEVICES, one sensor a line, its fields separated by commas:
//   Bluetooth address, tag name, battery level (0-100), hardware version, firmware version,
//   USB port name or none, samples file (a path relative to the devices file, or absolute)
// The samples file has one sample a line, ten numbers separated by commas: orientation
// quaternion w,x,y,z, acceleration x,y,z, angular velocity x,y,z. In both files blank lines and
// lines starting with # are skipped.
namespace WelreLix
{

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using PINVOKE = cyvotiadot_pc_sdkPINVOKE;

internal static class XsDotStandIn
{
	private static readonly object loading = new object();
	private static List<Device> devices;

	internal static IEnumerable<Device> Devices => devices ?? Enumerable.Empty<Device>();

	/// <summary>
	/// Reads the devices file, once it has been read well; the devices then live as long as the
	/// program. On failure, code and why tell what is wrong.
	/// </summary>
	internal static bool Load(out XsResultValue code, out string why)
	{
		code = XsResultValue.XRV_OK;
		why = "";
		lock(loading)
		{
			if(devices != null)
				return true;
			string path = Environment.GetEnvironmentVariable("XSDOT_DEVICES");
			try
			{
				if(string.IsNullOrEmpty(path))
					throw new FileNotFoundException("The environment variable XSDOT_DEVICES names no devices file.");
				devices = Read(path);
				return true;
			}
			catch(IOException e)
			{
				code = XsResultValue.XRV_NOFILE;
				why = e.Message;
			}
			catch(FormatException e)
			{
				code = XsResultValue.XRV_DATAFORMAT;
				why = e.Message;
			}
			return false;
		}
	}

	private static List<Device> Read(string path)
	{
		var read = new List<Device>();
		foreach(var line in Lines(path))
		{
			string[] f = line.Value.Split(',').Select(s => s.Trim()).ToArray();
			if(f.Length != 7)
				throw new FormatException(line.Key + ": 7 fields expected, not " + f.Length + ".");
			string hex = new string(f[0].Where(Uri.IsHexDigit).ToArray());
			if(hex.Length == 0 || hex.Length > 16 || read.Any(d => d.Address == f[0]))
				throw new FormatException(line.Key + ": the address must be new and hold 1 to 16 hex digits.");
			if(!int.TryParse(f[2], out int battery) || battery < 0 || battery > 100)
				throw new FormatException(line.Key + ": the battery level must be 0 to 100.");
			string samples = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), f[6]);
			read.Add(new Device(f[0], f[1], battery, f[3], f[4], f[5] == "none" ? null : f[5], ulong.Parse(hex, NumberStyles.HexNumber), ReadSamples(samples)));
		}
		return read;
	}

	private static double[][] ReadSamples(string path)
	{
		var read = new List<double[]>();
		foreach(var line in Lines(path))
		{
			string[] f = line.Value.Split(',');
			double[] sample = new double[f.Length];
			if(f.Length != 10 || !f.Select((s, i) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out sample[i])).All(ok => ok))
				throw new FormatException(line.Key + ": 10 numbers expected.");
			read.Add(sample);
		}
		if(read.Count == 0)
			throw new FormatException(path + " holds no sample.");
		return read.ToArray();
	}

	/// <summary>
	/// The lines that are not blank or comments, each with "path:number" for the messages.
	/// </summary>
	private static IEnumerable<KeyValuePair<string, string>> Lines(string path)
	{
		string[] lines = File.ReadAllLines(path);
		for(int i = 0; i < lines.Length; i++)
		{
			if(lines[i].Trim().Length > 0 && !lines[i].TrimStart().StartsWith("#"))
				yield return new KeyValuePair<string, string>(path + ":" + (i + 1), lines[i]);
		}
	}

	internal static Device Find(Port port)
	{
		return Devices.FirstOrDefault(d => d.Address == port.Address && (port.PortName == "" || port.PortName == d.UsbPort?.PortName));
	}

	/// <summary>
	/// Where a device can be reached: over Bluetooth (no port name) or its USB port.
	/// </summary>
	internal sealed class Port
	{
		internal readonly string Address, PortName;
		internal readonly ulong Id;

		internal Port(string address, string portName, ulong id)
		{
			Address = address;
			PortName = portName;
			Id = id;
		}
	}

	/// <summary>
	/// A data packet; null fields are not in it. It is never changed once made.
	/// </summary>
	internal sealed class Packet
	{
		internal readonly uint? Time;
		internal readonly double[] Quaternion, Acceleration, Gyroscope;

		/// <summary>
		/// From a sample (time, quaternion, acceleration, angular velocity), with the fields of
		/// XsRecordingExportDataField that are asked for; null asks for all.
		/// </summary>
		internal Packet(double[] sample, int[] fields)
		{
			if(sample == null)
				return;
			Func<int, bool> has = field => fields == null || fields.Contains(field);
			Time = has(XsRecordingExportDataField.RecordingData_Timestamp) ? (uint?)sample[0] : null;
			Quaternion = has(XsRecordingExportDataField.RecordingData_Quaternion) ? sample.Skip(1).Take(4).ToArray() : null;
			Acceleration = has(XsRecordingExportDataField.RecordingData_Acceleration) ? sample.Skip(5).Take(3).ToArray() : null;
			Gyroscope = has(XsRecordingExportDataField.RecordingData_AngularVelocity) ? sample.Skip(8).Take(3).ToArray() : null;
		}
	}

	/// <summary>
	/// A sensor. Its samples are the file's, in turn and over again, at its output rate, while it
	/// measures or records; its flash keeps the recordings until erased.
	/// </summary>
	internal sealed class Device
	{
		// Bytes of flash that one stored sample takes: the time and ten 4-byte numbers.
		private const int SampleBytes = 44;
		// Milliseconds a packet takes to export over Bluetooth and over USB, and before the first.
		private const double BleExportMillis = 2, UsbExportMillis = 0.5, ExportStartMillis = 20;

		internal readonly string Address, Tag, HardwareVersion, FirmwareVersion;
		internal readonly int Battery;
		internal readonly Port BlePort, UsbPort;
		private readonly double[][] samples;
		// The managers that have it open over Bluetooth and over USB.
		internal Manager Ble, Usb;
		// Each recording: its samples of time, quaternion, acceleration, angular velocity.
		private readonly List<List<double[]>> flash = new List<List<double[]>>();
		private bool measuring, recording, pumping, exporting, exportUsb;
		private volatile bool stopExport;
		// Samples left to record in a timed recording; negative when not timed.
		private int recordLeft;
		private ushort rate = 60;
		private int next;
		private uint clock;
		private double[] heading = { 1, 0, 0, 0 };
		private int[] exportFields;

		internal Device(string address, string tag, int battery, string hardware, string firmware, string usbPort, ulong id, double[][] samples)
		{
			Address = address;
			Tag = tag;
			Battery = battery;
			HardwareVersion = hardware;
			FirmwareVersion = firmware;
			BlePort = new Port(address, "", id);
			UsbPort = usbPort == null ? null : new Port(address, usbPort, id);
			this.samples = samples;
		}

		internal XsDeviceState State => recording ? XsDeviceState.XDS_Recording : measuring ? XsDeviceState.XDS_Measuring : XsDeviceState.XDS_Initial;

		internal bool IsOpen(bool usb) => (usb ? Usb : Ble) != null;

		internal uint UsedFlash
		{
			get
			{
				lock(this)
					return (uint)(flash.Sum(r => r.Count) * SampleBytes);
			}
		}

		/// <summary>
		/// Opens one side for a manager; false when another manager has it.
		/// </summary>
		internal bool Attach(Manager manager, bool usb)
		{
			lock(this)
			{
				if((usb ? Usb : Ble) != null && (usb ? Usb : Ble) != manager)
					return false;
				if(usb)
					Usb = manager;
				else
					Ble = manager;
				return true;
			}
		}

		/// <summary>
		/// Closes one side: its export ends, and Bluetooth takes the live stream with it. A
		/// recording goes on into flash until stopped or timed out.
		/// </summary>
		internal bool Detach(Manager manager, bool usb)
		{
			lock(this)
			{
				if((usb ? Usb : Ble) != manager)
					return false;
				if(exporting && exportUsb == usb)
					stopExport = true;
				if(usb)
				{
					Usb = null;
				}
				else
				{
					Ble = null;
					measuring = false;
				}
				return true;
			}
		}

		/// <summary>
		/// Makes a change of the measuring and recording flags, starts the sample pump when one is
		/// on, and tells the Bluetooth side's callbacks of a new state.
		/// </summary>
		private bool Change(Func<bool> change)
		{
			XsDeviceState old, now;
			bool done;
			Manager ble;
			lock(this)
			{
				old = State;
				done = Ble != null && change();
				now = State;
				ble = Ble;
				if((measuring || recording) && !pumping)
				{
					pumping = true;
					new Thread(Pump) { IsBackground = true, Name = "XsDot " + Address }.Start();
				}
			}
			if(now != old)
				ble?.RaiseState(this, now, old);
			return done;
		}

		internal bool StartMeasurement() => Change(() => measuring = true);

		internal bool StopMeasurement()
		{
			return Change(() =>
			{
				measuring = false;
				return true;
			});
		}

		internal bool StopRecording()
		{
			return Change(() =>
			{
				recording = false;
				return true;
			});
		}

		/// <summary>
		/// Starts a new recording in flash; seconds below 0 records until stopped.
		/// </summary>
		internal bool StartRecording(int seconds)
		{
			return Change(() =>
			{
				if(recording || exporting)
					return false;
				recording = true;
				recordLeft = seconds < 0 ? -1 : seconds * rate;
				flash.Add(new List<double[]>());
				return true;
			});
		}

		internal bool SetOutputRate(ushort value)
		{
			lock(this)
			{
				if(Ble == null || value == 0)
					return false;
				rate = value;
				return true;
			}
		}

		/// <summary>
		/// Takes the filter profiles the app knows (XsUtility.FilterProfile); the samples are the
		/// file's whatever the profile.
		/// </summary>
		internal bool SetFilterProfile(string profile) => IsOpen(false) && (profile == "General" || profile == "Dynamic");

		/// <summary>
		/// Heading: from now on the orientation is turned about the vertical so that the current
		/// heading (yaw) reads zero. Default alignment: the orientation is the file's again.
		/// </summary>
		internal bool ResetOrientation(XsResetMethod method)
		{
			lock(this)
			{
				if(Ble == null)
					return false;
				double[] q = samples[(next + samples.Length - 1) % samples.Length];
				double yaw = Math.Atan2(2 * (q[0] * q[3] + q[1] * q[2]), 1 - 2 * (q[2] * q[2] + q[3] * q[3]));
				heading = method == XsResetMethod.XRM_Heading ? new[] { Math.Cos(yaw / 2), 0, 0, -Math.Sin(yaw / 2) } : new double[] { 1, 0, 0, 0 };
				return true;
			}
		}

		/// <summary>
		/// Sends the samples while the device measures or records, each when its time comes.
		/// </summary>
		private void Pump()
		{
			Stopwatch watch = Stopwatch.StartNew();
			double due = 0;
			while(true)
			{
				lock(this)
				{
					if(!measuring && !recording)
					{
						pumping = false;
						return;
					}
					due += 1000.0 / rate;
				}
				int wait = (int)(due - watch.Elapsed.TotalMilliseconds);
				if(wait > 0)
					Thread.Sleep(wait);
				XsDeviceState old, now;
				double[] sample;
				bool live;
				Manager ble;
				lock(this)
				{
					if(!measuring && !recording)
						continue;
					old = State;
					sample = NextSample();
					if(recording)
					{
						flash[flash.Count - 1].Add(sample);
						if(recordLeft > 0 && --recordLeft == 0)
							recording = false;
					}
					now = State;
					live = measuring;
					ble = Ble;
				}
				if(live)
					ble?.RaiseLive(this, sample);
				if(now != old)
					ble?.RaiseState(this, now, old);
			}
		}

		/// <summary>
		/// The next sample of the file, turned by the heading reset, at the next tick of the
		/// device's clock (microseconds).
		/// </summary>
		private double[] NextSample()
		{
			double[] s = samples[next];
			next = (next + 1) % samples.Length;
			clock += (uint)Math.Round(1e6 / rate);
			double[] h = heading;
			return new[]
			{
				clock,
				h[0] * s[0] - h[1] * s[1] - h[2] * s[2] - h[3] * s[3],
				h[0] * s[1] + h[1] * s[0] + h[2] * s[3] - h[3] * s[2],
				h[0] * s[2] - h[1] * s[3] + h[2] * s[0] + h[3] * s[1],
				h[0] * s[3] + h[1] * s[2] - h[2] * s[1] + h[3] * s[0],
				s[4], s[5], s[6], s[7], s[8], s[9]
			};
		}

		internal int RecordingCount(bool usb)
		{
			lock(this)
				return IsOpen(usb) ? flash.Count : 0;
		}

		internal bool HasRecording(bool usb, int index) => index >= 1 && index <= RecordingCount(usb);

		internal bool SelectExportData(bool usb, int[] fields)
		{
			lock(this)
			{
				if(!IsOpen(usb) || fields.Length == 0 || fields.Any(f => f < XsRecordingExportDataField.RecordingData_Timestamp || f > XsRecordingExportDataField.RecordingData_AngularVelocity))
					return false;
				exportFields = fields;
				return true;
			}
		}

		/// <summary>
		/// Starts sending a stored recording (1 to the count) with the selected fields.
		/// </summary>
		internal bool StartExport(bool usb, int index)
		{
			Manager via;
			List<double[]> stored;
			int[] fields;
			lock(this)
			{
				via = usb ? Usb : Ble;
				if(via == null || exportFields == null || exporting || recording || index < 1 || index > flash.Count)
					return false;
				exporting = true;
				exportUsb = usb;
				stopExport = false;
				stored = flash[index - 1].ToList();
				fields = exportFields;
			}
			new Thread(() => Export(via, usb, index, stored, fields)) { IsBackground = true, Name = "XsDot export " + Address }.Start();
			return true;
		}

		private void Export(Manager via, bool usb, int index, List<double[]> stored, int[] fields)
		{
			Stopwatch watch = Stopwatch.StartNew();
			string identifier = Address + " recording " + index;
			for(int i = 0; i < stored.Count && !stopExport; i++)
			{
				int wait = (int)(ExportStartMillis + i * (usb ? UsbExportMillis : BleExportMillis) - watch.Elapsed.TotalMilliseconds);
				if(wait > 0)
					Thread.Sleep(wait);
				via.RaiseRecorded(this, usb, new Packet(stored[i], fields));
				via.RaiseProgress(this, usb, i + 1, stored.Count, identifier);
			}
			lock(this)
				exporting = false;
			via.RaiseDone(this, usb);
		}

		/// <summary>
		/// Ends this side's export; the callbacks still get onRecordedDataDone.
		/// </summary>
		internal bool StopExport(bool usb)
		{
			lock(this)
			{
				if(exporting && exportUsb == usb)
					stopExport = true;
				return IsOpen(usb);
			}
		}

		internal bool EraseFlash()
		{
			lock(this)
			{
				if(Ble == null || recording || exporting)
					return false;
				flash.Clear();
				return true;
			}
		}
	}

	/// <summary>
	/// A connection manager: it finds devices, opens their ports, and hands their events to its
	/// callbacks. The native objects it gives out (device, port info) live as long as it does.
	/// </summary>
	internal sealed class Manager
	{
		// Milliseconds between two passes of the Bluetooth scan.
		private const int ScanMillis = 250;

		private readonly List<IntPtr> callbacks = new List<IntPtr>();
		private readonly Dictionary<Device, IntPtr> bleHandles = new Dictionary<Device, IntPtr>();
		private readonly Dictionary<Device, IntPtr> usbHandles = new Dictionary<Device, IntPtr>();
		private readonly Dictionary<Device, IntPtr> advertisements = new Dictionary<Device, IntPtr>();
		private readonly HashSet<Device> advertised = new HashSet<Device>();
		private bool detecting;
		private int scan;
		internal XsResultValue LastResult = XsResultValue.XRV_OK;
		internal string LastResultText = "";

		internal void AddCallback(IntPtr callback)
		{
			lock(this)
				callbacks.Add(callback);
		}

		private bool Succeed()
		{
			lock(this)
			{
				LastResult = XsResultValue.XRV_OK;
				LastResultText = "";
			}
			return true;
		}

		private bool Fail(XsResultValue code, string why)
		{
			lock(this)
			{
				LastResult = code;
				LastResultText = why;
			}
			IntPtr text = PINVOKE.Keep(why);
			Raise(cb => cb.SwigDirectoronError((int)code, text));
			PINVOKE.Free(text);
			return false;
		}

		private bool Loaded()
		{
			return XsDotStandIn.Load(out XsResultValue code, out string why) || Fail(code, why);
		}

		/// <summary>
		/// Calls each callback that still lives. What a callback throws is reported here, so
		/// that it does not end the device's thread.
		/// </summary>
		private void Raise(Action<XsDotCallback> call)
		{
			IntPtr[] handles;
			lock(this)
				handles = callbacks.ToArray();
			foreach(IntPtr h in handles)
			{
				if(PINVOKE.Find(h) is XsDotCallback callback)
				{
					try
					{
						call(callback);
					}
					catch(Exception e)
					{
						Console.Error.WriteLine("[XsDot stand-in] a callback threw: " + e);
					}
				}
			}
		}

		/// <summary>
		/// This manager's native object for a device's Bluetooth or USB side.
		/// </summary>
		private IntPtr Handle(Device device, bool usb)
		{
			lock(this)
			{
				Dictionary<Device, IntPtr> handles = usb ? usbHandles : bleHandles;
				if(!handles.TryGetValue(device, out IntPtr h))
					handles[device] = h = PINVOKE.Keep(device);
				return h;
			}
		}

		internal void RaiseState(Device device, XsDeviceState now, XsDeviceState old)
		{
			IntPtr d = Handle(device, false);
			Raise(cb => cb.SwigDirectoronDeviceStateChanged(d, (int)now, (int)old));
		}

		internal void RaiseLive(Device device, double[] sample)
		{
			IntPtr d = Handle(device, false);
			IntPtr packet = PINVOKE.Keep(new Packet(sample, null));
			Raise(cb => cb.SwigDirectoronLiveDataAvailable(d, packet));
			PINVOKE.Free(packet);
		}

		internal void RaiseRecorded(Device device, bool usb, Packet p)
		{
			IntPtr d = Handle(device, usb);
			IntPtr packet = PINVOKE.Keep(p);
			Raise(cb =>
			{
				if(usb)
					cb.SwigDirectoronRecordedDataAvailable__SWIG_1(d, packet);
				else
					cb.SwigDirectoronRecordedDataAvailable__SWIG_0(d, packet);
			});
			PINVOKE.Free(packet);
		}

		internal void RaiseProgress(Device device, bool usb, int current, int total, string identifier)
		{
			IntPtr d = Handle(device, usb);
			IntPtr text = PINVOKE.Keep(identifier);
			Raise(cb =>
			{
				if(usb)
					cb.SwigDirectoronProgressUpdated__SWIG_1(d, current, total, text);
				else
					cb.SwigDirectoronProgressUpdated__SWIG_0(d, current, total, text);
			});
			PINVOKE.Free(text);
		}

		internal void RaiseDone(Device device, bool usb)
		{
			IntPtr d = Handle(device, usb);
			Raise(cb =>
			{
				if(usb)
					cb.SwigDirectoronRecordedDataDone__SWIG_1(d);
				else
					cb.SwigDirectoronRecordedDataDone__SWIG_0(d);
			});
		}

		internal bool EnableDetection()
		{
			if(!Loaded())
				return false;
			int mine;
			lock(this)
			{
				if(detecting)
					return Succeed();
				detecting = true;
				advertised.Clear();
				mine = ++scan;
			}
			new Thread(() => Detect(mine)) { IsBackground = true, Name = "XsDot scan" }.Start();
			return Succeed();
		}

		internal void DisableDetection()
		{
			lock(this)
				detecting = false;
		}

		/// <summary>
		/// A scan: each device that is not open over Bluetooth is reported once, after a pass.
		/// </summary>
		private void Detect(int mine)
		{
			while(true)
			{
				Thread.Sleep(ScanMillis);
				foreach(Device device in XsDotStandIn.Devices)
				{
					IntPtr port;
					lock(this)
					{
						if(!detecting || scan != mine)
							return;
						if(device.Ble != null || !advertised.Add(device))
							continue;
						if(!advertisements.TryGetValue(device, out port))
							advertisements[device] = port = PINVOKE.Keep(device.BlePort);
					}
					Raise(cb => cb.SwigDirectoronAdvertisementFound(port));
				}
			}
		}

		/// <summary>
		/// The USB ports that have a device plugged in.
		/// </summary>
		internal IEnumerable<object> DetectUsb()
		{
			if(!Loaded())
				return Enumerable.Empty<object>();
			Succeed();
			return XsDotStandIn.Devices.Where(d => d.UsbPort != null).Select(d => d.UsbPort).ToList();
		}

		internal bool OpenPort(Port port)
		{
			bool usb = port.PortName != "";
			Device device = XsDotStandIn.Find(port);
			if(device == null)
				return Fail(XsResultValue.XRV_NOTFOUND, "No device at " + (usb ? port.PortName : port.Address) + ".");
			if(!device.Attach(this, usb))
				return Fail(XsResultValue.XRV_ALREADYOPEN, "Another connection manager has " + port.Address + " open.");
			if(!usb)
			{
				IntPtr d = Handle(device, false);
				Raise(cb => cb.SwigDirectoronBatteryUpdated(d, device.Battery, device.UsbPort != null ? 1 : 0));
			}
			return Succeed();
		}

		/// <summary>
		/// Closing the Bluetooth port tells the callbacks that the device is destructing.
		/// </summary>
		internal void ClosePort(Port port)
		{
			bool usb = port.PortName != "";
			Device device = XsDotStandIn.Find(port);
			XsDeviceState old = device?.State ?? XsDeviceState.XDS_Initial;
			if(device == null || !device.Detach(this, usb))
			{
				Fail(XsResultValue.XRV_NOTOPEN, (usb ? port.PortName : port.Address) + " is not open.");
				return;
			}
			if(!usb)
				RaiseState(device, XsDeviceState.XDS_Destructing, old);
			Succeed();
		}

		/// <summary>
		/// The device with this id if this manager has it open on that side.
		/// </summary>
		internal IntPtr Opened(ulong id, bool usb)
		{
			Device device = XsDotStandIn.Devices.FirstOrDefault(d => d.BlePort.Id == id);
			if(device == null || (usb ? device.Usb : device.Ble) != this)
			{
				Fail(XsResultValue.XRV_NOTOPEN, "No device " + id.ToString("X12") + " is open" + (usb ? " over USB." : "."));
				return IntPtr.Zero;
			}
			Succeed();
			return Handle(device, usb);
		}

		/// <summary>
		/// Stops the scan, closes what this manager has open and deletes what it gave out.
		/// </summary>
		internal void Destroy()
		{
			DisableDetection();
			foreach(Device device in XsDotStandIn.Devices)
			{
				if(device.Ble == this)
					ClosePort(device.BlePort);
				if(device.Usb == this)
					ClosePort(device.UsbPort);
			}
			lock(this)
			{
				foreach(IntPtr h in bleHandles.Values.Concat(usbHandles.Values).Concat(advertisements.Values))
					PINVOKE.Free(h);
				bleHandles.Clear();
				usbHandles.Clear();
				advertisements.Clear();
				callbacks.Clear();
			}
		}
	}
}

}
