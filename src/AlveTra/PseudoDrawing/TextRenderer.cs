namespace AlveTra.PseudoDrawing
{
    /// <summary>
    /// Draws and measures text as WinForms' TextRenderer does, through Graphics' text layout: unless NoPadding is asked,
    /// the text keeps a padding of a sixth of the font height on its left and right (in the measured width too).
    /// </summary>
    public static class TextRenderer
    {
        public static Size MeasureText(Graphics g, string text, Font font)
        {
            SizeF size = g.MeasureString(text, font);
            return new Size((int)System.Math.Ceiling(size.Width) + 2 * Padding(font), (int)System.Math.Ceiling(size.Height));
        }

        public static void DrawText(Graphics g, string text, Font font, RectangleF bounds, Color foreColor, TextFormatFlags flags)
        {
            if ((flags & TextFormatFlags.NoPadding) == 0)
                bounds = new RectangleF(bounds.X + Padding(font), bounds.Y, bounds.Width - 2 * Padding(font), bounds.Height);
            StringFormat format = new StringFormat((flags & TextFormatFlags.WordBreak) != 0 ? 0 : StringFormatFlags.NoWrap);
            format.Alignment = (flags & TextFormatFlags.Right) != 0 ? StringAlignment.Far
                : (flags & TextFormatFlags.HorizontalCenter) != 0 ? StringAlignment.Center : StringAlignment.Near;
            if ((flags & TextFormatFlags.NoPrefix) == 0 && text != null)
            {
                // '&' marks a mnemonic and is not shown; "&&" shows one '&'
                text = text.Replace("&&", "\0").Replace("&", "").Replace("\0", "&");
            }
            g.DrawString(text, font, new SolidBrush(foreColor), bounds, format);
        }

        public static void DrawText(Graphics g, string text, Font font, float x, float y, float width, float height, Color foreColor, StringFormat format)
        {
            g.DrawString(text, font, new SolidBrush(foreColor), new RectangleF(x + Padding(font), y, width - 2 * Padding(font), height), format);
        }

        static int Padding(Font font)
        {
            return (int)System.Math.Ceiling(font.Height / 6f);
        }
    }
}
