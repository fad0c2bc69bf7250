/*
 * Implements the printable interface as a fixed test source. It reports a 32 by 32 page layout,
 * never marks a page blank, and draws each page as labelled boxes inside the margins so that page
 * index and margin placement can be checked on paper.
 */
using AlveTra.PseudoDrawing;
namespace AlveTra
{
	public class IPrintableTest: IPrintable
	{
		public IPrintableTest()
		{
		}

		#region IPrintable Members

        public void PrintStart(Rectangle UsefullPageSize)
        {
        }

		public void PrintEnd()
		{
		}

		public void PrintPage(PrintPageEventArgs e, int index)
		{
			e.Graphics.DrawRectangle(Pens.Black,e.MarginBounds);
			e.Graphics.SetClip(e.MarginBounds);

			Font f=new Font("Arial",8.0f);
			int wid=100;
			int hei=17;
			// Steps are twice the box size, so boxes alternate with empty gaps across and down the
			// clipped margin area.
			for(float x=e.MarginBounds.Left; x<e.MarginBounds.Right; x=x+2*wid)
			{
				for(float y=e.MarginBounds.Top; y<e.MarginBounds.Bottom; y=y+2*hei)
				{
					RectangleF r=new RectangleF(x,y,wid,hei);
					e.Graphics.DrawString("test " + index + " - " +x,f,Brushes.Black,r);
					e.Graphics.DrawRectangle(Pens.Gray,r);
				}
			}
			// The margin rectangle's coordinates are written in red near its top-left corner.
			e.Graphics.DrawString(e.MarginBounds.ToString(),f, Brushes.Red,
				e.MarginBounds.X + 10,e.MarginBounds.Y + 10);
		}
		public bool IsPageBlank(int index)
		{
			return false;
		}

		public void SetPageIsBlank(int index)
		{
		}

		public bool PrintBlankPages
		{
			get
			{
				return true;
			}
		}

		public bool HasDataToPrint
		{
			get
			{
				return true;
			}
		}

		public void ResetPagesCounters()
		{
		}

        public void PrintStart(RectangleF UsefullPageSize)
        {
        }
        public int NumberOfPages
		{
			get
			{
				// 32 * 32 - 1 gives 1023.
				return NumberOfRows * NumberOfColumns - 1;
			}
		}
		public int NumberOfRows
		{
			get
			{
				return 32;
			}
		}

		public int NumberOfColumns
		{
			get
			{
				return 32;
			}
		}
        public PageSettings PageSettings
        {
            get
            {
                // A new settings object is built on each read, so every call returns a fresh
                // DefaultPageSettings.
                PrinterSettings ps=new PrinterSettings();
                return ps.DefaultPageSettings;
            }
        }
		public string Name
		{
			get
			{
				return "Testing engine";
			}
		}

		#endregion
	}
}
