/*
 * Builds the processor-state panel: an editable PC box, six flag checkboxes and a disabled stack
 * group showing the saved stack word split into PC and flags. It also holds sixteen editable
 * register boxes in two rows and read-only instruction and interrupt counters. Register and PC
 * edits are checked as hex 00 to FF when the box loses focus, and Enter moves focus on so that
 * check runs. The IE, V, N, C and Z boxes call the matching Processor setter on CheckedChanged.
 * Update pushes the Processor snapshot into every control.
 */
using System;
using System.Windows.Forms;
using MiniRisc_IDE.Peripherals.Controlling;
using System.Media;
using System.Globalization;

namespace MiniRisc_IDE.Peripherals.View
{
    class ProcessorView:PeripheralView
    {
        /// <summary>
        /// Committed when the box loses focus, through PcChanged.
        /// </summary>
        private TextBox PC;
        private CheckBox carryBox;
        private CheckBox zeroBox;
        private CheckBox negativeBox;
        private CheckBox overflowBox;
        private CheckBox itEnabledBox;
        private CheckBox itBox;
        /// <summary>
        /// Low byte of the stack word, shown as two hex digits.
        /// </summary>
        private TextBox stackPC;
        /// <summary>
        /// The whole 16-bit stack word as four hex digits.
        /// </summary>
        private TextBox stack;
        private CheckBox stackCarryBox;
        private CheckBox stackZeroBox;
        private CheckBox stackNegativeBox;
        private CheckBox stackOverflowBox;
        private CheckBox stackItEnabledBox;
        private CheckBox stackItBox;
        /// <summary>
        /// Sixteen boxes; each Tag holds its register index for RegisterChanged.
        /// </summary>
        private TextBox[] registerBoxes;
        private TextBox instructionsBox;
        private TextBox interruptBox;

        /// <summary>
        /// Bit masks applied to the high byte of the stack word; 0x21, for example, sets both IF
        /// (32) and Z (1).
        /// </summary>
        private const int ZERO_MASK = 1;
        private const int CARRY_MASK = 2;
        private const int NEGATIVE_MASK = 4;
        private const int OVERFLOW_MASK = 8;
        private const int IE_MASK = 16;
        private const int IF_MASK = 32;

