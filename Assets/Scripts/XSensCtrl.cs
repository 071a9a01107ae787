/*
 * Connects to motion sensors through the static XSensSdkMgr calls and shows each sensor as a UI
 * panel. Start registers three callback objects with the manager and subscribes handlers to the
 * sensor callback's events. When a scan reports a new address, ScannedSensor clones the panel
 * prefab under root and wires the panel's child controls to connect, sync, measure, record, erase,
 * identify, OTA and export actions. Later events look up the shared scannedDevices dictionary by
 * address, update that device's DeviceStatus and rewrite its panel text. Panel children are
 * addressed by index (0 name, 1 status text, 2 gyro text, 3 to 17 controls), so the prefab's child
 * order must match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using CONNECT_TYPE = XSenseDotSdk.CONNECT_TYPE;
using BATTERY_STATUS = XSenseDotSdk.BATTERY_STATUS;
using RECORDING_STATUS = XSenseDotSdk.RECORDING_STATUS;
using RECORDING_ID = XSenseDotSdk.RECORDING_ID;

public class XSensCtrl : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so if several instances exist, the last one to wake is the one kept here.
    /// </summary>
    public static XSensCtrl Instance;

    
    /// <summary>
    /// Held as fields so the same instances handed to the manager in Start are the ones whose
    /// events get subscribed.
    /// </summary>
    private XSensAndroidCallback xSensCB;
    private OTAAndroidCallback xSensOTACB;
    private ErrorAndroidCallback xSensErrorCB;

    /// <summary>
    /// Parent transform under which every scanned device's panel is instantiated.
    /// </summary>
    public Transform root;
    /// <summary>
    /// Its children are reached by index 0 to 17 throughout this class, so reordering them breaks
    /// the wiring.
    /// </summary>
    public GameObject sensorFeaturePanelPrefab;

    /// <summary>
    /// Keyed by sensor address. Entries are added once, on the first scan of an address, and never
    /// removed here. StartAllSyncing takes the first entry enumerated as the sync root.
    /// </summary>
    Dictionary<string, DeviceStatus> scannedDevices = new Dictionary<string, DeviceStatus>();

    /// <summary>
    /// Holds only the most recent file list, whichever device answered. The export button on every
    /// panel reads this one list.
    /// </summary>
    private FileInfoMapList fileInfoMapList;

    private void Awake()
    {
        Instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        xSensCB = new XSensAndroidCallback();
        xSensOTACB = new OTAAndroidCallback();
        xSensErrorCB = new ErrorAndroidCallback();

        // The callbacks are registered before any handler is attached; the handlers are subscribed
        // a few lines below.
        XSensSdkMgr.setXSensCallBack(xSensCB);
        XSensSdkMgr.setOTACallBack(xSensOTACB);
        XSensSdkMgr.setErrorCallback(xSensErrorCB);

        XSensSdkMgr.showMsg("!!TEST!!");
        // Automatic reconnection starts off; SetAutoConnect can switch it on later.
        XSensSdkMgr.setReconnectEnabled(false);

        // Apart from ScannedSensor, each handler looks the address up first and returns without
        // effect if it was never scanned.
        xSensCB.scannedSensor += ScannedSensor;
        xSensCB.dotInitDone += DotInitDone;
        xSensCB.dotConnectionChanged += DotConnectionChanged;
        xSensCB.dotBatteryChanged += DotBatteryChanged;
        xSensCB.dotFirmwareVersion += DotFirmwareVersion;
        xSensCB.dotDataChanged += DotDataChanged;
        xSensCB.dotRecordingAck += DotRecordingAck;
        xSensCB.dotDataExporting += DotDataExporting;
        xSensCB.dotRequestFlashInfoDone += DotRequestFlashInfoDone;
        xSensCB.dotRequestFileInfoDone += DotRequestFileInfoDone;
        
    }

    public void SetAutoConnect(bool isAuto)
    {
        XSensSdkMgr.setReconnectEnabled(isAuto);
    }

    /// <summary>
    /// Marks the device initialised, which StartMeasuring, StopMeasuring, StartRecord,
    /// StartTimeRecord and StopRecord require. It then enables recording notifications, but only
    /// when no sync is in progress.
    /// </summary>
    private void DotInitDone(string addr)
    {
        DeviceStatus ds = GetDeviceStatusByAddr(addr);
        if (ds == null)
        {
            return;
        }

        ds.isInit = true;

        if (!XSensSdkMgr.isInSyncing())
            XSensSdkMgr.enableDataRecordingNotification(ds.addr);

        UpdateStatus(ds);
    }

    /// <summary>
    /// Only the used flash space is stored, as text for the status line; totalFlashSpace is not
    /// kept.
    /// </summary>
    private void DotRequestFlashInfoDone(string addr, int usedFlashSpace, int totalFlashSpace)
    {
        DeviceStatus ds = GetDeviceStatusByAddr(addr);
        if (ds == null)
        {
            return;
        }

        ds.memorySize = usedFlashSpace.ToString();
        UpdateStatus(ds);
    }

    private void DotRecordingAck(string addr, RECORDING_ID recordingId, bool isSuccess, RECORDING_STATUS recordingStatus)
    {
        if (recordingId == (RECORDING_ID.RECORDING_ID_STOP_RECORDING))
        {
        }
        else if (recordingId == RECORDING_ID.RECORDING_ID_REQUEST_RECORDING_TIME_DONE)
        {
        }
    }
    private void DotDataExporting(string addr, string dotRecordingFileInfo, string dotData)
    {
        Debug.Log($" onDotStopExportingData: {addr}:{dotRecordingFileInfo}:{dotData}");
    }

    /// <summary>
    /// UpdateStatus reads the firmware version from the manager again and overwrites this value
    /// before it is displayed.
    /// </summary>
    private void DotFirmwareVersion(string addr, string version)
    {
        DeviceStatus ds = GetDeviceStatusByAddr(addr);
        if (ds == null)
        {
            return;
        }

        ds.firmware = version;
        UpdateStatus(ds);
    }

    private void DotBatteryChanged(string addr, BATTERY_STATUS batteryStatus, int percent)
    {
        // The percent is logged from the event, but UpdateStatus below replaces ds.battery with
        // getBatteryPercentage before display.
        Debug.Log($"{addr} - {percent}");

        DeviceStatus ds = GetDeviceStatusByAddr(addr);
        if (ds == null)
        {
            return;
        }

        ds.battery = percent;
        UpdateStatus(ds);
    }

    private void DotDataChanged(string addr, string data)
    {
        DeviceStatus ds = GetDeviceStatusByAddr(addr);
        if (ds == null)
        {
            return;
        }

        // JsonUtility matches JSON keys to RealtimeData's public field names, so the payload's
        // keys must use the same spelling and case.
        ds.realtimeData = JsonUtility.FromJson<RealtimeData>(data);
        UpdateRealtimeData(ds);
    }

    /// <summary>
    /// Any connection change clears isInit, including a change to connected. Commands therefore
    /// stay blocked until DotInitDone fires again for this address.
    /// </summary>
    private void DotConnectionChanged(string addr, CONNECT_TYPE status)
    {
        DeviceStatus ds = GetDeviceStatusByAddr(addr);
        if (ds == null)
        {
            return;
        }

        XSensSdkMgr.showMsg($"{addr} : {status}");

        // Children 4 to 17 (sync through export) are visible only while the state is
        // CONN_STATE_CONNECTED; every other state hides them.
        ds.panel.transform.GetChild(4).gameObject.SetActive(status == CONNECT_TYPE.CONN_STATE_CONNECTED);
        ds.panel.transform.GetChild(5).gameObject.SetActive(status == CONNECT_TYPE.CONN_STATE_CONNECTED);
        ds.panel.transform.GetChild(6).gameObject.SetActive(status == CONNECT_TYPE.CONN_STATE_CONNECTED);
        ds.panel.transform.GetChild(7).gameObject.SetActive(status == CONNECT_TYPE.CONN_STATE_CONNECTED);
        ds.panel.transform.GetChild(8).gameObject.SetActive(status == CONNECT_TYPE.CONN_STATE_CONNECTED);
        ds.panel.transform.GetChild(9).gameObject.SetActive(status == CONNECT_TYPE.CONN_STATE_CONNECTED);
        ds.panel.transform.GetChild(10).gameObject.SetActive(status == CONNECT_TYPE.CONN_STATE_CONNECTED);
        ds.panel.transform.GetChild(11).gameObject.SetActive(status == CONNECT_TYPE.CONN_STATE_CONNECTED);
        ds.panel.transform.GetChild(12).gameObject.SetActive(status == CONNECT_TYPE.CONN_STATE_CONNECTED);
        ds.panel.transform.GetChild(13).gameObject.SetActive(status == CONNECT_TYPE.CONN_STATE_CONNECTED);
        ds.panel.transform.GetChild(14).gameObject.SetActive(status == CONNECT_TYPE.CONN_STATE_CONNECTED);
        ds.panel.transform.GetChild(15).gameObject.SetActive(status == CONNECT_TYPE.CONN_STATE_CONNECTED);
        ds.panel.transform.GetChild(16).gameObject.SetActive(status == CONNECT_TYPE.CONN_STATE_CONNECTED);
        ds.panel.transform.GetChild(17).gameObject.SetActive(status == CONNECT_TYPE.CONN_STATE_CONNECTED);

        ds.isInit = false;
    }

    /// <summary>
    /// A repeated scan of a known address does nothing, so each address gets exactly one panel and
    /// one set of listeners. The lambdas capture this ds, so every control acts on its own device.
    /// </summary>
    public void ScannedSensor(string addr, string deviceName)
    {

        if (!IsAddrExists(addr))
        {
            DeviceStatus ds = new DeviceStatus();
            ds.panel = Instantiate(sensorFeaturePanelPrefab, root);
            ds.panel.name = addr;
            ds.addr = addr;
            ds.panel.transform.GetChild(0).GetComponent<Text>().text = deviceName;

            // Child 3 toggles the connection; the result comes back through DotConnectionChanged.
            ds.panel.transform.GetChild(3).GetComponent<Toggle>().onValueChanged.AddListener((isOn) =>
            {
                if (isOn)
                {
                    Connect(ds.addr);
                }
                else
                {
                    Disconnect(ds.addr);
                }
            });

            // Although it sits on one device's panel, this toggle starts or stops syncing for
            // every scanned device.
            ds.panel.transform.GetChild(4).GetComponent<Toggle>().onValueChanged.AddListener((isOn) =>
            {
                if (isOn)
                {
                    StartAllSyncing();
                }
                else
                {
                    StopSyncing();
                }
            });

            // Child 5 is also the toggle that OnApplicationFocus switches off for measuring
            // devices.
            ds.panel.transform.GetChild(5).GetComponent<Toggle>().onValueChanged.AddListener((isOn) =>
            {
                if (isOn)
                {
                    StartMeasuring(ds.addr);
                }
                else
                {
                    StopMeasuring(ds.addr);
                }
            });

            ds.panel.transform.GetChild(6).GetComponent<Toggle>().onValueChanged.AddListener((isOn) =>
            {
                if (isOn)
                {
                    StartRecord(ds.addr);
                }
                else
                {
                    StopRecord(ds.addr);
                }
            });

            ds.panel.transform.GetChild(7).GetComponent<Button>().onClick.AddListener(() => 
            {
                EraseData(ds.addr);
            });


            ds.panel.transform.GetChild(8).GetComponent<Button>().onClick.AddListener(() =>
            {
                Blink(ds.addr);
            });

            ds.panel.transform.GetChild(9).GetComponent<Button>().onClick.AddListener(() =>
            {
                XSensSdkMgr.checkOtaUpdates(ds.addr);
            });

            ds.panel.transform.GetChild(10).GetComponent<Toggle>().onValueChanged.AddListener((isOn) =>
            {
                if (isOn)
                {
                    XSensSdkMgr.startOta(ds.addr);
                }
                else
                {
                    XSensSdkMgr.stopOta(ds.addr);
                }
            });

            ds.panel.transform.GetChild(11).GetComponent<Button>().onClick.AddListener(() =>
            {
                XSensSdkMgr.showMsg(XSensSdkMgr.getName(ds.addr));
            });

            // Child 12 starts an OTA rollback check with download, then shows the current battery
            // percentage.
            ds.panel.transform.GetChild(12).GetComponent<Button>().onClick.AddListener(() =>
            {
                XSensSdkMgr.checkOtaRollbackAndDownload(ds.addr);
                XSensSdkMgr.showMsg(XSensSdkMgr.getBatteryPercentage(ds.addr).ToString());
            });

            // Child 13 applies the Dynamic filter profile, then shows the product id.
            ds.panel.transform.GetChild(13).GetComponent<Button>().onClick.AddListener(() =>
            {
                XSensSdkMgr.setFilterProfile(ds.addr, (int)XsUtility.FilterProfile.Dynamic);
                XSensSdkMgr.showMsg(XSensSdkMgr.getProductId(ds.addr));
            });

            ds.panel.transform.GetChild(14).GetComponent<Button>().onClick.AddListener(() =>
            {
                bool _isSynced = XSensSdkMgr.isSynced(ds.addr);
                XSensSdkMgr.showMsg($"isSynced {_isSynced}");
            });

            // The reply arrives later through DotRequestFlashInfoDone, which fills memorySize.
            ds.panel.transform.GetChild(15).GetComponent<Button>().onClick.AddListener(() =>
            {
                XSensSdkMgr.setActive(ds.addr, true);
                XSensSdkMgr.requestFlashInfo(ds.addr);
            });

            // The reply arrives later through DotRequestFileInfoDone, which replaces
            // fileInfoMapList.
            ds.panel.transform.GetChild(16).GetComponent<Button>().onClick.AddListener(() =>
            {
                XSensSdkMgr.setActive(ds.addr, true);
                XSensSdkMgr.requestFileInfo(ds.addr);
            });

            // Exports only the first listed file, using its uuid as the file name. Nothing happens
            // until a file-info request has produced a non-empty list.
            ds.panel.transform.GetChild(17).GetComponent<Button>().onClick.AddListener(() =>
            {
                if (fileInfoMapList != null && fileInfoMapList.list != null && fileInfoMapList.list.Count > 0)
                {
                    string id = fileInfoMapList.list[0].uuid;
                    string[] fileNameList = new string[1];
                    fileNameList[0] = id;
                    byte[] exportingTypes = new byte[2] { 0x00, 0x01 };
                    XSensSdkMgr.selectExportedData(ds.addr, exportingTypes);
                    // This uses the three-argument overload with isExportFile set to false.
                    XSensSdkMgr.startExporting(ds.addr, fileNameList, false);
                }
            });


            // The device is added only after its panel and listeners exist, so later events find a
            // fully wired panel.
            scannedDevices.Add(addr, ds);
        }
    }
    public void StartScan()
    {
        XSensSdkMgr.startScan();
    }

    public void StopScan()
    {
        XSensSdkMgr.stopScan();
    }

    public void Connect(string addr)
    {
        XSensSdkMgr.connect(addr);
    }

    public void Disconnect(string addr)
    {
        XSensSdkMgr.disconnect(addr);
    }

    /// <summary>
    /// Needs at least two scanned devices, connected or not. The first entry enumerated becomes the
    /// root, and every scanned address is then passed to the sync list.
    /// </summary>
    public void StartAllSyncing()
    {
        if (scannedDevices.Count < 2)
        {
            return;
        }
        var rootDevice = scannedDevices.FirstOrDefault();
        XSensSdkMgr.setRootDevice(rootDevice.Value.addr, true);

        // Blocks the calling thread, here Unity's main thread, for 300 ms between choosing the
        // root and starting the sync.
        Thread.Sleep(300);
        string[] addrs = scannedDevices.Keys.ToArray();
        // StopSyncing passes the same request code, 123.
        XSensSdkMgr.startSyncingList(123, addrs);
    }

    public void StopSyncing()
    {
        string[] addrs = scannedDevices.Keys.ToArray();
        XSensSdkMgr.stopSyncList(123, addrs);
    }

    /// <summary>
    /// Ignored unless the address is known and has finished init. It sets CustomMode5, waits 300 ms
    /// on the calling thread, then starts measuring.
    /// </summary>
    public void StartMeasuring(string addr)
    {
        var ds = GetDeviceStatusByAddr(addr);

        if (ds == null)
        {
            return;
        }

        if (!ds.isInit)
        {
            return;
        }

        XSensSdkMgr.setMeasurementMode(addr, AndroidXsPayloadMode.CustomMode5);

        Thread.Sleep(300);

        XSensSdkMgr.startMeasuring(addr);
        
        // OnApplicationFocus uses this Measuring marker to decide which toggles to switch off.
        ds.deviceAction = DeviceAction.Measuring;
    }

    public void StopMeasuring(string addr)
    {
        var ds = GetDeviceStatusByAddr(addr);

        if (ds == null)
        {
            return;
        }

        if (!ds.isInit)
        {
            return;
        }

        XSensSdkMgr.stopMeasuring(addr);
        ds.deviceAction = DeviceAction.None;
    }

    /// <summary>
    /// Marks the device as Recording. OnApplicationFocus only acts on Measuring, so recording is
    /// left running there.
    /// </summary>
    public void StartRecord(string addr)
    {
        var ds = GetDeviceStatusByAddr(addr);

        if (ds == null)
        {
            return;
        }

        if (!ds.isInit)
        {
            return;
        }

        XSensSdkMgr.startRecording(addr);

        ds.deviceAction = DeviceAction.Recording;
    }

    /// <summary>
    /// The duration is passed unchanged to startTimedRecording's short timeSec parameter.
    /// </summary>
    public void StartTimeRecord(string addr, short time)
    {
        var ds = GetDeviceStatusByAddr(addr);

        if (ds == null)
        {
            return;
        }

        if (!ds.isInit)
        {
            return;
        }

        XSensSdkMgr.startTimedRecording(addr, time);
        ds.deviceAction = DeviceAction.Recording;
    }

    /// <summary>
    /// Tries to stop once. If that returns false, it waits 300 ms and tries exactly one more time.
    /// deviceAction returns to None whatever the second result.
    /// </summary>
    public void StopRecord(string addr)
    {
        var ds = GetDeviceStatusByAddr(addr);

        if (ds == null)
        {
            return;
        }

        if (!ds.isInit)
        {
            return;
        }

        var stopResult = XSensSdkMgr.stopRecording(addr);
        XSensSdkMgr.showMsg("Stop 1 " + stopResult.ToString());
        if (!stopResult)
        {
            Thread.Sleep(300);
            var stopResult2 = XSensSdkMgr.stopRecording(addr);
            XSensSdkMgr.showMsg("Stop 2 " + stopResult2.ToString());
        }

        ds.deviceAction = DeviceAction.None;
    }

    /// <summary>
    /// Unlike the measuring and recording methods, this needs only a known address, not completed
    /// init.
    /// </summary>
    public void EraseData(string addr)
    {
        var ds = GetDeviceStatusByAddr(addr);

        if (ds == null)
        {
            return;
        }
        XSensSdkMgr.eraseRecordingData(addr);
    }

    public void Blink(string addr)
    {
        var ds = GetDeviceStatusByAddr(addr);

        if (ds == null)
        {
            return;
        }

        XSensSdkMgr.identifyDevice(addr);
    }

    /// <summary>
    /// Shows only the three gyro components, so realtimeData.gyr must hold at least three values.
    /// </summary>
    public void UpdateRealtimeData(DeviceStatus ds)
    {
        var str = $"gyr - {ds.realtimeData.gyr[0]}, {ds.realtimeData.gyr[1]}, {ds.realtimeData.gyr[2]}";
        ds.panel.transform.GetChild(2).GetComponent<Text>().text = str;
    }

    /// <summary>
    /// Battery, firmware and hardware are reread from the manager on every call. memorySize keeps
    /// the last flash-info value and is null until the first one arrives, which interpolates as
    /// empty text.
    /// </summary>
    public void UpdateStatus(DeviceStatus deviceStatus)
    {
        deviceStatus.battery = XSensSdkMgr.getBatteryPercentage(deviceStatus.addr);
        deviceStatus.firmware = XSensSdkMgr.getFirmwareVersion(deviceStatus.addr);
        deviceStatus.hardware = XSensSdkMgr.getProductId(deviceStatus.addr);
        var info = $"{deviceStatus.addr} - battery {deviceStatus.battery}%, firmwareVersion {deviceStatus.firmware}, Hardware {deviceStatus.hardware}, usedSpace {deviceStatus.memorySize}";
        deviceStatus.panel.transform.GetChild(1).GetComponent<Text>().text = info;
        Debug.Log("===Update status " + info + "===");
    }

    public bool IsAddrExists(string addr)
    {
        return scannedDevices.ContainsKey(addr);
    }

    /// <summary>
    /// Returns null for an address never scanned; every caller treats null as "ignore".
    /// </summary>
    public DeviceStatus GetDeviceStatusByAddr(string addr)
    {
        DeviceStatus ds = null;
        if (scannedDevices.ContainsKey(addr))
        {
            ds = scannedDevices[addr];
        }
        return ds;
    }

    /// <summary>
    /// Runs only when focus is lost.
    /// </summary>
    private void OnApplicationFocus(bool isFocus)
    {
        if (isFocus)
        {
            return;
        }

        // Setting isOn to false fires the toggle listener, which calls StopMeasuring. This loop
        // runs before the disconnect loop, so measuring is stopped while the devices are still
        // connected.
        foreach (var kv in scannedDevices)
        {
            if (kv.Value.deviceAction == DeviceAction.Measuring)
            {
                kv.Value.panel.transform.GetChild(5).GetComponent<Toggle>().isOn = false;
            }
        }

        // Only initialised devices are disconnected.
        foreach (var kv in scannedDevices)
        {
            if (kv.Value.isInit)
            {
                Disconnect(kv.Key);
            }
        }
    }

    private void DotRequestFileInfoDone(string addr, string fileInfos, bool isSuccess)
    {
        // JsonUtility cannot parse a top-level array, so the array is wrapped as the "list" field.
        // fileInfos must be a JSON array of objects with uuid and data keys.
        fileInfoMapList = JsonUtility.FromJson<FileInfoMapList>("{\"list\":" + fileInfos + "}");
    }
}

/// <summary>
/// Field names must match the JSON keys inside each entry's data object.
/// </summary>
[Serializable]
public class FileInfo
{
    public long dataSize;
    public int fileId;
    public string fileName;
    public long startRecordingTimestamp;
}

[Serializable]
public class FileInfoMap
{
    /// <summary>
    /// Passed as the file name when the export button starts exporting.
    /// </summary>
    public string uuid;
    public FileInfo data;
}

[Serializable]
public class FileInfoMapList 
{
    public List<FileInfoMap> list;
}

/// <summary>
/// Per-device state held in scannedDevices; not marked Serializable, so it lives only at runtime.
/// </summary>
public class DeviceStatus
{
    public GameObject panel;
    /// <summary>
    /// True from DotInitDone until the next connection change for this address.
    /// </summary>
    public bool isInit;
    public DeviceAction deviceAction;
    public string addr;
    public string name;
    public int battery;
    public string hardware;
    public string firmware;
    public string memorySize;
    public RealtimeData realtimeData;
}

/// <summary>
/// Filled by JsonUtility in DotDataChanged; field names, capitalisation included, must match the
/// incoming JSON keys.
/// </summary>
[Serializable]
public class RealtimeData
{
    public long SampleTimeFine;
    public int clipCountAcc;
    public int clipCountGyr;
    public int packetCnt;
    public int status;
    public float[] acc = new float[3];
    public float[] dQ = new float[4];
    public float[] dV = new float[3];
    public float[] gyr = new float[3];
    public int[] iQ = new int[3];
    public int[] iV = new int[3];
    public float[] mag = new float[3];
    public float[] quat = new float[4];
}
