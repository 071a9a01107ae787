// The stand-in host of the built player: scene 0 first, then the player loop and the commands on
// standard input (UnityEngine.Headless).
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Headless.Run(Scenes.Load);
    }
}
