using System;
using System.Linq;
using Velvario.MPPPCL.Mpp;
using AlveTra;
using AlveTra.PseudoInteractions;
using AlveTra.PseudoDrawing;



namespace Velvario.HPV_Solo.Sources.Screens.Timeline
{
	partial class STimeline
	{
        private void InitializeComponent()
        {
            this.Name = "STimeline";
            this.Size = new Size(376, 328);

            this.mainPanel = new PanelDB();
            this.timescalePanel = new PanelDB();
            this.milestonesPanel = new PanelDB();
            this.hScrollBar = new HScrollBarAdv();
            this.vScrollBar = new VScrollBarAdv();

            this.timescalePanel.Location = new Point(120, (this.Height - 30) / 2 - 16);
            this.timescalePanel.Name = "timescalePanel";
            this.timescalePanel.Width = Width;
            this.timescalePanel.Height = 16;

            this.mainPanel.Location = new Point(120, 416);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Width = this.Width - 336;
            this.mainPanel.Height = 30;

            this.milestonesPanel.Location = new Point(120, 437);
            this.milestonesPanel.Name = "milestonesPanel";
            this.milestonesPanel.Width = this.mainPanel.Width;
            this.milestonesPanel.Height = 200;

            this.hScrollBar.Name = "hScrollBar";
            this.hScrollBar.Size = new Size(Width, 16);
            this.hScrollBar.Maximum = Width;
            this.hScrollBar.Minimum = 0;
            this.hScrollBar.SmallChange = 1;
            this.hScrollBar.LargeChange = 1;
            this.hScrollBar.Scroll += new ScrollEventHandler(this.Horizontal_Scroll);

            this.vScrollBar.Name = "vScrollBar";
            this.vScrollBar.Size = new Size(16, Height);
            this.vScrollBar.Maximum = Height;
            this.vScrollBar.Minimum = 0;
            this.vScrollBar.SmallChange = 1;
            this.vScrollBar.LargeChange = 1;
            this.vScrollBar.Scroll += new ScrollEventHandler(this.Vertical_Scroll);
        }

        public void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Color.White);

            shouldRecalculateSizes = true;

            if (shouldRecalcultateRows)
            {
                shouldRecalcultateRows = false;
                mainPanel.mGantt.mStart = mainPanel.mGantt.mDate = startDate;
                mainPanel.mGantt.mDrawBack.SetDate(startDate);
                milestonesPanel.mGantt.mStart = milestonesPanel.mGantt.mDate = startDate;
                milestonesPanel.mGantt.mDrawBack.SetDate(startDate);
                timescalePanel.mDraw = new AlveTra.Gantt_Chart.DrawHeader(View, mTimescale, startDate, startDate, finishDate, mFile.DatePattern, timescalePanel, -1f);

                hScrollBar.Value = 0;
                vScrollBar.Value = 0;
                hScrollBar.Width = Width;
                vScrollBar.Height = Height;

                CalculateRows();
                mainPanel.Height = (rows - 1) * 35;
            }

            if (shouldRecalculateSizes)
            {
                StartDateStringWidth = (int)Math.Ceiling(e.Graphics.MeasureString(Global.app.Lang.ValueForKey("kTaskFieldColumn_Start") + "\r\n" + startDate.ToString(dateFormat), dateFont).Width);
                FinishDateStringWidth = (int)Math.Ceiling(e.Graphics.MeasureString(Global.app.Lang.ValueForKey("kTaskFieldColumn_Finish") + "\r\n" + finishDate.ToString(dateFormat), dateFont).Width);
                StartDateStringHeight = (int)Math.Ceiling(e.Graphics.MeasureString(Global.app.Lang.ValueForKey("kTaskFieldColumn_Start") + "\r\n" + startDate.ToString(dateFormat), dateFont).Height);
                FinishDateStringHeight = (int)Math.Ceiling(e.Graphics.MeasureString(Global.app.Lang.ValueForKey("kTaskFieldColumn_Finish") + "\r\n" + finishDate.ToString(dateFormat), dateFont).Height);
            }

