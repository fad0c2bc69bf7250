using System;
using AlveTra.PseudoDrawing;

namespace AlveTra.PseudoInteractions
{
    /// <summary>
    /// A mouse press, move or wheel turn, in the control's coordinates
    /// </summary>
    public class MouseEventArgs : EventArgs
    {
        public MouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta)
        {
            Button = button;
            Clicks = clicks;
            X = x;
            Y = y;
            Delta = delta;
        }

        public MouseButtons Button { get; private set; }
        public int Clicks { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }
        /// <summary>Wheel detents times 120, positive away from the user</summary>
        public int Delta { get; private set; }

        public Point Location
        {
            get { return new Point(X, Y); }
        }
    }
}
