using System;
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using SimplePatchToolCore;
using SimplePatchToolUnity;
using SimplePatchToolSecurity;

/// <summary>
/// Demo of SPT launcher. Contains:
/// - Start button: Starts self patching if patch is available on the server. Runs the application otherwise
/// - Progressbars for download speed, overall progress (download .txt + download files + apply files)
/// - Patchnotes are fetched through a GET request from the url specified in PATCHNOTES_URL
/// - Repair button: Repairs the program by redownloading the missing/corrupted files
/// - Website button: Opens up the OFFICIALWEBSITE_URL when clicked
///
/// NOTE: Apart from the Start button, none of the progressbars, texts, buttons... are necessary to use SPT. Instead of Unity UI,
/// you can use any other UI solution (IMGUI, UIElements...)
/// Alternatively, you can let SelfPatcher handle the launcher job
/// </summary>
[HelpURL("https://github.com/yasirkula/UnitySimplePatchTool/wiki/Launcher-Tutorial")]
public class LauncherManager : MonoBehaviour
{
        private readonly bool isEditor;

        private readonly bool isStandalone = true;

    private static readonly string SELFPATCHER_EXECUTABLE = "SelfPatcher.exe";
    private static readonly string PATCHNOTES_URL = "https://api.vendor.example/BikeFitting/Patch/PatchNotes.txt";
    private static readonly string OFFICIALWEBSITE_URL = "https://www.vendor.example/en-US/";
    private static readonly string VERSIONINFO_URL = "https://api.vendor.example/BikeFitting/Patch/VersionInfo.info";

    [SerializeField, Tooltip("Should SimplePatchTool logs be logged to console")]
    private bool logToConsole = true;
    [SerializeField, Tooltip("While checking for updates:\ntrue: only version number is checked (faster)\nfalse: hashes and sizes of the files are checked (verifying integrity of files)")]
    private bool checkVersionOnly;
    [Header("XML Verifier Keys (Optional)")]
    [SerializeField, TextArea, Tooltip("Public RSA key that will be used to verify downloaded VersionInfo.info")]
    private string versionInfoRSA;
    [SerializeField, TextArea, Tooltip("Public RSA key that will be used to verify downloaded PatchInfo.info")]
    private string patchInfoRSA;

    // Launcher components
    [SerializeField]
    private Text versionCode_Text;
    [SerializeField]
    private Button repair_Btn;
    [SerializeField]
    private Button website_Btn;
    [SerializeField]
    private Text patchNotes_Text, patcherLog_Text, patcherProgress_Text;
    [SerializeField]
    private Slider patcher_Progressbar, patcherOverall_Progressbar;
    [SerializeField]
    private GameObject playOrUpdateBtn_GO;

    // state variables
    private bool isAlreadyUpToDate;

    // Patcher
    private SimplePatchTool patcher;
    private PatcherListener patcherListener;

    private void Awake()
    {
        if (isEditor || !isStandalone)
        {
            SceneManager.LoadScene(1);
        }
    }

    void Start()
    {
        Screen.SetResolution(650, 500, false);
        // Setup launcher UI and listeners
        versionInfoRSA = versionInfoRSA.Trim();
        patchInfoRSA = patchInfoRSA.Trim();
        versionCode_Text.text = "v" + Application.version;
        patchNotes_Text.text = "";
        patcherLog_Text.text = "";
        patcherProgress_Text.text = "";
        patcher_Progressbar.value = 0.0f;
        patcherOverall_Progressbar.value = 0.0f;
        playOrUpdateBtn_GO.GetComponent<Button>().onClick.AddListener(PlayOrUpdateButtonClicked);
        repair_Btn.onClick.AddListener(RepairButtonClicked);
        website_Btn.onClick.AddListener(WebsiteButtonClicked);

        // Initialize the patcher, it can be used to download files, apply patches and create RetrievableFileList objects.
        // Notice how we use PatcherListener that was provided by this plugin but you can create your own implementation
        // of the IPatcherListener interface (e.g. to create the launcher with IMGUI) and use it instead
        // https://github.com/yasirkula/UnitySimplePatchTool/blob/master/Scripts/Runtime/PatcherListener.cs
        patcherListener = new PatcherListener();
        patcherListener.OnLogReceived += (log) =>
        {
            if (logToConsole)
                Debug.Log(log);

            patcherLog_Text.text = log;
        };
        patcherListener.OnProgressChanged += (progress) =>
        {
            if (logToConsole)
                Debug.Log(progress.Percentage + "% " + progress.ProgressInfo);

            patcherProgress_Text.text = progress.ProgressInfo;
            patcher_Progressbar.value = progress.Percentage;
        };
        patcherListener.OnOverallProgressChanged += (progress) =>
        {
            patcherOverall_Progressbar.value = progress.Percentage;
        };
        patcherListener.OnFinish += () =>
        {
            // Apply self-patch and close current executable, only once self patching has succeeded
            if (patcher.Operation == PatchOperation.SelfPatching && patcher.Result == PatchResult.Success)
            {
                string selfPatcherExecutablePath = PatchUtils.GetDefaultSelfPatcherExecutablePath(SELFPATCHER_EXECUTABLE);
                if (!string.IsNullOrEmpty(selfPatcherExecutablePath) && File.Exists(selfPatcherExecutablePath))
                {
                    // Apply self-patch (this launcher or SelfPatcher if it exists):
                    // - SelfPatcher.exe Launcher.exe Launcher_changed.exe
                    // - SelfPatcher.exe Launcher.exe
                    // - Launcher_changed.exe Launcher.exe
                    patcher.ApplySelfPatch(selfPatcherExecutablePath, PatchUtils.GetCurrentExecutablePath());
                }
                else
                    patcherLog_Text.text = "Self patcher does not exist!";
            }
        };

        // Fetch the latest patch notes using UnityWebRequest
        if (!string.IsNullOrEmpty(PATCHNOTES_URL))
            StartCoroutine(FetchPatchNotes());

        // Initialize the patcher for this runtime, check for updates
        InitializePatcher();
    }

