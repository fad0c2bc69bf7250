/*
 * Draws Team Planner bars. Bar turns a task's start and finish into a rectangle, inset differently
 * for the first and last rows of a lane. TeamPlannerBar then either fills and outlines that
 * rectangle or, in a separate call, writes its text in black or white chosen against the fill's
 * brightness.
 */
using Velvario.MPPPCL.Mpp;
using AlveTra.PseudoDrawing;

namespace AlveTra.Common
{
    public partial class DrawShape
    {
        public class ScreenTeamPlanner
        {
            public static void Bar(Graphics g, int mFillColor, int mBorderColor, float mStart, float mFinish, PointF mOffset, float mHeight, float mStep, string mText, bool isFirst, bool isLast, bool drawBorder, bool drawText, Point zoom)
            {
                // For mHeight 20 the bar is 14 high when first and last, 17 when first only, 16
                // when last only and 19 otherwise. Only the first row moves 2 down.
                TeamPlannerBar(g, mFillColor, mBorderColor, mOffset.X + mStart, isFirst? mOffset.Y + 2 : mOffset.Y, mFinish - mStart, mHeight - (isLast ? 6 : 3) + (isFirst ? 0 : 2), mText, drawBorder, drawText, zoom);
            }

            public static void TeamPlannerBar(Graphics g, int mFillColor, int mBorderColor, float mX, float mY, float mWidth, float mHeight, string mText, bool drawBorder, bool drawText, Point zoom)
            {
                Color mFill = GetColor(mFillColor, true);
                Color mBorder = GetColor(mBorderColor, true);
                Color mText_color = GetTextColor(mFill);
                float scaling = zoom.Y / 100.0f < 1 ? zoom.Y / 100.0f : 1;

                Pen mPen = new Pen(mBorder, scaling);
                SolidBrush mBrush = new SolidBrush(mFill);
                SolidBrush mTextBrush = new SolidBrush(mText_color);
                RectangleF mMap;

                mMap = new RectangleF(mX, mY, mWidth, mHeight);

                // Text mode draws only the label, limited to whole lines inside the bar, and
                // returns without filling. Showing a filled, labelled bar therefore takes a fill
                // call followed by a text call.
                if (drawText)
                {
                    Font mf = new Font("Arial", 9 * scaling, FontStyle.Regular, GraphicsUnit.Point);
                    StringFormat sf = new StringFormat(StringFormatFlags.LineLimit);

                    g.DrawString(mText, mf, mTextBrush, mMap, sf);
                    return;
                }

                g.FillRectangle(mBrush, mMap);
                if (drawBorder)
                {
                    g.DrawRectangle(mPen, mMap);
                }
                else
                {
                    // Without a full border, only the top and bottom edges are drawn, at twice the
                    // width.
                    Pen twoLinePen = new Pen(mBorder, 2 * scaling);
                    g.DrawLine(twoLinePen, mX, mY, mX + mWidth, mY);
                    g.DrawLine(twoLinePen, mX, mY + mHeight, mX + mWidth, mY + mHeight);
                }
            }

            private static Color GetTextColor(Color backColor)
            {
                // Fills with brightness below 0.45 get white text, and all others get black.
                if (backColor.GetBrightness() < 0.45)
                {
                    return Color.White;
                }
                else
                {
                    return Color.Black;
                }
            }

            /// <summary>
            /// Unlike the Gantt version, this reads the top byte as alpha, and an alpha of 0 is
            /// replaced by 220. For example, 0x0000FF gives red 255 at alpha 220.
            /// </summary>
            public static Color GetColor(int mColor, bool mFull)
            {
                int mAlpha = (mColor >> 24) & 0xFF;
                if (mAlpha == 0)
                {
                    mAlpha = 220;
                }
                return Color.FromArgb(mAlpha, mColor & 0xFF, (mColor >> 8) & 0xFF, (mColor >> 16) & 0xFF);
            }
        } // class ScreenTeamPlanner
    }
}
