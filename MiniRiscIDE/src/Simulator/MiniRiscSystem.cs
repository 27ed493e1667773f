using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MiniRisc_IDE.Simulator.PeripheralImpl;

namespace MiniRisc_IDE.Simulator
{
    /// <summary>
    /// Class simulates architecture of MiniRisc core. It contains all peripherals and memory.
    /// </summary>
    public class MiniRiscSystem
    {

        #region Constants
        /// <summary>
        /// Size of the RAM memory
        /// </summary>
        public const byte MEM_SIZE = 128;
        /// <summary>
        /// Size of the address space for peripherals
        /// </summary>
        public const byte PER_SIZE = 128;
        /// <summary>
        /// Base address for peripherals
        /// </summary>
        public const byte PER_BASE = 128;
        /// <summary>
        /// Number of the registers
        /// </summary>
        public const byte REG_COUNT = 16;
        /// <summary>
        /// Flag indices below are bit positions in a pushed stack word, at bit 8 plus the index.
        /// </summary>
        public const byte FLAG_COUNT = 6;

        private const byte Z_FLAG = 0;
        private const byte C_FLAG = 1;
        private const byte N_FLAG = 2;
        private const byte V_FLAG = 3;
        private const byte IE_FLAG = 4;
        private const byte IT_FLAG = 5;

        /// <summary>
        /// The stack wraps modulo this size, so a seventeenth push overwrites the oldest entry
        /// without any error.
        /// </summary>
        public const byte STACK_SIZE = 16;
        /// <summary>
        /// Also used as the carry mask 0x100 in Add and Substract, and as the upper bound of the
        /// peripheral address range.
        /// </summary>
        public const int PROGMEM_SIZE = 256;
        #endregion
        #region Variables
        private byte[] memory = new byte[MEM_SIZE];
        // registers
        private byte[] registers = new byte[REG_COUNT];
        // flags
        private bool[] flags = new bool[FLAG_COUNT];

        //stack pointer
        private byte sp = 0;
        // program counter
        private byte pc = 0;

        /// <summary>
        /// Each entry holds the program counter in the low byte and the six flags in bits 8 to 13.
        /// </summary>
        private ushort[] stack = new ushort[STACK_SIZE];

        private ushort[] programMemory = new ushort[PROGMEM_SIZE];

        private bool[] breakpoints = new bool[PROGMEM_SIZE];

        private bool breakpointsEnabled = false;

        /// <summary>
        /// A peripheral's registers are reached only through this list, by address.
        /// </summary>
        List<PeripheralImplBase> peripherals = new List<PeripheralImplBase>();

        /// <summary>
        /// Breaked is reported only on the transition into that state, so this starts as a
        /// different state.
        /// </summary>
        private RunningStates lastState = RunningStates.Stopping;

        private long instructionCounter = 0;
        private long interruptCounter = 0;
        private UsrtImpl usrt;
        RunningStates runningState;

        private bool isBreaked = false;

        #endregion

        /// <summary>
        /// Default constructor - initializes all peripherals
        /// </summary>
        public MiniRiscSystem()
        {
            //add peripherals
            usrt = new UsrtImpl(PER_BASE + 8);

            peripherals.Add(new LedImpl(PER_BASE));
            peripherals.Add(new SwitchImpl(PER_BASE + 1));
            peripherals.Add(new PushButtonImpl(PER_BASE + 4));
            peripherals.Add(new GpioImpl(PER_BASE+0x20));
            peripherals.Add(new GpioImpl(PER_BASE+0x24));
            peripherals.Add(new GpioImpl(PER_BASE + 0x28));
            peripherals.Add(new GpioImpl(PER_BASE + 0x2c));
            peripherals.Add(new TimerImpl(PER_BASE + 2));
            peripherals.Add(usrt);
            peripherals.Add(new DisplayImpl(PER_BASE + 16));
        }

