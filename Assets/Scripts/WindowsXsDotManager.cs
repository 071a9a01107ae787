/*
 * Drives inertial sensor devices over Bluetooth and USB through the WelreLix connection manager,
 * carrying out BaseSensorManager's scan, connect, measure, record, export, erase and query
 * operations. Thread-pool loops do the polling: the one started in the constructor drains realtime
 * packets from each connected Bluetooth device until Close sets stopMeasuring, and each scan loop
 * rebuilds its scanned-device dictionaries about once a second while its scanning flag stays set.
 * Connecting needs a prior scan, because the port info comes from the scanned dictionaries.
 * Bluetooth devices are keyed by Bluetooth address; USB devices are keyed by port name, with the
 * address kept in their DeviceInfo. Callbacks on the shared XsDotCallBack turn recorded packets,
 * progress and completion into OnRecordUpdate, OnProgressUpdate and OnRecordedDataDone, each keyed
 * by Bluetooth address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using WelreLix;
using Vector3 = System.Numerics.Vector3;

public class WindowsXsDotManager : BaseSensorManager
{
    /// <summary>
    /// Prefix for every Debug.Log line, so this manager's messages can be filtered in the Unity
    /// console.
    /// </summary>
    private static readonly string tagName = "[WindowsXsDotManager]";
    /// <summary>
    /// Passed to setOutputRate by StartMeasurement before realtime streaming. Recording uses the
    /// separate, higher value below.
    /// </summary>
    private static readonly ushort OUTPUTRATE_REALTIME = 60;
    private static readonly ushort OUTPUTRATE_RECORDING = 120;
    /// <summary>
    /// Payload mode that StartMeasurement requests. GetXsPacket publishes only packets that carry
    /// orientation, calibrated gyroscope and calibrated acceleration.
    /// </summary>
    private static readonly XsPayloadMode XSPAYLOADMODE = XsPayloadMode.CustomMode5;
    /// <summary>
    /// Filter profile name, wrapped in an XsString each time it is applied before measuring or
    /// recording.
    /// </summary>
    private static readonly string FILTERPROFILE = "General";
    /// <summary>
    /// Owns every opened port. It is created in the constructor and disposed last in Close.
    /// </summary>
    private XsDotConnectionManager xsDotConnectionManager;
    /// <summary>
    /// Single callback object shared by Bluetooth and USB devices. It queues realtime packets for
    /// GetXsPacket and raises the state, record, progress and done events handled below.
    /// </summary>
    private XsDotCallBack xsDotCallBack;
    /// <summary>
    /// Polling flag for GetXsPacket. It starts false and only Close sets it, so the poll loop runs
    /// for the manager's whole lifetime.
    /// </summary>
    private bool stopMeasuring;
    /// <summary>
    /// Port info from the latest Bluetooth scan pass, keyed by Bluetooth address. It is filled
    /// alongside the base scannedSensors, which ConnectSensor checks before it reads this
    /// dictionary.
    /// </summary>
    private Dictionary<string, XsPortInfo> scannedXsPortInfos = new Dictionary<string, XsPortInfo>();
    
    /// <summary>
    /// Port info from the latest USB scan pass. It is keyed by Bluetooth address, not port name, so
    /// ConnectUsbSensor can look it up with the address the caller passes.
    /// </summary>
    private Dictionary<string, XsPortInfo> scannedUsbXsPortInfos = new Dictionary<string, XsPortInfo>();
    /// <summary>
    /// Connected Bluetooth devices keyed by Bluetooth address. Its keys match those of
    /// connectedSensors, currentSensorEuler and currentSensorGyro, and the four are added to and
    /// removed from together.
    /// </summary>
    private Dictionary<string, XsDotDevice> connectedXsDotDevices = new Dictionary<string, XsDotDevice>();
    /// <summary>
    /// Connected USB devices keyed by port name. Lookups by address go through connectedUsbSensors
    /// first to find the port name.
    /// </summary>
    private Dictionary<string, XsDotUsbDevice> connectedXsDotUsbDevices = new Dictionary<string, XsDotUsbDevice>();
    /// <summary>
    /// A list, not a set: two overlapping EraseFlash calls for one address add it twice, and
    /// IsErasing stays true until both have removed their entry.
    /// </summary>
    private List<string> erasingSensorAddress = new List<string>();

    public WindowsXsDotManager()
    {
        sensorFeature = new InertialSensorFeature(true, true, true, true, true, true, true, true);
        xsDotConnectionManager = new XsDotConnectionManager();
        xsDotCallBack = new XsDotCallBack(5);
        // Bluetooth and USB events are wired to overloads of the same handler names. The compiler
        // picks each overload by the event's delegate signature (XsDotDevice or XsDotUsbDevice).
        xsDotCallBack.OnDeviceStateChanged += OnCallbackDeviceStateChanged;
        xsDotCallBack.OnRecordDataUpdate += OnCallbackRecordDataUpdate;
        xsDotCallBack.OnUsbRecordDataUpdate += OnCallbackRecordDataUpdate;
        xsDotCallBack.OnProgressUpdate += OnCallbackProgressUpdate;
        xsDotCallBack.OnUsbProgressUpdate += OnCallbackProgressUpdate;
        xsDotCallBack.OnRecordedDataDone += OnCallbackRecordedDataDone;
        xsDotCallBack.OnUsbRecordedDataDone += OnCallbackRecordedDataDone;
        // Handlers are attached before the callback object is registered, so no early event is
        // raised without a subscriber.
        xsDotConnectionManager.addXsDotCallbackHandler(xsDotCallBack);
        stopMeasuring = false;
        // Realtime polling runs for the object's lifetime on a pool thread, independent of whether
        // any device is connected or measuring yet.
        ThreadPool.QueueUserWorkItem(callback =>
        {
            GetXsPacket();
        });
        
    }

    public override void Close()
    {
        if (isBleScanning)
        {
            StopScanSensor();
        }
        if (isUsbScanning)
        {
            StopScanUsbSensors();
        }
        // Ends the GetXsPacket loop after its current pass, before devices are stopped and their
        // ports closed.
        stopMeasuring = true;
        // Only Bluetooth devices are measured in realtime, so only they get StopMeasurement.
        // StopMeasurement returns early for devices that are not measuring.
        foreach (KeyValuePair<string, XsDotDevice> device in connectedXsDotDevices)
        {
            StopMeasurement(device.Key);
        }
        // Exports are stopped while the USB devices are still connected. StopExportRecordData
        // needs connectedUsbSensors to map the address to a port. For USB these keys are port
        // names, so each device's address is taken from connectedUsbSensors.
        foreach (KeyValuePair<string, XsDotUsbDevice> device in connectedXsDotUsbDevices)
        {
            StopExportRecordData(connectedUsbSensors[device.Key].Address);
        }
        // USB disconnects run before Bluetooth ones. Both helpers snapshot their dictionaries,
        // because each disconnect removes entries during the loop.
        DisconnectUsbSensors();
        DisconnectSensors();
        // Dispose comes after every closePort call above, which need the manager alive.
        if (xsDotConnectionManager != null)
        {
            xsDotConnectionManager.Dispose();
        }
    }

    //BLE
    public override void StartScanSensor()
    {
        Debug.Log(tagName + " StartScanSensor");
        // Detection is enabled on every call, but the polling thread is queued only on the first
        // call while no Bluetooth scan is running, so repeated calls don't start parallel loops.
        xsDotConnectionManager.enableDeviceDetection();
        if (!isBleScanning)
        {
            isBleScanning = true;
            ThreadPool.QueueUserWorkItem(callBack =>
            {
                GetScannedSensor();
            });
        }
    }

    public override void StopScanSensor()
    {
        // Clearing the flag ends the GetScannedSensor loop within about a second, and that loop
        // then clears the scanned lists.
        isBleScanning = false;
        xsDotConnectionManager.disableDeviceDetection();
        Debug.Log(tagName + " StopScanSensor");
    }

    public override async Task<bool> ConnectSensor(string address)
    {
        // Port opening and device setup block, so they run on a pool thread. The returned task
        // completes with the result of that work.
        return await Task.Run(() =>
        {
            if (xsDotConnectionManager == null)
            {
                return false;
            }
            // The check uses the base scannedSensors, but the port info comes from
            // scannedXsPortInfos. GetScannedSensor fills both with the same Bluetooth address keys
            // on each pass.
            if (!scannedSensors.ContainsKey(address))
            {
                Debug.Log(tagName + " Device " + address + " not scanned");
                return false;
            }

            XsPortInfo portInfo = scannedXsPortInfos[address];

            // A failed open is logged with the manager's last result and retried once at once. The
            // call returns false only if both attempts fail.
            if (!xsDotConnectionManager.openPort(portInfo))
            {
                Debug.Log(tagName + " Cannot Open XsPort " + portInfo.bluetoothAddress().toString());
                Debug.Log(tagName + " " + xsDotConnectionManager.lastResult().ToString() + "..." + xsDotConnectionManager.lastResultText().toString());
                Debug.Log(tagName + " Try reconnect XsPort " + portInfo.bluetoothAddress().toString());
                if (!xsDotConnectionManager.openPort(portInfo))
                {
                    Debug.Log(tagName + " Cannot Open XsPort " + portInfo.bluetoothAddress().toString());
                    Debug.Log(tagName + " " + xsDotConnectionManager.lastResult().ToString() + "..." + xsDotConnectionManager.lastResultText().toString());
                    return false;
                }
            }

            // The port must be open before the manager can return a device for its id. On a null
            // device the port is closed again, so the failed connect leaves nothing open.
            XsDotDevice device = xsDotConnectionManager.device(portInfo.deviceId());
            if (device == null)
            {
                xsDotConnectionManager.closePort(portInfo);
                Debug.Log(tagName + " Cannot open XsDotDevice " + portInfo.bluetoothAddress().toString());
                Debug.Log(tagName + " " + xsDotConnectionManager.lastResult().ToString() + "..." + xsDotConnectionManager.lastResultText().toString());
                return false;
            }

            XsDotDevice xsDotDevice = new XsDotDevice(device);
            // Any measurement left running on the device is stopped first, so StartMeasurement
            // later sees a known state. setPowerSavingOptions is called with 0, 0.
            xsDotDevice.stopMeasurement();
            xsDotDevice.setPowerSavingOptions(0, 0);

            // Dictionary.Add throws ArgumentException if the address is already connected. That
            // exception surfaces from the awaited task rather than as a false result.
            connectedXsDotDevices.Add(address, xsDotDevice);
            DeviceInfo deviceInfo = new DeviceInfo
            {
                DeviceName = xsDotDevice.deviceTagName().toString(),
                Address = xsDotDevice.portInfo().bluetoothAddress().toString(),
                DeviceId = xsDotDevice.deviceId().toXsString().toString()
            };
            connectedSensors.Add(address, deviceInfo);
            // Orientation and gyro slots start at zero, so readers get a value before the first
            // packet arrives. GetXsPacket overwrites them per packet.
            currentSensorEuler.Add(address, new Vector3(0f, 0f, 0f));
            currentSensorGyro.Add(address, new Vector3(0f, 0f, 0f));

            Debug.Log(tagName + " Device " + address + " connected with bluetooth");
            return true;
        });
    }

    public override void DisconnectSensor(string address)
    {
        if (xsDotConnectionManager == null)
        {
            return;
        }
        if (!connectedSensors.ContainsKey(address))
        {
            return;
        }

        // The port info is read before the device is removed, because it is needed for closePort
        // after all bookkeeping entries are gone.
        XsPortInfo portInfo = connectedXsDotDevices[address].portInfo();
        connectedXsDotDevices.Remove(address);
        connectedSensors.Remove(address);
        currentSensorEuler.Remove(address);
        currentSensorGyro.Remove(address);
        xsDotConnectionManager.closePort(portInfo);
        Debug.Log(tagName + " Device " + address + " disconnected");
    }

    public override void DisconnectSensors()
    {
        // ToList snapshots the keys, because DisconnectSensor removes from connectedXsDotDevices,
        // and changing a dictionary while enumerating it throws InvalidOperationException.
        foreach (KeyValuePair<string, XsDotDevice> connectedXsDotDevice in (connectedXsDotDevices).ToList())
        {
            DisconnectSensor(connectedXsDotDevice.Key);
        }
    }

    public override Task<bool> StartMeasurement(string address)
    {
        if (!connectedSensors.ContainsKey(address))
        {
            return Task.FromResult(false);
        }
        bool startSucceed = true;
        // A device already measuring is left untouched and reported as success. Rate, filter and
        // payload mode are set only when starting fresh.
        if (connectedXsDotDevices[address].deviceState() != XsDeviceState.XDS_Measuring)
        {
            connectedXsDotDevices[address].setOutputRate(OUTPUTRATE_REALTIME);

            //設置濾波器時應該使用XsString，設置的Profile應該是該裝置支援的
            connectedXsDotDevices[address].setOnboardFilterProfile(new XsString(FILTERPROFILE));

            startSucceed = connectedXsDotDevices[address].startMeasurement(XSPAYLOADMODE);
        }
        Debug.Log(tagName + " Device " + address + " StartMeasurement " + startSucceed);
        Debug.Log(tagName + " Device " + address + " State: " + connectedXsDotDevices[address].deviceState());
        return Task.FromResult(startSucceed);
    }

    public override bool StopMeasurement(string address)
    {
        if (!connectedSensors.ContainsKey(address))
        {
            return false;
        }
        // Stopping a device that isn't measuring counts as success, which lets Close call this for
        // every device without checking state.
        if (connectedXsDotDevices[address].deviceState() == XsDeviceState.XDS_Measuring)
        {
            bool stopSucceed = connectedXsDotDevices[address].stopMeasurement();
            Debug.Log(tagName + " Device " + address + " StopMeasurement " + stopSucceed);
            Debug.Log(tagName + " Device " + address + " State: " + connectedXsDotDevices[address].deviceState());
            return stopSucceed;
        }
        return true;
    }

    public override Task<bool> StartRecord(string address)
    {
        if (!connectedSensors.ContainsKey(address))
        {
            return Task.FromResult(false);
        }

        // Recording uses the recording rate and the same filter profile. This overload records
        // until StopRecord, while the overload below passes a duration in seconds to
        // startTimedRecording.
        connectedXsDotDevices[address].setOutputRate(OUTPUTRATE_RECORDING);

        //設置濾波器時應該使用XsString，設置的Profile應該是該裝置支援的
        connectedXsDotDevices[address].setOnboardFilterProfile(new XsString(FILTERPROFILE));

        var recordingStarted = connectedXsDotDevices[address].startRecording();
        Debug.Log(tagName + " Device " + address + " StartRecord " + recordingStarted);
        Debug.Log(tagName + " Device " + address + " State: " + connectedXsDotDevices[address].deviceState());
        return Task.FromResult(recordingStarted);
    }

    public override Task<bool> StartRecord(string address, int seconds)
    {
        if (!connectedSensors.ContainsKey(address))
        {
            return Task.FromResult(false);
        }
        connectedXsDotDevices[address].setOutputRate(OUTPUTRATE_RECORDING);

        //設置濾波器時應該使用XsString，設置的Profile應該是該裝置支援的
        connectedXsDotDevices[address].setOnboardFilterProfile(new XsString(FILTERPROFILE));

        var recordingStarted = connectedXsDotDevices[address].startTimedRecording(seconds);
        Debug.Log(tagName + " Device " + address + " StartRecord " + recordingStarted);
        Debug.Log(tagName + " Device " + address + " State: " + connectedXsDotDevices[address].deviceState());
        return Task.FromResult(recordingStarted);
    }

    public override bool StopRecord(string address)
    {
        if (!connectedSensors.ContainsKey(address))
        {
            return false;
        }
        // stopRecording is attempted only in the Recording or Initial state. In any other state
        // nothing is sent and true is returned.
        if (connectedXsDotDevices[address].deviceState() == XsDeviceState.XDS_Recording || connectedXsDotDevices[address].deviceState() == XsDeviceState.XDS_Initial)
        {
            var recordingStopped = connectedXsDotDevices[address].stopRecording();
            if (recordingStopped)
            {
                Debug.Log(tagName + " Device " + address + " StopRecord Succeed");
            }
            else
            {
                Debug.Log(tagName + " Device " + address + " StopRecord Failed");
            }
            Debug.Log(tagName + " Device " + address + " State: " + connectedXsDotDevices[address].deviceState());
            return recordingStopped;
        }
        return true;
    }

    public override bool ResetHeading(string address)
    {
        if (!connectedSensors.ContainsKey(address))
        {
            return false;
        }
        // Heading reset and revert both call resetOrientation and differ only in the method:
        // XRM_Heading here, XRM_DefaultAlignment in RevertHeading.
        var resetHeadingSucceed = connectedXsDotDevices[address].resetOrientation(XsResetMethod.XRM_Heading);
        Debug.Log(tagName + " Device " + address + " ResetHeading " + resetHeadingSucceed);
        return resetHeadingSucceed;
    }

    public override bool RevertHeading(string address)
    {
        if (!connectedSensors.ContainsKey(address))
        {
            return false;
        }
        var revertHeadingSucceed = connectedXsDotDevices[address].resetOrientation(XsResetMethod.XRM_DefaultAlignment);
        Debug.Log(tagName + " Device " + address + " RevertHeading " + revertHeadingSucceed);
        return revertHeadingSucceed;
    }


    //USB
    public override void StartScanUsbSensors()
    {
        Debug.Log(tagName + " StartScanUsbSensors");
        // Unlike the Bluetooth scan, no detection is enabled here: GetScannedUsbSensor polls
        // detectUsbDevices directly on each pass.
        if (!isUsbScanning)
        {
            isUsbScanning = true;
            ThreadPool.QueueUserWorkItem(callBack =>
            {
                GetScannedUsbSensor();
            });
        }
    }

    public override void StopScanUsbSensors()
    {
        // Only clears the flag. The GetScannedUsbSensor loop notices it within about a second and
        // clears the USB scan lists.
        isUsbScanning = false;
        Debug.Log(tagName + " StopScanUsbSensors");
    }

    public override async Task<bool> ConnectUsbSensor(string address)
    {
        return await Task.Run(() =>
        {
            //裝置是否有掃描到
            if (!scannedUsbSensors.Any(sensor => sensor.Value.Address == address))
            {
                return false;
            }

            XsPortInfo portInfo = scannedUsbXsPortInfos[address];

            if (!xsDotConnectionManager.openPort(portInfo))
            {
                // The predicate never returns true, so this waits out the full 1000 ms timeout
                // before the single retry. The Bluetooth path retries without waiting.
                SpinWait.SpinUntil(() => false, 1000);

                Debug.Log(tagName + " Cannot Open XsPort " + portInfo.portName().toString());
                Debug.Log(tagName + " " + xsDotConnectionManager.lastResult().ToString() + "..." + xsDotConnectionManager.lastResultText().toString());
                Debug.Log(tagName + " Try reconnect XsPort " + portInfo.portName().toString());
                if (!xsDotConnectionManager.openPort(portInfo))
                {
                    Debug.Log(tagName + " Cannot Open XsPort " + portInfo.portName().toString());
                    Debug.Log(tagName + " " + xsDotConnectionManager.lastResult().ToString() + "..." + xsDotConnectionManager.lastResultText().toString());
                    return false;
                }
            }

            XsDotUsbDevice device = xsDotConnectionManager.usbDevice(portInfo.deviceId());
            if (device == null)
            {
                xsDotConnectionManager.closePort(portInfo);
                Debug.Log(tagName + " Cannot open XsDotUsbDevice " + portInfo.portName().toString());
                Debug.Log(tagName + " " + xsDotConnectionManager.lastResult().ToString() + "..." + xsDotConnectionManager.lastResultText().toString());
                return false;
            }

            // Any export still running on the device is stopped before it is registered.
            device.stopExportRecording();

            // The device is stored under its port name, and the same key is used in
            // connectedUsbSensors. The Bluetooth address lives only in DeviceInfo.Address, which
            // every address-based USB lookup searches linearly.
            connectedXsDotUsbDevices.Add(device.portName().toString(), new XsDotUsbDevice(device));
            connectedUsbSensors.Add(device.portName().toString(), new DeviceInfo
            {
                SerialPort = device.portName().toString(),
                Address = device.bluetoothAddress().toString(),
                DeviceId = device.deviceId().toXsString().toString()

            });

            Debug.Log(tagName + " Device " + device.bluetoothAddress().toString() + " connected with usb");
            return true;
        });
    }

    public override void DisconnectUsbSensor(string address)
    {
        if (xsDotConnectionManager == null)
        {
            return;
        }
        if (!connectedUsbSensors.Any(sensor => sensor.Value.Address == address))
        {
            return;
        }

        // Resolves the address to the port-name key. The Any check above makes sure First finds a
        // match.
        string portName = connectedUsbSensors.First(sensor => sensor.Value.Address == address).Key;
        XsPortInfo portInfo = connectedXsDotUsbDevices[portName].portInfo();
        connectedXsDotUsbDevices.Remove(portName);
        connectedUsbSensors.Remove(portName);
        xsDotConnectionManager.closePort(portInfo);

        Debug.Log(tagName + " Device " + address + " usb disconnected");
    }

    public override void DisconnectUsbSensors()
    {
        foreach (KeyValuePair<string, XsDotUsbDevice> connectedUsbDevice in (connectedXsDotUsbDevices).ToList())
        {
            // DisconnectUsbSensor takes an address, so each port-name key is mapped back to its
            // address through connectedUsbSensors.
            DisconnectUsbSensor(connectedUsbSensors[connectedUsbDevice.Key].Address);
        }
    }

    public override Task<bool> StartExportRecordData(string address, ExportDataInterface exportDataInterface)
    {
        if (exportDataInterface == ExportDataInterface.Usb)
        {
            if (!connectedUsbSensors.Any(sensor => sensor.Value.Address == address))
            {
                return Task.FromResult(false);
            }
            string portName = connectedUsbSensors.First(sensor => sensor.Value.Address == address).Key;

            XsDotUsbDevice device = connectedXsDotUsbDevices[portName];
            var recordingCount = device.recordingCount();

            // Export needs at least one recording. For example, with a recordingCount of 3, the
            // value 3 is passed to both getRecordingInfo and startExportRecording.
            if (recordingCount > 0)
            {
                //读取紀錄
                device.getRecordingInfo(recordingCount);
                // 创建一个导出选项的列表
                XsIntArray exportList = new XsIntArray();
                // Four fields are selected for export in this order: timestamp, quaternion,
                // acceleration and angular velocity.
                exportList.push_back(XsRecordingExportDataField.RecordingData_Timestamp);
                exportList.push_back(XsRecordingExportDataField.RecordingData_Quaternion);
                exportList.push_back(XsRecordingExportDataField.RecordingData_Acceleration);
                exportList.push_back(XsRecordingExportDataField.RecordingData_AngularVelocity);

                if (device.selectExportData(exportList))
                {
                    var exportStarted = device.startExportRecording(recordingCount);
                    if (exportStarted)
                    {
                        // Records which interface is exporting, so StopExportRecordData and the
                        // done callbacks take the matching path. Add throws if an entry for the
                        // address is still present; only the OnCallbackRecordedDataDone handlers
                        // remove it.
                        sensorExportDataInterface.Add(address, exportDataInterface);
                        Debug.Log(tagName + " Device " + address + " start Export Data.");
                        Debug.Log(tagName + " Device " + address + " State: " + device.deviceState());
                        return Task.FromResult(true);
                    }
                    else
                    {
                        Debug.Log(tagName + " Device " + address + " cannot start Export Data.");
                        return Task.FromResult(false);
                    }
                }
                else
                {
                    Debug.Log(tagName + " Device " + address + " cannot select export data.");
                    return Task.FromResult(false);
                }
            }
            else
            {
                Debug.Log(tagName + " Device " + address + " no record data found.");
                Debug.Log(tagName + " " + xsDotConnectionManager.lastResult().ToString() + "..." + xsDotConnectionManager.lastResultText().toString());
                return Task.FromResult(false);
            }
        }
        else
        {
            //设备已连接
            if (!connectedSensors.ContainsKey(address))
            {
                return Task.FromResult(false);
            }

            XsDotDevice device = connectedXsDotDevices[address];
            var recordingCount = device.recordingCount();

            if (recordingCount > 0)
            {
                //读取紀錄
                device.getRecordingInfo(recordingCount);
                //創建導出選項的列表
                XsIntArray exportList = new XsIntArray();
                exportList.push_back(XsRecordingExportDataField.RecordingData_Timestamp);
                exportList.push_back(XsRecordingExportDataField.RecordingData_Quaternion);
                exportList.push_back(XsRecordingExportDataField.RecordingData_Acceleration);
                exportList.push_back(XsRecordingExportDataField.RecordingData_AngularVelocity);

                if (device.selectExportData(exportList))
                {
                    var exportStarted = device.startExportRecording(recordingCount);
                    if (exportStarted)
                    {
                        sensorExportDataInterface.Add(address, exportDataInterface);
                        Debug.Log(tagName + " Device " + address + " start Export Data.");
                        Debug.Log(tagName + " Device " + address + " State: " + device.deviceState());
                        return Task.FromResult(true);
                    }
                    else
                    {
                        Debug.Log(tagName + " Device " + address + " cannot start Export Data.");
                        return Task.FromResult(false);
                    }
                }
                else
                {
                    Debug.Log(tagName + " Device " + address + " cannot select export data.");
                    return Task.FromResult(false);
                }
            }
            else
            {
                Debug.Log(tagName + " Device " + address + " no record data found.");
                Debug.Log(tagName + " " + xsDotConnectionManager.lastResult().ToString() + "..." + xsDotConnectionManager.lastResultText().toString());
                return Task.FromResult(false);
            }
        }
    }

    public override void StopExportRecordData(string address)
    {
        // Only addresses with a registered export are handled. The entry is not removed here, only
        // by the done callbacks.
        if (!sensorExportDataInterface.ContainsKey(address))
        {
            return;
        }
        //匯出方法
        ExportDataInterface exportDataInterface = sensorExportDataInterface[address];

        // An interface value that is neither Usb nor Bluetooth stops nothing, but is still logged
        // below.
        if (exportDataInterface == ExportDataInterface.Usb)
        {
            if (!connectedUsbSensors.Any(sensor => sensor.Value.Address == address))
            {
                return;
            }
            string portName = connectedUsbSensors.First(sensor => sensor.Value.Address == address).Key;
            connectedXsDotUsbDevices[portName].stopExportRecording();
        }
        else if (exportDataInterface == ExportDataInterface.Bluetooth)
        {
            if (!connectedSensors.ContainsKey(address))
            {
                return;
            }
            connectedXsDotDevices[address].stopExportRecording();
        }
        Debug.Log(tagName + " Device " + address + " StopExportRecordData");

        // The port name is looked up a second time only to log the USB device's state after the
        // stop.
        if (exportDataInterface == ExportDataInterface.Usb)
        {
            string portName = connectedUsbSensors.First(sensor => sensor.Value.Address == address).Key;
            Debug.Log(tagName + " Device " + address + " State: " + connectedXsDotUsbDevices[portName].deviceState());
        }
        else if (exportDataInterface == ExportDataInterface.Bluetooth)
        {
            Debug.Log(tagName + " Device " + address + " State: " + connectedXsDotDevices[address].deviceState());
        }
    }

    public override async Task EraseFlash(string address)
    {
        // The address is added before the work is queued, so IsErasing returns true as soon as
        // EraseFlash is called.
        erasingSensorAddress.Add(address);
        await Task.Run(() =>
        {
            if (!connectedSensors.ContainsKey(address))
            {
                // An unknown address still has its erasing marker removed, so IsErasing does not
                // stay true.
                erasingSensorAddress.Remove(address);
                return;
            }
            connectedXsDotDevices[address].eraseFlash();
            erasingSensorAddress.Remove(address);
            Debug.Log(tagName + " Device " + address + " EraseFlash");
        });
    }
    public override bool IsErasing(string address)
    {
        return erasingSensorAddress.Contains(address);
    }

    public override void Blink(string address)
    {
        if (!connectedSensors.ContainsKey(address))
        {
            return;
        }
        connectedXsDotDevices[address].identify();
    }

    public override int GetBatteryLevel(string address)
    {
        if (!connectedSensors.ContainsKey(address))
        {
            // An unknown address returns 0, the same value as an empty battery.
            return 0;
        }
        return connectedXsDotDevices[address].batteryLevel();
    }

    public override string GetHardwareVersion(string address)
    {
        if (!connectedSensors.ContainsKey(address))
        {
            return string.Empty;
        }
        return connectedXsDotDevices[address].hardwareVersion().toXsString().toString();
    }

    public override string GetFirmwareVersion(string address)
    {
        if (!connectedSensors.ContainsKey(address))
        {
            return string.Empty;
        }
        return connectedXsDotDevices[address].firmwareVersion().toXsString().toString();
    }

    public override async Task<int> GetMemoryAvailable(string address)
    {
        return await Task.Run(() =>
        {
            if (!connectedSensors.ContainsKey(address))
            {
                return 0;
            }

            double totalFlashSize;

            // The total flash size depends on the hardware version string: "1.0.0" uses the
            // smaller constant, and every other version uses the larger.
            if (GetHardwareVersion(address) == "1.0.0")
            {
                totalFlashSize = 0x1000000;
            }
            else
            {
                totalFlashSize = 0x4000000;
            }

            // Returns the free share as a truncated percentage. For example, with totalFlashSize
            // 0x1000000 (16777216) and 4194304 used, 100 * (1 - 0.25) gives 75.
            return (int)(100 * (1 - connectedXsDotDevices[address].usedFlashSizeTotal() / totalFlashSize));
        });
    }

    private void GetScannedSensor()
    {
        // Detections left from an earlier scan are dropped first, so only devices seen during this
        // scan appear.
        xsDotCallBack.getDetectedDots().Clear();
        scannedSensors.Clear();

        while (isBleScanning)
        {
            // Each pass rebuilds both dictionaries from scratch, so a device that is no longer
            // detected drops out on the next pass.
            scannedSensors.Clear();
            scannedXsPortInfos.Clear();

            // ToList copies the callback's detected list before iterating, because the callback
            // may add to it on another thread.
            foreach (XsPortInfo portInfo in xsDotCallBack.getDetectedDots().ToList())
            {
                scannedXsPortInfos.Add(portInfo.bluetoothAddress().toString(), portInfo);
                scannedSensors.Add(portInfo.bluetoothAddress().toString(), new DeviceInfo
                {
                    DeviceName = "Xsens DOT",
                    Address = portInfo.bluetoothAddress().toString()
                });
            }
            // The predicate never becomes true, so this acts as a wait of about one second between
            // passes.
            SpinWait.SpinUntil(() => false, 1000);
        }
        // When scanning stops, both lists are cleared, so ConnectSensor rejects every address
        // until the next scan.
        xsDotCallBack.getDetectedDots().Clear();
        scannedSensors.Clear();
    }

    private void GetXsPacket()
    {
        while (!stopMeasuring)
        {
            // 尝试处理每台设备的数据包
            foreach (var item in connectedXsDotDevices.ToList())
            {
                // Availability is checked by dictionary key and the packet is fetched by the
                // port's Bluetooth address. Both are the same address string, since ConnectSensor
                // keys devices by the scanned Bluetooth address.
                if (xsDotCallBack.packetAvailable(item.Key))
                {
                    XsDataPacket packet = xsDotCallBack.getNextPacket(item.Value.portInfo().bluetoothAddress().toString());
                    // Packets missing any of the three data kinds are skipped but still disposed
                    // below.
                    if (packet.containsOrientation() && packet.containsCalibratedGyroscopeData() && packet.containsCalibratedAcceleration())
                    {
                        XsVector accData = packet.calibratedAcceleration();
                        XsVector gyroData = packet.calibratedGyroscopeData();
                        XsQuaternion orientation = packet.orientationQuaternion();

                        // Axes are reversed and negated: device (x, y, z) becomes (-z, -y, -x).
                        // For example, acceleration (0, 0, 9.81) becomes (-9.81, -0, -0).
                        // Gyroscope data gets the same mapping.
                        Vector3 accelerometer = new Vector3((float)accData.value(2) * -1, (float)accData.value(1) * -1, (float)accData.value(0) * -1);
                        Vector3 gyroscope = new Vector3((float)gyroData.value(2) * -1, (float)gyroData.value(1) * -1, (float)gyroData.value(0) * -1);
                        System.Numerics.Vector4 quaternion = new System.Numerics.Vector4((float)orientation.x(), (float)orientation.y(), (float)orientation.z(), (float)orientation.w());
                        Vector3 euler = Utilities.QuaternionToEulerAngles(quaternion, RotationOrder.ZXY);
                        // The euler result is remapped to (Y, -Z - 90, -X). For example, euler
                        // (10, 20, 30) becomes (20, -120, -10). Here the third component is
                        // negated, while the record handlers keep X's sign.
                        Vector3 mappedEuler = new Vector3(euler.Y, euler.Z * -1 - 90f, euler.X * -1);
                        currentSensorEuler[item.Key] = mappedEuler;
                        currentSensorGyro[item.Key] = gyroscope;
                        // Realtime events pass 0 as the sample time. Only the record handlers pass
                        // the packet's sampleTimeFine.
                        OnRealtimeUpdate?.Invoke(this, new InertialDataUpdateEventArgs(item.Value.portInfo().bluetoothAddress().toString(), 0, accelerometer, gyroscope, mappedEuler, quaternion));
                    }
                    // Every fetched packet is disposed once, whether or not it was published.
                    packet.Dispose();
                }
            }
            // About a 1 ms pause between passes over all devices.
            SpinWait.SpinUntil(() => false, 1);
        }
    }

    private void GetScannedUsbSensor()
    {
        scannedUsbXsPortInfos.Clear();
        scannedUsbSensors.Clear();

        while (isUsbScanning)
        {
            // Each pass asks the manager for the current USB devices rather than relying on
            // callbacks.
            XsPortInfoArray detectedDevices = xsDotConnectionManager.detectUsbDevices();
            scannedUsbXsPortInfos.Clear();
            scannedUsbSensors.Clear();

            for (int i = 0; i < detectedDevices.size(); i++)
            {
                // Keyed by Bluetooth address. If two detected entries share an address,
                // Dictionary.Add throws ArgumentException on this thread.
                scannedUsbXsPortInfos.Add(detectedDevices.at((uint)i).bluetoothAddress().toString(), detectedDevices.at((uint)i));
                scannedUsbSensors.Add(detectedDevices.at((uint)i).bluetoothAddress().toString(), new DeviceInfo
                {
                    Address = detectedDevices.at((uint)i).bluetoothAddress().toString(),
                    DeviceId = detectedDevices.at((uint)i).deviceId().toXsString().toString()
                });
            }
            SpinWait.SpinUntil(() => false, 1000);
        }
        scannedUsbXsPortInfos.Clear();
        scannedUsbSensors.Clear();
    }

    private void OnCallbackDeviceStateChanged(object sender, XsDotDevice device, XsDeviceState newState, XsDeviceState oldState)
    {
        Debug.Log(tagName + " Device " + device.bluetoothAddress().toString() + " NewState: " + newState.ToString() + " OldState: " + oldState.ToString());
        // A device entering XDS_Destructing is disconnected if it is still registered. The
        // exception is caught and logged, so it doesn't escape into the callback's thread.
        if (newState == XsDeviceState.XDS_Destructing && connectedSensors.ContainsKey(device.bluetoothAddress().toString()))
        {
            try
            {
                DisconnectSensor(device.bluetoothAddress().toString());
            }
            catch (Exception ex)
            {
                Debug.Log(ex.ToString());
            }
        }
    }

    //BLE
    private void OnCallbackRecordDataUpdate(object sender, XsDotDevice xsDotDevice, XsDataPacket xsDataPacket)
    {
        // Recorded-data packets from devices that are no longer connected are dropped.
        if (!connectedSensors.ContainsKey(xsDotDevice.bluetoothAddress().toString()))
        {
            return;
        }

        string address = connectedSensors[xsDotDevice.bluetoothAddress().toString()].Address;
        UInt32 sampleTimeFine = xsDataPacket.sampleTimeFine();
        XsVector accData = xsDataPacket.calibratedAcceleration();
        XsVector gyroData = xsDataPacket.calibratedGyroscopeData();
        XsQuaternion orientation = xsDataPacket.orientationQuaternion();
        Vector3 accelerometer = new Vector3((float)accData.value(2) * -1, (float)accData.value(1) * -1, (float)accData.value(0) * -1);
        Vector3 gyroscope = new Vector3((float)gyroData.value(2) * -1, (float)gyroData.value(1) * -1, (float)gyroData.value(0) * -1);
        System.Numerics.Vector4 quaternion = new System.Numerics.Vector4((float)orientation.x(), (float)orientation.y(), (float)orientation.z(), (float)orientation.w());
        Vector3 euler = Utilities.QuaternionToEulerAngles(quaternion, RotationOrder.ZXY);
        // Same axis and euler mapping as GetXsPacket, except the third euler component is euler.X
        // without negation. The sample time comes from the packet.
        Vector3 mappedEuler = new Vector3(euler.Y, euler.Z * -1 - 90f, euler.X);

        OnRecordUpdate?.Invoke(this, new InertialDataUpdateEventArgs(address, sampleTimeFine, accelerometer, gyroscope, mappedEuler, quaternion));
    }

    //USB
    private void OnCallbackRecordDataUpdate(object sender, XsDotUsbDevice xsDotUsbDevice, XsDataPacket xsDataPacket)
    {
        // USB devices are matched by port name against DeviceInfo.SerialPort, and the event is
        // raised with the stored Bluetooth address.
        if (!connectedUsbSensors.Values.Any(sensor => sensor.SerialPort == xsDotUsbDevice.portName().toString()))
        {
            return;
        }

        string address = connectedUsbSensors.Values.FirstOrDefault(sensor => sensor.SerialPort == xsDotUsbDevice.portName().toString()).Address;
        UInt32 sampleTimeFine = xsDataPacket.sampleTimeFine();
        XsVector accData = xsDataPacket.calibratedAcceleration();
        XsVector gyroData = xsDataPacket.calibratedGyroscopeData();
        XsQuaternion orientation = xsDataPacket.orientationQuaternion();
        Vector3 accelerometer = new Vector3((float)accData.value(2) * -1, (float)accData.value(1) * -1, (float)accData.value(0) * -1);
        Vector3 gyroscope = new Vector3((float)gyroData.value(2) * -1, (float)gyroData.value(1) * -1, (float)gyroData.value(0) * -1);
        System.Numerics.Vector4 quaternion = new System.Numerics.Vector4((float)orientation.x(), (float)orientation.y(), (float)orientation.z(), (float)orientation.w());
        Vector3 euler = Utilities.QuaternionToEulerAngles(quaternion, RotationOrder.ZXY);
        // Same conversion as the Bluetooth record handler, so both interfaces raise identical data
        // for the same packet.
        Vector3 mappedEuler = new Vector3(euler.Y, euler.Z * -1 - 90f, euler.X);

        OnRecordUpdate?.Invoke(this, new InertialDataUpdateEventArgs(address, sampleTimeFine, accelerometer, gyroscope, mappedEuler, quaternion));
    }

    //BLE
    private void OnCallbackProgressUpdate(object sender, XsDotDevice xsDotDevice, int current, int total, XsString identifier)
    {
        if (!connectedSensors.ContainsKey(xsDotDevice.bluetoothAddress().toString()))
        {
            return;
        }
        string address = connectedSensors[xsDotDevice.bluetoothAddress().toString()].Address;
        // The original sender is forwarded rather than this. ProgressUpdateEventArgs takes total
        // before current, the reverse of the callback's parameter order.
        OnProgressUpdate?.Invoke(sender, new ProgressUpdateEventArgs(address, total, current));
    }

    //USB
    private void OnCallbackProgressUpdate(object sender, XsDotUsbDevice xsDotUsbDevice, int current, int total, XsString identifier)
    {
        if (!connectedUsbSensors.Values.Any(sensor => sensor.SerialPort == xsDotUsbDevice.portName().toString()))
        {
            return;
        }
        // The Any guard above means FirstOrDefault finds a match here, so .Address is read from a
        // real entry.
        string address = connectedUsbSensors.Values.FirstOrDefault(sensor => sensor.SerialPort == xsDotUsbDevice.portName().toString()).Address;
        OnProgressUpdate?.Invoke(sender, new ProgressUpdateEventArgs(address, total, current));
    }

    //BLE
    private void OnCallbackRecordedDataDone(object sender, XsDotDevice xsDotDevice)
    {
        if (!connectedSensors.ContainsKey(xsDotDevice.bluetoothAddress().toString()))
        {
            return;
        }
        string address = connectedSensors[xsDotDevice.bluetoothAddress().toString()].Address;
        // Removing the export registration lets StartExportRecordData register this address again.
        // StopExportRecordData never removes it.
        sensorExportDataInterface.Remove(address);
        Debug.Log(tagName + " Device " + address + " OnRecordedDataDone");

        OnRecordedDataDone?.Invoke(this, new RecordDataDoneEventArgs(address));
    }

    //USB
    private void OnCallbackRecordedDataDone(object sender, XsDotUsbDevice xsDotUsbDevice)
    {
        if (!connectedUsbSensors.Values.Any(sensor => sensor.SerialPort == xsDotUsbDevice.portName().toString()))
        {
            return;
        }
        string address = connectedUsbSensors.Values.FirstOrDefault(sensor => sensor.SerialPort == xsDotUsbDevice.portName().toString()).Address;
        // Same as the Bluetooth version: the export registration is removed before
        // OnRecordedDataDone is raised with the Bluetooth address.
        sensorExportDataInterface.Remove(address);
        Debug.Log(tagName + " Device " + address + " OnRecordedDataDone");

        OnRecordedDataDone?.Invoke(this, new RecordDataDoneEventArgs(address));
    }
}
