// Stand-in for the maker's project-file library Velvario.MPPPCL: task board columns and sprints.
using System.Collections.Generic;
using System.Linq;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>A task board column; a task moved into it takes its percent complete, if it has one.</summary>
    public class BoardColumn
    {
        public int UniqueId, Index;
        public string Title;
        public int? PercentComplete;

        public void SetTitle(string title)
        {
            Title = title;
        }
    }

    /// <summary>The task board columns of a project, in board order.</summary>
    public class BoardColumns
    {
        public enum DeleteResult { Ok, NotEmpty }
        public enum AddBoardColumnResult { Ok, AlreadyExists }

        readonly List<BoardColumn> mColumns = new List<BoardColumn>();
        readonly MPPFile mFile;

        public BoardColumns(MPPFile file, params string[] titles)
        {
            mFile = file;
            foreach (string t in titles)
                Add(t);
            mColumns[0].PercentComplete = 0;
            mColumns[mColumns.Count - 1].PercentComplete = 100;
        }

        public int Count { get { return mColumns.Count; } }
        public BoardColumn this[int index] { get { return mColumns[index]; } }

        public BoardColumn GetByUniqueId(int id)
        {
            return mColumns.FirstOrDefault(c => c.UniqueId == id);
        }

        public AddBoardColumnResult Add(string title)
        {
            if (mColumns.Any(c => c.Title == title))
                return AddBoardColumnResult.AlreadyExists;
            mColumns.Add(new BoardColumn { Title = title, UniqueId = mColumns.Count == 0 ? 0 : mColumns.Max(c => c.UniqueId) + 1, Index = mColumns.Count });
            return AddBoardColumnResult.Ok;
        }

        /// <summary>Deletes a column no task is in.</summary>
        public DeleteResult Delete(BoardColumn column)
        {
            if (mFile.AllTasks.Cast<Task>().Any(t => t.BoardStatus == column))
                return DeleteResult.NotEmpty;
            mColumns.Remove(column);
            Reindex();
            return DeleteResult.Ok;
        }

        public void MoveLeft(BoardColumn column)
        {
            Move(column, -1);
        }

        public void MoveRight(BoardColumn column)
        {
            Move(column, 1);
        }

        void Move(BoardColumn column, int by)
        {
            int i = mColumns.IndexOf(column);
            if (i + by < 0 || i + by >= mColumns.Count)
                return;
            mColumns.RemoveAt(i);
            mColumns.Insert(i + by, column);
            Reindex();
        }

        void Reindex()
        {
            for (int i = 0; i < mColumns.Count; i++)
                mColumns[i].Index = i;
        }
    }

    /// <summary>A sprint of the sprint planning board.</summary>
    public class Sprint
    {
        public int UniqueId, Index;
        public string Title;
    }

    /// <summary>The sprints of a project; unique id 0 is "no sprint".</summary>
    public class Sprints
    {
        readonly List<Sprint> mSprints = new List<Sprint>();

        public Sprints(params string[] titles)
        {
            foreach (string t in titles)
                mSprints.Add(new Sprint { Title = t, UniqueId = mSprints.Count, Index = mSprints.Count });
        }

        public int Count { get { return mSprints.Count; } }
        public Sprint this[int index] { get { return mSprints[index]; } }

        public Sprint GetByUniqueId(int id)
        {
            return mSprints.FirstOrDefault(s => s.UniqueId == id);
        }
    }
}
