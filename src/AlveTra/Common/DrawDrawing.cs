/*
 * Renders a free-form drawing object (a line, arrow, oval, rectangle, polyline, quarter-ellipse
 * arc or text box) onto a PseudoDrawing Graphics. GetPen and GetBrush turn the drawing's line and
 * fill settings into a pen and a hatch brush through the Gantt screen's color helpers, and Draw
 * switches on the shape type. Sizes are scaled by Zoom as a percentage per axis and placed
 * relative to TopLeftOffset. For most shapes the scaled size is truncated to whole pixels. Shape
 * types outside the handled cases draw nothing.
 */
using System;
using Velvario.MPPPCL.Mpp;
using Graphics = AlveTra.PseudoDrawing.Graphics;
using Color = AlveTra.PseudoDrawing.Color;
using HatchBrush = AlveTra.PseudoDrawing.HatchBrush;
using Font = AlveTra.PseudoDrawing.Font;

namespace AlveTra.Common
{
    public class DrawDrawing
    {
        #region Draw Shape

        public static AlveTra.PseudoDrawing.Pen GetPen(Drawing drawing)
        {
            // Pen width is the drawing's line width; the oval, rectangle, polyline, arc and text
            // cases skip their outline when it is 0 or less.
            return new AlveTra.PseudoDrawing.Pen(
                DrawShape.ScreenGantt.GetColor(drawing.Line_Color),
                (float)drawing.Line_Line
                );
        }

        public static HatchBrush GetBrush(Drawing drawing)
        {
            Color tmpForeColor = DrawShape.ScreenGantt.GetColor(drawing.Fill_Color);
            // A transparent background lets whatever lies beneath show between the strokes of the
            // fill pattern.
            Color tmpBackColor = Color.Transparent;

            return DrawShape.ScreenGantt.GetHatchBrush(drawing.Fill_Pattern, ref tmpForeColor, ref tmpBackColor);
        }

