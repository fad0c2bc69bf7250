/*
 * Keeps tasks in a column in order by giving each task a floating-point ordering id and a "next
 * available" id, which marks a free slot between that task and the next higher one. Moves place a
 * task by halving the gap next to its neighbours, so the gaps shrink as moves repeat.
 * CheckForBalance looks for ids that are unset, inverted or nearly equal, and on the first such
 * case BalanceOrderingIds rewrites every id in the list at even spacing. The two subclasses run
 * the same arithmetic, one on the board-status pair of properties and one on the sprint pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Velvario.MPPPCL.Mpp;

namespace Velvario.HPV_Solo.src.Screens.Task_Board
{
    /// <summary>
    /// Holds the shared spacing constants and the fixed append step; each subclass picks which pair
    /// of Task properties the arithmetic writes.
    /// </summary>
    public abstract class OrderingId
    {
        /// <summary>
        /// Neighbours whose ids differ by this much or less trigger a rebalance; numerically it is
        /// NextOrderingIdPass divided by 100.
        /// </summary>
        public const double Threshold = 0.0000111022302462;
        /// <summary>
        /// Id given to a task alone in a column, and in a rebalance to the last task of the
        /// original list, which ends up with the highest id.
        /// </summary>
        public const double FirstOrderingId = 1.99866364066838;
        /// <summary>
        /// Offset from FirstOrderingId to that same task's next-available id.
        /// </summary>
        public const double FirstNextOrderingIdPass = 0.00310453276688;
        /// <summary>
        /// Starting half-gap for a rebalance: neighbours end up 2 * pass apart, and each
        /// next-available id sits pass above its task, halfway to the next task.
        /// </summary>
        public const double NextOrderingIdPass = 0.00111022302462;

        public abstract void MoveTaskLast(Task task, Task lastTask);
        public abstract void MoveTaskFirst(Task task, Task firstTask);
        public abstract void MoveTaskBetween(Task task, Task aboveTask, Task belowTask);

        public abstract void BalanceOrderingIds(List<Task> columnTasks);
        public abstract void SetFirstTask(Task task);

        public abstract void CheckForBalance(List<Task> columnTasks);

        /// <summary>
        /// Adds a fixed step equal to twice NextOrderingIdPass, so a task appended last gets the
        /// same gap a rebalance starts with.
        /// </summary>
        protected double GetNextAvailableOrderingId(double currentOrderingId)
        {
            return currentOrderingId + 0.00222044604924;
        }
    }
    
    /// <summary>
    /// Applies the shared ordering arithmetic to BoardStatusColumnOrderingId and
    /// NextAvailableBoardStatusColumnOrderingId.
    /// </summary>
    public class BoardStatusColumnOrderingId : OrderingId
    {
        #region Call to Action: BoardStatusColumnOrderingId Balance Methods

        public override void BalanceOrderingIds(List<Task> columnTasks)
        {
            // Reverses in place so the walk starts from the original last task and counts down;
            // the caller's list stays reversed after the call.
            columnTasks.Reverse();

            double pass = NextOrderingIdPass;

            Task lastTask = null;

            for (int i = 0; i < columnTasks.Count; i++)
            {
                // The pass halves at i = 449, 899 and so on; the drops form a geometric series
                // that stays near 1.994, so ids stay above about 0.0047 and never reach the zero
                // that CheckForBalance treats as unset.
                if ((i + 1) % 450 == 0)
                {
                    pass = pass / 2;
                }

                var task = columnTasks[i];
                if (i == 0)
                {
                    task.BoardStatusColumnOrderingId = FirstOrderingId;
                    task.NextAvailableBoardStatusColumnOrderingId = task.BoardStatusColumnOrderingId + FirstNextOrderingIdPass;
                }
                else
                {
                    // For i = 1: 1.99866364066838 - 0.00222044604924 = 1.99644319461914, with
                    // next-available 1.99755341764376, halfway to the task at i = 0.
                    task.BoardStatusColumnOrderingId = lastTask.BoardStatusColumnOrderingId - 2 * pass;
                    task.NextAvailableBoardStatusColumnOrderingId = task.BoardStatusColumnOrderingId + pass;
                }
                lastTask = task;
            }
        }

        public override void CheckForBalance(List<Task> columnTasks)
        {
            // An empty column has nothing to compare, so no rebalance happens.
            if (columnTasks.Count == 0)
            {
                return;
            }

            // The first task has no predecessor, so only its own pair of ids is checked.
            double taskToCheckBoardStatusColumnOrderingId = columnTasks[0].BoardStatusColumnOrderingId;
            double taskToCheckNextAvailableBoardStatusColumnOrderingId = columnTasks[0].NextAvailableBoardStatusColumnOrderingId;

            // First task to see if an overall balance is needed (it will handle the remainder)
            if (taskToCheckBoardStatusColumnOrderingId == 0 || 
                taskToCheckNextAvailableBoardStatusColumnOrderingId == 0 ||
                taskToCheckBoardStatusColumnOrderingId > taskToCheckNextAvailableBoardStatusColumnOrderingId)
            {
                BalanceOrderingIds(columnTasks);
                return;
            }

            // Start at the second task going through the rest of the tasks for later check for balance
            for (int i = 1; i < columnTasks.Count; i++)
            {
                var taskToCheck = columnTasks[i];

                // If any checks fail then update all of ordering ids 
                if (taskToCheck.BoardStatusColumnOrderingId == 0 ||
                    taskToCheck.NextAvailableBoardStatusColumnOrderingId == 0 ||
                    taskToCheck.BoardStatusColumnOrderingId > taskToCheck.NextAvailableBoardStatusColumnOrderingId ||
                    Math.Abs(columnTasks[i - 1].BoardStatusColumnOrderingId - taskToCheck.BoardStatusColumnOrderingId) <= Threshold )
                {
                    // The rebalance rewrites every task and reverses the list, so the scan stops
                    // here.
                    BalanceOrderingIds(columnTasks);
                    return;
                }
            }
        }

        #endregion

        #region Call to Action: BoardStatusColumnOrderingId Move Methods

        public override void MoveTaskBetween(Task task, Task aboveTask, Task belowTask)
        {
            // Midpoint of the neighbours; with above 1.0 and below 1.2 the id is 1.1 and
            // next-available is 1.15. The above task's next-available id is left unchanged.
            task.BoardStatusColumnOrderingId = aboveTask.BoardStatusColumnOrderingId + ((belowTask.BoardStatusColumnOrderingId - aboveTask.BoardStatusColumnOrderingId) / 2);
            task.NextAvailableBoardStatusColumnOrderingId = (task.BoardStatusColumnOrderingId + belowTask.BoardStatusColumnOrderingId) / 2;
        }

        public override void MoveTaskFirst(Task task, Task firstTask)
        {
            // A null first task means the column is empty, so the result matches SetFirstTask.
            if (firstTask == null)
            {
                task.BoardStatusColumnOrderingId = FirstOrderingId;
                task.NextAvailableBoardStatusColumnOrderingId = task.BoardStatusColumnOrderingId + FirstNextOrderingIdPass;
                return;
            }
            // Gap from the first task's id to its reserved slot.
            double half = firstTask.NextAvailableBoardStatusColumnOrderingId - firstTask.BoardStatusColumnOrderingId;
            task.NextAvailableBoardStatusColumnOrderingId = firstTask.BoardStatusColumnOrderingId - half;
            // Net result is id = first - 2 * half, with next-available halfway up; for first 1.0
            // with next-available 1.1 the task gets next-available 0.9 and id 0.8.
            task.BoardStatusColumnOrderingId = 2 * task.NextAvailableBoardStatusColumnOrderingId - firstTask.BoardStatusColumnOrderingId;
        }

        /// <summary>
        /// lastTask is dereferenced and must not be null; an empty column goes through
        /// MoveTaskFirst or SetFirstTask instead.
        /// </summary>
        public override void MoveTaskLast(Task task, Task lastTask)
        {
            // The appended task takes the slot reserved by the last task.
            task.BoardStatusColumnOrderingId = lastTask.NextAvailableBoardStatusColumnOrderingId;
            task.NextAvailableBoardStatusColumnOrderingId = GetNextAvailableOrderingId(task.BoardStatusColumnOrderingId);
            // The old last task's slot moves to the new midpoint; for last 1.0 with next-available
            // 1.1 the task gets 1.1 and 1.10222044604924, and the old last's next-available
            // becomes 1.05.
            lastTask.NextAvailableBoardStatusColumnOrderingId = (task.BoardStatusColumnOrderingId + lastTask.BoardStatusColumnOrderingId) / 2;
        }

        /// <summary>
        /// Gives the same pair as MoveTaskFirst does with a null first task.
        /// </summary>
        public override void SetFirstTask(Task task)
        {
            task.BoardStatusColumnOrderingId = FirstOrderingId;
            task.NextAvailableBoardStatusColumnOrderingId = task.BoardStatusColumnOrderingId + FirstNextOrderingIdPass;
        }

        #endregion
    }

    /// <summary>
    /// Same arithmetic as BoardStatusColumnOrderingId, applied to SprintColumnOrderingId and
    /// NextAvailableSprintColumnOrderingId.
    /// </summary>
    public class SprintColumnOrderingId : OrderingId
    {
        #region Call to Action: SprintColumnOrderingId Balance Methods

        public override void BalanceOrderingIds(List<Task> columnTasks)
        {
            // Also leaves the caller's list reversed.
            columnTasks.Reverse();

            double pass = NextOrderingIdPass;

            Task lastTask = null;

            for (int i = 0; i < columnTasks.Count; i++)
            {
                // The pass halves every 450 tasks, exactly as in the board-status rebalance.
                if ((i + 1) % 450 == 0)
                {
                    pass = pass / 2;
                }

                var task = columnTasks[i];
                if (i == 0)
                {
                    task.SprintColumnOrderingId = FirstOrderingId;
                    task.NextAvailableSprintColumnOrderingId = task.SprintColumnOrderingId + FirstNextOrderingIdPass;
                }
                else
                {
                    task.SprintColumnOrderingId = lastTask.SprintColumnOrderingId - 2 * pass;
                    task.NextAvailableSprintColumnOrderingId = task.SprintColumnOrderingId + pass;
                }
                lastTask = task;
            }
        }

        public override void CheckForBalance(List<Task> columnTasks)
        {
            // An empty list returns without any change.
            if (columnTasks.Count == 0)
            {
                return;
            }

            double taskToCheckSprintColumnOrderingId = columnTasks[0].SprintColumnOrderingId;
            double taskToCheckNextAvailableSprintColumnOrderingId = columnTasks[0].NextAvailableSprintColumnOrderingId;

            // First task to see if an overall balance is needed (it will handle the remainder)
            if (taskToCheckSprintColumnOrderingId == 0 ||
                taskToCheckNextAvailableSprintColumnOrderingId == 0 ||
                taskToCheckSprintColumnOrderingId > taskToCheckNextAvailableSprintColumnOrderingId)
            {
                BalanceOrderingIds(columnTasks);
                return;
            }

            // Start at the second task going through the rest of the tasks for later check for balance
            for (int i = 1; i < columnTasks.Count; i++)
            {
                var taskToCheck = columnTasks[i];

                // If any checks fail then update all of ordering ids 
                if (taskToCheck.SprintColumnOrderingId == 0 ||
                    taskToCheck.NextAvailableSprintColumnOrderingId == 0 ||
                    taskToCheck.SprintColumnOrderingId > taskToCheck.NextAvailableSprintColumnOrderingId ||
                    Math.Abs(columnTasks[i - 1].SprintColumnOrderingId - taskToCheck.SprintColumnOrderingId) <= Threshold)
                {
                    // The rebalance covers the whole list, so the scan ends.
                    BalanceOrderingIds(columnTasks);
                    return;
                }
            }
        }

        #endregion

        #region Call to Action: SprintColumnOrderingId Move Methods

        public override void MoveTaskBetween(Task task, Task aboveTask, Task belowTask)
        {
            // Midpoint placement; the above task's sprint next-available id is not updated.
            task.SprintColumnOrderingId = aboveTask.SprintColumnOrderingId + ((belowTask.SprintColumnOrderingId - aboveTask.SprintColumnOrderingId) / 2);
            task.NextAvailableSprintColumnOrderingId = (task.SprintColumnOrderingId + belowTask.SprintColumnOrderingId) / 2;
        }

        public override void MoveTaskFirst(Task task, Task firstTask)
        {
            if (firstTask == null)
            {
                task.SprintColumnOrderingId = FirstOrderingId;
                task.NextAvailableSprintColumnOrderingId = task.SprintColumnOrderingId + FirstNextOrderingIdPass;
                return;
            }
            // The sprint gap of the first task, mirrored below it at twice its size.
            double half = firstTask.NextAvailableSprintColumnOrderingId - firstTask.SprintColumnOrderingId;
            task.NextAvailableSprintColumnOrderingId = firstTask.SprintColumnOrderingId - half;
            task.SprintColumnOrderingId = 2 * task.NextAvailableSprintColumnOrderingId - firstTask.SprintColumnOrderingId;
        }

        public override void MoveTaskLast(Task task, Task lastTask)
        {
            // Takes the last task's reserved sprint slot; lastTask must not be null.
            task.SprintColumnOrderingId = lastTask.NextAvailableSprintColumnOrderingId;
            task.NextAvailableSprintColumnOrderingId = GetNextAvailableOrderingId(task.SprintColumnOrderingId);
            lastTask.NextAvailableSprintColumnOrderingId = (task.SprintColumnOrderingId + lastTask.SprintColumnOrderingId) / 2;
        }

        public override void SetFirstTask(Task task)
        {
            // Same pair a rebalance gives the top task.
            task.SprintColumnOrderingId = FirstOrderingId;
            task.NextAvailableSprintColumnOrderingId = task.SprintColumnOrderingId + FirstNextOrderingIdPass;
        }

        #endregion
    }
}
