/// <summary>
/// The C# side of the MOTi device callback: MOTiDeviceCallback hands each Java call on to it.
/// </summary>
public interface ZALDATOTiDeviceCallback
{
    /// <summary>
    /// Every member takes the MOTiDevice the call concerns first, so one implementer can serve
    /// several devices.
    /// </summary>
    void OnMOTiConnectionChanged(MOTiDevice device, int state);

    void OnRawDataReceived(MOTiDevice device, string acc, string gyro, string mag);

    void OnSensorDataReceived(MOTiDevice device, string acc, string gyro, string mag);

    void OnMotionDataReceived(MOTiDevice device, string motion);

    /// <summary>
    /// Raw axes and motion arrive together in one call here, each still as a string.
    /// </summary>
    void OnRawAndMotionDataReceived(MOTiDevice device, string acc, string gyro, string mag, string motion);

    void OnMotionAndNormReceived(MOTiDevice device, string motion, string norm);

    /// <summary>
    /// This overload adds a timestamp and a calibration flag; an implementer must supply both
    /// overloads.
    /// </summary>
    void OnMotionAndNormReceived(MOTiDevice device, long timestamp, bool calStatus, string motion, string norm);

    /// <summary>
    /// The fullest form: a count, an unsigned timestamp and a signed status byte come before all
    /// four strings.
    /// </summary>
    void OnSensorMotionReceived(MOTiDevice device, int dataCount, uint timestamp, sbyte status, string acc, string gyro, string mag, string motion);

    void OnBatteryLevelReceived(MOTiDevice device, int level);

    void OnCalibrationResetSuccess(MOTiDevice device);

    void OnCalibrationValueReceived(MOTiDevice device, string value);
}
