/*
 * Turns calibrated orientation from each of the subject's sensors into live cycling visuals: shank
 * roll/pitch line charts, pelvic rear and top tilt drawings, a pelvic pitch/yaw chart, and panels
 * with elapsed time, cadence and sway angles. Start fetches the subject and algorithm handler,
 * resets the custom baseline, creates the per-sensor sample buffers and then wires the buttons in
 * InitUI. FixedUpdate runs on every physics step: it appends a sample to that sensor's rolling
 * buffer and redraws from the buffer average. Every 50th step it also refreshes the text values.
 * The shared buffers and customBaseLine are the only state passed between these methods.
 */
using RealtimeCycling;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using XCharts.Runtime;

public class CyclingDashboardController : MonoBehaviour, LanguageInterface
{
    private static readonly float[] PLATFORM_CENTER_OFFSET_RANGE = { -15, 15 };
    private static readonly float[] TRAJECTORY_PITCH_RANGE_SHANK = { -5, 190 };
    private static readonly float[] TRAJECTORY_ROLL_RANGE_SHANK = { -25, 25 };
    private static readonly int PELVIC_TRAJECTORY_DATA_POINT = 100;
    /// <summary>
    /// Also used as the maxCache of each shank chart's trial series, so the chart keeps at most
    /// this many points.
    /// </summary>
    private static readonly int SHANK_TRAJECTORY_DATA_POINT = 100;
    /// <summary>
    /// Multiplies the averaged pelvic angle before it rotates the image and moves the trajectory
    /// points, e.g. a 5° average becomes a 9° rotation.
    /// </summary>
    private static readonly float PELVIC_TRAJECTORY_SCALE = 1.8f;
    private static readonly string TRIAL_SERIE_NAME = "Trial";
    private static readonly string CUSTOM_BASELINE_SERIE_NAME = "CustomBaseLIne";
    /// <summary>
    /// Rolling sample windows indexed by (int)MarkerSet. For the pelvis, this roll buffer holds
    /// negated euler x (pitch) and is capped at 5 samples; for shanks it holds euler x and is
    /// capped at 15.
    /// </summary>
    private List<float>[] smoothedRoll = new List<float>[CyclingAlgorithmUtil.MARKERSETCOUNT];
    private List<float>[] smoothedPitch = new List<float>[CyclingAlgorithmUtil.MARKERSETCOUNT];
    private List<float>[] smoothedYaw = new List<float>[CyclingAlgorithmUtil.MARKERSETCOUNT];
    /// <summary>
    /// Holds the roll/pitch reference values set by the custom baseline buttons and passed to the
    /// algorithm handler; InitPoint resets it in ClearCustomBaseLine.
    /// </summary>
    private CustomBaseLIne customBaseLine = new CustomBaseLIne();

    [Header("----------MainPanel-----------")]
    public GameObject mainPanel_GO;
    public Text[] mainPanelColumnTitles_Text;
    public TextMeshProUGUI[] mainPanelColumnValues_Text;
    public GameObject[] customBaseLineBtn_GO;

    [Header("----------SidePanel-----------")]
    public GameObject[] showSidePanelBtns_GO;
    public GameObject[] sidePanels_GO;
    public Text[] sidePanelRow1Titles_Text;
    public Text[] sidePanelRow2Titles_Text;
    public Text[] sidePanelRow3Titles_Text;
    public TextMeshProUGUI[] sidePanelRow1Values_Text;
    public TextMeshProUGUI[] sidePanelRow2Values_Text;
    public TextMeshProUGUI[] sidePanelRow3Values_Text;

    [Header("----------ShankTrajectory-----------")]
    public GameObject[] shankTrajectoryChart_GO = new GameObject[2];

    [Header("----------PelvicTrajectory-----------")]
    public GameObject pelvicRearView_GO;
    public GameObject pelvicRearViewImage_GO;
    public GameObject pelvicRearViewBar_GO;
    /// <summary>
    /// Pairs a line renderer with its growing point list. The list is a reference type, so adding
    /// to it through an array element changes the stored list even though the struct itself is
    /// copied on access.
    /// </summary>
    [Serializable]
    public struct TrajectoryRenderer
    {
        public UILineRenderer lineRenderer;
        public List<Vector2> points;
    }
    public TrajectoryRenderer[] pelvicTrajectoryRenderers;
    public GameObject pelvicTopView_GO;
    public GameObject pelvicTopViewImage_GO;
    public GameObject pelvicTopViewBar_GO;
    public TrajectoryRenderer[] pelvicTopViewTrajectoryRenderers;
    public GameObject pelvicCombineView_GO;
    public GameObject switchViewBtn_GO;

