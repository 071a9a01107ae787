/*
 * A Unity singleton facade that forwards every sensor call to the adapter for the current
 * SensorType. SetSensorType closes the previous adapter and then InitManager builds the new one:
 * an ALDA adapter, a MOTi adapter, or a MovellaDot adapter chosen by whether the app runs on
 * Android. InitManager then attaches four private forwarders. These re-raise the adapter's events
 * through this object's public delegate fields, with this object as sender, and catch any
 * exception a subscriber throws. Closing runs on the thread pool, so a type switch returns before
 * the old adapter has finished shutting down. Every forwarding method indexes the current slot
 * directly, so SetSensorType must have run first.
 */
using System;
using System.Threading;
using UnityEngine;

/// <summary>
/// This class is the central unit of the SDK for the unity users. It delegates the work
/// to the sensor-specific classes based on the sensor type. It is intended for the users 
/// who wish to work with the unity components:
/// 
/// 1. Drag and drop this class to the unity components
/// 2. Call it from other codes      
/// </summary>
public class InertialSensorManager : SingletonWithMono<InertialSensorManager>
{
    /// <summary>
    /// Holds the enum's default value until SetSensorType is called.
    /// </summary>
    private SensorType currentSensorType;

    /// <summary>
    /// One slot per name in SensorType, indexed by the enum's integer value.
    /// </summary>
    private BaseSensorManager[] sensorManagers = new BaseSensorManager[Enum.GetNames(typeof(SensorType)).Length];

    /// <summary>
    /// Public delegates that consumers subscribe to. They mirror the adapter's four events.
    /// </summary>
    public EventHandler<InertialDataUpdateEventArgs> OnRealtimeDataUpdate;
    public EventHandler<InertialDataUpdateEventArgs> OnRecordDataUpdate;
    public EventHandler<ProgressUpdateEventArgs> OnProgressDataUpdate;
    public EventHandler<RecordDataDoneEventArgs> OnRecordedDataDone;

    // Unity's methods

    private void Start()
    {
    }

    private void Update()
    {

    }

    /// <summary>
    /// Queues the close of the active adapter when the application exits.
    /// </summary>
    private void OnApplicationQuit()
    {
        CloseManager();
    }

    // methods

    public SensorType GetCurrentSensorType()
    {
        return currentSensorType;
    }

    public void SetSensorType(SensorType sensorType)
    {
        // Checks the slot of the old type. When switching from ALDA to MOTi, the ALDA adapter is
        // closed on a worker thread while the MOTi adapter is created right away on this one.
        if (sensorManagers[(int)currentSensorType] != null)
        {
            CloseManager();
        }

        currentSensorType = sensorType;
        InitManager();
    }
    
    /// <summary>
    /// Stores a new adapter in the slot for currentSensorType, replacing whatever the slot held,
    /// and then subscribes the forwarders to it.
    /// </summary>
    public void InitManager()
    {
        if (currentSensorType == SensorType.ALDA)
        {
            sensorManagers[(int)currentSensorType] = new ALDAManager();
        }
        else if (currentSensorType == SensorType.MovellaDot && Application.platform == RuntimePlatform.Android)
        {
            sensorManagers[(int)currentSensorType] = new AndroidXsDotManager();
        }
        else if (currentSensorType == SensorType.MovellaDot)
        {
            sensorManagers[(int)currentSensorType] = new WindowsXsDotManager();
        }
        else if (currentSensorType == SensorType.MOTi)
        {
            sensorManagers[(int)currentSensorType] = new MOTiManager();
        }

        // These are the same method groups that CloseManager removes, so its -= detaches exactly
        // these handlers.
        sensorManagers[(int)currentSensorType].OnRealtimeUpdate += OnRealtimeUpdate;
        sensorManagers[(int)currentSensorType].OnRecordUpdate += OnRecordUpdate;
        sensorManagers[(int)currentSensorType].OnProgressUpdate += OnProgressUpdate;
        sensorManagers[(int)currentSensorType].OnRecordedDataDone += OnRecordedDone;
    }

