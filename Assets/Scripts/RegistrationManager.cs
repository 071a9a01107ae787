/*
 * Awake wires the register and close buttons once, and OnEnable clears the message each time the
 * panel is shown. A click checks the form, disables the register button across the awaited request
 * and restores it afterwards. It then either hides the panel and raises the event, or shows the
 * server's message.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Register panel of the subject login: sends the form to HttpTool.Register and, on success,
/// raises onRegistrationSuccess with the new subject's account (the e-mail address), which the
/// login panel then logs in.
/// </summary>
public class RegistrationManager : MonoBehaviour
{
    public delegate void OnRegistration(object sender, string subjectAccount);
    public event OnRegistration onRegistrationSuccess;

    [Header("----------RegisterPanel----------")]
    public InputField name_IF;
    public InputField age_IF;
    public InputField sex_IF;
    public InputField phone_IF;
    public InputField weight_IF;
    public InputField height_IF;
    public InputField email_IF;
    public Text log_Text;
    public GameObject registerBtn_GO;
    public Button close_Btn;

    void Awake()
    {
        registerBtn_GO.GetComponent<Button>().onClick.AddListener(RegisterAsync);
        close_Btn.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });
    }

    private void OnEnable()
    {
        log_Text.text = string.Empty;
    }

    private async void RegisterAsync()
    {
        log_Text.text = string.Empty;
        // Name, sex, phone and e-mail must be non-empty, and age, weight and height must be whole
        // numbers: "70.5" for weight fails int.TryParse and stops here.
        if (string.IsNullOrEmpty(name_IF.text) || string.IsNullOrEmpty(sex_IF.text) || string.IsNullOrEmpty(phone_IF.text) || string.IsNullOrEmpty(email_IF.text)
            || !int.TryParse(age_IF.text, out int age) || !int.TryParse(weight_IF.text, out int weight) || !int.TryParse(height_IF.text, out int height))
        {
            log_Text.text = SingletonWithMono<LanguageManager>.Instance.GetText("FillAllRequiredFields");
            return;
        }

        // Disabled while the request is awaited, so further clicks send no second request.
        registerBtn_GO.GetComponent<Button>().interactable = false;
        BaseStatusMessage result = await HttpTool.Register(name_IF.text, age, sex_IF.text, phone_IF.text, weight, height, email_IF.text, SingletonWithMono<LanguageManager>.Instance.currentLanguage.ToString());
        registerBtn_GO.GetComponent<Button>().interactable = true;
        if (result.Success == 1)
        {
            // The panel is hidden before the event is raised, so handlers find it already closed.
            gameObject.SetActive(false);
            onRegistrationSuccess?.Invoke(this, email_IF.text);
        }
        else
        {
            // Any Success value other than 1 counts as a failure.
            log_Text.text = result.Message;
        }
    }
}
