/*
 * Builds and runs the panel for a display peripheral with a five-register dot matrix at offsets
 * 0x04–0x08 and four seven-segment digits at 0x00–0x03. Each display can be edited three ways: by
 * clicking the drawn control, by typing a two-digit hex byte, or by typing one character looked up
 * in a pattern table, and each path ends in Display.SetOutput. Update copies the Display's Data
 * back into the controls. The changing flag and Display.IsUpdating keep the handlers from writing
 * while controls are being set, and Enter commits a box by moving focus, which raises its
 * LostFocus handler.
 */
namespace MiniRisc_IDE.Peripherals.View
{
    using System;
    using System.Collections.Generic;
    using System.Media;
    using System.Windows.Forms;
    using BrameTra;
    using MiniRisc_IDE.Peripherals.Controlling;

    internal class DisplayView : PeripheralView
    {
        // matrix pattern for each character

        private Dictionary<char, byte[]> mxCharSet;
        /// <summary>
        /// One pattern byte per character for a seven-segment digit, written to a single segment
        /// register; lookups are case-sensitive, so the hex letters are listed in both cases with
        /// equal bytes.
        /// </summary>
        private Dictionary<char, byte> sgCharSet;

        /// <summary>
        /// Set while a handler is writing to the peripheral; every handler returns early while it
        /// is true, so a control change caused by that write cannot start a second write.
        /// </summary>
        private bool changing;

        // seven segment displays

        private SevenSegment[] segments;
        /// <summary>
        /// Index i of sgNumValues, sgAsciiValues and segments all belong to segment register i.
        /// </summary>
        private TextBox[] sgNumValues;
        private TextBox[] sgAsciiValues;

        // matrix display

        private DotMatrix matrix;
        /// <summary>
        /// mxNumValues[i] edits matrix register 4 + i.
        /// </summary>
        private TextBox[] mxNumValues;
        private TextBox mxAsciiValue;
        
        // container that holds all Display child views

        private Panel panel;

