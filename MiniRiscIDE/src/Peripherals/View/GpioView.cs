/*
 * Draws a GPIO block as three rows of check boxes, one box per bit, for the output (DO), input
 * (DI) and direction (DR) registers, each row ending in a read-only hex box. Any box change
 * rebuilds all three bytes from the rows and writes them to the Gpio, while Update does the
 * reverse from Gpio.Data. DO and DR bits can be clicked only where dirMask has a bit set, and DI
 * boxes follow IsSimulator().
 */
namespace MiniRisc_IDE.Peripherals.View
{
    using System.Windows.Forms;
    using MiniRisc_IDE.Peripherals.Controlling;

    internal class GpioView : PeripheralView
    {
        /// <summary>
        /// port, pin and dir each hold pinNum boxes, index i standing for bit i of the output,
        /// input and direction registers.
        /// </summary>
        private CheckBox[] port;
        private CheckBox[] pin;
        private CheckBox[] dir;

        private TextBox portNumValue;
        private TextBox pinNumValue;
        private TextBox dirNumValue;

        /// <summary>
        /// Set while CheckBoxChanged writes, so box changes it causes cannot start a nested write.
        /// </summary>
        private bool changing;

        public GpioView(Control p, Gpio per, string id, int xOfset, int yOfset, int pinNum, int dirMask)
            : base(p, per)
        {
            // containerBox starts disabled; its title shows the id and base address in hex, e.g.
            // 'GPIO A (0x80)' for id A at 0x80.
            containerBox = new GroupBox();
            p.Controls.Add(containerBox);

            containerBox.Text = "GPIO " + id + " (0x" + per.BaseAddress.ToString("X2") + ")";
            containerBox.Left = xOfset;
            containerBox.Top = yOfset;
            // Width grows 16 pixels per pin plus room for the label and hex box, so 8 pins give
            // 210.
            containerBox.Width = (16 * pinNum) + 82;
            containerBox.Height = 76;
            containerBox.Enabled = false;

            // port pins

            port = new CheckBox[pinNum];

            Label outLabel = new Label();
            outLabel.Text = "DO";
            outLabel.Top = 15;
            outLabel.Left = 5;
            outLabel.AutoSize = true;
            containerBox.Controls.Add(outLabel);

            for (int i = 0; i < port.Length; i++)
            {
                port[i] = new CheckBox();
                containerBox.Controls.Add(port[i]);

                port[i].Text = string.Empty;
                port[i].Top = 15;
                // Bit i is placed right to left: with 8 pins bit 0 is at Left 156 and bit 7 at 44,
                // so the row reads as a binary number.
                port[i].Left = ((pinNum - 1 - i) * 16) + 44;
                // Only bits set in dirMask can be clicked, e.g. dirMask 0x0F enables bits 0–3 and
                // locks bits 4–7.
                port[i].Enabled = ((dirMask & (1 << i)) != 0);
                port[i].Checked = false;
                port[i].AutoSize = true;

                // register event handler

                port[i].CheckedChanged += new System.EventHandler(CheckBoxChanged);
            }

            portNumValue = new TextBox();
            containerBox.Controls.Add(portNumValue);
            // The hex boxes are display only; their values change through the check boxes or
            // Update.
            portNumValue.Enabled = false;
            portNumValue.Top = 11;
            // Placed just right of the last check box: 52 + 16 × pinNum, which is 180 for 8 pins.
            portNumValue.Left = 52 + (pinNum * 16);
            portNumValue.Width = 23;
            portNumValue.Text = "00";

            // input pins

            pin = new CheckBox[pinNum];

            Label inLabel = new Label();
            inLabel.Text = "DI";
            inLabel.Top = 35;
            inLabel.Left = 5;
            inLabel.AutoSize = true;
            containerBox.Controls.Add(inLabel);

            for (int i = 0; i < pin.Length; i++)
            {
                pin[i] = new CheckBox();
                containerBox.Controls.Add(pin[i]);

                pin[i].Text = string.Empty;
                pin[i].Top = 35;
                pin[i].Left = ((pinNum - 1 - i) * 16) + 44;
                // Input bits can be clicked only when IsSimulator() returns true; Enable applies
                // the same rule again.
                pin[i].Enabled = IsSimulator();
                pin[i].Checked = false;
                pin[i].AutoSize = true;

                // register event handler

                pin[i].CheckedChanged += new System.EventHandler(CheckBoxChanged);
            }

            pinNumValue = new TextBox();
            containerBox.Controls.Add(pinNumValue);
            pinNumValue.Enabled = false;
            pinNumValue.Top = 31;
            pinNumValue.Left = 52 + (pinNum * 16);
            pinNumValue.Width = 23;
            pinNumValue.Text = "00";

            // dir pins

            dir = new CheckBox[pinNum];

            Label directionLabel = new Label();
            directionLabel.Text = "DR";
            directionLabel.Top = 55;
            directionLabel.Left = 5;
            directionLabel.AutoSize = true;
            containerBox.Controls.Add(directionLabel);

            for (int i = 0; i < dir.Length; i++)
            {
                dir[i] = new CheckBox();
                containerBox.Controls.Add(dir[i]);

                dir[i].Text = string.Empty;
                dir[i].Top = 55;
                dir[i].Left = ((pinNum - 1 - i) * 16) + 44;
                // Direction bits use the same dirMask as the output bits, so a bit is editable or
                // locked in both rows together.
                dir[i].Enabled = ((dirMask & (1 << i)) != 0);
                dir[i].Checked = false;
                dir[i].AutoSize = true;

                // register event handler

                dir[i].CheckedChanged += new System.EventHandler(CheckBoxChanged);
            }

            dirNumValue = new TextBox();
            containerBox.Controls.Add(dirNumValue);
            dirNumValue.Enabled = false;
            dirNumValue.Top = 51;
            dirNumValue.Left = 52 + (pinNum * 16);
            dirNumValue.Width = 23;
            dirNumValue.Text = "00";
        }

