/*
 * Draws Gantt progress lines. For each visible progress date it walks the view's visible tasks,
 * computes a marker point on each task bar and joins the markers with a pen. The pen style, point
 * shape and point color come from the line style, using the "current" or "all other" settings
 * according to the date item's type. The progress-lines type picks one of four ways to join the
 * markers, and each of them ends with a vertical line at the date's x position down to the bottom
 * of the drawing area. GetProgressLineStart places each marker relative to the bar middle. When
 * date display is on, a boxed title for each date is then drawn at the top.
 */
using System;
using Velvario.MPPPCL;
using Velvario.MPPPCL.Mpp;
using AlveTra.PseudoDrawing;

namespace AlveTra.Common
{
    public class DrawProgressLines
    {

        /// <summary>
        /// Builds a pen from a color code and a line-shape code. The color comes from
        /// ScreenGantt.GetColor using the RGB flag. Shape 1 and any unknown code give a solid line,
        /// shape 0 turns the pen transparent, and shapes 2 to 5 each set their own fixed
        /// DashPattern array; for example, shape 3 gets { 3, 3 }.
        /// </summary>
        public static Pen GetPen(int mColor, int mShape, bool mColorRGB)
        {
            // The constructor color is only a starting value, because the next line overwrites it
            // with the configured color.
            Pen pen = new Pen(PseudoDrawing.Color.Transparent);
            pen.Color = DrawShape.ScreenGantt.GetColor(mColor, mColorRGB);

            switch (mShape)
            {
                case 0:
                    // Shape 0 still returns a usable pen, so callers draw as normal and the
                    // strokes simply do not show.
                    pen.Color = PseudoDrawing.Color.Transparent;
                    break;
                case 1:
                    pen.DashStyle = DashStyle.Solid;
                    break;
                case 2:
                    pen.DashPattern = new float[] { 18, 6 };
                    break;
                case 3:
                    pen.DashPattern = new float[] { 3, 3 };
                    break;
                case 4:
                    pen.DashPattern = new float[] { 9, 5, 3, 6 };
                    break;
                case 5:
                    pen.DashPattern = new float[] { 9, 3, 3, 3, 3, 3 };
                    break;
                // Unknown shape codes fall back to a solid line, the same result as shape 1.
                default:
                    pen.DashStyle = DashStyle.Solid;
                    break;
            }
            return pen;
        }

        /// <summary>
        /// Pen for the as-of-date line: its own current color plus the line type, cast to the
        /// integer shape code GetPen switches on.
        /// </summary>
        public static Pen GetPenCurrent(ProgressLinesLineStyle line)
        {
            return GetPen(line.LineColorCurrent, (int)line.LineTypeCurrent, line.ColorRGB);
        }

        /// <summary>
        /// Pen for every other progress line. The shape is fixed at 1 (solid), and the color is
        /// LinePointColorAllOther, the same setting SetColorTools hands out as the point color for
        /// these lines.
        /// </summary>
        public static Pen GetPenOther(ProgressLinesLineStyle line)
        {
            return GetPen(line.LinePointColorAllOther, 1, line.ColorRGB);
        }

        /// <summary>
        /// Tests the item type once per output. An as-of-date item takes pen, point shape and point
        /// color from the "current" settings; any other item takes all three from the "all other"
        /// settings, so the three outputs always come from the same group.
        /// </summary>
        public static void SetColorTools(ProgressLines progresslines, ProgressLineDataItem mItem, out Pen mPen, out int mPointShape, out int mPointColor)
        {
            mPen = mItem.Type == ProgressLineDataItem.ProgressLineType.PROGRESS_LINE_AS_OF_DATE ? GetPenCurrent(progresslines.ProgressLinesLineStyle) : GetPenOther(progresslines.ProgressLinesLineStyle);
            mPointShape = mItem.Type == ProgressLineDataItem.ProgressLineType.PROGRESS_LINE_AS_OF_DATE ? progresslines.ProgressLinesLineStyle.LinePointShapeCurrent : progresslines.ProgressLinesLineStyle.LinePointShapeAllOther;
            mPointColor = mItem.Type == ProgressLineDataItem.ProgressLineType.PROGRESS_LINE_AS_OF_DATE ? progresslines.ProgressLinesLineStyle.LinePointColorCurrent : progresslines.ProgressLinesLineStyle.LinePointColorAllOther;
        }

