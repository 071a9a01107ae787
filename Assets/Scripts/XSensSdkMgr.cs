/*
 * Static entry points through which XSensCtrl performs every sensor operation: registering
 * callback objects, scanning, connecting, syncing, measuring, recording, OTA and exporting. Apart
 * from the registration calls, each operation is keyed by the sensor address string. As written,
 * every body ignores its arguments. Methods returning bool give false, those returning int give 0,
 * getActivity gives null and the void methods do nothing.
 */
using UnityEngine;


public static class XSensSdkMgr
{
    /// <summary>
    /// Private and not called by any method of this class as written.
    /// </summary>
    private static AndroidJavaObject getActivity()
    {
        return default(AndroidJavaObject);
    }

    /// <summary>
    /// XSensCtrl passes the callback object whose events it subscribes to; setOTACallBack and
    /// setErrorCallback take the other two objects.
    /// </summary>
    public static void setXSensCallBack(XSensAndroidCallback callback) { }

    public static void setErrorCallback(ErrorAndroidCallback callback) { }

    public static void showMsg(string msg) { }

    public static void startScan() { }

    public static void stopScan() { }

    public static void setScanMode(int mode) { }

    public static void connect(string addr) { }

    public static void disconnect(string addr) { }

    /// <summary>
    /// XSensCtrl calls this with true for one device just before startSyncingList.
    /// </summary>
    public static void setRootDevice(string addr, bool isRoot) { }

    public static bool setOutputRate(string addr, int rate) { return default(bool); }

    public static bool setFilterProfile(string addr, int profile) { return default(bool); }

    /// <summary>
    /// XSensCtrl calls this, then waits 300 ms before calling startMeasuring.
    /// </summary>
    public static void setMeasurementMode(string addr, AndroidXsPayloadMode mode) { }

    public static bool startMeasuring(string addr) { return default(bool); }

    public static bool stopMeasuring(string addr) { return default(bool); }

    public static bool resetHeading(string addr) { return default(bool); }

    public static bool revertHeading(string addr) { return default(bool); }

    public static int getUsedFlashSpace(string addr) { return default(int); }

    public static string getTag(string addr) { return string.Empty; }

    public static string getFirmwareVersion(string addr) { return string.Empty; }

    public static int getBatteryPercentage(string addr) { return default(int); }

    public static int getBatteryState(string addr) { return default(int); }

    public static int getCurrentOutputRate(string addr) { return default(int); }

    public static bool isInitDone(string addr) { return default(bool); }

    public static bool saveDeviceTag(string addr, string tag) { return default(bool); }

    public static string getName(string addr) { return string.Empty; }

    public static void setActive(string addr, bool isActive) { }

    public static bool enableDataRecordingNotification(string addr) { return default(bool); }

    /// <summary>
    /// timeSec is a short, so the largest duration it can carry is 32767.
    /// </summary>
    public static bool startTimedRecording(string addr, short timeSec) { return default(bool); }

    public static bool startRecording(string addr) { return default(bool); }

    public static bool stopRecording(string addr) { return default(bool); }

    public static bool eraseRecordingData(string addr) { return default(bool); }

    public static bool isErasing(string addr) { return default(bool); }

    public static bool isActive(string addr) { return default(bool); }

    /// <summary>
    /// Takes no device list; XSensCtrl uses the startSyncingList and stopSyncList forms instead.
    /// </summary>
    public static bool startSyncing(int requestAllCode) { return default(bool); }

    public static bool stopSyncing() { return default(bool); }

    public static string getProductId(string addr) { return string.Empty; }

    public static bool isProductV1(string addr) { return default(bool); }

    public static bool isProductV2(string addr) { return default(bool); }

    public static bool identifyDevice(string addr) { return default(bool); }

    public static bool requestFlashInfo(string addr) { return default(bool); }

    public static bool isInSyncing() { return default(bool); }

    /// <summary>
    /// XSensCtrl passes 123 here and the same code to stopSyncList.
    /// </summary>
    public static bool startSyncingList(int requestCode, string[] list) { return default(bool); }

    public static bool stopSyncList(int requestCode, string[] list) { return default(bool); }

    public static bool isSynced(string addr) { return default(bool); }

    public static bool addSyncingDevice(string addr) { return default(bool); }

    public static bool clearLastSynchronizedDevices() { return default(bool); }

    public static void setReconnectEnabled(bool status) { }

    public static void cancelReconnecting(string addr) { }

    public static void clearRecordingManager(string addr) { }

    public static void setOTACallBack(OTAAndroidCallback callback) { }

    public static void checkOtaRollback(string addr) { }

    public static void checkOtaRollbackAndDownload(string addr) { }

    public static void checkOtaUpdates(string addr) { }

    public static void checkOtaUpdatesAndDownload(string addr) { }

    public static void clearOta(string addr) { }

    public static bool startOta(string addr) { return default(bool); }

    public static void stopOta(string addr) { }

    public static bool requestFileInfo(string addr) { return default(bool); }

    /// <summary>
    /// XSensCtrl calls this with a two-byte array before calling startExporting.
    /// </summary>
    public static bool selectExportedData(string addr, byte[] ids) { return default(bool); }

    /// <summary>
    /// The two-argument overload has no isExportFile flag; XSensCtrl calls the three-argument one.
    /// </summary>
    public static bool startExporting(string addr, string[] exportingFiles) { return default(bool); }

    public static bool startExporting(string addr, string[] exportingFiles, bool isExportFile) { return default(bool); }

    public static bool stopExporting(string addr) { return default(bool); }
}