        public static void Draw(Drawing drawing, Graphics g, PseudoDrawing.PointF TopLeftOffset, PseudoDrawing.Point Zoom)
        {
            PseudoDrawing.Pen pen = GetPen(drawing);
            HatchBrush brush = GetBrush(drawing);

            // Sized from the drawing's stored coordinates; the line, arrow and rectangle cases
            // write two entries, so they need at least two stored coordinates.
            PseudoDrawing.PointF[] coords = new PseudoDrawing.PointF[drawing.Coordinates.Count];
            switch ((Drawing.ShapeTypes)drawing.Type)
            {
                case Drawing.ShapeTypes.dtshpLine:
                    coords[0].X = TopLeftOffset.X;
                    coords[0].Y = TopLeftOffset.Y;
                    // The end point is the offset plus the size scaled by the zoom percentage and
                    // truncated: SizeWidth 200 at Zoom.X 50 gives 100 pixels.
                    coords[1].X = TopLeftOffset.X + (int)(drawing.SizeWidth * Zoom.X / 100.0);
                    coords[1].Y = TopLeftOffset.Y + (int)(drawing.SizeHeight * Zoom.Y / 100.0);
                    g.DrawLine(pen, coords[0], coords[1]);
                    break;
                case Drawing.ShapeTypes.dtshpLineArrow:
                    coords[0].X = TopLeftOffset.X;
                    coords[0].Y = TopLeftOffset.Y;
                    coords[1].X = TopLeftOffset.X + (int)(drawing.SizeWidth * Zoom.X / 100.0);
                    coords[1].Y = TopLeftOffset.Y + (int)(drawing.SizeHeight * Zoom.Y / 100.0);
                    g.DrawLine(pen, coords[0], coords[1]);
                    float vector1;
                    // Slope of the line; a vertical line gets 0 here and is handled below.
                    if (coords[0].X == coords[1].X)
                        vector1 = 0;
                    else
                        vector1 = (float)(coords[1].Y - coords[0].Y) / (float)(coords[1].X - coords[0].X);


                    // Cosine and sine of the line's angle from slope m, as 1/sqrt(1+m²) and
                    // m/sqrt(1+m²); these always point rightward, so the next steps correct
                    // vertical and leftward lines.
                    float cosFi = (float)(1 / Math.Sqrt(1f + vector1 * vector1));
                    float sinFi = (float)(vector1 / Math.Sqrt(1f + vector1 * vector1));
                    if (coords[1].X == coords[0].X)
                    {
                        cosFi = 0;
                        // The vertical direction comes from the drawing's stored coordinates, not
                        // the scaled ones: it points down when the first Y is the smaller one.
                        sinFi = (((PseudoDrawing.Point)drawing.Coordinates[0]).Y < ((PseudoDrawing.Point)drawing.Coordinates[1]).Y) ? 1 : -1;
                    }
                    else if (coords[1].X < coords[0].X)
                    {
                        sinFi *= -1;
                        cosFi *= -1;
                    }

                    // Builds a triangle around the line end, with one corner 5 pixels ahead along
                    // the line and the other two rotated by plus and minus 120 degrees (cos -0.5,
                    // sin 0.866025). For a rightward line (cos 1, sin 0), truncation puts the
                    // corners at (+5, 0), (-2, +4) and (-2, -4) from the end.
                    PseudoDrawing.PointF[] myArrowHead = new PseudoDrawing.PointF[3];
                    myArrowHead[0].X = (int)(5 * cosFi) + coords[1].X;
                    myArrowHead[0].Y = (int)(5 * sinFi) + coords[1].Y;
                    myArrowHead[1].X = (int)(cosFi * -0.5 * 5 - sinFi * 0.866025 * 5) + coords[1].X;
                    myArrowHead[1].Y = (int)(cosFi * 0.866025 * 5 + sinFi * -0.5 * 5) + coords[1].Y;
                    myArrowHead[2].X = (int)(cosFi * -0.5 * 5 - sinFi * -0.866025 * 5) + coords[1].X;
                    myArrowHead[2].Y = (int)(cosFi * -0.866025 * 5 + sinFi * -0.5 * 5) + coords[1].Y;

                    // Fore and back colors are both the line color, so the cross hatch fills the
                    // arrow head solidly.
                    brush = new HatchBrush(AlveTra.PseudoDrawing.HatchStyle.Cross,
                    DrawShape.ScreenGantt.GetColor(drawing.Line_Color),
                    DrawShape.ScreenGantt.GetColor(drawing.Line_Color));

                    g.FillPolygon(brush, myArrowHead);
                    
                    break;

                case Drawing.ShapeTypes.dtshpOval:
                    coords[0].X = TopLeftOffset.X;
                    coords[0].Y = TopLeftOffset.Y;
                    // The ellipse fills the box of the scaled size from the offset and gets an
                    // outline only with a positive line width.
                    g.FillEllipse(brush, coords[0].X, coords[0].Y, (float)(int)(drawing.SizeWidth * Zoom.X / 100.0), (float)(int)(drawing.SizeHeight * Zoom.Y / 100.0));
                    if (drawing.Line_Line > 0)
                        g.DrawEllipse(pen, coords[0].X, coords[0].Y, (float)(int)(drawing.SizeWidth * Zoom.X / 100.0), (float)(int)(drawing.SizeHeight * Zoom.Y / 100.0));
                    break;

                case Drawing.ShapeTypes.dtshpRectangle:
                    coords[0].X = TopLeftOffset.X;
                    coords[0].Y = TopLeftOffset.Y;
                    coords[1].X = TopLeftOffset.X + (int)(drawing.SizeWidth * Zoom.X / 100.0);
                    coords[1].Y = TopLeftOffset.Y + (int)(drawing.SizeHeight * Zoom.Y / 100.0);
                    // Width and height are the scaled size, because both corners share the same
                    // offset.
                    g.FillRectangle(brush, coords[0].X, coords[0].Y, coords[1].X - coords[0].X, coords[1].Y - coords[0].Y);
                    if (drawing.Line_Line > 0)
                        g.DrawRectangle(pen, coords[0].X, coords[0].Y, coords[1].X - coords[0].X, coords[1].Y - coords[0].Y);
                    break;

                case Drawing.ShapeTypes.dtshpPolyline:
                    // Each stored point is scaled and offset without truncation to whole pixels.
                    for (int i = 0; i < drawing.Coordinates.Count; i++)
                    {
                        coords[i].X = TopLeftOffset.X + ConvertMPP.Point(drawing.Coordinates[i]).X * Zoom.X / 100.0f;
                        coords[i].Y = TopLeftOffset.Y + ConvertMPP.Point(drawing.Coordinates[i]).Y * Zoom.Y / 100.0f;
                    }
                    g.FillPolygon(brush, coords);
                    // An outline is drawn only with a positive line width and more than two
                    // points.
                    if (drawing.Line_Line > 0 && coords.Length > 2)
                        g.DrawPolygon(pen, coords);
                    break;

                case Drawing.ShapeTypes.dtshpArc:
                    // A fresh two-entry array, so arcs don't depend on how many coordinates are
                    // stored. coords[1] holds the full ellipse box, twice the scaled size, and the
                    // arc is a 90-degree quarter of that ellipse.
                    coords = new PseudoDrawing.PointF[2];
                    coords[1].X = (int)(drawing.SizeWidth * 2 * Zoom.X / 100.0);
                    coords[1].Y = (int)(drawing.SizeHeight * 2 * Zoom.Y / 100.0);
                    // Orientation shifts the box so the ellipse center lands at a different corner
                    // relative to the offset, and picks the matching start angle. With a scaled
                    // size of w by h, orientation 0 puts the center at (X + w, Y), 1 at (X + w, Y
                    // + h), 2 at (X, Y + h) and 3 at (X, Y). Any other value draws nothing.
                    switch (drawing.Orientation)
                    {
                        case 0:
                            //TopRight
                            coords[0].X = TopLeftOffset.X;
                            coords[0].Y = TopLeftOffset.Y - (int)(drawing.SizeHeight * Zoom.Y / 100.0);
                            g.FillPie(brush, new AlveTra.RectangleF(coords[0].X, coords[0].Y, coords[1].X, coords[1].Y), 90, 90);
                            if (drawing.Line_Line > 0)
                                g.DrawArc(pen, new AlveTra.RectangleF(coords[0].X, coords[0].Y, coords[1].X, coords[1].Y), 90, 90);
                            break;

                        case 1:
                            //BottomRight
                            coords[0].X = TopLeftOffset.X;
                            coords[0].Y = TopLeftOffset.Y;
                            g.FillPie(brush, new AlveTra.RectangleF(coords[0].X, coords[0].Y, coords[1].X, coords[1].Y), 180, 90);
                            if (drawing.Line_Line > 0)
                                g.DrawArc(pen, new AlveTra.RectangleF(coords[0].X, coords[0].Y, coords[1].X, coords[1].Y), 180, 90);
                            break;

                        case 2:
                            //BottomLeft
                            coords[0].X = TopLeftOffset.X - (int)(drawing.SizeWidth * Zoom.X / 100.0);
                            coords[0].Y = TopLeftOffset.Y;
                            g.FillPie(brush, new AlveTra.RectangleF(coords[0].X, coords[0].Y, coords[1].X, coords[1].Y), 270, 90);
                            if (drawing.Line_Line > 0)
                                g.DrawArc(pen, new AlveTra.RectangleF(coords[0].X, coords[0].Y, coords[1].X, coords[1].Y), 270, 90);
                            break;

                        case 3:
                            //TopLeft
                            coords[0].X = TopLeftOffset.X - (int)(drawing.SizeWidth * Zoom.X / 100.0);
                            coords[0].Y = TopLeftOffset.Y - (int)(drawing.SizeHeight * Zoom.Y / 100.0);
                            g.FillPie(brush, new AlveTra.RectangleF(coords[0].X, coords[0].Y, coords[1].X, coords[1].Y), 0, 90);
                            if (drawing.Line_Line > 0)
                                g.DrawArc(pen, new AlveTra.RectangleF(coords[0].X, coords[0].Y, coords[1].X, coords[1].Y), 0, 90);
                            break;
                    }

                    break;

                case Drawing.ShapeTypes.dtshpText:
                    AlveTra.RectangleF rect = new AlveTra.RectangleF(TopLeftOffset.X, TopLeftOffset.Y,
                    			(float)(int)(drawing.SizeWidth * Zoom.X / 100.0),
                    			(float)(int)(drawing.SizeHeight * Zoom.Y / 100.0));

                    g.FillRectangle(brush, rect);
                    if (drawing.Line_Line > 0)
                    {
                        g.DrawRectangle(pen, rect);
                    }
                    // Text is left-aligned, wrapped at word breaks inside the box and drawn
                    // without padding, always in black Arial 8 whatever the zoom.
                    PseudoDrawing.TextFormatFlags tff = 0;
                    tff |= PseudoDrawing.TextFormatFlags.Left;
                    tff |= PseudoDrawing.TextFormatFlags.WordBreak;
                    tff |= PseudoDrawing.TextFormatFlags.NoPadding;
                    PseudoDrawing.TextRenderer.DrawText(g, drawing.Text,
                    	new Font("Arial", 8), rect, Color.Black, tff);
                    break;
            }

        }
        #endregion
    }
}