        public ProcessorView(Control p, Peripheral per) :
            base(p, per)
        {
            containerBox = new GroupBox();
            p.Controls.Add(containerBox);
            containerBox.Text = "Processor state";
            containerBox.Top = 3;
            containerBox.Left = 3;
            containerBox.Width = 215;
            containerBox.Height = 231;
            containerBox.Enabled = false;

            Label label = new Label();
            containerBox.Controls.Add(label);
            label.Text = "PC";
            label.Top = 13;
            label.Left = 15;
            label.AutoSize = true;

            PC = new TextBox();
            containerBox.Controls.Add(PC);
            PC.Top = 28;
            PC.Left = 14;
            PC.Width = 23;
            PC.Height = 20;
            // The value is committed on LostFocus rather than on every keystroke, so partial input
            // such as a single digit is not sent.
            PC.LostFocus += new EventHandler(PcChanged);
            PC.AcceptsReturn = true;
            PC.KeyDown += new KeyEventHandler(TextBoxEnter);
            PC.Text = "00";

            itBox = new CheckBox();
            containerBox.Controls.Add(itBox);
            itBox.Enabled = true;
            itBox.Left = 43;
            itBox.Top = 31;
            itBox.AutoSize = true;
            // IF is display only: the box ends up disabled and has no change handler.
            itBox.Enabled = false;
            label = new Label();
            containerBox.Controls.Add(label);
            label.Text = "IF";
            label.Left = 42;
            label.Top = 13;
            label.AutoSize = true;

            itEnabledBox = new CheckBox();
            containerBox.Controls.Add(itEnabledBox);
            // The flag boxes are not tab stops, so Tab and the Enter handler move only between the
            // PC and register boxes.
            itEnabledBox.TabStop = false;
            itEnabledBox.Enabled = true;
            itEnabledBox.Left = 64;
            itEnabledBox.Top = 31;
            itEnabledBox.AutoSize = true;

            itEnabledBox.CheckedChanged += new EventHandler(ItEnabledBoxChanged);
            label = new Label();
            containerBox.Controls.Add(label);
            label.Text = "IE";
            label.Left = 63;
            label.Top = 13;
            label.AutoSize = true;

            overflowBox = new CheckBox();
            containerBox.Controls.Add(overflowBox);
            overflowBox.TabStop = false;
            overflowBox.Enabled = true;
            overflowBox.Left = 85;
            overflowBox.Top = 31;
            overflowBox.AutoSize = true;

            overflowBox.CheckedChanged += new EventHandler(OverflowBoxChanged);

            label = new Label();
            containerBox.Controls.Add(label);
            label.Text = "V";
            label.Left = 85;
            label.Top = 13;
            label.AutoSize = true;

            negativeBox = new CheckBox();
            containerBox.Controls.Add(negativeBox);
            negativeBox.TabStop = false;
            negativeBox.Enabled = true;
            negativeBox.Left = 106;
            negativeBox.Top = 31;
            negativeBox.AutoSize = true;

            negativeBox.CheckedChanged += new EventHandler(NegativeBoxChanged);

            label = new Label();
            containerBox.Controls.Add(label);
            label.Text = "N";
            label.Left = 106;
            label.Top = 13;
            label.AutoSize = true;

            carryBox = new CheckBox();
            containerBox.Controls.Add(carryBox);
            carryBox.TabStop = false;
            carryBox.Enabled = true;
            carryBox.Left = 128;
            carryBox.Top = 31;
            carryBox.AutoSize = true;

            carryBox.CheckedChanged += new EventHandler(CarryBoxChanged);

            label = new Label();
            containerBox.Controls.Add(label);
            label.Text = "C";
            label.Left = 128;
            label.Top = 13;
            label.AutoSize = true;

            zeroBox = new CheckBox();
            containerBox.Controls.Add(zeroBox);
            zeroBox.TabStop = false;
            zeroBox.Enabled = true;
            zeroBox.Left = 150;
            zeroBox.Top = 31;
            zeroBox.AutoSize = true;

            zeroBox.CheckedChanged += new EventHandler(ZeroBoxChanged);

            label = new Label();
            containerBox.Controls.Add(label);
            label.Text = "Z";
            label.Left = 150;
            label.Top = 13;
            label.AutoSize = true;

            GroupBox stackGroup = new GroupBox();
            containerBox.Controls.Add(stackGroup);
            stackGroup.Text = "Stack";
            stackGroup.Left = 7;
            stackGroup.Top = 48;
            stackGroup.Width = 201;
            stackGroup.Height = 40;
            // Disabling the group makes every checkbox inside it read-only, even though each one
            // is set Enabled.
            stackGroup.Enabled = false;

            // Stack controls line up under the flags above: group Left 7 plus stackPC Left 7 gives
            // 14, matching PC, and 7 + 36 = 43 matches the IF box. The same offset applies to IE
            // at 64 through Z at 150.
            stackPC = new TextBox();
            stackGroup.Controls.Add(stackPC);
            stackPC.ReadOnly = true;
            stackPC.Top = 13;
            stackPC.Left = 7;
            stackPC.Width = 23;
            stackPC.Height = 20;
            stackPC.Text = "00";

            stack = new TextBox();
            stackGroup.Controls.Add(stack);
            stack.ReadOnly = true;
            stack.Top = 13;
            stack.Left = 162;
            stack.Width = 32;
            stack.Height = 20;
            stack.Text = "0000";

            stackItBox = new CheckBox();
            stackGroup.Controls.Add(stackItBox);
            stackItBox.Enabled = true;
            stackItBox.Left = 36;
            stackItBox.Top = 16;
            stackItBox.AutoSize = true;

            stackItEnabledBox = new CheckBox();
            stackGroup.Controls.Add(stackItEnabledBox);
            stackItEnabledBox.Enabled = true;
            stackItEnabledBox.Left = 57;
            stackItEnabledBox.Top = 16;
            stackItEnabledBox.AutoSize = true;

            stackOverflowBox = new CheckBox();
            stackGroup.Controls.Add(stackOverflowBox);
            stackOverflowBox.Enabled = true;
            stackOverflowBox.Left = 78;
            stackOverflowBox.Top = 16;
            stackOverflowBox.AutoSize = true;

            stackNegativeBox = new CheckBox();
            stackGroup.Controls.Add(stackNegativeBox);
            stackNegativeBox.Enabled = true;
            stackNegativeBox.Left = 99;
            stackNegativeBox.Top = 16;
            stackNegativeBox.AutoSize = true;

            stackCarryBox = new CheckBox();
            stackGroup.Controls.Add(stackCarryBox);
            stackCarryBox.Enabled = true;
            stackCarryBox.Left = 121;
            stackCarryBox.Top = 16;
            stackCarryBox.AutoSize = true;

            stackZeroBox = new CheckBox();
            stackGroup.Controls.Add(stackZeroBox);
            stackZeroBox.Enabled = true;
            stackZeroBox.Left = 143;
            stackZeroBox.Top = 16;
            stackZeroBox.AutoSize = true;

            GroupBox registersBox = new GroupBox();
            containerBox.Controls.Add(registersBox);
            registersBox.Text = "Registers";
            registersBox.Left = 7;
            registersBox.Top = 87;
            registersBox.Width = 201;
            registersBox.Height = 87;

            // The layout below uses half = 8: column i % 8 and row i / 8.
            registerBoxes = new TextBox[16];

            int i;
            for (i = 0; i < registerBoxes.Length; i++)
            {
                label = new Label();
                label.Text = "r" + i;
                // For r10, column 2 and row 1 give label Left 56 and Top 70. Row 0 labels sit
                // above their boxes and row 1 labels below them.
                label.Left = i % (registerBoxes.Length / 2) * 23 + 10;
                label.Top = 15 + (i / (registerBoxes.Length / 2)) * 55;
                label.AutoSize = true;
                registersBox.Controls.Add(label);

                registerBoxes[i] = new TextBox();
                registersBox.Controls.Add(registerBoxes[i]);
                registerBoxes[i].Parent = registersBox;
                registerBoxes[i].Width = 23;
                // For r10 the box lands at Left 54 and Top 49; row 0 boxes are at Top 29.
                registerBoxes[i].Top = i / (registerBoxes.Length / 2) * 20 + 29;
                registerBoxes[i].Left = i % (registerBoxes.Length / 2) * 23 + 8;
                registerBoxes[i].AcceptsReturn = true;
                registerBoxes[i].KeyDown += new KeyEventHandler(TextBoxEnter);
                registerBoxes[i].Text = "00";
                registerBoxes[i].Tag = i;
                registerBoxes[i].LostFocus += new EventHandler(RegisterChanged);
            }

            label = new Label();
            containerBox.Controls.Add(label);
            label.Text = "Instructions";
            label.Left = 7;
            label.Top = 182;
            label.Width = 100;

            instructionsBox = new TextBox();
            containerBox.Controls.Add(instructionsBox);
            instructionsBox.Text = "0";
            instructionsBox.Top = 181 - 2;
            instructionsBox.Left = 108;
            instructionsBox.Height = 20;
            instructionsBox.Width = 100;
            instructionsBox.ReadOnly = true;
            instructionsBox.TextAlign = HorizontalAlignment.Right;

            label = new Label();
            containerBox.Controls.Add(label);
            label.Text = "Interrupts";
            label.Left = 7;
            label.Top = 207;
            label.Width = 100;

            interruptBox = new TextBox();
            containerBox.Controls.Add(interruptBox);
            interruptBox.Text = "0";
            interruptBox.Top = 206 - 2;
            interruptBox.Left = 108;
            interruptBox.Height = 20;
            interruptBox.Width = 100;
            interruptBox.ReadOnly = true;
            interruptBox.TextAlign = HorizontalAlignment.Right;
        }

