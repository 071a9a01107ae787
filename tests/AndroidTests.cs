/*
 * Runs the Android paths of InertialSensorManager and XSensCtrl by replaying plug-in callbacks
 * through AndroidJavaProxy.Play and stepping the player until tasks settle. Each test gets a fresh
 * Host from the constructor with UNITY_PLATFORM set to Android, and Dispose clears the variable,
 * so the setting lasts one test. Dots builds the usual starting point: a manager that is scanning,
 * with chosen sensors taken through the full connect chain. Panel builds the debug panel and only
 * then activates it. Json and List write samples in the plug-in's format with invariant decimals,
 * and Done waits on a task or throws, so a stalled handshake fails the test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Vector3 = System.Numerics.Vector3;
using Vector4 = System.Numerics.Vector4;

// Issue 12: the Android paths through InertialSensorManager on the Android setting (UNITY_PLATFORM), the
// plug-ins' callbacks played through the Java bridge stand-in; XSensCtrl on an object as a scene would hold
// it; MOTi on the PC player. The wrappers (XSensSdkMgr, MOTiDevice, MOTiScanner) are the first commit's
// no-ops: their getters give 0, false or "".
public class AndroidTests : IDisposable
{
    /// <summary>
    /// The callback class that every Play call replays its DOT events on.
    /// </summary>
    const string Dot = "com.xsenssdk.unityplugin.XSensCallBack";
    /// <summary>
    /// Three addresses; each test scans or connects only some of them, so the rest act as sensors
    /// the manager does not know.
    /// </summary>
    const string A = "D4:22:CD:00:00:0A", B = "D4:22:CD:00:00:0B", C = "D4:22:CD:00:00:0C";
    readonly Host host;

    public AndroidTests()
    {
        // Set before the Host is built, so everything the host starts runs with the Android
        // setting.
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", "Android");
        host = new Host(5); // a scene with no script of the program
    }

    public void Dispose()
    {
        host.Dispose();
        // Cleared after the host is disposed, so the next test starts without it; the assembly
        // runs tests one at a time, so no other test sees the variable in between.
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
    }

    [Fact]
    public void ScanListsTheSensorsThePlugInReports()
    {
        InertialSensorManager m = Dots();
        // Dots has already started the scan, and the manager logs that start.
        Assert.Contains("[AndroidDotManager]StartScanSensor", host.Log);
        Play("onDotScanned", A, "DOT-A");
        Play("onDotScanned", B, "DOT-B");
        // A repeat report of A under a new name.
        Play("onDotScanned", A, "renamed");
        Assert.True(m.IsBleScanning());
        // One entry per address in order of first report, and the listed name is a fixed one
        // rather than either scanned name.
        Assert.Equal(new[] { "Xsens DOT " + A, "Xsens DOT " + B }, m.GetScannedSensors().Values.Select(i => i.DeviceName + " " + i.Address));
        m.StopScanSensor();
        Assert.False(m.IsBleScanning());
        // Stopping the scan also empties the scanned list.
        Assert.Equal(0, m.GetScannedSensorCount());
    }

    [Fact]
    public void ConnectWaitsForConnectionInitAndNotificationThenDisconnects()
    {
        // B is connected up front only so the plug-in can drop it at the end.
        InertialSensorManager m = Dots(B);
        Play("onDotScanned", A, "DOT-A");
        Task<bool> connect = m.ConnectSensor(A);
        // Connection states 1 and 2 and the init callback each leave the task pending; Player.Step
        // runs a frame between them so a task that completed too early would show.
        foreach (object[] step in new[] { new object[] { "onDotConnectionChanged", A, 1 }, new object[] { "onDotConnectionChanged", A, 2 }, new object[] { "onDotInitDone", A } })
        {
            Play((string)step[0], step.Skip(1).ToArray());
            Player.Step();
            Assert.False(connect.IsCompleted);
        }
        // The recording notification is the last step of the chain and completes the task with
        // true.
        Play("onDotRecordingNotification", A, true);
        Assert.True(Done(connect));
        // The name and id come from the wrapper's getters.
        Assert.Equal(" " + A + " ", string.Join(",", m.GetConnectedSensors().Values.Where(i => i.Address == A).Select(i => i.DeviceName + " " + i.Address + " " + i.DeviceId)));
        Task<bool> refused = m.ConnectSensor(C);
        // State 3 arriving before any connection refuses the attempt, so the task ends false.
        Play("onDotConnectionChanged", C, 3);
        Assert.False(Done(refused));
        Task<bool> dropped = m.ConnectSensor(C);
        foreach (int state in new[] { 2, 3 }) // drops before its init is done: a late init and notification are not taken
            Play("onDotConnectionChanged", C, state);
        Assert.False(Done(dropped));
        Play("onDotInitDone", C);
        Play("onDotRecordingNotification", C, true);
        // A is disconnected by the manager and B by the plug-in's state 3; both leave the
        // connected list, and B's release is logged.
        m.DisconnectSensor(A);
        Play("onDotConnectionChanged", B, 3); // the plug-in drops B: released
        Assert.Equal(0, m.GetConnectedSensorCount());
        Assert.Contains("Device " + B + " Release Done.", host.Log);
    }

    [Fact]
    public void MeasuringTurnsThePlayedDataIntoRealtimeSamples()
    {
        InertialSensorManager m = Dots(A);
        var live = new List<InertialDataUpdateEventArgs>();
        m.OnRealtimeDataUpdate += (s, e) => live.Add(e);
        // Starting a measurement waits for both the output rate reply and the filter profile
        // reply; the rate alone leaves the task pending.
        Task<bool> start = m.StartMeasurement(A);
        Play("onDotOutputRateUpdate", A, 60);
        Assert.False(start.IsCompleted);
        Play("onDotFilterProfileUpdate", A, 0);
        Assert.True(Done(start));
        // acc (1, 2, 3), gyr (4, 5, 6) and the quaternion as w, x, y, z = (0.9, 0.1, 0.2, 0.3).
        Play("onDotDataChanged", A, Json(0, new[] { 1f, 2f, 3f }, new[] { 4f, 5f, 6f }, new[] { 0.9f, 0.1f, 0.2f, 0.3f }));
        InertialDataUpdateEventArgs e = Assert.Single(live);
        // portName carries the address and dateTime the sample time.
        Assert.Equal(A + " 0", e.portName + " " + e.dateTime);
        Vector4 q = e.quaternion.Value; // x, y, z, w
        // The axes are remapped as x = -z, y = -y, z = -x, so acc (1, 2, 3) becomes (-3, -2, -1)
        // and gyr (4, 5, 6) becomes (-6, -5, -4); the quaternion is only reordered to x, y, z, w.
        Assert.Equal(new[] { -3f, -2, -1, -6, -5, -4, 0.1f, 0.2f, 0.3f, 0.9f }, new[] { e.accelerations.X, e.accelerations.Y, e.accelerations.Z, e.angularVelocities.X, e.angularVelocities.Y, e.angularVelocities.Z, q.X, q.Y, q.Z, q.W });
        // The current-value getters return the euler and gyro of the last sample.
        Assert.Equal(e.euler, m.GetCurrentSensorEuler(A));
        Assert.Equal(e.angularVelocities, m.GetCurrentSensorGyro(A));
        // The wrapper's stop returns false, and StopMeasurement passes that on.
        Assert.False(m.StopMeasurement(A));
    }

    [Fact]
    public void BatteryFirmwareAndMemoryOfAConnectedSensor()
    {
        InertialSensorManager m = Dots(A);
        Play("onDotBatteryChanged", A, 1, 87);
        Play("onDotFirmwareVersionRead", A, "2.6.0");
        // The manager keeps neither: it asks the wrapper.
        Assert.Equal("0 () ()", $"{m.GetBatteryLevel(A)} ({m.GetFirmwareVersion(A)}) ({m.GetHardwareVersion(A)})");
        // The wrapper's flash-info request fails, so no reply comes: 0 at once, and a late reply is not taken.
        Task<int> memory = m.GetMemoryAvailable(A);
        Play("onDotRequestFlashInfoDone", A, 250, 1000);
        Assert.Equal(0, Done(memory));
    }

    [Fact]
    public void RecordingExportAndEraseFollowTheirCallbacks()
    {
        InertialSensorManager m = Dots(A);
        // Recording uses the same rate-and-profile handshake as measuring.
        Task<bool> record = m.StartRecord(A);
        Play("onDotOutputRateUpdate", A, 120);
        Play("onDotFilterProfileUpdate", A, 0);
        Assert.True(Done(record));
        Assert.False(m.StopRecord(A)); // the wrapper's stop fails twice
        // Exporting over ExportDataInterface.None ends false with no callback played.
        Assert.False(Done(m.StartExportRecordData(A, ExportDataInterface.None)));
        Assert.False(Done(m.StartExportRecordData(A, ExportDataInterface.Bluetooth))); // the flash-info request fails
        var got = new List<string>();
        m.OnRecordDataUpdate += (s, e) => got.Add(e.portName + " " + e.dateTime);
        m.OnRecordedDataDone += (s, e) => got.Add(e.address + " done");
        Play("onDotDataExporting", A, "{}", Json(1000, new float[3], new float[3], new[] { 1f, 0, 0, 0 }));
        // 0x100002000 keeps only its low 32 bits, 0x2000, so the second sample reads 8192.
        Play("onDotDataExporting", A, "{}", Json(0x100002000, new float[3], new float[3], new[] { 1f, 0, 0, 0 }));
        Play("onDotAllDataExported", A);
        Assert.Equal(new[] { A + " 1000", A + " 8192", A + " done" }, got); // the sample time wraps at 32 bits
        // The erase stays pending, with IsErasing true, until onDotEraseDone arrives; a false
        // result still ends the task and clears IsErasing.
        Task erase = m.EraseFlash(A);
        Player.Step();
        Assert.True(m.IsErasing(A) && !erase.IsCompleted);
        Play("onDotEraseDone", A, false);
        Assert.True(Player.RunUntil(() => erase.IsCompleted, 5));
        Assert.False(m.IsErasing(A));
    }

    [Fact]
    public void DebugPanelHasARowPerScannedSensorFollowingItsCallbacks()
    {
        XSensCtrl ctrl = Panel();
        Play("onDotScanned", A, "DOT-A");
        Play("onDotScanned", B, "DOT-B");
        Play("onDotScanned", A, "renamed");
        string row = "XSensCtrl/root/" + A + "/";
        // One row per address in order of first report, each named by its address; the repeat
        // report of A adds no row.
        Assert.Equal(new[] { A, B }, Enumerable.Range(0, ctrl.root.childCount).Select(i => ctrl.root.GetChild(i).name));
        // The Name text keeps the first scanned name, and the Connect toggle starts off.
        Assert.Equal("DOT-A off", host.Show(row + "Name") + " " + host.Show(row + "Connect"));
        // Measure stays hidden until the sensor connects, so Show gives null for it.
        Assert.Null(host.Show(row + "Measure"));
        host.Do("toggle " + row + "Connect on");
        // State 2 reveals the connected controls, with Measure off.
        Play("onDotConnectionChanged", A, 2);
        Assert.Equal("off", host.Show(row + "Measure"));
        Play("onDotInitDone", A);
        Play("onDotRequestFlashInfoDone", A, 250, 1000);
        Play("onDotBatteryChanged", A, 1, 87); // read again from the wrapper
        // The status line takes battery, firmware and hardware from the wrapper's getters, here 0
        // and empty, and the used space 250 from the flash-info reply.
        Assert.Equal(A + " - battery 0%, firmwareVersion , Hardware , usedSpace 250", host.Show(row + "Status"));
        host.Do("toggle " + row + "Measure on");
        // Measuring shows only the gyro of each sample, and only on that sensor's row.
        Play("onDotDataChanged", A, Json(0, new float[3], new[] { 4f, 5.5f, -6f }, new[] { 1f, 0, 0, 0 }));
        Assert.Equal("gyr - 4, 5.5, -6", host.Show(row + "Data"));
        Assert.Equal("", host.Show("XSensCtrl/root/" + B + "/Data"));
        // State 0 hides the connected controls again.
        Play("onDotConnectionChanged", A, 0);
        Assert.Null(host.Show(row + "Measure"));
    }

    [Fact]
    public void MotiOnThePcPlayerAsksPermissionsAndScansWithTheFirstCommitsWrappers()
    {
        // Cleared so MOTi runs as the PC player rather than on the Android setting.
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
        InertialSensorManager m = InertialSensorManager.Instance;
        m.SetSensorType(SensorType.MOTi);
        // Choosing MOTi asks for these four permissions, and each grant is logged.
        foreach (string p in new[] { "ACCESS_FINE_LOCATION", "WRITE_EXTERNAL_STORAGE", "BLUETOOTH_SCAN", "BLUETOOTH_CONNECT" })
            Assert.Contains("Permission android.permission." + p + " granted", host.Log);
        m.StartScanSensor();
        Assert.True(m.IsBleScanning());
        var device = new AndroidJavaObject("com.jmex.moti.libmoti.MOTiDevice", A);
        // The scanner's wrapper hands on an empty list, and MOTiDevice reports the address "".
        AndroidJavaProxy.Play("com.jmex.moti.libmoti.ZALDATOTiScannerCallback", "onMOTiDeviceScanned", new AndroidJavaObject("java.util.ArrayList", device));
        Assert.Equal(0, m.GetScannedSensorCount());
        // Nothing was scanned, so connecting fails.
        Assert.False(Done(m.ConnectSensor(A)));
        var live = new List<InertialDataUpdateEventArgs>();
        m.OnRealtimeDataUpdate += (s, e) => live.Add(e);
        const string moti = "com.jmex.moti.libmoti.ZALDATOTiDeviceCallback";
        // A device that reports an empty address matches no connected sensor: the state change is
        // logged with that empty address, hence the two spaces, but no sample, battery level or
        // connection is taken.
        AndroidJavaProxy.Play(moti, "onMOTiConnectionChanged", device, 2);
        AndroidJavaProxy.Play(moti, "onSensorMotionReceived", device, 1, 5000L, (sbyte)0, "0,0,1", "1,2,3", "0,0,0", "1,0,0,0");
        AndroidJavaProxy.Play(moti, "onBatteryLevelReceived", device, 80);
        Assert.Contains("[MOTiManager] Device  MOTiConnectionChanged State: 2", host.Log);
        Assert.Empty(live);
        Assert.Equal(0, m.GetBatteryLevel(A) + m.GetConnectedSensorCount());
    }

    [Fact]
    public void MotiSamplesWithADecimalPointParseOnACommaLocale()
    {
        // MOTiManager on its own, without InertialSensorManager, so the scan list can be handed
        // straight to MOTiDeviceScanned.
        var moti = new MOTiManager();
        const string cb = "com.jmex.moti.libmoti.ZALDATOTiDeviceCallback";
        var device = new AndroidJavaObject("com.jmex.moti.libmoti.MOTiDevice", A);
        // The scan's list as the Java side hands it (the wrapper hands on none); the device reports the address "".
        moti.MOTiDeviceScanned(new List<MOTiDevice> { new MOTiDevice(device) });
        // The device reports an empty address, so connecting to "" finds it, and the connected
        // state completes the task with true.
        Task<bool> connect = moti.ConnectSensor("");
        AndroidJavaProxy.Play(cb, "onMOTiConnectionChanged", device, MOTiDevice.CONNECTION_STATE_CONNECTED);
        Assert.True(Done(connect));
        var live = new List<InertialDataUpdateEventArgs>();
        moti.OnRealtimeUpdate += (s, e) => live.Add(e);
        CultureInfo culture = CultureInfo.CurrentCulture;
        // The German culture writes decimals with a comma; the sample must still parse with a
        // point, and finally restores the culture even if Play throws.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { AndroidJavaProxy.Play(cb, "onSensorMotionReceived", device, 1, 5000L, (sbyte)0, "0.5,0,1.5", "0,0,0", "0,0,0", "1,0,0,0"); }
        finally { CultureInfo.CurrentCulture = culture; }
        // acc (0.5, 0, 1.5) is remapped as x = -z, y = x, z = y, giving (-1.5, 0.5, 0).
        Assert.Equal(new Vector3(-1.5f, 0.5f, 0), Assert.Single(live).accelerations);
    }

    [Fact]
    public void PayloadQuaternionGivesZxyEulerMappedForLiveAndExport()
    {
        InertialSensorManager m = Dots(A);
        var got = new List<Vector3>();
        m.OnRealtimeDataUpdate += (s, e) => got.Add(e.euler);
        m.OnRecordDataUpdate += (s, e) => got.Add(e.euler);
        float[] q = { 0.8f, 0.2f, 0.4f, -0.3f }; // w, x, y, z; normalised by the app
        Play("onDotDataChanged", A, Json(0, new float[3], new float[3], q));
        Play("onDotDataExporting", A, "{}", Json(0, new float[3], new float[3], q));
        // Order ZXY from the rotation matrix: X = atan2(-m01, m11), Y = asin(m21), Z = atan2(-m20, m22).
        double n = Math.Sqrt(q.Sum(v => v * v)), w = q[0] / n, x = q[1] / n, y = q[2] / n, z = q[3] / n, deg = 180 / Math.PI;
        double ex = Math.Atan2(-2 * (x * y - w * z), 1 - 2 * (x * x + z * z)) * deg, ey = Math.Asin(2 * (y * z + w * x)) * deg;
        double ez = Math.Atan2(-2 * (x * z - w * y), 1 - 2 * (x * x + y * y)) * deg;
        Assert.Equal(2, got.Count);
        // The live and exported euler share X = ey and Y = -ez - 90 and differ only in the sign of
        // Z.
        double[][] want = { new[] { ey, -ez - 90, ex }, new[] { ey, -ez - 90, -ex } }; // live, exported
        for (int i = 0; i < 2; i++)
            Assert.Equal(want[i], new double[] { got[i].X, got[i].Y, got[i].Z }, new Near());
    }

    [Fact]
    public void EachCallsHandlersRunOnceAndUnsubscribe()
    {
        InertialSensorManager m = Dots(A);
        // The connect chain played again: a second notification would add A twice, a second init ask again.
        Play("onDotConnectionChanged", A, 2);
        Play("onDotInitDone", A);
        Play("onDotRecordingNotification", A, true);
        Task<bool> start = m.StartMeasurement(A);
        // The handshake replies come twice; the second pair arrives after the start has completed
        // and must change nothing.
        for (int i = 0; i < 2; i++)
        {
            Play("onDotOutputRateUpdate", A, 60);
            Play("onDotFilterProfileUpdate", A, 0);
        }
        Assert.True(Done(start));
        Task<int> first = m.GetMemoryAvailable(A);
        Play("onDotRequestFlashInfoDone", A, 250, 1000);
        Task<int> second = m.GetMemoryAvailable(A);
        Play("onDotRequestFlashInfoDone", A, 500, 1000);
        Assert.Equal("0 0", Done(first) + " " + Done(second)); // failed requests: a reply goes to neither
        Task erase = m.EraseFlash(A);
        Play("onDotEraseDone", A, true);
        Play("onDotEraseDone", A, true); // a second Start of the erase task would throw
        Assert.True(Player.RunUntil(() => erase.IsCompleted, 5));
        // Each of these entries is logged once: the repeated chain enabled no second notification,
        // set no second filter profile and started no second measurement.
        Assert.Equal("1 1 1", string.Join(" ", new[] { "enableDataRecordingNotification", "SetFilterProfile", "StartMeasurement False" }.Select(s => Regex.Matches(host.Log, s).Count)));
    }

    [Fact]
    public void CallbacksOfAddressesNotScannedOrNotThisCallsAreIgnored()
    {
        // Only A is scanned and connected here, so the callbacks for B and C below must change
        // nothing.
        InertialSensorManager m = Dots(A);
        var live = new List<InertialDataUpdateEventArgs>();
        m.OnRealtimeDataUpdate += (s, e) => live.Add(e);
        // Dropped before parsing: not JSON.
        Play("onDotDataChanged", B, "not json");
        Play("onDotConnectionChanged", B, 3);
        // B was never scanned, and C's states and init belong to no pending attempt, so none of
        // them completes B's connect.
        Task<bool> connect = m.ConnectSensor(B);
        foreach (int state in new[] { 2, 3 })
            Play("onDotConnectionChanged", C, state);
        Play("onDotInitDone", C);
        Player.Step();
        Assert.False(connect.IsCompleted);
        Assert.Empty(live);
        Assert.Equal(new[] { A }, m.GetConnectedSensors().Keys);
        // A panel built after the manager has run still gets a row only for A; the B callbacks
        // below neither add a row nor write into A's status.
        XSensCtrl ctrl = Panel();
        Play("onDotScanned", A, "DOT-A");
        foreach (object[] c in new[] { new object[] { "onDotDataChanged", B, "not json" }, new object[] { "onDotConnectionChanged", B, 2 },
            new object[] { "onDotInitDone", B }, new object[] { "onDotBatteryChanged", B, 1, 50 }, new object[] { "onDotFirmwareVersionRead", B, "x" }, new object[] { "onDotRequestFlashInfoDone", B, 1, 2 } })
            Play((string)c[0], c.Skip(1).ToArray());
        Assert.Equal(1, ctrl.root.childCount);
        Assert.Equal("", host.Show("XSensCtrl/root/" + A + "/Status"));
    }

    /// <summary>
    /// Replays one method of the DOT callback class with its arguments.
    /// </summary>
    static void Play(string method, params object[] args) => AndroidJavaProxy.Play(Dot, method, args);

    /// <summary>
    /// Waits through Player.RunUntil with a limit of 5 and throws TimeoutException if the task has
    /// not completed, so a stalled task fails the test instead of giving a default result.
    /// </summary>
    static T Done<T>(Task<T> task) => Player.RunUntil(() => task.IsCompleted, 5) ? task.Result : throw new TimeoutException();

    // A sample as the plug-in's data and exporting callbacks pass it (RealtimeData's fields).
    static string Json(long time, float[] acc, float[] gyr, float[] quat) =>
        $"{{\"SampleTimeFine\":{time},\"acc\":{List(acc)},\"gyr\":{List(gyr)},\"quat\":{List(quat)}}}";

    /// <summary>
    /// Invariant culture keeps the decimal point whatever culture is current, so 0.9 never comes
    /// out as 0,9.
    /// </summary>
    static string List(float[] v) => "[" + string.Join(",", v.Select(f => f.ToString(CultureInfo.InvariantCulture))) + "]";

    // The MovellaDot manager on this setting, scanning, with the given sensors connected.
    static InertialSensorManager Dots(params string[] connect)
    {
        // Instance is shared, so each call sets the type and starts the scan again.
        InertialSensorManager m = InertialSensorManager.Instance;
        m.SetSensorType(SensorType.MovellaDot);
        m.StartScanSensor();
        // Each address goes through scan, connect, state 2, init and recording notification, the
        // chain the connect test checks step by step; Done fails the setup if any stage stalls.
        foreach (string a in connect)
        {
            Play("onDotScanned", a, "DOT");
            Task<bool> c = m.ConnectSensor(a);
            Play("onDotConnectionChanged", a, 2);
            Play("onDotInitDone", a);
            Play("onDotRecordingNotification", a, true);
            Assert.True(Done(c));
        }
        return m;
    }

    // XSensCtrl as a scene would hold it: its rows' parent, and the row prefab with the 18 children it uses by
    // index (0-2 texts, the rest toggles and buttons; 4-17 hidden until connected).
    static XSensCtrl Panel()
    {
        var go = new GameObject("XSensCtrl");
        // Kept inactive while components are added, so the prefab is already set when XSensCtrl's
        // Awake and Start run on activation.
        go.SetActive(false);
        XSensCtrl ctrl = go.AddComponent<XSensCtrl>();
        ctrl.sensorFeaturePanelPrefab = new GameObject("SensorFeaturePanel");
        string[] names = { "Name", "Status", "Data", "Connect", "Sync", "Measure", "Record", "Erase", "Blink", "CheckOta", "Ota", "ShowName", "Rollback", "Filter", "IsSynced", "FlashInfo", "FileInfo", "Export" };
        for (int i = 0; i < names.Length; i++)
        {
            var child = new GameObject(names[i]);
            child.transform.SetParent(ctrl.sensorFeaturePanelPrefab.transform);
            if (i < 3)
                child.AddComponent<Text>();
            else if (new[] { 3, 4, 5, 6, 10 }.Contains(i))
                child.AddComponent<Toggle>();
            else
                child.AddComponent<Button>();
            // Only the first four children, Name to Connect, start visible.
            child.SetActive(i < 4);
        }
        go.SetActive(true);
        Player.Step(); // Start: the panel's callbacks
        return ctrl;
    }

    /// <summary>
    /// Doubles count as equal within 0.01; GetHashCode returns one constant, so hashing never
    /// separates values that Equals would accept.
    /// </summary>
    class Near : IEqualityComparer<double>
    {
        public bool Equals(double a, double b) => Math.Abs(a - b) < 0.01;
        public int GetHashCode(double d) => 0;
    }
}
