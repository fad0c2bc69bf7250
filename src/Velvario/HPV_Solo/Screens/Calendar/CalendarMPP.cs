/*
 * Lays out the tasks of an open MPP project on a week-by-week calendar, then draws them and
 * hit-tests them. The constructor sets a date range aligned to the project's week start day. Gen
 * then places each visible task into per-week bar pieces (WeekTasks) and into horizontal sub-rows
 * (Order), chosen so that overlapping tasks never share a row. Positions are fractional days:
 * pieces in WeekTasks count from their own week's start, while the SR entries in Order count from
 * StartDate, so one entry covers a task across several weeks. SelectTask only records an ID, and
 * DrawWeekTasks assigns SelectedTask when it paints that bar.
 */
using System;
using System.Collections.Generic;
using AlveTra;
using AlveTra.PseudoInteractions;
using static AlveTra.Common.DrawShape;
using AlveTra.PseudoDrawing;
using Velvario.MPPPCL.Support.Collections;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL;

namespace Velvario.HPV_Solo.Screens.Calendar
{
	public class CalendarMPP
	{
		/// <summary>
		/// ProjectSummary is the task with UniqueID 0, and Split marks a task that has at least one
		/// split record in the file.
		/// </summary>
		private enum TaskType {ProjectSummary, Milestone, Normal, Split};

		/// <summary>
		/// One bar piece inside a single week. Start and Finish are fractional days from that
		/// week's start. Finish may exceed 7 on a task's first piece, but Duration is always
		/// clipped to end at day 7.
		/// </summary>
		private class CTask
		{
			public Task MPPTask;
			public double Start;
			public double Finish;
			public double Duration;
			public int ID;
			public TaskType Type;
			/// <summary>
			/// Shared by every piece of the same task. It holds the Split entries for all weeks,
			/// and each entry carries its own week number.
			/// </summary>
			public ArrayList Splits;
			public int SubRow;
		}

		/// <summary>
		/// One occupied interval in a sub-row of Order, in fractional days counted from StartDate.
		/// Start and Finish can therefore span several weeks, and hit testing reads these values.
		/// </summary>
		public class SR
		{
			public double Start;
			public double Finish;
			public int SubRow;
			public int ID;
			public Task task;
		}
		
		/// <summary>
		/// A split segment in the week given by Week. Start and Finish are measured from that
		/// week's start, and Duration is clipped at day 7.
		/// </summary>
		public class Split
		{
			public int Week;
			public double Start;
			public double Finish;
			public double Duration;
		}
		
		/// <summary>
		/// -1 means nothing is selected; otherwise it holds a task ID as stored in CTask.ID and
		/// SR.ID.
		/// </summary>
		public int mSelectedID;
		/// <summary>
		/// Assigned in DrawWeekTasks when the selected bar is painted, and cleared when SelectTask
		/// misses.
		/// </summary>
		public Task SelectedTask;
		
		MPPFile mFile;
		ArrayList Tasks;
		MPXCalendar MCalendar;
		public CalendarTable Table;
		
		/// <summary>
		/// Indexed by week number counted from StartDate. An entry stays null for a week with no
		/// bars.
		/// </summary>
		ArrayList[] WeekTasks;
		/// <summary>
		/// List of sub-rows, each an ArrayList of SR. The list index is the sub-row number used by
		/// both drawing and hit testing.
		/// </summary>
		ArrayList Order;

		/// <summary>
		/// True when the project calendar matches the standard calendar. GetDistance then counts
		/// the fixed working hours 8-12 and 13-17.
		/// </summary>
		internal bool HoursAsStandard;
		
		DateTime StartDate,
			FinishDate;

        int Weeks;

		public Action<Task, object> ShowTaskInfoDialog;
		public Action<Task> ShowReccuringTaskInfoDialog;
		public Func<ArrayList, int, int, int> ShowTimescale;

		StringFormat format;
		Font font;