        /// <summary>
        /// Bad text (empty, non-hex or above 0xFF) beeps and restores the box from the last
        /// snapshot. Valid text such as "7f" writes 127 through SetRegister, which then refreshes
        /// the panel. HexNumber parsing accepts either letter case and surrounding spaces.
        /// </summary>
        private void RegisterChanged(Object sender, EventArgs e)
        {
            TextBox senderBox = sender as TextBox;
            int index = (int)senderBox.Tag;
            int intValue;
            bool pars = Int32.TryParse(senderBox.Text, NumberStyles.HexNumber, null, out intValue);

            if (!pars || intValue < 0 || intValue > 0xFF)
            {
                SystemSounds.Beep.Play();
                senderBox.Text = (peripheral as Processor).RegistersData[index].ToString("X2");
                return;
            }

            (peripheral as Processor).SetRegister((byte)index, (byte)intValue);
        }

        /// <summary>
        /// Same check as RegisterChanged. SetPc does not refresh, so the box keeps the typed text,
        /// for example "A" rather than "0A", until the next Update.
        /// </summary>
        private void PcChanged(Object sender, EventArgs e)
        {
            int intValue;
            bool pars = Int32.TryParse(PC.Text, NumberStyles.HexNumber, null, out intValue);

            if (!pars|| intValue < 0 || intValue > 0xFF)
            {
                SystemSounds.Beep.Play();
                PC.Text = (peripheral as Processor).PCValue.ToString("X2");
                return;
            }

            (peripheral as Processor).SetPc((byte)intValue);
        }

