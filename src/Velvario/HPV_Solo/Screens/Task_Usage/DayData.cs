using AlveTra.PseudoDrawing;

namespace Velvario.HPV_Solo.Screens.Task_Usage
{
    /// <summary>
    /// The drawn cell of one day of a usage row: where it is and how big
    /// </summary>
    public class DayData
    {
        public Point location;
        public Size size;
    }
}
