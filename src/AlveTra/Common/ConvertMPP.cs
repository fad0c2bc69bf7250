/*
 * Converts between the Velvario MPP library's point, font, color and background types and the
 * AlveTra.PseudoDrawing types used for rendering, and maps an integer code to a horizontal
 * alignment. Every method is static and keeps no state: each builds a new value from the other
 * type's fields, and the background conversion hands pattern selection to the Gantt screen's
 * hatch-brush helper.
 */
using Velvario.MPPPCL.Mpp;
using AlveTra.PseudoDrawing;

namespace AlveTra.Common
{
    public class ConvertMPP
    {
        /// <summary>
        /// Unboxes an untyped coordinate, such as an entry of a drawing's coordinate list; anything
        /// that is not an MPPPoint makes the cast throw.
        /// </summary>
        public static Point Point(object mpppoint)
        {
            return Point((MPPPoint)mpppoint);
        }

        public static Point Point(MPPPoint mpppoint)
        {
            return new Point(mpppoint.X, mpppoint.Y);
        }

        public static MPPPoint MPPPoint(Point point)
        {
            return new Velvario.MPPPCL.Mpp.MPPPoint(point.X, point.Y);
        }

        public static MPPPointF MPPPointF(PointF point)
        {
            return new Velvario.MPPPCL.Mpp.MPPPointF(point.X, point.Y);
        }

        //Font
        public static Font Font(MPPFont mppfont)
        {
            FontStyle fontstyle = ConvertMPP.FontStyle(mppfont.Style);
            // GraphicsUnit.Point makes the MPP size read as typographic points, not pixels.
            return new Font(mppfont.Name, mppfont.Size, fontstyle, GraphicsUnit.Point);
        }

        public static MPPFont MPPFont(Font font)
        {
            MPPFontStyle fontstyle = MPPFontStyle(font.Style);
            // Fonts on the MPP side come from the library's Get factory, not from a constructor.
            return (Velvario.MPPPCL.Mpp.MPPFont.Get(font.Name, font.Size, fontstyle));
        }

        public static FontStyle FontStyle(Velvario.MPPPCL.Mpp.MPPFontStyle mppfontstyle)
        {
            // Converts by numeric value, so this method and MPPFontStyle below give the right
            // flags only while the two enums share the same bit values.
            return (FontStyle)mppfontstyle;
        }

        public static Velvario.MPPPCL.Mpp.MPPFontStyle MPPFontStyle(FontStyle fontstyle)
        {
            return (Velvario.MPPPCL.Mpp.MPPFontStyle)fontstyle;
        }

        //Color
        public static Color Color(Velvario.MPPPCL.Mpp.MPPColor mppcolor)
        {
            // Round-trips through the packed 32-bit ARGB integer, so alpha carries over as well as
            // red, green and blue.
            return (PseudoDrawing.Color.FromArgb(mppcolor.ToArgb()));
        }

        public static Velvario.MPPPCL.Mpp.MPPColor MPPColor(Color color)
        {
            return (Velvario.MPPPCL.Mpp.MPPColor.FromArgb(color.ToArgb()));
        }

        //Hatchbrush
        public static HatchBrush HatchBrush(Velvario.MPPPCL.Mpp.MPPBackground mppbackground)
        {
            Color tmpBackColor = ConvertMPP.Color(mppbackground.ForeColor);
            Color tmpForeColor = ConvertMPP.Color(mppbackground.BackColor);

            //Set style
            return (DrawShape.ScreenGantt.GetHatchBrush(mppbackground.Pattern, ref tmpBackColor, ref tmpForeColor));
        }

        public static HorizontalAlignment IntToHA(int mAlign)
        {
            // Left is the fallback: codes 1, 2 and 3 map to Left, Center and Right, and any other
            // value, e.g. 0 or 7, stays Left.
            HorizontalAlignment tmpHA = HorizontalAlignment.Left;
            switch (mAlign)
            {
                case 1:
                    tmpHA = HorizontalAlignment.Left;
                    break;
                case 2:
                    tmpHA = HorizontalAlignment.Center;
                    break;
                case 3:
                    tmpHA = HorizontalAlignment.Right;
                    break;
                default:
                    break;
            }
            return tmpHA;
        }
    }
}
