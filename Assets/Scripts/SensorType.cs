/// <summary>
/// Stored as an int in PlayerPrefs "SensorType" and sent by name, so the order and names stay.
/// </summary>
public enum SensorType
{
    ALDA,
    MovellaDot,
    MOTi,
    Local,
}
