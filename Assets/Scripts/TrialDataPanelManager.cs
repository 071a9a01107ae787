/*
 * Drives a Unity results panel for cycling trials: a single-trial table, a multi-trial comparison
 * table, a trial list side panel with selection toggles, and XCharts trajectory charts for both
 * shanks and the pelvis. AddTrial is the entry point for data: it appends a result to `results`
 * and then adds that trial to each view, while ClearPanel empties every view and the shared lists
 * together. Several lists are kept in step: `results`, the side-list rows (same order as
 * `results`), the comparison rows, and `selectedTrial` (trial numbers in the order they were
 * selected). InitPanel must run once to wire the buttons before the panel is used. The Compare
 * button rebuilds the comparison table from the current selection, and the angle/position switch
 * rebuilds the shank charts from the stored results.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using XCharts.Runtime;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Panel controller; it meets LanguageInterface through UpdateLanguage, which rewrites every static
/// caption from LanguageManager.
/// </summary>
public class TrialDataPanelManager : MonoBehaviour, LanguageInterface
{
    [Header("----------TrialDataPanel----------")]
    public GameObject trialDataPanel_GO;
    public Button showTrialListSidePanel_Btn;
    public GameObject changeViewModeBtn_GO;
    public Button showDescriptionPanel_Btn;
    public GameObject showTrajectroyPanelBtn_GO;
    public Button closePanel_Btn;

    [Header("----------TrialListSidePanel----------")]
    public GameObject trialListSidePanel_GO;
    public Text trialListSidePanelTitle_Text;
    public Button closeSidePanel_Btn;
    public GameObject trialListSidePanelHeader_GO;
    public Toggle selectAllTrial_Toggle;
    public GameObject trialListContent_GO;
    public GameObject compareBtn_GO;
    public GameObject trialListItemPrefab_GO;
    /// <summary>
    /// Side-list rows, one per AddTrial call and in the same order as `results`, so the select-all
    /// handler can reach row i through result i. Each row is named with its trial number, and the
    /// rename coroutine uses that name to find it.
    /// </summary>
    List<GameObject> trialListItems_GO = new List<GameObject>();
    /// <summary>
    /// Comparison rows currently in the multi-trial table, each named with its trial number. The
    /// Compare button clears and rebuilds this list, and the rename coroutine searches it by name.
    /// </summary>
    List<GameObject> singleTrialDataItems_GO = new List<GameObject>();

    [Header("----------SingleTrial----------")]
    public GameObject singleTrialPanel_GO;
    public Text trial_Text;
    public InputField trialName_IF;
    public Text time_Text;
    public GameObject singleTrialHeader_GO;
    public GameObject singleTrialData_GO;
    public Text recommendationTitle_Text;
    /// <summary>
    /// Seven recommendation slots, indexed 0 to 6. SetSingleTrialPanel shows or hides each slot,
    /// and UpdateLanguage sets each caption, so the array must hold at least seven entries.
    /// </summary>
    public GameObject[] recommendations_GO;

    [Header("----------MultiTrial----------")]
    public GameObject multiTrialPanel_GO;
    public GameObject multiTrialHeaderContent_GO;
    public GameObject multiTrialDataContent_GO;
    public GameObject singleTrialDataItem_Prefab;

    [Header("----------TrajectoryPanel----------")]
    public GameObject trajectory_GO;
    /// <summary>
    /// Index 0 is the right-leg chart and index 1 the left-leg chart. AddShankTrajectory picks the
    /// trajectory list by this index, and UpdateLanguage picks the title by it.
    /// </summary>
    public GameObject[] shankTrajectoryChart_GO = new GameObject[2];
    public GameObject anglePositionSwitchBtn_GO;
    public Button closeTrajectoryPanel_Btn;
    public GameObject pelvicAngleTrajectoryChart_GO;
    public GameObject pelvicPositionTrajectoryChart_GO;
    /// <summary>
    /// These are compared against the loop index j of a trajectory list, not against an axis value.
    /// Both 45 and 225 are odd, so the odd-only loops in the trajectory methods reach them and mark
    /// those points with special symbols.
    /// </summary>
    static readonly int TDC_ANGLE = 45;
    static readonly int BDC_ANGLE = 225;
    /// <summary>
    /// Angle-mode y-axis limits for the shank charts. The angle-mode baseline math also uses them
    /// as the two y values its dashed line passes through.
    /// </summary>
    static readonly int SHANK_CHART_ANGLE_MAX_Y = 60;
    static readonly int SHANK_CHART_ANGLE_MIN_Y = -20;
    /// <summary>
    /// Position-mode y-axis limits. The position y formula in AddShankTrajectory gives values from
    /// 0 down to -180, which fit inside this range.
    /// </summary>
    static readonly int SHANK_CHART_POSITION_MAX_Y = 20;
    static readonly int SHANK_CHART_POSITION_MIN_Y = -200;
    /// <summary>
    /// Suffix added to a trial's serie name to name its dashed baseline serie. The legend click
    /// handler rebuilds the same name from the legend entry, so both places must use this constant.
    /// </summary>
    static readonly string CUSTOM_BASELINE_SERIE_NAME = "CustomBaseLIne";

    [Header("----------DescriptionPanel----------")]
    public GameObject descriptionPanel_GO;
    public Text descriptionPanelTitle_Text;
    public Text[] descriptionTitles_Text;
    public Button closeDescriptionPanel_Btn;
    public GameObject[] dataTableDescriptions_GO;
    public GameObject[] trajectoryDescriptions_GO;

    /// <summary>
    /// Comparison colours: GREEN marks a value better than the benchmark, RED a worse one, and
    /// WHITE an equal one.
    /// </summary>
    static readonly Color RED = new Color(0.930f, 0.340f, 0.360f);
    static readonly Color GREEN = new Color(0.482f, 0.729f, 0.301f);
    static readonly Color WHITE = new Color(1.0f, 1.0f, 1.0f);
    /// <summary>
    /// Fully transparent colour. It is appended to legend colours for each baseline serie and for
    /// the first serie that is kept on every chart, so those entries take no visible legend colour.
    /// </summary>
    static readonly Color TRANSPARENT_BLACK = new Color(0f, 0f, 0f, 0f);

    /// <summary>
    /// Selects which of the two table panels SetViewMode shows.
    /// </summary>
    public enum ViewMode
    {
        SingleTrial, MultiTrial
    }

    /// <summary>
    /// Every trial added since the last ClearPanel, in arrival order. Lookups by trial number use
    /// List.Find, so if two results share a trial number, the first one wins.
    /// </summary>
    private List<SingleTrialResult> results = new List<SingleTrialResult>();
    /// <summary>
    /// Trial numbers of the rows ticked in the side list, in selection order. Compare builds the
    /// comparison rows in this order, so the first entry becomes the benchmark.
    /// </summary>
    private List<int> selectedTrial = new List<int>();

    /// <summary>
    /// Per-trial series colours, chosen as colors[(trial - 1) % 10]. Trials 1 and 11 therefore
    /// share colors[0].
    /// </summary>
    public Color[] colors = new Color[10];
    private ViewMode currentViewMode;
    /// <summary>
    /// First result added to the comparison table since its last clear. Every other comparison row
    /// is coloured relative to it.
    /// </summary>
    private SingleTrialResult benchMarkResult;
    /// <summary>
    /// Starts in Position mode. InitUI, InitShankChartYAxis and AddShankTrajectory all read it, and
    /// only the angle/position button changes it.
    /// </summary>
    private TrajectoryMode currentTrajectoryMode = TrajectoryMode.Position;

    /// <summary>
    /// Runs each time the object is enabled, so the side panel always starts closed when the panel
    /// is shown again.
    /// </summary>
    private void OnEnable()
    {
        trialListSidePanel_GO.SetActive(false);
    }

    /// <summary>
    /// Opens in the single-trial table and sets the view-mode button caption to match.
    /// </summary>
    void Start()
    {
        SetViewMode(ViewMode.SingleTrial);
    }

    /// <summary>
    /// Wires the UI and then fills captions. The listeners are added with AddListener, which
    /// stacks, so a second call would make each button run its handler twice.
    /// </summary>
    public void InitPanel()
    {
        InitUI();
        UpdateLanguage();
    }

    /// <summary>
    /// Adds every button and toggle handler, sets the starting visibility for the trajectory mode,
    /// and then empties the tables, side list and charts so the panel starts blank.
    /// </summary>
    private void InitUI()
    {
        showTrialListSidePanel_Btn.onClick.AddListener(() =>
        {
            trialListSidePanel_GO.SetActive(true);
        });
        // Toggles between the two table views. The button caption always names the view the button
        // will switch to.
        changeViewModeBtn_GO.GetComponent<Button>().onClick.AddListener(() =>
        {
            if (currentViewMode == ViewMode.SingleTrial)
            {
                SetViewMode(ViewMode.MultiTrial);
            } else if (currentViewMode == ViewMode.MultiTrial)
            {
                SetViewMode(ViewMode.SingleTrial);
            }
        });
        showTrajectroyPanelBtn_GO.GetComponent<Button>().onClick.AddListener(() =>
        {
            trajectory_GO.SetActive(true);
        });
        showDescriptionPanel_Btn.onClick.AddListener(() =>
        {
            descriptionPanel_GO.SetActive(true);
        });
        closePanel_Btn.onClick.AddListener(() =>
        {
            trialDataPanel_GO.SetActive(false);
        });
        // The caption shows the current trajectory mode: Position by default.
        anglePositionSwitchBtn_GO.GetComponentInChildren<Text>().text = currentTrajectoryMode == TrajectoryMode.Angle ? SingletonWithMono<LanguageManager>.Instance.GetText("Angle") : SingletonWithMono<LanguageManager>.Instance.GetText("Position");
        anglePositionSwitchBtn_GO.GetComponent<Button>().onClick.AddListener(() =>
        {
            // The button is disabled while the mode flips and ReDrawTrajectory rebuilds the shank
            // charts, then enabled again. ReDrawTrajectory runs synchronously, so both changes
            // happen within this one click.
            anglePositionSwitchBtn_GO.GetComponent<Button>().interactable = false;
            if (currentTrajectoryMode == TrajectoryMode.Angle)
            {
                currentTrajectoryMode = TrajectoryMode.Position;
            } else
            {
                currentTrajectoryMode = TrajectoryMode.Angle;
            }
            anglePositionSwitchBtn_GO.GetComponentInChildren<Text>().text = currentTrajectoryMode == TrajectoryMode.Angle ? SingletonWithMono<LanguageManager>.Instance.GetText("Angle") : SingletonWithMono<LanguageManager>.Instance.GetText("Position");
            ReDrawTrajectory();
            anglePositionSwitchBtn_GO.GetComponent<Button>().interactable = true;
        });
        closeSidePanel_Btn.onClick.AddListener(() =>
        {
            trialListSidePanel_GO.SetActive(false);
        });
        // Rebuilds `selectedTrial` from scratch. When isOn is true it holds every trial in
        // `results` order; when it is false it is empty.
        selectAllTrial_Toggle.onValueChanged.AddListener((isOn) =>
        {
            selectedTrial.Clear();
            if (isOn)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    selectedTrial.Add(results[i].CyclingResult.Trial);
                }
            }
            // SetIsOnWithoutNotify keeps each row's own toggle handler from running. Without it,
            // every row would add or remove its trial a second time, which would duplicate entries
            // in `selectedTrial`.
            for (int i = 0; i < results.Count; i++)
            {
                trialListItems_GO[i].GetComponentInChildren<Toggle>().SetIsOnWithoutNotify(isOn);
            }
        });
        // Builds the comparison table from the current selection. The first selected trial becomes
        // the benchmark because ClearMultiTrialPanel resets it to null first. The handler then
        // switches to the multi-trial view and closes the side list.
        compareBtn_GO.GetComponent<Button>().onClick.AddListener(() =>
        {
            ClearMultiTrialPanel();
            for (int i = 0; i < selectedTrial.Count; i++)
            {
                // Rows are added in selection order, not trial order. For example, ticking trial 3
                // and then trial 1 makes trial 3 the benchmark.
                AddMultiTrialItem(results.Find(result => result.CyclingResult.Trial == selectedTrial[i]));
            }
            for (int i = 0; i < singleTrialDataItems_GO.Count; i++)
            {
                // Row names hold trial numbers, so Convert.ToInt32 turns them back into numbers
                // for the Contains check. The list was just rebuilt from the selection, so each
                // row here matches a selected trial.
                singleTrialDataItems_GO[i].SetActive(selectedTrial.Contains(Convert.ToInt32(singleTrialDataItems_GO[i].name)));
            }
            SetViewMode(ViewMode.MultiTrial);
            trialListSidePanel_GO.SetActive(false);
        });
        // The name field stays hidden until SetSingleTrialPanel shows a trial.
        trialName_IF.gameObject.SetActive(false);
        closeDescriptionPanel_Btn.onClick.AddListener(() =>
        {
            descriptionPanel_GO.SetActive(false);
        });
        // Each pass copies i into `index` because a for-loop variable is shared across iterations;
        // without the copy, both handlers would read i after the loop ends (2) and index past the
        // array.
        for (int i = 0; i < 2; i++)
        {
            int index = i;
            shankTrajectoryChart_GO[i].GetComponentInChildren<LineChart>().onLegendClick = (legend, legendIndex, legendName, show) =>
            {
                // Clicking a legend entry shows or hides the matching dashed baseline. Its name is
                // the legend text plus the suffix; if a trial has no baseline, GetSerie finds
                // nothing and nothing changes.
                var serie = shankTrajectoryChart_GO[index].GetComponentInChildren<LineChart>().GetSerie(legendName + CUSTOM_BASELINE_SERIE_NAME);
                if (serie != null)
                {
                    serie.show = show;
                }
            };
        }
        // Only one pelvic chart is visible at a time, matching the starting trajectory mode.
        pelvicAngleTrajectoryChart_GO.SetActive(currentTrajectoryMode == TrajectoryMode.Angle);
        pelvicPositionTrajectoryChart_GO.SetActive(currentTrajectoryMode == TrajectoryMode.Position);
        closeTrajectoryPanel_Btn.onClick.AddListener(() =>
        {
            trajectory_GO.SetActive(false);
        });
        // The y axis is set for the current mode before the charts are cleared. Clearing the side
        // list also unticks select-all, which runs its handler; `results` is empty at this point,
        // so that handler's row loop does nothing.
        InitShankChartYAxis();
        ClearMultiTrialPanel();
        ClearTrialListSidePanel();
        ClearTrajectoryChart();
    }

    /// <summary>
    /// Stores the mode, sets the button caption to the other mode, and shows exactly one of the two
    /// table panels.
    /// </summary>
    public void SetViewMode(ViewMode viewMode)
    {
        currentViewMode = viewMode;
        if (currentViewMode == ViewMode.SingleTrial)
        {
            changeViewModeBtn_GO.GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("MultiTrial");
        } else if (currentViewMode == ViewMode.MultiTrial)
        {
            changeViewModeBtn_GO.GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("SingleTrial");
        }
        singleTrialPanel_GO.SetActive(currentViewMode == ViewMode.SingleTrial);
        multiTrialPanel_GO.SetActive(currentViewMode == ViewMode.MultiTrial);
    }

    /// <summary>
    /// `results` is cleared first. ClearTrialListSidePanel unticks select-all, and that handler
    /// indexes the side-list rows up to results.Count, so an empty `results` keeps it from touching
    /// rows that are already gone.
    /// </summary>
    public void ClearPanel()
    {
        results.Clear();
        ClearSingleTrialPanel();
        ClearMultiTrialPanel();
        ClearTrialListSidePanel();
        ClearTrajectoryChart();
    }

    /// <summary>
    /// Adds one trial to every view: the comparison table, the side list (ticked), the single-trial
    /// table (which now shows this trial), and the charts when trajectory data is present. The
    /// first trial after a clear becomes the comparison benchmark.
    /// </summary>
    public void AddTrial(SingleTrialResult result)
    {
        results.Add(result);
        AddMultiTrialItem(result);
        AddTrialListSidePanel(result);
        SetSingleTrialPanel(result);
        // The pelvic chart needs a non-empty pelvic list. The shank charts need both shank lists
        // non-empty, because AddShankTrajectory draws on both charts together.
        if (result.CyclingResult.Trajectory != null)
        {
            if (result.CyclingResult.Trajectory.Pelvic != null && result.CyclingResult.Trajectory.Pelvic.Count != 0)
            {
                AddPelvicTrajectory(result.CyclingResult.Trial, result.CyclingResult.Trajectory.Pelvic);
            }
            if (result.CyclingResult.Trajectory.RightShank != null && result.CyclingResult.Trajectory.RightShank.Count != 0 && result.CyclingResult.Trajectory.LeftShank != null && result.CyclingResult.Trajectory.LeftShank.Count != 0)
            {
                AddShankTrajectory(result.CyclingResult.Trial, result.CyclingResult.Trajectory.RightShank, result.CyclingResult.Trajectory.LeftShank, result.CyclingResult.CustomBaseLine);
            }
        }
    }

    /// <summary>
    /// Creates a side-list row for the trial. Clicking the row opens that trial in the single-trial
    /// view, and its toggle adds or removes the trial from `selectedTrial`.
    /// </summary>
    private void AddTrialListSidePanel(SingleTrialResult result)
    {
        GameObject item = Instantiate(trialListItemPrefab_GO, trialListContent_GO.transform);
        trialListItems_GO.Add(item);
        // The row is named with the trial number, for example "7". UpdateTrialNameCoroutine finds
        // the row by this name.
        item.name = result.CyclingResult.Trial.ToString();
        item.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Looks the result up again by trial number when clicked. If trial numbers repeat,
            // this shows the first stored match.
            SetSingleTrialPanel(results.Find(trialResult => trialResult.CyclingResult.Trial == result.CyclingResult.Trial));
            SetViewMode(ViewMode.SingleTrial);
            trialListSidePanel_GO.SetActive(false);
        });
        // A tick appends the trial number and an untick removes its first occurrence. This keeps
        // `selectedTrial` in the order the user ticked rows.
        item.GetComponentInChildren<Toggle>().onValueChanged.AddListener((isOn) =>
        {
            if (isOn)
            {
                selectedTrial.Add(result.CyclingResult.Trial);
            }
            else
            {
                selectedTrial.Remove(result.CyclingResult.Trial);
            }
        });
        // New rows start ticked. SetIsOnWithoutNotify does not run the toggle handler, so the
        // trial number is added to `selectedTrial` directly on the next line.
        item.GetComponentInChildren<Toggle>().SetIsOnWithoutNotify(true);
        selectedTrial.Add(result.CyclingResult.Trial);
        Transform itemTransform = item.transform;
        itemTransform.Find("Trial").GetComponent<Text>().text = result.CyclingResult.Trial.ToString();
        itemTransform.Find("TrialName").GetComponent<Text>().text = result.CyclingResult.TrialName;
    }

    /// <summary>
    /// Empties the selection and the row list, unticks select-all, and destroys every row under the
    /// content object.
    /// </summary>
    private void ClearTrialListSidePanel()
    {
        selectedTrial.Clear();
        trialListItems_GO.Clear();
        // If the toggle was on, setting isOn to false runs the select-all handler. That handler
        // loops to results.Count over rows that were just cleared, so `results` must already be
        // empty when this runs.
        selectAllTrial_Toggle.isOn = false;
        // Unity's Destroy takes effect only after the current frame, so childCount and the child
        // indices stay the same during this loop and every row is reached.
        for (int i = 0; i < trialListContent_GO.transform.childCount; i++)
        {
            Destroy(trialListContent_GO.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Fills the single-trial table from one result. A missing side or section shows "- %" or "- °"
    /// in place of the number, and the recommendation slots are shown or hidden from the
    /// recommendation fields.
    /// </summary>
    private void SetSingleTrialPanel(SingleTrialResult result)
    {
        trial_Text.text = "Trial " + result.CyclingResult.Trial;
        trialName_IF.gameObject.SetActive(true);
        trialName_IF.SetTextWithoutNotify(result.CyclingResult.TrialName);
        // Only one end-edit handler stays on the shared name field, and it is tied to the trial
        // now shown; without the removal, editing would rename every trial shown before.
        trialName_IF.onEndEdit.RemoveAllListeners();
        trialName_IF.onEndEdit.AddListener((text) =>
        {
            // Sends the field's current text together with the shown trial's activity id and trial
            // number. The coroutine itself skips the request when the name is unchanged.
            StartCoroutine(UpdateTrialNameCoroutine(trialName_IF, result.CyclingResult.ActivityId, result.CyclingResult.Trial, trialName_IF.text));
        });
        time_Text.text = result.CyclingResult.StartTime;
        Transform singleTrialData_Transform = singleTrialData_GO.transform;
        // When right-shank stability is present, SwayAngle.RightShank and PowerBalance.RightShank
        // are read with no null checks, so those must be present as well. The left-shank block
        // below follows the same rule.
        if(result.CyclingResult.Stability != null && result.CyclingResult.Stability.RightShank != null)
        {
            singleTrialData_Transform.Find("ShankStability/Right").GetComponentInChildren<Text>().text = result.CyclingResult.Stability.RightShank + " %";
            singleTrialData_Transform.Find("ShankAverageAngle/Right").GetComponentInChildren<Text>().text = result.CyclingResult.SwayAngle.RightShank.AverageAngle + " °";
            singleTrialData_Transform.Find("ShankLateralMaxAngle/Right").GetComponentInChildren<Text>().text = result.CyclingResult.SwayAngle.RightShank.MaxAngle + " °";
            singleTrialData_Transform.Find("ShankMedialMaxAngle/Right").GetComponentInChildren<Text>().text = result.CyclingResult.SwayAngle.RightShank.MinAngle + " °";
            singleTrialData_Transform.Find("PowerBalance/Right/PhaseTextGroup/Phase1Text").GetComponent<Text>().text = result.CyclingResult.PowerBalance.RightShank.Phase1 + " %";
            singleTrialData_Transform.Find("PowerBalance/Right/PhaseTextGroup/Phase2Text").GetComponent<Text>().text = result.CyclingResult.PowerBalance.RightShank.Phase2 + " %";
            singleTrialData_Transform.Find("PowerBalance/Right/PhaseTextGroup/Phase3Text").GetComponent<Text>().text = result.CyclingResult.PowerBalance.RightShank.Phase3 + " %";
            singleTrialData_Transform.Find("PowerBalance/Right/PhaseTextGroup/Phase4Text").GetComponent<Text>().text = result.CyclingResult.PowerBalance.RightShank.Phase4 + " %";
        } else
        {
            singleTrialData_Transform.Find("ShankStability/Right").GetComponentInChildren<Text>().text = "- %";
            singleTrialData_Transform.Find("ShankAverageAngle/Right").GetComponentInChildren<Text>().text = "- °";
            singleTrialData_Transform.Find("ShankLateralMaxAngle/Right").GetComponentInChildren<Text>().text = "- °";
            singleTrialData_Transform.Find("ShankMedialMaxAngle/Right").GetComponentInChildren<Text>().text = "- °";
            singleTrialData_Transform.Find("PowerBalance/Right/PhaseTextGroup/Phase1Text").GetComponent<Text>().text = "- %";
            singleTrialData_Transform.Find("PowerBalance/Right/PhaseTextGroup/Phase2Text").GetComponent<Text>().text = "- %";
            singleTrialData_Transform.Find("PowerBalance/Right/PhaseTextGroup/Phase3Text").GetComponent<Text>().text = "- %";
            singleTrialData_Transform.Find("PowerBalance/Right/PhaseTextGroup/Phase4Text").GetComponent<Text>().text = "- %";
        }
        if(result.CyclingResult.Stability != null && result.CyclingResult.Stability.LeftShank != null)
        {
            singleTrialData_Transform.Find("ShankStability/Left").GetComponentInChildren<Text>().text = result.CyclingResult.Stability.LeftShank + " %";
            singleTrialData_Transform.Find("ShankAverageAngle/Left").GetComponentInChildren<Text>().text = result.CyclingResult.SwayAngle.LeftShank.AverageAngle + " °";
            singleTrialData_Transform.Find("ShankLateralMaxAngle/Left").GetComponentInChildren<Text>().text = result.CyclingResult.SwayAngle.LeftShank.MaxAngle + " °";
            singleTrialData_Transform.Find("ShankMedialMaxAngle/Left").GetComponentInChildren<Text>().text = result.CyclingResult.SwayAngle.LeftShank.MinAngle + " °";
            singleTrialData_Transform.Find("PowerBalance/Left/PhaseTextGroup/Phase1Text").GetComponent<Text>().text = result.CyclingResult.PowerBalance.LeftShank.Phase1 + " %";
            singleTrialData_Transform.Find("PowerBalance/Left/PhaseTextGroup/Phase2Text").GetComponent<Text>().text = result.CyclingResult.PowerBalance.LeftShank.Phase2 + " %";
            singleTrialData_Transform.Find("PowerBalance/Left/PhaseTextGroup/Phase3Text").GetComponent<Text>().text = result.CyclingResult.PowerBalance.LeftShank.Phase3 + " %";
            singleTrialData_Transform.Find("PowerBalance/Left/PhaseTextGroup/Phase4Text").GetComponent<Text>().text = result.CyclingResult.PowerBalance.LeftShank.Phase4 + " %";
        } else
        {
            singleTrialData_Transform.Find("ShankStability/Left").GetComponentInChildren<Text>().text = "- %";
            singleTrialData_Transform.Find("ShankAverageAngle/Left").GetComponentInChildren<Text>().text = "- °";
            singleTrialData_Transform.Find("ShankLateralMaxAngle/Left").GetComponentInChildren<Text>().text = "- °";
            singleTrialData_Transform.Find("ShankMedialMaxAngle/Left").GetComponentInChildren<Text>().text = "- °";
            singleTrialData_Transform.Find("PowerBalance/Left/PhaseTextGroup/Phase1Text").GetComponent<Text>().text = "- %";
            singleTrialData_Transform.Find("PowerBalance/Left/PhaseTextGroup/Phase2Text").GetComponent<Text>().text = "- %";
            singleTrialData_Transform.Find("PowerBalance/Left/PhaseTextGroup/Phase3Text").GetComponent<Text>().text = "- %";
            singleTrialData_Transform.Find("PowerBalance/Left/PhaseTextGroup/Phase4Text").GetComponent<Text>().text = "- %";
        }
        // Pelvic stability has its own check, separate from the shank blocks.
        if(result.CyclingResult.Stability != null &&result.CyclingResult.Stability.Pelvic != null)
        {
            singleTrialData_Transform.Find("PelvicStability").GetComponentInChildren<Text>().text = result.CyclingResult.Stability.Pelvic + " %";
        } else
        {
            singleTrialData_Transform.Find("PelvicStability").GetComponentInChildren<Text>().text = "- %";
        }
        // With no sway angle or no pelvic one, the three pelvic angle cells show dashes.
        if (result.CyclingResult.SwayAngle != null)
        {
            if (result.CyclingResult.SwayAngle.Pelvic != null)
            {
                if (result.CyclingResult.SwayAngle.Pelvic.AverageAngle != null)
                {
                    singleTrialData_Transform.Find("PelvicAverageAngle").GetComponentInChildren<Text>().text = result.CyclingResult.SwayAngle.Pelvic.AverageAngle + " °";
                } else
                {
                    singleTrialData_Transform.Find("PelvicAverageAngle").GetComponentInChildren<Text>().text = "- °";
                }
                // The right maximum cell shows MinAngle and the left maximum cell shows MaxAngle.
                // The average angle is null-checked here, but MinAngle and MaxAngle are written as
                // they are.
                singleTrialData_Transform.Find("PelvicMaxRightAngle").GetComponentInChildren<Text>().text = result.CyclingResult.SwayAngle.Pelvic.MinAngle + " °";
                singleTrialData_Transform.Find("PelvicMaxLeftAngle").GetComponentInChildren<Text>().text = result.CyclingResult.SwayAngle.Pelvic.MaxAngle + " °";
            } else
            {
                singleTrialData_Transform.Find("PelvicAverageAngle").GetComponentInChildren<Text>().text = "- °";
                singleTrialData_Transform.Find("PelvicMaxRightAngle").GetComponentInChildren<Text>().text = "- °";
                singleTrialData_Transform.Find("PelvicMaxLeftAngle").GetComponentInChildren<Text>().text = "- °";
            }
        } else
        {
            singleTrialData_Transform.Find("PelvicAverageAngle").GetComponentInChildren<Text>().text = "- °";
            singleTrialData_Transform.Find("PelvicMaxRightAngle").GetComponentInChildren<Text>().text = "- °";
            singleTrialData_Transform.Find("PelvicMaxLeftAngle").GetComponentInChildren<Text>().text = "- °";
        }
        // Slot 0 shows when any saddle field is set, slot 1 when any Q-factor, cleat Y or cleat
        // rotation side is set, slot 3 for crank length, slot 4 for insoles and slot 5 for either
        // cleat wedge side. Slots 2 and 6 are hidden for every result.
        if (result.CyclingResult.Recommendation != null)
        {
            CyclingRecommendation recommendation = result.CyclingResult.Recommendation;
            recommendations_GO[0].SetActive(recommendation.SaddleHeight != null || recommendation.SaddleSetback != null || recommendation.SaddleTilt != null);
            // QFactor, CleatPositionY and CleatRotation are read with no null checks, so each must
            // exist even when both of its sides are null. The same holds for CleatWedge below.
            recommendations_GO[1].SetActive(recommendation.QFactor.Right != null || recommendation.QFactor.Left != null || recommendation.CleatPositionY.Right != null || recommendation.CleatPositionY.Left != null || recommendation.CleatRotation.Right != null || recommendation.CleatRotation.Left != null);
            recommendations_GO[2].SetActive(false);
            recommendations_GO[3].SetActive(recommendation.CrankLength != null);
            recommendations_GO[4].SetActive(recommendation.Insoles != null);
            recommendations_GO[5].SetActive(recommendation.CleatWedge.Left != null || recommendation.CleatWedge.Right != null);
            recommendations_GO[6].SetActive(false);
        } else
        {
            for (int i = 0; i < recommendations_GO.Length; i++)
            {
                recommendations_GO[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Adds one comparison row and colours each value against the benchmark. The first row added
    /// after a clear becomes the benchmark, so its own cells compare equal and come out WHITE.
    /// </summary>
    private void AddMultiTrialItem(SingleTrialResult result)
    {
        if (benchMarkResult == null)
        {
            benchMarkResult = result;
        }
        // The row is named with the trial number. The Compare handler and the rename coroutine
        // both rely on that name.
        GameObject item = Instantiate(singleTrialDataItem_Prefab, multiTrialDataContent_GO.transform);
        singleTrialDataItems_GO.Add(item);
        item.name = result.CyclingResult.Trial.ToString();
        Transform itemTransform = item.transform;
        itemTransform.Find("Trial").GetComponentInChildren<Text>().text = "Trial " + result.CyclingResult.Trial;
        itemTransform.Find("Data/TrialName").GetComponentInChildren<Text>().text = result.CyclingResult.TrialName;
        itemTransform.Find("Data/Time").GetComponentInChildren<Text>().text = result.CyclingResult.StartTime;
        itemTransform.Find("Data/SideHeader/LeftText").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Left");
        itemTransform.Find("Data/SideHeader/RightText").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Right");
        // A missing side leaves the prefab's cells as they are, with no dash fallback. When a side
        // is present, the same benchmark fields are read without checks, so the benchmark must
        // carry every value this row shows.
        if (result.CyclingResult.Stability != null && result.CyclingResult.Stability.RightShank != null)
        {
            itemTransform.Find("Data/ShankStability/Right").GetComponentInChildren<Text>().text = result.CyclingResult.Stability.RightShank + " %";
            // For stability, higher is better. Example: benchmark 80 and row 85 give GREEN; a row
            // of 75 gives RED; a row of 80 gives WHITE.
            itemTransform.Find("Data/ShankStability/Right").GetComponentInChildren<Text>().color = Convert.ToDouble(result.CyclingResult.Stability.RightShank) > Convert.ToDouble(benchMarkResult.CyclingResult.Stability.RightShank) ? GREEN : Convert.ToDouble(result.CyclingResult.Stability.RightShank) < Convert.ToDouble(benchMarkResult.CyclingResult.Stability.RightShank) ? RED : WHITE;
            itemTransform.Find("Data/ShankAverageAngle/Right").GetComponentInChildren<Text>().text = result.CyclingResult.SwayAngle.RightShank.AverageAngle + " °";
            // For angles, the absolute values are compared and the smaller one is better. Example:
            // benchmark -4 and row 3 give |3| < |-4|, so the cell is GREEN.
            itemTransform.Find("Data/ShankAverageAngle/Right").GetComponentInChildren<Text>().color = Math.Abs(Convert.ToDouble(result.CyclingResult.SwayAngle.RightShank.AverageAngle)) < Math.Abs(Convert.ToDouble(benchMarkResult.CyclingResult.SwayAngle.RightShank.AverageAngle)) ? GREEN : Math.Abs(Convert.ToDouble(result.CyclingResult.SwayAngle.RightShank.AverageAngle)) > Math.Abs(Convert.ToDouble(benchMarkResult.CyclingResult.SwayAngle.RightShank.AverageAngle)) ? RED : WHITE;
            itemTransform.Find("Data/ShankLateralMaxAngle/Right").GetComponentInChildren<Text>().text = result.CyclingResult.SwayAngle.RightShank.MaxAngle + " °";
            itemTransform.Find("Data/ShankLateralMaxAngle/Right").GetComponentInChildren<Text>().color = Math.Abs(Convert.ToDouble(result.CyclingResult.SwayAngle.RightShank.MaxAngle)) < Math.Abs(Convert.ToDouble(benchMarkResult.CyclingResult.SwayAngle.RightShank.MaxAngle)) ? GREEN : Math.Abs(Convert.ToDouble(result.CyclingResult.SwayAngle.RightShank.MaxAngle)) > Math.Abs(Convert.ToDouble(benchMarkResult.CyclingResult.SwayAngle.RightShank.MaxAngle)) ? RED : WHITE;
            itemTransform.Find("Data/ShankMedialMaxAngle/Right").GetComponentInChildren<Text>().text = result.CyclingResult.SwayAngle.RightShank.MinAngle + " °";
            itemTransform.Find("Data/ShankMedialMaxAngle/Right").GetComponentInChildren<Text>().color = Math.Abs(Convert.ToDouble(result.CyclingResult.SwayAngle.RightShank.MinAngle)) < Math.Abs(Convert.ToDouble(benchMarkResult.CyclingResult.SwayAngle.RightShank.MinAngle)) ? GREEN : Math.Abs(Convert.ToDouble(result.CyclingResult.SwayAngle.RightShank.MinAngle)) > Math.Abs(Convert.ToDouble(benchMarkResult.CyclingResult.SwayAngle.RightShank.MinAngle)) ? RED : WHITE;
            itemTransform.Find("Data/PowerBalance/Right/PhaseTextGroup/Phase1Text").GetComponent<Text>().text = result.CyclingResult.PowerBalance.RightShank.Phase1 + " %";
            // For power balance, distance from 50 is compared as an integer, and closer is better.
            // Example: benchmark 46 and row 52 give |52-50| = 2 against |46-50| = 4, so the cell
            // is GREEN.
            itemTransform.Find("Data/PowerBalance/Right/PhaseTextGroup/Phase1Text").GetComponent<Text>().color = Math.Abs(Convert.ToInt32(result.CyclingResult.PowerBalance.RightShank.Phase1) - 50) < Math.Abs(Convert.ToInt32(benchMarkResult.CyclingResult.PowerBalance.RightShank.Phase1) - 50) ? GREEN : Math.Abs(Convert.ToInt32(result.CyclingResult.PowerBalance.RightShank.Phase1) - 50) > Math.Abs(Convert.ToInt32(benchMarkResult.CyclingResult.PowerBalance.RightShank.Phase1) - 50) ? RED : WHITE;
            itemTransform.Find("Data/PowerBalance/Right/PhaseTextGroup/Phase2Text").GetComponent<Text>().text = result.CyclingResult.PowerBalance.RightShank.Phase2 + " %";
            itemTransform.Find("Data/PowerBalance/Right/PhaseTextGroup/Phase2Text").GetComponent<Text>().color = Math.Abs(Convert.ToInt32(result.CyclingResult.PowerBalance.RightShank.Phase2) - 50) < Math.Abs(Convert.ToInt32(benchMarkResult.CyclingResult.PowerBalance.RightShank.Phase2) - 50) ? GREEN : Math.Abs(Convert.ToInt32(result.CyclingResult.PowerBalance.RightShank.Phase2) - 50) > Math.Abs(Convert.ToInt32(benchMarkResult.CyclingResult.PowerBalance.RightShank.Phase2) - 50) ? RED : WHITE;
            itemTransform.Find("Data/PowerBalance/Right/PhaseTextGroup/Phase3Text").GetComponent<Text>().text = result.CyclingResult.PowerBalance.RightShank.Phase3 + " %";
            itemTransform.Find("Data/PowerBalance/Right/PhaseTextGroup/Phase3Text").GetComponent<Text>().color = Math.Abs(Convert.ToInt32(result.CyclingResult.PowerBalance.RightShank.Phase3) - 50) < Math.Abs(Convert.ToInt32(benchMarkResult.CyclingResult.PowerBalance.RightShank.Phase3) - 50) ? GREEN : Math.Abs(Convert.ToInt32(result.CyclingResult.PowerBalance.RightShank.Phase3) - 50) > Math.Abs(Convert.ToInt32(benchMarkResult.CyclingResult.PowerBalance.RightShank.Phase3) - 50) ? RED : WHITE;
            itemTransform.Find("Data/PowerBalance/Right/PhaseTextGroup/Phase4Text").GetComponent<Text>().text = result.CyclingResult.PowerBalance.RightShank.Phase4 + " %";
            itemTransform.Find("Data/PowerBalance/Right/PhaseTextGroup/Phase4Text").GetComponent<Text>().color = Math.Abs(Convert.ToInt32(result.CyclingResult.PowerBalance.RightShank.Phase4) - 50) < Math.Abs(Convert.ToInt32(benchMarkResult.CyclingResult.PowerBalance.RightShank.Phase4) - 50) ? GREEN : Math.Abs(Convert.ToInt32(result.CyclingResult.PowerBalance.RightShank.Phase4) - 50) > Math.Abs(Convert.ToInt32(benchMarkResult.CyclingResult.PowerBalance.RightShank.Phase4) - 50) ? RED : WHITE;
        }
        // The left-shank cells follow the same three colour rules as the right-shank cells above.
        if (result.CyclingResult.Stability != null && result.CyclingResult.Stability.LeftShank != null)
        {
            itemTransform.Find("Data/ShankStability/Left").GetComponentInChildren<Text>().text = result.CyclingResult.Stability.LeftShank + " %";
            itemTransform.Find("Data/ShankStability/Left").GetComponentInChildren<Text>().color = Convert.ToDouble(result.CyclingResult.Stability.LeftShank) > Convert.ToDouble(benchMarkResult.CyclingResult.Stability.LeftShank) ? GREEN : Convert.ToDouble(result.CyclingResult.Stability.LeftShank) < Convert.ToDouble(benchMarkResult.CyclingResult.Stability.LeftShank) ? RED : WHITE; ;
            itemTransform.Find("Data/ShankAverageAngle/Left").GetComponentInChildren<Text>().text = result.CyclingResult.SwayAngle.LeftShank.AverageAngle + " °";
            itemTransform.Find("Data/ShankAverageAngle/Left").GetComponentInChildren<Text>().color = Math.Abs(Convert.ToDouble(result.CyclingResult.SwayAngle.LeftShank.AverageAngle)) < Math.Abs(Convert.ToDouble(benchMarkResult.CyclingResult.SwayAngle.LeftShank.AverageAngle)) ? GREEN : Math.Abs(Convert.ToDouble(result.CyclingResult.SwayAngle.LeftShank.AverageAngle)) > Math.Abs(Convert.ToDouble(benchMarkResult.CyclingResult.SwayAngle.LeftShank.AverageAngle)) ? RED : WHITE;
            itemTransform.Find("Data/ShankLateralMaxAngle/Left").GetComponentInChildren<Text>().text = result.CyclingResult.SwayAngle.LeftShank.MaxAngle + " °";
            itemTransform.Find("Data/ShankLateralMaxAngle/Left").GetComponentInChildren<Text>().color = Math.Abs(Convert.ToDouble(result.CyclingResult.SwayAngle.LeftShank.MaxAngle)) < Math.Abs(Convert.ToDouble(benchMarkResult.CyclingResult.SwayAngle.LeftShank.MaxAngle)) ? GREEN : Math.Abs(Convert.ToDouble(result.CyclingResult.SwayAngle.LeftShank.MaxAngle)) > Math.Abs(Convert.ToDouble(benchMarkResult.CyclingResult.SwayAngle.LeftShank.MaxAngle)) ? RED : WHITE;
            itemTransform.Find("Data/ShankMedialMaxAngle/Left").GetComponentInChildren<Text>().text = result.CyclingResult.SwayAngle.LeftShank.MinAngle + " °";
            itemTransform.Find("Data/ShankMedialMaxAngle/Left").GetComponentInChildren<Text>().color = Math.Abs(Convert.ToDouble(result.CyclingResult.SwayAngle.LeftShank.MinAngle)) < Math.Abs(Convert.ToDouble(benchMarkResult.CyclingResult.SwayAngle.LeftShank.MinAngle)) ? GREEN : Math.Abs(Convert.ToDouble(result.CyclingResult.SwayAngle.LeftShank.MinAngle)) > Math.Abs(Convert.ToDouble(benchMarkResult.CyclingResult.SwayAngle.LeftShank.MinAngle)) ? RED :WHITE;
            itemTransform.Find("Data/PowerBalance/Left/PhaseTextGroup/Phase1Text").GetComponent<Text>().text = result.CyclingResult.PowerBalance.LeftShank.Phase1 + " %";
            itemTransform.Find("Data/PowerBalance/Left/PhaseTextGroup/Phase1Text").GetComponent<Text>().color = Math.Abs(Convert.ToInt32(result.CyclingResult.PowerBalance.LeftShank.Phase1) - 50) < Math.Abs(Convert.ToInt32(benchMarkResult.CyclingResult.PowerBalance.LeftShank.Phase1) - 50) ? GREEN : Math.Abs(Convert.ToInt32(result.CyclingResult.PowerBalance.LeftShank.Phase1) - 50) > Math.Abs(Convert.ToInt32(benchMarkResult.CyclingResult.PowerBalance.LeftShank.Phase1) - 50) ? RED : WHITE;
            itemTransform.Find("Data/PowerBalance/Left/PhaseTextGroup/Phase2Text").GetComponent<Text>().text = result.CyclingResult.PowerBalance.LeftShank.Phase2 + " %";
            itemTransform.Find("Data/PowerBalance/Left/PhaseTextGroup/Phase2Text").GetComponent<Text>().color = Math.Abs(Convert.ToInt32(result.CyclingResult.PowerBalance.LeftShank.Phase2) - 50) < Math.Abs(Convert.ToInt32(benchMarkResult.CyclingResult.PowerBalance.LeftShank.Phase2) - 50) ? GREEN : Math.Abs(Convert.ToInt32(result.CyclingResult.PowerBalance.LeftShank.Phase2) - 50) > Math.Abs(Convert.ToInt32(benchMarkResult.CyclingResult.PowerBalance.LeftShank.Phase2) - 50) ? RED : WHITE;
            itemTransform.Find("Data/PowerBalance/Left/PhaseTextGroup/Phase3Text").GetComponent<Text>().text = result.CyclingResult.PowerBalance.LeftShank.Phase3 + " %";
            itemTransform.Find("Data/PowerBalance/Left/PhaseTextGroup/Phase3Text").GetComponent<Text>().color = Math.Abs(Convert.ToInt32(result.CyclingResult.PowerBalance.LeftShank.Phase3) - 50) < Math.Abs(Convert.ToInt32(benchMarkResult.CyclingResult.PowerBalance.LeftShank.Phase3) - 50) ? GREEN : Math.Abs(Convert.ToInt32(result.CyclingResult.PowerBalance.LeftShank.Phase3) - 50) > Math.Abs(Convert.ToInt32(benchMarkResult.CyclingResult.PowerBalance.LeftShank.Phase3) - 50) ? RED : WHITE;
            itemTransform.Find("Data/PowerBalance/Left/PhaseTextGroup/Phase4Text").GetComponent<Text>().text = result.CyclingResult.PowerBalance.LeftShank.Phase4 + " %";
            itemTransform.Find("Data/PowerBalance/Left/PhaseTextGroup/Phase4Text").GetComponent<Text>().color = Math.Abs(Convert.ToInt32(result.CyclingResult.PowerBalance.LeftShank.Phase4) - 50) < Math.Abs(Convert.ToInt32(benchMarkResult.CyclingResult.PowerBalance.LeftShank.Phase4) - 50) ? GREEN : Math.Abs(Convert.ToInt32(result.CyclingResult.PowerBalance.LeftShank.Phase4) - 50) > Math.Abs(Convert.ToInt32(benchMarkResult.CyclingResult.PowerBalance.LeftShank.Phase4) - 50) ? RED : WHITE;
        }
        // Pelvic stability uses the higher-is-better rule. If this row has no pelvic stability,
        // the cell keeps its prefab text.
        if (result.CyclingResult.Stability != null && result.CyclingResult.Stability.Pelvic != null)
        {
            itemTransform.Find("Data/PelvicStability").GetComponentInChildren<Text>().text = result.CyclingResult.Stability.Pelvic + " %";
            itemTransform.Find("Data/PelvicStability").GetComponentInChildren<Text>().color = Convert.ToDouble(result.CyclingResult.Stability.Pelvic) > Convert.ToDouble(benchMarkResult.CyclingResult.Stability.Pelvic) ? GREEN : Convert.ToDouble(result.CyclingResult.Stability.Pelvic) < Convert.ToDouble(benchMarkResult.CyclingResult.Stability.Pelvic) ? RED : WHITE;
        }
        // Pelvic angles use the smaller-absolute-value rule. As in the single-trial table, the
        // right maximum cell takes MinAngle and the left maximum cell takes MaxAngle.
        if (result.CyclingResult.SwayAngle != null && result.CyclingResult.SwayAngle.Pelvic != null)
        {
            if (result.CyclingResult.SwayAngle.Pelvic.AverageAngle != null)
            {
                itemTransform.Find("Data/PelvicAverageAngle").GetComponentInChildren<Text>().text = result.CyclingResult.SwayAngle.Pelvic.AverageAngle + " °";
                itemTransform.Find("Data/PelvicAverageAngle").GetComponentInChildren<Text>().color = Math.Abs(Convert.ToDouble(result.CyclingResult.SwayAngle.Pelvic.AverageAngle)) < Math.Abs(Convert.ToDouble(benchMarkResult.CyclingResult.SwayAngle.Pelvic.AverageAngle)) ? GREEN : Math.Abs(Convert.ToDouble(result.CyclingResult.SwayAngle.Pelvic.AverageAngle)) > Math.Abs(Convert.ToDouble(benchMarkResult.CyclingResult.SwayAngle.Pelvic.AverageAngle)) ? RED : WHITE;
            }
            itemTransform.Find("Data/PelvicMaxRightAngle").GetComponentInChildren<Text>().text = result.CyclingResult.SwayAngle.Pelvic.MinAngle + " °";
            itemTransform.Find("Data/PelvicMaxRightAngle").GetComponentInChildren<Text>().color = Math.Abs(Convert.ToDouble(result.CyclingResult.SwayAngle.Pelvic.MinAngle)) < Math.Abs(Convert.ToDouble(benchMarkResult.CyclingResult.SwayAngle.Pelvic.MinAngle)) ? GREEN : Math.Abs(Convert.ToDouble(result.CyclingResult.SwayAngle.Pelvic.MinAngle)) > Math.Abs(Convert.ToDouble(benchMarkResult.CyclingResult.SwayAngle.Pelvic.MinAngle)) ? RED : WHITE;
            itemTransform.Find("Data/PelvicMaxLeftAngle").GetComponentInChildren<Text>().text = result.CyclingResult.SwayAngle.Pelvic.MaxAngle + " °";
            itemTransform.Find("Data/PelvicMaxLeftAngle").GetComponentInChildren<Text>().color = Math.Abs(Convert.ToDouble(result.CyclingResult.SwayAngle.Pelvic.MaxAngle)) < Math.Abs(Convert.ToDouble(benchMarkResult.CyclingResult.SwayAngle.Pelvic.MaxAngle)) ? GREEN : Math.Abs(Convert.ToDouble(result.CyclingResult.SwayAngle.Pelvic.MaxAngle)) > Math.Abs(Convert.ToDouble(benchMarkResult.CyclingResult.SwayAngle.Pelvic.MaxAngle)) ? RED : WHITE;
        }
    }

    /// <summary>
    /// Resets the single-trial table to placeholders and drops the name field's end-edit handler.
    /// The name field stays active, and the recommendation slots keep whatever state they had.
    /// </summary>
    private void ClearSingleTrialPanel()
    {
        trial_Text.text = SingletonWithMono<LanguageManager>.Instance.GetText("Trial");
        trialName_IF.SetTextWithoutNotify(string.Empty);
        trialName_IF.onEndEdit.RemoveAllListeners();
        time_Text.text = string.Empty;
        Transform singleTrialData_Transform = singleTrialData_GO.transform;
        singleTrialData_Transform.Find("ShankStability/Right").GetComponentInChildren<Text>().text = "- %";
        singleTrialData_Transform.Find("ShankAverageAngle/Right").GetComponentInChildren<Text>().text = "- °";
        singleTrialData_Transform.Find("ShankLateralMaxAngle/Right").GetComponentInChildren<Text>().text = "- °";
        singleTrialData_Transform.Find("ShankMedialMaxAngle/Right").GetComponentInChildren<Text>().text = "- °";
        singleTrialData_Transform.Find("PowerBalance/Right/PhaseTextGroup/Phase1Text").GetComponent<Text>().text = "- %";
        singleTrialData_Transform.Find("PowerBalance/Right/PhaseTextGroup/Phase2Text").GetComponent<Text>().text = "- %";
        singleTrialData_Transform.Find("PowerBalance/Right/PhaseTextGroup/Phase3Text").GetComponent<Text>().text = "- %";
        singleTrialData_Transform.Find("PowerBalance/Right/PhaseTextGroup/Phase4Text").GetComponent<Text>().text = "- %";
        singleTrialData_Transform.Find("ShankStability/Left").GetComponentInChildren<Text>().text = "- %";
        singleTrialData_Transform.Find("ShankAverageAngle/Left").GetComponentInChildren<Text>().text = "- °";
        singleTrialData_Transform.Find("ShankLateralMaxAngle/Left").GetComponentInChildren<Text>().text = "- °";
        singleTrialData_Transform.Find("ShankMedialMaxAngle/Left").GetComponentInChildren<Text>().text = "- °";
        singleTrialData_Transform.Find("PowerBalance/Left/PhaseTextGroup/Phase1Text").GetComponent<Text>().text = "- %";
        singleTrialData_Transform.Find("PowerBalance/Left/PhaseTextGroup/Phase2Text").GetComponent<Text>().text = "- %";
        singleTrialData_Transform.Find("PowerBalance/Left/PhaseTextGroup/Phase3Text").GetComponent<Text>().text = "- %";
        singleTrialData_Transform.Find("PowerBalance/Left/PhaseTextGroup/Phase4Text").GetComponent<Text>().text = "- %";
        singleTrialData_Transform.Find("PelvicStability").GetComponentInChildren<Text>().text = "- %";
        singleTrialData_Transform.Find("PelvicAverageAngle").GetComponentInChildren<Text>().text = "- °";
        singleTrialData_Transform.Find("PelvicMaxRightAngle").GetComponentInChildren<Text>().text = "- °";
        singleTrialData_Transform.Find("PelvicMaxLeftAngle").GetComponentInChildren<Text>().text = "- °";
    }

    /// <summary>
    /// Forgets the benchmark so the next added row becomes the new one, then destroys every row.
    /// Destroy is deferred to the end of the frame, so the index loop reaches every child.
    /// </summary>
    private void ClearMultiTrialPanel()
    {
        benchMarkResult = null;
        singleTrialDataItems_GO.Clear();
        for (int i = 0; i < multiTrialDataContent_GO.transform.childCount; i++)
        {
            Destroy(multiTrialDataContent_GO.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Saves a trial's new name to the server and, on success, copies it into the stored result,
    /// the side-list row and any comparison row. On failure it shows the server's message under the
    /// field.
    /// </summary>
    private IEnumerator UpdateTrialNameCoroutine(InputField inputField, string activityId, int trial, string trialName)
    {
        // Waits one frame before doing any work.
        yield return 0;
        // An unchanged name ends the coroutine without a request. The trial must still be in
        // `results`, because the match found here is read without a null check.
        if (trialName == results.Find(result => result.CyclingResult.Trial == trial).CyclingResult.TrialName)
        {
            yield break;
        }
        // The field is locked while the request is in flight and unlocked after either outcome.
        inputField.interactable = false;
        Task<BaseStatusMessage> task = HttpTool.UpdateTrialName(activityId, trial, trialName);
        // WaitUntil checks the task once per frame, so by the time task.Result is read the task
        // has completed and the read does not block the main thread.
        yield return new WaitUntil(() => task.IsCompleted);
        BaseStatusMessage statusMessage = task.Result;
        // A Success value of 1 counts as success; any other value shows the server message in the
        // field's LogText child.
        if (statusMessage.Success == 1)
        {
            inputField.transform.Find("LogText").GetComponent<Text>().text = string.Empty;
            results.Find(result => result.CyclingResult.Trial == trial).CyclingResult.TrialName = trialName;
            // Side-list rows exist for every stored trial, so the name is looked up directly.
            // Comparison rows exist only for compared trials, so that row is checked with Any
            // before it is updated.
            trialListItems_GO.Find(go => go.name == trial.ToString()).transform.Find("TrialName").GetComponent<Text>().text = trialName;
            if (singleTrialDataItems_GO.Any(go => go.name == trial.ToString()))
            {
                singleTrialDataItems_GO.Find(go => go.name == trial.ToString()).transform.Find("Data/TrialName").GetComponentInChildren<Text>().text = trialName;
            }
        } else
        {
            inputField.transform.Find("LogText").GetComponent<Text>().text = statusMessage.Message;
        }
        inputField.interactable = true;
    }

    /// <summary>
    /// Adds one trial's serie to both shank charts, with the right list on chart 0 and the left
    /// list on chart 1, plus an optional dashed baseline on each. Y values come from the current
    /// trajectory mode, and each list needs at least two points because index 1 is read to close
    /// the loop.
    /// </summary>
    private void AddShankTrajectory(int trial, List<TrajectoryPoints> rightShankTrajectory, List<TrajectoryPoints> leftShankTrajectory, CustomBaseLIne customBaseLine)
    {
        // The serie name is the localised "Trial" text followed by the number. The legend click
        // handler uses this name to find the matching baseline.
        string serieName = SingletonWithMono<LanguageManager>.Instance.GetText("Trial") + trial;
        // The trial number must be at least 1. For trial 0, C# gives (0 - 1) % 10 = -1, which is
        // not a valid colour index.
        Color color = colors[(trial - 1) % 10];
        for (int i = 0; i < 2; i++)
        {
            LineChart chart = shankTrajectoryChart_GO[i].GetComponentInChildren<LineChart>();

            Line serie = chart.AddSerie<Line>(serieName);
            Legend legend = chart.GetChartComponent<Legend>();

            List<TrajectoryPoints> trajectory;
            if (i == 0)
            {
                trajectory = rightShankTrajectory;
            }
            else
            {
                trajectory = leftShankTrajectory;
            }
            // Only odd indices are plotted, which halves the point count. Because TDC_ANGLE (45)
            // and BDC_ANGLE (225) are odd, those points are still reached and marked.
            for (int j = 1; j < trajectory.Count; j += 2)
            {
                // Angle mode plots the stored Y. Position mode computes Y from the index alone as
                // (cos((j-45)°)+1)*90-180: j=45 gives 2*90-180 = 0, and j=225 gives 0*90-180 =
                // -180.
                double y = currentTrajectoryMode == TrajectoryMode.Angle ? trajectory[j].Y : (Math.Cos((j - 45) * Math.PI / 180) + 1) * 90 - 180;
                SerieData data = chart.AddData(serieName, trajectory[j].X, y);
                // Only the points at TDC_ANGLE and BDC_ANGLE get their own symbol: an arrow and an
                // empty circle, both size 10.
                if(j == TDC_ANGLE || j == BDC_ANGLE)
                {
                    SymbolStyle symbolStyle = data.EnsureComponent<SerieSymbol>();
                    if (j == TDC_ANGLE)
                    {
                        symbolStyle.type = SymbolType.Arrow;
                    } else
                    {
                        symbolStyle.type = SymbolType.EmptyCircle;
                    }
                    symbolStyle.size = 10;
                }
            }
            // Repeats the index-1 point at the end so the drawn path closes back to its first
            // point. In position mode its Y is cos(-44°)+1 times 90 minus 180.
            double lastY = currentTrajectoryMode == TrajectoryMode.Angle ? trajectory[1].Y : (Math.Cos((1 - 45) * Math.PI / 180) + 1) * 90 - 180;
            chart.AddData(serieName, trajectory[1].X, lastY);
            // Series-wide symbols are small empty arrows placed at data indices 67, 157, 247 and
            // so on. The per-point symbols set above apply only at the TDC and BDC points.
            serie.symbol.type = SymbolType.EmptyArrow;
            serie.symbol.size = 7;
            serie.symbol.startIndex = 67;
            serie.symbol.interval = 90;
            serie.lineStyle.color = color;
            serie.animation.enable = false;
            serie.symbol.show = true;
            // The data serie gets a legend entry and its colour; colours are appended in the order
            // series are added.
            legend.data.Add(serieName);
            legend.colors.Add(color);
            legend.show = true;
            // The dashed baseline serie carries the trial's colour but no legend entry of its own.
            // The legend click handler shows or hides it together with the trial's entry.
            if (i == 0)
            {
                if (customBaseLine.HasPoint(customBaseLine.RightShank))
                {
                    string baselineSerieName = serieName + CUSTOM_BASELINE_SERIE_NAME;
                    Line lineRight = chart.AddSerie<Line>(baselineSerieName);
                    lineRight.symbol.show = false;
                    lineRight.clip = true;
                    lineRight.lineStyle.type = LineStyle.Type.Dashed;
                    lineRight.lineStyle.color = color;
                    lineRight.animation.enable = false;
                    if (currentTrajectoryMode == TrajectoryMode.Position)
                    {
                        // In position mode the baseline is a vertical line at x = BdcRoll,
                        // spanning the full position axis from 20 down to -200.
                        double x = (double)customBaseLine.RightShank.BdcRoll;
                        double x2 = (double)customBaseLine.RightShank.BdcRoll;
                        chart.AddData(baselineSerieName, x, SHANK_CHART_POSITION_MAX_Y);
                        chart.AddData(baselineSerieName, x2, SHANK_CHART_POSITION_MIN_Y);
                    } else
                    {
                        // Angle-mode baseline: the straight line through (TdcPitch, TdcRoll) and
                        // (BdcPitch, BdcRoll), evaluated at the angle axis limits SHANK_CHART_ANGLE_MAX_Y
                        // and _MIN_Y (60 and -20) to get the roll x at the top and bottom of the axis.
                        // BdcPitch must differ from TdcPitch. Example: TDC (pitch 40, roll 2) and BDC
                        // (pitch 0, roll 6) give x = 2+(20)(4)/(-40) = 0 at 60, and x = 2+(-60)(4)/(-40)
                        // = 8 at -20.
                        double x = (double)customBaseLine.RightShank.TdcRoll + (SHANK_CHART_ANGLE_MAX_Y - (double)customBaseLine.RightShank.TdcPitch) * ((double)customBaseLine.RightShank.BdcRoll - (double)customBaseLine.RightShank.TdcRoll) / ((double)customBaseLine.RightShank.BdcPitch - (double)customBaseLine.RightShank.TdcPitch);
                        double x2 = (double)customBaseLine.RightShank.TdcRoll + (SHANK_CHART_ANGLE_MIN_Y - (double)customBaseLine.RightShank.TdcPitch) * ((double)customBaseLine.RightShank.BdcRoll - (double)customBaseLine.RightShank.TdcRoll) / ((double)customBaseLine.RightShank.BdcPitch - (double)customBaseLine.RightShank.TdcPitch);
                        chart.AddData(baselineSerieName, x, SHANK_CHART_ANGLE_MAX_Y);
                        chart.AddData(baselineSerieName, x2, SHANK_CHART_ANGLE_MIN_Y);
                    }
                    // A transparent colour is added for the baseline serie, keeping one colour
                    // entry per added serie.
                    legend.colors.Add(TRANSPARENT_BLACK);
                }
            }
            else
            {
                // The left chart's baseline is built the same way from LeftShank and is added only
                // to chart 1.
                if (customBaseLine.HasPoint(customBaseLine.LeftShank))
                {
                    string baselineSerieName = serieName + CUSTOM_BASELINE_SERIE_NAME;
                    Line lineLeft = chart.AddSerie<Line>(baselineSerieName);
                    lineLeft.symbol.show = false;
                    lineLeft.clip = true;
                    lineLeft.lineStyle.type = LineStyle.Type.Dashed;
                    lineLeft.lineStyle.color = color;
                    lineLeft.animation.enable = false;
                    if (currentTrajectoryMode == TrajectoryMode.Position)
                    {
                        double x = (double)customBaseLine.LeftShank.BdcRoll;
                        double x2 = (double)customBaseLine.LeftShank.BdcRoll;
                        chart.AddData(baselineSerieName, x, SHANK_CHART_POSITION_MAX_Y);
                        chart.AddData(baselineSerieName, x2, SHANK_CHART_POSITION_MIN_Y);
                    } else
                    {
                        // Same interpolation as the right-leg baseline, using the left shank values.
                        double x = (double)customBaseLine.LeftShank.TdcRoll + (SHANK_CHART_ANGLE_MAX_Y - (double)customBaseLine.LeftShank.TdcPitch) * ((double)customBaseLine.LeftShank.BdcRoll - (double)customBaseLine.LeftShank.TdcRoll) / ((double)customBaseLine.LeftShank.BdcPitch - (double)customBaseLine.LeftShank.TdcPitch);
                        double x2 = (double)customBaseLine.LeftShank.TdcRoll + (SHANK_CHART_ANGLE_MIN_Y - (double)customBaseLine.LeftShank.TdcPitch) * ((double)customBaseLine.LeftShank.BdcRoll - (double)customBaseLine.LeftShank.TdcRoll) / ((double)customBaseLine.LeftShank.BdcPitch - (double)customBaseLine.LeftShank.TdcPitch);
                        chart.AddData(baselineSerieName, x, SHANK_CHART_ANGLE_MAX_Y);
                        chart.AddData(baselineSerieName, x2, SHANK_CHART_ANGLE_MIN_Y);
                    }
                    legend.colors.Add(TRANSPARENT_BLACK);
                }
            }
        }
    }

    /// <summary>
    /// Adds one trial to both pelvic charts: a line chart of negated Y against X, and a polar
    /// outline built from the range of X. Both charts are filled every time, even though only one
    /// is visible at a time.
    /// </summary>
    private void AddPelvicTrajectory(int trial, List<TrajectoryPoints> trajectory)
    {
        string serieName = SingletonWithMono<LanguageManager>.Instance.GetText("Trial") + trial;
        Color color = colors[(trial - 1) % 10];
        {
            LineChart chart = pelvicAngleTrajectoryChart_GO.GetComponentInChildren<LineChart>();

            Line serie = chart.AddSerie<Line>(serieName);
            Legend legend = chart.GetChartComponent<Legend>();
            YAxis yAxis = chart.GetChartComponent<YAxis>();

            for (int j = 1; j < trajectory.Count; j += 2)
            {
                // Y is negated before plotting. TDC gets an empty square and BDC an empty
                // triangle, and only odd indices are plotted, as in the shank charts.
                SerieData data = chart.AddData(serieName, trajectory[j].X, trajectory[j].Y * (-1));
                if (j == TDC_ANGLE || j == BDC_ANGLE)
                {
                    SymbolStyle symbolStyle = data.EnsureComponent<SerieSymbol>();
                    if (j == TDC_ANGLE)
                    {
                        symbolStyle.type = SymbolType.EmptyRect;
                    } else
                    {
                        symbolStyle.type = SymbolType.EmptyTriangle;
                    }
                    symbolStyle.size = 10;
                }
            }
            // The index-1 point is repeated to close the path, so at least two points are needed.
            chart.AddData(serieName, trajectory[1].X, trajectory[1].Y * (-1));

            // Each chart keeps its first serie, so a count above 2 means an earlier trial's serie
            // is already there. In that case the axis only grows to fit; for the first trial it is
            // set to fit exactly, with a margin of 5 on each side.
            if (chart.series.Count > 2)
            {
                int maxY = (int)trajectory.Max(point => point.Y * (-1));
                int minY = (int)trajectory.Min(point => point.Y * (-1));
                yAxis.max = maxY + 5 > yAxis.max ? maxY + 5 : yAxis.max;
                yAxis.min = minY - 5 < yAxis.min ? minY - 5 : yAxis.min;
            } else
            {
                // Example: negated Y values from -4.2 to 3.6 truncate to -4 and 3 under the int
                // cast, giving an axis from -9 to 8.
                yAxis.max = (int)trajectory.Max(point => point.Y * (-1)) + 5;
                yAxis.min = (int)trajectory.Min(point => point.Y * (-1)) - 5;
            }
            serie.symbol.show = false;
            serie.lineStyle.color = color;
            serie.animation.enable = false;
            legend.data.Add(serieName);
            legend.colors.Add(color);
            legend.show = true;
        }
        {
            // The polar outline is a closed four-sided shape: the first value is fixed at 2.5, and
            // the second value takes -maxRight, -minRight, the same two shifted by -180, and
            // -maxRight again to close it.
            PolarChart chart = pelvicPositionTrajectoryChart_GO.GetComponentInChildren<PolarChart>();

            Line serie = chart.AddSerie<Line>(serieName);
            Legend legend = chart.GetChartComponent<Legend>();
            // Example: X from -3 to 5 gives maxRight = 10 and minRight = -6, so the second values
            // are -10, 6, -174, -190 and -10.
            double maxRight = trajectory.Max(p => p.X) * 2;
            double minRight = trajectory.Min(p => p.X) * 2;
            chart.AddData(serieName, 2.5, -maxRight);
            chart.AddData(serieName, 2.5, -minRight);
            chart.AddData(serieName, 2.5, -minRight - 180);
            chart.AddData(serieName, 2.5, -maxRight - 180);
            chart.AddData(serieName, 2.5, -maxRight);
            serie.coordSystem = "PolarCoord";
            serie.symbol.show = false;
            serie.lineStyle.color = color;
            serie.animation.enable = false;
            legend.data.Add(serieName);
            legend.colors.Add(color);
            legend.show = true;
            // The pelvis image is rotated about Z to the midpoint of the two doubled extremes,
            // which is 2 degrees in the example above. Each added trial overwrites the rotation,
            // so the last trial added decides it.
            pelvicPositionTrajectoryChart_GO.transform.Find("PelvicImage").eulerAngles = new Vector3(0, 0, (float)((maxRight + minRight) / 2));
        }
    }

    /// <summary>
    /// Sets both shank y axes for the current mode: -20 to 60 in steps of 20 with end labels shown
    /// in angle mode, and -200 to 20 in steps of 45 with end labels hidden in position mode.
    /// </summary>
    private void InitShankChartYAxis()
    {
        for (int i = 0; i < shankTrajectoryChart_GO.Length; i++)
        {
            YAxis yAxis = shankTrajectoryChart_GO[i].GetComponentInChildren<LineChart>().GetChartComponent<YAxis>();
            yAxis.interval = currentTrajectoryMode == TrajectoryMode.Angle ? 20 : 45;
            yAxis.max = currentTrajectoryMode == TrajectoryMode.Angle ? SHANK_CHART_ANGLE_MAX_Y : SHANK_CHART_POSITION_MAX_Y;
            yAxis.min = currentTrajectoryMode == TrajectoryMode.Angle ? SHANK_CHART_ANGLE_MIN_Y : SHANK_CHART_POSITION_MIN_Y;
            yAxis.axisLabel.showStartLabel = currentTrajectoryMode == TrajectoryMode.Angle;
            yAxis.axisLabel.showEndLabel = currentTrajectoryMode == TrajectoryMode.Angle;
        }
    }

    /// <summary>
    /// Empties all four trajectory charts and turns the pelvis image back to zero rotation.
    /// </summary>
    private void ClearTrajectoryChart()
    {
        for (int i = 0; i < shankTrajectoryChart_GO.Length; i++)
        {
            // Each chart keeps its first serie and loses every serie after it.
            ClearChartSeries(shankTrajectoryChart_GO[i].GetComponentInChildren<LineChart>());
        }
        ClearChartSeries(pelvicAngleTrajectoryChart_GO.GetComponentInChildren<LineChart>());
        ClearChartSeries(pelvicPositionTrajectoryChart_GO.GetComponentInChildren<PolarChart>());
        pelvicPositionTrajectoryChart_GO.transform.Find("PelvicImage").eulerAngles = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Removes every serie except the first one and resets the legend to a single transparent
    /// colour entry, which matches the kept first serie, and hides the legend.
    /// </summary>
    private void ClearChartSeries(XCharts.Runtime.BaseChart chart)
    {
        int seriesCount = chart.series.Count;
        // The loop always removes index 1, because each removal shifts the later series down. With
        // 4 series it runs 3 times and leaves only serie 0.
        for (int i = 1; i < seriesCount; i++)
        {
            chart.RemoveSerie(1);
        }
        Legend legend = chart.GetChartComponent<Legend>();
        legend.data.Clear();
        legend.colors.Clear();
        legend.colors.Add(TRANSPARENT_BLACK);
        legend.show = false;
    }

    /// <summary>
    /// Rebuilds only the shank charts for the current trajectory mode: it resets the y axes, clears
    /// the shank series, and adds every stored trial again in `results` order, so trial colours
    /// stay the same.
    /// </summary>
    public void ReDrawTrajectory()
    {
        InitShankChartYAxis();
        for (int i = 0; i < shankTrajectoryChart_GO.Length; i++)
        {
            ClearChartSeries(shankTrajectoryChart_GO[i].GetComponentInChildren<LineChart>());
        }
        for (int i = 0; i < results.Count; i++)
        {
            if(results[i].CyclingResult.Trajectory != null && results[i].CyclingResult.Trajectory.RightShank != null && results[i].CyclingResult.Trajectory.RightShank.Count != 0 && results[i].CyclingResult.Trajectory.LeftShank != null && results[i].CyclingResult.Trajectory.LeftShank.Count != 0)
            {
                // The redraw uses the mode that was just switched, and it skips the trials whose
                // shank lists AddTrial skipped. Pelvic charts are not rebuilt; only the visible
                // one changes.
                AddShankTrajectory(results[i].CyclingResult.Trial, results[i].CyclingResult.Trajectory.RightShank, results[i].CyclingResult.Trajectory.LeftShank, results[i].CyclingResult.CustomBaseLine);
            }
        }
        pelvicAngleTrajectoryChart_GO.SetActive(currentTrajectoryMode == TrajectoryMode.Angle);
        pelvicPositionTrajectoryChart_GO.SetActive(currentTrajectoryMode == TrajectoryMode.Position);
    }

    /// <summary>
    /// Rewrites every static caption from LanguageManager and then applies its font. The view-mode
    /// and angle/position button captions are set by SetViewMode and the switch handler, not here.
    /// Serie names already on the charts keep the text they were created with.
    /// </summary>
    public void UpdateLanguage()
    {
        showTrajectroyPanelBtn_GO.GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Trajectory");
        Transform singleTrialHeader_Transform = singleTrialHeader_GO.transform;
        singleTrialHeader_Transform.Find("Pelvic").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Pelvic");
        singleTrialHeader_Transform.Find("PelvicStability").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Stability");
        singleTrialHeader_Transform.Find("PelvicAverageAngle").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Average");
        singleTrialHeader_Transform.Find("PelvicRightMaxAngle").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("RightMaxAngle");
        singleTrialHeader_Transform.Find("PelvicLeftMaxAngle").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("LeftMaxAngle");
        singleTrialHeader_Transform.Find("Shank").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Knee");
        singleTrialHeader_Transform.Find("ShankStability").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Stability");
        singleTrialHeader_Transform.Find("ShankAverageAngle").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Average");
        singleTrialHeader_Transform.Find("ShankLateralMaxAngle").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("LateralMaxAngle");
        singleTrialHeader_Transform.Find("ShankMedialMaxAngle").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("MedialMaxAngle");
        singleTrialHeader_Transform.Find("PowerBalance").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("PowerBalance");
        recommendationTitle_Text.text = SingletonWithMono<LanguageManager>.Instance.GetText("Recommendation");
        // Captions follow the slot indices that SetSingleTrialPanel uses to show or hide the
        // slots.
        recommendations_GO[0].GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("AdjustSaddlePosition");
        recommendations_GO[1].GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("AdjustCleatPosition");
        recommendations_GO[2].GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("AdjustQFactor");
        recommendations_GO[3].GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("AdjustCrankLength");
        recommendations_GO[4].GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("AddInsoles");
        recommendations_GO[5].GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("AddCleatWegde");
        recommendations_GO[6].GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("AdjustFrameSize"); 
        Transform multiTrialHeaderContent_Transform = multiTrialHeaderContent_GO.transform;
        multiTrialHeaderContent_Transform.Find("Trial").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Trial");
        multiTrialHeaderContent_Transform.Find("TrialName").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("TrialName");
        multiTrialHeaderContent_Transform.Find("Time").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Time");
        multiTrialHeaderContent_Transform.Find("Pelvic").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Pelvic");
        multiTrialHeaderContent_Transform.Find("PelvicStability").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Stability");
        multiTrialHeaderContent_Transform.Find("PelvicAverageAngle").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Average");
        multiTrialHeaderContent_Transform.Find("PelvicRightMaxAngle").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("RightMaxAngle");
        multiTrialHeaderContent_Transform.Find("PelvicLeftMaxAngle").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("LeftMaxAngle");
        multiTrialHeaderContent_Transform.Find("Shank").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Knee");
        multiTrialHeaderContent_Transform.Find("ShankStability").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Stability");
        multiTrialHeaderContent_Transform.Find("ShankAverageAngle").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Average");
        multiTrialHeaderContent_Transform.Find("ShankLateralMaxAngle").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("LateralMaxAngle");
        multiTrialHeaderContent_Transform.Find("ShankMedialMaxAngle").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("MedialMaxAngle");
        multiTrialHeaderContent_Transform.Find("PowerBalance").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("PowerBalance");
        trialListSidePanelTitle_Text.text = SingletonWithMono<LanguageManager>.Instance.GetText("TrialList");
        Transform trialListSidePanelHeader_Transform = trialListSidePanelHeader_GO.transform;
        trialListSidePanelHeader_Transform.Find("Trial").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Trial");
        trialListSidePanelHeader_Transform.Find("TrialName").GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("TrialName");
        compareBtn_GO.GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Compare");
        // Chart 0 is titled right leg and chart 1 left leg, matching the lists AddShankTrajectory
        // draws on them.
        for (int i = 0; i < shankTrajectoryChart_GO.Length; i++)
        {
            Transform trajectory_Transform = shankTrajectoryChart_GO[i].transform;
            trajectory_Transform.Find("Title").GetComponent<Text>().text = i == 0 ? SingletonWithMono<LanguageManager>.Instance.GetText("RightLeg") : SingletonWithMono<LanguageManager>.Instance.GetText("LeftLeg");
            trajectory_Transform.Find("SideText/LateralText").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Lateral");
            trajectory_Transform.Find("SideText/MedialText").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Medial");
        }
        {
            Transform trajectory_Transform = pelvicAngleTrajectoryChart_GO.transform;
            trajectory_Transform.Find("Title").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Pelvic");
            trajectory_Transform.Find("SideText/RightText").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Right");
            trajectory_Transform.Find("SideText/LeftText").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Left");
        }
        {
            Transform trajectory_Transform = pelvicPositionTrajectoryChart_GO.transform;
            trajectory_Transform.Find("Title").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Pelvic");
            trajectory_Transform.Find("SideText/RightText").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Right");
            trajectory_Transform.Find("SideText/LeftText").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Left");
        }
        descriptionPanelTitle_Text.text = SingletonWithMono<LanguageManager>.Instance.GetText("Description");
        descriptionTitles_Text[0].text = SingletonWithMono<LanguageManager>.Instance.GetText("DataTable");
        dataTableDescriptions_GO[0].transform.Find("Header/Text").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("Stability");
        dataTableDescriptions_GO[0].transform.Find("Text").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("StabilityDescription");
        dataTableDescriptions_GO[1].transform.Find("Header/Text").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("PowerBalance");
        dataTableDescriptions_GO[1].transform.Find("Text").GetComponent<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("PowerBalanceDescription");
        descriptionTitles_Text[1].text = SingletonWithMono<LanguageManager>.Instance.GetText("Trajectory");
        descriptionTitles_Text[2].text = SingletonWithMono<LanguageManager>.Instance.GetText("Pelvic");
        // The first two trajectory descriptions put the right or left leg caption in front of the
        // same TDC description text.
        trajectoryDescriptions_GO[0].GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("RightLeg") + " " + SingletonWithMono<LanguageManager>.Instance.GetText("TdcDescription");
        trajectoryDescriptions_GO[1].GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("LeftLeg") + " " + SingletonWithMono<LanguageManager>.Instance.GetText("TdcDescription");
        descriptionTitles_Text[3].text = SingletonWithMono<LanguageManager>.Instance.GetText("Knee");
        trajectoryDescriptions_GO[2].GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("TdcDescription");
        trajectoryDescriptions_GO[3].GetComponentInChildren<Text>().text = SingletonWithMono<LanguageManager>.Instance.GetText("BdcDescription");
        // Fonts are applied after all the texts above are set.
        SingletonWithMono<LanguageManager>.Instance.SetFont();

        // Each chart object is passed to RefreshGameObjectWithLayoutGroup after its captions have
        // changed.
        Utilities.RefreshGameObjectWithLayoutGroup(shankTrajectoryChart_GO[0]);
        Utilities.RefreshGameObjectWithLayoutGroup(shankTrajectoryChart_GO[1]);
        Utilities.RefreshGameObjectWithLayoutGroup(pelvicAngleTrajectoryChart_GO);
        Utilities.RefreshGameObjectWithLayoutGroup(pelvicPositionTrajectoryChart_GO);
    }
}
