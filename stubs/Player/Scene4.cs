using System.Linq;
using UnityEngine;
using XCharts.Runtime;

public static partial class Scenes
{
    /// <summary>
    /// Scene 4: the history (subject list, then a subject's sessions) with the subject login panel
    /// and the trial results panel. Each list is a header above a scroll view whose Viewport
    /// holds the rows. The session list's release tip sits 150 below its scroll view, where the
    /// rows' top shows it when pulled down to the reload threshold: a drag from the scroll view to
    /// the tip is that pull. Row prefabs wait in an inactive "Prefabs" object.
    /// </summary>
    private static void History()
    {
        GameObject root = Root("History");
        HistoryManager history = root.AddComponent<HistoryManager>();
        GameObject prefabs = Prefabs(root);
        history.log_GO.SetActive(false);
        Child(history.log_GO, "LoadingProgressBar");
        SubjectLoginPanel(history.subjectLoginPanel_GO);

        Inside(history, history.subjectList_GO, "subjectListTitle_Text", "searchBar_IF", "subjectListReleaseDragTip_GO", "subjectListList_GO");
        ScrollList(history.subjectListList_GO, history.subjectListHeader_GO, history.subjectListContent_GO);
        history.subjectListReleaseDragTip_GO.SetActive(false);
        Inside(history, prefabs, "subjectSummaryItemPrefab_GO", "singleSessionItemPrefab_GO");
        foreach (string text in new[] { "LastSessionDateText", "AccountText", "NameText", "SessionCountText" })
        {
            Child(history.subjectSummaryItemPrefab_GO, text);
        }

        Inside(history, history.sessionList_GO, "subjectAccount_Text", "switchSubjectBtn_GO", "sessionListReleaseDragTip_GO", "sessionListList_GO");
        ScrollList(history.sessionListList_GO, history.sessionListHeader_GO, history.sessionListContent_GO);
        history.sessionListReleaseDragTip_GO.SetActive(false);
        history.sessionListReleaseDragTip_GO.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -150);
        Child(history.sessionListHeader_GO, "Date");
        Child(history.sessionListHeader_GO, "TrialCount");
        foreach (string path in new[] { "Date/DateText", "Date/TimeText", "TrialCountText", "RightFunctions/DownloadCsvBtn", "RightFunctions/DownloadPdfBtn" })
        {
            Child(history.singleSessionItemPrefab_GO, path);
        }

