using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RealtimeCycling
{
    /// <summary>
    /// Turns the realtime samples of the shank and pelvis sensors into what the calibration screen
    /// and the cycling dashboard show: angles relative to the N-pose, each leg's crank angle and the
    /// cadence from its shank pitch, and sway statistics over the trial. Samples arrive on the
    /// sensors' threads while the screens read on the player loop, so every member takes one lock.
    /// </summary>
    public class CyclingAlgorithmHandler
    {
        private static readonly string tagName = "[CyclingAlgorithmHandler]";

        /// <summary>
        /// Length of the still N-pose, as long as the calibration screen's countdown.
        /// </summary>
        private static readonly double STATIC_POSE_SECONDS = 3;

        private readonly object sync = new object();
        private readonly Func<DateTime> clock;
        private readonly Dictionary<string, MarkerSet> markerSetByAddress = new Dictionary<string, MarkerSet>();
        /// <summary>
        /// Indexed by MarkerSet; null for a segment that has no sensor.
        /// </summary>
        private readonly Segment[] segments = new Segment[CyclingAlgorithmUtil.MARKERSETCOUNT];
        /// <summary>
        /// Indexed by Side.
        /// </summary>
        private PedalStroke[] strokes = { new PedalStroke(), new PedalStroke() };
        private State state = State.Idle;
        private DateTime poseStartTime;
        private DateTime startTime;
        private CustomBaseLIne customBaseLine;

        /// <summary>
        /// sensors maps a segment key (a MarkerSet name or alias) to the sensor's address, which
        /// the samples carry as their portName. The clock is the local time unless a test gives one.
        /// </summary>
        public CyclingAlgorithmHandler(Dictionary<string, string> sensors, Func<DateTime> clock = null)
        {
            this.clock = clock ?? (() => DateTime.Now);
            foreach (var sensor in sensors)
            {
                if (Enum.TryParse(sensor.Key, out MarkerSet markerSet) && (int)markerSet >= 0 && (int)markerSet < CyclingAlgorithmUtil.MARKERSETCOUNT)
                {
                    markerSetByAddress[sensor.Value] = markerSet;
                    segments[(int)markerSet] = new Segment();
                }
                else
                {
                    Debug.Log(tagName + $" Sensor key {sensor.Key} is no segment; its data is ignored");
                }
            }
        }

        /// <summary>
        /// One realtime sample (euler = roll, pitch, yaw in degrees) from a sensor's thread.
        /// </summary>
        public void AddRealtimeData(InertialDataUpdateEventArgs e)
        {
            lock (sync)
            {
                if (e.portName == null || !markerSetByAddress.TryGetValue(e.portName, out MarkerSet markerSet))
                {
                    return;
                }
                DateTime now = clock();
                Segment segment = segments[(int)markerSet];
                segment.latest = new double[] { e.euler.X, e.euler.Y, e.euler.Z };
                segment.hasSample = true;

                if (state == State.StaticPoseCalibration)
                {
                    segment.AddPoseSample();
                    if ((now - poseStartTime).TotalSeconds >= STATIC_POSE_SECONDS && segments.All(s => s == null || s.poseCount > 0))
                    {
                        foreach (Segment s in segments.Where(s => s != null))
                        {
                            s.TakeReference();
                        }
                        SetStateLocked(State.StartingPoseCalibration, now);
                    }
                }
                else if (state == State.StartingPoseCalibration || state == State.Trial)
                {
                    if (markerSet != MarkerSet.PelvisImuPos)
                    {
                        Side side = markerSet == MarkerSet.RshankImuPos ? Side.Right : Side.Left;
                        bool steady = strokes[(int)side].Add(segment.Calibrated(1), now);
                        if (steady && state == State.StartingPoseCalibration)
                        {
                            SetStateLocked(State.Trial, now);
                        }
                    }
                    if (state == State.Trial)
                    {
                        segment.AddSway(segment.Calibrated(0));
                    }
                }
            }
        }

        public State GetState()
        {
            lock (sync)
            {
                return state;
            }
        }

        public void SetState(State newState)
        {
            lock (sync)
            {
                SetStateLocked(newState, clock());
            }
        }

        /// <summary>
        /// The segment's latest Euler angles less its N-pose reference, each within ±180 degrees;
        /// zero for a segment without data.
        /// </summary>
        public UnityEngine.Vector3 GetCalibratedEuler(MarkerSet markerSet)
        {
            lock (sync)
            {
                Segment segment = segments[(int)markerSet];
                if (segment == null || !segment.hasSample)
                {
                    return new UnityEngine.Vector3(0, 0, 0);
                }
                return new UnityEngine.Vector3((float)segment.Calibrated(0), (float)segment.Calibrated(1), (float)segment.Calibrated(2));
            }
        }

        /// <summary>
        /// Kept as the dashboard last set it (the same object, which it goes on changing); null
        /// clears it. Nothing in the live figures depends on it.
        /// </summary>
        public void SetCustomBaseLine(CustomBaseLIne customBaseLine)
        {
            lock (sync)
            {
                this.customBaseLine = customBaseLine;
            }
        }

        /// <summary>
        /// That leg's crank angle in degrees, 0 at top dead centre and 180 at bottom dead centre.
        /// </summary>
        public double GetPosition_Ang(Side side)
        {
            lock (sync)
            {
                return strokes[(int)side].angle;
            }
        }

        public bool IsTrialStarted()
        {
            lock (sync)
            {
                return state == State.Trial;
            }
        }

        public DateTime GetStartTime()
        {
            lock (sync)
            {
                return startTime;
            }
        }

        /// <summary>
        /// Revolutions per minute, the mean of the legs that are pedalling; 0 when neither is.
        /// </summary>
        public int GetCadence()
        {
            lock (sync)
            {
                DateTime now = clock();
                double[] cadences = strokes.Select(s => s.Cadence(now)).Where(c => c > 0).ToArray();
                return cadences.Length == 0 ? 0 : (int)Math.Round(cadences.Average());
            }
        }

        /// <summary>
        /// Mean sway (roll relative to the N-pose) of the segment over the trial.
        /// </summary>
        public double GetAverageSwayAngle(MarkerSet markerSet)
        {
            lock (sync)
            {
                Segment segment = segments[(int)markerSet];
                return segment == null || segment.swayCount == 0 ? 0 : segment.swaySum / segment.swayCount;
            }
        }

        /// <summary>
        /// The shank's furthest sway over the trial: lateral (negative roll), then medial
        /// (positive roll).
        /// </summary>
        public double[] GetShankMaxSwayAngle(Side side)
        {
            return GetMaxSway(side == Side.Right ? MarkerSet.RshankImuPos : MarkerSet.LshankImuPos);
        }

        /// <summary>
        /// The pelvis's furthest sway over the trial: right side up (negative x), then left side up
        /// (positive x).
        /// </summary>
        public double[] GetPelvicMaxSwayAngle()
        {
            return GetMaxSway(MarkerSet.PelvisImuPos);
        }

        private double[] GetMaxSway(MarkerSet markerSet)
        {
            lock (sync)
            {
                Segment segment = segments[(int)markerSet];
                return segment == null || segment.swayCount == 0 ? new double[] { 0, 0 } : new double[] { segment.swayMin, segment.swayMax };
            }
        }

        private void SetStateLocked(State newState, DateTime now)
        {
            state = newState;
            if (newState == State.StaticPoseCalibration)
            {
                poseStartTime = now;
                foreach (Segment s in segments.Where(s => s != null))
                {
                    s.ClearPose();
                }
            }
            else if (newState == State.StartingPoseCalibration)
            {
                strokes = new[] { new PedalStroke(), new PedalStroke() };
            }
            else if (newState == State.Trial)
            {
                startTime = now;
                foreach (Segment s in segments.Where(s => s != null))
                {
                    s.ClearSway();
                }
            }
            Debug.Log(tagName + " State " + newState);
        }

        /// <summary>
        /// An angle in degrees brought within ±180.
        /// </summary>
        private static double Wrap(double degrees)
        {
            double wrapped = (degrees + 180) % 360;
            return (wrapped < 0 ? wrapped + 360 : wrapped) - 180;
        }

        /// <summary>
        /// One sensor's latest angles, its N-pose reference and its sway over the trial.
        /// </summary>
        private class Segment
        {
            public bool hasSample;
            public double[] latest = new double[3];
            public double[] reference = new double[3];
            public int poseCount;
            public int swayCount;
            public double swaySum;
            public double swayMin;
            public double swayMax;
            // The reference is the circular mean of the pose, so angles near ±180 average right.
            private double[] poseSin = new double[3];
            private double[] poseCos = new double[3];

            public double Calibrated(int axis)
            {
                return Wrap(latest[axis] - reference[axis]);
            }

            public void ClearPose()
            {
                poseSin = new double[3];
                poseCos = new double[3];
                poseCount = 0;
            }

            public void AddPoseSample()
            {
                for (int i = 0; i < 3; i++)
                {
                    poseSin[i] += Math.Sin(latest[i] * Math.PI / 180);
                    poseCos[i] += Math.Cos(latest[i] * Math.PI / 180);
                }
                poseCount++;
            }

            public void TakeReference()
            {
                for (int i = 0; i < 3; i++)
                {
                    reference[i] = Math.Atan2(poseSin[i], poseCos[i]) * 180 / Math.PI;
                }
            }

            public void ClearSway()
            {
                swayCount = 0;
                swaySum = 0;
            }

            public void AddSway(double sway)
            {
                swayMin = swayCount == 0 ? sway : Math.Min(swayMin, sway);
                swayMax = swayCount == 0 ? sway : Math.Max(swayMax, sway);
                swaySum += sway;
                swayCount++;
            }
        }

        /// <summary>
        /// One leg's pedal stroke from its shank pitch, which swings once per revolution: highest
        /// (shank tilted furthest forward) at top dead centre, lowest at bottom dead centre. A peak
        /// or trough (the last sample of a level top or bottom) counts once the pitch has turned
        /// back by HYSTERESIS degrees. The crank angle is read from where the pitch stands between
        /// the last peak and trough: 0..180 on the way down, 180..360 on the way up. The way is the
        /// one the last turn started, until that half has lasted as long as it did last time, so it
        /// changes at the turn, not once the turn is seen.
        /// </summary>
        private class PedalStroke
        {
            private static readonly double HYSTERESIS = 5;
            /// <summary>
            /// Revolutions outside 20..240 rpm are not pedalling.
            /// </summary>
            private static readonly double MIN_REVOLUTION_SECONDS = 0.25;
            private static readonly double MAX_REVOLUTION_SECONDS = 3;
            /// <summary>
            /// The cadence is the mean of this many last revolutions.
            /// </summary>
            private static readonly int CADENCE_REVOLUTIONS = 3;
            /// <summary>
            /// Pedalling is steady when a revolution is within this share of the one before, so a
            /// single swing of the leg, getting on the bike, starts no trial.
            /// </summary>
            private static readonly double STEADY = 0.25;

            public double angle;
            private bool started;
            private bool seekingPeak = true;
            private double extreme;
            private DateTime extremeTime;
            private double? peak;
            private double? trough;
            private DateTime turnTime;
            private double downSeconds;
            private double upSeconds;
            private readonly List<double> periods = new List<double>();

            /// <summary>
            /// True when this pitch completes a steady revolution: a peak one revolution after the
            /// last, which took about as long as the revolution before it.
            /// </summary>
            public bool Add(double pitch, DateTime time)
            {
                bool revolution = false;
                if (!started || (seekingPeak ? pitch >= extreme : pitch <= extreme))
                {
                    started = true;
                    extreme = pitch;
                    extremeTime = time;
                }
                else if (Math.Abs(pitch - extreme) >= HYSTERESIS)
                {
                    if (seekingPeak)
                    {
                        revolution = AddPeak(extreme, extremeTime);
                    }
                    else
                    {
                        downSeconds = peak.HasValue ? (extremeTime - turnTime).TotalSeconds : 0;
                        trough = extreme;
                        turnTime = extremeTime;
                    }
                    seekingPeak = !seekingPeak;
                    extreme = pitch;
                    extremeTime = time;
                }

                if (peak.HasValue && trough.HasValue && peak.Value - trough.Value > HYSTERESIS)
                {
                    // A half not yet timed is expected to last as long as the other.
                    double up = upSeconds > 0 ? upSeconds : downSeconds;
                    double down = downSeconds > 0 ? downSeconds : upSeconds;
                    double sinceTurn = (time - turnTime).TotalSeconds;
                    bool goingDown = seekingPeak ? up > 0 && sinceTurn >= up : down == 0 || sinceTurn < down;
                    double half = (peak.Value - trough.Value) / 2;
                    double level = Math.Max(-1, Math.Min(1, (pitch - (peak.Value - half)) / half));
                    double fromTop = Math.Acos(level) * 180 / Math.PI;
                    angle = goingDown ? fromTop : (360 - fromTop) % 360;
                }
                return revolution;
            }

            public double Cadence(DateTime now)
            {
                if (periods.Count == 0 || (now - turnTime).TotalSeconds > MAX_REVOLUTION_SECONDS)
                {
                    return 0;
                }
                return 60 / periods.Average();
            }

            /// <summary>
            /// The periods kept are a run of steady revolutions.
            /// </summary>
            private bool AddPeak(double value, DateTime time)
            {
                bool steady = false;
                if (trough.HasValue)
                {
                    upSeconds = (time - turnTime).TotalSeconds;
                    double period = downSeconds + upSeconds;
                    if (downSeconds > 0 && period >= MIN_REVOLUTION_SECONDS && period <= MAX_REVOLUTION_SECONDS)
                    {
                        steady = periods.Count > 0 && Math.Abs(period - periods.Last()) <= STEADY * periods.Last();
                        if (!steady)
                        {
                            periods.Clear();
                        }
                        periods.Add(period);
                        if (periods.Count > CADENCE_REVOLUTIONS)
                        {
                            periods.RemoveAt(0);
                        }
                    }
                    else
                    {
                        periods.Clear();
                    }
                }
                peak = value;
                turnTime = time;
                return steady;
            }
        }
    }
}
