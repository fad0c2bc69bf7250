using System;
using AlveTra.PseudoDrawing;

namespace AlveTra
{
    /// <summary>
    /// The Graphics the host paints a control with, and the area to paint
    /// </summary>
    public class PaintEventArgs : EventArgs
    {
        public PaintEventArgs(Graphics graphics, Rectangle clipRect)
        {
            Graphics = graphics;
            ClipRectangle = clipRect;
        }

        public Graphics Graphics { get; private set; }
        public Rectangle ClipRectangle { get; private set; }
    }
}
