using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Scene 2: the measurement setup that the menu's measurement button opens: SingleSubjectManager
    /// on the menu's object (disabled until the button enables it) with the subject login panel, its
    /// page inside the menu's single-subject page, the pairing panel with the body view and the wear
    /// instructions, and SensorPairManager on the settings page's Sensor panel.
    /// </summary>
    private static void Measurement(GameObject menu)
    {
        MeunMainProcess main = menu.GetComponent<MeunMainProcess>();
        SingleSubjectManager single = menu.AddComponent<SingleSubjectManager>();
        single.enabled = false;
        Set(single, "settingPage_GO", main.settingPage_GO);
        SubjectLoginPanel(single.subjectLoginPanel_GO);
        Array(single, "states_GO", 3);
        GameObject page = single.singleSubjectPage_GO;
        Under(main.singleSubjectPage_GO, page);
        Under(page, single.title_Text, single.subtitle_Text, single.state_GO, single.homeBtn_GO, single.nextBtn_GO, single.sensorPair_Image,
            single.sensorCountTitle_Text, single.showSettingPanel_Btn, single.sensorCounter_Text, single.markersetPairPanel_GO,
            single.timeCounterBar_Image, single.timeCounter_Text);
        Under(single.state_GO, single.states_GO);
        single.homeBtn_GO.SetActive(false);
        single.nextBtn_GO.SetActive(false);
        single.timeCounterBar_Image.gameObject.SetActive(false);

        Pairing(single.markersetPairPanel_GO, main.settingPage_GO);
        SensorSettings(main.settingPage_GO.GetComponent<SettingManager>().settingPanels_GO[1]);
    }

    /// <summary>
    /// The pairing panel: unbound sensor rows, the body view whose slots (one a BodyPos, only the
    /// shanks and the pelvis shown) lie 2 world units apart, and the wear instructions.
    /// </summary>
    private static void Pairing(GameObject panel, GameObject settingPage)
    {
        panel.SetActive(false);
        MarkersetPairPanelManager pairing = panel.AddComponent<MarkersetPairPanelManager>();
        Set(pairing, "markersetPairPanel_GO", panel);
        Set(pairing, "settingPage_GO", settingPage);

        GameObject row = pairing.unBoundSensorItemPrefab_GO;
        Under(Prefabs(panel), row);
        Child(row, "Name");
        Child(row, "Address");
        Child(row, "Battery/Value");
        GameObject sensor = Child(row, "Sensor");
        UISensorController ui = sensor.AddComponent<UISensorController>();
        Set(ui, "initRT", Child(row, "SensorHome").transform);
        Set(row.AddComponent<SensorController>(), "sensor", sensor.transform);

        UIBodyManager body = pairing.npose_GO.AddComponent<UIBodyManager>();
        Set(body, "root", panel.transform);
        Array(body, "bodyPositionRTs", 10);
        for (int i = 0; i < body.bodyPositionRTs.Length; i++)
        {
            body.bodyPositionRTs[i].position = new Vector3(2 * i, 0, 0);
            body.bodyPositionRTs[i].gameObject.SetActive(i == (int)BodyPos.RightShank || i == (int)BodyPos.LeftShank || i == (int)BodyPos.Pelvic);
        }

        GameObject wear = pairing.sensorWearInstructionPanel_GO;
        wear.SetActive(false);
        SensorWearInstructionPanelManager instructions = wear.AddComponent<SensorWearInstructionPanelManager>();
        wear.AddComponent<DragImage>();
        Array(instructions, "instructionPage_GO", 2);
        for (int i = 0; i < 2; i++)
        {
            foreach (string image in new[] { "ALDAImage", "MovellaDotImage", "MOTiImage", "TypeText" })
            {
                Child(instructions.instructionPage_GO[i], "Image/Sensor/" + image);
            }
            for (int step = 1; step <= 3 - i; step++)
            {
                Child(instructions.instructionPage_GO[i], "StepInfo/Step" + step + "/Header/Text");
                Child(instructions.instructionPage_GO[i], "StepInfo/Step" + step + "/Text");
            }
        }
    }

    /// <summary>
    /// The Sensor panel: the type dropdown (options in SensorType order; Local, which the sensor
    /// layer can't start, is not offered), sensor rows and the info panel.
    /// </summary>
    private static void SensorSettings(GameObject panel)
    {
        SensorPairManager pair = panel.AddComponent<SensorPairManager>();
        pair.sensorType_DD.AddOptions(new List<string> { "ALDA", "Xsens DOT", "MOTi" });

        GameObject row = pair.sensorPanelPrefab_GO;
        Under(Prefabs(panel), row);
        foreach (string path in new[] { "Row/Name", "Row/BatteryLevel/Value", "Address", "LoadingProgressBar", "LogText", "ShowSensorInfoBtn", "ConnectToggle" })
        {
            Child(row, path);
        }
        // A scanned row shows its info button only once connected.
        Child(row, "ShowSensorInfoBtn").SetActive(false);

        GameObject info = pair.sensorInfoPanel_GO;
        info.SetActive(false);
        Under(info, pair.deviceName_Text, pair.address_Text, pair.closeSensorInfoPanel_Btn, pair.batteryLevel_GO, pair.hardwareVersion_GO,
            pair.firmwareVersion_GO, pair.memoryAvailable_GO, pair.blink_GO);
        foreach (GameObject item in new[] { pair.batteryLevel_GO, pair.hardwareVersion_GO, pair.firmwareVersion_GO, pair.memoryAvailable_GO })
        {
            Child(item, "Header");
            Child(item, "Value");
        }
        Child(pair.memoryAvailable_GO, "EraseBtn");
        Child(pair.blink_GO, "Header");
        Child(pair.blink_GO, "BlinkBtn");
    }
}