        /// <summary>
        /// Resets program counter, stack pointer, flags and counters, and leaves the core breaked,
        /// a break that the next tick reports. RAM, registers and peripherals keep their contents.
        /// </summary>
        internal void Init(bool clearBreakpoints)
        {
            pc = 0;
            sp = 0;
            ClearCounters();
            lastState = RunningStates.Stopping;
            // erase all breakpoints
            if (clearBreakpoints)
            {
                breakpointsEnabled = true;
                for (int i = 0; i < breakpoints.Length; i++)
                {
                    breakpoints[i] = false;
                }
            }

            for (int i = 0; i < flags.Length; i++)
            {
                flags[i] = false;
            }
            runningState = RunningStates.Breaked;
        }

        internal bool IsBreaked
        {
            get { return isBreaked; }
        }

        internal RunningStates RunningState
        {
            get { return runningState; }
            set { runningState = value; }
        }

        internal UsrtImpl Usrt
        {
            get { return usrt; }
        }

        public long InstructionCounter
        {
            get { return instructionCounter; }
        }

        public long InterruptCounter
        {
            get { return interruptCounter; }
        }

        public byte[] Registers
        {
            get { return registers; }
        }

        /// <summary>
        /// Reads or writes the most recently pushed entry; with sp at 0 that is index 15, because
        /// of the wrap.
        /// </summary>
        public ushort StackTop
        {
            get { return stack[(sp + STACK_SIZE - 1) % STACK_SIZE]; }
            set { stack[(sp + STACK_SIZE - 1) % STACK_SIZE] = value; }
        }

        /// <summary>
        /// Program counter
        /// </summary>
        public byte PC
        {
            get { return pc; }
            set { pc = value; }
        }

        /// <summary>
        /// Stack pointer
        /// </summary>
        internal byte SP
        {
            get { return sp; }
        }

        /// <summary>
        /// Flags
        /// </summary>
        public bool Z
        {
            get { return flags[Z_FLAG]; }
            set { flags[Z_FLAG] = value; }
        }
        public bool C
        {
            get { return flags[C_FLAG]; }
            set { flags[C_FLAG] = value; }
        }
        public bool N
        {
            get { return flags[N_FLAG]; }
            set { flags[N_FLAG] = value; }
        }
        public bool V
        {
            get { return flags[V_FLAG]; }
            set { flags[V_FLAG] = value; }
        }
        public bool IE
        {
            get { return flags[IE_FLAG]; }
            set { flags[IE_FLAG] = value; }
        }
        public bool IT
        {
            get { return flags[IT_FLAG]; }
        }

        internal byte[] Memory
        {
            get { return memory; }
            set { memory = value; }
        }

        internal ushort[] ProgramMemory
        {
            set { programMemory = value; }
        }

        /// <summary>
        /// Sets up a register
        /// </summary>
        /// <param name="reg">Number of the register</param>
        /// <param name="data">Data to set in the register</param>
        public void SetRegister(byte reg, byte data)
        {
            if (reg >= MiniRiscSystem.REG_COUNT)
                return;

            registers[reg] = data;
        }

        #region Memory methods
        /// <summary>
        /// Modifies memory according to MiniRisc's core. If address is in address space of memory,
        /// data will be written to the RAM. Otherwise it will be written to one of the peripherals.
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="data"></param>
        private void ModifyMemory(byte addr, byte data)
        {
            // Normal RAM memory
            if (addr < MEM_SIZE)
            {
                memory[addr] = data;
            }
            else if (addr >= MEM_SIZE && addr < PROGMEM_SIZE) // peripheral
            {
                SetOutput(addr, data);
            }
        }

        /// <summary>
        /// Reads byte from memory by address
        /// </summary>
        /// <param name="addr">address</param>
        /// <returns>byte</returns>
        public byte ReadMemory(byte addr)
        {
            if (addr < MEM_SIZE)
            {
                return memory[addr];
            }
            // address inside of peripheral address space
            return GetInput(addr);
            
        }

