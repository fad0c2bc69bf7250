// Stand-in for the maker's project-file library Velvario.MPPPCL: what a task keeps for the Gantt chart (bar metrics, link colours, progress line points, splits).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>The task fields a bar style's bar may start at.</summary>
    public enum BarFromTo
    {
        Bar_Start = 35
    }

    /// <summary>
    /// Where a task's bars are measured from, and per view whether the bar its links attach to has a start shape,
    /// a middle and an end shape (1 or 0).
    /// </summary>
    public class TaskMetrics
    {
        /// <summary>Days from the bars' origin (midnight of the start day) to the start.</summary>
        public double Start;
        public Dictionary<string, int> ShapeStart = new Dictionary<string, int>(), ShapeMiddle = new Dictionary<string, int>(), ShapeFinish = new Dictionary<string, int>();
    }

    /// <summary>A task's place on the progress lines: the rows it covers and the point its bar's progress starts at.</summary>
    public class ProgressLineStart
    {
        Task mTask;
        public bool TaskVisible;
        public float Top, Bottom;
        public MPPPointF Middle;

        public ProgressLineStart(Task task)
        {
            mTask = task;
        }

        public MPPDate Start(ProgressLinesRelationTo.ValueEnum relation)
        {
            return relation == ProgressLinesRelationTo.ValueEnum.BASELINE && mTask.BaselineStart != null ? mTask.BaselineStart : new MPPDate(mTask.ParentFile, mTask.Start);
        }

        public MPPDate Finish(ProgressLinesRelationTo.ValueEnum relation)
        {
            return relation == ProgressLinesRelationTo.ValueEnum.BASELINE && mTask.BaselineFinish != null ? mTask.BaselineFinish : new MPPDate(mTask.ParentFile, mTask.Finish);
        }

        /// <summary>Days from midnight of the start day to the start; NaN without such a start.</summary>
        public double MetricStart(ProgressLinesRelationTo.ValueEnum relation)
        {
            if (relation == ProgressLinesRelationTo.ValueEnum.BASELINE && !mTask.HasBaseline)
                return double.NaN;
            return Start(relation).Date.TimeOfDay.TotalDays;
        }
    }

    public partial class Task
    {
        TaskMetrics mMetrics;
        ProgressLineStart mProgressLineStart;

        public TaskMetrics Metrics
        {
            get
            {
                if (mMetrics == null)
                    mMetrics = new TaskMetrics();
                mMetrics.Start = Start.Date.TimeOfDay.TotalDays;
                return mMetrics;
            }
        }

        public ProgressLineStart ProgressLineStart
        {
            get { return mProgressLineStart ?? (mProgressLineStart = new ProgressLineStart(this)); }
        }

        /// <summary>The gaps the task's work is split by, in time order.</summary>
        public List<MPXTaskSplit> Splits
        {
            get { return ParentFile.TaskSplits.Where(s => s.TaskId == UniqueID).OrderBy(s => s.Start).ToList(); }
        }

        /// <summary>The date of a bar style's From/To field; 32 (% complete) is the date the work is complete through.</summary>
        DateTime? BarDate(int field, bool showDeadline)
        {
            switch ((kMPP_Field)field)
            {
                case kMPP_Field.Start: return Start;
                case kMPP_Field.Finish: return Finish;
                case kMPP_Field.PercentComplete:
                    if (PercentComplete.Percent <= 0)
                        return null;
                    MPXCalendar cal = GetCalendar();
                    return PercentComplete.Percent >= 100 ? Finish : cal.AddWork(Start, cal.GetWork(Start, Finish) * (double)PercentComplete.Percent / 100);
                case kMPP_Field.ActualStart: return ActualStart == null ? (DateTime?)null : ActualStart.Date;
                case kMPP_Field.ActualFinish: return ActualFinish == null ? (DateTime?)null : ActualFinish.Date;
                case kMPP_Field.BaselineStart: return BaselineStart == null ? (DateTime?)null : BaselineStart.Date;
                case kMPP_Field.BaselineFinish: return BaselineFinish == null ? (DateTime?)null : BaselineFinish.Date;
                case kMPP_Field.Deadline: return Deadline == null || !showDeadline ? (DateTime?)null : Deadline.Date;
                case kMPP_Field.ConstraintDate: return ConstraintDate == DateTime.MinValue ? (DateTime?)null : ConstraintDate;
            }
            return null;
        }

        /// <summary>
        /// The x of a bar's ends, from its style's From and To fields: days from the bars' origin (see Metrics) times the width of a day.
        /// </summary>
        /// <returns>false when the task has no such dates (the bar is not drawn).</returns>
        public static bool SetDrawStartFinish(Task task, ref double mLeft, ref double mRight, int from, int to, float width, bool showDeadline)
        {
            DateTime? f = task.BarDate(from, showDeadline), t = task.BarDate(to, showDeadline);
            if (task.IsNull || f == null || t == null)
                return false;
            DateTime origin = task.Start.Date.Date;
            mLeft = (f.Value - origin).TotalDays * width;
            mRight = (t.Value - origin).TotalDays * width;
            return mRight >= mLeft;
        }

        /// <summary>The colour of the task's links in a view: that of the last (topmost) bar style of the view that is drawn for it; also which shapes that bar has.</summary>
        public void SetLinksColor(MPPFile file, string viewName)
        {
            ViewData view = file.Views[viewName];
            BarStyleGanttChart bar = view.BarStyles.OfType<BarStyleGanttChart>().LastOrDefault(b => b.Style_Row == 0 && b.Style_From == (int)kMPP_Field.Start
                && (b.Style_To == (int)kMPP_Field.Start || b.Style_To == (int)kMPP_Field.Finish) && CheckStyleGantt(this, b.Style_ShowForTasks, b.Style_HideForTasks));
            LinkColor[viewName] = MPPColor.FromArgb(bar == null ? unchecked((int)0xFF0000FF) : TextStyle.ToArgb(bar.Middle_Shape != 0 ? bar.Middle_Color : bar.Start_Color, bar.Color_RGB));
            Metrics.ShapeStart[viewName] = bar != null && bar.Start_Shape != 0 ? 1 : 0;
            Metrics.ShapeMiddle[viewName] = bar != null && bar.Middle_Shape != 0 ? 1 : 0;
            Metrics.ShapeFinish[viewName] = bar != null && bar.End_Shape != 0 ? 1 : 0;
        }

        /// <summary>
        /// Splits the task: its work stops at 'from' and goes on at 'to' (a gap in MPPFile.TaskSplits), as one undo step;
        /// scheduling then moves its finish later by the gap's working time.
        /// </summary>
        /// <returns>false when 'from' is not inside the task or the gap is empty.</returns>
        public bool Split(DateTime from, DateTime to)
        {
            if (from <= Start || from >= Finish || to <= from || IsNull)
                return false;
            return ParentFile.Change(this, () =>
            {
                ParentFile.TaskSplits.Add(new MPXTaskSplit { TaskId = UniqueID, Start = from, Finish = to });
                return true;
            });
        }

        /// <summary>Moves the end of one of the task's gaps (the work after it moves with it), as one undo step; scheduling then sets its finish.</summary>
        /// <returns>false when there is no such gap or it would end before it starts.</returns>
        public bool MoveSplit(int gapIndex, DateTime finish)
        {
            List<MPXTaskSplit> gaps = Splits;
            if (gapIndex < 0 || gapIndex >= gaps.Count || finish <= gaps[gapIndex].Start)
                return false;
            return ParentFile.Change(this, () =>
            {
                gaps[gapIndex].Finish = finish;
                return true;
            });
        }

        /// <summary>Days from the progress lines' start of the task to the date its work is complete through (what a progress line at a date points at).</summary>
        public double GetMetricPercentCompleteForDate(DateTime date, ViewData view)
        {
            DateTime? through = BarDate((int)kMPP_Field.PercentComplete, false);
            DateTime start = ProgressLineStart.Start(view.ProgressLines.ProgressLinesRelationTo.Value).Date;
            return through == null ? 0 : (through.Value - start).TotalDays;
        }
    }
}
