using System;
using Velvario.HPV_Solo.Screens.Task_Usage;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using AlveTra.Screens;

namespace Velvario.HPV_Solo.Screens.Resource_Usage
{
    public class RUCachedColumns : TUCachedColumns, IDisposable
    {
        public RUCachedColumns(MPPFile mFile, ScreenControl _Screen) : base(mFile, _Screen)
        {
        }

		// Basically, this thing has to produce a list of the sum of the durations for each of the resources that it's given for this task.
		public override Hashtable CreateColumn(System.DateTime start, System.DateTime finish)
		{
			// One table holds mixed keys: each assignment, each resource, the "Unassigned" string
			// and each unassigned task. Hashtable.Add throws if a key repeats.
			Hashtable answer = new Hashtable();
			foreach (Resource r in Screen.AllResources)
			{
				if (r.IsNull) continue;
				MPXDuration res = new MPXDuration(0, 1); // Only need zero here - the 1 means 1 duration unit ie. days.
				res.Overallocated = false;
				if (r.Type.ResourceType == MPPResourceTypeEnum.Material)
				{
					// Change this thing's label to blank.  Its type will be reapplied later;
					// notice that I'm not blanking the column variable, that must stay intact.
					res.ResourceMaterialLabel = " ";
				}
				foreach (ResourceAssignment ra in r.ResourceAssignments)
				{
					MPXDuration d = ra.TPDList.GetDurationForInterval(start, finish, false);
					if (ra.Resource.Type.ResourceType == MPPResourceTypeEnum.Material)
					{
						// See above.
						d.ResourceMaterialLabel = " ";
					}
                    if (ra.Task.IsActive) {
                        // Only active tasks are scaled by peak units, so 2 days at 1.5 units gives
                        // 3. Inactive ones keep the raw interval duration and stay out of the
                        // resource total.
                        d.Duration *= (double)ra.AssignmentPeakUnits;
                    }

                    answer.Add(ra, d);
                    if (ra.Task.IsActive)
                    {
                        res.Duration += d.Duration;
                    }
                    res.Type = d.Type;  // The last one is good enough, I think.  All resource assignments should be Time.
					if (d.Overallocated)
					{
						// Note, some other method is supposed to mark overallocation for the individual parts.
						res.Overallocated = true;
					}
				}
				// This fallback runs only when no assignment was flagged overallocated.
				if (!res.Overallocated)
				{
					// Intentionally, we check the resource as a whole and not just via the individual assignments.
					res.Overallocated = r.TPDList.GetIntervalOverallocation(start, finish);
				}
				// The check avoids an Add exception when the resource key is already present.
				if (!answer.Contains(r)) answer.Add(r, res);
			}
			// Now the "Unassigned" tasks. 
			MPXDuration unassigned = new MPXDuration(0,0);

			answer.Add("Unassigned", unassigned);
			foreach (Task t in mFile.AllTasks)
			{
				if (t.Unassigned)
				{
					MPXDuration d = t.TPDList.GetDurationForInterval(start, finish, false);
					answer.Add(t, d);
					unassigned.Duration += d.Duration;
					unassigned.Type = d.Type;
				}
			}

			return answer;
		}

        #region IDisposable Support
        public void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
