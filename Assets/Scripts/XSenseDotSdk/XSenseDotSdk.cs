// The Android plug-in's states and ids, as AndroidXsDotManager and XSensCtrl name them. The
// plug-in passes them as Java ints (RECORDING_STATUS as its name), cast to these types.
namespace XSenseDotSdk
{
    /// <summary>
    /// Android's Bluetooth profile states: 0 is disconnected.
    /// </summary>
    public enum CONNECT_TYPE
    {
        CONN_STATE_CONNECTING = 1,
        CONN_STATE_CONNECTED = 2,
        CONN_STATE_DISCONNECTING = 3,
    }

    public enum BATTERY_STATUS
    {
    }

    public enum RECORDING_ID
    {
        RECORDING_ID_STOP_RECORDING,
        RECORDING_ID_REQUEST_RECORDING_TIME_DONE,
    }

    public enum RECORDING_STATUS
    {
    }
}