        /// <summary>
        /// Sets one byte in memory
        /// </summary>
        /// <param name="address"></param>
        /// <param name="data"></param>
        public void SetMemory(byte address, byte data)
        {
            if (address >= MEM_SIZE)
                return;

            memory[address] = data;
        }

        /// <summary>
        /// Sets complete RAM according to the provided array
        /// </summary>
        /// <param name="data">Data to set in the RAM memory</param>
        public void SetMemory(byte[] data)
        {
            if (data.Length != MEM_SIZE)
                return;

            memory = data;
        }
        #endregion

        public void SetBreakPoint(byte address, bool value)
        {
            breakpoints[address] = value;        
        }

        public void SetBreakPointEnable(bool enabled)
        {
            breakpointsEnabled = enabled;  
        }

        #region Arithmetic/logics function
        /// <summary>
        /// Auxiliary function for shifting and masking (used for decoding of opcodes)
        /// </summary>
        /// <param name="value"></param>
        /// <param name="shift"></param>
        /// <param name="mask"></param>
        /// <returns></returns>
        private byte ShiftAndMask(ushort value, byte shift, byte mask)
        {
            return (byte)((value >> shift) & mask);
        }

        /// <summary>
        /// Auxiliary function - returns true if signed bit (MSB) of value is set
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool SignBit(byte value)
        {
            return !((value & (1 << 7)) == 0);
        }

        /// <summary>
        /// Addition of two values and setting of flags
        /// </summary>
        /// <param name="op1">first operand</param>
        /// <param name="op2">second operand</param>
        /// <param name="carry">carry in</param>
        /// <returns>result</returns>
        private byte Add(byte op1, byte op2, bool carry)
        {
            ushort result;
            if (carry == false)
            {
                result = (ushort)(op1 + op2);
            }
            else
            {
                result = (ushort)(op1 + op2 + 1);
            }
            
            flags[Z_FLAG] = (byte)result == 0;
            flags[C_FLAG] = !((result & (PROGMEM_SIZE)) == 0);
            flags[N_FLAG] = SignBit((byte)result); 
            flags[V_FLAG] = (SignBit(op1) == SignBit(op2)) && (SignBit(op1) != flags[N_FLAG]);

            return (byte)result;
        }

        /// <summary>
        /// Auxiliary function for subtract operation
        /// </summary>
        /// <param name="op1">first operand</param>
        /// <param name="op2">second operand</param>
        /// <param name="carry">borrow in</param>
        /// <returns>result</returns>
        private byte Substract(byte op1, byte op2, bool carry)
        {

            ushort result;
            if (carry == false)
            {
                result = (ushort)(op1 - op2);
            }
            else
            {
                result = (ushort)(op1 - op2 - 1);
            }
            
            flags[Z_FLAG] = (byte)result == 0;
            flags[C_FLAG] = !((result & (PROGMEM_SIZE)) == 0);
            flags[N_FLAG] = SignBit((byte)result);
            flags[V_FLAG] = (SignBit(op1) != SignBit(op2)) && (SignBit(op1) != flags[N_FLAG]);

            return (byte)result;
        }

        /// <summary>
        /// Function performs logic operations AND, OR, XOR and nibble swap.
        /// </summary>
        /// <param name="op1">first operand</param>
        /// <param name="op2">second operand</param>
        /// <param name="operation">type of opetarion (0 = AND, 1 = OR, 2 = XOR, 3 = nibble swap)</param>
        /// <returns></returns>
        private byte Logic(byte op1, byte op2, int operation)
        {
            byte result=0;

            switch (operation)
            {
                case 0:
                    result = (byte)(op1 & op2);
                    break;
                case 1:
                    result = (byte)(op1 | op2);
                    break;
                case 2:
                    result = (byte)(op1 ^ op2);
                    break;
                case 3:
                     result = (byte)((op1 >> 4) | (op1 << 4));
                     break;

            }

            flags[Z_FLAG] = result == 0;
            flags[N_FLAG] = SignBit(result);

            return result;
        }
        #endregion

