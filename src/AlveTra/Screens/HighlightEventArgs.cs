using System;

namespace AlveTra.Screens
{
    /// <summary>The row highlighted in a view, or the mouse position that highlights one.</summary>
    public class HighlightEventArgs : EventArgs
    {
        public int HighlightedRow;
    }
}
