/*
 * Paints Gantt chart bars onto a Graphics surface. Each bar is a middle strip plus optional start
 * and end marks, chosen by small integer codes for shape, type, pattern and colour. Bar draws the
 * middle first and then paints both marks over it. BarS breaks the middle into pieces around split
 * intervals, and BarS3D sets the shared static is3D flag for one BarS call; PStartEnd and PMiddle
 * read that flag to add gradients, shadows and rounded ends. All shape sizes come from
 * GetStartSize of the row height, and Text places labels around and inside a bar.
 */
using System;
using Velvario.MPPPCL.Mpp;
using AlveTra.PseudoDrawing;

namespace AlveTra.Common
{
    public partial class DrawShape
    {
        public DrawShape()
        {
        }

        /// <summary>
        /// Holds only static members. The drawing methods keep no state between calls except is3D
        /// and CreateGraphicsPath.
        /// </summary>
        public class ScreenGantt
        {
            /// <summary>
            /// Shared by every caller. While it is true, PStartEnd lays a vertical gradient over
            /// marks and PMiddle draws rounded, shadowed middles. BarS3D sets it for one BarS call
            /// and clears it afterwards, so direct calls to Bar or BarS draw flat.
            /// </summary>
            public static bool is3D = false;
            /// <summary>
            /// Factory for the path objects that GetRoundedRect builds and that rounded 3D middles
            /// are filled and outlined with. It starts as null, so it has to be assigned before a
            /// 3D middle is drawn.
            /// </summary>
            public static Func<GraphicsPath> CreateGraphicsPath = null;

            /// <summary>
            /// Palette indexes 0 to 15, read by the single-argument and auto-colour GetColor
            /// overloads. DrawShape23 and DrawShape24 also use the value of COLOR_NAVY, 11, as
            /// their strip count.
            /// </summary>
            internal const int COLOR_BLACK = 0;
            internal const int COLOR_RED = 1;
            internal const int COLOR_YELLOW = 2;
            internal const int COLOR_LIME = 3;
            internal const int COLOR_AQUA = 4;
            internal const int COLOR_BLUE = 5;
            internal const int COLOR_FUCHSIA = 6;
            internal const int COLOR_WHITE = 7;
            internal const int COLOR_MAROON = 8;
            internal const int COLOR_GREEN = 9;
            internal const int COLOR_OLIVE = 10;
            internal const int COLOR_NAVY = 11;
            internal const int COLOR_PURPLE = 12;
            internal const int COLOR_TEAL = 13;
            internal const int COLOR_GRAY = 14;
            internal const int COLOR_SILVER = 15;

            /// <summary>
            /// Sets how PStartEnd, DrawShape21 and DrawShape22 read the mType code. Solid fills the
            /// mark with its colour, while the other types fill it white and outline it in the
            /// colour. Dashed also draws that outline 2 on, 2 off. A code outside 0 to 2 matches
            /// neither Solid nor Dashed, so it behaves like Framed.
            /// </summary>
            private enum SE_Type
            {
                Solid = 0,
                Framed = 1,
                Dashed = 2,
            };

            /// <summary>
            /// Draws one unsplit bar. mStart and mFinish are x positions relative to mOffset.X, and
            /// mOffset.Y is the top of the row. The middle is painted first so that the start and
            /// end marks land on top of it.
            /// </summary>
            internal static void Bar(Graphics g, int mStartShape, int mStartType, int mStartColor,
                                                int mMiddleShape, int mMiddlePattern, int mMiddleColor,
                                                int mEndShape, int mEndType, int mEndColor,
                                                float mStart, float mFinish, PointF mOffset, float mHeight, bool mIsRGB, Point zoom)
            {
                // A bar that finishes left of the offset origin is not drawn at all, not even its
                // marks.
                if (mFinish < 0)
                {
                    return;
                }
                // With no marks and zero length the bar would draw nothing, so it is widened to 1:
                // start 40 and finish 40 become 40 to 41. A bar with any mark keeps its zero
                // length and shows only the marks.
                if (mStartShape == 0 && mEndShape == 0 && mStart == mFinish)
                {
                    mFinish = mStart + 1;
                }
                // The flag tells PMiddle to start the strip 2 × mSize[1] to the right of mStart,
                // which leaves room for start shapes 7, 8, 22 and 24.
                Middle(g, mMiddleShape, mMiddlePattern, mMiddleColor, mOffset.X + mStart, mOffset.Y, mFinish - mStart, mHeight,
                    (mStartShape == 7 || mStartShape == 8 || mStartShape == 22 || mStartShape == 24), mIsRGB, zoom);
                // The start mark is placed at the bar's left x and the end mark at its right x.
                // Shapes 22 and 24 use the isStart flag, which Start and End set differently, to
                // choose their orientation.
                Start(g, mStartShape, mStartType, mStartColor, mOffset.X + mStart, mOffset.Y, mHeight, mIsRGB, zoom);
                End(g, mEndShape, mEndType, mEndColor, mOffset.X + mFinish, mOffset.Y, mHeight, mIsRGB, zoom);
            }

            /// <summary>
            /// Works like the long BarS overload, but is3D is set while it runs. Marks therefore
            /// get a gradient, and middles become rounded, shadowed capsules.
            /// </summary>
            public static void BarS3D(Graphics g, int mStartShape, int mStartType, int mStartColor,
                                        int mMiddleShape, int mMiddlePattern, int mMiddleColor,
                                        int mEndShape, int mEndType, int mEndColor,
                                        float mStart, float mFinish, PointF mOffset, float mHeight, double[] mSplits, bool mDrawSplit, float mStep,
                                        bool ShowSplits, bool mIsRGB, Point zoom)
            {
                is3D = true;
                BarS(g, mStartShape, mStartType, mStartColor, mMiddleShape, mMiddlePattern, mMiddleColor, mEndShape, mEndType, mEndColor,
                        mStart, mFinish, mOffset, mHeight, mSplits, mDrawSplit, mStep, ShowSplits, mIsRGB, zoom);
                // Cleared here so that later flat draws by other callers do not inherit the shared
                // flag.
                is3D = false;
            }

            /// <summary>
            /// Shortcut that always honours splits by passing ShowSplits as true.
            /// </summary>
            internal static void BarS(Graphics g, int mStartShape, int mStartType, int mStartColor,
                                                int mMiddleShape, int mMiddlePattern, int mMiddleColor,
                                                int mEndShape, int mEndType, int mEndColor,
                                                float mStart, float mFinish, PointF mOffset, float mHeight, double[] mSplits, bool mDrawSplit, float mStep, bool mIsRGB, Point zoom)
            {
                BarS(g, mStartShape, mStartType, mStartColor,
                     mMiddleShape, mMiddlePattern, mMiddleColor,
                     mEndShape, mEndType, mEndColor,
                     mStart, mFinish, mOffset, mHeight, mSplits, mDrawSplit, mStep, true, mIsRGB, zoom);
            }