        #region Stack functions
        /// <summary>
        /// Pushes content of the program counter and all flags into the stack
        /// </summary>
        private void Push()
        {
            UInt16 temp = pc;
            // zero bit will be LSB bit of the next 6 bits
            for (int i = 0; i < FLAG_COUNT; i++)
            {
                if (flags[i])
                {
                    temp |= (ushort)(1 << (i + 8));
                }
            }
            
            stack[sp] = temp;
            sp = (byte)((sp + 1) % STACK_SIZE);
        }

        /// <summary>
        /// Pops content of the program counter and its flags from the stack
        /// </summary>
        /// <param name="popFlags">Indicates if it is necessary to pop even flags or if we need to pop only value of program counter</param>
        private void Pop(bool popFlags)
        {
            sp = (byte)((sp + STACK_SIZE - 1) % STACK_SIZE);
            ushort temp = stack[sp];
            // store value of program counter

            pc = (byte)(temp & 0xFF);
            // distribute flags from the popped value
            if (popFlags)
            {
                temp >>= 8;
                for (int i = 0; i < FLAG_COUNT; i++)
                {
                    flags[i] =! ((temp & 1) == 0);
                    // shift temp right
                    temp >>= 1;
                }
            }
        }
        #endregion

        #region I/O ports

        /// <summary>
        /// Every peripheral whose range covers the address gets the write, so overlapping ranges
        /// all receive it.
        /// </summary>
        public void SetOutput(byte address, byte data)
        {
            foreach (PeripheralImplBase peripheral in peripherals)
            {
                if(peripheral.IsInAddressSpace(address))
                {
                    peripheral.SetRegister(address, data);
                }
            }
        }

        /// <summary>
        /// Unlike SetOutput, only the first peripheral in list order that covers the address
        /// answers the read.
        /// </summary>
        public byte GetInput(byte address)
        {
            foreach (PeripheralImplBase peripheral in peripherals)
            {
                if (peripheral.IsInAddressSpace(address))
                {
                    return  peripheral.GetRegister(address);
                }
            }

            return 0;
        }

        /// <summary>
        /// The arrays are paired by index; outputData must be at least as long as address.
        /// </summary>
        public void SetOutput(byte[] address, byte[] outputData)
        {
            for (int i = 0; i < address.Length; i++)
            {
                SetOutput(address[i], outputData[i]);
            }
        }
        #endregion

