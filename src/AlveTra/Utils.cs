using System;

namespace AlveTra
{
    public static class Utils
    {
        /// <summary>The Guid of the team members planner view.</summary>
        public static readonly Guid TeamMembersPlannerGuid = new Guid("5b1c0a7e-3d2f-4e8a-9c61-7f04d2b8e913");
    }
}
