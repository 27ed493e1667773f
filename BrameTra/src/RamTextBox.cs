/*
 * Shows a byte array as an editable hex dump inside a read-only multiline TextBox, with an address
 * column, groups of eight hex bytes and an ASCII column. GenerateLines rebuilds the whole Text
 * from the bytes whenever the data, the width or a layout option changes. Several methods turn
 * mouse positions into byte indexes by reversing that same character layout. Clicking a byte
 * places a small borderless child TextBox over it, and Enter, Escape or leaving that box ends the
 * edit. An accepted value goes through UpdateByte, which redraws and calls handlers added with
 * RegisterByteChangedHandler.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BrameTra
{
	public class RamTextBox : System.Windows.Forms.TextBox
	{
		[DllImport("user32")]
		private static extern bool HideCaret(IntPtr hWnd);

		/// <summary>
		/// After these scroll and mouse-wheel messages, WndProc moves the editing box back over its
		/// byte.
		/// </summary>
		const int WM_HSCROLL = 0x0114;
		const int WM_VSCROLL = 0x0115;
		const int WM_MOUSEWHEEL = 0x20A;

		public delegate void ByteChangedDelegate(int address, byte value);
		private ByteChangedDelegate byteChanged;

		private System.ComponentModel.IContainer components;

		private int addressWidth = 0;
		/// <summary>
		/// Characters in one data line without its CR LF: the address, its bar, the hex groups with
		/// their closing bars, then one ASCII character per byte.
		/// </summary>
		private int lineLength;
		/// <summary>
		/// Counts groups of eight bytes, not single bytes, so a line holds octetsPerLine * 8 bytes.
		/// </summary>
		private int octetsPerLine;
		private int selectedByte = 0;
		/// <summary>
		/// Set by modifyTextBox_KeyDown and read by the KeyPress that follows, which drops the
		/// character when the key was rejected.
		/// </summary>
		private bool invalidKeyPressed = false;
		private bool isAscii = false;
		/// <summary>
		/// Pixel width of one character. It stays 8 until OnPaint measures the font, and it sets
		/// both the automatic group count and the editor width.
		/// </summary>
		int letterWidth = 8;

		private bool useSpaces = false;
		public bool UseSpaces
		{
			get { return useSpaces; }
			set
			{
				useSpaces = value;
				GenerateLines();
			}
		}

		/// <summary>
		/// A value of 0 or less lets GenerateLines fit as many groups as the client width allows; a
		/// positive value is used as given.
		/// </summary>
		private int forceOctetsPerLine = 0;
		public int OctetsPerLine
		{
			get { return octetsPerLine; }
			set
			{
				forceOctetsPerLine = value;
				GenerateLines();
			}
		}

		/// <summary>
		/// Width of one group of eight hex bytes: 16 digits plus 7 separating spaces makes 23 with
		/// spaces, and 16 without.
		/// </summary>
		private int OctetLength
		{
			get
			{
				if (UseSpaces)
					return 3 * 8 - 1;
				else
					return 2 * 8;
			}
		}
		TextBox modifyTextBox = new TextBox();
		/// <summary>
		/// Character index the editor sits over, or -1 when no edit is open, so WndProc leaves the
		/// editor alone.
		/// </summary>
		int modifyTextBoxCharIndex = -1;

		private int ByteCount { get { return bytes.Length; } }
		private byte[] bytes;
		public byte[] Bytes
		{
			set { 
				bytes = value; 
				// The address column is as wide as the hex form of the length. For example, 128
				// bytes give "80", which is 2 digits and covers every line start below the length.
				addressWidth = bytes.Length.ToString("X").Length;
				GenerateLines ();
			}
			get { return bytes; }
		}
		
		public RamTextBox()
		{
			InitializeComponent();
			
			Bytes = new byte[128];
			
			Multiline = true;
			WordWrap = false;
			ScrollBars = ScrollBars.None;
			ReadOnly = true;
			
			modifyTextBox.Parent = this;
			modifyTextBox.Visible = false;
			modifyTextBox.BorderStyle = BorderStyle.None;
			modifyTextBox.KeyDown += modifyTextBox_KeyDown;
			modifyTextBox.KeyPress += modifyTextBox_KeyPress;
			modifyTextBox.Leave += modifyTextBox_Leave;
			
			GenerateLines();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			// ReadOnly keeps the caret, so it is hidden each time focus arrives (user32 is Windows only).
			if (Environment.OSVersion.Platform == PlatformID.Win32NT) HideCaret (Handle);
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint(pe);
			var dim = pe.Graphics.MeasureString(" ", Font, 100);
			letterWidth = (int)dim.Width;
			modifyTextBox.Height = (int)dim.Height;
			modifyTextBox.Font = Font;
		}

		private string DecToHex(int value, int width = 2)
		{
			if (width > 1)
				return value.ToString("X" + width);
			else
				return value.ToString("X2");
		}

		/// <summary>
		/// Reads digits from the right, each position weighing 16 times the previous one, in either
		/// letter case. For example, "1F" gives 15 + 1*16 = 31, and an empty string gives 0.
		/// </summary>
		private int HexToDec(string hex)
		{
			int ret = 0;
			int fac = 1;

			for (int i = hex.Length - 1; i >= 0; i--)
			{
				if (hex[i] >= '0' && hex[i] <= '9')
				{
					ret += (hex[i] - '0') * fac;
				}
				else if (hex[i] >= 'A' && hex[i] <= 'F')
				{
					ret += (hex[i] - 'A' + 10) * fac;
				}
				else if (hex[i] >= 'a' && hex[i] <= 'f')
				{
					ret += (hex[i] - 'a' + 10) * fac;
				}

				fac *= 16;
			}

			return ret;
		}

		/// <summary>
		/// Past the end of the data each cell becomes blank, so the last line keeps the full
		/// lineLength. Control characters show as dots in the ASCII part.
		/// </summary>
		private string GenerateLine(int lineIndex)
		{
			string s;
			s = DecToHex(lineIndex * octetsPerLine * 8, addressWidth) + "|";
			
			for (int i = 1; i <= octetsPerLine * 8; i++)
			{
				bool bytesLeft = lineIndex * octetsPerLine * 8 + i - 1 < ByteCount;
				
				if (bytesLeft)
					s += DecToHex(bytes[lineIndex * octetsPerLine * 8 + i - 1]);
				else
					s += "  ";

				if (UseSpaces && i % 8 != 0) s += " ";
				
				// The closing bar is kept only while bytes remain, so an unfilled group on the
				// last line ends in a space.
				if (i % 8 == 0)
				{
					if (bytesLeft)
						s += "|";
					else
						s += " ";
				}
			}
			
			for (int i = 1; i <= octetsPerLine * 8; i++)
			{
				if (lineIndex * octetsPerLine * 8 + i - 1 < ByteCount)
				{
					char c = (char)bytes[lineIndex * octetsPerLine * 8 + i - 1];
					
					if (char.IsControl(c))
						s += ".";
					else
						s += c;
				}
				else
					s += " ";
			}

			return s;
		}

		private void GenerateLines()
		{
			int w = ClientSize.Width;
			
			// Example: 600 pixels at 8 per character is 75 columns. Minus 3 for a two-digit
			// address and its bar leaves 72, and each group without spaces needs 16 + 1 + 8 = 25,
			// so 2 groups (16 bytes) fit per line. At least one group is always shown.
			if (forceOctetsPerLine <= 0)
			{
				octetsPerLine = (w / letterWidth - (addressWidth + 1)) / (OctetLength + 9);
				if (octetsPerLine == 0) octetsPerLine = 1;
			}
			else
				octetsPerLine = forceOctetsPerLine;
			
			lineLength = octetsPerLine * (OctetLength + 9) + addressWidth + 1;
			
			// The text is a column-index header, a dashed rule, the data lines, another rule and
			// the header again. Each header or rule line is addressWidth + 1 + octetsPerLine *
			// (OctetLength + 1) characters long, and the position maths below relies on that.
			string s = "";

			for (int i = 0; i < addressWidth; i++)
				s += " ";
			s += "|";
			
			for (int i = 0; i < 8 * octetsPerLine; i++)
			{
				s += i.ToString("X2");

				if (i % 8 == 7)
					s += "|";
				else if (UseSpaces)
					s += " ";
			}
			s += "\r\n";

			for (int i = 0; i < addressWidth; i++)
				s += "-";
			s += "+";
			for (int j = 0; j < octetsPerLine; j++)
			{
				for (int i = 0; i < OctetLength; i++)
					s += "-";
				s += "+";
			}
			s += "\r\n";

			// Rounds up: 130 bytes at 16 per line give 9 lines, the last one holding two bytes.
			int lines = ByteCount / (octetsPerLine * 8);
			if (ByteCount % (octetsPerLine * 8) != 0)
				lines++;
			for (int i = 0; i < lines; i++)
			{
				s += GenerateLine(i) + "\r\n";
			}

			for (int i = 0; i < addressWidth; i++)
				s += "-";
			s += "+";
			for (int j = 0; j < octetsPerLine; j++)
			{
				for (int i = 0; i < OctetLength; i++)
					s += "-";
				s += "+";
			}
			s += "\r\n";

			for (int i = 0; i < addressWidth; i++)
				s += " ";
			s += "|";
			for (int i = 0; i < 8 * octetsPerLine; i++)
			{
				s += i.ToString("X2");
				if (i % 8 == 7)
					s += "|";
				else if (UseSpaces)
					s += " ";
			}
			Text = s;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			GenerateLines();
		}

		private int GetLineIndex(int x, int y)
		{
			// Subtracts the column-index header and the dashed rule that precede the data lines,
			// counting from the first line's number (Mono numbers a TextBox's lines from 1).
			return GetLineFromCharIndex(GetCharIndexFromPosition(new Point(x, y))) - GetLineFromCharIndex(0) - 2;
		}
		/// <summary>
		/// Skips the two lines above the data (each a header or rule length plus CR LF), takes the
		/// offset within a data line of lineLength + 2 characters, and subtracts the address and
		/// its bar, so 0 is the first hex digit. Points inside the headers give -1, and points in
		/// the address column give negative values.
		/// </summary>
		private int GetCharIndex(int x, int y)
		{
			int i = GetCharIndexFromPosition(new Point(x, y)) - 2 * (addressWidth + octetsPerLine * (OctetLength + 1) + 3);
			if (i < 0) return -1;
			return i % (lineLength + 2) - (addressWidth + 1);
		}
		private bool IsAscii(int x, int y)
		{
			// The left side equals octetsPerLine * (OctetLength + 1), the width of the hex groups
			// and their bars, which is where the ASCII column starts.
			return lineLength - octetsPerLine * 8 - addressWidth - 1 <= GetCharIndex(x, y);
		}

		private int GetBytePosition(int x, int y)
		{
			int line = GetLineIndex(x, y);
			int column = GetCharIndex(x, y);
			int ret = -1;

			if (column < 0 || column >= lineLength - (addressWidth + 1) || line < 0) return -1;

			// Each group takes OctetLength + 1 columns including its bar, and a click on the bar
			// selects nothing. Example without spaces: column 20 falls in group 1, removing one
			// bar gives 19, so it is byte 9 of the line.
			int groupIndex = column / (OctetLength + 1);
			if (groupIndex < octetsPerLine)
			{
				if (column % (OctetLength + 1) == OctetLength) return -1;
				column -= groupIndex;
				// With spaces every byte takes 3 columns within its group. Removing one in three
				// there and the 7 spaces of each preceding group makes the columns pair up as 2 per byte.
				if (UseSpaces) column -= column % OctetLength / 3 + groupIndex * 7;
				ret = line * octetsPerLine * 8 + column / 2;
			}
			else
			{
				// In the ASCII column each character is one byte, so the offset past the hex
				// groups is the byte's place within the line.
				column -= octetsPerLine * (OctetLength + 1);
				ret = line * octetsPerLine * 8 + column;
			}
			// Blank cells after the last byte map past the data and are rejected.
			if (ret >= ByteCount) return -1;

			return ret;
		}
		
		/// <summary>
		/// Rebuilds the whole text so the hex and ASCII cells both show the new value, then tells
		/// handlers which address changed.
		/// </summary>
		private void UpdateByte(int index, byte value)
		{
			if (index < 0 || index >= ByteCount) return;
			bytes[index] = value;
			GenerateLines();
			SelectionLength = 0;
			if(byteChanged != null)
				byteChanged(index, value);
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			
			int x = e.X;
			int y = e.Y;
			
			int i = GetBytePosition(x, y);
			
			if (i < 0)
				return;
			
			isAscii = IsAscii(x, y);
			selectedByte = i;
			ShowModifyTextBox();
		}

		private void ShowModifyTextBox()
		{
			// Finds the editor's character index with the same layout as GenerateLines: the line
			// start plus the address and its bar, then the two heading lines.
			int ci = selectedByte / (octetsPerLine * 8) * (lineLength + 2) + (addressWidth + 1);//jump to position of byte
			int byteInLine;

			ci += 2 * (addressWidth + 3 + octetsPerLine * (OctetLength + 1));//jump over two headers
			
			if (isAscii)
				ci += (OctetLength + 1) * octetsPerLine + selectedByte % (octetsPerLine * 8);//jump over binary part (if ascii part)
			else
			{
				// With spaces, byte k of a line has k % 8 spaces before it in its own group and 7
				// for each earlier group, which adds up to k - k / 8.
				if (UseSpaces)
				{
					byteInLine = selectedByte % (octetsPerLine * 8);
					ci += byteInLine - byteInLine / 8;
				}
				// Adds one bar per earlier group and two digits per earlier byte. Without spaces,
				// byte 9 of a line lands 1 + 18 = 19 columns in.
				ci += selectedByte % (octetsPerLine * 8) / 8 + 2 * (selectedByte % (octetsPerLine * 8));
			}
			modifyTextBoxCharIndex = ci;

			Point p = GetPositionFromCharIndex(modifyTextBoxCharIndex);
			modifyTextBox.Location = p;
			modifyTextBox.Visible = true;
			if (isAscii)
			{
				modifyTextBox.MaxLength = 1;
				modifyTextBox.Width = letterWidth;
				// Control characters open an empty editor, matching the dot shown in the dump.
				if (char.IsControl((char)bytes[selectedByte]))
					modifyTextBox.Text = "";
				else
					modifyTextBox.Text = "" + (char)bytes[selectedByte];
			}
			else
			{
				modifyTextBox.MaxLength = 2;
				modifyTextBox.Width = letterWidth * 2;
				modifyTextBox.Text = bytes[selectedByte].ToString("X2");
			}
			modifyTextBox.Focus();
			modifyTextBox.SelectAll();

		}

		void modifyTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			invalidKeyPressed = false;

			if (!modifyTextBox.Visible)
				return;

			if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
			{
				e.Handled = true;
				ApplyChanges();
				// Enter commits and moves the editor to the next byte, wrapping from the last byte
				// back to address 0.
				selectedByte = (selectedByte + 1) % bytes.Length;
				ShowModifyTextBox();
			}
			else if (e.KeyCode == Keys.Escape)
			{
				e.Handled = true;
				// Clearing the text turns the ApplyChanges that runs when the editor loses focus
				// into a no-op, so Escape discards the edit.
				modifyTextBox.Text = "";
				modifyTextBox.Visible = false;
			}
			else if (e.KeyCode == Keys.Back) { }
			else if ((int)e.KeyCode >= '0' && (int)e.KeyCode <= '9') { }
			else if ((int)e.KeyCode >= (int)Keys.NumPad0 && (int)e.KeyCode <= (int)Keys.NumPad9) { }
			else if ((int)e.KeyCode >= 'A' && (int)e.KeyCode <= 'F') { }
			else if (isAscii && !char.IsControl((char)(int)e.KeyCode)) { }
			else
				invalidKeyPressed = true;
		}
		void modifyTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (invalidKeyPressed)
			{
				e.Handled = true;
				return;
			}

		}

		/// <summary>
		/// An empty box changes nothing. UpdateByte runs only when the parsed value differs, so
		/// unchanged bytes raise no event.
		/// </summary>
		void ApplyChanges()
		{
			if (modifyTextBox.Visible)
				modifyTextBox.Visible = false;

			if (modifyTextBox.Text.Length == 0)
				return;

			byte existingValue = bytes[selectedByte];
			byte parsedValue;

			if (isAscii)
			{
				// The cast keeps only the low eight bits of the character code.
				parsedValue = (byte)modifyTextBox.Text[0];
			}
			else
			{
				parsedValue = (byte)HexToDec(modifyTextBox.Text);
			}

			if (parsedValue != existingValue)
			{
				UpdateByte(selectedByte, parsedValue);
			}

			modifyTextBoxCharIndex = -1;
		}

		void modifyTextBox_Leave(object sender, System.EventArgs e)
		{
			ApplyChanges();
		}


		public void RegisterByteChangedHandler(ByteChangedDelegate handler) { byteChanged += handler; }

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);

			if (m.Msg == WM_VSCROLL || m.Msg == WM_HSCROLL || m.Msg == WM_MOUSEWHEEL)
			{
				// Moves the open editor to its character's new position after scrolling, so it
				// stays over its byte.
				if(modifyTextBoxCharIndex >= 0)
				{					
					Point p = GetPositionFromCharIndex(modifyTextBoxCharIndex);
					modifyTextBox.Location = p;
				}
			}
		}

		/// <summary>
		/// Disposes the container created in InitializeComponent together with the control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
	}
}
