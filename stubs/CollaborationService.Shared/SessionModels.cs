// Stand-in for CollaborationService.Shared.Models: what the collaboration server sends about the session, its users and the project.
using System;
using System.Collections.Generic;
using Velvario.MPPPCL.Mpp;

namespace CollaborationService.Shared.Models
{
    /// <summary>The answer to joining a project's session: the user's id in it (negative when refused) or why it was refused.</summary>
    public class JoinMppResult
    {
        public enum ErrorCodes
        {
            None, PasswordIsIncorrect
        }

        public int UserId { get; set; }
        public bool MaxUsersExceeded { get; set; }
        public ErrorCodes ErrorCode { get; set; }
        /// <summary>The user who has the project open exclusively, if any.</summary>
        public string UserNameForExclusive { get; set; }
    }

    /// <summary>A user in the session, with the color of the cells he is on.</summary>
    public class UserModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>ARGB.</summary>
        public int Color { get; set; }
    }

    /// <summary>The cell a user is on (TaskUniqueId -1: on the empty row EmptyRowIndex), and whether he edits it.</summary>
    public class FocusCellModel
    {
        public int UserId { get; set; }
        public int TaskUniqueId { get; set; }
        public int EmptyRowIndex { get; set; }
        public int FieldType { get; set; }
        public bool InEdit { get; set; }
        /// <summary>ARGB.</summary>
        public int Color { get; set; }
    }

    public class ProjectMetaDataModel
    {
        public bool CanUndo { get; set; }
        public bool CanRedo { get; set; }
    }

    /// <summary>The project as the server holds it: its tasks in outline order (the project summary task left out).</summary>
    public class ProjectModel
    {
        public ProjectMetaDataModel ProjectMetaDataModel { get; set; }
        public List<TaskModel> Tasks { get; set; }
    }

    /// <summary>A task's fields that always come with the project; the others come as TaskOtherFields when asked for.</summary>
    public class TaskModel
    {
        /// <summary>The fields a TaskModel carries (ID and Summary follow from the order and the outline, Successors from the predecessors).</summary>
        public static readonly int[] FieldTypes =
        {
            (int)kMPP_Field.UniqueID, (int)kMPP_Field.ID, (int)kMPP_Field.OutlineLevel, (int)kMPP_Field.Summary, (int)kMPP_Field.Name,
            (int)kMPP_Field.Start, (int)kMPP_Field.Finish, (int)kMPP_Field.Duration, (int)kMPP_Field.PercentComplete,
            (int)kMPP_Field.Milestone, (int)kMPP_Field.Critical, (int)kMPP_Field.Predecessors, (int)kMPP_Field.Successors,
            (int)kMPP_Field.ResourceNames
        };

        public int UniqueID { get; set; }
        public int OutlineLevel { get; set; }
        public string Name { get; set; }
        public DateTime Start { get; set; }
        public DateTime Finish { get; set; }
        /// <summary>As written in the grid ("3 days").</summary>
        public string Duration { get; set; }
        public decimal PercentComplete { get; set; }
        public bool Milestone { get; set; }
        public bool Critical { get; set; }
        /// <summary>As written in the grid, by task ID ("2FS+1d,3").</summary>
        public string Predecessors { get; set; }
        /// <summary>As written in the grid ("Ann;Bob[50%]").</summary>
        public string ResourceNames { get; set; }
    }

    /// <summary>A task's values of fields a TaskModel does not carry, as text by field id.</summary>
    public class TaskOtherFields
    {
        public int UniqueID { get; set; }
        public Dictionary<int, string> Fields { get; set; }
    }
}
