/*
 * Draws the switch panel: eight checkboxes for one byte plus a read-only hex text box. In the
 * simulator, clicks are packed into a byte and written to the peripheral at offset 0. Update
 * unpacks the Value of the peripheral's first Data element into the boxes, and the changing flag
 * keeps that refresh from being sent back.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace MiniRisc_IDE.Peripherals.View
{
    class SwitchView : PeripheralView
    {
        private CheckBox[] switches;
        private TextBox numValue;
        private Boolean changing;

        public SwitchView(Control p, Peripherals.Controlling.InputPeripheral per)
            : base(p, per)
        {
            containerBox = new GroupBox();
            p.Controls.Add(containerBox);
            containerBox.Text = "Switches (0x" + per.BaseAddress.ToString("X2") + ")";;
            containerBox.Top = 272;
            containerBox.Left = 3;
            containerBox.Width = 215;
            containerBox.Height = 36;
            containerBox.Enabled = false;
            switches = new CheckBox[8];
            for (int i = 0; i < 8; i++)
            {
                switches[i] = new CheckBox();
                containerBox.Controls.Add(switches[i]);
                switches[i].Text = "";
                switches[i].Top = 15;
                // Switch i sits at Left = (7 - i) * 20 + 15, so bit 0 is rightmost at 155 and bit
                // 7 is leftmost at 15.
                switches[i].Left = ((7-i) * 20) + 15;
                switches[i].Enabled = IsSimulator();
                switches[i].Checked = false;
                switches[i].AutoSize = true;
                switches[i].CheckedChanged += CheckBoxChanged;
            }
            numValue = new TextBox();
            containerBox.Controls.Add(numValue);
            numValue.Enabled = false;
            numValue.Top = 11;
            numValue.Left = 180;
            numValue.Width = 23;
            numValue.Text = "00";
        }

        /*
         * Handle-a sve checkboxeve.
         * 
         * sender: checkbox koji je trigerao handler
         * e: EventArgs
         */
        private void CheckBoxChanged(object sender, EventArgs e)
        {
            if (!changing)
            {
                changing = true;
                byte c = 0;
                // Builds the byte from switch 7 down to switch 0, shifting before each bit, so
                // switch i becomes bit i; with switches 0 and 7 on the result is 0x81.
                for (int i = 7; i>=0;i--)
                {
                    c = (byte)(c << 1);
                    if (switches[i].Checked)
                    {
                        c |= 1;
                    }
                }
                numValue.Text = c.ToString("X2");
                peripheral.UpdateInput(0, c);
                changing = false;
            }
        }

        public override void Update()
        {
            // Reads the Value of the first Data element and spreads it over the boxes least
            // significant bit first, so 0x81 checks switches 0 and 7.
            byte v = ((peripheral as Controlling.Switch).Data).ElementAt(0).Value;
            changing = true;
            numValue.Text = v.ToString("X2");
            for (int i = 0; i < 8; i++)
            {
                switches[i].Checked = v % 2 == 1 ? true : false;
                v >>= 1;
            }
            changing = false;
        }

        public override void Enable()
        {
            base.Enable();
            // Applies the simulator-only rule again after base.Enable.
            foreach (CheckBox cb in switches)
            {
                cb.Enabled = IsSimulator();
            }
        }
    }
}
