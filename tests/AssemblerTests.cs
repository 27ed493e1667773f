/*
 * Tests the assembler end to end. Assemble writes a source to its own temporary folder, runs the
 * assembler on it, and returns the collected messages and the error count; each test then checks
 * the output files written beside the source. One test checks the code, data, listing, SVF and
 * debug data outputs of a whole program, one checks a source that begins with a byte order mark,
 * and a theory checks that a single bad line is reported with its line number and that no code or
 * listing file is written. NewDirectory is also used by the IDE tests to place their sources.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniRISCv2Assembler.Assembler;
using Xunit;

namespace MiniRiscIDE.Tests
{
    public class AssemblerTests
    {
        /// <summary>
        /// The program has DEF, DATA and CODE sections, labels, a byte and string list, a loop, a
        /// subroutine call and an ORG, so the outputs cover both memories and a gap in code memory.
        /// </summary>
        public const string Program =
            "DEF LD 0x80\n" +
            "    DATA\n" +
            "DEF SW 0x81\n" +
            "values: DB 0x12, 0x34, \"AB\"\n" +
            "    CODE\n" +
            "start: MOV r0, #5\n" +
            "    MOV r1, values\n" +
            "    MOV r2, (r1)\n" +
            "loop: ADD r0, #1\n" +
            "    MOV LD, r0\n" +
            "    CMP r0, #10\n" +
            "    JNZ loop\n" +
            "    JSR subr\n" +
            "    JMP end\n" +
            "subr: SL0 r0\n" +
            "    RTS\n" +
            "end: JMP end\n" +
            "    ORG 0x40\n" +
            "    NOP\n";

        public static string NewDirectory()
        {
            // A random name under the temp folder gives each call its own folder, so no earlier
            // run or other test can leave files that satisfy the File.Exists checks.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        static List<AssemblerMessage> Assemble(string dir, string source, out int errors)
        {
            File.WriteAllText(Path.Combine(dir, "prog.s"), source, new System.Text.UTF8Encoding(false));
            List<AssemblerMessage> messages = new List<AssemblerMessage>();
            Assembler assembler = new Assembler();
            // The handler is attached before Open and Assemble, so every message they raise
            // through the event is collected.
            assembler.Message += (sender, m) => messages.Add(m);
            assembler.Open(Path.Combine(dir, "prog.s"));
            // The outputs are named after prog.s and written to dir, which is where the tests look
            // for prog.code.hex, prog.lst and the others.
            assembler.OutputFilesDir = dir;
            assembler.Assemble();
            assembler.Close();
            errors = assembler.NumOfErrors;
            return messages;
        }

        [Fact]
        public void AssemblesAProgramIntoItsOutputFiles()
        {
            string dir = NewDirectory();
            int errors;
            Assemble(dir, Program, out errors);

            Assert.Equal(0, errors);
            string[] code = File.ReadAllLines(Path.Combine(dir, "prog.code.hex"));
            // Each of the twelve instructions from start to end takes one word, so the first
            // twelve lines are the whole program up to the ORG.
            Assert.Equal(new[] { "C005", "D100", "F2D1", "0001", "9080", "A00A", "B203", "B909", "B00B", "F070", "BA00", "B00B" }, code.Take(12));
            // The file holds one line per address, so the NOP placed by ORG 0x40 is at index 0x40.
            Assert.Equal("E000", code[0x40]);
            // The two DB bytes come first, then one byte for each character of "AB".
            Assert.Equal(new[] { "12", "34", "41", "42" }, File.ReadAllLines(Path.Combine(dir, "prog.data.hex")).Take(4));
            // The listing shows the label with its address in brackets: start, and the two MOVs
            // after it, take addresses 0 to 2, so loop is 3.
            Assert.Contains("jnz     loop[03]", File.ReadAllText(Path.Combine(dir, "prog.lst")));
            Assert.Matches(@"D 00\s+values:", File.ReadAllText(Path.Combine(dir, "prog.lst")));
            // The SVF output carries the program in a data register scan; the expected TDI value
            // ends with the first code word.
            Assert.Contains("SDR 28 TDI (D00C005)", File.ReadAllText(Path.Combine(dir, "prog.svf")));
            Assert.True(File.Exists(Path.Combine(dir, "prog.dbgdat")));
        }

        [Fact]
        public void AssemblesASourceSavedWithAByteOrderMark()
        {
            string dir = NewDirectory();
            int errors;
            Assemble(dir, "\uFEFF    CODE\n    NOP\n", out errors);

            Assert.Equal(0, errors);
            Assert.Contains("nop", File.ReadAllText(Path.Combine(dir, "prog.lst")));
        }

        [Theory]
        [InlineData("    CODE\n    JMP nowhere\n", 2)]
        [InlineData("    CODE\n    NOP\n    MOV r0, #300\n", 3)]
        [InlineData("    CODE\n    ADD r0, r16\n", 2)]
        public void ReportsErrorsWithTheirLineAndWritesNoOutput(string source, int line)
        {
            string dir = NewDirectory();
            int errors;
            List<AssemblerMessage> messages = Assemble(dir, source, out errors);

            Assert.Equal(1, errors);
            // Both the message's LineNumber and the start of its full text must name the bad line.
            Assert.Contains(messages, m => m.LineNumber == line && m.CompleteMsg.StartsWith("Error at line " + line));
            // When there is an error neither the code hex nor the listing is written.
            Assert.False(File.Exists(Path.Combine(dir, "prog.code.hex")));
            Assert.False(File.Exists(Path.Combine(dir, "prog.lst")));
        }
    }
}
