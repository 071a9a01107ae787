using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using WelreLix;
using Xunit;
using static XsDotRig;
using Vector3 = System.Numerics.Vector3;
using Vector4 = System.Numerics.Vector4;

// Issue 4 (MovellaDot) through InertialSensorManager on the Xsens DOT stand-in, on the player loop; expected
// values come from tests/data/xsdot. The stand-in's devices (flash, heading) live as long as the process.
public class XsDotTests : IDisposable
{
    public XsDotTests() => Player.Reset();

    // Also after a failure: the manager closes on quit and must free every device.
    public void Dispose() => QuitAndCheckFree();

    [Fact]
    public void ScanListsEachAdvertisingDeviceAndStopClearsIt()
    {
        InertialSensorManager m = Start();
        Assert.True(m.IsBleScanning());
        Assert.Equal(Devs.Select(d => "Xsens DOT " + d.Address).OrderBy(s => s),
            m.GetScannedSensors().Values.Select(i => i.DeviceName + " " + i.Address).OrderBy(s => s));
        m.StopScanSensor();
        Assert.False(m.IsBleScanning());
        Assert.True(Until(() => m.GetScannedSensorCount() == 0));
    }

    [Fact]
    public void ConnectGivesTagNameAndIdAndRefusesAnUnscannedAddress()
    {
        InertialSensorManager m = Start(D1);
        DeviceInfo info = m.GetConnectedSensor(D1.Address);
        Assert.Equal(D1.Tag, info.DeviceName);
        Assert.Equal(D1.Address, info.Address);
        // The id: the address's hex digits as a number.
        Assert.Equal(ulong.Parse(new string(D1.Address.Where(Uri.IsHexDigit).ToArray()), NumberStyles.HexNumber).ToString("X12"), info.DeviceId);
        Assert.False(Done(m.ConnectSensor("D4:22:CD:00:FF:FF")));
        Assert.Equal(1, m.GetConnectedSensorCount());
    }

    [Fact]
    public void MeasurementSendsMappedSamplesAndHeadingResetTurnsThem()
    {
        InertialSensorManager m = Start(D1);
        var live = new List<InertialDataUpdateEventArgs>();
        m.OnRealtimeDataUpdate += (s, e) => { lock (live) live.Add(e); };
        Assert.True(Done(m.StartMeasurement(D1.Address)));
        CheckLive(live, D1.Rows);
        // Every row of D1 has the same heading, so after a reset each reads as that row turned back by it.
        Assert.True(m.ResetHeading(D1.Address));
        CheckLive(live, Turned(D1.Rows));
        Assert.True(m.RevertHeading(D1.Address));
        CheckLive(live, D1.Rows);
        // A second sensor connects while a slow listener holds the poller in its pass; the data goes on.
        var entered = new ManualResetEventSlim();
        var release = new ManualResetEventSlim();
        EventHandler<InertialDataUpdateEventArgs> hold = (s, e) => { entered.Set(); release.Wait(); };
        m.OnRealtimeDataUpdate += hold;
        Assert.True(entered.Wait(5000));
        Assert.True(Done(m.ConnectSensor(D2.Address)));
        m.OnRealtimeDataUpdate -= hold;
        release.Set();
        CheckLive(live, D1.Rows);
        Assert.True(m.StopMeasurement(D1.Address));
        Thread.Sleep(100);
        int sent = Count(live);
        Thread.Sleep(150); // 9 samples at 60 Hz
        Assert.Equal(sent, Count(live));
    }

