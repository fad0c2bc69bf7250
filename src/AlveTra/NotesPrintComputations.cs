/*
 * Splits the notes of each task or resource into text lines and packs them into PageInfoNotes
 * pages, each holding as many lines as fit in the page height at the given zoom. The constructor
 * fills PagesInfo once, ahead of printing. PrintPage then draws the Lines of one such page,
 * splitting each line at its first tab into two columns.
 */
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using AlveTra.PseudoDrawing;

namespace AlveTra
{
    /// <summary>Lays the notes of tasks and resources out in pages: a line with the item's ID and name, then the lines of its notes.</summary>
    public class NotesPrintComputations
    {
        static readonly Font NotesFont = new Font("Arial", 8);
        public ArrayList PagesInfo = new ArrayList();

        public NotesPrintComputations(ArrayList items, SizeF pageSize, Point zoom, Graphics g)
        {
            // y starts at the page height so that the very first line opens a page; at zoom.Y 150
            // each line counts 1.5 times the measured "Xg" height.
            float lineHeight = g.MeasureString("Xg", NotesFont).Height * zoom.Y / 100f, y = pageSize.Height;
            PageInfoNotes page = null;
            foreach (object item in items)
            {
                Task task = item as Task;
                Resource resource = item as Resource;
                RichTextBox rich = new RichTextBox();
                rich.Rtf = task != null ? task.Notes : resource.Notes;
                // The header line puts a tab between the ID and the name, so PrintPage draws the
                // name in the indented column.
                ArrayList lines = new ArrayList { task != null ? task.VisibleID + "\t" + task.Name : resource.ID + "\t" + resource.Name };
                foreach (string line in rich.Lines)
                    lines.Add("\t" + line);
                foreach (string line in lines)
                {
                    // A line that would pass the page bottom opens a new page and resets y, so a
                    // page never takes more lines than fit.
                    if (y + lineHeight > pageSize.Height)
                    {
                        page = new PageInfoNotes { Zoom = zoom };
                        PagesInfo.Add(page);
                        y = 0;
                    }
                    page.Lines.Add(line);
                    y += lineHeight;
                }
            }
        }

        /// <summary>Prints the lines of a notes page inside the page's margins, the notes indented under their item.</summary>
        public static void PrintPage(PrintPageEventArgs e, ArrayList lines, Point zoom)
        {
            Font font = new Font(NotesFont.FontFamily, NotesFont.Size * zoom.Y / 100f, NotesFont.Style);
            float y = e.MarginBounds.Top, lineHeight = e.Graphics.MeasureString("Xg", font).Height;
            foreach (string line in lines)
            {
                // The split is at the first tab only, so any later tabs stay in parts[1]; note
                // lines begin with a tab, which leaves parts[0] empty.
                string[] parts = line.Split(new[] { '\t' }, 2);
                e.Graphics.DrawString(parts[0], font, Brushes.Black, e.MarginBounds.Left, y);
                // The second column sits 40 units right of the margin, scaled by zoom.X: at zoom
                // 150 that is 60.
                e.Graphics.DrawString(parts[1], font, Brushes.Black, e.MarginBounds.Left + 40 * zoom.X / 100f, y);
                y += lineHeight;
            }
        }
    }
}
