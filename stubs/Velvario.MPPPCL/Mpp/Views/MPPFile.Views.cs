// Stand-in for the maker's project-file library Velvario.MPPPCL: the view definitions a project carries.
using System;
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Support.Collections;

namespace Velvario.MPPPCL.Mpp
{
    public partial class MPPFile
    {
        Dictionary<string, ViewData> mViews;
        ArrayList mTables, mFilters, mGroups;
        ColumnTitles mColumnTitles;
        Dictionary<int, ColumnTitle> mColumnsTask, mColumnsResource;
        BoardColumns mBoardColumns;
        Sprints mSprints;

        public PageSetupTimescaleType PageSetupTimescaleType;
        public DateTime PageSetupTimescaleDateRangeStart, PageSetupTimescaleDateRangeFinish;
        public BubbleViewData BubbleViewData = new BubbleViewData { FormattingRules = new FormattingRules(), CollapsedFlags = new Dictionary<int, bool>() };
        /// <summary>The view filled last.</summary>
        public ViewData ActiveViewData;

        /// <summary>The project's views by name: the standard views of a new project.</summary>
        public Dictionary<string, ViewData> Views { get { if (mViews == null) DefaultViews.Create(this); return mViews; } }
        public ArrayList Tables { get { if (mViews == null) DefaultViews.Create(this); return mTables; } }
        public ArrayList Filters { get { if (mViews == null) DefaultViews.Create(this); return mFilters; } }
        public ArrayList Groups { get { if (mViews == null) DefaultViews.Create(this); return mGroups; } }
        public ColumnTitles Column_Titles { get { return mColumnTitles ?? (mColumnTitles = new ColumnTitles(Lang)); } }
        public Dictionary<int, ColumnTitle> ColumnsTask { get { return mColumnsTask ?? (mColumnsTask = Column_Titles.TASK_COLUMNS.ToDictionary(kv => kv.Key, kv => new ColumnTitle(kv.Key, kv.Value))); } }
        public Dictionary<int, ColumnTitle> ColumnsResource { get { return mColumnsResource ?? (mColumnsResource = Column_Titles.RESOURCE_COLUMNS.ToDictionary(kv => kv.Key, kv => new ColumnTitle(kv.Key, kv.Value))); } }
        public BoardColumns BoardColumns { get { return mBoardColumns ?? (mBoardColumns = new BoardColumns(this, Lang.ValueForKey("kAgileNotStarted"), Lang.ValueForKey("kAgileNextUp"), Lang.ValueForKey("kAgileInProgress"), Lang.ValueForKey("kAgileDone"))); } }
        public Sprints Sprints { get { return mSprints ?? (mSprints = new Sprints(Lang.ValueForKey("kAgileNoSprint"), "Sprint 1")); } }

        /// <summary>Whether an auto-filter of some view lets only some items through.</summary>
        public bool AutoFilterActive
        {
            get { return mViews != null && mViews.Values.Any(v => v.AutoFilter.Columns.Values.Cast<ColumnAutoFilter>().Any(c => c.IsActive)); }
        }

        internal void SetViews(Dictionary<string, ViewData> views, ArrayList tables, ArrayList filters, ArrayList groups)
        {
            mViews = views;
            mTables = tables;
            mFilters = filters;
            mGroups = groups;
        }
    }

