using System;
using AlveTra;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using Velvario.HPV_Solo.Screens.Calendar;
using Velvario.MPPPCL.Mpp;

namespace Example
{
    public static partial class Program
    {
        /// <summary>
        /// The calendar of the sample project: the month label, the week-day header and five weeks of day cells with each
        /// task's bar across its days (Implementation split for two days, shown dashed), the milestones black; Testing selected.
        /// </summary>
        static void Calendar(string path)
        {
            MPPFile file = SampleProject.Build();
            file.GetTaskById(6).Split(new DateTime(2024, 1, 22, 8, 0, 0), new DateTime(2024, 1, 24, 8, 0, 0));
            Global.app = new Global.App(file);
            string month = "";
            SCalendar view = CalendarView(file, m => month = m);
            CalendarTable table = view.calendarTable;
            table.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 3 * table.ColumnWidth + 20, 4 * table.RowHeight + 20, 0));
            Snapshot(view.Width, view.Height, path, g =>
            {
                g.DrawString(month, new Font("DejaVu Sans", 14, FontStyle.Bold), Brushes.Black, 8, 6);
                PaintCalendar(view, g);
            });
        }

        /// <summary>Creates the calendar view of the file, fills it and lays its parts out: the month label's panel, the header under it, five weeks of the table, the scroll bar at the right.</summary>
        public static SCalendar CalendarView(MPPFile file, Action<string> monthLabel)
        {
            SCalendar view = new SCalendar();
            Global.app.activeView = Global.app.upperView = view;
            view.OnMonthLabelChanged = monthLabel;
            view.View = file.Views["Calendar"];
            view.Fill(file, "Calendar");
            view.Size = new Size(996, 640);
            view.vScrollBar.Bounds = new Rectangle(980, 60, 16, 580);
            view.SetWidth();
            view.calendarTable.Bounds = new Rectangle(0, 60, view.calendarTable.Width, 580);
            view.ZoomOut();
            return view;
        }

        /// <summary>Paints the header and the table with one Graphics, each at its place under the month label.</summary>
        public static void PaintCalendar(SCalendar view, Graphics g)
        {
            CalendarTable table = view.calendarTable;
            g.Save();
            g.TranslateTransform(0, 34);
            view.calendarHeader.DrawHeader(new PaintEventArgs(g, new Rectangle(0, 0, table.Width, 24)));
            g.Restore();
            PaintAt(g, table.Bounds, table.OnPaint);
        }
    }
}
