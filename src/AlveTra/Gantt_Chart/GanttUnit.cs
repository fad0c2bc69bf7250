using System;
using Velvario.MPPPCL.Mpp;

namespace AlveTra.Gantt_Chart
{
  /// <summary>
  /// Static helpers that step, snap and measure dates in timescale units and build the legend tier
  /// texts.
  /// </summary>
  public class GanttUnit
  {

    /// <summary>
    /// Add a number of units to a date
    /// </summary>
    /// <param name="mDate">Date</param>
    /// <param name="mUnitType">Type of Unit such as day</param>
    /// <param name="count">Units</param>
    /// <returns></returns>
    public static DateTime AddUnit(DateTime mDate, UnitsTypes mUnitType, int count)
    {
      DateTime newDate = mDate;

      switch (mUnitType)
      {
        //Minutes
        case UnitsTypes.Minute:
          newDate = mDate.AddMinutes(count); break;
        //Hours
        case UnitsTypes.Hour:
          newDate = mDate.AddHours(count); break;
        //Days
        case UnitsTypes.Day:
          newDate = mDate.AddDays(count); break;
        //Weeks
        case UnitsTypes.Week:
          newDate = mDate.AddDays(count*7); break;
        case UnitsTypes.TenDays:
          //It's trickier with the 10 days unit. A month has three 10 days units
          int mTempDay = 0;
          // Ten-day units are treated as thirds of a 30-day month. Whole groups of three become
          // months, and the remainder becomes 10-day steps on the day number. Example: Jan 25 plus
          // 1 gives day 35, which wraps to Feb and day 5, so the result is Feb 5.
          newDate = mDate.AddMonths(count/3);
          // The C# remainder keeps the sign of count, so a negative count gives a negative offset
          // here. For Jan 5 minus 1 the day becomes -5, which wraps to Dec and day 25, giving Dec
          // 25.
          mTempDay = mDate.Day+10*(count%3);
          if(mTempDay<0)
          {
            newDate = newDate.AddMonths(-1);
            mTempDay +=30;
          }
          else if(mTempDay>30)
          {
            newDate = newDate.AddMonths(1);
            mTempDay -=30;
          }
          // The day shift is measured from the original day, after the month shift, so the time of
          // day is kept.
          newDate = newDate.AddDays(mTempDay-mDate.Day);
          break;
        case UnitsTypes.Month: newDate = mDate.AddMonths(count); break;
        case UnitsTypes.Quarter:
          newDate = mDate.AddMonths(count*3);
          break;
        case UnitsTypes.Half:
          newDate = mDate.AddMonths(count*6);
          break;
        case UnitsTypes.Year: newDate = mDate.AddYears(count); break;
      }

      return newDate;
    }

    /// <summary>
    /// Round a date toward the start. For example, this function rounds a month toward
    /// the start of the month. Meaning that 3/31/2003 would become 3/1/2003. Used to restrict the a start date.
    /// </summary>
    /// <param name="mDate">Date to set</param>
    /// <param name="mUnitType">Unit type such as day</param>
    /// <param name="mWeekStartDay">First day of week</param>
    /// <returns>New Date</returns>
    public static DateTime SetStart(DateTime mDate, UnitsTypes mUnitType, int mWeekStartDay)
    {
      // Passes 1 as mYearStartMonth, which is January.
      return SetStart(mDate, mUnitType, 1, mWeekStartDay);
    }

