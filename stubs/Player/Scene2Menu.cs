using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Scene 2: the main menu and the settings page; returns the menu's object.
    /// </summary>
    private static GameObject Menu()
    {
        GameObject menu = Root("Menu");
        menu.AddComponent<MeunMainProcess>();
        return menu;
    }
}
