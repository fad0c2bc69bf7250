/*
 * Builds and paints the weekday header strip of a calendar view. It holds eight column headers: an
 * empty, zero-width bar column tagged -1, and one header per weekday tagged with its DayOfWeek
 * number. GetOrderedColumnHeaderArray rotates the headers to begin on the open project's week
 * start day, and that order is loaded into Columns. SetScroll trims or refills Columns from the
 * front using the seven-day columns array, and DrawHeader paints the first seven entries into
 * equal slots.
 */
using System;
using System.Collections.Generic;
using AlveTra;
using AlveTra.PseudoDrawing;
using Velvario.HPV_Solo.Screens.Calendar;


namespace Velvario.HPV_Solo.Screens.Calendar
{
	public class CalendarHeader
	{
        private ColumnHeader columnHeaderSunday;
        private ColumnHeader columnHeaderMonday;
        private ColumnHeader columnHeaderTuesday;
        private ColumnHeader columnHeaderWednesday;
        private ColumnHeader columnHeaderThursday;
        private ColumnHeader columnHeaderFriday;
        private ColumnHeader columnHeaderSaturday;
        // The first column of the Header is the "True Bar" and thus always has a 0-Width
        private ColumnHeader columnHeaderFalse;

        /// <summary>
        /// Day headers only, in display order; index 0 here matches index 1 of the full ordered
        /// list, because the bar column is left out.
        /// </summary>
        internal ColumnHeader[] columns = null;
        /// <summary>
        /// The list that is drawn; it starts with the bar column at index 0, and SetScroll removes
        /// and restores entries at its front.
        /// </summary>
        public List<ColumnHeader> Columns = null;