        /// <summary>
        /// The next five handlers write the new box state to the controller directly; the snapshot
        /// catches up on the next Update.
        /// </summary>
        private void ZeroBoxChanged(Object sender, EventArgs e)
        {
            (peripheral as Processor).SetZeroFlag(zeroBox.Checked);
        }

        private void CarryBoxChanged(Object sender, EventArgs e)
        {
            (peripheral as Processor).SetCarryFlag(carryBox.Checked);
        }

        private void NegativeBoxChanged(Object sender, EventArgs e)
        {
            (peripheral as Processor).SetNegativeFlag(negativeBox.Checked);
        }

        private void OverflowBoxChanged(Object sender, EventArgs e)
        {
            (peripheral as Processor).SetOverflowFlag(overflowBox.Checked);
        }

        private void ItEnabledBoxChanged(Object sender, EventArgs e)
        {
            (peripheral as Processor).SetItEnabledFlag(itEnabledBox.Checked);
        }

        /// <summary>
        /// A stack word of 0x2105 shows "2105" in full, "05" as the saved PC, and 0x21 as flags, so
        /// only the saved IF and Z boxes are checked.
        /// </summary>
        public override void Update()
        {
            Processor p = peripheral as Processor;

            byte[] data = p.RegistersData;
            ushort stTop = p.StackTop;
            byte spc = (byte)(stTop & 0xFF);
            byte standbyReg = (byte)(stTop >> 8);

            PC.Text = p.PCValue.ToString("X2");
            // Setting Checked raises CheckedChanged when the value differs, so these lines also
            // call the matching setter with the value just read.
            zeroBox.Checked = p.ZeroFlag;
            carryBox.Checked = p.CarryFlag;
            negativeBox.Checked = p.NegativeFlag;
            overflowBox.Checked = p.OverflowFlag;
            itEnabledBox.Checked = p.ItEnabledFlag;
            itBox.Checked = p.ItFlag;
            stack.Text = stTop.ToString("X4");
            stackPC.Text = spc.ToString("X2");
            stackZeroBox.Checked = (((standbyReg & ZERO_MASK) == 0) ? false : true);
            stackCarryBox.Checked = (((standbyReg & CARRY_MASK) == 0) ? false : true);
            stackNegativeBox.Checked = (((standbyReg & NEGATIVE_MASK) == 0) ? false : true);
            stackOverflowBox.Checked = (((standbyReg & OVERFLOW_MASK) == 0) ? false : true);
            stackItEnabledBox.Checked = (((standbyReg & IE_MASK) == 0) ? false : true);
            stackItBox.Checked = (((standbyReg & IF_MASK) == 0) ? false : true);

            int i;
            // RegistersData must hold at least 16 bytes, one for each box; otherwise the indexing
            // throws.
            for (i = 0; i < registerBoxes.Length; i++)
            {
                registerBoxes[i].Text = data[i].ToString("X2");
            }

            // Both counters are shown in decimal, right-aligned.
            instructionsBox.Text = p.InstructionCounter.ToString();
            interruptBox.Text = p.InterruptCounter.ToString();
        }

        /// <summary>
        /// Enter is marked handled and focus moves forward among the container's tab stops,
        /// wrapping and entering nested groups. Leaving the box fires its LostFocus handler, which
        /// commits the value.
        /// </summary>
        private void TextBoxEnter(Object sender, KeyEventArgs e)
        {
            TextBox senderBox = sender as TextBox;

            if ((e.KeyCode == Keys.Enter) || (e.KeyCode == Keys.Return))
            {
                e.Handled = true;
                containerBox.SelectNextControl(senderBox, true, true, true, true);
            }
        }
    }
}
