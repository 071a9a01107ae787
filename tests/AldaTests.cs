using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Xunit;
using ZALDATO.Bike;

/// <summary>
/// ZALDATO.Bike on the ALDA stand-in (stubs/alda), run as a child process. The test run's LD_PRELOAD (pty
/// shim) and MONO_REGISTRY_PATH come from stubs/alda/bin/alda.runsettings. They share SERIALCOMM with any
/// other test that starts the stand-in, so they rely on the run's tests going one at a time.
/// </summary>
public class AldaTests
{
    internal const string SerialComm = @"HARDWARE\DEVICEMAP\SERIALCOMM";
    internal static readonly double[] FullScales = { 2, 2, 2, 2000, 2000, 2000, 180, 180, 180 };
    internal static readonly double[][] Samples =
    {
        new double[] { 0.02, -0.05, 0.98, 12.5, -3, 1.5, 2, -15, 30 },
        new double[] { -0.5, 0.25, 1.5, -300, 40, -7.5, -120, 45, -170 }
    };

    /// <summary>
    /// Starts the stand-in with one CSV of Samples per sensor and adds the sensors' tty paths to ttys.
    /// </summary>
    internal static Process StartStandIn(int sensors, List<string> ttys)
    {
        string csv = Path.GetTempFileName();
        File.WriteAllLines(csv, Samples.Select(s => string.Join(",", s.Select(v => v.ToString(CultureInfo.InvariantCulture)))));
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AldaStandIn.exe");
        var info = new ProcessStartInfo("mono", exe + string.Concat(Enumerable.Repeat(" " + csv, sensors)))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        };
        Process standIn = Process.Start(info);
        for (int i = 0; i < sensors; i++)
        {
            ttys.Add(ReadLine(standIn).Split(' ')[1]);
        }
        File.Delete(csv);
        return standIn;
    }

    internal static string ReadLine(Process standIn)
    {
        var line = standIn.StandardOutput.ReadLineAsync();
        Assert.True(line.Wait(5000), "the stand-in said nothing");
        return line.Result;
    }

    /// <summary>
    /// Stops the stand-in once each of ports has sent "stop" (a port closes right after it; killed
    /// sooner, the stand-in leaves it reading errors).
    /// </summary>
    internal static void StopAfterClosing(Process standIn, int ports)
    {
        for (int stops = 0; stops < ports;)
        {
            var line = standIn.StandardOutput.ReadLineAsync();
            if (!line.Wait(5000) || line.Result == null)
            {
                break;
            }
            stops += line.Result.EndsWith(" stop") ? 1 : 0;
        }
        Stop(standIn);
    }

    internal static void Stop(Process standIn)
    {
        Process.Start("kill", "-TERM " + standIn.Id).WaitForExit();
        Assert.True(standIn.WaitForExit(5000));
    }

    [Fact]
    public void DongleFinderListsRegisteredPorts()
    {
        // Windows always has DEVICEMAP; without it GetCP210xComPortList throws.
        Registry.LocalMachine.CreateSubKey(@"HARDWARE\DEVICEMAP").Close();
        Registry.LocalMachine.DeleteSubKeyTree(SerialComm, false);
        Assert.Empty(GearDongleFinder.ListCP210xComPortName);
        Assert.Equal("", GearDongleFinder.PortName);
        Assert.Equal("", GearDongleFinder.BtComPortName);

        var ttys = new List<string>();
        Process standIn = StartStandIn(2, ttys);
        try
        {
            // Mono keeps a key as this process first reads it, so it is read only now.
            Registry.LocalMachine.OpenSubKey(SerialComm, true).SetValue(@"\Device\BthModem0", "/dev/rfcomm0");
            List<string> ports = GearDongleFinder.ListCP210xComPortName;
            Assert.Equal(ttys.OrderBy(t => t), ports.OrderBy(t => t));
            Assert.Equal(ports, GearDongleFinder.ListPortName);
            Assert.Equal(ports[0], GearDongleFinder.CP210xComPortName);
            Assert.Equal(ports[0], GearDongleFinder.PortName);
            Assert.Equal("/dev/rfcomm0", GearDongleFinder.BtComPortName);
        }
        finally
        {
            Stop(standIn);
            Registry.LocalMachine.DeleteSubKeyTree(SerialComm, false);
        }
    }

    [Fact]
    public void SensorStreamsSamplesBetweenStartAndStop()
    {
        var ttys = new List<string>();
        Process standIn = StartStandIn(2, ttys);
        var sensor = new InertialSensor(ttys[0]);
        var updates = new BlockingCollection<double[]>();
        sensor.OnUpdate += (s, e) => updates.Add(new[] { e.a.Ax, e.a.Ay, e.a.Az, e.w.Wx, e.w.Wy, e.w.Wz, e.r.Roll, e.r.Pitch, e.r.Yaw });
        var reads = new ConcurrentQueue<int>();
        sensor.serialPort.DataReceived += (s, e) => reads.Enqueue(e.Data.Length);
        try
        {
            sensor.Open();
            Assert.Equal(ttys[0] + " start", ReadLine(standIn));
            var seen = new HashSet<int>();
            while (seen.Count < Samples.Length)
            {
                Assert.True(updates.TryTake(out double[] v, 2000), "no update");
                int k = Array.FindIndex(Samples, s => s.Select((x, i) => Math.Abs(x - v[i]) <= FullScales[i] / 32767).All(ok => ok));
                Assert.True(k >= 0, "not a sample: " + string.Join(",", v));
                seen.Add(k);
            }
            // Each read hands on the bytes read: whole frames as the stand-in writes them, no padding.
            Assert.All(reads, n => Assert.Equal(0, n % AldaStandIn.Sensor.Frame(new short[9]).Length));

            sensor.Close();
            Assert.Equal(ttys[0] + " stop", ReadLine(standIn));
            for (int i = 0; i < 50 && sensor.serialPort.IsOpen; i++)
            {
                Thread.Sleep(100);
            }
            bool closed = false;
            sensor.OnClosed += (s, e) => closed = e.IsClosed;
            sensor.Close();
            Assert.True(closed);

            // A listed port closes by its index while the main port is closed.
            sensor.ls_serialPort.Add(new ReliableSerialPort(ttys[1], 921600, Parity.None, 8, StopBits.One));
            sensor.OpenList(0);
            Assert.Equal(ttys[1] + " start", ReadLine(standIn));
            sensor.Close(0);
            Assert.Equal(ttys[1] + " stop", ReadLine(standIn));
            for (int i = 0; i < 50 && sensor.ls_serialPort[0].IsOpen; i++)
            {
                Thread.Sleep(100);
            }
        }
        finally
        {
            Stop(standIn);
        }
    }

    /// <summary>
    /// A chunk as ReliableSerialPort hands it on: the bytes read, here the parts.
    /// </summary>
    static byte[] Chunk(params byte[][] parts)
    {
        return parts.SelectMany(p => p).ToArray();
    }

    [Fact]
    public void ParserSkipsBadBytesAndKeepsLaterFrames()
    {
        var sensor = new InertialSensor("unopened");
        var yaws = new List<double>();
        sensor.OnUpdate += (s, e) => yaws.Add(Math.Round(e.r.Yaw, 2));
        byte[] first = AldaStandIn.Sensor.Frame(Samples[0]);
        byte[] second = AldaStandIn.Sensor.Frame(Samples[1]);
        byte[] badSum = (byte[])first.Clone();
        badSum[badSum.Length - 1]++;

        // A frame split over two chunks is lost, and so is one cut short inside a chunk; a chunk's last frame is kept.
        sensor.serialPort.OnDataReceived(Chunk(new byte[] { 0x01, 0xAD, 0x07 }, badSum, AldaStandIn.Sensor.Frame(new short[9]), first, second.Take(12).ToArray()));
        sensor.serialPort.OnDataReceived(Chunk(second.Skip(12).ToArray(), first.Take(10).ToArray(), second));

        Assert.Equal(new[] { 30.0, -170.0 }, yaws);
    }

    [Fact]
    public void InertialDataScalesRawsAndTakesOffsetsOnNextRaws()
    {
        short[] raws = { 16384, -32767, 8192 };
        var a = new Accelerations(2) { RawsInShort = raws };
        Assert.Equal(new[] { -8192 * 2.0 / 32767, 2, 16384 * 2.0 / 32767 }, new[] { a.Ax, a.Ay, a.Az });

        a.OffsetsInShort = new short[] { 16384, 0, 8192 };
        Assert.Equal(16384 * 2.0 / 32767, a.Az);
        a.RawsInShort = raws;
        Assert.Equal(new[] { 0.0, 2, 0 }, new[] { a.Ax, a.Ay, a.Az });

        var r = new Rotations(180) { RawsInShort = new short[] { 32767, 32767, -32767 } };
        Assert.Equal(new[] { 180.0, -180, 180 }, new[] { r.Roll, r.Pitch, r.Yaw });

        Assert.Equal(new[] { 2.0, 2, 0 }, new Given(new short[] { 32767, 0, 100 }, new short[] { 0, -32767, 100 }, 2).Values);
    }

    /// <summary>
    /// Data built with its raws, offsets and full scale at once.
    /// </summary>
    class Given : InertialData
    {
        public Given(short[] raw, short[] offset, double fullscale) : base(raw, offset, fullscale) { }
        public double[] Values => values;
    }
}
