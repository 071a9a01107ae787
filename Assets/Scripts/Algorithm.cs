/// <summary>
/// The analyses that AlgorithmManager can run on the realtime sensor data.
/// </summary>
public enum Algorithm
{
    Cycling
}