            if (shouldRecalculateSizes || isResizing)
            {
                leftPadding = rightPadding = 20;
                ComputeTasksSize(e);

                ComputeProjectHeight();

                int minWidth = leftPadding + rightPadding + 10 + StartDateStringWidth + FinishDateStringWidth;
                int actualWidth = Width < minWidth ? minWidth : Width;
                actualWidth -= leftPadding + rightPadding + 10 + StartDateStringWidth + FinishDateStringWidth;
                projectWidth = actualWidth;

                if (isEntireProject)
                {
                    SetTimescaleEntireProject(actualWidth);
                }
                else
                {
                    SetTimescaleZoom(actualWidth);
                }

                //Set dimensions
                mainPanel.Width = projectWidth;
                timescalePanel.Width = projectWidth;

                ComputeProjectWidth();
            }

            int panelsY = (Height - projectHeight) / 2;
            if (panelsY < 0) panelsY = 0;

            //Set panels location
            int panelLeft = leftPadding + 5 + StartDateStringWidth;
            int panelTop = -vScrollBar.Value;
            int panelX = -hScrollBar.Value;
            timescalePanel.Location = new Point(panelLeft + panelX, panelsY + panelTop);
            mainPanel.Location = new Point(panelLeft + panelX, timescalePanel.Location.Y + timescalePanel.Height);
            milestonesPanel.Location = new Point(panelLeft + panelX, mainPanel.Location.Y + mainPanel.Height);
            if (AllTasks.Count != 0)
            {
                // places the milestones (their DrawStart and DrawOffset) for this paint before their callouts are laid out
                using (Graphics measure = Measurement.Graphics)
                    milestonesPanel.mGantt.Draw(measure, milestonesPanel.mGantt.panelTasks.Height);
            }

            if (shouldRecalculateSizes || isResizing)
            {
                isResizing = false;
                shouldRecalculateSizes = false;
            }

            // Tasks computations
            ComputeTasksSize(e);

            //Start Date
            Point startDateStringLocation = new Point(leftPadding + panelX, mainPanel.Location.Y);
            Size startDateStringSize = new Size(StartDateStringWidth, StartDateStringHeight);
            Rectangle startDateStringRectangle = new Rectangle(startDateStringLocation, startDateStringSize);
            e.Graphics.DrawString(Global.app.Lang.ValueForKey("kTaskFieldColumn_Start") + "\r\n" + startDate.ToString(dateFormat), dateFont, dateBrush, startDateStringRectangle, dateStringFormat);

            //Finish Date
            Point finishDateStringLocation = new Point(panelLeft + 5 + mainPanel.Width + panelX, mainPanel.Location.Y);
            Size finishDateStringSize = new Size(FinishDateStringWidth, FinishDateStringHeight);
            Rectangle finishDateStringRectangle = new Rectangle(finishDateStringLocation, finishDateStringSize);
            e.Graphics.DrawString(Global.app.Lang.ValueForKey("kTaskFieldColumn_Finish") + "\r\n" + finishDate.ToString(dateFormat), dateFont, dateBrush, finishDateStringRectangle, null);

            if ((finishDate - startDate).Ticks != 0)
            {
                (timescalePanel.mDraw as AlveTra.Gantt_Chart.DrawHeader).mDrawPoint.X = timescalePanel.Location.X;
                (timescalePanel.mDraw as AlveTra.Gantt_Chart.DrawHeader).mDrawPoint.Y = timescalePanel.Location.Y;

                e.Graphics.Save();
                e.Graphics.Clip = new Rectangle(timescalePanel.Location.X, timescalePanel.Location.Y, timescalePanel.Width, timescalePanel.Height);
                e.Graphics.ClipBounds = new Rectangle(timescalePanel.Location.X, timescalePanel.Location.Y, timescalePanel.Width, timescalePanel.Height);
                timescalePanel.mDraw.Draw(e.Graphics, timescalePanel.DrawNW);

                Pen p = new Pen(Color.White);
                p.Width = 2;
                Brush b = new Brush();
                b.Color = Color.White;
                e.Graphics.DrawLine(p, new Point(timescalePanel.Location.X, timescalePanel.Location.Y - 1), new Point(timescalePanel.Location.X + timescalePanel.Width, timescalePanel.Location.Y - 1));
                e.Graphics.FillRectangle(b, new Rectangle(timescalePanel.Location.X + timescalePanel.Width, timescalePanel.Location.Y, 100, timescalePanel.Height));
                e.Graphics.Restore();

            }

