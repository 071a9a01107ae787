/*
 * Runs a settings page whose tab toggles switch between panels and whose dropdown picks the
 * subtitle language. Toggle i, panel i and SettingPanel value i are matched by index, so the
 * Inspector order must follow General, Sensor, Device. InitUI wires every listener once in Awake,
 * and UpdateLanguage then fills each label through LanguageManager.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SettingManager : MonoBehaviour, LanguageInterface
{
    [Header("----------Setting Page-----------")]
    public GameObject settingPage_GO;
    public Text title_Text;
    public Toggle[] toggles;
    public GameObject[] settingPanels_GO;
    /// <summary>
    /// Each value is an array index into toggles and settingPanels_GO, and its name is a text key
    /// in UpdateLanguage.
    /// </summary>
    public enum SettingPanel { General, Sensor, Device }

    [Header("----------General Panel-----------")]
    public Text generalTitle_Text;
    public Text languageTitle_Text;
    public TMPro.TMP_Dropdown subtitlesLanguage_DD;
    public Text subtitleLanguageHeader_Text;
    public Text[] generalToggle_Text = new Text[2];
    public Text[] sensorToggle_Text = new Text[2];
    public Text[] deviceToggle_Text = new Text[2];

    [Header("----------Other-----------")]
    public Button back_Btn;

    private SettingPanel currentSettingPanel;

    private void Awake()
    {
        InitUI();
        UpdateLanguage();
    }

    private void InitUI()
    {
        for (int i = 0; i < toggles.Length; i++)
        {
            // Copied on each iteration so each listener keeps its own panel index instead of the
            // shared loop variable.
            int index = i;
            if (toggles[i].isOn)
            {
                SetSettingPanel((SettingPanel)index);
            }
            toggles[i].onValueChanged.AddListener((bool isOn) =>
            {
                // Only the toggle that turns on switches panels; the one turning off is ignored.
                if (isOn) SetSettingPanel((SettingPanel)index);
            });
        }

        // Sets the dropdown to the current language silently, so this first sync does not run the
        // save-and-reload listener below.
        subtitlesLanguage_DD.SetValueWithoutNotify((int)SingletonWithMono<LanguageManager>.Instance.currentLanguage);
        subtitlesLanguage_DD.onValueChanged.AddListener((int i) =>
        {
            // The option index is cast straight to a Language value, so option order must match
            // the enum; the choice is saved under "SubtitleLanguage" before LoadLanguage is
            // called.
            LanguageManager.Language language = (LanguageManager.Language)subtitlesLanguage_DD.value;
            PlayerPrefs.SetInt("SubtitleLanguage", (int)language);
            SingletonWithMono<LanguageManager>.Instance.LoadLanguage();
        });

        back_Btn.onClick.AddListener(() => {
            settingPage_GO.SetActive(false);
        });
    }
    /// <summary>
    /// Other pages call this to open a given tab, as SingleSubjectManager does for Sensor. It loops
    /// over settingPanels_GO and indexes toggles with the same i, so toggles needs at least as many
    /// entries. The silent toggle update keeps this call from re-entering itself through
    /// onValueChanged.
    /// </summary>
    public void SetSettingPanel(SettingPanel settingPanel)
    {
        currentSettingPanel = settingPanel;
        for (int i = 0; i < settingPanels_GO.Length; i++)
        {
            toggles[i].SetIsOnWithoutNotify(i == (int)settingPanel);
            settingPanels_GO[i].SetActive(i == (int)settingPanel);
        }
    }

    public void UpdateLanguage()
    {
        title_Text.text = SingletonWithMono<LanguageManager>.Instance.GetText("Settings").ToUpper();
        // Each tab label array holds two Text objects that get the same text, looked up by the
        // enum name, e.g. "General".
        for (int i = 0; i < generalToggle_Text.Length; i++)
        {
            generalToggle_Text[i].text = SingletonWithMono<LanguageManager>.Instance.GetText(SettingPanel.General.ToString());
        }
        for (int i = 0; i < sensorToggle_Text.Length; i++)
        {
            sensorToggle_Text[i].text = SingletonWithMono<LanguageManager>.Instance.GetText(SettingPanel.Sensor.ToString());
        }
        for (int i = 0; i < deviceToggle_Text.Length; i++)
        {
            deviceToggle_Text[i].text = SingletonWithMono<LanguageManager>.Instance.GetText(SettingPanel.Device.ToString());
        }
        generalTitle_Text.text = SingletonWithMono<LanguageManager>.Instance.GetText(SettingPanel.General.ToString());
        languageTitle_Text.text = SingletonWithMono<LanguageManager>.Instance.GetText("Language");
        subtitleLanguageHeader_Text.text = SingletonWithMono<LanguageManager>.Instance.GetText("Subtitle");
        SingletonWithMono<LanguageManager>.Instance.SetFont();
    }
}