    private CyclingAlgorithmHandler cyclingAlgorithmHandler;
    /// <summary>
    /// Counts FixedUpdate calls. Because it starts at 0, the first call already refreshes the text
    /// panels, and after that every 50th call does.
    /// </summary>
    private int fixedUpdateFrameCount = 0;
    private Subject subject;

    private enum View
    {
        Rear, Top, Combine
    }
    private View currentPelvicView = View.Rear;

    /// <summary>
    /// Order matters here: the handler must be assigned before ClearCustomBaseLine uses it, and the
    /// buffers must exist before FixedUpdate first reads them.
    /// </summary>
    void Start()
    {
        subject = SubjectManager.Instance.GetSubject(AppConfig.Instance.CurrentSubjectId);
        cyclingAlgorithmHandler = AlgorithmManager.Instance.GetCyclingAlgorithmHandler();

        ClearCustomBaseLine();

        for (int i = 0; i < CyclingAlgorithmUtil.MARKERSETCOUNT; i++)
        {
            smoothedRoll[i] = new List<float>();
            smoothedPitch[i] = new List<float>();
            smoothedYaw[i] = new List<float>();
        }

        InitUI();
    }

    #region ----------UI_Control----------
    /// <summary>
    /// Registers all button listeners once, sets chart cache sizes, shows the initial pelvic view
    /// and applies the current language.
    /// </summary>
    private void InitUI()
    {
        for (int i = 0; i < customBaseLineBtn_GO.Length; i++)
        {
            MarkerSet markerSet = (MarkerSet)i;
            // markerSet is declared inside the loop, so each listener keeps its own button's value
            // instead of the final loop index.
            customBaseLineBtn_GO[i].GetComponent<Button>().onClick.AddListener(() =>
            {
                LineChart lineChart = shankTrajectoryChart_GO[(int)markerSet].GetComponentInChildren<LineChart>();
                lineChart.GetSerie(CUSTOM_BASELINE_SERIE_NAME).ClearData();

                // Only the pressed shank's samples are averaged (Average throws on an empty list,
                // and a shank without a sensor has none). The values are rounded to two decimals
                // before they are stored.
                if (markerSet == MarkerSet.RshankImuPos)
                {
                    float shankRollValue = smoothedRoll[(int)MarkerSet.RshankImuPos].Average();
                    customBaseLine.RightShank.TdcRoll = (float)Math.Round(shankRollValue, 2);
                    customBaseLine.RightShank.TdcPitch = cyclingAlgorithmHandler.GetCalibratedEuler(MarkerSet.RshankImuPos).y;
                    customBaseLine.RightShank.BdcRoll = (float)Math.Round(shankRollValue, 2);
                    customBaseLine.RightShank.BdcPitch = cyclingAlgorithmHandler.GetCalibratedEuler(MarkerSet.LshankImuPos).y;

                    // Draws the baseline as a vertical segment at x = -BdcRoll, spanning y from 20
                    // to -200. That covers every pitch Reposition can produce (-180 to 0). The
                    // roll is negated to match the negated roll that SetShankTrajectory plots.
                    lineChart.AddData(CUSTOM_BASELINE_SERIE_NAME, new List<double> { customBaseLine.RightShank.BdcRoll.Value * -1, 20 });
                    lineChart.AddData(CUSTOM_BASELINE_SERIE_NAME, new List<double> { customBaseLine.RightShank.BdcRoll.Value * -1, -200 });
                }
                else
                {
                    float shankRollValue = smoothedRoll[(int)MarkerSet.LshankImuPos].Average();
                    customBaseLine.LeftShank.TdcRoll = (float)Math.Round(shankRollValue, 2);
                    customBaseLine.LeftShank.TdcPitch = cyclingAlgorithmHandler.GetCalibratedEuler(MarkerSet.RshankImuPos).y;
                    customBaseLine.LeftShank.BdcRoll = (float)Math.Round(shankRollValue, 2);
                    customBaseLine.LeftShank.BdcPitch = cyclingAlgorithmHandler.GetCalibratedEuler(MarkerSet.LshankImuPos).y;

                    lineChart.AddData(CUSTOM_BASELINE_SERIE_NAME, new List<double> { customBaseLine.LeftShank.BdcRoll.Value * -1, 20 });
                    lineChart.AddData(CUSTOM_BASELINE_SERIE_NAME, new List<double> { customBaseLine.LeftShank.BdcRoll.Value * -1, -200 });
                }
                // The whole object is passed on each press, so a baseline set earlier for the
                // other shank is kept alongside the new one.
                cyclingAlgorithmHandler.SetCustomBaseLine(customBaseLine);
            });
        }

        pelvicRearView_GO.SetActive(currentPelvicView == View.Rear);
        pelvicTopView_GO.SetActive(currentPelvicView == View.Top);
        pelvicCombineView_GO.SetActive(currentPelvicView == View.Combine);
        // Cycles Rear → Top → Combine → Rear on each press and then shows only the matching view
        // object.
        switchViewBtn_GO.GetComponent<Button>().onClick.AddListener(() =>
        {
            if (currentPelvicView == View.Rear)
            {
                currentPelvicView = View.Top;
            }
            else if (currentPelvicView == View.Top)
            {
                currentPelvicView = View.Combine;
            }
            else if (currentPelvicView == View.Combine)
            {
                currentPelvicView = View.Rear;
            }
            pelvicRearView_GO.SetActive(currentPelvicView == View.Rear);
            pelvicTopView_GO.SetActive(currentPelvicView == View.Top);
            pelvicCombineView_GO.SetActive(currentPelvicView == View.Combine);
        });
        // When the sensor feature lacks HasHeadingReset, the button is hidden, so only the Rear
        // view, the initial one, is ever shown.
        switchViewBtn_GO.SetActive(InertialSensorManager.Instance.GetInertialSensorFeature().HasHeadingReset);

        for (int i = 0; i < shankTrajectoryChart_GO.Length; i++)
        {
            // Caps each shank trial series at SHANK_TRAJECTORY_DATA_POINT points, so older points
            // leave the chart as new ones arrive.
            shankTrajectoryChart_GO[i].GetComponentInChildren<LineChart>().GetSerie(TRIAL_SERIE_NAME).maxCache = SHANK_TRAJECTORY_DATA_POINT;
        }
        pelvicCombineView_GO.GetComponentInChildren<LineChart>().GetSerie(TRIAL_SERIE_NAME).maxCache = PELVIC_TRAJECTORY_DATA_POINT;

        for (int i = 0; i < showSidePanelBtns_GO.Length; i++)
        {
            int index = i;

            showSidePanelBtns_GO[index].GetComponent<Button>().onClick.AddListener(() =>
            {
                // Toggles the panel at the same index as its button, so button i must correspond
                // to side panel i.
                if (sidePanels_GO[index].activeSelf)
                {
                    sidePanels_GO[index].SetActive(false);
                }
                else
                {
                    sidePanels_GO[index].SetActive(true);
                }
            });
        }

        UpdateLanguage();
    }
    #endregion

