/*
 * Subclasses SerialPort so that opening it starts a self-reissuing asynchronous read on
 * BaseStream. Each completed read is forwarded as a fresh byte array through a DataReceived event
 * that hides the base class event of the same name.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace ZALDATO.Bike
{
    /// <summary>
    /// Reads continuously with BeginRead and raises its own DataReceived event with the bytes
    /// each read returns.
    /// </summary>
    public class ReliableSerialPort : SerialPort
    {
        byte[] baPrefix = { 0xAD, 0xDA };
        public ReliableSerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            // Applies the given framing, turns off handshaking and asserts DTR. WriteLine commands
            // end with the platform line ending.
            PortName = portName;
            BaudRate = baudRate;
            DataBits = dataBits;
            Parity = parity;
            StopBits = stopBits;
            Handshake = Handshake.None;
            DtrEnable = true;
            this.NewLine = Environment.NewLine;
        }

        /// <summary>
        /// This hides SerialPort.Open rather than overriding it, so the continuous read starts only
        /// when Open is called through a ReliableSerialPort reference.
        /// </summary>
        public void Open()
        {
            base.Open();
            ContinuousRead();
        }

        private void ContinuousRead()
        {
            byte[] buffer = new byte[512];
            Action kickoffRead = null;
            // The delegate refers to itself so each completed read can start the next one; the
            // chain stops once IsOpen is false.
            kickoffRead = delegate
            {
                if (IsOpen)
                {
                    BaseStream.BeginRead(buffer, 0, buffer.Length, delegate (IAsyncResult ar)
                    {
                        if (IsOpen)
                        {
                            try
                            {
                                // Pauses 11 ms on the callback thread before finishing the read.
                                // The buffer is then cut to the byte count EndRead returns, and a
                                // new 512-byte buffer follows, so handlers never get a reused
                                // array.
                                Thread.Sleep(11);
                                Array.Resize(ref buffer, BaseStream.EndRead(ar));
                                OnDataReceived(buffer);
                                buffer = new byte[512];
                            }
                            catch (Exception ex)
                            {
                                // Errors are printed to the console, and the next read is still
                                // started.
                                Console.WriteLine(ex.ToString());
                            }
                            kickoffRead();
                        }
                    }, null);
                }
            };
            kickoffRead();
        }

        public event EventHandler<DataReceivedArgs> DataReceived;

        /// <summary>
        /// Handlers run synchronously on the read callback thread, before the next read begins.
        /// </summary>
        public virtual void OnDataReceived(byte[] data)
        {
            EventHandler<DataReceivedArgs> handler = DataReceived;
            if (handler != null)
            {
                handler(this, new DataReceivedArgs { Data = data });
            }
        }

        public delegate void DataReceivedEventHandler(object sender, DataReceivedArgs e);
    }

    public class DataReceivedArgs : EventArgs
    {
        public byte[] Data { get; set; }
    }
}
