/*
 * Draws the push-button panel: three rows of four checkboxes for the BT, BTIE and BTIF bytes, each
 * row with a read-only hex text box. User clicks go through CheckBoxChanged, which packs the BT
 * and BTIE rows into bytes and writes them to the peripheral at offsets 0 and 1. Update works the
 * other way and unpacks the peripheral's three Data bytes into the boxes. The changing flag links
 * the two paths so that checkbox changes made by Update are not sent back to the peripheral.
 */
using System;
using System.Windows.Forms;

namespace MiniRisc_IDE.Peripherals.View
{
    class PushButtonView : PeripheralView
    {
        private CheckBox[] buttons;
        private CheckBox[] interrupEnable;
        private CheckBox[] interrupFlag;

        private TextBox buttonValueTextBox;
        private TextBox ieValueTextBox;
        private TextBox ifValueTextBox;

        /// <summary>
        /// Set while CheckBoxChanged or Update is changing checkboxes; CheckBoxChanged ignores any
        /// event raised while it is true.
        /// </summary>
        private Boolean changing;

        public PushButtonView(Control p, Peripherals.Controlling.OutputPeripheral per)
            : base(p, per)
        {
            containerBox = new GroupBox();
            p.Controls.Add(containerBox);
            containerBox.Text = "Buttons (0x" + per.BaseAddress.ToString("X2") + ")";
            containerBox.Top = 309;
            containerBox.Left = 3;
            containerBox.Width = 215;
            containerBox.Height = 76;
            containerBox.Enabled = false;

            Label buttonsLabel = new Label();
            buttonsLabel.Text = "BT";
            buttonsLabel.Top = 15;
            buttonsLabel.Left = 5;
            buttonsLabel.AutoSize = true;
            containerBox.Controls.Add(buttonsLabel);
            buttons = new CheckBox[4];
            for (int i = 0; i < 4; i++)
            {
                buttons[i] = new CheckBox();
                containerBox.Controls.Add(buttons[i]);
                buttons[i].Text = "";
                buttons[i].Top = 15;
                // Bit i sits at Left = (3 - i) * 20 + 95, so bit 0 is rightmost at 155 and bit 3
                // is leftmost at 95, matching the order of the hex digits.
                buttons[i].Left = ((3-i) * 20) + 95;
                // Only the simulator lets the user press buttons; otherwise this row is filled in
                // only by Update.
                buttons[i].Enabled = IsSimulator();
                buttons[i].Checked = false;
                buttons[i].AutoSize = true;
                buttons[i].CheckedChanged += CheckBoxChanged;
            }
            buttonValueTextBox = new TextBox();
            containerBox.Controls.Add(buttonValueTextBox);
            buttonValueTextBox.Enabled = false;
            buttonValueTextBox.Top = 11;
            buttonValueTextBox.Left = 180;
            buttonValueTextBox.Width = 23;
            buttonValueTextBox.Text = "00";

            Label intEnableLabel = new Label();
            intEnableLabel.Text = "BTIE";
            intEnableLabel.Top = 35;
            intEnableLabel.Left = 5;
            intEnableLabel.AutoSize = true;
            containerBox.Controls.Add(intEnableLabel);
            interrupEnable = new CheckBox[4];
            for (int i = 0; i < 4; i++)
            {
                interrupEnable[i] = new CheckBox();
                containerBox.Controls.Add(interrupEnable[i]);
                interrupEnable[i].Text = "";
                interrupEnable[i].Top = 35;
                interrupEnable[i].Left = ((3 - i) * 20) + 95;
                // Interrupt-enable bits can be edited in both modes.
                interrupEnable[i].Enabled = true;
                interrupEnable[i].Checked = false;
                interrupEnable[i].AutoSize = true;
                interrupEnable[i].CheckedChanged += CheckBoxChanged;
            }
            ieValueTextBox = new TextBox();
            containerBox.Controls.Add(ieValueTextBox);
            ieValueTextBox.Enabled = false;
            ieValueTextBox.Top = 31;
            ieValueTextBox.Left = 180;
            ieValueTextBox.Width = 23;
            ieValueTextBox.Text = "00";

            Label intFlagLabel = new Label();
            intFlagLabel.Text = "BTIF";
            intFlagLabel.Top = 55;
            intFlagLabel.Left = 5;
            intFlagLabel.AutoSize = true;
            containerBox.Controls.Add(intFlagLabel);
            interrupFlag = new CheckBox[4];
            for (int i = 0; i < 4; i++)
            {
                interrupFlag[i] = new CheckBox();
                containerBox.Controls.Add(interrupFlag[i]);
                interrupFlag[i].Text = "";
                interrupFlag[i].Top = 55;
                interrupFlag[i].Left = ((3 - i) * 20) + 95;
                // Flag bits are for display only: Update sets them from Data[2], and
                // CheckBoxChanged never reads them back.
                interrupFlag[i].Enabled = false;
                interrupFlag[i].Checked = false;
                interrupFlag[i].AutoSize = true;
                interrupFlag[i].CheckedChanged += CheckBoxChanged;
            }
            ifValueTextBox = new TextBox();
            containerBox.Controls.Add(ifValueTextBox);
            ifValueTextBox.Enabled = false;
            ifValueTextBox.Top = 51;
            ifValueTextBox.Left = 180;
            ifValueTextBox.Width = 23;
            ifValueTextBox.Text = "00";
        }

