/*
 * Shows a paged guide for wearing sensors, with one page GameObject per InstructionPage value and
 * Previous and Next buttons that step between Shank and Pelvic. Start wires the buttons, fills the
 * localized texts and opens the Shank page. The pictures and step texts depend on the sensor type
 * read from InertialSensorManager when they are set.
 */
using UnityEngine;
using UnityEngine.UI;

public class SensorWearInstructionPanelManager : MonoBehaviour, LanguageInterface
{
    public Text title_Text;

    public Button back_Btn;
    public GameObject[] instructionPage_GO;
    public GameObject[] stepInfos_GO;
    public GameObject previousBtn_GO, nextBtn_GO;

    /// <summary>
    /// Page shown now; SetPage keeps it in step with which instructionPage_GO entry is active.
    /// </summary>
    private InstructionPage currentPage;



    private void Start()
    {
        InitUI();
        UpdateLanguage();
        // Start runs only once, so the first showing opens on Shank and later showings keep
        // whatever page was last shown.
        SetPage(InstructionPage.Shank);
    }

    public void InitUI()
    {
        // Back only hides this panel, so the current page stays for the next showing.
        back_Btn.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });


        for (int i = 0; i < instructionPage_GO.Length; i++)
        {
            Transform tf = instructionPage_GO[i].transform;
            // Each page shows the image for the current sensor type, and its type text shows the
            // enum name. Any other type hides all three images.
            SensorType sensorType = SingletonWithMono<InertialSensorManager>.Instance.GetCurrentSensorType();
            tf.Find("Image/Sensor/ALDAImage").gameObject.SetActive(sensorType == SensorType.ALDA);
            tf.Find("Image/Sensor/MovellaDotImage").gameObject.SetActive(sensorType == SensorType.MovellaDot);
            tf.Find("Image/Sensor/MOTiImage").gameObject.SetActive(sensorType == SensorType.MOTi);
            tf.Find("Image/Sensor/TypeText").GetComponent<Text>().text = sensorType.ToString();
        }

        previousBtn_GO.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Stops at the first page; subtracting one steps to the previous enum value, which is
            // also the previous page's index.
            if (currentPage != InstructionPage.Shank)
            {
                SetPage(currentPage - 1);
            }
        });

        nextBtn_GO.GetComponent<Button>().onClick.AddListener(() =>
        {
            if (currentPage != InstructionPage.Pelvic)
            {
                SetPage(currentPage + 1);
            }
        });

    }

    /// <summary>
    /// Page i is active exactly when i equals the enum's integer value, so instructionPage_GO must
    /// be ordered like InstructionPage. The edge buttons are hidden on Shank and Pelvic.
    /// </summary>
    public void SetPage(InstructionPage page)
    {
        currentPage = page;
        for (int i = 0; i < instructionPage_GO.Length; i++)
        {
            instructionPage_GO[i].SetActive(i == (int)currentPage);

        }
        previousBtn_GO.SetActive(currentPage != InstructionPage.Shank);
        nextBtn_GO.SetActive(currentPage != InstructionPage.Pelvic);

    }

    public void UpdateLanguage()
    {
        title_Text.text = SingletonWithMono<LanguageManager>.Instance.GetText("WearInstruction");
        previousBtn_GO.GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Previous");
        nextBtn_GO.GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Next");

        // Page 0 has three steps and page 1 has two. For MOTi, both pages use SensorSetupTip5Text
        // as step 1 instead of SensorSetupTip1Text.
        Transform tf = instructionPage_GO[0].transform;
        tf.Find("StepInfo/Step1/Header/Text").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Step") + " 1";
        tf.Find("StepInfo/Step2/Header/Text").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Step") + " 2";
        tf.Find("StepInfo/Step3/Header/Text").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Step") + " 3";
        if (SingletonWithMono<InertialSensorManager>.Instance.GetCurrentSensorType() == SensorType.MOTi)
        {
            tf.Find("StepInfo/Step1/Text").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("SensorSetupTip5Text");
        }
        else
        {
            tf.Find("StepInfo/Step1/Text").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("SensorSetupTip1Text");
        }
        tf.Find("StepInfo/Step2/Text").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("SensorSetupTip2Text");
        tf.Find("StepInfo/Step3/Text").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("SensorSetupTip3Text");

        tf = instructionPage_GO[1].transform;
        tf.Find("StepInfo/Step1/Header/Text").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Step") + " 1";
        tf.Find("StepInfo/Step2/Header/Text").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Step") + " 2";
        if (SingletonWithMono<InertialSensorManager>.Instance.GetCurrentSensorType() == SensorType.MOTi)
        {
            tf.Find("StepInfo/Step1/Text").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("SensorSetupTip5Text");

        }
        else
        {
            tf.Find("StepInfo/Step1/Text").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("SensorSetupTip1Text");
        }
        tf.Find("StepInfo/Step2/Text").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("SensorSetupTip4Text");

        // StartCoroutine cannot run on an inactive GameObject, so the layout refresh is skipped
        // while the panel is hidden.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(Utilities.RefreshGameObjectWithLayoutGroup(instructionPage_GO[0]));
            StartCoroutine(Utilities.RefreshGameObjectWithLayoutGroup(instructionPage_GO[1]));
        }

        SingletonWithMono<LanguageManager>.Instance.SetFont();
    }
}
