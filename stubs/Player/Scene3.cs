using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Scene 3: the exercise recording dashboard.
    /// </summary>
    private static void Dashboard()
    {
    }
}
