// Stand-in for Velvario.TeamScheduling.Models: how a team member's day stands in the team schedule.
namespace Velvario.TeamScheduling.Models
{
    public enum DayStatusValues
    {
        Free,
        NonWorking,
        TimeOff,
        OneCall,
        OverAllocated
    }
}
