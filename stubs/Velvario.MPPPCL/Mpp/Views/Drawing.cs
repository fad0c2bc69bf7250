// Stand-in for the maker's project-file library Velvario.MPPPCL: the shapes drawn on a Gantt chart.
using System;
using Velvario.MPPPCL.Support.Collections;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// A shape drawn on a Gantt chart, attached to a date of the timescale or to a task's bar.
    /// Colours are palette indexes; Line_Line is the line width (0 none).
    /// </summary>
    public class Drawing
    {
        public enum ShapeTypes
        {
            dtshpLine, dtshpLineArrow, dtshpRectangle, dtshpOval, dtshpArc, dtshpPolyline, dtshpText
        }

        public int Type;
        /// <summary>The shape's points (AlveTra.PseudoDrawing.Point values), relative to its position.</summary>
        public ArrayList Coordinates = new ArrayList();
        public int SizeWidth, SizeHeight, Orientation;
        public int Line_Color, Line_Line = 1, Fill_Color = 7, Fill_Pattern;
        public string Text = "";
        /// <summary>0 behind the bars, 1 in front.</summary>
        public int ZOrder = 1;
        public bool AttachedToTimescale = true;
        public DateTime Pos_Date_Tml;
        public int Pos_V_Tml;
        /// <summary>Task id the shape is attached to, and 1 to attach to its finish (else its start).</summary>
        public int Pos_ID_Task, AttachmentPoint;
        public int Pos_H_Task, Pos_V_Task;
    }
}
