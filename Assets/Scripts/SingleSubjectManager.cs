/*
 * Takes one subject through login, sensor setup and N-pose calibration, then registers the subject
 * and loads the exercise recording scene. currentState starts at SubjectLogin.
 * ShowSubjectLoginPage opens the login panel, and a successful OnSubjectLogin creates the Subject
 * and moves to Setup. OnMarkersetSave then stores the paired sensors and moves to
 * NPoseCalibration. In that state the Next button starts calibration, and Update counts down three
 * seconds from the subject's CalibrationStartTime while polling the cycling algorithm until it
 * reports StartingPoseCalibration, which calls GoToNextState.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using System.Linq;

public class SingleSubjectManager : MonoBehaviour, LanguageInterface
{
    /// <summary>
    /// Enum order matches the states_GO indexes: SubjectLogin 0, Setup 1, NPoseCalibration 2.
    /// </summary>
    private enum SingleSubjectState { SubjectLogin, Setup, NPoseCalibration }

    [Header("----------SubjectLoginPanel----------")]
    public GameObject subjectLoginPanel_GO;

    [Header("----------SingleSubjectPage----------")]
    public GameObject singleSubjectPage_GO;
    public Text title_Text;
    public Text subtitle_Text;
    public GameObject state_GO;
    public GameObject[] states_GO;
    public GameObject homeBtn_GO;
    public GameObject nextBtn_GO;
    public GameObject settingPage_GO;

    [Header("----------Pair----------")]
    public Image sensorPair_Image;
    public Text sensorCountTitle_Text;
    public Button showSettingPanel_Btn;
    public Text sensorCounter_Text;
    public Sprite[] sensorPair_Sprite;

    [Header("----------Setup----------")]
    public GameObject markersetPairPanel_GO;

    [Header("----------Calibration----------")]
    public Image timeCounterBar_Image;
    public Text timeCounter_Text;

    private Subject subject;
    private SingleSubjectState currentState;
    /// <summary>
    /// Set by the calibration Next click and cleared once the countdown reaches zero, so Update
    /// stops redrawing the counter after that.
    /// </summary>
    private bool isTimeCounterStart;

    void Awake()
    {
        InitUI();
        UpdateLanguage();
    }

    void Update()
    {
        DateTime now = DateTime.Now;
        if (currentState == SingleSubjectState.NPoseCalibration)
        {
            if(isTimeCounterStart)
            {
                // Counts three seconds from the time that SetStatus(Calibrating) stamped. For
                // example, 1.2 s elapsed gives 1.8, drawn as "2" with the bar at 0.8.
                double remainingSeconds = 3 - (now - subject.CalibrationStartTime).TotalSeconds;
                if (remainingSeconds > 0) SetTimeCounter(remainingSeconds);
                else
                {
                    SetTimeCounter(0);
                    isTimeCounterStart = false;
                }
            }

            // The cycling handler is read only after a current algorithm exists. Reaching
            // StartingPoseCalibration ends calibration and leaves the scene.
            if (SingletonWithMono<AlgorithmManager>.Instance.GetCurrentAlgorithm() != null &&
                SingletonWithMono<AlgorithmManager>.Instance.GetCyclingAlgorithmHandler().GetState() == RealtimeCycling.State.StartingPoseCalibration)
            {
                GoToNextState();
            }
        }
    }

    private void InitUI()
    {
        singleSubjectPage_GO.SetActive(true);
        // The step container stays hidden until SetState shows it for Setup.
        state_GO.SetActive(false);

        showSettingPanel_Btn.onClick.AddListener(() => {
            settingPage_GO.GetComponent<SettingManager>().SetSettingPanel(SettingManager.SettingPanel.Sensor);
            settingPage_GO.SetActive(true);
        });

        nextBtn_GO.GetComponent<Button>().onClick.AddListener(() => {
            // In calibration, Next starts the pose calibration instead of advancing. Heading is
            // reset only when the sensor feature supports it, the Calibrating status stamps the
            // countdown start, and the button is disabled so calibration cannot be restarted.
            if(currentState == SingleSubjectState.NPoseCalibration)
            {
                if (SingletonWithMono<InertialSensorManager>.Instance.GetInertialSensorFeature().HasHeadingReset) subject.ResetHeading();
                subject.SetStatus(SubjectStatus.Calibrating);
                StartCyclingNPoseCalibration();

                nextBtn_GO.GetComponent<Button>().interactable = false;
                isTimeCounterStart = true;
            }
            else
            {
                GoToNextState();
            }
        });

        homeBtn_GO.GetComponent<Button>().onClick.AddListener(() => {
            // The algorithm is closed only when an object with that singleton name is present in
            // the scene.
            if (GameObject.Find("(singleton) AlgorithmManager") != null) SingletonWithMono<AlgorithmManager>.Instance.CloseAlgorithm();
            subject.Clear();
            SceneManager.LoadScene((int)SceneIndex.SelectTesting);
        });
    }

    public void ShowSubjectLoginPage()
    {
        // Subscribes on each show and unsubscribes on a successful login; removing it before adding
        // keeps it attached once however often the page is shown.
        subjectLoginPanel_GO.GetComponent<SubjectLoginPanelManager>().OnSubjectLogin -= OnSubjectLogin;
        subjectLoginPanel_GO.GetComponent<SubjectLoginPanelManager>().OnSubjectLogin += OnSubjectLogin;
        subjectLoginPanel_GO.SetActive(true);
    }

    public void OnSubjectLogin(object sender, string subjectAccount, SubjectLoginMessage result)
    {
        if(result.Success == 1)
        {
            // Built from the server's id and name plus the account as typed.
            subject = new Subject(result.SubjectLoginResult.SubjectId, subjectAccount, result.SubjectLoginResult.SubjectName);

            // Detaches the handler so a later login event from the panel cannot create another
            // subject.
            subjectLoginPanel_GO.GetComponent<SubjectLoginPanelManager>().OnSubjectLogin -= OnSubjectLogin;
            subjectLoginPanel_GO.SetActive(false);

            SetState(SingleSubjectState.Setup);
        }
    }

    public void GoToNextState()
    {
        if(currentState == SingleSubjectState.Setup)
        {
            SetState(SingleSubjectState.NPoseCalibration);
        }
        else if (currentState == SingleSubjectState.NPoseCalibration)
        {
            // AddSubject keys by Id, so adding the same id twice throws. The id is also stored as
            // the current one for the recording scene.
            SingletonWithMono<SubjectManager>.Instance.AddSubject(subject);
            SingletonWithMono<AppConfig>.Instance.CurrentSubjectId = subject.Id;
            SceneManager.LoadScene((int)SceneIndex.TestExerciseRecording);
        }
    }

    private void SetState(SingleSubjectState state)
    {
        currentState = state;
        // Only the step object whose index equals the new state stays active.
        for (int i = 0; i < states_GO.Length; i++) states_GO[i].SetActive(i == (int)currentState);

        if (currentState == SingleSubjectState.Setup)
        {
            state_GO.SetActive(true);
            markersetPairPanel_GO.SetActive(true);
            // The handler removes itself on save, so each entry into Setup adds exactly one
            // subscription.
            markersetPairPanel_GO.GetComponent<MarkersetPairPanelManager>().OnMarkersetSave += OnMarkersetSave;
            homeBtn_GO.SetActive(false);
            nextBtn_GO.SetActive(false);
            title_Text.text = string.Empty;
            subtitle_Text.text = string.Empty;
        }
        else if (currentState == SingleSubjectState.NPoseCalibration)
        {
            singleSubjectPage_GO.SetActive(true);
            homeBtn_GO.SetActive(true);
            nextBtn_GO.SetActive(true);
            timeCounterBar_Image.gameObject.SetActive(true);

            // Each entry into calibration gets a fresh activity id: "FW" followed by a new GUID.
            subject.ActivityId = "FW" + Guid.NewGuid().ToString();

            // Maps each sensor key to its device address for the algorithm.
            var sensorAddresses = subject.Sensors.ToDictionary(k => k.Key, k => k.Value.Address);

            SingletonWithMono<AlgorithmManager>.Instance.SetAlgorithm(Algorithm.Cycling, subject.ActivityId, sensorAddresses);

            // 3 % 1 is 0, so the counter shows "3" with an empty bar until calibration starts.
            SetTimeCounter(3);

            title_Text.text = SingletonWithMono<LanguageManager>.Instance.GetText("NPoseCalibration");
            subtitle_Text.text = SingletonWithMono<LanguageManager>.Instance.GetText("NPoseCalibrationInfo");
            nextBtn_GO.GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Calibration");
        }
    }

    private void OnMarkersetSave(object sender, Dictionary<string, DeviceInfo> pairedSensors)
    {
        markersetPairPanel_GO.GetComponent<MarkersetPairPanelManager>().OnMarkersetSave -= OnMarkersetSave;

        subject.Sensors = pairedSensors;
        GoToNextState();
    }

    public void StartCyclingNPoseCalibration()
    {
        SingletonWithMono<AlgorithmManager>.Instance.GetCyclingAlgorithmHandler().SetState(RealtimeCycling.State.StaticPoseCalibration);
    }

    public void SetTimeCounter(double timeCount)
    {
        // The bar shows the fractional part of the remaining seconds, and the text rounds up. For
        // example, 2.4 gives a bar of 0.4 and the text "3"; 0 gives an empty bar and "0".
        timeCounterBar_Image.fillAmount = (float)(timeCount % 1);
        timeCounter_Text.text = Math.Ceiling(timeCount).ToString("0");
    }

    public void UpdateLanguage()
    {
        sensorCountTitle_Text.text = SingletonWithMono<LanguageManager>.Instance.GetText("SensorCount");
        nextBtn_GO.GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Next");
        SingletonWithMono<LanguageManager>.Instance.SetFont();
    }
}
