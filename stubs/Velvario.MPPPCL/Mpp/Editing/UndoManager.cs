// Stand-in for the maker's project-file library Velvario.MPPPCL: the undo and redo of changes to the project.
using System;
using System.Collections.Generic;
using Velvario.MPPPCL.Support.Collections;

namespace Velvario.MPPPCL.Mpp.UndoRedo
{
    /// <summary>
    /// The project's undo and redo lists. A change records the state it alters before it is made; undo puts that state back
    /// (and records the present one for redo). Changes of one group (e.g. one fill, by its guid) make one step.
    /// </summary>
    public class UndoManager
    {
        class Step
        {
            public object Group;
            public Func<Action> Capture;
            public Action Restore;
        }

        readonly MPPFile mFile;
        readonly List<Step> mUndo = new List<Step>(), mRedo = new List<Step>();
        /// <summary>While set, changes are not recorded.</summary>
        public bool IsRegisteringPaused;

        public UndoManager(MPPFile file)
        {
            mFile = file;
        }

        /// <summary>Records the state an action may change: the active view's columns (ColumnOrder, RemoveColumn), else the project's items.</summary>
        public void RegisterAction(ActionType type, object item, ClassType classType = ClassType.Task, int field = 65535)
        {
            if (type != ActionType.ColumnOrder && type != ActionType.RemoveColumn)
                Register(null, mFile.Capture);
            else if (mFile.ActiveViewData != null && mFile.ActiveViewData.Table != null)
            {
                Table table = mFile.ActiveViewData.Table;
                Register(null, () =>
                {
                    ArrayList columns = table.Columns.Clone();
                    return () =>
                    {
                        table.Columns.Clear();
                        table.Columns.AddRange(columns);
                    };
                });
            }
        }

        /// <summary>Makes a change of the project's items, recorded as a step of the group: the state before it is taken only
        /// when the change starts a step (not when registering is paused, nor when the group's first change took it already).</summary>
        /// <returns>whether the change was made.</returns>
        internal bool Record(object group, Func<bool> change)
        {
            Action before = IsRegisteringPaused || (group != null && mUndo.Count > 0 && Equals(mUndo[mUndo.Count - 1].Group, group)) ? null : mFile.Capture();
            if (!change())
                return false;
            Register(group, mFile.Capture, before);
            return true;
        }

        /// <summary>Records the state before a change (taken now, or already taken), unless its group's first change did.</summary>
        internal void Register(object group, Func<Action> capture, Action before = null)
        {
            if (IsRegisteringPaused)
                return;
            mRedo.Clear();
            if (group != null && mUndo.Count > 0 && Equals(mUndo[mUndo.Count - 1].Group, group))
                return;
            mUndo.Add(new Step { Group = group, Capture = capture, Restore = before ?? capture() });
        }

        public bool CanUndo
        {
            get { return mUndo.Count > 0; }
        }

        public bool CanRedo
        {
            get { return mRedo.Count > 0; }
        }

        public bool Undo()
        {
            return Move(mUndo, mRedo);
        }

        public bool Redo()
        {
            return Move(mRedo, mUndo);
        }

        bool Move(List<Step> from, List<Step> to)
        {
            if (from.Count == 0)
                return false;
            Step s = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);
            to.Add(new Step { Group = s.Group, Capture = s.Capture, Restore = s.Capture() });
            s.Restore();
            return true;
        }
    }
}

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>What the user did to tasks (inserted, collapsed, expanded), in order, by task unique ID.</summary>
    public class UserActivityHistory
    {
        public List<KeyValuePair<string, int>> Activities = new List<KeyValuePair<string, int>>();

        public void InsertTaskActivity(int uniqueID)
        {
            Activities.Add(new KeyValuePair<string, int>("Insert", uniqueID));
        }

        public void AddCollapseTaskActivity(int uniqueID)
        {
            Activities.Add(new KeyValuePair<string, int>("Collapse", uniqueID));
        }

        public void AddExpandTaskActivity(int uniqueID)
        {
            Activities.Add(new KeyValuePair<string, int>("Expand", uniqueID));
        }
    }

    /// <summary>A predecessors text that cannot be applied: an ID of no task, the task itself, a summary and its own subtask, or a loop of links.</summary>
    public class MPPPredecessorsException : Exception
    {
        readonly string mKey, mTask;

        public MPPPredecessorsException(string key, string task) : base(key + ": " + task)
        {
            mKey = key;
            mTask = task;
        }

        public string GetPredecessorExceptionMessage(Lang lang)
        {
            return string.Format(lang.ValueForKey(mKey), mTask);
        }
    }

    /// <summary>Which cells of a grid are selected, by row and column.</summary>
    public class BitMatrix
    {
        public struct Cell
        {
            public int row, col;
        }

        readonly bool[,] mBits;

        public BitMatrix(int rows, int columns)
        {
            mBits = new bool[Math.Max(0, rows), Math.Max(0, columns)];
        }

        public int Rows { get { return mBits.GetLength(0); } }
        public int Columns { get { return mBits.GetLength(1); } }

        public void Set(int row, int column, bool value)
        {
            if (row >= 0 && row < Rows && column >= 0 && column < Columns)
                mBits[row, column] = value;
        }

        public void SetRow(int row, bool value)
        {
            for (int c = 0; c < Columns; c++)
                Set(row, c, value);
        }

        public void SetColumn(int column, bool value)
        {
            for (int r = 0; r < Rows; r++)
                Set(r, column, value);
        }

        /// <summary>The selected cells, row by row.</summary>
        public IEnumerable<Cell> GetSelectedCells()
        {
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Columns; c++)
                    if (mBits[r, c])
                        yield return new Cell { row = r, col = c };
        }
    }
}
