/*
 * Draws borders as a single rectangle outline, whatever color or style arguments are passed.
 * Reversible lines are not drawn here; they are handed to the handler assigned to
 * OnDrawReversibleLine.
 */
using System;

namespace AlveTra.PseudoDrawing
{
  public class ControlPaint
  {
        /// <summary>TreeView control must repaint this line on click</summary> 
        public static Action<Point, Point, Color> OnDrawReversibleLine;

        public static void DrawBorder(Graphics graphics, Rectangle rectangle, Color color, ButtonBorderStyle buttonBorderStyle)
        {
            // The outline is always light gray, whatever color is passed.
            graphics.DrawRectangle(new Pen(Color.LightGray), rectangle);
        }

    public static void DrawBorder(Pen pen, Graphics graphics, RectangleF rectangle, Color color, ButtonBorderStyle buttonBorderStyle)
    {
            graphics.DrawRectangle(pen, rectangle);
        }

    public static void DrawBorder3D(Graphics graphics, Rectangle rectangle, Border3DStyle border3DStyle)
        {
            // Shifts the rectangle one unit up and left while keeping its size.
            graphics.DrawRectangle(new Pen(Color.FromArgb(255, 150, 150, 150)), new Rectangle(rectangle.X - 1, rectangle.Y - 1, rectangle.Width, rectangle.Height));
        }

        public static void DrawReversibleLine(Point point1, Point point2, Color window)
        {
            // With no handler assigned, the call does nothing.
            if(OnDrawReversibleLine != null)
                OnDrawReversibleLine(point1, point2, window);
        }
    }
}
