using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using WelreLix;
using Xunit;
using static XsDotRig;
using Vector4 = System.Numerics.Vector4;

// Rules under issue 4's jobs: XsDotCallBack's packet buffer; the 001 arrays and vectors on the stand-in.
public class XsDotRuleTests
{
    public XsDotRuleTests() => Player.Reset();

    [Fact]
    public void CallbackBufferKeepsTheNewestPacketsInOrderUpToItsCap()
    {
        string a = D2.Address;
        using (var probe = new XsDotConnectionManager())
        {
            // Not 0: XsDotCallBack(0) spins for ever on the second packet.
            XsDotCallBack all = new XsDotCallBack(1000), three = new XsDotCallBack(3), one = new XsDotCallBack(1);
            foreach (XsDotCallBack c in new[] { all, three, one })
                probe.addXsDotCallbackHandler(c);
            Assert.True(probe.enableDeviceDetection());
            XsPortInfo port = null;
            Assert.True(Until(() => (port = all.getDetectedDots().ToList().FirstOrDefault(p => p.bluetoothAddress().toString() == a)) != null));
            Assert.True(probe.openPort(port));
            XsDotDevice device = probe.device(port.deviceId());
            Assert.False(three.packetAvailable(a));
            Assert.True(device.setOutputRate(120));
            Assert.True(device.startMeasurement(XsPayloadMode.CustomMode5));
            var sent = new List<int>();
            Assert.True(Until(() => { sent.AddRange(Drain(all, a)); return sent.Count >= 8; }));
            Assert.True(device.stopMeasurement());
            Thread.Sleep(50);
            sent.AddRange(Drain(all, a));
            for (int i = 1; i < sent.Count; i++)
                Assert.Equal((sent[i - 1] + 1) % D2.Rows.Length, sent[i]);
            Assert.Equal(sent.Skip(sent.Count - 3), Drain(three, a));
            Assert.Equal(new[] { sent.Last() }, Drain(one, a));
            Assert.False(three.getNextPacket(a).containsOrientation());
        }
    }

    // The samples (row indexes) that a callback holds, oldest first; it is empty afterwards.
    static List<int> Drain(XsDotCallBack callback, string address)
    {
        var rows = new List<int>();
        while (callback.packetAvailable(address))
            using (XsDataPacket p = callback.getNextPacket(address))
            using (XsQuaternion q = p.orientationQuaternion())
                rows.Add(Row(new Vector4((float)q.x(), (float)q.y(), (float)q.z(), (float)q.w()), D2.Rows));
        return rows;
    }

    [Fact]
    public void ArraysAndVectorsKeepTheirOwnNativeStorage()
    {
        var ints = new XsIntArray(2);
        ints.push_back(7);
        var intsCopy = new XsIntArray(ints);
        ints.push_back(-3);
        Assert.Equal(new object[] { 0, 0, 7, -3 }, Items(ints));
        Assert.Equal(new object[] { 0, 0, 7 }, Items(intsCopy));

        var bytes = new XsByteArray(new XsString("bike-fit"));
        Assert.Equal("bike-fit", bytes.toXsString().toString());
        Assert.Equal("fit|fit|", string.Join("|", new[] { bytes.mid(5, 3), bytes.mid(5, 99), bytes.mid(99, 2) }.Select(b => b.toXsString().toString())));
        Assert.Null(new XsByteArray().data());
        SWIGTYPE_p_unsigned_char data = bytes.data();
        Assert.Equal(Ptr(data), Ptr(bytes.data()));
        bytes.Dispose();
        Assert.Null(Native(Ptr(data)));

        var ids = new XsDeviceIdArray(3);
        var idsCopy = new XsDeviceIdArray(ids);
        ids.Dispose();
        Assert.Equal(new object[] { 0UL, 0UL, 0UL }, Items(idsCopy));
        Assert.Throws<ArgumentNullException>(() => new XsDeviceIdArray((XsDeviceIdArray)null));

        var v = new XsVector3(1, 2, 3);
        var copy = new XsVector3(v);
        var fromBase = new XsVector3((XsVector)v);
        v.assign(4, 5, 6);
        Assert.Equal(new[] { 4.0, 5, 6, 1, 2, 3, 1, 2, 3 }, new[] { v, copy, fromBase }.SelectMany(Values));

        // zero3: one shared vector, not assignable, that no Dispose frees.
        XsVector3 zero = XsVector3.zero3();
        Assert.Equal(Ptr(zero), Ptr(XsVector3.zero3()));
        Assert.Throws<InvalidOperationException>(() => zero.assign(1, 1, 1));
        zero.Dispose();
        Assert.Equal(new[] { 0.0, 0, 0 }, Values(XsVector3.zero3()));

        // Dispose deletes once: the native object goes, a second Dispose does nothing, copies stay.
        IntPtr h = Ptr(v), hi = Ptr(ints);
        foreach (IDisposable o in new IDisposable[] { v, v, ints, ints })
            o.Dispose();
        Assert.Null(Native(h) ?? Native(hi));
        Assert.Throws<ObjectDisposedException>(() => v.value(0));
        Assert.Equal(new[] { 1.0, 2, 3 }, Values(copy));
        Assert.Equal(3, Items(intsCopy).Length);
    }

    static IEnumerable<double> Values(XsVector3 v) => new[] { v.value(0), v.value(1), v.value(2) };
}
