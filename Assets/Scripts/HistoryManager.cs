/*
 * Drives a two-view history screen. At start it loads the subject list from the server, and
 * opening a subject, logging in through the switch-subject panel, or pulling the session list down
 * past a threshold loads that subject's sessions. LoadSubjectAsync and LoadHistoryAsync share the
 * log panel and the isLoadingData flag, and they build rows through AddSubjectToList and
 * AddSessionToList. Session rows can download CSV or PDF files into a folder the user picks, and
 * they fill the trial data panel with the session's successful trials. The home button goes back
 * from sessions to subjects, and from subjects it leaves the scene.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class HistoryManager : MonoBehaviour, LanguageInterface
{
    public GameObject homeBtn_GO;
    public GameObject log_GO;
    public GameObject subjectLoginPanel_GO;
    public GameObject trialDataPanel_GO;
    /// <summary>
    /// Fetched in Awake. InitUI, the session row handler and nothing else use it, to init, clear
    /// and fill the trial panel.
    /// </summary>
    TrialDataPanelManager trialDataPanelManager;

    [Header("----------SubjectList----------")]
    public GameObject subjectList_GO;
    public Text subjectListTitle_Text;
    public InputField searchBar_IF;
    public GameObject subjectListReleaseDragTip_GO;
    public GameObject subjectListList_GO;
    public GameObject subjectListHeader_GO;
    public GameObject subjectListContent_GO;
    public GameObject subjectSummaryItemPrefab_GO;
    /// <summary>
    /// Holds every row AddSubjectToList creates, in creation order. The search filter walks this
    /// list rather than the content's children.
    /// </summary>
    public List<GameObject> subjectSummaryItems_GO;

    [Header("----------SessionList----------")]
    public GameObject sessionList_GO;
    public Text subjectAccount_Text;
    public GameObject switchSubjectBtn_GO;
    public GameObject sessionListReleaseDragTip_GO;
    public GameObject sessionListList_GO;
    public GameObject sessionListHeader_GO;
    public GameObject sessionListContent_GO;
    public GameObject singleSessionItemPrefab_GO;
    /// <summary>
    /// The subject whose sessions are shown. A subject row tap or a successful login sets it, and
    /// pull-to-refresh reloads it.
    /// </summary>
    string currentSubjectId;
    /// <summary>
    /// A refresh counts when the session content's local y is at or below this value. For example,
    /// -160 triggers a refresh and -100 does not.
    /// </summary>
    static readonly int SCROLLVIEW_REFRESH_THRESHOLD = -150;
    /// <summary>
    /// True while either load is running. It blocks pull-to-refresh and subject row taps, so two
    /// loads never fill the same list at once.
    /// </summary>
    bool isLoadingData;

    /// <summary>
    /// The panel manager must be fetched first because InitUI ends by calling InitPanel on it.
    /// </summary>
    private void Awake()
    {
        trialDataPanelManager = trialDataPanel_GO.GetComponent<TrialDataPanelManager>();
        InitUI();
        UpdateLanguage();
    }

    /// <summary>
    /// Runs after Awake, so the lists are already cleared and wired before any rows arrive.
    /// </summary>
    private void Start()
    {
        LoadSubjectAsync();
    }
    void InitUI()
    {
        // The handler reads which view is active. With the subject list showing it leaves the
        // scene; with sessions showing it returns to subjects; with neither active it does
        // nothing.
        homeBtn_GO.GetComponent<Button>().onClick.AddListener(() =>
        {
            if (subjectList_GO.activeSelf)
            {
                SceneManager.LoadScene((int)SceneIndex.SelectTesting);
            }
            else if (sessionList_GO.activeSelf)
            {
                subjectList_GO.SetActive(true);
                sessionList_GO.SetActive(false);
            }
        });

        subjectList_GO.SetActive(true);

        // A row stays visible when its date, account or name text contains the typed text.
        // string.Contains is ordinal and case-sensitive, so "ab" matches "xab1" but not "XAB1".
        // Clearing the box shows all rows, since every string contains "".
        searchBar_IF.onValueChanged.AddListener((text) =>
        {
            for (int i = 0; i < subjectSummaryItems_GO.Count; i++)
            {
                Transform child = subjectSummaryItems_GO[i].transform;
                subjectSummaryItems_GO[i].SetActive(
                    child.Find("LastSessionDateText").GetComponent<Text>().text.Contains(text) ||
                    child.Find("AccountText").GetComponent<Text>().text.Contains(text) ||
                    child.Find("NameText").GetComponent<Text>().text.Contains(text));
            }
        });

        sessionList_GO.SetActive(false);

        subjectAccount_Text.text = LanguageManager.Instance.GetText("SubjectId") + ":";
        switchSubjectBtn_GO.GetComponent<Button>().onClick.AddListener(() =>
        {
            // The handler is removed after a successful login; removing it before adding keeps it
            // attached once however often the button is pressed.
            subjectLoginPanel_GO.GetComponent<SubjectLoginPanelManager>().OnSubjectLogin -= OnSubjectLogin;
            subjectLoginPanel_GO.GetComponent<SubjectLoginPanelManager>().OnSubjectLogin += OnSubjectLogin;
            subjectLoginPanel_GO.SetActive(true);
        });

        // Pull-to-refresh is attached to the session list's second child. While dragging, the
        // release tip shows only when the content is past the threshold and no load is running.
        sessionListList_GO.transform.GetChild(1).gameObject.AddComponent<DragBehavior>();
        sessionListList_GO.transform.GetChild(1).GetComponent<DragBehavior>().onDrag += () =>
        {
            if (sessionListContent_GO.transform.localPosition.y <= SCROLLVIEW_REFRESH_THRESHOLD && !isLoadingData)
            {
                sessionListReleaseDragTip_GO.SetActive(true);
            }
            else
            {
                sessionListReleaseDragTip_GO.SetActive(false);
            }
        };
        // On release the tip is hidden first. The list is then reloaded with the same
        // past-threshold and not-loading test, and it is cleared before loading so the rows are
        // not duplicated.
        sessionListList_GO.transform.GetChild(1).GetComponent<DragBehavior>().onEndDrag += () =>
        {
            if (sessionListReleaseDragTip_GO.activeSelf)
            {
                sessionListReleaseDragTip_GO.SetActive(false);
            }
            if (sessionListContent_GO.transform.localPosition.y <= SCROLLVIEW_REFRESH_THRESHOLD && !isLoadingData)
            {
                ClearSessionList();
                LoadHistoryAsync(currentSubjectId);
            }
        };

        // Removes any rows that were placed in the content ahead of time, before the first load
        // adds its own.
        ClearSubjectList();
        ClearSessionList();
        trialDataPanelManager.InitPanel();
    }

    /// <summary>
    /// Only Success == 1 acts. The account and id come from AppConfig rather than from
    /// subjectAccount. On failure the panel stays open and the handler stays attached, so another
    /// attempt reaches it again.
    /// </summary>
    private void OnSubjectLogin(object sender, string subjectAccount, SubjectLoginMessage result)
    {
        if (result.Success == 1)
        {
            subjectLoginPanel_GO.GetComponent<SubjectLoginPanelManager>().OnSubjectLogin -= OnSubjectLogin;

            subjectLoginPanel_GO.SetActive(false);

            subjectAccount_Text.text = LanguageManager.Instance.GetText("SubjectId") + ":" + AppConfig.Instance.LastSubjectAccount;

            ClearSessionList();

            currentSubjectId = AppConfig.Instance.LastSubjectId;
            LoadHistoryAsync(AppConfig.Instance.LastSubjectId);
        }
    }

    /// <summary>
    /// The content is hidden and the log shows a progress bar while the server list for AppConfig's
    /// BSN is awaited. On success every subject becomes a row and the log hides. On failure the log
    /// keeps showing the server message with the bar stopped. Either way the content returns and
    /// the flag clears.
    /// </summary>
    async void LoadSubjectAsync()
    {
        isLoadingData = true;
        subjectListContent_GO.SetActive(false);

        GameObject loadingProgressBar = log_GO.transform.Find("LoadingProgressBar").gameObject;
        loadingProgressBar.SetActive(true);

        log_GO.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetText("LoadingData");

        StartCoroutine(Utilities.RefreshGameObjectWithLayoutGroup(log_GO));
        log_GO.SetActive(true);

        SubjectSummaryResultMessage subjectList = await HttpTool.SubjectList(AppConfig.Instance.BSN);

        if (subjectList.Success == 1)
        {
            for (int i = 0; i < subjectList.SubjectSummaryResult.Count; i++)
            {
                AddSubjectToList(subjectList.SubjectSummaryResult[i]);
            }
            log_GO.SetActive(false);
        }
        else
        {
            log_GO.GetComponentInChildren<Text>().text = subjectList.Message;
            loadingProgressBar.SetActive(false);
        }

        subjectListContent_GO.SetActive(true);
        isLoadingData = false;
    }

    /// <summary>
    /// Follows the same steps as LoadSubjectAsync, but for one subject's sessions. Callers clear
    /// the session list before calling, since this only appends.
    /// </summary>
    async void LoadHistoryAsync(string subjectId)
    {
        isLoadingData = true;
        sessionListContent_GO.SetActive(false);

        GameObject loadingProgressBar = log_GO.transform.Find("LoadingProgressBar").gameObject;
        loadingProgressBar.SetActive(true);

        log_GO.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetText("LoadingData");

        StartCoroutine(Utilities.RefreshGameObjectWithLayoutGroup(log_GO));
        log_GO.SetActive(true);

        HistoryResultMessage history = await HttpTool.HistoryList(subjectId);
        if (history.Success == 1)
        {
            for (int i = 0; i < history.HistoryResult.Count; i++)
            {
                AddSessionToList(history.HistoryResult[i]);
            }
            log_GO.SetActive(false);
        }
        else
        {
            log_GO.GetComponentInChildren<Text>().text = history.Message;
            loadingProgressBar.SetActive(false);
        }

        sessionListContent_GO.SetActive(true);
        isLoadingData = false;
    }

    /// <summary>
    /// The row is named by SubjectId. LastActivityTime is parsed and shown as date only, and
    /// DateTime.Parse throws if the string cannot be parsed. The click handler captures this
    /// result, so each row opens its own subject.
    /// </summary>
    public void AddSubjectToList(SubjectSummaryResult subjectSummaryResult)
    {
        GameObject item = Instantiate(subjectSummaryItemPrefab_GO, subjectListContent_GO.transform);
        item.name = subjectSummaryResult.SubjectId;
        Transform subjectSummaryItem_Trans = item.transform;
        subjectSummaryItem_Trans.Find("LastSessionDateText").GetComponent<Text>().text = DateTime.Parse(subjectSummaryResult.LastActivityTime).ToString("yyyy-MM-dd");
        subjectSummaryItem_Trans.Find("AccountText").GetComponent<Text>().text = subjectSummaryResult.SubjectAccount;
        subjectSummaryItem_Trans.Find("NameText").GetComponent<Text>().text = subjectSummaryResult.SubjectName;
        subjectSummaryItem_Trans.Find("SessionCountText").GetComponent<Text>().text = subjectSummaryResult.ActivityCount.ToString();

        item.GetComponent<Button>().onClick.AddListener(() =>
        {
            // As with a pull-to-refresh, no second load starts while one is running, so the
            // session list never mixes two loads.
            if (isLoadingData)
            {
                return;
            }
            subjectList_GO.SetActive(false);
            sessionList_GO.SetActive(true);
            // The subject id is set before loading, so a later pull-to-refresh reloads this
            // subject.
            currentSubjectId = subjectSummaryResult.SubjectId;

            subjectAccount_Text.text = LanguageManager.Instance.GetText("SubjectId") + ":" + subjectSummaryResult.SubjectAccount;

            ClearSessionList();

            LoadHistoryAsync(subjectSummaryResult.SubjectId);
        });

        subjectSummaryItems_GO.Add(item);
    }

    /// <summary>
    /// StartTime is parsed twice: once for the date, and once for a 24-hour time, for example
    /// 14:05:09. The two download buttons show only when AppConfig grants the matching permission.
    /// Tapping the row opens the trial panel.
    /// </summary>
    public void AddSessionToList(HistoryResult historyResult)
    {
        GameObject item = Instantiate(singleSessionItemPrefab_GO, sessionListContent_GO.transform);
        item.name = historyResult.ActivityId;

        Transform singleSessionItem_Trans = item.transform;
        singleSessionItem_Trans.Find("Date/DateText").GetComponent<Text>().text = DateTime.Parse(historyResult.StartTime).ToString("yyyy-MM-dd");
        singleSessionItem_Trans.Find("Date/TimeText").GetComponent<Text>().text = DateTime.Parse(historyResult.StartTime).ToString("HH:mm:ss");
        singleSessionItem_Trans.Find("TrialCountText").GetComponent<Text>().text = historyResult.TrialCount.ToString();

        Button downloadCSVBtn = singleSessionItem_Trans.Find("RightFunctions/DownloadCsvBtn").GetComponent<Button>();
        downloadCSVBtn.onClick.AddListener(async () =>
        {
            // An empty array means the folder dialog was cancelled, so nothing is downloaded.
            string[] paths = SFB.StandaloneFileBrowser.OpenFolderPanel("", "", multiselect: false);
            if (paths.Length == 0)
            {
                return;
            }

            // The platform's separator ends the chosen folder; GetDownloadFilePath keeps each file
            // inside it.
            string downloadPath = paths[0] + Path.DirectorySeparatorChar;

            // The button stays disabled until the loop ends, and it is re-enabled even when the
            // URL request fails. Files download one at a time in server order, and names that
            // GetDownloadFilePath rejects are skipped.
            downloadCSVBtn.interactable = false;

            DownloadUrlResultMessage downloadUrlResultMessage = await HttpTool.GetDownloadUrl(historyResult.ActivityId, "csv");
            if (downloadUrlResultMessage.Success == 1)
            {
                foreach (var downloadUrlResult in downloadUrlResultMessage.DownloadUrlResult)
                {
                    string filePath = GetDownloadFilePath(downloadPath, downloadUrlResult.FileName);
                    if (filePath == null)
                    {
                        continue;
                    }
                    await HttpTool.DownloadFileFromUrl(downloadUrlResult.Url, filePath);
                }
            }

            downloadCSVBtn.interactable = true;
        });
        downloadCSVBtn.gameObject.SetActive(AppConfig.Instance.DownloadCsvPermission);

        Button downloadPdfBtn = singleSessionItem_Trans.Find("RightFunctions/DownloadPdfBtn").GetComponent<Button>();
        downloadPdfBtn.onClick.AddListener(async () =>
        {
            string[] paths = SFB.StandaloneFileBrowser.OpenFolderPanel("", "", multiselect: false);
            if (paths.Length == 0)
            {
                return;
            }

            string downloadPath = paths[0] + Path.DirectorySeparatorChar;

            // Same flow as the CSV button, but it asks the server for "pdf" files.
            downloadPdfBtn.interactable = false;

            DownloadUrlResultMessage downloadUrlResultMessage = await HttpTool.GetDownloadUrl(historyResult.ActivityId, "pdf");
            if (downloadUrlResultMessage.Success == 1)
            {
                foreach (var downloadUrlResult in downloadUrlResultMessage.DownloadUrlResult)
                {
                    string filePath = GetDownloadFilePath(downloadPath, downloadUrlResult.FileName);
                    if (filePath == null)
                    {
                        continue;
                    }
                    await HttpTool.DownloadFileFromUrl(downloadUrlResult.Url, filePath);
                }
            }

            downloadPdfBtn.interactable = true;
        });
        downloadPdfBtn.gameObject.SetActive(AppConfig.Instance.DownloadPdfPermission);

        Button sessionItemBtn = item.GetComponent<Button>();
        sessionItemBtn.onClick.AddListener(async () =>
        {
            // Disabling the row keeps repeated taps from starting overlapping fetches. It is
            // re-enabled after the fetch, whatever the result.
            sessionItemBtn.interactable = false;

            SingleSessionResultMessage singleSessionResultMessage = await HttpTool.SingleSessionResult(historyResult.ActivityId);
            if (singleSessionResultMessage.Success == 1)
            {
                // The panel is shown and cleared before adding trials. A trial is added only if it
                // has a CyclingResult whose ErrorCode is "0". On failure the panel is left as it
                // was.
                trialDataPanel_GO.SetActive(true);
                trialDataPanelManager.ClearPanel();
                for (int i = 0; i < singleSessionResultMessage.SingleTrialTestResults.Count; i++)
                {
                    if (singleSessionResultMessage.SingleTrialTestResults[i].CyclingResult != null &&
                        singleSessionResultMessage.SingleTrialTestResults[i].CyclingResult.ErrorCode == "0")
                    {
                        trialDataPanelManager.AddTrial(singleSessionResultMessage.SingleTrialTestResults[i]);
                    }
                }
            }

            sessionItemBtn.interactable = true;
        });
    }

    /// <summary>
    /// Returns null for a null or empty name, or when the combined path resolves outside the
    /// folder. For example, with folder C:\out\, "a.csv" gives C:\out\a.csv, but "..\x.csv"
    /// resolves to C:\x.csv, which is not under C:\out\, so it returns null. A rooted name is also
    /// rejected unless it lies under the folder.
    /// </summary>
    private static string GetDownloadFilePath(string folder, string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            return null;
        }
        string basePath = Path.GetFullPath(folder);
        // The trailing separator stops C:\out from prefix-matching a path such as C:\outer\f.csv.
        if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            basePath += Path.DirectorySeparatorChar;
        }
        string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
        if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        return fullPath;
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame, so childCount stays fixed during the
    /// loop and every child is reached. The rows are still present until that frame ends.
    /// </summary>
    public void ClearSubjectList()
    {
        for (int i = 0; i < subjectListContent_GO.transform.childCount; i++)
        {
            Destroy(subjectListContent_GO.transform.GetChild(i).gameObject);
        }
    }

    public void ClearSessionList()
    {
        for (int i = 0; i < sessionListContent_GO.transform.childCount; i++)
        {
            Destroy(sessionListContent_GO.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Awake calls this, and so does LanguageManager.LoadLanguage through the interface. It resets
    /// the subject label to the bare "SubjectId:" text, dropping any account shown.
    /// </summary>
    public void UpdateLanguage()
    {
        subjectAccount_Text.text = LanguageManager.Instance.GetText("SubjectId") + ":";
        switchSubjectBtn_GO.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetText("SwitchSubject");
        Transform sessionListHeader_Trans = sessionListHeader_GO.transform;
        sessionListHeader_Trans.Find("Date").GetComponentInChildren<Text>().text = LanguageManager.Instance.GetText("Date");
        sessionListHeader_Trans.Find("TrialCount").GetComponentInChildren<Text>().text = LanguageManager.Instance.GetText("TrialCount");
        LanguageManager.Instance.SetFont();
    }
}
