/*
 * Feeds SVF text to SVFFile and checks, through a recording IJTAG, which interface calls
 * processing makes and in what order. RecordingJtag turns each call into one line of text, with
 * data as hex bytes, "-" for absent data, and the end state current at each scan. Tests load from
 * a file or a stream and compare the recorded lines with Expected. They also check the progress
 * events and that faults raise SVFException carrying the right line number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JTAG;
using JTAG.SVF;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiniRiscIDE.Tests
{
    /// <summary>
    /// An IJTAG that records every call as text.
    /// </summary>
    class RecordingJtag : IJTAG
    {
        /// <summary>
        /// Every call in order, as text; tests compare this list as a whole.
        /// </summary>
        public List<string> Calls = new List<string>();
        private double frequency;

        static string Hex(byte[] data)
        {
            // BitConverter keeps array order, so byte 0 is printed first.
            return data == null ? "-" : BitConverter.ToString(data).Replace("-", "");
        }

        public TAPControllerState DREndState { get; set; }
        public TAPControllerState IREndState { get; set; }
        public double TCKFrequency
        {
            get { return frequency; }
            // Only setting the property records a call.
            set { frequency = value; Calls.Add("FREQUENCY " + value); }
        }
        /// <summary>
        /// Stores 1000 without recording; Expected's 2 ticks for 2E-3 SEC match this value.
        /// </summary>
        public void SetDefaultTCKFrequency() { frequency = 1000; }
        public void ResetTAPController() { }
        public void SetTAPControllerState(int state) { Calls.Add("STATE " + (TAPControllerState)state); }
        public void SetTAPControllerState(int[] states) { Calls.Add("STATE " + string.Join(" ", states.Select(s => (TAPControllerState)s))); }
        public void SetHDR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int length) { Calls.Add("HDR " + length + " " + Hex(tdi) + " " + Hex(tdo)); }
        public void SetHIR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int length) { Calls.Add("HIR " + length + " " + Hex(tdi) + " " + Hex(tdo)); }
        public void SetTDR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int length) { Calls.Add("TDR " + length + " " + Hex(tdi) + " " + Hex(tdo)); }
        public void SetTIR(byte[] tdi, byte[] tdo, byte[] mask, byte[] smask, int length) { Calls.Add("TIR " + length + " " + Hex(tdi) + " " + Hex(tdo)); }
        public void ScanDR(byte[] tdi, int tdiOffset, byte[] tdo, int tdoOffset, byte[] mask, int maskOffset, byte[] smask, int smaskOffset, int length, ScanDRMode mode)
        {
            // DREndState is read at call time, so an ENDDR shows up in every later SDR line.
            Calls.Add("SDR " + length + " " + Hex(tdi) + " " + Hex(tdo) + " " + Hex(mask) + " " + Hex(smask) + " " + DREndState);
        }
        public void ScanIR(byte[] tdi, int tdiOffset, byte[] tdo, int tdoOffset, byte[] mask, int maskOffset, byte[] smask, int smaskOffset, int length)
        {
            // Unlike SDR, no smask is recorded.
            Calls.Add("SIR " + length + " " + Hex(tdi) + " " + Hex(tdo) + " " + Hex(mask) + " " + IREndState);
        }
        public void RunTest(TAPControllerState runState, long tckCount, TAPControllerState endState)
        {
            Calls.Add("RUNTEST " + runState + " " + tckCount + " " + endState);
        }
    }

    public class SvfFileTests
    {
        /// <summary>
        /// Comments and TRST produce no calls, and ENDIR and ENDDR only set the end states seen in
        /// later scans. Keywords match in any case, as enddr drpause shows.
        /// </summary>
        const string Program =
            "// a comment\r\n" +
            "! another comment\r\n" +
            "ENDIR IDLE;\r\n" +
            "enddr drpause;\r\n" +
            "HDR 8 TDI (A5);\r\n" +
            "HIR 4 TDI (3) TDO (1);\r\n" +
            "TDR 0;\r\n" +
            "TIR 0;\r\n" +
            "TRST OFF;\r\n" +
            "STATE RESET;\r\n" +
            "STATE IDLE DRSELECT DRCAPTURE DREXIT1 DRPAUSE;\r\n" +
            "SIR 6 TDI (02);\r\n" +
            "SDR 12 TDI (abc) TDO (123) MASK (F0F);\r\n" +
            "SDR 12 TDI (DEF);\r\n" +
            "SDR 20 TDI (12\r\n" +
            "345);\r\n" +
            "RUNTEST 100 TCK;\r\n" +
            "RUNTEST DRPAUSE 5 TCK ENDSTATE IDLE;\r\n" +
            "RUNTEST 2E-3 SEC;\r\n" +
            "FREQUENCY 1.5E6 HZ;\r\n" +
            "RUNTEST 10 TCK 1E-3 SEC MAXIMUM 2E-3 SEC;\r\n" +
            "RUNTEST IDLE 1E-3 SEC;\r\n";

        /// <summary>
        /// Hex data is read as one number and written least significant byte first: abc becomes BC
        /// 0A, and the TDI split over two lines reads as 12345, giving 45 23 01. A mask not given
        /// covers every bit (FF0F for 12 bits), and the second 12-bit SDR reuses the first one's
        /// MASK but not its TDO. RUNTEST without a state keeps the last one, Pause_DR; 2E-3 SEC at
        /// 1000 Hz is 2 ticks, and after FREQUENCY 1.5E6, 1E-3 SEC is 1500 ticks, more than the 10
        /// TCK given.
        /// </summary>
        static readonly string[] Expected =
        {
            "HDR 8 A5 -",
            "HIR 4 03 01",
            "TDR 0 - -",
            "TIR 0 - -",
            "STATE Test_Logic_Reset",
            "STATE Run_Test_Idle Select_DR_Scan Capture_DR Exit1_DR Pause_DR",
            "SIR 6 02 - 3F Run_Test_Idle",
            "SDR 12 BC0A 2301 0F0F FF0F Pause_DR",
            "SDR 12 EF0D - 0F0F FF0F Pause_DR",
            "SDR 20 452301 - FFFF0F FFFF0F Pause_DR",
            "RUNTEST Run_Test_Idle 100 Run_Test_Idle",
            "RUNTEST Pause_DR 5 Run_Test_Idle",
            "RUNTEST Pause_DR 2 Run_Test_Idle",
            "FREQUENCY 1500000",
            "RUNTEST Pause_DR 1500 Run_Test_Idle",
            "RUNTEST Run_Test_Idle 1500 Run_Test_Idle",
        };

        /// <summary>
        /// Wraps the text as an ASCII stream and optionally collects progress percentages.
        /// </summary>
        static SVFFile Load(string text, List<int> progress = null)
        {
            SVFFile svf = new SVFFile();
            if (progress != null)
                svf.ProgressChanged += (sender, e) => progress.Add(e.Percent);
            svf.Load(new MemoryStream(Encoding.ASCII.GetBytes(text)));
            return svf;
        }

        [Fact]
        public void PlaysAFileIntoTheInterface()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Program);
            List<int> progress = new List<int>();
            SVFFile svf = new SVFFile();
            svf.ProgressChanged += (sender, e) => progress.Add(e.Percent);
            // Loads from a path, where PlaysAStreamTheSameWay loads from a stream.
            svf.Load(path);
            RecordingJtag jtag = new RecordingJtag();

            svf.Process(jtag);

            Assert.Equal(Expected, jtag.Calls);
            // Progress starts at 0, ends at 90 or more, and never falls except back to 0.
            Assert.Equal(0, progress[0]);
            Assert.True(progress.Count > 5);
            Assert.True(progress.Last() >= 90);
            for (int i = 1; i < progress.Count; i++)
                Assert.True(progress[i] >= progress[i - 1] || progress[i] == 0);
        }

        [Fact]
        public void PlaysAStreamTheSameWay()
        {
            RecordingJtag jtag = new RecordingJtag();
            Load(Program).Process(jtag);
            Assert.Equal(Expected, jtag.Calls);
        }

        [Fact]
        public void ScanDataOfTheSameLengthIsReused()
        {
            RecordingJtag jtag = new RecordingJtag();
            // The second SIR has no TDI, so at the same length 8 it reuses 12; SMASK 0F is not
            // visible because SIR lines record no smask. The 4-bit SIR gets mask 0F.
            Load("SIR 8 TDI (12) SMASK (0F);\nSIR 8;\nSIR 4 TDI (1);\n").Process(jtag);
            Assert.Equal(new[] { "SIR 8 12 - FF Run_Test_Idle", "SIR 8 12 - FF Run_Test_Idle", "SIR 4 01 - 0F Run_Test_Idle" }, jtag.Calls);
        }

        [Theory]
        [InlineData("SIR 8 TDI (12);\nFOO 1;\n", 2)]
        [InlineData("SIR 8 TDI (12);\nENDDR IDLE", 2)]
        [InlineData("SIR 8 TDI (12);\n\nSDR 8 TDI (0G);\n", 3)]
        [InlineData("SDR 16 TDI (12);\n", 1)]
        [InlineData("SDR 8 TDI (12);\nSDR 16;\n", 2)]
        [InlineData("ENDDR DRSHIFT;\n", 1)]
        [InlineData("STATE DRSHIFT;\n", 1)]
        [InlineData("SIR 8 TDI (12) TDI (12);\n", 1)]
        [InlineData("RUNTEST 0 TCK;\n", 1)]
        [InlineData("PIO (HLX);\n", 1)]
        public void ReportsErrorsWithTheirLine(string text, int line)
        {
            // Load and Process both sit in the lambda, so the fault counts whichever of them
            // raises it.
            SVFException e = Assert.Throws<SVFException>(() => Load(text).Process(new RecordingJtag()));
            Assert.Equal(line, e.LineNumber);
        }

        [Fact]
        public void RefusesBadCharactersAndUnloadedFiles()
        {
            // A character outside the syntax is refused by Load itself, with its line.
            Assert.Equal(2, Assert.Throws<SVFException>(() => Load("SIR 8 TDI (12);\nSIR 8 TDI (12)*;\n")).LineNumber);
            // A lone slash, unlike the // comment start, is refused.
            Assert.Throws<SVFException>(() => Load("SIR 8 TDI (12); / x\n"));
            // A missing file raises SVFException as well.
            Assert.Throws<SVFException>(() => new SVFFile().Load(Path.Combine(Path.GetTempPath(), "missing.svf")));
            // Process before any Load is refused.
            Assert.Throws<SVFException>(() => new SVFFile().Process(new RecordingJtag()));
        }
    }
}
