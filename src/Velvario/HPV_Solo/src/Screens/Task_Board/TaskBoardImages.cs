/*
 * Draws the task board's three icons into bitmaps, once when the class is first used. They are
 * held in an image list whose positions follow the order they are added.
 */
using AlveTra.PseudoDrawing;

namespace Velvario.HPV_Solo.src.Screens.Task_Board
{
    /// <summary>The task board's icons: 0 close (26 x 26), 1 task complete (16 x 16), 2 resources (13 x 13).</summary>
    public static class TaskBoardImages
    {
        /// <summary>
        /// Built by the static initializer, so every caller shares this one list.
        /// </summary>
        public static readonly ImageList agileImages = Images();

        static ImageList Images()
        {
            Pen grey = new Pen(Color.FromArgb(255, 105, 105, 105), 2), white = new Pen(Color.White, 2);
            Brush green = new SolidBrush(Color.FromArgb(255, 37, 99, 35)), person = new SolidBrush(Color.FromArgb(255, 105, 105, 105));
            Bitmap close = new Bitmap(26, 26), done = new Bitmap(16, 16), resources = new Bitmap(13, 13);
            using (Graphics g = new Graphics(close))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawLine(grey, 8, 8, 18, 18);
                g.DrawLine(grey, 18, 8, 8, 18);
            }
            using (Graphics g = new Graphics(done))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // A green disc filling the 16 by 16 bitmap, with a white tick from (4,8) down to
                // (7,11) and up to (12,5).
                g.FillEllipse(green, 0, 0, 16, 16);
                g.DrawLine(white, 4, 8, 7, 11);
                g.DrawLine(white, 7, 11, 12, 5);
            }
            using (Graphics g = new Graphics(resources))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // The head is a 6-pixel circle centred at x 6.5, the middle of the 13-pixel width.
                g.FillEllipse(person, 3.5f, 0, 6, 6);
                // The body is the upper half (180 to 360 degrees) of an ellipse 13 wide and 12
                // tall starting at y 7. That half spans y 7 to 13 and fits the bitmap.
                g.FillPie(person, new AlveTra.RectangleF(0, 7, 13, 12), 180, 180);
            }
            ImageList list = new ImageList();
            // The order here sets the indices 0, 1 and 2 that callers use.
            list.Images.AddRange(new Image[] { close, done, resources });
            return list;
        }
    }
}
