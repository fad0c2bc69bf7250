using System.Collections.Generic;
using AlveTra.Collaborative_Gantt_Chart;

namespace AlveTra.Utility
{
    /// <summary>The host's bar that shows a collaboration session: its users with their colors and the connection state.</summary>
    public interface ICollaborationInfo
    {
        List<NameAndColor> NameAndColors { get; set; }
        void RefreshOnlineUsers();
        void SetRightText(string text);
    }
}