    [Fact]
    public void RecordingsExportOverBluetoothAndUsb()
    {
        InertialSensorManager m = Start(D2);
        string a = D2.Address;
        var got = new List<InertialDataUpdateEventArgs>();
        var progress = new List<ProgressUpdateEventArgs>();
        var done = new List<string>();
        m.OnRecordDataUpdate += (s, e) => { lock (got) got.Add(e); };
        m.OnProgressDataUpdate += (s, e) => { lock (got) progress.Add(e); };
        m.OnRecordedDataDone += (s, e) => { lock (got) done.Add(e.address + " after " + got.Count); };
        Task erase = m.EraseFlash(a);
        Assert.True(Player.RunUntil(() => erase.IsCompleted, 5));
        Assert.False(Done(m.StartExportRecordData(a, ExportDataInterface.Bluetooth)));
        Assert.True(Done(m.StartRecord(a)));
        Thread.Sleep(100);
        Assert.True(m.StopRecord(a));
        // The export takes the last recording: this one, of 1 s at the app's recording rate of 120 Hz.
        Assert.True(Done(m.StartRecord(a, 1)));
        const int samples = 120;

        long[] Export(ExportDataInterface via)
        {
            // Refused while the timed recording goes on.
            Assert.True(Until(() => Done(m.StartExportRecordData(a, via)), 5));
            Assert.True(Until(() => Count(done) > 0));
            lock (got)
            {
                Assert.Equal(new[] { a + " after " + samples }, done);
                Assert.Equal(Enumerable.Range(1, samples), progress.Select(p => p.current));
                Assert.All(progress, p => Assert.Equal(samples + " " + a, p.total + " " + p.address));
                int first = Row(got[0].quaternion.Value, D2.Rows);
                for (int i = 0; i < samples; i++)
                {
                    Assert.Equal(a, got[i].portName);
                    AssertMapped(D2.Rows[(first + i) % D2.Rows.Length], got[i], false);
                    if (i > 0)
                        Assert.Equal((long)Math.Round(1e6 / 120), got[i].dateTime - got[i - 1].dateTime);
                }
                long[] times = got.Select(e => e.dateTime).ToArray();
                got.Clear(); progress.Clear(); done.Clear();
                return times;
            }
        }

        long[] ble = Export(ExportDataInterface.Bluetooth);
        m.StartScanUsbSensors();
        Assert.True(Until(() => m.GetScannedUsbSensors().ContainsKey(a)));
        Assert.True(Done(m.ConnectUsbSensor(a)));
        m.StopScanUsbSensors();
        Assert.Equal(ble, Export(ExportDataInterface.Usb));
    }

    [Fact]
    public void DeviceQueriesEraseMemoryBlinkAndDisconnects()
    {
        InertialSensorManager m = Start(Devs);
        foreach (Dev d in Devs)
        {
            Assert.Equal(d.Battery, m.GetBatteryLevel(d.Address));
            Assert.Equal(d.Hardware, m.GetHardwareVersion(d.Address));
            Assert.Equal(d.Firmware, m.GetFirmwareVersion(d.Address));
            m.Blink(d.Address);
            // 4000 samples straight into the stand-in's flash (recording them takes over 30 s). The app's
            // figure: the free part of 16 MiB (hardware 1.0.0) or 64 MiB, in whole percent, truncated.
            object device = StandInDevice(d.Address);
            ((IList)Field(device, "flash")).Add(new List<double[]>(Enumerable.Repeat(new double[11], 4000)));
            double used = (uint)device.GetType().GetProperty("UsedFlash", Any).GetValue(device);
            Assert.Equal((int)(100 * (1 - used / (d.Hardware == "1.0.0" ? 16 << 20 : 64 << 20))), Done(m.GetMemoryAvailable(d.Address)));
            Task erase;
            lock (device) // the erase waits for the device, so IsErasing is seen while it runs
            {
                erase = m.EraseFlash(d.Address);
                Assert.True(m.IsErasing(d.Address));
            }
            Assert.True(Player.RunUntil(() => erase.IsCompleted, 5));
            Assert.False(m.IsErasing(d.Address));
            Assert.Equal(100, Done(m.GetMemoryAvailable(d.Address)));
        }
        m.StartScanUsbSensors();
        Assert.True(Until(() => Devs.All(d => m.GetScannedUsbSensors().ContainsKey(d.Address))));
        Assert.All(Devs, d => Assert.True(Done(m.ConnectUsbSensor(d.Address))));
        m.StopScanUsbSensors();
        m.DisconnectSensor(D1.Address);
        m.DisconnectUsbSensor(D1.Address);
        Assert.Equal(new[] { D2.Address }, m.GetConnectedSensors().Keys);
        Assert.Equal(new[] { D2.Address }, m.GetConnectedUsbSensors().Values.Select(i => i.Address));
        Assert.Equal(0, m.GetBatteryLevel(D1.Address));
        m.DisconnectSensors();
        m.DisconnectUsbSensors();
        Assert.Equal(0, m.GetConnectedSensorCount() + m.GetConnectedUsbSensorsCount());
    }

