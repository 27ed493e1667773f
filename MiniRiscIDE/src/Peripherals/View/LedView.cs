/*
 * Draws eight checkboxes and a disabled two-digit hex box in a group titled with the port's base
 * address, and keeps them in step with the Led both ways. Update writes the port byte into the
 * boxes. A user click packs the boxes into a byte and sends it with SetOutput. The changing flag
 * and Led.IsUpdating keep CheckedChanged events raised along either path from writing back again.
 */
using System;
using MiniRisc_IDE.Peripherals.Controlling;
using System.Windows.Forms;
using System.Linq;

namespace MiniRisc_IDE.Peripherals.View
{
    class LedView:PeripheralView
    {
        private CheckBox[] leds;
        private TextBox numValue;
        private bool changing;

        public LedView(Control p, Led per):
            base(p, per)
        {
            containerBox = new GroupBox();
            p.Controls.Add(containerBox);
            containerBox.Text = "LEDs (0x" + per.BaseAddress.ToString("X2") + ")";
            containerBox.Top = 235;
            containerBox.Left = 3;
            containerBox.Width = 215;
            containerBox.Height = 36;
            containerBox.Enabled = false;

            leds = new CheckBox[8];

            int i;
            for (i = 0; i < 8; i++)
            {
                leds[i] = new CheckBox();
                containerBox.Controls.Add(leds[i]);
                leds[i].Text = "";
                leds[i].Top = 15;
                // Bit i sits at x = (7 - i) * 20 + 15, so bit 7 is leftmost at 15 and bit 0 is at
                // 155, reading like a binary number.
                leds[i].Left = (7 - i) * 20 + 15;
                leds[i].Enabled = true;
                leds[i].Checked = false;
                leds[i].AutoSize = true;
                leds[i].CheckedChanged += new EventHandler(CheckBoxChanged);
            }

            numValue = new TextBox();
            containerBox.Controls.Add(numValue);
            numValue.Enabled = false;
            numValue.Top = 11;
            numValue.Left = 180;
            numValue.Width = 23;
            numValue.Text = "00";
        }

        private void CheckBoxChanged(object sender, EventArgs e)
        {
            // Skipped while this handler is already running or while the Led is refreshing, so
            // only genuine clicks send a value.
            if (!changing && !(peripheral as Led).IsUpdating())
            {
                changing = true;
                byte val = 0;
                // Shifts in from bit 7 down so that leds[i] ends up as bit i; with only leds[7]
                // and leds[0] checked the result is 0x81.
                for (int i = 7; i >= 0; i--)
                {
                    val <<= 1;
                    if (leds[i].Checked)
                    {
                        val |= 0x1;
                    }
                }
                numValue.Text = val.ToString("X2");
                (peripheral as Led).SetOutput(0, val);
                changing = false;
            }
        }

        public override void Update()
        {
            // Takes the value of the first entry in the port's Data.
            byte data = (peripheral as Led).Data.ElementAt(0).Value;
            numValue.Text = data.ToString("X2");

            int i = 0;
            while (i < 8)
            {
                // Least significant bit first: 0x05 checks leds[0] and leds[2]. The CheckedChanged
                // events this raises are ignored when they occur during Led.Update.
                leds[i].Checked = (data % 2 == 1);
                i++;
                data >>= 1;
            }
        }
    }
}