		public int SelectedID
		{
			get { 
				return mSelectedID;
			}
			set { 
				mSelectedID = value;
			}
		}

		/// <summary>
		/// Widens StartDate and FinishDate to cover every task's start and finish, keeping only the
		/// date part. Starts with zero ticks are ignored.
		/// </summary>
		void RecalculateStartFinish()
		{
			foreach (Task task in Tasks)
			{
				if (StartDate.Ticks > task.Start.Ticks && task.Start.Ticks > 0)
				{
					StartDate = task.Start.Date;
				}

				if (FinishDate.Ticks < task.Finish.Ticks)
				{
					FinishDate = task.Finish.Date;
				}
			}
		}

		public ArrayList selectedTask
		{
			get
			{
				ArrayList list = new ArrayList();
				if (SelectedTask != null)
				{
					list.Add(SelectedTask);
				}
				return list;
			}
		}		
		
		/// <summary>
		/// The steps depend on their order. The range must be final and week-aligned before
		/// WeekTasks is sized and Gen runs, because Gen indexes WeekTasks by week. Example: if the
		/// aligned finish lies 20 days after the aligned start, Weeks is 20 / 7 + 1 = 3.
		/// </summary>
		public CalendarMPP(MPPFile mPPFile, ArrayList allTasks)
		{
			mFile = mPPFile;
			Tasks = allTasks;
			MCalendar = mFile.GetProjectCalendar();

			StartDate = mFile.EarliestStart;
			FinishDate = mFile.ProjectHeader.FinishDate;
			

			Velvario.MPPPCL.Mpp.MPXCalendar stdCalendar = new Velvario.MPPPCL.Mpp.MPXCalendar(mPPFile);
			stdCalendar.SetStandard();			
			if(MCalendar != null && MCalendar.SameCalendar(stdCalendar))
			{
				HoursAsStandard = true;
			}
			
			// An unset header date falls back to a one-day range at today, which
			// RecalculateStartFinish may then widen.
			if (StartDate == DateTime.MinValue || FinishDate == DateTime.MinValue)
			{
				StartDate = DateTime.Today;
				FinishDate = StartDate;
			}			
			
			RecalculateStartFinish();
			
			// Moves the start back to the week start day and strips the time of day.
			StartDate = StartDate.AddDays(-1 * ShiftedDayOfWeek(StartDate));
			StartDate = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, 0, 0, 0, 0);

			// Moves the finish forward to the last day of its week, six days after that week's
			// start.
			FinishDate = FinishDate.AddDays(-1 * ShiftedDayOfWeek(FinishDate) + 6);
			Weeks = (FinishDate.Subtract(StartDate).Days / 7) + 1;
			
			WeekTasks = new ArrayList[Weeks];
			
			Order = new ArrayList();
			Gen(Tasks);
			
			format = new StringFormat();
			format.Trimming = StringTrimming.Character;
			format.Alignment = StringAlignment.Center;
			mSelectedID = -1;
		}

		/// <summary>
		/// Days since the project's week start day, from 0 to 6. Example: with WeekStartDay 1, a
		/// Sunday (DayOfWeek 0) gives (0 + 6) % 7 = 6. Returns 0 when no MPP is open.
		/// </summary>
		public int ShiftedDayOfWeek(DateTime date)
		{
			if (!Global.app.mppIsOpen)
			{
				return 0;
			}

			return (((int) date.DayOfWeek) + (7 - Global.app.mFile.ProjectHeader.WeekStartDay)) % 7;
		}

