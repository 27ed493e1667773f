/*
 * Connects to the board's serial USRT line through a COM port found by searching the registry for
 * a device whose description contains LOGSYS. Open sets 115200 baud, 8 data bits, one stop bit, no
 * parity and no handshake, then starts an asynchronous read loop that hands every received chunk
 * to the update delegates. Send writes at once when the transmit buffer has room and otherwise
 * feeds the data from a background thread. Close drops the port, which ends both the read loop and
 * any sending thread.
 */
using System;
using System.Collections.Generic;
using Utils.SerialPort;

using static MiniRisc_IDE.Peripherals.Controlling.Usrt;
using System.Threading;

using Microsoft.Win32;
using System.Linq;

namespace MiniRisc_IDE.LogsysPanel.Serial
{
    class LogsysUsrt : UsrtCommunicator
    {
        private SerialPort usrt;
        /// <summary>
        /// Shared by every read; each completion copies its bytes out before the next read into
        /// this buffer is started.
        /// </summary>
        private byte[] usrtReadData = new byte[1024];


        private UpdateDelegate updateDelegate;
        private ViewEnableDelegate viewEnableDelegate;

        public void Open()
        {
            // Nothing opens without a connected cable. An open port is closed first, so the read
            // loop stays tied to the current port only.
            if (Jtag.Instance.IsConnected())
            {
                Close();
                usrt = new SerialPort(PortName());
                usrt.BaudRate = 115200;
                SerialLineControl lc = usrt.LineCoding;
                lc.WordLength = 8;
                lc.StopBits = Utils.SerialPort.StopBits.StopBits1;
                lc.Parity = Utils.SerialPort.Parity.NoParity;
                usrt.LineCoding = lc;
                SerialHandflow hf = usrt.Handflow;
                hf.Handshake = Handshake.None;
                hf.AbortOnError = false;
                hf.StripNullChars = false;
                hf.UseErrorChar = false;
                usrt.Handflow = hf;
                SerialTimeouts ts = usrt.Timeouts;
                // With the interval and the multiplier at 0 and a 50 ms constant, each read
                // finishes within about 50 ms with whatever has arrived, possibly nothing, and the
                // loop then re-arms.
                ts.ReadIntervalTimeout = 0;
                ts.ReadTotalTimeoutConstant = 50;
                ts.ReadTotalTimeoutMultiplier = 0;
                ts.WriteTotalTimeoutConstant = 2000;
                ts.WriteTotalTimeoutMultiplier = 0;
                usrt.Timeouts = ts;
                usrt.Open();
                // The view-enable delegates are told before the first read starts.
                viewEnableDelegate(true);
                usrt.BeginRead(usrtReadData, 0, usrtReadData.Length, USRTReadCompleted, usrt);

            }
        }

        /// <summary>
        /// Runs on an I/O thread and re-arms the read after every completion. updateDelegate is
        /// called on that thread. The read carries its own port, and once that port is closed or
        /// replaced the loop ends.
        /// </summary>
        private void USRTReadCompleted(IAsyncResult ar)
        {
            SerialPort port = (SerialPort)ar.AsyncState;
            try
            {
                int bytesRead = port.EndRead(ar);
                if (bytesRead > 0)
                {
                    byte[] dataRead = new byte[bytesRead];
                    Array.Copy(usrtReadData, dataRead,dataRead.Length);
                    updateDelegate(dataRead);
                }
                if (port == usrt)
                    port.BeginRead(usrtReadData, 0, usrtReadData.Length, USRTReadCompleted, port);
            }
            catch (Exception)
            {
                // A port closed under the pending read fails it, which ends the loop.
            }
        }

        /// <summary>
        /// Expects an open port. For example, a 4096-byte buffer holding 1000 bytes has 3096 free,
        /// so a 3000-byte message is written here and a 5000-byte one goes to SendStream.
        /// </summary>
        public void Send(byte[] bytes)
        {
            if ((usrt.TxBufferSize - usrt.BytesInTxBuffer) >= bytes.Length)
            {
                usrt.Write(bytes, 0, bytes.Length);
            }
            else
            {
                
                Thread dataTransmitting = new Thread(SendStream);
                dataTransmitting.IsBackground = true;
                dataTransmitting.Start(bytes);
            }
        }

