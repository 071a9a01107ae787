/*
 * Wraps an Android Java device object and owns it. UpdateAjo disposes the current object before
 * taking the replacement, and Dispose releases it. Equality and hashing go through GetAddress, so
 * separate wrappers, such as the new one MOTiAndroidCallback creates for each callback, can
 * compare equal. The instance should not be used after Dispose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MOTiDevice : IDisposable
{
    public static readonly int CONNECTION_STATE_DISCONNECTED;

    public static readonly int CONNECTION_STATE_CONNECTED;

    public static readonly int CONNECTION_STATE_NO_SUPPORT;

    public static readonly int CONNECTION_STATE_AUTO_RECONNECTED;

    /// <summary>
    /// The Java reference this wrapper owns and disposes.
    /// </summary>
    private AndroidJavaObject ajo;

    public MOTiDevice(AndroidJavaObject ajo)
    {
        this.ajo = ajo;
    }

    /// <summary>
    /// The old reference is disposed before the new one is stored, so only the newest is held.
    /// Callers must not keep using the old object.
    /// </summary>
    public void UpdateAjo(AndroidJavaObject ajo)
    {
        this.ajo.Dispose();
        this.ajo = ajo;
    }

    public string GetName()
    {
        return string.Empty;
    }

    public string GetAddress()
    {
        return string.Empty;
    }

    public int GetBatteryLevel()
    {
        return 0;
    }

    public string GetFirmwareVersion()
    {
        return string.Empty;
    }

    public string GetModelNumber()
    {
        return string.Empty;
    }

    public string GetJmexMac()
    {
        return string.Empty;
    }

    public void Connect(bool autoConnect)
    {

    }

    public void Disconnect()
    {

    }

    public int GetConnectionState()
    {
        return 0;
    }

    public void SetMOTiDeviceCallback(ZALDATOTiDeviceCallback callback)
    {

    }

    public bool StartRawData()
    {
        return default;
    }

    public bool StartSensorData()
    {
        return default;
    }

    public bool StartMotion()
    {
        return default;
    }

    public bool Stop()
    {
        return default;
    }

    public void UpdateBatteryLevel()
    {
      
    }

    public bool SetOutputInterval(int interval)
    {
        return default;
    }

    public bool StartRawAndMotion()
    {
        return default;
    }

    public bool StartMotionAndNorm()
    {
        return default;
    }

    public bool StartMotionAndNorm(long timestamp)
    {
        return default;
    }

    public bool StartSensorMotion(bool enableDoubleMode, int timestamp)
    {
        return default;
    }

    public bool StartCalibration(int timestamp)
    {
        return default;
    }

    public bool ChangeLedRGB(byte r, byte g, byte b, bool enableFlashing)
    {
        return default;
    }

    public bool ResetCalibrationValue()
    {
        return default;
    }

    public bool ReadCalibrationValue()
    {
        return default;
    }

    /// <summary>
    /// Compares the values returned by GetAddress, not the wrapper or Java references.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is MOTiDevice other &&
               GetAddress() == other.GetAddress();
    }

    /// <summary>
    /// Consistent with Equals: wrappers with equal addresses get equal hashes.
    /// </summary>
    public override int GetHashCode()
    {
        return 2005981311 + EqualityComparer<string>.Default.GetHashCode(GetAddress());
    }

    /// <summary>
    /// Releases the Java reference, after which every call that uses ajo is invalid.
    /// </summary>
    public void Dispose()
    {
        ajo.Dispose();
    }
}