    private void OnDestroy()
    {
        if (patcher != null)
        {
            // To be safe, cancel ongoing patching before quitting (Abort() should work even better but it can hang the main
            // thread for a couple of seconds while the files are being downloaded)
            patcher.SetListener(null);
            patcher.Cancel();
            patcher = null;
        }
    }

    private void PlayOrUpdateButtonClicked()
    {
        if (patcher != null && patcher.IsRunning && patcher.Operation != PatchOperation.CheckingForUpdates)
            return;

        if (isAlreadyUpToDate)
            SceneManager.LoadScene(1);
        else
        {
            playOrUpdateBtn_GO.GetComponent<Button>().interactable = false;
            StartSelfPatching();
        }
    }

    /// <summary>
    /// Creates a new patcher instance for this runtime
    /// </summary>
    private void InitializePatcher()
    {
        // Create the patcher, first parameter is the path to the application on the local storage
        // PatchUtils.GetCurrentExecutablePath() returns the path to the standalone build in a standalone platform or the
        // Assets folder inside the project in the Editor. We use PatchUtils.GetCurrentExecutablePath() because it allows us
        // to create SimplePatchTool-based launchers and use the same code for all platforms. Using the parent directory of
        // Application.dataPath instead would be very inefficient because SimplePatchTool is designed for patching standalone
        // builds and would upload and download many redundant files in the editor
        patcher = SPTUtils.CreatePatcher(Path.GetDirectoryName(PatchUtils.GetCurrentExecutablePath()), VERSIONINFO_URL).
            SetListener(patcherListener);

        // This will make sure the downloaded VersionInfo file is valid by verifying it with the RSA key this tool generated
        // for you when you created the project. If the downloaded VersionInfo is corrupted or replaced, you will be able to notice
        if (!string.IsNullOrEmpty(versionInfoRSA))
            patcher.UseVersionInfoVerifier(new XMLVerifier(IsValidVersionInfo));

        // This will make sure the downloaded PatchInfo file is valid by verifying it with the RSA key this tool generated
        // for you when you created the project. If the downloaded PatchInfo is corrupted or replaced, you will be able to notice
        if (!string.IsNullOrEmpty(patchInfoRSA))
            patcher.UsePatchInfoVerifier(new XMLVerifier(IsValidPatchInfo));

        // Check for updates
        if (patcher.CheckForUpdates(checkVersionOnly))
        {
            playOrUpdateBtn_GO.GetComponent<Button>().interactable = false;
            Debug.Log("Checking for updates...");
            StartCoroutine(CheckForUpdatesCoroutine());
        }
        else
            Debug.LogError("Something went wrong");
    }

    /// <summary>
    /// Starts the patching procedure to update the application using SelfPatcher
    /// </summary>
    private void StartSelfPatching()
    {
        // Start patching if the application is not up-to-date
        if (patcher != null && !patcher.IsRunning && patcher.Operation == PatchOperation.CheckingForUpdates && patcher.Result == PatchResult.Success)
        {
            // Start patching
            if (patcher.Run(true))
                Debug.Log("Start Self Patching");
            else
                Debug.LogError("Something went wrong");
        }
    }

    private IEnumerator CheckForUpdatesCoroutine()
    {
        while (patcher.IsRunning)
            yield return null;

        if (patcher.Result == PatchResult.Success) // Patch available
            isAlreadyUpToDate = false;
        else if (patcher.Result == PatchResult.AlreadyUpToDate)
        {
            isAlreadyUpToDate = true;
            playOrUpdateBtn_GO.GetComponentInChildren<Text>().text = "START";
        }
        else
        {
            isAlreadyUpToDate = false;
            Debug.LogError("ERROR: " + patcher.FailDetails);
        }

        playOrUpdateBtn_GO.GetComponent<Button>().interactable = true;
    }

    private IEnumerator FetchPatchNotes()
    {
        UnityWebRequest webRequest = UnityWebRequest.Get(PATCHNOTES_URL);
        yield return webRequest.SendWebRequest();

        if (webRequest.result != UnityWebRequest.Result.ProtocolError && webRequest.result != UnityWebRequest.Result.ConnectionError)
            patchNotes_Text.text = webRequest.downloadHandler.text;
        else
            Debug.LogError("Can't fetch patch notes: " + webRequest.error);
        webRequest.Dispose();
    }

    private void RepairButtonClicked()
    {
        // The running check or self patch keeps its patcher, whose finish the listener waits for
        if (patcher != null && patcher.IsRunning)
            return;

        playOrUpdateBtn_GO.GetComponent<Button>().interactable = false;
        InitializePatcher();
    }

    private void WebsiteButtonClicked()
    {
        Application.OpenURL(OFFICIALWEBSITE_URL);
    }

    private bool IsValidVersionInfo(ref string xml)
    {
        return XMLSigner.VerifyXMLContents(xml, versionInfoRSA);
    }

    private bool IsValidPatchInfo(ref string xml)
    {
        return XMLSigner.VerifyXMLContents(xml, patchInfoRSA);
    }
}
