// Stand-in for the serial port library used for the board's USRT link. No port is found by
// GetPortNames; an opened port accepts and drops every write, and each read ends after
// ReadTotalTimeoutConstant milliseconds with no data.
using System;
using System.Threading.Tasks;

namespace Utils.SerialPort
{
    public enum StopBits { StopBits1 }
    public enum Parity { NoParity }
    public enum Handshake { None }

    public struct SerialLineControl
    {
        public int WordLength;
        public StopBits StopBits;
        public Parity Parity;
    }

    public struct SerialHandflow
    {
        public Handshake Handshake;
        public bool AbortOnError;
        public bool StripNullChars;
        public bool UseErrorChar;
    }

    public struct SerialTimeouts
    {
        public int ReadIntervalTimeout;
        public int ReadTotalTimeoutConstant;
        public int ReadTotalTimeoutMultiplier;
        public int WriteTotalTimeoutConstant;
        public int WriteTotalTimeoutMultiplier;
    }

    public class SerialPort
    {
        private volatile bool isOpen;

        public SerialPort(string portName)
        {
            TxBufferSize = 4096;
        }

        public static string[] GetPortNames()
        {
            return new string[0];
        }

        public int BaudRate { get; set; }
        public SerialLineControl LineCoding { get; set; }
        public SerialHandflow Handflow { get; set; }
        public SerialTimeouts Timeouts { get; set; }
        public int TxBufferSize { get; private set; }

        /// <summary>
        /// Writes are dropped at once, so the transmit buffer is always empty.
        /// </summary>
        public int BytesInTxBuffer
        {
            get { return 0; }
        }

        public void Open()
        {
            isOpen = true;
        }

        public void Close()
        {
            isOpen = false;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (!isOpen)
                throw new InvalidOperationException("The port is not open.");
        }

        /// <summary>
        /// Completes after the read timeout with 0 bytes; a read pending at Close never completes.
        /// </summary>
        public IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            Task<int> read = Task.Delay(Timeouts.ReadTotalTimeoutConstant).ContinueWith((t, s) => 0, state);
            read.ContinueWith(t => { if (isOpen && callback != null) callback(t); });
            return read;
        }

        public int EndRead(IAsyncResult asyncResult)
        {
            return ((Task<int>)asyncResult).Result;
        }
    }
}
