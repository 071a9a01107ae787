/*
 * Holds one subject's identity from login, the paired sensors, and the timing of calibration and
 * measurement. SetStatus records the status and stamps CalibrationStartTime for Calibrating or
 * ActivityStartTime for Measuring. ResetHeading, StartMeasurement and StopMeasurement walk Sensors
 * and act only on addresses that InertialSensorManager currently lists as connected. Sensors must
 * therefore be assigned before any of them is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Subject
{
    public string Id { get; }
    public string Account { get; }
    public string Name { get; }
    public Dictionary<string, DeviceInfo> Sensors { get; set; }
    public DateTime CalibrationStartTime { get; set; }
    public string ActivityId { get; set; }
    public List<string> Filename { get; }
    public DateTime ActivityStartTime { get; protected set; }
    public string ErrorText { get; protected set; }
    public SingleTrialResult SingleTrialTestResult { get; protected set; }
    private SubjectStatus currentStatus;

    public Subject(string id, string account, string name)
    {
        Id = id;
        Account = account;
        Name = name;

        Filename = new List<string>();
    }

    public void Clear()
    {

    }

    public SubjectStatus GetStatus()
    {
        return currentStatus;
    }

    public void SetStatus(SubjectStatus status)
    {
        currentStatus = status;

        // Any other status is stored without touching either timestamp.
        switch (currentStatus)
        {
            case SubjectStatus.Calibrating:
                CalibrationStartTime = DateTime.Now;
                break;
            case SubjectStatus.Measuring:
                ActivityStartTime = DateTime.Now;
                break;
            default:
                break;
        }
    }

    public void ResetHeading()
    {
        foreach (DeviceInfo d in Sensors.Values)
        {
            // Sensors whose address is not in the connected set are skipped.
            if (SingletonWithMono<InertialSensorManager>.Instance.GetConnectedSensors().ContainsKey(d.Address))
            {
                SingletonWithMono<InertialSensorManager>.Instance.ResetHeading(d.Address);
            }
        }
    }

    /// <summary>
    /// Awaits each sensor in turn, so measurements start one after another. Because it is async
    /// void, it returns to the caller at the first await and cannot be awaited.
    /// </summary>
    public async void StartMeasurement()
    {
        foreach (DeviceInfo d in Sensors.Values)
        {
            if (SingletonWithMono<InertialSensorManager>.Instance.GetConnectedSensors().ContainsKey(d.Address))
            {
                await SingletonWithMono<InertialSensorManager>.Instance.StartMeasurement(d.Address);
            }
        }
    }

    public void StopMeasurement()
    {
        foreach (DeviceInfo d in Sensors.Values)
        {
            if (SingletonWithMono<InertialSensorManager>.Instance.GetConnectedSensors().ContainsKey(d.Address))
            {
                SingletonWithMono<InertialSensorManager>.Instance.StopMeasurement(d.Address);
            }
        }
    }
}
