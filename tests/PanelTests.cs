/*
 * Drives the IDE's peripheral panels as a user would, then checks that each change reaches the
 * simulated system and that program output shows up in the panels. Controls are found by walking
 * the form's control tree and matching captions, tags or texts. Events are raised through the
 * protected On methods or a WndProc message, with Application.DoEvents after each so handlers
 * finish before anything is asserted. Each test starts a small assembly program through
 * DebugTests.Start, runs, steps or breaks it with the IDE's buttons, and reads results back from
 * the controller.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrameTra;
using Xunit;

namespace MiniRiscIDE.Tests
{
    /// <summary>
    /// The peripheral panels against a program running in the simulator.
    /// </summary>
    public class PanelTests
    {
        /// <summary>
        /// Searches every level below parent, not only its direct children. It takes the first
        /// group box in walk order whose caption begins with title; First throws when none matches,
        /// which fails the test.
        /// </summary>
        static GroupBox Group(Control parent, string title)
        {
            return All(parent).OfType<GroupBox>().First(g => g.Text.StartsWith(title));
        }

        /// <summary>
        /// Yields a depth-first walk of the whole tree under parent, each control before its
        /// children; parent itself is not included.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in All(c))
                    yield return child;
            }
        }

        /// <summary>
        /// Does what the user's action does to the control: On{name}(args).
        /// </summary>
        static void Raise(Control control, string name, EventArgs args)
        {
            // The lookup needs a method whose single parameter type is exactly the runtime type of
            // args, so OnMouseClick matches MouseEventArgs and OnKeyPress matches
            // KeyPressEventArgs. With no such method GetMethod returns null and Invoke throws.
            typeof(Control).GetMethod("On" + name, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { args.GetType() }, null)
                .Invoke(control, new object[] { args });
            // Handlers may post work to the message queue, so the queue is drained before the
            // caller inspects state.
            Application.DoEvents();
        }

        /// <summary>
        /// Sets the text directly and then raises LostFocus, because the panels commit a typed
        /// value when focus leaves the box.
        /// </summary>
        static void Type(TextBox box, string text)
        {
            box.Text = text;
            Raise(box, "LostFocus", EventArgs.Empty);
        }

        /// <summary>
        /// Types the character as the keyboard does: a WM_CHAR message to the control.
        /// </summary>
        static void Key(Control control, char key)
        {
            // Reading Handle creates the window if needed; the character goes in wParam and lParam
            // is zero.
            object[] message = { Message.Create(control.Handle, 0x0102, (IntPtr)key, IntPtr.Zero) };
            // WndProc is looked up on the runtime type, so the control's own message handling sees
            // the character.
            control.GetType().GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, message);
            Application.DoEvents();
        }

        /// <summary>
        /// Runs until until holds, then breaks and waits until the form's running field reads
        /// false, so the caller sees a stopped system whose state no longer changes.
        /// </summary>
        static void Run(Ide ide, Func<bool> until)
        {
            ide.Click("runButton");
            Ide.Pump(until);
            ide.Click("breakButton");
            Ide.Pump(() => !(bool)Ide.Field(ide.Form, "running"));
        }

        [Fact]
        public void ProcessorPanelShowsAndEditsTheState()
        {
            using (Ide ide = new Ide())
            {
                DebugTests.Start(ide, "    CODE\n    MOV r0, #0x80\n    ADD r0, #0x80\n    JSR subr\nsubr: JMP subr\n");
                // Steps one instruction at a time and waits for PC to reach the step count each
                // time. After three steps PC is 3, the JMP subr loop.
                for (int step = 1; step <= 3; step++)
                {
                    ide.Click("stepButton");
                    Ide.Pump(() => ide.Controller.GetPCValue() == step);
                }
                // The condition never holds, so this only gives pending panel updates time to run
                // before the panel is read.
                Ide.Pump(() => false, 100);
                GroupBox processor = Group(ide.Form.PeripheralsContainer, "Processor state");
                TextBox[] boxes = processor.Controls.OfType<TextBox>().ToArray();
                CheckBox[] flags = processor.Controls.OfType<CheckBox>().ToArray();
                TextBox pc = boxes.First(b => b.Text == "03");
                // JSR at address 2 pushed the return address 03, which appears in the stack view.
                Assert.Contains(All(processor).OfType<TextBox>(), b => b.Text == "0B03");
                // 0x80 + 0x80 gives 0x100, so r0 keeps 0x00 with zero, carry and overflow set,
                // since two negative bytes summed to a non-negative one.
                Assert.True(flags.Count(f => f.Checked) == 3);
                // Register boxes carry their register number in Tag, so Tag 0 picks r0.
                TextBox r0 = All(processor).OfType<TextBox>().First(b => b.Tag is int && (int)b.Tag == 0);
                Assert.Equal("00", r0.Text);
                Assert.Contains(All(processor).OfType<TextBox>(), b => b.Text == "3");

                // A valid hex byte typed and left writes straight to r0.
                Type(r0, "5A");
                Assert.Equal(0x5A, ide.Controller.GetRegistersData()[0]);
                // Text that is not hex is refused: the box goes back to the register's value and
                // r0 keeps 0x5A.
                Type(r0, "XY");
                Assert.Equal("5A", r0.Text);
                Assert.Equal(0x5A, ide.Controller.GetRegistersData()[0]);
                // Writing the program counter box moves the simulator's PC.
                Type(pc, "01");
                Assert.Equal(1, ide.Controller.GetPCValue());
                // Disabled flag boxes are left alone; unchecking the others clears Z and C in the
                // simulator.
                foreach (CheckBox flag in flags.Where(f => f.Checked && f.Enabled))
                    flag.Checked = false;
                Assert.False(ide.Controller.GetZeroFlag() || ide.Controller.GetCarryFlag());
            }
        }

        [Fact]
        public void LedsAndSwitchesReachTheProgram()
        {
            using (Ide ide = new Ide())
            {
                // The loop copies input port 0x81 to output port 0x80 forever.
                DebugTests.Start(ide, "    CODE\nloop: MOV r0, 0x81\n    MOV 0x80, r0\n    JMP loop\n");
                // Switch boxes map by index to bits: boxes 0 and 7 give 0x81.
                CheckBox[] switches = Group(ide.Form.PeripheralsContainer, "Switches").Controls.OfType<CheckBox>().ToArray();
                switches[0].Checked = true;
                switches[7].Checked = true;
                // The input changes as soon as a box is checked, without running the program.
                Assert.Equal(0x81, ide.Controller.GetInput(0x81));
                // Runs until the program has copied the switches to 0x80.
                Run(ide, () => ide.Controller.GetInput(0x80) == 0x81);
                GroupBox leds = Group(ide.Form.PeripheralsContainer, "LEDs");
                // Output 0x80 appears both as hex text and as LED boxes, the first of which shows
                // bit 0.
                Assert.Equal("81", leds.Controls.OfType<TextBox>().First().Text);
                Assert.True(leds.Controls.OfType<CheckBox>().First().Checked);

                // Unchecking LED 0 writes back to the port and clears bit 0: 0x81 becomes 0x80.
                leds.Controls.OfType<CheckBox>().First().Checked = false;
                Assert.Equal(0x80, ide.Controller.GetInput(0x80));
            }
        }

        [Fact]
        public void PushButtonsFlagAndInterruptTheProgram()
        {
            using (Ide ide = new Ide())
            {
                // The handler reads the button flags at 0x86 into r1, writes the same value back
                // and counts its runs in r2. start enables interrupts and spins.
                DebugTests.Start(ide, "    CODE\n    JMP start\nisr: MOV r1, 0x86\n    MOV 0x86, r1\n    ADD r2, #1\n    RTI\nstart: STI\nloop: JMP loop\n");
                GroupBox buttons = Group(ide.Form.PeripheralsContainer, "Buttons");
                CheckBox[] boxes = buttons.Controls.OfType<CheckBox>().ToArray();
                // Pressing button 0 sets bit 0 of 0x86 at once, and box 8 shows that flag.
                boxes[0].Checked = true;
                Assert.Equal(0x01, ide.Controller.GetInput(0x86));
                Assert.True(boxes[8].Checked);

                // Box 5 sets bit 1 of 0x85, read back below as 0x02, so pressing button 1 now
                // interrupts the program.
                boxes[5].Checked = true;
                boxes[1].Checked = true;
                Run(ide, () => ide.Controller.GetRegistersData()[2] == 1);
                Assert.Equal(0x02, ide.Controller.GetInput(0x85));
                // r1 saw both flags, 0x03, and writing them back to 0x86 cleared both, so the port
                // reads 0x00.
                Assert.Equal(0x03, ide.Controller.GetRegistersData()[1]);
                Assert.Equal(0x00, ide.Controller.GetInput(0x86));
                Assert.True(ide.Controller.GetInterruptCounter() >= 1);

                // Restarts on a new program that writes 0x0C to 0x84 and 0x0F to the flag port,
                // then loops at address 4.
                DebugTests.Start(ide, "    CODE\n    MOV r0, #0x0C\n    MOV 0x84, r0\n    MOV r0, #0x0F\n    MOV 0x86, r0\nloop: JMP loop\n");
                Run(ide, () => ide.Controller.GetPCValue() == 4);
                // After the run 0x84 holds the program's 0x0C, and writing 0x0F left no flag set.
                Assert.Equal(0x0C, ide.Controller.GetInput(0x84));
                Assert.Equal(0x00, ide.Controller.GetInput(0x86));
            }
        }

        [Fact]
        public void GpioPortsWorkBothWays()
        {
            using (Ide ide = new Ide())
            {
                // Sets direction 0xA2 to 0x0F and output 0xA0 to 0x05, then keeps reading pins
                // 0xA1 into r1 and 0xAD into r2.
                DebugTests.Start(ide, "    CODE\n    MOV r0, #0x0F\n    MOV 0xA2, r0\n    MOV r0, #0x05\n    MOV 0xA0, r0\nloop: MOV r1, 0xA1\n    MOV r2, 0xAD\n    JMP loop\n");
                GroupBox portA = Group(ide.Form.GpioPage, "GPIO A");
                GroupBox portD = Group(ide.Form.GpioPage, "GPIO D");
                // Port A's boxes come in rows of eight; the second row, taken here, drives the
                // input pins.
                CheckBox[] pinsA = portA.Controls.OfType<CheckBox>().Skip(8).Take(8).ToArray();
                pinsA[7].Checked = true;
                // Pin 0 is an output under direction 0x0F, so unchecking its input box changes
                // nothing. Output 0x05 plus input bit 7 gives 0x85.
                pinsA[0].Checked = false;
                // Port D has 5 pins with three boxes each.
                Assert.Equal(5, portD.Controls.OfType<CheckBox>().Count() / 3);
                // The sixth box starts port D's second row, the input of pin 0, and it makes 0xAD
                // read 0x01.
                portD.Controls.OfType<CheckBox>().Skip(5).First().Checked = true;
                Run(ide, () => ide.Controller.GetRegistersData()[1] == 0x85);
                Assert.Equal(0x85, ide.Controller.GetInput(0xA1));
                Assert.Equal(0x01, ide.Controller.GetRegistersData()[2]);
                // The last text box of port A shows the direction register.
                Assert.Equal("0F", portA.Controls.OfType<TextBox>().Last().Text);
            }
        }

        [Fact]
        public void DisplayShowsAndWritesDigitsAndDots()
        {
            using (Ide ide = new Ide())
            {
                // Writes 0x3F to the digit at 0x90 and 0x7F to the first matrix byte at 0x94.
                DebugTests.Start(ide, "    CODE\n    MOV r0, #0x3F\n    MOV 0x90, r0\n    MOV r0, #0x7F\n    MOV 0x94, r0\nloop: JMP loop\n");
                Run(ide, () => ide.Controller.GetInput(0x94) == 0x7F);
                // Digit controls carry their index in Tag, so Tag 2 below is the digit at 0x92;
                // the matrix is the page's only DotMatrix.
                SevenSegment[] digits = All(ide.Form.DisplayPage).OfType<SevenSegment>().ToArray();
                DotMatrix matrix = All(ide.Form.DisplayPage).OfType<DotMatrix>().Single();
                Assert.Contains(digits, d => d.Pattern == 0x3F);
                Assert.Equal(0x7F, matrix.Pattern.First(p => p != 0));

                TextBox[] boxes = All(ide.Form.DisplayPage).OfType<TextBox>().ToArray();
                // Digit 0's hex box is found by the pattern it shows.
                TextBox hex = boxes.First(b => b.Text == "3F");
                Type(hex, "06");
                Assert.Equal(0x06, ide.Controller.GetInput(0x90));
                // G1 is not hex, so the box reverts and the port keeps 0x06.
                Type(hex, "G1");
                Assert.Equal("06", hex.Text);
                Assert.Equal(0x06, ide.Controller.GetInput(0x90));

                // Digit 1's one-character box is the empty one with Tag 1 and MaxLength 1; typing
                // 8 in it stores 0x7F at 0x91.
                TextBox character = boxes.First(b => b.Tag is int && (int)b.Tag == 1 && b.Text == "" && b.MaxLength == 1);
                Type(character, "8");
                Assert.Equal(0x7F, ide.Controller.GetInput(0x91));

                SevenSegment digit = digits.First(d => (int)d.Tag == 2);
                // Clicking the middle of digit 2 toggles a segment, so 0x92 becomes non-zero and
                // matches the pattern the control now shows.
                Raise(digit, "MouseClick", new MouseEventArgs(MouseButtons.Left, 1, digit.Width / 2, digit.Height / 2, 0));
                Assert.NotEqual(0, ide.Controller.GetInput(0x92));
                Assert.Equal(digit.Pattern, ide.Controller.GetInput(0x92));

                // Snapshot of the five matrix bytes 0x94 to 0x98.
                byte[] before = Enumerable.Range(0x94, 5).Select(a => ide.Controller.GetInput((byte)a)).ToArray();
                // Clicks on a 3 pixel grid, with both loop conditions rechecking the bytes, so the
                // walk stops after the first click that changes any of them.
                for (int x = 0; x < matrix.Width && before.SequenceEqual(Enumerable.Range(0x94, 5).Select(a => ide.Controller.GetInput((byte)a))); x += 3)
                    for (int y = 0; y < matrix.Height && before.SequenceEqual(Enumerable.Range(0x94, 5).Select(a => ide.Controller.GetInput((byte)a))); y += 3)
                        Raise(matrix, "MouseClick", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                Assert.False(before.SequenceEqual(Enumerable.Range(0x94, 5).Select(a => ide.Controller.GetInput((byte)a))));
            }
        }

        [Fact]
        public void MemoryPanelShowsAndEditsTheDataBytes()
        {
            using (Ide ide = new Ide())
            {
                // DB places 0x12 and 0x34 at data bytes 0 and 1; the loop only reads memory.
                DebugTests.Start(ide, "    DATA\n    DB 0x12, 0x34\n    CODE\nloop: MOV r0, 0x05\n    JMP loop\n");
                RamTextBox memory = (RamTextBox)ide.Form.MemoryTextBox;
                // The memory tab is selected so the box is shown and laid out before character
                // positions are measured.
                ide.Find<TabControl>("peripheralTabs").SelectedTab = (TabPage)ide.Form.MemoryPage;
                int first = memory.Text.IndexOf("12 34");
                Assert.True(first > 0);
                // The click lands a few pixels inside the first character of byte 0.
                System.Drawing.Point at = memory.GetPositionFromCharIndex(first);
                // Focus is raised before the click, as it arrives with a real one.
                Raise(memory, "GotFocus", EventArgs.Empty);
                Raise(memory, "MouseClick", new MouseEventArgs(MouseButtons.Left, 1, at.X + 2, at.Y + 3, 0));
                // The click opens a single child text box for editing that byte.
                TextBox edit = memory.Controls.OfType<TextBox>().Single();
                Assert.True(edit.Visible);
                edit.Text = "77";
                // Enter stores 77 in byte 0 and moves the editor to byte 1, which keeps 0x34 until
                // the next edit writes 0x56.
                Raise(edit, "KeyDown", new KeyEventArgs(Keys.Enter));
                Assert.Equal(0x77, ide.Controller.GetMemoryData()[0]);
                Assert.Equal(0x34, ide.Controller.GetMemoryData()[1]);
                edit.Text = "56";
                Raise(edit, "KeyDown", new KeyEventArgs(Keys.Enter));
                Assert.Equal(0x56, ide.Controller.GetMemoryData()[1]);

                // Under this layout the point 48 characters past byte 0 falls on byte 16, which
                // the edit then writes.
                memory.OctetsPerLine = 3;
                at = memory.GetPositionFromCharIndex(memory.Text.IndexOf("77 56") + 2 * 24);
                Raise(memory, "MouseClick", new MouseEventArgs(MouseButtons.Left, 1, at.X + 2, at.Y + 3, 0));
                edit.Text = "99";
                Raise(edit, "KeyDown", new KeyEventArgs(Keys.Enter));
                Assert.Equal(0x99, ide.Controller.GetMemoryData()[16]);
            }
        }

        [Fact]
        public void UsrtTerminalTalksToTheProgram()
        {
            // The log goes in a fresh directory and is read after the IDE is disposed.
            string log = System.IO.Path.Combine(AssemblerTests.NewDirectory(), "log.txt");
            using (Ide ide = new Ide())
            {
                // Enables the USRT with 0x03 in 0x88, waits for bit 0x04 of status 0x89, reads the
                // received byte from 0x8B, adds one and sends it back.
                DebugTests.Start(ide, "    CODE\n    MOV r0, #0x03\n    MOV 0x88, r0\nloop: MOV r1, 0x89\n    TST r1, #0x04\n    JZ loop\n    MOV r2, 0x8B\n    ADD r2, #1\n    MOV 0x8B, r2\n    JMP loop\n");
                TextBox terminal = (TextBox)ide.Form.UsrtTextBox;
                ide.Find<TabControl>("peripheralTabs").SelectedTab = (TabPage)ide.Form.UsrtPage;
                Assert.True(ide.Form.UsrtPage.Enabled);
                ide.Click("runButton");
                // With echo on, the terminal shows the typed A before the reply B.
                CheckBox echo = ide.Form.UsrtPage.Controls.OfType<CheckBox>().First(b => b.Text == "Echo");
                echo.Checked = true;
                Key(terminal, 'A');
                Ide.Pump(() => terminal.Text.Contains("B"));
                Assert.Equal("AB", terminal.Text);
                // With echo off, the typed B is not shown, only the reply C.
                echo.Checked = false;
                Key(terminal, 'B');
                Ide.Pump(() => terminal.Text.Contains("C"));
                Assert.Equal("ABC", terminal.Text);

                // The byte box is the page's other text box; 0x30 sent raw comes back as 0x31, the
                // character 1.
                TextBox byteBox = ide.Form.UsrtPage.Controls.OfType<TextBox>().First(b => b != terminal);
                byteBox.Text = "30";
                ide.Form.UsrtPage.Controls.OfType<Button>().First(b => b.Text == "Send byte").PerformClick();
                Ide.Pump(() => terminal.Text.Contains("1"));
                Assert.Equal("ABC1", terminal.Text);
                // Readies log as the Save file choice before the Log box is checked.
                IdeTests.ChooseFile(log, "Save");
                ide.Form.UsrtPage.Controls.OfType<CheckBox>().First(b => b.Text.StartsWith("Log")).Checked = true;
                Key(terminal, 'C');
                Ide.Pump(() => terminal.Text.Contains("D"));

                // Binary mode clears the terminal and shows received bytes in hex, so the reply to
                // A reads 42.
                ide.Form.UsrtPage.Controls.OfType<RadioButton>().First(b => b.Text == "Binary").Checked = true;
                Assert.Equal("", terminal.Text);
                Raise(terminal, "KeyPress", new KeyPressEventArgs('A'));
                Ide.Pump(() => terminal.Text != "");
                Assert.Contains("42", terminal.Text);
                ide.Form.UsrtPage.Controls.OfType<Button>().First(b => b.Text.StartsWith("Clear")).PerformClick();
                Assert.Equal("", terminal.Text);
                ide.Click("breakButton");
            }
            // The log holds only received bytes: D from text mode and 0x42, B, from binary mode;
            // typed characters are not in it.
            Assert.Equal("DB", System.IO.File.ReadAllText(log));
        }
    }
}
