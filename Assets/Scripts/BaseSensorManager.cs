/*
 * Shared state and contract for every sensor adapter. Subclasses fill dictionaries keyed by
 * address: scanned and connected devices for both BLE and USB, and the latest Euler angles and
 * angular velocity per connected sensor. Subclasses also set the scanning flags and the feature
 * set. They raise four delegate fields that InertialSensorManager subscribes to and forwards. The
 * non-abstract getters return these fields directly. GetCurrentSensorEuler and
 * GetCurrentSensorGyro check connectedSensors but read from the caches, so a subclass must add a
 * cache entry whenever it adds a connected sensor, as ALDAManager does.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;

/// <summary>
/// This class defines the abstract methods of an inertial sensor manager.
/// 
/// To add a new type of inertial sensor, a new InertialSensorManager has to
/// be extend the BaseSensorManager class.
/// </summary>
public abstract class BaseSensorManager
{
    /// <summary>
    /// Both dictionaries are keyed by the device address and are filled only by subclasses.
    /// </summary>
    protected Dictionary<string, DeviceInfo> scannedSensors = new Dictionary<string, DeviceInfo>();
    protected Dictionary<string, DeviceInfo> connectedSensors = new Dictionary<string, DeviceInfo>();

    protected Dictionary<string, DeviceInfo> scannedUsbSensors = new Dictionary<string, DeviceInfo>();
    protected Dictionary<string, DeviceInfo> connectedUsbSensors = new Dictionary<string, DeviceInfo>();

    /// <summary>
    /// The latest Euler angles and angular velocity for each address. They are written on sensor
    /// updates and read by the two getters further down.
    /// </summary>
    protected Dictionary<string, Vector3> currentSensorEuler = new();
    protected Dictionary<string, Vector3> currentSensorGyro = new();

    protected Dictionary<string, ExportDataInterface> sensorExportDataInterface = new Dictionary<string, ExportDataInterface>();


    protected InertialSensorFeature sensorFeature;
    /// <summary>
    /// A subclass may read this flag from a worker thread. ALDAManager's polling loop stops when
    /// the flag turns false.
    /// </summary>
    protected bool isBleScanning = false;
    protected bool isUsbScanning = false;

    /// <summary>
    /// These are public delegate fields, not events, so any holder can invoke them or replace them
    /// outright. InertialSensorManager attaches to them with += and detaches with -=.
    /// </summary>
    public EventHandler<InertialDataUpdateEventArgs> OnRealtimeUpdate;
    public EventHandler<InertialDataUpdateEventArgs> OnRecordUpdate;
    public EventHandler<ProgressUpdateEventArgs> OnProgressUpdate;
    public EventHandler<RecordDataDoneEventArgs> OnRecordedDataDone;

    public abstract void Close();

    // methods

    public virtual InertialSensorFeature GetInertialSensorFeature()
    {
        return sensorFeature;
    }

    /// <summary>
    /// Returns the dictionary itself, not a copy, so entries that a scan adds later show up in the
    /// object the caller holds.
    /// </summary>
    public virtual Dictionary<string, DeviceInfo> GetScannedSensors()
    {
        return scannedSensors;
    }

    public virtual DeviceInfo GetScannedSensor(string address)
    {
        // The dictionary indexer throws KeyNotFoundException for an address that is not listed.
        // The angle getters below return zero in that case instead.
        return scannedSensors[address];
    }

    public virtual int GetScannedSensorCount()
    {
        return scannedSensors.Count;
    }

    public virtual Dictionary<string, DeviceInfo> GetConnectedSensors()
    {
        return connectedSensors;
    }

    public virtual DeviceInfo GetConnectedSensor(string address)
    {
        // Throws KeyNotFoundException for an address that is not connected.
        return connectedSensors[address];
    }

    public virtual int GetConnectedSensorCount()
    {
        return connectedSensors.Count;
    }

    public virtual Dictionary<string, DeviceInfo> GetScannedUsbSensors()
    {
        return scannedUsbSensors;
    }

    public virtual int GetScannedUsbSensorsCount()
    {
        return scannedUsbSensors.Count;
    }

    public virtual Dictionary<string, DeviceInfo> GetConnectedUsbSensors()
    {
        return connectedUsbSensors;
    }

    public virtual int GetConnectedUsbSensorsCount()
    {
        return connectedUsbSensors.Count;
    }

    public virtual bool IsBleScanning()
    {
        return isBleScanning;
    }

    public virtual bool IsUsbScanning()
    {
        return isUsbScanning;
    }

    // methods

    public abstract void StartScanSensor();

    public abstract void StopScanSensor();

    public abstract Task<bool> ConnectSensor(string address);

    public abstract void DisconnectSensor(string address);

    public abstract void DisconnectSensors();

    public abstract Task<bool> StartMeasurement(string address);

    public abstract bool StopMeasurement(string address);

    public abstract Task<bool> StartRecord(string address);

    public abstract Task<bool> StartRecord(string address, int seconds);

    public abstract bool StopRecord(string address);

    public abstract bool ResetHeading(string address);

    public abstract bool RevertHeading(string address);

    public Vector3 GetCurrentSensorEuler(string address)
    {
        // An address that is not connected gives a zero vector. A connected address with no cache
        // entry would throw.
        if (!connectedSensors.ContainsKey(address))
        {
            return new Vector3(0, 0, 0);
        }

        return currentSensorEuler[address];
    }

    public Vector3 GetCurrentSensorGyro(string address)
    {
        if (!connectedSensors.ContainsKey(address))
        {
            return new Vector3(0, 0, 0);
        }

        return currentSensorGyro[address];
    }

    public abstract void StartScanUsbSensors();

    public abstract void StopScanUsbSensors();

    public abstract Task<bool> ConnectUsbSensor(string address);

    public abstract void DisconnectUsbSensor(string address);

    public abstract void DisconnectUsbSensors();

    public abstract Task<bool> StartExportRecordData(string address, ExportDataInterface exportDataInterface);

    public abstract void StopExportRecordData(string address);

    public abstract Task EraseFlash(string address);

    public abstract bool IsErasing(string address);
    
    public abstract void Blink(string address);

    public abstract int GetBatteryLevel(string address);

    public abstract string GetHardwareVersion(string address);

    public abstract string GetFirmwareVersion(string address);

    public abstract Task<int> GetMemoryAvailable(string address);
}
