using Velvario.MPPPCL.Mpp;

namespace AlveTra.PMO.TeamMembersPlanner
{
    /// <summary>
    /// The host's side of the team members planner: its scroll bar and the dialogs the planner asks for.
    /// </summary>
    public interface ITeamMembersPlannerControlActionsListener
    {
        void SetVerticalScrollValue(int value);
        void ShowTaskInformationDialog(Task task);
        void ShowTimescaleDialog();
        void ShowZoomDialog();
    }
}