    /// <summary>
    /// Round a date toward the start. For example, this function rounds a month toward
    /// the start of the month. Meaning that 3/31/2003 would become 3/1/2003. Used to restrict the a start date.
    /// </summary>
    /// <param name="mDate">Date to set</param>
    /// <param name="mUnitType">Unit type such as day</param>
    /// <param name="mYearStartMonth">Starting month for a fiscal year</param>
    /// <param name="mWeekStartDay">First day of week</param>
    /// <returns>New Date</returns>
    public static DateTime SetStart(DateTime mDate, UnitsTypes mUnitType, int mYearStartMonth, int mWeekStartDay)
    {
      DateTime newDate = mDate;

      switch (mUnitType)
      {
        //Minutes
        case UnitsTypes.Minute:
          newDate = new DateTime(mDate.Year, mDate.Month, mDate.Day, mDate.Hour, mDate.Minute, 0); break;
        //Hours
        case UnitsTypes.Hour:
          newDate = new DateTime(mDate.Year, mDate.Month, mDate.Day, mDate.Hour, 0, 0); break;
        //Days
        case UnitsTypes.Day:
          newDate = new DateTime(mDate.Year, mDate.Month, mDate.Day, 0, 0, 0); break;

        //Weeks
        case UnitsTypes.Week:
          // DayOfWeek counts Sunday as 0, so mWeekStartDay uses the same 0..6 numbering. A Sunday
          // with a Monday start gives 0-1 < 0, so the step back is 1-0-7 = -6 days, to the
          // previous Monday.
          if(newDate.DayOfWeek - mWeekStartDay >=0)
            newDate = mDate.AddDays(mWeekStartDay - Convert.ToInt32(newDate.DayOfWeek));
          else
            //Need to subtract back an entire week
            newDate = mDate.AddDays(mWeekStartDay - Convert.ToInt32(newDate.DayOfWeek) - 7);
          newDate = new DateTime(newDate.Year, newDate.Month, newDate.Day, 0, 0, 0);
          break;

        case UnitsTypes.TenDays:
          //The 10 day class is trickier
          int mTempDay;
          // Day 31 is folded into the third bucket; otherwise (31-1)/10*10+1 would give 31 as a
          // bucket start. Buckets start on days 1, 11 and 21, so day 15 gives 11.
          if(mDate.Day<31)
            mTempDay = mDate.Day;
          else
            mTempDay = 30;
          newDate = new DateTime(mDate.Year, mDate.Month,(mTempDay-1)/10*10+1, 0, 0, 0); break;
        case UnitsTypes.Month: newDate = new DateTime(mDate.Year, mDate.Month, 1, 0, 0, 0); break;
        case UnitsTypes.Quarter:
          //Uses the calendar year quarters
          newDate = new DateTime(mDate.Year, (((mDate.Month-1)/3)*3)+1, 1, 0, 0, 0); break;
        case UnitsTypes.Half:
          //Uses the calendar year halves
          newDate = new DateTime(mDate.Year, (((mDate.Month-1)/6)*6)+1, 1, 0, 0, 0); break;
        case UnitsTypes.Year: newDate = new DateTime(mDate.Year, 1, 1, 0, 0, 0); break;
      }

      return newDate;
    }

    /// <summary>
    /// Round a date toward the start. For example, this function rounds a month toward
    /// the start of the month. Meaning that 3/31/2003 would become 3/1/2003. Used to restrict the a start date.
    /// </summary>
    /// <param name="mDate">Date to set</param>
    /// <param name="mUnitType">Unit type such as day</param>
    /// <param name="mYearStartMonth">Starting month for a fiscal year</param>
    /// <param name="mWeekStartDay">First day of week</param>
    /// <param name="mCount">Count</param>
    /// <returns>New Date</returns>
    public static DateTime SetStartCount(DateTime mDate, UnitsTypes mUnitType, int mYearStartMonth, int mWeekStartDay, int mCount)
    {
      DateTime newDate = mDate;
      int t;
      int mDuration;
      switch (mUnitType)
      {
        //Minutes
        case UnitsTypes.Minute:
          if(mCount==0)
          {
            throw new Exception("GanttUnit.SetStartCount: mCount is 0. Avoided divide by 0.");
          }
          // Floors the minute to a multiple of mCount within the hour, so 47 with mCount 15 gives
          // 45. Seconds are dropped.
          newDate = new DateTime(mDate.Year, mDate.Month, mDate.Day, mDate.Hour, (mDate.Minute/mCount)*mCount, 0); break;
        //Hours
        case UnitsTypes.Hour:
          if(mCount==0)
          {
            throw new Exception("GanttUnit.SetStartCount: mCount is 0. Avoided divide by 0.");
          }
          // Floors the hour within the day, so 17 with mCount 6 gives 12.
          newDate = new DateTime(mDate.Year, mDate.Month, mDate.Day, (mDate.Hour/mCount)*mCount, 0, 0);
          break;
        //Days
        case UnitsTypes.Day:
          if(mCount==0)
          {
            throw new Exception("GanttUnit.SetStartCount: mCount is 0. Avoided divide by 0.");
          }
          // Day groups of mCount are counted from the week start, so they line up with week
          // columns. Example: weeks from Monday, mCount 2, a Thursday goes back to Monday; 3 days,
          // and 3/2*2 = 2, gives Wednesday.
          if(newDate.DayOfWeek - mWeekStartDay >=0)
            newDate = mDate.AddDays(mWeekStartDay - Convert.ToInt32(newDate.DayOfWeek));
          else
            //Need to subtract back an entire week
            newDate = mDate.AddDays(mWeekStartDay - Convert.ToInt32(newDate.DayOfWeek) - 7);

          // Both dates still share the same time of day here, so Days is the whole day count. The
          // time is cleared only afterwards.
          mDuration = mDate.Subtract(newDate).Days;
          newDate = newDate.AddDays((mDuration/mCount)*mCount);

          newDate = new DateTime(newDate.Year, newDate.Month, newDate.Day, 0, 0, 0);
          break;

        //Weeks
        case UnitsTypes.Week:
          if(newDate.DayOfWeek - mWeekStartDay >=0)
            newDate = mDate.AddDays(mWeekStartDay - Convert.ToInt32(newDate.DayOfWeek));
          else
            //Need to subtract back an entire week
            newDate = mDate.AddDays(mWeekStartDay - Convert.ToInt32(newDate.DayOfWeek) - 7);
          newDate = new DateTime(newDate.Year, newDate.Month, newDate.Day);
          break;

        case UnitsTypes.TenDays:
          //The 10 day class is trickier
          int mTempDay;
          if(mDate.Day<31)
            mTempDay = mDate.Day;
          else
            mTempDay = 30;
          newDate = new DateTime(mDate.Year, mDate.Month,(mTempDay-1)/10*10+1, 0, 0, 0); break;
        case UnitsTypes.Month:
          if(mCount==0)
          {
            throw new Exception("GanttUnit.SetStartCount: mCount is 0. Avoided divide by 0.");
          }
          // Month groups are counted from January of the same year. August (8) with mCount 3 gives
          // (7/3)*3+1 = 7, which is July.
          t = (((mDate.Month-1)/mCount)*mCount)+1;
          newDate = new DateTime(mDate.Year, 1, 1, 0, 0, 0);
          newDate=newDate.AddMonths(t-1);
          break;
        case UnitsTypes.Quarter:
          if(mCount==0)
          {
            throw new Exception("GanttUnit.SetStartCount: mCount is 0. Avoided divide by 0.");
          }
          //Uses the calendar year quarters
          t = ((((((mDate.Month-1)/3)/mCount)*mCount))*3)+1;
          newDate = new DateTime(mDate.Year, 1, 1, 0, 0, 0);
          newDate=newDate.AddMonths(t-1);
          break;
        case UnitsTypes.Half:
          if(mCount==0)
          {
            throw new Exception("GanttUnit.SetStartCount: mCount is 0. Avoided divide by 0.");
          }
          //Uses the calendar year halves
          t = (((((mDate.Month-1)/6)/mCount)*mCount)*6)+1;
          newDate = new DateTime(mDate.Year, 1, 1, 0, 0, 0);
          newDate=newDate.AddMonths(t-1);
          break;
        case UnitsTypes.Year: newDate = new DateTime(mDate.Year, 1, 1, 0, 0, 0); break;
      }

      return newDate;
    }

