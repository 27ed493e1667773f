/*
 * Mediates between the main form, the project, the assembler and the current target, which is
 * either the simulator or a JTAG-connected board. The constructor builds the project and compiler,
 * selects the simulator, then creates the peripheral objects that mirror the target's I/O
 * registers on the form's pages. Most processor and memory calls pass straight through to the
 * current Communicator, so switching targets in InitTarget redirects all of them. When the target
 * reports a break, the callback is posted back to the constructing thread. There every peripheral
 * refreshes and the form's break handlers run.
 */
using MiniRisc_IDE.Compilation;
using MiniRisc_IDE.LogsysPanel;
using MiniRisc_IDE.LogsysPanel.Programming;
using MiniRisc_IDE.LogsysPanel.Serial;
using MiniRisc_IDE.Peripherals.Controlling;
using MiniRisc_IDE.Simulator;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace MiniRisc_IDE
{
    class Controller
    {
        public delegate void BreakEventDelegate();
        /// <summary>
        /// I/O base addresses of the peripherals in the target's address space. Each peripheral
        /// adds its register offsets to one of these; for example, DISPLAY 0x90 plus offset 8 gives
        /// 0x98.
        /// </summary>
        public const byte LD = 0x80;
        public const byte SW = 0x81;
        public const byte TIMER = 0x82;
        public const byte BTN = 0x84;
        public const byte USRT = 0x88;
        public const byte DISPLAY = 0x90;
        public const byte GPIO_A = 0xA0;
        public const byte GPIO_C = 0xA4;
        public const byte GPIO_B = 0xA8;
        public const byte GPIO_D = 0xAC;

        private MainForm mainForm;
        private Programmer programmer;
        private Communicator communicator;
        private Project project;
        private Compiler compiler;
        private Control peripheralArea;
        private List<Peripheral> peripherals;
        private Usrt usrt;
        private BreakEventDelegate updateForm;
        /// <summary>
        /// One flag per byte-sized program address, so 256 entries cover every address that
        /// SetBreakPoint can receive.
        /// </summary>
        private bool[] breakPoints;
        /// <summary>
        /// Static, so the enabled state is shared by all Controller instances; InitTarget does not
        /// touch it.
        /// </summary>
        private static bool breakPointsEnabled;
        private bool autoStepping;
        /// <summary>
        /// Kept so that InitTarget can attach the same message handlers to each newly created
        /// programmer.
        /// </summary>
        private CompilerMessageEventDelegate messageEventDelegate;
        /// <summary>
        /// Holds the constructing thread's synchronization context; Breaked posts through it so
        /// that UI updates run on that thread.
        /// </summary>
        private AsyncOperation async;
        protected Usrt.DeviceConnectedDelegate deviceConnectedDelegate;

        public bool BreakPointsEnabled { get { return breakPointsEnabled; } }
        public bool[] BreakPoints { get { return breakPoints; } }

        /// <summary>
        /// Write-only. While true, every peripheral view is disabled, and UpdateControls leaves
        /// them disabled after a break.
        /// </summary>
        public bool AutoStepping
        {
            set
            {
                autoStepping = value;
                foreach (Peripheral p in peripherals)
                {
                    if (value == true)
                        p.Disable();
                    else
                        p.Enable();
                }

            }
        }

        public bool SourceChanged
        {
            get
            {
                return project.Changed;
            }

            // Only true is passed on to the project; assigning false is ignored.
            set
            {
                if (value == true)
                    project.Changed = true;
            }
        }

        public Controller(MainForm mainForm)
        {
            this.mainForm = mainForm;
            this.project = new Project();
            this.compiler = new MiniRiscAsm();
            compiler.CleanWorkingDirectory();
            peripheralArea = mainForm.PeripheralsContainer;
            breakPoints = new bool[256];

            // The USRT must exist before InitTarget, which closes and reopens it while switching
            // targets.
            usrt = new Usrt(mainForm.UsrtPage, this, USRT, mainForm.UsrtTextBox);
            // Device number 0 selects the simulator as the initial target.
            InitTarget(0);

            // create peripherals
            peripherals = new List<Peripheral>();
            peripherals.Add(new Processor(peripheralArea, this));
            peripherals.Add(new Led(peripheralArea, this, LD));
            peripherals.Add(new Switch(peripheralArea, this, SW));
            peripherals.Add(new PushButton(peripheralArea, this, BTN));
            peripherals.Add(new Gpio(mainForm.GpioPage, this, GPIO_A, "A", 7, 7, 8, 0xFF));
            peripherals.Add(new Gpio(mainForm.GpioPage, this, GPIO_C, "C", 223, 7, 5, 0x07));
            peripherals.Add(new Gpio(mainForm.GpioPage, this, GPIO_B, "B", 7, 85, 8, 0xFF));
            peripherals.Add(new Gpio(mainForm.GpioPage, this, GPIO_D, "D", 223, 85, 5, 0x07));
            peripherals.Add(new Memory(mainForm.MemoryPage, this, mainForm.MemoryTextBox));
            peripherals.Add(new Display(mainForm.DisplayPage, this, DISPLAY));
            peripherals.Add(usrt);

            deviceConnectedDelegate.Invoke();
            // Created on the constructing thread, whose synchronization context later receives the
            // posted UpdateControls calls.
            async = AsyncOperationManager.CreateOperation(null);
            // Refreshes the form's device list whenever JTAG reports a change, and once right now.
            Jtag.Instance.AddDeviceListChangeHandler(DeviceListChangedHandler);
            UpdateDeviceList();
        }

        private void DeviceListChangedHandler(Object sender, EventArgs e) { UpdateDeviceList(); }

        private void UpdateDeviceList() { mainForm.UpdateDeviceList(Jtag.Instance.GetDeviceList()); }

        /// <summary>
        /// Selects the target. 0 is the simulator, which serves as both programmer and
        /// communicator. Any n above 0 connects JTAG device n - 1, so 2 connects device index 1.
        /// The USRT is closed during the switch and reopened on the new target. Then the
        /// controller, the stored message handlers and the break callback are attached.
        /// </summary>
        public void InitTarget(int deviceNumber)
        {
            usrt.Close();
            if (deviceNumber == 0)
            {
                Jtag.Instance.CloseDevice();
                MiniRiscSimulator device = new MiniRiscSimulator();
                programmer = device;
                communicator = device;
            }
            else
            {
                Jtag.Instance.Connect(deviceNumber - 1);
                programmer = new MiniRisc_IDE.LogsysPanel.Programming.Device();
                communicator = new MiniRisc_IDE.LogsysPanel.Communication.JtagCommunicator();
            }
            usrt.Open();

            programmer.SetController(this);
            programmer.AddMessageEventHandler(messageEventDelegate);
            communicator.Breaked += Breaked;
        }

        public void Purge()
        {
            return;
        }

        public void SetBreakPointEnabled(bool enabled)
        {
            communicator.SetBreakPointEnable(enabled);
            breakPointsEnabled = enabled;
        }

        /// <summary>
        /// Records the flag locally for the UI and forwards it to the target.
        /// </summary>
        public void SetBreakPoint(byte address, bool value)
        {
            breakPoints[address] = value;
            communicator.SetBreakPoint(address, value);
        }

        public byte[] GetMemoryData() { return communicator.GetMemoryData(); }

        public void UpdateProcessorState() { communicator.UpdateProcessorState(); }

        public byte[] GetRegistersData() { return communicator.GetRegistersData(); }

        public bool GetZeroFlag() { return communicator.GetZeroFlag(); }

        public bool GetCarryFlag() { return communicator.GetCarryFlag(); }

        public bool GetNegativeFlag() { return communicator.GetNegativeFlag(); }

        public bool GetOverflowFlag() { return communicator.GetOverflowFlag(); }

        public bool GetItEnabledFlag() { return communicator.GetItEnabledFlag(); }

        public bool GetItFlag() { return communicator.GetItFlag(); }

        public void SetZeroFlag(bool value) { communicator.SetZeroFlag(value); }

        public void SetCarryFlag(bool value) { communicator.SetCarryFlag(value); }

        public void SetNegativeFlag(bool value) { communicator.SetNegativeFlag(value); }

        public void SetOverflowFlag(bool value) { communicator.SetOverflowFlag(value); }

        public void SetItEnabledFlag(bool value) { communicator.SetItEnabledFlag(value); }

        public ushort GetStackTop() { return communicator.GetStackTop(); }

        public byte GetPCValue() { return communicator.GetPCValue(); }

        public void SetPCValue(byte value) { communicator.SetPCValue(value); }

        public byte GetInput(byte address) { return communicator.GetInput(address); }

        public void SetOutput(byte address, byte data) { communicator.SetOutput(address, data); }

        public void SetRegister(byte reg, byte data) { communicator.SetRegister(reg, data); }

        public void SetMemory(byte address, byte data) { communicator.SetMemory(address, data); }

        /// <summary>
        /// Runs on the constructing thread via Breaked. It refreshes each peripheral from target
        /// state and re-enables its view unless auto-stepping is on. Then it notifies the form
        /// handlers added by AddBreakEvent.
        /// </summary>
        private void UpdateControls(object o)
        {
            foreach (Peripheral p in peripherals)
            {
                p.Update();
                if (autoStepping == false) p.Enable();
            }

            updateForm.Invoke();
        }

        /// <summary>
        /// Target break callback, which may arrive on another thread. Posting defers the UI refresh
        /// to the captured context instead of touching controls here.
        /// </summary>
        private void Breaked()
        {
            async.Post(UpdateControls, null);
        }

        public void AddBreakEvent(BreakEventDelegate b) { updateForm += b; }

        /// <summary>
        /// Views stay disabled while the target runs; the break path through UpdateControls enables
        /// them again.
        /// </summary>
        public void Run()
        {
            foreach (Peripheral p in peripherals) p.Disable();

            communicator.Run();
        }

        public void Break()
        {
            communicator.Break();
        }

        public void Step()
        {
            communicator.Step();
        }

        public UsrtCommunicator GetSerialCommunicator()
        {
            if (communicator == null)
                return null;
            return communicator.GetSerialCommunicator();
        }

        public void AddConnectedHandler(MiniRisc_IDE.Peripherals.Controlling.Usrt.DeviceConnectedDelegate d) { deviceConnectedDelegate += d; }

        /// <summary>
        /// Stores the handler for future targets and adds it to the compiler and the current
        /// programmer.
        /// </summary>
        public void AddCompilerMessageEvent(CompilerMessageEventDelegate messageEventDelegate)
        {
            this.messageEventDelegate += messageEventDelegate;
            compiler.AddMessageEventHandler(messageEventDelegate);
            programmer.AddMessageEventHandler(messageEventDelegate);
        }

        /// <summary>
        /// This overload reaches the compiler only.
        /// </summary>
        public void AddCompilerMessageEvent(CompilitionErrorOccuredDelegate messageEventDelegate) { compiler.AddMessageEventHandler(messageEventDelegate); }

        public bool Compile() { return compiler.Compile(project.FilePath); }

        public String GetCompilerMessages() { return compiler.GetMessages(); }

        public String GetLSTFilePath() { return compiler.GetLSTFilePath(); }

        public String GetSVFFilePath() { return compiler.GetSVFFilePath(); }

        public bool IsConnected() { return programmer.IsConnected(); }

        /// <summary>
        /// Reset(bool) goes to the programmer, and Reset() goes to the communicator.
        /// </summary>
        public void Reset(bool state) { programmer.Reset(state); }
        public void Reset() { communicator.Reset(); }

        /// <summary>
        /// Programs the target through the current programmer and reports progress to method.
        /// Failures are shown in a message box and return false. A ConnectionErrorException appears
        /// under a connection-error title. Anything else, such as Device's CommunicationException
        /// when no board is connected, appears as a generic error.
        /// </summary>
        public bool Download(JTAG.SVF.SVFProgressEventDelegate method)
        {
            try
            {
                programmer.ProgramDevice(method, this);
                return true;
            }
            catch (ConnectionErrorException err)
            {
                MessageBox.Show(err.Message, "Connection error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        public bool Save(String text) { return project.Save(text); }
        public bool SaveAs(String text) { return project.SaveAs(text); }

        public bool Open() { return project.Open(); }

        public String GetSource() { return project.Source; }

        public bool New() { return project.New(); }

        public String GetFilePath() { return project.FilePath; }

        /// <summary>
        /// Closes each peripheral, which by default disables its view, then releases the JTAG
        /// device.
        /// </summary>
        public void Disconnect()
        {
            foreach (Peripheral p in peripherals) p.Close();

            Jtag.Instance.CloseDevice();
        }

        public Communicator GetCommunicator() { return communicator; }

        public DebugInfo GetDebugInfo() { return compiler.GetDebugInfo(); }

        /// <summary>
        /// Device calls this after successful programming to mark the target as running.
        /// </summary>
        public void SetRunning() { communicator.IsRunning = true; }

        public void SetOutput(byte[] address, byte[] outputData) { communicator.SetOutput(address, outputData); }

        public void SetMemory(byte[] data) { communicator.SetMemory(data); }

        public void AddDeviceRemovedHandler(Communicator.DeviceRemovedDelegate handler) { communicator.AddDeviceRemovedHandler(handler); }

        /// <summary>
        /// Clears all 256 addresses through SetBreakPoint, so both the local table and the target
        /// are updated; casting i to byte covers 0 to 255.
        /// </summary>
        public void ClearBreakPoints()
        {
            for (int i = 0; i < breakPoints.Length; i++)
            {
                SetBreakPoint((byte)i, false);
            }
        }

        public void DisablePeripherals()
        {
            foreach (Peripheral p in peripherals)
                p.Disable();
        }

        /// <summary>
        /// Breakpoints are cleared before the target stops, and the views are disabled afterwards.
        /// </summary>
        public void Stop()
        {
            ClearBreakPoints();
            communicator.Stop();
            DisablePeripherals();
        }

        public bool IsSimulator() { return communicator.IsSimulator; }

        internal void UpdateInput(byte address, byte value) { communicator.UpdateInput(address, value); }

        internal long GetInstructionCounter() { return communicator.GetInstructionCounter(); }

        internal long GetInterruptCounter() { return communicator.GetInterruptCounter(); }
    }
}