        /// <summary>
        /// Builds every control on one panel sized to the parent at construction time, fills both
        /// character tables, then leaves the panel disabled. Controls of index i are laid out right
        /// to left, so index 0 sits at the right edge.
        /// </summary>
        public DisplayView(Control p, Display per)
            : base(p, per)
        {
            panel = new Panel();
            parent.Controls.Add(panel);
            panel.Parent = parent;
            panel.Left = 0;
            panel.Top = 0;
            panel.Width = parent.Width;
            panel.Height = parent.Height;

            // create matrix display

            matrix = new DotMatrix();
            panel.Controls.Add(matrix);
            matrix.Top = 8;
            matrix.Left = 13;

            // register event handler

            matrix.AddValueChangedHandler(MatrixChanged);

            // create matrix number input text boxes

            mxNumValues = new TextBox[5];

            for (int i = 0; i < 5; i++)
            {
                mxNumValues[i] = new TextBox();
                panel.Controls.Add(mxNumValues[i]);

                mxNumValues[i].Text = "00";
                // Box i sits right to left: i = 0 at Left 87, i = 4 at Left 11, so the leftmost
                // box edits register 8.
                mxNumValues[i].Left = ((4 - i) * 19) + 11;
                mxNumValues[i].Top = 137;
                mxNumValues[i].Width = 19;
                mxNumValues[i].MaxLength = 2;
                mxNumValues[i].AcceptsReturn = true;
                
                // Tab order runs left to right: the leftmost box (i = 4) gets 0. Matrix number
                // boxes take 0–4, segment number boxes 5–8, the matrix character box 9 and the
                // segment character boxes 10–13.
                mxNumValues[i].TabIndex = 4 - i; 
                // The Tag is the register offset 4 + i that TextBoxLostFocus writes; it is stored
                // as an int and read back with an int cast.
                mxNumValues[i].Tag = 4 + i;

                // register event handlers

                mxNumValues[i].LostFocus += new EventHandler(TextBoxLostFocus);
                // Enter moves focus on, and the LostFocus that follows is where the value is
                // committed.
                mxNumValues[i].KeyDown += new KeyEventHandler(TextBoxEnter);
            }

            // create matrix ascii input text box

            mxAsciiValue = new TextBox();
            panel.Controls.Add(mxAsciiValue);

            // Starts empty; an empty box is ignored on LostFocus, so leaving it untouched writes
            // nothing.
            mxAsciiValue.Text = string.Empty;
            mxAsciiValue.Left = 49;
            mxAsciiValue.Top = 162;
            mxAsciiValue.Width = 19;
            mxAsciiValue.MaxLength = 1;
            mxAsciiValue.AcceptsReturn = true;

            mxAsciiValue.TabIndex = 9;
            
            // register event handlers

            mxAsciiValue.LostFocus += new EventHandler(MxAsciiTextBoxLostFocus);
            mxAsciiValue.KeyDown += new KeyEventHandler(TextBoxEnter);

            // create seven segment displays

            segments = new SevenSegment[4];

            for (int i = 0; i < 4; i++)
            {
                segments[i] = new SevenSegment();
                panel.Controls.Add(segments[i]);

                // The Tag is the register index that SegmentChanged writes, 0 for the rightmost
                // digit.
                segments[i].Tag = i;
                segments[i].Top = 3;
                // Digit 3 is leftmost at Left 114 and digit 0 rightmost at 384.
                segments[i].Left = ((3 - i) * 90) + 114;

                // register event handlers

                segments[i].AddValueChangedHandler(SegmentChanged);
            }

            // create segment number input text boxes

            sgNumValues = new TextBox[4];
            sgAsciiValues = new TextBox[4];

            for (int i = 0; i < 4; i++)
            {
                sgNumValues[i] = new TextBox();
                panel.Controls.Add(sgNumValues[i]);

                sgNumValues[i].Text = "00";
                sgNumValues[i].Left = ((3 - i) * 90) + 141;
                sgNumValues[i].Top = 137;
                sgNumValues[i].Width = 22;
                sgNumValues[i].MaxLength = 2;
                sgNumValues[i].AcceptsReturn = true;

                sgNumValues[i].TabIndex = 8 - i;
                // Tag i is both the register offset for TextBoxLostFocus and, on the character box
                // below, the digit index for SgAsciiTextBoxLostFocus.
                sgNumValues[i].Tag = i;

                // register event handlers

                sgNumValues[i].LostFocus += new EventHandler(TextBoxLostFocus);
                sgNumValues[i].KeyDown += new KeyEventHandler(TextBoxEnter);

                // create segment ascii input text boxes

                sgAsciiValues[i] = new TextBox();
                panel.Controls.Add(sgAsciiValues[i]);

                sgAsciiValues[i].Text = string.Empty;
                sgAsciiValues[i].Left = ((3 - i) * 90) + 141;
                sgAsciiValues[i].Top = 162;
                sgAsciiValues[i].Width = 22;
                sgAsciiValues[i].MaxLength = 1;
                sgAsciiValues[i].AcceptsReturn = true;

                sgAsciiValues[i].TabIndex = 13 - i;
                sgAsciiValues[i].Tag = i;

                // register event handlers

                sgAsciiValues[i].LostFocus += new EventHandler(SgAsciiTextBoxLostFocus);
                sgAsciiValues[i].KeyDown += new KeyEventHandler(TextBoxEnter);
            }

            // create dictionary of matrix ascii characters

            mxCharSet = new Dictionary<char, byte[]>();

            // Each entry holds five bytes, one per matrix register, for upper-case letters,
            // lower-case letters and digits; a character not listed is refused with a beep.
            mxCharSet.Add('A', new byte[] { 0x7E, 0x11, 0x11, 0x11, 0x7E });
            mxCharSet.Add('B', new byte[] { 0x7F, 0x49, 0x49, 0x49, 0x36 });
            mxCharSet.Add('C', new byte[] { 0x3E, 0x41, 0x41, 0x41, 0x22 });
            mxCharSet.Add('D', new byte[] { 0x7F, 0x41, 0x41, 0x41, 0x3E });
            mxCharSet.Add('E', new byte[] { 0x7F, 0x49, 0x49, 0x49, 0x41 });
            mxCharSet.Add('F', new byte[] { 0x7F, 0x09, 0x09, 0x09, 0x01 });
            mxCharSet.Add('G', new byte[] { 0x3E, 0x41, 0x41, 0x51, 0x32 });
            mxCharSet.Add('H', new byte[] { 0x7F, 0x08, 0x08, 0x08, 0x7F });
            mxCharSet.Add('I', new byte[] { 0x00, 0x41, 0x7F, 0x41, 0x00 });
            mxCharSet.Add('J', new byte[] { 0x30, 0x40, 0x40, 0x40, 0x3F });
            mxCharSet.Add('K', new byte[] { 0x7F, 0x08, 0x14, 0x22, 0x41 });
            mxCharSet.Add('L', new byte[] { 0x7F, 0x40, 0x40, 0x40, 0x40 });
            mxCharSet.Add('M', new byte[] { 0x7F, 0x02, 0x04, 0x02, 0x7F });
            mxCharSet.Add('N', new byte[] { 0x7F, 0x04, 0x08, 0x10, 0x7F });
            mxCharSet.Add('O', new byte[] { 0x3E, 0x41, 0x41, 0x41, 0x3E });
            mxCharSet.Add('P', new byte[] { 0x7F, 0x09, 0x09, 0x09, 0x06 });
            mxCharSet.Add('Q', new byte[] { 0x3E, 0x41, 0x51, 0x61, 0x7E });
            mxCharSet.Add('R', new byte[] { 0x7F, 0x09, 0x19, 0x29, 0x46 });
            mxCharSet.Add('S', new byte[] { 0x26, 0x49, 0x49, 0x49, 0x32 });
            mxCharSet.Add('T', new byte[] { 0x01, 0x01, 0x7F, 0x01, 0x01 });
            mxCharSet.Add('U', new byte[] { 0x3F, 0x40, 0x40, 0x40, 0x3F });
            mxCharSet.Add('V', new byte[] { 0x1F, 0x20, 0x40, 0x20, 0x1F });
            mxCharSet.Add('W', new byte[] { 0x7F, 0x20, 0x10, 0x20, 0x7F });
            mxCharSet.Add('X', new byte[] { 0x63, 0x14, 0x08, 0x14, 0x63 });
            mxCharSet.Add('Y', new byte[] { 0x07, 0x08, 0x70, 0x08, 0x07 });
            mxCharSet.Add('Z', new byte[] { 0x61, 0x51, 0x49, 0x45, 0x43 });

            mxCharSet.Add('a', new byte[] { 0x20, 0x54, 0x54, 0x54, 0x78 });
            mxCharSet.Add('b', new byte[] { 0x7F, 0x50, 0x48, 0x48, 0x30 });
            mxCharSet.Add('c', new byte[] { 0x38, 0x44, 0x44, 0x44, 0x20 });
            mxCharSet.Add('d', new byte[] { 0x30, 0x48, 0x48, 0x50, 0x7F });
            mxCharSet.Add('e', new byte[] { 0x38, 0x54, 0x54, 0x54, 0x18 });
            mxCharSet.Add('f', new byte[] { 0x10, 0x7E, 0x11, 0x01, 0x02 });
            mxCharSet.Add('g', new byte[] { 0x0C, 0x52, 0x52, 0x52, 0x3E });
            mxCharSet.Add('h', new byte[] { 0x7F, 0x08, 0x04, 0x04, 0x78 });
            mxCharSet.Add('i', new byte[] { 0x00, 0x48, 0x7A, 0x40, 0x00 });
            mxCharSet.Add('j', new byte[] { 0x20, 0x40, 0x44, 0x3D, 0x00 });
            mxCharSet.Add('k', new byte[] { 0x7F, 0x10, 0x28, 0x44, 0x00 });
            mxCharSet.Add('l', new byte[] { 0x00, 0x41, 0x7F, 0x40, 0x00 });
            mxCharSet.Add('m', new byte[] { 0x7C, 0x04, 0x18, 0x04, 0x78 });
            mxCharSet.Add('n', new byte[] { 0x7C, 0x08, 0x04, 0x04, 0x78 });
            mxCharSet.Add('o', new byte[] { 0x38, 0x44, 0x44, 0x44, 0x38 });
            mxCharSet.Add('p', new byte[] { 0x7C, 0x14, 0x14, 0x14, 0x08 });
            mxCharSet.Add('q', new byte[] { 0x08, 0x14, 0x14, 0x18, 0x7C });
            mxCharSet.Add('r', new byte[] { 0x7C, 0x08, 0x04, 0x04, 0x08 });
            mxCharSet.Add('s', new byte[] { 0x48, 0x54, 0x54, 0x54, 0x20 });
            mxCharSet.Add('t', new byte[] { 0x04, 0x3F, 0x44, 0x40, 0x20 });
            mxCharSet.Add('u', new byte[] { 0x3C, 0x40, 0x40, 0x20, 0x7C });
            mxCharSet.Add('v', new byte[] { 0x1C, 0x20, 0x40, 0x20, 0x1C });
            mxCharSet.Add('w', new byte[] { 0x3C, 0x40, 0x30, 0x40, 0x3C });
            mxCharSet.Add('x', new byte[] { 0x44, 0x28, 0x10, 0x28, 0x44 });
            mxCharSet.Add('y', new byte[] { 0x0C, 0x50, 0x50, 0x50, 0x3C });
            mxCharSet.Add('z', new byte[] { 0x44, 0x64, 0x54, 0x4C, 0x44 });

            mxCharSet.Add('0', new byte[] { 0x3E, 0x45, 0x49, 0x51, 0x3E });
            mxCharSet.Add('1', new byte[] { 0x00, 0x42, 0x7F, 0x40, 0x00 });
            mxCharSet.Add('2', new byte[] { 0x42, 0x61, 0x51, 0x49, 0x46 });
            mxCharSet.Add('3', new byte[] { 0x21, 0x41, 0x45, 0x4B, 0x31 });
            mxCharSet.Add('4', new byte[] { 0x18, 0x14, 0x12, 0x7F, 0x10 });
            mxCharSet.Add('5', new byte[] { 0x27, 0x45, 0x45, 0x45, 0x39 });
            mxCharSet.Add('6', new byte[] { 0x3C, 0x4A, 0x49, 0x49, 0x30 });
            mxCharSet.Add('7', new byte[] { 0x01, 0x71, 0x09, 0x05, 0x03 });
            mxCharSet.Add('8', new byte[] { 0x36, 0x49, 0x49, 0x49, 0x36 });
            mxCharSet.Add('9', new byte[] { 0x06, 0x49, 0x49, 0x49, 0x3E });

            // create dictionary of segment ascii characters

            sgCharSet = new Dictionary<char, byte>();

            // Digits and hex letters only; any other character typed in a segment character box is
            // refused.
            sgCharSet.Add('0', 0x3F);
            sgCharSet.Add('1', 0x06);
            sgCharSet.Add('2', 0x5B);
            sgCharSet.Add('3', 0x4F);
            sgCharSet.Add('4', 0x66);
            sgCharSet.Add('5', 0x6D);
            sgCharSet.Add('6', 0x7D);
            sgCharSet.Add('7', 0x07);
            sgCharSet.Add('8', 0x7F);
            sgCharSet.Add('9', 0x6F);

            sgCharSet.Add('a', 0x77);
            sgCharSet.Add('b', 0x7C);
            sgCharSet.Add('c', 0x39);
            sgCharSet.Add('d', 0x5E);
            sgCharSet.Add('e', 0x79);
            sgCharSet.Add('f', 0x71);

            sgCharSet.Add('A', 0x77);
            sgCharSet.Add('B', 0x7C);
            sgCharSet.Add('C', 0x39);
            sgCharSet.Add('D', 0x5E);
            sgCharSet.Add('E', 0x79);
            sgCharSet.Add('F', 0x71);      

            // Controls stay unusable until the owner calls Enable.
            Disable();
        }

