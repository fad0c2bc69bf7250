using AlveTra.Gantt_Chart;

namespace AlveTra.PseudoInteractions
{
    /// <summary>
    /// A double-buffered panel that paints a timescale header or chart background (mDraw) or a whole Gantt chart (mGantt)
    /// </summary>
    public class PanelDB : Panel
    {
        public DrawHeadBack mDraw;
        public Gantt mGantt;
        /// <summary>Whether mDraw shades the nonworking time</summary>
        public bool DrawNW = true;

        public override void OnPaint(PaintEventArgs e)
        {
            if (mGantt != null)
                mGantt.Draw(e.Graphics, Height);
            else if (mDraw != null)
                mDraw.Draw(e.Graphics, DrawNW);
            base.OnPaint(e);
        }
    }
}
