/*
 * Pairs a resource with its scheduled rollup assignments, each wrapped with its row.
 */
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Mpp;

namespace AlveTra.PMO.TeamMembersPlanner.Models
{
    public class TeamMemberItem
    {
        public Resource Resource { get; private set; }
        public IReadOnlyList<AssignmentItem> Assignments { get; private set; }

        public TeamMemberItem(Resource resource)
        {
            Resource = resource;
            // The array is filled once, here, so later changes to the resource's assignments are
            // not reflected.
            Assignments = resource.RollupAssignments.Scheduled.Select(ra => new AssignmentItem
            {
                ResourceAssignment = ra,
                Row = ra.Row
            }).ToArray();
        }
    }
}
