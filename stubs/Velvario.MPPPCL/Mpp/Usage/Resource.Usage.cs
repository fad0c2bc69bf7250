// Stand-in for the maker's project-file library Velvario.MPPPCL: what the resource usage view sets on the "Unassigned" resource.
using System.Collections.Generic;
using Velvario.MPPPCL.Support.Collections;

namespace Velvario.MPPPCL.Mpp
{
    public partial class Resource
    {
        public MPPBool Assignment;
        public MPPPercent Peak;
    }

    public static class ResourceAssignmentsCollection
    {
        /// <summary>Adds the assignments of a list such as MPPFile.GetAllUnassigned()</summary>
        public static void AddRange(this List<ResourceAssignment> assignments, ArrayList items)
        {
            foreach (ResourceAssignment a in items)
                assignments.Add(a);
        }
    }
}