    public void CloseManager()
    {
        var lastSensorType = currentSensorType;
        // The adapter itself is captured too: SetSensorType may store a new adapter of the same
        // type in the slot before the worker runs. With none set there is nothing to close.
        var lastSensorManager = sensorManagers[(int)lastSensorType];
        if (lastSensorManager == null)
        {
            return;
        }
        // Runs on a worker thread so that a slow Close, such as ALDA closing each port, does not
        // block the caller.
        ThreadPool.QueueUserWorkItem((callback) =>
        {
            // Detaching first stops data from this adapter reaching the public delegates while it
            // shuts down.
            lastSensorManager.OnRealtimeUpdate -= OnRealtimeUpdate;
            lastSensorManager.OnRecordUpdate -= OnRecordUpdate;
            lastSensorManager.OnProgressUpdate -= OnProgressUpdate;
            lastSensorManager.OnRecordedDataDone -= OnRecordedDone;

            lastSensorManager.Close();
            // The slot is cleared only after Close, so calls for that type made in between still
            // reach the closing adapter; a new adapter stored there meanwhile stays.
            Interlocked.CompareExchange(ref sensorManagers[(int)lastSensorType], null, lastSensorManager);
        });
    }

    /// <summary>
    /// Each forwarder replaces the sender with this manager and catches subscriber exceptions so
    /// they do not propagate back to the adapter that raised the event. Realtime exceptions are
    /// dropped silently, and the other three are logged.
    /// </summary>
    private void OnRealtimeUpdate(object sender, InertialDataUpdateEventArgs e)
    {
        try
        {
            // The null-conditional call makes it harmless to have no subscriber.
            OnRealtimeDataUpdate?.Invoke(this, e);
        }
        catch
        {
        }
    }

    private void OnRecordUpdate(object sender, InertialDataUpdateEventArgs e)
    {
        try
        {
            OnRecordDataUpdate?.Invoke(this, e);
        }
        catch(Exception ex)
        {
            Debug.Log(ex.ToString());
        }
    }

    private void OnProgressUpdate(object sender, ProgressUpdateEventArgs e)
    {
        try
        {
            OnProgressDataUpdate?.Invoke(this, e);
        }
        catch(Exception ex)
        {
            Debug.Log(ex.ToString());
        }
    }

    private void OnRecordedDone(object sender, RecordDataDoneEventArgs e)
    {
        try
        {
            OnRecordedDataDone?.Invoke(this, e);
        }
        catch (Exception ex)
        {
            Debug.Log(ex.ToString());
        }
    }

    /// <summary>
    /// This and every method below use the adapter in the current slot, so they need SetSensorType
    /// to have created one.
    /// </summary>
    public InertialSensorFeature GetInertialSensorFeature()
    {
        return sensorManagers[(int)currentSensorType].GetInertialSensorFeature();
    }

    public void StartScanSensor()
    {
        sensorManagers[(int)currentSensorType].StartScanSensor();
    }
    
    public void StopScanSensor()
    {
        sensorManagers[(int)currentSensorType].StopScanSensor();
    }

    /// <summary>
    /// Awaiting passes the adapter's exceptions on to the caller, for example an ALDA port that
    /// fails to open.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> ConnectSensor(string address)
    {
        return await sensorManagers[(int)currentSensorType].ConnectSensor(address);
    }

    public void DisconnectSensor(string address)
    {
        sensorManagers[(int)currentSensorType].DisconnectSensor(address);
    }

    public void DisconnectSensors()
    {
        sensorManagers[(int)currentSensorType].DisconnectSensors();
    }

    public async System.Threading.Tasks.Task<bool> StartMeasurement(string address)
    {
        return await sensorManagers[(int)currentSensorType].StartMeasurement(address);
    }

    public bool StopMeasurement(string address)
    {
        return sensorManagers[(int)currentSensorType].StopMeasurement(address);
    }

    public async System.Threading.Tasks.Task<bool> StartRecord(string address)
    {
        return await sensorManagers[(int)currentSensorType].StartRecord(address);
    }

    public async System.Threading.Tasks.Task<bool> StartRecord(string address, int seconds)
    {
        return await sensorManagers[(int)currentSensorType].StartRecord(address, seconds);
    }

    public bool StopRecord(string address)
    {
        return sensorManagers[(int)currentSensorType].StopRecord(address);
    }

    public bool ResetHeading(string address)
    {
        return sensorManagers[(int)currentSensorType].ResetHeading(address);
    }

    public bool RevertHeading(string address)
    {
        return sensorManagers[(int)currentSensorType].RevertHeading(address);
    }

    public void StartScanUsbSensors()
    {
        sensorManagers[(int)currentSensorType].StartScanUsbSensors();
    }