        /// <summary>
        /// Executing of one instruction defined by 16bit opcode
        /// </summary>
        /// <param name="instruction">Instruction to execute</param>
        public void ExecuteInstruction(ushort instruction)
        {
            instructionCounter++;
            // temporary variables
            byte code;
            byte destReg;
            byte op;
            bool immediate;
            // First of all decode and execute non-standard one byte inctructions: load, store and ldc
            if (ShiftAndMask(instruction, 12, 0xF) != 0xF)
            {
                // standard instruction
                code = ShiftAndMask(instruction, 12, 0xF);
                destReg = ShiftAndMask(instruction, 8, 0xf);
                op = ShiftAndMask(instruction, 0, 0xFF);
                immediate = true;
            }
            else
            {
                code = ShiftAndMask(instruction, 4, 0xF);
                destReg = ShiftAndMask(instruction, 8, 0xf);
                op = ShiftAndMask(instruction, 0, 0xF);
                immediate = false;
            }
            
                // decode opcodes with operands
                if ((immediate) && (code == 0xd)) // LD rd, k
                {
                    registers[destReg] = ReadMemory(op);
                    pc++;
                }
                else if (!immediate && (code == 0xd))
                {
                    registers[destReg] = ReadMemory(registers[op]);
                    pc++;
                }
                else if (immediate && (code == 9)) // ST rd, k
                {
                    ModifyMemory(op, registers[destReg]);
                    pc++;
                }
                else if (!immediate && (code == 9))
                {
                    ModifyMemory(registers[op], registers[destReg]);
                    pc++;
                }
                else if (immediate && (code == 0xc)) // LDC rd, k
                {
                    registers[destReg] = op;
                    pc++;
                }
                else if (!immediate && (code == 0xc)) // LDC rd, rs
                {
                    registers[destReg] = registers[op];
                    pc++;
                }
                else if (code <= 3 || code==0xa) // ADD/ADC/SUB/SBC
                {
                    // opcodes that are going to operate with the ALU will not modify destination register
                    bool modifyResult = ((code & 0x8)==0);
                    byte firstOperand=registers[destReg];
                    byte secondOperand;
                    if (immediate)
                    {
                        secondOperand = op;
                    }
                    else
                    {
                        secondOperand = registers[op];
                    }
                    byte tempResult = registers[destReg];

                    switch (code & 3) 
                    {
                        case 0:
                            tempResult= Add(firstOperand, secondOperand, false);
                            break;
                        case 1:
                            tempResult = Add(firstOperand, secondOperand, flags[C_FLAG]);
                            break;
                        case 2:
                            tempResult = Substract(firstOperand, secondOperand, false);
                            break;
                        case 3:
                            tempResult = Substract(firstOperand, secondOperand, flags[C_FLAG]);
                            break;
                    }

                    if (modifyResult)
                    {
                        registers[destReg] = tempResult;
                    }

                    pc++;
                }
                else if (code == 8 || (code >= 4 && code <= 6) || ((immediate) && code==7)) // logic operations and | or | ^
                {
                    bool modifyResult = ((code & 0x8) == 0);
                    byte firstOperand = registers[destReg];
                    byte secondOperand;
                    if (immediate)
                    {
                        secondOperand = op;
                    }
                    else
                    {
                        secondOperand = registers[op];
                    }

                    byte tempResult = Logic(firstOperand, secondOperand, code & 3);

                    if (modifyResult)
                    {
                        registers[destReg] = tempResult;
                    }

                    pc++;
                }
                else if (!immediate && code==7) // rotate operation
                {
                    bool left = ((op & (1<<0)) == 0);
                    bool carryIn = ((op & (1<<1)) == 0);
                    byte carryInBit = 0;
                    byte tempResult;
                    byte firstOperand = registers[destReg];

                    if (carryIn)
                    {
                        if ((op & (1 << 2)) != 0)
                        {
                            carryInBit = 0xff;
                        }
                        else if ((op & (1 << 3)) != 0)
                        {
                            carryInBit = firstOperand;
                        }
                    }
                    else
                    {
                        if ((op & (1 << 2)) != 0) // carry flag
                        {
                            if (flags[C_FLAG])
                            {
                                carryInBit = 0xff;
                            }
                        }
                        else if((op & (1<<2))==0)
                        {
                            if ((left == true && (firstOperand & (1 << 7)) != 0) || (left==false && (firstOperand & (1 << 0)) != 0))
                            {
                                carryInBit = 0xff;
                            }
                        }
                    }


                    if (left)
                    {
                        flags[C_FLAG] = ((firstOperand & (1 << 7)) != 0);
                        tempResult = (byte)((firstOperand << 1) | (carryInBit & 1));
                    }
                    else
                    {
                        flags[C_FLAG] = ((firstOperand & (1 << 0)) != 0);
                        tempResult = (byte)((firstOperand >> 1) | (carryInBit & (1 << 7)));

                    }

                    flags[Z_FLAG] = (tempResult == 0);
                    flags[N_FLAG] = SignBit(tempResult);
                    

                        registers[destReg] = tempResult;

                    pc++;
                }
                else if (code == 0xb) // special
                {
                    // conditional call/jump
                    if (destReg <= 9)
                    {
                        // condition
                        bool conditionValue = true;
                        byte operand;
                        switch (destReg)
                        {
                            case 1:
                                conditionValue = flags[Z_FLAG];
                                break;
                            case 2:
                                conditionValue = !flags[Z_FLAG];
                                break;
                            case 3:
                                conditionValue = flags[C_FLAG];
                                break;
                            case 4:
                                conditionValue = !flags[C_FLAG];
                                break;
                            case 5:
                                conditionValue = flags[N_FLAG];
                                break;
                            case 6:
                                conditionValue = !flags[N_FLAG];
                                break;
                            case 7:
                                conditionValue = flags[V_FLAG];
                                break;
                            case 8:
                                conditionValue = !flags[V_FLAG];
                                break;
                        }

                        if (immediate)
                        {
                            operand = op;
                        }
                        else
                        {
                            operand = registers[op];
                        }

                        // The program counter is advanced before a call pushes it, so the return
                        // address is the next instruction.
                        pc++;
                        if (conditionValue)
                        {
                            // push program counter into the stack
                            if (destReg == 9)
                            {
                                Push();
                            }

                            pc = operand;
                        }
                    }
                    else if (destReg == 0xA)
                    {
                        Pop(false);
                    }
                    else if (destReg == 0xb)
                    {
                        Pop(true);
                    }
                    else if (destReg == 0xc)
                    {
                        flags[IE_FLAG] = false;
                        pc++;
                    }
                    else if (destReg == 0xd)
                    {
                        flags[IE_FLAG] = true;
                        pc++;
                    }
                }
                else if (code == 0xe) // NOP
                {
                    pc++;
                }
            
        }

