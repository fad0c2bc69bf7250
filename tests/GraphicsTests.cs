/*
 * Tests the pseudo-drawing Graphics by drawing into a Bitmap and reading the pixels back with
 * SkiaSharp. Pixels saves the bitmap to a temporary file and decodes it, Render draws on a fresh
 * bitmap, and Ink finds the box around the non-white pixels so that text placement can be checked
 * within pixel tolerances. The tests cover string alignment and clipping, wrapping and trimming as
 * reported by MeasureString, and the saving and restoring of clip and transforms.
 */
using System;
using System.IO;
using AlveTra;
using AlveTra.PseudoDrawing;
using SkiaSharp;
using Xunit;

namespace Tests
{
    public class GraphicsTests
    {
        /// <summary>The bitmap's pixels, read back from its PNG.</summary>
        internal static SKBitmap Pixels(Bitmap bitmap)
        {
            string path = Path.GetTempFileName();
            bitmap.Save(path);
            SKBitmap pixels = SKBitmap.Decode(path);
            // The file is deleted once it is decoded, so each call cleans up after itself.
            File.Delete(path);
            return pixels;
        }

        /// <summary>Draws on a new bitmap of the given size and gives its pixels, read back from its PNG.</summary>
        internal static SKBitmap Render(int width, int height, Action<Graphics> draw)
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics g = Measurement.Graphics.FromImage(bitmap))
            {
                draw(g);
            }
            return Pixels(bitmap);
        }

        /// <summary>Draws on white and gives the bounds of what is not white.</summary>
        static SKRectI Ink(Action<Graphics> draw)
        {
            // At 120 by 80 the bitmap is larger than the 100 by 60 rectangles drawn into, so ink
            // outside them would still show.
            SKBitmap pixels = Render(120, 80, g =>
            {
                g.Clear(Color.White);
                draw(g);
            });
            return Ink(pixels, new SKRectI(0, 0, pixels.Width, pixels.Height));
        }

        /// <summary>The bounds of what is not white in the area of the pixels (left above right if nothing is).</summary>
        internal static SKRectI Ink(SKBitmap pixels, SKRectI area)
        {
            // The start box is inside out, with MaxValue for left and top and MinValue for right
            // and bottom, so the first non-white pixel sets all four sides; Right and Bottom are
            // one past the last pixel, so ink only in column 5 gives Left 5 and Right 6.
            SKRectI ink = new SKRectI(int.MaxValue, int.MaxValue, int.MinValue, int.MinValue);
            for (int y = area.Top; y < area.Bottom; y++)
                for (int x = area.Left; x < area.Right; x++)
                    if (pixels.GetPixel(x, y) != SKColors.White)
                        ink = new SKRectI(Math.Min(ink.Left, x), Math.Min(ink.Top, y), Math.Max(ink.Right, x + 1), Math.Max(ink.Bottom, y + 1));
            return ink;
        }

        [Fact]
        public void StringsAlignInTheirRectangleAndAreClippedToIt()
        {
            Font font = new Font("Arial", 12);
            SKRectI far = Ink(g => g.DrawString("W", font, Brushes.Black, new RectangleF(0, 0, 100, 60),
                new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Far }));
            // Far alignment brings the glyph to within 5 pixels of the right edge at 100 and into
            // the last 10 pixels of the 60-pixel height.
            Assert.InRange(far.Right, 95, 100);
            Assert.InRange(far.Bottom, 50, 60);
            SKRectI centre = Ink(g => g.DrawString("W", font, Brushes.Black, 0, 0, 100, 60, new StringFormat { Alignment = StringAlignment.Center }));
            Assert.InRange((centre.Left + centre.Right) / 2, 48, 52);
            Assert.InRange(centre.Top, 0, 8);

            // a second line that shows only in part is cut at the rectangle, unless NoClip
            SKRectI clipped = Ink(g => g.DrawString("W\nW", font, Brushes.Black, new RectangleF(0, 0, 100, 25)));
            SKRectI unclipped = Ink(g => g.DrawString("W\nW", font, Brushes.Black, new RectangleF(0, 0, 100, 25), new StringFormat(StringFormatFlags.NoClip)));
            // The cut second line ends exactly at the rectangle's bottom of 25.
            Assert.Equal(25, clipped.Bottom);
            Assert.True(unclipped.Bottom > 30);
        }

        [Fact]
        public void TextWrapsAtWordsAndHonoursLineLimitAndTrimming()
        {
            using (Graphics g = Measurement.Graphics)
            {
                Font font = new Font("Arial", 10);
                string text = "alpha beta gamma";
                float line = g.MeasureString("alpha", font).Height;
                SizeF twoWords = g.MeasureString("alpha beta", font);
                int fitted, lines;

                // The width fits "alpha beta" plus one pixel, so "gamma" wraps onto a second line
                // and the height is two lines.
                SizeF wrapped = g.MeasureString(text, font, new SizeF(twoWords.Width + 1, 0), new StringFormat(), out fitted, out lines);
                Assert.Equal(2, lines);
                Assert.Equal(2 * line, wrapped.Height, 2);
                Assert.Equal(1, (int)(g.MeasureString(text, font, (int)twoWords.Width + 1, new StringFormat(StringFormatFlags.NoWrap)).Height / line));

                // one and a half lines of room: LineLimit shows only whole lines
                g.MeasureString(text, font, new SizeF(twoWords.Width + 1, line * 1.5f), new StringFormat(), out fitted, out lines);
                Assert.Equal(2, lines);
                g.MeasureString(text, font, new SizeF(twoWords.Width + 1, line * 1.5f), new StringFormat(StringFormatFlags.LineLimit), out fitted, out lines);
                Assert.Equal(1, lines);

                // a line too wide is trimmed at a word, a character, or a character before an ellipsis
                StringFormat noWrap = new StringFormat(StringFormatFlags.NoWrap) { Trimming = StringTrimming.Word };
                // The area is one line high and fits "alpha beta ga", 13 characters; word trimming
                // stops after "alpha beta" (10), character trimming keeps all 13, and the ellipsis
                // takes room, so fewer fit.
                SizeF area = new SizeF(g.MeasureString("alpha beta ga", font).Width + 1, line);
                g.MeasureString(text, font, area, noWrap, out fitted, out lines);
                Assert.Equal(10, fitted);
                noWrap.Trimming = StringTrimming.Character;
                g.MeasureString(text, font, area, noWrap, out fitted, out lines);
                Assert.Equal(13, fitted);
                noWrap.Trimming = StringTrimming.EllipsisCharacter;
                g.MeasureString(text, font, area, noWrap, out fitted, out lines);
                Assert.True(fitted < 13);
            }
        }

        [Fact]
        public void ClipAndTransformsAreSavedAndRestored()
        {
            Bitmap bitmap = new Bitmap(40, 40);
            using (Graphics g = Measurement.Graphics.FromImage(bitmap))
            {
                g.Save();
                g.TranslateTransform(10, 10);
                // The clip is set after the translation and reads back in translated coordinates,
                // so the red fill lands only on device pixels 10 to 20.
                g.SetClip(new Rectangle(0, 0, 10, 10));
                Assert.Equal(new Rectangle(0, 0, 10, 10), g.Clip);
                g.FillRectangle(Brushes.Red, 0, 0, 40, 40);
                g.Restore();
                // Restore brings back the untransformed, unclipped state covering the whole 40 by
                // 40 bitmap.
                Assert.Equal(new Rectangle(0, 0, 40, 40), g.ClipBounds);

                g.FillRectangle(Brushes.Blue, 0, 0, 5, 5);
                g.TranslateTransform(40, 20);
                // After translating by (40, 20), a 90-degree turn maps a point (x, y) to (40 - y,
                // 20 + x); the 10 by 5 rectangle lands on x 35 to 40 and y 20 to 30, and the
                // bitmap seen in these coordinates spans x -20 to 20 and y 0 to 40.
                g.RotateTransform(90);
                g.FillRectangle(Brushes.Red, 0, 0, 10, 5);
                Assert.Equal(new Rectangle(-20, 0, 40, 40), g.VisibleClipBounds);
            }
            SKBitmap pixels = Pixels(bitmap);
            Assert.Equal(SKColors.Red, pixels.GetPixel(15, 15));
            // The bitmap was never cleared, so a pixel outside every fill stays transparent.
            Assert.Equal(SKColor.Empty, pixels.GetPixel(25, 25));
            Assert.Equal(SKColors.Blue, pixels.GetPixel(2, 2));
            Assert.Equal(SKColors.Red, pixels.GetPixel(37, 25));
            Assert.Equal(SKColor.Empty, pixels.GetPixel(37, 15));
        }
    }
}