            /// <summary>
            /// Draws a bar whose middle is interrupted by splits. Each value in mSplits is
            /// multiplied by mStep and truncated to int to give an x position, and the values are
            /// read in pairs.
            /// </summary>
            public static void BarS(Graphics g, int mStartShape, int mStartType, int mStartColor,
                                                int mMiddleShape, int mMiddlePattern, int mMiddleColor,
                                                int mEndShape, int mEndType, int mEndColor,
                                                float mStart, float mFinish, PointF mOffset, float mHeight, double[] mSplits, bool mDrawSplit, float mStep, bool ShowSplits, bool mIsRGB, Point zoom)
            {
                try
                {
                    // Falls back to a plain Bar when there are no splits or ShowSplits is false.
                    // It also falls back when the bar starts at or after the first split x, or
                    // finishes at or before the last one. For example, with mStep 10, splits {3,
                    // 5}, start 20 and finish 80: 20 < 30 and 80 > 50, so splitting goes ahead.
                    if ((mSplits == null || mSplits.Length == 0 || mStart >= (int)(mSplits[0] * mStep) || mFinish <= (int)(mSplits[mSplits.Length - 1] * mStep)) || !ShowSplits)
                    {
                        Bar(g, mStartShape, mStartType, mStartColor,
                            mMiddleShape, mMiddlePattern, mMiddleColor,
                            mEndShape, mEndType, mEndColor,
                            mStart, mFinish, mOffset, mHeight, mIsRGB, zoom);
                        return;
                    }

                    // In this mode each pair (mSplits[0], mSplits[1]), (mSplits[2], mSplits[3])
                    // and so on becomes a complete Bar with its own start and end marks, and
                    // mStart and mFinish are not used. The loop reads mSplits[i + 1], so the array
                    // is taken to have an even length.
                    if (mDrawSplit)
                    {
                        for (int i = 0; i < mSplits.Length; i += 2)
                        {
                            Bar(g, mStartShape, mStartType, mStartColor,
                                mMiddleShape, mMiddlePattern, mMiddleColor,
                                mEndShape, mEndType, mEndColor,
                                (int)(mSplits[i] * mStep), (int)(mSplits[i + 1] * mStep), mOffset, mHeight, mIsRGB, zoom);
                        }
                        return;
                    }

                    // The first piece runs from the bar start to the first split x, cut off at
                    // mFinish.
                    float left = mStart;
                    float right = ((int)(mSplits[0] * mStep) <= mFinish) ? (int)(mSplits[0] * mStep) : mFinish;

                    Middle(g, mMiddleShape, mMiddlePattern, mMiddleColor, mOffset.X + left, mOffset.Y, right - left, mHeight,
                            (mStartShape == 7 || mStartShape == 8 || mStartShape == 22 || mStartShape == 24), mIsRGB, zoom);

                    // Each odd index opens a piece that closes at the next value, clamped to
                    // mFinish. Pieces whose left edge is at or past mFinish are skipped. The gaps
                    // between pieces are therefore mSplits[0] to mSplits[1], mSplits[2] to
                    // mSplits[3], and so on.
                    for (int i = 1; i < mSplits.Length - 1; i += 2)
                    {
                        if ((int)(mSplits[i] * mStep) < mFinish)
                        {
                            left = (int)(mSplits[i] * mStep);
                            right = ((int)(mSplits[i + 1] * mStep) <= mFinish) ? (int)(mSplits[i + 1] * mStep) : mFinish;
                            Middle(g, mMiddleShape, mMiddlePattern, mMiddleColor, mOffset.X + left, mOffset.Y, right - left, mHeight,
                            (mStartShape == 7 || mStartShape == 8 || mStartShape == 22 || mStartShape == 24), mIsRGB, zoom);
                        }
                    }

                    // The last piece runs from the final split x to the bar's finish. In the
                    // example above, the pieces 20–30 and 50–80 are drawn and 30–50 stays empty.
                    if ((int)(mSplits[mSplits.Length - 1] * mStep) < mFinish)
                    {
                        left = (int)(mSplits[mSplits.Length - 1] * mStep);
                        right = mFinish;
                        Middle(g, mMiddleShape, mMiddlePattern, mMiddleColor, mOffset.X + left, mOffset.Y, right - left, mHeight,
                            (mStartShape == 7 || mStartShape == 8 || mStartShape == 22 || mStartShape == 24), mIsRGB, zoom);
                    }

                    // Marks are drawn once for the whole bar, at mStart and mFinish, after all the
                    // pieces.
                    Start(g, mStartShape, mStartType, mStartColor, mOffset.X + mStart, mOffset.Y, mHeight, mIsRGB, zoom);
                    End(g, mEndShape, mEndType, mEndColor, mOffset.X + mFinish, mOffset.Y, mHeight, mIsRGB, zoom);
                }
                catch (Exception e)
                {
                    // Any failure is rethrown as a new Exception carrying the prefixed message.
                    // The original exception object and its type are not kept.
                    throw new Exception("DrawShape.ScreenGantt: " + e.Message);
                }
            }


            /// <summary>
            /// Draws up to five labels around a bar whose x extent is mStart to mFinish relative to
            /// mOffset. mOffset.Y is the top of the row and mHeight its height, and an empty string
            /// skips its label. The two out values return the horizontal room taken by the left and
            /// right labels, and stay 0 when those labels are empty.
            /// </summary>
            internal static void Text(ViewData mView, Graphics g, string mLeft, Font mFLeft, Color mCLeft, string mInside, Font mFInside, Color mCInside,
                                    string mRight, Font mFRight, Color mCRight, string mTop, Font mFTop, Color mCTop, string mBottom, Font mFBottom, Color mCBottom, int mStart, int mFinish,
                                    PointF mOffset, int mHeight,
                                    out float LeftBarTextWidth, out float RightBarTextWidth, bool isPrinting, Point zoom)
            {
                LeftBarTextWidth = 0;
                RightBarTextWidth = 0;
                // Zoom only ever shrinks the spacing. Below 100 % the gaps scale by zoom.Y / 100,
                // and at or above 100 % the factor stays 1. For example, zoom.Y 80 gives 0.8, so
                // the left gap becomes 12 instead of 15.
                float scaling = zoom.Y / 100.0f < 1 ? zoom.Y / 100.0f : 1;

                if (mLeft != "")
                {
                    // When printing, a font smaller than the row is scaled by mHeight /
                    // MinRowHeight plus 0.5 point. A font larger than the row is cut down to the
                    // row height in points, and a font equal to mHeight is kept. Both replacement
                    // fonts are Regular. For example, 8 pt with height 34 and MinRowHeight 17
                    // gives 16.5 pt.
                    if (isPrinting)
                    {
                        if (mFLeft.Size < mHeight)
                        {
                            mFLeft = new Font(mFLeft.Name, (mFLeft.Size * mHeight / mView.MinRowHeight) + 0.5f, FontStyle.Regular, GraphicsUnit.Point);
                        }
                        else if (mFLeft.Size > mHeight)
                        {
                            mFLeft = new Font(mFLeft.Name, mHeight, FontStyle.Regular, GraphicsUnit.Point);
                        }
                    }
                    StringFormat format = new StringFormat();
                    format.Trimming = StringTrimming.Character;
                    SizeF strData = g.MeasureString(mLeft, mFLeft);
                    int width = (int)strData.Width;
                    int height = (int)strData.Height;
                    // The reported width is the measured text width plus a scaled 15-unit gap.
                    LeftBarTextWidth = width + 15 * scaling;
                    // The text's right edge touches the bar start. It is centred vertically using
                    // integer division of (mHeight − text height).
                    g.DrawString(mLeft, mFLeft, new SolidBrush(mCLeft), mOffset.X + mStart - width, mOffset.Y + (mHeight - height) / 2);
                }

                if (mInside != "")
                {
                    // Inside text is rescaled only when printing a row whose height is not 17. It
                    // always uses the ratio, with no clamp to the row height.
                    if (mHeight != 17 && isPrinting)
                    {
                        mFInside = new Font(mFInside.Name, (mFInside.Size * mHeight / mView.MinRowHeight) + 0.5f, FontStyle.Regular, GraphicsUnit.Point);
                    }
                    SizeF strData = g.MeasureString(mInside, mFInside);
                    int height = (int)strData.Height;
                    // When a right label is present, the inside text is clipped to a box 6 units
                    // narrower than the bar, and it is left out if that box is 5 or narrower. A
                    // 40-wide bar gives a 34-wide box. Without a right label the text is drawn at
                    // a point with no width limit.
                    if (mRight != "")
                    {
                        StringFormat format = new StringFormat();
                        format.Trimming = StringTrimming.Character;

                        int width = mFinish - mStart - 6;
                        if (width > 5)
                        {
                            g.DrawString(mInside, mFInside, new SolidBrush(mCInside), new RectangleF(mOffset.X + mStart + 5 * scaling, mOffset.Y + (mHeight - height) / 2, width, mFInside.Height), format);
                        }
                    }
                    else
                    {
                        g.DrawString(mInside, mFInside, new SolidBrush(mCInside), mOffset.X + mStart + 5 * scaling, mOffset.Y + (mHeight - height) / 2);
                    }
                }

                if (mRight != "")
                {
                    if (isPrinting)
                    {
                        if (mFRight.Size < mHeight)
                        {
                            mFRight = new Font(mFRight.Name, (mFRight.Size * mHeight / mView.MinRowHeight) + 0.5f, FontStyle.Regular, GraphicsUnit.Point);
                        }
                        else if (mFRight.Size > mHeight)
                        {
                            mFRight = new Font(mFRight.Name, mHeight, FontStyle.Regular, GraphicsUnit.Point);
                        }
                    }
                    // The returned width includes the scaled 10-unit gap placed between the bar
                    // end and the text.
                    RightBarTextWidth = g.MeasureString(mRight, mFRight).Width + 10 * scaling;
                    SizeF strData = g.MeasureString(mRight, mFRight);
                    int height = (int)strData.Height;
                    g.DrawString(mRight, mFRight, new SolidBrush(mCRight), mOffset.X + mFinish + 10 * scaling, mOffset.Y + (mHeight - height) / 2);
                }

                if (mTop != "")
                {
                    if (isPrinting)
                    {
                        if (mFTop.Size < mHeight)
                        {
                            mFTop = new Font(mFTop.Name, (mFTop.Size * mHeight / mView.MinRowHeight) + 0.5f, FontStyle.Regular, GraphicsUnit.Point);
                        }
                        else if (mFTop.Size > mHeight)
                        {
                            mFTop = new Font(mFTop.Name, mHeight, FontStyle.Regular, GraphicsUnit.Point);
                        }
                    }
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Center;
                    format.Trimming = StringTrimming.Character;
                    SizeF strData = g.MeasureString(mTop, mFTop);
                    int height = (int)strData.Height;
                    // Top and bottom labels are centred in a box 2000 units wide (scaled) around
                    // the bar's midpoint. (mStart + mFinish) / 2 is integer division, so a bar
                    // from 10 to 25 centres at 17. The top label is centred in a band of height
                    // mHeight just above the row.
                    g.DrawString(mTop, mFTop, new SolidBrush(mCTop), new RectangleF(mOffset.X + (mStart + mFinish) / 2 - 1000 * scaling, mOffset.Y - mHeight + (mHeight - height) / 2, 2000 * scaling, mFTop.Height), format);
                }

                if (mBottom != "")
                {
                    if (isPrinting)
                    {
                        if (mFBottom.Size < mHeight)
                        {
                            mFBottom = new Font(mFBottom.Name, (mFBottom.Size * mHeight / mView.MinRowHeight) + 0.5f, FontStyle.Regular, GraphicsUnit.Point);
                        }
                        else if (mFBottom.Size > mHeight)
                        {
                            mFBottom = new Font(mFBottom.Name, mHeight, FontStyle.Regular, GraphicsUnit.Point);
                        }
                    }
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Center;
                    format.Trimming = StringTrimming.Character;
                    // The bottom label starts right at the row's lower edge, mOffset.Y + mHeight,
                    // with no vertical centring.
                    g.DrawString(mBottom, mFBottom, new SolidBrush(mCBottom), new RectangleF(mOffset.X + (mStart + mFinish) / 2 - 1000 * scaling, mOffset.Y + mHeight, 2000 * scaling, mFBottom.Height), format);
                }
            }

