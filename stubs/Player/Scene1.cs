using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Scene 1: the enterprise login, its button's loading bar hidden until a login is sent.
    /// </summary>
    private static void Login()
    {
        LoginManager login = Root("Login").AddComponent<LoginManager>();
        Child(login.loginBtn_GO, "LoadingProgressBar").SetActive(false);
    }
}
