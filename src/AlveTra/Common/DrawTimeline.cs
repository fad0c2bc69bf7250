/*
 * Draws Timeline bars and milestones from a BarStyleTimeline. A task becomes a filled rectangle
 * with an optional percent-complete overlay and two lines of text. A milestone becomes a small
 * diamond joined by a line to a white label box, placed below it or at a custom origin.
 * MeasureMilestoneString sizes that box by word-wrapping the first text before measuring.
 */
using System;
using Velvario.MPPPCL.Mpp;
using AlveTra.PseudoDrawing;

namespace AlveTra.Common
{
    public partial class DrawShape
    {
        public class ScreenTimeline
        {
            public static void Bar(Graphics g, BarStyleTimeline style, MPPPoint? customOrigin, int mStart, int mFinish, PointF mOffset, int mHeight, float mStep, string mText1, string mText2, bool isFirst, bool isLast, bool drawBorder, bool drawText, bool isMilestone, decimal percentComplete, bool isPrinting)
            {
                // Only the first row is lowered by 2; the height is passed unchanged.
                TimelineBar(g, style, customOrigin, mOffset.X + mStart, isFirst ? mOffset.Y + 2 : mOffset.Y, 
                    mFinish - mStart, mHeight, mText1, mText2, drawBorder, drawText, isMilestone, percentComplete, isPrinting);
            }