    /// <summary>
    /// Round a date toward the finish. For example, this function rounds a month toward
    /// the start of the month. Meaning that 3/31/2003 would become 4/1/2003. Used to restrict the finish date.
    /// </summary>
    /// <param name="mDate">Date to set</param>
    /// <param name="mUnitType">Unit type such as day</param>
    /// <param name="mWeekStartDay">Week start day</param>
    /// <returns>New Date</returns>
    public static DateTime SetFinish(DateTime mDate, UnitsTypes mUnitType, int mWeekStartDay)
    {
      // Passes 1 as mYearStartMonth, which is January.
      return SetFinish(mDate, mUnitType, 1, mWeekStartDay);
    }

    /// <summary>
    /// Round a date toward the finish. For example, this function rounds a month toward
    /// the start of the month. Meaning that 3/31/2003 would become 4/1/2003. Used to restrict the finish date.
    /// </summary>
    /// <param name="mDate">Date to set</param>
    /// <param name="mUnitType">Unit type such as day</param>
    /// <param name="mYearStartMonth">Start month for fiscal year</param>
    /// <param name="mWeekStartDay">Week start day</param>
    /// <returns>New Date</returns>
    public static DateTime SetFinish(DateTime mDate, UnitsTypes mUnitType, int mYearStartMonth, int mWeekStartDay)
    {
      DateTime newDate = mDate;

      switch (mUnitType)
      {
        //Minutes
        case UnitsTypes.Minute:
          // The finish is always strictly after mDate's unit start. A date already on a boundary
          // moves a full unit, so 10:05:00 gives 10:06.
          newDate = new DateTime(mDate.Year, mDate.Month, mDate.Day, mDate.Hour, mDate.Minute, 0);
          newDate = newDate.AddMinutes(1);
          break;
        //Hours
        case UnitsTypes.Hour:
          newDate = new DateTime(mDate.Year, mDate.Month, mDate.Day, mDate.Hour, 0, 0);
          newDate = newDate.AddHours(1);
          break;
        //Days
        case UnitsTypes.Day:
          newDate = new DateTime(mDate.Year, mDate.Month, mDate.Day, 0, 0, 0);
          newDate = newDate.AddDays(1);
          break;

        //Weeks
        case UnitsTypes.Week:
          newDate=new DateTime(mDate.Year,mDate.Month,mDate.Day,0,0,0);
          // This adds 1 to 7 days and never 0, because the C# remainder keeps its sign and so lies
          // in -6..0. With weeks starting Monday (1), a Wednesday (3) gives (1-3-7)%7+7 = 5 days
          // to the next Monday. A Monday gives 7, a full week.
          newDate = newDate.AddDays((mWeekStartDay - Convert.ToInt32(newDate.DayOfWeek) - 7) % 7 + 7);
          break;

        case UnitsTypes.TenDays:
          //The 10 day class is trickier
          int mTempDay;
          if(mDate.Day<31)
            mTempDay = mDate.Day;
          else
            mTempDay = 30;
          newDate = new DateTime(mDate.Year, mDate.Month,(mTempDay-1)/10*10+1, 0, 0, 0);
          // This moves to the next bucket start. From day 21, AddUnit wraps to day 1 of the next
          // month, so Jan 25 finishes at Feb 1.
          newDate=GanttUnit.AddUnit(newDate,UnitsTypes.TenDays,1);
          break;
        case UnitsTypes.Month:
          newDate = new DateTime(mDate.Year, mDate.Month, 1, 0, 0, 0);
          newDate=newDate.AddMonths(1);
          break;
        case UnitsTypes.Quarter:
          newDate = new DateTime(mDate.Year, 1, 1, 0, 0, 0);
          // Starting from Jan 1 and using AddMonths lets a fourth-quarter date roll into the next
          // year instead of asking for month 13. November gives Jan 1 of the next year.
          newDate = newDate.AddMonths((((mDate.Month-1)/3)+1)*3);
          break;
        case UnitsTypes.Half:
          newDate = new DateTime(mDate.Year, 1, 1, 0, 0, 0);
          newDate = newDate.AddMonths((((mDate.Month-1)/6)+1)*6);
          break;
        // For year 9999 this throws ArgumentOutOfRangeException.
        case UnitsTypes.Year: newDate = new DateTime(mDate.Year+1, 1, 1, 0, 0, 0); break;
      }

      return newDate;
    }

