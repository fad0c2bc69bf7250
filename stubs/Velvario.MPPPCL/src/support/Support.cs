// Stand-in for Velvario.MPPPCL's src.support helpers (field types, default times of day, app hooks, error tracking) that the grid calls.
using System;
using Velvario.MPPPCL.Mpp;

namespace Velvario.MPPPCL.src.support
{
    /// <summary>
    /// The value types of fields that have no type of their own in the model.
    /// </summary>
    public static class MPPFieldType
    {
        /// <summary>A hyperlink field.</summary>
        public static readonly Type HByte = typeof(Uri);
    }

    public static class GetFieldType
    {
        /// <summary>The value type of a field of a task, resource or assignment.</summary>
        public static Type GetType(int field, ClassType type, object item)
        {
            if (field == (int)kMPP_Field.Hyperlink && type == ClassType.Task)
                return MPPFieldType.HByte;
            return item is Task ? ((Task)item).GetTaskFieldType(field) : typeof(string);
        }
    }

    public static class DateUtil
    {
        /// <summary>The date at the project's default start (or end) time of day.</summary>
        public static DateTime AddDefaultStartOrEndTimeOfDay(MPPFile file, DateTime date, bool end)
        {
            return date.Date + (end ? file.DateTimeSettings.DefaultEndTimeAsDate : file.DateTimeSettings.DefaultStartTimeAsDate).TimeOfDay;
        }
    }

    public static class AppInterop
    {
        /// <summary>Set by the app to hear of a task field set from the grid.</summary>
        public static Action<Task, int, object, object> TaskSetField;

        public static void OnTaskSetField(Task task, int field, object oldValue, object newValue)
        {
            TaskSetField?.Invoke(task, field, oldValue, newValue);
        }
    }
}

namespace Velvario.MPPPCL.src.support.Tracking
{
    public static class Tracking
    {
        /// <summary>Set by the app to report an error that the code recovered from.</summary>
        public static Action<Exception> ErrorTracked;

        public static void TrackError(Exception ex)
        {
            ErrorTracked?.Invoke(ex);
        }
    }
}
