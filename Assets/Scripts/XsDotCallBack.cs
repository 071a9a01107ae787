/*
 * Receives callbacks from the sensor SDK's base class and feeds them back to the app. Found
 * advertisements go into a list, and live data packets are buffered per Bluetooth address in
 * queues capped in size. State, recording and progress callbacks are passed on as events. The SDK
 * calls onLiveDataAvailable, and app code checks packetAvailable or packetsAvailable and then
 * drains with getNextPacket. One lock object guards the detected list and both dictionaries, which
 * stay in step: each address's count equals its queue length. onError only logs and sets
 * ErrorReceived.
 */
using System.Collections.Generic;
using UnityEngine;
using WelreLix;

/// <summary>
/// XsDotCallBack 设计方案：从 Xs Service Layer 捕获到的数据存储在 XsDotCallBack 的内部缓冲区中。
/// 应用程序可以检查缓冲区是否有数据，如果有则从缓冲区中获取数据包。
/// 确保应用程序定期检查数据，以避免缓冲区内存使用量无限增长！
/// （相应地设置最大缓冲区大小）..
/// </summary>
public class XsDotCallBack : XsDotCallback
{
    private List<XsPortInfo> _detectedDots;
    private bool _errorReceived;
    /// <summary>
    /// The per-address packet cap, taken from the constructor, which defaults to 5.
    /// </summary>
    private uint _maxNumberOfPacketsInBuffer;
    /// <summary>
    /// Mirrors each address's queue length, so availability checks never touch the queues.
    /// </summary>
    private Dictionary<string, uint> _numberOfPacketsInBuffer;
    private Dictionary<string, Queue<XsDataPacket>> _packetBuffer;
    public delegate void onDeviceStateChangedEventHandler(object sender, XsDotDevice device, XsDeviceState newState, XsDeviceState oldState);
    public delegate void OnProgressUpdateEventHandler(object sender, XsDotDevice device, int current, int total, XsString identifier);
    public delegate void OnRecordDataUpdateEventHandler(object sender, XsDotDevice device, XsDataPacket packet);
    public delegate void OnUsbProgressUpdateEventHandler(object sender, XsDotUsbDevice device, int current, int total, XsString identifier);
    public delegate void OnUsbRecordDataUpdateEventHandler(object sender, XsDotUsbDevice device, XsDataPacket packet);
    public event onDeviceStateChangedEventHandler OnDeviceStateChanged;
    public event OnRecordDataUpdateEventHandler OnRecordDataUpdate;
    public event OnUsbRecordDataUpdateEventHandler OnUsbRecordDataUpdate;
    public event OnProgressUpdateEventHandler OnProgressUpdate;
    public event OnUsbProgressUpdateEventHandler OnUsbProgressUpdate;
    public System.EventHandler<XsDotDevice> OnRecordedDataDone;
    public System.EventHandler<XsDotUsbDevice> OnUsbRecordedDataDone;

    /// <summary>
    /// C# locks are reentrant, so getNextPacket can take this lock again while onLiveDataAvailable
    /// already holds it, without deadlocking.
    /// </summary>
    private object _lockThis;


    public XsDotCallBack(uint maxBufferSize = 5)
    {
        _detectedDots = new List<XsPortInfo>();
        MaxNumberOfPacketsInBuffer = maxBufferSize;
        NumberOfPacketsInBuffer = new Dictionary<string, uint>();
        PacketBuffer = new Dictionary<string, Queue<XsDataPacket>>();

        _lockThis = new object();
    }

    public bool ErrorReceived
    {
        get { return _errorReceived; }
        set { _errorReceived = value; }
    }

    private List<XsPortInfo> DetectedDots
    {
        get { return _detectedDots; }
        set { _detectedDots = value; }
    }

    private uint MaxNumberOfPacketsInBuffer
    {
        get { return _maxNumberOfPacketsInBuffer; }
        set { _maxNumberOfPacketsInBuffer = value; }
    }

    private Dictionary<string, uint> NumberOfPacketsInBuffer
    {
        get { return _numberOfPacketsInBuffer; }
        set { _numberOfPacketsInBuffer = value; }
    }

    private Dictionary<string, Queue<XsDataPacket>> PacketBuffer
    {
        get { return _packetBuffer; }
        set { _packetBuffer = value; }
    }

    /// <summary>
    /// Returns the same list onAdvertisementFound appends to, so advertisements found later appear
    /// in it.
    /// </summary>
    public List<XsPortInfo> getDetectedDots()
    {
        lock(_lockThis)
        {
            return DetectedDots;
        }
    }

    protected override void onAdvertisementFound(XsPortInfo portInfo)
    {
        lock(_lockThis)
        {
            DetectedDots.Add(portInfo);
        }
    }

    protected override void onBatteryUpdated(XsDotDevice device, int batteryLevel, int chargingStatus) { }