        /// <summary>
        /// Executing of one instruction in the program memory defined by the program counter
        /// </summary>
        private void ExecuteNextInstruction()
        {
            ushort instruction  = programMemory[pc];
            ExecuteInstruction(instruction);
        }

        /// <summary>
        /// Runs one simulation step according to the running state, then advances every peripheral
        /// three cycles and enters the interrupt if one is pending and IE is set.
        /// </summary>
        public void Tick()
        {
            isBreaked = false;
            // The state is read once: a change made by the UI thread during this tick is left
            // for the next tick, so a Break is always reported.
            RunningStates state = runningState;
            switch (state)
            {
                case RunningStates.Breaked:
                    if (lastState != RunningStates.Breaked)
                    {
                        isBreaked = true;
                    }
                    break;
                case RunningStates.Running:
                    ExecuteNextInstruction();
                    // The breakpoint is tested at the new program counter, so the stop happens
                    // before that instruction runs.
                    if ((breakpointsEnabled == true && (breakpoints[PC] == true)))
                    {
                        runningState = RunningStates.Breaked;
                        isBreaked = true;
                    }
                    break;
                case RunningStates.Stepping:
                    ExecuteNextInstruction();
                    runningState = RunningStates.Breaked;
                    isBreaked = true;
                    break;
                
                case RunningStates.Resetting:
                    Init(false);
                    isBreaked = true;
                    break;
                case RunningStates.Stopping:
                    Init(true);
                    break;
            }

            lastState = (runningState == state || isBreaked || state == RunningStates.Stopping) ? runningState : state;

            bool ints = false;
            // step all peripherals so they are simulated
            foreach (PeripheralImplBase peripheral in peripherals)
            {
                peripheral.StepCycles(3);
                // Each peripheral with an interrupt overwrites the result, so it depends only on
                // IE.
                if (peripheral.HasInterrupt())
                {
                    ints = flags[IE_FLAG];
                }
            }

            // should we execute interrupt
            if (ints)
            {
                // Flags are pushed before IE is cleared and IT set, so returning with flags
                // restores the state from before the interrupt.
                Push();
                flags[IE_FLAG] = false;
                flags[IT_FLAG] = true;
                PC = 1; // interrupt vector
                interruptCounter++;
            }

            
        }

        public void ClearCounters()
        {
            instructionCounter = 0;
            interruptCounter = 0;
        }

        public void UpdateInput(byte address, byte value)
        {
            foreach (PeripheralImplBase peripheral in peripherals)
            {
                if (peripheral.IsInAddressSpace(address))
                {
                    peripheral.UpdateInput(address,value);
                }
            }
        }
    
    }
}
