/*
 * Runs the login screen. It restores the saved credentials and sends them to the login call when
 * Enter or the button is pressed. On success it stores the username and the encrypted password in
 * PlayerPrefs, copies the account fields into AppConfig, starts sensor scanning and loads the
 * testing-selection scene. Awake wires the UI and labels, and Start then sets a fullscreen
 * 1920x1080 window, loads the language and makes sure a Records folder exists under the working
 * directory.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using System.IO;

public class LoginManager : MonoBehaviour, LanguageInterface
{
    [Header("----------Login----------")]
    public InputField username_IF;
    public InputField password_IF;

    public GameObject loginBtn_GO;
    public GameObject exitBtn_GO;
    public Text loginLog_Text;

    [Header("----------Other----------")]
    public Button showOnScreenKeyboard_Btn;

    private string username;
    private string password;

    private void Awake()
    {
        InitUI();
        UpdateLanguage();
    }

    // Start is called before the first frame update
    void Start()
    {
        Screen.SetResolution(1920, 1080, true);
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        LanguageManager.Instance.LoadLanguage();
        // The CSV folder is the process's current working directory plus "/Records", so it depends
        // on where the program was started, not on where the executable sits.
        AppConfig.Instance.CsvFolderPath = Environment.CurrentDirectory + "/Records";
        if(!Directory.Exists(AppConfig.Instance.CsvFolderPath))
        {
            Directory.CreateDirectory(AppConfig.Instance.CsvFolderPath);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            // Checking IsInteractable keeps Enter from starting a second login while one is
            // pending, because LoginAsync turns the button off until the call returns.
            if(loginBtn_GO.GetComponent<Button>().IsInteractable())
            {
                loginBtn_GO.GetComponent<Button>().onClick.Invoke();
            }
        }        
    }

    private void InitUI()
    {
        username_IF.text = PlayerPrefs.GetString("Username");
        // The password is kept encrypted for this user account (DPAPI); one that can't be
        // decrypted, or none, leaves the field empty.
        try
        {
            password_IF.text = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(PlayerPrefs.GetString("Password")), null, DataProtectionScope.CurrentUser));
        }
        catch (Exception)
        {
            password_IF.text = string.Empty;
        }
        exitBtn_GO.GetComponent<Button>().onClick.AddListener(() =>
        {
            Application.Quit();
        });
        loginBtn_GO.GetComponent<Button>().onClick.AddListener(LoginAsync);

        showOnScreenKeyboard_Btn.gameObject.SetActive(true);
        showOnScreenKeyboard_Btn.onClick.AddListener(() =>
        {
            VirtualKeyboardManager.HideVirtualKeyboard();
            VirtualKeyboardManager.ShowVirtualKeyboard();
        });
    }

    private async void LoginAsync()
    {
        loginLog_Text.text = string.Empty;

        username = username_IF.text;
        password = password_IF.text;

        // An empty username or password stops here before the progress bar appears, so the button
        // stays usable.
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            loginLog_Text.text = LanguageManager.Instance.GetText("FillAllRequiredFields");
            return;
        }

        loginBtn_GO.transform.Find("LoadingProgressBar").gameObject.SetActive(true);
        loginBtn_GO.GetComponent<Button>().interactable = false;

        // Login to API
        EnterpriseLoginMessage message = await HttpTool.Login_Enterprise(username, password);
        // Only a Success value of 1 counts as a login; any other value shows the server's Message.
        // Credentials are saved only after a success, so a failed attempt leaves the previously
        // stored ones as they were.
        if (message.Success == 1)
        {
            PlayerPrefs.SetString("Username", username);
            // Protect with CurrentUser scope ties the stored bytes to this Windows account, and
            // Base64 turns them into a PlayerPrefs string; InitUI reverses both steps.
            PlayerPrefs.SetString("Password", Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser)));
            AppConfig.Instance.BSN = message.EnterpriseLoginResult.BSN;
            AppConfig.Instance.MID = message.EnterpriseLoginResult.MID;
            AppConfig.Instance.DownloadCsvPermission = message.EnterpriseLoginResult.DownloadCsvPermission;
            AppConfig.Instance.DownloadPdfPermission = message.EnterpriseLoginResult.DownloadPdfPermission;
            GoNextScene();
        }
        else
        {
            loginLog_Text.text = message.Message;
        }

        loginBtn_GO.transform.Find("LoadingProgressBar").gameObject.SetActive(false);
        loginBtn_GO.GetComponent<Button>().interactable = true;
    }

    private void GoNextScene()
    {
        // The sensor type comes from PlayerPrefs and falls back to one enum value when none was
        // saved. Scanning starts before the scene changes.
        InertialSensorManager.Instance.SetSensorType((SensorType)PlayerPrefs.GetInt("SensorType", (int)SensorType.MovellaDot));
        InertialSensorManager.Instance.StartScanSensor();
        SceneManager.LoadScene((int)SceneIndex.SelectTesting);
    }

    public void UpdateLanguage()
    {
        loginBtn_GO.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetText("Login").ToUpper();
        exitBtn_GO.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetText("Exit").ToUpper();
        LanguageManager.Instance.SetFont();
    }
}
