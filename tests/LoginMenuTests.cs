/*
 * Runs the login and menu scenes in a Host and acts as a user through Do commands (type, click,
 * key, toggle, select, scene, wait). It checks what Show reports, which objects are active,
 * PlayerPrefs and the captured log. Expected and NoMac let other test classes pick HttpTool's
 * message. Tests that pass their own prefs file reuse it across two Hosts to check what survives a
 * restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The jobs of the login (scene 1), the menu and settings page (scene 2) and the calls without a
/// screen, run through the host's scenes and commands as a user gives them.
/// </summary>
public class LoginMenuTests
{
    /// <summary>
    /// HttpTool's own result for a call here: its no-MAC message when no interface qualifies,
    /// else the unreachable server's.
    /// </summary>
    internal static string Expected(string noMac, string unreachable)
    {
        return NoMac ? noMac : unreachable;
    }

    /// <summary>
    /// Calls HttpTool's private static GetMacAddress through reflection on every read; it is true
    /// when the result is null or empty. If the method is renamed, GetMethod returns null and this
    /// throws.
    /// </summary>
    internal static bool NoMac => string.IsNullOrEmpty((string)typeof(HttpTool).GetMethod("GetMacAddress", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));

    private static bool Active(string path)
    {
        // activeSelf reads only the object's own flag, so a child under an inactive parent can
        // still report true.
        return Headless.Find(path).activeSelf;
    }

    [Fact]
    public void RememberedUsernameAndPasswordFillIn()
    {
        string prefs = Path.GetTempFileName();
        // The password is stored as Base64 of bytes protected for the current user with DPAPI; the
        // login must unprotect it to fill the field.
        string kept = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes("s3cret"), null, DataProtectionScope.CurrentUser));
        File.WriteAllLines(prefs, new[] { "Username alice", "Password " + kept });
        using (var host = new Host(1, prefs))
        {
            // Show wraps an input field's text in brackets.
            Assert.Equal("[alice]", host.Show("Login/username_IF"));
            Assert.Equal("[s3cret]", host.Show("Login/password_IF"));
        }
        // A plain-text password cannot be unprotected, so the password field stays empty.
        File.WriteAllLines(prefs, new[] { "Username alice", "Password s3cret" });
        using var plain = new Host(1, prefs);
        Assert.Equal("[]", plain.Show("Login/password_IF"));
    }

    [Fact]
    public void EmptyPasswordAsksForAllFieldsAndSendsNothing()
    {
        using var host = new Host(1);
        // Only the username is given, so the check stops before sending: the label stays and the
        // progress bar stays hidden.
        host.Do("type Login/username_IF alice", "click Login/loginBtn_GO");
        Assert.Equal("Please fill in all required fields.", host.Show("Login/loginLog_Text"));
        Assert.Equal("LOG IN", host.Show("Login/loginBtn_GO"));
        Assert.False(Active("Login/loginBtn_GO/LoadingProgressBar"));
    }

    [Fact]
    public void ReturnSendsTheLoginWhichFailsHereAndTheSignInHolds()
    {
        using var host = new Host(1);
        // The Return key submits the form like the button does.
        host.Do("type Login/username_IF alice", "type Login/password_IF s3cret", "key Return");
        string expected = Expected("Verification Failed", "Internet connection error. Please check your connection and try again.");
        // Waits up to 20 seconds for the failed request to finish; the shown text becomes the
        // failure message if the wait times out.
        Assert.True(host.WaitFor(() => host.Show("Login/loginLog_Text") == expected, 20), host.Show("Login/loginLog_Text"));
        Assert.Equal("LOG IN", host.Show("Login/loginBtn_GO"));
        Assert.False(Active("Login/loginBtn_GO/LoadingProgressBar"));
        host.Do("wait 0.2");
        Assert.Null(host.Show("Menu/measurementBtn_GO"));
        Assert.Equal("[alice]", host.Show("Login/username_IF"));
        // After the failed login no menu has appeared, the typed username stays in its field, and
        // nothing is saved to PlayerPrefs.
        Assert.Equal("", PlayerPrefs.GetString("Username"));
    }

    [Fact]
    public void ExitQuitsThePlayer()
    {
        using var host = new Host(1);
        host.Do("click Login/exitBtn_GO");
        Assert.True(Player.IsQuitting);
    }

    [Fact]
    public void OnScreenKeyboardLogsThatItCannotStart()
    {
        using var host = new Host(1);
        host.Do("click Login/showOnScreenKeyboard_Btn");
        // The keyboard cannot start in this player: the log carries stack traces from both hide
        // and show, and the player keeps running.
        Assert.Contains("at VirtualKeyboardManager.HideVirtualKeyboard", host.Log);
        Assert.Contains("at VirtualKeyboardManager.ShowVirtualKeyboard", host.Log);
        Assert.False(Player.IsQuitting);
    }

    [Fact]
    public void MenuSettingsButtonOpensTheSettingsPage()
    {
        using var host = new Host(1);
        host.Do("scene 2");
        // Loaded straight into the menu, the settings title stays hidden until the button opens
        // the page.
        Assert.Null(host.Show("Menu/settingPage_GO/title_Text"));
        host.Do("click Menu/showSettingPage_Btn");
        Assert.Equal("SETTINGS", host.Show("Menu/settingPage_GO/title_Text"));
        Assert.Equal("English", host.Show("Menu/settingPage_GO/settingPanels_GO[0]/subtitlesLanguage_DD"));
    }

    [Fact]
    public void MenuHistoryAndSideAngleLoadTheirScenes()
    {
        using var host = new Host(2);
        var loaded = new List<int>();
        // Wraps the loader to record each index and still load the scene. Expected order: history
        // 4, menu 2, side angle 5. After scene 5 loads, the menu is gone, so its button shows
        // nothing.
        SceneManager.SceneLoader = i =>
        {
            loaded.Add(i);
            Scenes.Load(i);
        };
        host.Do("click Menu/historyBtn_GO", "scene 2", "click Menu/sideAngleBtn_GO");
        Assert.Equal(new[] { 4, 2, 5 }, loaded);
        Assert.Null(host.Show("Menu/historyBtn_GO"));
    }

    [Fact]
    public void MenuExitQuitsThePlayer()
    {
        using var host = new Host(2);
        host.Do("click Menu/exit_Btn");
        Assert.True(Player.IsQuitting);
    }

    [Fact]
    public void SettingsTogglesSwitchPanelsAndBackClosesThePage()
    {
        using var host = new Host(2);
        host.Do("click Menu/showSettingPage_Btn");
        Assert.True(Active("Menu/settingPage_GO/settingPanels_GO[0]"));
        Assert.False(Active("Menu/settingPage_GO/settingPanels_GO[1]"));
        // The toggles act as a group. Turning on toggle 2 shows panel 2 and hides panel 0.
        // Clicking toggle 1 switches toggle 2 off and hides its panel.
        host.Do("toggle Menu/settingPage_GO/toggles[2] on");
        Assert.False(Active("Menu/settingPage_GO/settingPanels_GO[0]"));
        Assert.True(Active("Menu/settingPage_GO/settingPanels_GO[2]"));
        host.Do("click Menu/settingPage_GO/toggles[1]");
        Assert.True(Active("Menu/settingPage_GO/settingPanels_GO[1]"));
        Assert.False(Active("Menu/settingPage_GO/settingPanels_GO[2]"));
        Assert.Equal("off", host.Show("Menu/settingPage_GO/toggles[2]"));
        host.Do("click Menu/settingPage_GO/back_Btn");
        Assert.False(Active("Menu/settingPage_GO"));
    }

    [Fact]
    public void LanguageChoiceChangesEveryOpenScreenAndIsKeptAfterARestart()
    {
        string prefs = Path.GetTempFileName();
        using (var host = new Host(1, prefs))
        {
            // Dropdown index 2 is stored as SubtitleLanguage 2, and the open menu's texts change
            // at once. The test then switches to index 0 and back to 2 before the first host
            // closes.
            host.Do("scene 2", "click Menu/showSettingPage_Btn", "select Menu/settingPage_GO/settingPanels_GO[0]/subtitlesLanguage_DD 2");
            Assert.Equal(2, PlayerPrefs.GetInt("SubtitleLanguage"));
            Assert.Equal("測定", host.Show("Menu/measurementBtn_GO"));
            Assert.Equal("設定", host.Show("Menu/settingPage_GO/title_Text"));
            host.Do("select Menu/settingPage_GO/settingPanels_GO[0]/subtitlesLanguage_DD 0");
            Assert.Equal("量測", host.Show("Menu/measurementBtn_GO"));
            Assert.Equal("語言", host.Show("Menu/settingPage_GO/settingPanels_GO[0]/languageTitle_Text"));
            host.Do("select Menu/settingPage_GO/settingPanels_GO[0]/subtitlesLanguage_DD 2");
        }
        using (var host = new Host(1, prefs))
        {
            // The second host reads the same prefs file, so the login starts in the chosen
            // language, and the dropdown shows it too.
            Assert.Equal("ログイン", host.Show("Login/loginBtn_GO"));
            host.Do("scene 2", "click Menu/showSettingPage_Btn");
            Assert.Equal("履歴", host.Show("Menu/historyBtn_GO"));
            Assert.Equal("日本語", host.Show("Menu/settingPage_GO/settingPanels_GO[0]/subtitlesLanguage_DD"));
        }
    }

    [Fact]
    public void CheckInternetReportsOffline()
    {
        using var host = new Host(1);
        // Called directly rather than through a screen; waits up to 20 seconds for the logged
        // offline status.
        InternetManager.Instance.CheckInternet();
        Assert.True(host.WaitFor(() => host.Log.Contains("internet status : False"), 20), host.Log);
    }
}
