/*
 * Connects an Android native sensor SDK to the BaseSensorManager interface for Bluetooth inertial
 * sensors. Three AndroidJavaProxy classes receive calls from the Java plugin. XSensAndroidCallback
 * turns each call into a C# Action, and AndroidXsDotManager subscribes to those Actions. Handlers
 * attached in the constructor cover scanning, lost connections, live samples and exported
 * recordings, which are raised again as OnRealtimeUpdate, OnRecordUpdate and OnRecordedDataDone.
 * Each async operation instead attaches one-shot handlers that filter by address, remove
 * themselves, issue the next SDK request and finally complete the task the caller awaits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using VectorMath;
using Vector3 = System.Numerics.Vector3;
using Vector4 = System.Numerics.Vector4;
using CONNECT_TYPE = XSenseDotSdk.CONNECT_TYPE;
using BATTERY_STATUS = XSenseDotSdk.BATTERY_STATUS;
using RECORDING_STATUS = XSenseDotSdk.RECORDING_STATUS;
using RECORDING_ID = XSenseDotSdk.RECORDING_ID;

/// <summary>
/// Sensor manager for the Android plugin. This class adds and removes an address in
/// connectedSensors, currentSensorEuler and currentSensorGyro together: all three on a completed
/// connect, and all three in DisconnectSensor.
/// </summary>
public class AndroidXsDotManager : BaseSensorManager
{
    private readonly static string tagName = "[AndroidDotManager]";
    /// <summary>
    /// Output rate sent by StartMeasurement. The next step waits for the device's output-rate
    /// update callback rather than for this call's return value.
    /// </summary>
    private readonly static ushort OUTPUTRATE_REALTIME = 60;
    /// <summary>
    /// Output rate sent by both StartRecord overloads, twice the live rate.
    /// </summary>
    private readonly static ushort OUTPUTRATE_RECORDING = 120;
    /// <summary>
    /// Payload mode applied only in StartMeasurement, before the output rate is set. The recording
    /// paths leave the mode as it is.
    /// </summary>
    private readonly static AndroidXsPayloadMode XSPAYLOADMODE = AndroidXsPayloadMode.CustomMode5;
    /// <summary>
    /// Filter profile sent, cast to int, by all three start paths once the output-rate update
    /// arrives.
    /// </summary>
    private readonly static XsUtility.FilterProfile FILTERPROFILE = XsUtility.FilterProfile.General;

    /// <summary>
    /// Source of every device event used here. Lifetime handlers are attached in the constructor,
    /// and per-operation handlers are attached by the async methods.
    /// </summary>
    private XSensAndroidCallback xSensCB;
    /// <summary>
    /// The OTA and error proxies are registered with the SDK but only log what they receive.
    /// </summary>
    private OTAAndroidCallback xSensOTACB;
    private ErrorAndroidCallback xSensErrorCB;
    private Dictionary<string, DeviceStatus> connectedXsDotDevices = new Dictionary<string, DeviceStatus>();
    /// <summary>
    /// Addresses with an erase in progress. EraseFlash adds an address before its request and
    /// removes it when the erase-done callback arrives, and IsErasing reads this list.
    /// </summary>
    private List<string> erasingSensorAddress = new List<string>();

    #region Public

    public AndroidXsDotManager() : base()
    {
        sensorFeature = new InertialSensorFeature(true, true, true, true, true, true, true, true);

        // Turns off reconnecting in the SDK, so a dropped link is handled by the DISCONNECTING
        // path of DotConnectionChanged.
        XSensSdkMgr.setReconnectEnabled(false);

        xSensCB = new XSensAndroidCallback();
        xSensOTACB = new OTAAndroidCallback();
        xSensErrorCB = new ErrorAndroidCallback();
        // Registers the three proxies with the SDK before any scan or connect can be issued, then
        // attaches the handlers that stay for the manager's lifetime.
        XSensSdkMgr.setXSensCallBack(xSensCB);
        XSensSdkMgr.setOTACallBack(xSensOTACB);
        XSensSdkMgr.setErrorCallback(xSensErrorCB);
        xSensCB.scannedSensor += ScannedSensor;
        xSensCB.dotConnectionChanged += DotConnectionChanged;
        xSensCB.dotDataChanged += DotDataChanged;
        xSensCB.dotDataExporting += DotDataExporting;
        xSensCB.dotAllDataExported += DotAllDataExported;
    }

    /// <summary>
    /// Adds each address once per scan and ignores repeats. The reported name is replaced by a
    /// fixed display name. Because StartScanSensor clears the map, a sensor seen in an earlier scan
    /// is listed again.
    /// </summary>
    private void ScannedSensor(string addr, string deviceName)
    {
        if (!scannedSensors.ContainsKey(addr))
        {
            scannedSensors.Add(addr, new DeviceInfo() { DeviceName = "Xsens DOT", Address = addr });
        }
    }

    /// <summary>
    /// Reacts only to DISCONNECTING for an address already in connectedSensors, which cleans up
    /// after a link lost outside DisconnectSensor. During ConnectSensor the address is not yet
    /// registered, so failures there go to that method's own handler.
    /// </summary>
    private void DotConnectionChanged(string addr, CONNECT_TYPE status)
    {
        Debug.Log(tagName + " Device " + addr + " DotConnectionChanged State: " + status.ToString());
        if (status == CONNECT_TYPE.CONN_STATE_DISCONNECTING && connectedSensors.ContainsKey(addr))
        {
            // An exception from the disconnect path is logged and swallowed, so it does not escape
            // the callback.
            try
            {
                Debug.Log(tagName + " Device " + addr + " Start Release.");
                DisconnectSensor(addr);
                Debug.Log(tagName + " Device " + addr + " Release Done.");
            }
            catch (Exception ex)
            {
                Debug.Log(ex.ToString());
            }
        }
    }

    /// <summary>
    /// Drops samples for addresses not registered as connected. This includes samples that arrive
    /// after DisconnectSensor has removed the entry.
    /// </summary>
    private void DotDataChanged(string addr, string dotData)
    {
        if (!connectedSensors.ContainsKey(addr))
        {
            return;
        }

        RealtimeData data = JsonUtility.FromJson<RealtimeData>(dotData);
        // Remaps the sensor axes by reversing their order and negating each one: acc [1, 2, 3]
        // becomes (-3, -2, -1). The gyro gets the same mapping.
        Vector3 localAccelero = new Vector3(data.acc[2] * -1, data.acc[1] * -1, data.acc[0] * -1);
        Vector3 localGyro = new Vector3(data.gyr[2] * -1, data.gyr[1] * -1, data.gyr[0] * -1);
        // Moves quat element 0 into the fourth (W) component and shifts elements 1 to 3 into X, Y
        // and Z. The reordered quaternion is both converted and passed on in the event.
        Vector4 q = new Vector4(data.quat[1], data.quat[2], data.quat[3], data.quat[0]);
        Vector3 localEuler = Utilities.QuaternionToEulerAngles(q, RotationOrder.ZXY);
        // Builds the reported angles from the ZXY result. Local (10, 20, 30) becomes (20, -120,
        // 10), where the middle value is -30 - 90.
        Vector3 globalEuler = new Vector3(localEuler.Y, localEuler.Z * -1 - 90, localEuler.X);
        // The latest angles and gyro are cached per address before the event fires. The indexer
        // overwrites entries that ConnectSensor created.
        currentSensorEuler[addr] = globalEuler;
        currentSensorGyro[addr] = localGyro;
        // Live samples carry timestamp 0. Only exported samples carry a sample time.
        OnRealtimeUpdate?.Invoke(this, new InertialDataUpdateEventArgs(addr, 0, localAccelero, localGyro, globalEuler, q));
    }

    /// <summary>
    /// Handles one sample of an exported recording started by StartExportRecordData. It does not
    /// check connectedSensors, and the file-info string is not read.
    /// </summary>
    private void DotDataExporting(string addr, string dotRecordingFileInfo, string dotData)
    {
        RealtimeData data = UnityEngine.JsonUtility.FromJson<RealtimeData>(dotData);
        uint timestamp = (uint)data.SampleTimeFine;
        Vector3 accelero = new Vector3(data.acc[2] * -1, data.acc[1] * -1, data.acc[0] * -1);
        Vector3 gyro = new Vector3(data.gyr[2] * -1, data.gyr[1] * -1, data.gyr[0] * -1);
        Vector4 q = new Vector4(data.quat[1], data.quat[2], data.quat[3], data.quat[0]);
        Vector3 euler = Utilities.QuaternionToEulerAngles(q, RotationOrder.ZXY);
        // Same remap as DotDataChanged, except the last angle is negated too: euler (10, 20, 30)
        // becomes (20, -120, -10).
        Vector3 globalEuler = new Vector3(euler.Y, euler.Z * -1 - 90, euler.X * -1);
        OnRecordUpdate?.Invoke(this, new InertialDataUpdateEventArgs(addr, timestamp, accelero, gyro, globalEuler, q));
    }

    /// <summary>
    /// Signals that the export begun by StartExportRecordData has finished for this address.
    /// </summary>
    private void DotAllDataExported(string addr)
    {
        Debug.Log(tagName + " Device: " + addr + " OnRecordedDataDone");
        OnRecordedDataDone?.Invoke(this, new RecordDataDoneEventArgs(addr));
    }

    /// <summary>
    /// Stops scanning, then stops measurement and export on every connected sensor, and only then
    /// disconnects. DisconnectSensors empties the map that these loops enumerate, so it must come
    /// last.
    /// </summary>
    public override void Close()
    {
        XSensSdkMgr.stopScan();
        foreach (var device in connectedSensors)
        {
            StopMeasurement(device.Value.Address);
        }
        foreach (var device in connectedSensors)
        {
            StopExportRecordData(device.Value.Address);
        }
        DisconnectSensors();
    }

    /// <summary>
    /// Clears earlier results before starting, so the map holds only sensors reported by this scan.
    /// </summary>
    public override void StartScanSensor()
    {
        Debug.Log(tagName + "StartScanSensor");
        scannedSensors.Clear();
        XSensSdkMgr.startScan();
        isBleScanning = true;
    }

    /// <summary>
    /// Clears results after stopping, so scan results are not kept once scanning ends.
    /// </summary>
    public override void StopScanSensor()
    {
        isBleScanning = false;
        XSensSdkMgr.stopScan();
        scannedSensors.Clear();
        Debug.Log(tagName + "StopScanSensor");
    }

    /// <summary>
    /// Connects in stages driven by callbacks: connection state, then init done, then the
    /// recording-notification reply. Only after that last reply is the address registered and the
    /// task completed with true. A DISCONNECTING state before then completes it with false. Every
    /// handler matches on address, so callbacks for other sensors pass through them unused.
    /// </summary>
    public override async Task<bool> ConnectSensor(string address)
    {
        TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
        Action<string, CONNECT_TYPE> dotConnectionChanged = null;
        Action<string> dotInitDone = null;
        Action<string, bool> dotOnDotRecordingNotification = null;
        dotConnectionChanged = (string addr, CONNECT_TYPE type) =>
        {
            // Connecting is an intermediate state, and a sensor can still drop after connected
            // until the connection completes, so the handler stays subscribed until then.
            if (addr == address && type != CONNECT_TYPE.CONN_STATE_CONNECTING)
            {
                // Failure path. All three handlers are removed before the result is set; removing
                // a delegate that was never attached does nothing.
                if (type == CONNECT_TYPE.CONN_STATE_DISCONNECTING)
                {
                    xSensCB.dotConnectionChanged -= dotConnectionChanged;
                    xSensCB.dotInitDone -= dotInitDone;
                    xSensCB.dotRecordingNotification -= dotOnDotRecordingNotification;
                    Debug.Log(tagName + " Cannot open device " + address);
                    tcs.SetResult(false);
                    return;
                }
                else if (type == CONNECT_TYPE.CONN_STATE_CONNECTED)
                {
                    // The init-done handler is attached only once CONNECTED is seen for this
                    // address.
                    xSensCB.dotInitDone += dotInitDone;
                }
            }
        };
        dotInitDone = (string addr) =>
        {
            if(addr == address)
            {
                // Removed first so that a second init-done for this address is ignored.
                xSensCB.dotInitDone -= dotInitDone;
                // Measuring is stopped and the thread then blocks for about 100 ms. The
                // notification handler is attached before the enable call so its reply cannot be
                // missed.
                XSensSdkMgr.stopMeasuring(addr);
                SpinWait.SpinUntil(() => false, 100);
                xSensCB.dotRecordingNotification += dotOnDotRecordingNotification;
                Debug.Log("enableDataRecordingNotification: " + XSensSdkMgr.enableDataRecordingNotification(addr));
            }
        };
        dotOnDotRecordingNotification = (string addr, bool isSuccess) =>
        {
            if (addr == address)
            {
                Debug.Log("dotOnDotRecordingNotification: " + isSuccess);
                // Both remaining handlers are removed here, so after success no handler from this
                // call is left on the callback.
                xSensCB.dotRecordingNotification -= dotOnDotRecordingNotification;
                xSensCB.dotConnectionChanged -= dotConnectionChanged;
                //required to get live data
                XSensSdkMgr.setActive(addr, true);
                // Dictionary.Add throws on a duplicate key, so the address must not already be
                // connected. DeviceId holds the product id, the same value GetHardwareVersion
                // returns.
                connectedSensors.Add(addr, new DeviceInfo { DeviceName = XSensSdkMgr.getName(addr), Address = addr, DeviceId = XSensSdkMgr.getProductId(addr) });
                currentSensorEuler.Add(addr, new Vector3(0, 0, 0));
                currentSensorGyro.Add(addr, new Vector3(0, 0, 0));
                Debug.Log(tagName + " Device " + address + " connected");
                tcs.SetResult(true);
            }
        };
        // Subscribed before connect is called so that an early state change is not missed.
        xSensCB.dotConnectionChanged += dotConnectionChanged;
        XSensSdkMgr.connect(address);
        return await tcs.Task;
    }

    /// <summary>
    /// Does nothing for an address that is not connected. Entries are removed before the SDK
    /// disconnect, so DotDataChanged drops further samples and a DISCONNECTING callback finds no
    /// entry and does not call back in here.
    /// </summary>
    public override void DisconnectSensor(string address)
    {
        if (!connectedSensors.ContainsKey(address))
        {
            return;
        }
        connectedSensors.Remove(address);
        currentSensorEuler.Remove(address);
        currentSensorGyro.Remove(address);
        XSensSdkMgr.disconnect(address);
        Debug.Log(tagName + " Device " + address + " Disconnected");
    }

    public override void DisconnectSensors()
    {
        // Iterates a snapshot because DisconnectSensor removes from connectedSensors, and changing
        // a Dictionary while enumerating it throws.
        foreach (var device in connectedSensors.ToList()) //create a copy
        {
            DisconnectSensor(device.Key);
        }
    }

    /// <summary>
    /// Sets the payload mode, then the output rate. The output-rate callback triggers the
    /// filter-profile request, and the filter-profile callback starts measuring and completes the
    /// task with true. The boolean results of the SDK calls are only logged, and the rate and
    /// profile values reported back are not compared with what was sent.
    /// </summary>
    public override async Task<bool> StartMeasurement(string address)
    {
        TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
        Action<string, int> dotOutputRateUpdate = null;
        Action<string, int> dotFilterProfileUpdate = null;
        dotOutputRateUpdate = (string addr, int outputRate) =>
        {
            if (addr == address)
            {
                // Removed before anything else, so another rate update for this address cannot
                // attach the filter handler twice or set the result twice, which would throw.
                xSensCB.dotOutputRateUpdate -= dotOutputRateUpdate;
                // Attached before the filter request so that its reply is caught.
                xSensCB.dotFilterProfileUpdate += dotFilterProfileUpdate;
                Debug.Log(tagName + " Device: " + address + " SetFilterProfile " + XSensSdkMgr.setFilterProfile(address, (int)FILTERPROFILE));
            }
        };
        dotFilterProfileUpdate = (string addr, int filterProfile) =>
        {
            if (addr == address)
            {
                xSensCB.dotFilterProfileUpdate -= dotFilterProfileUpdate;
                // Blocks the calling thread for about 200 ms between the filter-profile reply and
                // the start command.
                SpinWait.SpinUntil(() => false, 200);
                Debug.Log(tagName + " Device: " + address + " StartMeasurement " + XSensSdkMgr.startMeasuring(address));
                Debug.Log(tagName + " Device " + address + " StartMeasurement");
                tcs.SetResult(true);
            }
        };
        XSensSdkMgr.setMeasurementMode(address, XSPAYLOADMODE);
        // Attached before setOutputRate so that the rate reply cannot arrive unobserved.
        xSensCB.dotOutputRateUpdate += dotOutputRateUpdate;
        Debug.Log(tagName + " Device: " + address + " SetOutputRate " + XSensSdkMgr.setOutputRate(address, OUTPUTRATE_REALTIME));
        return await tcs.Task;
    }

    public override bool StopMeasurement(string address)
    {
        bool result = XSensSdkMgr.stopMeasuring(address);
        Debug.Log(tagName + " Device " + address + " StopMeasurement " + result);
        return result;
    }

    /// <summary>
    /// Same staged sequence as StartMeasurement, but with the recording output rate and
    /// startRecording at the end. No payload mode is set here.
    /// </summary>
    public override async Task<bool> StartRecord(string address)
    {
        TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
        Action<string, int> dotOutputRateUpdate = null;
        Action<string, int> dotFilterProfileUpdate = null;
        dotOutputRateUpdate = (string addr, int outputRate) =>
        {
            if (addr == address)
            {
                xSensCB.dotOutputRateUpdate -= dotOutputRateUpdate;
                // As in StartMeasurement, the filter handler goes on before its request is sent.
                xSensCB.dotFilterProfileUpdate += dotFilterProfileUpdate;
                Debug.Log(tagName + " Device: " + address + " SetFilterProfile " + XSensSdkMgr.setFilterProfile(address, (int)FILTERPROFILE));
            }
        };
        dotFilterProfileUpdate = (string addr, int filterProfile) =>
        {
            if (addr == address)
            {
                xSensCB.dotFilterProfileUpdate -= dotFilterProfileUpdate;
                // Same 200 ms pause as in StartMeasurement before the start command.
                SpinWait.SpinUntil(() =>  false, 200);
                Debug.Log(tagName + " Device: " + address + " StartRecord " + XSensSdkMgr.startRecording(address));
                Debug.Log(tagName + " Device " + address + " StartRecord");
                tcs.SetResult(true);
            }
        };
        xSensCB.dotOutputRateUpdate += dotOutputRateUpdate;
        Debug.Log(tagName + " Device: " + address + " SetOutputRate " + XSensSdkMgr.setOutputRate(address, OUTPUTRATE_RECORDING));
        return await tcs.Task;
    }

    /// <summary>
    /// Timed variant of StartRecord. seconds is cast to short, so it must fit that range (up to
    /// 32767) to reach startTimedRecording unchanged.
    /// </summary>
    public override async Task<bool> StartRecord(string address, int seconds)
    {
        TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
        Action<string, int> dotOutputRateUpdate = null;
        Action<string, int> dotFilterProfileUpdate = null;
        dotOutputRateUpdate = (string addr, int outputRate) =>
        {
            if (addr == address)
            {
                xSensCB.dotOutputRateUpdate -= dotOutputRateUpdate;
                xSensCB.dotFilterProfileUpdate += dotFilterProfileUpdate;
                Debug.Log(tagName + " Device: " + address + " SetFilterProfile " + XSensSdkMgr.setFilterProfile(address, (int)FILTERPROFILE));
            }
        };
        dotFilterProfileUpdate = (string addr, int filterProfile) =>
        {
            if (addr == address)
            {
                xSensCB.dotFilterProfileUpdate -= dotFilterProfileUpdate;
                SpinWait.SpinUntil(() => false, 200);
                // The result of startTimedRecording is only logged, and the task completes with
                // true either way.
                Debug.Log(tagName + " Device: " + address + " StartRecord " + XSensSdkMgr.startTimedRecording(address, (short)seconds));
                Debug.Log(tagName + " Device " + address + " StartRecord");
                tcs.SetResult(true);
            }
        };
        xSensCB.dotOutputRateUpdate += dotOutputRateUpdate;
        Debug.Log(tagName + " Device: " + address + " SetOutputRate " + XSensSdkMgr.setOutputRate(address, OUTPUTRATE_RECORDING));
        return await tcs.Task;
    }

    /// <summary>
    /// Calls stopRecording a second time if the first call returns false, and reports failure only
    /// when both calls fail.
    /// </summary>
    public override bool StopRecord(string address)
    {
        if(!XSensSdkMgr.stopRecording(address))
        {
            Debug.Log(tagName + " Device " + address + " StopRecord Failed");
            Debug.Log(tagName + " Try ReStopReord Device " + address);
            if (!XSensSdkMgr.stopRecording(address))
            {                
                Debug.Log(tagName + " Device " + address + " StopRecord Failed");
                return false;
            }
        }

        Debug.Log(tagName + " Device " + address + " StopRecord Succeed");
        return true;
    }

    public override bool ResetHeading(string address)
    {
        bool result = XSensSdkMgr.resetHeading(address);
        Debug.Log(tagName + " Device: " + address + " ResetHeading " + result);
        return result;
    }

    /// <summary>
    /// Counterpart of ResetHeading. Both pass the SDK's boolean through after logging it.
    /// </summary>
    public override bool RevertHeading(string address)
    {
        bool result = XSensSdkMgr.revertHeading(address);
        Debug.Log(tagName + " Device: " + address + " RevertHeading " + result);
        return result;
    }

    /// <summary>
    /// USB members are empty here. Connecting reports false and disconnecting does nothing, without
    /// throwing.
    /// </summary>
    public override void StartScanUsbSensors()
    {
    }

    public override void StopScanUsbSensors()
    {
    }

    public override Task<bool> ConnectUsbSensor(string address)
    {
        // Returns an already completed task, so callers awaiting it continue at once.
        return Task.FromResult(false);
    }

    public override void DisconnectUsbSensor(string address)
    {
        //not throw exception
    }

    public override void DisconnectUsbSensors()
    {
        //not throw exception
    }

    /// <summary>
    /// Exports the newest recording in flash. It requests flash info, then file info, then selects
    /// data fields and starts exporting the last listed file. True only means the export started;
    /// samples then arrive through DotDataExporting and the end through DotAllDataExported. The
    /// sensor must be connected and the interface must not be None.
    /// </summary>
    public override async Task<bool> StartExportRecordData(string address, ExportDataInterface exportDataInterface)
    {
        TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
        // These early returns happen before any handler is attached, so there is nothing to
        // remove.
        if(exportDataInterface == ExportDataInterface.None)
        {
            return false;
        }
        if (!connectedSensors.ContainsKey(address))
        {
            return false;
        }
        Action<string, int, int> dotRequestFlashInfoDone = null;
        Action<string, string, bool> dotRequestFileInfoDone = null;
        // The flash sizes are ignored here; this reply only triggers the file-info request.
        dotRequestFlashInfoDone = (string addr, int usedFlashSpace, int totalFlashSpace) =>
        {
            if (addr == address)
            {
                xSensCB.dotRequestFlashInfoDone -= dotRequestFlashInfoDone;
                xSensCB.dotRequestFileInfoDone += dotRequestFileInfoDone;
                // If the request is refused, the file-info handler is detached again so that it
                // does not stay on the callback.
                if (!XSensSdkMgr.requestFileInfo(address))
                {
                    xSensCB.dotRequestFileInfoDone -= dotRequestFileInfoDone;
                    Debug.Log(tagName + " " + address + " request file info failed.");
                    tcs.SetResult(false);
                }
            }
        };
        dotRequestFileInfoDone = (string addr, string fileInfos, bool isSuccess) => //make sure connected before requesting file info, else JNI error
        {
            if (addr == address)
            {
                try
                {
                    xSensCB.dotRequestFileInfoDone -= dotRequestFileInfoDone;
                    // JsonUtility cannot parse a top-level JSON array, so the array is wrapped as
                    // the list field of an object: [a, b] becomes {"list":[a, b]}.
                    FileInfoMapList fileInfoList = JsonUtility.FromJson<FileInfoMapList>("{\"list\":" + fileInfos + "}");
                    // An empty list means nothing was recorded and ends with false. Otherwise only
                    // the last entry's uuid is exported.
                    if (fileInfoList.list.Count > 0)
                    {
                        string[] uuid = { fileInfoList.list[fileInfoList.list.Count - 1].uuid };
                        byte[] exportDataId = { 0, 1, 7, 8 };
                        if (XSensSdkMgr.selectExportedData(addr, exportDataId))
                        {
                            if (XSensSdkMgr.startExporting(addr, uuid))
                            {
                                Debug.Log(tagName + " " + address + " start Export Data.");
                                tcs.SetResult(true);
                            }
                            else
                            {
                                Debug.Log(tagName + " " + address + " cannot start Export Data.");
                                tcs.SetResult(false);
                            }
                        }
                        else
                        {
                            Debug.Log(tagName + " " + address + " cannot select export data.");
                            tcs.SetResult(false);
                        }
                    }
                    else
                    {
                        Debug.Log(tagName + " " + address + " no record data found.");
                        tcs.SetResult(false);
                    }
                }
                catch(Exception e)
                {
                    // If parsing throws, the export has not started.
                    Debug.Log(e);
                    tcs.SetResult(false);
                }
                
            }
        };
        // Attached before the request so the reply is observed. If the request is refused, the
        // handler is removed and false is returned without awaiting.
        xSensCB.dotRequestFlashInfoDone += dotRequestFlashInfoDone;
        if (!XSensSdkMgr.requestFlashInfo(address))
        {
            xSensCB.dotRequestFlashInfoDone -= dotRequestFlashInfoDone;
            Debug.Log(tagName + " " + address + " request flash info failed.");
            return false;
        }
        return await tcs.Task;
    }

    public override void StopExportRecordData(string address)
    {
        // Only asks the SDK to stop; no field of this class changes.
        XSensSdkMgr.stopExporting(address);
        Debug.Log(tagName + " Device: " + address + " StopExportRecordData");
    }

    /// <summary>
    /// Completes when the erase-done callback for this address arrives. The address is listed in
    /// erasingSensorAddress from before the request until then, so IsErasing returns true
    /// meanwhile. The task is created unstarted with an empty body and is started in the callback,
    /// which is what lets the await finish.
    /// </summary>
    public override async Task EraseFlash(string address)
    {
        erasingSensorAddress.Add(address);
        Task task = new Task(() => {});
        Action<string, bool> dotEraseDone = null;
        dotEraseDone = (string addr, bool isSuccess) =>
        {
            if (addr == address)
            {
                xSensCB.dotEraseDone -= dotEraseDone;
                erasingSensorAddress.Remove(address);
                task.Start();
            }
        };
        xSensCB.dotEraseDone += dotEraseDone;
        XSensSdkMgr.eraseRecordingData(address);
        Debug.Log(tagName + " Device: " + address + " EraseFlash");
        // WhenAll over the single task finishes once the callback has started it and its empty
        // body has run.
        await Task.WhenAll(task);
    }

    public override bool IsErasing(string address)
    {
        // True from EraseFlash's call until its erase-done callback for this address.
        return erasingSensorAddress.Contains(address);
    }

    public override void Blink(string address)
    {
        XSensSdkMgr.identifyDevice(address);
    }

    public override int GetBatteryLevel(string address)
    {
        return XSensSdkMgr.getBatteryPercentage(address);
    }

    public override string GetHardwareVersion(string address)
    {
        // Returns the product id, the same string stored as DeviceId in ConnectSensor.
        return XSensSdkMgr.getProductId(address);
    }

    public override string GetFirmwareVersion(string address)
    {
        return XSensSdkMgr.getFirmwareVersion(address);
    }

    /// <summary>
    /// The result is the free flash as a whole percentage, truncated. For example, used 250 of
    /// total 1000 gives 75. A failed request gives 0.
    /// </summary>
    public override async Task<int> GetMemoryAvailable(string address)
    {
        TaskCompletionSource<int> tcs = new TaskCompletionSource<int>();
        Action<string, int, int> dotRequestFlashInfoDone = null;
        dotRequestFlashInfoDone = (string addr, int usedFlashSpace, int totalFlashSpace) =>
        {
            if (addr == address)
            {
                // Removed before the result is set, so a later flash-info reply for this address
                // cannot complete the task again, which would throw.
                xSensCB.dotRequestFlashInfoDone -= dotRequestFlashInfoDone;
                int availableFlashSpacePercentage = (int)(((float)(totalFlashSpace - usedFlashSpace) / totalFlashSpace) * 100F);
                tcs.SetResult(availableFlashSpacePercentage);
            }
        };
        // Attached before the request so that the reply is observed.
        xSensCB.dotRequestFlashInfoDone += dotRequestFlashInfoDone;
        if (!XSensSdkMgr.requestFlashInfo(address))
        {
            xSensCB.dotRequestFlashInfoDone -= dotRequestFlashInfoDone;
            Debug.Log(tagName + " " + address + " request flash info failed.");
            return 0;
        }
        return await tcs.Task;
    }

    #endregion
}

/// <summary>
/// Receives error reports from the Java plugin and only logs them. Java calls proxy methods by
/// name, so the names and parameters must match the Java interface given to the base constructor.
/// </summary>
public class ErrorAndroidCallback : AndroidJavaProxy
{
    public ErrorAndroidCallback() : base("com.xsenssdk.unityplugin.ErrorCallback")
    { }

    public void onError(string error)
    {
        Debug.Log(" Error: " + error);
    }
}

/// <summary>
/// Receives firmware-update callbacks and only logs each one; nothing here raises an event.
/// </summary>
public class OTAAndroidCallback : AndroidJavaProxy
{
    public OTAAndroidCallback() : base("com.xsenssdk.unityplugin.XSensOTACallBack")
    { }

    public void onOtaRollback(string addr, bool result, string version, string releaseNotes)
    {
        Debug.Log("onOtaRollback: " + addr + ":" + result + "version:" + version + ",releaseNotes:" + releaseNotes);
    }

    public void onOtaFileMismatch(string addr)
    {
        Debug.Log("onOtaFileMismatch: " + addr );
    }

    public void onOtaDownload(string addr, bool result)
    {
        Debug.Log("onOtaDownload: " + addr + ":" + result);
    }

    public void onOtaStart(string addr, bool result, int errorCode)
    {
        Debug.Log("onOtaStart: " + addr + ":" + result + "errorCode:" + errorCode);
    }

    public void onOtaUpdates(string addr, bool result, string version, string releaseNotes)
    {
        Debug.Log("onOtaUpdates: " + addr + ":" + result + "version:" + version + ",releaseNotes:" + releaseNotes);
    }

    public void onOtaProgress(string addr, float progress, int errorCode)
    {
        Debug.Log("onOtaProgress: " + addr + ":" + "progress:" + progress + ",errorCode:" + errorCode);
    }

    public void onOtaEnd(string addr, bool result, int errorCode)
    {
        Debug.Log("onOtaEnd: " + addr + "result" + result + "errorCode" + errorCode);
    }

    public void onOtaUncharged(string addr)
    {
        Debug.Log("onOtaUncharged: " + addr);
    }
}

/// <summary>
/// Forwards Java callbacks to C# delegates. Each on method passes its arguments to the matching
/// Action field, and with no subscriber the ?. makes the call do nothing. The fields are public
/// Actions, so the manager attaches and detaches its one-shot handlers with += and -= directly.
/// </summary>
public class XSensAndroidCallback : AndroidJavaProxy
{
    //general data
    public Action<string> bluetoothState;
    /// <summary>
    /// ScannedSensor keys this on address, so a repeated report for one sensor adds nothing.
    /// </summary>
    public Action<string, string> scannedSensor;
    public Action<string, int> readRemoteRssi;
    public Action<string, int> dotServicesDiscovered;

    //device data
    /// <summary>
    /// 发送 readTagCommand 和 readFirmwareCommand 后触发
    /// </summary>
    public Action<string> dotInitDone;
    /// <summary>
    /// Dot自定义名字改变回调,返回Dot地址和Dot名字
    /// </summary>
    public Action<string, string> dotTagChanged;
    /// <summary>
    /// Dot固件版本，返回Dot地址和固件版本
    /// </summary>
    public Action<string, string> dotFirmwareVersion;
    /// <summary>
    /// Dot返回电量
    /// </summary>
    public Action<string, BATTERY_STATUS, int> dotBatteryChanged;
    /// <summary>
    /// Dot返回电量低于一定阈值，自动进入节能模式的触发
    /// </summary>
    public Action<string> dotPowerSavingTriggered;
    /// <summary>
    /// 返回单击事件和双击事件
    /// </summary>
    public Action<string, long> dotButtonClicked;
    /// <summary>
    /// 连接状态变化的回调
    /// </summary>
    public Action<string, CONNECT_TYPE> dotConnectionChanged;
    /// <summary>
    /// 滤波器类型变化的通知,当通过应用、或者app控制了设备的滤波器类型，设备会返回该信息
    /// </summary>
    public Action<string, int> dotFilterProfileUpdate;
    /// <summary>
    /// DotSDK 主要用于实时测量状态下的数据输出
    /// </summary>
    public Action<string, int> dotOutputRateUpdate;
    /// <summary>
    /// Carries one live sample as a JSON string, which the manager parses into RealtimeData.
    /// </summary>
    public Action<string, string> dotDataChanged;
    /// <summary>
    /// 记录状态变化的回调
    /// </summary>
    public Action<string, RECORDING_ID, bool, RECORDING_STATUS> dotRecordingAck;
    /// <summary>
    /// 是否开启记录提醒
    /// </summary>
    public Action<string, bool> dotRecordingNotification;
    public Action<string, int, int, int> dotGetRecordingTime;
    public Action<string> dotStopExportingData;
    /// <summary>
    /// Address, recording file info and one sample as JSON, once for each exported sample.
    /// </summary>
    public Action<string, string, string> dotDataExporting;
    public Action<string, string> dotDataExported;
    public Action<string> dotAllDataExported;
    /// <summary>
    /// Shared by StartExportRecordData and GetMemoryAvailable, whose handlers each remove
    /// themselves after their first reply for their address.
    /// </summary>
    public Action<string, int, int> dotRequestFlashInfoDone;
    public Action<string, string, bool> dotRequestFileInfoDone;
    /// <summary>
    /// EraseFlash completes on this event and takes the address out of its erasing list.
    /// </summary>
    public Action<string, bool> dotEraseDone;

    //device place data
    public Action<string, bool, int> syncingStarted;
    public Action<string, bool, int> syncingStopped;
    public Action<string, bool> syncStatusUpdate;
    /// <summary>
    /// Unlike the other sync events, progress carries no address.
    /// </summary>
    public Action<int, int> syncingProgress;
    public Action<string, bool, int> syncingDone;
    public Action<string, bool, int> syncingResult;



    /// <summary>
    /// The string names the Java interface that this proxy implements.
    /// </summary>
    public XSensAndroidCallback() : base("com.xsenssdk.unityplugin.XSensCallBack")
    { }

    #region General data

    public void onBluetoothState(string stateText)
    {
        bluetoothState?.Invoke(stateText);
    }

    public void onDotScanned(string addr, string name)
    {
        scannedSensor?.Invoke(addr, name);
    }

    public void onReadRemoteRssi(string addr, int rssi)
    {
        readRemoteRssi?.Invoke(addr, rssi);
    }

    public void onDotServicesDiscovered(string addr, int i)
    {
        dotServicesDiscovered?.Invoke(addr, i);
    }

    #endregion

    #region Device data

    public void onDotInitDone(string addr)
    {
        dotInitDone?.Invoke(addr);
    }

    public void onDotTagChanged(string addr, string tag)
    {
        dotTagChanged?.Invoke(addr, tag);
    }

    public void onDotFirmwareVersionRead(string addr, string firmwareVersion)
    {
        dotFirmwareVersion?.Invoke(addr, firmwareVersion);
    }

    public void onDotBatteryChanged(string addr, int batteryStatus, int percent)
    {
        // The status arrives as an int and is cast to the enum; a cast also accepts numbers that
        // match no named member.
        dotBatteryChanged?.Invoke(addr, (BATTERY_STATUS)batteryStatus, percent);
    }

    public void onDotPowerSavingTriggered(string addr)
    {
        dotPowerSavingTriggered?.Invoke(addr);
    }

    public void onDotButtonClicked(string addr, long l)
    {
        dotButtonClicked?.Invoke(addr, l);
    }

    public void onDotConnectionChanged(string addr, int status)
    {
        // Cast from int. The manager compares the result against CONNECTING, CONNECTED and
        // DISCONNECTING.
        dotConnectionChanged?.Invoke(addr, (CONNECT_TYPE)status);
    }

    public void onDotFilterProfileUpdate(string addr, int filterProfileIndex)
    {
        dotFilterProfileUpdate?.Invoke(addr, filterProfileIndex);
    }

    public void onDotOutputRateUpdate(string addr, int outputRate)
    {
        dotOutputRateUpdate?.Invoke(addr, outputRate);
    }

    public void onDotDataChanged(string addr, string dotData)
    {
        dotDataChanged?.Invoke(addr, dotData);
    }

    public void onDotRecordingAck(string addr, int recordingId, bool isSuccess, string recordingStatus)
    {
        // The recording status arrives as a member name and is parsed with Enum.Parse, which
        // throws for a string that names no member. The id is a plain int cast.
        dotRecordingAck?.Invoke(addr, (RECORDING_ID)recordingId, isSuccess, (RECORDING_STATUS)Enum.Parse(typeof(RECORDING_STATUS), recordingStatus));
    }

    public void onDotRecordingNotification(string addr, bool isSuccess)
    {
        dotRecordingNotification?.Invoke(addr, isSuccess);
    }

    public void onDotGetRecordingTime(string addr, int startUTCSeconds, int totalRecordingSeconds, int remainingRecordingSeconds)
    {
        dotGetRecordingTime?.Invoke(addr, startUTCSeconds, totalRecordingSeconds, remainingRecordingSeconds);
    }

    public void onDotStopExportingData(string addr)
    {
        dotStopExportingData?.Invoke(addr);
    }

    public void onDotDataExporting(string addr, string dotRecordingFileInfo, string dotData)
    {
        dotDataExporting?.Invoke(addr, dotRecordingFileInfo, dotData);
    }

    public void onDotDataExported(string addr, string dotRecordingFileInfo)
    {
        dotDataExported?.Invoke(addr, dotRecordingFileInfo);
    }

    public void onDotAllDataExported(string addr)
    {
        dotAllDataExported?.Invoke(addr);
    }

    public void onDotRequestFlashInfoDone(string addr, int usedFlashSpace, int totalFlashSpace)
    {
        dotRequestFlashInfoDone?.Invoke(addr, usedFlashSpace, totalFlashSpace);
    }

    public void onDotRequestFileInfoDone(string addr, string DotRecordingFileInfos, bool isSuccess)
    {
        dotRequestFileInfoDone?.Invoke(addr, DotRecordingFileInfos, isSuccess);
    }

    public void onDotEraseDone(string addr, bool isSuccess)
    {
        dotEraseDone?.Invoke(addr, isSuccess);
    }

    #endregion

    #region Device place

    public void onSyncingStarted(string addr, bool isSuccess, int requestCode)
    {
        syncingStarted?.Invoke(addr, isSuccess, requestCode);
    }

    public void onSyncingStopped(string addr, bool isSuccess, int requestCode)
    {
        syncingStopped?.Invoke(addr, isSuccess, requestCode);
    }

    public void onSyncStatusUpdate(string addr, bool isSynced)
    {
        syncStatusUpdate?.Invoke(addr, isSynced);
    }

    public void onSyncingProgress(int progress, int requestCode)
    {
        syncingProgress?.Invoke(progress, requestCode);
    }

    public void onSyncingDone(string syncMap, bool onSyncingResult, int requestCode)
    {
        // The first argument is a sync map string, not an address, and is forwarded as it is.
        syncingDone?.Invoke(syncMap, onSyncingResult, requestCode);
    }

    public void onSyncingResult(string addr, bool isSuccess, int requestCode)
    {
        syncingResult?.Invoke(addr, isSuccess, requestCode);
    }

    #endregion
}
