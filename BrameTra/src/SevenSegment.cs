/*
 * Draws a seven-segment digit plus a decimal dot from one byte and lets the user toggle segments
 * by clicking. RecalculatePoints builds a six-point polygon for each segment from the grid size
 * and element width, then shifts it by the padding. Bits 0 to 6 light the top, top right, bottom
 * right, bottom, bottom left, top left and middle segments in that order, and bit 7 lights the
 * dot. Clicks map back to a bit through rectangles taken from the same polygons, plus a circle
 * test for the dot. Every change goes through Pattern, which notifies handlers added with
 * AddValueChangedHandler and repaints.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BrameTra
{
	public class SevenSegment : UserControl
	{
		public delegate void ValueChangedDelegate(object sender, byte value);
		ValueChangedDelegate valueChanged;

		/// <summary>
		/// Seven polygons of six points each, already offset by Padding; the indexes match the
		/// pattern bits.
		/// </summary>
		Point[][] segPoints;
		byte pattern;
		int gridHeight = 114;
		int gridWidth = 57;
		int elementWidth = 10;
		Color colorBackground = SystemColors.Control;
		Color colorDark = Color.LightGray;
		Color colorLight = Color.Red;

		public SevenSegment()
		{
			SuspendLayout();
			Name = "SevenSegment";
			Size = new Size(77, 134);
			this.Paint += new PaintEventHandler(this.SevenSegment_Paint);
			this.Resize += new System.EventHandler(this.SevenSegment_Resize);
			ResumeLayout(false);
			TabStop = false;
			// Setting Padding here raises OnPaddingChanged before segPoints exists, which is why
			// that override checks for null; the points are calculated once the array is built.
			Padding = new Padding(10);
			DoubleBuffered = true;
			
			segPoints = new Point[7][];
			
			for (int i = 0; i < 7; i++)
				segPoints[i] = new Point[6];
			
			RecalculatePoints();
		}
		
		private void RecalculatePoints()
		{
			// With the defaults topmid is 57 and inoutset is 5. Before padding, the top segment
			// runs from x 11 to 46 between y 0 and 10, with tips at (6, 5) and (51, 5).
			int topmid = gridHeight/2;
			int inoutset = elementWidth/2;
			int i = 0;
			
			//Top
			segPoints[i][0].X = 0 + elementWidth+1;		segPoints[i][0].Y = 0;
			segPoints[i][1].X = gridWidth - elementWidth-1;	segPoints[i][1].Y = 0;
			segPoints[i][2].X = gridWidth - inoutset-1;	segPoints[i][2].Y = inoutset;
			segPoints[i][3].X = gridWidth - elementWidth-1;	segPoints[i][3].Y = elementWidth;
			segPoints[i][4].X = 0 + elementWidth+1;		segPoints[i][4].Y = elementWidth;
			segPoints[i][5].X = 0 + inoutset+1;		segPoints[i][5].Y = inoutset;
			i++;
			
			//TopRight
			segPoints[i][0].X = gridWidth-elementWidth;		segPoints[i][0].Y = 0+elementWidth+1;
			segPoints[i][1].X = gridWidth-inoutset;		segPoints[i][1].Y = 0 + inoutset+1;
			segPoints[i][2].X = gridWidth;			segPoints[i][2].Y = 0+elementWidth+1;
			segPoints[i][3].X = gridWidth;			segPoints[i][3].Y = topmid - 1;
			segPoints[i][4].X = gridWidth-4;		segPoints[i][4].Y = topmid - 1;
			segPoints[i][5].X = gridWidth-elementWidth;	segPoints[i][5].Y = topmid - inoutset-1;
			i++;
			
			//BottomRight
			segPoints[i][0].X = gridWidth-elementWidth;	segPoints[i][0].Y = topmid + inoutset+1;
			segPoints[i][1].X = gridWidth-4;		segPoints[i][1].Y = topmid + 1;
			segPoints[i][2].X = gridWidth;			segPoints[i][2].Y = topmid + 1;
			segPoints[i][3].X = gridWidth;			segPoints[i][3].Y = gridHeight-elementWidth-1;
			segPoints[i][4].X = gridWidth-inoutset;		segPoints[i][4].Y = gridHeight - inoutset - 1;
			segPoints[i][5].X = gridWidth-elementWidth;	segPoints[i][5].Y = gridHeight-elementWidth-1;
			i++;
			
			//Bottom
			segPoints[i][0].X = 0+elementWidth+1;		segPoints[i][0].Y = gridHeight-elementWidth;
			segPoints[i][1].X = gridWidth-elementWidth-1;	segPoints[i][1].Y = gridHeight-elementWidth;
			segPoints[i][2].X = gridWidth-inoutset-1;	segPoints[i][2].Y = gridHeight - inoutset;
			segPoints[i][3].X = gridWidth-elementWidth-1;	segPoints[i][3].Y = gridHeight;
			segPoints[i][4].X = 0+elementWidth+1;		segPoints[i][4].Y = gridHeight;
			segPoints[i][5].X = 0+inoutset+1;		segPoints[i][5].Y = gridHeight - inoutset;
			i++;
			
			//BottomLeft
			segPoints[i][0].X = 0;				segPoints[i][0].Y = topmid+1;
			segPoints[i][1].X = 0+4;			segPoints[i][1].Y = topmid+1;
			segPoints[i][2].X = 0+elementWidth;		segPoints[i][2].Y = topmid + inoutset+1;
			segPoints[i][3].X = 0+elementWidth;		segPoints[i][3].Y = gridHeight-elementWidth-1;
			segPoints[i][4].X = 0+inoutset;			segPoints[i][4].Y = gridHeight - inoutset- 1;
			segPoints[i][5].X = 0;				segPoints[i][5].Y = gridHeight-elementWidth-1;
			i++;
			
			//TopLeft
			segPoints[i][0].X = 0;				segPoints[i][0].Y = 0+elementWidth+1;
			segPoints[i][1].X = 0+inoutset;			segPoints[i][1].Y = 0+inoutset+1;
			segPoints[i][2].X = 0+elementWidth;		segPoints[i][2].Y = 0+elementWidth+1;
			segPoints[i][3].X = 0+elementWidth;		segPoints[i][3].Y = topmid - inoutset-1;
			segPoints[i][4].X = 0+4;			segPoints[i][4].Y = topmid - 1;
			segPoints[i][5].X = 0;				segPoints[i][5].Y = topmid - 1;
			i++;
			
			//Middle
			segPoints[i][0].X = 0+elementWidth+1;		segPoints[i][0].Y = topmid-inoutset;
			segPoints[i][1].X = gridWidth-elementWidth-1;	segPoints[i][1].Y = topmid-inoutset;
			segPoints[i][2].X = gridWidth-5;		segPoints[i][2].Y = topmid;
			segPoints[i][3].X = gridWidth-elementWidth-1;	segPoints[i][3].Y = topmid+inoutset;
			segPoints[i][4].X = 0+elementWidth+1;		segPoints[i][4].Y = topmid+inoutset;
			segPoints[i][5].X = 0+5;			segPoints[i][5].Y = topmid;
			i++;




			// Every coordinate is recomputed from zero above, so adding the padding here never
			// builds up over repeated padding changes.
			for (i = 0; i < 7; i++)
			{
				for (int j = 0; j < 6; j++)
				{
					segPoints[i][j].X += Padding.Left;
					segPoints[i][j].Y += Padding.Top;
				}
			}
		}

		private void SevenSegment_Resize(object sender, System.EventArgs e)
		{
			this.Invalidate();
		}

		protected override void OnPaddingChanged(EventArgs e)
		{
			base.OnPaddingChanged (e);
			if (segPoints != null)
				RecalculatePoints();
			Invalidate();
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			e.Graphics.Clear(colorBackground);
		}

		public byte Pattern
		{
			get { return pattern; }
			// Raises valueChanged on every assignment, including an unchanged value, and repaints.
			set {
				pattern = value;
				if(valueChanged != null)
					valueChanged(this, pattern);
				Invalidate();
			}
		}

		void SevenSegment_Paint(object sender, PaintEventArgs e)
		{
			int pat = pattern;
			Brush lightBrush = new SolidBrush(colorLight);
			Brush darkBrush = new SolidBrush(colorDark);
			
			// A disabled control paints lit segments black, while unlit ones keep their grey.
			if(!Enabled)
			{
				lightBrush.Dispose();
				lightBrush = new SolidBrush(Color.Black);
			}
			
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			e.Graphics.PixelOffsetMode = PixelOffsetMode.Default;
			e.Graphics.FillPolygon((pat & 0x01) == 0x01 ? lightBrush : darkBrush, segPoints[0]);
			e.Graphics.FillPolygon((pat & 0x02) == 0x02 ? lightBrush : darkBrush, segPoints[1]);
			e.Graphics.FillPolygon((pat & 0x04) == 0x04 ? lightBrush : darkBrush, segPoints[2]);
			e.Graphics.FillPolygon((pat & 0x08) == 0x08 ? lightBrush : darkBrush, segPoints[3]);
			e.Graphics.FillPolygon((pat & 0x10) == 0x10 ? lightBrush : darkBrush, segPoints[4]);
			e.Graphics.FillPolygon((pat & 0x20) == 0x20 ? lightBrush : darkBrush, segPoints[5]);
			e.Graphics.FillPolygon((pat & 0x40) == 0x40 ? lightBrush : darkBrush, segPoints[6]);
			//Dot
			e.Graphics.FillEllipse(((pat & 0x80) == 0x80 ? lightBrush : darkBrush), Padding.Left + gridWidth - 1, Padding.Top + gridHeight - (elementWidth - 1), elementWidth, elementWidth);
			lightBrush.Dispose();
			darkBrush.Dispose();
		}
		
		/// <summary>
		/// Tests against the rectangle spanned by points 0 and 3 of a segment, swapped into order
		/// if needed, so the pointed ends outside it do not count. Before padding, the top
		/// segment's box is x 11 to 46, y 0 to 10, and the middle one's is x 11 to 46, y 52 to 62.
		/// </summary>
		bool IsInside(int index, int x, int y)
		{
			int left = segPoints[index][0].X;
			int right = segPoints[index][3].X;
			int bottom = segPoints[index][0].Y;
			int top = segPoints[index][3].Y;
			int temp;
			
			if(left > right)
			{
				temp = left;
				left = right;
				right = temp;
			}
			
			if(bottom > top)
			{
				temp = bottom;
				bottom = top;
				top = temp;
			}
			
			return x >= left && x <= right && y >= bottom && y <= top;
		}
		
		bool IsInDot(int x, int y)
		{
			double diffX, diffY;
			// Uses the centre of the painted dot, (71, 120) with padding 10, and accepts points
			// closer than elementWidth / 2 = 5 pixels.
			diffX = Padding.Left + gridWidth - 1 + (elementWidth/2) -  x;
			diffY = Padding.Top + gridHeight - (elementWidth/2) + 1 - y;
			
			return diffX*diffX + diffY*diffY < (elementWidth*elementWidth/4);
		}
		
		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick (e);
			
			int x = e.X;
			int y = e.Y;
			int i = 0;
			// The first segment whose box holds the point is toggled and the dot is not tested.
			// The dot can toggle only when no segment matches.
			for(i=0; i<7; i++)
				if(IsInside(i, x, y))
				{
					Pattern = (byte)(pattern ^ (1 << i));
					
					return;
				}
			
			if(IsInDot(x,y))
				Pattern = (byte)(pattern ^ 0x80);
		}

		public void AddValueChangedHandler(ValueChangedDelegate handler) { valueChanged += handler; }
	}
}
