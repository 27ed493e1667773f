/*
 * Runs assembled programs on the simulator core without any UI and checks registers, flags, stack
 * and I/O ports tick by tick. Load assembles source in a fresh directory, reads back the debug
 * data file and copies its program and data memory into a new MiniRiscSystem. Step and RunTicks
 * then drive Tick, while ports are set with UpdateInput and SetOutput and read with GetInput.
 * InterruptProgram is a shared skeleton whose handler counts interrupts in r15 and copies one port
 * into r14.
 */
using System.IO;
using MiniRisc_IDE.Compilation;
using MiniRisc_IDE.Simulator;
using MiniRISCv2Assembler.Assembler;
using Xunit;

namespace MiniRiscIDE.Tests
{
    public class SimulatorTests
    {
        /// <summary>
        /// Assembles the source and loads its program and data into a new system, as a download
        /// does.
        /// </summary>
        internal static MiniRiscSystem Load(string source)
        {
            // Each load gets its own directory, so output files from different loads never mix.
            string dir = AssemblerTests.NewDirectory();
            File.WriteAllText(Path.Combine(dir, "prog.s"), source);
            Assembler assembler = new Assembler();
            assembler.Open(Path.Combine(dir, "prog.s"));
            assembler.OutputFilesDir = dir;
            assembler.Assemble();
            assembler.Close();
            // An assembly error fails the test here rather than later as a missing output file.
            Assert.Equal(0, assembler.NumOfErrors);
            DebugInfo info = new DebugInfo(Path.Combine(dir, "prog.dbgdat"));
            MiniRiscSystem system = new MiniRiscSystem();
            system.ProgramMemory = info.progMem;
            system.Memory = info.dataMem;
            system.Init(true);
            return system;
        }

        /// <summary>
        /// Stepping is set before every tick, so each tick runs one instruction.
        /// </summary>
        internal static void Step(MiniRiscSystem system, int count)
        {
            for (int i = 0; i < count; i++)
            {
                system.RunningState = RunningStates.Stepping;
                system.Tick();
            }
        }

        /// <summary>
        /// Flags in the fixed order Z, C, N, V, or an empty string when none is set.
        /// </summary>
        static string Flags(MiniRiscSystem s)
        {
            return (s.Z ? "Z" : "") + (s.C ? "C" : "") + (s.N ? "N" : "") + (s.V ? "V" : "");
        }

        [Fact]
        public void ArithmeticSetsTheFlags()
        {
            MiniRiscSystem s = Load("    CODE\n" +
                "    MOV r0, #0x7F\n    ADD r0, #1\n" +
                "    MOV r1, #0xFF\n    ADD r1, #1\n" +
                "    ADC r2, #0x10\n" +
                "    MOV r3, #1\n    SUB r3, #2\n" +
                "    SBC r3, #0\n" +
                "    CMP r3, #0xFD\n" +
                "    MOV r4, #0x80\n    SUB r4, #1\n");
            // 0x7F + 1 = 0x80: negative, and signed overflow from +127.
            Step(s, 2);
            Assert.Equal(0x80, s.Registers[0]);
            Assert.Equal("NV", Flags(s));
            // 0xFF + 1 wraps to 0 with carry.
            Step(s, 2);
            Assert.Equal(0, s.Registers[1]);
            Assert.Equal("ZC", Flags(s));
            // ADC adds the carry left by the last ADD: 0 + 0x10 + 1 = 0x11.
            Step(s, 1);
            Assert.Equal(0x11, s.Registers[2]);
            Assert.Equal("", Flags(s));
            // 1 - 2 = 0xFF with C set, so C marks a borrow on subtraction.
            Step(s, 2);
            Assert.Equal(0xFF, s.Registers[3]);
            Assert.Equal("CN", Flags(s));
            // SBC takes that borrow: 0xFF - 0 - 1 = 0xFE.
            Step(s, 1);
            Assert.Equal(0xFE, s.Registers[3]);
            // CMP sets flags from 0xFE - 0xFD without storing the result.
            Step(s, 1);
            Assert.Equal(0xFE, s.Registers[3]);
            Assert.Equal("", Flags(s));
            // 0x80 - 1 = 0x7F overflows from -128.
            Step(s, 2);
            Assert.Equal(0x7F, s.Registers[4]);
            Assert.Equal("V", Flags(s));
        }