    static int Count<T>(List<T> list) { lock (list) return list.Count; }

    // Drops what came before (the last command's effect needs a sample), then checks the next few.
    static void CheckLive(List<InertialDataUpdateEventArgs> live, double[][] rows)
    {
        Thread.Sleep(50);
        lock (live) live.Clear();
        Assert.True(Until(() => Count(live) >= 4));
        lock (live)
            foreach (InertialDataUpdateEventArgs e in live)
            {
                Assert.Equal(D1.Address + " 0", e.portName + " " + e.dateTime);
                AssertMapped(rows[Row(e.quaternion.Value, rows)], e, true);
            }
    }

    // The rows after a heading reset: turned about the vertical by minus their (common) yaw.
    static double[][] Turned(double[][] rows)
    {
        double[] r = rows[0];
        double yaw = Math.Atan2(2 * (r[0] * r[3] + r[1] * r[2]), 1 - 2 * (r[2] * r[2] + r[3] * r[3]));
        double c = Math.Cos(yaw / 2), s = -Math.Sin(yaw / 2);
        return rows.Select(q => new[] { c * q[0] - s * q[3], c * q[1] - s * q[2], c * q[2] + s * q[1], c * q[3] + s * q[0] }.Concat(q.Skip(4)).ToArray()).ToArray();
    }

    // The app's mapping of a sample (w,x,y,z, acceleration, angular velocity), written out here: the axes
    // (x,y,z) become (-z,-y,-x); the Euler angles X,Y,Z of the order ZXY, from the rotation matrix, become (Y,
    // -Z-90, -X) live and (Y, -Z-90, X) recorded; the quaternion is passed as x,y,z,w.
    static void AssertMapped(double[] s, InertialDataUpdateEventArgs e, bool live)
    {
        double n = Math.Sqrt(s.Take(4).Sum(v => v * v)), w = s[0] / n, x = s[1] / n, y = s[2] / n, z = s[3] / n;
        double m01 = 2 * (x * y - w * z), m11 = 1 - 2 * (x * x + z * z), m21 = 2 * (y * z + w * x);
        double m20 = 2 * (x * z - w * y), m22 = 1 - 2 * (x * x + y * y), deg = 180 / Math.PI;
        double ex = Math.Atan2(-m01, m11) * deg, ey = Math.Asin(m21) * deg, ez = Math.Atan2(-m20, m22) * deg;
        Vector4 q = e.quaternion.Value;
        Vector3 a = e.accelerations, g = e.angularVelocities, u = e.euler;
        double[] want = { s[1], s[2], s[3], s[0], -s[6], -s[5], -s[4], -s[9], -s[8], -s[7], ey, -ez - 90, live ? -ex : ex };
        float[] got = { q.X, q.Y, q.Z, q.W, a.X, a.Y, a.Z, g.X, g.Y, g.Z, u.X, u.Y, u.Z };
        for (int i = 0; i < want.Length; i++)
            Assert.Equal(want[i], got[i], i < 10 ? 1e-4 : 0.01);
    }
}

public class Dev
{
    public string Address, Tag, Hardware, Firmware;
    public int Battery;
    public double[][] Rows;
}

static class XsDotRig
{
    public const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    public static readonly Dev[] Devs;
    public static Dev D1 => Devs[0];
    public static Dev D2 => Devs[1];

