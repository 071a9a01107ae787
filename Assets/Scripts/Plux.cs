/*
 * Connects MOTi inertial sensors, reached through an Android plug-in, to the app's
 * BaseSensorManager interface. MOTiManager requests Android permissions and wires scanner and
 * device callback delegates to its handlers. It keeps address-keyed dictionaries of scanned and
 * connected devices, and turns each sensor-motion string into remapped vectors raised through
 * OnRealtimeUpdate. The calls must run in order: StartScanSensor fills the scanned maps,
 * ConnectSensor needs an address from them and fills the connected maps, measurement and data
 * handling act only on connected addresses, and DisconnectSensor or Close releases them. The
 * AndroidJavaProxy classes take calls from Java and forward them to C# delegates or callback
 * objects, reusing one MOTiDevice wrapper per address.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

#pragma warning disable 1591

/// <summary>
/// Holds the ids passed to the angle helpers and to SetOutputInterval. The three helpers return 0
/// or null for any input.
/// </summary>
public class MOTiSdk
{
    // angle type
    public static readonly int AngleTypeX;
    public static readonly int AngleTypeY;
    public static readonly int AngleTypeZ;

    // rate type
    public static readonly int OutputInterval10;
    public static readonly int OutputInterval15;
    public static readonly int OutputInterval20;
    public static readonly int OutputInterval30;
    public static readonly int OutputInterval50;

    // euler type
    public static readonly int EulerXYZ = 1;
    public static readonly int EulerYZX = 2;
    public static readonly int EulerYXZ = 3;
    
    public static float GetAngle(int angleType, float[] data1, float[] data2)
    {
        return 0;
    }
    
    public static float GetSelfAngle(int angleType, float[] data)
    {
        return 0;
    }
    
    public static float[] GetEulerAngle(int eulerType, float[] data)
    {
        return null;
    }
}

public class MOTiManager : BaseSensorManager
{
    /// <summary>
    /// The scanned pair (this map and the inherited scannedSensors) is filled and cleared together,
    /// and so is the connected pair with the Euler and gyro caches. ConnectSensor checks one map
    /// and then indexes the other, so each pair must stay in step.
    /// </summary>
    private MOTiAndroidCallback motiCallback;
    private MOTiScannerAndroidCallback motiScannerCallback;
    private MOTiScanner scanner;
    private Dictionary<string, MOTiDevice> scannedMOTiDevice = new();
    private Dictionary<string, MOTiDevice> connectedMOTiDevice = new();
    private static readonly string tagName = "[MOTiManager]";

    /// <summary>
    /// Every handler is attached to the callback objects before MOTiSdkMgr receives the callback.
    /// The two motion-and-norm events reach different MotionAndNormReceived overloads, which the
    /// compiler picks by delegate signature.
    /// </summary>
    public MOTiManager()
    {
        CheckPermission();

        sensorFeature = new InertialSensorFeature(true, false, false, false, false, false, false, false);

        scanner = new MOTiScanner();
        motiScannerCallback = new MOTiScannerAndroidCallback();
        motiScannerCallback.deviceScanned += MOTiDeviceScanned;

        motiCallback = new MOTiAndroidCallback();
        motiCallback.connectionChanged += MOTiConnectionChanged;
        motiCallback.rawDataReceived += RawDataReceived;
        motiCallback.sensorDataReceived += SensorDataReceived;
        motiCallback.motionDataReceived += MotionDataReceived;
        motiCallback.rawAndMotionDataReceived += RawAndMotionDataReceived;
        motiCallback.motionAndNormReceived1 += MotionAndNormReceived;
        motiCallback.motionAndNormReceived2 += MotionAndNormReceived;
        motiCallback.sensorMotionReceived += SensorMotionReceived;
        motiCallback.batteryLevelReceived += BatteryLevelReceived;
        motiCallback.calibrationResetSuccess += CalibrationResetSuccess;
        motiCallback.calibrationValueReceived += CalibrationValueReceived;

        MOTiSdkMgr.SetMOTiCallback(motiCallback);
    }

    /// <summary>
    /// Asks only for permissions not yet granted. For example, if location access is already
    /// allowed, only the other three are requested, and when all four are granted no request is
    /// made.
    /// </summary>
    public void CheckPermission()
    {
        // check if permission has been granted
        string[] permissions = new string[]
        {
            "android.permission.ACCESS_FINE_LOCATION",
            "android.permission.WRITE_EXTERNAL_STORAGE",
            "android.permission.BLUETOOTH_SCAN",
            "android.permission.BLUETOOTH_CONNECT"
        };
        List<string> checkPermissions = new();
        for (int i = 0; i < permissions.Length; i++)
        {
            if (!UnityEngine.Android.Permission.HasUserAuthorizedPermission(permissions[i]))
            {
                checkPermissions.Add(permissions[i]);
            }
        }

        if (checkPermissions.Count > 0)
        {
            UnityEngine.Android.Permission.RequestUserPermissions(checkPermissions.ToArray());
        }
    }

    /// <summary>
    /// Builds fresh maps in locals that shadow the fields and swaps them in only at the end. If an
    /// address repeats, Dictionary.Add throws ArgumentException before the swap, and the previous
    /// scan results stay in place.
    /// </summary>
    public void MOTiDeviceScanned(List<MOTiDevice> results)
    {
        Dictionary<string, MOTiDevice> scannedMOTiDevice = new();
        Dictionary<string, DeviceInfo> scannedSensors = new();

        foreach (var result in results)
        {
            string address = result.GetAddress();
            scannedMOTiDevice.Add(address, result);
            scannedSensors.Add(address, new DeviceInfo
            {
                DeviceName = "MOTi",
                Address = address
            });
        }

        this.scannedMOTiDevice = scannedMOTiDevice;
        this.scannedSensors = scannedSensors;
    }

    /// <summary>
    /// Acts only on the disconnected state, because a successful connection is recorded by the
    /// temporary handler in ConnectSensor. Addresses that were never connected are ignored.
    /// </summary>
    public void MOTiConnectionChanged(MOTiDevice device, int state)
    {
        string address = device.GetAddress();
        Debug.Log(tagName + " Device " + address + " MOTiConnectionChanged State: " + state);

        if (state == MOTiDevice.CONNECTION_STATE_DISCONNECTED)
        {
            if (connectedSensors.ContainsKey(device.GetAddress()))
            {
                try
                {
                    Debug.Log(tagName + " Device " + address + " Start Release.");
                    DisconnectSensor(address);
                    Debug.Log(tagName + " Device " + address + " Release Done.");
                }
                catch (System.Exception e)
                {
                    Debug.Log(e.ToString());
                }
            }
        }
    }

    public void RawDataReceived(MOTiDevice device, string acc, string gyro, string mag)
    {
    }

    public void SensorDataReceived(MOTiDevice device, string acc, string gyro, string mag)
    {
    }

    public void MotionDataReceived(MOTiDevice device, string motion)
    {
    }

    public void RawAndMotionDataReceived(MOTiDevice device, string acc, string gyro, string mag, string motion)
    {
    }

    public void MotionAndNormReceived(MOTiDevice device, string motion, string norm)
    {
    }

    public void MotionAndNormReceived(MOTiDevice device, long timestamp, bool calStatus, string motion, string norm)
    {
    }

    /// <summary>
    /// Events for addresses not in connectedSensors are dropped. This covers events that arrive
    /// after DisconnectSensor or before the connect handler has registered the device.
    /// </summary>
    public void SensorMotionReceived(MOTiDevice device, int dataCount, long timestamp, sbyte status, string acc,
        string gyro, string mag, string motion)
    {
        string address = device.GetAddress();
        if (!this.connectedSensors.ContainsKey(address))
        {
            return;
        }

        //handle acc gyro quat
        // The plug-in writes the numbers with a decimal point, whatever the phone's locale.
        float[] accs = Array.ConvertAll(acc.Split(",", StringSplitOptions.None), s => float.Parse(s, CultureInfo.InvariantCulture));
        float[] gyros = Array.ConvertAll(gyro.Split(",", StringSplitOptions.None), s => float.Parse(s, CultureInfo.InvariantCulture));
        float[] motions = Array.ConvertAll(motion.Split(",", StringSplitOptions.None), s => float.Parse(s, CultureInfo.InvariantCulture));

        // Remaps axes into the app's frame. Acc (a0, a1, a2) becomes (-a2, a0, -a1); for example
        // (1, 2, 3) gives (-3, 1, -2). Gyro (g0, g1, g2) becomes (-g2, -g0, g1).
        System.Numerics.Vector3 _accData = new System.Numerics.Vector3(accs[2] * -1, accs[0], accs[1] * -1);
        System.Numerics.Vector3 _gyroData = new System.Numerics.Vector3(gyros[2] * -1, gyros[0] * -1, gyros[1]);
        // The first value in the motion string is moved to the fourth (W) slot and the other three
        // shift forward. For example "1,0,0,0" gives (0, 0, 0, 1).
        System.Numerics.Vector4 _quatYZX = new System.Numerics.Vector4(motions[1], motions[2], motions[3], motions[0]);

        var eulerAngles = Utilities.QuaternionToEulerAngles(_quatYZX, RotationOrder.ZYX);
        //y,z,x
        System.Numerics.Vector3 _euler = new System.Numerics.Vector3(eulerAngles.Y, eulerAngles.Z * -1 - 90, eulerAngles.X);
        this.currentSensorEuler[address] = _euler;
        this.currentSensorGyro[address] = _gyroData;

        // The second argument is always 0 here, and the event is skipped when no handler is
        // attached.
        this.OnRealtimeUpdate?.Invoke(this,
            new InertialDataUpdateEventArgs(address, 0, _accData, _gyroData, _euler, _quatYZX));
    }

    public void BatteryLevelReceived(MOTiDevice device, int level)
    {
    }

    public void CalibrationResetSuccess(MOTiDevice device)
    {
    }

    public void CalibrationValueReceived(MOTiDevice device, string value)
    {
    }

    /// <summary>
    /// Scanning stops first, so no new scan results land while the connected devices are being
    /// released.
    /// </summary>
    public override void Close()
    {
        StopScanSensor();
        DisconnectSensors();
    }

    /// <summary>
    /// Clears old results before scanning so that devices from an earlier scan cannot be passed to
    /// ConnectSensor.
    /// </summary>
    public override void StartScanSensor()
    {
        Debug.Log(tagName + "StartScanSensor");

        scannedSensors.Clear();
        scannedMOTiDevice.Clear();

        scanner.StartScan(motiScannerCallback);

        isBleScanning = true;
    }

    /// <summary>
    /// Clearing the scanned maps here means ConnectSensor returns false for every address until a
    /// new scan finds it.
    /// </summary>
    public override void StopScanSensor()
    {
        isBleScanning = false;

        scanner.StopScan();

        scannedSensors.Clear();
        scannedMOTiDevice.Clear();

        Debug.Log(tagName + "StopScanSensor");
    }

    /// <summary>
    /// Returns false at once for an address not found in the last scan. Otherwise the task
    /// completes only when the device reports connected, disconnected or no-support.
    /// </summary>
    public override async System.Threading.Tasks.Task<bool> ConnectSensor(string address)
    {
        if (!scannedSensors.ContainsKey(address))
        {
            return await System.Threading.Tasks.Task.FromResult(false);
        }

        var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();

        // The handler is declared as null first so that the lambda can refer to itself and
        // unsubscribe after the first final state for this address.
        Action<MOTiDevice, int> connectionChanged = null;
        connectionChanged = (device, state) =>
        {
            if (device.GetAddress() == address)
            {
                if (state == MOTiDevice.CONNECTION_STATE_CONNECTED)
                {
                    motiCallback.connectionChanged -= connectionChanged;

                    // Dictionary.Add throws if the address is already present, so connecting an
                    // address that is still connected fails inside this handler.
                    connectedSensors.Add(address, new DeviceInfo
                    {
                        DeviceName = device.GetName(),
                        Address = device.GetAddress(),
                        DeviceId = device.GetJmexMac()
                    });

                    connectedMOTiDevice.Add(address, device);
                    currentSensorEuler.Add(address, new System.Numerics.Vector3(0, 0, 0));
                    currentSensorGyro.Add(address, new System.Numerics.Vector3(0, 0, 0));
                    Debug.Log(tagName + " Device " + address + " connected");
                    tcs.SetResult(true);
                }
                else if (state == MOTiDevice.CONNECTION_STATE_DISCONNECTED ||
                         state == MOTiDevice.CONNECTION_STATE_NO_SUPPORT)
                {
                    motiCallback.connectionChanged -= connectionChanged;
                    Debug.Log(tagName + " Cannot open device " + address);
                    tcs.SetResult(false);
                }
            }
        };

        motiCallback.connectionChanged += connectionChanged;
        // The handler is attached before Connect is called, so a state change reported during
        // Connect is not missed.
        scannedMOTiDevice[address].Connect(false);

        return await tcs.Task;
    }

    /// <summary>
    /// Unknown addresses are ignored, which lets the disconnect event handler and DisconnectSensors
    /// call this freely.
    /// </summary>
    public override void DisconnectSensor(string address)
    {
        if (!connectedSensors.ContainsKey(address))
        {
            return;
        }

        // The device is read before its entries are removed. Once they are gone, a later
        // disconnected event for this address finds no entry and does not release it a second
        // time.
        MOTiDevice device = connectedMOTiDevice[address];
        connectedSensors.Remove(address);
        connectedMOTiDevice.Remove(address);
        currentSensorEuler.Remove(address);
        currentSensorGyro.Remove(address);
        device.Disconnect();
        Debug.Log(tagName + " Device " + address + " Disconnected");
    }

    public override void DisconnectSensors()
    {
        // Works on a snapshot because DisconnectSensor removes entries, and removing from a
        // dictionary while enumerating it throws InvalidOperationException.
        var toRemove = connectedSensors.ToList();
        foreach (var pair in toRemove)
        {
            DisconnectSensor(pair.Key);
        }
    }

    /// <summary>
    /// Runs synchronously and returns an already-completed task.
    /// </summary>
    public override System.Threading.Tasks.Task<bool> StartMeasurement(string address)
    {
        if (!connectedSensors.ContainsKey(address))
        {
            return System.Threading.Tasks.Task.FromResult(false);
        }

        MOTiDevice device = connectedMOTiDevice[address];

        device.SetOutputInterval(MOTiSdk.OutputInterval10);

        // 100 ms delay time for modules initialization
        System.Threading.SpinWait.SpinUntil(() => false, 100);

        // The result reports only whether the start request succeeded; the data itself arrives
        // later through SensorMotionReceived.
        bool result = device.StartSensorMotion(true, 0);
        Debug.Log(tagName + " Device " + address + " StartMeasurement " + result);

        return System.Threading.Tasks.Task.FromResult(result);
    }

    /// <summary>
    /// Returns false for an unconnected address, otherwise the device's own Stop result.
    /// </summary>
    public override bool StopMeasurement(string address)
    {
        if (!connectedSensors.ContainsKey(address))
        {
            return false;
        }

        MOTiDevice device = connectedMOTiDevice[address];
        bool result = device.Stop();
        Debug.Log(tagName + " Device " + address + " StopMeasurement " + result);

        return result;
    }

    // unsupported
    public override System.Threading.Tasks.Task<bool> StartRecord(string address)
    {
        return System.Threading.Tasks.Task.FromResult(false);
    }

    // unsupported
    public override System.Threading.Tasks.Task<bool> StartRecord(string address, int seconds)
    {
        return System.Threading.Tasks.Task.FromResult(false);
    }

    // unsupported
    public override bool StopRecord(string address)
    {
        return false;
    }

    // unsupported
    public override bool ResetHeading(string address)
    {
        return false;
    }

    // unsupported
    public override bool RevertHeading(string address)
    {
        return false;
    }

    /// <summary>
    /// These USB, export, flash, blink and memory members report false, zero or nothing, so
    /// Bluetooth scanning is the only discovery path this manager offers.
    /// </summary>
    public override void StartScanUsbSensors()
    {
    }

    public override void StopScanUsbSensors()
    {
    }

    public override System.Threading.Tasks.Task<bool> ConnectUsbSensor(string address)
    {
        return System.Threading.Tasks.Task.FromResult(false);
    }

    public override void DisconnectUsbSensor(string address)
    {
    }

    public override void DisconnectUsbSensors()
    {
    }

    public override System.Threading.Tasks.Task<bool> StartExportRecordData(string address,
        ExportDataInterface exportDataInterface)
    {
        return System.Threading.Tasks.Task.FromResult(false);
    }

    public override void StopExportRecordData(string address)
    {
    }

    public override System.Threading.Tasks.Task EraseFlash(string address)
    {
        return System.Threading.Tasks.Task.CompletedTask;
    }

    public override bool IsErasing(string address)
    {
        return false;
    }

    public override void Blink(string address)
    {
    }

    /// <summary>
    /// Returns 0 for an address that is not connected, which callers cannot tell apart from an
    /// empty battery.
    /// </summary>
    public override int GetBatteryLevel(string address)
    {
        if (!this.connectedSensors.ContainsKey(address))
        {
            return 0;
        }

        return this.connectedMOTiDevice[address].GetBatteryLevel();
    }

    /// <summary>
    /// The same fixed string is returned for any address, whether or not it is connected.
    /// </summary>
    public override string GetHardwareVersion(string address)
    {
        return "1.0.0";
    }

    /// <summary>
    /// Returns an empty string for an address that is not connected.
    /// </summary>
    public override string GetFirmwareVersion(string address)
    {
        if (!this.connectedSensors.ContainsKey(address))
        {
            return string.Empty;
        }

        return this.connectedMOTiDevice[address].GetFirmwareVersion();
    }

    public override System.Threading.Tasks.Task<int> GetMemoryAvailable(string address)
    {
        return System.Threading.Tasks.Task.FromResult(0);
    }
}

/// <summary>
/// Java calls onMOTiDeviceScanned through this proxy, which implements the Java interface named in
/// the base constructor call.
/// </summary>
public class MOTiScannerAndroidCallback : AndroidJavaProxy
{
    public MOTiScannerAndroidCallback() : base("com.jmex.moti.libmoti.ZALDATOTiScannerCallback")
    {
    }

    public void onMOTiDeviceScanned(AndroidJavaObject list)
    {
        // The using block releases the Java list reference once the deviceScanned handlers return.
        using (list)
        {
            List<MOTiDevice> results = new List<MOTiDevice>();

            deviceScanned?.Invoke(results);
        }
    }

    /// <summary>
    /// This is a public delegate field; the MOTiManager constructor attaches MOTiDeviceScanned to
    /// it.
    /// </summary>
    public System.Action<List<MOTiDevice>> deviceScanned;
}

public class MOTiScanner
{
    public MOTiScanner()
    {
    }

    public void StartScan(MOTiScannerAndroidCallback callback)
    {
    }

    public void StopScan()
    {
    }
}

/// <summary>
/// Keeps one results list across scans. The wrappers from the previous scan are disposed before the
/// list is reused, so a list handed to the callback is valid only until the next scan event.
/// </summary>
public class MOTiScannerCallback : AndroidJavaProxy
{
    private ZALDATOTiScannerCallback callback;

    public MOTiScannerCallback(ZALDATOTiScannerCallback callback) : base("com.jmex.moti.libmoti.ZALDATOTiScannerCallback")
    {
        this.callback = callback;
    }

    public void onMOTiDeviceScanned(AndroidJavaObject list)
    {
        foreach (MOTiDevice motiDevice in results)
        {
            motiDevice.Dispose();
        }

        results.Clear();

        using (list)
        {
            callback.OnMOTiDeviceScanned(results);
        }
    }

    List<MOTiDevice> results = new List<MOTiDevice>();
}

/// <summary>
/// Each on* method maps the Java device object to a cached MOTiDevice wrapper and forwards the call
/// with the same arguments to the callback. The only change is that the timestamp is cast to uint
/// for sensor-motion events.
/// </summary>
public class MOTiDeviceCallback : AndroidJavaProxy
{
    private ZALDATOTiDeviceCallback callback;

    public MOTiDeviceCallback(ZALDATOTiDeviceCallback callback) : base("com.jmex.moti.libmoti.ZALDATOTiDeviceCallback")
    {
        this.callback = callback;

        motiAry.Clear();
    }

    public void onMOTiConnectionChanged(AndroidJavaObject device, int state)
    {
        MOTiDevice motiDevice = GetMOTiFromAJO(device);
        callback.OnMOTiConnectionChanged(motiDevice, state);
    }

    public void onRawDataReceived(AndroidJavaObject device, string acc, string gyro, string mag)
    {
        MOTiDevice motiDevice = GetMOTiFromAJO(device);
        callback.OnRawDataReceived(motiDevice, acc, gyro, mag);
    }

    public void onSensorDataReceived(AndroidJavaObject device, string acc, string gyro, string mag)
    {
        MOTiDevice motiDevice = GetMOTiFromAJO(device);
        callback.OnSensorDataReceived(motiDevice, acc, gyro, mag);
    }

    public void onMotionDataReceived(AndroidJavaObject device, string motion)
    {
        MOTiDevice motiDevice = GetMOTiFromAJO(device);
        callback.OnMotionDataReceived(motiDevice, motion);
    }

    public void onRawAndMotionDataReceived(AndroidJavaObject device, string acc, string gyro, string mag, string motion)
    {
        MOTiDevice motiDevice = GetMOTiFromAJO(device);
        callback.OnRawAndMotionDataReceived(motiDevice, acc, gyro, mag, motion);
    }

    public void onMotionAndNormReceived(AndroidJavaObject device, string motion, string norm)
    {
        MOTiDevice motiDevice = GetMOTiFromAJO(device);
        callback.OnMotionAndNormReceived(motiDevice, motion, norm);
    }

    public void onMotionAndNormReceived(AndroidJavaObject device, long timestamp, bool calStatus, string motion,
        string norm)
    {
        MOTiDevice motiDevice = GetMOTiFromAJO(device);
        callback.OnMotionAndNormReceived(motiDevice, timestamp, calStatus, motion, norm);
    }

    public void onSensorMotionReceived(AndroidJavaObject device, int dataCount, long timestamp, sbyte status, string acc,
        string gyro, string mag, string motion)
    {
        MOTiDevice motiDevice = GetMOTiFromAJO(device);
        callback.OnSensorMotionReceived(motiDevice, dataCount, (uint)timestamp, status, acc, gyro, mag, motion);
    }

    public void onBatteryLevelReceived(AndroidJavaObject device, int level)
    {
        MOTiDevice motiDevice = GetMOTiFromAJO(device);
        callback.OnBatteryLevelReceived(motiDevice, level);
    }

    public void onCalibrationResetSuccess(AndroidJavaObject device)
    {
        MOTiDevice motiDevice = GetMOTiFromAJO(device);
        callback.OnCalibrationResetSuccess(motiDevice);
    }

    public void onCalibrationValueReceived(AndroidJavaObject device, string value)
    {
        MOTiDevice motiDevice = GetMOTiFromAJO(device);
        callback.OnCalibrationValueReceived(motiDevice, value);
    }

    private MOTiDevice GetMOTiFromAJO(AndroidJavaObject ajo)
    {
        // Lookup matches on the device's address, so each device is cached once and its Java
        // object is refreshed on later calls.
        string address = new MOTiDevice(ajo).GetAddress();

        MOTiDevice result;
        // A linear search, so its cost grows with the number of distinct devices this callback has
        // seen.
        var existingIndex = motiAry.FindIndex(m => m.GetAddress() == address);
        if (existingIndex == -1)
        {
            result = new MOTiDevice(ajo);
            motiAry.Add(result);
        }
        else
        {
            result = motiAry[existingIndex];
            // The cached wrapper is kept, so callers holding it see the fresh Java object.
            result.UpdateAjo(ajo);
        }

        return result;
    }

    List<MOTiDevice> motiAry = new List<MOTiDevice>();
}

/// <summary>
/// Each member here either does nothing or returns false or null.
/// </summary>
public static class MOTiSdkMgr
{
    private static AndroidJavaObject getActivity()
    {
        return null;
    }

    /// <summary>
    /// The MOTiManager constructor calls this with the callback it has already wired.
    /// </summary>
    public static void SetMOTiCallback(MOTiAndroidCallback callback)
    {
    }

    public static MOTiDevice[] GetConnectedDevice()
    {
        return null;
    }

    public static bool StartRawData()
    {
        return false;
    }

    public static bool StartSensorData()
    {
        return false;
    }

    public static bool StartMotion()
    {
        return false;
    }

    public static bool StartRawAndMotion()
    {
        return false;
    }

    public static bool StartSensorMotion()
    {
        return false;
    }

    public static bool StartCalibration()
    {
        return false;
    }

    public static bool Stop()
    {
        return false;
    }

    public static void Disconnect()
    {
    }

    public static bool SetOutputInterval(int interval)
    {
        return false;
    }

    public static bool StartMotionAndNorm()
    {
        return false;
    }

    public static bool StartMotionAndNorm(long timestamp)
    {
        return false;
    }

    public static bool ResetCalibrationValue()
    {
        return false;
    }
}