    void FixedUpdate()
    {
        // Every key of subject.Sensors must be a MarkerSet name; Enum.Parse throws on any other
        // string.
        foreach (string mainSensorId in subject.Sensors.Keys)
        {
            MarkerSet markerSet = (MarkerSet)Enum.Parse(typeof(MarkerSet), mainSensorId);
            Vector3 currentEuler = cyclingAlgorithmHandler.GetCalibratedEuler(markerSet);
            if (markerSet == MarkerSet.PelvisImuPos)
            {
                // Negated euler x is stored in the roll buffer and later used as the pelvic
                // rear-view tilt and the combine chart's x value.
                float pelvisPitchValue = currentEuler.x * -1;
                float pelvisYawValue = currentEuler.z;
                smoothedRoll[(int)markerSet].Add(pelvisPitchValue);
                smoothedYaw[(int)markerSet].Add(pelvisYawValue);
                // Keeps only the latest 5 pelvic samples, so the displayed angle is a 5-step
                // moving average.
                if (smoothedRoll[(int)markerSet].Count > 5)
                {
                    smoothedRoll[(int)markerSet].RemoveAt(0);
                }
                if (smoothedYaw[(int)markerSet].Count > 5)
                {
                    smoothedYaw[(int)markerSet].RemoveAt(0);
                }
                SetPelvicRearViewTrajectory();
                SetPelvicTopViewTrajectory();
                SetPelvicCombineTrajectory();
            }
            else
            {
                float shankRollValue = currentEuler.x;
                float shankPitchValue;
                if (markerSet == MarkerSet.RshankImuPos)
                {
                    // The crank-position angle from the handler is mapped into the chart's pitch
                    // axis by Reposition rather than taken from the shank's euler angles.
                    shankPitchValue = (float)Reposition(cyclingAlgorithmHandler.GetPosition_Ang(Side.Right));
                }
                else
                {
                    shankPitchValue = (float)Reposition(cyclingAlgorithmHandler.GetPosition_Ang(Side.Left));
                }
                smoothedRoll[(int)markerSet].Add(shankRollValue);
                smoothedPitch[(int)markerSet].Add(shankPitchValue);
                // Shanks average over 15 samples, a longer window than the pelvis's 5.
                if (smoothedRoll[(int)markerSet].Count > 15)
                {
                    smoothedRoll[(int)markerSet].RemoveAt(0);
                }
                if (smoothedPitch[(int)markerSet].Count > 15)
                {
                    smoothedPitch[(int)markerSet].RemoveAt(0);
                }
                SetShankTrajectory(markerSet);
            }
        }
        // At Unity's default fixed step of 0.02 s, this would refresh the text about once per
        // second.
        if (fixedUpdateFrameCount % 50 == 0)
        {
            if (cyclingAlgorithmHandler.IsTrialStarted())
            {
                // Shows hours only once the elapsed time reaches an hour. For example, 75 s
                // renders as "01 : 15", while 3725 s renders as "01 : 02 : 05".
                if ((DateTime.Now - cyclingAlgorithmHandler.GetStartTime()).TotalSeconds >= 3600)
                {
                    mainPanelColumnValues_Text[0].text = (DateTime.Now - cyclingAlgorithmHandler.GetStartTime()).ToString(@"hh' : 'mm' : 'ss");
                }
                else
                {
                    mainPanelColumnValues_Text[0].text = (DateTime.Now - cyclingAlgorithmHandler.GetStartTime()).ToString(@"mm' : 'ss");
                }
            }
            mainPanelColumnValues_Text[1].text = cyclingAlgorithmHandler.GetCadence().ToString();
            foreach (string mainSensorId in subject.Sensors.Keys)
            {
                MarkerSet markerSet = (MarkerSet)Enum.Parse(typeof(MarkerSet), mainSensorId);
                if (cyclingAlgorithmHandler.IsTrialStarted())
                {
                    // Shank averages are sign-flipped, as with the plotted shank roll; the pelvic
                    // average is shown as returned.
                    double averageSwayAngle = markerSet == MarkerSet.RshankImuPos || markerSet == MarkerSet.LshankImuPos ? cyclingAlgorithmHandler.GetAverageSwayAngle(markerSet) * -1 : cyclingAlgorithmHandler.GetAverageSwayAngle(markerSet);
                    // Side-panel arrays are indexed by (int)markerSet, so their element order must
                    // follow the MarkerSet order.
                    sidePanelRow1Values_Text[(int)markerSet].text = Math.Round(averageSwayAngle, 2).ToString() + " °";

                    // Index 0 and 1 of the returned pair go to rows 2 and 3, both negated. For
                    // shanks these are titled lateral and medial maximum; for the pelvis they are
                    // titled right and left maximum.
                    double[] maxSwayAngles = markerSet == MarkerSet.PelvisImuPos ? cyclingAlgorithmHandler.GetPelvicMaxSwayAngle() : markerSet == MarkerSet.RshankImuPos ? cyclingAlgorithmHandler.GetShankMaxSwayAngle(Side.Right) : cyclingAlgorithmHandler.GetShankMaxSwayAngle(Side.Left);
                    sidePanelRow2Values_Text[(int)markerSet].text = (Math.Round(maxSwayAngles[0], 2) * -1) + " °";
                    sidePanelRow3Values_Text[(int)markerSet].text = (Math.Round(maxSwayAngles[1], 2) * -1) + " °";
                }
                else
                {
                    // Before a trial starts, all three rows show a dash instead of a value.
                    sidePanelRow1Values_Text[(int)markerSet].text = "- °";

                    sidePanelRow2Values_Text[(int)markerSet].text = "- °";
                    sidePanelRow3Values_Text[(int)markerSet].text = "- °";
                }
            }
        }
        fixedUpdateFrameCount++;
    }

