/*
 * Wraps one resource assignment with its row and last drawn rectangle. It can also find the
 * matching task in the open project file when the assignment's team project is that file. Clone
 * copies the rectangle but shares the assignment object.
 */
using System;
using Velvario.MPPPCL.Mpp;
using Velvario.TeamScheduling;
using Velvario.TeamScheduling.API.Models;
using AlveTra.PseudoDrawing;

namespace AlveTra.PMO.TeamMembersPlanner.Models
{
  public class AssignmentItem
  {
    public ResourceAssignment ResourceAssignment { get; set; }
    public int Row { get; set; }
    public DrawingInfo DrawingInfo { get; set; }

    /// <summary>
    /// Returns null when the project is not the open one or any lookup throws; every exception is
    /// swallowed here.
    /// </summary>
    public Task GetLocalTask()
    {
      try
      {
        var assignmentInfo = ResourceAssignment.Tag as AssignmentInfo;
        var taskInfo = TeamWorkSchedule.Instance.GetTaskById(assignmentInfo.TeamTaskId);
        var projectInfo = TeamWorkSchedule.Instance.GetProjectById(taskInfo.TeamProjectId);

        bool localProject =
          ((TeamSchedulingAppInterop.GetDrive365FileId()) == projectInfo.GUID) ||
          (projectInfo.GUID == "local-file");

        if (localProject)
        {
          return TeamSchedulingAppInterop.GetProjectFile().getTaskByUniqueID(taskInfo.TaskUniqueId);
        }
      }
      catch (Exception)
      { }
      return null;
    }

    public AssignmentItem Clone()
    {
      return new AssignmentItem()
      {
        ResourceAssignment = ResourceAssignment,
        Row = Row,
        DrawingInfo = DrawingInfo.Clone()
      };
    }
  }


}
