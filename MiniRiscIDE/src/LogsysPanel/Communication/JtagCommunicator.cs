/*
 * Controls a processor on a board through JTAG and keeps a cached copy of its PC, flags, stack
 * top, counters, 16 registers and 128 memory bytes. Each public call wraps its scans in
 * BeginOperation and EndOperation, which hold a mutex and wrap the Jtag singleton's own begin and
 * end calls. SendCommand packs one command, address and value into a 28-bit data scan. A read
 * first sends a selector with SELECT_DATA_COMMAND and then issues RD_COMMAND, and RefreshState
 * reloads the whole cache that the getters return. Setting IsRunning starts a thread that polls
 * the flags every 50 ms and, when the break bit appears, posts BreakEvent back to the thread that
 * built the object.
 */
using System;
using System.Threading;
using MiniRisc_IDE.LogsysPanel.Serial;


using System.ComponentModel;

namespace MiniRisc_IDE.LogsysPanel.Communication
{
    class JtagCommunicator : Communicator
    {
        /// <summary>
        /// Held from BeginOperation to EndOperation so that the polling thread and callers do not
        /// interleave scans. A Mutex must be released by the thread that took it, so each Begin/End
        /// pair has to run on one thread.
        /// </summary>
        private Mutex mutex = new Mutex();

        /// <summary>
        /// Command codes travel in the low nibble of the top byte of the scan word, so each must
        /// fit in 0x0 to 0xF.
        /// </summary>
        private const byte RD_COMMAND = 0x00;
        private const byte SELECT_DATA_COMMAND = 0x01;
        private const byte WR_RST_COMMAND = 0x02;
        private const byte WR_BREAK_COMMAND = 0x03;
        private const byte WR_BREAK_EN_COMMAND = 0x04;
        private const byte WR_BP_COMMAND = 0x05;
        private const byte CONTINUE_COMMAND = 0x06;
        private const byte WR_PC_COMMAND = 0x07;
        private const byte WR_FLAGS_COMMAND = 0x8;
        private const byte WR_REG_COMMAND = 0x9;
        private const byte RD_REG_COMMAND = 0xA;
        private const byte WR_MEM_COMMAND = 0xB;
        private const byte RD_MEM_COMMAND = 0xC;
        private const byte WR_PROGMEM_COMMAND = 0xD;
        private const byte CL_COUNTER_COMMAND = 0xE;

        /// <summary>
        /// Selectors sent as the value of SELECT_DATA_COMMAND; they choose what the RD_COMMAND
        /// replies that follow carry.
        /// </summary>
        private const UInt16 RD_PC = 0x00;
        private const UInt16 RD_MEM = 0x01;
        private const UInt16 RD_REG = 0x02;
        private const UInt16 RD_STACK = 0x03;
        private const UInt16 RD_INST_CNT_LOW = 0x04;
        private const UInt16 RD_INST_CNT_HIGH = 0x05;
        private const UInt16 RD_IT_CNT_LOW = 0x06;
        private const UInt16 RD_IT_CNT_HIGH = 0x07;

        /// <summary>
        /// Bits of the flags byte, which RefreshFlags takes from byte 2 of a read reply. Only Z, C,
        /// N, V and IE are written through SetFlag; IF and the break bit are only read.
        /// </summary>
        private const byte BREAKED_MASK = 0x40;
        private const byte IF_MASK = 0x20;
        private const byte IE_MASK = 0x10;
        private const byte V_MASK = 0x08;
        private const byte N_MASK = 0x04;
        private const byte C_MASK = 0x02;
        private const byte Z_MASK = 0x01;

        /// <summary>
        /// Filled by RefreshState. The getters hand out these arrays themselves, so a caller
        /// holding one sees later refreshes in place.
        /// </summary>
        private byte[] memory;
        private byte[] registers;
        private byte flags;
        private UInt16 stackTop;
        byte pc;
        private long instructionCounter;
        private long interruptCounter;

