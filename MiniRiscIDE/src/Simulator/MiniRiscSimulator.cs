/*
 * Fills the Communicator and Programmer roles with an in-process MiniRiscSystem in place of a
 * board. Register, flag, memory, I/O and counter accessors pass straight through to the system
 * object. ProgramDevice loads program and data memory from the controller's debug info and
 * initialises the system in the Breaked state. It then starts a background thread that calls
 * system.Tick in a loop. Run, Break, Step, Reset and Stop only change system.RunningState, and
 * Stop also clears runningThread so that the loop exits. The system's Usrt serves as the serial
 * channel.
 */
using System;
using System.Threading;
using MiniRisc_IDE.Simulator;
using JTAG.SVF;

namespace MiniRisc_IDE.Simulator
{
    class MiniRiscSimulator : Communicator, Programmer
    {
        /*
         * Broj instrukcija po periodu 
         * (ovisi 16M instrukcija po sekundi i 150 Hz frekvenciji osvježavanja).
         */
        private const int INSTRUCTIONS_PER_BURSTS = 106666;
        /// <summary>
        /// Milliseconds the simulator thread sleeps after each burst of INSTRUCTIONS_PER_BURSTS
        /// ticks.
        /// </summary>
        private const int WAIT_TIME_BETWEEN_BURSTS = 200;
        private Controller controller;
        /// <summary>
        /// Volatile so that the loop's identity check sees the null written by Stop on another
        /// thread; it also tells ProgramDevice whether a thread object already exists.
        /// </summary>
        private volatile Thread runningThread;
        private MiniRiscSystem system;
        private Boolean isRunning;
        private CompilerMessageEventDelegate eventMessageDelegate;

        public MiniRiscSimulator()
        {
            system = new MiniRiscSystem();
            // The system's USRT model doubles as the communicator's serial channel, so the panel's
            // sends and receives go to the simulated peripheral.
            this.usrtCommunicator = system.Usrt;
        }

        #region Properties
        public override Boolean IsRunning
        {
            get { return isRunning; }
            set { isRunning = value; }
        }

        public override Boolean IsSimulator
        {
            get { return true; }
        }
        #endregion

        /*
         * Registers
         */
        public override byte[] GetRegistersData()
        {
            return system.Registers;
        }
        public override void SetRegister(byte reg, byte data)
        {
            system.SetRegister(reg, data);
        }
        public override UInt16 GetStackTop()
        {
            return system.StackTop;
        }
        public override byte GetPCValue()
        {
            return system.PC;
        }
        public override void SetPCValue(byte value)
        {
            system.PC = value;
        }

        /*
         * Flags
         */
        public override Boolean GetZeroFlag()
        {
            return system.Z;
        }
        public override void SetZeroFlag(Boolean value)
        {
            system.Z = value;
        }
        public override Boolean GetCarryFlag()
        {
            return system.C;
        }
        public override void SetCarryFlag(Boolean value)
        {
            system.C = value;
        }
        public override Boolean GetNegativeFlag()
        {
            return system.N;
        }
        public override void SetNegativeFlag(Boolean value)
        {
            system.N = value;
        }
        public override Boolean GetOverflowFlag()
        {
            return system.V;
        }
        public override void SetOverflowFlag(Boolean value)
        {
            system.V = value;
        }
        public override Boolean GetItEnabledFlag()
        {
            return system.IE;
        }
        public override void SetItEnabledFlag(Boolean value)
        {
            system.IE = value;
        }
        public override Boolean GetItFlag()
        {
            return system.IT;
        }

        /*
         * Input/Output
         */
        public override byte GetInput(byte address)
        {
            return system.GetInput(address);
        }
        public override void SetOutput(byte address, byte data)
        {
            system.SetOutput(address, data);
        }
        public override void SetOutput(byte[] address, byte[] outputData)
        {
            system.SetOutput(address, outputData);
        }
        public override void UpdateInput(byte address, byte value)
        {
            system.UpdateInput(address, value);
        }

        /*
         * Memory
         */
        public override byte[] GetMemoryData()
        {
            return system.Memory;
        }
        public override void SetMemory(byte address, byte data)
        {
            system.SetMemory(address, data);
        }
        public override void SetMemory(byte[] data)
        {
            system.SetMemory(data);
        }

