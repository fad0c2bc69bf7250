// Stand-in for the maker's collaboration server: the hub mppHub, one session per project file, edited through the project-file library.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CollaborationService.Shared.Convertors;
using CollaborationService.Shared.Models;
using CollaborationService.Shared.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.support.CopyPasteCutDelete;
using Velvario.MPPPCL.support.Fill;
using Velvario.MPPPCL.support.SharedMPPFieldTypes;
using ArrayList = Velvario.MPPPCL.Support.Collections.ArrayList;
using Task = Velvario.MPPPCL.Mpp.Task;

namespace CollaborationServer
{
    /// <summary>
    /// The hub's methods. Each takes the calling connection first, then the client's arguments. A change is made to the
    /// session's project through the project file's own editing members; then the project gets a new time stamp and every
    /// user is told to update it.
    /// </summary>
    public class MppHub
    {
        /// <summary>A project being edited: the file with its Gantt Chart view, its time stamp, users and their focused cells.</summary>
        public class Session
        {
            public MPPFile File;
            public ViewData View;
            public DateTime TimeStamp = DateTime.UtcNow;
            public string Password;
            public readonly Dictionary<Connection, UserModel> Users = new Dictionary<Connection, UserModel>();
            public readonly Dictionary<int, FocusCellModel> FocusCells = new Dictionary<int, FocusCellModel>();
            public int NextUserId;
        }

        public const int MaxUsers = 5;
        static readonly int[] Colors = { unchecked((int)0xFFFF8C00), unchecked((int)0xFF1E90FF), unchecked((int)0xFF3CB371), unchecked((int)0xFFDA70D6), unchecked((int)0xFFB8860B) };

        readonly string mFolder;
        readonly Dictionary<string, Session> mSessions = new Dictionary<string, Session>();

        public MppHub(string folder)
        {
            mFolder = folder;
        }

        #region Session
        /// <summary>The session of a file, its project read from &lt;folder&gt;/&lt;fileId&gt;.json (and password from .password) at the first join.</summary>
        Session Open(string fileId)
        {
            lock (mSessions)
            {
                Session session;
                string path = Path.Combine(mFolder, Path.GetFileName(fileId) + ".json");
                if (!mSessions.TryGetValue(fileId, out session) && System.IO.File.Exists(path))
                {
                    ProjectModel project = JsonConvert.DeserializeObject<ProjectModel>(System.IO.File.ReadAllText(path));
                    session = new Session { File = new MPPFile() };
                    if (project.Tasks.Count > 0)
                        session.File.ProjectHeader.StartDate = project.Tasks.Min(t => t.Start);
                    new MppConvertor(session.File).UpdateMpp(project, new List<TaskOtherFields>());
                    session.View = session.File.ActiveViewData = session.File.Views["Gantt Chart"];
                    session.View.Fill(session.File, session.View.Name);
                    string password = Path.ChangeExtension(path, ".password");
                    session.Password = System.IO.File.Exists(password) ? System.IO.File.ReadAllText(password).Trim() : null;
                    mSessions[fileId] = session;
                }
                return session;
            }
        }

        /// <summary>Makes a change to the caller's project, refills its view, stamps it and tells every user (also when the
        /// change throws, as a paste does after the cells it could paste).</summary>
        T Change<T>(Connection caller, Func<Session, T> change)
        {
            Session s = caller.Session;
            lock (s)
            {
                try
                {
                    return change(s);
                }
                finally
                {
                    s.View.Fill(s.File, s.View.Name);
                    DateTime now = DateTime.UtcNow;
                    s.TimeStamp = now > s.TimeStamp ? now : s.TimeStamp.AddTicks(1);
                    Push(s, "updateProject");
                }
            }
        }

        void Change(Connection caller, Action<Session> change)
        {
            Change(caller, s => { change(s); return 0; });
        }

        static void Push(Session s, string method, params object[] args)
        {
            foreach (Connection c in s.Users.Keys)
                c.Push(method, args);
        }

        T Read<T>(Connection caller, Func<Session, T> read)
        {
            lock (caller.Session)
                return read(caller.Session);
        }

        public void Leave(Connection caller)
        {
            Session s = caller.Session;
            if (s == null)
                return;
            lock (s)
            {
                s.Users.Remove(caller);
                s.FocusCells.Remove(caller.UserId);
                Push(s, "updateUsers");
            }
        }

        static Task TaskOf(Session s, int uniqueId)
        {
            return (Task)s.File.TasksUniqueIDs[uniqueId];
        }

        static List<Task> TasksOf(Session s, IEnumerable<int> uniqueIds)
        {
            return uniqueIds.Select(id => TaskOf(s, id)).Where(t => t != null).ToList();
        }

