using AlveTra.PseudoDrawing;
using Velvario.MPPPCL.Mpp;

namespace AlveTra
{
    /// <summary>One page to print: the Graphics of the page, its bounds, the bounds inside its margins, and the legend to print.</summary>
    public class PrintPageEventArgs
    {
        public Graphics Graphics { get; }
        public RectangleF MarginBounds { get; }
        public RectangleF PageBounds { get; }
        public PageSettings PageSettings { get; }
        public LegendType LegendType { get; }
        /// <summary>Set by the view when another page follows.</summary>
        public bool HasMorePages { get; set; }

        public PrintPageEventArgs(Graphics graphics, RectangleF marginBounds, RectangleF pageBounds, PageSettings pageSettings, LegendType legendType)
        {
            Graphics = graphics;
            MarginBounds = marginBounds;
            PageBounds = pageBounds;
            PageSettings = pageSettings;
            LegendType = legendType;
        }
    }
}
