/*
 * Hosts a network diagram, paints it at the current zoom and turns keyboard input into diagram
 * edits. Zoom changes go through ChangeZoom, which keeps the panel's Zoom and the diagram's Zoom
 * equal. Key handlers copy the Control and Shift state to the parent, which must be an
 * SNetworkDiagram. ProcessKey reads that state to choose between moving the selection and deleting
 * tasks, then repaints.
 */
using AlveTra;
using AlveTra.PseudoInteractions;
using Velvario.TeamScheduling;
using System;
using System.Linq;
using Color = AlveTra.PseudoDrawing.Color;

namespace Velvario.HPV_Solo.Screens.Network_Diagram
{
    public class PanelNetwork : Panel
    {
        protected void OnPaintBackground(PaintEventArgs pevent)
        {

        }
        public PanelNetwork()
        {
        }

        public NetworkDiagram networkDiagram;
        public static int ZoomMin = 25;
        public static int ZoomMax = 200;
        public int Zoom = 100;
        virtual public void Show()
        {

        }

        AlveTra.Rectangle clip = new AlveTra.Rectangle(0, 0, 0, 0);

        public void OnPaint(PaintEventArgs pevent)
        {
            pevent.Graphics.Clear(Color.White);
            networkDiagram.Draw(pevent.Graphics, Zoom);
        }

        /// <summary>
        /// Does nothing until a diagram is assigned. Otherwise it hides the edit control and resets
        /// the diagram's pixel size before storing the new zoom in both places, then repaints.
        /// </summary>
        public void ChangeZoom(int newZoom)
        {
            if (networkDiagram != null)
            {
                HideEditControl();
                networkDiagram.SizePixelsReset();
                Zoom = networkDiagram.Zoom = newZoom;
                Invalidate(true);
            }
        }

        public void ZoomIn()
        {
            // Steps by 25 and clamps at ZoomMax, so 190 becomes min(200, 215) = 200.
            ChangeZoom(Math.Min(ZoomMax, Zoom + 25));
        }

        public void ZoomOut()
        {
            // Clamps at ZoomMin, so 40 becomes max(25, 15) = 25.
            ChangeZoom(Math.Max(ZoomMin, Zoom - 25));
        }

        /// <summary>
        /// Tells callers whether a further zoom-in step would still change the value.
        /// </summary>
        public bool ZoomInState()
        {
            return Zoom < ZoomMax;
        }

        public bool ZoomOutState()
        {
            return Zoom > ZoomMin;
        }
        protected void OnKeyDown(KeyEventArgs e)
        {
            ((SNetworkDiagram)(object)Parent).KeyControl = e.Control;
            ((SNetworkDiagram)(object)Parent).KeyShift = e.Shift;
        }

        protected void OnKeyUp(KeyEventArgs e)
        {
            ((SNetworkDiagram)(object)Parent).KeyControl = e.Control;
            ((SNetworkDiagram)(object)Parent).KeyShift = e.Shift;
        }

        public bool ProcessKey(Keys keyData)
        {
            bool returns = false;

            // While Control is held, it returns true straight away and makes no move or delete.
            if (((SNetworkDiagram)(object)Parent).KeyControl) return true;
            if ((keyData & Keys.Shift) == Keys.Shift)
            {
                ((SNetworkDiagram)(object)Parent).KeyShift = true;
                // Clears the Shift bit so that Shift+Left still equals Keys.Left; the Shift state
                // reaches the move calls through KeyShift.
                keyData ^= (Keys.Shift);
            }
            if (keyData == (Keys.Left))
            {
                networkDiagram.MoveLeft(((SNetworkDiagram)(object)Parent).KeyShift);
                Invalidate(true);
                return returns;
            }
            if (keyData == (Keys.Right))
            {
                networkDiagram.MoveRight(((SNetworkDiagram)(object)Parent).KeyShift);
                Invalidate(true);
                return returns;
            }
            if (keyData == (Keys.Up))
            {
                networkDiagram.MoveUp(((SNetworkDiagram)(object)Parent).KeyShift);
                Invalidate(true);
                return returns;
            }
            if (keyData == (Keys.Down))
            {
                networkDiagram.MoveDown(((SNetworkDiagram)(object)Parent).KeyShift);
                Invalidate(true);
                return returns;
            }
            // Delete only takes effect when Global.HPPMode is set.
            if (keyData == (Keys.Delete) && Global.HPPMode)
            {
                HideEditControl();
                networkDiagram.DeleteSelectedTasks();
                Invalidate(true);
                return returns;
            }
            // Returns false for every key except the Control case above.
            return returns;

        }

        public void HideEditControl()
        {
        }

        protected bool ProcessDialogKey(Keys keyData)
        {
            return (ProcessKey(keyData));
        }

    }
}