        TrialPanel(history.trialDataPanel_GO, prefabs);
    }

    /// <summary>
    /// A list: its header (kept level with the rows' sideways scroll), then a scroll view whose
    /// Viewport holds the rows.
    /// </summary>
    private static void ScrollList(GameObject list, GameObject header, GameObject content)
    {
        header.transform.SetParent(list.transform);
        content.transform.SetParent(Child(list, "ScrollView/Viewport").transform);
        FollowScroll(header, content);
    }

    private static void FollowScroll(GameObject header, GameObject content)
    {
        HeaderScrollViewController follow = header.AddComponent<HeaderScrollViewController>();
        Set(follow, "content", content.GetComponent<RectTransform>());
        Set(follow, "fixY", true);
    }

    /// <summary>
    /// The trial results panel, hidden: the trial list side panel, the single and multi trial
    /// views, the trajectory charts (each keeps a first serie that clearing leaves) and the
    /// description panel.
    /// </summary>
    private static void TrialPanel(GameObject panel, GameObject prefabs)
    {
        panel.SetActive(false);
        TrialDataPanelManager trials = panel.AddComponent<TrialDataPanelManager>();
        Set(trials, "trialDataPanel_GO", panel);
        string[] pelvic = { "Pelvic", "PelvicStability", "PelvicAverageAngle", "PelvicRightMaxAngle", "PelvicLeftMaxAngle" };
        string[] shank = { "Shank", "ShankStability", "ShankAverageAngle", "ShankLateralMaxAngle", "ShankMedialMaxAngle", "PowerBalance" };

        Inside(trials, trials.trialListSidePanel_GO, "trialListSidePanelTitle_Text", "closeSidePanel_Btn", "trialListSidePanelHeader_GO", "selectAllTrial_Toggle", "trialListContent_GO", "compareBtn_GO");
        Child(trials.trialListSidePanelHeader_GO, "Trial");
        Child(trials.trialListSidePanelHeader_GO, "TrialName");
        Inside(trials, prefabs, "trialListItemPrefab_GO", "singleTrialDataItem_Prefab");
        Child(trials.trialListItemPrefab_GO, "Trial");
        Child(trials.trialListItemPrefab_GO, "TrialName");

        Array(trials, "recommendations_GO", 7);
        Inside(trials, trials.singleTrialPanel_GO, "trial_Text", "trialName_IF", "time_Text", "singleTrialHeader_GO", "singleTrialData_GO", "recommendationTitle_Text", "recommendations_GO");
        Child(trials.trialName_IF.gameObject, "LogText");
        foreach (string cell in pelvic.Concat(shank))
        {
            Child(trials.singleTrialHeader_GO, cell);
        }
        foreach (string cell in new[] { "PelvicStability", "PelvicAverageAngle", "PelvicMaxRightAngle", "PelvicMaxLeftAngle" })
        {
            Child(trials.singleTrialData_GO, cell);
            Child(trials.singleTrialDataItem_Prefab, "Data/" + cell);
        }
        foreach (string side in new[] { "Right", "Left" })
        {
            foreach (string cell in new[] { "ShankStability/", "ShankAverageAngle/", "ShankLateralMaxAngle/", "ShankMedialMaxAngle/" }.Concat(Enumerable.Range(1, 4).Select(n => "PowerBalance/{0}/PhaseTextGroup/Phase" + n + "Text")))
            {
                string path = cell.EndsWith("/") ? cell + side : string.Format(cell, side);
                Child(trials.singleTrialData_GO, path);
                Child(trials.singleTrialDataItem_Prefab, "Data/" + path);
            }
        }

        Inside(trials, trials.multiTrialPanel_GO, "multiTrialHeaderContent_GO", "multiTrialDataContent_GO");
        foreach (string cell in new[] { "Trial", "TrialName", "Time" }.Concat(pelvic).Concat(shank))
        {
            Child(trials.multiTrialHeaderContent_GO, cell);
        }
        FollowScroll(trials.multiTrialHeaderContent_GO, trials.multiTrialDataContent_GO);
        foreach (string path in new[] { "Trial", "Data/TrialName", "Data/Time", "Data/SideHeader/LeftText", "Data/SideHeader/RightText" })
        {
            Child(trials.singleTrialDataItem_Prefab, path);
        }

        trials.trajectory_GO.SetActive(false);
        Inside(trials, trials.trajectory_GO, "shankTrajectoryChart_GO", "anglePositionSwitchBtn_GO", "closeTrajectoryPanel_Btn", "pelvicAngleTrajectoryChart_GO", "pelvicPositionTrajectoryChart_GO");
        foreach (GameObject chart in trials.shankTrajectoryChart_GO)
        {
            chart.AddComponent<LineChart>().AddSerie<Line>("Serie0");
            Child(chart, "Title");
            Child(chart, "SideText/LateralText");
            Child(chart, "SideText/MedialText");
        }
        trials.pelvicAngleTrajectoryChart_GO.AddComponent<LineChart>().AddSerie<Line>("Serie0");
        trials.pelvicPositionTrajectoryChart_GO.AddComponent<PolarChart>().AddSerie<Line>("Serie0");
        Child(trials.pelvicPositionTrajectoryChart_GO, "PelvicImage");
        foreach (GameObject chart in new[] { trials.pelvicAngleTrajectoryChart_GO, trials.pelvicPositionTrajectoryChart_GO })
        {
            Child(chart, "Title");
            Child(chart, "SideText/RightText");
            Child(chart, "SideText/LeftText");
        }

        trials.descriptionPanel_GO.SetActive(false);
        Array(trials, "descriptionTitles_Text", 4);
        Array(trials, "dataTableDescriptions_GO", 2);
        Array(trials, "trajectoryDescriptions_GO", 4);
        Inside(trials, trials.descriptionPanel_GO, "descriptionPanelTitle_Text", "descriptionTitles_Text", "closeDescriptionPanel_Btn", "dataTableDescriptions_GO", "trajectoryDescriptions_GO");
        foreach (GameObject description in trials.dataTableDescriptions_GO)
        {
            Child(description, "Header/Text");
            Child(description, "Text");
        }
    }

    /// <summary>
    /// Moves the objects of the script's fields (each element of an array field) under parent.
    /// </summary>
    private static void Inside(Component owner, GameObject parent, params string[] fields)
    {
        Under(parent, fields.Select(field => Field(owner, field).GetValue(owner)).ToArray());
    }
}