            /// <summary>
            /// Routes a start mark. Shapes 21 to 24 have their own drawers, and every other code
            /// goes through PStartEnd. PStartEnd draws nothing for 0 or for a code that GetMap does
            /// not know.
            /// </summary>
            public static void Start(Graphics g, int mShape, int mType, int mColor, float mX, float mY, float mHeight, bool mColorRGB, Point zoom)
            {
                bool isStart = true;
                if (mShape == 21)
                {
                    DrawShape21(g, mType, mColor, mX, mY, mHeight, mColorRGB, zoom, isStart);
                    return;
                }
                if (mShape == 22)
                {
                    DrawShape22(g, mType, mColor, mX, mY, mHeight, mColorRGB, zoom, isStart);
                    return;
                }
                if (mShape == 23)
                {
                    DrawShape23(mX, mY, mHeight, g, mColor, mColorRGB, isStart);
                    return;
                }
                if (mShape == 24)
                {
                    DrawShape24(mX, mY, mHeight, g, mColor, mColorRGB, isStart);
                    return;
                }
                PStartEnd(g, mShape, mType, mColor, mX, mY, mHeight, mColorRGB, zoom);
            }

            /// <summary>
            /// Same routing as the other Start overload, with the row height fixed at 17.
            /// </summary>
            internal static void Start(Graphics g, int mShape, int mType, int mColor, float mX, float mY, bool mColorRGB, Point zoom)
            {
                bool isStart = true;
                if (mShape == 21)
                {
                    DrawShape21(g, mType, mColor, mX, mY, 17, mColorRGB, zoom, isStart);
                    return;
                }
                if (mShape == 22)
                {
                    DrawShape22(g, mType, mColor, mX, mY, 17, mColorRGB, zoom, isStart);
                    return;
                }
                if (mShape == 23)
                {
                    DrawShape23(mX, mY, 17, g, mColor, mColorRGB, isStart);
                    return;
                }
                if (mShape == 24)
                {
                    DrawShape24(mX, mY, 17, g, mColor, mColorRGB, isStart);
                    return;
                }
                PStartEnd(g, mShape, mType, mColor, mX, mY, 17, mColorRGB, zoom);
            }

            /// <summary>
            /// Passes straight through to PMiddle. mArr is true when the start mark needs the strip
            /// to begin further right.
            /// </summary>
            internal static void Middle(Graphics g, int mShape, int mPattern, int mColor, float mX, float mY, float mWidth, float mHeight, bool mArr, bool mIsRGB, Point zoom)
            {
                PMiddle(g, mShape, mPattern, mColor, mX, mY, mWidth, mHeight, mArr, mIsRGB, zoom);
            }

            /// <summary>
            /// Variant for a 17-high row, with no offset for the start shape.
            /// </summary>
            internal static void Middle(Graphics g, int mShape, int mPattern, int mColor, float mX, float mY, float mWidth, bool mIsRGB, Point zoom)
            {
                PMiddle(g, mShape, mPattern, mColor, mX, mY, mWidth, 17, false, mIsRGB, zoom);
            }

            /// <summary>
            /// Mirror of Start. The only difference is isStart = false, which makes shapes 22 and
            /// 24 shift left so that they end at the finish x.
            /// </summary>
            public static void End(Graphics g, int mShape, int mType, int mColor, float mX, float mY, float mHeight, bool mColorRGB, Point zoom)
            {
                bool isStart = false;
                if (mShape == 21)
                {
                    DrawShape21(g, mType, mColor, mX, mY, mHeight, mColorRGB, zoom, isStart);
                    return;
                }
                if (mShape == 22)
                {
                    DrawShape22(g, mType, mColor, mX, mY, mHeight, mColorRGB, zoom, isStart);
                    return;
                }
                if (mShape == 23)
                {
                    DrawShape23(mX, mY, mHeight, g, mColor, mColorRGB, isStart);
                    return;
                }
                if (mShape == 24)
                {
                    DrawShape24(mX, mY, mHeight, g, mColor, mColorRGB, isStart);
                    return;
                }
                PStartEnd(g, mShape, mType, mColor, mX, mY, mHeight, mColorRGB, zoom);
            }

            /// <summary>
            /// Fixed 17-high variant of End.
            /// </summary>
            internal static void End(Graphics g, int mShape, int mType, int mColor, float mX, float mY, bool mColorRGB, Point zoom)
            {
                bool isStart = false;
                if (mShape == 21)
                {
                    DrawShape21(g, mType, mColor, mX, mY, 17, mColorRGB, zoom, isStart);
                    return;
                }
                if (mShape == 22)
                {
                    DrawShape22(g, mType, mColor, mX, mY, 17, mColorRGB, zoom, isStart);
                    return;
                }
                if (mShape == 23)
                {
                    DrawShape23(mX, mY, 17, g, mColor, mColorRGB, isStart);
                    return;
                }
                if (mShape == 24)
                {
                    DrawShape24(mX, mY, 17, g, mColor, mColorRGB, isStart);
                    return;
                }
                PStartEnd(g, mShape, mType, mColor, mX, mY, 17, mColorRGB, zoom);
            }

            /// <summary>
            /// Maps a row height to the two sizes that every mark and middle uses. s[0] is the gap
            /// from the row top to the shape, and s[1] is half the shape's height, so shapes span 2
            /// × s[1]. Height 17 gives {2, 7}, a 14-high shape from y + 2 to y + 16, and height 30
            /// gives {3, 8}. Each band is closed at its lower bound, so any height, including zero
            /// and negative, matches exactly one branch.
            /// </summary>
            private static float[] GetStartSize(float mHeight)
            {
                float[] s = new float[2];
                if (mHeight >= 24)
                {
                    s[0] = 3;
                    s[1] = 8;
                }
                else if (mHeight < 24 && mHeight >= 17)
                {
                    s[0] = 2;
                    s[1] = 7;
                }
                else if (mHeight < 17 && mHeight >= 14)
                {
                    s[0] = 1;
                    s[1] = 6;
                }
                else if (mHeight < 14 && mHeight >= 12)
                {
                    s[0] = 1;
                    s[1] = 5;
                }
                else if (mHeight < 12 && mHeight >= 10)
                {
                    s[0] = 1;
                    s[1] = 4;
                }
                else if (mHeight < 10 && mHeight >= 7)
                {
                    s[0] = 1;
                    s[1] = 3;
                }
                else if (mHeight < 7 && mHeight >= 3)
                {
                    s[0] = 0;
                    s[1] = 2;
                }
                else if (mHeight < 3)
                {
                    s[0] = 0;
                    s[1] = 1;
                }
                return s;
            }

            /// <summary>
            /// Palette lookup for indexes 0 to 15. The value 255 also gives white, and any other
            /// value gives black.
            /// </summary>
            public static Color GetColor(int mColor)
            {
                Color mResult;

                switch (mColor)
                {
                    case COLOR_BLACK:
                        mResult = Color.Black;
                        break;
                    case COLOR_RED:
                        mResult = Color.Red;
                        break;
                    case COLOR_YELLOW:
                        mResult = Color.Yellow;
                        break;
                    case COLOR_LIME:
                        mResult = Color.Lime;
                        break;
                    case COLOR_AQUA:
                        mResult = Color.Aqua;
                        break;
                    case COLOR_BLUE:
                        mResult = Color.Blue;
                        break;
                    case COLOR_FUCHSIA:
                        mResult = Color.Fuchsia;
                        break;
                    case COLOR_WHITE:
                        mResult = Color.White;
                        break;
                    case COLOR_MAROON:
                        mResult = Color.Maroon;
                        break;
                    case COLOR_GREEN:
                        mResult = Color.Green;
                        break;
                    case COLOR_OLIVE:
                        mResult = Color.Olive;
                        break;
                    case COLOR_NAVY:
                        mResult = Color.Navy;
                        break;
                    case COLOR_PURPLE:
                        mResult = Color.Purple;
                        break;
                    case COLOR_TEAL:
                        mResult = Color.Teal;
                        break;
                    case COLOR_GRAY:
                        mResult = Color.Gray;
                        break;
                    case COLOR_SILVER:
                        mResult = Color.Silver;
                        break;
                    case 255:
                        mResult = Color.White;
                        break;
                    default:
                        mResult = Color.Black;
                        break;
                }
                return mResult;
            }

