namespace AlveTra.PseudoDrawing
{
    public static class Measurement
    {
        /// <summary>A new Graphics over a 1x1 bitmap, for measuring text; the caller disposes it.</summary>
        public static Graphics Graphics
        {
            get { return new Graphics(new Bitmap(1, 1)); }
        }
    }
}
