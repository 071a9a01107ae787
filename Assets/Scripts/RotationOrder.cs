/// <summary>
/// The axis orders that Utilities.QuaternionToEulerAngles handles.
/// </summary>
public enum RotationOrder
{
    ZYX,
    ZXY,
    YXZ,
    YZX,
    XYZ,
    XZY,
}
