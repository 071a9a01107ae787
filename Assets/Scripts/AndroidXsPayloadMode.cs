/// <summary>
/// The payload modes passed to the Android plug-in through XSensSdkMgr.setMeasurementMode.
/// </summary>
public enum AndroidXsPayloadMode
{
    CustomMode5,
}
