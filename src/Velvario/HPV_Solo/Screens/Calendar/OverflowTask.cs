/*
 * Holds one task's ID, name, and start and finish dates, all as plain strings.
 */
namespace Velvario.HPV_Solo.Screens.Calendar
{
    public class OverflowTask
    {
        public string ID;
        public string Name;
        public string StartDate;
        public string FinishDate;

        public OverflowTask()
        {
        }
    }
}
