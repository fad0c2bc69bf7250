/*
 * Fills with one plain colour, which is held in the base Color.
 */
namespace AlveTra.PseudoDrawing
{
    public class SolidBrush : Brush
    {
        public SolidBrush(Color color)
        {
            Color = color;
        }
    }
}