		/// <summary>
		/// Skips loaded subprojects, hidden bars, null tasks, and summary tasks other than the
		/// project summary shown by the header. Each remaining task gets its first piece in its
		/// start week. Tasks whose start week lies outside the range are dropped.
		/// </summary>
		private void Gen(ArrayList Tasks)
		{
			int week;
			DateTime weekStart;
			
			foreach (Task t in Tasks)
			{
				if ((t.IsSubproject && t.IsSubprojectLoaded) || (bool)t.HideBar)
				{
					continue;
				}
				if (t.Summary.Bool && (t.UniqueID != 0 || !mFile.ProjectHeader.ShowProjectSummaryTask))
				{
					continue;
				}
				if (t.IsNull)
				{
					continue;
				}
				
				CTask cTask = new CTask();
				cTask.MPPTask = t;
				week = GetWeek(cTask.MPPTask.Start.Date);
				weekStart = GetWeekStart(week);
				
				if (week < 0 || week >= WeekTasks.Length)
				{
					continue;
				}
				
				cTask.ID = t.ID;
				
				TaskType type;
				if (t.UniqueID == 0)
				{
					type = TaskType.ProjectSummary;
				}
				else if (t.Milestone.Bool)
				{
					type = TaskType.Milestone;
				}
				else if (SetSplits(cTask))
				{
					type = TaskType.Split;
				}
				else 
				{ 
					type = TaskType.Normal;
				}
				cTask.Type = type;
				
				// A milestone occupies its whole start day as a 1-day piece, whatever its time of
				// day.
				if (cTask.MPPTask.Milestone.Bool)
				{
					cTask.Start = cTask.MPPTask.Start.Date.Subtract(weekStart).Days;
					cTask.Duration = 1;
					cTask.Finish = cTask.Start + cTask.Duration;
				}
				else
				{
					cTask.Start = GetDistance(weekStart, cTask.MPPTask.Start.Date);
					cTask.Finish = GetDistance(weekStart, cTask.MPPTask.Finish.Date);
					// Clipped so the first piece ends at the week boundary.
					cTask.Duration = ((cTask.Finish <= 7) ? cTask.Finish : 7) - cTask.Start;
				}
				
				// The sub-row is chosen once, from the first piece's unclipped interval, and every
				// continuation piece reuses it.
				cTask.SubRow = GetSubRow(cTask.Start, cTask.Finish, week, cTask);
				
				if (WeekTasks[week] == null)
				{
					WeekTasks[week] = new ArrayList();
				}				
				WeekTasks[week].Add(cTask);
				
				// Adds one continuation piece for each following week while the finish still lies
				// past the week end. Example: Start 5 and Finish 9.5 give a first piece of
				// duration 2, then a next-week piece from 0 to 2.5.
				for (double tmpFinish = cTask.Finish - 7; tmpFinish > 0; tmpFinish -= 7)
				{
					CTask tmpCTask = new CTask();
					week++;

					if (WeekTasks[week] == null)
					{
						WeekTasks[week] = new ArrayList();
					}
					
					tmpCTask.MPPTask = cTask.MPPTask;
					tmpCTask.Start = 0;
					tmpCTask.Finish = tmpFinish;
					tmpCTask.Duration = ((tmpCTask.Finish <= 7) ? tmpCTask.Finish : 7) - tmpCTask.Start;
					tmpCTask.SubRow = cTask.SubRow;
					tmpCTask.Type = cTask.Type;
					tmpCTask.Splits = cTask.Splits;
					tmpCTask.ID = cTask.ID;
					
					WeekTasks[week].Add(tmpCTask);
				}
			}
		}

		/// <summary>
		/// Week index of a date relative to StartDate, or -1 before the range. There is no upper
		/// bound check, so callers compare the result against WeekTasks.Length.
		/// </summary>
		public int GetWeek(DateTime date)
		{
			if (date < this.StartDate)
			{
				return -1;
			}
			return date.Subtract(StartDate).Days / 7;
		}

		public DateTime GetWeekStart(int week)
		{
			DateTime ret = StartDate.AddDays(week * 7);
			ret = new DateTime(ret.Year, ret.Month, ret.Day, 0, 0, 0, 0);			
			
			return ret;
		}