    /// <summary>
    /// Round a date toward the finish. For example, this function rounds a month toward
    /// the start of the month. Meaning that 3/31/2003 would become 4/1/2003. Used to restrict the finish date.
    /// </summary>
    /// <param name="mStart">Start date</param>
    /// <param name="mDate">Date</param>
    /// <param name="mUnitType">Unit type such as day</param>
    /// <param name="mYearStartMonth">Start-month for fiscal year</param>
    /// <param name="mWeekStartDay">Week start day</param>
    /// <param name="mCount">Count</param>
    /// <returns></returns>
    public static DateTime SetFinishCount(DateTime mStart, DateTime mDate, UnitsTypes mUnitType, int mYearStartMonth, int mWeekStartDay, int mCount)
    {
      DateTime newDate;

      newDate = SetFinish(mDate, mUnitType, mYearStartMonth, mWeekStartDay);
      int dif = UnitsDif(mStart,newDate,mUnitType);
      // Pads the finish so that the unit count from mStart is a whole multiple of mCount. Example:
      // Day units, mCount 7 and 10 days add 4 more days, giving 14. mCount must be nonzero; 0
      // raises DivideByZeroException here.
      if(dif%mCount!=0)
      {
        newDate = AddUnit(newDate, mUnitType, mCount-dif%mCount);
      }

      return newDate;
    }