        /// <summary>
        /// Shared KeyDown handler. Return marks the key handled and moves to the next tab stop on
        /// the panel, wrapping from TabIndex 13 back to 0; other keys are left to the box.
        /// </summary>
        private void TextBoxEnter(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;

            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Enter)
            {
                e.Handled = true;

                panel.SelectNextControl(tb, true, true, false, true);
            }
        }

        /// <summary>
        /// Commits the matrix character box: an empty box does nothing, a listed character has its
        /// five-byte pattern sent to the matrix registers, and an unlisted one clears the box and
        /// beeps. Only the first character is used.
        /// </summary>
        private void MxAsciiTextBoxLostFocus(object sender, EventArgs e)
        {
            if (!changing && !((peripheral as Display).IsUpdating()))
            {
                if (mxAsciiValue.Text == string.Empty)
                {
                    // Returns before changing is set, so nothing is written and the flag is
                    // untouched.
                    return;
                }

                changing = true;

                char c = mxAsciiValue.Text[0];

                if (mxCharSet.ContainsKey(c))
                {
                    byte[] pattern = mxCharSet[c];

                    for (int j = 0; j < 5; j++)
                    {
                        (peripheral as Display).SetOutput(new byte[] { 0x08, 0x07, 0x06, 0x05, 0x04 }, pattern);
                    }
                }
                else
                {
                    // The registers keep their values; only the box is cleared.
                    mxAsciiValue.Text = string.Empty;
                    SystemSounds.Beep.Play();
                }

                changing = false;
            }
        }