        /// <summary>The server view's row of a row of the client's grid: the same task (the client's rows are its tasks less those
        /// under collapsed ones); past the last task, as far past the server's last.</summary>
        static int RowOf(Session s, CollaborationViewModel vm, int row)
        {
            List<int> shown = vm.TaskUniqueIdList.Where(id => TaskOf(s, id) == null || !Ancestors(TaskOf(s, id)).Any(p => vm.CollapsedTasksUniqueIds.Contains(p.UniqueID))).ToList();
            List<Task> visible = s.View.GetVisibleTasks();
            return row < shown.Count ? visible.IndexOf(TaskOf(s, shown[row])) : visible.Count + row - shown.Count;
        }

        static IEnumerable<Task> Ancestors(Task task)
        {
            for (Task p = task.ParentTask; p != null; p = p.ParentTask)
                yield return p;
        }

        static BitMatrix Selection(Session s, CollaborationViewModel vm)
        {
            List<int[]> cells = ((JToken)vm.Selection).ToObject<List<int[]>>().Select(c => new[] { RowOf(s, vm, c[0]), c[1] }).ToList();
            BitMatrix matrix = new BitMatrix(Math.Max(s.View.GetVisibleTasks().Count, cells.Max(c => c[0]) + 1), s.View.Table.Columns.Count);
            foreach (int[] c in cells)
                matrix.Set(c[0], c[1], true);
            return matrix;
        }
        #endregion

        #region Joining and reading
        public JoinMppResult JoinMpp(Connection caller, string fileId, string userName, bool exclusive, string password)
        {
            Session s = Open(fileId);
            if (s == null)
                return new JoinMppResult { UserId = -1 };
            lock (s)
            {
                if (s.Password != null && s.Password != password)
                    return new JoinMppResult { UserId = -1, ErrorCode = JoinMppResult.ErrorCodes.PasswordIsIncorrect };
                if (s.Users.Count >= MaxUsers)
                    return new JoinMppResult { UserId = -1, MaxUsersExceeded = true };
                Push(s, "updateUsers");
                caller.Session = s;
                caller.UserId = s.NextUserId++;
                s.Users[caller] = new UserModel { Id = caller.UserId, Name = userName, Color = Colors[caller.UserId % Colors.Length] };
                return new JoinMppResult { UserId = caller.UserId };
            }
        }

        public bool IsProjectSaving(Connection caller)
        {
            return false;
        }

        public DateTime GetProjectModelTimeStamp(Connection caller)
        {
            return Read(caller, s => s.TimeStamp);
        }

        public string GetProjectModelCompressed(Connection caller)
        {
            return Read(caller, s => StringCompressor.CompressString(JsonConvert.SerializeObject(new MppConvertor(s.File).GetProjectModel())));
        }

        public string GetOtherTaskFieldsCompressed(Connection caller, int[] fieldTypes)
        {
            return Read(caller, s => StringCompressor.CompressString(JsonConvert.SerializeObject(new MppConvertor(s.File).GetTaskOtherFields(fieldTypes))));
        }

        public List<UserModel> GetUsers(Connection caller)
        {
            return Read(caller, s => s.Users.Values.ToList());
        }

        public List<FocusCellModel> GetFocusCells(Connection caller)
        {
            return Read(caller, s => s.FocusCells.Values.ToList());
        }
        #endregion

        #region Focused cells
        public void SelectFocusCell(Connection caller, int uniqueId, int fieldType, bool inEdit)
        {
            Focus(caller, uniqueId, -1, fieldType, inEdit);
        }

        public void SelectFocusCellEmptyTRow(Connection caller, int emptyRowIndex, int fieldType, bool inEdit)
        {
            Focus(caller, -1, emptyRowIndex, fieldType, inEdit);
        }

        void Focus(Connection caller, int uniqueId, int emptyRowIndex, int fieldType, bool inEdit)
        {
            Session s = caller.Session;
            lock (s)
            {
                s.FocusCells[caller.UserId] = new FocusCellModel
                {
                    UserId = caller.UserId, TaskUniqueId = uniqueId, EmptyRowIndex = emptyRowIndex, FieldType = fieldType, InEdit = inEdit, Color = s.Users[caller].Color
                };
                Push(s, "updateFocusCells", s.FocusCells.Values.ToList());
            }
        }
        #endregion

        #region Changes
        public int InsertTaskOnEmptyRows(Connection caller, int emptyRowIndex)
        {
            return Change(caller, s => s.File.AddTaskAtEnd().UniqueID);
        }

        /// <summary>A field typed by a user; refused when the client found the text no value of the field (shared is null).</summary>
        public void SetField(Connection caller, int uniqueId, int fieldType, string text, JToken shared, JToken teamMembers)
        {
            if (shared == null || shared.Type == JTokenType.Null)
                return;
            Change(caller, s => TaskOf(s, uniqueId).SetField(fieldType, text, true));
        }