        [Fact]
        public void LogicShiftsAndRotates()
        {
            MiniRiscSystem s = Load("    CODE\n" +
                "    MOV r0, #0xF0\n    AND r0, #0x3C\n    OR r0, #0x01\n    XOR r0, #0xFF\n" +
                "    TST r0, #0x00\n    SWP r0\n" +
                "    MOV r1, #0x81\n    SL0 r1\n    SL1 r1\n    SR0 r1\n    SR1 r1\n" +
                "    MOV r2, #0x81\n    ROL r2\n    ROR r2\n    ROR r2\n" +
                "    MOV r3, #0x80\n    ASR r3\n    RLC r3\n    RRC r3\n");
            Step(s, 2);
            Assert.Equal(0x30, s.Registers[0]);
            // 0x30 OR 0x01 = 0x31, then XOR 0xFF = 0xCE.
            Step(s, 2);
            Assert.Equal(0xCE, s.Registers[0]);
            Assert.Equal("N", Flags(s));
            // TST with 0 sets Z and leaves r0 alone.
            Step(s, 1);
            Assert.Equal(0xCE, s.Registers[0]);
            Assert.Equal("Z", Flags(s));
            // SWP exchanges the nibbles: 0xCE becomes 0xEC.
            Step(s, 1);
            Assert.Equal(0xEC, s.Registers[0]);
            // SL0 shifts 0x81 left with a 0 in, giving 0x02, and bit 7 goes out to C; SL1 then
            // shifts in a 1, giving 0x05.
            Step(s, 2);
            Assert.Equal(0x02, s.Registers[1]);
            Assert.True(s.C);
            Step(s, 1);
            Assert.Equal(0x05, s.Registers[1]);
            // SR0 shifts right with a 0 in, giving 0x02, and the dropped bit 0 goes to C.
            Step(s, 1);
            Assert.Equal(0x02, s.Registers[1]);
            Assert.True(s.C);
            // SR1 shifts a 1 in at the top: 0x81.
            Step(s, 1);
            Assert.Equal(0x81, s.Registers[1]);
            // ROL moves bit 7 of 0x81 round to bit 0, giving 0x03; ROR then restores 0x81.
            Step(s, 2);
            Assert.Equal(0x03, s.Registers[2]);
            // ROR again moves bit 0 to bit 7 and into C: 0xC0.
            Step(s, 2);
            Assert.Equal(0xC0, s.Registers[2]);
            Assert.True(s.C);
            // ASR keeps the sign bit, so 0x80 becomes 0xC0, and the 0 shifted out goes to C.
            Step(s, 2);
            Assert.Equal(0xC0, s.Registers[3]);
            Assert.False(s.C);
            // RLC shifts C (0) in at bit 0 and bit 7 (1) out to C: 0x80.
            Step(s, 1);
            Assert.Equal(0x80, s.Registers[3]);
            Assert.True(s.C);
            // RRC shifts C (1) in at bit 7: 0xC0.
            Step(s, 1);
            Assert.Equal(0xC0, s.Registers[3]);
        }

        [Fact]
        public void SubroutinesAndInterruptReturnsUseTheStack()
        {
            MiniRiscSystem s = Load("    CODE\n" +
                "    JMP start\n" +
                "    RTI\n" +
                "start: MOV r0, #0\n    ADD r0, #0\n    JSR subr\n    NOP\n" +
                "subr: MOV r1, #1\n    RTS\n");
            // JSR at address 4 jumps to subr at 6 and pushes 0x0105, whose low byte is the return
            // address 5.
            Step(s, 4);
            Assert.Equal(6, s.PC);
            Assert.Equal(0x0105, s.StackTop);
            // MOV r1 and RTS return to the NOP at 5.
            Step(s, 2);
            Assert.Equal(5, s.PC);
            Step(s, 1);
            Assert.Equal(6, s.PC);

            // Sets up a return by hand: PC on the RTI at address 1 and a stack entry of 0x0203.
            s.PC = 1;
            s.StackTop = 0x0203;
            s.Z = false;
            // RTI pops PC 3 and takes the flags from the entry, leaving only C.
            Step(s, 1);
            Assert.Equal(3, s.PC);
            Assert.Equal("C", Flags(s));
        }

        /// <summary>
        /// {0} is the port the handler copies into r14 and {1} the setup code run before STI.
        /// </summary>
        const string InterruptProgram =
            "    CODE\n" +
            "    JMP start\n" +
            "isr: ADD r15, #1\n" +
            "    MOV r14, {0}\n" +
            "    RTI\n" +
            "start: {1}\n" +
            "    STI\n" +
            "loop: JMP loop\n";

        /// <summary>
        /// Unlike Step, sets Running once and then ticks freely.
        /// </summary>
        static void RunTicks(MiniRiscSystem s, int ticks)
        {
            s.RunningState = RunningStates.Running;
            for (int i = 0; i < ticks; i++)
                s.Tick();
        }

