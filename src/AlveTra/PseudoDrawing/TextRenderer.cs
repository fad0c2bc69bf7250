namespace AlveTra.PseudoDrawing
{
    /// <summary>Draws and measures text as WinForms' TextRenderer does, through Graphics' text layout.</summary>
    public static class TextRenderer
    {
        public static Size MeasureText(Graphics g, string text, Font font)
        {
            SizeF size = g.MeasureString(text, font);
            return new Size((int)System.Math.Ceiling(size.Width), (int)System.Math.Ceiling(size.Height));
        }

        public static void DrawText(Graphics g, string text, Font font, RectangleF bounds, Color foreColor, TextFormatFlags flags)
        {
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
            g.DrawString(text, font, new SolidBrush(foreColor), new RectangleF(x, y, width, height), format);
        }
    }
}
