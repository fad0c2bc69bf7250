using AlveTra;
using System;

namespace Velvario.HPV_Solo.Screens.Resource_Usage
{
    /// <summary>
    /// A panel with painting features for the Resource Usage Screen
    /// </summary>
    public class PanelResUsage : AlveTra.PseudoInteractions.Panel
    {
        #region class members

        /// <summary>
        /// Handles the horizontal scrolling position
        /// </summary>
        public AlveTra.PseudoInteractions.HScrollBarAdv hScrollBar;

        /// <summary>
        /// The object that deals with the actual generation of the resource usage table
        /// </summary>
        public ResourceUsageGen resUsage;

        /// <summary>
        /// Clip rectangle reused on every paint; only Y, Width and Height are updated, and X stays
        /// 0.
        /// </summary>
        private AlveTra.Rectangle clip = new AlveTra.Rectangle(0, 0, 0, 0);

        /// <summary>
        /// Y position of the mouse when the mouse is over the panel
        /// </summary>
        private int panelMouseY = -1;

        #endregion class members

        #region constructor / destructor

        /// <summary>
        /// Creates a panel
        /// </summary>
        public PanelResUsage()
        {
        }

        #endregion constructor / destructor

        #region function OnPaintBackground

        /// <summary>
        /// Paints the background of the panel
        /// </summary>
        protected void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        #endregion function OnPaintBackground

        #region method Show

        /// <summary>
        /// Overridable hook; the base implementation does nothing
        /// </summary>
        public virtual void Show()
        {
            _ = resUsage;
        }

        #endregion method Show

        #region function OnPaint

        /// <summary>
        /// Paints the Resource Usage Table
        /// </summary>
        public override void OnPaint(PaintEventArgs pevent)
        {
            // Nothing is painted until a generator is attached.
            if (resUsage != null)
            {
                // The clip starts at 34 only when the invalidated area begins exactly at (0, 34);
                // any other region clips from the top. Width and height always cover the whole
                // client area, whatever area was invalidated.
                if (pevent.ClipRectangle.X == 0 && (pevent.ClipRectangle.Y == 34))
                    this.clip.Y = 34;
                else
                    this.clip.Y = 0;
                this.clip.Width = this.ClientSize.Width;
                this.clip.Height = this.ClientSize.Height;
                // Replace drops any clip already set on the Graphics, so the table is clipped only
                // by the rectangle above.
                pevent.Graphics.SetClip(this.clip, AlveTra.PseudoDrawing.CombineMode.Replace);
                resUsage.Draw(pevent.Graphics);
            }
        }

        #endregion function OnPaint

        #region method Timescale

        /// <summary>
        /// Resets the timescale to the project start
        /// </summary>
        public void Timescale()
        {
            // The hScroll setter also recomputes the pixel start from unit.width, so unit must
            // already exist.
            resUsage.hScroll = 0;
            resUsage.unit.hDate = new DateTime(resUsage.mFile.EarliestStart.Ticks);
            this.hScrollBar.Value = 0;
            this.Invalidate(true);
        }

        #endregion method Timescale

        #region method OnMouseUp

        /// <summary>
        /// Handles OnMouseUp
        /// </summary>
        protected void OnMouseUp(AlveTra.PseudoInteractions.MouseEventArgs e)
        {
            panelMouseY = e.Y;
        }

        #endregion method OnMouseUp
    }
}
