using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The player as the stand-in host runs it (stubs/Player), for the tests: a fresh player with its
/// own PlayerPrefs file, the host's scenes, its commands and "show", and what the program logged.
/// </summary>
public sealed class Host : IDisposable
{
    private readonly TextWriter stdout = Console.Out;
    private readonly TextWriter stderr = Console.Error;
    private readonly StringWriter log = new StringWriter();
    private readonly bool ownPrefs;

    public Host(int scene, string prefsFile = null)
    {
        Player.Reset();
        ownPrefs = prefsFile == null;
        PrefsFile = prefsFile ?? Path.GetTempFileName();
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", PrefsFile);
        PlayerPrefs.Reload();
        TextWriter both = TextWriter.Synchronized(log);
        Console.SetOut(both);
        Console.SetError(both);
        SceneManager.SceneLoader = Scenes.Load;
        SceneManager.LoadScene(scene);
        Player.Step();
    }

    public string PrefsFile { get; }

    public string Log => log.ToString();

    /// <summary>
    /// Each command as the host carries it out, a frame after each.
    /// </summary>
    public void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            Headless.Execute(command);
            Player.Step();
        }
    }

    /// <summary>
    /// What "show" prints for the object at path; null when it shows nothing or is not active.
    /// </summary>
    public string Show(string path)
    {
        return Headless.Show().Where(l => l.StartsWith(path + ": ")).Select(l => l.Substring(path.Length + 2)).FirstOrDefault();
    }

    public bool WaitFor(Func<bool> condition, double seconds = 5)
    {
        return Player.RunUntil(condition, seconds);
    }

    public void Dispose()
    {
        Player.Quit();
        Console.SetOut(stdout);
        Console.SetError(stderr);
        Player.Reset();
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", null);
        if (ownPrefs)
        {
            File.Delete(PrefsFile);
        }
    }
}
