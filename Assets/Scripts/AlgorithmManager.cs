using System.Collections.Generic;
using RealtimeCycling;
using UnityEngine;

/// <summary>
/// Runs the chosen analysis on the realtime samples of InertialSensorManager, whose
/// OnRealtimeDataUpdate it consumes. It lives on from the calibration screen into the dashboard
/// scene, until CloseAlgorithm.
/// </summary>
public class AlgorithmManager : SingletonWithMono<AlgorithmManager>
{
    private static readonly string tagName = "[AlgorithmManager]";

    private Algorithm? currentAlgorithm;
    private CyclingAlgorithmHandler cyclingAlgorithmHandler;
    /// <summary>
    /// The sensor manager subscribed to, kept so that closing never makes a new one.
    /// </summary>
    private InertialSensorManager feed;

    private void OnDestroy()
    {
        CloseAlgorithm();
    }

    /// <summary>
    /// Null until SetAlgorithm and after CloseAlgorithm.
    /// </summary>
    public Algorithm? GetCurrentAlgorithm()
    {
        return currentAlgorithm;
    }

    public CyclingAlgorithmHandler GetCyclingAlgorithmHandler()
    {
        return cyclingAlgorithmHandler;
    }

    /// <summary>
    /// Starts a new handler for the sensors, which map a segment key to a sensor address, and
    /// feeds it every realtime sample. A running algorithm is closed first.
    /// </summary>
    public void SetAlgorithm(Algorithm algorithm, string activityId, Dictionary<string, string> sensors)
    {
        CloseAlgorithm();

        cyclingAlgorithmHandler = new CyclingAlgorithmHandler(sensors);
        currentAlgorithm = algorithm;
        feed = InertialSensorManager.Instance;
        feed.OnRealtimeDataUpdate += OnRealtimeDataUpdate;
        Debug.Log(tagName + $" {algorithm} started for activity {activityId} with {sensors.Count} sensors");
    }

    /// <summary>
    /// Stops the feed; the handler is dropped.
    /// </summary>
    public void CloseAlgorithm()
    {
        if (currentAlgorithm == null)
        {
            return;
        }
        feed.OnRealtimeDataUpdate -= OnRealtimeDataUpdate;
        feed = null;
        currentAlgorithm = null;
        cyclingAlgorithmHandler = null;
        Debug.Log(tagName + " Algorithm closed");
    }

    /// <summary>
    /// Raised on the sensor's thread.
    /// </summary>
    private void OnRealtimeDataUpdate(object sender, InertialDataUpdateEventArgs e)
    {
        cyclingAlgorithmHandler?.AddRealtimeData(e);
    }
}
