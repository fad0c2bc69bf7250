// Stand-in for the maker's project-file library Velvario.MPPPCL: the typed field values (flags, percents, costs, work, colours, fonts, links).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Velvario.MPPPCL.Mpp
{
    public class MPPBool
    {
        public bool Bool;

        public MPPBool(MPPFile file, bool value)
        {
            Bool = value;
        }

        public MPPBool(MPPFile file, string value) : this(file, value.Trim().ToLowerInvariant() == "true" || value.Trim().ToLowerInvariant() == "yes")
        {
        }

        public static implicit operator bool(MPPBool value)
        {
            return value != null && value.Bool;
        }

        public string ToString(Lang lang)
        {
            return lang.ValueForKey(Bool ? "kBool_yes" : "kBool_no");
        }
    }

    public class MPPPercent
    {
        public decimal Percent;

        public MPPPercent(MPPFile file, decimal percent)
        {
            Percent = percent;
        }

        public MPPPercent(MPPFile file, double percent) : this(file, (decimal)percent)
        {
        }

        public MPPPercent(MPPFile file, int percent) : this(file, (decimal)percent)
        {
        }

        /// <summary>Reads "50%" or "50".</summary>
        public MPPPercent(MPPFile file, string percent) : this(file, decimal.Parse(percent.Trim().TrimEnd('%'), CultureInfo.InvariantCulture))
        {
        }

        public bool IsCompleted
        {
            get { return Percent >= 100; }
        }

        /// <summary>100% is shown only when the value is really complete (99.6% reads 99%).</summary>
        public bool CanShow100Percent
        {
            get { return IsCompleted; }
        }

        public override string ToString()
        {
            decimal p = Math.Round(Percent);
            return (p >= 100 && !CanShow100Percent ? 99 : p).ToString(CultureInfo.InvariantCulture) + "%";
        }
    }

    public class MPPCost
    {
        MPPFile mFile;
        public decimal Cost;

        public MPPCost(MPPFile file, decimal cost)
        {
            mFile = file;
            Cost = cost;
        }

        public override string ToString()
        {
            return Cost.ToString("C", mFile.CurrencyFormat);
        }
    }

    /// <summary>A moment: Date holds the date and the time of day.</summary>
    public class MPPDate : IComparable
    {
        public DateTime Date;

        public MPPDate(MPPFile file, DateTime date)
        {
            Date = date;
        }

        public long Ticks
        {
            get { return Date.Ticks; }
        }

        public static implicit operator DateTime(MPPDate date)
        {
            return date.Date;
        }

        public static implicit operator MPPDate(DateTime date)
        {
            return new MPPDate(null, date);
        }

        public string ToString(int pattern)
        {
            return Date == DateTime.MinValue ? "NA" : MPPDatePattern.Format(Date, pattern);
        }

        /// <summary>The date in the default date pattern, as "Mon 1/8/24".</summary>
        public override string ToString()
        {
            return ToString(new OptionsViewDate().Default);
        }

        public string ToShortDate()
        {
            return MPPDatePattern.Format(Date, 1);
        }

        public string ToShortDateString()
        {
            return Date.ToShortDateString();
        }

        public int CompareTo(object other)
        {
            return Date.CompareTo(((MPPDate)other).Date);
        }
    }

    /// <summary>Work, held in thousandths of a minute (60000 an hour), the unit the usage views multiply their hours by.</summary>
    public class MPPWork
    {
        public double Work;
        Resource mResource;

        public MPPWork(MPPFile file, double work, Resource resource)
        {
            Work = work;
            mResource = resource;
        }

        public TimeSpan Span()
        {
            return TimeSpan.FromMinutes(Work / 1000);
        }

        /// <summary>"8h", "30m"; a material resource's work is its quantity with its label.</summary>
        public string ToStringShort(Lang lang)
        {
            double hours = Work / 60000.0;
            if (mResource != null && mResource.IsMaterial())
                return Math.Round(hours, 2).ToString(CultureInfo.InvariantCulture) + " " + mResource.MaterialLabel;
            return hours >= 1 || hours == 0 ? Math.Round(hours, 2).ToString(CultureInfo.InvariantCulture) + lang.ValueForKey("kUnit_Short_Hour")
                : Math.Round(hours * 60, 2).ToString(CultureInfo.InvariantCulture) + lang.ValueForKey("kUnit_Short_Minute");
        }

        public override string ToString()
        {
            double hours = Work / 60000.0;
            return mResource != null && mResource.IsMaterial() ? Math.Round(hours, 2).ToString(CultureInfo.InvariantCulture) + " " + mResource.MaterialLabel
                : Math.Round(hours, 2).ToString(CultureInfo.InvariantCulture) + " hrs";
        }
    }

    public class MPPColor
    {
        public int A, R, G, B;

        public static MPPColor FromArgb(int argb)
        {
            return new MPPColor { A = (argb >> 24) & 255, R = (argb >> 16) & 255, G = (argb >> 8) & 255, B = argb & 255 };
        }

        public int ToArgb()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }
    }

    public static class MPPColors
    {
        /// <summary>The opposite colour (each of red, green and blue inverted), same alpha.</summary>
        public static MPPColor ContrastingColor(MPPColor color)
        {
            return new MPPColor { A = color.A, R = 255 - color.R, G = 255 - color.G, B = 255 - color.B };
        }
    }

    public static class MPPUtility
    {
        /// <summary>A number with group separators and at most two decimals, in the given number format.</summary>
        public static string FormatNumber(decimal value, NumberFormatInfo format)
        {
            return value.ToString("#,##0.##", format);
        }

        /// <summary>A menu text without its access-key ampersands ("&&" stays one "&").</summary>
        public static string RemoveAmp(string text)
        {
            return text.Replace("&&", "\u0001").Replace("&", "").Replace("\u0001", "&");
        }
    }

    [Flags]
    public enum MPPFontStyle
    {
        Regular = 0, Bold = 1, Italic = 2, Underline = 4, Strikeout = 8
    }

    public class MPPFont
    {
        static readonly Dictionary<string, MPPFont> Fonts = new Dictionary<string, MPPFont>();
        public string Name;
        public float Size;
        public MPPFontStyle Style;

        public MPPFont(string name, float size, MPPFontStyle style)
        {
            Name = name;
            Size = size;
            Style = style;
        }

        /// <summary>The shared font of this name, size and style.</summary>
        public static MPPFont Get(string name, float size, MPPFontStyle style)
        {
            string key = name + "|" + size + "|" + style;
            MPPFont font;
            if (!Fonts.TryGetValue(key, out font))
                Fonts[key] = font = new MPPFont(name, size, style);
            return font;
        }
    }

    public class MPPBackground
    {
        public MPPColor BackColor, ForeColor;
        public int Pattern;

        public MPPBackground(MPPColor backColor, MPPColor foreColor, int pattern)
        {
            BackColor = backColor;
            ForeColor = foreColor;
            Pattern = pattern;
        }
    }

    public struct MPPPoint
    {
        public int X, Y;

        public MPPPoint(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    public struct MPPPointF
    {
        public float X, Y;

        public MPPPointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public bool IsEmpty
        {
            get { return X == 0 && Y == 0; }
        }
    }

    public class MPPStatus
    {
        MPPFile mFile;
        public MPPStatusTypeEnum StatusType;

        public MPPStatus(MPPFile file)
        {
            mFile = file;
        }

        public override string ToString()
        {
            return mFile.Lang.ValueForKey("kTaskStatus_" + (StatusType == MPPStatusTypeEnum.OnSchedule ? "OnSchedule" : StatusType.ToString()));
        }
    }

    public class MPPConstraintType
    {
        MPPFile mFile;
        public ConstraintTypeEnum Type;

        public MPPConstraintType(MPPFile file, ConstraintTypeEnum type)
        {
            mFile = file;
            Type = type;
        }

        public override string ToString()
        {
            return mFile.Lang.ValueForKey("kConstraint_" + Type);
        }
    }

    public class MPPTaskMode
    {
        public MPPTaskModeEnum TaskMode;
    }

    public class MPPResourceType
    {
        public MPPResourceTypeEnum ResourceType;
    }

    public class RecurringTask
    {
        public int NumberOfOccurrences;
        public DateTime StartDate, FinishDate;
    }

    public class MPXTaskSplit
    {
        public int TaskId;
        public DateTime Start, Finish;
    }

    /// <summary>A link to another task: the task, the link type and the lag.</summary>
    public class MPPRelation
    {
        public Task RelTask;
        public RelationEnum Type = RelationEnum.FinishStart;
        public MPXDuration Lag = new MPXDuration(0, 2);
        /// <summary>The drawn shape of the link, kept by the views.</summary>
        public object RelRegion;

        public override string ToString()
        {
            string type = Type == RelationEnum.FinishStart ? "FS" : Type == RelationEnum.StartStart ? "SS" : Type == RelationEnum.FinishFinish ? "FF" : "SF";
            string text = RelTask.ID.ToString();
            if (Lag.Duration != 0)
                return text + type + (Lag.Duration > 0 ? "+" : "") + Lag.Duration.ToString(CultureInfo.InvariantCulture) + "dhwm"[Array.IndexOf(new[] { 2, 1, 3, 0 }, Lag.Type)];
            return Type == RelationEnum.FinishStart ? text : text + type;
        }
    }

    /// <summary>Links, written as "2FS+1d,3" (task ID, type, lag; read with "," or ";" between links), the list separator the grid's link command writes.</summary>
    public class MPPRelationList : List<MPPRelation>
    {
        public MPPRelationList()
        {
        }

        /// <summary>Reads the links of a predecessors text, by task ID.</summary>
        public MPPRelationList(MPPFile file, string text, Task owner)
        {
            foreach (string part in (text ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string p = part.Trim().ToUpperInvariant();
                int i = 0;
                while (i < p.Length && char.IsDigit(p[i]))
                    i++;
                Task task = i > 0 ? file.getTaskByID(int.Parse(p.Substring(0, i))) : null;
                if (task == null || task.IsNull)
                    throw new MPPPredecessorsException("kPredecessors_Invalid", part.Trim());
                if (task == owner)
                    throw new MPPPredecessorsException("kPredecessors_Self", task.ID.ToString());
                MPPRelation rel = new MPPRelation { RelTask = task };
                string rest = p.Substring(i);
                int type = rest.Length >= 2 ? Array.IndexOf(new[] { "FF", "FS", "SF", "SS" }, rest.Substring(0, 2)) : -1;
                if (type >= 0)
                {
                    rel.Type = (RelationEnum)type;
                    rest = rest.Substring(2);
                }
                try
                {
                    if (rest.Length > 0)
                        rel.Lag = MPXDuration.Parse(rest.TrimStart('+'));
                }
                catch (FormatException)
                {
                    throw new MPPPredecessorsException("kPredecessors_Invalid", part.Trim());
                }
                Add(rel);
            }
        }

        public int RemoveIf(Predicate<MPPRelation> match)
        {
            return RemoveAll(match);
        }

        public MPPRelation RelationForTask(Task task)
        {
            return this.FirstOrDefault(r => r.RelTask == task);
        }

        public override string ToString()
        {
            return string.Join(",", this.Select(r => r.ToString()));
        }
    }

    /// <summary>Time-phased data of one day: the item's working time that day, from its first to its last working moment.</summary>
    public class TPD
    {
        public DateTime Start, Finish;
        /// <summary>Minutes of working time (for a resource, of work: the assignments' time times their units).</summary>
        public double Minutes;
        /// <summary>The units at work that day, in percent.</summary>
        public double Units;
        public bool Overallocated;
    }

    /// <summary>The time-phased data of an assignment, a task or a resource, one item per working day.</summary>
    public class TPDList : List<TPD>
    {
        MPXCalendar mCalendar;

        public TPDList(MPXCalendar calendar)
        {
            mCalendar = calendar;
        }

        /// <summary>Spreads the working time of start..finish over the working days of the calendar.</summary>
        public TPDList(MPXCalendar calendar, DateTime start, DateTime finish, double units) : this(calendar)
        {
            for (DateTime day = start.Date; day < finish; day = day.AddDays(1))
            {
                DateTime s = day < start ? start : day, f = day.AddDays(1) > finish ? finish : day.AddDays(1);
                double minutes = calendar.GetWork(s, f);
                if (minutes > 0)
                    Add(new TPD { Start = calendar.AddWork(s, 0), Finish = calendar.AddWork(s, minutes), Minutes = minutes, Units = units });
            }
        }

        /// <summary>The working time (hours) falling between start and finish.</summary>
        public MPXDuration GetDurationForInterval(DateTime start, DateTime finish, bool overallocatedOnly)
        {
            double minutes = 0;
            foreach (TPD tpd in this)
            {
                if (overallocatedOnly && !tpd.Overallocated)
                    continue;
                DateTime s = tpd.Start > start ? tpd.Start : start, f = tpd.Finish < finish ? tpd.Finish : finish;
                if (f > s)
                    minutes += s == tpd.Start && f == tpd.Finish ? tpd.Minutes : mCalendar.GetWork(s, f);
            }
            return new MPXDuration(minutes / 60, (int)UnitsTypes.Hour);
        }

        public bool GetIntervalOverallocation(DateTime start, DateTime finish)
        {
            return this.Any(t => t.Overallocated && t.Start < finish && t.Finish > start);
        }

        /// <summary>The highest units at work on a day between start and finish, as a fraction (1 = 100%), as the resource graph reads it.</summary>
        public double GetIntervalPeak(DateTime start, DateTime finish)
        {
            return this.Where(t => t.Start < finish && t.Finish > start).Select(t => t.Units).DefaultIfEmpty(0).Max() / 100;
        }
    }

    /// <summary>The task fields a report or legend can show, by title.</summary>
    public class TaskFields : Support.Collections.ArrayList
    {
        public static int Predecessors
        {
            get { return (int)kMPP_Field.Predecessors; }
        }
    }

    public class ProjectHeader
    {
        public string ProjectTab = "Project1", Author = "", Company = "", Manager = "", Subject = "", Keywords = "";
        public DateTime StartDate, FinishDate, CurrentDate = DateTime.Today, StatusDate;
        /// <summary>First day of the week (0 = Sunday).</summary>
        public int WeekStartDay;
        public bool ShowProjectSummaryTask, ShowOutlineNumber, ShowOutlineSymbol = true, IndentName = true,
            ShowExternalPredecessors = true, ShowExternalSuccessors = true;

        /// <summary>The status date, or the current date when none is set.</summary>
        public DateTime DateStatus
        {
            get { return StatusDate == DateTime.MinValue ? CurrentDate : StatusDate; }
        }
    }

    public class DateTimeSettings
    {
        public DateTime DefaultStartTimeAsDate = new DateTime(1, 1, 1, 8, 0, 0), DefaultEndTimeAsDate = new DateTime(1, 1, 1, 17, 0, 0);
    }
}