    static XsDotRig()
    {
        string dir = DataDir();
        // The stand-in reads it when first asked to detect.
        Environment.SetEnvironmentVariable("XSDOT_DEVICES", Path.Combine(dir, "devices.txt"));
        Devs = Lines(Path.Combine(dir, "devices.txt")).Select(f => new Dev
        {
            Address = f[0], Tag = f[1], Battery = int.Parse(f[2]), Hardware = f[3], Firmware = f[4],
            Rows = Lines(Path.Combine(dir, f[6])).Select(r => r.Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray()
        }).ToArray();
    }

    static IEnumerable<string[]> Lines(string path) =>
        File.ReadAllLines(path).Where(l => l.Trim() != "" && !l.StartsWith("#")).Select(l => l.Split(',').Select(f => f.Trim()).ToArray());

    // data/xsdot beside this source file (as built), else in tests/ above the test assembly.
    static string DataDir([CallerFilePath] string source = "")
    {
        string dir = Path.Combine(Path.GetDirectoryName(source), "data", "xsdot");
        for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); !File.Exists(Path.Combine(dir, "devices.txt")); d = d.Parent)
            dir = Path.Combine(d?.FullName ?? throw new DirectoryNotFoundException("tests/data/xsdot"), "tests", "data", "xsdot");
        return dir;
    }

    // On the player loop (off it once quitting); a throw (dictionaries changed by scan threads) is a no.
    public static bool Until(Func<bool> condition, double seconds = 5)
    {
        Func<bool> safe = () => { try { return condition(); } catch (Exception) { return false; } };
        if (!Player.IsQuitting)
            return Player.RunUntil(safe, seconds);
        for (Stopwatch w = Stopwatch.StartNew(); !safe(); Thread.Sleep(10))
            if (w.Elapsed.TotalSeconds > seconds)
                return false;
        return true;
    }

    public static T Done<T>(Task<T> task) => Player.RunUntil(() => task.IsCompleted, 5) ? task.Result : throw new TimeoutException();

    // The MovellaDot manager, scanning with every device listed, the given ones connected.
    public static InertialSensorManager Start(params Dev[] connect)
    {
        InertialSensorManager m = InertialSensorManager.Instance;
        m.SetSensorType(SensorType.MovellaDot);
        // The packet poller now holds a pool thread. The scan worker clears the SDK's list as it starts, so if
        // it starts after the stand-in's first pass (250 ms; Mono adds a thread in ~1 s) nothing is listed.
        using (var free = new ManualResetEventSlim())
        {
            ThreadPool.QueueUserWorkItem(_ => free.Set());
            Assert.True(free.Wait(10000));
        }
        m.StartScanSensor();
        Assert.True(Until(() => Devs.All(d => m.GetScannedSensors().ContainsKey(d.Address))));
        foreach (Dev d in connect)
            Assert.True(Done(m.ConnectSensor(d.Address)));
        return m;
    }

    // Quits (the manager closes on a worker); every device must be free: advertised again, USB openable.
    public static void QuitAndCheckFree()
    {
        Player.Quit();
        using (var probe = new XsDotConnectionManager())
        {
            var callback = new XsDotCallBack();
            probe.addXsDotCallbackHandler(callback);
            Assert.True(probe.enableDeviceDetection());
            Assert.True(Until(() => Devs.All(d => callback.getDetectedDots().ToList().Any(p => p.bluetoothAddress().toString() == d.Address))), "still open over Bluetooth");
            XsPortInfoArray usb = probe.detectUsbDevices();
            Assert.Equal((uint)Devs.Length, usb.size());
            for (uint i = 0; i < usb.size(); i++)
                Assert.True(Until(() => probe.openPort(usb.at(i))), "still open over USB");
        }
    }

    // The index of the row with this quaternion (x,y,z,w).
    public static int Row(Vector4 q, double[][] rows)
    {
        int i = Array.FindIndex(rows, r => Math.Abs(r[0] - q.W) + Math.Abs(r[1] - q.X) + Math.Abs(r[2] - q.Y) + Math.Abs(r[3] - q.Z) < 1e-4);
        Assert.True(i >= 0, "no sample has " + q);
        return i;
    }

    // The stand-in's devices by reflection.
    static readonly Assembly sdk = typeof(XsVector3).Assembly;

    public static object Field(object o, string name) => o.GetType().GetField(name, Any).GetValue(o);

    public static object StandInDevice(string address) =>
        ((IEnumerable)sdk.GetType("WelreLix.XsDotStandIn").GetProperty("Devices", Any).GetValue(null)).Cast<object>().First(d => (string)Field(d, "Address") == address);
}
