/*
 * One sensor sample. It holds the port name, a timestamp, and the acceleration, angular velocity
 * and Euler vectors as System.Numerics types. It also holds an optional quaternion that is null
 * when the adapter supplies none, as ALDAManager does, which also passes a timestamp of 0.
 */
using System;
using System.Numerics;

public class InertialDataUpdateEventArgs : EventArgs
{
    // accelerations unit: g
    // angularVelocities unit: deg/s
    // euler unit: deg

    public string portName;
    public long dateTime;
    public Vector3 accelerations;
    public Vector3 angularVelocities;
    public Vector3 euler;
    public Vector4? quaternion;

    public InertialDataUpdateEventArgs(string portName, long dateTime, Vector3 accelerations, Vector3 angularVelocities, Vector3 euler, Vector4? quaternion)
    {
        this.portName = portName;
        this.dateTime = dateTime;
        this.accelerations = accelerations;
        this.angularVelocities = angularVelocities;
        this.euler = euler;
        this.quaternion = quaternion;
    }
}