    /// <summary>
    /// Determines the number of full units between two dates. For example, 1 week would be counted
    /// as 7 full days.
    /// </summary>
    /// <param name="mStart">Date to start with</param>
    /// <param name="mFinish">Date to finish with</param>
    /// <param name="mUnitType">Unit type such as day</param>
    /// <returns></returns>
    public static int UnitsDif(DateTime mStart, DateTime mFinish, UnitsTypes mUnitType)
    {
      int dif = 0;
      TimeSpan ts;
      int DIR = 1;

      // The dates are swapped so the calendar formulas work on a forward span. DIR restores the
      // sign on return.
      if(mStart.Ticks > mFinish.Ticks)
      {
        //Reverse them
        DateTime tDate;
        tDate = mFinish;
        mFinish = mStart;
        mStart = tDate;
        DIR = -1;
      }

      switch (mUnitType)
      {
        //Minutes
        case UnitsTypes.Minute:
          ts = mFinish.Subtract(mStart);
          dif = (int)ts.TotalMinutes;
          break;
        //Hours
        case UnitsTypes.Hour:
          ts = mFinish.Subtract(mStart);
          dif = (int)ts.TotalHours;
          break;
        //Days
        case UnitsTypes.Day:
          ts = mFinish.Subtract(mStart);
          dif = (int)ts.TotalDays;
          break;

        case UnitsTypes.Week:
          ts = mFinish.Subtract(mStart);
          // The cast applies before the division, so this is integer division: 13.9 days give 13/7
          // = 1 week.
          dif = (int)ts.TotalDays / 7;
          break;
        case UnitsTypes.TenDays:
          //A month has three ten days periods
          dif  = (mFinish.Year-mStart.Year)*12*3;
          dif += (mFinish.Month-mStart.Month)*3;
          dif += (mFinish.Day-mStart.Day)/10;
          break;
        case UnitsTypes.Month:
          // The day of month is ignored, so Jan 31 to Feb 1 counts as one month.
          dif = (mFinish.Year-mStart.Year)*12;
          dif += mFinish.Month-mStart.Month;
          break;
        case UnitsTypes.Quarter:
          dif  = (mFinish.Year-mStart.Year)*4;
          // This counts whole 3-month spans of the month difference, not quarter boundaries
          // crossed. Mar to Apr of one year gives 0, and Nov 2020 to Feb 2021 gives 4 + (-9)/3 =
          // 1.
          dif += (mFinish.Month-mStart.Month)/3;
          break;
        case UnitsTypes.Half:
          dif =  (mFinish.Year-mStart.Year)*2;
          dif += (mFinish.Month-mStart.Month)/6;
          break;
        case UnitsTypes.Year:
          dif = mFinish.Year-mStart.Year;
          break;
      }

      return dif*DIR;
    }

    /// <summary>
    /// Determines the number of full units between two dates. For example, 1 week would be counted
    /// as 7 full days. The difference in units is then divided by the count which
    /// is the number of units that make up one tick.
    /// </summary>
    /// <param name="mStart">Date to start with</param>
    /// <param name="mFinish">Date to finish with</param>
    /// <param name="mUnitType">Unit type such as day</param>
    /// <param name="mCount">Count</param>
    /// <returns></returns>
    public static int UnitsDifCount(DateTime mStart, DateTime mFinish, UnitsTypes mUnitType, int mCount)
    {
      if(mCount==0)
      {
        throw new Exception("GanttUnit.UnitsDifCount: mCount is 0. Avoided divide by 0.");
      }
      // Integer division truncates toward zero, so partial ticks are dropped in either direction.
      return UnitsDif(mStart, mFinish, mUnitType)/mCount;
    }
    /// <summary>
    /// Determines the absolute size of a unit as defined by the user using the unit size property (mUnitSize) and
    /// the x zoom property (xZoom).
    /// </summary>
    /// <param name="mTimescale"></param>
    /// <param name="mDatePattern"></param>
    /// <param name="xZoom">X zoom level</param>
    /// <returns>Unit size. For example, arcinches.</returns>
    public static float GetUnitSize(Timescale mTimescale, MPPDatePattern mDatePattern, int xZoom)
    {
      return GetUnitSize(mTimescale, mDatePattern, xZoom, false, 0);
    }
    /// <summary>
    /// Determines the absolute size of a unit as defined by the user using the unit size property (mUnitSize) and
    /// the x zoom property (xZoom).
    /// </summary>
    /// <param name="mTimescale"></param>
    /// <param name="mDatePattern"></param>
    /// <param name="xZoom">X zoom level</param>
    /// <param name="mUseSpecifiedUnitSize">True to use unit size provided. False to use time scale size.</param>
    /// <param name="mUnitSize">Arc-size of unit. Applicable only if mUseSpeceifiedUnitSize is set to true.</param>
    /// <returns>Unit size. For example, arcinches.</returns>
    public static float GetUnitSize(Timescale mTimescale, MPPDatePattern mDatePattern, int xZoom, bool mUseSpecifiedUnitSize, int mUnitSize)
    {
      if(!mUseSpecifiedUnitSize)
      {
        mUnitSize = mDatePattern.GetSize(mTimescale);
      }
      // Size and xZoom are both percentages, applied in float so nothing truncates. A size of 50
      // at 120% and 200% gives 120.
      return ((float)mUnitSize*(float)mTimescale.Size/100*(float)xZoom/100);
    }
    /// <summary>
    /// Determines the step value for the number of units. For example, if mUnitType=Minute, mSize = 1 and mCount=1, the resulting
    /// number will be 1 minute / (Size of unit mSize * Size of Time tick). For more advanced arguments, the function
    /// will divide the step for the value of mCount.
    /// </summary>
    /// <param name="mTimescale"></param>
    /// <param name="mDatePattern"></param>
    /// <param name="mUnitType">Unit Type</param>
    /// <param name="mSize">Unit size | 0=Small, 1=Medium, 2=Large</param>
    /// <param name="mCount">Number of units</param>
    /// <param name="mSame">Indicates whether the step function should be applied to the top and bottom</param>
    /// <param name="xZoom">X zoom level</param>
    /// <returns>Step</returns>
    public static float GetStep(Timescale mTimescale, MPPDatePattern mDatePattern, UnitsTypes mUnitType, int mSize, int mCount, bool mSame, int xZoom)
    {
      return GetStep(mTimescale, mDatePattern, mUnitType, mSize, mCount, mSame, xZoom, -1);
    }

