using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Scene 1: the enterprise login.
    /// </summary>
    private static void Login()
    {
    }
}
