// Stand-in for the maker's project-file library Velvario.MPPPCL: the kinds of screen a view definition shows.
namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// The screen a view shows. The code names several screens more than one way; those names share one value.
    /// </summary>
    public enum ScreenTypes
    {
        None = -1,
        /// <summary>Task grid with or without bars: Gantt chart, task sheet.</summary>
        Gantt = 1, GanttChart = Gantt, Gantt_Chart = Gantt, GANTT_CHART = Gantt, GanttChartView = Gantt, SCREEN_GANTT = Gantt,
        Network = 2, NetworkDiagram = Network, Network_Diagram = Network, PERT = Network,
        PERTSummary, PERTEntry, PERTCost, PERTChart, PERTAnalysis,
        /// <summary>Tasks with their assignments beneath.</summary>
        TaskUsage = 10, Task_Usage = TaskUsage, TASK_USAGE = TaskUsage, Usage = TaskUsage, AssignmentView = TaskUsage,
        /// <summary>Resources with their assignments beneath.</summary>
        ResourceUsage = 11, Resource_Usage = ResourceUsage, RESOURCE_NAME_ASSIGNMENT_USAGE = ResourceUsage, ASSIGNMENT_USAGE = ResourceUsage,
        TeamUsage = ResourceUsage, MultiResourceAssignments = ResourceUsage,
        ResourceGrid = 12, Resource_Sheet = ResourceGrid, Assignment = ResourceGrid,
        ResourceGantt, Graph,
        Calendar = 15, Calendar_View = Calendar,
        Timeline = 16, ModifiedGanttForTimeLine = Timeline,
        TeamPlanner = 17, TEAM_PLANNER = TeamPlanner, TEAMPLANNER = TeamPlanner, Team_Planner = TeamPlanner, TeamPage = TeamPlanner, Resource = TeamPlanner,
        Team_Planner2, TaskBoard, BubbleView,
        Grid, GanttLimited, Global, Predecessor, CritPath, CostDescend, Allocation, AllocationLimit, MultipleProject, TaskComments,
        TaskUpdadeConfigurator, ResourceAssignmentVersusTime, Tracking_Gantt_Chart, Tracking_Task_Usage, Effort_View
    }

    /// <summary>
    /// Constants of the project-file model.
    /// </summary>
    public static class MPPConstants
    {
        public const ScreenTypes kBubbleView = ScreenTypes.BubbleView;
    }
}
