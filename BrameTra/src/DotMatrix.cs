/*
 * Draws a 5-by-7 grid of round LEDs from a five-byte pattern and lets the user toggle single dots
 * by clicking. Each byte is one column and bit j lights row j. Painting and hit-testing walk the
 * same geometry, which comes from the grid size, the element width and the padding. A click finds
 * the dot under the mouse with IsInDot, flips its bit and writes the array back through Pattern.
 * Pattern then notifies handlers added via AddValueChangedHandler and repaints.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BrameTra
{
	public class DotMatrix : UserControl
	{
		public delegate void ValueChangedDelegate(object sender, byte[] value);
		ValueChangedDelegate valueChanged;

		int gridHeight = 114;
		int gridWidth = 80;
		int elementWidth = 12;
		Color colorBackground = SystemColors.Control;
		Color colorDark = Color.LightGray;
		Color colorLight = Color.Red;
		
		/// <summary>
		/// Holds one byte per column. Painting reads indexes 0 to 4 and bits 0 to 6, so an assigned
		/// array needs at least five entries, and bit 7 is never shown.
		/// </summary>
		byte[] pattern = new byte[5];
		
		public DotMatrix()
		{
			SuspendLayout();
			Name = "Dotmatrix";
			Size = new Size(90,124);
			this.Paint += new PaintEventHandler(this.DotMatrix_Paint);
			this.Resize += new System.EventHandler(this.SevenSegment_Resize);
			ResumeLayout(false);
			TabStop = false;
			Padding = new Padding(5);
			DoubleBuffered = true;
		}
		
		private void SevenSegment_Resize(object sender, System.EventArgs e)
		{
			this.Invalidate();
		}

		protected override void OnPaddingChanged(EventArgs e)
		{
			base.OnPaddingChanged (e);
			Invalidate();
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			e.Graphics.Clear(colorBackground);
		}
		
		public byte[] Pattern
		{
			get { return pattern; }
			// Raises valueChanged on every assignment, even when the same array is assigned again,
			// then invalidates so the new dots get painted.
			set { 
				pattern = value;
				if(valueChanged != null)
					valueChanged(this, pattern);
				Invalidate();
			}
		}
		
		void DotMatrix_Paint(object sender, PaintEventArgs e)
		{
			int pad_left, pad_bottom, spacingX, spacingY;
			
			Brush lightBrush = new SolidBrush(colorLight);
			Brush darkBrush = new SolidBrush(colorDark);

			// A disabled control shows lit dots in black instead of red, while unlit dots keep
			// their grey.
			if(!Enabled)
			{
				lightBrush.Dispose();
				lightBrush = new SolidBrush(Color.Black);
			}
			
			var padding = this.Padding;
			pad_left = padding.Left;
			// Padding.Bottom is added to a y coordinate measured from the top, so here it acts as
			// the top margin.
			pad_bottom = Padding.Bottom;
			
			//the spacings between the individual leds
			spacingX = (gridWidth - elementWidth) / 4;
			// With the default sizes both spacings are 17: (80 - 12) / 4 across the five columns
			// and (114 - 12) / 6 down the seven rows.
			spacingY = (gridHeight - elementWidth) / 6;
			
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			e.Graphics.PixelOffsetMode = PixelOffsetMode.Default;

			// Column i is drawn (4 - i) spacings from the left, so pattern[0] is the rightmost
			// column. Row j grows downward, so bit 0 is the top row.
			for(int i=0; i<5; i++)
			{
				for(int j=0; j<7;j++)
					e.Graphics.FillEllipse((pattern[i] & (1<<j)) != 0 ? lightBrush : darkBrush, pad_left + (4-i)*spacingX, pad_bottom + j*spacingY, elementWidth, elementWidth);
			}
			lightBrush.Dispose();
			darkBrush.Dispose();
		}
		
		/// <summary>
		/// Rebuilds the same positions as DotMatrix_Paint and tests whether (x, y) lies strictly
		/// inside the circle of diameter elementWidth at column i, row j, so both methods must
		/// change together. Example with padding 5: column 4, row 0 is centred at (11, 11) and
		/// accepts points closer than 6 pixels.
		/// </summary>
		bool IsInDot(int x, int y, int i, int j)
		{
			double diffX, diffY;
			double centerX, centerY;
			int pad_left, pad_bottom, spacingX, spacingY;
			
			var padding = this.Padding;
			pad_left = padding.Left;
			pad_bottom = Padding.Bottom;
			
			//the spacings between the individual leds
			spacingX = (gridWidth - elementWidth) / 4;
			spacingY = (gridHeight - elementWidth) / 6;
			
			centerX = (pad_left + (4-i)*spacingX + elementWidth/2);
			centerY = (pad_bottom + j*spacingY + elementWidth/2);
			diffX = x - centerX;
			diffY = y - centerY;
			
			return diffX*diffX + diffY*diffY < (elementWidth*elementWidth/4);
		}
		
		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			int x = e.X;
			int y = e.Y;
			bool found = false;
			
			for(int i=0; i<5 && !found; i++)
			{
				for(int j=0; j<7 && !found; j++)
				{
					if(IsInDot(x,y,i,j))
					{
						found = true;
						// Pattern returns the stored array itself, so the XOR changes it in place;
						// assigning it back is what raises the event and repaints. The found flag
						// stops both loops after the first hit.
						var dots = Pattern;
						dots[i] ^= (byte)(1<<j);
						Pattern = dots;
					}
				}
			}
		}


		public void AddValueChangedHandler(ValueChangedDelegate handler) { valueChanged += handler; }
	}
}
