/*
 * Lists the connected inertial sensors that are not yet bound to any subject. The user places at
 * least three of them on an N-pose figure, and Next passes that placement to OnMarkersetSave.
 * FixedUpdate refreshes the list every 50 steps, Update animates each listed item from live gyro
 * and Euler data, and the buttons open the instructions or settings, run auto binding, or leave.
 * Each list item's GameObject name is set to its device address, and lookups between the UI and
 * InertialSensorManager depend on that name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Numerics;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;
using static System.Math;
using RealtimeCycling;
using UnityEngine.SceneManagement;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class MarkersetPairPanelManager : MonoBehaviour, LanguageInterface
{
    [Header("----------MarkersetPairPanel----------")]
    public GameObject markersetPairPanel_GO;
    public Text markersetPairTitle_Text;
    public Button showSettingPanel_Btn;
    public GameObject unboundSensorScrollViewContent_GO;
    public GameObject unBoundSensorItemPrefab_GO;
    public Button showInstruction_Btn;
    public Button back_Btn;
    public Text unboundSensorScrollViewTitle_Text;
    public GameObject autoBindingBtn_GO;
    public GameObject npose_GO;
    public GameObject nextBtn_GO;

    [Header("----------Other----------")]
    public GameObject sensorWearInstructionPanel_GO;
    public GameObject settingPage_GO;

    /// <summary>
    /// Items currently shown in the unbound scroll view, each named by its sensor address.
    /// </summary>
    private List<GameObject> unBoundSensorItems_GO = new List<GameObject>();
    /// <summary>
    /// Rebuilt from every subject's sensors on each refresh. Next also appends the sensors just
    /// placed, so they are excluded when measurements are stopped.
    /// </summary>
    private List<DeviceInfo> boundSensors = new List<DeviceInfo>();
    private int fixedUpdateFrameCount = 0;

    public event OnSave OnMarkersetSave;

    private void Awake()
    {
        InitUI();
        UpdateLanguage();
    }

    private async void FixedUpdate()
    {
        fixedUpdateFrameCount++;
        // With Unity's default fixed timestep of 0.02 s, every 50 steps is about once per second.
        if (fixedUpdateFrameCount % 50 == 0)
        {
            boundSensors.Clear();

            foreach (var subject in SubjectManager.Instance.GetSubject())
            {
                boundSensors.AddRange(subject.Value.Sensors.Values.ToList());
            }

            // Copying the connected sensors means the loops below walk a snapshot, even while the
            // awaits inside them hand control back to Unity.
            var connectedSensors = new Dictionary<string, DeviceInfo>(InertialSensorManager.Instance.GetConnectedSensors());
            // 移除已斷線的Sensors
            foreach (GameObject item in unBoundSensorItems_GO.ToList())
            {
                if (!connectedSensors.ContainsKey(item.name))
                {
                    unBoundSensorItems_GO.Remove(item);
                    Destroy(item);
                }
            }

            // 增加尚未Pair的Sensors
            foreach (var sensor in connectedSensors)
            {
                // A sensor is added only when it is neither bound to a subject nor already listed.
                // Its measurement starts before its item is created, so Update has data to read.
                if (!boundSensors.Exists(device => device.Address == sensor.Key) && !unBoundSensorItems_GO.Exists(item => item.name == sensor.Key))
                {
                    await InertialSensorManager.Instance.StartMeasurement(sensor.Key);
                    AddUnboundSensor(sensor.Value);
                    // The condition is never true, so SpinUntil simply waits out its 200 ms
                    // timeout before the next sensor is handled.
                    System.Threading.SpinWait.SpinUntil(() => false, 200);
                }
            }
        }
    }

    private void Update()
    {
        for (int i = 0; i < unBoundSensorItems_GO.Count; i++)
        {
            System.Numerics.Vector3 currentSensorAngles = InertialSensorManager.Instance.GetCurrentSensorEuler(unBoundSensorItems_GO[i].name);
            System.Numerics.Vector3 currentSensorGyro = InertialSensorManager.Instance.GetCurrentSensorGyro(unBoundSensorItems_GO[i].name);
            SensorController sensorController = unBoundSensorItems_GO[i].GetComponent<SensorController>();
            // The item is highlighted when the absolute gyro axes add up to more than 200. For
            // example, (150, -60, 10) sums to 220 and lights it, while (100, 50, 20) sums to 170
            // and does not.
            if (Abs(currentSensorGyro.X) + Abs(currentSensorGyro.Y) + Abs(currentSensorGyro.Z) > 200)
            {
                sensorController.SetColor(true);
            }
            else
            {
                sensorController.SetColor(false);
            }

            // Only the X Euler angle is used, negated, as the Z rotation of the on-screen sensor.
            // A reading of X = 30 shows as -30 degrees.
            sensorController.sensor.rotation = Quaternion.Euler(new Vector3(0, 0, currentSensorAngles.X * -1));
        }

        // Counts the active transforms named "Sensor" under the N-pose figure; Next is enabled
        // only when there are three or more.
        var sensorInNPose = npose_GO.transform.GetComponentsInChildren<Transform>().Where(t => t.name == "Sensor").ToList();
        nextBtn_GO.GetComponent<Button>().interactable = sensorInNPose.Count >= 3;
    }

    private void InitUI()
    {
        showInstruction_Btn.onClick.AddListener(() =>
        {
            sensorWearInstructionPanel_GO.SetActive(true);
        });
        back_Btn.onClick.AddListener(() =>
        {
            // Back stops measurement on every connected sensor, bound or not, before returning to
            // the selection scene.
            foreach (string key in InertialSensorManager.Instance.GetConnectedSensors().Keys)
            {
                InertialSensorManager.Instance.StopMeasurement(key);
            }
            SceneManager.LoadScene((int)SceneIndex.SelectTesting);
        });
        showSettingPanel_Btn.onClick.AddListener(() =>
        {
            settingPage_GO.GetComponent<SettingManager>().SetSettingPanel(SettingManager.SettingPanel.Sensor);
            settingPage_GO.SetActive(true);
        });
        autoBindingBtn_GO.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Items with no child named "Sensor" are skipped.
            for (int i = 0; i < unBoundSensorItems_GO.Count; i++)
            {
                var sensor = unBoundSensorItems_GO[i].transform.Find("Sensor");
                if (sensor != null)
                {
                    sensor.GetComponent<UISensorController>().AutoBinding();
                }
            }
        });
        nextBtn_GO.GetComponent<Button>().onClick.AddListener(() =>
        {
            Dictionary<string, DeviceInfo> devices = new Dictionary<string, DeviceInfo>();
            var sensorInNPose = npose_GO.transform.GetComponentsInChildren<Transform>().Where(t => t.name == "Sensor").ToList();
            for (int i = 0; i < sensorInNPose.Count; i++)
            {
                // The key is the body position of each placed sensor. Dictionary.Add throws if two
                // placed sensors report the same position.
                devices.Add(sensorInNPose[i].GetComponent<UISensorController>().currentBodyPos.ToString(), InertialSensorManager.Instance.GetConnectedSensor(sensorInNPose[i].GetComponent<UISensorController>().address));
            }
            boundSensors.AddRange(devices.Values);
            // Stops every connected sensor that is neither bound to a subject nor just placed;
            // Except compares DeviceInfo values by their equality.
            var unboundSensors = InertialSensorManager.Instance.GetConnectedSensors().Values.Except(boundSensors).ToList();
            for (int i = 0; i < unboundSensors.Count; i++)
            {
                InertialSensorManager.Instance.StopMeasurement(unboundSensors[i].Address);
            }

            // Listeners receive the body-position-to-device map. The panel then closes and both
            // the figure and the list are emptied, so reopening it starts fresh.
            OnMarkersetSave?.Invoke(this, devices);

            markersetPairPanel_GO.SetActive(false);
            ClearNPoseBoundedSensor();
            ClearUnboundSensorScrollView();
        });

        sensorWearInstructionPanel_GO.SetActive(false);
        ClearUnboundSensorScrollView();
    }

    private void AddUnboundSensor(DeviceInfo sensor)
    {
        GameObject unboundDeviceUI = Instantiate(unBoundSensorItemPrefab_GO, unboundSensorScrollViewContent_GO.transform);
        // The address becomes the item's name, which Update and FixedUpdate use as the lookup key.
        unboundDeviceUI.name = sensor.Address;
        unboundDeviceUI.transform.Find("Name").GetComponent<Text>().text = sensor.DeviceName;
        unboundDeviceUI.transform.Find("Address").GetComponent<Text>().text = sensor.Address;

        // The local sensor type has no battery reading, so the battery field is hidden for it.
        if (InertialSensorManager.Instance.GetCurrentSensorType() == SensorType.Local)
        {
            unboundDeviceUI.transform.Find("Battery").gameObject.SetActive(false);
        }
        else
        {
            unboundDeviceUI.transform.Find("Battery/Value").GetComponent<Text>().text = InertialSensorManager.Instance.GetBatteryLevel(sensor.Address).ToString() + "%";
        }

        unboundDeviceUI.transform.Find("Sensor").GetComponent<UISensorController>().address = sensor.Address;

        unBoundSensorItems_GO.Add(unboundDeviceUI);
    }

    private void ClearNPoseBoundedSensor()
    {
        var sensors = npose_GO.transform.GetComponentsInChildren<Transform>().Where(t => t.name == "Sensor").ToList();
        for (int i = 0; i < sensors.Count; i++)
        {
            Destroy(sensors[i].gameObject);
        }
    }

    private void ClearUnboundSensorScrollView()
    {
        // Destroy is deferred to the end of the frame, so childCount stays fixed during this loop
        // and every child is reached.
        for (int i = 0; i < unboundSensorScrollViewContent_GO.transform.childCount; i++)
        {
            Destroy(unboundSensorScrollViewContent_GO.transform.GetChild(i).gameObject);
        }

        unBoundSensorItems_GO.Clear();
    }

    public void UpdateLanguage()
    {
        markersetPairTitle_Text.text = LanguageManager.Instance.GetText("MarkersetPair");
        unboundSensorScrollViewTitle_Text.text = LanguageManager.Instance.GetText("UnboundSensor");
        nextBtn_GO.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetText("Next");
        LanguageManager.Instance.SetFont();
    }

    /// <summary>
    /// pairedSensors maps each body position name to the device placed there.
    /// </summary>
    public delegate void OnSave(object sender, Dictionary<string, DeviceInfo> pairedSensors);
}
