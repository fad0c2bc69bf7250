/*
 * Builds an SKPath from lines, arcs and polygons, tracking in mFigureOpen whether the next line or
 * arc continues the current figure or begins a new one. Polygons and CloseFigure end the figure,
 * and Graphics reads mPath directly to fill or stroke it.
 */
using System;
using System.Linq;
using SkiaSharp;

namespace AlveTra.PseudoDrawing
{
    /// <summary>Figures of lines and arcs; lines and arcs added to an open figure join its last point.</summary>
    public class GraphicsPath : IDisposable
    {
        internal readonly SKPath mPath = new SKPath();
        private bool mFigureOpen;

        public void AddLine(float x1, float y1, float x2, float y2)
        {
            // An open figure gets a joining line from its last point to the new start; otherwise a
            // new contour begins.
            if (mFigureOpen)
            {
                mPath.LineTo(x1, y1);
            }
            else
            {
                mPath.MoveTo(x1, y1);
            }
            mPath.LineTo(x2, y2);
            mFigureOpen = true;
        }

        public void AddLine(PointF pt1, PointF pt2)
        {
            AddLine(pt1.X, pt1.Y, pt2.X, pt2.Y);
        }

        public void AddArc(float x, float y, float width, float height, float startAngle, float sweepAngle)
        {
            // With a figure open, Skia joins the arc's start to the last point with a line;
            // otherwise the arc starts a new contour.
            mPath.ArcTo(SKRect.Create(x, y, width, height), startAngle, sweepAngle, !mFigureOpen);
            mFigureOpen = true;
        }

        public void AddPolygon(PointF[] points)
        {
            mPath.AddPoly(points.Select(p => new SKPoint(p.X, p.Y)).ToArray(), true);
            mFigureOpen = false;
        }

        public void CloseFigure()
        {
            mPath.Close();
            mFigureOpen = false;
        }

        public PointF[] PathPoints
        {
            get { return mPath.Points.Select(p => new PointF(p.X, p.Y)).ToArray(); }
        }

        public RectangleF GetBounds()
        {
            SKRect b = mPath.Bounds;
            return new RectangleF(b.Left, b.Top, b.Width, b.Height);
        }

        public void Dispose()
        {
            mPath.Dispose();
        }
    }
}