        /// <summary>
        /// Same flow for one seven-segment digit: the sender's Tag picks register 0–3 and the
        /// character's single pattern byte is written there, so typing 'A' or 'a' in the box tagged
        /// 2 writes the same byte to register 2.
        /// </summary>
        private void SgAsciiTextBoxLostFocus(object sender, EventArgs e)
        {
            if (!changing && !((peripheral as Display).IsUpdating()))
            {
                TextBox tb = sender as TextBox;
                // The Tag was stored as an int in the constructor, so the unboxing cast holds.
                int disp = (int)tb.Tag;

                if (tb.Text == string.Empty)
                {
                    return;
                }

                changing = true;

                char c = tb.Text[0];

                if (sgCharSet.ContainsKey(c))
                {
                    byte pattern = sgCharSet[c];

                    (peripheral as Display).SetOutput((byte)disp, pattern);
                }
                else
                {
                    tb.Text = string.Empty;
                    SystemSounds.Beep.Play();
                }

                changing = false;
            }
        }

        /// <summary>
        /// Commits a two-digit hex box for either display; the Tag is the register offset, 0–3 for
        /// digits or 4–8 for matrix bytes. Text is parsed as hex, so '3f' and '3F' both give 63 and
        /// that byte is written.
        /// </summary>
        private void TextBoxLostFocus(object sender, EventArgs e)
        {
            if (!changing && !((peripheral as Display).IsUpdating()))
            {
                changing = true;

                TextBox tb = sender as TextBox;
                int ofset = (int)tb.Tag;

                int number;
                // HexNumber allows no prefix or sign, so '0x' or an empty box fails the parse and
                // takes the refusal branch.
                bool valid = int.TryParse(tb.Text, System.Globalization.NumberStyles.HexNumber, null, out number);

                // The range test bounds the later cast to byte to 0–255.
                if (!valid || (number < 0) || (number > 255))
                {
                    SystemSounds.Beep.Play();
                    // The box is restored from the register's current value as two hex digits,
                    // e.g. a register holding 10 shows '0A'.
                    tb.Text = (peripheral as Display).Data[(byte)ofset].ToString("X2");
                }
                else
                {
                    (peripheral as Display).SetOutput((byte)ofset, (byte)number);
                }

                changing = false;
            }    
        }