        public void AddTaskAbove(Connection caller, int index, int count, bool blank)
        {
            Change(caller, s => s.View.InsertTasks(index, count, blank));
        }

        public void DeleteTasks(Connection caller, int[] uniqueIds)
        {
            Change(caller, s => s.View.DeleteTasks(new ArrayList(TasksOf(s, uniqueIds))));
        }

        public void Indent(Connection caller, int[] uniqueIds)
        {
            Change(caller, s => s.View.IndentTasks(TasksOf(s, uniqueIds), 1));
        }

        public void Outdent(Connection caller, int[] uniqueIds)
        {
            Change(caller, s => s.View.OutdentTasks(TasksOf(s, uniqueIds), 1));
        }

        /// <summary>Moves a task below another (0: to the top).</summary>
        public void MoveTask(Connection caller, int fromUniqueId, int afterUniqueId)
        {
            Change(caller, s => s.View.MoveTask(s.View.GetVisibleTasks().IndexOf(TaskOf(s, fromUniqueId)), afterUniqueId == 0 ? -1 : s.View.GetVisibleTasks().IndexOf(TaskOf(s, afterUniqueId))));
        }

        public void Paste(Connection caller, ClipboardData clipboard, CollaborationViewModel vm, JToken sharedObjects)
        {
            Change(caller, s => CopyPasteManager.PasteForSelection(s.View, Selection(s, vm), clipboard));
        }

        public void Delete(Connection caller, CollaborationViewModel vm)
        {
            Change(caller, s => DeleteManager.DeteleForSelection(s.View, Selection(s, vm)));
        }

        /// <summary>A new task above the client's row (a blank row unless it is to get a name).</summary>
        public void InsertTask(Connection caller, CollaborationViewModel vm, int rowIndex, bool setName)
        {
            Change(caller, s => s.View.InsertTasks(RowOf(s, vm, rowIndex), 1, !setName));
        }

        public void Fill(Connection caller, CollaborationViewModel vm, FillViewModel fill)
        {
            Change(caller, s => FillManager.FillForSelection(s.View, TasksOf(s, fill.FillFromUniqueIds).Cast<object>().ToList(),
                fill.FillToItemsRowIndex.Select(r => (object)s.View.GetVisibleTasks().ElementAtOrDefault(RowOf(s, vm, r))).Where(t => t != null).ToList(),
                fill.SelectedFieldType, fill.Type, Guid.NewGuid(), true));
        }

        /// <summary>A text style set on cells (read through TextStyle, which the JSON can be read into).</summary>
        public void SetTextStyle(Connection caller, JToken style, List<UniqueIdAndFieldType> cells)
        {
            Change(caller, s => cells.ForEach(c => s.View.SetItemTextStyle(TaskOf(s, c.UniqueID), new TextStyleEx(style.ToObject<TextStyle>()), c.FieldType)));
        }

        public void SetBarStyle(Connection caller, int uniqueId, BarStyleGanttChartEx style)
        {
            Change(caller, s => BarStyles(s, uniqueId).Add(style));
        }

        public void ResetBarStyle(Connection caller, int uniqueId)
        {
            Change(caller, s => BarStyles(s, uniqueId).Clear());
        }

        /// <summary>A task's own bar styles in the session's view.</summary>
        static ArrayList BarStyles(Session s, int uniqueId)
        {
            Task task = TaskOf(s, uniqueId);
            if (!task.Styles.Contains(s.View.Name))
                task.Styles[s.View.Name] = new Format();
            return ((Format)task.Styles[s.View.Name]).BarStyles;
        }

        /// <summary>A segment of a split task dragged: the gap before it now ends where the segment starts (the finish follows).</summary>
        public void GanttBarActionMovingOnSplit(Connection caller, int uniqueId, double days, DateTime newLeftSplitFinishDate, DateTime finishDate, int barSegmentIndex, bool lastBarSegment)
        {
            Change(caller, s => TaskOf(s, uniqueId).MoveSplit(barSegmentIndex - 1, newLeftSplitFinishDate));
        }

        /// <summary>A segment of a split task resized: the task's work now takes the total days.</summary>
        public void GanttBarActionResizeOnSplit(Connection caller, int uniqueId, double totalDays, int splitIndex)
        {
            Change(caller, s => TaskOf(s, uniqueId).SetField((int)kMPP_Field.Duration, totalDays.ToString(CultureInfo.InvariantCulture) + "d", true));
        }

        public void Undo(Connection caller)
        {
            Change(caller, s => s.File.undoManager.Undo());
        }

        public void Redo(Connection caller)
        {
            Change(caller, s => s.File.undoManager.Redo());
        }
        #endregion
    }
}