		/// <summary>
		/// First-fit placement. The piece is converted to absolute days by adding Week * 7, then
		/// the sub-rows are scanned in order and the first one with no overlapping SR is taken.
		/// Overlap uses strict inequalities, so a task ending at 5 and one starting at 5 share a
		/// row. If no row fits, a new row is appended, and its index equals Order.Count before the
		/// add.
		/// </summary>
		private int GetSubRow(double Start, double Finish, int Week, CTask cTask)
		{
			int ret = -1;
			int subRow = 0;
			double tmpStart = Start + Week * 7;
			double tmpFinish = Finish + Week * 7; 
			foreach (ArrayList tasks in Order)
			{
				bool found = true;
				foreach (SR srTask in tasks)
				{
					// intersection?
					if (tmpStart < srTask.Finish && tmpFinish > srTask.Start)
					{
						found = false;
					}
				}
				
				if (found)
				{
					SR newSR = new SR();
					newSR.Start = tmpStart;
					newSR.Finish = tmpFinish;
					newSR.SubRow = subRow;
					newSR.ID = cTask.ID;
					newSR.task = cTask.MPPTask;
					tasks.Add(newSR);
					ret = subRow;
					break;
				}
				subRow++;
			}
			
			if (ret == -1)
			{
				ArrayList newTasks = new ArrayList();
				SR newSR = new SR();
				newSR.Start = tmpStart;
				newSR.Finish = tmpFinish;
				newSR.SubRow = subRow;
				newSR.ID = cTask.ID;
				newSR.task = cTask.MPPTask;
				newTasks.Add(newSR);			
				Order.Add(newTasks);
				ret = subRow;
			}
			
			return ret;
		}
		
		/// <summary>
		/// Whole days from start to date, plus a fraction for the time of day. With a non-standard
		/// calendar the fraction is hour / 24, added only when that weekday has a nonzero Days
		/// entry (indexed by DayOfWeek, Sunday 0). Otherwise the working hours 8-12 and 13-17 are
		/// counted: 15:00 gives 4 + 2 = 6 hours, or 0.75 of a day, and 17:00 or later gives a full
		/// day.
		/// </summary>
		public double GetDistance(DateTime start, DateTime date)
		{
			double ret = date.Subtract(start).Days;
			if (MCalendar != null && !HoursAsStandard)
			{
				int day =(int)date.DayOfWeek;
				if (MCalendar.Days[day] > 0) // its working day
				{
					ret += date.Hour / 24.0;
				}
			}
			else
			{
				double wHours = (date.Hour - 8 < 4) ? ((date.Hour - 8 > 0) ? (date.Hour - 8) : 0) : 4;
				wHours += (date.Hour - 13 < 4) ? ((date.Hour - 13 > 0) ? (date.Hour - 13) : 0) : 4;
				
				ret += wHours / 8;
			}
			return ret;
		}

		/// <summary>
		/// Collects every file split whose TaskId equals the task's UniqueID into cTask.Splits,
		/// cutting each one into per-week segments the same way Gen cuts task pieces. Returns true
		/// when at least one split matched, because the list is only created on the first match.
		/// </summary>
		private bool SetSplits(CTask cTask)
		{
			bool ret = false;
			int count = mFile.TaskSplits.Count;
			for (int i = 0; i < count; i++)
			{
				MPXTaskSplit tSplit = mFile.TaskSplits[i];
				if (tSplit.TaskId != cTask.MPPTask.UniqueID)
				{
					continue;
				}
				
				if (cTask.Splits == null)
				{
					cTask.Splits = new ArrayList();
					ret = true;
				}
				
				Split newSplit = new Split();
				
				int week = GetWeek(tSplit.Start);
				
				newSplit.Week = week;
				newSplit.Start = GetDistance(GetWeekStart(newSplit.Week), tSplit.Start);
				newSplit.Finish = GetDistance(GetWeekStart(newSplit.Week), tSplit.Finish);
				newSplit.Duration = ((newSplit.Finish <= 7) ? newSplit.Finish : 7) - newSplit.Start;
				
				cTask.Splits.Add(newSplit);
				
				for (double tmpFinish = newSplit.Finish - 7; tmpFinish > 0; tmpFinish -= 7)
				{
					Split tmpNewSplit = new Split();
					week++;
 
					tmpNewSplit.Week = week;
					tmpNewSplit.Start = 0;
					tmpNewSplit.Finish = tmpFinish;
					tmpNewSplit.Duration = ((tmpNewSplit.Finish <= 7) ? tmpNewSplit.Finish : 7) - tmpNewSplit.Start;
					cTask.Splits.Add(tmpNewSplit);
				}
			}
			return ret;
		}

