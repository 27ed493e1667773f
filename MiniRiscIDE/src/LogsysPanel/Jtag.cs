/*
 * Manages one LOGSYS USB cable as a lazily created singleton. It follows plugged devices through
 * plug-and-play messages and opens the chosen one as a USB device with a control endpoint and a
 * JTAG object. It switches cable power and resets the board with vendor control requests on
 * endpoint 0, and it checks that the JTAG chain holds one device. ProgramDevice plays SVF files on
 * a background thread, then writes breakpoint-enable, break and reset words directly.
 * BeginOperation, EndOperation and ScanDR are the primitives JtagCommunicator uses; they do
 * nothing without a JTAG object and swallow errors, while the jtag object, programmerThread and
 * isConfigured are shared between the caller and worker threads.
 */
using System;
using System.Windows.Forms;

using Utils.PnPMessage;
using LogsysUSB;
using LogsysDevCable;
using JTAG;
using JTAG.SVF;
using System.Threading;
using System.ComponentModel;
using System.IO;
using MiniRisc_IDE.Peripherals.Controlling;
using static MiniRisc_IDE.Peripherals.Controlling.Usrt;
using Utils.SerialPort;

namespace MiniRisc_IDE.LogsysPanel
{
    class Jtag
    {
        /// <summary>
        /// Invoked directly on the programmer thread, with true on success and false on failure, so
        /// a handler that touches the UI must marshal itself.
        /// </summary>
        public delegate void ProgrammingDoneDelegate(bool success);
        private ProgrammingDoneDelegate programmingDone;

        /// <summary>
        /// Captured when the singleton is built, so PrintMessage delivers messages on the thread
        /// that first read Instance.
        /// </summary>
        private AsyncOperation async;
        private PnPMessageHandler pnpMsgHandler;                            /* device change plug'n play message handler */
        private Guid driverGuid = new Guid(LOGSYS_DEV_CABLE_GUID);    /* GUID used by Logsys Devices */
        private LogsysUSBDeviceList deviceList;
        /// <summary>
        /// IsConnected tests only this field, which OpenDevice sets and CloseDevice clears.
        /// </summary>
        private LogsysUSBDeviceListItem currentDevice = null;

        private LogsysUSBDevice usbDevice = null;                       /* USB LOGSYS DEV CABLE instance */
 
        private Communicator.DeviceRemovedDelegate deviceRemovedHandler;
        private DeviceConnectedDelegate deviceConnected;
        
        private const string LOGSYS_DEV_CABLE_GUID = "{5EC78E73-AFDC-465F-B4EC-301E00C42EE8}";
        /// <summary>
        /// Timeout in milliseconds for each control request on endpoint 0.
        /// </summary>
        private const int REQUEST_TIMEOUT_MS = 500;

        /// <summary>
        /// Created on first access to Instance and kept from then on.
        /// </summary>
        private static Jtag singleton = null;
        private string workingDirectory;
        private DeviceDatabase.JTAGDeviceDatabase jtagDevDb;

        /// <summary>
        /// The chain-device database is read from jtag.dat in the current directory at
        /// construction. deviceList.Refresh can raise DeviceListChanged here, before any device is
        /// open; Query then fails on the null jtag and returns -1 without closing anything.
        /// </summary>
        private Jtag()
        {
            workingDirectory = Directory.GetCurrentDirectory();
            jtagDevDb = new DeviceDatabase.JTAGDeviceDatabase(workingDirectory + "\\jtag.dat");
            
            pnpMsgHandler = new PnPMessageHandler();
            pnpMsgHandler.RegisterInterface(driverGuid);
            pnpMsgHandler.PnPEvent += new PnPEventHandler(PnPEventHandler);
            deviceList = new LogsysUSBDeviceList(pnpMsgHandler);
            deviceList.AddGuid(driverGuid, false);
            deviceList.DeviceListChanged +=
                new DeviceListChangedDelegate(DeviceListChangedHandler);
            deviceList.Refresh();

            async = AsyncOperationManager.CreateOperation(null);
        }

        public LogsysUSBDeviceList GetDeviceList()
        {
            return deviceList;
        }

        public static Jtag Instance
        {
            get
            {
                if (singleton == null)
                {
                    singleton = new Jtag();
                }
                return singleton;
            }
        }