        /// <summary>
        /// Draws every visible progress line in the mode set by ProgressLinesType, then the
        /// optional date labels. zoom.Y acts as a percentage: at 100 the marker offset is 6 and the
        /// marker size 12, and at 50 they become 3 and 6. mWidth and mUnitSize are only passed
        /// through to GetProgressLineStart. AreaSize.Height is where each line finishes.
        /// </summary>
        public static void ProgressLinesDraw(ProgressLines progresslines, MPPFile mFile, Graphics g, ViewData mView, SizeF AreaSize, float mWidth, float mUnitSize, Point zoom)
        {
            Pen mPen;
            // Marker half-height, scaled by zoom. Markers are anchored at point.Y - height, so at
            // zoom 200 that anchor lies 12 units above the bar middle; height is always exactly
            // half of size.
            float height = 6 * zoom.Y / 100.0f;
            float size = 12 * zoom.Y / 100.0f;
            int mPointShape, mPointColor;

            // Only these four type values draw lines; any other value goes straight on to the date
            // labels.
            switch (progresslines.ProgressLinesType.Type)
            {

                // Spike mode. For each task row, the line runs from the date's x at the row top
                // out to the marker, then back to the date's x at the row bottom. Rows without a
                // marker get a plain vertical segment instead.
                case ProgressLinesType.TypeEnum.CONNECT_FIRST_TO_EACH_WITH_LINE:
                    {
                        // Each visible date item is drawn on its own with its own pen, so the
                        // order of ProgressLineDates.Values decides which line is painted over
                        // another.
                        foreach (ProgressLineDataItem item in progresslines.ProgressLineDates.Values)
                        {
                            if (item.Visible)
                            {
                                SetColorTools(progresslines, item, out mPen, out mPointShape, out mPointColor);

                                // Draw line as one pixel, or fractions of a pixel if zoomed out
                                mPen.Width = (zoom.Y / 100.0f) < 1 ? zoom.Y / 100.0f : 1; ;

                                // Tracks the bottom of the last visible task row so the closing
                                // vertical line starts there. With no visible tasks it stays 0,
                                // and the closing line covers the full height.
                                float lastBottom = 0;
                                // Tasks are visited in view order, so the segments stack down the
                                // chart in row order; tasks whose rows are not visible are
                                // skipped.
                                foreach (Task task in mView.AllTasks)
                                {
                                    if (task.ProgressLineStart.TaskVisible)
                                    {
                                        // Start and finish depend on the view's relation setting
                                        // (for example baseline), so the same task can give
                                        // different dates, and a different marker decision, under
                                        // each setting.
                                        MPPDate start = task.ProgressLineStart.Start(mView.ProgressLines.ProgressLinesRelationTo.Value);
                                        MPPDate finish = task.ProgressLineStart.Finish(mView.ProgressLines.ProgressLinesRelationTo.Value);

                                        // The comparison is against the start day at midnight, so
                                        // a progress date on the task's start day is not "before
                                        // start". For example, a task starting at 14:00 on that
                                        // day still gets a marker.
                                        bool beforeStart = item.Data < start.Date.Date;
                                        // A task counts as past only when it is exactly 100%
                                        // complete and its finish day is not after the progress
                                        // date. A task that is not complete keeps its marker even
                                        // after its finish, and a null PercentComplete counts as
                                        // not complete.
                                        bool afterFinish = (task.PercentComplete != null && task.PercentComplete.Percent == 100) && !(finish.Date.Date > item.Data);

                                        // Hide marker if NoBar type or outside visible time span
                                        bool displayMarker = !(task.ProgressLineStart.Middle.IsEmpty || beforeStart || afterFinish);

                                        // Do not display marker if progress is relative to the baseline and the task has none.
                                        bool hideBaseline = mView.ProgressLines.ProgressLinesRelationTo.Value == ProgressLinesRelationTo.ValueEnum.BASELINE && !task.HasBaseline;

                                        // Rows with no marker still get a straight segment at the
                                        // date's x across the whole row, which keeps the line
                                        // continuous through them.
                                        if (!displayMarker || hideBaseline)
                                        {
                                            // Uses the row's Top and Bottom, so consecutive rows
                                            // join end to end.
                                            g.DrawLine(mPen, item.Left, task.ProgressLineStart.Top, item.Left, task.ProgressLineStart.Bottom);
                                            lastBottom = task.ProgressLineStart.Bottom;
                                        }
                                        else
                                        {

                                            // Marker x is the bar middle shifted by the task's
                                            // progress or milestone offset; marker y is the bar
                                            // middle's y.
                                            PointF pointMarker = GetProgressLineStart(task, mFile, item.Data, mView, mWidth, mUnitSize);

                                            // These two segments form the spike. If the marker
                                            // lands exactly on the date's x, they collapse into
                                            // one straight vertical segment.
                                            g.DrawLine(mPen, item.Left, task.ProgressLineStart.Top, pointMarker.X, pointMarker.Y);
                                            g.DrawLine(mPen, pointMarker.X, pointMarker.Y, item.Left, task.ProgressLineStart.Bottom);
                                            //  Set last Y2
                                            lastBottom = task.ProgressLineStart.Bottom;

                                            // Shapes 21 to 24 have dedicated routines, and every
                                            // other code goes to PStartEnd along with the code
                                            // itself. Every branch gets the same anchor
                                            // (pointMarker.Y - height) and the same size.
                                            bool pointMarkerCurrent = true;
                                            if (mPointShape == 21)
                                            {
                                                DrawShape.ScreenGantt.DrawShape21(g, 0, mPointColor, pointMarker.X, pointMarker.Y - height, size, progresslines.ProgressLinesLineStyle.ColorRGB, zoom, pointMarkerCurrent);
                                            }
                                            else if (mPointShape == 22)
                                            {

                                                DrawShape.ScreenGantt.DrawShape22(g, 0, mPointColor, pointMarker.X, pointMarker.Y - height, size, progresslines.ProgressLinesLineStyle.ColorRGB, zoom, pointMarkerCurrent);
                                            }
                                            else if (mPointShape == 23)
                                            {
                                                DrawShape.ScreenGantt.DrawShape23(pointMarker.X, pointMarker.Y - height, size, g, mPointColor, progresslines.ProgressLinesLineStyle.ColorRGB, pointMarkerCurrent);
                                            }
                                            else if (mPointShape == 24)
                                            {
                                                DrawShape.ScreenGantt.DrawShape24(pointMarker.X, pointMarker.Y - height, size, g, mPointColor, progresslines.ProgressLinesLineStyle.ColorRGB, pointMarkerCurrent);
                                            }
                                            else
                                            {
                                                DrawShape.ScreenGantt.PStartEnd(g, mPointShape, 0, mPointColor, pointMarker.X, pointMarker.Y - height, size, progresslines.ProgressLinesLineStyle.ColorRGB, zoom);
                                            }


                                        }
                                    }
                                }
                                // Closes the line from the last row's bottom down to the bottom of
                                // the drawing area.
                                g.DrawLine(mPen, item.Left, lastBottom, item.Left, AreaSize.Height);
                            }
                        }
                    }
                    break;

                // Polyline mode. A slanted line runs from the top of the area at the date's x to
                // the first marker, then straight lines run from marker to marker. The last marker
                // joins back to the date's x at its row bottom, and the line then drops to the
                // area bottom. Rows without a marker add nothing.
                case ProgressLinesType.TypeEnum.CONNECT_EACH_WITH_LINE:
                    {
                        foreach (ProgressLineDataItem item in progresslines.ProgressLineDates.Values)
                        {
                            if (item.Visible)
                            {
                                SetColorTools(progresslines, item, out mPen, out mPointShape, out mPointColor);
                                // lastTask holds the task whose marker was reached most recently
                                // and stays null until the first one. x2 and y2 keep that marker's
                                // point for the closing segment.
                                Task lastTask = null;
                                float x2 = 0;
                                float y2 = 0;

                                foreach (Task task in mView.AllTasks)
                                {
                                    if (task.ProgressLineStart.TaskVisible)
                                    {
                                        MPPDate start = task.ProgressLineStart.Start(mView.ProgressLines.ProgressLinesRelationTo.Value);
                                        MPPDate finish = task.ProgressLineStart.Finish(mView.ProgressLines.ProgressLinesRelationTo.Value);

                                        bool beforeStart = item.Data < start.Date.Date;
                                        bool afterFinish = (task.PercentComplete != null && task.PercentComplete.Percent == 100) && !(finish.Date.Date > item.Data);

                                        // Hide marker if NoBar type or outside visible time span
                                        bool displayMarker = !(task.ProgressLineStart.Middle.IsEmpty || beforeStart || afterFinish);

                                        // Do not display marker if progress is relative to the baseline and the task has none.
                                        bool hideBaseline = mView.ProgressLines.ProgressLinesRelationTo.Value == ProgressLinesRelationTo.ValueEnum.BASELINE && !task.HasBaseline;

                                        if (displayMarker && !hideBaseline)
                                        {
                                            PointF pointMarker = GetProgressLineStart(task, mFile, item.Data, mView, mWidth, mUnitSize);
                                            // The first marker is reached by one straight line
                                            // from y = 0, however far down its row lies, so that
                                            // line can cross the rows above it.
                                            if (lastTask == null)
                                            {
                                                // Draw entire line to first marker
                                                g.DrawLine(mPen, item.Left, 0, pointMarker.X, pointMarker.Y);
                                                lastTask = task;
                                                x2 = pointMarker.X;
                                                y2 = pointMarker.Y;
                                            }
                                            else
                                            {
                                                // Draw line from last marker to new marker
                                                PointF lastPointMarker = GetProgressLineStart(lastTask, mFile, item.Data, mView, mWidth, mUnitSize);

                                                if (!task.ProgressLineStart.Middle.IsEmpty)
                                                {
                                                    g.DrawLine(mPen, lastPointMarker.X, lastPointMarker.Y, pointMarker.X, pointMarker.Y);
                                                    lastTask = task;
                                                    x2 = pointMarker.X;
                                                    y2 = pointMarker.Y;
                                                }
                                            }

                                            bool pointMarkerCurrent = true;
                                            if (mPointShape == 21)
                                            {
                                                DrawShape.ScreenGantt.DrawShape21(g, 0, mPointColor, pointMarker.X, pointMarker.Y - height, size, progresslines.ProgressLinesLineStyle.ColorRGB, zoom, pointMarkerCurrent);
                                            }
                                            else if (mPointShape == 22)
                                            {

                                                DrawShape.ScreenGantt.DrawShape22(g, 0, mPointColor, pointMarker.X, pointMarker.Y - height, size, progresslines.ProgressLinesLineStyle.ColorRGB, zoom, pointMarkerCurrent);
                                            }
                                            else if (mPointShape == 23)
                                            {
                                                DrawShape.ScreenGantt.DrawShape23(pointMarker.X, pointMarker.Y - height, size, g, mPointColor, progresslines.ProgressLinesLineStyle.ColorRGB, pointMarkerCurrent);
                                            }
                                            else if (mPointShape == 24)
                                            {
                                                DrawShape.ScreenGantt.DrawShape24(pointMarker.X, pointMarker.Y - height, size, g, mPointColor, progresslines.ProgressLinesLineStyle.ColorRGB, pointMarkerCurrent);
                                            }
                                            else
                                            {
                                                DrawShape.ScreenGantt.PStartEnd(g, mPointShape, 0, mPointColor, pointMarker.X, pointMarker.Y - height, size, progresslines.ProgressLinesLineStyle.ColorRGB, zoom);
                                            }

                                        }
                                    }
                                }

                                // Draw line from last marker to horizontal axis
                                if (lastTask != null)
                                {
                                    // Goes back from the last marker to the date's x at that
                                    // task's row bottom, then drops straight to the area bottom.
                                    g.DrawLine(mPen, x2, y2, item.Left, lastTask.ProgressLineStart.Bottom);
                                    g.DrawLine(mPen, item.Left, lastTask.ProgressLineStart.Bottom, item.Left, AreaSize.Height);
                                }
                                else
                                {
                                    // Entire line to horizontal axis
                                    g.DrawLine(mPen, item.Left, 0, item.Left, AreaSize.Height);

                                }
                            }
                        }
                    }
                    break;
                // Like the spike mode, except each spike stops short of the marker: the upper arm
                // ends height above the point, the lower arm starts height below it, and a
                // vertical stroke joins them. The marker therefore sits on a short vertical bar.
                case ProgressLinesType.TypeEnum.CONNECT_EACH_TO_EACH:
                    {
                        foreach (ProgressLineDataItem item in progresslines.ProgressLineDates.Values)
                        {
                            if (item.Visible)
                            {
                                SetColorTools(progresslines, item, out mPen, out mPointShape, out mPointColor);

                                // For rows with a marker, lastBottom is set to the marker's lower
                                // end rather than the row bottom, and that value seeds the closing
                                // line.
                                float lastBottom = 0;
                                foreach (Task task in mView.AllTasks)
                                {
                                    if (task.ProgressLineStart.TaskVisible)
                                    {
                                        MPPDate start = task.ProgressLineStart.Start(mView.ProgressLines.ProgressLinesRelationTo.Value);
                                        MPPDate finish = task.ProgressLineStart.Finish(mView.ProgressLines.ProgressLinesRelationTo.Value);

                                        bool beforeStart = item.Data < start.Date;
                                        bool afterFinish = (task.PercentComplete != null && task.PercentComplete.Percent == 100) && !(finish.Date.Date > item.Data);

                                        // Hide marker if NoBar type or outside visible time span
                                        bool displayMarker = !(task.ProgressLineStart.Middle.IsEmpty || beforeStart || afterFinish);

                                        // Do not display marker if progress is relative to the baseline and the task has none.
                                        bool hideBaseline = mView.ProgressLines.ProgressLinesRelationTo.Value == ProgressLinesRelationTo.ValueEnum.BASELINE && !task.HasBaseline;

                                        if (!displayMarker || hideBaseline)
                                        {
                                            g.DrawLine(mPen, item.Left, task.ProgressLineStart.Top, item.Left, task.ProgressLineStart.Bottom);
                                            lastBottom = task.ProgressLineStart.Bottom;
                                        }
                                        else
                                        {

                                            PointF pointMarker = GetProgressLineStart(task, mFile, item.Data, mView, mWidth, mUnitSize);

                                            // The upper arm is aimed at the top of the marker's
                                            // vertical bar, which is also where the shape below is
                                            // anchored.
                                            g.DrawLine(mPen, item.Left, task.ProgressLineStart.Top, pointMarker.X, pointMarker.Y - height);
                                            g.DrawLine(mPen, pointMarker.X, pointMarker.Y + height, item.Left, task.ProgressLineStart.Bottom);

                                            //  Draw vertical line to mimic beginning and end
                                            g.DrawLine(mPen, pointMarker.X, pointMarker.Y - height, pointMarker.X, pointMarker.Y + height);

                                            // For example, at zoom 100 with a marker at y = 40,
                                            // the closing line would start at y = 46 if this is
                                            // the last row drawn.
                                            lastBottom = pointMarker.Y + height;

                                            bool pointMarkerCurrent = true;
                                            if (mPointShape == 21)
                                            {
                                                DrawShape.ScreenGantt.DrawShape21(g, 0, mPointColor, pointMarker.X, pointMarker.Y - height, size, progresslines.ProgressLinesLineStyle.ColorRGB, zoom, pointMarkerCurrent);
                                            }
                                            else if (mPointShape == 22)
                                            {

                                                DrawShape.ScreenGantt.DrawShape22(g, 0, mPointColor, pointMarker.X, pointMarker.Y - height, size, progresslines.ProgressLinesLineStyle.ColorRGB, zoom, pointMarkerCurrent);
                                            }
                                            else if (mPointShape == 23)
                                            {
                                                DrawShape.ScreenGantt.DrawShape23(pointMarker.X, pointMarker.Y - height, size, g, mPointColor, progresslines.ProgressLinesLineStyle.ColorRGB, pointMarkerCurrent);
                                            }
                                            else if (mPointShape == 24)
                                            {
                                                DrawShape.ScreenGantt.DrawShape24(pointMarker.X, pointMarker.Y - height, size, g, mPointColor, progresslines.ProgressLinesLineStyle.ColorRGB, pointMarkerCurrent);
                                            }
                                            else
                                            {
                                                DrawShape.ScreenGantt.PStartEnd(g, mPointShape, 0, mPointColor, pointMarker.X, pointMarker.Y - height, size, progresslines.ProgressLinesLineStyle.ColorRGB, zoom);
                                            }


                                        }
                                    }
                                }
                                // Closes the line from lastBottom to the bottom of the drawing
                                // area.
                                g.DrawLine(mPen, item.Left, lastBottom, item.Left, AreaSize.Height);
                            }
                        }
                    }
                    break;

                // Chain mode with short vertical bars. The date's x is drawn from the top down to
                // the first marker's upper end, plus a slant from the first task's row top to that
                // point. Each later marker is joined from the previous marker's lower end to its
                // own upper end. Finally the line returns horizontally to the date's x and drops
                // to the area bottom.
                case ProgressLinesType.TypeEnum.CONNECT_EACH_TO_LAST:
                    {
                        foreach (ProgressLineDataItem item in progresslines.ProgressLineDates.Values)
                        {
                            if (item.Visible)
                            {
                                SetColorTools(progresslines, item, out mPen, out mPointShape, out mPointColor);

                                // lastTask stays null until the first marker. lastX and lastY keep
                                // the previous marker's lower end (point.Y + height), which the
                                // closing lines start from.
                                Task lastTask = null;
                                float lastX = 0;
                                float lastY = 0;

                                foreach (Task task in mView.AllTasks)
                                {

                                    if (task.ProgressLineStart.TaskVisible)
                                    {
                                        MPPDate start = task.ProgressLineStart.Start(mView.ProgressLines.ProgressLinesRelationTo.Value);
                                        MPPDate finish = task.ProgressLineStart.Finish(mView.ProgressLines.ProgressLinesRelationTo.Value);

                                        bool beforeStart = item.Data < start.Date;
                                        bool afterFinish = (task.PercentComplete != null && task.PercentComplete.Percent == 100) && !(finish.Date.Date > item.Data);

                                        // Hide marker if NoBar type or outside visible time span
                                        bool displayMarker = !(task.ProgressLineStart.Middle.IsEmpty || beforeStart || afterFinish);

                                        // Do not display marker if progress is relative to the baseline and the task has none.
                                        bool hideBaseline = mView.ProgressLines.ProgressLinesRelationTo.Value == ProgressLinesRelationTo.ValueEnum.BASELINE && !task.HasBaseline;

                                        if (displayMarker && !hideBaseline)
                                        {
                                            PointF pointMarker = GetProgressLineStart(task, mFile, item.Data, mView, mWidth, mUnitSize);
                                            // The first marker gets both a straight drop along the
                                            // date's x from the top and a slant from its row top,
                                            // so both reach the marker's upper end.
                                            if (lastTask == null)
                                            {
                                                // Draw entire line to first marker
                                                g.DrawLine(mPen, item.Left, 0, item.Left, pointMarker.Y - height);
                                                g.DrawLine(mPen, item.Left, task.ProgressLineStart.Top, pointMarker.X, pointMarker.Y - height);

                                                //  Draw vertical line to mimic beginning and end
                                                g.DrawLine(mPen, pointMarker.X, pointMarker.Y - height, pointMarker.X, pointMarker.Y + height);

                                                // Save location for drawing line to next marker
                                                lastTask = task;
                                                lastX = pointMarker.X;
                                                // The lower end is stored, not the marker point,
                                                // because the next link and the closing lines start
                                                // below the marker's vertical bar.
                                                lastY = pointMarker.Y + height;
                                            }
                                            else if (!task.ProgressLineStart.Middle.IsEmpty)
                                            {
                                                // Draw line from last bottom of marker to new top of marker
                                                PointF lastPointMarker = GetProgressLineStart(lastTask, mFile, item.Data, mView, mWidth, mUnitSize);
                                                g.DrawLine(mPen, lastPointMarker.X, lastPointMarker.Y + height, pointMarker.X, pointMarker.Y - height);

                                                //  Draw vertical line to mimic beginning and end
                                                g.DrawLine(mPen, pointMarker.X, pointMarker.Y - height, pointMarker.X, pointMarker.Y + height);

                                                // Save location for drawing line to next marker
                                                lastTask = task;
                                                lastX = pointMarker.X;
                                                lastY = pointMarker.Y + height;
                                            }

                                            bool pointMarkerCurrent = true;
                                            if (mPointShape == 21)
                                            {
                                                DrawShape.ScreenGantt.DrawShape21(g, 0, mPointColor, pointMarker.X, pointMarker.Y - height, size, progresslines.ProgressLinesLineStyle.ColorRGB, zoom, pointMarkerCurrent);
                                            }
                                            else if (mPointShape == 22)
                                            {

                                                DrawShape.ScreenGantt.DrawShape22(g, 0, mPointColor, pointMarker.X, pointMarker.Y - height, size, progresslines.ProgressLinesLineStyle.ColorRGB, zoom, pointMarkerCurrent);
                                            }
                                            else if (mPointShape == 23)
                                            {
                                                DrawShape.ScreenGantt.DrawShape23(pointMarker.X, pointMarker.Y - height, size, g, mPointColor, progresslines.ProgressLinesLineStyle.ColorRGB, pointMarkerCurrent);
                                            }
                                            else if (mPointShape == 24)
                                            {
                                                DrawShape.ScreenGantt.DrawShape24(pointMarker.X, pointMarker.Y - height, size, g, mPointColor, progresslines.ProgressLinesLineStyle.ColorRGB, pointMarkerCurrent);
                                            }
                                            else
                                            {
                                                DrawShape.ScreenGantt.PStartEnd(g, mPointShape, 0, mPointColor, pointMarker.X, pointMarker.Y - height, size, progresslines.ProgressLinesLineStyle.ColorRGB, zoom);
                                            }
                                        }
                                    }

                                }

                                // Draw line from last marker to horizontal axis
                                g.DrawLine(mPen, lastX, lastY, item.Left, lastY);
                                // The horizontal return keeps the last marker's y, so in this mode
                                // the final vertical drop starts at that height rather than at a
                                // row bottom.
                                g.DrawLine(mPen, item.Left, lastY, item.Left, AreaSize.Height);
                            }
                        }
                    }
                    break;
            }

            // Date display at top of gantt
            if (progresslines.ProgressLinesDateDisplay.Show)
            {
                // Labels are drawn after all lines, so their white boxes cover any lines beneath
                // them. Each visible date gets one box centred on its x position.
                foreach (ProgressLineDataItem item in progresslines.ProgressLineDates.Values)
                {
                    if (item.Visible)
                    {
                        string itemTitle = item.Title;
                        // Line color setting used as color of date box.
                        SolidBrush boxColor = new SolidBrush(ConvertMPP.Color(ProgressLinesLineStyle.GetColor(item.Type == ProgressLineDataItem.ProgressLineType.PROGRESS_LINE_AS_OF_DATE ? progresslines.ProgressLinesLineStyle.LineColorCurrent : progresslines.ProgressLinesLineStyle.LineColorAllOther, progresslines.ProgressLinesLineStyle.ColorRGB)));

                        // The text is measured with the same label font used to draw it, so the
                        // box matches the rendered text.
                        Size titleSize = TextRenderer.MeasureText(g, itemTitle, ConvertMPP.Font(progresslines.ProgressLinesDateDisplay.Label));

                        // The box has 3 × zoom of padding on each side: left = Left - w/2 - 3z and
                        // width = w + 6z. For example, at zoom 100 with a 40-wide title, the box
                        // runs from Left - 23 to Left + 23. Its top sits zoom/100 below the edge,
                        // and its height is the text height.
                        RectangleF boxRect = new RectangleF(item.Left - titleSize.Width / 2.0f - 3 * zoom.Y / 100.0f, zoom.Y / 100.0f, titleSize.Width + height, titleSize.Height);
                        StringFormat stringFormat = new StringFormat();
                        stringFormat.Alignment = StringAlignment.Center;
                        stringFormat.LineAlignment = StringAlignment.Center;

                        // The white fill comes first so the outline and text draw over it. The
                        // outline width is zoom/100, for example 2 at zoom 200.
                        g.FillRectangle(Brushes.White, boxRect);
                        g.DrawRectangle(new Pen(boxColor, zoom.Y / 100.0f), boxRect);
                        g.DrawString(itemTitle, ConvertMPP.Font(progresslines.ProgressLinesDateDisplay.Label), boxColor, boxRect, stringFormat);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the marker point for a task on a date: y is the bar middle's y, and x is the bar
        /// middle's x plus an offset held in the local called height. A normal task's offset is its
        /// metric percent complete for the date times mWidth. A milestone's offset is its metric
        /// start, relative to the view's relation setting, times mWidth, rounded up to a multiple
        /// of mUnitSize.
        /// </summary>
        public static PointF GetProgressLineStart(Task task, MPPFile mFile, DateTime mDate, ViewData mView, float mWidth, float mUnitSize)
        {
            double height, x;

            if (!task.Milestone.Bool)
            {
                height = task.GetMetricPercentCompleteForDate(mDate, mView) * mWidth;
            }
            else
            {
                double newWidth;
                x = task.ProgressLineStart.MetricStart(mView.ProgressLines.ProgressLinesRelationTo.Value) * mWidth;
                // Rounds up to the next unit boundary; a value already on a boundary stays put.
                // For example, 23 with a unit of 5 gives ceil(4.6) × 5 = 25. With mUnitSize 0 the
                // result is NaN.
                newWidth = (float)(Math.Ceiling(x / mUnitSize) * mUnitSize);
                height = (float)newWidth;
            }
            return new PointF((float)(task.ProgressLineStart.Middle.X + height), task.ProgressLineStart.Middle.Y);
        }
    }
}
