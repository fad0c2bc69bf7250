/*
 * Holds the date position and scale settings of a usage time chart. ChangeDate moves hDate by a
 * step measured in the unit chosen by bottomUnitsIndex.
 */
using System;

using Velvario.MPPPCL.Mpp;

namespace Velvario.HPV_Solo.Screens.Task_Usage
{
    public class UnitUsage
	{
		internal DateTime hDate;
		internal int height;
		internal int width;
		int m_bottomUnitsIndex = 3; // 3 days
		int m_topUnitsIndex = 2;    // 1 week
		MPPFile mFile; 

		bool nonWorkingEnabled = false;
		int m_sizeIndex = 0;

		/// <summary>
		/// Index 3 steps in days, 2 in weeks, 1 in months and 0 in years. The index is fixed at 3,
		/// so a step of -2 moves two days back. A failed date step is caught and leaves hDate
		/// unchanged.
		/// </summary>
		public void ChangeDate(int step)
		{
			try
			{
				if (step == 0)
					return;

				switch (bottomUnitsIndex) 
				{
					case 3 : 
						hDate = hDate.AddDays(step);
						break;
					case 2 :
						hDate = hDate.AddDays(7*step);
						break;
					case 1 :
						hDate = hDate.AddMonths(step);
						break;
					case 0 :
						hDate = hDate.AddYears(step);
						break;
				}
			}
			catch(System.Exception ){};
		}

		/// <summary>
		/// A default DateTime with zero ticks is replaced by the current time.
		/// </summary>
		public UnitUsage(MPPFile mFile, DateTime startDate, bool nonWorkingEnabled)
		{
			this.mFile = mFile;
			if (startDate.Ticks == 0)
			{
				startDate = DateTime.Now;
			}
			this.hDate = new DateTime(startDate.Ticks);
			this.nonWorkingEnabled = nonWorkingEnabled;
		}

		public int bottomUnitsIndex
		{
			get { return m_bottomUnitsIndex; }
			// Assigned values are discarded, so the index always stays 3.
			set{;}
		}
		public int topUnitsIndex
		{
			get { return m_topUnitsIndex; }
			set{;}
		}
		public int sizeIndex
		{
			get { return m_sizeIndex; }
			set { m_sizeIndex = value; }
		}
	}
}
