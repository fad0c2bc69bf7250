/*
 * Paints one side of a resource graph and passes clicks up to the owning screen. OnPaint copies
 * the size of the paint event's clip into its own clip rectangle and into ClientSize, then has
 * resGraph draw the left or right part, as chosen by the constructor flag. MouseUp stores the
 * pointer position. DoubleClick reads that position and asks the ScreenControl three parents up to
 * show the timescale only when the pointer was in the top 34 pixels.
 */
using System;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;

namespace Velvario.HPV_Solo.Screens.Resource_Graph
{
    public class PanelResGraph : Panel
    {
        Point mousePos;
        bool left = false;
        public ResGraph resGraph;
        AlveTra.Rectangle clip = new AlveTra.Rectangle(0, 0, 0, 0);

        public PanelResGraph(bool side)
        {
            left = side;
        }

        public virtual void Show()
        {

        }

        public void OnPaint(AlveTra.PaintEventArgs pevent)
        {
            if (this.resGraph != null)
            {
                // The clip starts at Y 34 only when the event's clip starts exactly at (0, 34),
                // and at Y 0 otherwise. X keeps its initial value of 0 because nothing here
                // changes it.
                if (pevent.ClipRectangle.X == 0 && pevent.ClipRectangle.Y == 34)
                {
                    clip.Y = 34;
                }
                else
                {
                    clip.Y = 0;
                }
                clip.Width = pevent.ClipRectangle.Width;
                clip.Height = pevent.ClipRectangle.Height;
                this.ClientSize = new Size(pevent.ClipRectangle.Width, pevent.ClipRectangle.Height);
                pevent.Graphics.SetClip(clip, CombineMode.Replace);

                if (left)
                    resGraph.DrawLeft(pevent.Graphics);
                else
                    resGraph.DrawRight(pevent.Graphics);

            }
        }

        void PanelResGraph_DoubleClick(object sender, EventArgs e)
        {
            if (this.mousePos.Y < 34)
            {
                ((AlveTra.Screens.ScreenControl)(object)this.Parent.Parent.Parent).ShowTimescale();
            }
        }

        void PanelResGraph_Click(object sender, EventArgs e)
        {
            ((AlveTra.Screens.ScreenControl)(object)this.Parent.Parent.Parent).Focus();
        }

        void PanelResGraph_MouseUp(object sender, AlveTra.PseudoInteractions.MouseEventArgs e)
        {
            this.mousePos = new AlveTra.PseudoDrawing.Point(e.X, e.Y);
        }
    }
}
