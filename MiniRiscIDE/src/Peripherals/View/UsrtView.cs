/*
 * Builds a serial terminal panel around a supplied TextBox and connects it to a Usrt peripheral.
 * The constructor stacks its controls from top to bottom in the parent panel, advancing a running
 * Y offset, and wires their events. Outgoing data reaches Usrt.Send by three paths: key presses in
 * the terminal, a hex byte typed into a small box, and the contents of a chosen text file.
 * Incoming bytes arrive through Update(byte[]), which shows them as ASCII text or as hex and,
 * while logging is on, writes them to the StreamWriter held in output. That writer is closed when
 * logging is unticked or the terminal is disposed.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Media;
using MiniRisc_IDE.Peripherals.Controlling;
using System.IO;

namespace MiniRisc_IDE.Peripherals.View
{
    /// <summary>
    /// Pogled za communicator.
    /// </summary>
    class UsrtView : PeripheralView
    {
        #region Fields
        //Polja za komunicator
        private TextBox terminal;
        private CheckBox echoCheckBox;
        private RadioButton textButton, binaryButton;
        private TextBox byteBox;
        private Button sendByte, sendFile;
        private CheckBox logToFile;
        private Button clearContents;

        /// <summary>
        /// Non-null only while logging is active: opened by the log checkbox handler, then closed
        /// and set back to null on untick or terminal disposal.
        /// </summary>
        private TextWriter output;
        /// <summary>
        /// Holds a reader only during a file send, and it is closed as soon as the whole file has
        /// been read.
        /// </summary>
        private TextReader input;

        #endregion

        #region Constructors
        public UsrtView(Control p, Usrt per, Control tb)
            : base(p, per)
        {
            // tb must be a TextBox, because the as cast yields null for any other control and
            // subscribing to its events would then throw.
            terminal = tb as TextBox;
            terminal.KeyPress += new KeyPressEventHandler(TerminalKeyPress);
            terminal.Disposed += new EventHandler(TerminalDisposed);

            // The parent from the base class must be a Panel, since every control below is added
            // to its Controls collection.
            Panel parent = this.parent as Panel;

            // Running top edge for the next control, increased by each control's height plus a
            // gap; with a 24-pixel echo checkbox, the text radio button starts at 2 + 24 + 4 = 30.
            int locationY = 2;

            #region Echo checkbox
            echoCheckBox = new CheckBox();
            parent.Controls.Add(echoCheckBox);
            echoCheckBox.Parent = parent;
            echoCheckBox.Checked = false;
            echoCheckBox.Text = "Echo";
            echoCheckBox.Left = 3;
            echoCheckBox.Top = locationY;
            echoCheckBox.AutoSize = true;
            locationY += echoCheckBox.Height + 4;
            #endregion

            #region Text radiobutton
            textButton = new RadioButton();
            parent.Controls.Add(textButton);
            textButton.Parent = parent;
            textButton.Checked = true;
            textButton.Text = "Text";
            textButton.Left = 3;
            textButton.Top = locationY;
            textButton.AutoSize = true;
            // Only textButton subscribes, yet both radio buttons share one parent, so picking
            // either mode flips textButton's Checked state and clears the terminal, keeping text
            // and hex output from mixing.
            textButton.CheckedChanged += new EventHandler(EncodingStyleChanged);
            locationY += textButton.Height;
            #endregion

            #region Binary radiobutton
            binaryButton = new RadioButton();
            parent.Controls.Add(binaryButton);
            binaryButton.Parent = parent;
            binaryButton.Checked = false;
            binaryButton.Text = "Binary";
            binaryButton.Left = 3;
            binaryButton.Top = locationY;
            binaryButton.AutoSize = true;
            locationY += binaryButton.Height + 4;
            #endregion

            #region Byte Send Textbox
            byteBox = new TextBox();
            parent.Controls.Add(byteBox);
            byteBox.Parent = parent;
            byteBox.Text = "00";
            byteBox.Left = 3;
            // locationY is not advanced after the box, so the send button at Left 28 shares its
            // row, with the box 2 pixels lower.
            byteBox.Top = locationY+2;
            byteBox.Width = 22;
            byteBox.AcceptsReturn = true;
            // Pressing Enter in the box sends the byte just as clicking the button does.
            byteBox.KeyDown += new KeyEventHandler(TextBoxEnter);
            #endregion

            #region Send Byte button
            sendByte = new Button();
            parent.Controls.Add(sendByte);
            sendByte.Parent = parent;
            sendByte.Text = "Send byte";
            sendByte.Left = 28;
            sendByte.Top = locationY;
            sendByte.Width = 70;
            sendByte.Click += new EventHandler(SendByteClickedHandler);
            locationY += sendByte.Height + 2;
            #endregion

            #region Send File button
            sendFile = new Button();
            parent.Controls.Add(sendFile);
            sendFile.Parent = parent;
            sendFile.Text = "Send file...";
            sendFile.Left = 2;
            sendFile.Top = locationY;
            sendFile.Width = 96;
            sendFile.Click += new EventHandler(SendFileClickedHandler);
            locationY += sendFile.Height + 4;
            #endregion

            #region Log to file button
            logToFile = new CheckBox();
            parent.Controls.Add(logToFile);
            logToFile.Parent = parent;
            logToFile.Checked = false;
            logToFile.Text = "Log to file...";
            logToFile.Left = 3;
            logToFile.Top = locationY;
            logToFile.AutoSize = true;
            logToFile.CheckedChanged += new EventHandler(LogToFileCheckedChangedHandler);
            locationY += logToFile.Height + 4;
            #endregion

            #region  Clear Contents button
            clearContents = new Button();
            parent.Controls.Add(clearContents);
            clearContents.Parent = parent;
            clearContents.Text = "Clear terminal";
            clearContents.Left = 2;
            clearContents.Top = locationY;
            clearContents.Width = 96;
            clearContents.Click += new EventHandler(ClearClickedHandler);
            #endregion
        }
        #endregion

        #region Delegates

        /// <summary>
        /// Matches AppendText so the call can be marshalled to the UI thread through
        /// Control.Invoke.
        /// </summary>
        private delegate void AppendTextCallback(TextBox textbox, String text);
        #endregion

        #region Methods
        /// <summary>
        /// Text mode decodes the bytes as ASCII; binary mode writes each byte as two uppercase hex
        /// digits with no separator, so {0x0A, 0xFF} shows as "0AFF". Display goes through
        /// AppendText, which can be called from a thread other than the UI thread.
        /// </summary>
        public void Update(byte[] received)
        {
            if (textButton.Checked)
            {
                AppendText(terminal, Encoding.ASCII.GetString(received));
            }
            else
            {
                for (int i = 0; i < received.Length; ++i)
                {
                    AppendText(terminal, received[i].ToString("X2"));
                }
            }

            // The log always receives the ASCII decoding, whatever the display mode, and only
            // while a writer is open and the box is ticked.
            if (output != null && logToFile.Checked)
            {
                output.Write(Encoding.ASCII.GetString(received));
            }
        }

        /// <summary>
        /// Each typed character is sent at once; setting Handled stops the TextBox inserting it, so
        /// with echo off the terminal shows only what comes back through Update.
        /// </summary>
        private void TerminalKeyPress(object sender, KeyPressEventArgs e)
        {
            char chr = e.KeyChar;
            (peripheral as Usrt).Send(chr);

            e.Handled = !echoCheckBox.Checked;
        }

        /// <summary>
        /// Off the UI thread, the method calls itself again synchronously through Invoke, and that
        /// second call takes the else branch.
        /// </summary>
        private void AppendText(TextBox textbox, String text)
        {
            if (textbox.InvokeRequired)
            {
                AppendTextCallback handler = new AppendTextCallback(AppendText);
                textbox.Invoke(handler, new object[] { textbox, text });
            }
            else
            {
                textbox.AppendText(text);
            }
        }

        public void Clear()
        {
            terminal.Text = "";
        }
        #endregion

        #region Event Handlers
        private void EncodingStyleChanged(Object sender, EventArgs e)
        {
            Clear();
        }

        private void SendByte()
        {
            int value;

            // The text is parsed as hex, so "ff" gives 255 and "100" gives 256, which is rejected;
            // "FFFFFFFF" parses as -1, which the negative check catches.
            bool res = int.TryParse(byteBox.Text, System.Globalization.NumberStyles.HexNumber, null, out value);

            // Bad input beeps and resets the box to "00" without sending anything.
            if (!res || value < 0 || value > 255)
            {
                SystemSounds.Beep.Play();
                byteBox.Text = "00";
            }
            else
            {
                (peripheral as Usrt).Send((byte)value); 
            }
        }

        private void SendByteClickedHandler(Object sender, EventArgs e)
        {
            SendByte();
        }

        private void SendFileClickedHandler(Object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Text file|*.txt";
            ofd.Title = "Open file";
            ofd.CheckFileExists = true;
            ofd.ShowDialog();

            // A cancelled dialog leaves FileName empty, and only .txt names get through.
            if (ofd.FileName != "" && ofd.FileName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
            {
                input = new StreamReader(ofd.FileName, Encoding.Default);

                String str = input.ReadToEnd();
                // Text read in the system default encoding is re-encoded as ASCII, so characters
                // outside ASCII are sent as '?'.
                input.Close();
                (peripheral as Usrt).Send(Encoding.ASCII.GetBytes(str));

                // Echo is written here directly because file data bypasses the key press path.
                if (echoCheckBox.Checked)
                {
                    AppendText(terminal, str);
                }
            }
        }

        /// <summary>
        /// Closing the window closes an open log, so the text still buffered reaches the file.
        /// </summary>
        private void TerminalDisposed(Object sender, EventArgs e)
        {
            if (output != null)
            {
                output.Close();
                output = null;
            }
        }

        /// <summary>
        /// Unticking the box from the failure branch re-enters this handler, and the else branch
        /// then finds output still null; a chosen file is overwritten, not appended to.
        /// </summary>
        private void LogToFileCheckedChangedHandler(Object sender, EventArgs e)
        {
            if(logToFile.Checked)
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "Text file|*.txt";
                dlg.Title = "Save to file";
                dlg.CheckPathExists = true;
                dlg.ShowDialog();
                
                if (dlg.FileName != "" && dlg.FileName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
                {
                    output = new StreamWriter(dlg.FileName,false);
                }
                else
                {
                    SystemSounds.Beep.Play();
                    logToFile.Checked = false;
                }
            }
            else
            {
                if(output!=null)
                {
                    output.Close();
                    output = null;
                }
            }
        }

        private void ClearClickedHandler(Object sender, EventArgs e)
        {
            Clear();
        }

        #endregion

        #region Interface Implementations

        /// <summary>
        /// Enabling or disabling the parent panel switches every control built in the constructor
        /// together.
        /// </summary>
        public override void Enable()
        {
            this.parent.Enabled = true;
        }


        public void Deactivate()
        {
            this.parent.Enabled = false;
        }
        #endregion


        private void TextBoxEnter(object sender, KeyEventArgs e)
        {
            if(e.KeyCode == Keys.Return ||e.KeyCode == Keys.Return)
            {
                // Marking the key as handled keeps the TextBox from processing Enter itself before
                // the byte is sent.
                e.Handled = true;
                SendByte();
            }
        }


        /// <summary>
        /// The base-class hooks Disable and Update leave the view unchanged; disabling happens
        /// through Deactivate and display through Update(byte[]).
        /// </summary>
        public override void Disable()
        {
        }

        public override void Update()
        {

        }
    }
}