        /// <summary>
        /// Stop and DeviceRemovedHandler write this field directly and bypass the IsRunning setter,
        /// so on those paths no thread starts and no refresh or Breaked happens.
        /// </summary>
        private bool isRunning;
        private Thread stateWatchingThread;
        private AsyncOperation async;

        public override bool IsRunning
        {
            get
            {
                return isRunning;
            }
            // Setting true starts a new background polling thread. Setting false acts only if a
            // thread was started: the reference is dropped, the loop in CheckState ends on its
            // next check of IsRunning, and the state is refreshed before Breaked is raised.
            set
            {
                isRunning = value;
                if (value)
                {
                    stateWatchingThread = new Thread(CheckState);
                    stateWatchingThread.IsBackground = true;
                    stateWatchingThread.Start();
                }
                else
                {
                    if (stateWatchingThread != null)
                    {
                        stateWatchingThread = null;
                        RefreshState();
                        Breaked();
                    }
                }
            }
        }

        public override bool IsSimulator
        {
            get { return false; }
        }

        public JtagCommunicator()
        {
            memory = new byte[128];
            registers = new byte[16];
            pc = 0;
            // Captures the current synchronization context, so BreakEvent, posted from the polling
            // thread, runs on the thread that constructed this object.
            async = AsyncOperationManager.CreateOperation(null);
            usrtCommunicator = new LogsysUsrt();

            // The handler joins the singleton's multicast list and is never removed.
            Jtag.Instance.AddDeviceRemovedHandler(DeviceRemovedHandler);
        }

        /* begin operation */
        private void BeginOperation()
        {
            // Does nothing when no device is connected, so a call made then neither blocks nor
            // touches JTAG.
            if (Jtag.Instance.IsConnected())
            {
                mutex.WaitOne();
                Jtag.Instance.BeginOperation();
            }
        }