            public static void TimelineBar(Graphics g, BarStyleTimeline style, MPPPoint? customOrigin, float mX, float mY, int mWidth, int mHeight, string mText1, string mText2, bool drawBorder, bool drawText, bool isMilestone, decimal percentComplete, bool isPrinting)
            {
                // Style colours are packed ints, converted with the single-int FromArgb overload.
                Color mFill = Color.FromArgb(style.Fill_Color);
                Color mText = Color.FromArgb(style.Text_Color);

                SolidBrush mBrush = new SolidBrush(mFill);
                SolidBrush mTextBrush = new SolidBrush(mText);
                // The rectangle is one unit smaller than the bar each way, so a 100×20 bar gives
                // 99×19.
                RectangleF mMap = new RectangleF(mX, mY, mWidth - 1, mHeight - 1);

                // An empty font name falls back to Arial. The bold, italic, underline and
                // strikeout flags are combined into one style.
                string font_name = (style.FontName != "" ? style.FontName : "Arial");
                FontStyle fontStyle = FontStyle.Regular;
                fontStyle = style.IsBold? FontStyle.Bold : fontStyle;
                fontStyle = style.IsItalic ? fontStyle | FontStyle.Italic : fontStyle;
                fontStyle = style.IsUnderline ? fontStyle | FontStyle.Underline : fontStyle;
                fontStyle = style.IsStrikeout ? fontStyle | FontStyle.Strikeout : fontStyle;
                
                if (!isMilestone)
                {
                    g.FillRectangle(mBrush, mMap);

                    if (percentComplete != 0)
                    {
                        var percentCompleteBrush = new SolidBrush(Color.FromArgb(style.Percent_Fill_Color));
                        // The overlay width is the completed fraction of the reduced width,
                        // truncated, so 99 wide at 50 % gives 49.
                        RectangleF percentCompleteMap = new RectangleF(mX, mY, (int)(mMap.Width * ((float)percentComplete / 100.0f)), mMap.Height);
                        g.FillRectangle(percentCompleteBrush, percentCompleteMap);
                    }

                    // Borders are drawn on screen only, never when printing.
                    if (drawBorder && !isPrinting)
                    {
                        Pen mPen = new Pen(Color.Black);
                        mPen.Width = 2.0f;
                        g.DrawRectangle(mPen, mMap);
                    }
                }
                else
                {
                    // A 7-unit white diamond outline drawn under a 6-unit filled one leaves a thin
                    // white halo around the marker at (mX, mY).
                    Pen mPenMilestone = new Pen(Color.White);
                    mPenMilestone.Width = 2;
                    PointF[] mMapsTemp = new PointF[4];

                    mMapsTemp[0].X = mX - 7; mMapsTemp[0].Y = mY;
                    mMapsTemp[1].X = mX; mMapsTemp[1].Y = mY - 7;
                    mMapsTemp[2].X = mX + 7; mMapsTemp[2].Y = mY;
                    mMapsTemp[3].X = mX; mMapsTemp[3].Y = mY + 7;
                    g.DrawPolygon(mPenMilestone, mMapsTemp);

                    PointF[] mMaps = new PointF[4];
                    mMaps[0].X = mX - 6; mMaps[0].Y = mY;
                    mMaps[1].X = mX; mMaps[1].Y = mY - 6;
                    mMaps[2].X = mX + 6; mMaps[2].Y = mY;
                    mMaps[3].X = mX; mMaps[3].Y = mY + 6;
                    g.FillPolygon(mBrush, mMaps);

                    Font mmFontMilestone = new Font(font_name, style.FontSize, fontStyle, GraphicsUnit.Point);

                    StringFormat mmNameFormatMilestone = new StringFormat(StringFormatFlags.LineLimit);
                    mmNameFormatMilestone.Alignment = StringAlignment.Center;

                    // The second text is measured with a leading line break, so it always counts
                    // as a separate line.
                    SizeF mmMeasureMilestone = MeasureMilestoneString(g, mText1, "\r\n" + mText2, mmFontMilestone, mmNameFormatMilestone);
                    int originX;
                    int originY;
                    // By default the label is centred under the marker, 47 units below mY. A
                    // custom origin is used as the box's top-left corner instead.
                    if (!customOrigin.HasValue)
                    {
                        originX = (int)mX - (int)Math.Ceiling(mmMeasureMilestone.Width) / 2;
                        originY = (int)mY + 47;
                    }
                    else
                    {
                        originX = customOrigin.Value.X;
                        originY = customOrigin.Value.Y;
                    }

                    PointF mmPointMilestone = new PointF(originX, originY);
                    RectangleF mmLayoutRectangleMilestone = new RectangleF(mmPointMilestone,
                        new SizeF((float)Math.Ceiling(mmMeasureMilestone.Width), (float)Math.Ceiling(mmMeasureMilestone.Height)));


                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    // The connector runs from the diamond's lower tip to the top centre of the
                    // label box, and antialiasing is on only for this line.
                    g.DrawLine(new Pen(Color.DarkSlateGray), new PointF(mX, mY + 7), new PointF(originX + (int)Math.Ceiling(mmMeasureMilestone.Width) / 2, originY));
                    g.SmoothingMode = SmoothingMode.Default;


                    // A white background goes under the label, which is drawn as mText1, a line
                    // break and mText2, centred.
                    mBrush = new SolidBrush(Color.White);
                    g.FillRectangle(mBrush, mmLayoutRectangleMilestone);
                    g.DrawString(mText1 + "\r\n" + mText2, mmFontMilestone, mTextBrush, mmLayoutRectangleMilestone, mmNameFormatMilestone);

                    if (drawBorder && !isPrinting)
                    {
                        Pen mPen = new Pen(Color.Black);
                        mPen.Width = 2.0f;
                        g.DrawRectangle(mPen, mmLayoutRectangleMilestone);
                    }
                }

                // Task text needs a non-empty rectangle. The upper half gets mText1 in bold, and
                // the lower half gets mText2 in the style's own font.
                if (!isMilestone && drawText 
                    && mMap.Width > 0 && mMap.Height > 0)
                {
                    RectangleF tempLabelMapFirst = new RectangleF(mMap.Location, new SizeF(mMap.Width, mMap.Height / 2));
                    Font mmFont = new Font(font_name, style.FontSize, fontStyle | FontStyle.Bold, GraphicsUnit.Point);

                    StringFormat mmNameFormat = new StringFormat(StringFormatFlags.LineLimit);

                    g.DrawString(mText1, mmFont, mTextBrush, tempLabelMapFirst, mmNameFormat);

                    RectangleF tempLabelMapSecond = new RectangleF(new PointF(tempLabelMapFirst.X, tempLabelMapFirst.Y + tempLabelMapFirst.Height), new SizeF(mMap.Width, mMap.Height / 2));
                    mmFont = new Font(font_name, style.FontSize, fontStyle, GraphicsUnit.Point);

                    g.DrawString(mText2, mmFont, mTextBrush, tempLabelMapSecond, mmNameFormat);
                }
            }

            /// <summary>
            /// Wraps the first text at spaces before measuring. Each word's length is added to a
            /// running count, and once the count exceeds 30 a line break replaces the following
            /// space and the count restarts; text2 is appended unchanged. For example, words of 20,
            /// 15 and 5 letters count 20 plus a space, then 36, so a break follows, then 5, giving
            /// two lines.
            /// </summary>
            public static SizeF MeasureMilestoneString(Graphics g, string text, string text2, Font font, StringFormat format)
            {
                string mResult = "";
                string[] name = text.Split(' ');
                int length = 0;
                for (int i = 0; i < name.Length; i++)
                {
                    string tmpStr = name[i];
                    mResult += tmpStr;
                    length += tmpStr.Length;
                    if (length > 30 && i != name.Length - 1)
                    {
                        mResult += "\r\n";
                        length = 0;
                    }
                    else if (i != name.Length - 1)
                    {
                        mResult += " ";
                        length++;
                    }
                }
                mResult = mResult + text2;

                return g.MeasureString(mResult, font);
            }
        } // class ScreenTimeline
    }
}