        public Size Size { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public int ColumnWidth = 100;

        public class ColumnHeader
        {
            public int Width { get; set; }
            public int Tag { get; set; }
            public string Text { get; set; }
            public StringAlignment TextAlign { get; set; }
        }

        public CalendarHeader()
        {
            columns = new ColumnHeader[7];
            Columns = new List<ColumnHeader>();

            InitializeComponent();

            for (int i = 0; i < 7; i++)
            {
                // Skips index 0, the bar column, so columns keeps only the seven days.
                columns[i] = Columns[i + 1];
            }
            SetLanguage(false);
        }

	

        private void InitializeComponent()
        {
            this.columnHeaderSunday = new ColumnHeader();
            this.columnHeaderMonday = new ColumnHeader();
            this.columnHeaderTuesday = new ColumnHeader();
            this.columnHeaderWednesday = new ColumnHeader();
            this.columnHeaderThursday = new ColumnHeader();
            this.columnHeaderFriday = new ColumnHeader();
            this.columnHeaderSaturday = new ColumnHeader();

            this.columnHeaderFalse = new ColumnHeader();

            this.columnHeaderSunday.Tag = (int)DayOfWeek.Sunday;
            this.columnHeaderMonday.Tag = (int)DayOfWeek.Monday;
            this.columnHeaderTuesday.Tag = (int)DayOfWeek.Tuesday;
            this.columnHeaderWednesday.Tag = (int)DayOfWeek.Wednesday;
            this.columnHeaderThursday.Tag = (int)DayOfWeek.Thursday;
            this.columnHeaderFriday.Tag = (int)DayOfWeek.Friday;
            this.columnHeaderSaturday.Tag = (int)DayOfWeek.Saturday;
            this.columnHeaderFalse.Tag = -1;
            


            this.columnHeaderSunday.Text = "Sunday";
            this.columnHeaderSunday.TextAlign = StringAlignment.Center;
            this.columnHeaderMonday.Text = "Monday";
            this.columnHeaderMonday.TextAlign = StringAlignment.Center;
            this.columnHeaderTuesday.Text = "Tuesday";
            this.columnHeaderTuesday.TextAlign = StringAlignment.Center;
            this.columnHeaderWednesday.Text = "Wednesday";
            this.columnHeaderWednesday.TextAlign = StringAlignment.Center;
            this.columnHeaderThursday.Text = "Thursday";
            this.columnHeaderThursday.TextAlign = StringAlignment.Center;
            this.columnHeaderFriday.Text = "Friday";
            this.columnHeaderFriday.TextAlign = StringAlignment.Center;
            this.columnHeaderSaturday.Text = "Saturday";
            this.columnHeaderSaturday.TextAlign = StringAlignment.Center;
            this.columnHeaderFalse.Text = "";
            this.columnHeaderFalse.TextAlign = StringAlignment.Center;
            this.columnHeaderFalse.Width = 0;

            this.Columns.AddRange(GetOrderedColumnHeaderArray());

            this.Size = new Size(0, 0);
        }

		private void ResizeHeader()
		{
			// take the first column width that differs from the current one
			foreach(ColumnHeader hdr in Columns)
			{
				// Adopts the first header width that differs from ColumnWidth; if all match,
				// ColumnWidth stays as it is, and either way it is clamped to 20..200 below.
				if(ColumnWidth != hdr.Width)
				{
					ColumnWidth = hdr.Width;
					break;
				}
			}
			// make sure width is within bounds
			if(ColumnWidth < 20)
			{
				ColumnWidth = 20;
			}
			if(ColumnWidth > 200)
			{
				ColumnWidth = 200;
			}

            int wforhscroll = ColumnWidth * Columns.Count;

            Width = wforhscroll;

			foreach(ColumnHeader hdr in Columns)
			{
				hdr.Width = ColumnWidth;
			}

			
		}

        public void SetScroll(int offset)
        {
            //adjust columns
            //remove columns that won't appear
            bool reset = false;
            int count = Columns.Count;
            // Keeps only the last 7-offset entries; e.g. with 8 entries and offset 2, the first
            // three (bar, first two days) are dropped, leaving five.
            for (int i = 0; i < count - (7-offset); i++)
            {           
                Columns.RemoveAt(0);
            }

            //re-add columns that will appear            
            count = Columns.Count;
            // Refills the front by walking columns backwards, which relies on Columns holding the
            // tail of columns; e.g. count 5, offset 0: columns[1] and then columns[0] are inserted
            // at index 0.
            for (int i = 0; i < 7 - offset - count; i++)
            {
                reset = true;

                columns[7 - count - i-1].Width = ColumnWidth;
                columns[7 - count - i - 1].TextAlign = StringAlignment.Center;
                Columns.Insert(0, columns[7 - count - i-1]);

            }

            if(reset)
            {
                for (int i = 1; i < Columns.Count; i++)
                    Columns[i].TextAlign = StringAlignment.Center;

                if (Columns[0].Tag < 0)
                    Columns.RemoveAt(0);
            }

            Width = ColumnWidth * Columns.Count;
        }

        public void SetLanguage(bool ByPass)
        {
            // Replaces the English defaults set in InitializeComponent with dictionary lookups;
            // the bar column keeps its empty text.
            columnHeaderSunday.Text = Global.lang.HPVDictionary["kDay_Sunday"].ToString();
            columnHeaderMonday.Text = Global.lang.HPVDictionary["kDay_Monday"].ToString();
            columnHeaderTuesday.Text = Global.lang.HPVDictionary["kDay_Tuesday"].ToString();
            columnHeaderWednesday.Text = Global.lang.HPVDictionary["kDay_Wednesday"].ToString();
            columnHeaderThursday.Text = Global.lang.HPVDictionary["kDay_Thursday"].ToString();
            columnHeaderFriday.Text = Global.lang.HPVDictionary["kDay_Friday"].ToString();
            columnHeaderSaturday.Text = Global.lang.HPVDictionary["kDay_Saturday"].ToString();
        }

        /// <summary>
        /// Returns an array of ColumnHeaders, which are ordered according to the
        /// current setting in app.mFile.ProjectHeader.WeekStartDay, or in the
        /// default order Sunday to Saturday if no project is opened at all.
        /// </summary>
        /// <returns>ordered array of all ColumnHeaders</returns>
        public ColumnHeader[] GetOrderedColumnHeaderArray()
		{
            ColumnHeader[] WeekUnordered = new ColumnHeader[]
            {
                columnHeaderFalse,
				columnHeaderSunday,
				columnHeaderMonday,
				columnHeaderTuesday,
				columnHeaderWednesday,
				columnHeaderThursday,
				columnHeaderFriday,
				columnHeaderSaturday
            };

			// Without an open project the default Sunday-first order is returned and columns is
			// left unchanged.
			if(!Global.app.mppIsOpen || Global.app.mFile == null || Global.app.mFile.ProjectHeader == null)
			{
                return WeekUnordered;
			}
            ColumnHeader[] WeekOrdered = new ColumnHeader[WeekUnordered.Length];
            int WeekStartDay = Global.app.mFile.ProjectHeader.WeekStartDay;

            // go through all available columns and find the Tag
            // and assign it to the right position in a new array
            foreach (ColumnHeader colHeader in WeekUnordered)
            {
                int tag = colHeader.Tag;
                if (tag < 0) WeekOrdered[0] = colHeader;
                else
                {
                    // Rotates so WeekStartDay lands at index 1; e.g. for WeekStartDay 1 (Monday),
                    // Monday tag 1 gives (1+6)%7+1 = 1 and Sunday tag 0 gives 6+1 = 7. For
                    // WeekStartDay in 0..6 the index stays within 1..7.
                    WeekOrdered[((tag + (7 - WeekStartDay )) % 7 )+ 1] = colHeader;
                    columns[((tag + (7 - WeekStartDay)) % 7)] = colHeader;
                    //columns are one pos smaller because WeekOrdered includes the "false/trueBar" column
                }
            }
            return WeekOrdered;
		}

        public void ReorderColumns()
        {
            // Rebuilding puts the bar column back at the front and undoes any trimming by
            // SetScroll.
            this.Columns.Clear();
            Columns.AddRange(GetOrderedColumnHeaderArray());
        }

        public void DrawHeader(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            Size = e.ClipRectangle.Size;
            Width = Size.Width;
            Height = Size.Height;
            // Seven equal slots from the painted width, e.g. 700 px gives 100 px each; the
            // per-column Width values are not used here.
            ColumnWidth = Width / 7;

            for (int i = 0; i < 7 && i < Columns.Count; i++)
            {
                AlveTra.Rectangle rect = new AlveTra.Rectangle(i * ColumnWidth, 1, ColumnWidth, Height);

                Font f = new Font("Arial", 10);
                StringFormat sf = new StringFormat { Alignment = Columns[i].TextAlign };
                sf.Trimming = StringTrimming.Character;
                sf.FormatFlags = StringFormatFlags.NoWrap;

                g.FillRectangle(Brushes.Gainsboro, rect);
                g.DrawString(Columns[i].Text, f, Brushes.Black, rect, sf);
                // The separator is drawn 2 px left of each slot's right edge.
                g.DrawLine(Pens.Gray, (i + 1) * ColumnWidth - 2, 0, (i + 1) * ColumnWidth - 2, Height);
            }
            Pen p = new Pen(Color.Gray, 2.0f);
            g.DrawLine(p, 0, Height, Width, Height);
        }

	

    }
}
