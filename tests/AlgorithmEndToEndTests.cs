using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using RealtimeCycling;
using UnityEngine;
using Xunit;

/// <summary>
/// The cycling job as a user runs it: three ALDA stand-in sensors (stubs/alda) stream into
/// InertialSensorManager while the player loop runs, and the calibration screen's calls follow.
/// Each open port keeps a Mono pool thread reading, so on two cores the third connect or the closes
/// may never run unless MONO_THREADS_PER_CPU (8 or so) lets the pool grow.
/// </summary>
public class AlgorithmEndToEndTests
{
    const string SerialComm = @"HARDWARE\DEVICEMAP\SERIALCOMM";

    /// <summary>
    /// A sensor's CSV: 5 s of still N-pose, then 15 s of pedalling at 80 rpm, each shank pitching
    /// 20 + 25 cos(crank) and every segment rolling 2 + 3 sin(crank) about its pose.
    /// </summary>
    internal static string Csv(bool left, bool pelvis, double[] pose)
    {
        var lines = new List<string>();
        for (int i = 0; i < 2000; i++)
        {
            double crank = (i - 500) * 0.8 * Math.PI / 30 + (left ? Math.PI : 0);
            bool pedal = i >= 500;
            double roll = pedal ? 2 + 3 * Math.Sin(crank) : 0;
            double pitch = pedal && !pelvis ? 20 + 25 * Math.Cos(crank) : 0;
            double yaw = pedal ? (left ? 2 : 5) : 0;
            double[] sample = { 0, 0, 1, 0, 0, 0, pose[0] + roll, pose[1] + pitch, (pose[2] + yaw + 540) % 360 - 180 };
            lines.Add(string.Join(",", sample.Select(v => v.ToString("0.###", CultureInfo.InvariantCulture))));
        }
        string csv = Path.GetTempFileName();
        File.WriteAllLines(csv, lines);
        return csv;
    }

    /// <summary>
    /// The stand-in streaming one CSV a sensor, connected as ALDA sensors; ttys in the CSVs' order.
    /// </summary>
    internal static Process ConnectStandIn(string[] csvs, out string[] ttys)
    {
        // Mono keeps a key as first read in a process, so it is emptied before the stand-in fills it.
        Registry.LocalMachine.CreateSubKey(@"HARDWARE\DEVICEMAP").Close();
        Registry.LocalMachine.DeleteSubKeyTree(SerialComm, false);
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AldaStandIn.exe");
        Process standIn = Process.Start(new ProcessStartInfo("mono", exe + " " + string.Join(" ", csvs)) { UseShellExecute = false, RedirectStandardOutput = true });
        InertialSensorManager.Instance.SetSensorType(SensorType.ALDA);
        ttys = csvs.Select(c => standIn.StandardOutput.ReadLine().Split(' ')[1]).ToArray();
        foreach (string tty in ttys)
        {
            var connect = InertialSensorManager.Instance.ConnectSensor(tty);
            Assert.True(Player.RunUntil(() => connect.IsCompleted, 5) && connect.Result, "not connected: " + tty);
        }
        return standIn;
    }

    [Fact]
    public void CalibrationThenPedallingThroughThreeStandInSensors()
    {
        Player.Reset();
        // Right shank, left shank (its yaw from 179 to -179 wraps to 2), pelvis.
        string[] csvs = { Csv(false, false, new double[] { 3, -10, 40 }), Csv(true, false, new double[] { -2, 5, 179 }), Csv(false, true, new double[] { 1, 2, -90 }) };
        Process standIn = ConnectStandIn(csvs, out string[] ttys);
        InertialSensorManager sensors = InertialSensorManager.Instance;
        try
        {

            AlgorithmManager algorithms = AlgorithmManager.Instance;
            Assert.Null(algorithms.GetCurrentAlgorithm());
            algorithms.SetAlgorithm(Algorithm.Cycling, "FW" + Guid.NewGuid(), new Dictionary<string, string> { ["RightShank"] = ttys[0], ["LeftShank"] = ttys[1], ["Pelvic"] = ttys[2] });
            CyclingAlgorithmHandler handler = algorithms.GetCyclingAlgorithmHandler();
            Player.Run(0.3);
            DateTime pose = DateTime.Now;
            handler.SetState(State.StaticPoseCalibration);
            Assert.True(Player.RunUntil(() => handler.GetState() == State.StartingPoseCalibration, 5));
            Assert.InRange((DateTime.Now - pose).TotalSeconds, 3, 3.5);
            Assert.False(handler.IsTrialStarted());
            Assert.True(Player.RunUntil(handler.IsTrialStarted, 5));
            Assert.InRange((DateTime.Now - handler.GetStartTime()).TotalSeconds, 0, 0.2);

            // Three seconds at 80 rpm: four revolutions.
            double last = handler.GetPosition_Ang(Side.Right);
            int wraps = 0;
            Player.RunUntil(() =>
            {
                double angle = handler.GetPosition_Ang(Side.Right);
                wraps += angle < last - 180 ? 1 : 0;
                last = angle;
                return false;
            }, 3);
            Assert.InRange(wraps, 3, 5);
            Assert.InRange(handler.GetCadence(), 77, 83);
            Assert.Equal(2, handler.GetCalibratedEuler(MarkerSet.LshankImuPos).z, 0.1);
            Assert.Equal(5, handler.GetCalibratedEuler(MarkerSet.PelvisImuPos).z, 0.1);
            Assert.Equal(2, handler.GetAverageSwayAngle(MarkerSet.RshankImuPos), 0.5);
            Assert.Equal(new[] { -1.0, 5 }, handler.GetShankMaxSwayAngle(Side.Left).Select(v => Math.Round(v)));
            Assert.Equal(new[] { -1.0, 5 }, handler.GetPelvicMaxSwayAngle().Select(v => Math.Round(v)));

            algorithms.CloseAlgorithm();
            Assert.Null(algorithms.GetCurrentAlgorithm());
            double stopped = handler.GetPosition_Ang(Side.Right);
            Player.Run(0.3);
            Assert.Equal(stopped, handler.GetPosition_Ang(Side.Right));
        }
        finally
        {
            sensors.DisconnectSensors();
            AldaTests.StopAfterClosing(standIn, csvs.Length);
            Registry.LocalMachine.DeleteSubKeyTree(SerialComm, false);
            Array.ForEach(csvs, File.Delete);
            Player.Reset();
        }
    }
}