        /// <summary>
        /// Called when a seven-segment control reports a new pattern; its Tag gives the register
        /// 0–3 that receives the byte unchanged.
        /// </summary>
        private void SegmentChanged(object sender, byte value)
        {
            if (!changing && !((peripheral as Display).IsUpdating()))
            {
                changing = true;

                SevenSegment sevseg = sender as SevenSegment;
                int disp = (int)sevseg.Tag;

                (peripheral as Display).SetOutput((byte)disp, value);

                changing = false;
            }
        }

        /// <summary>
        /// Called when the matrix control reports a new five-byte pattern, which is sent with the
        /// offsets 0x04 through 0x08 in that order.
        /// </summary>
        private void MatrixChanged(object sender, byte[] value)
        {
            if (!changing && !((peripheral as Display).IsUpdating()))
            {
                changing = true;

                (peripheral as Display).SetOutput(new byte[] { 0x04, 0x05, 0x06, 0x07, 0x08 }, value);

                changing = false;
            }
        }

        /// <summary>
        /// Copies Data into the controls: registers 0x04–0x08 into the matrix and its hex boxes,
        /// 0x00–0x03 into the digits and theirs, and clears every character box, since a typed
        /// character may no longer match the registers. If setting Pattern raises a control's
        /// change handler, that handler writes only when neither changing nor Display.IsUpdating is
        /// set.
        /// </summary>
        public override void Update()
        { 
            Display disp = peripheral as Display;

            byte[] mxReg = new byte[5];
            byte[] sgReg = new byte[4];

            for (byte i = 0; i < 5; i++)
            {
                // mxReg[i] comes from register 4 + i, matching the Tag of mxNumValues[i].
                mxReg[i] = disp.Data[(byte)(0x04 + i)];
                mxNumValues[i].Text = mxReg[i].ToString("X2");
            }

            mxAsciiValue.Text = string.Empty;
            // The matrix receives all five bytes as one array, register 0x04 first.
            matrix.Pattern = mxReg;

            for (byte i = 0; i < 4; i++)
            {
                sgReg[i] = disp.Data[i];
                sgNumValues[i].Text = sgReg[i].ToString("X2");
                segments[i].Pattern = sgReg[i];
                sgAsciiValues[i].Text = string.Empty;
            }
        }

        /// <summary>
        /// Enabling or disabling the panel covers every child control at once.
        /// </summary>
        public override void Enable()
        {
            panel.Enabled = true;
        }

        public override void Disable()
        {
            panel.Enabled = false;
        }
    }
}
