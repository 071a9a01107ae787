/*
 * Runs InertialSensorManager in ALDA mode against two dongles from AldaTests' process, moving the
 * player loop with Player.RunUntil. The constructor resets the player, clears the serial-port
 * registry key, starts the dongles, which fills ttys with their port names, and selects ALDA.
 * Dispose quits the player before it ends the process and removes the key. The process prints a
 * line for each port's start and stop, which the disconnect test reads to see the streams.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;
using UnityEngine;
using Xunit;

/// <summary>
/// InertialSensorManager with ALDA sensors, on the player loop, with two stand-in dongles.
/// </summary>
public class SensorLayerTests : IDisposable
{
    private readonly List<string> ttys = new List<string>();
    private readonly Process standIn;
    private readonly InertialSensorManager sensors;

    public SensorLayerTests()
    {
        Player.Reset();
        Registry.LocalMachine.CreateSubKey(@"HARDWARE\DEVICEMAP").Close();
        Registry.LocalMachine.DeleteSubKeyTree(AldaTests.SerialComm, false);
        standIn = AldaTests.StartStandIn(2, ttys);
        sensors = InertialSensorManager.Instance;
        sensors.SetSensorType(SensorType.ALDA);
    }

    public void Dispose()
    {
        Player.Quit();
        AldaTests.Stop(standIn);
        Registry.LocalMachine.DeleteSubKeyTree(AldaTests.SerialComm, false);
        Player.Reset();
    }

    /// <summary>
    /// Fails the test if the connect task has not finished within RunUntil's 5, then returns its
    /// bool.
    /// </summary>
    private bool Connect(string address)
    {
        var connect = sensors.ConnectSensor(address);
        Assert.True(Player.RunUntil(() => connect.IsCompleted, 5));
        return connect.Result;
    }

    [Fact]
    public void ScanListsEveryDongleUntilStopped()
    {
        InertialSensorFeature feature = sensors.GetInertialSensorFeature();
        // ALDA reports none of the optional features.
        Assert.False(feature.HasBatteryLevel || feature.HasBlink || feature.HasInternalStorage || feature.HasSynchronization
            || feature.HasHeadingReset || feature.HasRecordMode || feature.HasFirmwareUpdateMode || feature.HasFactoryReset);

        sensors.StartScanSensor();
        Assert.True(Player.RunUntil(() => sensors.GetScannedSensorCount() == 2, 3));
        // Compared sorted, so the order in which ports are scanned does not matter.
        Assert.Equal(ttys.OrderBy(t => t), sensors.GetScannedSensors().Keys.OrderBy(t => t));
        Assert.All(sensors.GetScannedSensors().Values, d => Assert.Equal("ALDA", d.DeviceName));
        sensors.StopScanSensor();
        // Stopping the scan must also empty the scanned list.
        Assert.True(Player.RunUntil(() => sensors.GetScannedSensorCount() == 0, 3));
    }

    [Fact]
    public void ConnectedSensorStreamsItsFramesIntoTheManager()
    {
        var updates = new BlockingCollection<InertialDataUpdateEventArgs>();
        sensors.OnRealtimeDataUpdate += (s, e) => updates.Add(e);
        // An unknown port path returns false rather than throwing.
        Assert.False(Connect("/dev/no-such-dongle"));
        Assert.True(Connect(ttys[0]));
        Assert.Equal(ttys[0], sensors.GetConnectedSensor(ttys[0]).Address);

        var seen = new HashSet<int>();
        // Updates are taken until every sample row has matched at least once; the 2000 ms take
        // fails the test if the stream stalls.
        while (seen.Count < AldaTests.Samples.Length)
        {
            Assert.True(updates.TryTake(out InertialDataUpdateEventArgs e, 2000), "no update");
            Assert.Equal(ttys[0], e.portName);
            float[] v = { e.accelerations.X, e.accelerations.Y, e.accelerations.Z, e.angularVelocities.X, e.angularVelocities.Y,
                e.angularVelocities.Z, e.euler.X, e.euler.Y, e.euler.Z };
            // Each of the nine channels may differ from the sample by FullScales[i]/32767 plus
            // 1e-5; k is the first sample row that matches on every channel.
            int k = Array.FindIndex(AldaTests.Samples, s => s.Select((x, i) => Math.Abs(x - v[i]) <= AldaTests.FullScales[i] / 32767 + 1e-5).All(ok => ok));
            Assert.True(k >= 0, "not a sample: " + string.Join(",", v));
            seen.Add(k);
        }
        double[] roll = AldaTests.Samples.Select(s => s[6]).ToArray();
        double[] rate = AldaTests.Samples.Select(s => s[3]).ToArray();
        // The latest Euler X must equal some sample's index 6, and the latest gyro X some sample's
        // index 3.
        Assert.Contains(roll, r => Math.Abs(r - sensors.GetCurrentSensorEuler(ttys[0]).X) < 0.01);
        Assert.Contains(rate, r => Math.Abs(r - sensors.GetCurrentSensorGyro(ttys[0]).X) < 0.1);
        // The second port was never connected, so its Euler reads zero.
        Assert.Equal(System.Numerics.Vector3.Zero, sensors.GetCurrentSensorEuler(ttys[1]));
    }

    [Fact]
    public void DisconnectOneThenAllThenQuitStopsTheStreams()
    {
        Assert.True(Connect(ttys[0]));
        Assert.True(Connect(ttys[1]));
        // Each connect makes the process print a line ending in " start"; the two may come in
        // either order.
        Assert.Equal(2, new[] { AldaTests.ReadLine(standIn), AldaTests.ReadLine(standIn) }.Count(l => l.EndsWith(" start")));

        sensors.DisconnectSensor(ttys[0]);
        Assert.Equal(ttys[0] + " stop", AldaTests.ReadLine(standIn));
        Assert.Equal(1, sensors.GetConnectedSensorCount());
        sensors.DisconnectSensors();
        Assert.Equal(ttys[1] + " stop", AldaTests.ReadLine(standIn));
        Assert.Equal(0, sensors.GetConnectedSensorCount());

        Assert.True(Connect(ttys[1]));
        Assert.Equal(ttys[1] + " start", AldaTests.ReadLine(standIn));
        // Quit alone must stop the stream that is still running.
        Player.Quit();
        Assert.Equal(ttys[1] + " stop", AldaTests.ReadLine(standIn));
    }
}
