/// <summary>
/// What XSensCtrl last asked a sensor to do; a new DeviceStatus starts at None.
/// </summary>
public enum DeviceAction
{
    None = 0,
    Measuring,
    Recording,
}
