/*
 * Lists inertial sensors as rows under a content object, one row per sensor address, and lets the
 * user pick the sensor type, connect or disconnect each sensor, and open one shared detail panel
 * for a sensor. On enable it adds rows for sensors that are already connected, and FixedUpdate
 * keeps adding rows for newly scanned ones. Each row's GameObject is named after its address,
 * which is how every lookup finds an existing row. Changing the type or disabling the object
 * destroys all rows. Toggle and detail-panel handlers await work in InertialSensorManager and
 * HttpTool, then check that their row or panel target is still current.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SensorPairManager : MonoBehaviour, LanguageInterface
{
    public Text title_Text;

    [Header("----------SensorTypeDropDown----------")]
    public Text sensorType_Text;
    public TMP_Dropdown sensorType_DD;

    [Header("----------SensorPanel----------")]
    public GameObject sensorPanelContent_GO;
    public GameObject sensorPanelPrefab_GO;

    [Header("----------SensorInfoPanel----------")]
    public GameObject sensorInfoPanel_GO;
    public Text deviceName_Text;
    public Text address_Text;
    public Button closeSensorInfoPanel_Btn;
    public GameObject batteryLevel_GO;
    public GameObject hardwareVersion_GO;
    public GameObject firmwareVersion_GO;
    public GameObject memoryAvailable_GO;
    public GameObject blink_GO;
    private static readonly int SENSORTYPE = System.Enum.GetNames(typeof(SensorType)).Length;

    /// <summary>
    /// Address the detail panel was last opened for. Async continuations compare against it so that
    /// a reply for an earlier sensor does not overwrite the panel.
    /// </summary>
    private string currentSensorInfoAddress;
    /// <summary>
    /// Counts FixedUpdate calls; scanned rows are merged only when this is a multiple of 50,
    /// starting with the very first call at 0.
    /// </summary>
    private int fixedUpdateFrameCount = 0;

    private void Awake()
    {
        // InitUI runs before UpdateLanguage and before the first OnEnable, so listeners are wired
        // once per component even though rows are rebuilt on every enable.
        InitUI();
        UpdateLanguage();
    }

    private void OnEnable()
    {
        // Only connected sensors are added here; scanned ones appear later through FixedUpdate.
        AddConnectedSensorsToPanel();
    }

    private void FixedUpdate()
    {
        // The merge runs on calls 0, 50, 100 and so on, not on every physics step. Rows are only
        // added here, so a sensor that leaves the scan keeps its row until the rows are destroyed.
        if (fixedUpdateFrameCount % 50 == 0)
        {
            foreach (KeyValuePair<string, DeviceInfo> sensor in SingletonWithMono<InertialSensorManager>.Instance.GetScannedSensors())
            {
                // transform.Find returns null when no child has that name; the implicit bool test
                // uses this to mean "no row for this address yet".
                if (!sensorPanelContent_GO.transform.Find(sensor.Key))
                {
                    AddScannedSensorToSensorPanel(sensor.Key);
                }
            }
        }
        fixedUpdateFrameCount++;
    }

    private void Update()
    {
        Transform dropDownListGO;
        // The TMP dropdown creates a child named "Dropdown List" only while its options are open,
        // so this is non-null only then.
        dropDownListGO = sensorType_DD.transform.Find("Dropdown List");
        if (dropDownListGO != null)
        {
            // On every frame the list is open, the third option's toggle (index 2 in list order)
            // is made non-interactable so that option cannot be chosen. The list must hold at
            // least three toggles for this index to exist.
            dropDownListGO.GetComponentsInChildren<Toggle>()[2].interactable = false;
        }
    }

    private void OnDisable()
    {
        // Destroy takes effect at the end of the frame, so childCount stays fixed during the loop
        // and GetChild(i) reaches every row.
        for (int i = 0; i < sensorPanelContent_GO.transform.childCount; i++)
        {
            Destroy(sensorPanelContent_GO.transform.GetChild(i).gameObject);
        }
    }

    private void InitUI()
    {
        int currentValue = (int)SingletonWithMono<InertialSensorManager>.Instance.GetCurrentSensorType();
        // SetValueWithoutNotify syncs the dropdown to the manager's current type without invoking
        // the listener below, which would clear the rows and restart scanning.
        sensorType_DD.SetValueWithoutNotify(currentValue);
        sensorType_DD.onValueChanged.AddListener((int value) =>
        {
            // The existing rows belong to the previous sensor type, so all of them are dropped
            // before switching.
            for (int i = 0; i < sensorPanelContent_GO.transform.childCount; i++)
            {
                Destroy(sensorPanelContent_GO.transform.GetChild(i).gameObject);
            }
            // The dropdown option order maps directly onto SensorType's integer values.
            SensorType sensorType = (SensorType)sensorType_DD.value;
            SingletonWithMono<InertialSensorManager>.Instance.SetSensorType(sensorType);
            SingletonWithMono<InertialSensorManager>.Instance.StartScanSensor();
            // The chosen type is also saved under the PlayerPrefs key "SensorType".
            PlayerPrefs.SetInt("SensorType", (int)sensorType);
        });

        // The detail panel is shared by all rows; closing it only hides it.
        closeSensorInfoPanel_Btn.onClick.AddListener(() =>
        {
            sensorInfoPanel_GO.SetActive(false);
        });
    }

    private void AddConnectedSensorsToPanel()
    {
        foreach (KeyValuePair<string, DeviceInfo> sensor in SingletonWithMono<InertialSensorManager>.Instance.GetConnectedSensors())
        {
            if (!sensorPanelContent_GO.transform.Find(sensor.Key))
            {
                AddConnectedSensorToSensorPanel(sensor.Key);
            }
        }
    }

    /// <summary>
    /// Builds a row for an already connected sensor: the toggle starts on, the battery level is
    /// shown if the feature has one, and the toggle listener handles a later disconnect or
    /// reconnect.
    /// </summary>
    private void AddConnectedSensorToSensorPanel(string sensorAddress)
    {
        InertialSensorFeature sensorFeature = SingletonWithMono<InertialSensorManager>.Instance.GetInertialSensorFeature();
        GameObject sensorPanel = Instantiate(sensorPanelPrefab_GO, sensorPanelContent_GO.transform);
        sensorPanel.name = sensorAddress;

        sensorPanel.transform.Find("Row/Name").GetComponent<Text>().text = SingletonWithMono<InertialSensorManager>.Instance.GetConnectedSensor(sensorAddress).DeviceName;
        if (sensorFeature.HasBatteryLevel)
        {
            sensorPanel.transform.Find("Row/BatteryLevel").gameObject.SetActive(true);
            // The battery level is shown with a percent sign appended; for example, 87 shows as
            // "87%".
            sensorPanel.transform.Find("Row/BatteryLevel/Value").GetComponent<Text>().text = SingletonWithMono<InertialSensorManager>.Instance.GetBatteryLevel(sensorAddress).ToString() + "%";

        }
        else
        {
            sensorPanel.transform.Find("Row/BatteryLevel").gameObject.SetActive(false);
        }
        sensorPanel.transform.Find("Address").GetComponent<Text>().text = sensorAddress;
        sensorPanel.transform.Find("LoadingProgressBar").gameObject.SetActive(false);
        sensorPanel.transform.Find("LogText").GetComponent<Text>().text = string.Empty;
        // The lambda captures sensorAddress, so each row's button opens the detail panel for its
        // own sensor.
        sensorPanel.transform.Find("ShowSensorInfoBtn").gameObject.GetComponent<Button>().onClick.AddListener(() =>
        {
            ShowSensorInfoPanel(sensorAddress);
        });
        sensorPanel.transform.Find("ShowSensorInfoBtn").gameObject.SetActive(true);

        Toggle toggle = sensorPanel.transform.Find("ConnectToggle").GetComponent<Toggle>();
        // A sensor that was already refused authorization gets a disabled toggle and a localized
        // notice, although the toggle is still shown as on.
        if (SingletonWithMono<AppConfig>.Instance.UnauthorizedSensors.Contains(sensorAddress))
        {
            toggle.interactable = false;
            sensorPanel.transform.Find("LogText").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("SensorNotAuthorized");
        }
        // The value is set without notify so that building the row does not trigger the listener
        // below.
        toggle.SetIsOnWithoutNotify(true);
        // The toggle is disabled and the progress bar is shown until the async work ends, so a
        // second click cannot start an overlapping connect or disconnect.
        toggle.onValueChanged.AddListener(async (bool isOn) =>
        {
            toggle.interactable = false;
            sensorPanel.transform.Find("LogText").GetComponent<Text>().text = string.Empty;
            sensorPanel.transform.Find("LoadingProgressBar").gameObject.SetActive(true);
            if (isOn)
            {
                // Only MovellaDot sensors need server authorization before connecting; other types
                // go straight to ConnectSensor.
                if (SingletonWithMono<InertialSensorManager>.Instance.GetCurrentSensorType() == SensorType.MovellaDot)
                {
                    BaseStatusMessage response = await HttpTool.SensorAuthorize(sensorAddress);
                    // A refused sensor is recorded in AppConfig.UnauthorizedSensors, which later
                    // row builds and UpdateLanguage read. Its toggle is turned back off and left
                    // disabled, and the return skips the re-enable at the end.
                    if (response.Success != 1)
                    {
                        SingletonWithMono<AppConfig>.Instance.UnauthorizedSensors.Add(sensorAddress);
                        // Unity's overloaded null check is true for a row destroyed during the
                        // await, for example by OnDisable or by a sensor type change.
                        if (sensorPanel != null)
                        {
                            toggle.SetIsOnWithoutNotify(false);
                            sensorPanel.transform.Find("LogText").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("SensorNotAuthorized");
                            sensorPanel.transform.Find("LoadingProgressBar").gameObject.SetActive(false);
                            toggle.interactable = false;
                            return;
                        }
                    }
                }
                bool isConnected = await SingletonWithMono<InertialSensorManager>.Instance.ConnectSensor(sensorAddress);
                if (sensorPanel != null)
                {
                    if (isConnected)
                    {
                        // After a connect, the name and battery level are read again from the
                        // connected-sensor record.
                        sensorPanel.transform.Find("Row/Name").GetComponent<Text>().text = SingletonWithMono<InertialSensorManager>.Instance.GetConnectedSensor(sensorAddress).DeviceName;
                        sensorPanel.transform.Find("Row/BatteryLevel/Value").GetComponent<Text>().text = SingletonWithMono<InertialSensorManager>.Instance.GetBatteryLevel(sensorAddress).ToString() + "%";
                        sensorPanel.transform.Find("Row/BatteryLevel").gameObject.SetActive(sensorFeature.HasBatteryLevel);
                        sensorPanel.transform.Find("ShowSensorInfoBtn").gameObject.SetActive(true);
                    }
                    else
                    {
                        // On failure the toggle goes back to off without notify, so no disconnect
                        // is triggered, and the CannotConnect text is shown.
                        toggle.SetIsOnWithoutNotify(false);
                        sensorPanel.transform.Find("LogText").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("CannotConnect");
                    }
                }
            }
            else
            {
                // Switching off hides the battery level and the info button before
                // DisconnectSensor is called, which happens without awaiting.
                sensorPanel.transform.Find("Row/BatteryLevel").gameObject.SetActive(false);
                sensorPanel.transform.Find("ShowSensorInfoBtn").gameObject.SetActive(false);
                SingletonWithMono<InertialSensorManager>.Instance.DisconnectSensor(sensorAddress);
            }
            // Common exit for every path that does not return early: it hides the progress bar and
            // re-enables the toggle, unless the row was destroyed in the meantime.
            if (sensorPanel != null)
            {
                sensorPanel.transform.Find("LoadingProgressBar").gameObject.SetActive(false);
                toggle.interactable = true;
            }
        });
    }

    /// <summary>
    /// Builds a row for a sensor seen in the scan but not yet connected: the toggle is off, the
    /// battery is hidden and the name comes from the scanned record. Its toggle listener does the
    /// same as the connected row's, so after a successful connect both kinds of row behave alike.
    /// </summary>
    private void AddScannedSensorToSensorPanel(string sensorAddress)
    {
        InertialSensorFeature sensorFeature = SingletonWithMono<InertialSensorManager>.Instance.GetInertialSensorFeature();
        GameObject sensorPanel = Instantiate(sensorPanelPrefab_GO, sensorPanelContent_GO.transform);
        sensorPanel.name = sensorAddress;

        sensorPanel.transform.Find("Row/Name").GetComponent<Text>().text = SingletonWithMono<InertialSensorManager>.Instance.GetScannedSensor(sensorAddress).DeviceName;
        sensorPanel.transform.Find("Row/BatteryLevel").gameObject.SetActive(false);
        sensorPanel.transform.Find("Address").GetComponent<Text>().text = sensorAddress;
        sensorPanel.transform.Find("LoadingProgressBar").gameObject.SetActive(false);
        sensorPanel.transform.Find("LogText").GetComponent<Text>().text = string.Empty;

        sensorPanel.transform.Find("ShowSensorInfoBtn").gameObject.GetComponent<Button>().onClick.AddListener(() =>
        {
            ShowSensorInfoPanel(sensorAddress);
        });

        Toggle toggle = sensorPanel.transform.Find("ConnectToggle").GetComponent<Toggle>();
        if (SingletonWithMono<AppConfig>.Instance.UnauthorizedSensors.Contains(sensorAddress))
        {
            toggle.interactable = false;
            sensorPanel.transform.Find("LogText").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("SensorNotAuthorized");
        }
        // Off and without notify, so nothing connects until the user taps the toggle.
        toggle.SetIsOnWithoutNotify(false);
        toggle.onValueChanged.AddListener(async (bool isOn) =>
        {
            toggle.interactable = false;
            sensorPanel.transform.Find("LogText").GetComponent<Text>().text = string.Empty;
            sensorPanel.transform.Find("LoadingProgressBar").gameObject.SetActive(true);

            if (isOn)
            {
                if (SingletonWithMono<InertialSensorManager>.Instance.GetCurrentSensorType() == SensorType.MovellaDot)
                {
                    BaseStatusMessage response = await HttpTool.SensorAuthorize(sensorAddress);
                    if (response.Success != 1)
                    {
                        SingletonWithMono<AppConfig>.Instance.UnauthorizedSensors.Add(sensorAddress);
                        if (sensorPanel != null)
                        {
                            toggle.SetIsOnWithoutNotify(false);
                            sensorPanel.transform.Find("LogText").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("SensorNotAuthorized");
                            sensorPanel.transform.Find("LoadingProgressBar").gameObject.SetActive(false);
                            toggle.interactable = false;
                            return;
                        }
                    }
                }
                bool isConnected = await SingletonWithMono<InertialSensorManager>.Instance.ConnectSensor(sensorAddress);
                if (sensorPanel != null)
                {
                    if (isConnected)
                    {
                        sensorPanel.transform.Find("Row/Name").GetComponent<Text>().text = SingletonWithMono<InertialSensorManager>.Instance.GetConnectedSensor(sensorAddress).DeviceName;
                        sensorPanel.transform.Find("Row/BatteryLevel/Value").GetComponent<Text>().text = SingletonWithMono<InertialSensorManager>.Instance.GetBatteryLevel(sensorAddress).ToString() + "%";
                        sensorPanel.transform.Find("Row/BatteryLevel").gameObject.SetActive(sensorFeature.HasBatteryLevel);
                        sensorPanel.transform.Find("ShowSensorInfoBtn").gameObject.SetActive(true);
                    }
                    else
                    {
                        toggle.SetIsOnWithoutNotify(false);
                        sensorPanel.transform.Find("LogText").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("CannotConnect");
                    }
                }
            }
            else
            {
                sensorPanel.transform.Find("Row/BatteryLevel").gameObject.SetActive(false);
                sensorPanel.transform.Find("ShowSensorInfoBtn").gameObject.SetActive(false);
                SingletonWithMono<InertialSensorManager>.Instance.DisconnectSensor(sensorAddress);
            }
            if (sensorPanel != null)
            {
                sensorPanel.transform.Find("LoadingProgressBar").gameObject.SetActive(false);
                toggle.interactable = true;
            }
        });
    }

    /// <summary>
    /// Because this is async void, callers cannot await it. It fills the shared detail panel in
    /// place: the text fields are set at once, the memory value after an await, and the panel is
    /// activated at the end.
    /// </summary>
    public async void ShowSensorInfoPanel(string sensorAddress)
    {
        int memoryAvailable;

        // Recorded first so that the continuations below and in the erase listener can tell
        // whether the panel has since moved to another sensor.
        currentSensorInfoAddress = sensorAddress;

        InertialSensorFeature sensorFeature = SingletonWithMono<InertialSensorManager>.Instance.GetInertialSensorFeature();

        deviceName_Text.text = SingletonWithMono<InertialSensorManager>.Instance.GetConnectedSensor(sensorAddress).DeviceName;
        address_Text.text = sensorAddress;

        batteryLevel_GO.transform.Find("Value").gameObject.GetComponent<Text>().text = SingletonWithMono<InertialSensorManager>.Instance.GetBatteryLevel(sensorAddress).ToString() + " %";
        batteryLevel_GO.SetActive(sensorFeature.HasBatteryLevel);

        hardwareVersion_GO.transform.Find("Value").gameObject.GetComponent<Text>().text = SingletonWithMono<InertialSensorManager>.Instance.GetHardwareVersion(sensorAddress);
        firmwareVersion_GO.transform.Find("Value").gameObject.GetComponent<Text>().text = SingletonWithMono<InertialSensorManager>.Instance.GetFirmwareVersion(sensorAddress);

        // The panel's buttons are reused for every sensor, so old listeners are removed; otherwise
        // one click would act on every sensor opened before.
        memoryAvailable_GO.transform.Find("EraseBtn").gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
        if (sensorFeature.HasInternalStorage)
        {
            // Erase hides its button and shows "Erasing..." while EraseFlash runs. It then reloads
            // the free-memory percentage only if the panel still shows this address.
            memoryAvailable_GO.transform.Find("EraseBtn").gameObject.GetComponent<Button>().onClick.AddListener(async () =>
            {
                memoryAvailable_GO.transform.Find("EraseBtn").gameObject.SetActive(false);
                memoryAvailable_GO.transform.Find("Value").gameObject.GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Erasing") + "...";
                await SingletonWithMono<InertialSensorManager>.Instance.EraseFlash(sensorAddress);
                if (currentSensorInfoAddress == sensorAddress)
                {
                    if (memoryAvailable_GO != null)
                    {
                        Text memoryAvailableText = memoryAvailable_GO.transform.Find("Value").gameObject.GetComponent<Text>();
                        int result = await SingletonWithMono<InertialSensorManager>.Instance.GetMemoryAvailable(sensorAddress);
                        memoryAvailableText.text = result.ToString() + " %";
                        memoryAvailable_GO.transform.Find("EraseBtn").gameObject.SetActive(true);
                    }
                }
            });
            // If an erase for this sensor is still running from an earlier opening, the panel
            // shows the in-progress state instead of querying memory.
            if (SingletonWithMono<InertialSensorManager>.Instance.IsErasing(sensorAddress))
            {
                memoryAvailable_GO.transform.Find("EraseBtn").gameObject.SetActive(false);
                memoryAvailable_GO.transform.Find("Value").gameObject.GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Erasing") + "...";
            }
            else
            {
                Text memoryAvailableText = memoryAvailable_GO.transform.Find("Value").gameObject.GetComponent<Text>();
                memoryAvailable = await SingletonWithMono<InertialSensorManager>.Instance.GetMemoryAvailable(sensorAddress);
                // A panel opened for another sensor meanwhile is left to that call.
                if (currentSensorInfoAddress != sensorAddress)
                {
                    // This return also skips the blink setup and the panel activation, which the
                    // newer call performs.
                    return;
                }
                memoryAvailableText.text = memoryAvailable.ToString() + " %";
                memoryAvailable_GO.transform.Find("EraseBtn").gameObject.SetActive(true);
            }

            // This is reached after the memory await, so the memory row appears only once its
            // value is known.
            memoryAvailable_GO.SetActive(true);
        }
        else
        {
            memoryAvailable_GO.SetActive(false);
        }

        // Blink is rebound in the same way as Erase, so it targets only the current address.
        blink_GO.transform.Find("BlinkBtn").gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
        blink_GO.transform.Find("BlinkBtn").gameObject.GetComponent<Button>().onClick.AddListener(() =>
        {
            SingletonWithMono<InertialSensorManager>.Instance.Blink(sensorAddress);
        });
        blink_GO.SetActive(sensorFeature.HasBlink);


        sensorInfoPanel_GO.SetActive(true);
        // The layout refresh runs as a coroutine after activation, once all texts and row
        // visibility are set.
        StartCoroutine(Utilities.RefreshGameObjectWithLayoutGroup(sensorInfoPanel_GO));


    }

    /// <summary>
    /// Reapplies all localized strings. Awake calls it once, and it can be called again later. For
    /// rows it only refreshes the SensorNotAuthorized notice, found by matching the row's name,
    /// which is its address.
    /// </summary>
    public void UpdateLanguage()
    {
        title_Text.text = SingletonWithMono<LanguageManager>.Instance.GetText("Sensor");
        sensorType_Text.text = SingletonWithMono<LanguageManager>.Instance.GetText("SensorType");

        for (int i = 0; i < sensorPanelContent_GO.transform.childCount; i++)
        {
            if (SingletonWithMono<AppConfig>.Instance.UnauthorizedSensors.Contains(sensorPanelContent_GO.transform.GetChild(i).name))
            {
                sensorPanelContent_GO.transform.GetChild(i).Find("LogText").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("SensorNotAuthorized");
            }
        }

        batteryLevel_GO.transform.Find("Header").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("BatteryLevel");
        hardwareVersion_GO.transform.Find("Header").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("HardwareVersion");
        firmwareVersion_GO.transform.Find("Header").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("FirmwareVersion");
        memoryAvailable_GO.transform.Find("Header").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("MemoryAvailable");
        memoryAvailable_GO.transform.Find("EraseBtn").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Clear");
        blink_GO.transform.Find("Header").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Blink");

        SingletonWithMono<LanguageManager>.Instance.SetFont();
    }
}
