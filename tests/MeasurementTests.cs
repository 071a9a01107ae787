/*
 * Drives the scene-2 menu through a Host, sending UI commands as strings ("click", "type",
 * "toggle", "select", "drag", "key", "wait") with host.Do and reading widgets back with host.Show,
 * Headless.Find and activeInHierarchy. Each test starts from Menu, which loads the language and
 * picks the sensor type, then walks one part of the flow: login, registration, the sensor settings
 * panel, the pairing panel or calibration. Server replies are injected by calling
 * SingleSubjectManager.OnSubjectLogin through Reply, or by invoking private members found by
 * reflection with XsDotRig.Any. Tests that need ALDA dongles get them from StartAlda and end them
 * in a finally through StopAlda. RecordLoads shows which scenes get loaded by wrapping
 * SceneManager.SceneLoader.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using RealtimeCycling;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Issue 10, the measurement setup of scene 2 as the host builds it: subject login and
/// registration, sensor settings, pairing, wear instructions and the N-pose calibration, with the
/// ALDA and Xsens DOT stand-ins. The vendor's server can't be had: its replies are handed to the
/// script where they would arrive.
/// </summary>
public class MeasurementTests
{
    /// <summary>
    /// Each path is built from the one before it, so Register sits under Login, and Wear under
    /// Pairing, which sits under Page; changing a prefix moves every path built from it.
    /// </summary>
    const string Login = "Menu/subjectLoginPanel_GO";
    const string Register = Login + "/registerPanel_GO";
    const string Page = "Menu/singleSubjectPage_GO/singleSubjectPage_GO";
    const string Pairing = Page + "/markersetPairPanel_GO";
    const string Wear = Pairing + "/sensorWearInstructionPanel_GO";
    const string Sensors = "Menu/settingPage_GO/settingPanels_GO[1]";
    const string Info = Sensors + "/sensorInfoPanel_GO";

    /// <summary>
    /// Scene 2 as the enterprise login leaves it (LoginManager): the language loaded and the stored
    /// sensor type set; Xsens DOT scanning (through the rig that waits for its devices). An ALDA
    /// scan reads the ports' registry key every second, which a later test's stand-in may be
    /// filling, so it runs only where sensors are wanted, until StopAlda.
    /// </summary>
    static Host Menu(SensorType type)
    {
        // The language has to be loaded before Text is used, since every expected UI string is
        // looked up through it.
        var host = new Host(2);
        LanguageManager.Instance.LoadLanguage();
        if (type == SensorType.MovellaDot)
        {
            // No SetSensorType call for MovellaDot: XsDotRig.Start sets the type itself, starts
            // scanning and waits until every listed device is scanned, connecting none.
            XsDotRig.Start();
        }
        else
        {
            // For ALDA no scan is started here, so tests without a dongle process never read the
            // serial-port key.
            InertialSensorManager.Instance.SetSensorType(type);
        }
        return host;
    }

    /// <summary>
    /// Expected strings come from the same LanguageManager the scene uses, so assertions follow
    /// whichever language was loaded.
    /// </summary>
    static string Text(string key) => LanguageManager.Instance.GetText(key);

    /// <summary>
    /// activeInHierarchy rather than activeSelf: a panel counts as hidden when any of its parents
    /// is inactive.
    /// </summary>
    static bool Active(string path) => Headless.Find(path).activeInHierarchy;

    /// <summary>
    /// Throws if the object carries no UnityEngine.UI.Button, so use it only on button paths.
    /// </summary>
    static bool Interactable(string path) => Headless.Find(path).GetComponent<UnityEngine.UI.Button>().interactable;

    /// <summary>
    /// Looked up again on every use, from the Menu object of the current host.
    /// </summary>
    static SingleSubjectManager Single => Headless.Find("Menu").GetComponent<SingleSubjectManager>();

    /// <summary>
    /// The server's reply to the subject login, where HttpTool.Login_Subject's would arrive.
    /// </summary>
    static void Reply(int success, string subjectId = "S1")
    {
        // The tests use success 1 as an accepted login and 0 as a refused one;
        // PairedSensorsCalibrate... passes "S7" so it can later check that id as the current
        // subject and as the key of the saved sensors.
        var result = new SubjectLoginMessage { Success = success, SubjectLoginResult = new SubjectLoginResult { SubjectId = subjectId, SubjectName = "Rider" } };
        // The handler is called directly, with the login panel as the sender, in place of the HTTP
        // round trip.
        Single.OnSubjectLogin(Headless.Find(Login).GetComponent<SubjectLoginPanelManager>(), "rider@example.com", result);
        // One player step lets the panels switch before the caller asserts.
        Player.Step();
    }

    static List<int> RecordLoads()
    {
        // The wrapper records each requested scene index in order and then forwards to the loader
        // that was installed before, so the load still takes place.
        var loads = new List<int>();
        Action<int> load = SceneManager.SceneLoader;
        SceneManager.SceneLoader = i => { loads.Add(i); load(i); };
        return loads;
    }

    static Process StartAlda(int count, List<string> ttys)
    {
        // HARDWARE\DEVICEMAP is created first so the serial-port subkey under it can be removed;
        // passing false makes the delete a no-op when the subkey is absent, so each dongle process
        // starts with no leftover ports listed.
        Registry.LocalMachine.CreateSubKey(@"HARDWARE\DEVICEMAP").Close();
        Registry.LocalMachine.DeleteSubKeyTree(AldaTests.SerialComm, false);
        // ttys receives the port names of the count dongles; the test reads its row paths from
        // them.
        return AldaTests.StartStandIn(count, ttys);
    }

    static void StopAlda(Process alda, int connected)
    {
        // Scanning stops before the sensors are closed, so no new pass can start on ports that are
        // going away.
        InertialSensorManager.Instance.StopScanSensor();
        InertialSensorManager.Instance.DisconnectSensors();
        // The scan's last pass.
        Thread.Sleep(1100);
        // connected is how many dongles the test connected: 0 after the dropdown test disconnects
        // its row, 3 after the pairing test.
        AldaTests.StopAfterClosing(alda, connected);
        // The key is removed again so that a later test reading the registry finds no ports from
        // this one.
        Registry.LocalMachine.DeleteSubKeyTree(AldaTests.SerialComm, false);
    }

    [Fact]
    public void SubjectLoginChecksTheAccountFailsAtTheServerAndAReplyGoesOnToSetup()
    {
        using Host host = Menu(SensorType.ALDA);
        // Next with an empty account must fail locally with the fill-all message, before any
        // request is sent.
        host.Do("click Menu/measurementBtn_GO", "click " + Login + "/nextBtn_GO");
        Assert.Equal(Text("FillAllRequiredFields"), host.Show(Login + "/log_Text"));
        host.Do("type " + Login + "/subjectAccount_IF rider@example.com", "click " + Login + "/nextBtn_GO");
        // With an account the request really goes out; the wait lasts until the log shows
        // anything.
        Assert.True(host.WaitFor(() => host.Show(Login + "/log_Text") != "", 20));
        // No server is reachable, so either the refusal or the connection error counts as the
        // expected failure.
        Assert.Contains(host.Show(Login + "/log_Text"), new[] { "Verification Failed", "Internet connection error. Please check your internet connection and try again." });
        // A failed login must not open the pairing panel.
        Assert.False(Active(Pairing));

        // An injected accepted reply then closes the login panel and opens pairing with its title.
        Reply(1);
        Assert.False(Active(Login));
        Assert.Equal(Text("MarkersetPair"), host.Show(Pairing + "/markersetPairTitle_Text"));
    }

    [Fact]
    public void RegistrationChecksItsFieldsSendsRegisterAndASuccessLogsTheAccountIn()
    {
        using Host host = Menu(SensorType.ALDA);
        // Every field except the email is filled, so registration must still refuse with the
        // fill-all message.
        host.Do("click Menu/measurementBtn_GO", "click " + Login + "/showRegisterBtn_GO",
            "type " + Register + "/name_IF Rider", "type " + Register + "/age_IF 35", "type " + Register + "/sex_IF M",
            "type " + Register + "/phone_IF 0912345678", "type " + Register + "/weight_IF 70", "type " + Register + "/height_IF 175",
            "click " + Register + "/registerBtn_GO");
        Assert.Equal(Text("FillAllRequiredFields"), host.Show(Register + "/log_Text"));
        // With the email filled the request is sent; any log other than the fill-all message shows
        // that the field check passed.
        host.Do("type " + Register + "/email_IF new@example.com", "click " + Register + "/registerBtn_GO");
        Assert.True(host.WaitFor(() => host.Show(Register + "/log_Text") != "", 20));
        Assert.NotEqual(Text("FillAllRequiredFields"), host.Show(Register + "/log_Text"));
        host.Do("click " + Register + "/close_Btn");
        Assert.False(Active(Register));

        // Register's success, where its reply would arrive: the login panel logs the account in.
        var registration = Headless.Find(Register).GetComponent<RegistrationManager>();
        // onRegistrationSuccess is a non-public delegate field, read by reflection with
        // XsDotRig.Any, which covers public, non-public, instance and static members.
        var success = (Delegate)typeof(RegistrationManager).GetField("onRegistrationSuccess", XsDotRig.Any).GetValue(registration);
        // DynamicInvoke passes the RegistrationManager and the new account's email as the
        // delegate's two arguments.
        success.DynamicInvoke(registration, "new@example.com");
        // The login panel then tries to log the new account in, so its log fills with something
        // other than the field-check message.
        Assert.True(host.WaitFor(() => host.Show(Login + "/log_Text") != "", 20));
        Assert.NotEqual(Text("FillAllRequiredFields"), host.Show(Login + "/log_Text"));
    }

    [Fact]
    public void EnterIsBlockedWhileTheRegisterPanelIsOpen()
    {
        using Host host = Menu(SensorType.ALDA);
        // Return pressed while the register panel is open must not run the login check, so the
        // login log stays empty.
        host.Do("click Menu/measurementBtn_GO", "click " + Login + "/showRegisterBtn_GO", "key Return");
        Assert.Equal("", host.Show(Login + "/log_Text"));
        // Once the register panel is closed, the same key reaches the login check and shows the
        // fill-all message.
        host.Do("click " + Register + "/close_Btn", "key Return");
        Assert.Equal(Text("FillAllRequiredFields"), host.Show(Login + "/log_Text"));
    }

    [Fact]
    public void XsensDotRowIsRefusedAndStaysDisabledAfterARebuild()
    {
        using Host host = Menu(SensorType.MovellaDot);
        // Rows under sensorPanelContent_GO are named by device address.
        string row = Sensors + "/sensorPanelContent_GO/" + XsDotRig.D1.Address;
        host.Do("click Menu/showSettingPage_Btn", "click Menu/settingPage_GO/toggles[1]");
        // Show returns "off", "off (disabled)" or null for a missing row; this waits for the scan
        // to build D1's row.
        Assert.True(host.WaitFor(() => host.Show(row + "/ConnectToggle") == "off"));
        // Turning a MovellaDot row on must be refused with SensorNotAuthorized, the toggle set
        // back to off and disabled, and no sensor connected.
        host.Do("toggle " + row + "/ConnectToggle on");
        Assert.True(host.WaitFor(() => host.Show(row + "/LogText") == Text("SensorNotAuthorized")));
        Assert.Equal("off (disabled)", host.Show(row + "/ConnectToggle"));
        Assert.Equal(0, InertialSensorManager.Instance.GetConnectedSensorCount());

        // MOTi can't be picked; the rows go with the panel and come back from the scan.
        host.Do("select " + Sensors + "/sensorType_DD 2", "click Menu/settingPage_GO/toggles[0]", "click Menu/settingPage_GO/toggles[1]");
        // After option 2 is chosen the dropdown still shows the Xsens DOT entry, and leaving and
        // reopening the panel has to rebuild the rows.
        Assert.Equal("Xsens DOT", host.Show(Sensors + "/sensorType_DD"));
        // The rebuilt row must keep the refusal: disabled toggle and the same log text, not a
        // fresh toggle.
        Assert.True(host.WaitFor(() => host.Show(row + "/ConnectToggle") != null));
        Assert.Equal("off (disabled)", host.Show(row + "/ConnectToggle"));
        Assert.Equal(Text("SensorNotAuthorized"), host.Show(row + "/LogText"));
    }

    [Fact]
    public void TypeDropdownSwitchesToAldaWhoseRowConnectsShowsItsInfoAndDisconnects()
    {
        var ttys = new List<string>();
        using Host host = Menu(SensorType.MovellaDot);
        // The dongle process starts after the menu is up; its port appears only once the dropdown
        // has switched the type to ALDA.
        Process alda = StartAlda(1, ttys);
        try
        {
            string row = Sensors + "/sensorPanelContent_GO/" + ttys[0];
            // Option 0 selects ALDA, and the choice is stored in PlayerPrefs "SensorType" as 0;
            // the default of 1 makes a key that was never written fail the assert.
            host.Do("click Menu/showSettingPage_Btn", "click Menu/settingPage_GO/toggles[1]", "select " + Sensors + "/sensorType_DD 0");
            Assert.Equal(SensorType.ALDA, InertialSensorManager.Instance.GetCurrentSensorType());
            Assert.Equal(0, PlayerPrefs.GetInt("SensorType", 1));
            Assert.True(host.WaitFor(() => host.Show(row + "/Address") == ttys[0]));
            // D1's row is gone, so switching the type rebuilt the list for ALDA.
            Assert.Null(host.Show(Sensors + "/sensorPanelContent_GO/" + XsDotRig.D1.Address + "/Address"));

            // The info button appears only once the connect has finished, hence the longer wait.
            host.Do("toggle " + row + "/ConnectToggle on");
            Assert.True(host.WaitFor(() => Active(row + "/ShowSensorInfoBtn"), 15));
            host.Do("click " + row + "/ShowSensorInfoBtn");
            Assert.True(host.WaitFor(() => Active(Info)));
            Assert.Equal(ttys[0], host.Show(Info + "/address_Text"));
            Assert.Equal("1.0.0", host.Show(Info + "/hardwareVersion_GO/Value"));
            Assert.Equal("1.0.0", host.Show(Info + "/firmwareVersion_GO/Value"));
            // ALDA has no battery, storage or blink.
            Assert.False(Active(Info + "/batteryLevel_GO") || Active(Info + "/memoryAvailable_GO") || Active(Info + "/blink_GO"));

            // Closing the info panel and toggling the row off must bring the count to zero and
            // hide both the panel and the row's info button.
            host.Do("click " + Info + "/closeSensorInfoPanel_Btn", "toggle " + row + "/ConnectToggle off");
            Assert.True(host.WaitFor(() => InertialSensorManager.Instance.GetConnectedSensorCount() == 0 && host.Show(row + "/ConnectToggle") == "off"));
            Assert.False(Active(Info) || Active(row + "/ShowSensorInfoBtn"));
        }
        finally
        {
            StopAlda(alda, 0);
        }
    }

    [Fact]
    public void SettingTheSameSensorTypeAgainKeepsTheNewAdapter()
    {
        using Host host = Menu(SensorType.ALDA);
        // Menu already selected ALDA, so this sets the same type a second time; after a second of
        // the player loop no sensor may be connected.
        InertialSensorManager.Instance.SetSensorType(SensorType.ALDA);
        host.Do("wait 1");
        Assert.Equal(0, InertialSensorManager.Instance.GetConnectedSensorCount());
    }

    [Fact]
    public void PairedSensorsCalibrateAndLoadScene3WithTheSubject()
    {
        var ttys = new List<string>();
        // Here the dongles start before the menu, and the scan is started by hand because Menu
        // does not start one for ALDA.
        Process alda = StartAlda(3, ttys);
        using Host host = Menu(SensorType.ALDA);
        InertialSensorManager.Instance.StartScanSensor();
        try
        {
            // Loads are recorded from before login, so the only one expected later is the load
            // that calibration triggers.
            List<int> loads = RecordLoads();
            host.Do("click Menu/measurementBtn_GO");
            Reply(1, "S7");
            host.Do("click " + Pairing + "/showSettingPanel_Btn");
            // Sensors connect one at a time, each awaited until the count reaches i + 1, so the
            // count goes 1, 2, 3 for three ports; the lambdas capture i but run before it changes.
            for (int i = 0; i < ttys.Count; i++)
            {
                Assert.True(host.WaitFor(() => host.Show(Sensors + "/sensorPanelContent_GO/" + ttys[i] + "/ConnectToggle") == "off"));
                host.Do("toggle " + Sensors + "/sensorPanelContent_GO/" + ttys[i] + "/ConnectToggle on");
                // Each open port holds a pool thread, so a connect can wait for the pool to grow.
                Assert.True(host.WaitFor(() => InertialSensorManager.Instance.GetConnectedSensorCount() == i + 1, 15));
            }
            // Back returns to the pairing panel, whose unbound list fills with the connected
            // ports.
            host.Do("click Menu/settingPage_GO/back_Btn");

            string list = Pairing + "/unboundSensorScrollViewContent_GO/";
            Assert.True(host.WaitFor(() => ttys.All(t => host.Show(list + t + "/Address") == t), 10));
            // A drop far from a free slot, or on a taken one, sends the sensor back to its row.
            string slot = Pairing + "/npose_GO/bodyPositionRTs[";
            // After the three drags only ttys[0] is bound, at RightShank, which is slot 0; ttys[1]
            // is still in the list, and with one of three sensors bound Next stays disabled.
            host.Do("drag " + list + ttys[0] + "/Sensor " + slot + "0]", "drag " + list + ttys[0] + "/Sensor " + slot + "8]", "drag " + list + ttys[1] + "/Sensor " + slot + "8]");
            Assert.Equal(new Dictionary<string, BodyPos> { [ttys[0]] = BodyPos.RightShank }, UIBodyManager.Instance.boundedBodyPosition);
            Assert.NotNull(Headless.Find(list + ttys[1] + "/Sensor"));
            Assert.False(Interactable(Pairing + "/nextBtn_GO"));
            // Auto-binding fills the left shank, then the pelvis, in the order of the rows.
            string[] rows = Headless.Find(list.TrimEnd('/')).transform.Cast<Transform>().Select(t => t.name).Where(t => t != ttys[0]).ToArray();
            host.Do("click " + Pairing + "/autoBindingBtn_GO");
            Assert.Equal(BodyPos.LeftShank, UIBodyManager.Instance.boundedBodyPosition[rows[0]]);
            Assert.Equal(BodyPos.Pelvic, UIBodyManager.Instance.boundedBodyPosition[rows[1]]);
            // A bound sensor sits on the slot of its BodyPos; three of them let Next save.
            foreach (UISensorController bound in Headless.Find(Pairing + "/npose_GO").GetComponentsInChildren<UISensorController>())
            {
                // Each sensor under npose_GO must report the BodyPos the manager recorded and sit
                // exactly on the slot whose index is that BodyPos cast to int, as RightShank sits
                // on slot 0.
                Assert.Equal(UIBodyManager.Instance.boundedBodyPosition[bound.address], bound.currentBodyPos);
                Assert.Equal(Headless.Find(slot + (int)bound.currentBodyPos + "]").transform.position, bound.transform.position);
            }
            Assert.True(Interactable(Pairing + "/nextBtn_GO"));

            host.Do("click " + Pairing + "/showInstruction_Btn");
            // Two instruction pages: the first hides Previous and the second hides Next.
            Assert.True(Active(Wear + "/instructionPage_GO[0]") && !Active(Wear + "/instructionPage_GO[1]") && !Active(Wear + "/previousBtn_GO"));
            host.Do("click " + Wear + "/nextBtn_GO");
            Assert.True(Active(Wear + "/instructionPage_GO[1]") && !Active(Wear + "/instructionPage_GO[0]") && !Active(Wear + "/nextBtn_GO"));
            host.Do("click " + Wear + "/previousBtn_GO", "click " + Wear + "/back_Btn");
            Assert.False(Active(Wear));

            // Next saves the binding and shows the N-pose step with its counter at 3.
            host.Do("click " + Pairing + "/nextBtn_GO");
            Assert.False(Active(Pairing));
            Assert.Equal(Text("NPoseCalibration"), host.Show(Page + "/title_Text"));
            Assert.Equal("3", host.Show(Page + "/timeCounter_Text"));
            CyclingAlgorithmHandler handler = AlgorithmManager.Instance.GetCyclingAlgorithmHandler();
            // Starting calibration puts the cycling handler into StaticPoseCalibration and
            // disables Next while the counter runs down.
            host.Do("click " + Page + "/nextBtn_GO");
            Assert.Equal(State.StaticPoseCalibration, handler.GetState());
            Assert.False(Interactable(Page + "/nextBtn_GO"));
            Assert.True(host.WaitFor(() => host.Show(Page + "/timeCounter_Text") == "1"));
            // With the dongles streaming, calibration completes and scene 3 is loaded, the only
            // load recorded.
            Assert.True(host.WaitFor(() => loads.Count > 0, 10));

            Assert.Equal(new[] { 3 }, loads);
            Assert.Equal("S7", AppConfig.Instance.CurrentSubjectId);
            Subject subject = SubjectManager.Instance.GetSubject("S7");
            // The saved keys are MarkerSet names; parsing them shows RightShank saved as
            // RshankImuPos, LeftShank as LshankImuPos and Pelvic as PelvisImuPos.
            var keys = subject.Sensors.ToDictionary(s => (MarkerSet)Enum.Parse(typeof(MarkerSet), s.Key), s => s.Value.Address);
            Assert.Equal(new Dictionary<MarkerSet, string> { [MarkerSet.RshankImuPos] = ttys[0], [MarkerSet.LshankImuPos] = rows[0], [MarkerSet.PelvisImuPos] = rows[1] }, keys);
            Assert.Equal(SubjectStatus.Calibrating, subject.GetStatus());
        }
        finally
        {
            // 3 for the three dongles connected above.
            StopAlda(alda, 3);
        }
    }

    [Fact]
    public void SingleSubjectManagerGoesFromLoginThroughSetupToCalibrationAndHome()
    {
        using Host host = Menu(SensorType.ALDA);
        List<int> loads = RecordLoads();
        host.Do("click Menu/measurementBtn_GO");
        // A refused login leaves the panel open and the state as it was.
        Reply(0);
        Assert.True(Active(Login) && !Active(Pairing));
        Reply(1);
        // An accepted reply shows the state indicator's second step and neither Next nor Home yet.
        Assert.True(!Active(Login) && Active(Pairing) && Active(Page + "/state_GO/states_GO[1]"));
        Assert.False(Active(Page + "/nextBtn_GO") || Active(Page + "/homeBtn_GO"));

        // The pairing panel's save, as its Next raises it.
        var sensors = new Dictionary<string, DeviceInfo> { ["RightShank"] = new DeviceInfo { Address = "a" }, ["LeftShank"] = new DeviceInfo { Address = "b" }, ["Pelvic"] = new DeviceInfo { Address = "c" } };
        // OnMarkersetSave is non-public; it is invoked with a null sender and three BodyPos-named
        // keys with addresses a, b and c, and one Player.Step lets it apply.
        typeof(SingleSubjectManager).GetMethod("OnMarkersetSave", XsDotRig.Any).Invoke(Single, new object[] { null, sensors });
        Player.Step();
        // The save advances to the third step, selects the Cycling algorithm and relabels Next as
        // Calibration.
        Assert.True(Active(Page + "/state_GO/states_GO[2]") && !Active(Page + "/state_GO/states_GO[1]"));
        Assert.Equal(Algorithm.Cycling, AlgorithmManager.Instance.GetCurrentAlgorithm());
        Assert.Equal(Text("Calibration"), host.Show(Page + "/nextBtn_GO"));

        // Without samples the calibration never completes, so the scene stays.
        host.Do("click " + Page + "/nextBtn_GO");
        Assert.Equal(State.StaticPoseCalibration, AlgorithmManager.Instance.GetCyclingAlgorithmHandler().GetState());
        // The condition is never true, so this is a plain wait of 3.5 past the countdown from 3;
        // its result is ignored.
        host.WaitFor(() => false, 3.5);
        Assert.Empty(loads);
        Assert.Equal("0", host.Show(Page + "/timeCounter_Text"));

        // Home reloads scene 2, clears the current algorithm and hides the single-subject page.
        host.Do("click " + Page + "/homeBtn_GO");
        Assert.Equal(new[] { 2 }, loads);
        Assert.Null(AlgorithmManager.Instance.GetCurrentAlgorithm());
        Assert.Equal(Text("Measurement"), host.Show("Menu/measurementBtn_GO"));
        Assert.False(Active("Menu/singleSubjectPage_GO"));
    }
}