        /// <summary>
        /// Every 10 ms the free buffer space is written, and the last chunk is cut to what remains.
        /// Continuing the example, 3096 bytes go first; when 4096 are next free, the total passes
        /// 5000, so only 1904 are written. A write that throws ends the sending.
        /// </summary>
        private void SendStream(Object o)
        {
            byte[] bytes = o as byte[];
            int sent = 0;
            // The port is kept for the whole message, so a Close meanwhile ends the sending
            // instead of reaching a cleared field.
            SerialPort port = usrt;

            while (sent < bytes.Length)
            {
                Thread.Sleep(10);
                if (port != usrt)
                    return;
                int availableSpace = port.TxBufferSize - port.BytesInTxBuffer;
                if ((sent + availableSpace) >= bytes.Length)
                {
                    availableSpace = bytes.Length - sent;
                }
                if (availableSpace > 0)
                {
                    try { port.Write(bytes, sent , availableSpace); }
                    catch (Exception) { return; }
                    sent += availableSpace;
                }
            }
        }

        /// <summary>
        /// The read and send loops compare against this field, so nulling it ends them.
        /// </summary>
        public void Close()
        {
            if (usrt != null)
            {
                usrt.Close();
                usrt = null;
            }
        }

        /// <summary>
        /// Returns the name of the first mapped port whose description contains LOGSYS, with \USRT
        /// appended, or an empty string when none matches. The order is the dictionary's
        /// enumeration order.
        /// </summary>
        private String PortName()
        {
            Dictionary<string, string> ans = BuildPortNameHash(SerialPort.GetPortNames());
            foreach (KeyValuePair<string, string> entry in ans)
            {
                if (entry.Value.Contains("LOGSYS"))
                {
                    return entry.Key +"\\USRT";
                }
            }
            return "";
        }

        /// <summary>
        /// Maps each port name in the list to a readable description.
        /// </summary>
        private Dictionary<string, string> BuildPortNameHash(string[] portsToMap)
        {
            var result = new Dictionary<string, string>();
            MineRegistryForPortName(@"SYSTEM\CurrentControlSet\Enum",
              result, portsToMap);
            return result;
        }
        /// <summary>
        /// Walks the registry depth first under the start key and stops once every listed port has
        /// a description. A non-root key with a Device Parameters subkey is taken as a device. Its
        /// PortName must be in the list, and its FriendlyName, or N/A, becomes the description,
        /// with the port name added in parentheses if absent: "USB Serial Device" for COM5 becomes
        /// "USB Serial Device (COM5)". Any exception skips that branch.
        /// </summary>
        private void MineRegistryForPortName(string startKeyPath,
  Dictionary<string,
  string> targetMap, string[] portsToMap)
        {
            if (targetMap.Count >= portsToMap.Length)
                return;
            using (var lm = Registry.LocalMachine)
            {
                try
                {
                    using (var currentKey = lm.OpenSubKey(startKeyPath))
                    {
                        var subKeys = currentKey.GetSubKeyNames();
                        if (subKeys.Contains("Device Parameters") && startKeyPath !=
                          @"SYSTEM\CurrentControlSet\Enum")
                        {
                            var portName = Registry.GetValue(
                          @"HKEY_LOCAL_MACHINE\" + startKeyPath +
                                @"\Device Parameters", "PortName", null);
                            if (portName == null || !portsToMap.Contains(portName.ToString()))
                                return;
                            var friendlyPortName =
                              Registry.GetValue(@"HKEY_LOCAL_MACHINE\" +
                                  startKeyPath, "FriendlyName", null);
                            var desc = "N/A";
                            if (friendlyPortName != null)
                            {
                                desc = friendlyPortName.ToString();
                            }
                            if (!desc.Contains(portName.ToString()))
                            {

                                desc = string.Format("{0} ({1})", desc, portName);
                            }
                            targetMap[portName.ToString()] = desc;
                        }
                        else //drill deep
                        {
                            foreach (var subKey in subKeys)
                            {
                                MineRegistryForPortName(startKeyPath + @"\" + subKey,
                              targetMap, portsToMap);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Handlers accumulate and are called on the read loop's I/O thread.
        /// </summary>
        public void AddUpdateDelegate(UpdateDelegate d)
        {
            updateDelegate += d;
        }

        public void AddViewEnableDelegate(ViewEnableDelegate d)
        {

            viewEnableDelegate += d;
        }   
    }
}