		// for hpp
		public bool SelectTask(DateTime date, int subRow, double xOffset)
		{
			// The click becomes an absolute day position: week * 7, plus days into the week, plus
			// xOffset. Example: week 2, three days in and xOffset 0.4 give 17.4, which is matched
			// inclusively against the SR intervals of Order[subRow]. A hit only sets mSelectedID,
			// and SelectedTask follows on the next draw.
			bool ret = false;
			int cWeek = GetWeek(date);
			
			mSelectedID = -1;
			
			if(cWeek!=-1)
			{
				double tmpDate = cWeek * 7 + xOffset + date.Subtract(GetWeekStart(cWeek)).Days;
				if (subRow < Order.Count)
				{
					foreach (SR srTask in (ArrayList) Order[subRow])
					{
						if (srTask.Start <= tmpDate && srTask.Finish >= tmpDate)
						{
							mSelectedID = srTask.ID;
							ret = true;
							break;
						}
					}
				}
			}

			if (!ret)
            {
				SelectedTask = null;
			}
			return ret;
		}
		
		/// <summary>
		/// Runs the same hit test as SelectTask but leaves the selection alone, setting Table's
		/// cursor and drag/resize state instead. A position within 0.02 days of a non-milestone
		/// bar's finish allows resizing, and elsewhere on the bar allows moving. A null or fixed
		/// task allows neither. Returns the task ID, or -1 on a miss.
		/// </summary>
		public int GetTaskIdByDateAndSubRow(DateTime date, int subRow, double xOffset)
		{
			int cWeek = GetWeek(date);
			
			if(cWeek!=-1)
			{
				double tmpDate = cWeek * 7 + xOffset + date.Subtract(GetWeekStart(cWeek)).Days;
				if (subRow < Order.Count)
				{
					foreach (SR srTask in (ArrayList) Order[subRow])
					{
						if (srTask.Start <= tmpDate && srTask.Finish >= tmpDate)
						{
							Task t = srTask.task;
							if (t == null || t.IsFixed)
							{
								Table.CanResize = false;
								Table.draggingState = CalendarTable.DraggingState.CANNOT_DRAG;
								Table.resizingState = CalendarTable.ResizingState.CANNOT_RESIZE;
							}							
							else if (srTask.Finish - tmpDate <= 0.02 && !(bool)t.Milestone)
							{
							    Table.Cursor = Table.ResizeCursor;
								Table.CanResize = true;
								Table.draggingState = CalendarTable.DraggingState.CANNOT_DRAG;
							}
							else
							{
							    Table.Cursor = Table.MoveCursor;
								Table.resizingState = CalendarTable.ResizingState.CANNOT_RESIZE;
								Table.CanResize = false;
							}
							return srTask.ID;
						}
					}
				}
			}

			Table.Cursor = Cursors.Default;
			Table.resizingState = CalendarTable.ResizingState.CANNOT_RESIZE;
			Table.CanResize = false;
			return -1;
		}		

		public void SetNotSelected()
		{
            mSelectedID = -1;
		}
		
