/*
 * Tests XsDotCallBack's per-address packet buffer directly through an XsDotConnectionManager. Four
 * callbacks with caps 1000, 3, 1 and 0 receive the same measurement from D2, which is stopped and
 * then drained. The cap-1000 buffer gives the full sequence, whose row indexes must step by one
 * modulo D2.Rows.Length; each smaller buffer must hold the newest packets of that sequence, oldest
 * first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using WelreLix;
using Xunit;
using static XsDotRig;
using Vector4 = System.Numerics.Vector4;

// Rules under issue 4's jobs: XsDotCallBack's packet buffer.
public class XsDotRuleTests
{
    /// <summary>
    /// Each test starts on a fresh player loop, which Until runs on.
    /// </summary>
    public XsDotRuleTests() => Player.Reset();

    [Fact]
    public void CallbackBufferKeepsTheNewestPacketsInOrderUpToItsCap()
    {
        string a = D2.Address;
        using (var probe = new XsDotConnectionManager())
        {
            // A cap of 0 keeps one packet, as 1 does.
            XsDotCallBack all = new XsDotCallBack(1000), three = new XsDotCallBack(3), one = new XsDotCallBack(1), zero = new XsDotCallBack(0);
            foreach (XsDotCallBack c in new[] { all, three, one, zero })
                probe.addXsDotCallbackHandler(c);
            Assert.True(probe.enableDeviceDetection());
            XsPortInfo port = null;
            // port is assigned inside the lambda, so Until keeps retrying until D2 has been
            // detected.
            Assert.True(Until(() => (port = all.getDetectedDots().ToList().FirstOrDefault(p => p.bluetoothAddress().toString() == a)) != null));
            Assert.True(probe.openPort(port));
            XsDotDevice device = probe.device(port.deviceId());
            // No packet is buffered before the measurement starts.
            Assert.False(three.packetAvailable(a));
            Assert.True(device.setOutputRate(120));
            Assert.True(device.startMeasurement(XsPayloadMode.CustomMode5));
            var sent = new List<int>();
            Assert.True(Until(() => { sent.AddRange(Drain(all, a)); return sent.Count >= 8; }));
            Assert.True(device.stopMeasurement());
            // The short sleep lets packets already sent arrive before the final drain.
            Thread.Sleep(50);
            sent.AddRange(Drain(all, a));
            for (int i = 1; i < sent.Count; i++)
                Assert.Equal((sent[i - 1] + 1) % D2.Rows.Length, sent[i]);
            Assert.Equal(sent.Skip(sent.Count - 3), Drain(three, a));
            Assert.Equal(new[] { sent.Last() }, Drain(one, a));
            Assert.Equal(new[] { sent.Last() }, Drain(zero, a));
            // After Drain the buffer is empty, and getNextPacket then returns a packet without an
            // orientation.
            Assert.False(three.getNextPacket(a).containsOrientation());
        }
    }

    // The samples (row indexes) that a callback holds, oldest first; it is empty afterwards.
    static List<int> Drain(XsDotCallBack callback, string address)
    {
        // Each packet and its quaternion are disposed; Row fails the test when no row matches.
        var rows = new List<int>();
        while (callback.packetAvailable(address))
            using (XsDataPacket p = callback.getNextPacket(address))
            using (XsQuaternion q = p.orientationQuaternion())
                rows.Add(Row(new Vector4((float)q.x(), (float)q.y(), (float)q.z(), (float)q.w()), D2.Rows));
        return rows;
    }
}