    /// <summary>
    /// Rotates the rear-view image by the scaled average tilt. It also appends the two ends of the
    /// bar, rotated by that tilt, as the newest points of two trails capped at 100 points.
    /// </summary>
    public void SetPelvicRearViewTrajectory()
    {
        pelvicRearViewImage_GO.transform.rotation = Quaternion.Euler(0, 0, smoothedRoll[(int)MarkerSet.PelvisImuPos].Average() * PELVIC_TRAJECTORY_SCALE);

        // The bar's half width and vertical offset are divided by 400 to get coordinates where the
        // pivot sits at (0.5, 0.5).
        float opp_Ratio = pelvicRearViewBar_GO.GetComponent<RectTransform>().rect.width / 2 / 400;
        float adj_Ratio = pelvicRearViewBar_GO.GetComponent<RectTransform>().localPosition.y / 400;
        float hyp_Ratio = (float)Math.Sqrt(Math.Pow(opp_Ratio, 2) + Math.Pow(adj_Ratio, 2));
        // Law of cosines on the right triangle (half width, offset, hypotenuse) gives the angle
        // between the bar axis and the line to its end, which equals acos(opp/hyp). With width 400
        // and offset 0: opp = 0.5, adj = 0, hyp = 0.5, angle = 0°.
        float anchorToTiltAngle = (float)(Math.Acos((Math.Pow(opp_Ratio, 2) + Math.Pow(hyp_Ratio, 2) - Math.Pow(adj_Ratio, 2)) / (2 * opp_Ratio * hyp_Ratio)) * 180 / Math.PI);
        // Rotates the right end around the pivot. With that example and zero tilt, the right point
        // is (1, 0.5); the left end at 180° minus the angle is (0, 0.5).
        float rightPointX = 0.5f + (hyp_Ratio * (float)Math.Cos((anchorToTiltAngle + smoothedRoll[(int)MarkerSet.PelvisImuPos].Average() * PELVIC_TRAJECTORY_SCALE) * Math.PI / 180));
        float rightPointY = 0.5f + (hyp_Ratio * (float)Math.Sin((anchorToTiltAngle + smoothedRoll[(int)MarkerSet.PelvisImuPos].Average() * PELVIC_TRAJECTORY_SCALE) * Math.PI / 180));
        pelvicTrajectoryRenderers[0].points.Add(new Vector2(rightPointX, rightPointY));
        if (pelvicTrajectoryRenderers[0].points.Count > PELVIC_TRAJECTORY_DATA_POINT)
        {
            pelvicTrajectoryRenderers[0].points.RemoveAt(0);
        }
        // The renderer is given a fresh array copy of the list on each call.
        pelvicTrajectoryRenderers[0].lineRenderer.Points = pelvicTrajectoryRenderers[0].points.ToArray();

        float leftPointX = 0.5f + (hyp_Ratio * (float)Math.Cos((180 - anchorToTiltAngle + smoothedRoll[(int)MarkerSet.PelvisImuPos].Average() * PELVIC_TRAJECTORY_SCALE) * Math.PI / 180));
        float leftPointY = 0.5f + (hyp_Ratio * (float)Math.Sin((180 - anchorToTiltAngle + smoothedRoll[(int)MarkerSet.PelvisImuPos].Average() * PELVIC_TRAJECTORY_SCALE) * Math.PI / 180));
        pelvicTrajectoryRenderers[1].points.Add(new Vector2(leftPointX, leftPointY));
        if (pelvicTrajectoryRenderers[1].points.Count > PELVIC_TRAJECTORY_DATA_POINT)
        {
            pelvicTrajectoryRenderers[1].points.RemoveAt(0);
        }
        pelvicTrajectoryRenderers[1].lineRenderer.Points = pelvicTrajectoryRenderers[1].points.ToArray();
    }

