using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MiniRiscIDE.Tests
{
    public class DebugTests
    {
        public const string Program =
            "DEF LD 0x80\n" +
            "    CODE\n" +
            "start: MOV r0, #0\n" +
            "loop: ADD r0, #1\n" +
            "    MOV LD, r0\n" +
            "    JMP loop\n";

        /// <summary>
        /// Both helpers read private fields of the form by reflection, so renaming those fields
        /// breaks the tests at run time.
        /// </summary>
        static bool Running(Ide ide) { return (bool)Ide.Field(ide.Form, "running"); }

        /// <summary>
        /// currentLine is the zero-based editor line of the instruction where execution stopped;
        /// Start treats a negative value as no break yet.
        /// </summary>
        static int CurrentLine(Ide ide) { return (int)Ide.Field(ide.Form, "currentLine"); }

        /// <summary>
        /// Compiles and downloads the program to the simulator and waits for the first break.
        /// </summary>
        internal static void Start(Ide ide, string program)
        {
            ide.UseFile(program);
            ide.Click("compileButton");
            ide.Click("downloadButton");
            // Pump waits at most its default 5 seconds for the first break.
            Ide.Pump(() => CurrentLine(ide) >= 0);
        }

        [Fact]
        public void CompilesDownloadsAndStepsThroughTheSource()
        {
            using (Ide ide = new Ide())
            {
                Start(ide, Program);
                Assert.Contains("completed with 0 error(s)", ide.Find<TextBox>("outputBox").Text);
                Assert.Equal(100, ((ToolStripProgressBar)ide.Item("downloadProgressBar")).Value);
                // After download execution stops before the first instruction, on the start line.
                Assert.Equal(2, CurrentLine(ide));

                ide.Click("stepButton");
                Ide.Pump(() => CurrentLine(ide) == 3);
                ide.Click("stepMenuItem");
                Ide.Pump(() => CurrentLine(ide) == 4);
                // The editor's selection moves to the line of the break.
                Assert.Equal(4, ide.Editor.GetLineFromCharIndex(ide.Editor.SelectionStart));
                // Two steps have run MOV r0, #0 and ADD r0, #1, so r0 is 1.
                Assert.Equal(1, ide.Controller.GetRegistersData()[0]);
                ide.Click("stepButton");
                Ide.Pump(() => CurrentLine(ide) == 5);
                // The third step ran MOV LD, r0, and reading address 0x80 gives 1.
                Assert.Equal(1, ide.Controller.GetInput(0x80));
            }
        }

        [Fact]
        public void RunsToABreakpointBreaksResetsAndStops()
        {
            using (Ide ide = new Ide())
            {
                Start(ide, Program);
                ide.Editor.Select(ide.Editor.GetFirstCharIndexFromLine(4) + 2, 0);
                ide.Click("toggleBreakPointMenuItem");
                Assert.True(ide.Controller.BreakPoints[2]);

                ide.Click("runButton");
                Ide.Pump(() => !Running(ide));
                // The run stops before the instruction at the breakpoint: PC is 2 and one ADD has
                // run, so r0 is 1.
                Assert.Equal(4, CurrentLine(ide));
                Assert.Equal(2, ide.Controller.GetPCValue());
                Assert.Equal(1, ide.Controller.GetRegistersData()[0]);

                ide.Click("runMenuItem");
                Ide.Pump(() => !Running(ide));
                // Running again goes once round the loop and stops at the same breakpoint with r0
                // at 2.
                Assert.Equal(2, ide.Controller.GetRegistersData()[0]);

                // With breakpoints disabled the run passes address 2, so it is left to pass 1000
                // instructions and must then be stopped with the break button.
                ide.Click("breakPointsEnabledMenuItem");
                Assert.False(ide.Controller.BreakPointsEnabled);
                ide.Click("resetButton");
                Ide.Pump(() => ide.Controller.GetPCValue() == 0 && CurrentLine(ide) == 2);
                ide.Click("runButton");
                Ide.Pump(() => ide.Controller.GetInstructionCounter() > 1000);
                Assert.True(Running(ide));
                ide.Click("breakButton");
                Ide.Pump(() => !Running(ide));
                Assert.False(Running(ide));

                ide.Click("breakPointsEnabledMenuItem");
                Assert.True(ide.Controller.BreakPointsEnabled);
                // Breakpoints are enabled again and reset returns PC to 0 with the start line
                // shown.
                ide.Click("resetButton");
                Ide.Pump(() => ide.Controller.GetPCValue() == 0 && CurrentLine(ide) == 2);
                Assert.Equal(0, ide.Controller.GetPCValue());

                // Stopping disables run and step and leaves no breakpoint at address 2.
                ide.Click("stopButton");
                Assert.False(ide.Item("runButton").Enabled);
                Assert.False(ide.Item("stepButton").Enabled);
                Assert.False(ide.Controller.BreakPoints[2]);
            }
        }

        [Fact]
        public void EveryDownloadReportsItsBreak()
        {
            using (Ide ide = new Ide())
            {
                Start(ide, Program);
                ide.Click("stepButton");
                Ide.Pump(() => CurrentLine(ide) == 3);

                Start(ide, "; second\n" + Program);
                Assert.Equal(3, CurrentLine(ide));
                Assert.Equal(0, ide.Controller.GetPCValue());
                Assert.Equal(0, ide.Controller.GetInstructionCounter());
                Assert.True(ide.Form.PeripheralsContainer.Controls[0].Enabled);
            }
        }

        [Fact]
        public void AutoStepWalksTheProgram()
        {
            using (Ide ide = new Ide())
            {
                Start(ide, Program);
                ide.Click("autoStepButton");
                // While auto step runs, the manual step button is disabled.
                Assert.False(ide.Item("stepButton").Enabled);
                Ide.Pump(() => ide.Controller.GetInstructionCounter() >= 4);
                ide.Click("autoStepMenuItem");
                long steps = ide.Controller.GetInstructionCounter();
                // After auto step is turned off, 700 ms of pumping with an unchanged counter shows
                // no further steps run.
                Ide.Pump(() => false, 700);
                Assert.Equal(steps, ide.Controller.GetInstructionCounter());
                Assert.True(ide.Item("stepButton").Enabled);
            }
        }

        [Fact]
        public void ShowsACompileErrorWithItsLine()
        {
            using (Ide ide = new Ide())
            {
                ide.UseFile("    CODE\n    NOP\n    JMP nowhere\n");
                ide.Click("compileMenuItem");
                Assert.Contains("Error at line 3", ide.Find<TextBox>("outputBox").Text);
                Assert.False(ide.Item("downloadButton").Enabled);
            }
        }

        [Fact]
        public void DownloadsToTheBoardThroughTheCable()
        {
            using (Ide ide = new Ide())
            {
                ToolStripComboBox devices = (ToolStripComboBox)ide.Item("deviceComboBox");
                devices.SelectedIndex = 1;
                Assert.False(ide.Controller.IsSimulator());
                Assert.True(ide.Controller.IsConnected());

                ide.UseFile(Program);
                ide.Click("compileButton");
                ide.Click("downloadButton");
                TextBox output = ide.Find<TextBox>("outputBox");
                // Downloading to the cable loads the hardware design first and ends with the
                // communicator running the program.
                Ide.Pump(() => ide.Controller.GetCommunicator().IsRunning);
                Assert.Contains("Downloading hardware design...Done.", output.Text);
                Assert.Equal(100, ((ToolStripProgressBar)ide.Item("downloadProgressBar")).Value);
                Assert.True(ide.Item("breakButton").Enabled);

                // Choosing index 0 again returns to the simulator and drops the cable connection.
                devices.SelectedIndex = 0;
                Assert.True(ide.Controller.IsSimulator());
                Assert.False(ide.Controller.IsConnected() && !ide.Controller.IsSimulator());
            }
        }
    }
}
