namespace AlveTra.PseudoInteractions
{
    /// <summary>
    /// The bar between the two sides of a view. SplitPosition is its distance from the container's left edge,
    /// that is the width of the side left of it.
    /// </summary>
    public class Splitter : Control
    {
        public event SplitterEventHandler SplitterMoved;

        public int SplitPosition
        {
            get { return Left; }
            set { Left = value; }
        }

        /// <summary>The user moved the splitter: raises SplitterMoved</summary>
        public void OnSplitterMoved(SplitterEventArgs e)
        {
            SplitterMoved?.Invoke(this, e);
        }
    }
}