    /// <summary>
    /// The standard views of a new project, with their tables, filters, groups, styles and timescales.
    /// </summary>
    internal static class DefaultViews
    {
        internal static void Create(MPPFile file)
        {
            Lang lang = file.Lang;
            string yes = lang.ValueForKey("kBool_yes");
            Table entry = new Table("Entry", false, lang), usage = new Table("Usage", false, lang);
            Table resEntry = new Table("Entry", true, lang), resUsage = new Table("Usage", true, lang), resPlanner = new Table("Team Planner", true, lang);
            ArrayList filters = new ArrayList
            {
                new Filter("All Tasks", false, lang),
                new Filter("Critical", false, lang, new Filter.Row { FieldID = (int)kMPP_Field.Critical, Value1 = yes }),
                new Filter("Milestones", false, lang, new Filter.Row { FieldID = (int)kMPP_Field.Milestone, Value1 = yes }),
                new Filter("Summary Tasks", false, lang, new Filter.Row { FieldID = (int)kMPP_Field.Summary, Value1 = yes }),
                new Filter("All Resources", true, lang)
            };
            ArrayList groups = new ArrayList
            {
                new Group("No Group", false),
                new Group("Critical", false, (int)kMPP_Field.Critical),
                new Group("Milestones", false, (int)kMPP_Field.Milestone),
                new Group("Resource Type", true, (int)kMPP_Field.ResourceType)
            };
            file.SetViews(new Dictionary<string, ViewData>(), new ArrayList { entry, usage, resEntry, resUsage, resPlanner }, filters, groups);

            ViewData gantt = Add(file, "Gantt Chart", ScreenTypes.Gantt, ClassType.Task, entry);
            gantt.BarStyles.AddRange(GanttBars());
            Add(file, "Task Sheet", ScreenTypes.Gantt, ClassType.Task, entry);
            ViewData taskUsage = Add(file, "Task Usage", ScreenTypes.TaskUsage, ClassType.Task, usage);
            taskUsage.Timescale.MinSize = taskUsage.Timescale.Size = Timescale.USAGE_DEFAULT_SIZE; // the usage views' default unit width
            taskUsage.BarStyles = null; // a usage view has no bars (the grid casts its rows to Task where there are bar styles)
            Add(file, "Resource Sheet", ScreenTypes.ResourceGrid, ClassType.Resource, resEntry).BarStyles = null; // no bars: the grid sizes its rows by bar rows only where there are bar styles
            ViewData resourceUsage = Add(file, "Resource Usage", ScreenTypes.ResourceUsage, ClassType.Resource, resUsage);
            resourceUsage.Timescale.MinSize = resourceUsage.Timescale.Size = Timescale.USAGE_DEFAULT_SIZE;
            resourceUsage.BarStyles = null;
            Add(file, "Resource Graph", ScreenTypes.Graph, ClassType.Resource, resEntry);
            ViewData calendar = Add(file, "Calendar", ScreenTypes.Calendar, ClassType.Task, entry);
            for (int i = 0; i < 6; i++)
                calendar.BarStyles.Add(new BarStyleCalendar { Color = i == 5 ? 2 : 5 });
            ViewData network = Add(file, "Network Diagram", ScreenTypes.Network, ClassType.Task, entry);
            for (int i = 0; i < 14; i++)
                network.BoxStyles.Add(new BoxStyleNetworkDiagram { Color = i == 0 || i == 13 ? 1 : 5 });
            ViewData timeline = Add(file, "Timeline", ScreenTypes.Timeline, ClassType.Task, entry);
            timeline.Timescale.Show = 1; // one tier: the timeline's band
            timeline.BarStyles.Add(new BarStyleTimeline { Fill_Color = unchecked((int)0xFFD3E5FA), Percent_Fill_Color = unchecked((int)0xFF8CB6E8), Text_Color = unchecked((int)0xFF000000) });
            ViewData planner = Add(file, "Team Planner", ScreenTypes.TeamPlanner, ClassType.Resource, resPlanner);
            // 0xAABBGGRR, as DrawShape.ScreenTeamPlanner.GetColor reads them
            int[][] tp = { new[] { 3, unchecked((int)0xFF4040E0), unchecked((int)0xFF0000A0) }, new[] { 7, unchecked((int)0xFFD59B5B), unchecked((int)0xFFB6752E) },
                new[] { 6, unchecked((int)0xFF8ED1A9), unchecked((int)0xFF358254) }, new[] { 2, unchecked((int)0xFF794E1F), unchecked((int)0xFF794E1F) }, new[] { 4, unchecked((int)0xFFBFBFBF), unchecked((int)0xFF7F7F7F) } };
            foreach (int[] s in tp)
                planner.BarStyles.Add(new BarStyleTeamPlanner { Bar_Type = s[0], Fill_Color = s[1], Border_Color = s[2] });
            planner.GLayout.LinkType = LinkTypeEnum.NONE; // a team planner shows neither links nor progress lines
            planner.ProgressLines = null;
            // the team members' assignments in all the team's projects; the app knows it by this Guid (AlveTra.Utils.TeamMembersPlannerGuid)
            Add(file, "Team Members Planner", ScreenTypes.TeamPlanner, ClassType.Resource, resPlanner).Guid = new Guid("5b1c0a7e-3d2f-4e8a-9c61-7f04d2b8e913");
            Add(file, "Task Board", ScreenTypes.TaskBoard, ClassType.Task, entry);
            Add(file, "Sprint Planning Board", ScreenTypes.TaskBoard, ClassType.Task, entry);
        }

        static ViewData Add(MPPFile file, string name, ScreenTypes type, ClassType items, Table table)
        {
            ViewData v = new ViewData(file, name, type, items, table);
            file.Views.Add(name, v);
            return v;
        }

        internal static BarStyleGanttChart CriticalBar()
        {
            return new BarStyleGanttChart("Critical", 2, BarStyleGanttChart.ShowNormal | BarStyleGanttChart.ShowCritical, 0, 35, 36) { Middle_Color = 1 };
        }

        static BarStyleGanttChart[] GanttBars()
        {
            const int normal = BarStyleGanttChart.ShowNormal, summary = BarStyleGanttChart.ShowSummary;
            return new[]
            {
                new BarStyleGanttChart("Task", 1, normal, 0, 35, 36) { Bar_Right = (int)kMPP_Field.ResourceNames },
                new BarStyleGanttChart("Progress", 3, normal, 0, 35, (int)kMPP_Field.PercentComplete) { Middle_Shape = 3, Middle_Color = 0 },
                new BarStyleGanttChart("Milestone", 4, BarStyleGanttChart.ShowMilestone, 0, 35, 35)
                    { Middle_Shape = 0, Start_Shape = 3, Start_Color = 0, Bar_Right = (int)kMPP_Field.Start },
                new BarStyleGanttChart("Summary", 5, summary, BarStyleGanttChart.ShowProjectSummary, 35, 36)
                    { Middle_Shape = 5, Middle_Color = 0, Start_Shape = 2, End_Shape = 2 },
                new BarStyleGanttChart("Project Summary", 6, BarStyleGanttChart.ShowProjectSummary, 0, 35, 36)
                    { Middle_Shape = 5, Middle_Color = 14, Start_Shape = 2, Start_Color = 14, End_Shape = 2, End_Color = 14 }
            };
        }

        /// <summary>
        /// The text styles of a view, by the indexes the screens read: 0 highlighted, 1 row and column titles,
        /// 2 normal, 3 critical, 4 summary, 5 milestone, 6 middle tier, 7 bottom tier, 8-12 bar texts, 13 marked,
        /// 14 project summary, 15 external, 16 top tier, 18 inactive.
        /// </summary>
        internal static TextStyle[] TextStyles(ScreenTypes type)
        {
            TextStyle[] s = new TextStyle[19];
            for (int i = 0; i < s.Length; i++)
                s[i] = new TextStyle("Arial", 8, 0, 7, 0, false, false, false);
            s[0].backColor = 2; s[0].backPattern = 1;
            s[4].Bold = s[14].Bold = true;
            s[13].color = 5;
            s[15].color = s[18].color = 14;
            s[18].Strike = true;
            return s;
        }
    }
}
