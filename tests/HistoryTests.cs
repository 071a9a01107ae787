/*
 * Opens scene 4 from the menu through Open and OpenSessions, then hands server replies straight to
 * HistoryManager, to the login panel's event and to TrialDataPanelManager, because the real
 * requests fail here. Asked counts logged HttpTool calls to check that each request is made once;
 * where NoMac holds, that check is skipped. Shown reads the visible texts under a path. Trial
 * builds a result whose trajectories and baseline give round numbers, and the chart tests trace
 * those numbers through the position, angle and pelvic modes. Other tests cover search, reloading
 * sessions by pulling the list, download permissions, trial views, renaming and the description
 * panel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using XCharts.Runtime;
using Xunit;

/// <summary>
/// Scene 4, the history and its trial results, opened from the menu. The server's replies are
/// handed where they would arrive: to AddSubjectToList, the login panel's OnSubjectLogin,
/// AddSessionToList, and (as the results button's success branch does) to the trial panel.
/// </summary>
public class HistoryTests
{
    /// <summary>
    /// Object paths in the scene; rows are named by subject id, session id or trial number.
    /// </summary>
    const string Subjects = "History/subjectList_GO/subjectListList_GO/ScrollView/Viewport/subjectListContent_GO/";
    const string Sessions = "History/sessionList_GO/sessionListList_GO/ScrollView/Viewport/sessionListContent_GO/";
    const string Panel = "History/trialDataPanel_GO/";
    const string Charts = Panel + "trajectory_GO/";
    const string Single = Panel + "singleTrialPanel_GO/";
    const string List = Panel + "trialListSidePanel_GO/";
    const string Rows = Panel + "multiTrialPanel_GO/multiTrialDataContent_GO";

    static Host Open(bool csv = true, bool pdf = false)
    {
        var host = new Host(2);
        LanguageManager.Instance.LoadLanguage();
        AppConfig.Instance.DownloadCsvPermission = csv;
        AppConfig.Instance.DownloadPdfPermission = pdf;
        host.Do("click Menu/historyBtn_GO");
        // Opening runs the subject list request; once the loading bar hides, that request has
        // finished, here with a failure.
        Assert.True(host.WaitFor(() => !Headless.Find("History/log_GO/LoadingProgressBar").activeSelf));
        return host;
    }

    static HistoryManager History => Headless.Find("History").GetComponent<HistoryManager>();

    static void HandSubjects()
    {
        History.AddSubjectToList(new SubjectSummaryResult { SubjectId = "S1", SubjectAccount = "ann01", SubjectName = "Ann Lee", LastActivityTime = "2024-03-01 10:00:00", ActivityCount = 2 });
        History.AddSubjectToList(new SubjectSummaryResult { SubjectId = "S2", SubjectAccount = "bob02", SubjectName = "Bob Wu", LastActivityTime = "2024-04-12 09:30:00", ActivityCount = 5 });
    }

    static Host OpenSessions(bool csv = true, bool pdf = false)
    {
        Host host = Open(csv, pdf);
        HandSubjects();
        host.Do("click " + Subjects + "S1");
        // Clicking S1 starts its session load; the two sessions are handed over only after it has
        // ended.
        Assert.True(host.WaitFor(() => Headless.Find("History/log_GO").activeSelf && !Headless.Find("History/log_GO/LoadingProgressBar").activeSelf));
        History.AddSessionToList(new HistoryResult { ActivityId = "FW1", StartTime = "2024-03-01 10:00:00", TrialCount = 2 });
        History.AddSessionToList(new HistoryResult { ActivityId = "FW2", StartTime = "2024-03-02 16:05:09", TrialCount = 1 });
        // An empty Do lets the host update once, so the handed rows show.
        host.Do();
        return host;
    }

    /// <summary>
    /// How many times the history asked the server for call: the failed request logs its trace
    /// (HttpTool refuses before sending on a machine with no network card that has a gateway).
    /// </summary>
    static int Asked(Host host, string call) => host.Log.Split(new[] { "HttpTool." + call }, StringSplitOptions.None).Length - 1;

    /// <summary>
    /// Where NoMac holds, the request counts are not checked.
    /// </summary>
    static bool NoMac => LoginMenuTests.NoMac;

    /// <summary>
    /// Each shown line that starts with prefix, with the prefix removed, such as "S2/AccountText:
    /// bob02".
    /// </summary>
    static string[] Shown(string prefix) => Headless.Show().Where(l => l.StartsWith(prefix)).Select(l => l.Substring(prefix.Length)).ToArray();

    [Fact]
    public void SubjectListFailsHereThenHandedRowsSearchASubjectsSessionsAndHomeBackTwice()
    {
        using Host host = Open();
        // The subject list request fails, and the log shows one of these messages.
        Assert.Matches("^(Verification Failed|Internet .*)$", host.Show("History/log_GO"));
        Assert.True(NoMac || Asked(host, "SubjectList") == 1);
        Assert.False(Headless.Find("History/sessionList_GO").activeSelf);
        HandSubjects();
        host.Do("type History/subjectList_GO/searchBar_IF Wu");
        // Only S2 matches, and its last session shows the date part only.
        Assert.Equal(new[] { "S2/LastSessionDateText: 2024-04-12", "S2/AccountText: bob02", "S2/NameText: Bob Wu", "S2/SessionCountText: 5" }, Shown(Subjects));
        host.Do("type History/subjectList_GO/searchBar_IF ");
        // An empty search brings back both subjects: 2 rows of 4 texts.
        Assert.Equal(8, Shown(Subjects).Length);

        host.Do("click " + Subjects + "S1");
        Assert.Equal("Subject ID:ann01", host.Show("History/sessionList_GO/subjectAccount_Text"));
        Assert.True(host.WaitFor(() => !Headless.Find("History/log_GO/LoadingProgressBar").activeSelf));
        Assert.True(NoMac || Asked(host, "HistoryList") == 1);
        History.AddSessionToList(new HistoryResult { ActivityId = "FW1", StartTime = "2024-03-01 10:00:00", TrialCount = 2 });
        host.Do();
        // The start time is split into a date text and a time text.
        Assert.Equal(new[] { "FW1/Date/DateText: 2024-03-01", "FW1/Date/TimeText: 10:00:00", "FW1/TrialCountText: 2" }, Shown(Sessions));

        // Another subject through the login panel: its sessions load in place.
        host.Do("click History/sessionList_GO/switchSubjectBtn_GO", "click History/sessionList_GO/switchSubjectBtn_GO");
        var login = Headless.Find("History/subjectLoginPanel_GO").GetComponent<SubjectLoginPanelManager>();
        Assert.True(login.gameObject.activeSelf);
        AppConfig.Instance.LastSubjectId = "S2";
        AppConfig.Instance.LastSubjectAccount = "bob02";
        // The login event is private, so it is read by reflection; it has one subscriber and is
        // then raised as a successful server login for S2.
        var raise = (SubjectLoginPanelManager.OnLogin)typeof(SubjectLoginPanelManager).GetField("OnSubjectLogin", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(login);
        Assert.Single(raise.GetInvocationList());
        raise(login, "bob02", new SubjectLoginMessage { Success = 1, SubjectLoginResult = new SubjectLoginResult { SubjectId = "S2", SubjectName = "Bob Wu" } });
        host.Do();
        Assert.False(login.gameObject.activeSelf);
        Assert.Equal("Subject ID:bob02", host.Show("History/sessionList_GO/subjectAccount_Text"));
        // The session list is emptied for the new subject.
        Assert.Empty(Shown(Sessions));

        // Home goes back one level at a time: from sessions to subjects, then from subjects to the
        // menu.
        host.Do("click History/homeBtn_GO");
        Assert.True(Headless.Find("History/subjectList_GO").activeSelf);
        Assert.False(Headless.Find("History/sessionList_GO").activeSelf);
        host.Do("click History/homeBtn_GO");
        Assert.NotNull(Headless.Find("Menu"));
    }

    /// <summary>
    /// A server that has not answered yet.
    /// </summary>
    class Unanswered : HttpMessageHandler
    {
        /// <summary>
        /// The returned task never completes, so every request stays pending.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token) => new TaskCompletionSource<HttpResponseMessage>().Task;
    }

    [Fact]
    public void ASubjectPickedWhileSessionsLoadStartsNoSecondLoad()
    {
        using Host host = Open();
        HandSubjects();
        HttpClient client = HttpTool.httpClient;
        // HttpTool.httpClient is static, so the original is restored in finally.
        HttpTool.httpClient = new HttpClient(new Unanswered());
        try
        {
            // S2 is picked while S1's sessions are still loading; the subject list stays in place,
            // with no second load started.
            host.Do("click " + Subjects + "S1", "click History/homeBtn_GO", "click " + Subjects + "S2");
            Assert.True(NoMac || Headless.Find("History/subjectList_GO").activeSelf);
        }
        finally
        {
            HttpTool.httpClient = client;
        }
    }

    [Fact]
    public void PullingTheSessionsPastTheThresholdReloadsThem()
    {
        using Host host = OpenSessions();
        string list = "History/sessionList_GO/sessionListList_GO/";
        // Dragging up to the header stays below the reload threshold, so both sessions remain: 2
        // rows of 3 texts.
        host.Do($"drag {list}ScrollView {list}sessionListHeader_GO");
        Assert.Equal(6, Shown(Sessions).Length);
        // Dragging to the release tip passes the threshold: the list empties, HistoryList is asked
        // a second time, and the content returns to y 0.
        host.Do($"drag {list}ScrollView History/sessionList_GO/sessionListReleaseDragTip_GO");
        Assert.Empty(Shown(Sessions));
        Assert.True(host.WaitFor(() => !Headless.Find("History/log_GO/LoadingProgressBar").activeSelf));
        Assert.True(NoMac || Asked(host, "HistoryList") == 2);
        Assert.Equal(0, Headless.Find(Sessions.TrimEnd('/')).transform.localPosition.y);
    }

    [Fact]
    public void DownloadsFollowPermissionsAndAskTheFolderThenTheUrl()
    {
        using Host host = OpenSessions(false, true);
        string row = Sessions + "FW2/RightFunctions/";
        // With CSV off and PDF on, only the PDF button shows.
        Assert.Equal((false, true), (Headless.Find(row + "DownloadCsvBtn").activeSelf, Headless.Find(row + "DownloadPdfBtn").activeSelf));
        // Without SFB_FOLDER no folder is chosen, so no URL is asked.
        host.Do("click " + row + "DownloadPdfBtn", "wait 0.5");
        Assert.Equal(0, Asked(host, "GetDownloadUrl"));
        // With a folder set, the same click goes on to GetDownloadUrl.
        Environment.SetEnvironmentVariable("SFB_FOLDER", Path.GetTempPath());
        try
        {
            host.Do("click " + row + "DownloadPdfBtn");
            Assert.True(host.WaitFor(() => NoMac || Asked(host, "GetDownloadUrl") == 1));
        }
        finally
        {
            Environment.SetEnvironmentVariable("SFB_FOLDER", null);
        }
    }

    [Fact]
    public void ResultsButtonAsksTheSessionsResults()
    {
        using Host host = OpenSessions();
        // The session row asks for SingleSessionResult; the request fails, so the trial panel
        // stays hidden.
        host.Do("click " + Sessions + "FW2");
        Assert.True(host.WaitFor(() => NoMac || Asked(host, "SingleSessionResult") == 1));
        Assert.False(Headless.Find("History/trialDataPanel_GO").activeSelf);
    }

    /// <summary>
    /// A trial: each leg and the pelvis sway sway + sin(crank) and pitch 20 + 25 cos(crank), one
    /// point a degree; trial 1 has a right-leg baseline (TDC pitch 40 roll 2, BDC pitch 0 roll 6).
    /// </summary>
    static SingleTrialResult Trial(int n, string stability, double sway)
    {
        // 360 points, one per degree j; j = 0 gives (sway, 45) and j = 180 gives (sway, -5).
        var points = Enumerable.Range(0, 360).Select(j => new TrajectoryPoints { X = sway + Math.Sin(j * Math.PI / 180), Y = 20 + 25 * Math.Cos(j * Math.PI / 180) }).ToList();
        // The average, max and min angles are sway, sway + 1 and sway - 1, as text.
        var angles = new AngleVariables { AverageAngle = sway.ToString(), MaxAngle = (sway + 1).ToString(), MinAngle = (sway - 1).ToString() };
        var phases = new CyclingPowerPhase { Phase1 = "50", Phase2 = "48", Phase3 = "52", Phase4 = "50" };
        var baseline = new CustomBaseLIne();
        // Only trial 1 sets the right-shank baseline; other trials keep the default point.
        baseline.RightShank = n == 1 ? new CustomBaseLinePoint { TdcRoll = 2, TdcPitch = 40, BdcRoll = 6, BdcPitch = 0 } : baseline.RightShank;
        return new SingleTrialResult { CyclingResult = new CyclingResult {
            ActivityId = "FW1", Trial = n, TrialName = "Run " + n, ErrorCode = "0", StartTime = "10:0" + n, CustomBaseLine = baseline,
            Stability = new Markerset { RightShank = stability, LeftShank = stability, Pelvic = stability },
            SwayAngle = new Angle { RightShank = angles, LeftShank = angles, Pelvic = angles },
            PowerBalance = new PowerBalance { RightShank = phases, LeftShank = phases },
            Trajectory = new Trajectory { RightShank = points, LeftShank = points, Pelvic = points } } };
    }

    /// <summary>
    /// The results button's success branch with two trials.
    /// </summary>
    static TrialDataPanelManager HandTrials(Host host)
    {
        var trials = Headless.Find("History/trialDataPanel_GO").GetComponent<TrialDataPanelManager>();
        trials.gameObject.SetActive(true);
        trials.ClearPanel();
        trials.AddTrial(Trial(1, "80", 2));
        trials.AddTrial(Trial(2, "90", -3));
        host.Do();
        return trials;
    }

    [Fact]
    public void OneAndSeveralTrialViewsAndCompare()
    {
        using Host host = OpenSessions();
        HandTrials(host);
        // The single view shows the last trial added, with its stability as a percentage.
        Assert.Equal("Trial 2", host.Show(Single + "trial_Text"));
        Assert.Equal("90 %", host.Show(Single + "singleTrialData_GO/ShankStability/Right"));
        host.Do($"click {Panel}changeViewModeBtn_GO");
        // The several-trial view has one row per trial, named by its number.
        Assert.Equal(new[] { "1", "2" }, Headless.Find(Rows).transform.Cast<Transform>().Select(t => t.name));
        Text stability = Headless.Find(Rows + "/2/Data/ShankStability/Right").GetComponent<Text>();
        Assert.Equal(0.729f, stability.color.g);
        Assert.Equal(0.340f, Headless.Find(Rows + "/2/Data/ShankAverageAngle/Right").GetComponent<Text>().color.g);

        // Picking row 1 in the side list switches the single view to trial 1.
        host.Do($"click {Panel}showTrialListSidePanel_Btn", $"click {List}trialListContent_GO/1");
        Assert.Equal("Trial 1", host.Show(Single + "trial_Text"));
        // Unticking trial 1 and comparing leaves only trial 2's row, and the compare button then
        // hides.
        host.Do($"click {Panel}showTrialListSidePanel_Btn", $"toggle {List}trialListContent_GO/1 off", $"click {List}compareBtn_GO");
        Assert.Equal(new[] { "2" }, Headless.Find(Rows).transform.Cast<Transform>().Select(t => t.name));
        Assert.Null(host.Show(List + "compareBtn_GO"));
    }

    [Fact]
    public void TrajectorySwitchRedrawsAndALegendClickHidesATrial()
    {
        using Host host = OpenSessions();
        // Trial 3 has no left-leg points, so no leg chart draws it, in either mode.
        SingleTrialResult oneLeg = Trial(3, "85", 0);
        oneLeg.CyclingResult.Trajectory.LeftShank = new List<TrajectoryPoints>();
        HandTrials(host).AddTrial(oneLeg);
        host.Do($"click {Panel}showTrajectroyPanelBtn_GO");
        LineChart right = Headless.Find(Charts + "shankTrajectoryChart_GO[0]").GetComponent<LineChart>();
        // The right chart holds an empty first serie, trials 1 and 2 with 181 points each, and
        // trial 1's baseline.
        Assert.Matches("^Serie0: 0 pts; Trial1: 181 pts, .*; Trial1CustomBaseLIne: 2 pts, .*; Trial2: 181 pts, .*$", host.Show(Charts + "shankTrajectoryChart_GO[0]"));
        Assert.NotNull(host.Show(Charts + "pelvicPositionTrajectoryChart_GO"));
        // Switching to angle mode relabels the button, sets the y axis to -20..60 and swaps the
        // pelvic position chart for the angle chart.
        host.Do($"click {Charts}anglePositionSwitchBtn_GO");
        Assert.Equal("Angle", host.Show(Charts + "anglePositionSwitchBtn_GO"));
        Assert.Equal((-20.0, 60.0), (right.GetChartComponent<YAxis>().min, right.GetChartComponent<YAxis>().max));
        // The first point is j = 1, plotted at its own pitch, 20 + 25 cos 1°.
        Assert.Equal(20 + 25 * Math.Cos(Math.PI / 180), right.GetSerie("Trial1").data[0].GetData(1));
        Assert.Null(host.Show(Charts + "pelvicPositionTrajectoryChart_GO"));
        Assert.NotNull(host.Show(Charts + "pelvicAngleTrajectoryChart_GO"));

        // Legend entry 0 hides trial 1 and its baseline but not trial 2; a second click shows them
        // all again.
        host.Do($"legend {Charts}shankTrajectoryChart_GO[0] 0");
        Assert.Equal(new[] { false, false, true }, right.series.Skip(1).Select(s => s.show));
        host.Do($"legend {Charts}shankTrajectoryChart_GO[0] 0");
        Assert.All(right.series, s => Assert.True(s.show));
    }

    [Fact]
    public void RenameFailsHereAndKeepsTheOldName()
    {
        using Host host = OpenSessions();
        HandTrials(host);
        host.Do($"type {Single}trialName_IF Hill climb");
        // Typing a name sends UpdateTrialName, which fails, so the old name stays in both the list
        // and the rows.
        Assert.True(host.WaitFor(() => host.Show(Single + "trialName_IF/LogText") != null));
        Assert.Matches("^Internet .*", host.Show(Single + "trialName_IF/LogText"));
        Assert.True(NoMac || Asked(host, "UpdateTrialName") == 1);
        Assert.Equal("Run 2", Headless.Find(List + "trialListContent_GO/2/TrialName").GetComponent<Text>().text);
        Assert.Equal("Run 2", Headless.Find(Rows + "/2/Data/TrialName").GetComponent<Text>().text);
    }

    [Fact]
    public void DescriptionPanelTellsTheTableAndTrajectories()
    {
        using Host host = OpenSessions();
        HandTrials(host);
        // The panel shows its description texts; closing it hides all of them.
        host.Do($"click {Panel}showDescriptionPanel_Btn");
        string[] shown = Shown(Panel + "descriptionPanel_GO/");
        Assert.Contains("descriptionTitles_Text[0]: Data table", shown);
        Assert.Contains("dataTableDescriptions_GO[1]/Header/Text: Power balance", shown);
        Assert.Contains("trajectoryDescriptions_GO[1]: Left leg TDC (top dead center of the pedal stroke)", shown);
        host.Do($"click {Panel}descriptionPanel_GO/closeDescriptionPanel_Btn");
        Assert.Empty(Shown(Panel + "descriptionPanel_GO/"));
    }

    [Fact]
    public void SearchMatchesDateAccountOrNameCaseSensitively()
    {
        using Host host = Open();
        HandSubjects();
        // Matching is a case-sensitive substring test: "ann l" finds nothing although S1's name
        // would match if case were ignored, and "0" finds both subjects.
        foreach (var (text, rows) in new[] { ("2024-03", "S1"), ("bob", "S2"), ("Ann L", "S1"), ("ann l", ""), ("0", "S1 S2"), ("", "S1 S2") })
        {
            host.Do("type History/subjectList_GO/searchBar_IF " + text);
            Assert.Equal(rows, string.Join(" ", Shown(Subjects).Where(l => l.Contains("/AccountText")).Select(l => l.Split('/')[0])));
        }
    }

    [Fact]
    public void TrajectoryMathsOfPositionAngleBaselineAndPelvis()
    {
        using Host host = OpenSessions();
        HandTrials(host);
        LineChart right = Headless.Find(Charts + "shankTrajectoryChart_GO[0]").GetComponent<LineChart>();
        // Flattens a serie into x, y pairs rounded to 6 places.
        double[] Points(BaseChart chart, string serie) => chart.GetSerie(serie).data.SelectMany(d => new[] { Math.Round(d.GetData(0), 6), Math.Round(d.GetData(1), 6) }).ToArray();

        // Position: odd degrees j at y = (cos(j - 45) + 1) * 90 - 180, TDC (45) at 0 and BDC (225)
        // at -180 marked; the loop closes on its first point. The baseline stands at BDC roll.
        List<SerieData> trial = right.GetSerie("Trial1").data;
        // 180 odd degrees plus a closing point make 181.
        Assert.Equal(181, trial.Count);
        // Index 22 is j = 45, the TDC: (cos 0 + 1) * 90 - 180 = 0; index 112 is j = 225, the BDC:
        // (cos 180 + 1) * 90 - 180 = -180.
        Assert.Equal((0.0, -180.0), (Math.Round(trial[22].GetData(1), 9), Math.Round(trial[112].GetData(1), 9)));
        Assert.Equal((SymbolType.Arrow, SymbolType.EmptyCircle), (trial[22].EnsureComponent<SerieSymbol>().type, trial[112].EnsureComponent<SerieSymbol>().type));
        // Values 360 and 361, the last point, repeat the first point.
        Assert.Equal(Points(right, "Trial1").Take(2), Points(right, "Trial1").Skip(360));
        // The baseline runs at roll 6 from y 20 to y -200; the left chart has no baseline.
        Assert.Equal(new[] { 6.0, 20, 6, -200 }, Points(right, "Trial1CustomBaseLIne"));
        Assert.Null(Headless.Find(Charts + "shankTrajectoryChart_GO[1]").GetComponent<LineChart>().GetSerie("Trial1CustomBaseLIne"));

        // Angle: the points' own pitch; the baseline through TDC (40, 2) and BDC (0, 6) across the
        // axis, roll 0 at pitch 60 and 8 at -20.
        host.Do($"click {Panel}showTrajectroyPanelBtn_GO", $"click {Charts}anglePositionSwitchBtn_GO");
        Assert.Equal(20 + 25 * Math.Cos(45 * Math.PI / 180), right.GetSerie("Trial1").data[22].GetData(1), 9);
        // The line through pitch 40 roll 2 and pitch 0 roll 6 changes roll by -0.1 per degree, so
        // pitch 60 gives 0 and pitch -20 gives 8.
        Assert.Equal(new[] { 0.0, 60, 8, -20 }, Points(right, "Trial1CustomBaseLIne"));

        // Pelvis: trial 2 sways -4 to -2, doubled and negated as polar angles, the image turned to
        // their middle.
        BaseChart polar = Headless.Find(Charts + "pelvicPositionTrajectoryChart_GO").GetComponent<PolarChart>();
        // Trial 2 sways -3 ± 1, so the angles -2 * sway give 4 and 8; the third and fourth points
        // are shifted by -180, the fifth repeats the first, and all lie at radius 2.5.
        Assert.Equal(new[] { 2.5, 4, 2.5, 8, 2.5, -172, 2.5, -176, 2.5, 4 }, Points(polar, "Trial2"));
        // The middle of 4 and 8, negated: -(4 + 8) / 2 = -6.
        Assert.Equal(-6, Headless.Find(Charts + "pelvicPositionTrajectoryChart_GO/PelvicImage").transform.eulerAngles.z, 4);
    }
}