    public void StopScanUsbSensors()
    {
        sensorManagers[(int)currentSensorType].StopScanUsbSensors();
    }

    public async System.Threading.Tasks.Task<bool> ConnectUsbSensor(string address)
    {
        return await sensorManagers[(int)currentSensorType].ConnectUsbSensor(address);
    }

    public void DisconnectUsbSensor(string address)
    {
        sensorManagers[(int)currentSensorType].DisconnectUsbSensor(address);
    }

    public void DisconnectUsbSensors()
    {
        sensorManagers[(int)currentSensorType].DisconnectUsbSensors();
    }

    public async System.Threading.Tasks.Task<bool> StartExportRecordData(string address, ExportDataInterface exportDataInterface)
    {
        return await sensorManagers[(int)currentSensorType].StartExportRecordData(address, exportDataInterface);
    }

    public void StopExportRecordData(string address)
    {
        sensorManagers[(int)currentSensorType].StopExportRecordData(address);
    }

    public async System.Threading.Tasks.Task EraseFlash(string address)
    {
        await sensorManagers[(int)currentSensorType].EraseFlash(address);
    }
    public bool IsErasing(string address)
    {
        return sensorManagers[(int)currentSensorType].IsErasing(address);
    }

    public void Blink(string address)
    {
        sensorManagers[(int)currentSensorType].Blink(address);
    }

    public int GetBatteryLevel(string address)
    {
        return sensorManagers[(int)currentSensorType].GetBatteryLevel(address);
    }

    public string GetHardwareVersion(string address)
    {
        return sensorManagers[(int)currentSensorType].GetHardwareVersion(address);
    }

    public string GetFirmwareVersion(string address)
    {
        return sensorManagers[(int)currentSensorType].GetFirmwareVersion(address);
    }

    public async System.Threading.Tasks.Task<int> GetMemoryAvailable(string address)
    {
        return await sensorManagers[(int)currentSensorType].GetMemoryAvailable(address);
    }

    // getter

    public System.Collections.Generic.Dictionary<string, DeviceInfo> GetScannedSensors()
    {
        // Returns the adapter's live dictionary, not a copy.
        return sensorManagers[(int)currentSensorType].GetScannedSensors();
    }

    public DeviceInfo GetScannedSensor(string address)
    {
        return sensorManagers[(int)currentSensorType].GetScannedSensor(address);
    }

    public int GetScannedSensorCount()
    {
        return sensorManagers[(int)currentSensorType].GetScannedSensorCount();
    }

    public System.Collections.Generic.Dictionary<string, DeviceInfo> GetConnectedSensors()
    {
        return sensorManagers[(int)currentSensorType].GetConnectedSensors();
    }

    public DeviceInfo GetConnectedSensor(string address)
    {
        return sensorManagers[(int)currentSensorType].GetConnectedSensor(address);
    }

    public int GetConnectedSensorCount()
    {
        return sensorManagers[(int)currentSensorType].GetConnectedSensorCount();
    }

    public virtual System.Collections.Generic.Dictionary<string, DeviceInfo> GetScannedUsbSensors()
    {
        return sensorManagers[(int)currentSensorType].GetScannedUsbSensors();
    }

    public virtual int GetScannedUsbSensorsCount()
    {
        return sensorManagers[(int)currentSensorType].GetScannedUsbSensorsCount(); ;
    }

    public System.Collections.Generic.Dictionary<string, DeviceInfo> GetConnectedUsbSensors()
    {
        return sensorManagers[(int)currentSensorType].GetConnectedUsbSensors();
    }

    public int GetConnectedUsbSensorsCount()
    {
        return sensorManagers[(int)currentSensorType].GetConnectedUsbSensorsCount(); ;
    }
    public bool IsBleScanning()
    {
        return sensorManagers[(int)currentSensorType].IsBleScanning();
    }

    public bool IsUsbScanning()
    {
        return sensorManagers[(int)currentSensorType].IsUsbScanning();
    }

    /// <summary>
    /// Gives a zero vector for an address that the current adapter does not list as connected.
    /// </summary>
    public System.Numerics.Vector3 GetCurrentSensorEuler(string address)
    {
        return sensorManagers[(int)currentSensorType].GetCurrentSensorEuler(address);
    }

    public System.Numerics.Vector3 GetCurrentSensorGyro(string address)
    {
        return sensorManagers[(int)currentSensorType].GetCurrentSensorGyro(address);
    }
}
