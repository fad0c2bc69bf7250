/*
 * Fills with an 8 by 8 tile repeated in both directions, its pixels chosen from a bit table for
 * each hatch style. The base Color is the fore colour and mBack the back colour; CreateShader
 * paints one pixel per bit, with set bits in the fore colour and clear bits in the back colour.
 */
using SkiaSharp;

namespace AlveTra.PseudoDrawing
{
    /// <summary>Fills with an 8x8 pattern of the fore colour on the back colour.</summary>
    public class HatchBrush : Brush
    {
        private readonly HatchStyle mStyle;
        /// <summary>
        /// A null back colour, like a null fore colour, paints black through Graphics.ToSk.
        /// </summary>
        private readonly Color mBack;

        public HatchBrush(HatchStyle hatchStyle, Color foreColor, Color backColor)
        {
            mStyle = hatchStyle;
            Color = foreColor;
            mBack = backColor;
        }

        /// <summary>Rows of the pattern, top first; bit 0x80 is the left pixel.</summary>
        private byte[] Rows()
        {
            switch (mStyle)
            {
                case HatchStyle.BackwardDiagonal: return new byte[] { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x80 };
                case HatchStyle.Cross: return new byte[] { 0xFF, 0x80, 0x80, 0x80, 0x80, 0x80, 0x80, 0x80 };
                case HatchStyle.Percent25: return new byte[] { 0x88, 0x22, 0x88, 0x22, 0x88, 0x22, 0x88, 0x22 };
                case HatchStyle.Percent30: return new byte[] { 0x88, 0x54, 0x22, 0x45, 0x88, 0x51, 0x22, 0x15 };
                case HatchStyle.Percent50: return new byte[] { 0xAA, 0x55, 0xAA, 0x55, 0xAA, 0x55, 0xAA, 0x55 };
                case HatchStyle.Percent70: return new byte[] { 0x77, 0xAB, 0xDD, 0xBA, 0x77, 0xAE, 0xDD, 0xEA };
                case HatchStyle.Percent90: return new byte[] { 0x7F, 0xFF, 0xF7, 0xFF, 0x7F, 0xFF, 0xF7, 0xFF };
                case HatchStyle.LightDownwardDiagonal: return new byte[] { 0x88, 0x44, 0x22, 0x11, 0x88, 0x44, 0x22, 0x11 };
                case HatchStyle.LightUpwardDiagonal: return new byte[] { 0x11, 0x22, 0x44, 0x88, 0x11, 0x22, 0x44, 0x88 };
                case HatchStyle.LightVertical: return new byte[] { 0x88, 0x88, 0x88, 0x88, 0x88, 0x88, 0x88, 0x88 };
                case HatchStyle.LightHorizontal: return new byte[] { 0xFF, 0, 0, 0, 0xFF, 0, 0, 0 };
                case HatchStyle.SmallGrid: return new byte[] { 0xFF, 0x88, 0x88, 0x88, 0xFF, 0x88, 0x88, 0x88 };
                // Any style without its own case gets this table.
                default: return new byte[] { 0xFF, 0, 0, 0, 0, 0, 0, 0 };
            }
        }

        internal override SKShader CreateShader()
        {
            // A new table and shader are built on every call, and Fill calls this once per fill.
            byte[] rows = Rows();
            using (SKBitmap tile = new SKBitmap(8, 8))
            {
                for (int y = 0; y < 8; y++)
                {
                    for (int x = 0; x < 8; x++)
                    {
                        // 0x80 >> x selects column x from the left: a row whose only set bit is
                        // 0x80 colours just x = 0 in the fore colour and the other seven in the
                        // back colour.
                        tile.SetPixel(x, y, Graphics.ToSk((rows[y] & (0x80 >> x)) != 0 ? Color : mBack));
                    }
                }
                return tile.ToShader(SKShaderTileMode.Repeat, SKShaderTileMode.Repeat);
            }
        }
    }
}