        /*
         * Processor state
         */
        public override void UpdateProcessorState() { }
        public override void SetBreakPoint(byte address, Boolean value)
        {
            system.SetBreakPoint(address, value);
        }
        public override void SetBreakPointEnable(Boolean enabled)
        {
            system.SetBreakPointEnable(enabled);
        }

        /*
         * Debug counters
         */
        public override Int64 GetInstructionCounter()
        {
            return system.InstructionCounter;
        }
        public override Int64 GetInterruptCounter()
        {
            return system.InterruptCounter;
        }
        public override void ClearCounters()
        {
            system.ClearCounters();
        }

        /*
         * Simulatorska dretva
         */
        private void ProcessorSimulator()
        {
            // The loop ends when Stop lets go of this thread, which makes Stop the only exit.
            uint counter = 0;
            // The loop compares the field with this captured thread, so it ends once the field is
            // null or points to another thread.
            Thread self = Thread.CurrentThread;
            while (runningThread == self)
            {
                system.Tick();
                // Breaked is called after every tick in which the system reports a break, and the
                // loop keeps going.
                if (system.IsBreaked)
                {
                    Breaked();
                }
                counter++;
                // Each burst of 106,666 ticks is followed by a 200 ms sleep; without it the loop
                // would run as fast as the host allows.
                if (counter >= INSTRUCTIONS_PER_BURSTS)
                {
                    counter = 0;
                    Thread.Sleep(WAIT_TIME_BETWEEN_BURSTS);                   
                }
            }
        }

        /*
         * Zapocinje kontinualno izvodenje koda.
         */
        public override void Run()
        {
            // Run, Break and Step leave the thread alone and only set system.RunningState.
            system.RunningState = RunningStates.Running;
        }

        /*
         * Zaustavlja procesor.
         */
        public override void Break()
        {
            system.RunningState = RunningStates.Breaked;
        }

        /*
         * Izvodi jednu instrukciju te stanje procesora vraca u BREAKED.
         */
        public override void Step()
        {
            system.RunningState = RunningStates.Stepping;
        }

        /*
         * Postavlja PC na nulu.
         */
        public override void Reset()
        {
            // Unlike the other state changes, Reset also zeroes the instruction and interrupt
            // counters.
            system.RunningState = RunningStates.Resetting;
            ClearCounters();
        }

        /*
         * Zaustavlja izvodenje dretve.
         * 
         * PAZNJA: sa stane na kraju clock perioda ili faze clocka.
         */
        public override void Stop()
        {
            // The state is set first, so any tick that runs before the loop sees the null field
            // runs in the Stopping state.
            system.RunningState = RunningStates.Stopping;
            // Clearing the field ends the thread's loop after its current tick (aborting the
            // thread can crash the Mono runtime), and makes ProgramDevice create a new thread.
            runningThread = null;
        }

        /*
         * Providers koja pruza metode za simulator.
         */
        public Boolean IsConnected()
        {
            return true;
        }

        /// <summary>
        /// Programmer reset stubs report success. The explicit Programmer.Reset() below is separate
        /// from the public Reset() above, which changes RunningState.
        /// </summary>
        public Boolean Reset(Boolean state)
        {
            return true;
        }
        /// <summary>
        /// Reached only through a Programmer reference; it leaves the processor state untouched.
        /// </summary>
        Boolean Programmer.Reset()
        {
            return true;
        }

        public void ProgramDevice(SVFProgressEventDelegate d, Controller c)
        {
            // Progress is reported as 0 and then 100, because loading memory is a single step.
            d(this, new SVFProgressEventArgs(0));
            system.ProgramMemory = c.GetDebugInfo().progMem;
            system.Memory = c.GetDebugInfo().dataMem;
            d(this, new SVFProgressEventArgs(100));
            // Init(true) runs after both memories are set, and the system is left in the Breaked
            // state before the thread starts.
            system.Init(true);
            system.RunningState = RunningStates.Breaked;
            // A new thread object is made only when none exists, as after construction or after
            // Stop.
            if( runningThread == null )
            {
                runningThread = new Thread(new ThreadStart(ProcessorSimulator));
                // A background thread does not keep the process alive after the IDE closes.
                runningThread.IsBackground = true;
            }
            runningThread.Start();
        }

        public void SetController(Controller c)
        {
            controller = c;
        }

        public void AddMessageEventHandler(CompilerMessageEventDelegate eventMessageDelegate)
        {
            // Handlers are combined, so each registration adds another receiver.
            this.eventMessageDelegate += eventMessageDelegate;
        }
    }
}
