using System;
using System.Linq;
using AlveTra.PMO.Legend;
using AlveTra.PseudoDrawing;
using SkiaSharp;
using Xunit;

namespace Tests
{
    public class LegendTests
    {
        [Fact]
        public void LegendDrawsEachItemsColourWhereItsColumnPutsIt()
        {
            ViewLegendControl legend = new ViewLegendControl { Width = 400, Height = 100 };
            string[] titles = { "Critical", "Task", "Milestone", "Project Summary" };
            Color[] colours = { Color.Red, Color.Blue, Color.Lime, Color.Navy };
            for (int i = 0; i < titles.Length; i++)
            {
                legend.AddItem(titles[i], colours[i]);
            }
            SKBitmap pixels = GraphicsTests.Render(400, 100, g =>
            {
                g.Clear(Color.White);
                legend.Draw(g);
            });

            int columnWidth;
            using (Graphics g = Measurement.Graphics)
            {
                // This is the widest title in Arial 11, rounded up, plus 26. For example, a widest
                // title of 100.3 px gives a column 127 px wide.
                columnWidth = (int)Math.Ceiling(titles.Max(t => g.MeasureString(t, new Font("Arial", 11)).Width)) + 26;
            }
            for (int i = 0; i < titles.Length; i++)
            {
                // below the 32-pixel title two 22-pixel cells fit in 100 pixels, then a new column starts
                int x = 16 + i / 2 * (columnWidth + 8), y = 32 + i % 2 * 26;
                // The grey is the swatch border at the cell's top-left corner. The fill is checked
                // 10 px inside it.
                Assert.Equal(new SKColor(159, 159, 159), pixels.GetPixel(x, y));
                Assert.Equal(new SKColor((uint)colours[i].ToArgb()), pixels.GetPixel(x + 10, y + 10));
            }
            // "Project Summary" is wider than 100 px: it is drawn on one line in its column's width, so text shows right of 100 px
            int right = 16 + columnWidth + 8 + 26 + 100;
            // This scans a 20x22 block row by row (k % 20 across, k / 20 down) and passes on any
            // pixel with red under 128. The white background has red 255, so only ink can match.
            Assert.Contains(Enumerable.Range(0, 20 * 22), k => pixels.GetPixel(right + k % 20, 58 + k / 20).Red < 128);
        }
    }
}