        /// <summary>
        /// Shared by every check box. Rather than changing one bit, it rebuilds all three bytes
        /// from the full rows, so the registers match what is shown; e.g. port boxes 0 and 2
        /// checked give 0x05 and the DO box shows '05'.
        /// </summary>
        private void CheckBoxChanged(object sender, System.EventArgs e)
        {
            if (!changing && !((peripheral as Gpio).IsUpdating()))
            {
                changing = true;

                byte portValue = 0;
                byte pinValue = 0;
                byte dirValue = 0;

                for (int i = 0; i < port.Length; i++)
                {
                    if (port[i].Checked)
                    {
                        // Bits with i of 8 or more fall outside the byte after the cast and add
                        // nothing.
                        portValue |= (byte)(1 << i);
                    }
                }

                for (int i = 0; i < pin.Length; i++)
                {
                    if (pin[i].Checked)
                    {
                        pinValue |= (byte)(1 << i);
                    }
                }

                for (int i = 0; i < dir.Length; i++)
                {
                    if (dir[i].Checked)
                    {
                        dirValue |= (byte)(1 << i);
                    }
                }

                portNumValue.Text = portValue.ToString("X2");
                pinNumValue.Text = pinValue.ToString("X2");
                dirNumValue.Text = dirValue.ToString("X2");

                (peripheral as Gpio).SetOutput(0x00, portValue);
                // The input byte goes through UpdateInput at offset 0x01 rather than SetOutput,
                // between the output (0x00) and direction (0x02) writes.
                peripheral.UpdateInput(0x01, pinValue);
                (peripheral as Gpio).SetOutput(0x02, dirValue);

                changing = false;
            }
        }

        /// <summary>
        /// Reverse of CheckBoxChanged: reads offsets 0x00, 0x01 and 0x02 from Gpio.Data into the
        /// hex boxes and sets box i from bit i. Setting Checked here raises CheckBoxChanged, which
        /// ignores it only while Gpio.IsUpdating is true.
        /// </summary>
        public override void Update()
        {        
            Gpio gpio = peripheral as Gpio;
            // These locals shadow the fields port, pin and dir, which are reached through this
            // below.
            byte port = gpio.Data[0x00];
            byte pin = gpio.Data[0x01];
            byte dir = gpio.Data[0x02];

            portNumValue.Text = port.ToString("X2");
            pinNumValue.Text = pin.ToString("X2");
            dirNumValue.Text = dir.ToString("X2");

            // port.Length serves all three rows because each row was built with pinNum boxes.
            for (int i = 0; i < this.port.Length; i++)
            {
                this.port[i].Checked = ((port & (1 << i)) != 0);
                this.pin[i].Checked = ((pin & (1 << i)) != 0);
                this.dir[i].Checked = ((dir & (1 << i)) != 0);
            }
        }

        /// <summary>
        /// After base.Enable, the input boxes are set again from IsSimulator(), so they stay locked
        /// when it returns false.
        /// </summary>
        public override void Enable()
        {
            base.Enable();

            foreach (CheckBox chb in pin)
            {
                chb.Enabled = IsSimulator();
            }
        }
    }
}
