/*
 * Builds the two glyph lists lazily, on the first read of each property, and caches them in static
 * fields so later reads return the same lists. The box glyphs are white 9x9 squares with a grey
 * border and a black bar, the first adding a crossing bar. The triangle glyphs are dim grey
 * antialiased polygons on 11x11 bitmaps whose background is never filled.
 */
namespace AlveTra.PseudoDrawing
{
    /// <summary>The expand/collapse glyphs: index 0 is the collapsed one (plus, triangle right), 1 the expanded one (minus, triangle down).</summary>
    public static class PlusMinus
    {
        private static ImageList mPlusMinusImages;
        private static ImageList mTriangleImages;

        public static ImageList PlusMinusImages
        {
            get
            {
                if (mPlusMinusImages == null)
                {
                    mPlusMinusImages = new ImageList();
                    // The first pass, i of 0, draws the plus and is added first; the second draws
                    // the minus, so the order of Add sets the indexes.
                    for (int i = 0; i < 2; i++)
                    {
                        Bitmap b = new Bitmap(9, 9);
                        using (Graphics g = new Graphics(b))
                        {
                            g.FillRectangle(Brushes.White, 0, 0, 9, 9);
                            g.DrawRectangle(Pens.Gray, 0, 0, 8, 8);
                            // The bar runs from x 2 to x 6 on row 4, the centre row of the 9-pixel
                            // box; the vertical bar below crosses it at column 4.
                            g.DrawLine(Pens.Black, 2, 4, 6, 4);
                            if (i == 0)
                            {
                                g.DrawLine(Pens.Black, 4, 2, 4, 6);
                            }
                        }
                        mPlusMinusImages.Images.Add(b);
                    }
                }
                return mPlusMinusImages;
            }
        }

        public static ImageList TriangleImages
        {
            get
            {
                if (mTriangleImages == null)
                {
                    mTriangleImages = new ImageList();
                    // Each shape lists three corners. The first has its tip at x 8 with its base
                    // spanning y 1 to 10, so it points right. The second has its tip at y 8 with
                    // its base spanning x 1 to 10, so it points down.
                    PointF[][] shapes =
                    {
                        new PointF[] { new PointF(3, 1), new PointF(8, 5.5f), new PointF(3, 10) },
                        new PointF[] { new PointF(1, 3), new PointF(10, 3), new PointF(5.5f, 8) }
                    };
                    foreach (PointF[] shape in shapes)
                    {
                        Bitmap b = new Bitmap(11, 11);
                        using (Graphics g = new Graphics(b))
                        {
                            // Antialiasing softens the slanted edges; it is set before the fill
                            // because it applies only to what is drawn after it.
                            g.SmoothingMode = SmoothingMode.AntiAlias;
                            g.FillPolygon(Brushes.DimGray, shape);
                        }
                        mTriangleImages.Images.Add(b);
                    }
                }
                return mTriangleImages;
            }
        }
    }
}
