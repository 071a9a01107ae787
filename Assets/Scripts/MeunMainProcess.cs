/*
 * Drives the main menu. Awake wires every button listener, hides both subject pages and fills in
 * localized labels, and Start then plays the menu's show animation. The measurement button opens
 * the single-subject flow on this same GameObject, while the history and side-angle buttons
 * replace the whole scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MeunMainProcess : MonoBehaviour,LanguageInterface
{
    [Header("----------Menu----------")]
    public Animator menu_Anim;
    public Button showSettingPage_Btn;  //顯示設定頁面按鈕
    public Button exit_Btn;

    public GameObject settingPage_GO;           //設定頁面
    public GameObject measurementBtn_GO;        //量測
    public GameObject historyBtn_GO;            //歷史量測
    public GameObject sideAngleBtn_GO;          //側邊角度
    public GameObject singleSubjectPage_GO;     //單一受試者
    public GameObject multiSubjectPage_GO;      //多人同時量測
    
    void Awake()
    {
        // Listeners are attached before the labels are localized, and both steps finish in Awake,
        // before Start triggers the animation.
        InitUI();
        UpdateLanguage();
    }
    void Start() 
    {
        menu_Anim.SetTrigger("ShowMainMenu");        
    }

    //初始化UI
    void InitUI()
    {
        //設定功能
        showSettingPage_Btn.onClick.AddListener(() => {
                // Only shows the settings page; nothing here hides it again.
                settingPage_GO.SetActive(true);
            }
        );

        //離開
        exit_Btn.onClick.AddListener(() => {
                Application.Quit();
            }
        );


        //選擇的介面
        
        //量測
        measurementBtn_GO.GetComponent<Button>().onClick.AddListener(() => {
            // The SingleSubjectManager on this GameObject is enabled before ShowSubjectLoginPage
            // is called on it. The single-subject page is shown and the multi-subject page is
            // forced off.
            this.GetComponent<SingleSubjectManager>().enabled = true;
            singleSubjectPage_GO.SetActive(true);
            multiSubjectPage_GO.SetActive(false);
            this.GetComponent<SingleSubjectManager>().ShowSubjectLoginPage();
        });

        //歷史量測
        historyBtn_GO.GetComponent<Button>().onClick.AddListener(() => {
            // The argument is a build-settings scene index, not a name, so reordering the scene
            // list changes which scene opens.
            SceneManager.LoadScene(4);
        });
        
        //側邊角度
        sideAngleBtn_GO.GetComponent<Button>().onClick.AddListener(() => {
            SceneManager.LoadScene(5);
        });


        // Both pages start hidden, whatever state they were saved in.
        singleSubjectPage_GO.SetActive(false);

        multiSubjectPage_GO.SetActive(false);
    }

    public void UpdateLanguage()
    {
        // GetComponentInChildren takes the first Text found under each button. Only these two
        // labels are localized here; the side-angle button's text is left as set.
        measurementBtn_GO.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetText("Measurement");
        historyBtn_GO.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetText("History");
        LanguageManager.Instance.SetFont();    
    }
}