        /// <summary>
        /// A running programmer thread is stopped first: the JTAG transfer is aborted, then the
        /// thread. The wait is split into 10 ms joins with Application.DoEvents between them, so
        /// the calling UI thread keeps processing window messages meanwhile. Power is switched off
        /// before the USB device closes because SwitchPower goes through its control endpoint.
        /// </summary>
        public void CloseDevice()
        {
            if (programmerThread != null)
            {
                if (programmerThread.IsAlive)
                {
                    jtag.Abort();
                    programmerThread.Abort();

                    while (!programmerThread.Join(10))
                    {
                        Application.DoEvents();
                    }
                }
            }
            // Cleared once the worker has ended, so it cannot set it again afterwards.
            isConfigured = false;
            if (jtag != null)
            {
                jtag.Close();
                jtag = null;
            }
            if (usbDevice != null)
            {
                SwitchPower(false);
                usbDevice.Close();

                currentDevice = null;
                usbDevice = null;
                ep0 = null;
            }
        }

        /// <summary>
        /// Handlers accumulate, and each one is called when the open device is removed.
        /// </summary>
        public void AddDeviceRemovedHandler(Communicator.DeviceRemovedDelegate handler)
        {
            deviceRemovedHandler += handler;
        }

        public int GetConnectedDeviceCount()
        {
            return deviceList.ConnectedDevices.Length;
        }

        /// <summary>
        /// Returns 0 once the USB device, its control endpoint and the JTAG object are all created.
        /// Any exception returns -1, after CloseDevice has released what was already opened.
        /// </summary>
        private int OpenDevice(int deviceNumber)
        {
            try
            {
                currentDevice = deviceList[deviceNumber];
                usbDevice = new LogsysUSBDevice(currentDevice, pnpMsgHandler);
                usbDevice.DeviceRemoved += new LogsysUSBDeviceRemovedDelegate(DeviceRemovedHandler);
                ep0 = usbDevice.ControlEndpoint;
                jtag = new LogsysDevCable_JTAG(usbDevice);
                return 0;
            }
            catch
            {
                CloseDevice();
                return -1;
            }
        }

        /// <summary>
        /// A device already open is closed first, whatever its product, so its USB device and JTAG
        /// objects are released before the new ones are opened.
        /// </summary>
        public void Connect(int deviceNumber)
        {
            if (currentDevice != null)
            {
                CloseDevice();
            }

            int openDeviceResult = OpenDevice(deviceNumber);
            if (openDeviceResult == -1)
            {
                throw new ConnectionErrorException("Unable to open device.");
            }
            if (openDeviceResult == 1)
            {
                throw new ConnectionErrorException("No device connected.");
            }
            if (openDeviceResult == 2)
            {
                throw new ConnectionErrorException("More than 1 devices connected.");
            }

            // Power must be on before Query can see the chain.
            if (!SwitchPower(true))
            {
                throw new ConnectionErrorException("Unable to switch on power.");
            }
            // Query returns -1 on failure, which is taken as an empty chain.
            int queryResult = Query();
            if (queryResult <= 0)
            {
                throw new ConnectionErrorException("No devices in chain.");
            }
            if (queryResult > 1)
            {
                throw new ConnectionErrorException("More than 1 devices in chain.");
            }
        }

        private void Disconnect()
        {
            CloseDevice();
        }

        public bool IsConnected()
        {
            return (currentDevice != null);
        }

        private void UpdateDeviceList()
        {
            // Query closes JTAG, so it waits while the programmer thread is using it.
            if (programmerThread == null || !programmerThread.IsAlive)
                Query();
        }