    /// <summary>
    /// Mirrors the rear view, but uses the pelvic yaw average negated and scaled, for the top-view
    /// image and its two bar-end trails.
    /// </summary>
    public void SetPelvicTopViewTrajectory()
    {
        pelvicTopViewImage_GO.transform.rotation = Quaternion.Euler(0, 0, smoothedYaw[(int)MarkerSet.PelvisImuPos].Average() * -1 * PELVIC_TRAJECTORY_SCALE);

        float opp_Ratio = pelvicTopViewBar_GO.GetComponent<RectTransform>().rect.width / 2 / 400;
        float adj_Ratio = pelvicTopViewBar_GO.GetComponent<RectTransform>().localPosition.y / 400;
        float hyp_Ratio = (float)Math.Sqrt(Math.Pow(opp_Ratio, 2) + Math.Pow(adj_Ratio, 2));
        float anchorToTiltAngle = (float)(Math.Acos((Math.Pow(opp_Ratio, 2) + Math.Pow(hyp_Ratio, 2) - Math.Pow(adj_Ratio, 2)) / (2 * opp_Ratio * hyp_Ratio)) * 180 / Math.PI);
        float rightPointX = 0.5f + (hyp_Ratio * (float)Math.Cos((anchorToTiltAngle + smoothedYaw[(int)MarkerSet.PelvisImuPos].Average() * -1 * PELVIC_TRAJECTORY_SCALE) * Math.PI / 180));
        float rightPointY = 0.5f + (hyp_Ratio * (float)Math.Sin((anchorToTiltAngle + smoothedYaw[(int)MarkerSet.PelvisImuPos].Average() * -1 * PELVIC_TRAJECTORY_SCALE) * Math.PI / 180));
        pelvicTopViewTrajectoryRenderers[0].points.Add(new Vector2(rightPointX, rightPointY));
        if (pelvicTopViewTrajectoryRenderers[0].points.Count > PELVIC_TRAJECTORY_DATA_POINT)
        {
            pelvicTopViewTrajectoryRenderers[0].points.RemoveAt(0);
        }
        pelvicTopViewTrajectoryRenderers[0].lineRenderer.Points = pelvicTopViewTrajectoryRenderers[0].points.ToArray();

        float leftPointX = 0.5f + (hyp_Ratio * (float)Math.Cos((180 - anchorToTiltAngle + smoothedYaw[(int)MarkerSet.PelvisImuPos].Average() * -1 * PELVIC_TRAJECTORY_SCALE) * Math.PI / 180));
        float leftPointY = 0.5f + (hyp_Ratio * (float)Math.Sin((180 - anchorToTiltAngle + smoothedYaw[(int)MarkerSet.PelvisImuPos].Average() * -1 * PELVIC_TRAJECTORY_SCALE) * Math.PI / 180));
        pelvicTopViewTrajectoryRenderers[1].points.Add(new Vector2(leftPointX, leftPointY));
        if (pelvicTopViewTrajectoryRenderers[1].points.Count > PELVIC_TRAJECTORY_DATA_POINT)
        {
            pelvicTopViewTrajectoryRenderers[1].points.RemoveAt(0);
        }
        pelvicTopViewTrajectoryRenderers[1].lineRenderer.Points = pelvicTopViewTrajectoryRenderers[1].points.ToArray();
    }

