using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Scene 2: the measurement setup that the menu's measurement button opens.
    /// </summary>
    private static void Measurement(GameObject menu)
    {
    }
}
