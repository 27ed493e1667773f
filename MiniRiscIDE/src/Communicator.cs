/*
 * Abstract target interface that Controller uses for both the simulator and the JTAG board.
 * Through it Controller reads and writes registers, flags, memory and I/O, manages breakpoints,
 * and drives execution with run, break, step, reset and stop. Controller subscribes to the public
 * Breaked delegate and refreshes its peripherals when it fires. It also reaches the serial
 * communicator and registers device-removed handlers through this base.
 */
using MiniRisc_IDE.LogsysPanel.Serial;

namespace MiniRisc_IDE
{
    abstract class Communicator
    {
        public delegate void BreakedDelegate();
        public BreakedDelegate Breaked;
        public delegate void DeviceRemovedDelegate();
        /// <summary>
        /// Subclasses are left to assign this; GetSerialCommunicator returns it as is, so it may be
        /// null.
        /// </summary>
        protected MiniRisc_IDE.LogsysPanel.Serial.UsrtCommunicator usrtCommunicator;
        protected DeviceRemovedDelegate deviceRemovedHandler;

        public abstract bool IsRunning { set; get; }
        public abstract bool IsSimulator { get; }

        public abstract byte[] GetMemoryData();
        public abstract byte[] GetRegistersData();
        public abstract bool GetZeroFlag();
        public abstract void SetZeroFlag(bool value);
        public abstract bool GetCarryFlag();
        public abstract void SetCarryFlag(bool value);
        public abstract bool GetNegativeFlag();
        public abstract void SetNegativeFlag(bool value);
        public abstract bool GetOverflowFlag();
        public abstract void SetOverflowFlag(bool value);
        public abstract bool GetItEnabledFlag();
        public abstract void SetItEnabledFlag(bool value);
        public abstract bool GetItFlag();
        public abstract ushort GetStackTop();
        public abstract byte GetPCValue();
        public abstract void SetPCValue(byte value);
        public abstract long GetInstructionCounter();
        public abstract long GetInterruptCounter();
        public abstract void ClearCounters();
        public abstract byte GetInput(byte address);
        /// <summary>
        /// Controller reaches this only through Peripheral.UpdateInput, which forwards input
        /// changes on the simulator alone.
        /// </summary>
        public abstract void UpdateInput(byte address, byte value);
        public abstract void SetOutput(byte address, byte data);
        public abstract void SetOutput(byte[] address, byte[] outputData);
        public abstract void SetRegister(byte reg, byte data);
        public abstract void SetMemory(byte address, byte data);
        public abstract void SetMemory(byte[] data);
        public abstract void UpdateProcessorState();

        public abstract void SetBreakPoint(byte address, bool value);
        public abstract void SetBreakPointEnable(bool enabled);

        public abstract void Run();
        public abstract void Break();
        public abstract void Step();
        public abstract void Reset();
        public abstract void Stop();

        public UsrtCommunicator GetSerialCommunicator() { return usrtCommunicator; }

        /// <summary>
        /// Handlers are combined into one multicast delegate, so several can be registered for
        /// subclasses to invoke.
        /// </summary>
        public void AddDeviceRemovedHandler(DeviceRemovedDelegate handler) { deviceRemovedHandler += handler; }
    }
}