            mainPanelBorders.X = mainPanel.Location.X - (int)borderPen.Width;
            mainPanelBorders.Y = mainPanel.Location.Y - (int)borderPen.Width;
            mainPanelBorders.Height = mainPanel.Height + 1;
            mainPanelBorders.Width = mainPanel.Width + 1;
            e.Graphics.DrawRectangle(borderPen, mainPanelBorders);

            if (AllTasks.Count == 0)
            {
                var drawLocation = new PointF(mainPanel.Location.X, mainPanel.Location.Y);
                var rect = new RectangleF(drawLocation, new SizeF((float)mainPanel.Width, (float)mainPanel.Height));

                e.Graphics.DrawString(Global.app.Lang.ValueForKey("kTimeline_AddTasksLabel"), addTasksFont, addTasksBrush, rect, addTasksStringFormat, 0, false);
            }
            else
            {
                mainPanel.mGantt.Draw(e.Graphics, mainPanel.mGantt.panelTasks.Height);

                for (int i = 0; i < milestonesInfo.Count; i++)
                {
                    MilestoneInfo task = milestonesInfo[i];
                    if (task.Task.TimelineOffset == null)
                    {
                        task.OriginX = task.Task.DrawOffset.X + task.Task.DrawStart - task.Width / 2;
                        task.OriginY = task.Task.DrawOffset.Y + 47;
                    }
                    else
                    {
                        int x, y;

                        x = task.Task.DrawOffset.X + task.Task.DrawStart - task.DistanceOriginOffsetX;

                        if (x + task.Width > Width + hScrollBar.Maximum)
                        {
                            task.Task.TimelineOffset = new MPPPoint(Width - task.Width, task.OriginY);
                            task.DistanceOriginOffsetX = task.Task.DrawOffset.X + task.Task.DrawStart - task.Task.TimelineOffset.Value.X;
                            task.OriginX = task.Task.TimelineOffset.Value.X;
                        }
                        else if (x < mainPanel.Location.X - leftPadding - 5 - StartDateStringWidth && x + task.Width != Width + hScrollBar.Maximum)
                        {
                            task.Task.TimelineOffset = new MPPPoint(mainPanel.Location.X - leftPadding - 5 - StartDateStringWidth, task.OriginY);
                            task.DistanceOriginOffsetX = task.Task.DrawOffset.X + task.Task.DrawStart - task.Task.TimelineOffset.Value.X;
                            task.OriginX = task.Task.TimelineOffset.Value.X;
                        }

                        x = task.Task.DrawOffset.X + task.Task.DrawStart - task.DistanceOriginOffsetX;
                        y = task.Task.DrawOffset.Y - task.DistanceOriginOffsetY;

                        task.Task.TimelineOffset = new MPPPoint(x, y);

                        task.OriginX = x;
                        task.OriginY = y;
                    }
                    milestonesInfo[i] = task;
                }

                milestonesPanel.mGantt.Draw(e.Graphics, milestonesPanel.mGantt.panelTasks.Height);
            }
        }

        public void OnMouseDown(MouseEventArgs e, Point point)
        {
            bool invalidate = false;
            if (previousTask != null)
            {
                invalidate = true;
                previousTask.DrawBorders = false;
                milestonesInfo.Sort(new MilestoneInfoUIDComparer());
                milestonePanelTasks.Sort(new UIDComparer());
                milestonesPanel.mGantt.AllTasks.Clear();
                milestonesPanel.mGantt.AllTasks.AddRange(milestonePanelTasks);
            }

            moveStartX = point.X;
            moveStartY = point.Y;

            previousTask = GetTask(true, point);

            if (previousTask != null)
            {
                RaiseSelectionChanged(e, new MPPPCL.Support.Collections.ArrayList());
                invalidate = true;
                previousTask.DrawBorders = true;

                if ((bool)previousTask.Milestone)
                {
                    int i = -1;

                    foreach (MilestoneInfo task in milestonesInfo)
                    {
                        i++;
                        if (task.Task == previousTask) break;
                    }

                    if (i != -1) //we want to promote it to the last spot of the list (to be drawn in foreground)
                    {
                        var previousTaskInfo = milestonesInfo[i];
                        milestonesInfo.RemoveAt(i);
                        milestonesInfo.Add(previousTaskInfo);

                        milestonePanelTasks.RemoveAt(i);
                        milestonePanelTasks.Add(previousTask);

                        milestonesPanel.mGantt.AllTasks.RemoveAt(i);
                        milestonesPanel.mGantt.AllTasks.Add(previousTask);
                    }

                }

            }

            if (e.Button == MouseButtons.Right && previousTask != null)
            {
                Invalidate(true);
                ShowTaskContextMenu?.Invoke();
            }
            else if (e.Button == MouseButtons.Right && previousTask == null)
            {
                Invalidate(true);
                ShowCopyTimelineContextMenu?.Invoke();
            }
            else if (invalidate)
            {
                Invalidate(true);
            }
        }

        public void OnMouseMove(MouseEventArgs e, Point point)
        {
            TipTask = GetTask(false, point);

            if (canMoveTask)
            {
                int newX = point.X;
                int newY = point.Y;

                int moveX = newX - moveStartX;
                int moveY = newY - moveStartY;

                moveStartX = newX;
                moveStartY = newY;

                if (moveX != 0 || moveY != 0)
                {
                    shouldRecalculateSizes = true;

                    int i = milestonesInfo.Count() - 1;

                    if (i < milestonesInfo.Count)
                    {
                        MilestoneInfo task = milestonesInfo[i];

                        if (task.OriginX + task.Width + moveX > Width || task.Width > Width)
                        {
                            task.Task.TimelineOffset = new MPPPoint(Width - task.Width, task.OriginY + moveY);

                        }
                        else if (task.Width <= Width)
                        {
                            if (task.OriginX + moveX < 0)
                            {
                                task.Task.TimelineOffset = new MPPPoint(0, task.OriginY + moveY);
                            }
                            else
                            {
                                task.Task.TimelineOffset = new MPPPoint(task.OriginX + moveX, task.OriginY + moveY);
                            }
                        }
                        else if (moveY != 0)
                        {
                            task.Task.TimelineOffset = new MPPPoint(task.OriginX, task.OriginY + moveY);
                        }

                        task.DistanceOriginOffsetX = task.Task.DrawOffset.X + task.Task.DrawStart - task.Task.TimelineOffset.Value.X;
                        task.DistanceOriginOffsetY = task.Task.DrawOffset.Y - task.Task.TimelineOffset.Value.Y;

                        milestonesInfo[i] = task;

                        Invalidate(true);
                    }
                }
            }
        }

        public void OnMouseUp(MouseEventArgs e)
        {
            if (canMoveTask)
            {
                canMoveTask = false;
                int i = milestonesInfo.Count() - 1;

                MilestoneInfo task = milestonesInfo[i];
                if (task.OriginY - milestonesPanel.Location.Y < 0)
                {
                    shouldRecalculateSizes = true;
                    task.Task.TimelineOffset = new MPPPoint(task.Task.DrawOffset.X + task.Task.DrawStart - task.Width / 2, task.Task.DrawOffset.Y + 47);
                    task.DistanceOriginOffsetX = task.Task.DrawOffset.X + task.Task.DrawStart - task.Task.TimelineOffset.Value.X;
                    task.DistanceOriginOffsetY = task.Task.DrawOffset.Y - task.Task.TimelineOffset.Value.Y;

                    milestonesInfo[i] = task;

                    Invalidate(true);
                }
            }
        }

        protected void OnResize(EventArgs e)
        {
            isResizing = true;
            hScrollBar.Width = Width;
            vScrollBar.Height = Height;
            Invalidate(true);
        }
    }
}
