using System.Collections.Generic;

namespace Velvario.HPV_Solo.Screens.Task_Usage
{
    /// <summary>
    /// The day cells of a usage row
    /// </summary>
    public class TaskUsageDaysCollection : List<DayData>
    {
        public DayData GetByIndex(int index)
        {
            return this[index];
        }
    }
}
