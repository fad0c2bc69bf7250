// Stand-in for the maker's project-file library Velvario.MPPPCL: the field ids and the enums of the project model.
namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// Field ids, as the code writes them: the low word of the scheduler's task and resource field ids
    /// (task Start 35, Finish 36, Name 14; resource ID 0, Name 1).
    /// </summary>
    public enum kMPP_Field
    {
        Work = 0, BaselineWork = 1, ActualWork = 2, RemainingWork = 4, Cost = 5, BaselineCost = 6, ActualCost = 7, FixedCost = 8,
        RemainingCost = 10, Name = 14, Notes = 15, WBS = 16, ConstraintType = 17, ConstraintDate = 18, Critical = 19,
        FreeSlack = 21, TotalSlack = 22, ID = 23, Milestone = 24, Priority = 25, Subproject = 26, BaselineDuration = 27,
        ActualDuration = 28, Duration = 29, RemainingDuration = 31, PercentComplete = 32, PercentWorkComplete = 33,
        Start = 35, Finish = 36, EarlyStart = 37, EarlyFinish = 38, LateStart = 39, LateFinish = 40, ActualStart = 41,
        ActualFinish = 42, BaselineStart = 43, BaselineFinish = 44, Predecessors = 47, Successors = 48, ResourceNames = 49,
        ResourceInitials = 50, Text1 = 51, OutlineLevel = 85, UniqueID = 86, OutlineNumber = 90, Summary = 120,
        Deadline = 437, Hyperlink = 217, Calendar = 401, Indicators = 205, Status = 543, StatusIndicator = 1121,
        Mode = 1278, Active = 1279, BoardStatus = 1407, Sprint = 1408, Collapsed = 28673,
        ResourceID = 0, ResourceName = 1, ResourceInitialsField = 2, ResourceGroup = 3, MaxUnits = 4, BaseCalendar = 5,
        StandardRate = 6, ResourceCost = 12, ResourceWork = 13, ResourceNotes = 20, ResourceRemainingWork = 22,
        Overallocated = 25, PeakUnits = 26, ResourceUniqueID = 27, EmailAddress = 35, ResourceStart = 57,
        ResourceFinish = 58, RegularWork = 39, ResourceType = 76, ResourceIndicator = 86, ResourceUnscheduledTasks = 144, MaterialLabel = 299, None = 65535
    }

    public enum TaskField
    {
        Name = 14, ID = 23, SubprojectPath = 26, Start = 35, Finish = 36, None = 65535
    }

    public enum ResourceField
    {
        Name = 1, Work = 13, Notes = 20, RemainingWork = 22, UniqueID = 27, RegularWork = 39, Start = 57, Finish = 58
    }

    public enum ResourceFields
    {
        Name = 1
    }

    /// <summary>Assignment columns of the assignment view; each stands for the resource field of the same id.</summary>
    public enum AssignmentField
    {
        Name = 1, VariableDurationOrWork = 13, RemainingWork = 22, UniqueResource = 27, RegularWork = 39, Start = 57, Finish = 58
    }

    /// <summary>Columns of the multi-resource assignments view; each stands for the task field of the same id.</summary>
    public enum MultiResourceField
    {
        Name = 14, AssignmentUniqueId = 23, Start = 35, Finish = 36
    }

    public enum FieldTypes
    {
        ConstraintType = 17, Start = 35, ManualStart = 35
    }

    public enum HPField
    {
        TaskName = 14, PercentComplete = 32
    }

    public enum Field
    {
        TaskOutlineNumber = 90
    }

    public enum ClassType
    {
        None, Task, Resource, TaskItem, Any
    }

    public enum ActionType
    {
        ColumnOrder, RemoveColumn, TaskTextStyle, MoveSubprojectTask, TaskBoardMoveTask, TaskBoardMoveSprint
    }

    public enum ConstraintTypeEnum
    {
        AsSoonAsPossible, AsLateAsPossible, MustStartOn, MustFinishOn, StartNoEarlierThan, StartNoLaterThan,
        FinishNoEarlierThan, FinishNoLaterThan
    }

    /// <summary>Time units, smallest first (the timescale steps through them by adding one).</summary>
    public enum UnitsTypes
    {
        Minute = 0, Minutes = 0, _30_MINUTES = 0, NONE = 0,
        Hour = 1, Hours = 1, HOURS = 1,
        Day = 2, Days = 2,
        Week = 3, Weeks = 3, _WEEKS = 3,
        TenDays = 4, ThirdsOfMonths = 4,
        Month = 5, Months = 5,
        Quarter = 6, Quarters = 6, QuarterYear = 6,
        Half = 7, HalfYears = 7, Halfyears = 7, HALF_YEARS = 7,
        Year = 8, Years = 8
    }

    /// <summary>Duration units as MPXDuration.Type holds them (the UnitsTypes values).</summary>
    public static class TimeUnitsEnum
    {
        public const int MINUTES = 0, HOURS = 1, DAYS = 2;
    }

    public enum RelationEnum
    {
        FinishFinish, FinishStart, StartFinish, StartStart
    }

    public enum MPPResourceTypeEnum
    {
        Work, Material, Cost, MaterialResource = Material, TeamResource = 3
    }

    public enum MPPStatusTypeEnum
    {
        Complete, OnSchedule, Late, FutureTask, On_Schedule = OnSchedule
    }

    public enum MPPTaskModeEnum
    {
        AutoScheduled, ManuallyScheduled
    }
}