        [Fact]
        public void TheTimerInterruptsTheProgram()
        {
            MiniRiscSystem s = Load(string.Format(InterruptProgram, "0x83",
                "MOV r0, #10\n    MOV 0x82, r0\n    MOV r0, #0x83\n    MOV 0x83, r0"));
            RunTicks(s, 200);
            // 200 ticks after writing 10 to 0x82 and 0x83 to 0x83 give at least two handler runs.
            Assert.True(s.InterruptCounter >= 2);
            Assert.True(s.Registers[15] >= 2);
            // The handler's read of 0x83 has bits 0x87 set: the 0x83 written plus 0x04.
            Assert.Equal(0x87, s.Registers[14] & 0x87);

            // Writing only bit 0x80 to 0x83 reads back as 0x00.
            s = Load("    CODE\n    MOV r0, #0x80\n    MOV 0x83, r0\n");
            Step(s, 2);
            Assert.Equal(0x00, s.GetInput(0x83));
        }

        [Fact]
        public void ButtonChangesSetFlagsAndInterruptWhenEnabled()
        {
            // Enables only bit 1 in 0x85.
            MiniRiscSystem s = Load(string.Format(InterruptProgram, "0x86",
                "MOV r0, #0x02\n    MOV 0x85, r0"));
            RunTicks(s, 10);
            // Button 0 changing sets flag bit 0, but bit 0 is not enabled, so no interrupt
            // follows.
            s.UpdateInput(0x84, 0x01);
            RunTicks(s, 10);
            Assert.Equal(0, s.InterruptCounter);
            Assert.Equal(0x01, s.GetInput(0x86));

            // Button 1 now changes too and bit 1 is enabled, so within three ticks the handler
            // runs and reads both flags, 0x03.
            s.UpdateInput(0x84, 0x03);
            RunTicks(s, 3);
            Assert.Equal(1, s.InterruptCounter);
            Assert.Equal(0x03, s.Registers[14]);
            // Writing a 1 clears that flag bit: with 0x03 set, writing 0x02 leaves 0x01.
            s.SetOutput(0x86, 0x02);
            Assert.Equal(0x01, s.GetInput(0x86));
        }

        [Fact]
        public void TheUsrtMovesBytesThroughItsFifosAndInterrupts()
        {
            MiniRiscSystem s = Load(string.Format(InterruptProgram, "0x8B",
                "MOV r0, #0x03\n    MOV 0x88, r0\n    MOV r0, #0x04\n    MOV 0x8A, r0"));
            System.Collections.Generic.List<byte> sent = new System.Collections.Generic.List<byte>();
            // Collects every byte batch the USRT transmits.
            s.Usrt.AddUpdateDelegate(bytes => sent.AddRange(bytes));
            RunTicks(s, 10);
            Assert.Equal(0x03, s.GetInput(0x89));

            // One received 0x41 raises one interrupt, and the handler reads the byte from 0x8B.
            s.Usrt.Send(new byte[] { 0x41 });
            RunTicks(s, 20);
            Assert.Equal(1, s.InterruptCounter);
            Assert.Equal(0x41, s.Registers[14]);

            // With control 0x01, the 17 bytes 0 to 16 are written; status then reads 0x01.
            s.SetOutput(0x88, 0x01);
            for (int i = 0; i < 17; i++)
                s.SetOutput(0x8B, (byte)i);
            Assert.Equal(0x01, s.GetInput(0x89));
            // Then 16 bytes arrive, control returns to 0x03, interrupts are off and the CPU is
            // breaked. After the 80 ticks status reads 0x0F, and bytes 1 to 16 have been sent,
            // with byte 0 not among them.
            s.Usrt.Send(new byte[16]);
            s.SetOutput(0x88, 0x03);
            s.IE = false;
            s.RunningState = RunningStates.Breaked;
            for (int i = 0; i < 80; i++)
                s.Tick();
            Assert.Equal(0x0F, s.GetInput(0x89));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 }, sent);
        }

        [Fact]
        public void GpioPinsMixOutputsAndInputsByDirection()
        {
            // Only the ports are used; the program is never ticked.
            MiniRiscSystem s = Load("    CODE\n    NOP\n");
            s.UpdateInput(0xA1, 0xF0);
            s.SetOutput(0xA0, 0x0F);
            s.SetOutput(0xA2, 0x03);
            // Pins with direction 1 read the output, the rest the input: 0x0F & 0x03 | 0xF0 & 0xFC
            // = 0xF3.
            Assert.Equal(0xF3, s.GetInput(0xA1));
            s.UpdateInput(0xA1, 0x0C);
            // With input 0x0C: 0x03 | 0x0C = 0x0F.
            Assert.Equal(0x0F, s.GetInput(0xA1));
        }
    }
}
