namespace RealtimeCycling
{
    /// <summary>
    /// The segments that carry a sensor; the value indexes the dashboard's per-segment arrays.
    /// The pairing panel names its sensor keys after BodyPos, so those names are aliases here and
    /// a key parses under either name.
    /// </summary>
    public enum MarkerSet
    {
        RshankImuPos = 0,
        LshankImuPos = 1,
        PelvisImuPos = 2,
        RightShank = RshankImuPos,
        LeftShank = LshankImuPos,
        Pelvic = PelvisImuPos
    }

    public enum Side
    {
        Right,
        Left
    }

    /// <summary>
    /// Idle until the N-pose starts; StaticPoseCalibration takes the reference orientations, then
    /// StartingPoseCalibration waits on the bike until the rider pedals, which starts the Trial.
    /// </summary>
    public enum State
    {
        Idle,
        StaticPoseCalibration,
        StartingPoseCalibration,
        Trial
    }

    public static class CyclingAlgorithmUtil
    {
        /// <summary>
        /// Number of MarkerSet segments (aliases not counted).
        /// </summary>
        public const int MARKERSETCOUNT = 3;
    }
}
