/*
 * Feeds a CyclingAlgorithmHandler synthetic samples on a test clock and checks its states,
 * calibrated angles, crank angle, cadence and sway. xUnit builds a new instance, and so a new
 * handler, for each test. Stream moves `t` and `now` on by 10 ms per step, so the handler's clock
 * and the sample formulas agree. Each test first calibrates with a held pose, then streams
 * pedalling or still poses built from Crank and Pitch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using RealtimeCycling;
using Xunit;

/// <summary>
/// The cycling algorithm's rules, on synthetic samples from three sensors at 100 a second and a
/// test clock. Pedalling shanks pitch 20 + 25 cos(crank), the left half a turn behind the right.
/// </summary>
public class AlgorithmTests
{
    // The pairing panel's keys (BodyPos names) with the sensors' addresses.
    static readonly Dictionary<string, string> Sensors = new Dictionary<string, string> { ["RightShank"] = "R", ["LeftShank"] = "L", ["Pelvic"] = "P" };
    DateTime now = new DateTime(2024, 5, 1, 9, 0, 0);
    double t;
    readonly CyclingAlgorithmHandler handler;

    public AlgorithmTests()
    {
        // The lambda reads the field on every call, so each AddMilliseconds in Stream is seen by
        // the handler as time passing.
        handler = new CyclingAlgorithmHandler(Sensors, () => now);
    }

    /// <summary>
    /// Streams the seconds; angles(address, t) gives roll, pitch, yaw.
    /// </summary>
    void Stream(double seconds, Func<string, double, Vector3> angles, Action afterEach = null)
    {
        // Rounding keeps the step count exact, so 3.05 s gives 305 steps whatever the
        // floating-point product comes to.
        for (int i = 0; i < Math.Round(seconds * 100); i++)
        {
            t += 0.01;
            now = now.AddMilliseconds(10);
            foreach (string address in Sensors.Values)
            {
                // All three sensors get one sample per step, with the same clock reading.
                handler.AddRealtimeData(new InertialDataUpdateEventArgs(address, 0, new Vector3(0, 0, 1), Vector3.Zero, angles(address, t), null));
            }
            afterEach?.Invoke();
        }
    }

    void Calibrate(Func<string, double, Vector3> pose)
    {
        handler.SetState(State.StaticPoseCalibration);
        // Just over three seconds of the held pose moves the handler on to
        // StartingPoseCalibration.
        Stream(3.05, pose);
        Assert.Equal(State.StartingPoseCalibration, handler.GetState());
    }

    /// <summary>
    /// Degrees are seconds × rpm × 6, with the left side 180 further on. For example, 1 s at 75 rpm
    /// gives 450 % 360 = 90.
    /// </summary>
    static double Crank(string address, double pedalled, double rpm) => (pedalled * rpm * 6 + (address == "L" ? 180 : 0)) % 360;

    /// <summary>
    /// The pitch is 45 at crank 0 and -5 at crank 180.
    /// </summary>
    static float Pitch(string address, double pedalled, double rpm) => (float)(20 + 25 * Math.Cos(Crank(address, pedalled, rpm) * Math.PI / 180));

    /// <summary>
    /// This is the shortest distance between two angles, from 0 to 180. For a=350 and b=10, (340 +
    /// 540) % 360 = 160, then |160 - 180| = 20.
    /// </summary>
    static double Apart(double a, double b) => Math.Abs(((a - b) % 360 + 540) % 360 - 180);

    [Fact]
    public void NPoseIsTheReferenceAndAnglesWrapWithin180()
    {
        Assert.Equal(State.Idle, handler.GetState());
        handler.SetState(State.StaticPoseCalibration);
        // Yaw either side of ±180 averages to 180.
        Stream(2.9, (a, s) => new Vector3(10, 170, Math.Round(s * 100) % 2 == 0 ? 178 : -178));
        Assert.Equal(State.StaticPoseCalibration, handler.GetState());
        // A yaw of exactly 180 for the last 0.15 s completes the 3.05 s hold.
        Stream(0.15, (a, s) => new Vector3(10, 170, 180));
        Assert.Equal(State.StartingPoseCalibration, handler.GetState());

        // The expected angles come from subtracting the pose (10, 170, 180): roll 15-10 = 5, pitch
        // -175-170 = -345 wraps to 15, and yaw 170-180 = -10.
        Stream(0.01, (a, s) => new Vector3(15, -175, 170));
        UnityEngine.Vector3 e = handler.GetCalibratedEuler(MarkerSet.RshankImuPos);
        Assert.Equal(5, e.x, 0.01);
        Assert.Equal(15, e.y, 0.01);
        Assert.Equal(-10, e.z, 0.01);
    }

    [Fact]
    public void PedallingStartsTheTrialWithCadenceAndCrankAngle()
    {
        Calibrate((a, s) => Vector3.Zero);
        // Seated still, right crank at top dead centre: no trial yet.
        Stream(1, (a, s) => new Vector3(0, Pitch(a, 0, 75), 0));
        Assert.False(handler.IsTrialStarted());

        DateTime pedalStart = now;
        double t0 = t, last = 0, worst = 0;
        int wraps = 0;
        Stream(6, (a, s) => new Vector3(0, Pitch(a, s - t0, 75), 0), () =>
        {
            double right = handler.GetPosition_Ang(Side.Right);
            // A drop of more than 180 degrees between steps is counted as one pass through 360.
            wraps += right < last - 180 ? 1 : 0;
            last = right;
            // The check waits past 2 s because the trial only starts at about 1.7 s.
            if (t - t0 > 2)
            {
                worst = Math.Max(worst, Math.Max(Apart(right, Crank("R", t - t0, 75)), Apart(handler.GetPosition_Ang(Side.Left), Crank("L", t - t0, 75))));
            }
        });
        Assert.True(handler.IsTrialStarted());
        // It starts once two steady revolutions are seen.
        Assert.InRange((handler.GetStartTime() - pedalStart).TotalSeconds, 1.6, 1.8);
        Assert.Equal(75, handler.GetCadence());
        // 7.5 revolutions from top dead centre pass it 7 times.
        Assert.Equal(7, wraps);
        Assert.True(worst < 2, "crank angle off by " + worst);

        // Holding the shanks at a constant pitch for over three seconds brings the cadence back to
        // zero.
        Stream(3.1, (a, s) => new Vector3(0, 30, 0));
        Assert.Equal(0, handler.GetCadence());
    }

    [Fact]
    public void SwayIsRollFromTheNPoseOverTheTrialOnly()
    {
        // The pose roll is 4 for R and P and -2 for L, and later rolls are measured from it.
        Calibrate((a, s) => new Vector3(a == "L" ? -2 : 4, 0, 0));
        // A lean while seated, before the trial, is not counted.
        Stream(1, (a, s) => new Vector3(30, Pitch(a, 0, 60), 0));
        double t0 = t;
        // Once a revolution about a mean: right 2 ± 3, left -1 ± 2, pelvis 0.5 ± 2 from the pose.
        Stream(6, (a, s) =>
        {
            float sway = (float)Math.Sin(Crank(a, s - t0, 60) * Math.PI / 180);
            // Minus the pose, right is 6-4 = 2 ± 3 (-1 to 5), left is -3+2 = -1 ± 2 (-3 to 1), and
            // pelvis is 4.5-4 = 0.5 ± 2 (-1.5 to 2.5).
            float roll = a == "R" ? 6 + 3 * sway : a == "L" ? -3 + 2 * sway : 4.5f + 2 * sway;
            return new Vector3(roll, Pitch(a, s - t0, 60), 0);
        });
        Assert.True(handler.IsTrialStarted());

        Assert.Equal(2, handler.GetAverageSwayAngle(MarkerSet.RshankImuPos), 0.25);
        Assert.Equal(-1, handler.GetAverageSwayAngle(MarkerSet.LshankImuPos), 0.25);
        Assert.Equal(0.5, handler.GetAverageSwayAngle(MarkerSet.PelvisImuPos), 0.25);
        Assert.Equal(new[] { -1.0, 5 }, handler.GetShankMaxSwayAngle(Side.Right).Select(v => Math.Round(v, 2)));
        Assert.Equal(new[] { -3.0, 1 }, handler.GetShankMaxSwayAngle(Side.Left).Select(v => Math.Round(v, 2)));
        Assert.Equal(new[] { -1.5, 2.5 }, handler.GetPelvicMaxSwayAngle().Select(v => Math.Round(v, 2)));
    }

    [Fact]
    public void SensorKeysParseUnderBodyPosAndMarkerSetNames()
    {
        foreach (var (bodyPos, name, markerSet) in new[] { ("RightShank", "RshankImuPos", MarkerSet.RshankImuPos), ("LeftShank", "LshankImuPos", MarkerSet.LshankImuPos), ("Pelvic", "PelvisImuPos", MarkerSet.PelvisImuPos) })
        {
            // The BodyPos key names parse as MarkerSet values as well.
            Assert.Equal(markerSet, (MarkerSet)Enum.Parse(typeof(MarkerSet), bodyPos));
            Assert.Equal(markerSet, (MarkerSet)Enum.Parse(typeof(MarkerSet), name));
        }

        // A key that is no segment is left out.
        var byName = new CyclingAlgorithmHandler(new Dictionary<string, string> { ["PelvisImuPos"] = "P", ["Knee"] = "K" });
        byName.AddRealtimeData(new InertialDataUpdateEventArgs("K", 0, Vector3.Zero, Vector3.Zero, new Vector3(9, 9, 9), null));
        byName.AddRealtimeData(new InertialDataUpdateEventArgs("P", 0, Vector3.Zero, Vector3.Zero, new Vector3(1, 2, 3), null));
        // The pelvis reads P's roll of 1, not the 9 sent from K.
        Assert.Equal(1, byName.GetCalibratedEuler(MarkerSet.PelvisImuPos).x);
    }
}