		/// <summary>
		/// Recurring tasks open the recurring dialog. For other tasks in HPP mode, once the dialog
		/// returns, the table is reprocessed from the file and redrawn, and the selection is
		/// cleared.
		/// </summary>
		public void ShowTaskInfo()
		{
			if (mSelectedID != -1 && SelectedTask != null)
			{
				if (SelectedTask.Recurring != null && ((bool)SelectedTask.Recurring) && SelectedTask.RecurringTask != null)
				{
					ShowReccuringTaskInfoDialog?.Invoke(SelectedTask);
				}
				else
				{
					ShowTaskInfoDialog?.Invoke(SelectedTask, null);

					if (!Global.HPPMode)
					{
						return;
					}

					Table.Process(Global.app.mFile);
					Table.Invalidate(true);
					SelectedTask = null;
					SelectedID = -1;
                }
			}
		}
		
		public void ShowNotes()
		{
			if (mSelectedID != -1 && SelectedTask != null)
			{
				ShowTaskInfoDialog?.Invoke(SelectedTask, "Notes");
			}
		}
		
		public bool HasInfo()
		{
			return mSelectedID != -1 && SelectedTask != null;
		}
		
		public bool HasNotes()
		{
			return mSelectedID != -1 && SelectedTask != null && SelectedTask.Notes != String.Empty;
		}
		
		/// <summary>
		/// Lets the ShowTimescale callback pick a calendar, passing all calendars, the project
		/// calendar's ID and the current one. A null result (no callback), 0, or the current ID
		/// leaves MCalendar unchanged. Only MCalendar is replaced; WeekTasks and Order are not
		/// rebuilt here.
		/// </summary>
		public bool SetCalendar()
		{
			bool ret = false;
			int? result = ShowTimescale?.Invoke(mFile.Calendars, mFile.GetProjectCalendar().UniqueID, MCalendar.UniqueID);

			if (result != null && result != 0 && result != MCalendar.UniqueID)
			{
				MCalendar = mFile.getCalendarByUniqueID(result.Value);
				ret = true;
			}

			return ret;
		}
		
		public bool WorkingDay(DateTime date)
		{
			return MCalendar.isWorkingDate(date);
		}