    /// <summary>
    /// Plots averaged pelvic pitch on x against the absolute averaged yaw on y, so left and right
    /// yaw land on the same side of the chart.
    /// </summary>
    private void SetPelvicCombineTrajectory()
    {
        Serie serie = pelvicCombineView_GO.GetComponentInChildren<LineChart>().GetSerie(TRIAL_SERIE_NAME);
        double pitch = smoothedRoll[(int)MarkerSet.PelvisImuPos].Average();
        double yaw = Math.Abs(smoothedYaw[(int)MarkerSet.PelvisImuPos].Average());
        if (serie.data.Count > 0)
        {
            SerieData sd = serie.GetSerieData(serie.data.Count - 1);
            // If the new point equals the last one exactly, y is nudged by 0.0001 so two
            // consecutive points are never identical.
            if (pitch == sd.GetData(0) && yaw == sd.GetData(1))
            {
                yaw += 0.0001;
            }
        }
        serie.AddXYData(pitch, yaw);
    }

    /// <summary>
    /// Picks the right or left chart by marker and adds one (negated roll, pitch) point from the
    /// current buffer averages; any marker other than RshankImuPos uses the left chart.
    /// </summary>
    private void SetShankTrajectory(MarkerSet markerSet)
    {
        LineChart lineChart;
        if (markerSet == MarkerSet.RshankImuPos)
        {
            lineChart = shankTrajectoryChart_GO[(int)MarkerSet.RshankImuPos].GetComponentInChildren<LineChart>();
        }
        else
        {
            lineChart = shankTrajectoryChart_GO[(int)MarkerSet.LshankImuPos].GetComponentInChildren<LineChart>();
        }
        Serie serie = lineChart.GetSerie(TRIAL_SERIE_NAME);
        double roll = smoothedRoll[(int)markerSet].Average() * -1;
        double pitch = smoothedPitch[(int)markerSet].Average();
        if (serie.data.Count > 0)
        {
            SerieData sd = serie.GetSerieData(serie.data.Count - 1);
            if (roll == sd.GetData(0) && pitch == sd.GetData(1))
            {
                // Same nudge as the pelvic chart: a sample identical to the previous point is
                // shifted by 0.0001 on the pitch axis.
                pitch += 0.0001;
            }
        }
        serie.AddXYData(roll, pitch);
    }