            /// <summary>
            /// With mFull the int is unpacked as RGB: red from the lowest byte, green from the
            /// next, blue from the third, and the top byte is ignored. For example, 0x0080FF gives
            /// red 255, green 128, blue 0. Without mFull the palette lookup applies.
            /// </summary>
            public static Color GetColor(int mColor, bool mFull)
            {
                if (mFull)
                {
                    return Color.FromArgb(mColor & 0xFF, (mColor >> 8) & 0xFF, (mColor >> 16) & 0xFF);
                }
                else
                {
                    return GetColor(mColor);
                }
            }

            public static Color GetColor(int mColor, Color auto, bool mColorRGB)
            {
                if (mColorRGB)
                {
                    // In RGB mode the single value -16777216 returns auto, and every other value
                    // is unpacked as RGB. In palette mode the auto-colour overload decides.
                    return mColor == -16777216 ? auto : GetColor(mColor, mColorRGB);
                }
                else
                {
                    return GetColor(mColor, auto);
                }
            }
            /// <summary>
            /// Palette lookup like GetColor(int), except that codes outside 0 to 15 return auto
            /// instead of black. The explicit case 16 gives the same result as the default.
            /// </summary>
            public static Color GetColor(int mColor, Color auto)
            {
                Color mResult;

                switch (mColor)
                {
                    case COLOR_BLACK:
                        mResult = Color.Black;
                        break;
                    case COLOR_RED:
                        mResult = Color.Red;
                        break;
                    case COLOR_YELLOW:
                        mResult = Color.Yellow;
                        break;
                    case COLOR_LIME:
                        mResult = Color.Lime;
                        break;
                    case COLOR_AQUA:
                        mResult = Color.Aqua;
                        break;
                    case COLOR_BLUE:
                        mResult = Color.Blue;
                        break;
                    case COLOR_FUCHSIA:
                        mResult = Color.Fuchsia;
                        break;
                    case COLOR_WHITE:
                        mResult = Color.White;
                        break;
                    case COLOR_MAROON:
                        mResult = Color.Maroon;
                        break;
                    case COLOR_GREEN:
                        mResult = Color.Green;
                        break;
                    case COLOR_OLIVE:
                        mResult = Color.Olive;
                        break;
                    case COLOR_NAVY:
                        mResult = Color.Navy;
                        break;
                    case COLOR_PURPLE:
                        mResult = Color.Purple;
                        break;
                    case COLOR_TEAL:
                        mResult = Color.Teal;
                        break;
                    case COLOR_GRAY:
                        mResult = Color.Gray;
                        break;
                    case COLOR_SILVER:
                        mResult = Color.Silver;
                        break;
                    case 16:
                        mResult = auto;
                        break;
                    default:
                        mResult = auto;
                        break;
                }
                return mResult;
            }

            /// <summary>
            /// Builds a pen in the given colour, styled by a line code. 0 makes the pen invisible,
            /// 2 makes it dotted, 3 gives a 1-on, 3-off dash and 4 a 4-on, 4-off dash. 1 and any
            /// other code draw solid. The width is not set here.
            /// </summary>
            public static Pen GetPen(int mColor, int mShape, bool mColorRGB)
            {
                Pen mPen = new Pen(Color.Transparent);
                mPen.Color = GetColor(mColor, mColorRGB);
                switch (mShape)
                {
                    case 0:
                        mPen.Color = Color.Transparent;
                        break;
                    case 1:
                        mPen.DashStyle = DashStyle.Solid;
                        break;
                    case 2:
                        mPen.DashStyle = DashStyle.Dot;
                        break;
                    case 3:
                        mPen.DashPattern = new float[] { 1f, 3f };
                        break;
                    case 4:
                        mPen.DashPattern = new float[] { 4f, 4f };
                        break;
                    default:
                        mPen.DashStyle = DashStyle.Solid;
                        break;
                }
                return mPen;
            }

