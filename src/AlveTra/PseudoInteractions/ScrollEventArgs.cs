using System;

namespace AlveTra.PseudoInteractions
{
    public delegate void ScrollEventHandler(object sender, ScrollEventArgs e);

    /// <summary>
    /// The value a scroll bar is being scrolled to
    /// </summary>
    public class ScrollEventArgs : EventArgs
    {
        public ScrollEventArgs(int newValue)
        {
            NewValue = newValue;
        }

        /// <param name="type">a ScrollEventType value</param>
        public ScrollEventArgs(int type, int newValue) : this(newValue)
        {
        }

        public int NewValue { get; private set; }
        /// <summary>The scroll bar's value before the scroll; -1 until a scroll bar raises the event</summary>
        public int OldValue { get; internal set; } = -1;
    }
}
