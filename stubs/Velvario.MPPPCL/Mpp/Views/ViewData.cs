// Stand-in for the maker's project-file library Velvario.MPPPCL: a view definition and the items it shows.
using System;
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Support.Collections;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// A view definition: its screen, table, filter, sort and group, its styles, timescale and print settings,
    /// and the items it shows once filled.
    /// </summary>
    public partial class ViewData
    {
        public static int[] BarHeightListTeamPlanner = { 22, 30, 44, 58 };
        public static int[] BarHeightListUnscheduled = { 18, 26, 40, 54 };

        #region Definition
        public string Name = "", EnglishName = "";
        public Guid Guid = Guid.NewGuid();
        public ScreenTypes ScreenType = ScreenTypes.Gantt;
        public ClassType ItemsType = ClassType.Task;
        public MPPFile mFile;
        public Table Table;
        public Filter Filter;
        public Sort Sort;
        public Group Group;
        public AutoFilter AutoFilter = new AutoFilter();
        /// <summary>Whether the filter highlights the items that pass instead of hiding the others.</summary>
        public bool Highlight, HighlightFilter;
        public bool InCollaboration;
        public string FilterName { get { return Filter == null ? "" : Filter.Name; } set { } }
        public string GroupName { get { return Group == null ? "" : Group.Name; } set { } }
        public bool HasNoGroup { get { return Group == null || Group.IsNoGroup; } }
        public bool IsRisk { get { return Group != null && Group.EnglishName == "Group by Risk"; } }
        public int Sort_Criteria_1 { get { return Sort.Fields[0]; } }
        public int Sort_Criteria_2 { get { return Sort.Fields[1]; } }
        public int Sort_Criteria_3 { get { return Sort.Fields[2]; } }
        public int Alternate_Criteria { get { return HasNoGroup ? 65535 : Group.Fields[0]; } }
        #endregion

        #region Layout and styles
        /// <summary>Width of the sheet beside the chart.</summary>
        public int Split = 400;
        public int MinRowHeight = 19;
        public Timescale Timescale = new Timescale(), LowerTimescale;
        public ArrayList BarStyles = new ArrayList(), BoxStyles = new ArrayList();
        public TextStyle[] TextStyles;
        public Gridlines GGridlines = new Gridlines();
        public GanttLayout GLayout = new GanttLayout();
        public TeamPlannerLayout TPLayout = new TeamPlannerLayout();
        public ProgressLines ProgressLines = new ProgressLines();
        public List<Drawing> Drawings = new List<Drawing>();
        /// <summary>Bar rows, and per row whether a text line is shown above / below the bars.</summary>
        public int BarRows = 1;
        public int[] TextTop = new int[4], TextBottom = new int[4];
        public DateTime ScrollDate, StartDate, FinishDate;
        public int ScrollIndex;
        #endregion

        #region Print and legend
        public object AdvancedPrintSettings;
        public string Header_RTF_Left = "", Header_RTF_Center = "", Header_RTF_Right = "";
        public string Footer_RTF_Left = "", Footer_RTF_Center = "", Footer_RTF_Right = "";
        public string Legend_RTF_Left = "", Legend_RTF_Center = "", Legend_RTF_Right = "";
        public LegendType LegendType = LegendType.OnEachPage;
        public double LegendWidth = 2;
        public MPPColor LegendBarLabelsColor = MPPColor.FromArgb(unchecked((int)0xFF000000));
        public MPPFont LegendBarLabelsFont = new TextStyle().CellFont;
        public bool IsLandscape = true, IsScaledToAdjust = true, BordersAroundEveryPage;
        public int AdjustTo = 100, FitToXPagesWide = 1, FitByYTall = 1;
        public bool PrintAllSheetColumns, PrintBlankPages = true, PrintFirstColumns = true, PrintNotes;
        public int PrintFirstXColumns = 3;
        #endregion

        #region Items
        public ArrayList AllTasks = new ArrayList(), AllResources = new ArrayList(), AllItems = new ArrayList(), AllItemsSorted = new ArrayList();
        /// <summary>Tasks after filter and sort; after auto-filter; after grouping.</summary>
        public ArrayList m_allTasksViewsSortFilter = new ArrayList(), m_allTasksViewsSortFilterAutoFilter = new ArrayList();
        public ArrayList m_allResourcesViewsSortFilter = new ArrayList();
        public ArrayList AllFiltredTasks { get { return m_allTasksViewsSortFilter; } }
        #endregion

        public ViewData()
        {
        }

        public ViewData(MPPFile file, string name, ScreenTypes screenType, ClassType itemsType, Table table)
        {
            SetRel(file);
            Name = EnglishName = name;
            ScreenType = screenType;
            ItemsType = itemsType;
            Table = table;
        }

        /// <summary>Ties the view to a file and gives it the file's default filter, sort and group where it has none.</summary>
        public void SetRel(MPPFile file)
        {
            mFile = file;
            AutoFilter.mFile = file;
            bool res = ItemsType == ClassType.Resource;
            if (Filter == null)
                Filter = file.Filters.Cast<Filter>().First(f => f.ResourceFlag == res);
            if (Group == null)
                Group = file.Groups.Cast<Group>().First(g => g.IsNoGroup);
            if (Sort == null)
                Sort = new Sort(res ? (int)kMPP_Field.ResourceID : (int)kMPP_Field.ID);
            if (TextStyles == null)
                TextStyles = DefaultViews.TextStyles(ScreenType);
        }

        public bool IsDisposed()
        {
            return mFile != null && mFile.Views.ContainsKey(Name) && mFile.Views[Name] != this;
        }

        #region Filling
        /// <summary>Called before the filter, sort and group: clears this view's highlights.</summary>
        public void PrepareSubviews()
        {
            if (mFile == null)
                return;
            foreach (Task t in mFile.AllTasks)
                t.Highlighted.Remove(Name);
        }

        Task ParentOf(Task t)
        {
            return t.ParentItem[Name] as Task;
        }

        /// <summary>
        /// Filters m_allTasksViewsSortFilter. The summary tasks of passing tasks stay when the filter shows related
        /// summary rows; with Highlight every task stays and the passing ones are highlighted.
        /// </summary>
        public void FilterAllTasks()
        {
            HashSet<object> keep = new HashSet<object>();
            foreach (Task t in m_allTasksViewsSortFilter)
            {
                if (t.IsNull || !Filter.Passes(t))
                    continue;
                keep.Add(t);
                if (Highlight)
                    t.Highlighted.Add(Name);
                for (Task p = ParentOf(t); p != null && Filter.ShowRelatedSummaryRows && !Highlight; p = ParentOf(p))
                    keep.Add(p);
            }
            if (!Highlight && Filter.Rows.Count > 0)
                m_allTasksViewsSortFilter = new ArrayList(m_allTasksViewsSortFilter.Cast<object>().Where(keep.Contains).ToList());
        }

        /// <summary>Sorts m_allTasksViewsSortFilter by the view's sort, keeping the outline if the sort does.</summary>
        public void SortAllTasks()
        {
            m_allTasksViewsSortFilter = Sort.Apply(m_allTasksViewsSortFilter, mFile.Lang, o => ParentOf((Task)o));
        }

        /// <summary>Applies the auto-filter, keeping the summary tasks of passing tasks.</summary>
        public void AutoFilterAllTasks()
        {
            HashSet<object> keep = new HashSet<object>();
            foreach (Task t in m_allTasksViewsSortFilter)
                if (AutoFilter.Passes(t))
                    for (Task p = t; p != null && keep.Add(p); p = ParentOf(p)) { }
            m_allTasksViewsSortFilter = new ArrayList(m_allTasksViewsSortFilter.Cast<object>().Where(keep.Contains).ToList());
        }

        /// <summary>The tasks the view shows, filtered, sorted and grouped.</summary>
        public ArrayList GetAllTasks()
        {
            return m_allTasksViewsSortFilterAutoFilter;
        }

        /// <summary>The shown tasks that no collapsed summary task hides.</summary>
        public List<Task> GetVisibleTasks()
        {
            List<Task> result = new List<Task>();
            foreach (Task t in GetAllTasks().OfType<Task>())
            {
                Task p = ParentOf(t);
                while (p != null && !p.Collapsed)
                    p = ParentOf(p);
                if (p == null)
                    result.Add(t);
            }
            return result;
        }

        /// <summary>The blank tasks directly under the task.</summary>
        public List<Task> GetNullSubTasks(Task task)
        {
            return AllTasks.Cast<Task>().Where(t => t.IsNull && ParentOf(t) == task).ToList();
        }

        /// <summary>The file's resources; with work only those of work type.</summary>
        public ArrayList GetAllResources(bool work)
        {
            ArrayList result = new ArrayList();
            foreach (Resource r in mFile.AllResources)
                if (!work || r.IsWork())
                    result.Add(r);
            return result;
        }

        /// <summary>The team members (resources with an email address) that have assignments in the file.</summary>
        public List<Resource> GetAllAssignedTeamMembers()
        {
            return mFile.AllResources.Cast<Resource>().Where(r => !string.IsNullOrEmpty(r.EmailAddress) && r.ResourceAssignments.Count > 0).ToList();
        }

        /// <summary>
        /// Fills the view from the file as a task screen does: filter, sort, auto-filter and group.
        /// </summary>
        public void Fill(MPPFile file, string viewName)
        {
            if (mFile == null)
                SetRel(file);
            PrepareSubviews();
            foreach (Task t in file.AllTasks)
                t.ParentItem[Name] = t.ParentTask;
            AllTasks = (ArrayList)file.AllTasks.Clone();
            m_allTasksViewsSortFilter = (ArrayList)AllTasks.Clone();
            FilterAllTasks();
            SortAllTasks();
            m_allTasksViewsSortFilterAutoFilter = Group.GroupList(m_allTasksViewsSortFilter, file, Name);
        }
        #endregion

        /// <summary>Shows or hides the critical-task bars; the tasks' links take the colour of their bars again.</summary>
        public void ToggleCriticalPath()
        {
            BarStyleGanttChart critical = BarStyles.OfType<BarStyleGanttChart>().FirstOrDefault(b => b.Style_Name == "Critical");
            if (critical != null)
                BarStyles.Remove(critical);
            else
                BarStyles.Insert(BarStyles.IndexOf(BarStyles.OfType<BarStyleGanttChart>().FirstOrDefault(b => b.Style_Name == "Task")) + 1, DefaultViews.CriticalBar());
            foreach (Task task in mFile.AllTasks)
                task.SetLinksColor(mFile, Name);
        }

        #region Item text styles
        static Hashtable StylesOf(object item)
        {
            return item is Task ? ((Task)item).Styles : item is Resource ? ((Resource)item).Styles : null;
        }

        /// <summary>An item's own style in this view for a field, else for its whole row; null when it has neither.</summary>
        TextStyleEx OwnStyle(object item, int field)
        {
            Format f = StylesOf(item) == null ? null : (Format)StylesOf(item)[Name];
            TextStyleEx own = null;
            if (f != null && !f.TextStyles.TryGetValue(field, out own))
                f.TextStyles.TryGetValue((int)GridColumnFields.Name, out own);
            return own;
        }

        /// <summary>
        /// The text style of a task in this view, from its kind (highlighted, summary, milestone, critical...) and its own styles.
        /// </summary>
        public TextStyle GetTaskTextStyle(Task task, int field, bool isFixed, bool allowHighlight)
        {
            if (isFixed || task == null)
                return TextStyles[1];
            TextStyle style = task.Critical.Bool ? TextStyles[3] : TextStyles[2];
            if (task.Milestone.Bool) style = TextStyles[5];
            if (task.Summary.Bool) style = TextStyles[4];
            if (task.UniqueID == 0 || task.IsSubproject) style = TextStyles[14];
            if (task.ExternalTask.Bool) style = TextStyles[15];
            if (task.Highlighted.Contains(Name) && allowHighlight) style = TextStyles[0];
            if (task.UniqueID < 0 && task.GroupStyle != null) style = task.GroupStyle.Style;
            TextStyleEx own = OwnStyle(task, field);
            return own == null ? style : new TextStyle(own.FontName, own.FontSize, own.color, own.backColor, own.backPattern, own.Bold, own.Italic, own.Underline, own.Strike, own.colorRGB);
        }

        /// <summary>The style an item shows for a field: its own, else the view's.</summary>
        public TextStyleEx GetItemTextStyle(object item, int field)
        {
            TextStyleEx own = OwnStyle(item, field);
            if (own != null)
                return new TextStyleEx(own);
            return new TextStyleEx(item is Task ? GetTaskTextStyle((Task)item, field, false, false) : TextStyles[2]);
        }

        public void SetItemTextStyle(object item, TextStyleEx style, int field)
        {
            Hashtable styles = StylesOf(item);
            if (styles == null)
                return;
            Format f = (Format)styles[Name];
            if (f == null)
                styles[Name] = f = new Format();
            f.TextStyles[field] = new TextStyleEx(style);
        }

        public void UpdateItemTextStyle(object item, TextStyleFields what, object value, int field)
        {
            TextStyleEx s = GetItemTextStyle(item, field);
            switch (what)
            {
                case TextStyleFields.FontName: s.FontName = (string)value; break;
                case TextStyleFields.FontSize: s.FontSize = Convert.ToSingle(value); break;
                case TextStyleFields.Color: s.color = Convert.ToInt32(value); break;
                case TextStyleFields.BackColor: s.backColor = Convert.ToInt32(value); break;
                case TextStyleFields.BackPattern: s.backPattern = Convert.ToInt32(value); break;
                case TextStyleFields.Bold: s.Bold = (bool)value; break;
                case TextStyleFields.Italic: s.Italic = (bool)value; break;
                case TextStyleFields.Underline: s.Underline = (bool)value; break;
                case TextStyleFields.Strike: s.Strike = (bool)value; break;
                case TextStyleFields.ColorRGB: s.colorRGB = (bool)value; break;
            }
            SetItemTextStyle(item, s, field);
        }

        /// <summary>Removes an item's own style for a field; for the whole row, all its own styles.</summary>
        public void ClearFormatting(object item, int field)
        {
            Format f = StylesOf(item) == null ? null : (Format)StylesOf(item)[Name];
            if (f == null)
                return;
            if (field == (int)GridColumnFields.Name)
                f.TextStyles.Clear();
            else
                f.TextStyles.Remove(field);
        }
        #endregion

        public override string ToString()
        {
            return Name;
        }
    }
}
