/// <summary>
/// Whether a trajectory is given as angles or as positions; Angle is the default.
/// </summary>
public enum TrajectoryMode
{
    Angle,
    Position,
}
