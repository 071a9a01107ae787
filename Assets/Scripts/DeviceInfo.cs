public class DeviceInfo
{
    // common
    public string DeviceName { get; set; }

    /// <summary>
    /// Set only for USB devices. Address is used for BLE devices and for ALDA port names.
    /// </summary>
    public string SerialPort { get; set; } // USB only

    // BLE only
    public string Address { get; set; }

    public string DeviceId { get; set; }
}
