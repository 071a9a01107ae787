/*
 * Shows the subject login panel, sends the typed account to the login service and reports the
 * result through OnSubjectLogin. Next, the Enter key and a successful registration all go through
 * LoginAsync, which locks the buttons while the request runs. Closing the panel raises
 * OnPanelClosed and then drops every subscriber of both events, so a page that shows the panel
 * again must subscribe again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SubjectLoginPanelManager : MonoBehaviour, LanguageInterface
{
    public delegate void OnLogin(object sender, string subjectAccount, SubjectLoginMessage result);
    public event OnLogin OnSubjectLogin;

    public delegate void OnClose(object sender);
    public event OnClose OnPanelClosed;

    [Header("----------LoginPanel----------")]
    public GameObject subjectLoginPanel_GO;
    public Text title_Text;
    public Button close_Btn;
    public InputField subjectAccount_IF;
    public Text log_Text;
    public GameObject showRegisterBtn_GO;
    public GameObject nextBtn_GO;
    public GameObject showOnScreenKeyboardBtn_GO;

    [Header("----------RegisterPanel----------")]
    public GameObject registerPanel_GO;

    void Awake()
    {
        InitUI();
        UpdateLanguage();
    }

    private void OnEnable()
    {
        // Clears any old message each time the panel is shown.
        log_Text.text = string.Empty;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            // Enter acts only while Next is visible and the register panel is closed. The
            // interactable check stops a second login while one is in flight.
            if (nextBtn_GO.activeSelf && !registerPanel_GO.activeSelf)
            {
                if (nextBtn_GO.GetComponent<Button>().IsInteractable())
                {
                    nextBtn_GO.GetComponent<Button>().onClick.Invoke();
                }
            }
        }
    }

    private void InitUI()
    {
        // Prefills the last account that logged in successfully.
        subjectAccount_IF.text = SingletonWithMono<AppConfig>.Instance.LastSubjectAccount;

        close_Btn.onClick.AddListener(() =>
        {
            subjectLoginPanel_GO.SetActive(false);

            OnPanelClosed?.Invoke(this);
            // Clearing both events after closing means later logins reach no earlier subscriber.
            OnPanelClosed = null;
            OnSubjectLogin = null;
        });

        nextBtn_GO.GetComponent<Button>().onClick.AddListener(() => {
            LoginAsync(subjectAccount_IF.text);
        });

        showRegisterBtn_GO.GetComponent<Button>().onClick.AddListener(() => {

            registerPanel_GO.SetActive(true);
        });

        showOnScreenKeyboardBtn_GO.SetActive(true);
        showOnScreenKeyboardBtn_GO.GetComponent<Button>().onClick.AddListener(() => {
            // Hidden first and then shown, so pressing the button again reopens the keyboard.
            VirtualKeyboardManager.HideVirtualKeyboard();
            VirtualKeyboardManager.ShowVirtualKeyboard();
        });

        // After a registration succeeds, the new account is logged in at once.
        registerPanel_GO.GetComponent<RegistrationManager>().onRegistrationSuccess += OnRegistrationSuccess;
    }

    private async void LoginAsync(string subjectAccount)
    {
        log_Text.text = string.Empty;
        // A null or empty account stops here with a message, and no request is sent.
        if (string.IsNullOrEmpty(subjectAccount))
        {
            log_Text.text = SingletonWithMono<LanguageManager>.Instance.GetText("FillAllRequiredFields");
            return;
        }

        // Until the request returns, the progress bar shows and both Next and close are disabled.
        nextBtn_GO.transform.Find("LoadingProgressBar").gameObject.SetActive(true);
        nextBtn_GO.GetComponent<Button>().interactable = false;
        close_Btn.interactable = false;
        SubjectLoginMessage result = await HttpTool.Login_Subject(subjectAccount);
        if (result.Success == 1)
        {
            // Only a success code of 1 saves the id and account as the last ones and notifies
            // subscribers. Any other result shows the server's message.
            SingletonWithMono<AppConfig>.Instance.LastSubjectId = result.SubjectLoginResult.SubjectId;
            SingletonWithMono<AppConfig>.Instance.LastSubjectAccount = subjectAccount;
            OnSubjectLogin?.Invoke(this, subjectAccount, result);

        }
        else
        {
            log_Text.text = result.Message;
        }

        // Runs after both success and failure, so the panel is usable again.
        nextBtn_GO.transform.Find("LoadingProgressBar").gameObject.SetActive(false);
        nextBtn_GO.GetComponent<Button>().interactable = true;
        close_Btn.interactable = true;
    }

    private void OnRegistrationSuccess(object sender, string subjectAccount)
    {
        LoginAsync(subjectAccount);
    }

    public void UpdateLanguage()
    {
        title_Text.text = SingletonWithMono<LanguageManager>.Instance.GetText("SubjectLogin");
        showRegisterBtn_GO.GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("DontHaveAccount");
        nextBtn_GO.GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Next");
        SingletonWithMono<LanguageManager>.Instance.SetFont();
    }
}
