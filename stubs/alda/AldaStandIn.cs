// Stands in for ALDA inertial sensors on CP210x USB serial dongles, as ZALDATO.Bike's GearDongleFinder and
// InertialSensor use them. For each CSV given it makes a pseudo-terminal with socat, registers the tty in
// Mono's registry (LocalMachine HARDWARE\DEVICEMAP\SERIALCOMM, value "\Device\Silabser<N>" = tty path, under
// MONO_REGISTRY_PATH), and while the port has been sent "start" (until "stop") writes one AD DA frame per
// CSV sample, looping, at 100 per second. It stops on SIGINT/SIGTERM and removes its registry values.
// Mono keeps a registry key as first read in each process, so start this before the program reads the
// ports, and run one stand-in for all sensors (each process writes back its whole view of the key).
// Usage: mono AldaStandIn.exe SAMPLES.csv [SAMPLES.csv ...]
// CSV: ax,ay,az (g), wx,wy,wz (deg/s), roll,pitch,yaw (deg); one sample a line; a header line is skipped.
using Microsoft.Win32;
using Mono.Unix;
using Mono.Unix.Native;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace AldaStandIn
{
    public class Sensor : IDisposable
    {
        public const int Rate = 100;
        /// <summary>
        /// One skipped byte, the 18 data bytes and two zero bytes, so the parser's all-zero check (20 bytes
        /// after the skipped one) stays inside the frame.
        /// </summary>
        public const byte PayloadLength = 21;
        static readonly double[] FullScales = { 2, 2000, 180 };

        public string TtyPath;
        public string ValueName;
        Process socat;
        byte[][] frames;
        volatile bool streaming;
        volatile bool stopping;
        int next;

        public Sensor(string csvPath)
        {
            frames = ReadSamples(csvPath).Select(Frame).ToArray();
            if (frames.Length == 0)
            {
                throw new InvalidDataException(csvPath + ": no samples");
            }
            var info = new ProcessStartInfo("socat", "-d -d PTY,raw,echo=0 STDIO")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            socat = Process.Start(info);
            string line;
            while (TtyPath == null && (line = socat.StandardError.ReadLine()) != null)
            {
                Match m = Regex.Match(line, @"PTY is (\S+)");
                TtyPath = m.Success ? m.Groups[1].Value : null;
            }
            if (TtyPath == null)
            {
                throw new IOException("socat made no pseudo-terminal");
            }
            new Thread(() => socat.StandardError.ReadToEnd()) { IsBackground = true }.Start();
            new Thread(ReadCommands) { IsBackground = true }.Start();
            new Thread(WriteFrames) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Lines of nine numbers; an empty line or a first line that is not a number is skipped.
        /// </summary>
        public static List<double[]> ReadSamples(string csvPath)
        {
            var samples = new List<double[]>();
            string[] lines = File.ReadAllLines(csvPath);
            for (int i = 0; i < lines.Length; i++)
            {
                string[] cells = lines[i].Split(',');
                if (lines[i].Trim() == "" || (i == 0 && !double.TryParse(cells[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
                {
                    continue;
                }
                if (cells.Length != 9)
                {
                    throw new InvalidDataException(csvPath + ":" + (i + 1) + ": 9 values expected");
                }
                samples.Add(cells.Select(c => double.Parse(c, CultureInfo.InvariantCulture)).ToArray());
            }
            return samples;
        }

        /// <summary>
        /// The raw channels that make Accelerations (Ax=-r2, Ay=-r1, Az=r0), AngularVelocities (Wx=r0,
        /// Wy=-r1, Wz=-r2) and Rotations (Roll=r0, Pitch=-r1, Yaw=-r2) give back the sample.
        /// </summary>
        public static byte[] Frame(double[] sample)
        {
            double[] ordered =
            {
                sample[2], -sample[1], -sample[0],
                sample[3], -sample[4], -sample[5],
                sample[6], -sample[7], -sample[8]
            };
            short[] raws = new short[9];
            for (int i = 0; i < 9; i++)
            {
                double raw = Math.Round(ordered[i] * short.MaxValue / FullScales[i / 3]);
                raws[i] = (short)Math.Max(-short.MaxValue, Math.Min(short.MaxValue, raw));
            }
            return Frame(raws);
        }

        /// <summary>
        /// AD DA, length, payload (a zero byte, nine little-endian int16, two zero bytes), and the checksum
        /// that makes length + payload + checksum wrap to 0.
        /// </summary>
        public static byte[] Frame(short[] raws)
        {
            byte[] frame = new byte[PayloadLength + 4];
            frame[0] = 0xAD;
            frame[1] = 0xDA;
            frame[2] = PayloadLength;
            for (int i = 0; i < 9; i++)
            {
                frame[4 + 2 * i] = (byte)raws[i];
                frame[5 + 2 * i] = (byte)(raws[i] >> 8);
            }
            int sum = 0;
            for (int i = 2; i < frame.Length - 1; i++)
            {
                sum += frame[i];
            }
            frame[frame.Length - 1] = (byte)(-sum);
            return frame;
        }

        void ReadCommands()
        {
            string line;
            while ((line = socat.StandardOutput.ReadLine()) != null)
            {
                string command = line.Trim();
                if (command == "start" || command == "stop")
                {
                    next = 0;
                    streaming = command == "start";
                    Console.WriteLine(TtyPath + " " + command);
                }
            }
        }

        void WriteFrames()
        {
            Stream input = socat.StandardInput.BaseStream;
            Stopwatch clock = Stopwatch.StartNew();
            try
            {
                for (long tick = 1; !stopping; tick++)
                {
                    long wait = tick * 1000 / Rate - clock.ElapsedMilliseconds;
                    if (wait > 0)
                    {
                        Thread.Sleep((int)wait);
                    }
                    if (streaming)
                    {
                        input.Write(frames[next], 0, frames[next].Length);
                        input.Flush();
                        next = (next + 1) % frames.Length;
                    }
                }
            }
            catch (IOException e)
            {
                Console.Error.WriteLine(TtyPath + ": " + e.Message);
            }
        }

        public void Dispose()
        {
            stopping = true;
            if (!socat.HasExited)
            {
                socat.Kill();
            }
            socat.WaitForExit();
        }
    }

    public static class Program
    {
        const string SerialComm = @"HARDWARE\DEVICEMAP\SERIALCOMM";

        /// <summary>
        /// Ends through Environment.Exit: when Main returns, Mono can wait many seconds for a parked
        /// thread-pool thread (the registry's flush timer runs there) before the process ends.
        /// </summary>
        public static void Main(string[] args)
        {
            Environment.Exit(Run(args));
        }

        static int Run(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: mono AldaStandIn.exe SAMPLES.csv [SAMPLES.csv ...]");
                return 2;
            }
            var sensors = new List<Sensor>();
            RegistryKey key = Registry.LocalMachine.CreateSubKey(SerialComm);
            try
            {
                foreach (string csv in args)
                {
                    var sensor = new Sensor(csv);
                    sensors.Add(sensor);
                    int n = 0;
                    while (key.GetValue(@"\Device\Silabser" + n) != null)
                    {
                        n++;
                    }
                    sensor.ValueName = @"\Device\Silabser" + n;
                    key.SetValue(sensor.ValueName, sensor.TtyPath);
                }
                key.Flush();
                for (int i = 0; i < args.Length; i++)
                {
                    Console.WriteLine(sensors[i].ValueName + " " + sensors[i].TtyPath + " " + args[i]);
                }
                UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });
                return 0;
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is FormatException)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            finally
            {
                foreach (Sensor sensor in sensors)
                {
                    if (sensor.ValueName != null)
                    {
                        key.DeleteValue(sensor.ValueName, false);
                    }
                    sensor.Dispose();
                }
                key.Flush();
            }
        }
    }
}
