/*
 * Keeps each icon as a static instance drawn once when the type loads; the private constructor
 * lets no other code make one.
 */
using AlveTra.PseudoDrawing;

namespace AlveTra
{
    /// <summary>The app's icons.</summary>
    public class Images
    {
        /// <summary>A person: marks the resources that are members of the user's team.</summary>
        public static readonly Images IconTeamMember = new Images(TeamMember());

        public readonly Image Image;

        Images(Image image)
        {
            Image = image;
        }

        static Image TeamMember()
        {
            Bitmap bitmap = new Bitmap(16, 16);
            using (Graphics g = Measurement.Graphics.FromImage(bitmap))
            {
                SolidBrush brush = new SolidBrush(Color.FromArgb(70, 110, 170));
                g.FillEllipse(brush, 5, 1, 6, 6);
                // Sweeping 180 to 360 degrees draws the upper half of an ellipse centred at y 15:
                // the shoulders, reaching the bitmap's bottom edge.
                g.FillPie(brush, new RectangleF(2, 8, 12, 14), 180, 180);
            }
            return bitmap;
        }
    }
}
