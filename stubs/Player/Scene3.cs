using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using XCharts.Runtime;

public static partial class Scenes
{
    /// <summary>
    /// Scene 3: the exercise recording dashboard. Both shank charts (right, left) draw the live
    /// "Trial" serie and a "CustomBaseLIne" serie, the combined pelvic chart a "Trial" serie; the
    /// side panels (right leg, left leg, pelvis) start closed; the clear button calls
    /// ClearCustomBaseLine, as the scene's click event would.
    /// </summary>
    private static void Dashboard()
    {
        CyclingDashboardController dashboard = Root("Dashboard").AddComponent<CyclingDashboardController>();
        Array(dashboard, "mainPanelColumnTitles_Text", 2);
        Array(dashboard, "mainPanelColumnValues_Text", 2);
        Array(dashboard, "customBaseLineBtn_GO", 2);
        Array(dashboard, "showSidePanelBtns_GO", 3);
        Array(dashboard, "sidePanels_GO", 3);
        foreach (string row in new[] { "sidePanelRow1Titles_Text", "sidePanelRow2Titles_Text", "sidePanelRow3Titles_Text", "sidePanelRow1Values_Text", "sidePanelRow2Values_Text", "sidePanelRow3Values_Text" })
        {
            Array(dashboard, row, 3);
            for (int i = 0; i < 3; i++)
            {
                Get<Component[]>(dashboard, row)[i].transform.SetParent(dashboard.sidePanels_GO[i].transform);
            }
        }
        foreach (GameObject panel in dashboard.sidePanels_GO)
        {
            panel.SetActive(false);
        }
        foreach (GameObject chart in dashboard.shankTrajectoryChart_GO)
        {
            LineChart lines = chart.AddComponent<LineChart>();
            lines.AddSerie<Line>("Trial");
            lines.AddSerie<Line>("CustomBaseLIne");
            Child(chart, "SideText/LateralText");
            Child(chart, "SideText/MedialText");
        }
        dashboard.pelvicCombineView_GO.AddComponent<LineChart>().AddSerie<Line>("Trial");
        dashboard.pelvicTrajectoryRenderers = PelvicTrails(dashboard.pelvicRearView_GO, dashboard.pelvicRearViewBar_GO);
        dashboard.pelvicTopViewTrajectoryRenderers = PelvicTrails(dashboard.pelvicTopView_GO, dashboard.pelvicTopViewBar_GO);
        Child(dashboard.mainPanel_GO, "clearCustomBaseLineBtn").AddComponent<Button>().onClick.AddListener(dashboard.ClearCustomBaseLine);
    }

    /// <summary>
    /// A pelvic view's right and left trails; its bar is 400 wide at the image's centre height.
    /// </summary>
    private static CyclingDashboardController.TrajectoryRenderer[] PelvicTrails(GameObject view, GameObject bar)
    {
        bar.GetComponent<RectTransform>().rect = new Rect { width = 400 };
        var trails = new CyclingDashboardController.TrajectoryRenderer[2];
        for (int i = 0; i < 2; i++)
        {
            trails[i].lineRenderer = Child(view, i == 0 ? "RightTrail" : "LeftTrail").AddComponent<UILineRenderer>();
            trails[i].points = new List<Vector2>();
        }
        return trails;
    }
}