            /// <summary>
            /// Turns a mark code into its outline points, centred on mX, with mStart as the top gap
            /// and mSize as the half-height. The codes do not follow the MAP_SE numbering: 13 uses
            /// MAP_SE_4, 4 uses MAP_SE_5, and so on. Unknown codes, including 0 and 21 to 24,
            /// return null with mEncircled false. Code 19 returns null with mEncircled true, which
            /// PStartEnd draws as a plain circle.
            /// </summary>
            internal static PointF[] GetMap(int mShape, float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mMap = null;
                mEncircled = false;

                switch (mShape)
                {
                    case 1:
                        mMap = MAP_SE_1(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    case 2:
                        mMap = MAP_SE_2(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    case 3:
                        mMap = MAP_SE_3(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    case 13:
                        mMap = MAP_SE_4(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    case 4:
                        mMap = MAP_SE_5(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    case 5:
                        mMap = MAP_SE_6(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    case 6:
                        mMap = MAP_SE_7(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    case 7:
                        mMap = MAP_SE_8(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    case 15:
                        mMap = MAP_SE_9(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    case 16:
                        mMap = MAP_SE_10(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    case 8:
                        mMap = MAP_SE_11(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    case 14:
                        mMap = MAP_SE_12(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    case 17:
                        mMap = MAP_SE_13(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    case 18:
                        mMap = MAP_SE_14(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    case 9:
                        mMap = MAP_SE_15(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    case 10:
                        mMap = MAP_SE_16(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    case 11:
                        mMap = MAP_SE_17(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    case 12:
                        mMap = MAP_SE_18(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    case 19:
                        mMap = MAP_SE_19(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    case 20:
                        mMap = MAP_SE_20(mX, mY, mStart, mSize, out mEncircled);
                        break;
                    default:
                        break;
                }
                return mMap;
            }

            /// <summary>
            /// Draws a start or end mark centred on mX for any code other than 21 to 24. Fill and
            /// outline follow SE_Type. For an encircled shape, a disc of diameter 2 × mSize[1] with
            /// a coloured rim goes down first, and the smaller polygon sits inside it. In 3D mode a
            /// white-to-dark gradient is laid over the fill.
            /// </summary>
            public static void PStartEnd(Graphics g, int mShape, int mType, int mColor, float mX, float mY, float mHeight, bool mColorRGB, Point zoom)
            {
                if (mShape == 0)
                {
                    return;
                }

                // The outline width is the zoom factor, capped at 1.
                float scaling = zoom.Y / 100.0f < 1 ? zoom.Y / 100.0f : 1;
                float[] mSize = GetStartSize(mHeight);
                PointF[] mMap = null;
                bool mEncircled;
                LinearGradientBrush mLGBrush = null;
                SE_Type mBarType = (SE_Type)mType;
                Color mBasicColor = GetColor(mColor, mColorRGB);
                Pen mPen = new Pen(mBasicColor, scaling);
                SolidBrush mBrush = new SolidBrush(mBarType == SE_Type.Solid ? mBasicColor : Color.White);
                Pen mPenBack = new Pen(mBasicColor, scaling);
                if (mBarType == SE_Type.Dashed)
                {
                    mPen.DashPattern = new float[] { 2, 2 };
                }

                mMap = GetMap(mShape, mX, mY, mSize[0], mSize[1], out mEncircled);

                if (is3D)
                {
                    // The gradient rectangle carries only the polygon's size, placed at the origin
                    // rather than at the polygon's position. GetRectangle returns 1×1 for a null
                    // map, so the brush still gets a non-empty rectangle.
                    mLGBrush = new LinearGradientBrush(GetRectangle(mMap), Color.FromArgb(255, Color.White), Color.FromArgb(50, Color.Black), 90f);
                }

                if (mMap != null)
                {
                    if (mEncircled)
                    {
                        // The disc is filled white first, so the polygon sits on an opaque
                        // background. The rim uses mPenBack, which never gets the dash pattern, so
                        // a dashed encircled mark keeps a solid circle.
                        FillCircle(g, mX, mY, mSize[0], 2 * mSize[1], new SolidBrush(Color.White));
                        DrawCircle(g, mX, mY, mSize[0], 2 * mSize[1], mPenBack);
                    }

                    // Fill first, then the optional gradient, then the outline, so the outline
                    // stays on top.
                    g.FillPolygon(mBrush, mMap);
                    if (is3D && mLGBrush != null)
                    {
                        g.FillPolygon(mLGBrush, mMap);
                    }
                    g.DrawPolygon(mPen, mMap);
                }
                else
                {
                    // With a null map, only code 19 arrives here with mEncircled set, and the
                    // circle itself is the mark, filled with the type's brush.
                    if (mEncircled)
                    {
                        FillCircle(g, mX, mY, mSize[0], 2 * mSize[1], mBrush);

                        // This gradient is built on every null-map call, but it is only used in 3D
                        // mode.
                        mLGBrush = new LinearGradientBrush(new RectangleF(0, mSize[0], mSize[1] * 2, mSize[1] * 2), Color.FromArgb(50, Color.Black), Color.FromArgb(150, Color.White), 90f);
                        if (is3D && mLGBrush != null)
                        {
                            FillCircle(g, mX, mY, mSize[0], 2 * mSize[1], mLGBrush);
                        }
                        DrawCircle(g, mX, mY, mSize[0], 2 * mSize[1], mPenBack);
                    }
                }
            }

            /// <summary>
            /// Draws the code 21 mark: a six-point outline from MAP_SE_21 that starts at mX and
            /// extends to the right. Start and end marks look the same. At height 17 (sizes 2 and
            /// 7, quarter-width 1) the x values are mX, mX, mX+5, mX+2, mX+2 and mX+5, between y +
            /// 2 and y + 16.
            /// </summary>
            public static void DrawShape21(Graphics g, int mType, int mColor, float mX, float mY, float mHeight, bool mColorRGB, Point zoom, bool isStart)
            {
                LinearGradientBrush mLGBrush = null;
                float scaling = zoom.Y / 100.0f < 1 ? zoom.Y / 100.0f : 1;
                float[] mSize = GetStartSize(mHeight);
                float mSizeBase = mSize[0];
                float mSizeWidth = mSize[1];
                SE_Type mBarType = (SE_Type)mType;
                Color mBasicColor = GetColor(mColor, mColorRGB);
                Pen mPen = new Pen(mBasicColor, scaling);
                SolidBrush mBrush = new SolidBrush(mBarType == SE_Type.Solid ? mBasicColor : Color.White);
                if (mBarType == SE_Type.Dashed)
                {
                    mPen.DashPattern = new float[] { 2, 2 };
                }

                PointF[] mMap = MAP_SE_21(mX, mY, mSizeBase, mSizeWidth);
                g.FillPolygon(mBrush, mMap);
                if (is3D && mLGBrush != null)
                {
                    g.FillPolygon(mLGBrush, mMap);
                }
                g.DrawPolygon(mPen, mMap);
            }

            /// <summary>
            /// Draws the code 22 mark. MAP_SE_22 spans x from 5 to 10 quarter-widths right of mX.
            /// For an end mark, mX is first moved 10 quarter-widths left so that the outline's
            /// right edge lands on the finish x; with quarter-width 1 the shift is 10.
            /// </summary>
            public static void DrawShape22(Graphics g, int mType, int mColor, float mX, float mY, float mHeight, bool mColorRGB, Point zoom, bool isStart)
            {
                LinearGradientBrush mLGBrush = null;
                float scaling = zoom.Y / 100.0f < 1 ? zoom.Y / 100.0f : 1;
                float[] mSize = GetStartSize(mHeight);
                float mSizeBase = mSize[0];
                float mSizeWidth = mSize[1];
                // A quarter of the half-height, truncated. Heights below 10 give sizes of 3 or
                // less, so this is 0 and every point collapses onto mX.
                int wrightAngle = (int)(mSizeWidth / 4);
                SE_Type mBarType = (SE_Type)mType;
                Color mBasicColor = GetColor(mColor, mColorRGB);
                Pen mPen = new Pen(mBasicColor, scaling);
                SolidBrush mBrush = new SolidBrush(mBarType == SE_Type.Solid ? mBasicColor : Color.White);
                if (mBarType == SE_Type.Dashed)
                {
                    mPen.DashPattern = new float[] { 2, 2 };
                }

                if(!isStart)
                {
                    mX = mX - wrightAngle * 10;
                }

                PointF[] mMap = MAP_SE_22(mX, mY, mSizeBase, mSizeWidth);
                g.FillPolygon(mBrush, mMap);
                if (is3D && mLGBrush != null)
                {
                    g.FillPolygon(mLGBrush, mMap);
                }
                g.DrawPolygon(mPen, mMap);
            }

            /// <summary>
            /// Draws the code 23 mark: eleven rectangles, one quarter-width wide each, laid
            /// rightwards from mX with opacity falling from 255 to 24. They are 2 × size + size / 4
            /// tall, starting at y + s[0]. At height 17 that makes 11 strips, each 1 wide and 15
            /// high. isStart is not read, so start and end marks look the same.
            /// </summary>
            public static void DrawShape23(float mX, float mY, float mHeight, Graphics g, int mColor, bool mColorRGB, bool isStart)
            {
                int disatnceFive = COLOR_NAVY;
                float[] mSize = GetStartSize(mHeight);
                float mSizeBase = mSize[0];
                float mSizeWidth = mSize[1];
                float distanceOnceTwo = (int)(mSizeWidth / 4);

                Color mBasicColor = GetColor(mColor, mColorRGB);
                for (int j = 0; j < disatnceFive; j++)
                {
                    // The alpha for strip j is 255 minus the truncated product 255 / 11 × j. For
                    // example, j = 5 gives 255 − 115 = 140.
                    Brush tmpBrush = new SolidBrush(Color.FromArgb(255 - (int)(255.0 / (float)disatnceFive * (float)j), mBasicColor.R, mBasicColor.G, mBasicColor.B));
                    float x1 = mX + (float)j * distanceOnceTwo;

                    g.FillRectangle(tmpBrush, x1, mY + mSizeBase, distanceOnceTwo, (mSizeWidth * 2) + (int)(mSizeWidth / 4));
                }
            }

            /// <summary>
            /// Draws the code 24 mark: the same eleven fading strips, mirrored so that the opaque
            /// strip is on the right. For an end mark, mX moves 10 strip widths left, which puts
            /// the opaque strip's left edge exactly on the finish x.
            /// </summary>
            public static void DrawShape24(float mX, float mY, float mHeight, Graphics g, int mColor, bool mColorRGB, bool isStart)
            {
                float[] mSize = GetStartSize(mHeight);
                float mSizeBase = mSize[0];
                float mSizeWidth = mSize[1];
                int number = COLOR_NAVY;
                int distance = (int)mSizeWidth / 4;
                Color mBasicColor = GetColor(mColor, mColorRGB);

                if (!isStart)
                {
                    mX = mX - distance * 10;
                }

                for (int j = 0; j < number; j++)
                {
                    Brush tmpBrush = new SolidBrush(Color.FromArgb(255 - (int)(255.0 / (float)number * (float)j), mBasicColor.R, mBasicColor.G, mBasicColor.B));
                    // Strip j sits at position 10 − j, so j = 0 (alpha 255) is rightmost and j =
                    // 10 (alpha 24) starts at mX.
                    float x1 = mX + (number - j - 1) * distance;
                    g.FillRectangle(tmpBrush, x1, mY + mSizeBase, distance, (mSizeWidth * 2) + (int)(mSizeWidth / 4));
                }
            }

            /// <summary>
            /// Returns only the extent of the points, placed at (0, 0), for sizing a gradient
            /// brush. A null or empty map gives 1×1, and a zero extent on either axis is widened to
            /// 1, so no side of the result is ever 0.
            /// </summary>
            private static RectangleF GetRectangle(PointF[] Map)
            {
                if (Map == null)
                {
                    return new RectangleF(0, 0, 1, 1);
                }
                if (Map.Length == 0)
                {
                    return new RectangleF(0, 0, 1, 1);
                }
                float MinX, MaxX;
                MinX = MaxX = Map[0].X;
                float MinY, MaxY;
                MinY = MaxY = Map[0].Y;
                for (int i = 1; i < Map.Length; i++)
                {
                    if (Map[i].X < MinX)
                    {
                        MinX = Map[i].X;
                    }

                    if (Map[i].X > MaxX)
                    {
                        MaxX = Map[i].X;
                    }

                    if (Map[i].Y < MinY)
                    {
                        MinY = Map[i].Y;
                    }

                    if (Map[i].Y > MaxY)
                    {
                        MaxY = Map[i].Y;
                    }
                }
                if (MaxX == MinX)
                {
                    MaxX++;
                }
                if (MaxY == MinY)
                {
                    MaxY++;
                }
                return new RectangleF(0, 0, MaxX - MinX, MaxY - MinY);
            }

            /// <summary>
            /// Draws a circle of diameter mSize, centred horizontally on mX, with its top mStart
            /// below mY.
            /// </summary>
            private static void DrawCircle(Graphics g, float mX, float mY, float mStart, float mSize, Pen mPen)
            {
                g.DrawEllipse(mPen, mX - mSize / 2, mY + mStart, mSize, mSize);
            }

            private static void FillCircle(Graphics g, float mX, float mY, float mStart, float mSize, Brush mBrush)
            {
                g.FillEllipse(mBrush, mX - mSize / 2, mY + mStart, mSize, mSize);
            }

            /// <summary>
            /// Builds a pentagon pointing up: the apex sits at mX on the top line, above a box 2 ×
            /// mSize wide filling the lower half.
            /// </summary>
            private static PointF[] MAP_SE_1(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mTmpMap = new PointF[5];
                mTmpMap[0].X = mX;               mTmpMap[0].Y = mY + mStart;
                mTmpMap[1].X = mX - mSize;       mTmpMap[1].Y = mY + mStart + mSize;
                mTmpMap[2].X = mX - mSize;       mTmpMap[2].Y = mY + mStart + (mSize * 2);
                mTmpMap[3].X = mX + mSize;       mTmpMap[3].Y = mY + mStart + (mSize * 2);
                mTmpMap[4].X = mX + mSize;       mTmpMap[4].Y = mY + mStart + mSize;
                mEncircled = false;
                return mTmpMap;
            }
            /// <summary>
            /// Builds a pentagon pointing down: a box across the upper half with its point at the
            /// bottom centre.
            /// </summary>
            private static PointF[] MAP_SE_2(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mTmpMap = new PointF[5];
                mTmpMap[0].X = mX - mSize;       mTmpMap[0].Y = mY + mStart;
                mTmpMap[1].X = mX - mSize;       mTmpMap[1].Y = mY + mStart + mSize;
                mTmpMap[2].X = mX;               mTmpMap[2].Y = mY + mStart + (mSize * 2);
                mTmpMap[3].X = mX + mSize;       mTmpMap[3].Y = mY + mStart + mSize;
                mTmpMap[4].X = mX + mSize;       mTmpMap[4].Y = mY + mStart;
                mEncircled = false;
                return mTmpMap;
            }
            /// <summary>
            /// Builds a diamond 2 × mSize wide and tall.
            /// </summary>
            private static PointF[] MAP_SE_3(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mTmpMap = new PointF[4];
                mTmpMap[0].X = mX;               mTmpMap[0].Y = mY + mStart;
                mTmpMap[1].X = mX - mSize;       mTmpMap[1].Y = mY + mStart + mSize;
                mTmpMap[2].X = mX;               mTmpMap[2].Y = mY + mStart + (mSize * 2);
                mTmpMap[3].X = mX + mSize;       mTmpMap[3].Y = mY + mStart + mSize;
                mEncircled = false;
                return mTmpMap;
            }
            /// <summary>
            /// Builds a diamond half the size of MAP_SE_3, centred in the middle band, and marks it
            /// as encircled.
            /// </summary>
            private static PointF[] MAP_SE_4(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mTmpMap = new PointF[4];
                mTmpMap[0].X = mX;               mTmpMap[0].Y = mY + mStart + mSize / 2;
                mTmpMap[1].X = mX - mSize / 2;   mTmpMap[1].Y = mY + mStart + mSize;
                mTmpMap[2].X = mX;               mTmpMap[2].Y = mY + mStart + mSize + mSize / 2;
                mTmpMap[3].X = mX + mSize / 2;   mTmpMap[3].Y = mY + mStart + mSize;
                mEncircled = true;
                return mTmpMap;
            }
            /// <summary>
            /// Builds a triangle pointing up over the full height.
            /// </summary>
            private static PointF[] MAP_SE_5(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mTmpMap = new PointF[3];
                mTmpMap[0].X = mX;               mTmpMap[0].Y = mY + mStart;
                mTmpMap[1].X = mX - mSize;       mTmpMap[1].Y = mY + mStart + mSize * 2;
                mTmpMap[2].X = mX + mSize;       mTmpMap[2].Y = mY + mStart + mSize * 2;
                mEncircled = false;
                return mTmpMap;
            }
            /// <summary>
            /// Builds a triangle pointing down over the full height.
            /// </summary>
            private static PointF[] MAP_SE_6(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mTmpMap = new PointF[3];
                mTmpMap[0].X = mX - mSize;       mTmpMap[0].Y = mY + mStart;
                mTmpMap[1].X = mX;               mTmpMap[1].Y = mY + mStart + mSize * 2;
                mTmpMap[2].X = mX + mSize;       mTmpMap[2].Y = mY + mStart;
                mEncircled = false;
                return mTmpMap;
            }
            /// <summary>
            /// Builds a triangle pointing right. Its flat side lies on mX and its tip is 2 × mSize
            /// to the right, since mX − mSize + mSize is mX.
            /// </summary>
            private static PointF[] MAP_SE_7(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mTmpMap = new PointF[3];
                mTmpMap[0].X = mX - mSize + mSize;      mTmpMap[0].Y = mY + mStart;
                mTmpMap[1].X = mX - mSize + mSize;      mTmpMap[1].Y = mY + mStart + mSize * 2;
                mTmpMap[2].X = mX + mSize + mSize;      mTmpMap[2].Y = mY + mStart + mSize;
                mEncircled = false;
                return mTmpMap;
            }
            /// <summary>
            /// Builds a triangle pointing left. Its tip is on mX and its flat side is 2 × mSize to
            /// the right.
            /// </summary>
            private static PointF[] MAP_SE_8(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mTmpMap = new PointF[3];
                mTmpMap[0].X = mX - mSize + mSize;      mTmpMap[0].Y = mY + mStart + mSize;
                mTmpMap[1].X = mX + mSize + mSize;      mTmpMap[1].Y = mY + mStart + mSize * 2;
                mTmpMap[2].X = mX + mSize + mSize;      mTmpMap[2].Y = mY + mStart;
                mEncircled = false;
                return mTmpMap;
            }
            /// <summary>
            /// Builds a small triangle pointing up in the middle band, inside a circle.
            /// </summary>
            private static PointF[] MAP_SE_9(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mTmpMap = new PointF[3];
                mTmpMap[0].X = mX;               mTmpMap[0].Y = mY + mStart + mSize / 2;
                mTmpMap[1].X = mX - mSize / 2;   mTmpMap[1].Y = mY + mStart + mSize + mSize / 2;
                mTmpMap[2].X = mX + mSize / 2;   mTmpMap[2].Y = mY + mStart + mSize + mSize / 2;
                mEncircled = true;
                return mTmpMap;
            }
            /// <summary>
            /// Builds a small triangle pointing down in the middle band, inside a circle.
            /// </summary>
            private static PointF[] MAP_SE_10(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mTmpMap = new PointF[3];
                mTmpMap[0].X = mX - mSize / 2;   mTmpMap[0].Y = mY + mStart + mSize / 2;
                mTmpMap[1].X = mX;               mTmpMap[1].Y = mY + mStart + mSize + mSize / 2;
                mTmpMap[2].X = mX + mSize / 2;   mTmpMap[2].Y = mY + mStart + mSize / 2;
                mEncircled = true;
                return mTmpMap;
            }
            /// <summary>
            /// Builds an arrow pointing up: the head spans the top half and a shaft mSize wide runs
            /// down to the bottom.
            /// </summary>
            private static PointF[] MAP_SE_11(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mTmpMap = new PointF[7];
                mTmpMap[0].X = mX;               mTmpMap[0].Y = mY + mStart;
                mTmpMap[1].X = mX - mSize;       mTmpMap[1].Y = mY + mStart + mSize;
                mTmpMap[2].X = mX - mSize / 2;   mTmpMap[2].Y = mY + mStart + mSize;
                mTmpMap[3].X = mX - mSize / 2;   mTmpMap[3].Y = mY + mStart + mSize * 2;
                mTmpMap[4].X = mX + mSize / 2;   mTmpMap[4].Y = mY + mStart + mSize * 2;
                mTmpMap[5].X = mX + mSize / 2;   mTmpMap[5].Y = mY + mStart + mSize;
                mTmpMap[6].X = mX + mSize;       mTmpMap[6].Y = mY + mStart + mSize;
                mEncircled = false;
                return mTmpMap;
            }
            /// <summary>
            /// Builds an arrow pointing down: a shaft mSize wide runs from the top into a head
            /// across the lower half.
            /// </summary>
            private static PointF[] MAP_SE_12(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mTmpMap = new PointF[7];
                mTmpMap[0].X = mX - mSize / 2;   mTmpMap[0].Y = mY + mStart;
                mTmpMap[1].X = mX - mSize / 2;   mTmpMap[1].Y = mY + mStart + mSize;
                mTmpMap[2].X = mX - mSize;       mTmpMap[2].Y = mY + mStart + mSize;
                mTmpMap[3].X = mX;               mTmpMap[3].Y = mY + mStart + (mSize * 2);
                mTmpMap[4].X = mX + mSize;       mTmpMap[4].Y = mY + mStart + mSize;
                mTmpMap[5].X = mX + mSize / 2;   mTmpMap[5].Y = mY + mStart + mSize;
                mTmpMap[6].X = mX + mSize / 2;   mTmpMap[6].Y = mY + mStart;
                mEncircled = false;
                return mTmpMap;
            }
            /// <summary>
            /// Builds a small encircled arrow pointing up, at half the scale of MAP_SE_11.
            /// </summary>
            private static PointF[] MAP_SE_13(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mTmpMap = new PointF[7];
                mTmpMap[0].X = mX;               mTmpMap[0].Y = mY + mStart + mSize / 2;
                mTmpMap[1].X = mX - mSize / 2;   mTmpMap[1].Y = mY + mStart + mSize;
                mTmpMap[2].X = mX - mSize / 4;   mTmpMap[2].Y = mY + mStart + mSize;
                mTmpMap[3].X = mX - mSize / 4;   mTmpMap[3].Y = mY + mStart + mSize + mSize / 2;
                mTmpMap[4].X = mX + mSize / 4;   mTmpMap[4].Y = mY + mStart + mSize + mSize / 2;
                mTmpMap[5].X = mX + mSize / 4;   mTmpMap[5].Y = mY + mStart + mSize;
                mTmpMap[6].X = mX + mSize / 2;   mTmpMap[6].Y = mY + mStart + mSize;
                mEncircled = true;
                return mTmpMap;
            }
            /// <summary>
            /// Builds a small encircled arrow pointing down, at half the scale of MAP_SE_12.
            /// </summary>
            private static PointF[] MAP_SE_14(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mTmpMap = new PointF[7];
                mTmpMap[0].X = mX - mSize / 4;   mTmpMap[0].Y = mY + mStart + mSize / 2;
                mTmpMap[1].X = mX - mSize / 4;   mTmpMap[1].Y = mY + mStart + mSize;
                mTmpMap[2].X = mX - mSize / 2;   mTmpMap[2].Y = mY + mStart + mSize;
                mTmpMap[3].X = mX;               mTmpMap[3].Y = mY + mStart + mSize + mSize / 2;
                mTmpMap[4].X = mX + mSize / 2;   mTmpMap[4].Y = mY + mStart + mSize;
                mTmpMap[5].X = mX + mSize / 4;   mTmpMap[5].Y = mY + mStart + mSize;
                mTmpMap[6].X = mX + mSize / 4;   mTmpMap[6].Y = mY + mStart + mSize / 2;
                mEncircled = true;
                return mTmpMap;
            }
            /// <summary>
            /// Builds a pentagon pointing down, confined to the upper half of the mark.
            /// </summary>
            private static PointF[] MAP_SE_15(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mTmpMap = new PointF[5];
                mTmpMap[0].X = mX - mSize / 2;   mTmpMap[0].Y = mY + mStart;
                mTmpMap[1].X = mX - mSize / 2;   mTmpMap[1].Y = mY + mStart + mSize / 2;
                mTmpMap[2].X = mX;               mTmpMap[2].Y = mY + mStart + mSize;
                mTmpMap[3].X = mX + mSize / 2;   mTmpMap[3].Y = mY + mStart + mSize / 2;
                mTmpMap[4].X = mX + mSize / 2;   mTmpMap[4].Y = mY + mStart;
                mEncircled = false;
                return mTmpMap;
            }
            /// <summary>
            /// Builds a pentagon pointing up, confined to the lower half of the mark.
            /// </summary>
            private static PointF[] MAP_SE_16(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mTmpMap = new PointF[5];
                mTmpMap[0].X = mX;               mTmpMap[0].Y = mY + mStart + mSize;
                mTmpMap[1].X = mX - mSize / 2;   mTmpMap[1].Y = mY + mStart + mSize + mSize / 2;
                mTmpMap[2].X = mX - mSize / 2;   mTmpMap[2].Y = mY + mStart + mSize * 2;
                mTmpMap[3].X = mX + mSize / 2;   mTmpMap[3].Y = mY + mStart + mSize * 2;
                mTmpMap[4].X = mX + mSize / 2;   mTmpMap[4].Y = mY + mStart + mSize + mSize / 2;
                mEncircled = false;
                return mTmpMap;
            }
            /// <summary>
            /// Builds a thin vertical bar mSize / 2 wide over the full height.
            /// </summary>
            private static PointF[] MAP_SE_17(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mTmpMap = new PointF[4];
                mTmpMap[0].X = mX - mSize / 4;   mTmpMap[0].Y = mY + mStart;
                mTmpMap[1].X = mX - mSize / 4;   mTmpMap[1].Y = mY + mStart + mSize * 2;
                mTmpMap[2].X = mX + mSize / 4;   mTmpMap[2].Y = mY + mStart + mSize * 2;
                mTmpMap[3].X = mX + mSize / 4;   mTmpMap[3].Y = mY + mStart;
                mEncircled = false;
                return mTmpMap;
            }
            /// <summary>
            /// Builds a square mSize wide, centred in the middle band.
            /// </summary>
            private static PointF[] MAP_SE_18(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mTmpMap = new PointF[4];
                mTmpMap[0].X = mX - mSize / 2;   mTmpMap[0].Y = mY + mStart + mSize / 2;
                mTmpMap[1].X = mX - mSize / 2;   mTmpMap[1].Y = mY + mStart + mSize + mSize / 2;
                mTmpMap[2].X = mX + mSize / 2;   mTmpMap[2].Y = mY + mStart + mSize + mSize / 2;
                mTmpMap[3].X = mX + mSize / 2;   mTmpMap[3].Y = mY + mStart + mSize / 2;
                mEncircled = false;
                return mTmpMap;
            }
            /// <summary>
            /// Has no outline: the null map with mEncircled set makes PStartEnd draw a plain filled
            /// circle.
            /// </summary>
            private static PointF[] MAP_SE_19(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                mEncircled = true;
                return null;
            }
            /// <summary>
            /// Builds a ten-point, five-armed star. The truncated mSize / 6.5 lifts the two lower
            /// tips; for size 7 it is 1.
            /// </summary>
            private static PointF[] MAP_SE_20(float mX, float mY, float mStart, float mSize, out bool mEncircled)
            {
                PointF[] mTmpMap = new PointF[10];
                mTmpMap[0].X = mX;                   mTmpMap[0].Y = mY + mStart;
                mTmpMap[1].X = mX - mSize / 4;       mTmpMap[1].Y = mY + mStart + mSize - mSize / 4;
                mTmpMap[2].X = mX - mSize;           mTmpMap[2].Y = mY + mStart + mSize - mSize / 4;
                mTmpMap[3].X = mX - mSize / 2;       mTmpMap[3].Y = mY + mStart + mSize;
                mTmpMap[4].X = mX - (mSize * 2) / 3; mTmpMap[4].Y = mY + mStart + mSize * 2 - (int)(mSize / 6.5);
                mTmpMap[5].X = mX;                   mTmpMap[5].Y = mY + mStart + mSize + mSize / 4;
                mTmpMap[6].X = mX + (mSize * 2) / 3; mTmpMap[6].Y = mY + mStart + (mSize * 2) - (int)(mSize / 6.5);
                mTmpMap[7].X = mX + mSize / 2;       mTmpMap[7].Y = mY + mStart + mSize;
                mTmpMap[8].X = mX + mSize;           mTmpMap[8].Y = mY + mStart + mSize - mSize / 4;
                mTmpMap[9].X = mX + mSize / 4;       mTmpMap[9].Y = mY + mStart + mSize - mSize / 4;
                mEncircled = false;
                return mTmpMap;
            }

            /// <summary>
            /// Unlike the float maps above, this uses the truncated quarter-width and (int)(mSize ×
            /// 2), so every point falls on whole-unit offsets from mX and mY.
            /// </summary>
            private static PointF[] MAP_SE_21(float mX, float mY, float mStart, float mSize)
            {
                PointF[] mTmpMap = new PointF[6];
                int wrightAngle = (int)(mSize / 4);
                mTmpMap[0].X = mX;                         mTmpMap[0].Y = mY + mStart;
                mTmpMap[1].X = mX;                         mTmpMap[1].Y = mY + mStart + (int)(mSize * 2);
                mTmpMap[2].X = mX + (wrightAngle * 5) ;    mTmpMap[2].Y = mY + mStart + (int)(mSize * 2);
                mTmpMap[3].X = mX + (wrightAngle * 2);     mTmpMap[3].Y = mY + mStart + (int)(mSize * 2);
                mTmpMap[4].X = mX + (wrightAngle * 2);     mTmpMap[4].Y = mY + mStart;
                mTmpMap[5].X = mX + (wrightAngle * 5);     mTmpMap[5].Y = mY + mStart;
                return mTmpMap;
            }

            private static PointF[] MAP_SE_22(float mX, float mY, float mStart, float mSize)
            {
                PointF[] mapTemp = new PointF[6];
                // Same whole-unit quarter-width as MAP_SE_21, so DrawShape22's shift of 10
                // quarters lines up with the outline's right edge.
                int wrightAngle = (int)(mSize / 4);
                mapTemp[0].X = mX + (wrightAngle * 8);                          mapTemp[0].Y = mY + mStart;
                mapTemp[1].X = mX + (wrightAngle * 8);                          mapTemp[1].Y = mY + mStart + (int)(mSize * 2);
                mapTemp[2].X = mX + (wrightAngle * 5);                          mapTemp[2].Y = mY + mStart + (int)(mSize * 2);
                mapTemp[3].X = mX + (wrightAngle * 10);                         mapTemp[3].Y = mY + mStart + (int)(mSize * 2);
                mapTemp[4].X = mX + (wrightAngle * 10);                         mapTemp[4].Y = mY + mStart;
                mapTemp[5].X = mX + (wrightAngle * 5);                          mapTemp[5].Y = mY + mStart;
                return mapTemp;
            }

            /// <summary>
            /// Draws the bar's middle strip from mX for mWidth. It combines the colour, the hatch
            /// pattern and the rectangle from MAP_M. In 3D mode the strip becomes a capsule with a
            /// dark gray shadow 2 units down and right, the hatch fill, a gradient overlay and, for
            /// bordered shapes, an outline.
            /// </summary>
            public static void PMiddle(Graphics g, int mShape, int mPattern, int mColor, float mX, float mY, float mWidth, float mHeight, bool mArr, bool mIsRGB, Point zoom)
            {
                // Long strips are cut to end 100 units past the right edge of the visible clip.
                // For example, clip right 800 and mX 500 limit mWidth to 400. This happens before
                // the shape check.
                if (mX + mWidth > g.VisibleClipBounds.Right + 100)
                {
                    mWidth = g.VisibleClipBounds.Right + 100 - mX;
                }
                if (mShape == 0)
                {
                    return;
                }

                float scaling = zoom.Y / 100.0f < 1 ? zoom.Y / 100.0f : 1;
                float[] mSize = GetStartSize(mHeight);
                Color mBasicColor = GetColor(mColor, mIsRGB);
                Color mPatternColorFront = GetColor(mColor, mIsRGB);
                Color mPatternColorBack = Color.White;
                RectangleF mMap;
                HatchBrush mBrush;
                Pen mPen;
                bool mBordered = false;

                mPen = new Pen(mBasicColor, scaling);
                // The colours are passed by reference, and patterns 0 and 1 overwrite one of them.
                mBrush = GetHatchBrush(mPattern, ref mPatternColorFront, ref mPatternColorBack);
                // Makes room for an arrow-like start mark: the strip starts 2 × mSize[1] later (14
                // at height 17) and shrinks by the same amount. If no width is left, the middle is
                // skipped.
                if (mArr)
                {
                    mX += mSize[1] * 2;
                    mWidth -= mSize[1] * 2;
                    if (mWidth <= 0)
                    {
                        return;
                    }
                }

                // mBordered comes back true only for codes 1 to 4.
                mMap = MAP_M(mShape, mX, mY, mSize[0], mSize[1], mWidth, scaling, out mBordered);

                if (is3D)
                {
                    // Unknown MAP_M codes give a zero height, and the width can also be zero. Both
                    // are raised to 1 here so the gradient brush gets a non-empty rectangle.
                    if (mMap.Width == 0)
                    {
                        mMap.Width = 1;
                    }
                    if (mMap.Height == 0)
                    {
                        mMap.Height = 1;
                    }

                    LinearGradientBrush mLGBrush = new LinearGradientBrush(mMap, Color.FromArgb(255, Color.White), Color.FromArgb(50, Color.Black), 90f);
                    SolidBrush mShadowBrush = new SolidBrush(Color.DarkGray);
                    // Shadow, pattern and gradient are drawn in that order, each layer on the
                    // previous one. A radius of half the height makes the ends fully round.
                    FillRoundedRect(g, mShadowBrush, mMap.X + 2, mMap.Y + 2, mMap.Width, mMap.Height, mMap.Height / 2);
                    FillRoundedRect(g, mBrush, mMap, mMap.Height / 2);
                    FillRoundedRect(g, mLGBrush, mMap, mMap.Height / 2);

                    if (mBordered)
                    {
                        DrawRoundedRect(g, mPen, mMap, mMap.Height / 2);
                    }
                }
                else
                {
                    // Flat mode draws a plain rectangle, outlined only for bordered shapes.
                    g.FillRectangle(mBrush, mMap);
                    if (mBordered)
                    {
                        g.DrawRectangle(mPen, mMap);
                    }
                }
            }

            private static void DrawRoundedRect(Graphics g, Pen p, RectangleF r, float radius)
            {
                DrawRoundedRect(g, p, r.X, r.Y, r.Width, r.Height, radius);
            }

            /// <summary>
            /// Outline counterpart of FillRoundedRect. The path is disposed as soon as it has been
            /// drawn.
            /// </summary>
            private static void DrawRoundedRect(Graphics g, Pen p, float x, float y, float width, float height, float radius)
            {
                GraphicsPath gp = GetRoundedRect(x, y, width, height, radius);
                g.DrawPath(p, gp);
                gp.Dispose();
            }

            private static void FillRoundedRect(Graphics g, Brush b, RectangleF r, float radius)
            {
                FillRoundedRect(g, b, r.X, r.Y, r.Width, r.Height, radius);
            }

            /// <summary>
            /// The path is built fresh for each fill and disposed right after.
            /// </summary>
            private static void FillRoundedRect(Graphics g, Brush b, float x, float y, float width, float height, float radius)
            {
                GraphicsPath gp = GetRoundedRect(x, y, width, height, radius);
                g.FillPath(b, gp);
                gp.Dispose();
            }

            /// <summary>
            /// Builds a closed capsule-shaped path. When the diameter is less than the width, it is
            /// a top line, a right half-circle, a bottom line and a left half-circle. Otherwise it
            /// is two half-ellipses, each half the width. The path object comes from
            /// CreateGraphicsPath.
            /// </summary>
            private static GraphicsPath GetRoundedRect(float x, float y, float width, float height, float radius)
            {
                GraphicsPath gp = CreateGraphicsPath?.Invoke();
                float w = Math.Abs(width), h = Math.Abs(height), r = Math.Abs(radius);

                if (radius * 2 < width)
                {
                    gp.AddLine(x + r, y, x + w - r * 2, y);
                    gp.AddArc(x + w - r * 2, y, r * 2, r * 2, 270, 180);
                    gp.AddLine(x + r, y + h, x + w - r * 2, y + h);
                    gp.AddArc(x, y, r * 2, r * 2, 90, 180);
                }
                else
                {
                    gp.AddArc(x + w / 2, y, w / 2, r * 2, 270, 180);
                    gp.AddArc(x, y, w / 2, r * 2, 90, 180);
                }
                gp.CloseFigure();
                return gp;
            }

            private static RectangleF MAP_M(int mShape, float mX, float mY, float mStart, float mSize, float mWidth, float scalingFactor, out bool mBordered)
            {
                RectangleF mMap = new RectangleF(mX, mStart + mY, mWidth, 0);
                mBordered = false;

                switch (mShape)
                {
                    case 1:
                        mBordered = true;
                        // At the smallest size (mSize 1, heights under 3), the band is 1 plus
                        // twice the zoom factor instead of 2, which is 3 at full zoom.
                        if (mSize == 1)
                        {
                            mMap.Height = mSize + 2 * scalingFactor;
                        }
                        else
                        {
                            mMap.Height = mSize * 2;
                        }
                        break;
                    case 2:
                        mBordered = true;
                        mMap.Height = mSize - mSize / 4;
                        break;
                    case 3:
                        mBordered = true;
                        mMap.Y += mSize - mSize / 2;
                        mMap.Height = mSize - mSize / 2;
                        break;
                    case 4:
                        mBordered = true;
                        mMap.Y += mSize + mSize / 4;
                        mMap.Height = mSize - mSize / 4;
                        break;
                    case 5:
                        mBordered = false;
                        mMap.Height = mSize / 2 - mSize / 4;
                        break;
                    case 6:
                        mBordered = false;
                        mMap.Y += mSize - mSize / 4;
                        mMap.Height = mSize / 2 - mSize / 4;
                        break;
                    case 7:
                        mBordered = false;
                        mMap.Y += mSize + (mSize / 2) + (mSize / 4);
                        mMap.Height = mSize / 2 - mSize / 4;
                        break;
                    default:
                        break;
                }
                return mMap;
            }

            /// <summary>
            /// Maps a pattern code to a hatch style drawn with mFore on mBack. Code 0 sets the
            /// foreground to the background, so the strip is the plain background colour, white as
            /// PMiddle passes it. Code 1 sets the background to the foreground, giving a solid
            /// colour. Both changes are written back through ref. Codes 2 and 11 share Percent25,
            /// and unknown codes fall back to Horizontal with the colours unchanged.
            /// </summary>
            public static HatchBrush GetHatchBrush(int mPattern, ref Color mFore, ref Color mBack)
            {
                HatchStyle style = HatchStyle.Horizontal;

                switch (mPattern)
                {
                    case 0:
                        style = HatchStyle.Horizontal;
                        mFore = mBack;
                        break;
                    case 1:
                        style = HatchStyle.Cross;
                        mBack = mFore;
                        break;
                    case 2:
                        style = HatchStyle.Percent25;
                        break;
                    case 3:
                        style = HatchStyle.Percent50;
                        break;
                    case 4:
                        style = HatchStyle.Percent70;
                        break;
                    case 5:
                        style = HatchStyle.LightDownwardDiagonal;
                        break;
                    case 6:
                        style = HatchStyle.LightUpwardDiagonal;
                        break;
                    case 7:
                        style = HatchStyle.Percent30;
                        break;
                    case 8:
                        style = HatchStyle.LightVertical;
                        break;
                    case 9:
                        style = HatchStyle.LightHorizontal;
                        break;
                    case 10:
                        style = HatchStyle.SmallGrid;
                        break;
                    case 11:
                        style = HatchStyle.Percent25;
                        break;
                    case 12:
                        style = HatchStyle.BackwardDiagonal;
                        break;
                    case 13:
                        style = HatchStyle.Percent90;
                        break;
                    default:
                        break;
                }
                return new HatchBrush(style, mFore, mBack);
            }

        } // ScreenGantt
    }
}