    /// <summary>
    /// Determines the step value for the number of units. For example, if mUnitType=Minute, mSize = 1 and mCount=1, the resulting
    /// number will be 1 minute / (Size of unit mSize * Size of Time tick). For more advanced arguments, the function
    /// will divide the step for the value of mCount.
    /// </summary>
    /// <param name="mTimescale"></param>
    /// <param name="mDatePattern"></param>
    /// <param name="mUnitType">Unit Type</param>
    /// <param name="mSize">Unit size | 0=Small, 1=Medium, 2=Large</param>
    /// <param name="mCount">Number of units</param>
    /// <param name="mSame">Indicates whether the step function should be applied to the top and bottom</param>
    /// <param name="xZoom">X zoom level</param>
    /// <param name="mUnitSize">Specified unit size.</param>
    /// <returns>Step</returns>
    public static float GetStep(Timescale mTimescale, MPPDatePattern mDatePattern, UnitsTypes mUnitType, int mSize, int mCount, bool mSame, int xZoom, int mUnitSize)
    {
      double step=1;

      // A value of -1 in mUnitSize means the size is taken from the date pattern.
      step = GetUnitSize(mTimescale, mDatePattern, xZoom, mUnitSize!=-1, mUnitSize);

      // Scales by how many units fit in a day: 1440 for minutes, 1/7 for weeks, and 1/(365/12) per
      // month for month, quarter and half.
      switch (mUnitType)
      {
        case UnitsTypes.Minute: step *= (24*60);break;//Minutes in a day
        case UnitsTypes.Hour:   step *= 24;break;	//Hours in a day
        case UnitsTypes.Day:    step *= 1;break; //days in day
        case UnitsTypes.Week:   step /= 7; break;//Days in a week
        case UnitsTypes.TenDays: step /= 10;break;	//Days in a ten days unit
        case UnitsTypes.Month: step /= 30.416666666666668;break;//Days in a month
        case UnitsTypes.Quarter: step /= (30.416666666666668*3);break;//Days in a trimester
        case UnitsTypes.Half: step /= (30.416666666666668*6);break;//Days in a semester
        case UnitsTypes.Year: step /= 365; break;//Days in a year
      }

      // A tick spans mCount units, so the step shrinks by mCount. In double arithmetic an mCount
      // of 0 yields Infinity rather than an exception.
      step /= mCount;

      return (float)step;
    }

    /// <summary>
    /// Returns the appropriate text given the unit type for the bottom legend tier.
    /// For example, while 3/1/2003 would produce 1 if the minute type is selected,
    /// 3 would be produced if week is represented instead.
    /// </summary>
    /// <param name="mDate">Date</param>
    /// <param name="mUnitType">Unit Type</param>
    /// <returns>Text representing given date.</returns>
    public static string GetBottomText(DateTime mDate, UnitsTypes mUnitType)
    {
      int s = Global.app.OptionsViewDate.Order; // 0=MDY,1=DMY,2=DYM,3=MYD,4=YMD,5=YDM
      string c = Global.app.OptionsViewDate.Separator;
      string date = "";
      switch (mUnitType)
      {
        case UnitsTypes.Minute: date = mDate.Minute.ToString(); break;
        case UnitsTypes.Hour: date = mDate.Hour.ToString(); break;
        // Uses the first letter of the current culture's abbreviated day name.
        case UnitsTypes.Day: date = mDate.ToString("ddd")[0].ToString(); break;
        case UnitsTypes.Week:
          String sday = mDate.Day.ToString();
          String smonth = mDate.Month.ToString();
          // Orders 0, 3 and 4 put the month before the day; the rest put the day first.
          if(s==0 || s== 3 || s== 4)
            date = smonth + c + sday;
          else
            date = sday + c + smonth;

            break;
        case UnitsTypes.TenDays:
          // These letters match the SetStart buckets that start on days 1, 11 and 21.
          if(mDate.Day<11)
            date="B";
          else if(mDate.Day<21)
            date="M";
          else
            date="E";
          break;
        case UnitsTypes.Month: date = mDate.ToString("MMM"); break;
        case UnitsTypes.Quarter:
          date = "Qtr "+(((mDate.Month-1)/3)+1);
          break;
        case UnitsTypes.Half:
          date = "H"+(((mDate.Month-1)/6)+1);
          break;
        case UnitsTypes.Year: date = "'"+mDate.ToString("yy"); break;
      }
      return date;
    }

