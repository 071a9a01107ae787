/*
 * Reads framed inertial data from serial ports and raises an update event with decoded
 * acceleration, angular velocity and angle. Each chunk from a ReliableSerialPort read is copied
 * into a byte list. A decoding loop then scans that list for 0xAD 0xDA frames, checks a one-byte
 * checksum and decodes three little-endian triples into reused InertialData objects. The
 * single-port path stores its results in a, w and r, while the list path keeps one set per port,
 * chosen by the port name's position in mlsPortName. Open and Close send "start" and "stop" lines
 * to the device around the reading.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;

namespace ZALDATO.Bike
{
    public class InertialSensor : IDisposable
    {
        #region Features
        // 角速度[°/s]
        private double[] AngulerVelocities = new double[3];
        // 傾斜角[°]
        private double[] Angle = new double[3];

        private double[] a_Offset = new double[3] { 0, 0, 0 };
        private double[] w_Offset = new double[3] { 0, 0, 0 };

        private double[] angle_Offset = new double[3] { 0, 0, 0 };
        #endregion

        #region fields
        protected bool disposed = false;
        /// <summary>
        /// Callers fill this list; OpenList, Close(int) and CloseList index into it directly, so an
        /// index past its end throws ArgumentOutOfRangeException.
        /// </summary>
        public List<ReliableSerialPort> ls_serialPort = new List<ReliableSerialPort>();
        /// <summary>
        /// A port name's index here selects its entry in ls_acc, ls_AngVel and ls_rot, so it must
        /// sit at index 0 or 1 to match their two entries.
        /// </summary>
        public List<string> mlsPortName = new List<string>();
        public ReliableSerialPort serialPort;
        public string sPortName = string.Empty;
        /// <summary>
        /// Full scales are ±2 for acceleration, ±2000 for angular velocity and ±180 for angles,
        /// each reached when raw minus offset is 32767.
        /// </summary>
        private Accelerations a = new Accelerations(2);
        private AngularVelocities w = new AngularVelocities(2000);
        private Rotations r = new Rotations(180);
        private List<byte> rawDataList = new List<byte>(256);
        private List<byte> rawDataList2 = new List<byte>(256);
        /// <summary>
        /// Two preallocated sets, one per port on the list path; their objects are reused for every
        /// frame, so handlers receive the same instances each time.
        /// </summary>
        private List<Accelerations> ls_acc = new List<Accelerations>() { new Accelerations(2), new Accelerations(2) };
        private List<AngularVelocities> ls_AngVel = new List<AngularVelocities>() { new AngularVelocities(2000), new AngularVelocities(2000) };
        private List<Rotations> ls_rot = new List<Rotations>() { new Rotations(180), new Rotations(180) };

        byte[] baPrefix = { 0xAD, 0xDA };
        private bool disposedValue;
        #endregion
        #region CTOR
        /// <summary>
        /// Only the single port is created and wired to serial_DataReceived here; it is not opened
        /// until Open.
        /// </summary>
        public InertialSensor(string portName)
        {
            sPortName = portName;
            // 921600 baud, 8 data bits, no parity, one stop bit.
            serialPort = new ReliableSerialPort(portName, 921600, Parity.None, 8, StopBits.One);
            serialPort.DataReceived += serial_DataReceived;
        }
        #endregion
        #region Events
        /// <summary>
        /// Runs on the sending port's read callback thread for each chunk. Any exception, including
        /// one thrown by an OnUpdate handler, ends processing of that chunk in the empty catch.
        /// </summary>
        void serial_DataReceived(object sender, DataReceivedArgs e)
        {
            try
            {
                bool found1stPrefix = false;
                int startPos = 0;
                int DataLen = 0;

                ReliableSerialPort senderPort = (ReliableSerialPort)sender;
                DataLen = e.Data.Length;
                // Each chunk is parsed on its own, and chunks shorter than the 24 bytes that the
                // parser reads of a frame are ignored. A frame must fit inside one chunk.
                if (e.Data.Length > 23)
                {
                    //prefix span
                    if (!found1stPrefix)
                    {
                        // Only a non-negative position counts as found; otherwise the chunk is
                        // dropped.
                        startPos = HeaderSearch.Locate(e.Data, baPrefix);
                        if (startPos >= 0)
                        {
                            found1stPrefix = true;
                        }
                    }

                    // Needs more than 23 bytes from the prefix to the chunk end, the same minimum
                    // the decoding loop requires.
                    if (found1stPrefix & ((DataLen - startPos) > 23))
                    {
                        DataLen = 0;
                        found1stPrefix = false;
                        startPos = 0;

                        rawDataList = new List<byte>(e.Data);

                        rawDataList.RemoveRange(0, startPos);
                        // The sending port's name is passed through so the update event can report
                        // which port the frame came from.
                        DismantlingDataPacket(senderPort.PortName);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Same scan as serial_DataReceived, but it feeds rawDataList2 and the per-port decoder.
        /// </summary>
        void serial2_DataReceived(object sender, DataReceivedArgs e)
        {
            try
            {
                bool found1stPrefix = false;
                int startPos = 0;
                int DataLen = 0;

                ReliableSerialPort senderPort = (ReliableSerialPort)sender;
                DataLen = e.Data.Length;
                if (e.Data.Length > 23)
                {
                    //prefix span
                    if (!found1stPrefix)
                    {
                        startPos = HeaderSearch.Locate(e.Data, baPrefix);
                        if (startPos >= 0)
                        {
                            found1stPrefix = true;
                        }
                    }

                    if (found1stPrefix & ((DataLen - startPos) > 23))
                    {
                        DataLen = 0;
                        found1stPrefix = false;
                        startPos = 0;

                        rawDataList2 = new List<byte>(e.Data);

                        rawDataList2.RemoveRange(0, startPos);
                        DismantlingDataPacket2(senderPort.PortName);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Consumes frames from the front of rawDataList. It stops once 23 bytes or fewer remain,
        /// and those stay until the next chunk replaces the list.
        /// </summary>
        private void DismantlingDataPacket(string portName)
        {
            // Every branch below removes at least one byte, so the loop always ends.
            while (rawDataList.Count > 23)
            {
                // команда
                ushort cmd = (ushort)((rawDataList[0] * 256) + rawDataList[1]);

                // длина пакета данных (N)
                byte len = rawDataList[2];
                // sum is a byte, so every addition wraps modulo 256.
                byte sum = len; // сумма

                // если это не пакет данных, то смещаем список на 1 байт и продолжаем поиск
                if (cmd != 0xADDA)
                {
                    rawDataList.RemoveRange(0, 1);
                }
                // если это пакет данных, то смотрим его длину
                else
                {
                    // если его длины не хватает до полной обработки, то смещаем список на 2 байта
                    if (3 + len + 1 > rawDataList.Count)
                    {
                        // With len 20, a frame needs 3 + 20 + 1 = 24 bytes. Dropping only the two
                        // prefix bytes lets the scan resync on a later prefix.
                        rawDataList.RemoveRange(0, 2);
                    }
                    else
                    {
                        // контрольная сумма
                        for (int i = 0; i < len; i++)
                        {
                            // Len, every payload byte and the trailing checksum byte must add to 0
                            // modulo 256. Example: len 20 plus payload bytes totalling 200 gives
                            // 220, and a checksum byte of 36 brings it to 256, which wraps to 0
                            // and passes.
                            sum += rawDataList[3 + i];
                        }
                        sum += rawDataList[3 + len];

                        // если сумма не равна 0, значит пакет принят не верно
                        if (sum != 0)
                        {
                            // A failed checksum drops only the prefix, so a real frame starting
                            // inside this one can still be found.
                            rawDataList.RemoveRange(0, 2);
                        }
                        else
                        {
                            // This drops the prefix, the length and the first payload byte, so
                            // index 0 is now the second payload byte. The loop guard leaves at
                            // least 20 bytes here, so indexes 0 to 19 are in range.
                            rawDataList.RemoveRange(0, 4);
                            // An all-zero body is consumed without updating any data or raising
                            // the event.
                            if (rawDataList[0] == 0 && rawDataList[1] == 0 && rawDataList[2] == 0 && rawDataList[3] == 0 &&
                                rawDataList[4] == 0 && rawDataList[5] == 0 && rawDataList[6] == 0 && rawDataList[7] == 0 &&
                                rawDataList[8] == 0 && rawDataList[9] == 0 && rawDataList[10] == 0 && rawDataList[11] == 0 &&
                                rawDataList[12] == 0 && rawDataList[13] == 0 && rawDataList[14] == 0 && rawDataList[15] == 0 &&
                                rawDataList[16] == 0 && rawDataList[17] == 0 && rawDataList[18] == 0 && rawDataList[19] == 0)
                            {
                                rawDataList.RemoveRange(0, len);
                            }
                            else
                            {
                                // Decoding reads a snapshot array of the remaining bytes:
                                // acceleration at 0–5, angular velocity at 6–11 and angles at
                                // 12–17. OnUpdate is then called directly, so at least one handler
                                // must be attached, and it always receives the same a, w and r
                                // objects.
                                byte[] dat = rawDataList.ToArray();

                                // ускорение
                                GetRawData(a, 0, dat);

                                // угловая скорость
                                GetRawData(w, 6, dat);

                                // углы
                                GetRawData(r, 12, dat);

                                // удаление обработанного участка
                                rawDataList.RemoveRange(0, len);

                                // перенос в события
                                OnUpdate(this, new InertialDataUpdateEventArg(a, w, r, portName));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same frame parsing as DismantlingDataPacket, run on rawDataList2, but results go into
        /// the per-port objects selected by portName's index in mlsPortName.
        /// </summary>
        private void DismantlingDataPacket2(string portName)
        {
            while (rawDataList2.Count > 23)
            {
                // команда
                ushort cmd = (ushort)((rawDataList2[0] * 256) + rawDataList2[1]);

                // длина пакета данных (N)
                byte len = rawDataList2[2];
                byte sum = len; // сумма

                // если это не пакет данных, то смещаем список на 1 байт и продолжаем поиск
                if (cmd != 0xADDA)
                {
                    rawDataList2.RemoveRange(0, 1);
                }
                // если это пакет данных, то смотрим его длину
                else
                {
                    // если его длины не хватает до полной обработки, то смещаем список на 2 байта
                    if (3 + len + 1 > rawDataList2.Count)
                    {
                        rawDataList2.RemoveRange(0, 2);
                    }
                    else
                    {
                        // контрольная сумма
                        for (int i = 0; i < len; i++)
                        {
                            sum += rawDataList2[3 + i];
                        }
                        sum += rawDataList2[3 + len];

                        // если сумма не равна 0, значит пакет принят не верно
                        if (sum != 0)
                        {
                            rawDataList2.RemoveRange(0, 2);
                        }
                        else
                        {
                            rawDataList2.RemoveRange(0, 4);
                            if (rawDataList2[0] == 0 && rawDataList2[1] == 0 && rawDataList2[2] == 0 && rawDataList2[3] == 0 &&
                                rawDataList2[4] == 0 && rawDataList2[5] == 0 && rawDataList2[6] == 0 && rawDataList2[7] == 0 &&
                                rawDataList2[8] == 0 && rawDataList2[9] == 0 && rawDataList2[10] == 0 && rawDataList2[11] == 0 &&
                                rawDataList2[12] == 0 && rawDataList2[13] == 0 && rawDataList2[14] == 0 && rawDataList2[15] == 0 &&
                                rawDataList2[16] == 0 && rawDataList2[17] == 0 && rawDataList2[18] == 0 && rawDataList2[19] == 0)
                            {
                                rawDataList2.RemoveRange(0, len);
                            }
                            else
                            {
                                // IndexOf returns -1 for a name not in mlsPortName. Indexing the
                                // two-entry lists with -1 throws, which ends this chunk in the
                                // caller's catch.
                                byte[] dat = rawDataList2.ToArray();

                                // ускорение
                                GetRawData(ls_acc[mlsPortName.IndexOf(portName)], 0, dat);

                                // угловая скорость
                                GetRawData(ls_AngVel[mlsPortName.IndexOf(portName)], 6, dat);

                                // углы
                                GetRawData(ls_rot[mlsPortName.IndexOf(portName)], 12, dat);

                                // удаление обработанного участка
                                rawDataList2.RemoveRange(0, len);

                                // перенос в события
                                OnUpdate(this, new InertialDataUpdateEventArg(ls_acc[mlsPortName.IndexOf(portName)], ls_AngVel[mlsPortName.IndexOf(portName)], ls_rot[mlsPortName.IndexOf(portName)], portName));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads three little-endian 16-bit values from dataFrame[shift] to dataFrame[shift + 5]
        /// and assigns them, which rescales the object's values. Example: bytes 0x34 0x12 give
        /// 0x1234 = 4660, and 0xFF 0xFF give 65535, which the cast wraps to -1. The returned status
        /// is always 0.
        /// </summary>
        private byte GetRawData(InertialData inertialdata, int shift, byte[] dataFrame)
        {
            int status = 0;

            short[] short_rawdata = new short[3];

            short_rawdata[0] = (short)((dataFrame[1 + shift] * 256) | (dataFrame[0 + shift]));
            short_rawdata[1] = (short)((dataFrame[3 + shift] * 256) | (dataFrame[2 + shift]));
            short_rawdata[2] = (short)((dataFrame[5 + shift] * 256) | (dataFrame[4 + shift]));

            inertialdata.RawsInShort = short_rawdata;

            return (byte)status;
        }
        #endregion

        #region Handlers
        public event EventHandler<InertialDataUpdateEventArg> OnUpdate;
        public event EventHandler<InertialDataUpdateEventArg> OnUpdate2;
        public event EventHandler<InertialSensorClosedEventArg> OnClosed;
        #endregion

        #region Methods
        /// <summary>
        /// portIndex selects one of the two ls_rot entries, so it must be 0 or 1.
        /// </summary>
        public void ResetTilteAngles(int portIndex)
        {
            ResetInertialData(ls_rot[portIndex]);
        }


        /// <summary>
        /// センサのオフセットを更新する．
        /// </summary>
        /// <param name="inertialData"></param>
        private void ResetInertialData(InertialData inertialData)
        {
            int CAL_N = 20;
            int[] sum = new int[3];

            // Offsets are cleared first. RawsInShort is not reassigned here, so the stored values
            // keep their old offset until the next frame arrives.
            inertialData.OffsetsInShort = new short[3];

            // RawsInShort returns the same array on every pass, so the sum is 20 times the current
            // raw reading and the average equals it. For example, raw 150 gives a sum of 3000 and
            // an offset of 150, and later frames then read zero at that raw value.
            for (int i = 0; i < CAL_N; i++)
            {
                sum[0] += inertialData.RawsInShort[0];
                sum[1] += inertialData.RawsInShort[1];
                sum[2] += inertialData.RawsInShort[2];
            }

            inertialData.OffsetsInShort = new short[] { (short)(sum[0] / CAL_N), (short)(sum[1] / CAL_N), (short)(sum[2] / CAL_N) };
        }
        /// <summary>
        /// Opening through the ReliableSerialPort type starts its continuous read, so reading is
        /// already running when "start" is sent. Only UnauthorizedAccessException is caught, and it
        /// is rethrown, so every failure reaches the caller.
        /// </summary>
        public void Open()
        {
            try
            {
                if (!serialPort.IsOpen)
                {
                    serialPort.Open();
                }

                serialPort.WriteLine("start");
            }
            catch (UnauthorizedAccessException e)
            {
                throw e;
            }
        }
        /// <summary>
        /// List-port counterpart of Open, applied to ls_serialPort[portIndex].
        /// </summary>
        public void OpenList(int portIndex)
        {
            try
            {
                if (!ls_serialPort[portIndex].IsOpen)
                {
                    ls_serialPort[portIndex].Open();
                }

                ls_serialPort[portIndex].WriteLine("start");
            }
            catch (UnauthorizedAccessException e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Sends "stop" and closes the port on a thread-pool task, so the caller returns before the
        /// port is closed; the task checks IsOpen again first. OnClosed fires only when the port is
        /// already closed, and it is called directly, so a handler must be attached.
        /// </summary>
        public void Close(int portIndex)
        {
            if (ls_serialPort[portIndex].IsOpen)
            {
                Task.Run(() =>
                {
                    if (ls_serialPort[portIndex].IsOpen)
                    {
                        ls_serialPort[portIndex].WriteLine("stop");
                        ls_serialPort[portIndex].Close();
                    }
                    
                });
            }
            else
            {
                OnClosed(this, new InertialSensorClosedEventArg(true));
            }
        }
        /// <summary>
        /// Single-port counterpart of Close(int), without the second IsOpen check inside the task.
        /// </summary>
        public void Close()
        {
            if (serialPort.IsOpen)
            {
                Task.Run(() =>
                {
                    serialPort.WriteLine("stop");
                    serialPort.Close();
                });
            }
            else
            {
                OnClosed(this, new InertialSensorClosedEventArg(true));
            }
        }
        /// <summary>
        /// Like Close(int), but it also disposes the list's port inside the task.
        /// </summary>
        public void CloseList(int portIndex)
        {
            if (ls_serialPort[portIndex].IsOpen)
            {
                Task.Run(() =>
                {
                    ls_serialPort[portIndex].WriteLine("stop");
                    ls_serialPort[portIndex].Dispose();
                    ls_serialPort[portIndex].Close();
                });
            }
            else
            {
                OnClosed(this, new InertialSensorClosedEventArg(true));
            }
        }
        #endregion
        #region Dispose pattern
        /// <summary>
        /// Only serialPort is released here; ports in ls_serialPort are not touched. disposedValue
        /// makes repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    serialPort.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
            Dispose(disposing: true);
        }
        #endregion
    }
}
