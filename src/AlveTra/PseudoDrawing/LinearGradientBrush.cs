using System;
using SkiaSharp;

namespace AlveTra.PseudoDrawing
{
    /// <summary>Blends from the first colour to the second across the rectangle, along the angle (degrees, clockwise from the x axis), tiled beyond it.</summary>
    public class LinearGradientBrush : Brush
    {
        private readonly RectangleF mRect;
        private readonly Color mEnd;
        private readonly float mAngle;

        public LinearGradientBrush(RectangleF rect, Color color1, Color color2, float angle)
        {
            mRect = rect;
            Color = color1;
            mEnd = color2;
            mAngle = angle;
        }

        internal override SKShader CreateShader()
        {
            double a = mAngle * Math.PI / 180;
            float dx = (float)Math.Cos(a), dy = (float)Math.Sin(a);
            float half = (Math.Abs(mRect.Width * dx) + Math.Abs(mRect.Height * dy)) / 2;
            float cx = mRect.X + mRect.Width / 2, cy = mRect.Y + mRect.Height / 2;
            return SKShader.CreateLinearGradient(new SKPoint(cx - dx * half, cy - dy * half), new SKPoint(cx + dx * half, cy + dy * half),
                new SKColor[] { Graphics.ToSk(Color), Graphics.ToSk(mEnd) }, SKShaderTileMode.Repeat);
        }
    }
}