    /// <summary>
    /// Returns the appropriate text given the unit type for the middle legend tier.
    /// For example, 3/1/2003 would return Sun, 3/2/2003 if the day unit type was selected.
    /// </summary>
    /// <param name="mDate">Date</param>
    /// <param name="mUnitType">Unit Type</param>
    /// <returns>Text representing given date.</returns>
    public static string GetMiddleText(DateTime mDate, UnitsTypes mUnitType)
    {
      int s = Global.app.OptionsViewDate.Order; // 0=MDY,1=DMY,2=DYM,3=MYD,4=YMD,5=YDM
      string c = Global.app.OptionsViewDate.Separator;
      string date = "";
      switch (mUnitType)
      {
        case UnitsTypes.Minute: date = mDate.ToString("t"); break;
        case UnitsTypes.Hour: date = mDate.ToString("t"); break;
        case UnitsTypes.Day:
          date = mDate.ToString("ddd");
          String day = mDate.ToString("dd");
          String monthaux = mDate.ToString("MMM");
          if(s==0 || s== 3 || s== 4)
            date = date + " " + monthaux + " " + day;
          else
            date = date + " " + day + " " + monthaux;
          break;
        case UnitsTypes.Week:
          String weekday = mDate.Day.ToString() + ",";
          String weekmonth = mDate.ToString("MMM");
          String weekyear = "'" + mDate.ToString("yy");

          if(s==0)
            date = weekmonth + " " + weekday + " " + weekyear;
          if(s==1)
            date = weekday + " " + weekmonth + " " + weekyear;
          if(s==2)
            date = weekday + " " + weekyear + " " + weekmonth;
          if(s==3)
            date = weekmonth + " " + weekyear + " " + weekday;
          if(s==4)
            date = weekyear + " " + weekmonth + " " + weekday;
          if(s==5)
            date = weekyear + " " + weekday + " " + weekmonth;
          // The weekday text ends in a comma, and when it lands last (orders 3 and 4) the comma is
          // trimmed. Order must be 0..5; otherwise date stays empty and indexing its last
          // character throws.
          if(date[date.Length-1]==',')
            date=date.Substring(0,date.Length-1);
          break;
        case UnitsTypes.TenDays:
          String stenday = mDate.Day.ToString();
          String smonth10day = mDate.ToString("MMMM");
          if(s==0 || s== 3 || s== 4)
            date = smonth10day + " " + stenday;
          else
            date = stenday + " " + smonth10day;
          break;
        case UnitsTypes.Month: date = mDate.ToString("MMMM"); break;
        case UnitsTypes.Quarter:
          // Month is 1..12, so sq is always 1..4 and one suffix always applies.
          int sq = ((mDate.Month-1)/3)+1;
          String formatq="";
          if(sq==1)
            formatq = "st";
          if(sq==2)
            formatq = "nd";
          if(sq==3)
            formatq = "rd";
          if(sq==4)
            formatq = "th";

          date = sq+""+formatq+" Quarter";
          break;
        case UnitsTypes.Half:
          int shalf = ((mDate.Month-1)/6)+1;
          String formath="";
          if(shalf==1)
            formath = "st";
          if(shalf==2)
            formath = "nd";

          date = shalf+""+formath+" Half";
          break;
        case UnitsTypes.Year: date = mDate.ToString("yyyy"); break;
      }
      return date;
    }

