/*
 * Builds a Gantt chart screen and gives both it and its inner gantt control the given size.
 */
using AlveTra.PseudoDrawing;
using AlveTra.Screens;

namespace AlveTra.GridControl
{
    public class GridWrapper
    {
        public SGanttChart s;

        public GridWrapper(Size size)
        {
            s = new SGanttChart();
            s.Size = size;
            s.ganttControl.Size = size;
        }
    }
}
