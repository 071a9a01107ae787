using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Scene 4: the history and its trial results.
    /// </summary>
    private static void History()
    {
    }
}
