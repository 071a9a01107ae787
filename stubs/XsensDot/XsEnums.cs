// Stand-in for the Xsens DOT PC SDK native library (cyvotiadot_pc_sdk): the enums of its bindings
// that WelreLix and the app name, with the values the stand-in gives out or takes.
namespace WelreLix
{

public enum XsDeviceState
{
	XDS_Initial,
	XDS_Measuring,
	XDS_Recording,
	XDS_Destructing
}

public enum XsResetMethod
{
	XRM_Heading,
	XRM_DefaultAlignment
}

/// <summary>
/// What a live packet holds. CustomMode5: time, orientation quaternion, calibrated acceleration
/// and calibrated angular velocity.
/// </summary>
public enum XsPayloadMode
{
	CustomMode5
}

/// <summary>
/// The result of the connection manager's last call (lastResult) and of onError.
/// </summary>
public enum XsResultValue
{
	XRV_OK,
	XRV_NOFILE,
	XRV_DATAFORMAT,
	XRV_NOTFOUND,
	XRV_ALREADYOPEN,
	XRV_NOTOPEN
}

/// <summary>
/// Flags of the arrays' by-reference constructors. The stand-in's arrays always copy the elements
/// they are given, so no flag is defined.
/// </summary>
public enum XsDataFlags
{
}

/// <summary>
/// Fields to export from a recording, in the order given to selectExportData. The values are
/// int constants (SWIG's simple-enum form) because they go into an XsIntArray.
/// </summary>
public sealed class XsRecordingExportDataField
{
	public const int RecordingData_Timestamp = 0;
	public const int RecordingData_Quaternion = 1;
	public const int RecordingData_Acceleration = 2;
	public const int RecordingData_AngularVelocity = 3;
}

}
