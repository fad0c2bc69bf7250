/*
 * Draws onto an Image's bitmap through one SKCanvas, keeping its own world matrix, device-space
 * clip and a stack of saved matrix and clip pairs. Clip changes go through Apply, which rebuilds
 * the canvas state from those fields, while transforms only reset the canvas matrix. Each shape
 * call makes its own SKPaint, from Fill for brushes or in Stroke for pens. Text passes through
 * Layout, which wraps and trims with Fit and Trim; MeasureString sizes the resulting lines and
 * DrawText places them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace AlveTra.PseudoDrawing
{
    /// <summary>
    /// Draws on an image through an SKCanvas, with the rules of System.Drawing's Graphics:
    /// world transform, a rectangular clip, Save/Restore, GDI+ pixel placement of pen strokes,
    /// and text laid out by StringFormat (alignment, wrapping, line limit, trimming, clipping).
    /// Sizes of fonts in points are taken at 96 dpi.
    /// </summary>
    public class Graphics : IDisposable
    {
        private readonly Image mImage;
        private readonly SKCanvas mCanvas;
        /// <summary>
        /// The world transform; every transform call pre-concatenates onto it, and the canvas
        /// matrix is reset from it after each stroke and each Apply.
        /// </summary>
        private SKMatrix mMatrix = SKMatrix.Identity;
        /// <summary>The clip, in device pixels.</summary>
        private SKRect mClip;
        /// <summary>
        /// Save pushes and Restore pops here; the canvas's own save stack is not used for this,
        /// since Apply collapses it to one level.
        /// </summary>
        private readonly Stack<Tuple<SKMatrix, SKRect>> mStates = new Stack<Tuple<SKMatrix, SKRect>>();

        public SmoothingMode SmoothingMode { get; set; }

        internal Graphics(Image image)
        {
            mImage = image;
            mCanvas = new SKCanvas(image.mBitmap);
            // Starts with the whole image as the clip and the identity matrix, which Apply then
            // writes to the canvas.
            mClip = SKRect.Create(0, 0, image.Width, image.Height);
            Apply();
        }

        /// <summary>A Graphics that draws on the image.</summary>
        public Graphics FromImage(Image image)
        {
            return new Graphics(image);
        }

        public void Dispose()
        {
            mCanvas.Dispose();
        }

        internal static SKColor ToSk(Color color)
        {
            // A null colour draws black; the ARGB int is cast to the uint Skia expects, keeping
            // its bits.
            return color == null ? SKColors.Black : new SKColor((uint)color.ToArgb());
        }

        private static SKRect ToSk(RectangleF r)
        {
            return SKRect.Create(r.X, r.Y, r.Width, r.Height);
        }

        #region State: transform, clip, Save and Restore

        private void Apply()
        {
            // Skia clips only ever shrink, so the canvas first drops to its base level, where no
            // clip or matrix is set; only then can a wider clip replace a narrower one.
            mCanvas.RestoreToCount(1);
            mCanvas.Save();
            // The clip is set while the matrix is still identity, so mClip is read in device
            // pixels; the world matrix follows.
            mCanvas.ClipRect(mClip);
            mCanvas.SetMatrix(mMatrix);
        }

        public void Save()
        {
            mStates.Push(Tuple.Create(mMatrix, mClip));
        }

        public void Restore()
        {
            // Pop on an empty stack throws InvalidOperationException, so each Restore needs an
            // earlier Save.
            Tuple<SKMatrix, SKRect> state = mStates.Pop();
            mMatrix = state.Item1;
            mClip = state.Item2;
            Apply();
        }

        public void TranslateTransform(float dx, float dy)
        {
            // Pre-concatenating moves along the current world axes: after RotateTransform(90),
            // TranslateTransform(10, 0) moves 10 units down the device y axis.
            mMatrix = mMatrix.PreConcat(SKMatrix.CreateTranslation(dx, dy));
            mCanvas.SetMatrix(mMatrix);
        }

        /// <summary>Rotates the world clockwise by the angle in degrees.</summary>
        public void RotateTransform(float angle)
        {
            mMatrix = mMatrix.PreConcat(SKMatrix.CreateRotationDegrees(angle));
            mCanvas.SetMatrix(mMatrix);
        }

        /// <summary>Replaces the clip by the rectangle, given in world coordinates.</summary>
        public void SetClip(RectangleF rect, CombineMode combineMode)
        {
            // The rectangle's corners go through the world matrix and Skia takes their
            // axis-aligned bounding box, so under a rotation the clip covers more than the rotated
            // rectangle.
            mClip = mMatrix.MapRect(ToSk(rect));
            Apply();
        }

        public void SetClip(RectangleF rect)
        {
            SetClip(rect, CombineMode.Replace);
        }

        /// <summary>The visible part of the clip, in world coordinates.</summary>
        private Rectangle VisibleClip()
        {
            SKRect r = mClip;
            // A clip lying wholly outside the image gives an empty rectangle at the origin.
            if (!r.IntersectsWith(SKRect.Create(0, 0, mImage.Width, mImage.Height)))
            {
                return Rectangle.Empty;
            }
            r.Intersect(SKRect.Create(0, 0, mImage.Width, mImage.Height));
            SKMatrix inverse;
            r = mMatrix.TryInvert(out inverse) ? inverse.MapRect(r) : SKRect.Empty;
            // The 0.001 tolerance keeps float error from adding a pixel: a right edge of 50.0003
            // gives Ceiling(49.9993) = 50, not 51, and a left edge of 9.9995 floors to 10.
            int x = (int)Math.Floor(r.Left + 0.001f), y = (int)Math.Floor(r.Top + 0.001f);
            return new Rectangle(x, y, (int)Math.Ceiling(r.Right - 0.001f) - x, (int)Math.Ceiling(r.Bottom - 0.001f) - y);
        }

        public Rectangle Clip
        {
            get { return VisibleClip(); }
            set { SetClip(value); }
        }

        public Rectangle ClipBounds
        {
            get { return VisibleClip(); }
            set { SetClip(value); }
        }

        public Rectangle VisibleClipBounds
        {
            get { return VisibleClip(); }
            set { SetClip(value); }
        }

        #endregion

        #region Shapes

        public void Clear(Color color)
        {
            mCanvas.Clear(ToSk(color));
        }

        private SKPaint Fill(Brush brush)
        {
            // Anti-aliasing follows SmoothingMode; the caller owns and disposes the paint.
            return new SKPaint { Style = SKPaintStyle.Fill, Color = ToSk(brush.Color), Shader = brush.CreateShader(), IsAntialias = SmoothingMode == SmoothingMode.AntiAlias };
        }

        /// <summary>
        /// Strokes with the pen. As in GDI+, a line of odd width on whole coordinates covers
        /// the pixels to the right and below it, so strokes are drawn half a pixel over.
        /// </summary>
        private void Stroke(Pen pen, Action<SKPaint> draw)
        {
            // The width used for dash scaling and the pixel offset is at least 1, while a pen
            // thinner than 1 strokes with width 0, which Skia draws as a one-pixel hairline.
            float width = Math.Max(1f, pen.Width);
            using (SKPaint paint = new SKPaint { Style = SKPaintStyle.Stroke, Color = ToSk(pen.Color), StrokeWidth = pen.Width < 1 ? 0 : pen.Width, IsAntialias = SmoothingMode == SmoothingMode.AntiAlias })
            {
                // A dash pattern is given in pen widths, so with width 2 a pattern {3, 1} becomes
                // 6 pixels on and 2 off; Dot gives one width on and one off.
                float[] dashes = pen.DashPattern != null ? pen.DashPattern.Select(d => d * width).ToArray()
                    : pen.DashStyle == DashStyle.Dot ? new float[] { width, width } : null;
                if (dashes != null)
                {
                    paint.PathEffect = SKPathEffect.CreateDash(dashes, 0);
                }
                // Widths 1 and 3 shift by 0.5 and width 2 does not; width 0.5 counts as 1 and
                // shifts, and Math.Round rounds halves to even, so 2.5 counts as 2.
                float offset = (int)Math.Round(width) % 2 == 1 ? 0.5f : 0f;
                // Translate acts along the current world axes, and the SetMatrix after drawing
                // undoes it.
                mCanvas.Translate(offset, offset);
                draw(paint);
                mCanvas.SetMatrix(mMatrix);
            }
        }

        private static SKPath Polygon(PointF[] points)
        {
            SKPath path = new SKPath();
            path.AddPoly(points.Select(p => new SKPoint(p.X, p.Y)).ToArray(), true);
            return path;
        }

        public void DrawLine(Pen pen, float x1, float y1, float x2, float y2)
        {
            Stroke(pen, paint => mCanvas.DrawLine(x1, y1, x2, y2, paint));
        }

        public void DrawLine(Pen pen, PointF pt1, PointF pt2)
        {
            DrawLine(pen, pt1.X, pt1.Y, pt2.X, pt2.Y);
        }

        public void DrawRectangle(Pen pen, float x, float y, float width, float height)
        {
            Stroke(pen, paint => mCanvas.DrawRect(x, y, width, height, paint));
        }

        public void DrawRectangle(Pen pen, RectangleF rect)
        {
            DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
        }

        public void DrawRectangles(Pen pen, RectangleF[] rects)
        {
            foreach (RectangleF rect in rects)
            {
                DrawRectangle(pen, rect);
            }
        }

        public void DrawPolygon(Pen pen, PointF[] points)
        {
            using (SKPath path = Polygon(points))
            {
                Stroke(pen, paint => mCanvas.DrawPath(path, paint));
            }
        }

        public void DrawEllipse(Pen pen, float x, float y, float width, float height)
        {
            Stroke(pen, paint => mCanvas.DrawOval(SKRect.Create(x, y, width, height), paint));
        }

        /// <summary>Draws the arc of the ellipse in the rectangle from startAngle, sweeping clockwise (degrees).</summary>
        public void DrawArc(Pen pen, RectangleF rect, float startAngle, float sweepAngle)
        {
            // Skia also measures degrees clockwise from the positive x axis; false leaves the
            // arc's ends unjoined to the centre.
            Stroke(pen, paint => mCanvas.DrawArc(ToSk(rect), startAngle, sweepAngle, false, paint));
        }

        public void DrawPath(Pen pen, GraphicsPath path)
        {
            Stroke(pen, paint => mCanvas.DrawPath(path.mPath, paint));
        }

        public void FillRectangle(Brush brush, float x, float y, float width, float height)
        {
            using (SKPaint paint = Fill(brush))
            {
                mCanvas.DrawRect(x, y, width, height, paint);
            }
        }

        public void FillRectangle(Brush brush, RectangleF rect)
        {
            FillRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height);
        }

        public void FillPolygon(Brush brush, params PointF[] points)
        {
            using (SKPaint paint = Fill(brush))
            using (SKPath path = Polygon(points))
            {
                mCanvas.DrawPath(path, paint);
            }
        }

        public void FillEllipse(Brush brush, float x, float y, float width, float height)
        {
            using (SKPaint paint = Fill(brush))
            {
                mCanvas.DrawOval(SKRect.Create(x, y, width, height), paint);
            }
        }

        /// <summary>Fills the slice of the ellipse in the rectangle from startAngle, sweeping clockwise (degrees).</summary>
        public void FillPie(Brush brush, RectangleF rect, float startAngle, float sweepAngle)
        {
            using (SKPaint paint = Fill(brush))
            {
                // Passing true joins both ends to the centre, which makes the slice.
                mCanvas.DrawArc(ToSk(rect), startAngle, sweepAngle, true, paint);
            }
        }

        public void FillPath(Brush brush, GraphicsPath path)
        {
            using (SKPaint paint = Fill(brush))
            {
                mCanvas.DrawPath(path.mPath, paint);
            }
        }

        public void DrawImage(Image image, RectangleF rect)
        {
            mCanvas.DrawBitmap(image.mBitmap, ToSk(rect));
        }

        public void DrawImage(Image image, float x, float y, float width, float height)
        {
            DrawImage(image, new RectangleF(x, y, width, height));
        }

        public void DrawImage(Image image, float x, float y)
        {
            DrawImage(image, new RectangleF(x, y, image.Width, image.Height));
        }

        /// <summary>Draws the part srcRect of the image at its own size at (x, y).</summary>
        public void DrawImage(Image image, float x, float y, RectangleF srcRect, GraphicsUnit srcUnit)
        {
            mCanvas.DrawBitmap(image.mBitmap, ToSk(srcRect), SKRect.Create(x, y, srcRect.Width, srcRect.Height));
        }

        #endregion

        #region Text

        /// <summary>
        /// Breaks text into the lines that show in a layout box (width or height 0: no limit).
        /// Lines wrap at words, or at characters for a word wider than the box, unless NoWrap.
        /// Without LineLimit a last line that shows only in part is kept. When text is left over,
        /// or a NoWrap line is too wide, the last line is trimmed as format.Trimming says.
        /// </summary>
        private static List<string> Layout(string text, SKFont font, float width, float height, StringFormat format, out int charactersFitted)
        {
            List<string> lines = new List<string>();
            // Wrapping needs a width; a width of 0 or NoWrap keeps each paragraph on one line.
            bool wrap = width > 0 && (format == null || (format.FormatFlags & StringFormatFlags.NoWrap) == 0);
            StringTrimming trimming = format == null ? StringTrimming.Character : format.Trimming;
            // Each newline, as \n or \r\n, starts a new line; null text is read as empty.
            foreach (string paragraph in (text ?? "").Replace("\r\n", "\n").Split('\n'))
            {
                string rest = paragraph;
                // A rest of one character is never split, so a character wider than the box stays
                // on its own line and the loop always ends.
                while (wrap && rest.Length > 1 && font.MeasureText(rest) > width)
                {
                    int n = Fit(rest, font, width, "");
                    // LastIndexOf searches back from index n, and the break moves there only when
                    // n falls inside a word and a space lies after index 0: "aa bbbb" with room
                    // for four characters gives n = 4, so the line is "aa" and the rest "bbbb".
                    int space = rest.LastIndexOf(' ', n);
                    if (space > 0 && rest[n] != ' ')
                    {
                        n = space;
                    }
                    lines.Add(rest.Substring(0, n).TrimEnd());
                    rest = rest.Substring(n).TrimStart(' ');
                }
                lines.Add(rest);
            }
            if (text == null || text.Length == 0)
            {
                // Splitting empty text still yields one empty line; clearing it makes empty text
                // measure as no lines and zero height.
                lines.Clear();
            }
            int count = lines.Count;
            if (height > 0)
            {
                bool lineLimit = format != null && (format.FormatFlags & StringFormatFlags.LineLimit) != 0;
                double shown = height / font.Spacing;
                // LineLimit keeps only whole lines, otherwise a partly visible line counts: height
                // 50 with spacing 20 gives 2.5, so 2 lines with LineLimit and 3 without; height 40
                // gives 2 either way, thanks to the tolerance.
                count = Math.Min(count, (int)(lineLimit ? Math.Floor(shown + 0.001) : Math.Ceiling(shown - 0.001)));
            }
            if (count < lines.Count)
            {
                if (count > 0)
                {
                    // Every hidden line is joined onto the last shown one with spaces, then
                    // trimmed with cut set, so EllipsisCharacter trimming always ends that line
                    // with an ellipsis.
                    lines[count - 1] = Trim(string.Join(" ", lines.Skip(count - 1)), font, width > 0 ? width : float.MaxValue, trimming, true);
                }
                lines.RemoveRange(count, lines.Count - count);
            }
            else if (!wrap && width > 0)
            {
                // With NoWrap and a width, each line wider than the box is trimmed; a line that
                // fits is left alone.
                for (int i = 0; i < lines.Count; i++)
                {
                    lines[i] = Trim(lines[i], font, width, trimming, false);
                }
            }
            // Counts the shown characters without a trailing ellipsis; newlines and the spaces
            // dropped at breaks are not counted.
            charactersFitted = lines.Sum(l => l.TrimEnd('\u2026').Length);
            return lines;
        }

        /// <summary>How many leading characters of s, followed by the suffix, fit the width (at least one): a binary search, as a longer prefix is never narrower.</summary>
        private static int Fit(string s, SKFont font, float width, string suffix)
        {
            int low = 1, high = s.Length;
            while (low < high)
            {
                // Rounding the midpoint up makes each step move low or high, so the search ends:
                // if 6 of 10 characters fit, n runs 6 (fits), 8 (too wide), 7 (too wide), leaving
                // 6.
                int n = (low + high + 1) / 2;
                if (font.MeasureText(s.Substring(0, n) + suffix) > width)
                {
                    high = n - 1;
                }
                else
                {
                    low = n;
                }
            }
            return low;
        }

        /// <summary>
        /// Shortens s to the width, adding an ellipsis only for EllipsisCharacter; with cut the
        /// ellipsis is added even when s fits, marking that lines were hidden.
        /// </summary>
        private static string Trim(string s, SKFont font, float width, StringTrimming trimming, bool cut)
        {
            if (!cut && font.MeasureText(s) <= width)
            {
                return s;
            }
            string ellipsis = trimming == StringTrimming.EllipsisCharacter ? "\u2026" : "";
            int n = font.MeasureText(s + ellipsis) <= width ? s.Length : Fit(s, font, width, ellipsis);
            // Word trimming backs up to the last space before a break inside a word, unless that
            // space is missing or at index 0.
            if (trimming == StringTrimming.Word && n < s.Length && s[n] != ' ' && s.LastIndexOf(' ', n) > 0)
            {
                n = s.LastIndexOf(' ', n);
            }
            // With EllipsisCharacter, "abcdefg" where only four characters plus the ellipsis fit
            // becomes "abcd" and the ellipsis; other trimming modes add nothing.
            return s.Substring(0, n).TrimEnd() + (cut || n < s.Length ? ellipsis : "");
        }

        private static SizeF Measure(List<string> lines, SKFont font)
        {
            // Width is the widest line, 0 when there are none; height is one Spacing per line,
            // with no padding.
            return new SizeF(lines.Select(l => font.MeasureText(l)).DefaultIfEmpty(0f).Max(), lines.Count * font.Spacing);
        }

        public SizeF MeasureString(string text, Font font)
        {
            return MeasureString(text, font, 0, null);
        }

        public SizeF MeasureString(string text, Font font, int width)
        {
            return MeasureString(text, font, width, null);
        }

        public SizeF MeasureString(string text, Font font, int width, StringFormat format)
        {
            int characters;
            return Measure(Layout(text, font.SkFont, width, 0, format, out characters), font.SkFont);
        }

        public SizeF MeasureString(string text, Font font, SizeF layoutArea, StringFormat format, out int charactersFitted, out int linesFilled)
        {
            List<string> lines = Layout(text, font.SkFont, layoutArea.Width, layoutArea.Height, format, out charactersFitted);
            linesFilled = lines.Count;
            return Measure(lines, font.SkFont);
        }

        /// <summary>The width of the text as drawn (MeasureString adds no padding here, so it is the same).</summary>
        public SizeF MeasureStringExact(string text, Font font)
        {
            return MeasureString(text, font);
        }

        /// <summary>The height of one line of the font; the same on screen and in print.</summary>
        public float MeasureHeightFloat(Font font, bool print)
        {
            return font.SkFont.Spacing;
        }

        /// <summary>Draws the text in the layout box (width and height 0: from the point, no limit).</summary>
        private void DrawText(string text, Font font, Brush brush, float x, float y, float width, float height, StringFormat format)
        {
            SKFont skFont = font.SkFont;
            int characters;
            List<string> lines = Layout(text, skFont, width, height, format, out characters);
            StringAlignment align = format == null ? StringAlignment.Near : format.Alignment;
            StringAlignment lineAlign = format == null ? StringAlignment.Near : format.LineAlignment;
            float blockHeight = lines.Count * skFont.Spacing;
            // Near puts the block at y, Center halfway down and Far at the bottom: in a box 100
            // high, three lines of spacing 20 start at y + 20 centred or y + 40 far. With height 0
            // the offset is negative, so Center centres on y and Far ends at y.
            float top = y + (lineAlign == StringAlignment.Near ? 0 : (height - blockHeight) / (lineAlign == StringAlignment.Center ? 2 : 1));
            // Text is clipped to the box only when both sides are positive and NoClip is not set.
            bool clip = width > 0 && height > 0 && (format == null || (format.FormatFlags & StringFormatFlags.NoClip) == 0);
            using (SKPaint paint = Fill(brush))
            {
                paint.IsAntialias = true;
                // This canvas Save and the Restore below keep the text clip out of the Graphics
                // clip.
                mCanvas.Save();
                if (clip)
                {
                    mCanvas.ClipRect(SKRect.Create(x, y, width, height));
                }
                for (int i = 0; i < lines.Count; i++)
                {
                    float lineWidth = skFont.MeasureText(lines[i]);
                    float left = x + (align == StringAlignment.Near ? 0 : (width - lineWidth) / (align == StringAlignment.Center ? 2 : 1));
                    // Skia's Ascent is negative, so subtracting it moves down from the line top to
                    // the baseline.
                    float baseline = top + i * skFont.Spacing - skFont.Metrics.Ascent;
                    mCanvas.DrawText(lines[i], left, baseline, skFont, paint);
                    // Fonts without an underline thickness fall back to a fourteenth of the size,
                    // and never under one pixel.
                    float thickness = Math.Max(1f, skFont.Metrics.UnderlineThickness ?? skFont.Size / 14);
                    if ((font.Style & FontStyle.Underline) != 0)
                    {
                        // The underline position is measured from the baseline, positive
                        // downwards; the fallback is a tenth of the size below it.
                        mCanvas.DrawRect(left, baseline + (skFont.Metrics.UnderlinePosition ?? skFont.Size / 10), lineWidth, thickness, paint);
                    }
                    if ((font.Style & FontStyle.Strikeout) != 0)
                    {
                        // The strikeout fallback sits a third of the size above the baseline.
                        mCanvas.DrawRect(left, baseline + (skFont.Metrics.StrikeoutPosition ?? -skFont.Size / 3), lineWidth, thickness, paint);
                    }
                }
                mCanvas.Restore();
            }
        }

        public void DrawString(string s, Font font, Brush brush, float x, float y)
        {
            DrawText(s, font, brush, x, y, 0, 0, null);
        }

        public void DrawString(string s, Font font, Brush brush, PointF point)
        {
            DrawText(s, font, brush, point.X, point.Y, 0, 0, null);
        }

        public void DrawString(string s, Font font, Brush brush, RectangleF layoutRectangle)
        {
            DrawString(s, font, brush, layoutRectangle, null);
        }

        public void DrawString(string s, Font font, Brush brush, RectangleF layoutRectangle, StringFormat format)
        {
            DrawText(s, font, brush, layoutRectangle.X, layoutRectangle.Y, layoutRectangle.Width, layoutRectangle.Height, format);
        }

        public void DrawString(string s, Font font, Brush brush, float x, float y, float width, float height, StringFormat format)
        {
            DrawText(s, font, brush, x, y, width, height, format);
        }

        /// <summary>The port's overload with two more options; every caller passes 0 and false, which leave the drawing as the five-argument overload does.</summary>
        public void DrawString(string s, Font font, Brush brush, RectangleF layoutRectangle, StringFormat format, int option, bool flag)
        {
            DrawString(s, font, brush, layoutRectangle, format);
        }

        #endregion
    }
}