        /// <summary>
        /// Sets the device database and chain detection, opens JTAG to read the device count, and
        /// closes it in finally, so JTAG is left closed on return and ProgramDevice reopens it. Any
        /// exception, including one from a null jtag, gives -1.
        /// </summary>
        private int Query()
        {
            int retVal;
            try
            {
                jtag.DeviceDatabase = jtagDevDb;
                jtag.DetectJTAGChain = true;
                jtag.Open();
                retVal = jtag.DeviceCount;
            }
            catch
            {
                return -1;
            }
            finally
            {
                if (jtag != null)
                {
                    jtag.Close();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Subscribed so that the handler receives the events; nothing is done with them here.
        /// </summary>
        private void PnPEventHandler(Object sender, PnPEventArgs e)
        {
        }

        private void DeviceListChangedHandler(Object sender, EventArgs e)
	    {
            // Runs on every device-list change and recounts the chain of the open cable.
            UpdateDeviceList();
        }

        /// <summary>
        /// The device is closed before the communicators are told, so their handlers already see
        /// IsConnected as false.
        /// </summary>
        private void DeviceRemovedHandler(Object sender, System.EventArgs e)
        {
            CloseDevice();
            deviceRemovedHandler();
        }

        /// <summary>
        /// SwitchPower and Reset reuse this one transfer object, so their requests must not
        /// overlap.
        /// </summary>
        private LogsysUSBControlEndpoint ep0 = null;
        private LogsysUSBTransfer ep0Transfer = new LogsysUSBTransfer();

        /* register a device list change event handler */
        public void AddDeviceListChangeHandler(DeviceListChangedDelegate deviceListChangedDelegate)
        {
            deviceList.DeviceListChanged +=
                deviceListChangedDelegate;
        }

        /// <summary>
        /// Sends a vendor OUT request with no data stage and wValue 1 to switch on or 0 to switch
        /// off. Returns false when the transfer does not complete or throws.
        /// </summary>
        private bool SwitchPower(bool state)
        {
            try
            {
                ushort powerOn = 0;

                if (state)
                {
                    powerOn = 1;
                }

                /* set up a setup packet */
                ep0Transfer.EndpointAddress = 0;
                ep0Transfer.SetupPacket.Direction =  USBTransferDirection.OUT;
                ep0Transfer.SetupPacket.RequestType = USBRequestType.Vendor;
                ep0Transfer.SetupPacket.Recipient = Recipient.Device;
                ep0Transfer.SetupPacket.bRequest = 0x02;                    /* cmd 0x02 = switch power */
                ep0Transfer.SetupPacket.wValue = (ushort)(powerOn & 0xff);  /* power = valueLB */
                ep0Transfer.SetupPacket.wIndex = 0;

                ep0.TransferData(null, 0, 0, ep0Transfer, REQUEST_TIMEOUT_MS);   /* perform request */
                if (ep0Transfer.TransferState != USBTransferState.COMPLETED)
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a vendor IN request with the reset state in wIndex and reads back one status byte.
        /// Returns false when the transfer does not complete, when it throws, or when the status
        /// byte is 0.
        /// </summary>
        public bool Reset(bool state)
        {

            try
            {
                ushort rstCmd = 0;

                if (state)
                {
                    rstCmd = 1;
                }

                /* set up a setup packet */
                ep0Transfer.EndpointAddress = 0;
                ep0Transfer.SetupPacket.Direction = USBTransferDirection.IN;
                ep0Transfer.SetupPacket.RequestType = USBRequestType.Vendor;
                ep0Transfer.SetupPacket.Recipient = Recipient.Device;
                ep0Transfer.SetupPacket.bRequest = 0x05;                    /* cmd 0x05 = do reset */
                ep0Transfer.SetupPacket.wValue = 0;                         /* read from fpga */
                ep0Transfer.SetupPacket.wIndex = (ushort)(rstCmd & 0xff);   /* read reset status */

                byte[] rstStatus = new byte[1];
                ep0.TransferData(rstStatus, 0, 1, ep0Transfer, REQUEST_TIMEOUT_MS);   /* perform request */
                if (ep0Transfer.TransferState != USBTransferState.COMPLETED || rstStatus[0] == 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Pulses reset by asserting it, waiting 100 ms and releasing it, and stops at the first
        /// step that fails.
        /// </summary>
        public bool Reset()
        {
            if (!Reset(true))
            {
                return false;
            }
            Thread.Sleep(100);
            return Reset(false);
        }

        private SVFProgressEventDelegate SVFProgressEventHandler;
        /// <summary>
        /// Set once the hardware design and breakpoint enable are loaded; while it is set,
        /// ProgramDevice loads only the user program. CloseDevice clears it.
        /// </summary>
        private bool isConfigured = false;

        /// <summary>
        /// Index of the chain device to scan. Connect accepts only a one-device chain, so index 0
        /// is that device.
        /// </summary>
        private int selectedDevice = 0;

       
        /// <summary>
        /// Requires a connected device, since jtag is null otherwise. JTAG is opened here because
        /// Query leaves it closed. The work then runs on a background thread given the controller,
        /// and the caller returns at once.
        /// </summary>
        public void ProgramDevice(SVFProgressEventDelegate d, Controller c)
        {
            SVFProgressEventHandler = d;
            
            if (!jtag.IsOpened)
            {
                jtag.Open();
            }

            programmerThread = new Thread(ProgrammerThreadProc);
            programmerThread.IsBackground = true;
            programmerThread.Start(c);
        }

        private void ProgrammerThreadProc(object o)
        {
            SVFFile svf = new SVFFile();
            svf.ProgressChanged += SVFProgressEventHandler;

            Controller controller = o as Controller;


            byte[] data = new byte[4];
            byte[] noData = new byte[4];

            try
            {
                /* configuration phase */
                jtag.Close();
                // The worker reopens JTAG with its own settings: chain detection, instruction
                // length and stable-state checks, and state transitions around each shift.
                jtag.DetectJTAGChain = true;
                jtag.DeviceDatabase = jtagDevDb;
                jtag.InstructionLengthCheck = true;
                jtag.StableStateCheck = true;
                jtag.StateTransitionBeforeShift = true;
                jtag.StateTransitionAfterShift = true;
                jtag.TDOMode = TDOMode.OffAtShiftDRIR_ON_OTHERWISE;
                jtag.TimeOut = -1;
                jtag.Open();
                jtag.SelectedDevice = selectedDevice;

                if (!isConfigured)
                {
                    /* download device microcode */
                    PrintMessage("\r\nDownloading hardware design...");
                    // The design file is looked up in a templates folder next to the executable,
                    // not in the working directory.
                    svf.Load(Path.GetDirectoryName(Application.ExecutablePath)+"\\templates\\minirisc_system.svf");
                    svf.Process(jtag);
                    PrintMessage("Done.");

                    /* enable breakpoint bit */
                    PrintMessage("\r\nSet breakpoint enable...");
                    jtag.Close();
                    // Direct scans run with TDO mode OnAlways, and the mode is put back afterwards
                    // for the SVF player.
                    jtag.TDOMode = TDOMode.OnAlways;
                    jtag.Open();
                    jtag.IREndState = TAPControllerState.Run_Test_Idle;
                    jtag.DREndState = TAPControllerState.Run_Test_Idle;
                    // 28-bit data word: the command nibble sits in data[3] and the 16-bit value in
                    // data[1..0]. Command 0x04 with value 1 is the breakpoint-enable write in
                    // JtagCommunicator. Scans here go straight to JTAG, so a failed one fails the run.
                    data[3] = 0x04; data[2] = 0x00; data[1] = 0x00; data[0] = 0x01;
                    BeginOperation();
                    jtag.ScanDR(data, 0, noData, 0, null, 0, null, 0, 28, ScanDRMode.DefaultOperation);
                    EndOperation();
                    jtag.Close();
                    jtag.TDOMode = TDOMode.OffAtShiftDRIR_ON_OTHERWISE;
                    jtag.Open();

                    isConfigured = true;
                }

                /* execute download program */
                PrintMessage("\r\nDownloading user software...");
                svf.Load(controller.GetSVFFilePath());
                svf.Process(jtag);
                PrintMessage("Done.");

                /* process should be finished by now */
                SVFProgressEventHandler(null,
                    new SVFProgressEventArgs(100));

                if (jtag != null)
                {
                     /* put the processor into breaked state */
                    PrintMessage("\r\nBreaking...");
                    jtag.Close();
                    jtag.TDOMode = TDOMode.OnAlways;
                    jtag.Open();
                    jtag.IREndState = TAPControllerState.Run_Test_Idle;
                    jtag.DREndState = TAPControllerState.Run_Test_Idle;
                    // This is the same break and reset pulse that JtagCommunicator.Reset sends
                    // (WR_BREAK_COMMAND 0x03, WR_RST_COMMAND 0x02), with reset held for 100 ms.
                    // JTAG is left open in OnAlways mode with Run-Test/Idle end states, and the
                    // communicator's later scans go through it.
                    data[3] = 0x03; data[2] = 0x00; data[1] = 0x00; data[0] = 0x01;
                    BeginOperation();
                    jtag.ScanDR(data, 0, noData, 0, null, 0, null, 0, 28, ScanDRMode.DefaultOperation);       /* break */

                    data[3] = 0x02; data[2] = 0x00; data[1] = 0x00; data[0] = 0x01;
                    jtag.ScanDR(data, 0, noData, 0, null, 0, null, 0, 28, ScanDRMode.DefaultOperation);       /* reset */

                    Thread.Sleep(100);

                    // Only the low byte changes, so this word is the reset command with value 0,
                    // which releases reset.
                    data[0] = 0x00;
                    jtag.ScanDR(data, 0, noData, 0, null, 0, null, 0, 28, ScanDRMode.DefaultOperation);       /* restart reset */
                    EndOperation();
                }

                programmingDone(true);
            }
            catch (ThreadAbortException e)
            {
                // Raised when CloseDevice aborts the thread. The runtime raises it again at the
                // end of this block, so the thread ends after reporting failure.
                MessageBox.Show("Configuration is aborted.", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);

                programmingDone(false);
            }
            catch (Exception e)
            {
                // Any other failure is shown in a message box from the worker thread and reported
                // as false.
                MessageBox.Show(e.Message, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);

                programmingDone(false);
            }
        }

        /// <summary>
        /// Replaces any earlier handler instead of adding to it.
        /// </summary>
        public void RegisterProgrammingDoneHandler(ProgrammingDoneDelegate handler)
        {
            programmingDone = handler;
        }

        /// <summary>
        /// Resets the TAP controller, then shifts the 6-bit instruction 0x02, under which the data
        /// scans that follow are made. Errors are ignored.
        /// </summary>
        public void BeginOperation()
        {
            try
            {
               
                byte[] ir = new byte[1];
                ir[0] = 0x02;

                if (jtag != null)
                {
                    jtag.ResetTAPController();
                    jtag.ScanIR(ir, 0, null, 0, null, 0, null, 0, 6);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Shifts the all-ones 6-bit instruction 0x3F with no TAP reset. Errors are ignored.
        /// </summary>
        public void EndOperation()
        {
            try
            {
                byte[] ir = new byte[1];
                ir[0] = 0x3f;

                if (jtag != null)
                {
                    jtag.ScanIR(ir, 0, null, 0, null, 0, null, 0, 6);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Always uses the default scan mode. A failed scan is swallowed and leaves tdo as it was,
        /// which for SendCommand's fresh array means zeros.
        /// </summary>
        public void ScanDR(byte[] tdi, int tdiOffset, byte[] tdo, int tdoOffset, byte[] mask, int maskOffset, 
            byte[] smask, int smaskOffset, int bitSize)
        {
            if (jtag != null)
            {
                try
                {
                    jtag.ScanDR(tdi, tdiOffset, tdo, tdoOffset, mask, maskOffset, smask, smaskOffset, bitSize, ScanDRMode.DefaultOperation);
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// jtag is null until OpenDevice and again after CloseDevice. programmerThread holds the
        /// last programming worker, whether alive or not.
        /// </summary>
        private Thread programmerThread = null;
        private LogsysDevCable_JTAG jtag = null;

        public void AddDeviceConnectedHandler(DeviceConnectedDelegate handler)
        {
            deviceConnected += handler;
        }

        private CompilerMessageEventDelegate eventMessageDelegate = null;

        /// <summary>
        /// Replaces any earlier handler.
        /// </summary>
        public void AddMessageEventHandler(CompilerMessageEventDelegate eventMessageDelegate)
        {
            this.eventMessageDelegate = eventMessageDelegate;
        }

        /// <summary>
        /// Runs on the captured context and passes the text to the registered handler.
        /// </summary>
        private void PrintMessage(object o)
        {
            eventMessageDelegate(o as string);
        }

        /// <summary>
        /// Called on the worker thread. String arguments select this overload, which posts to the
        /// object overload that SendOrPostCallback matches.
        /// </summary>
        private void PrintMessage(string s)
        {
            async.Post(new SendOrPostCallback(PrintMessage), s);
        }
    }
}