    /// <summary>
    /// Returns the appropriate text given the unit type for the top legend tier.
    /// For example, 3/1/2003 would return Sun, 3/2/2003 if the day unit type was selected.
    /// </summary>
    /// <param name="mDate">Date</param>
    /// <param name="mUnitType">Unit Type</param>
    /// <returns>Text representing given date.</returns>
    public static string GetTopText(DateTime mDate, UnitsTypes mUnitType)
    {
      int s = Global.app.OptionsViewDate.Order; // 0=MDY,1=DMY,2=DYM,3=MYD,4=YMD,5=YDM
      string c = Global.app.OptionsViewDate.Separator;
      string date = "";
      switch (mUnitType)
      {
        case UnitsTypes.Minute: date = mDate.ToString("t"); break;
        case UnitsTypes.Hour: date = mDate.ToString("t"); break;
        case UnitsTypes.Day:
          date = mDate.ToString("ddd");
          String day = mDate.ToString("dd");
          String monthaux = mDate.ToString("MMM");
          if(s==0 || s== 3 || s== 4)
            date = date + " " + monthaux + " " + day;
          else
            date = date + " " + day + " " + monthaux;
          break;
        case UnitsTypes.Week:
          String weekday = mDate.Day.ToString()+",";
          String weekmonth = mDate.ToString("MMM");
          String weekyear = "'"+mDate.ToString("yy");

          if(s==0)
            date = weekmonth + " " + weekday + " " + weekyear;
          if(s==1)
            date = weekday + " " + weekmonth + " " + weekyear;
          if(s==2)
            date = weekday + " " + weekyear + " " + weekmonth;
          if(s==3)
            date = weekmonth + " " + weekyear + " " + weekday;
          if(s==4)
            date = weekyear + " " + weekmonth + " " + weekday;
          if(s==5)
            date = weekyear + " " + weekday + " " + weekmonth;
          // The same trimming and 0..5 requirement as in GetMiddleText apply here.
          if(date[date.Length-1]==',')
            date=date.Substring(0,date.Length-1);
          break;
        case UnitsTypes.TenDays:
          String stenday = mDate.Day.ToString();
          String smonth10day = mDate.ToString("MMMM");
          if(s==0 || s== 3 || s== 4)
            date = smonth10day + " " + stenday;
          else
            date = stenday + " " + smonth10day;
          break;
        case UnitsTypes.Month: date = mDate.ToString("MMMM"); break;
        case UnitsTypes.Quarter:
          int sq = ((mDate.Month-1)/3)+1;
          String formatq="";
          if(sq==1)
            formatq = "st";
          if(sq==2)
            formatq = "nd";
          if(sq==3)
            formatq = "rd";
          if(sq==4)
            formatq = "th";

          date = sq+""+formatq+" Quarter";
          break;
        case UnitsTypes.Half:
          int shalf = ((mDate.Month-1)/6)+1;
          String formath="";
          if(shalf==1)
            formath = "st";
          if(shalf==2)
            formath = "nd";

          date = shalf+""+formath+" Half";
          break;
        case UnitsTypes.Year: date = mDate.ToString("yyyy"); break;
      }
      return date;
    }

    /// <summary>
    /// Compares count two upper and lower unit counts to see if they are within range of one another.
    /// </summary>
    /// <param name="lowerUnit">Unit type of the lower count</param>
    /// <param name="lowerCount">Lower unit count</param>
    /// <param name="upperUnit">Unit type of the upper count</param>
    /// <param name="upperCount">Upper unit count</param>
    /// <returns></returns>
    public static bool Compare(UnitsTypes lowerUnit, int lowerCount, UnitsTypes upperUnit, int upperCount)
    {
      int upperMin=0;
      int lowerMin=0;

      // Both sides are converted to minutes using 30-day months and 360-day years. Example: 2
      // weeks and 14 days both give 20160, so the result is true.
      switch (lowerUnit)
      {
        case UnitsTypes.Minute: lowerMin = (lowerCount);break;
        case UnitsTypes.Hour: lowerMin = 60 * (lowerCount); break;
        case UnitsTypes.Day:  lowerMin = 60 * 24 * (lowerCount); break;
        case UnitsTypes.Week: lowerMin = 60 * 24 * 7 * (lowerCount); break;
        case UnitsTypes.TenDays: lowerMin = 60 * 24 * 10 * (lowerCount); break;
        case UnitsTypes.Month: lowerMin = 60 * 24 * 30 * (lowerCount); break;
        case UnitsTypes.Quarter: lowerMin = 60 * 24 * 30 * 3 * (lowerCount); break;
        case UnitsTypes.Half:  lowerMin = 60 * 24 * 30 * 6 * (lowerCount);  break;
        // A year is 518400 minutes here, so counts above 4142 years go past the int range.
        case UnitsTypes.Year: lowerMin = 60 * 24 * 30 * 12 * (lowerCount); break;
      }

      switch (upperUnit)
      {
        case UnitsTypes.Minute: upperMin = (upperCount);break;
        case UnitsTypes.Hour: upperMin = 60 * (upperCount); break;
        case UnitsTypes.Day:  upperMin = 60 * 24 * (upperCount); break;
        case UnitsTypes.Week: upperMin = 60 * 24 * 7 * (upperCount); break;
        case UnitsTypes.TenDays: upperMin = 60 * 24 * 10 * (upperCount); break;
        case UnitsTypes.Month: upperMin = 60 * 24 * 30 * (upperCount); break;
        case UnitsTypes.Quarter: upperMin = 60 * 24 * 30 * 3 * (upperCount); break;
        case UnitsTypes.Half:  upperMin = 60 * 24 * 30 * 6 * (upperCount);  break;
        case UnitsTypes.Year: upperMin =  60 * 24 * 30 * 12 * (upperCount); break;
      }

      return lowerMin <= upperMin;
    }



  }
}
