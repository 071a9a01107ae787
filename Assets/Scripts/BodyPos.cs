/// <summary>
/// The body positions of the pairing screen, in the order of UIBodyManager.bodyPositionRTs (a value
/// is its slot); None is a sensor not bound to any slot.
/// </summary>
public enum BodyPos
{
    RightUpperArm,
    LeftUpperArm,
    RightForearm,
    LeftForearm,
    Trunk,
    Pelvic,
    RightThigh,
    LeftThigh,
    RightShank,
    LeftShank,
    None = -1,
}