        /* end operation */
        private void EndOperation()
        {
            if (Jtag.Instance.IsConnected())
            {
                Jtag.Instance.EndOperation();
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// The low nibble of tdi[3] holds the command, tdi[2] the address cut to 8 bits, and
        /// tdi[1..0] the high and low bytes of the value; 4 + 8 + 16 gives the 28 bits scanned. For
        /// example WR_MEM_COMMAND, address 5 and value 0x2A give tdi {0x2A, 0x00, 0x05, 0x0B}. The
        /// returned bytes are the ones shifted out during the same scan. When disconnected, a
        /// zeroed array comes back, so every read yields 0.
        /// </summary>
        private byte[] SendCommand(byte command, int address, UInt16 data)
        {
            if (Jtag.Instance.IsConnected())
            {
                byte[] tdi = new byte[4];
                byte[] tdo = new byte[4];

                tdi[3] = (byte)(command & 0x0F);
                tdi[2] = (byte)(address);
                tdi[1] = (byte)(data >> 8);
                tdi[0] = (byte)(data & 0xFF);

                Jtag.Instance.ScanDR(tdi, 0, tdo, 0, null, 0, null, 0, 28);
                return tdo;
            }
            return new byte[4];
        }

        private void RefreshPc()
        {
            SendCommand(SELECT_DATA_COMMAND, 0x00, RD_PC);
            // The PC is the low byte of the reply.
            pc = SendCommand(RD_COMMAND, 0x00, 0x0)[0];
        }

        private void RefreshCounters()
        {
            SendCommand(SELECT_DATA_COMMAND, 0x00, RD_INST_CNT_HIGH);
            // Each half is the 16-bit value in bytes 1..0, as for the stack top. The two halves are
            // joined as high<<16 | low, for example high 1 and low 5 give 65541.
            instructionCounter = BitConverter.ToUInt16(SendCommand(RD_COMMAND, 0x00, 0x0), 0);
            SendCommand(SELECT_DATA_COMMAND, 0x00, RD_INST_CNT_LOW);
            instructionCounter = (instructionCounter << 16) | BitConverter.ToUInt16(SendCommand(RD_COMMAND, 0x00, 0x0), 0);
            SendCommand(SELECT_DATA_COMMAND, 0x00, RD_IT_CNT_HIGH);
            interruptCounter = BitConverter.ToUInt16(SendCommand(RD_COMMAND, 0x00, 0x0), 0);
            SendCommand(SELECT_DATA_COMMAND, 0x00, RD_IT_CNT_LOW);
            interruptCounter = (interruptCounter << 16) | BitConverter.ToUInt16(SendCommand(RD_COMMAND, 0x00, 0x0), 0);
        }

        private void RefreshFlags()
        {
            // No selector is sent, so byte 2 is taken under whatever selection the previous read
            // left; in RefreshState that is the low half of the interrupt counter.
            flags = SendCommand(RD_COMMAND, 0x00, 0x0)[2];

        }

        private void RefreshStackTop()
        {
            SendCommand(SELECT_DATA_COMMAND, 0x00, RD_STACK);
            // The stack top is little-endian: bytes 0x34 and 0x12 give 0x1234.
            byte[] sTop = SendCommand(RD_COMMAND, 0x00, 0x0);
            stackTop = sTop[0];
            stackTop |= (ushort)(sTop[1] << 8);
        }

        private void RefreshRegisters()
        {
            SendCommand(SELECT_DATA_COMMAND, 0x00, RD_REG);
            // A priming scan for address 0 comes first, and each later reply is stored one index
            // below the address it sent, so the data arrives one scan behind its request: 17 scans
            // fill 16 registers, and the last one sends address 16.
            SendCommand(RD_REG_COMMAND, 0x0, 0x0);
            for (byte i = 0; i < 16; i++)
            {
                registers[i] = SendCommand(RD_REG_COMMAND, i + 1, 0x0)[0];
            }
        }

        private void RefreshMemory()
        {
            SendCommand(SELECT_DATA_COMMAND, 0x00, RD_MEM);
            // Uses the same one-scan-behind scheme as the registers: 129 scans fill 128 bytes, and
            // the last one sends address 128.
            SendCommand(RD_MEM_COMMAND, 0x0, 0x0);
            for (int i = 0; i < 128; i++)
            {
                memory[i] = SendCommand(RD_MEM_COMMAND, i + 1, 0x0)[0];
            }
        }

        private void RefreshState()
        {
            // All parts are read under one lock, so the polling thread cannot scan between them.
            // Because the flags are read after the counters, they come under the selection that
            // RefreshCounters leaves.
            BeginOperation();
            RefreshPc();
            RefreshCounters();
            RefreshFlags();
            RefreshStackTop();
            RefreshRegisters();
            RefreshMemory();
            EndOperation();
        }

        public override byte[] GetMemoryData()
        {
            return memory;
        }

        public override byte[] GetRegistersData()
        {
            return registers;
        }

        private void WriteFlags()
        {
            BeginOperation();
            SendCommand(WR_FLAGS_COMMAND, 0x0, flags);
            EndOperation();
        }

        /// <summary>
        /// Changes one bit of the cached byte, writes the whole byte, then reloads the cache from
        /// the device. For example, cached 0x05 (N and Z) with SetFlag(false, Z_MASK) writes 0x04.
        /// Every other bit is written back as it stood at the last refresh.
        /// </summary>
        private void SetFlag(bool value, byte mask)
        {
            if (value)
            {
                flags |= mask;
            }
            else
            {
                flags &= (byte)(~mask);
            }
            WriteFlags();
            RefreshState();
        }

        public override bool GetZeroFlag()
        {
            return ((flags & Z_MASK) != 0);
        }

        public override void SetZeroFlag(bool value)
        {
            SetFlag(value, Z_MASK);
        }

        public override bool GetCarryFlag()
        {
            return ((flags & C_MASK) != 0);
        }

        public override void SetCarryFlag(bool value)
        {
            SetFlag(value, C_MASK);
        }

        public override bool GetNegativeFlag()
        {
            return ((flags & N_MASK) != 0);
        }

        public override void SetNegativeFlag(bool value)
        {
            SetFlag(value, N_MASK);
        }

        public override bool GetOverflowFlag()
        {
            return ((flags & V_MASK) != 0);
        }

        public override void SetOverflowFlag(bool value)
        {
            SetFlag(value, V_MASK);
        }

        public override bool GetItEnabledFlag()
        {
            return ((flags & IE_MASK) != 0);
        }

        public override void SetItEnabledFlag(bool value)
        {
            SetFlag(value, IE_MASK);
        }

        public override bool GetItFlag()
        {
            return ((flags & IF_MASK) != 0);
        }

        public override byte GetPCValue()
        {
            return pc;
        }

        /// <summary>
        /// The PC is one byte. After the write the cache is reloaded, so GetPCValue shows the value
        /// the device holds.
        /// </summary>
        public override void SetPCValue(byte value)
        {
            BeginOperation();
            SendCommand(WR_PC_COMMAND, 0x0, value);
            EndOperation();
            RefreshState();
        }

        /// <summary>
        /// Reads straight from the device instead of the cache. The first RD_MEM_COMMAND requests
        /// the address and the second, with the same address, returns its byte, as in the
        /// one-scan-behind scheme of RefreshMemory. The cache is not updated.
        /// </summary>
        public override byte GetInput(byte address)
        {
            BeginOperation();
            SendCommand(SELECT_DATA_COMMAND, 0x00, RD_MEM);
            SendCommand(RD_MEM_COMMAND, address, 0x0);
            byte retVal = SendCommand(RD_MEM_COMMAND, address, 0x0)[0];
            EndOperation();
            return retVal;
        }

        public override void SetOutput(byte address, byte data)
        {
            SetMemory(address, data);
        }

        /// <summary>
        /// address and data are parallel arrays, and data needs at least as many entries as
        /// address. All writes share one Begin/End pair and one refresh at the end.
        /// </summary>
        public override void SetOutput(byte[] address, byte[] data)
        {
            BeginOperation();
            for (int i = 0; i < address.Length; i++)
            {
                SendCommand(WR_MEM_COMMAND, address[i], data[i]);
            }
            EndOperation();
            RefreshState();
        }


        public override void SetRegister(byte reg, byte data)
        {
            BeginOperation();
            SendCommand(WR_REG_COMMAND, reg, data);
            EndOperation();
            RefreshState();
        }

        public override void SetMemory(byte address, byte data)
        {
            BeginOperation();
            SendCommand(WR_MEM_COMMAND, address, data);
            EndOperation();
            RefreshState();
        }

        /// <summary>
        /// Writes addresses 0 to 127 from data[0..127], so data must hold at least 128 bytes.
        /// </summary>
        public override void SetMemory(byte[] data)
        {
            BeginOperation();
            for (byte i = 0x0; i < 128; i++)
            {
                SendCommand(WR_MEM_COMMAND, i, data[i]);
            }
            EndOperation();
            RefreshState();
        }

        public override void UpdateProcessorState()
        {
            RefreshState();
        }

        /// <summary>
        /// The breakpoint bit for one address is set with value 1 and cleared with 0; no refresh
        /// follows.
        /// </summary>
        public override void SetBreakPoint(byte address, bool value)
        {
            BeginOperation();
            if (value)
            {
                SendCommand(WR_BP_COMMAND, address, 0x1);
            }
            else
            {
                SendCommand(WR_BP_COMMAND, address, 0x0);
            }
            EndOperation();
        }

        public override void SetBreakPointEnable(bool enabled)
        {
            BeginOperation();
            if (enabled)
            {
                SendCommand(WR_BREAK_EN_COMMAND, 0x0, 0x1);
            }
            else
            {
                SendCommand(WR_BREAK_EN_COMMAND, 0x0, 0x0);
            }
            EndOperation();
        }

        public override void Run()
        {
            // The cached flags are zeroed, so the flag getters report false until the next
            // refresh. The break register is cleared before CONTINUE, and then IsRunning starts
            // the polling thread that reports the next break.
            flags = 0;
            BeginOperation();
            SendCommand(WR_BREAK_COMMAND, 0x0, 0x0);
            SendCommand(CONTINUE_COMMAND, 0x0, 0x0);
            EndOperation();
            IsRunning = true;
        }

        public override void Break()
        {
            // Without a device nothing happens. Otherwise the break is set, the cache is reloaded
            // and Breaked is raised.
            if (Jtag.Instance.IsConnected())
            {
                BeginOperation();
                SendCommand(WR_BREAK_COMMAND, 0x0, 0x1);
                EndOperation();
                RefreshState();
                Breaked();
            }
        }

        public override void Step()
        {
            // Unlike Run, the break register is left as it is and no polling thread starts; one
            // CONTINUE is sent and the new state is read back at once.
            BeginOperation();
            SendCommand(CONTINUE_COMMAND, 0x0, 0x0);
            EndOperation();
            RefreshState();
            Breaked();
        }

        public override void Reset()
        {
            // Break halts the processor first. Reset is held for 100 ms inside one Begin/End pair,
            // so the polling thread cannot scan in between. The counters are then cleared, and the
            // final Break refreshes the cache and raises Breaked.
            Break();
            BeginOperation();
            SendCommand(WR_RST_COMMAND, 0x0, 0x1);
            Thread.Sleep(100);
            SendCommand(WR_RST_COMMAND, 0x0, 0x0);
            EndOperation();
            ClearCounters();
            Break();
        }

        private void CheckState()
        {
            // The flags are read under the lock every 50 ms. When the break bit is seen while
            // still running, BreakEvent is posted rather than called, so the setter's false path
            // and Breaked run on the constructing thread. The loop also ends when the device
            // disconnects.
            while (IsRunning && Jtag.Instance.IsConnected())
            {
                Thread.Sleep(50);
                BeginOperation();
                RefreshFlags();
                EndOperation();
                if (((flags & BREAKED_MASK) != 0) && IsRunning)
                {
                    async.Post(BreakEvent, null);
                }
            }
        }

        private void BreakEvent(Object o)
        {
            // Goes through the setter, whose false path refreshes the state and raises Breaked.
            IsRunning = false;
        }

        public override ushort GetStackTop()
        {
            return stackTop;
        }

        private void DeviceRemovedHandler()
        {
            // Only the field is cleared, so the polling loop stops on its next check without
            // scanning a removed device; the removal is then passed on.
            isRunning = false;
            deviceRemovedHandler();
        }

        public override void Stop()
        {
            // Clearing the field first stops the polling loop. Break then refreshes and raises
            // Breaked once, and dropping the thread reference keeps a later IsRunning = false from
            // doing it again.
            isRunning = false;
            Break();
            stateWatchingThread = null;
        }

        /// <summary>
        /// Left empty; GetInput reads inputs from the device itself.
        /// </summary>
        public override void UpdateInput(byte address, byte value)
        {
        }

        /// <summary>
        /// The counter getters return the values cached by the last RefreshState.
        /// </summary>
        public override long GetInstructionCounter()
        {
            return instructionCounter;
        }

        public override long GetInterruptCounter()
        {
            return interruptCounter;
        }

        /// <summary>
        /// A 1-then-0 write on the clear command pulses it, which resets both counters.
        /// </summary>
        public override void ClearCounters()
        {
            BeginOperation();
            SendCommand(CL_COUNTER_COMMAND, 0x0, 0x1);
            SendCommand(CL_COUNTER_COMMAND, 0x0, 0x0);
            EndOperation();
            RefreshState();
        }
    }
}
