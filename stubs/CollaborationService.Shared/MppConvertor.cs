// Stand-in for CollaborationService.Shared.Convertors: puts the server's project model into the open project file.
using System;
using System.Collections.Generic;
using System.Linq;
using CollaborationService.Shared.Models;
using Velvario.MPPPCL.Mpp;

namespace CollaborationService.Shared.Convertors
{
    public class MppConvertor
    {
        readonly MPPFile mFile;

        public MppConvertor(MPPFile file)
        {
            mFile = file;
        }

        /// <summary>
        /// Makes the file's tasks those of the server: the same tasks (by unique ID) in the same order with the same fields.
        /// Tasks the server no longer has are deleted, new ones added. Nothing is scheduled again or recorded for undo.
        /// </summary>
        public void UpdateMpp(ProjectModel project, List<TaskOtherFields> taskOtherFields)
        {
            Dictionary<int, Task> tasks = mFile.AllTasks.Cast<Task>().Skip(1).ToDictionary(t => t.UniqueID);
            HashSet<int> kept = new HashSet<int>(project.Tasks.Select(m => m.UniqueID));
            List<Task> gone = tasks.Values.Where(t => !kept.Contains(t.UniqueID)).ToList();
            mFile.AllTasks.RemoveRange(1, mFile.AllTasks.Count - 1);
            foreach (TaskModel m in project.Tasks)
            {
                Task t;
                if (!tasks.TryGetValue(m.UniqueID, out t))
                    tasks[m.UniqueID] = t = new Task(mFile) { UniqueID = m.UniqueID };
                mFile.TasksUniqueIDs[t.UniqueID] = t;
                t.OutlineLevel = m.OutlineLevel;
                t.Name = m.Name;
                t.Start = m.Start;
                t.Finish = m.Finish;
                t.Duration = MPXDuration.Parse(m.Duration);
                t.PercentComplete = new MPPPercent(mFile, m.PercentComplete);
                t.Milestone = new MPPBool(mFile, m.Milestone);
                t.Critical = new MPPBool(mFile, m.Critical);
                mFile.AllTasks.Add(t);
            }
            // the deleted tasks go last, at the top level, so that none of the kept tasks is deleted as their subtask
            foreach (Task t in gone)
            {
                t.OutlineLevel = 1;
                mFile.AllTasks.Add(t);
            }
            mFile.Renumber();
            mFile.RemoveTasks(gone);
            foreach (TaskModel m in project.Tasks)
            {
                Task t = tasks[m.UniqueID];
                mFile.SetPredecessors(t, new MPPRelationList(mFile, m.Predecessors, t));
                mFile.SetResourceNames(t, m.ResourceNames);
            }
            UpdateTaskOtherFields(taskOtherFields, tasks);
        }

        /// <summary>The file's project as the server sends it: its tasks in outline order (the project summary task left out), with whether it can undo and redo.</summary>
        public ProjectModel GetProjectModel()
        {
            return new ProjectModel
            {
                ProjectMetaDataModel = new ProjectMetaDataModel { CanUndo = mFile.undoManager.CanUndo, CanRedo = mFile.undoManager.CanRedo },
                Tasks = mFile.AllTasks.Cast<Task>().Skip(1).Select(t => new TaskModel
                {
                    UniqueID = t.UniqueID,
                    OutlineLevel = t.OutlineLevel,
                    Name = t.Name,
                    Start = t.Start,
                    Finish = t.Finish,
                    Duration = Text(t, kMPP_Field.Duration).TrimEnd('?'),
                    PercentComplete = t.PercentComplete.Percent,
                    Milestone = t.Milestone.Bool,
                    Critical = t.Critical.Bool,
                    Predecessors = Text(t, kMPP_Field.Predecessors),
                    ResourceNames = Text(t, kMPP_Field.ResourceNames)
                }).ToList()
            };
        }

        /// <summary>The tasks' texts of the fields a TaskModel does not carry, as the server sends them.</summary>
        public List<TaskOtherFields> GetTaskOtherFields(IEnumerable<int> fieldTypes)
        {
            return mFile.AllTasks.Cast<Task>().Skip(1).Select(t => new TaskOtherFields
            {
                UniqueID = t.UniqueID,
                Fields = fieldTypes.ToDictionary(f => f, f => t.GetTaskFieldText(f, 255, mFile.Lang))
            }).ToList();
        }

        string Text(Task task, kMPP_Field field)
        {
            return task.GetTaskFieldText((int)field, 255, mFile.Lang);
        }

        /// <summary>Sets the tasks' other fields from their text, as they come from the server (not sent back, not rescheduled).</summary>
        public void UpdateTaskOtherFields(List<TaskOtherFields> taskOtherFields, Dictionary<int, Task> uniqueIdTasks)
        {
            foreach (TaskOtherFields other in taskOtherFields)
            {
                Task t;
                if (uniqueIdTasks.TryGetValue(other.UniqueID, out t))
                    foreach (KeyValuePair<int, string> field in other.Fields)
                        t.SetField(field.Key, field.Value, false, false, null, true, true);
            }
        }
    }
}
