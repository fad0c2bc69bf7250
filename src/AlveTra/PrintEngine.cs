namespace AlveTra
{
    public static class PrintEngine
    {
        /// <summary>The area of a Letter page (8.5 x 11 in, in hundredths of an inch as the page bounds) inside its margins.</summary>
        public static RectangleF GetUsefulAreaOfThePage(PageSettings page)
        {
            float width = page.Landscape ? 1100 : 850, height = page.Landscape ? 850 : 1100;
            Margins m = page.Margins;
            return new RectangleF(m.Left, m.Top, width - m.Left - m.Right, height - m.Top - m.Bottom);
        }
    }
}
