/*
 * A Java interface proxy. Unity dispatches the Java side's calls to the methods below by name, so
 * their names and parameter lists must match the interface named in the base constructor. Each
 * callback wraps the Java device object in a new MOTiDevice and passes it, with the remaining
 * arguments, to the matching public Action. Sensor readings arrive as strings. The two Java
 * overloads of onMotionAndNormReceived are routed to separate Actions, told apart by the suffixes
 * 1 and 2. Because every call creates a fresh wrapper, consumers comparing devices need
 * MOTiDevice.Equals rather than reference equality.
 */
using System;
using UnityEngine;

public class MOTiAndroidCallback : AndroidJavaProxy
{
    /// <summary>
    /// The Java interface that this proxy implements. Its name must match the Java library exactly.
    /// </summary>
    public MOTiAndroidCallback() : base("com.jmex.moti.libmoti.ZALDATOTiDeviceCallback") { }

    public Action<MOTiDevice, int> connectionChanged;

    public Action<MOTiDevice, string, string, string> rawDataReceived;

    public Action<MOTiDevice, string, string, string> sensorDataReceived;

    public Action<MOTiDevice, string> motionDataReceived;

    public Action<MOTiDevice, string, string, string, string> rawAndMotionDataReceived;

    /// <summary>
    /// Receives the overload that has motion and norm strings only.
    /// </summary>
    public Action<MOTiDevice, string, string> motionAndNormReceived1;

    /// <summary>
    /// Receives the overload that also carries a timestamp and a calibration status.
    /// </summary>
    public Action<MOTiDevice, long, bool, string, string> motionAndNormReceived2;

    public Action<MOTiDevice, int, long, sbyte, string, string, string, string> sensorMotionReceived;

    public Action<MOTiDevice, int> batteryLevelReceived;

    public Action<MOTiDevice> calibrationResetSuccess;

    public Action<MOTiDevice, string> calibrationValueReceived;



    public void onMOTiConnectionChanged(AndroidJavaObject device, int state)
    {
        // With the null-conditional call, no wrapper is created when no Action is set, because the
        // arguments are then not evaluated.
        connectionChanged?.Invoke(new MOTiDevice(device), state);
    }

    public void onRawDataReceived(AndroidJavaObject device, string acc, string gyro, string mag)
    {
        rawDataReceived?.Invoke(new MOTiDevice(device), acc, gyro, mag);
    }

    public void onSensorDataReceived(AndroidJavaObject device, string acc, string gyro, string mag)
    {
        sensorDataReceived?.Invoke(new MOTiDevice(device), acc, gyro, mag);
    }

    public void onMotionDataReceived(AndroidJavaObject device, string motion)
    {
        motionDataReceived?.Invoke(new MOTiDevice(device), motion);
    }

    public void onRawAndMotionDataReceived(AndroidJavaObject device, string acc, string gyro, string mag, string motion)
    {
        rawAndMotionDataReceived?.Invoke(new MOTiDevice(device), acc, gyro, mag, motion);
    }

    public void onMotionAndNormReceived(AndroidJavaObject device, string motion, string norm)
    {
        motionAndNormReceived1?.Invoke(new MOTiDevice(device), motion, norm);
    }

    public void onMotionAndNormReceived(AndroidJavaObject device, long timestamp, bool calStatus, string motion, string norm)
    {
        motionAndNormReceived2?.Invoke(new MOTiDevice(device), timestamp, calStatus, motion, norm);
    }

    /// <summary>
    /// The status is an sbyte because a Java byte is signed.
    /// </summary>
    public void onSensorMotionReceived(AndroidJavaObject device, int dataCount, long timestamp, sbyte status, string acc, string gyro, string mag, string motion)
    {
        sensorMotionReceived?.Invoke(new MOTiDevice(device), dataCount, timestamp, status, acc, gyro, mag, motion);
    }

    public void onBatteryLevelReceived(AndroidJavaObject device, int level)
    {
        batteryLevelReceived?.Invoke(new MOTiDevice(device), level);
    }

    public void onCalibrationResetSuccess(AndroidJavaObject device)
    {
        calibrationResetSuccess?.Invoke(new MOTiDevice(device));
    }

    public void onCalibrationValueReceived(AndroidJavaObject device, String value)
    {
        calibrationValueReceived?.Invoke(new MOTiDevice(device), value);
    }

}