    #region ----------Button----------

    /// <summary>
    /// Empties the baseline series on both shank charts, resets the stored points and passes null
    /// to the handler. It is also called from Start, so each session begins without a baseline.
    /// </summary>
    public void ClearCustomBaseLine()
    {
        for (int i = 0; i < 2; i++)
        {
            shankTrajectoryChart_GO[i].GetComponentInChildren<LineChart>().GetSerie(CUSTOM_BASELINE_SERIE_NAME).ClearData();
        }
        customBaseLine.InitPoint();
        cyclingAlgorithmHandler.SetCustomBaseLine(null);
    }

    public CustomBaseLIne GetCustomBaseLine()
    {
        return customBaseLine;
    }
    #endregion

    #region ----------Function----------

    /// <summary>
    /// Maps an angle in degrees to (sin(90 − pos) + 1) · 90 − 180, which always lies between -180
    /// and 0. For example, 0 → 0, 90 → -90, 180 → -180, 270 → -90.
    /// </summary>
    public double Reposition(double pos)
    {
        pos = (Mathf.Sin((((float)(90 - pos)) * Mathf.PI) / 180) + 1) * (90) - 180;
        return pos;
    }
    #endregion

    #region ----------UI_Control2----------
    /// <summary>
    /// Refreshes every static label from the language manager and then applies its font. Both this
    /// method and InitUI call it, and it is the LanguageInterface method.
    /// </summary>
    public void UpdateLanguage()
    {
        mainPanelColumnTitles_Text[0].text = LanguageManager.Instance.GetText("Time");
        mainPanelColumnTitles_Text[1].text = LanguageManager.Instance.GetText("CyclingCadence");

        // Button indices 0, 1 and 2 are labelled right leg, left leg and pelvis, so the inspector
        // order of these buttons must follow that.
        showSidePanelBtns_GO[0].GetComponentInChildren<Text>().text = LanguageManager.Instance.GetText("RightLeg").ToUpper();
        showSidePanelBtns_GO[1].GetComponentInChildren<Text>().text = LanguageManager.Instance.GetText("LeftLeg").ToUpper();
        showSidePanelBtns_GO[2].GetComponentInChildren<Text>().text = LanguageManager.Instance.GetText("Pelvic").ToUpper();

        for (int i = 0; i < customBaseLineBtn_GO.Length; i++)
        {
            customBaseLineBtn_GO[i].GetComponentInChildren<Text>().text = LanguageManager.Instance.GetText("CustomBaseLine");
        }
        for (int i = 0; i < shankTrajectoryChart_GO.Length; i++)
        {
            Transform chartTransform = shankTrajectoryChart_GO[i].transform;
            // Each chart must have children at these exact hierarchy paths; Find returns null
            // otherwise.
            chartTransform.Find("SideText/LateralText").GetComponent<Text>().text = LanguageManager.Instance.GetText("Lateral");
            chartTransform.Find("SideText/MedialText").GetComponent<Text>().text = LanguageManager.Instance.GetText("Medial");

        }
        // The first two side panels get the shank titles (lateral and medial); panel 2 gets the
        // pelvic titles (right and left).
        for (int i = 0; i < 2; i++)
        {
            sidePanelRow1Titles_Text[i].text = LanguageManager.Instance.GetText("Angle");
            sidePanelRow2Titles_Text[i].text = LanguageManager.Instance.GetText("LateralMaxAngle");
            sidePanelRow3Titles_Text[i].text = LanguageManager.Instance.GetText("MedialMaxAngle");
        }
        sidePanelRow1Titles_Text[2].text = LanguageManager.Instance.GetText("Angle");
        sidePanelRow2Titles_Text[2].text = LanguageManager.Instance.GetText("RightMaxAngle");
        sidePanelRow3Titles_Text[2].text = LanguageManager.Instance.GetText("LeftMaxAngle");
        LanguageManager.Instance.SetFont();
    }
    #endregion
}
