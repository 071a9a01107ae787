using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Scene 2: the main menu and its settings page (General, Sensor and Device panels, General
    /// first); returns the menu's object.
    /// </summary>
    private static GameObject Menu()
    {
        GameObject menu = Root("Menu");
        MeunMainProcess main = menu.AddComponent<MeunMainProcess>();
        GameObject page = main.settingPage_GO;
        page.SetActive(false);
        SettingManager settings = page.AddComponent<SettingManager>();
        Set(settings, "settingPage_GO", page);
        Array(settings, "toggles", 3);
        Array(settings, "settingPanels_GO", 3);
        settings.toggles[0].SetIsOnWithoutNotify(true);
        Under(settings.settingPanels_GO[0], settings.generalTitle_Text, settings.languageTitle_Text, settings.subtitlesLanguage_DD, settings.subtitleLanguageHeader_Text);
        settings.subtitlesLanguage_DD.AddOptions(new List<string> { "繁體中文", "English", "日本語" });
        return menu;
    }
}
