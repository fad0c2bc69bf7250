/*
 * Computes and caches, per time interval, how much each task and each resource assignment of the
 * screen's tasks accounts for in that interval. GetColumn looks up a column by its start date and
 * calls CreateColumn only when none is cached, and GetDuration reads one task's or assignment's
 * value from that column. CreateColumn builds one Hashtable whose keys are Task and
 * ResourceAssignment objects and whose values are MPXDuration entries. Assignment values from work
 * resources, and the own values of unassigned tasks, are added onto every ancestor in the active
 * view's outline. Dispose empties every cached column and then the cache itself.
 */
using System;

using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using AlveTra;
using AlveTra.Screens;

namespace Velvario.HPV_Solo.Screens.Task_Usage
{
	public class TUCachedColumns : IDisposable
	{
		// Cache methods for assignments calculation on TaskUsageScreen and ResourceUsageScreen;
		// For summary tasks duration is sum of durations of all attached subtasks and assignments.
        public MPPFile mFile;
        /// <summary>
        /// Supplies AllTasks, the set of tasks whose rows are computed for each column.
        /// </summary>
        protected ScreenControl Screen;
        /// <summary>
        /// Maps a column's start date to the Hashtable built for it; filled lazily by GetColumn and
        /// emptied by Dispose.
        /// </summary>
        public Velvario.MPPPCL.Support.Collections.SortedList ColumnsCache = new Velvario.MPPPCL.Support.Collections.SortedList();

        public TUCachedColumns(MPPFile mFile, ScreenControl _Screen)
        { 
            this.mFile = mFile;
            this.Screen = _Screen;
        }

        public Hashtable GetColumn(DateTime start, DateTime finish)
        {
            // A null result means no column has been built yet for this start.
            Hashtable hashTable = (Hashtable)ColumnsCache[start];
            if (hashTable == null)
            {
                hashTable = CreateColumn(start, finish);
                ColumnsCache[start] = hashTable;
            }
            return hashTable;
        }

        /// <summary>
        /// Each task in AllTasks first gets a zero entry, MPXDuration(0, 1). An assigned task then
        /// gets one entry per assignment, and work assignments also add into the task and its
        /// ancestors. An unassigned task adds its own interval value to itself and then to each
        /// ancestor.
        /// </summary>
        public virtual Hashtable CreateColumn(DateTime start, DateTime finish)
        {
            Hashtable hashTable = new Hashtable();
            foreach (Task task in Screen.AllTasks)
            {
                hashTable.Add(task, new MPXDuration(0, 1));
                if (!task.Unassigned)
                {
                    foreach (ResourceAssignment assn in task.ResourceAssignments)
                    {
                        // Skips null assignments, assignments that belong to another task, and
                        // assignments with no resource, so these get no entry in the column.
                        if ((assn != null) && (assn.Task == task) && (assn.Resource != null))
                        {
                            MPXDuration dur = assn.TPDList.GetDurationForInterval(start, finish, false);
                            if (assn.Resource.Type.ResourceType == MPPResourceTypeEnum.Material)
                            {
                                dur.ResourceMaterialLabel = " ";
                            }
                            // Scales the interval value by the assignment's peak units; for
                            // example, a value of 8 with peak units 0.5 is stored as 4.
                            dur.Duration *= (double)assn.AssignmentPeakUnits;
                            hashTable.Add(assn, dur);
                            // Only work resources roll up into task totals; for other resources
                            // the value exists only under the assignment key.
                            if ((assn.Resource != null) && assn.Resource.IsWork())
                            {
                                Task task2 = task;
                                // Starts at the task itself and climbs through its parents,
                                // creating a zero entry for any ancestor not yet seen. Each
                                // ancestor's Type ends up as the Type of the last value added to
                                // it.
                                while (task2 != null)
                                {
                                    if (!hashTable.Contains(task2))
                                    {
                                        hashTable.Add(task2, new MPXDuration(0, 1));
                                    }
                                    // An ancestor is added to only when its IsActive flag matches
                                    // the assignment's task, so active and inactive totals stay
                                    // apart.
                                    if (task2.IsActive == assn.Task.IsActive)
                                    {
                                        MPXDuration duration2;
                                        (duration2 = (MPXDuration)hashTable[task2]).Duration = duration2.Duration + dur.Duration;
                                        ((MPXDuration)hashTable[task2]).Type = dur.Type;
                                    }
                                    // The parent is looked up by the active view's name, so the
                                    // rollup follows the outline of whichever view is active when
                                    // the column is built.
                                    task2 = (Task)task2.ParentItem[Global.app.activeView.View.Name];
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Unassigned tasks use their own time-phased list over the interval instead of
                    // any assignment values.
                    MPXDuration duration3 = task.TPDList.GetDurationForInterval(start, finish, false);
                    if (!hashTable.Contains(task))
                    {
                        hashTable.Add(task, duration3);
                    }
                    else
                    {
                        MPXDuration duration4;
                        (duration4 = (MPXDuration)hashTable[task]).Duration = duration4.Duration + duration3.Duration;
                        ((MPXDuration)hashTable[task]).Type = duration3.Type;
                    }
                    // The walk starts at the parent, because the task's own entry was already
                    // updated just above.
                    Task task3 = (Task)task.ParentItem[Global.app.activeView.View.Name];
                    while (task3 != null)
                    {
                        if (!hashTable.Contains(task3))
                        {
                            hashTable.Add(task3, new MPXDuration(0, 1));
                        }
                        if (task3.IsActive == task.IsActive)
                        {
                            MPXDuration duration5;
                            (duration5 = (MPXDuration)hashTable[task3]).Duration = duration5.Duration + duration3.Duration;
                            ((MPXDuration)hashTable[task3]).Type = duration3.Type;
                        }
                        task3 = (Task)task3.ParentItem[Global.app.activeView.View.Name];
                    }
                }
            }
            return hashTable;
        }

        /// <summary>
        /// Builds the interval's column on first use and reads the entry for the given Task or
        /// ResourceAssignment key.
        /// </summary>
        public MPXDuration GetDuration(object TaskOrAssignment, DateTime start, DateTime finish)
        {
            return (MPXDuration)GetColumn(start, finish)[TaskOrAssignment];
        }

        /// <summary>
        /// Clears each cached Hashtable before dropping it, so any holder of a column returned
        /// earlier sees it empty.
        /// </summary>
        public void Dispose()
        {
            foreach (Hashtable t in ColumnsCache.Values)
                t.Clear();

            ColumnsCache.Clear();
        }
    }
}