    protected override void onError(XsResultValue result, XsString error)
    {
        Debug.Log("Error XsResultValue: " + System.Enum.GetName(typeof(XsResultValue), result) + error.toString());
        ErrorReceived = true;
    }

    protected override void onDeviceStateChanged(XsDotDevice device, XsDeviceState newState, XsDeviceState oldState)
    {
        OnDeviceStateChanged?.Invoke(this, device, newState, oldState);
    }

    /// <summary>
    /// Returns true only when every given device has at least one buffered packet. An empty device
    /// list returns true.
    /// </summary>
    public bool packetsAvailable(List<XsDotDevice> connectedXsDotDevices)
    {
        for(var i = 0; i < connectedXsDotDevices.Count; i++)
        {
            if(!packetAvailable(connectedXsDotDevices[i].portInfo().bluetoothAddress().toString()))
            {
                return false;
            }
        }
        return true;
    }

    public bool packetAvailable(string bluetoothAddress)
    {
        lock(_lockThis)
        {
            if (!NumberOfPacketsInBuffer.ContainsKey(bluetoothAddress))
            {
                return false;
            }

            return NumberOfPacketsInBuffer[bluetoothAddress] != 0;
        }
    }

    /// <summary>
    /// With nothing buffered it returns a new empty packet, not null. Otherwise it removes and
    /// returns the oldest packet, keeping the order first in, first out.
    /// </summary>
    public XsDataPacket getNextPacket(string bluetoothAddress)
    {
        if (!packetAvailable(bluetoothAddress))
        {
            return new XsDataPacket();
        }

        lock(_lockThis)
        {
            var oldest_packet = PacketBuffer[bluetoothAddress].Peek();
            PacketBuffer[bluetoothAddress].Dequeue();
            NumberOfPacketsInBuffer[bluetoothAddress]--;

            return oldest_packet;
        }


    }

    /// <summary>
    /// For a known address, the oldest packets are dropped until the count is below the cap, and
    /// then the new one is added. With a cap of 5 and 5 buffered, one is dropped, leaving 4, and
    /// the add brings it back to 5. With a cap of 0 the != 0 check ends the loop at 0, so the queue
    /// holds one packet.
    /// </summary>
    protected override void onLiveDataAvailable(XsDotDevice device, XsDataPacket packet)
    {
        lock(_lockThis)
        {
            var bluetoothAddress = device.portInfo().bluetoothAddress().toString();

            if (NumberOfPacketsInBuffer.ContainsKey(bluetoothAddress))
            {
                // 缓冲区已满，移除最旧的条目
                while (NumberOfPacketsInBuffer[bluetoothAddress] != 0 && NumberOfPacketsInBuffer[bluetoothAddress] >= MaxNumberOfPacketsInBuffer)
                {
                    getNextPacket(bluetoothAddress);
                }
            }
            else
            {
                NumberOfPacketsInBuffer.Add(bluetoothAddress, 0);
            }

            if (PacketBuffer.ContainsKey(bluetoothAddress))
            {
                // The queue stores a new packet built from the received one, not the received
                // object itself.
                PacketBuffer[bluetoothAddress].Enqueue(new XsDataPacket(packet));
            }
            else
            {
                PacketBuffer.Add(bluetoothAddress, new Queue<XsDataPacket>());
                PacketBuffer[bluetoothAddress].Enqueue(new XsDataPacket(packet));
            }

            // The count is raised only after the enqueue, so it matches the queue length once the
            // lock is released.
            NumberOfPacketsInBuffer[bluetoothAddress]++;
        }
    }

    /// <summary>
    /// The recorded-data, progress and done callbacks, for both Bluetooth and USB devices, are
    /// passed on unchanged and do nothing when no handler is attached.
    /// </summary>
    protected override void onRecordedDataAvailable(XsDotDevice device, XsDataPacket packet)
    {
        OnRecordDataUpdate?.Invoke(this, device, packet);
    }
    protected override void onRecordedDataAvailable(XsDotUsbDevice device, XsDataPacket packet)
    {
        OnUsbRecordDataUpdate?.Invoke(this, device, packet);
    }
    protected override void onProgressUpdated(XsDotDevice device, int current, int total, XsString identifier)
    {
        OnProgressUpdate?.Invoke(this, device, current, total, identifier);
    }
    protected override void onProgressUpdated(XsDotUsbDevice device, int current, int total, XsString identifier)
    {
        OnUsbProgressUpdate?.Invoke(this, device, current, total, identifier);
    }
    protected override void onRecordedDataDone(XsDotDevice device)
    {
        OnRecordedDataDone?.Invoke(this, device);
    }
    protected override void onRecordedDataDone(XsDotUsbDevice device)
    {
        OnUsbRecordedDataDone?.Invoke(this, device);
    }
}
