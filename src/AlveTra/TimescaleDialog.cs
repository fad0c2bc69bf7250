using AlveTra.Common;
using AlveTra.PseudoDrawing;

namespace AlveTra
{
    /// <summary>
    /// The timescale dialog's colour of the nonworking time shading.
    /// </summary>
    public class TimescaleDialog
    {
        /// <summary>A palette index, or with mColorRGB an 0x00BBGGRR value, as a Color.</summary>
        public static Color GetColor(int mColor, bool mColorRGB)
        {
            return DrawShape.ScreenGantt.GetColor(mColor, mColorRGB);
        }
    }
}