		public void DrawWeekTasks(Graphics g, DateTime date, float RowHeight, float ColumnWidth, PointF start, bool printing)
		{
			SolidBrush highlightBackColor;
						
			// The highlight background comes from the view's sixth bar style and the highlight
			// text from its first text style, with blue and white as fallbacks.
			if(Global.app.upperView.View.BarStyles!=null && Global.app.upperView.View.BarStyles.Count>5)
			{
				highlightBackColor = new SolidBrush(ScreenGantt.GetColor(((BarStyleCalendar)Global.app.upperView.View.BarStyles[5]).Color));
			}
			else
			{
				highlightBackColor = new SolidBrush(Color.Blue);
			}	
		
			SolidBrush highlightForeColor;
			
			if(Global.app.upperView.View.TextStyles!=null && Global.app.upperView.View.TextStyles.Length!=0 && (Global.app.upperView.View.TextStyles[0]!= null))
			{
				highlightForeColor = new SolidBrush(ScreenGantt.GetColor(Global.app.upperView.View.TextStyles[0].color));
			}
			else
			{
				highlightForeColor = new SolidBrush(Color.White);
			}
			
			SolidBrush innerRectBrush;
			bool highLight;
			int week = GetWeek(date);
			// (RowHeight - 30) is truncated and divided by 16, and rows 0 through maxSubRow are
			// drawn. Example: a RowHeight of 110 gives 80 / 16 = 5, so six rows are drawn.
			int maxSubRow = (int) (RowHeight - 30) / 16;
			// Marks the day columns holding a bar that did not fit, for the overflow marker.
			bool[] Over = new bool[7];
			
			if (week >= 0 && week < WeekTasks.Length && WeekTasks[week] != null)
			{
				foreach (CTask cTask in WeekTasks[week])
				{
					highLight = cTask.MPPTask.Highlighted.Contains(Global.app.upperView.View.Name);
					if (cTask.SubRow <= maxSubRow)
					{

						// Bars are 14 pixels tall on a 16-pixel pitch, starting one pitch below
						// start.Y, and their width is shortened by 2 pixels.
						Rectangle rect = new Rectangle(start.X + (int) (ColumnWidth * cTask.Start), 
											start.Y + 16 + cTask.SubRow * 16,											
											(int) (ColumnWidth * cTask.Duration) - 2,
											14);
				
						string text = cTask.MPPTask.Name;
						
						switch (cTask.Type)
						{
							case TaskType.ProjectSummary:
								text += ", " + cTask.MPPTask.Duration.ToString(Global.lang);
								font = new Font("Arial", 8, FontStyle.Bold);
								g.DrawString(text,
									font, 
									Brushes.Blue,
									rect,
									format);
									
								// Draws a horizontal line at mid-height on each side of the
								// centred label, only when the bar is wider than the text.
								int textWidth = (int)g.MeasureString(text, font).Width;
								int diff = (rect.Width - textWidth) / 2;
								if (diff > 0)
								{
									g.DrawLine(Pens.Black,
										rect.X,
										rect.Y + 7,
										rect.X + diff,
										rect.Y + 7);
										
									g.DrawLine(Pens.Black,
										rect.X + rect.Width - diff,
										rect.Y + 7,
										rect.X + rect.Width,
										rect.Y + 7);
								}
								break;
			
							case TaskType.Milestone:
								font = new Font("Arial", 8, FontStyle.Bold);
								
								innerRectBrush = (highLight) ? highlightBackColor : (SolidBrush) Brushes.Black;
								g.FillRectangle(innerRectBrush, rect);
								
								innerRectBrush = (highLight) ? highlightForeColor : (SolidBrush) Brushes.White;
								g.DrawString(text, font, innerRectBrush, rect, format);
								break;
			
							case TaskType.Normal:
								text += ", " + cTask.MPPTask.Duration.ToString(Global.lang);
								font = new Font("Arial", 8);
								
								innerRectBrush = (highLight) ? highlightBackColor : (SolidBrush) Brushes.White;
								g.FillRectangle(innerRectBrush, rect);
								g.DrawRectangle(Pens.Blue, rect);
								
								innerRectBrush = (highLight) ? highlightForeColor : (SolidBrush) Brushes.Black; 
								g.DrawString(text, font, innerRectBrush, rect, format);
								break;
								
							case TaskType.Split:
								text += ", " + cTask.MPPTask.Duration.ToString(Global.lang);
								font = new Font("Arial", 8);
								g.FillRectangle(Brushes.White, rect);
								g.DrawRectangle(Pens.Blue, rect);
								
	    	                    Pen WhitePen = new Pen(Color.White);
	        	                WhitePen.DashPattern = new float[] { 4, 4 };
	        	                
	        	                // Only segments in this week are drawn. Each gets blue vertical
	        	                // edges, with its end clipped to the bar. When a segment is wider
	        	                // than 10 pixels, dashed white lines are drawn over the top and
	        	                // bottom border, inset 5 pixels from each edge.
	        	                foreach (Split split in cTask.Splits)
								{
		    	                    if (split.Week != week)
		        	                {
		            	                continue;
		                	        	}
		                    
			                        float startD = start.X + (int) (ColumnWidth * split.Start) - 1;
		            	            float finishD = start.X + (int) (ColumnWidth * split.Start) 
		                	                + (int) (split.Duration * ColumnWidth) - 1;
									if (finishD > rect.X + rect.Width)
									{
										finishD = rect.X + rect.Width;
									}
		            	            g.DrawLine(Pens.Blue, startD, rect.Y, startD, rect.Y + rect.Height); 
		                	        g.DrawLine(Pens.Blue, finishD, rect.Y, finishD, rect.Y + rect.Height); 
		                	        
		                	        if (finishD - startD > 10)
									{
										startD += 5;
										finishD -= 5;
		                    	        g.DrawLine(WhitePen, startD, rect.Y, finishD, rect.Y);
		                    	        g.DrawLine(WhitePen, startD, rect.Y + rect.Height, finishD, rect.Y + rect.Height);
	            	                }
            	            	}
								
								g.DrawString(text, font, Brushes.Black, rect, format);									
								break;
						}
			
						// for hpp
						if (cTask.ID == mSelectedID && !printing)
						{
							// The selected bar gets a double gray outline, and this is where
							// SelectedTask is assigned. Nothing is marked as selected while
							// printing.
							g.DrawRectangle(Pens.Gray, rect);
							g.DrawRectangle(Pens.Gray, new Rectangle(rect.X + 1, rect.Y + 1, rect.Width - 2, rect.Height - 2));
							SelectedTask = cTask.MPPTask;
						}
					}
					// Bars below the last visible sub-row mark each day they touch. Example: Start
					// 2.5 and Finish 4.25 mark days 2 to 4, and finish1 is capped at 6 for pieces
					// that run past the week.
					if (cTask.SubRow > maxSubRow)
					{
						int start1 = (int) Math.Floor(cTask.Start);
						int finish1 = (int) Math.Ceiling(cTask.Finish) - 1;
						if (finish1 > 6) finish1 = 6; // in case task finishes on next week
						
						for (int i = start1; i <= finish1; i++)
						{	
							Over[i] = true;
						}
					}	
				}
				
				// Each marked day gets "..." and a small downward arrow at the top of its column.
				// font holds whatever the last drawn bar used, and is created here only if it is
				// still null.
				for (int i = 0; i < 7; i++)
				{
					if (Over[i])
					{
						if (font == null)
						{
							font = new Font("Arial", 8);
						}
						Brush brush = Brushes.Black;
						
						float endWeek = start.X + (int) (ColumnWidth * i);
						float endRowStart = start.Y;
						
						g.DrawString("...", font, brush, endWeek + 10, endRowStart + 1);
						PointF[] corners = new PointF[7];
						corners[0].X = endWeek + 5;
						corners[0].Y = endRowStart + 2;
						corners[1].X = corners[0].X;
						corners[1].Y = corners[0].Y + 6;
						corners[2].X = corners[1].X - 2;
						corners[2].Y = corners[1].Y;
						corners[3].X = corners[2].X + 4;
						corners[3].Y = corners[2].Y + 4;
						corners[4].X = corners[3].X + 4;
						corners[4].Y = corners[3].Y - 4;
						corners[5].X = corners[4].X - 2;
						corners[5].Y = corners[4].Y;
						corners[6].X = corners[5].X;
						corners[6].Y = corners[5].Y - 6;
						g.FillPolygon(brush, corners);
					}
				}
			}
		}

		/// <summary>
		/// Uses the same maxSubRow rule as DrawWeekTasks and adds each hidden task once, keyed by
		/// its ID. Continuation pieces of the same task in later weeks are therefore not added
		/// again.
		/// </summary>
		public void AddOverflowForWeek(DateTime currentDate, SortedList overflows, float RowHeight) {
			int week = GetWeek(currentDate);
			int maxSubRow = (int)(RowHeight - 30) / 16;

			if (week >= 0 && week < WeekTasks.Length && WeekTasks[week] != null)
			{
				foreach (CTask cTask in WeekTasks[week])
				{
					if (cTask.SubRow > maxSubRow)
					{
						if (!overflows.Contains(cTask.ID))
						{
							OverflowTask t = new OverflowTask();
							t.ID = cTask.MPPTask.VisibleID.ToString();
							t.Name = cTask.MPPTask.Name;
							t.StartDate = cTask.MPPTask.Start.ToString();
							t.FinishDate = cTask.MPPTask.Finish.ToString();
							overflows.Add(cTask.ID, t);
						}
					}
				}
			}
		}
	}
}
