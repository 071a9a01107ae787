/*
 * Treats each CP210x COM port that GearDongleFinder lists as an ALDA sensor and adapts it to the
 * BaseSensorManager contract. StartScanSensor starts a thread-pool loop that copies the port list
 * into scannedSensors about once a second; scanCount lets a replaced loop tell that it is stale.
 * ConnectSensor opens a ZALDATO.Bike.InertialSensor on the port and registers it under the same
 * address in connectedALDA, connectedSensors and both angle caches; DisconnectSensor undoes all
 * four. Each sensor update refreshes the caches and raises OnRealtimeUpdate. The remaining adapter
 * operations return fixed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using ZALDATO.Bike;
using UnityEngine;
using Vector3 = System.Numerics.Vector3;

/// <summary>
/// This class provides methods specific to the ALDA sensor.
/// </summary>
public class ALDAManager : BaseSensorManager
{
    /// <summary>
    /// Prefix for every log line written by this class.
    /// </summary>
    private static readonly string tagName = "[ALDAManager]";

    /// <summary>
    /// Open sensor objects keyed by port name. Entries are added and removed together with
    /// connectedSensors and the Euler and gyro caches.
    /// </summary>
    private Dictionary<string, ZALDATO.Bike.InertialSensor> connectedALDA;

    /// <summary>
    /// Counts the scans started, so a polling loop that a newer scan replaced stops.
    /// </summary>
    private int scanCount;

    public ALDAManager()
    {
        // All eight capability flags are false, in the constructor's order from battery level
        // through factory reset.
        sensorFeature = new InertialSensorFeature(false, false, false, false, false, false, false, false);
        scannedSensors = new Dictionary<string, DeviceInfo>();
        connectedSensors = new Dictionary<string, DeviceInfo>();
        connectedALDA = new Dictionary<string, ZALDATO.Bike.InertialSensor>();
    }

    // base abstract method overrides
    public override void Close()
    {
        // Stops the scan first, then empties the scanned list, then closes every open port.
        if (isBleScanning)
        {
            StopScanSensor();
        }
        scannedSensors.Clear();
        DisconnectSensors();
    }

    public override void StartScanSensor()
    {
        Debug.Log(tagName + " StartScanSensor");

        // The list is cleared even when a scan is already running, and that running loop refills
        // it on its next pass.
        scannedSensors.Clear();

        if (!isBleScanning)
        {
            isBleScanning = true;
            // The token is captured per scan. If scan 1 is stopped and scan 2 starts before loop 1
            // wakes, loop 1 sees 1 != 2, exits, and leaves the list to loop 2.
            int scan = ++scanCount;

            // Polling runs on the thread pool, so this method returns at once.
            ThreadPool.QueueUserWorkItem((object callBack) =>
            {
                GetScannedSensor(scan);
            });
        }
    }

    /// <summary>
    /// Only clears the flag. The polling loop sees it within about one second and then clears the
    /// scanned list itself, unless a newer scan has started meanwhile.
    /// </summary>
    public override void StopScanSensor()
    {
        isBleScanning = false;
        Debug.Log(tagName + " StopScanSensor");
    }

    /// <summary>
    /// Only a port listed in GearDongleFinder.ListCP210xComPortName and not yet connected is
    /// accepted. Any other address returns false without opening anything.
    /// </summary>
    public override async Task<bool> ConnectSensor(string address)
    {
        return await Task.Run(() =>
        {
            // An address is accepted only if it is currently listed and not already open. A second
            // connect to the same port returns false.
            if (GearDongleFinder.ListCP210xComPortName.Contains(address) && !connectedALDA.ContainsKey(address))
            {
                ZALDATO.Bike.InertialSensor ALDA = new ZALDATO.Bike.InertialSensor(address);
                ALDA.OnUpdate += InertialSensor_OnUpdate;
                // If Open throws, nothing has been registered yet, and the returned task faults
                // with that exception.
                ALDA.Open();
                connectedALDA.Add(address, ALDA);
                connectedSensors.Add(address, new DeviceInfo() { DeviceName = address, Address = address });
                // The caches are seeded with zero vectors, so GetCurrentSensorEuler and
                // GetCurrentSensorGyro return zero until the first update.
                currentSensorEuler.Add(address, new Vector3(0, 0, 0));
                currentSensorGyro.Add(address, new Vector3(0, 0, 0));
                Debug.Log(tagName + $" Device {address} connected");

                return true;
            }
            else
            {
                return false;
            }
        });
    }

    public override void DisconnectSensor(string address)
    {
        // Unknown addresses are ignored, so disconnecting twice is harmless.
        if (!connectedSensors.ContainsKey(address))
        {
            return;
        }

        // The entries are removed before the port is closed, so lookups stop finding the sensor
        // even if Close throws. Errors from unsubscribing or closing are discarded.
        var IMUSensor = connectedALDA[address];
        connectedALDA.Remove(address);
        connectedSensors.Remove(address);
        currentSensorEuler.Remove(address);
        currentSensorGyro.Remove(address);

        try
        {
            IMUSensor.OnUpdate -= InertialSensor_OnUpdate;
            IMUSensor.Close();
        }
        catch
        {

        }

        Debug.Log(tagName + $" Device {address} disconnected");
    }

    public override void DisconnectSensors()
    {
        // ToList takes a copy because DisconnectSensor removes from connectedALDA. Removing during
        // a foreach over the live dictionary would throw InvalidOperationException.
        foreach (var entry in connectedALDA.ToList())
        {
            DisconnectSensor(entry.Key);
        }
    }

    /// <summary>
    /// Enables real-time updates from the sensor. 
    /// </summary>
    /// <param name="address"></param>
    /// <returns></returns>
    public override Task<bool> StartMeasurement(string address)
    {
        // Returns a completed true task without contacting the sensor. The update handler is
        // already attached in ConnectSensor.
        return Task.FromResult(true);
    }

    public override bool StopMeasurement(string address)
    {
        return true;
    }

    /// <summary>
    /// The recording, heading, USB, export, flash, blink, battery, version and memory members that
    /// follow return fixed values or do nothing. This matches the all-false feature set built in
    /// the constructor.
    /// </summary>
    public override Task<bool> StartRecord(string address)
    {
        return Task.FromResult(false);
    }

    public override Task<bool> StartRecord(string address, int seconds)
    {
        return Task.FromResult(false);
    }

    public override bool StopRecord(string address)
    {
        return false;
    }

    public override bool ResetHeading(string address)
    {
        return false;
    }

    public override bool RevertHeading(string address)
    {
        return false;
    }

    public override void StartScanUsbSensors()
    {

    }

    public override void StopScanUsbSensors()
    {

    }

    public override Task<bool> ConnectUsbSensor(string address)
    {
        return Task.FromResult(false);
    }

    public override void DisconnectUsbSensor(string address)
    {

    }

    public override void DisconnectUsbSensors()
    {

    }

    public override Task<bool> StartExportRecordData(string address, ExportDataInterface exportDataInterface)
    {
        return Task.FromResult(false);
    }

    public override void StopExportRecordData(string address)
    {

    }

    public override Task EraseFlash(string address)
    {
        return Task.CompletedTask;
    }

    public override bool IsErasing(string address)
    {
        return false;
    }

    public override void Blink(string address)
    {

    }

    public override int GetBatteryLevel(string address)
    {
        return 0;
    }

    public override string GetHardwareVersion(string address)
    {
        return "1.0.0";
    }

    public override string GetFirmwareVersion(string address)
    {
        return "1.0.0";
    }

    public override Task<int> GetMemoryAvailable(string address)
    {
        return Task.FromResult(0);
    }

    // ALDA methods

    private void InertialSensor_OnUpdate(object sender, InertialDataUpdateEventArg e)
    {
        // The caches are keyed by the port name carried in the event, and the library's double
        // values are cast to float.
        currentSensorEuler[e.mportName] = new Vector3((float)e.r.Roll, (float)e.r.Pitch, (float)e.r.Yaw);
        currentSensorGyro[e.mportName] = new System.Numerics.Vector3((float)e.w.Wx, (float)e.w.Wy, (float)e.w.Wz);

        // Accelerations come from e.a, angular velocities from e.w, and the Euler vector from
        // roll, pitch and yaw. The timestamp is 0 and no quaternion is sent.
        InertialDataUpdateEventArgs realtimeData = new InertialDataUpdateEventArgs(e.mportName, 0,
            new System.Numerics.Vector3((float)e.a.Ax, (float)e.a.Ay, (float)e.a.Az),
            new System.Numerics.Vector3((float)e.w.Wx, (float)e.w.Wy, (float)e.w.Wz),
            new System.Numerics.Vector3((float)e.r.Roll, (float)e.r.Pitch, (float)e.r.Yaw),
            null
        );

        OnRealtimeUpdate.Invoke(this, realtimeData);
    }

    private void GetScannedSensor(int scan)
    {
        // Drops the results of any earlier scan before polling starts.
        scannedSensors.Clear();

        // Exits when StopScanSensor clears the flag or when a newer StartScanSensor has bumped
        // scanCount.
        while (isBleScanning && scan == scanCount)
        {
            // The condition is always false, so this is a plain 1000 ms wait. The stop flag is
            // therefore noticed within about one second.
            SpinWait.SpinUntil(() => { return false; }, 1000);

            List<string> ports = GearDongleFinder.ListCP210xComPortName;
            for (int i = 0; i < ports.Count; ++i)
            {
                // Assigning by index overwrites a port that is already listed instead of throwing.
                // A port that disappears stays in the list until it is cleared.
                scannedSensors[ports[i]] = new DeviceInfo() { DeviceName = "ALDA", Address = ports[i] };
            }
        }
        // Empties the list once scanning stops, so results do not outlive the scan. A loop that a
        // newer scan replaced leaves the list to it.
        if (scan == scanCount)
        {
            scannedSensors.Clear();
        }
    }
}