        /*
         * Handler koji reagira na klik checkBoxeve
         * 
         * sender: checkbox koji je triggerao handler
         * e: EventArgs
         */
        private void CheckBoxChanged(object sender, EventArgs e)
        {
            // Skips events raised while Update is writing checkboxes, so a refresh from the
            // peripheral is not written back to it.
            if (!changing)
            {
                changing = true;
                byte btVal = GetValueFromCheckboxes(buttons);
                byte btIeVal = GetValueFromCheckboxes(interrupEnable);
                buttonValueTextBox.Text = btVal.ToString("X2");
                ieValueTextBox.Text = btIeVal.ToString("X2");
                // Both bytes are sent on any change, including a change in the BTIF row, which
                // leaves them as they were.
                peripheral.UpdateInput(0, btVal);
                peripheral.UpdateInput(1, btIeVal);

                if( IsSimulator() ) peripheral.Update();

                changing = false;
            }
        }
        /*
         * Konvertira vrijednost iz checkboxeva u byte vrijednost.
         * 
         * checkboxes: niz checkboxeva koje treba konvertirati
         */
        private byte GetValueFromCheckboxes(CheckBox[] checkBoxes)
        {
            byte c = 0;
            // Walks from the highest index down and shifts left before each bit, so index i ends
            // up as bit i; with boxes 0 and 2 checked the result is 0b0101 = 0x05.
            for (int i = (checkBoxes.Length)-1; i >= 0; i--)
            {
                c = (byte)(c << 1);
                if (checkBoxes[i].Checked)
                {
                    c |= 1;
                }
            }
            return c;
        }

        public override void Update()
        {
            byte btVal = (peripheral as Controlling.PushButton).Data[0];
            byte ieVal = (peripheral as Controlling.PushButton).Data[1];
            byte ifVal = (peripheral as Controlling.PushButton).Data[2];
            // Blocks CheckBoxChanged while the boxes are set, so values read from Data are not
            // written back through UpdateInput.
            changing = true;
            buttonValueTextBox.Text = btVal.ToString("X2");
            ieValueTextBox.Text = ieVal.ToString("X2");
            ifValueTextBox.Text = ifVal.ToString("X2");
            SetCheckboxValue(buttons, btVal);
            SetCheckboxValue(interrupEnable, ieVal);
            SetCheckboxValue(interrupFlag, ifVal);
            changing = false;

        }

        private void SetCheckboxValue(CheckBox[] checkBoxes, byte value)
        {
            for (int i = 0; i < checkBoxes.Length; i++)
            {
                // Reads bits least significant first: 0x0A checks boxes 1 and 3; bits above the
                // array length are dropped, so 0xF0 clears all four boxes.
                checkBoxes[i].Checked = value % 2 == 1 ? true : false;
                value >>= 1;
            }
        }

        public override void Enable()
        {
            // After base.Enable, the button boxes are again limited to the simulator, as in the
            // constructor.
            base.Enable();
            foreach (CheckBox cb in buttons)
            {
                cb.Enabled = IsSimulator();
            }
        }
    }
}
