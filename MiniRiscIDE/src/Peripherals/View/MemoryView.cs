/*
 * Binds the memory peripheral to an existing RamTextBox and adds two buttons, "Send file..." and
 * "Save to file...", stacked at the top left of the tab page. A single byte edited in the box goes
 * straight to Memory.SetMemory, and Update copies the peripheral's array back into the box. Files
 * are plain text with one hex byte per line, 128 lines.
 */
using System.Windows.Forms;
using MiniRisc_IDE.Peripherals.Controlling;
using System.Media;
using System.IO;
using System;
using BrameTra;
using System.Text;

namespace MiniRisc_IDE.Peripherals.View
{
    class MemoryView:PeripheralView
    {
        private RamTextBox memoryBox;
        private Button sendFile;
        private Button saveToFile;

        /// <summary>
        /// tb must be a RamTextBox and p a TabPage; otherwise the as casts yield null and the setup
        /// calls below throw.
        /// </summary>
        public MemoryView(Control p, Peripheral per, Control tb):
            base(p, per)
        {
            memoryBox = tb as RamTextBox;
            memoryBox.RegisterByteChangedHandler(new RamTextBox.ByteChangedDelegate(MemoryChanged));
            memoryBox.UseSpaces = true;
            // Bytes are shown two per line, separated by spaces.
            memoryBox.OctetsPerLine = 2;

            TabPage tp = p as TabPage;
            int top = 2;
            sendFile = new Button();
            tp.Controls.Add(sendFile);
            sendFile.Parent = tp;
            sendFile.Text = "Send file...";
            sendFile.Left = 2;
            sendFile.Top = top;
            sendFile.Width = 95;
            sendFile.Click += new EventHandler(SendFileClicked);
            // The second button is placed 2 pixels below the first.
            top += sendFile.Height + 2;

            saveToFile = new Button();
            tp.Controls.Add(saveToFile);
            saveToFile.Parent = tp;
            saveToFile.Text = "Save to file...";
            saveToFile.Left = 2;
            saveToFile.Top = top;
            saveToFile.Width = 95;
            saveToFile.Click += new EventHandler(SaveToFileClicked);
        }

        /// <summary>
        /// Reads exactly 128 lines. A missing line, non-hex text or a value above 0xFF aborts the
        /// load with a beep. SetMemory runs only after every line parses, so nothing is sent on
        /// failure.
        /// </summary>
        private void SendFileClicked(Object sender, EventArgs e)
        {
            OpenFileDialog open = new OpenFileDialog();
            open.Filter = "Hex file|*.hex";
            open.Title = "Open file";
            open.CheckFileExists = true;
            open.ShowDialog();

            TextReader tr;
            byte[] data = new byte[128];

            // Cancelling leaves FileName empty, so nothing happens. The suffix test is
            // case-sensitive, so a name ending in ".HEX" is silently ignored.
            if (open.FileName != "" && open.FileName.EndsWith(".hex"))
            {
                tr = new StreamReader(open.FileName, Encoding.Default);
                try
                {
                    for (int i = 0; i < 128; i++)
                    {
                        string line = tr.ReadLine();
                        int intValue;
                        bool pars;

                        // "3F" parses to 63 and is kept. "1FF" parses to 511 and fails the range
                        // check. A null from a short file fails TryParse.
                        pars = Int32.TryParse(line, System.Globalization.NumberStyles.HexNumber, null, out intValue);
                        if (!pars || intValue < 0 || intValue > 0xFF) throw new Exception();

                        data[i] = (byte)intValue;
                    }
                    (peripheral as Memory).SetMemory(data);
                }
                catch (Exception)
                {
                    SystemSounds.Beep.Play();
                }
                tr.Close();
            }
        }

        /// <summary>
        /// Writes 128 lines of two-digit uppercase hex. A cancelled dialog or a name without the
        /// ".hex" suffix only beeps.
        /// </summary>
        private void SaveToFileClicked(Object sender, EventArgs e)
        {
            SaveFileDialog save = new SaveFileDialog();
            save.Filter = "Hex file|*.hex";
            save.Title = "Save to file";
            save.CheckPathExists = true;
            save.ShowDialog();

            if (save.FileName != "" && save.FileName.EndsWith(".hex"))
            {
                // The false argument overwrites any existing file instead of appending.
                TextWriter tw = new StreamWriter(save.FileName, false);
                byte[] data = (peripheral as Memory).MemoryData;
                for (int i = 0; i < 128; i++)
                {
                    tw.WriteLine(data[i].ToString("X2"));
                }
                tw.Close();
            }
            else
            {
                SystemSounds.Beep.Play();
            }
        }

        /// <summary>
        /// The text box reports the address as an int; it is narrowed to a byte for the peripheral.
        /// </summary>
        private void MemoryChanged(int address, byte value)
        {
            (peripheral as Memory).SetMemory((byte)address, value);
        }

        public override void Update()
        {
            byte[] data = (peripheral as Memory).MemoryData;

            memoryBox.Bytes = data;
        }

        public override void Enable()
        {
            memoryBox.Enabled = true;
        }

        public override void Disable()
        {
            memoryBox.Enabled = false;
        }
    }
}
