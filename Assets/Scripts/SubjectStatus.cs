/// <summary>
/// A subject's status: idle, calibrating or measuring; Idle is the default value.
/// </summary>
public enum SubjectStatus
{
    Idle,
    Calibrating,
    Measuring,
}
