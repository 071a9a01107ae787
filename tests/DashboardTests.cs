/*
 * Drives scene 3 through EnterDashboard, which rebuilds the calibration's hand-over before loading
 * the scene: a subject whose sensors are keyed by the Keys names, set as current, and a cycling
 * handler on those addresses, which can also be moved past static calibration. The pedalling test
 * feeds three recorded sensors from a helper process over serial ports listed in the registry. It
 * checks charts, texts, side panels, the custom baseline and the language switch, and removes the
 * process, the registry key and the files in finally. The other tests check the view switch for a
 * sensor type with heading reset, a baseline with one shank, and the crank-angle folding.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using RealtimeCycling;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using XCharts.Runtime;
using Xunit;

/// <summary>
/// Scene 3, the live cycling dashboard, entered as the calibration leaves it (SingleSubjectManager):
/// the subject with its sensors keyed by MarkerSet names, its id as the current one, and the cycling
/// handler set up with the sensors' addresses and calibrated.
/// </summary>
public class DashboardTests
{
    /// <summary>
    /// The registry key that lists serial ports; the pedalling test deletes it when done.
    /// </summary>
    const string SerialComm = @"HARDWARE\DEVICEMAP\SERIALCOMM";
    /// <summary>
    /// The three segment keys, indexed like the addresses passed to EnterDashboard.
    /// </summary>
    static readonly string[] Keys = { "RshankImuPos", "LshankImuPos", "PelvisImuPos" };

    /// <summary>
    /// The calibration's hand-over: the subject, its id and the cycling handler on these addresses
    /// (a null one: no sensor on that segment); calibrated when asked. Then scene 3, as
    /// SingleSubjectManager loads it.
    /// </summary>
    static CyclingAlgorithmHandler EnterDashboard(Host host, string[] addresses, bool calibrate)
    {
        // Index i keeps address i under Keys[i], and a null address drops that segment, so { a,
        // null, c } gives two sensors.
        var subject = new Subject("S1", "rider", "Rider") { Sensors = Enumerable.Range(0, 3).Where(i => addresses[i] != null).ToDictionary(i => Keys[i], i => new DeviceInfo { Address = addresses[i] }) };
        SubjectManager.Instance.AddSubject(subject);
        AppConfig.Instance.CurrentSubjectId = subject.Id;
        // Each call gets a new activity id.
        AlgorithmManager.Instance.SetAlgorithm(Algorithm.Cycling, "FW" + Guid.NewGuid(), subject.Sensors.ToDictionary(k => k.Key, k => k.Value.Address));
        CyclingAlgorithmHandler handler = AlgorithmManager.Instance.GetCyclingAlgorithmHandler();
        if (calibrate)
        {
            // Static pose calibration must move on to StartingPoseCalibration within 5 before the
            // scene loads.
            handler.SetState(State.StaticPoseCalibration);
            Assert.True(host.WaitFor(() => handler.GetState() == State.StartingPoseCalibration, 5));
        }
        host.Do("scene 3");
        return handler;
    }

    /// <summary>
    /// An empty path gives the Dashboard object itself.
    /// </summary>
    static T At<T>(string path) => Headless.Find(path == "" ? "Dashboard" : "Dashboard/" + path).GetComponent<T>();

    [Fact]
    public void DashboardFollowsThreeStandInSensorsWhilePedalling()
    {
        using var host = new Host(2);
        // Still, then pedalling at 80 rpm; the pelvis turns 5 degrees.
        string[] csvs = { AlgorithmEndToEndTests.Csv(false, false, new double[3]), AlgorithmEndToEndTests.Csv(true, false, new double[3]), AlgorithmEndToEndTests.Csv(false, true, new double[3]) };
        // The helper process serves the three CSVs and hands back the port names, which become the
        // sensor addresses.
        Process standIn = AlgorithmEndToEndTests.ConnectStandIn(csvs, out string[] ttys);
        InertialSensorManager sensors = InertialSensorManager.Instance;
        try
        {
            // Language 1 gives the English texts checked next.
            PlayerPrefs.SetInt("SubtitleLanguage", 1);
            LanguageManager.Instance.LoadLanguage();
            CyclingAlgorithmHandler handler = EnterDashboard(host, ttys, true);
            Assert.Equal("Time", At<Text>("mainPanelColumnTitles_Text[0]").text);
            // Before any data arrives, the side value reads "- °".
            Assert.True(host.WaitFor(() => At<TextMeshProUGUI>("sidePanels_GO[0]/sidePanelRow1Values_Text[0]").text == "- °", 1));
            Assert.True(host.WaitFor(handler.IsTrialStarted, 5));
            // The condition is never true, so this only lets 2.5 pass while the trial runs.
            host.WaitFor(() => false, 2.5);

            // Shank charts: (-roll, folded crank angle), 100 points kept; the pelvic trails and the
            // combined chart (pitch, |yaw|) likewise.
            foreach (string chart in new[] { "shankTrajectoryChart_GO[0]", "shankTrajectoryChart_GO[1]" })
            {
                Serie trial = At<LineChart>(chart).GetSerie("Trial");
                Assert.Equal(100, trial.data.Count);
                // x is -roll, within about -5 to 1; y is the folded crank angle, from 0 to -180,
                // and must span more than 90 while pedalling.
                Assert.All(trial.data, d => Assert.InRange(d.GetData(0), -5.1, 1.1));
                Assert.All(trial.data, d => Assert.InRange(d.GetData(1), -180, 0));
                Assert.True(trial.data.Max(d => d.GetData(1)) - trial.data.Min(d => d.GetData(1)) > 90);
            }
            Serie pelvis = At<LineChart>("pelvicCombineView_GO").GetSerie("Trial");
            Assert.Equal(100, pelvis.data.Count);
            // The combined view's y is |yaw|, so the 5-degree pelvic turn reads 5.
            Assert.Equal(5, pelvis.data.Last().GetData(1), 0.1);
            Assert.Equal((100, 100), (At<UILineRenderer>("pelvicRearView_GO/RightTrail").Points.Length, At<UILineRenderer>("pelvicTopView_GO/LeftTrail").Points.Length));
            // The top-view image turns by -1.8 times the pelvic turn: -5 * 1.8 = -9 degrees.
            Assert.Equal(-5 * 1.8, Headless.Find("Dashboard/pelvicTopViewImage_GO").transform.rotation.eulerAngles.z, 1);
            // Cadence is near the recorded 80 rpm, and the time shows a few seconds.
            Assert.InRange(int.Parse(At<TextMeshProUGUI>("mainPanelColumnValues_Text[1]").text), 77, 83);
            Assert.Matches(@"^00 : 0[1-5]$", At<TextMeshProUGUI>("mainPanelColumnValues_Text[0]").text);
            Assert.Matches(@"^-[12](\.\d+)? °$", At<TextMeshProUGUI>("sidePanels_GO[1]/sidePanelRow1Values_Text[1]").text);

            // Side panels open and close; ALDA has no heading reset, so no view switch.
            host.Do("click Dashboard/showSidePanelBtns_GO[2]");
            Assert.Matches(@"^-?\d+(\.\d+)? °$", host.Show("Dashboard/sidePanels_GO[2]/sidePanelRow2Values_Text[2]"));
            host.Do("click Dashboard/showSidePanelBtns_GO[2]");
            Assert.Null(host.Show("Dashboard/sidePanels_GO[2]/sidePanelRow2Values_Text[2]"));
            Assert.False(At<Button>("switchViewBtn_GO").gameObject.activeSelf);
            Assert.True(Headless.Find("Dashboard/pelvicRearView_GO").activeSelf);

            // The right leg's baseline: a vertical line at -roll, handed to the handler; clear drops it.
            host.Do("click Dashboard/customBaseLineBtn_GO[0]");
            var dashboard = At<CyclingDashboardController>("");
            CustomBaseLIne baseline = dashboard.GetCustomBaseLine();
            Assert.InRange(baseline.RightShank.TdcRoll.Value, -1.1, 5.1);
            Assert.Equal(baseline.RightShank.TdcRoll, baseline.RightShank.BdcRoll);
            Assert.True(baseline.HasPoint(baseline.RightShank) && !baseline.HasPoint(baseline.LeftShank));
            FieldInfo handed = typeof(CyclingAlgorithmHandler).GetField("customBaseLine", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.Same(baseline, handed.GetValue(handler));
            // The second entry of the chart's text is the baseline serie: two points, the last at
            // x = -BdcRoll and y = -200.
            Assert.Equal($"CustomBaseLIne: 2 pts, last ({-baseline.RightShank.BdcRoll:F1}, -200.0)", host.Show("Dashboard/shankTrajectoryChart_GO[0]").Split(';')[1].Trim());
            host.Do("click Dashboard/mainPanel_GO/clearCustomBaseLineBtn");
            Assert.Empty(At<LineChart>("shankTrajectoryChart_GO[0]").GetSerie("CustomBaseLIne").data);
            Assert.Null(handed.GetValue(handler));
            Assert.False(baseline.HasPoint(baseline.RightShank));

            // The language switch (as the settings page makes it) renames the texts.
            PlayerPrefs.SetInt("SubtitleLanguage", 2);
            LanguageManager.Instance.LoadLanguage();
            Assert.Equal("時間", At<Text>("mainPanelColumnTitles_Text[0]").text);
            Assert.Equal("カスタム基準線", host.Show("Dashboard/customBaseLineBtn_GO[1]"));
            Assert.Equal("右脚", At<Text>("showSidePanelBtns_GO[0]").text);
        }
        finally
        {
            // The sensors are disconnected before the process is stopped; then the port key and
            // the CSVs are removed.
            sensors.DisconnectSensors();
            AldaTests.StopAfterClosing(standIn, csvs.Length);
            Registry.LocalMachine.DeleteSubKeyTree(SerialComm, false);
            Array.ForEach(csvs, File.Delete);
        }
    }

    [Fact]
    public void ViewSwitchCyclesWhereSensorsHaveHeadingReset()
    {
        using var host = new Host(2);
        // MovellaDot has heading reset, so the switch button shows; click k shows only view k % 3,
        // and the fourth click returns to the rear view.
        InertialSensorManager.Instance.SetSensorType(SensorType.MovellaDot);
        EnterDashboard(host, new[] { "D4:22:CD:00:A1:01", "D4:22:CD:00:A1:02", "D4:22:CD:00:A1:03" }, false);
        string[] views = { "pelvicRearView_GO", "pelvicTopView_GO", "pelvicCombineView_GO" };
        for (int click = 0; click <= 3; click++)
        {
            Assert.Equal(views.Select((v, i) => i == click % 3), views.Select(v => Headless.Find("Dashboard/" + v).activeSelf));
            host.Do("click Dashboard/switchViewBtn_GO");
        }
    }

    [Fact]
    public void BaselineOfTheOnlyShankWithASensor()
    {
        using var host = new Host(2);
        InertialSensorManager.Instance.SetSensorType(SensorType.ALDA);
        // With no left-shank sensor, the right baseline still gets its two points after a wait of
        // 0.1.
        EnterDashboard(host, new[] { "a", null, "c" }, false);
        host.Do("wait 0.1", "click Dashboard/customBaseLineBtn_GO[0]");
        CustomBaseLIne baseline = At<CyclingDashboardController>("").GetCustomBaseLine();
        Assert.True(baseline.HasPoint(baseline.RightShank));
        Assert.Equal(2, At<LineChart>("shankTrajectoryChart_GO[0]").GetSerie("CustomBaseLIne").data.Count);
    }

    [Fact]
    public void CrankAngleFoldsOntoTheChartsPitchAxis()
    {
        using var host = new Host(2);
        InertialSensorManager.Instance.SetSensorType(SensorType.ALDA);
        EnterDashboard(host, new[] { "a", "b", "c" }, false);
        // Reposition(a) equals (cos a + 1) * 90 - 180: 60 gives 1.5 * 90 - 180 = -45, 180 gives
        // -180, and 270 comes back to -90.
        var dashboard = At<CyclingDashboardController>("");
        // Top dead centre 0, a quarter turn -90, bottom dead centre -180, and back up the other half.
        Assert.Equal(new[] { 0.0, -45, -90, -180, -90, 0 }, new[] { 0.0, 60, 90, 180, 270, 360 }.Select(a => Math.Round(dashboard.Reposition(a), 3)));
    }
}
