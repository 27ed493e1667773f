/*
 * Holds a snapshot of processor state: register bytes, PC, six flags, a 16-bit stack top and
 * instruction and interrupt counters. Update copies all of them from the controller in one pass.
 * The getters only return that snapshot, so values stay as they were until Update runs again.
 * SetRegister writes and then refreshes. The PC and flag setters only write to the controller, so
 * their new values appear on the next Update.
 */
using System;
using System.Windows.Forms;
using BrameTra;
using MiniRisc_IDE.Peripherals.View;

namespace MiniRisc_IDE.Peripherals.Controlling
{
    class Processor:Peripheral
    {
        private byte[] registers;
        private ushort pc;
        private bool carry;
        private bool zero;
        private bool negative;
        private bool overflow;
        private bool itEnabled;
        private bool it;
        /// <summary>
        /// ProcessorView decodes this word: the low byte is a saved PC and the high byte holds
        /// saved flag bits.
        /// </summary>
        private ushort stackTop;
        /// <summary>
        /// The instruction and interrupt counters are 64-bit, so they do not wrap in practice.
        /// </summary>
        private Int64 instructionCounter;
        private Int64 interruptCounter;

        public byte[] RegistersData
        {
            get { return registers; }
        }

        public ushort PCValue
        {
            get { return pc; }
        }

        public bool CarryFlag
        {
            get { return carry; }
        }

        public bool ZeroFlag
        {
            get { return zero; }
        }

        public bool NegativeFlag
        {
            get { return negative; }
        }

        public bool OverflowFlag
        {
            get { return overflow; }
        }

        public bool ItEnabledFlag
        {
            get { return itEnabled; }
        }

        public bool ItFlag
        {
            get { return it; }
        }

        public ushort StackTop
        {
            get { return stackTop; }
        }

        public Int64 InstructionCounter
        {
            get { return instructionCounter; }
        }

        public Int64 InterruptCounter
        {
            get { return interruptCounter; }
        }

        public Processor(Control p, Controller c) :
            base(p, c, 0)
        {
            view = new ProcessorView(p, this);
            // Replaced by the controller's array on the first Update.
            registers = new byte[12];
        }

        /// <summary>
        /// Every field is copied before base.Update, so anything that call triggers reads the new
        /// snapshot rather than the previous one.
        /// </summary>
        public override void Update()
        {
            registers = controller.GetRegistersData();
            pc = controller.GetPCValue();
            carry = controller.GetCarryFlag();
            zero = controller.GetZeroFlag();
            negative = controller.GetNegativeFlag();
            overflow = controller.GetOverflowFlag();
            itEnabled = controller.GetItEnabledFlag();
            it = controller.GetItFlag();
            stackTop = controller.GetStackTop();
            instructionCounter = controller.GetInstructionCounter();
            interruptCounter = controller.GetInterruptCounter();
            base.Update();
        }

        /// <summary>
        /// The only setter that re-reads state afterwards, so a register edit is reflected at once.
        /// </summary>
        public void SetRegister(byte reg, byte data)
        {
            controller.SetRegister(reg, data);
            Update();
        }

        /// <summary>
        /// ProcessorView passes only values from 0x00 to 0xFF here.
        /// </summary>
        public void SetPc(byte value)
        {
            controller.SetPCValue(value);
        }

        public void SetZeroFlag(bool value)
        {
            controller.SetZeroFlag(value);
        }

        public void SetCarryFlag(bool value)
        {
            controller.SetCarryFlag(value);
        }

        public void SetNegativeFlag(bool value)
        {
            controller.SetNegativeFlag(value);
        }

        public void SetOverflowFlag(bool value)
        {
            controller.SetOverflowFlag(value);
        }

        public void SetItEnabledFlag(bool value)
        {
            controller.SetItEnabledFlag(value);
        }
    }
}
