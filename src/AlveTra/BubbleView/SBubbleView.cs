/*
 * Drives a bubble view of a project's tasks. It binds to a loaded project file and builds a fixed
 * set of groupings: status, risk, board status, critical, resources, progress and milestones. It
 * then serializes the current bubbles, their colors, a legend and the formatting rules to JSON.
 * SetMppFile must run first, because it swaps in the file's stored view settings and either
 * applies first-time defaults or restores the saved grouping. Each JSON request refills the task
 * list, runs the selected grouping over it and colors every bubble from an ordered rule list.
 * Collapse state is kept per grouping id and defaults to collapsed for any task without an entry.
 */
using Velvario.MPPPCL.Mpp;
using AlveTra.BubbleView.Grouping;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlveTra.BubbleView
{
    /// <summary>
    /// Every public method except AfterInitialize, the constructor and the nested types
    /// dereferences m_MppFile, so they all depend on SetMppFile having been called first.
    /// </summary>
    public class SBubbleView
    {
        /// <summary>
        /// Legend payload sent inside JsonData. Items holds one swatch per group color or
        /// formatting rule, built in GetViewLegendData.
        /// </summary>
        public class ViewLegendData
        {
            public class ViewLegendItem
            {
                public string BubbleBackgroundColor;
                public string BubbleBorderColor;
                public string Text;
            }
            public bool Collapsed = false;
            public ViewLegendItem[] Items = new ViewLegendItem[] { };
        }

        /// <summary>
        /// The grouping ids below are the shared keys for FormattingRules.ByGroup, collapseFlags,
        /// m_Data.GroupUniqueId and JsonData.SelectedGroup. Renaming one would orphan rules and
        /// collapse state already stored under the old id.
        /// </summary>
        private const string SummaryGroupUniqueId = "SummaryGroup";
        private const string StatusGroupUniqueId = "StatusGroup";
        private MPPFile m_MppFile;
        /// <summary>
        /// Replaced by the file's own BubbleViewData in SetMppFile, so anything stored here before
        /// that call is discarded.
        /// </summary>
        private BubbleViewData m_Data;
        /// <summary>
        /// Null means the summary (ungrouped) view. Most branches below test for null instead of
        /// comparing ids.
        /// </summary>
        private AbstractGrouping m_Group; 
        public ViewData ViewData { get; private set; }
        /// <summary>
        /// Sent to the front end as PlayFirstView. It is true only for a file whose bubble data is
        /// still marked first-time, until AfterInitialize or a later SetMppFile clears it.
        /// </summary>
        private bool m_PlayFirstView = true;

        /// <summary>
        /// Filled by InitGroups in a fixed order. GetSupportedGroupsJson later rebuilds the risk,
        /// agile and resources entries and appends them at the end.
        /// </summary>
        private readonly List<AbstractGrouping> m_Groups = new List<AbstractGrouping>();
        private string m_GroupName = "";
        private readonly List<Task> m_Tasks = new List<Task>();
        /// <summary>
        /// Outer key is a grouping id and inner key a task UniqueID. SetCollapsed and DeleteBubble
        /// index the outer map directly, so the current grouping's entry must exist; SwitchToGroup
        /// and ShowOutlineLevel create it.
        /// </summary>
        private Dictionary<string, Dictionary<int, bool>> collapseFlags = new Dictionary<string, Dictionary<int, bool>>();

        const string CriticalGroupUniqueId = "CriticalGroup";
        const string ProgressGroupUniqueId = "ProgressGroup";
        const string MilestonesGroupUniqueId = "MilestonesGroup";
        const string RiskGroupUniqueId = "RiskGroup";
        const string BoardStatusGroupUniqueId = "BoardStatusGroup";
        const string ResourcesGroupUniqueId = "ResourcesGroup";

        /// <summary>
        /// Sets up the view descriptor and a placeholder BubbleViewData so the object is usable
        /// before any file is attached.
        /// </summary>
        public SBubbleView()
        {
            ViewData = new ViewData();

            ViewData.ItemsType = ClassType.TaskItem;
            ViewData.Name = "Bubble View";
            ViewData.EnglishName = "Bubble View";
            ViewData.ScreenType = MPPConstants.kBubbleView;
            
            m_Data = new BubbleViewData();
            m_Data.FormattingRules = new FormattingRules();
            m_Data.CollapsedFlags = new Dictionary<int, bool>();
        }

        /// <summary>
        /// Called once the front end has played its intro, so later JSON reports PlayFirstView as
        /// false.
        /// </summary>
        public void AfterInitialize()
        {
            m_PlayFirstView = false;
        }

        /// <summary>
        /// Creates the per-group rule list on first use and appends. Insertion order matters
        /// because GetTaskData lets the last matching rule win.
        /// </summary>
        private void AddGroupFormatRule(string groupUniqueId, FormatRule rule)
        {
            List<FormatRule> rules = null;
            if (!m_Data.FormattingRules.ByGroup.TryGetValue(groupUniqueId, out rules)) {
                rules = new List<FormatRule>();
                m_Data.FormattingRules.ByGroup.Add(groupUniqueId, rules);
            }
            rules.Add(rule);
        }

        /// <summary>
        /// Seeds the default color rules for each built-in grouping. It runs only on a file's first
        /// use, after m_Data has been replaced by the file's data, so the rules persist with the
        /// file. Rule values are localized strings looked up from the file's language table, so
        /// they match the localized field text of the tasks.
        /// </summary>
        private void InitDefaultGroupFormats() {
            AddGroupFormatRule(SummaryGroupUniqueId, new FormatRule() { BackgroundColor = "#ff0000", TextColor = "#ffffff", Field = 19, Test = FormatTestType.EqualText, Value1 = m_MppFile.Lang.ValueForKey("kBool_yes") });

            // The three indexes used below require GetDefaultRiskLevels to return at least three
            // levels.
            string[] defaultRiskLevels = m_MppFile.RiskManagement.GetDefaultRiskLevels();
            AddGroupFormatRule(RiskGroupUniqueId, new FormatRule() { Field = m_MppFile.RiskManagement.RiskFieldId, Test = FormatTestType.EqualText, Value1 = defaultRiskLevels[0], BackgroundColor = "#ffdd32", TextColor = "#000000" });
            AddGroupFormatRule(RiskGroupUniqueId, new FormatRule() { Field = m_MppFile.RiskManagement.RiskFieldId, Test = FormatTestType.EqualText, Value1 = defaultRiskLevels[1], BackgroundColor = "#ffa432", TextColor = "#000000" });
            AddGroupFormatRule(RiskGroupUniqueId, new FormatRule() { Field = m_MppFile.RiskManagement.RiskFieldId, Test = FormatTestType.EqualText, Value1 = defaultRiskLevels[2], BackgroundColor = "#c5303f", TextColor = "#FFFFFF" });

            AddGroupFormatRule(StatusGroupUniqueId, new FormatRule() { Field = 543, Test = FormatTestType.EqualText, Value1 = m_MppFile.Lang.ValueForKey("kTaskStatus_Complete"), BackgroundColor = "#31752f", TextColor = "#000000" });
            AddGroupFormatRule(StatusGroupUniqueId, new FormatRule() { Field = 543, Test = FormatTestType.EqualText, Value1 = m_MppFile.Lang.ValueForKey("kTaskStatus_OnSchedule"), BackgroundColor = "#53c750", TextColor = "#FFFFFF" });
            AddGroupFormatRule(StatusGroupUniqueId, new FormatRule() { Field = 543, Test = FormatTestType.EqualText, Value1 = m_MppFile.Lang.ValueForKey("kTaskStatus_Late"), BackgroundColor = "#c5303f", TextColor = "#FFFFFF" });
            AddGroupFormatRule(StatusGroupUniqueId, new FormatRule() { Field = 543, Test = FormatTestType.EqualText, Value1 = m_MppFile.Lang.ValueForKey("kTaskStatus_FutureTask"), BackgroundColor = "#0078d4", TextColor = "#FFFFFF" });

            AddGroupFormatRule(BoardStatusGroupUniqueId, new FormatRule() { Field = 1407, Test = FormatTestType.EqualText, Value1 = m_MppFile.Lang.ValueForKey("kAgileNotStarted"), BackgroundColor = "#f5bb00", TextColor = "#000000" });
            AddGroupFormatRule(BoardStatusGroupUniqueId, new FormatRule() { Field = 1407, Test = FormatTestType.EqualText, Value1 = m_MppFile.Lang.ValueForKey("kAgileBacklog"), BackgroundColor = "#f5bb00", TextColor = "#000000" });
            AddGroupFormatRule(BoardStatusGroupUniqueId, new FormatRule() { Field = 1407, Test = FormatTestType.EqualText, Value1 = m_MppFile.Lang.ValueForKey("kAgileNextUp"), BackgroundColor = "#0078d4", TextColor = "#FFFFFF" });
            AddGroupFormatRule(BoardStatusGroupUniqueId, new FormatRule() { Field = 1407, Test = FormatTestType.EqualText, Value1 = m_MppFile.Lang.ValueForKey("kAgileInProgress"), BackgroundColor = "#53c750", TextColor = "#FFFFFF" });
            AddGroupFormatRule(BoardStatusGroupUniqueId, new FormatRule() { Field = 1407, Test = FormatTestType.EqualText, Value1 = m_MppFile.Lang.ValueForKey("kAgileDone"), BackgroundColor = "#31752f", TextColor = "#000000" });

            AddGroupFormatRule(CriticalGroupUniqueId, new FormatRule() { Field = 19, Test = FormatTestType.EqualText, Value1 = m_MppFile.Lang.ValueForKey("kBool_yes"), BackgroundColor = "#c5303f", TextColor = "#FFFFFF" });
            AddGroupFormatRule(CriticalGroupUniqueId, new FormatRule() { Field = 19, Test = FormatTestType.EqualText, Value1 = m_MppFile.Lang.ValueForKey("kBool_no"), BackgroundColor = "#ec9f05", TextColor = "#000000" });

            // The three progress rules split the range into exactly 0, 1 to 99 (IsBetween with
            // Value1 and Value2), and exactly 100.
            AddGroupFormatRule(ProgressGroupUniqueId, new FormatRule() { Field = 32, Test = FormatTestType.EqualText, Value1 = "0", BackgroundColor = "#0078d4", TextColor = "#FFFFFF" });
            AddGroupFormatRule(ProgressGroupUniqueId, new FormatRule() { Field = 32, Test = FormatTestType.IsBetween, Value1 = "1", Value2 = "99", BackgroundColor = "#53c750", TextColor = "#FFFFFF" });
            AddGroupFormatRule(ProgressGroupUniqueId, new FormatRule() { Field = 32, Test = FormatTestType.EqualText, Value1 = "100", BackgroundColor = "#31752f", TextColor = "#000000", BorderColor = "#000000" });
        }

        /// <summary>
        /// Attaching the same file again is a no-op. Otherwise the view's settings, filter and
        /// grouping are taken from the file.
        /// </summary>
        public void SetMppFile(MPPFile mppFile)
        {
            if (m_MppFile == mppFile) {
                return;
            }
            m_MppFile = mppFile;
            // From here on, m_Data is the file's persisted bubble data, so formatting rules,
            // GroupUniqueId and IsFirstTime changes are written back to the file object.
            m_Data = m_MppFile.BubbleViewData;
            // Read before IsFirstTime is cleared further down. Otherwise a first-time file could
            // never report PlayFirstView as true.
            m_PlayFirstView = m_Data.IsFirstTime;
            ViewData.SetRel(mppFile);
            // Falls back to a filter named "All Tasks" by display name, then by English name, so a
            // saved filter that no longer exists reverts to the full list. If neither lookup
            // matches, filter stays null and the next line throws.
            string filterName = (String.IsNullOrEmpty(m_Data.FilterName)) ? "All Tasks" : m_Data.FilterName;
            Filter filter = (Filter)m_MppFile.Filters.FirstOrDefault(a => ((Filter)a).Name == filterName);
            if (filter == null) {
                filter = (Filter)m_MppFile.Filters.FirstOrDefault(a => ((Filter)a).EnglishName == "All Tasks");
            }
            ViewData.FilterName = filter.Name;
            ViewData.Filter = filter;
            // The view is never grouped at the ViewData level; the bubble groupings are applied
            // separately in RefreshTasksList. The file must contain a group flagged IsNoGroup.
            Velvario.MPPPCL.Mpp.Group group = (Velvario.MPPPCL.Mpp.Group)m_MppFile.Groups.FirstOrDefault(a => ((Velvario.MPPPCL.Mpp.Group)a).IsNoGroup == true);

            ViewData.GroupName = group.Name;
            ViewData.Group = group;

            // Groupings must exist before either branch below looks one up by id.
            InitGroups();
            ViewData.Fill(m_MppFile, "Bubble View");

            if (!m_Data.IsFirstTime) {
                m_PlayFirstView = false;
            }
            // First-time path: the status grouping is chosen, every summary bubble is collapsed
            // through ShowOutlineLevel(0), and default rules are seeded. ShowOutlineLevel also
            // creates the collapse-flag entry that SwitchToGroup would otherwise add.
            if (m_Data.IsFirstTime) {
                m_Data.IsFirstTime = false;
                
                m_GroupName = m_MppFile.Lang.ValueForKey("kBubbleView_Group_Summary");
                m_Group = m_Groups.FirstOrDefault(g => g.UniqueId == SBubbleView.StatusGroupUniqueId);
                if (m_Group == null) {
                    m_GroupName = m_MppFile.Lang.ValueForKey("kBubbleView_Group_Summary");
                    m_Data.GroupUniqueId = SummaryGroupUniqueId;
                }
                else {
                    m_Data.GroupUniqueId = m_Group.UniqueId;
                }
                RefreshTasksList();
                ShowOutlineLevel(0);

                InitDefaultGroupFormats();

                return;
            }

            // Restores the saved grouping. An id that no longer matches any grouping, such as one
            // left by older data, falls back to the summary view.
            var prevGroup = m_Groups.FirstOrDefault(g => g.UniqueId == m_Data.GroupUniqueId);
            if (prevGroup == null) {
                SwitchToGroup(SummaryGroupUniqueId);
            } else {
                SwitchToGroup(prevGroup.UniqueId);
            }
        }

        /// <summary>
        /// Rebuilds every grouping from the current file and resets the selection to summary.
        /// Callers must set m_Group again afterwards.
        /// </summary>
        private void InitGroups() {
            this.m_Groups.Clear();
            m_Group = null;

            AddStatusGrouping();
            AddRiskGrouping();
            AddAgileGrouping();
            AddCriticalGrouping();
            AddResourcesGrouping();
            AddProgressGrouping();
            AddMilestonesGrouping();
        }

        /// <summary>
        /// The id must be SummaryGroupUniqueId or the id of an existing grouping. Any other id
        /// leaves m_Group null and the assignment below throws. The task list is rebuilt for the
        /// new grouping, and collapse flags already recorded for that grouping are kept.
        /// </summary>
        public void SwitchToGroup(string groupUniqueId) 
        {
            var prevGroup = m_Groups.FirstOrDefault(g => g.UniqueId == groupUniqueId);
            m_GroupName = (prevGroup != null) ? prevGroup.Name : m_MppFile.Lang.ValueForKey("kBubbleView_Group_Summary");
            if (groupUniqueId == SummaryGroupUniqueId) {
                m_Group = null;
                m_Data.GroupUniqueId = SummaryGroupUniqueId;
            }
            else {
                m_Group = prevGroup;
                m_Data.GroupUniqueId = m_Group.UniqueId;
            }
            RefreshTasksList();

            if (!collapseFlags.ContainsKey(groupUniqueId)) {
                collapseFlags.Add(groupUniqueId, new Dictionary<int, bool>());
            }
        }

        /// <summary>
        /// Maps the null grouping to the summary id, so per-grouping dictionaries always get a
        /// non-null key.
        /// </summary>
        private string GetGroupUniqueId()
        {
            if (m_Group != null) {
                return m_Group.UniqueId;
            }
            return SummaryGroupUniqueId;
        }

        /// <summary>
        /// Any task without a recorded flag, or any grouping with no flag map at all, is treated as
        /// collapsed.
        /// </summary>
        private bool IsBubbleCollapsed(Task task)
        {
            Dictionary<int, bool> groupCollapseFlags = null;
            string groupUniqueId = GetGroupUniqueId();
            if (!collapseFlags.TryGetValue(groupUniqueId, out groupCollapseFlags)) {
                return true;
            }
            if (!groupCollapseFlags.ContainsKey(task.UniqueID)) {
                return true;
            }
            return groupCollapseFlags[task.UniqueID];
        }

        /// <summary>
        /// Recomputes collapse flags for the current grouping from scratch. Summary tasks above the
        /// given outline level are expanded, and those at or below it are collapsed. Example: with
        /// outlineLevel 2, a level-1 summary is expanded and a level-2 or level-3 summary is
        /// collapsed. With 0, every summary is collapsed. Only summary tasks receive an entry.
        /// </summary>
        public void ShowOutlineLevel(int outlineLevel)
        {
            Dictionary<int, bool> groupCollapseFlags = null;
            string groupUniqueId = GetGroupUniqueId();
            if (!collapseFlags.TryGetValue(groupUniqueId, out groupCollapseFlags)) {
                groupCollapseFlags = new Dictionary<int, bool>();
                collapseFlags.Add(groupUniqueId, groupCollapseFlags);
            }
            groupCollapseFlags.Clear();

            foreach (Task task in m_Tasks) {
                if (task.Summary == true) {
                    bool collapsed = true;
                    if (task.OutlineLevel < outlineLevel)
                        collapsed = false;
                    if (task.OutlineLevel >= outlineLevel)
                        collapsed = true;

                    if (!groupCollapseFlags.ContainsKey(task.UniqueID)) {
                        groupCollapseFlags.Add(task.UniqueID, collapsed);
                    } else {
                        groupCollapseFlags[task.UniqueID] = collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a new task at the end of the current visible tasks list.
        /// </summary>
        /// <returns></returns>
        public Task AddTask()
        {
            Task newTask = null;
            // With no visible tasks the new task goes at position 0; otherwise it is inserted
            // relative to the last visible task.
            var tasks = ViewData.GetVisibleTasks();
            if (tasks.Count == 0) {
                newTask = ViewData.InsertTask(0);
            } else {
                newTask = ViewData.InsertTask(tasks.Last());
            }

            // Fields 14 and 85 are written by id. Field 85 is the same field LinkBubbles sets to
            // the parent's level plus one and UnlinkBubble resets to "1".
            newTask.SetField(14, "<New Task>", true, false, null);
            newTask.SetField(85, "1", true, false, null);

            // The refill makes the inserted task appear in the view's task lists before it is
            // returned.
            ViewData.Fill(m_MppFile, "Bubble View");

            return newTask;
        }

        /// <summary>
        /// Moves the child in the visible list next to the parent's subtree. For a plain parent the
        /// anchor is the parent itself; for a summary parent it is its last child, so a summary
        /// parent must already have children. Field 85 is then set to the parent's level plus one.
        /// Example: a parent at outline level 2 gives "3".
        /// </summary>
        public bool LinkBubbles(int subtaskUniqueId, int parentTaskUniqueId)
        {
            Task child = m_MppFile.getTaskByUniqueID(subtaskUniqueId);
            Task parent = m_MppFile.getTaskByUniqueID(parentTaskUniqueId);

            var visibleTasks = ViewData.GetVisibleTasks();
            Task lastChild = null;
            if (!parent.Summary.Bool) {
                lastChild = parent;
            } else {
                lastChild = parent.ChildTasks.Last();
            }

            int srcIndex = visibleTasks.IndexOf(child);
            // The anchor is located by UniqueID rather than by reference, while the child is
            // located by reference.
            int dstIndex = visibleTasks.Select(t => t.UniqueID).ToList().IndexOf(lastChild.UniqueID);

            ViewData.MoveTask(srcIndex, dstIndex);

            child.SetField(85, (parent.OutlineLevel + 1).ToString(), true, false, null);
            ViewData.Fill(m_MppFile, "Bubble View");

            return false;
        }

        /// <summary>
        /// Writes "1" into the same field LinkBubbles sets, then refills the view.
        /// </summary>
        public void UnlinkBubble(int taskUniqueId)
        {
            Task task = m_MppFile.getTaskByUniqueID(taskUniqueId);
            task.SetField(85, "1", true, false, null);
            ViewData.Fill(m_MppFile, "Bubble View");
        }

        /// <summary>
        /// Drops the task's collapse flag under the current grouping before deleting the task, so
        /// no entry is kept for a task that no longer exists. The grouping's flag map must already
        /// exist, or the indexer throws.
        /// </summary>
        public void DeleteBubble(int taskUniqueId)
        {
            Task task = m_MppFile.getTaskByUniqueID(taskUniqueId);
            var groupCollapseFlags = collapseFlags[GetGroupUniqueId()];
            if (groupCollapseFlags.ContainsKey(task.UniqueID)) {
                groupCollapseFlags.Remove(task.UniqueID);
            }
            ViewData.DeleteTask(task);
            ViewData.Fill(m_MppFile, "Bubble View");
        }

        /// <summary>
        /// Upserts one flag under the current grouping. The grouping's entry must exist, as set up
        /// by SwitchToGroup or ShowOutlineLevel.
        /// </summary>
        public void SetCollapsed(int taskUniqueId, bool collapsed)
        {
            Dictionary<int, bool> groupCollapseFlags = collapseFlags[GetGroupUniqueId()];
            if (!groupCollapseFlags.ContainsKey(taskUniqueId)) {
                groupCollapseFlags.Add(taskUniqueId, collapsed);
            }
            else {
                groupCollapseFlags[taskUniqueId] = collapsed;
            }
        }

        /// <summary>
        /// Builds the legend from the bubbles already colored by GetJsonData. The summary view
        /// shows a single default swatch; a grouped view shows one swatch per colored group bubble.
        /// Group rules on the grouping field are skipped because the group bubbles already show
        /// those colors. Under the risk grouping, rules on the risk field are skipped as well.
        /// </summary>
        public ViewLegendData GetViewLegendData(BubbleData[] bubbles)
        {
            var legendItems = new List<ViewLegendData.ViewLegendItem>();

            bool isSummaryGrouping = m_Group == null;
            if (isSummaryGrouping) {
                var summaryItem = new ViewLegendData.ViewLegendItem() {
                    BubbleBackgroundColor = "#0078d4", 
                    BubbleBorderColor = null,
                    Text = m_MppFile.Lang.ValueForKey("kDefault")
                };
                legendItems.Add(summaryItem);
            }
            else {
                foreach (var grpBubble in bubbles.Where(b => b.IsGroup)) {
                    if (grpBubble.HasCustomColors) {
                        var grpItem = new ViewLegendData.ViewLegendItem() { 
                            BubbleBackgroundColor = grpBubble.CustomColors.Background, 
                            BubbleBorderColor = grpBubble.CustomColors.Background, 
                            Text = grpBubble.Name
                        };
                        legendItems.Add(grpItem);
                    }
                }
            }
            
            var groupUniqueId = (m_Group != null) ? m_Group.UniqueId : SummaryGroupUniqueId;
            List<FormatRule> groupRules = null;
            if (m_Data.FormattingRules.ByGroup.TryGetValue(groupUniqueId, out groupRules)) {
                foreach (var rule in groupRules) {
                    if (isSummaryGrouping ||
                        (rule.Field != m_Group.Field && (!m_Group.IsRiskGrouping || rule.Field != m_MppFile.RiskManagement.RiskFieldId))) {
                        legendItems.Add(new ViewLegendData.ViewLegendItem() {
                            BubbleBackgroundColor = rule.BackgroundColor,
                            BubbleBorderColor = null,
                            Text = rule.ToViewLegendText(m_MppFile)
                        });
                    }
                }
            }
            // General rules are listed in every grouping except that, under the risk grouping,
            // rules on the risk field are left out, matching GetFormatRules.
            foreach (var rule in m_Data.FormattingRules.General) {
                if (isSummaryGrouping ||
                    !m_Group.IsRiskGrouping || rule.Field != m_MppFile.RiskManagement.RiskFieldId) {
                    legendItems.Add(new ViewLegendData.ViewLegendItem() {
                        BubbleBackgroundColor = rule.BackgroundColor,
                        BubbleBorderColor = null,
                        Text = rule.ToViewLegendText(m_MppFile)
                    });
                }
            }

            return new ViewLegendData() {
                Collapsed = false,
                Items = legendItems.ToArray()
            };
        }

        /// <summary>
        /// Returns the rules in evaluation order. Group rules on the grouping field come first,
        /// then the other group rules, then the general rules (minus risk-field rules under the
        /// risk grouping). Because GetTaskData keeps the last match, later rules in this array
        /// override earlier ones.
        /// </summary>
        private FormatRule[] GetFormatRules()
        {
            var orderedRules = new LinkedList<FormatRule>();

            bool isSummaryGrouping = m_Group == null;
            var groupUniqueId = (m_Group == null) ? SummaryGroupUniqueId : m_Group.UniqueId;
            var groupFormatRules = (m_Data.FormattingRules.ByGroup.ContainsKey(groupUniqueId)) ? m_Data.FormattingRules.ByGroup[groupUniqueId] : null;
            if (groupFormatRules != null) {
                if (isSummaryGrouping) {
                    foreach (var rule in groupFormatRules) {
                        orderedRules.AddLast(rule);
                    }
                }
                else {
                    var rules1 = groupFormatRules.Where(rule => rule.Field == m_Group.Field);
                    var rules2 = groupFormatRules.Where(rule => rule.Field != m_Group.Field);
                    foreach (var rule in rules1) {
                        orderedRules.AddLast(rule);
                    }
                    foreach (var rule in rules2) {
                        orderedRules.AddLast(rule);
                    }
                }
            }
            foreach (var rule in m_Data.FormattingRules.General) {
                if (isSummaryGrouping ||
                    !m_Group.IsRiskGrouping || rule.Field != m_MppFile.RiskManagement.RiskFieldId) {
                    orderedRules.AddLast(rule);
                }
            }
            return orderedRules.ToArray();
        }

        /// <summary>
        /// Serialized per task for the front end. Group bubbles carry OrderingId; all other bubbles
        /// keep -1.
        /// </summary>
        public class BubbleData
        {
            public string BubbleId;
            public int TaskId;
            public int UniqueId;
            public string ParentBubbleId;
            public string Name;
            public string Start;
            public string Finish;
            public string Duration;
            public string ResourceNames;
            public string Cost;
            public float PercentComplete;
            public string PercentCompleteText;
            public bool IsSummary;
            public bool Collapsed;
            public bool Critical;
            public string Status;
            public bool AutoExpand;
            public float DurationInDays;
            /// <summary>
            /// Omitted from the JSON when null, since DefaultValueHandling.Ignore skips default
            /// values.
            /// </summary>
            [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
            public FormatRule FormatRule;
            public bool HasCustomColors;
            public BubbleColors CustomColors;
            public bool IsGroup;
            public int TotalNumberOfSubtasks;
            public string GroupName = string.Empty;
            public int OrderingId = -1;
        }

        /// <summary>
        /// The parameterless constructor supports object initializers and deserialization.
        /// </summary>
        public class BubbleColors
        {
            public string Background;
            public string Text;
            public BubbleColors() {
            }
            public BubbleColors(string background, string text) {
                Background = background;
                Text = text;
            }
        }

        /// <summary>
        /// Returns 0 for non-summary tasks. Otherwise it counts every direct child once, whether or
        /// not that child is itself a summary.
        /// </summary>
        private int GetSubtasksCount(Task task)
        {
            if (!task.Summary.Bool) {
                return 0;
            }
            var count = 0;
            foreach (var ct in task.ChildTasks) {
                var childTask = (Task)ct;
                if (childTask.Summary == true) {
                    count += 1;
                } else {
                    count += 1;
                }
            }
            return count;
        }

        /// <summary>
        /// Fallback colors for group bubbles that no rule colored. The entries are shared
        /// instances, so every bubble picking the same index references the same object.
        /// </summary>
        private static BubbleColors[] ColorsPool = new BubbleColors[]{
            new BubbleColors("#0078d4", "#FFFFFF"),
            new BubbleColors("#ffdd32", "#000000"),
            new BubbleColors("#f5bb00", "#000000"),
            new BubbleColors("#ec9f05", "#000000"),
            new BubbleColors("#bbdef0", "#000000"),
            new BubbleColors("#00c3d4", "#FFFFFF"),
            new BubbleColors("#7fb7be", "#FFFFFF"),
            new BubbleColors("#2d728f", "#FFFFFF"),
            new BubbleColors("#9dbbae", "#000000"),
            new BubbleColors("#70ae6e", "#FFFFFF"),
            new BubbleColors("#06a77d", "#FFFFFF"),
            new BubbleColors("#297373", "#FFFFFF"),
            new BubbleColors("#d5d6aa", "#000000"),
            new BubbleColors("#8ea604", "#FFFFFF"),
            new BubbleColors("#9d69a3", "#FFFFFF"),
            new BubbleColors("#8f2d56", "#FFFFFF"),
        };

        /// <summary>
        /// Converts one task into its bubble. Duration comes from the task calendar, every
        /// applicable format rule is evaluated in order, and collapse state is looked up under the
        /// current grouping.
        /// </summary>
        public BubbleData GetTaskData(Task task)
        {
            float duration = 0;
            var cal = task.GetCalendar();
            // The && binds tighter than ||, so summaries with a non-negative UniqueID and all
            // group tasks use Start/Finish, and every other task uses the scheduled dates.
            if (task.Summary.Bool == true && task.UniqueID >= 0 || task.IsGroup) {
                duration = (float)cal.getDurationInMinutes((DateTime)task.Start, (DateTime)task.Finish).Duration;
            }
            else {
                duration = (float)cal.getDurationInMinutes((DateTime)task.ScheduledStart, (DateTime)task.ScheduledFinish).Duration;
            }

            BubbleColors colors = null;
            bool isSummaryGrouping = (m_Group == null);
            bool isRiskGrouping = !isSummaryGrouping && m_Group.IsRiskGrouping;
            int groupingField = (isSummaryGrouping) ? -1 : m_Group.Field;
            // There is no break, so each matching rule overwrites colors and the last match in
            // GetFormatRules order wins.
            foreach (var rule in GetFormatRules()) {
                bool applyRule = true;
                // In a grouped view, group bubbles take color only from rules on the grouping
                // field.
                if (!isSummaryGrouping && task.IsGroup && rule.Field != groupingField) {
                    applyRule = false;
                }
                if (applyRule) {
                    // Under the risk grouping, when both the grouping field and the rule field are
                    // -1, a group bubble is matched by comparing its name with the rule's Value1
                    // instead of by evaluating the rule.
                    if (isRiskGrouping && groupingField == -1 && rule.Field == -1 && task.IsGroup) {
                        if (task.Name == rule.Value1) {
                            colors = new BubbleColors() { Background = rule.BackgroundColor, Text = rule.TextColor };
                        }
                    }
                    else if (rule.Field != -1 && rule.Matches(task)) {
                        colors = new BubbleColors() { Background = rule.BackgroundColor, Text = rule.TextColor };
                    }
                }
            }

            // Under the summary grouping every bubble ends up colored. Root tasks (no parent, or a
            // parent with UniqueID 0) get the default here, and the next block gives the same
            // default to the rest. In grouped views unmatched bubbles stay uncolored until
            // GetJsonData assigns pool colors to group bubbles.
            if (isSummaryGrouping && colors == null) {
                if (task.ParentTask == null || task.ParentTask.UniqueID == 0) {
                    colors = new BubbleColors() { Background = "#0078d4", Text = "#FFFFFF" };
                }
            }

            if (isSummaryGrouping && colors == null) {
                colors = new BubbleColors() { Background = "#0078d4", Text = "#FFFFFF" };
            }

            var name = task.Name;
            bool collapsed = IsBubbleCollapsed(task);
            var data = new BubbleData() {
                BubbleId = task.GUID.ToString(),
                TaskId = task.ID,
                UniqueId = task.UniqueID,
                ParentBubbleId = (GetParentTask(task) == null) ? "no-parent" : GetParentTask(task).GUID.ToString(),
                Name = task.Name.Trim(),
                Start = task.Start.ToString(),
                Finish = task.Finish.ToString(),
                Duration = task.Duration.ToString(),
                ResourceNames = task.ResourceNames.ToString(),
                Cost = task.Cost.ToString(),
                PercentComplete = (float)task.PercentComplete.Percent,
                PercentCompleteText = task.PercentComplete.ToString(),
                IsSummary = task.Summary.Bool,
                Collapsed = collapsed,
                Critical = task.Critical.Bool,
                Status = task.Status.ToString(),
                DurationInDays = duration,
                AutoExpand = false,
                HasCustomColors = colors != null,
                CustomColors = colors,
                IsGroup = task.IsGroup,
                GroupName = name,
                TotalNumberOfSubtasks = GetSubtasksCount(task)
            };

            return data;
        }

        /// <summary>
        /// Four status groups. Each predicate tests one status type, and its OnCreateGroupTask
        /// gives the task that same status type, so a task prepared by the callback satisfies the
        /// group's own predicate.
        /// </summary>
        private void AddStatusGrouping()
        {
            var statusGrouping = new Grouping.Grouping(StatusGroupUniqueId, 0, m_MppFile.Lang.ValueForKey("kBubbleView_Group_Status"), 543);

            statusGrouping.AddGroup(new Grouping.Group() {
                Name = m_MppFile.Lang.ValueForKey("kTaskStatus_Late"),
                Predicate = (task) => { return task.Status.StatusType == MPPStatusTypeEnum.Late; },
                OnCreateGroupTask = (task) => {
                    task.Status = new MPPStatus(m_MppFile) { StatusType = MPPStatusTypeEnum.Late };
                }
            });
            statusGrouping.AddGroup(new Grouping.Group() {
                Name = m_MppFile.Lang.ValueForKey("kTaskStatus_OnSchedule"),
                Predicate = (task) => { return task.Status.StatusType == MPPStatusTypeEnum.OnSchedule; },
                OnCreateGroupTask = (task) => {
                    task.Status = new MPPStatus(m_MppFile) { StatusType = MPPStatusTypeEnum.OnSchedule };
                }
            });
            statusGrouping.AddGroup(new Grouping.Group() {
                Name = m_MppFile.Lang.ValueForKey("kTaskStatus_Complete"),
                Predicate = (task) => { return task.Status.StatusType == MPPStatusTypeEnum.Complete; },
                OnCreateGroupTask = (task) => {
                    task.Status = new MPPStatus(m_MppFile) { StatusType = MPPStatusTypeEnum.Complete };
                }
            });
            statusGrouping.AddGroup(new Grouping.Group() {
                Name = m_MppFile.Lang.ValueForKey("kTaskStatus_FutureTask"),
                Predicate = (task) => { return task.Status.StatusType == MPPStatusTypeEnum.FutureTask; },
                OnCreateGroupTask = (task) => {
                    task.Status = new MPPStatus(m_MppFile) { StatusType = MPPStatusTypeEnum.FutureTask };
                }
            });

            m_Groups.Add(statusGrouping);
        }

        AbstractGrouping m_RiskGrouping = null;
        /// <summary>
        /// A previous risk grouping instance is removed first, so calling this again from
        /// GetSupportedGroupsJson does not duplicate it in m_Groups.
        /// </summary>
        private void AddRiskGrouping()
        {
            if (m_RiskGrouping != null) {
                m_Groups.Remove(m_RiskGrouping);
            }
            m_RiskGrouping = new Grouping.Grouping(RiskGroupUniqueId, 0, m_MppFile.Lang.ValueForKey("kBubbleView_Group_Risk"), m_MppFile.RiskManagement.RiskFieldId);
            m_RiskGrouping.IsRiskGrouping = true;
            if (m_MppFile.RiskManagement.Enabled) {
                // Get the lookup table associated with this column
                var lookupTable = m_MppFile.Outline_Code.LookupTables[(Int32)(188743680 | (m_MppFile.RiskManagement.RiskFieldId & 65535))];

                // Populate each risk based on its groups found in TOC
                for (var i = 0; i < lookupTable.Count; i++) {
                    // Declared inside the loop, so each predicate and callback captures its own
                    // level name rather than the last one.
                    var riskLevelName = (String)lookupTable[i].Value;
                    m_RiskGrouping.AddGroup(new Grouping.Group() {
                        Name = riskLevelName,
                        Predicate = (task) => { return task.GetTaskFieldText(m_MppFile.RiskManagement.RiskFieldId, 0, m_MppFile.Lang) == riskLevelName; },
                        OnCreateGroupTask = (task) => {
                            task.SetField(m_MppFile.RiskManagement.RiskFieldId, riskLevelName, true, false);
                        }
                    });
                }
            } else {
                // With risk management disabled, the default levels still appear as groups, but
                // their predicate is always false, so no task falls into them, and they set no
                // OnCreateGroupTask.
                var defaultRiskLevels = m_MppFile.RiskManagement.GetDefaultRiskLevels();
                foreach (var riskLevelName in defaultRiskLevels) {
                    m_RiskGrouping.AddGroup(new Grouping.Group() {
                        Name = riskLevelName,
                        Predicate = (task) => { return false; }
                    });
                }
            }
            m_Groups.Add(m_RiskGrouping);
        }

        AbstractGrouping m_AgileGrouping = null;
        /// <summary>
        /// One group per board column, matched by reference equality on the task's BoardStatus.
        /// Removing the old instance first keeps rebuilds from duplicating it.
        /// </summary>
        private void AddAgileGrouping()
        {
            if (m_AgileGrouping != null) {
                m_Groups.Remove(m_AgileGrouping);
            }
            m_AgileGrouping = new Grouping.Grouping(BoardStatusGroupUniqueId, 0, m_MppFile.Lang.ValueForKey("kBubbleView_Group_Agile"), 1407);
            for (int i = 0; i < m_MppFile.BoardColumns.Count; i++) {
                // Loop-local, so each lambda keeps its own column.
                BoardColumn boardColumn = m_MppFile.BoardColumns[i];
                m_AgileGrouping.AddGroup(new Grouping.Group() {
                    Name = boardColumn.Title,
                    Predicate = (task) => { return task.BoardStatus == boardColumn; },
                    OnCreateGroupTask = (task) => {
                        task.BoardStatus = boardColumn;
                    }
                });
            }

            m_Groups.Add(m_AgileGrouping);
        }

        /// <summary>
        /// The two predicates are complements, so each task satisfies exactly one of them.
        /// </summary>
        private void AddCriticalGrouping()
        {
            var criticalGrouping = new Grouping.Grouping(CriticalGroupUniqueId, 0, m_MppFile.Lang.ValueForKey("kBubbleView_Group_Critical"), 19);

            criticalGrouping.AddGroup(new Grouping.Group() {
                Name = m_MppFile.Lang.ValueForKey("kBubbleView_Critical_Critical"),
                Predicate = (task) => { return (Boolean)task.Critical; },
                OnCreateGroupTask = (task) => { task.Critical.Bool = true; }
            });
            criticalGrouping.AddGroup(new Grouping.Group() {
                Name = m_MppFile.Lang.ValueForKey("kBubbleView_Critical_NonCritical"),
                Predicate = (task) => { return !(Boolean)task.Critical; },
                OnCreateGroupTask = (task) => { task.Critical.Bool = false; }
            });

            m_Groups.Add(criticalGrouping);
        }

        AbstractGrouping m_ResourcesGrouping = null;
        /// <summary>
        /// The unassigned group must be added first, because GetJsonData treats the first group
        /// bubble of this grouping as the unassigned one.
        /// </summary>
        private void AddResourcesGrouping()
        {
            if (m_ResourcesGrouping != null) {
                m_Groups.Remove(m_ResourcesGrouping);
            }
            m_ResourcesGrouping = new ResourcesGrouping(ResourcesGroupUniqueId, 0, m_MppFile.Lang.ValueForKey("kBubbleView_Group_Resources"), 49);
            m_ResourcesGrouping.AddGroup(new Grouping.Group() {
                Name = m_MppFile.Lang.ValueForKey("kBubbleView_Resources_Unassigned"),
                Predicate = (task) => { return (String)task.ResourceNames == "" && !(Boolean)task.Summary; },
            });
            foreach (Resource resource in m_MppFile.GetAllResources()) {
                var assigns = resource.ResourceAssignments.ToList().Cast<ResourceAssignment>();
                // Totals are computed once when the grouping is built and captured by the
                // callback. Missing work values count as 0, and DefaultIfEmpty makes a resource
                // with no assignments sum to 0.
                double totalWork = assigns.Select(ra => ra.Work?.Span().TotalMilliseconds ?? 0).DefaultIfEmpty(0).Sum();
                double totalActualWork = assigns.Select(ra => ra.ActualWork?.Span().TotalMilliseconds ?? 0).DefaultIfEmpty(0).Sum();
                m_ResourcesGrouping.AddGroup(new Grouping.Group() {
                    Name = resource.Name,
                    Predicate = (task) => { return task.ResourceAssignments.Cast<ResourceAssignment>().Any(ra => ra.Resource == resource || ra.Resource?.UniqueID == resource?.UniqueID); },
                    OnCreateGroupTask = (task) => {
                        task.Start = resource.Start;
                        task.Finish = resource.Finish;
                        // The percentage is actual work over planned work. Example: 4 hours actual
                        // of 10 planned gives 40. Zero planned work gives 0, avoiding a division
                        // by zero.
                        task.PercentComplete = new MPPPercent(m_MppFile, totalWork > 0 ? totalActualWork / totalWork * 100 : 0);
                        task.Cost = new MPPCost(m_MppFile, assigns.Select(ra => ra.Cost?.Cost ?? decimal.Zero).DefaultIfEmpty(decimal.Zero).Sum());
                    }
                });
            }
            m_Groups.Add(m_ResourcesGrouping);
        }

        /// <summary>
        /// The three predicates split tasks by percent complete: exactly zero, above zero but not
        /// completed, and completed. OnInitEmptyGroupTask seeds the in-progress and finished group
        /// tasks with 1% and 100% so they fall inside their own ranges.
        /// </summary>
        private void AddProgressGrouping()
        {
            var grouping = new Grouping.Grouping(ProgressGroupUniqueId, 0, m_MppFile.Lang.ValueForKey("kBubbleView_Group_Progress"), 32);

            grouping.AddGroup(new Grouping.Group() {
                Name = m_MppFile.Lang.ValueForKey("TASK_NOT_STARTED") + " (0%)",
                Predicate = (task) => { 
                    return task.PercentComplete.Percent == decimal.Zero;
                },
                OnCreateGroupTask = (task) => { 
                    task.PercentComplete = new MPPPercent(m_MppFile, 0);
                }
            });
            grouping.AddGroup(new Grouping.Group() {
                Name = m_MppFile.Lang.ValueForKey("TASK_IN_PROGRESS") + " (1-99%)",
                Predicate = (task) => { 
                    return task.PercentComplete.Percent > decimal.Zero && !task.PercentComplete.IsCompleted;
                },
                OnCreateGroupTask = (task) => {
                    task.PercentComplete = new MPPPercent(m_MppFile, "1%");
                },
                OnInitEmptyGroupTask = (task) =>
                {
                    task.PercentComplete = new MPPPercent(m_MppFile, "1%");
                }
            });
            grouping.AddGroup(new Grouping.Group() {
                Name = m_MppFile.Lang.ValueForKey("TASK_FINISHED") + " (100%)",
                Predicate = (task) => { 
                    return task.PercentComplete.IsCompleted;
                },
                OnCreateGroupTask = (task) => {
                    task.PercentComplete = new MPPPercent(m_MppFile, "100%");
                },
                OnInitEmptyGroupTask = (task) =>
                {
                    task.PercentComplete = new MPPPercent(m_MppFile, "100%");
                }
            });

            m_Groups.Add(grouping);
        }

        private void AddMilestonesGrouping()
        {
            // A single group that holds only milestones. Tasks that are not milestones match no
            // group in this grouping.
            var grouping = new Grouping.Grouping(MilestonesGroupUniqueId, 0, m_MppFile.Lang.ValueForKey("kBubbleView_Group_Milestones"), 24);

            grouping.AddGroup(new Grouping.Group() {
                Name = m_MppFile.Lang.ValueForKey("kBubbleView_Milestones_AllMilestones"),
                Predicate = (task) => { return (Boolean)task.Milestone; },
                OnCreateGroupTask = (task) => { 
                    task.Milestone = new MPPBool(m_MppFile, true);
                },
                OnInitEmptyGroupTask = null
            });

            m_Groups.Add(grouping);
        }

        /// <summary>
        /// Fill runs first so the sorted and filtered list reflects the current file. Only active,
        /// non-null tasks are kept, and the selected grouping, if any, transforms the list. An
        /// empty result is replaced by the project task, so the view always has at least one
        /// bubble.
        /// </summary>
        private void RefreshTasksList()
        {
            ViewData.Fill(m_MppFile, "Bubble View");

            List<Task> tasks = ViewData.m_allTasksViewsSortFilter.ToList().Cast<Task>().Where(task => task.IsActive == true && task.IsNull == false).ToList();
            if (m_Group != null) {
                tasks = m_Group.PerformGrouping(m_MppFile, tasks);
            }
            m_Tasks.Clear();
            m_Tasks.AddRange(tasks);
            if (m_Tasks.Count == 0) {
                m_Tasks.Add(m_MppFile.ProjectTask);
            }
        }

        public class GroupInfo
        {
            public int Id;
            public string UniqueId;
            public string DisplayName;
            public bool Selected;
        }

        /// <summary>
        /// Builds a "parent,uniqueId,name" key, with "-" in place of the parent id for root tasks.
        /// </summary>
        private static string GetBubbleIdentifier(Task task)
        {
            var parentUniqueId = "-";
            Task parent = GetParentTask(task);
            if (parent != null) {
                parentUniqueId = parent.UniqueID.ToString();
            }
            return string.Format("{0},{1},{2}", parentUniqueId, task.UniqueID, task.Name);
        }

        /// <summary>
        /// Top-level JSON payload for the front end. FormattingRules is embedded as an already
        /// serialized string, not as an object.
        /// </summary>
        public class JsonData
        {
            public bool IsEditable;
            public string FormattingRules;
            public float ProjectTotalDuration;
            public BubbleData[] Tasks;
            public bool ShowCriticalPath;
            public bool PlayFirstView;
            public bool AlignRootBubbles;
            /// <summary>
            /// The default equals SummaryGroupUniqueId.
            /// </summary>
            public string SelectedGroup = "SummaryGroup";
            public ViewLegendData ViewLegend = new ViewLegendData();
        }

        /// <summary>
        /// Produces the full view payload. Bubbles are built first, then group bubbles get fallback
        /// colors and an ordering, and the legend is built last so it sees those colors.
        /// </summary>
        public string GetJsonData()
        {
            try {
                RefreshTasksList();

                var taskDataArray = m_Tasks.Select(task => GetTaskData(task)).ToArray();

                var groupBubbles = m_Tasks.Where(t => t.IsGroup);
                var formattedGroupBubbles = taskDataArray.Where(b => b.IsGroup);
                // Uncolored group bubbles take pool entry i*3 mod 16. Example: indexes 0, 1, 5 and
                // 6 give entries 0, 3, 15 and 2. Because 3 and 16 share no factor, the first 16
                // group bubbles all get distinct entries.
                for (var i = 0; i < formattedGroupBubbles.Count(); i++) {
                    var bubble = formattedGroupBubbles.ElementAt(i);
                    if (bubble.CustomColors == null) {
                        bubble.CustomColors = ColorsPool[i * 3 % ColorsPool.Length];
                        bubble.HasCustomColors = true;
                    }
                }               
                // Groups with more direct child bubbles come first, and ties go to the higher
                // UniqueId. Example: A (5 children, id 7), B (5 children, id 3) and C (2 children)
                // get OrderingId 0, 1 and 2. The query is lazy, but it yields the same BubbleData
                // instances, so the assignments stick.
                var orderedGroupsData = formattedGroupBubbles.OrderByDescending(b => taskDataArray.Count(t => t.ParentBubbleId == b.BubbleId)).ThenByDescending(b => b.UniqueId);
                for (int i = 0; i < orderedGroupsData.Count(); ++i) {
                    orderedGroupsData.ElementAt(i).OrderingId = i;
                }

                if (m_Group is ResourcesGrouping) {
                    // Relies on the unassigned group being the first group bubble. If there are no
                    // group bubbles, ElementAt throws and the method returns an empty string.
                    var unassigned = formattedGroupBubbles.ElementAt(0);
                    // expand all subtasks by default
                    var hasSubtasks = taskDataArray.Any(t => t.ParentBubbleId == unassigned.BubbleId);
                    // Any recorded flag for the unassigned bubble, whatever its value, stops the
                    // automatic expansion below, so a user's explicit choice is kept.
                    var unassignedIsCollapsed = collapseFlags[GetGroupUniqueId()].ContainsKey(unassigned.UniqueId);
                    if (hasSubtasks && !unassignedIsCollapsed) {
                        unassigned.Collapsed = false;
                    }
                }
                
                // Root alignment is requested only in a grouped view with fewer than 10 group
                // bubbles, all of them collapsed.
                bool alignRootBubbles = (m_Group != null && groupBubbles.Count() < 10 && groupBubbles.All(t => IsBubbleCollapsed(t)));

                // The project total duration is measured on the task with ID 0 using that task's
                // calendar.
                var project = m_MppFile.getTaskByID(0);
                var cal = project.GetCalendar();
                var data = new JsonData() {
                    ProjectTotalDuration = (float)cal.getDurationInMinutes((DateTime)project.ScheduledStart, (DateTime)project.ScheduledFinish).Duration,
                    Tasks = taskDataArray,
                    SelectedGroup = GetGroupUniqueId(),
                    PlayFirstView = m_PlayFirstView,
                    AlignRootBubbles = alignRootBubbles,
                    FormattingRules = GetFormattingRulesJson(),
                    ViewLegend = GetViewLegendData(taskDataArray),
                };
                return JsonConvert.SerializeObject(data);
            }
            catch (Exception) {
            }
            return "";
        }

        /// <summary>
        /// Lists the summary entry first, then every grouping, marking the one matching the current
        /// selection. The risk, agile and resources groupings are rebuilt first so they reflect the
        /// file's current risk levels, board columns and resources; this moves them to the end of
        /// m_Groups.
        /// </summary>
        public string GetSupportedGroupsJson()
        {
            var groups = new LinkedList<GroupInfo>();
            groups.AddLast(new GroupInfo() {
                Id = 0,
                UniqueId = SummaryGroupUniqueId,
                DisplayName = m_MppFile.Lang.ValueForKey("kBubbleView_Group_Summary"),
                Selected = this.m_Group == null
            });
            AddRiskGrouping();
            AddAgileGrouping();
            AddResourcesGrouping();
            foreach (var grp in m_Groups) {
                var isSelected = ((m_Group == null ? SummaryGroupUniqueId : m_Group.UniqueId) == grp.UniqueId);
                groups.AddLast(new GroupInfo() {
                    Id = grp.Id,
                    UniqueId = grp.UniqueId,
                    DisplayName = grp.Name,
                    Selected = isSelected
                });
            }
            return JsonConvert.SerializeObject(groups);
        }

        /// <summary>
        /// Maps display names to column ids, sorted by name. A custom column is listed twice, once
        /// as "custom ( name ) " and once as "name ( custom )". A duplicate key makes
        /// Dictionary.Add throw, and the catch skips that column, keeping whatever was already
        /// added for it.
        /// </summary>
        public string GetColumnsJson()
        {
            var columns = new Dictionary<string, ColumnTitle>();
                        
            foreach (var col in m_MppFile.ColumnsTask) {
                try {
                    var ct = col.Value;
                    if (ct.HasCustom) {
                        columns.Add(ct.CustomName + " ( " + ct.Name + " ) ", ct);
                        columns.Add(ct.Name + " ( " + ct.CustomName + " )", ct);
                    } else {
                        columns.Add(ct.Name, ct);
                    }
                } catch (Exception) { 
                }
            }
            
            return JsonConvert.SerializeObject(columns.Select(c => new { Id = c.Value.ID, Name = c.Key })
                .OrderBy(c => c.Name));
        }

        /// <summary>
        /// Parent as recorded under the "Bubble View" key. It is null when that entry is not a
        /// Task.
        /// </summary>
        private static Task GetParentTask(Task task)
        {
            return task.ParentItem["Bubble View"] as Task;
        }

        /// <summary>
        /// Non-summary tasks have no subtasks. Group tasks (GroupBySummary) find theirs by scanning
        /// the view's list for tasks whose bubble-view parent is this task. Other summaries use
        /// ChildTasks.
        /// </summary>
        private Task[] GetSubTasks(Task task, List<Task> allTasks)
        {
            if (!task.Summary.Bool) {
                return new Task[] { };
            }

            bool isGroup = task.GroupBySummary?.Bool ?? false;
            if (isGroup) {
                return ViewData.m_allTasksViewsSortFilter.ToList().Cast<Task>().Where(t => t != task && t.ParentItem["Bubble View"] == task).ToArray();
            }
            return task.ChildTasks.ToArray();
        }

        /// <summary>
        /// Accepts the shape produced by GetFormattingRulesJson. The general rules are replaced
        /// wholesale, and only the current grouping's list is replaced, so rules stored for other
        /// groupings are kept.
        /// </summary>
        public void SetFormattingRules(string formattingRulesJson)
        {
            var rulesJson = JsonConvert.DeserializeObject<FormattingRuleJson>(formattingRulesJson);

            this.m_Data.FormattingRules.General.Clear();
            this.m_Data.FormattingRules.General.AddRange(rulesJson.General);

            var groupUniqueId = (m_Group == null) ? SummaryGroupUniqueId : m_Group.UniqueId;
            List<FormatRule> groupRules = null;
            if (!this.m_Data.FormattingRules.ByGroup.TryGetValue(groupUniqueId, out groupRules)) {
                groupRules = new List<FormatRule>();
                this.m_Data.FormattingRules.ByGroup.Add(groupUniqueId, groupRules);
            }
            groupRules.Clear();
            groupRules.AddRange(rulesJson.ByGroup);
        }

        public class FormattingRuleJson
        {
            public FormatRule[] General;
            public FormatRule[] ByGroup;
        }

        /// <summary>
        /// Returns the general rules plus only the current grouping's rules, with an empty array
        /// when that grouping has none.
        /// </summary>
        public string GetFormattingRulesJson()
        {
            var groupUniqueId = (m_Group == null) ? SummaryGroupUniqueId : m_Group.UniqueId;
            var ruleGeneral = m_Data.FormattingRules.General.ToArray();
            var ruleByGroup = (m_Data.FormattingRules.ByGroup.ContainsKey(groupUniqueId)) ? m_Data.FormattingRules.ByGroup[groupUniqueId].ToArray() : new FormatRule[] { };
            return JsonConvert.SerializeObject(new FormattingRuleJson() { General = ruleGeneral, ByGroup = ruleByGroup });
        }

        /// <summary>
        /// Clearing the current grouping's flags makes IsBubbleCollapsed report every bubble as
        /// collapsed again. Other groupings keep their flags.
        /// </summary>
        public void Reset() {
            var groupUniqueId = GetGroupUniqueId();
            if (collapseFlags.ContainsKey(groupUniqueId)) {
                collapseFlags[groupUniqueId].Clear();
            }
        }

        public KeyValuePair<string, string>[] GetLangStrings()
        {
            return m_MppFile.Lang.GetBubbleViewStringKeys();
        }
    }
}
