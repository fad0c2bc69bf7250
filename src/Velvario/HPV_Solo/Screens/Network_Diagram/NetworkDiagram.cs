/*
 * Builds, lays out and paints a network diagram of project tasks, in which each task is a block on
 * a grid of columns and rows. Fill first orders the source tasks so that predecessors come before
 * their successors and wraps each non-null task in a NetworkTask. It then places each block from
 * its outline parent and its predecessors, links the pairs with Line objects, and pushes
 * successors to the right until every link runs left to right. RecalculatePosition compacts empty
 * rows and pulls tasks left past collapsed summaries. Draw and Print paint the result at the
 * current Zoom and Offset, and the selection methods keep SelectedTasks, SelectedMPPTasks and
 * FocusedTask in step.
 */
using System;
using System.Collections.Generic;
using AlveTra.PseudoDrawing;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using System.ComponentModel;
using AlveTra.PseudoInteractions;
using AlveTra.Common;
using AlveTra.Screens;
using Global = AlveTra.Global;
using Utils = AlveTra.Utils;
using RectangleF = AlveTra.RectangleF;

namespace Velvario.HPV_Solo.Screens.Network_Diagram
{
	/// <summary>
	/// Holds all layout and view state for one diagram. It must be built when the panel already has
	/// a ScreenControl ancestor, because the constructor reads that control's AllTasks.
	/// </summary>
	public class NetworkDiagram : IDisposable
	{
		private MPPFile mFile;
		/// <summary>
		/// Source task list shared with the parent screen control. Fill reads it in order, and
		/// entry 0 may be a project summary that Fill can skip.
		/// </summary>
		public ArrayList allTasks;
		private PanelNetwork panel;
		#region NetworkDiagram internals
		/// <summary>
		/// Cached pixel extent of the visible blocks. A Width of -1 marks the cache as stale, and
		/// the next read of SizePixels recomputes it.
		/// </summary>
		private SizeF _SizePixels = new SizeF(-1f, -1f);
		/// <summary>
		/// Set only at the end of a Fill run that reaches its last steps. Draw paints nothing while
		/// it is false.
		/// </summary>
		private bool Filled = false;
		#endregion

		#region NetworkDiagram Attributes
		/// <summary>
		/// One NetworkTask per non-null source task, in the dependency order Fill produced. Fill's
		/// second pass indexes this list by a running count, so its order must match
		/// allTasksArranged.
		/// </summary>
		public ArrayList Tasks = new ArrayList();
		/// <summary>
		/// Predecessor-to-successor links; each Line also registers itself in the lists of both of
		/// its tasks.
		/// </summary>
		public ArrayList Lines = new ArrayList();
		/// <summary>
		/// Static, so every diagram instance shares it. The constructor replaces it, Draw clears
		/// it, and Line.Draw adds each relation whose hit path it built.
		/// </summary>
		public static ArrayList allRelations;

		/// <summary>
		/// Largest grid column (Width) and row (Height) reached so far. Fill starts Height at -1 so
		/// that the first root task lands on row 0.
		/// </summary>
		public Size SizeBlocks;
		public int Zoom = 100;
		public int ZoomOld = 100;
		/// <summary>
		/// Bounding size in pixels of all visible blocks at the current Zoom, measured from a zero
		/// origin so that Offset is ignored. Example at Zoom 100: a block at grid (2,1) starts at
		/// 2*350=700, 1*100.8=100.8 and is 250x72, so the extent is at least 950 wide and 172.8
		/// high.
		/// </summary>
		public SizeF SizePixels
		{
			get
			{
				// Only Width is checked as the staleness flag; SizePixelsReset sets just that
				// field.
				if(_SizePixels.Width != -1)
					return _SizePixels;

				PointF origin = new PointF(0, 0);
				_SizePixels.Width = _SizePixels.Height = 0;
				for(int i = Tasks.Count - 1; i >= 0; i--)
					if((Tasks[i] != null) && ((NetworkTask)Tasks[i]).Visible)
					{
						PointF _Location = ((NetworkTask)Tasks[i]).PositionPixels(origin, Zoom);
						SizeF _Size = ((NetworkTask)Tasks[i]).SizePixels(Zoom);

						if((_Location.X + _Size.Width) > _SizePixels.Width)
							_SizePixels.Width = _Location.X + _Size.Width;
						if((_Location.Y + _Size.Height) > _SizePixels.Height)
							_SizePixels.Height = _Location.Y + _Size.Height;
					}

				return _SizePixels;
			}
		}

		/// <summary>
		/// Call after any change to Zoom, Offset or positions so that SizePixels is recomputed.
		/// </summary>
		public void SizePixelsReset() { _SizePixels.Width = -1; }

		/// <summary>
		/// Walks up the panel's parent chain to the nearest ScreenControl and returns null when
		/// none is found. It is not cached, so every use walks the chain again.
		/// </summary>
		public ScreenControl ScreenControlParent
		{
			get
			{
				Control p = null;
				p = panel.Parent;
			    while (p != null && !(p is AlveTra.Screens.ScreenControl))
						p = p.Parent;
				  
				if (!(p is AlveTra.Screens.ScreenControl))
					return null;

				return p as ScreenControl;
			}
		}
		#endregion

		#region NetworkDiagram Selection
		public ArrayList SelectedTasks = new ArrayList();
		public ArrayList SelectedMPPTasks = new ArrayList();
		/// <summary>
		/// Scroll offset in pixels; drawing uses -Offset as the origin, so a larger Offset moves
		/// the blocks up and left.
		/// </summary>
		public PointF Offset = new PointF(0, 0);
		public PointF OffsetOld = new PointF(0, 0);
		public NetworkTask FocusedTask;
		public NetworkTask.SelectedField SelectedField;
		/// <summary>
		/// The caller sets the two mouse points: Draw uses them for the rubber-band rectangle or
		/// the drag line, and IsOverTask hit-tests MouseLocation.
		/// </summary>
		public Point MouseDownLocation;
		public Point MouseLocation;
		public bool MouseSelection;
		public bool MouseDrag;
		public NetworkTask DragAnchor;
		#endregion

		#region NetworkDiagram Printing
		/// <summary>
		/// Offset of the first printed page column. Print returns Offset.X to it after the last
		/// column and measures progress against it.
		/// </summary>
		PointF OriginPrint;

		/// <summary>
		/// Screen offset saved by Print_Start and restored by Print_Finish.
		/// </summary>
		PointF OffsetPrint;

		/// <summary>
		/// Zoom saved by Print_Start and restored by Print_Finish.
		/// </summary>
		int ZoomPrint = 100;
		#endregion
		/// <summary>
		/// ScreenControlParent must resolve to a control here, since its AllTasks becomes this
		/// diagram's source list.
		/// </summary>
		public NetworkDiagram(MPPFile _mFile, PanelNetwork _panel)
		{
			this._SizePixels.Width = -1;
			this.Offset.X = Offset.Y = 0;

			this.mFile = _mFile;
			this.panel = _panel;
			#region head
			this.allTasks = ScreenControlParent.AllTasks ;
			// Replacing the static list also affects any other diagram instance that is alive.
			allRelations = new ArrayList();
			#endregion
		}

		#region Progress Bar
		/// <summary>
		/// Fill raises this with percentages: 5, then 10, then steps of ten while placing tasks,
		/// and 100 at the end.
		/// </summary>
		public event MPPFile.LoadProgressChangedDelegate FillProgressChanged;

		/// <summary>
		/// Raises the fill progress event only when a handler is attached.
		/// </summary>
		public void OnFillProgressChanged(int newvalue)
		{
			if (FillProgressChanged != null)
				FillProgressChanged(newvalue);
		}
		#endregion
		#region NetworkDiagram Methods

		#region SelectionChanged Event
		/// <summary>
		/// Stores the focused task's source task in the file, so FocusedTask must be non-null. The
		/// selection is forwarded to the parent screen control only when the window is split and
		/// this diagram is not in the lower view.
		/// </summary>
		private void RaiseSelectionChanged()
		{
			mFile.FocusedTask = FocusedTask.MppTask;

			if (!Global.app.IsWindowSplit)
				return;
			if (ScreenControlParent == Global.app.lowerView)
				return;

			ScreenControlParent.RaiseSelectionChanged(ScreenControlParent, SelectedMPPTasks);
		}
		#endregion
		/// <summary>
		/// Clears the selection flags and both lists without raising a selection event.
		/// </summary>
		public void ClearSelection()
		{
			foreach (NetworkTask nTask in SelectedTasks)
				nTask.Selected = false;

			SelectedTasks.Clear();
			SelectedMPPTasks.Clear();
			FocusedTask = null;
		}
		/// <summary>
		/// Replaces the whole selection with one task and makes it the focus.
		/// </summary>
		public void SelectBlock(NetworkTask nTask)
		{
			foreach (NetworkTask nT in SelectedTasks)
				nT.Selected = false;
			SelectedTasks.Clear();
			SelectedMPPTasks.Clear();

			SelectedTasks.Add(nTask);
			SelectedMPPTasks.Add(nTask.MppTask);
			nTask.Selected = true;
			FocusedTask = nTask;

			RaiseSelectionChanged();
		}
		/// <summary>
		/// Adds the task to both lists without duplicates and moves the focus to it.
		/// </summary>
		public void ExtendSelection(NetworkTask nTask)
		{
			if (!SelectedTasks.Contains(nTask))
				SelectedTasks.Add(nTask);
			if (!SelectedMPPTasks.Contains(nTask.MppTask))
				SelectedMPPTasks.Add(nTask.MppTask);

			nTask.Selected = true;
			FocusedTask = nTask;

			RaiseSelectionChanged();
		}
		/// <summary>
		/// The focus moves to the last task still selected, so at least one task must remain in the
		/// list after removal.
		/// </summary>
		public void ShrinkSelection(NetworkTask nTask)
		{
			SelectedTasks.Remove(nTask);
			SelectedMPPTasks.Remove(nTask.MppTask);
			nTask.Selected = false;

			FocusedTask = (NetworkTask)SelectedTasks[SelectedTasks.Count - 1];

			RaiseSelectionChanged();
		}

		/// <summary>
		/// Follows successor links depth first and adds every task reached. ExtendSelection keeps
		/// tasks reached by several paths from being listed twice, and the event is raised once per
		/// visited task.
		/// </summary>
		public void SelectAllSuccessors(NetworkTask nTask)
		{
			foreach (Line l in nTask.LinesToSuccessors)
			{
				ExtendSelection(l.last);
				SelectAllSuccessors(l.last);
			}

			RaiseSelectionChanged();
		}
		/// <summary>
		/// Adds only the direct children, not deeper descendants.
		/// </summary>
		public void SelectAllChildren(NetworkTask nTask)
		{
			foreach (NetworkTask cTask in nTask.Children)
				ExtendSelection(cTask);

			RaiseSelectionChanged();
		}

		public void MoveLeft(bool KeyShift)
		{
			MoveHorizontally(-1, KeyShift);
		}
		public void MoveRight(bool KeyShift)
		{
			MoveHorizontally(1, KeyShift);
		}
		public void MoveUp(bool KeyShift)
		{
			MoveVertically(-1, KeyShift);
		}
		public void MoveDown(bool KeyShift)
		{
			MoveVertically(1, KeyShift);
		}
		/// <summary>
		/// Moves the focus to the nearest visible block in a row beyond the focus (Direction 1
		/// means down). Once a block in the same column is found, blocks in other columns are
		/// ignored. Example: the focus is at (2,3) and the direction is down; if (3,4) at distance
		/// 2 comes first, (2,5) still wins when reached, because it is in the same column.
		/// </summary>
		private void MoveVertically(int Direction, bool KeyShift)
		{
			NetworkTask NewFocusedTask = null;

			bool sameColumnFound = false;
			// Starting value for the distance. A block in another column is taken only if it is
			// closer than this; the first block found in the same column is taken whatever its
			// distance.
			int dist = Tasks.Count;
			foreach (NetworkTask nTask in Tasks)
				if (nTask.Visible)
					if (nTask.Position.Y * Direction > FocusedTask.Position.Y * Direction)
						if (nTask.Position.X == FocusedTask.Position.X)
						{
							if (!sameColumnFound)
							{
								NewFocusedTask = nTask;
								dist = ManhattanDistance(nTask, FocusedTask);
								sameColumnFound = true;
							}
							else if (dist > ManhattanDistance(nTask, FocusedTask))
							{
								NewFocusedTask = nTask;
								dist = ManhattanDistance(nTask, FocusedTask);
							}
						}
						else if (!sameColumnFound)
							if (dist > ManhattanDistance(nTask, FocusedTask))
							{
								NewFocusedTask = nTask;
								dist = ManhattanDistance(nTask, FocusedTask);
							}

			MoveToNextTask(NewFocusedTask, KeyShift);
		}
		/// <summary>
		/// Picks the visible block closest by Manhattan distance among those in columns strictly
		/// beyond the focus. The strict comparison keeps the earliest block in list order on ties.
		/// </summary>
		private void MoveHorizontally(int Direction, bool KeyShift)
		{
			NetworkTask NewFocusedTask = null;

			int dist = Tasks.Count;
			foreach (NetworkTask nTask in Tasks)
				if (nTask.Visible)
					if (nTask.Position.X * Direction > FocusedTask.Position.X * Direction)
						if (dist > ManhattanDistance(nTask, FocusedTask))
						{
							NewFocusedTask = nTask;
							dist = ManhattanDistance(nTask, FocusedTask);
						}

			MoveToNextTask(NewFocusedTask, KeyShift);
		}
		/// <summary>
		/// Does nothing when no candidate was found. With Shift held the selection grows; otherwise
		/// the new block becomes the only selected one.
		/// </summary>
		private void MoveToNextTask(NetworkTask newFocusedTask, bool KeyShift)
		{
			if (newFocusedTask != null)
			{
				if (KeyShift)
					ExtendSelection(newFocusedTask);
				else
					SelectBlock(newFocusedTask);
				FocusedTask = newFocusedTask;

			}
		}
		/// <summary>
		/// Sum of the column and row differences. Example: (1,2) and (4,0) give 3+2=5.
		/// </summary>
		public static int ManhattanDistance(NetworkTask nTask1, NetworkTask nTask2)
		{
			return Math.Abs(nTask1.Position.X - nTask2.Position.X) + Math.Abs(nTask1.Position.Y - nTask2.Position.Y);
		}
		/// <summary>
		/// Snapshot of Zoom and Offset, later restored by RestoreSettings; both also mark the pixel
		/// size as stale.
		/// </summary>
		public void SaveSettings()
		{
			this.ZoomOld = this.Zoom;
			this.OffsetOld = new PointF(Offset.X, Offset.Y);
			SizePixelsReset();
		}
		public void RestoreSettings()
		{
			this.Zoom = this.ZoomOld;
			this.Offset = new PointF(OffsetOld.X, OffsetOld.Y);
			SizePixelsReset();
		}
		/// <summary>
		/// Compares against every block, visible or not, and excludes the task itself by reference.
		/// </summary>
		public bool PositionOccupied(NetworkTask task)
		{
			foreach (NetworkTask possibleOccupauntTask in Tasks)
				if (task.Position == possibleOccupauntTask.Position)
					if (task != possibleOccupauntTask)
						return true;
			return false;
		}
		/// <summary>
		/// Moves the task down one row at a time until no other block shares its cell, then grows
		/// SizeBlocks.Height. Example: with (3,2) and (3,3) taken, a task at (3,2) ends at (3,4).
		/// The task's children are not moved.
		/// </summary>
		public void SetOnPositionNotOccupied(NetworkTask task)
		{
			bool PositionReseted;
			do
			{
				PositionReseted = false;
				if (PositionOccupied(task))
				{
					PositionReseted = true;
					task.Position.Offset(0, 1);
				}
			} while (PositionReseted);
			
			
			if (task.Position.Y > SizeBlocks.Height)
				SizeBlocks.Height = task.Position.Y;
		}
		/// <summary>
		/// Linear search by the source task's ID; returns the first match or null.
		/// </summary>
		public NetworkTask TaskWithID(int ID)
		{
			if (Tasks != null)
				foreach (NetworkTask nTask in Tasks)
					if (nTask.MppTask.ID == ID)
						return nTask;

			return null;
		}
		/// <summary>
		/// Rebuilds Tasks and Lines from allTasks in two passes: ordering and wrapping, then
		/// placing and linking. After that it relaxes the links, stores InitialPosition, and lets
		/// RecalculatePosition apply collapse state. Any exception ends the method silently.
		/// </summary>
		public void Fill()
		{
			try
			{
				if (mFile == null)
					throw new System.Exception("must specify a file");
				// An empty source list leaves the previous layout and Filled untouched.
				if (allTasks.Count == 0)
					return;

				// Most recent block seen at each visible outline level, indexed by level. A task
				// at level n takes the entry at n-1 as its outline parent.
				NetworkTask[] taskOnLevel = new NetworkTask[allTasks.Count];

				Tasks.Clear();
				Lines.Clear();
				SizeBlocks.Width = 0;
				// Height -1 makes the first root go to row SizeBlocks.Height + 1, that is row 0.
				SizeBlocks.Height = -1;
				_SizePixels.Width = _SizePixels.Height = -1;
				Offset.X = Offset.Y = 0;

				ArrayList allTasksArranged = new ArrayList();
				int m = 0;
				// Skips entry 0 when it is the project summary (VisibleUniqueID 0) and the header
				// hides the summary task.
				if (!mFile.ProjectHeader.ShowProjectSummaryTask && ((Task)allTasks[0]).VisibleUniqueID == 0) m = 1;

				#region Fill loop
				OnFillProgressChanged(5);
				// The queue orders the tasks; d records the VisibleUniqueIDs already emitted.
				Queue<Task> q = new Queue<Task>(allTasks.Count);
				Dictionary<int, bool> d = new Dictionary<int, bool>(allTasks.Count);
				for (int i = m; i < allTasks.Count; i++)
				{
					Task mTask = (Task)allTasks[i];
					if (mTask != null)
					{
						q.Enqueue(mTask);
					}
				}
				// A task whose predecessor is still waiting in the queue goes back to the end, so
				// predecessors are emitted first. Example: queue [B, A] where A precedes B: B is
				// re-queued, giving [A, B], then A and then B are emitted. Predecessors that were
				// never queued do not hold a task back.
				while (q.Count > 0)
				{
					Task mTask = q.Dequeue();
					if (mTask.Predecessors != null && mTask.Predecessors.Count > 0)
					{
						bool allpredsadded = true;
						foreach (MPPRelation rel in mTask.Predecessors)
						{
							if (q.Contains(rel.RelTask) && !d.ContainsKey(rel.RelTask.VisibleUniqueID))
							{
								// cant add this task yet, the pred is not added first
								q.Enqueue(mTask);
								allpredsadded = false;
								break;
							}
						}
						if (!allpredsadded) continue;
					}
					// A task listed twice is emitted only once.
					if (!d.ContainsKey(mTask.VisibleUniqueID))
					{
						d.Add(mTask.VisibleUniqueID, true);
						allTasksArranged.Add(mTask);
						// Null tasks stay in allTasksArranged but get no NetworkTask; the second
						// pass skips them and keeps a separate count into Tasks.
						if (!mTask.IsNull)
						{
							// add this task
							NetworkTask nTask = new NetworkTask();
							nTask.MppTask = mTask;

							nTask.DetermineType();
							nTask.ParentScreenControl = ScreenControlParent;
							Tasks.Add(nTask);
						}
					}
				}
				#endregion

				
				OnFillProgressChanged(10);

				int TasksFilled = 0;

				for (int i = 0; i < allTasksArranged.Count; i++)
				{
					#region Select current Task
					Task mTask = (Task)allTasksArranged[i];

					if (mTask.IsNull)
						continue;

					// TasksFilled counts the non-null tasks handled so far, and both lists were
					// built in the same order, so this is the wrapper for mTask.
					NetworkTask nTask = (NetworkTask)Tasks[TasksFilled];

					TasksFilled++;
					// Reports progress every tenth of the list. Example: with 250 tasks the step
					// is 25, and i = 0, 25, 50 … report 10, 10, 20 … 90. Lists shorter than 10
					// report nothing here.
					if (allTasksArranged.Count / 10 != 0)
						if (i % (allTasksArranged.Count / 10) == 0)
							OnFillProgressChanged(Math.Max(10, i / (allTasksArranged.Count / 10) * 10));
					#endregion

					#region Place Task as a children of a parent
					// Set only when the task is not the first child of its parent, and then it
					// holds the previous sibling, used below for links from that sibling.
					NetworkTask parentTask = null;

					try
					{
						// The outline parent is the latest block one level up. Without one the
						// task becomes a root in column 0 on a new row below everything placed so
						// far.
						if (mTask.VisibleOutlineLevel - 1 >= 0
							&& mTask.VisibleOutlineLevel - 1 < taskOnLevel.Length
							&& taskOnLevel[mTask.VisibleOutlineLevel - 1] != null)
								{
									nTask.Parent = taskOnLevel[mTask.VisibleOutlineLevel - 1];
									taskOnLevel[mTask.VisibleOutlineLevel - 1].Children.Add(nTask);

									// First child: one column right of the parent and at least on
									// the lowest row used so far. Example: parent at (0,3) and
									// SizeBlocks.Height 5 give (1,5).
									if (taskOnLevel[mTask.VisibleOutlineLevel - 1].Children.Count == 1)
									{
										nTask.Position = taskOnLevel[mTask.VisibleOutlineLevel - 1].Position;
										nTask.Position.Offset(1, 0);
										if (i > 0)
											nTask.Position.Y = Math.Max(nTask.Position.Y, SizeBlocks.Height);
									}
									else
									{
										nTask.Position = taskOnLevel[mTask.VisibleOutlineLevel - 1].Position;
										nTask.Position.Offset(1, 0);
										// Later child: below the previous sibling's whole subtree.
										// Example: sibling at row 4 with BlockHeight 3
										// (descendants down to row 6) puts this child on row 7 or
										// lower.
										parentTask = taskOnLevel[mTask.VisibleOutlineLevel - 1].Child(taskOnLevel[mTask.VisibleOutlineLevel - 1].Children.Count - 2);
										nTask.Position.Y = Math.Max(nTask.Position.Y, parentTask.Position.Y + parentTask.BlockHeight);
										if (i > 0)
											nTask.Position.Y = Math.Max(nTask.Position.Y, SizeBlocks.Height);
									}
								}
								else
								{
									nTask.Position.X = 0;
									nTask.Position.Y = SizeBlocks.Height + 1;
								}
					}
					catch (Exception)
					{
					}
					#endregion

					#region Place Task as a successor of a predecessor
					// IDs of this task's predecessors, gathered for the push-right pass that
					// follows.
					int[] predIndices;

					try
					{
						if (nTask.MppTask.Predecessors != null)
							if (nTask.MppTask.Predecessors.Count > 0)
							{
								#region Coloring lines

								MPPRelationList relations = nTask.MppTask.Predecessors;
								predIndices = new int[relations.Count];
								int crtRelationIndex = 0;
								foreach (MPPRelation relation in relations)
								{
									try
									{
										int ind = relation.RelTask.ID;
										predIndices[crtRelationIndex] = ind;
										// A link to the previous sibling, or to the task's own ID,
										// places the task straight right of that sibling on its
										// row.
										if (parentTask != null)
											if ((ind == nTask.MppTask.ID) || (ind == parentTask.MppTask.ID))
											{
												nTask.Position = parentTask.Position;
												nTask.Position.Offset(1, 0);
												Lines.Add(new Line(parentTask, nTask));

												crtRelationIndex++;
												continue;
											}
										// TasksFilled - 2 is the index of the wrapper built just
										// before this one.
										if ((TasksFilled - 1 - 1) >= 0)
										{
											#region consecutive tasks

											// When that previous wrapper is the predecessor and
											// the IDs are consecutive, the task sits in the next
											// column on the same row.
											if ((((NetworkTask)Tasks[TasksFilled - 1 - 1]).MppTask.ID == ind)
												&& (ind == nTask.MppTask.ID - 1))
											{
												NetworkTask predTask = (NetworkTask)Tasks[TasksFilled - 1 - 1];
												nTask.Position = predTask.Position;
												nTask.Position.Offset(1, 0);
												Lines.Add(new Line(predTask, nTask));
											}
											else
											{
												// Any other predecessor: with the same outline
												// parent the task takes the next cell on the
												// predecessor's row; otherwise only the column
												// changes. Wrappers for later tasks already exist,
												// so TaskWithID can find them even before they are
												// placed.
												NetworkTask predTask = TaskWithID(ind);
												if (predTask != null)
												{
													if (predTask.Parent == nTask.Parent)
													{
														nTask.Position = predTask.Position;
														nTask.Position.Offset(1, 0);
													}
													else
														nTask.Position.X = 1 + predTask.Position.X;
													Lines.Add(new Line(predTask, nTask));
												}
											}
										}
										else
										{
											#region for i == 0  -- with no predecessors
											NetworkTask predTask = TaskWithID(ind);
											if (predTask != null)
											{
												if (predTask.Parent == nTask.Parent)
												{
													nTask.Position = predTask.Position;
													nTask.Position.Offset(1, 0);
												}
												else
													nTask.Position.X = 1 + predTask.Position.X;
												Lines.Add(new Line(predTask, nTask));
											}
											#endregion
										}
										#endregion
										crtRelationIndex++;
									}
									catch (Exception)
									{
									}
								}

								#endregion

								#region Going back to predecessors
								// For each predecessor ID, the first other block with that ID
								// pushes this task and its children right of it, and the pair is
								// linked again.
								for (int j = 0; predIndices != null && j < predIndices.Length; j++)
								{
									bool PlacedNext = false;
									for (int k = 0; k < Tasks.Count; k++)
										if (((NetworkTask)Tasks[k]).MppTask.ID == predIndices[j])
											if ((NetworkTask)Tasks[k] != nTask)
											{
												PlacedNext = true;
												nTask.SetPositionAndChildrenForPredecessor(this, (NetworkTask)Tasks[k]);
												Lines.Add(new Line((NetworkTask)Tasks[k], nTask));
												break;
											}
								} 
								#endregion
							}
					}
					catch (Exception)
					{
					}
					#endregion

					// Settles collisions downward after all of the moves above.
					SetOnPositionNotOccupied(nTask);
					#region Update Diagram Size
					if (nTask.Position.X > SizeBlocks.Width)
						SizeBlocks.Width = nTask.Position.X;
					if (nTask.Position.Y > SizeBlocks.Height)
						SizeBlocks.Height = nTask.Position.Y;
					#endregion

					#region Update taskOnLevel
					// update taskOnLevel
					try
					{
						// This block becomes the parent candidate for the following tasks one
						// level deeper.
						if (!mTask.IsNull)
							if (mTask.VisibleOutlineLevel >= 0)
								if (mTask.VisibleOutlineLevel < taskOnLevel.Length)
									taskOnLevel[mTask.VisibleOutlineLevel] = nTask;
					}
					catch (Exception)
					{
					}
					#endregion
				}
				// Relaxation: each pass moves the target of every link whose source is not
				// strictly left of it to the source's column + 1, children included. It stops
				// after a pass with no moves or after 500 passes.
				int crt = 0;
				int last = 500;
				bool ok;
				do
				{
					ok = true;
					foreach (Line l in Lines)
					{
						if (l.first.Position.X >= l.last.Position.X)
						{
							l.last.SetPositionAndChildrenForPredecessor(this, l.first);
							ok = false;
						}
					}
					crt++;
				} while (!ok && crt < last);

				Filled = true;

				// Keeps the fully expanded layout so that RecalculatePosition can start over from
				// it after each collapse or expand.
				foreach (NetworkTask nTask in Tasks)
					nTask.InitialPosition = nTask.Position;

				RecalculatePosition();

				OnFillProgressChanged(100);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Resets every block to InitialPosition, removes rows with no visible block, and then
		/// pulls visible successors of hidden predecessors left, next to the hidden task's nearest
		/// visible ancestor.
		/// </summary>
		public void RecalculatePosition()
		{
			// Both arrays are indexed by row number; deltaLine[i] is how many rows above i end up
			// removed.
			bool[] OccupiedLine = new bool[Tasks.Count + 1];

			int[] deltaLine = new int[Tasks.Count + 1];

			foreach (NetworkTask nTask in Tasks)
				nTask.Position = nTask.InitialPosition;


			foreach (NetworkTask nTask in Tasks)
				if (nTask.Visible)
					OccupiedLine[nTask.Position.Y] = true;

			// Row 0 never moves. Example: rows 0 and 3 occupied, 1 and 2 empty: delta is 0, 1, 2,
			// 2, so the block on row 3 moves to row 1.
			for (int i = 1; i <= Tasks.Count; i++)
				if (OccupiedLine[i])
					deltaLine[i] = deltaLine[i - 1];
				else
					deltaLine[i] = deltaLine[i - 1] + 1;

			// Hidden blocks shift too, so they stay aligned with their visible relatives.
			foreach (NetworkTask nTask in Tasks)
				nTask.Position.Y -= deltaLine[nTask.Position.Y];

			foreach (Line l in Lines)
			{
				// Only links whose predecessor is hidden and whose successor is shown.
				if (!l.first.Visible && l.last.Visible)
				{
					NetworkTask parentVisible = l.first.VisibleParent;
					// With more than two incoming links the successor also stays right of its
					// visible predecessors. Example: ancestor in column 1 and visible predecessors
					// in columns 2 and 4 give column 5.
					if (l.last.LinesFromPredecessors.Count > 2)
					{
						int max = 0;
						foreach (Line _l in l.last.LinesFromPredecessors)
							if (_l.Visible)
								if (_l.first.Position.X > max)
									max = _l.first.Position.X;
						l.last.Position.X = Math.Max(parentVisible.Position.X + 1, max + 1);
					}
					else
						l.last.Position.X = parentVisible.Position.X + 1;

					MoveSuccessorsLeft(l.last);
				}
			}
		}
		/// <summary>
		/// Cascades leftward moves down the successor links. A successor is moved only when it sits
		/// further right than needed, and the recursion continues only from blocks that moved.
		/// </summary>
		private void MoveSuccessorsLeft(NetworkTask nTask)
		{
			foreach (Line l in nTask.LinesToSuccessors)
			{
				bool needToReposition = false;
				if (l.Visible)
				{
					if (l.last.LinesFromPredecessors.Count > 2)
					{
						int max = 0;
						foreach (Line _l in l.last.LinesFromPredecessors)
							if (_l.Visible)
								if (_l.first.Position.X > max)
									max = _l.first.Position.X;
						if (l.last.Position.X > Math.Max(nTask.Position.X + 1, max + 1))
						{
							l.last.Position.X = Math.Max(nTask.Position.X + 1, max + 1);
							needToReposition = true;
						}
					}
					else
						if (l.last.Position.X > nTask.Position.X + 1)
						{
							l.last.Position.X = nTask.Position.X + 1;
							needToReposition = true;
						}
				}

				if (needToReposition)
					MoveSuccessorsLeft(l.last);
			}
		}
		/// <summary>
		/// Screen drawing, without printing mode.
		/// </summary>
		public void Draw(Graphics g, int Zoom)
		{
			Draw(g, Zoom, false);
		}
		/// <summary>
		/// Paints links first and blocks on top, then mouse feedback. Zoom is stored, and the
		/// shared fonts are refitted so that a text row fits a quarter of a block.
		/// </summary>
		public void Draw(Graphics g, int Zoom, bool IsPrinting)
		{
			#region Check Filled render is blocked if Filled false
			if (!Filled)
				return;
			#endregion

			this.Zoom = Zoom;

			try
			{
				#region Compute font
				if (Tasks != null && Tasks.Count >= 1)
				{
					try
					{
						// At Zoom 100 the block is 72 high, so the font must measure under 72/4.5
						// = 16 pixels.
						NetworkTask.font = FontForHeight(g, ((NetworkTask)Tasks[0]).SizePixels(Zoom).Height / 4.5f, Zoom, false);
					}
					catch (Exception)
					{
					}
				}
				else
					NetworkTask.font = new Font("Arial", 8f);
				#endregion
				// Strikeout variant used for inactive tasks.
				NetworkTask.inactiveFont = new Font(NetworkTask.font, FontStyle.Strikeout);
				PointF origin = new PointF(-Offset.X, -Offset.Y);

				#region Drawing Relations
				try
				{
					// Rebuilt on every draw from the links that actually get drawn.
					allRelations.Clear();
					foreach (Line l in Lines)
					{
						if (l.Visible)
							l.Draw(g, origin, Zoom, l.first.Position.X < l.last.Position.X);
					}
				}
				catch (Exception)
				{
				}
				#endregion

				#region Drawing Tasks
				try
				{
					int oo = Tasks.Count;
					for(int oi = 0; oi < oo; oi++)
					{
						NetworkTask nTask = (NetworkTask)Tasks[oi];
						if (nTask == null) continue;
						if (!nTask.Visible) continue;
						nTask.Draw(g, origin, Zoom, IsPrinting);
					}
				}
				catch (Exception)
				{
				}
				#endregion

				#region Drawing Mouse Rect Selection
				// Sorts the corners so the rectangle has a non-negative width and height whatever
				// way the mouse moved.
				if (MouseSelection)
				{
					Point a = MouseDownLocation;
					Point b = MouseLocation;

					if (a.X > b.X)
					{
						int aux = a.X;
						a.X = b.X;
						b.X = aux;
					}
					if (a.Y > b.Y)
					{
						int aux = a.Y;
						a.Y = b.Y;
						b.Y = aux;
					}

					g.DrawRectangle(Pens.Black, a.X, a.Y, b.X - a.X, b.Y - a.Y);
				}
				#endregion

				#region Drawing Mouse Drag
				if (MouseDrag)
				{
					g.DrawLine(Pens.Black, MouseDownLocation, MouseLocation);
				}
				#endregion
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Begins paged printing from the pixel point origin. It saves the screen Offset and Zoom
		/// and moves Offset one pixel past that point. Call Print until it returns false; the last
		/// call restores the saved state.
		/// </summary>
		public void Print_Start(Point origin)
		{
			#region Offset to origin
			OriginPrint.X = -origin.X - 1;
			OriginPrint.Y = -origin.Y - 1;
			#endregion

			SizePixelsReset();

			OffsetPrint = Offset;
			Offset.X = -origin.X - 1;
			Offset.Y = -origin.Y - 1;
			ZoomPrint = Zoom;
		}

		/// <summary>
		/// Restores the screen view saved by Print_Start.
		/// </summary>
		public void Print_Finish()
		{
			Offset = OffsetPrint;
			Zoom = ZoomPrint;

			SizePixelsReset();
		}
		/// <summary>
		/// Draws one page tile at the current Offset, clipped to the diagram's right and bottom
		/// edges, then steps Offset across and, after the last column, back to the left and down
		/// one page. It returns false after the tile that is last in both directions.
		/// </summary>
		public bool Print(Graphics g, RectangleF dest)
		{
			#region Detecting Size
			RectangleF DetectingSize = new RectangleF(dest.Location, dest.Size);
			RectangleF clipbounds = (RectangleF)g.ClipBounds;
			bool MaxWidth = false;
			bool MaxHeight = false;
			// Offset.X - OriginPrint.X is how far printing has advanced. Example: width 1000, page
			// 600, origin -1: the second tile has advanced 600, and 600+600 > 1010, so the clip
			// shrinks by 1200-1000-20 = 180 to 420 and the row ends.
			if ((Offset.X - OriginPrint.X + dest.Width) > SizePixels.Width + 10)
			{
				DetectingSize.Width -= Offset.X - OriginPrint.X + dest.Width - SizePixels.Width - 20;
				MaxWidth = true;
			}
			if ((Offset.Y - OriginPrint.Y + dest.Height) > SizePixels.Height + 10)
			{
				DetectingSize.Height -= Offset.Y - OriginPrint.Y + dest.Height - SizePixels.Height - 10;
				MaxHeight = true;
			}

			// Drawing is clipped to the trimmed tile, and the caller's clip is put back
			// afterwards.
			g.SetClip(DetectingSize);
			Draw(g, Zoom, true);
			g.SetClip(clipbounds);
			#endregion

			#region Going right and down
			// After the last column, return to the first column and move down one page height.
			if (MaxWidth)
			{
				Offset.X = OriginPrint.X;
				Offset.Y += dest.Height;
			}
			else
				Offset.X += dest.Width;
			#endregion

			#region Check Printing done 
			if (MaxHeight && MaxWidth)
				Print_Finish();
			#endregion

			return !(MaxHeight && MaxWidth);
		}
		/// <summary>
		/// Tries sizes from 10 points scaled by Zoom down to 3 in steps of 0.25, returning the
		/// first font whose sample text is shorter than height. Example at Zoom 100: 10, 9.75, 9.5
		/// and so on. Each rejected font is disposed, and the caller owns the one returned.
		/// </summary>
		public static AlveTra.PseudoDrawing.Font FontForHeight(Graphics g, float height, int Zoom, bool Bold)
		{
			Font font = null;

			for (float format = 10 * Zoom / 100f; format >= 3f; format -= 0.25f)
			{
				if (font != null)
					font.Dispose();

				font = new Font("Tahoma", format, Bold ? FontStyle.Bold : FontStyle.Regular);

				if (g.MeasureString("ABCDEFGHIJKLMOPQRSTUVWXYZabcdefghijklmnopqrstuvwyz", font).Height < height)
					return font;
			}

			// Fallback when even size 3 is too tall; this size is not measured.
			font = new Font("Tahoma", 1, Bold ? FontStyle.Bold : FontStyle.Regular);
			return font;
		}
		/// <summary>
		/// Hit test in screen pixels: true if MouseLocation lies in any visible block, with block
		/// bounds cut to whole pixels.
		/// </summary>
		public bool IsOverTask()
		{
			PointF origin = new PointF(0, 0);
			PointF location;
			SizeF Shape;
			origin.X = -Offset.X;
			origin.Y = -Offset.Y;

			foreach (NetworkTask nTask in Tasks)
			{
				if (nTask.Visible)
				{
					location = nTask.PositionPixels(origin, Zoom);
					Shape = nTask.SizePixels(Zoom);

					AlveTra.Rectangle r = new AlveTra.Rectangle(new AlveTra.PseudoDrawing.Point((int)location.X, (int)location.Y), new AlveTra.PseudoDrawing.Size((int)Shape.Width, (int)Shape.Height));
					if (r.Contains(MouseLocation))
						return true;
				}
			}

			return false;
		}

		public void DeleteSelectedTasks()
		{
		}

		public void AddNewTask()
		{
		}
		public void AddNewSuccessorTask()
		{
		}

		public void LinkTasks(NetworkTask nTask)
		{
		}
		#endregion

        #region IDispose
        /// <summary>
        /// Empties both lists without disposing the blocks.
        /// </summary>
        public void Dispose()
        {
            if (Tasks != null)
                Tasks.Clear();
            if (Lines != null)
                Lines.Clear();
        }
        #endregion

        #region NetworkDiagram Classes
        /// <summary>
        /// One block of the diagram: its grid cell, outline parent and children, links in both
        /// directions, and the hit rectangles of the fields drawn in it.
        /// </summary>
        public class NetworkTask : IDisposable
        {

		/// <summary>
		/// Integer values index the Shapes array, so the order must stay in step with it.
		/// </summary>
		public enum TaskType { Critical = 0, Noncritical = 1, CriticalMilestone = 2, NoncriticalMilestone = 3, CriticalSummary = 4, NoncriticalSummary = 5, CriticalSubProject = 6, NoncriticalSubProject = 7 };
		public ScreenControl ParentScreenControl;
		// internals
		public const int TaskTypes = 6;
		public TaskType taskType;
		/// <summary>
		/// Grid cell in columns (X) and rows (Y), not pixels; PositionPixels converts it.
		/// </summary>
		public Point Position;
		/// <summary>
		/// Cell after Fill, before collapse handling; RecalculatePosition starts from it.
		/// </summary>
		public Point InitialPosition;
		public ArrayList LinesFromPredecessors = new ArrayList();
		public ArrayList LinesToSuccessors = new ArrayList();
		/// <summary>
		/// Labels are read from the language dictionary when each block is created.
		/// </summary>
		public string m_Start = Global.lang.HPVDictionary["kFRMNetwork_Start"].ToString();
		public string m_ID = Global.lang.HPVDictionary["kFRMNetwork_ID"].ToString();
		public string m_Finish = Global.lang.HPVDictionary["kFRMNetwork_Finish"].ToString();
		public string m_Duration = Global.lang.HPVDictionary["kFRMNetwork_Dur"].ToString();
		public string m_MileStart = Global.lang.HPVDictionary["kFRMNetwork_MileStart"].ToString();
		public string m_Res = Global.lang.HPVDictionary["kFRMNetwork_Res"].ToString();
		public string m_Comp = Global.lang.HPVDictionary["kFRMNetwork_Compl"].ToString();
		/// <summary>
		/// Indexed by (int)taskType, so entries must follow the enum order. Critical types draw red
		/// at width 2 and non-critical ones blue at width 1. The pens are static and shared by
		/// every block of a type.
		/// </summary>
		public static NetworkTask.Shape[] Shapes = new NetworkTask.Shape[]
			{
				new NetworkTask.Shape(NetworkTask.TaskType.Critical, NetworkTask.Shape.TaskShape.Rectangle, Color.Red, Color.White, 2),
				new NetworkTask.Shape(NetworkTask.TaskType.Noncritical, NetworkTask.Shape.TaskShape.Rectangle, Color.Blue, Color.LightCyan, 1),
				new NetworkTask.Shape(NetworkTask.TaskType.CriticalMilestone, NetworkTask.Shape.TaskShape.Hexagon, Color.Red, Color.White, 2),
				new NetworkTask.Shape(NetworkTask.TaskType.NoncriticalMilestone, NetworkTask.Shape.TaskShape.Hexagon, Color.Blue, Color.LightCyan, 1),
				new NetworkTask.Shape(NetworkTask.TaskType.CriticalSummary, NetworkTask.Shape.TaskShape.Parallelogram, Color.Red, Color.White, 2),
				new NetworkTask.Shape(NetworkTask.TaskType.NoncriticalSummary, NetworkTask.Shape.TaskShape.Parallelogram, Color.Blue, Color.LightCyan, 1),
				new NetworkTask.Shape(NetworkTask.TaskType.CriticalSubProject, NetworkTask.Shape.TaskShape.Parallelogram, Color.Red, Color.LightGray, 2),
				new NetworkTask.Shape(NetworkTask.TaskType.NoncriticalSubProject, NetworkTask.Shape.TaskShape.Parallelogram, Color.Blue, Color.LightGray, 1)
			};
		/// <summary>
		/// Names for the first six task types only.
		/// </summary>
		public static string[] TaskTypeName = new string[]
			{
				"Critical", "Noncritical", "CriticalMilestone", "NoncriticalMilestone", "CriticalSummary", "NoncriticalSummary"
			};
		/// <summary>
		/// Shared by all blocks. NetworkDiagram.Draw sets it, and NetworkTask.Draw resets it for
		/// each block when printing.
		/// </summary>
		public static Font font = null;
		public static Font inactiveFont = null;
		/// <summary>
		/// One editable field of a block, with the rectangle it was last drawn in. DrawTextLine
		/// sets Location and Size on every draw, in the same pixel space as the drawing.
		/// </summary>
		public class SelectedField
		{
			public PointF Location;
			public SizeF Size;
			public NetworkTask ParentTask;
			public string PropertyName;

			public string FieldValue;

			public SelectedField()
			{
				Location = new PointF(0, 0);
				Size = new SizeF(0, 0);
				ParentTask = null;
				PropertyName = "";
			}
			public SelectedField(NetworkTask p, string n)
			{
				Location = new PointF(0, 0);
				Size = new SizeF(0, 0);
				ParentTask = p;
				PropertyName = n;
			}
			/// <summary>
			/// True when the point lies inside the field's last drawn rectangle.
			/// </summary>
			public bool IsSelected(Point point)
			{
				RectangleF r = new RectangleF(Location, Size);
				return r.Contains(new PointF(point.X, point.Y));
			}
			public Control ctrl;

			/// <summary>
			/// Builds a control covering the field, 2 pixels lower, holding the field's current
			/// text.
			/// </summary>
			public Control getControl()
			{
				return new Control
				{
					Size = new Size((int)Size.Width, (int)Size.Height),
					Location = new Point((int)Location.X, (int)Location.Y + 2),
					Text = getFieldValue()
				};
			}

			public bool ReadOnly
			{
				get
				{
					return !Global.HPPMode || true;
				}
			}

			/// <summary>
			/// After the ReadOnly check: summary tasks allow only Name and PercentComplete; other
			/// tasks block only VisibleID.
			/// </summary>
			public bool getReadOnly()
			{
				if (ReadOnly)
					return true;

				if (ParentTask.MppTask.Summary.Bool)
				{
					if (PropertyName == "Name" || PropertyName == "PercentComplete")
						return false;
					return true;
				}

				if (PropertyName == "VisibleID")
					return true;
				return false;
			}

			/// <summary>
			/// Text shown for the field. Dates use the short date form, Duration is formatted with
			/// the language object, and an unknown name gives an empty string.
			/// </summary>
			private string getFieldValue()
			{
				switch (PropertyName)
				{
					case "Name":
						return ParentTask.MppTask.Name;
					case "VisibleID":
						return ParentTask.MppTask.VisibleID.ToString();
					case "Start":
						return ParentTask.MppTask.Start.ToShortDateString();
					case "Finish":
						return ParentTask.MppTask.Finish.ToShortDateString();
					case "ResourceNames":
						return (string)ParentTask.MppTask.ResourceNames;
					case "MilestoneStart":
						return ParentTask.MppTask.Start.ToShortDateString();
					case "Duration":
						return ParentTask.MppTask.Duration.ToString(Global.lang);
					case "PercentComplete":
						return ParentTask.MppTask.PercentComplete.ToString();
				}

				return "";
			}
		}
			// add a selectedField for each possible selection on a network task
			public Dictionary<string, NetworkTask.SelectedField> Fields;
			public SelectedField getSelectedField(Point point)
			{
				return null;
			}

			public const int MinProgressBarIncrement = 10;
			public Task MppTask;

			/// <summary>
			/// Outline parent set by Fill; null for roots. Visible and VisibleParent walk this
			/// chain.
			/// </summary>
			public NetworkTask Parent;
			public ArrayList Children = new ArrayList();

			/// <summary>
			/// Creates one field per displayable property; their rectangles stay empty until the
			/// block is first drawn.
			/// </summary>
			public NetworkTask()
			{
				Fields = new Dictionary<string, SelectedField>(8);
				Fields.Add("Name", new SelectedField(this, "Name"));
				Fields.Add("Start", new SelectedField(this, "Start"));
				Fields.Add("VisibleID", new SelectedField(this, "VisibleID"));
				Fields.Add("Finish", new SelectedField(this, "Finish"));
				Fields.Add("Duration", new SelectedField(this, "Duration"));
				Fields.Add("MilestoneStart", new SelectedField(this, "MilestoneStart"));
				Fields.Add("ResourceNames", new SelectedField(this, "ResourceNames"));
				Fields.Add("PercentComplete", new SelectedField(this, "PercentComplete"));
			}

			#region NetworkTask Draw
			/// <summary>
			/// Skips null source tasks and blocks outside the clip. Otherwise it draws the outline
			/// shape, the plus/minus icon, four text rows, and progress slashes.
			/// </summary>
			public void Draw(Graphics g, PointF Offset, int Zoom, bool IsPrinting)
			{
				if (MppTask == null)
					return;

				try
				{
					if (MppTask.IsNull)
						return;
				}
				catch
				{
					return;
				}

				try
				{
					// When printing, each block refits the shared font to its own height.
					if (IsPrinting)
						NetworkTask.font = NetworkDiagram.FontForHeight(g, SizePixels(Zoom).Height / 4.5f, Zoom, false);

					SizeF Size = SizePixels(Zoom);
					PointF Where = PositionPixels(Offset, Zoom);
					var r1 = g.ClipBounds;
					var r2 = new AlveTra.Rectangle(Where.X, Where.Y, Size.Width, Size.Height);
					var r3 = r1.IntersectsWith(r2);
					if(r3)
					{
						#region DrawInShape
						// Selection colors are left off when printing.
						Shapes[(int)taskType].Draw(g, Where, Size, Zoom, MppTask, selected && !IsPrinting);
						#endregion

						#region Drawing Plus Minus image
						if (HasPlusMinus && !IsPrinting)
						{
							// Image 0 is shown when collapsed and image 1 when expanded, 12 pixels
							// above the block and a tenth of its width in.
							AlveTra.PseudoDrawing.Image image = AlveTra.PseudoDrawing.PlusMinus.PlusMinusImages.Images[Collapsed ? 0 : 1];
							g.DrawImage(image, (int)(Where.X + Size.Width / 10), (int)Where.Y - 12);
						}
						#endregion

						#region DrawInLow
						// Rows 0 to 3, each a quarter of the block height.
						for (int i = 0; i < 4; i++)
							DrawTextLine(g, i, Where, Size, Zoom, MppTask, IsPrinting);
						#endregion

						#region Drawing percentComplete
						int dx = 10;

						try
						{
							// A started task gets one diagonal from the top, inset a tenth, to the
							// bottom, inset a tenth from the right; a completed task also gets the
							// crossing diagonal. Example at width 250: from x+25 at the top to
							// x+225 at the bottom.
							if (((decimal)MppTask.PercentComplete.Percent) > 0 && ((decimal)MppTask.PercentComplete.Percent) <= 100)
							{
								Pen p = Shapes[(int)taskType].ForePen;
								if (selected && !IsPrinting)
									p = new Pen(ConvertMPP.Color(Velvario.MPPPCL.Mpp.MPPColors.ContrastingColor(ConvertMPP.MPPColor(p.Color))), p.Width);
								p.Width = (Zoom / 100f < 1f) ? Zoom / 100f : 1f;
							{
								PointF pt1 = Where;
								pt1.Offset(Size.Width / dx, 0);

								PointF pt2 = Where;
								pt2.Offset(Size.Width * (dx - 1) / dx, Size.Height);
								g.DrawLine(p, pt1, pt2);
							}

								if (MppTask.PercentComplete.IsCompleted)
								{
									PointF pt1 = Where;
									pt1.Offset(Size.Width * (dx - 1) / dx, 0);

									PointF pt2 = Where;
									pt2.Offset(Size.Width / dx, Size.Height);
									g.DrawLine(p, pt1, pt2);
								}
							}
						}
						catch (Exception)
						{
						}
						#endregion
					}
				}
				catch (Exception)
				{
				}
			}


			/// <summary>
			/// Draws text row crt (0 to 3) of a block: a separator line above rows 1 to 3, then the
			/// text. It also records each field's rectangle for later hit tests.
			/// </summary>
			public void DrawTextLine(Graphics g, int crt, PointF p, SizeF s, int Zoom, Task mTask, bool IsPrinting)
			{
				try
				{
					int dx = 10;

					#region HalfPoints
					PointF halfPointLeft = p;
					PointF halfPointRight = p;
					PointF halfPointBase = p;
					
					// Example at Zoom 100, block 250x72, row 2: halfPointLeft is at x+135,
					// halfPointRight at x+27, halfPointBase at x+223, all at y+36.
					halfPointLeft.Offset(s.Width / 2 + 10 * Zoom / 100, crt * s.Height / 4);
					halfPointRight.Offset(s.Width / dx + 2, crt * s.Height / 4);
					halfPointBase.Offset(s.Width * (dx - 1) / dx - 2, crt * s.Height / 4);
					#endregion

					#region Choosing Colors
					SolidBrush brush;
					Pen p1;
					#endregion

					#region Drawing Lines
					// Milestones get no line above row 1, because their name fills rows 0 and 1.
					if (crt != 0)
						if (crt != 1 || (taskType != TaskType.CriticalMilestone && taskType != TaskType.NoncriticalMilestone))
						{
							var forePen = Shapes[(int)taskType].ForePen;
							p1 = new Pen(forePen.Color, forePen.Width);

							// Highlighted tasks in the active view take their line color from that
							// view's box style unless the style holds 255.
							var highlight = mTask.Highlighted.Contains(Global.app.activeView.View.Name);
							if (highlight)
							{
								var bst = (Velvario.MPPPCL.Mpp.BoxStyleNetworkDiagram)Global.app.activeView.View.BoxStyles[13];
								if (bst.Color != 255)
									p1 = new Pen(DrawShape.ScreenGantt.GetColor(bst.Color));
							}
							p1.Width = (Zoom / 100f < 1f) ? Zoom / 100f : 1f;

							if (selected && !IsPrinting)
								p1 = new Pen(ConvertMPP.Color(Velvario.MPPPCL.Mpp.MPPColors.ContrastingColor(ConvertMPP.MPPColor(p1.Color))), p1.Width);
							g.DrawLine(p1, halfPointRight, halfPointBase);
						} 
					#endregion

					#region Choosing font size and color
					// A missing Active flag is set to true on the task itself.
					if (mTask.Active == null)
						mTask.Active = new Velvario.MPPPCL.Mpp.MPPBool(mTask.ParentFile, true);

					// Black text for active tasks and gray for inactive ones; a selected block on
					// screen gets the contrasting color.
					brush = new SolidBrush(mTask.Active.Bool ? AlveTra.PseudoDrawing.Color.Black : AlveTra.PseudoDrawing.Color.Gray);

					if(selected && !IsPrinting)
						brush = new SolidBrush(ConvertMPP.Color(Velvario.MPPPCL.Mpp.MPPColors.ContrastingColor(ConvertMPP.MPPColor(brush.Color))));
					#endregion

					#region Drawing name and ...
					switch (crt)
					{
						#region name
						// Row 0 is the name. Milestones use a two-row, centered rectangle.
						case 0:
							switch (taskType)
							{
								case TaskType.Critical:
								case TaskType.Noncritical:
								case TaskType.CriticalSummary:
								case TaskType.NoncriticalSummary:
								case TaskType.CriticalSubProject:
								case TaskType.NoncriticalSubProject:
									#region name Show
									{
										AlveTra.RectangleF r = new AlveTra.RectangleF(
											halfPointRight.X, 
											halfPointRight.Y, 
											s.Width * (dx - 2) / dx, 
											s.Height / 4);

										g.DrawString(MppTask.Name,
											new Font(mTask.Active.Bool ? NetworkTask.font : NetworkTask.inactiveFont, mTask.Active.Bool ? FontStyle.Bold : FontStyle.Strikeout),
											brush,
											r
											, new AlveTra.PseudoDrawing.StringFormat()
											);

										Fields["Name"].Size = r.Size;
										Fields["Name"].Location = r.Location;
									}
									#endregion
									break;
								case TaskType.CriticalMilestone:
								case TaskType.NoncriticalMilestone:
									#region name Hide
									{
										RectangleF r = new RectangleF(
											halfPointRight.X, 
											halfPointRight.Y, 
											s.Width * (dx - 2) / dx, 
											s.Height / 2);

										AlveTra.PseudoDrawing.StringFormat c = new AlveTra.PseudoDrawing.StringFormat();
										c.Alignment = StringAlignment.Center;
										c.LineAlignment = StringAlignment.Center;

									g.DrawString(MppTask.Name,
											new Font(mTask.Active.Bool ? NetworkTask.font : NetworkTask.inactiveFont, mTask.Active.Bool ? FontStyle.Bold : FontStyle.Strikeout),
											brush,
											r,
											c
											);
									
									Fields["Name"].Size = r.Size;
										Fields["Name"].Location = r.Location;
									}
									
									#endregion
									break;
							}
							break;
						#endregion

						#region start/id or id   -  ALWAYS show stats for Start and ID in all Task-Shapes
						// Row 1: start date in the left half and ID in the right half. Each field
						// rectangle begins after the measured width of its label.
						case 1:
							switch (taskType)
							{
								case TaskType.Critical:
								case TaskType.Noncritical:
								case TaskType.CriticalSummary:
								case TaskType.NoncriticalSummary:
								case TaskType.CriticalSubProject:
								case TaskType.NoncriticalSubProject:
								case TaskType.CriticalMilestone:
								case TaskType.NoncriticalMilestone:
									#region Start Show
									{
										RectangleF r = new RectangleF(
											halfPointRight.X, 
											halfPointRight.Y, 
											s.Width * (dx - 2) / dx / 2, 
											s.Height / 4);

										RectangleF r2 = new RectangleF(
											halfPointLeft.X - 10 * Zoom / 100, 
											halfPointLeft.Y, 
											s.Width * (dx - 2) / dx / 2 - 10 * Zoom / 100, 
											s.Height / 4);
	
									g.DrawString(MppTask.Start.ToShortDate(),
										   new Font(mTask.Active.Bool ? NetworkTask.font : NetworkTask.inactiveFont, mTask.Active.Bool ? FontStyle.Bold : FontStyle.Strikeout),
											brush,
											r
											);
									
									g.DrawString(MppTask.VisibleID.ToString(),
											new Font(mTask.Active.Bool ? NetworkTask.font : NetworkTask.inactiveFont, mTask.Active.Bool ? FontStyle.Bold : FontStyle.Strikeout),
											brush,
											r2
											);
									
									SizeF s1 = g.MeasureString("Start: ", new Font(mTask.Active.Bool ? NetworkTask.font : NetworkTask.inactiveFont, mTask.Active.Bool ? FontStyle.Bold : FontStyle.Strikeout));
										Fields["Start"].Size = new SizeF(r.Size.Width - s1.Width, r.Height);
										Fields["Start"].Location = new PointF(r.Location.X + s1.Width, r.Y);
									
									s1 = g.MeasureString("ID: ", new Font(mTask.Active.Bool ? NetworkTask.font : NetworkTask.inactiveFont, mTask.Active.Bool ? FontStyle.Bold : FontStyle.Strikeout));
										Fields["VisibleID"].Size = new SizeF(r2.Size.Width - s1.Width, r2.Height);
										Fields["VisibleID"].Location = new PointF(r2.Location.X + s1.Width, r2.Y);
									}
									#endregion
									break;
							} 
							break;
						#endregion

						#region finish/duration
						// Row 2: finish and duration for ordinary, summary and subproject blocks.
						// Milestones instead show the labeled start date across the row.
						case 2:
							switch (taskType)
							{
								#region finish/duration Show
								case TaskType.Critical:
								case TaskType.Noncritical:
								case TaskType.CriticalSummary:
								case TaskType.NoncriticalSummary:
								case TaskType.CriticalSubProject:
								case TaskType.NoncriticalSubProject:
									{
										RectangleF r = new RectangleF(
											halfPointRight.X, 
											halfPointRight.Y, 
											s.Width * (dx - 2) / dx / 2, 
											s.Height / 4);

										RectangleF r2 = new RectangleF(
											halfPointLeft.X - 10 * Zoom / 100, 
											halfPointLeft.Y, 
											s.Width * (dx - 2) / dx / 2 - 10 * Zoom / 100, 
											s.Height / 4);

									string duration = MppTask.Duration.ToString(Global.lang);
									g.DrawString(MppTask.Finish.ToShortDate(),
											new Font(mTask.Active.Bool ? NetworkTask.font : NetworkTask.inactiveFont, mTask.Active.Bool ? FontStyle.Bold : FontStyle.Strikeout),
											brush,
											r
											);
									
									g.DrawString(duration,
											new Font(mTask.Active.Bool ? NetworkTask.font : NetworkTask.inactiveFont, mTask.Active.Bool ? FontStyle.Bold : FontStyle.Strikeout),
											brush,
											r2
											);
									
									SizeF s1 = g.MeasureString("Finish: ", new Font(mTask.Active.Bool ? NetworkTask.font : NetworkTask.inactiveFont, mTask.Active.Bool ? FontStyle.Bold : FontStyle.Strikeout));
										Fields["Finish"].Size = new SizeF(r.Size.Width - s1.Width, r.Height);
										Fields["Finish"].Location = new PointF(r.Location.X + s1.Width, r.Y);
									
									s1 = g.MeasureString("Duration: ", new Font(mTask.Active.Bool ? NetworkTask.font : NetworkTask.inactiveFont, mTask.Active.Bool ? FontStyle.Bold : FontStyle.Strikeout));
										Fields["Duration"].Size = new SizeF(r2.Size.Width - s1.Width, r2.Height);
										Fields["Duration"].Location = new PointF(r2.Location.X + s1.Width, r2.Y);
									}
									break;
								#endregion

								#region finish/duration Hide
								case TaskType.CriticalMilestone:
								case TaskType.NoncriticalMilestone:
									{
										string s2 = "Start: " + MppTask.Start.ToShortDate();
										RectangleF r2 = new RectangleF(
											halfPointRight.X, 
											halfPointRight.Y, 
											s.Width * (dx - 2) / dx, 
											s.Height / 4);

										AlveTra.PseudoDrawing.StringFormat console = new AlveTra.PseudoDrawing.StringFormat();
										console.Alignment = StringAlignment.Center;
										console.LineAlignment = StringAlignment.Center;

									g.DrawString(s2,
											new Font(mTask.Active.Bool ? NetworkTask.font : NetworkTask.inactiveFont, mTask.Active.Bool ? FontStyle.Bold : FontStyle.Strikeout),
											brush,
											r2
											);
									
									SizeF s3 = g.MeasureString("Start: ", new Font(mTask.Active.Bool ? NetworkTask.font : NetworkTask.inactiveFont, mTask.Active.Bool ? FontStyle.Bold : FontStyle.Strikeout));
										Fields["MilestoneStart"].Size = new SizeF(r2.Size.Width - s3.Width, r2.Height);
										Fields["MilestoneStart"].Location = new PointF(r2.Location.X + s3.Width, r2.Y);
									}
									break;
								#endregion
							}
							break;
						#endregion

						#region resources
						// Row 3: resources for ordinary tasks, the labeled ID for milestones, and
						// percent complete for summaries and subprojects.
						case 3:
							switch (taskType)
							{
								#region resources Show
								case TaskType.Critical:
								case TaskType.Noncritical:
									{
										RectangleF r = new RectangleF(
											halfPointRight.X, 
											halfPointRight.Y, 
											s.Width * (dx - 2) / dx, 
											s.Height / 4);

										g.DrawString("Res: " + (string)MppTask.ResourceNames,
											new Font(mTask.Active.Bool ? NetworkTask.font : NetworkTask.inactiveFont, mTask.Active.Bool ? FontStyle.Bold : FontStyle.Strikeout),
											brush,
											r
											);
									
										SizeF s1 = g.MeasureString("Res: ", new Font(mTask.Active.Bool ? NetworkTask.font : NetworkTask.inactiveFont, mTask.Active.Bool ? FontStyle.Bold : FontStyle.Strikeout));
										Fields["ResourceNames"].Size = new SizeF(r.Size.Width - s1.Width, r.Height);
										Fields["ResourceNames"].Location = new PointF(r.Location.X + s1.Width, r.Y);
									}

									break;
								#endregion
								#region resources Hide

								case TaskType.CriticalMilestone:
								case TaskType.NoncriticalMilestone:
									{
										string s2 = "ID: " + MppTask.VisibleID;
										RectangleF r2 = new RectangleF(
											halfPointRight.X, 
											halfPointRight.Y, 
											s.Width * (dx - 2) / dx, 
											s.Height / 4);

										AlveTra.PseudoDrawing.StringFormat console = new AlveTra.PseudoDrawing.StringFormat();
										console.Alignment = StringAlignment.Center;
										console.LineAlignment = StringAlignment.Center;

									g.DrawString(s2,
											new Font(mTask.Active.Bool ? NetworkTask.font : NetworkTask.inactiveFont, mTask.Active.Bool ? FontStyle.Bold : FontStyle.Strikeout),
											brush,
											r2,
											console
											);
									
									SizeF s3 = g.MeasureString("ID: ", new Font(mTask.Active.Bool ? NetworkTask.font : NetworkTask.inactiveFont, mTask.Active.Bool ? FontStyle.Bold : FontStyle.Strikeout));
										Fields["VisibleID"].Size = new SizeF(r2.Size.Width - s3.Width, r2.Height);
										Fields["VisibleID"].Location = new PointF(r2.Location.X + s3.Width, r2.Y);
									}

									break;

								case TaskType.CriticalSummary:
								case TaskType.NoncriticalSummary:
								case TaskType.CriticalSubProject:
								case TaskType.NoncriticalSubProject:
									{
										string s2 = "%: " + MppTask.PercentComplete;
										RectangleF r2 = new RectangleF(
											halfPointRight.X, 
											halfPointRight.Y, 
											s.Width * (dx - 2) / dx, 
											s.Height / 4);

										g.DrawString(
											s2,
											new Font(mTask.Active.Bool ? NetworkTask.font : NetworkTask.inactiveFont, mTask.Active.Bool ? FontStyle.Bold : FontStyle.Strikeout),
											brush,
											r2,
											new AlveTra.PseudoDrawing.StringFormat()
											);
										
										SizeF s3 = g.MeasureString("% Cmp:  ", new Font(mTask.Active.Bool ? NetworkTask.font : NetworkTask.inactiveFont, mTask.Active.Bool ? FontStyle.Bold : FontStyle.Strikeout));
										Fields["PercentComplete"].Size = new SizeF(r2.Size.Width - s3.Width, r2.Height);
										Fields["PercentComplete"].Location = new PointF(r2.Location.X + s3.Width, r2.Y);
									}

									break;
								#endregion
							}
							break;
						#endregion
					}
					#endregion
				}
				catch(Exception e) { }
			}
			#endregion
			#region NetworkTask methods
			/// <summary>
			/// Nearest shown ancestor. It needs a non-null Parent, and the loop ends at a root at
			/// the latest, since a block without a parent is always visible.
			/// </summary>
			public NetworkTask VisibleParent
			{
				get
				{
					NetworkTask ret = Parent;
					while (!ret.Visible)
						ret = ret.Parent;
					return ret;
				}
			}
			/// <summary>
			/// Cells are spaced 1.4 block sizes apart, leaving a gap of 0.4 block. Example at Zoom
			/// 50 (block 125x36): cell (3,2) maps to 525, 100.8, plus Offset.
			/// </summary>
			public PointF PositionPixels(PointF Offset, int Zoom)
			{
				SizeF Shape = SizePixels(Zoom);

				PointF ret = new PointF(this.Position.X, this.Position.Y);
				ret.X *= Shape.Width * 1.4f;
				ret.Y *= Shape.Height * 1.4f;
				ret.Offset(Offset.X, Offset.Y);

				return ret;
			}
			/// <summary>
			/// A fixed 250x72 block at Zoom 100, scaled linearly.
			/// </summary>
			public SizeF SizePixels(int Zoom)
			{
				return new SizeF(250 * Zoom / 100f, 72 * Zoom / 100f);
			}
			private bool selected;
			public bool Selected
			{
				get { return selected; }
				set { selected = value; }
			}
			public bool Collapsed
			{
				get
				{
					return MppTask.Collapsed;
				}
			}
			/// <summary>
			/// Hidden as soon as any ancestor is collapsed or hidden.
			/// </summary>
			public bool Visible
			{
				get
				{
					if (Parent == null)
						return true;
					if (Parent.Visible && !Parent.Collapsed)
						return true;

					return false;
				}
			}
			/// <summary>
			/// Rows spanned by this block and all its descendants. Example: on row 2 with the
			/// deepest descendant on row 5, it spans 4 rows.
			/// </summary>
			public int BlockHeight
			{
				get
				{
					return ChildMaxYPosition(this) - Position.Y + 1;
				}
			}
			/// <summary>
			/// Deepest row among this block and all its descendants, found by recursion.
			/// </summary>
			public static int ChildMaxYPosition(NetworkTask nTask)
			{
				int ret = nTask.Position.Y;

				if (nTask.Children.Count == 0)
					return nTask.Position.Y;

				foreach (NetworkTask cTask in nTask.Children)
					ret = Math.Max(ChildMaxYPosition(cTask), ret);

				return ret;
			}
			public int Height
			{
				get
				{
					if (Children.Count == 0)
						return _height = 1;

					_height = 0;
					foreach (NetworkTask cTask in Children)
						if (_height < cTask.Position.Y - Position.Y + cTask.Height)
							_height = cTask.Position.Y - Position.Y + cTask.Height;

					return Math.Min(1, _height);
				}
			}
			int _height = -1;
			/// <summary>
			/// Shown only in the upper view, when the header enables outline symbols, and for
			/// summary or subproject tasks.
			/// </summary>
			public bool HasPlusMinus
			{
				get
				{
					if (ParentScreenControl != Global.app.upperView) return false;
					if (!MppTask.ParentFile.ProjectHeader.ShowOutlineSymbol) return false;
					return MppTask.Summary.Bool || MppTask.IsSubproject;
				}
			}
			public NetworkTask Child(int i)
			{
				return (NetworkTask)Children[i];
			}
			/// <summary>
			/// Later checks override earlier ones, so subproject beats summary and summary beats
			/// milestone. A null source task leaves Critical.
			/// </summary>
			public void DetermineType()
			{
				taskType = NetworkTask.TaskType.Critical;

				if (MppTask != null)
				{
					if (MppTask.Critical.Bool)
					{
						taskType = NetworkTask.TaskType.Critical;
						if (MppTask.Milestone.Bool)
							taskType = NetworkTask.TaskType.CriticalMilestone;
						if (MppTask.Summary.Bool)
							taskType = NetworkTask.TaskType.CriticalSummary;
						if (MppTask.IsSubproject)
							taskType = NetworkTask.TaskType.CriticalSubProject;
					}
					else
					{
						taskType = NetworkTask.TaskType.Noncritical;
						if (MppTask.Milestone.Bool)
							taskType = NetworkTask.TaskType.NoncriticalMilestone;
						if (MppTask.Summary.Bool)
							taskType = NetworkTask.TaskType.NoncriticalSummary;
						if (MppTask.IsSubproject)
							taskType = NetworkTask.TaskType.NoncriticalSubProject;
					}
				}

			}
			/// <summary>
			/// If the block is not strictly right of pred, it moves to pred's column + 1 and pushes
			/// its children right of itself, then drops down to a free row. Example: pred in column
			/// 3 and this block in column 2: the block moves to 4 and a child in column 4 moves to
			/// 5.
			/// </summary>
			public void SetPositionAndChildrenForPredecessor(NetworkDiagram ndiag, NetworkTask pred)
			{
				if (Position.X <= pred.Position.X)
				{
					Position.X = pred.Position.X + 1;
					foreach (NetworkTask cTask in Children)
						cTask.SetPositionAndChildrenForPredecessor(ndiag, this);
					ndiag.SetOnPositionNotOccupied(this);
				}
			}
			#endregion

			#region IDispose
			/// <summary>
			/// Disposes the whole subtree below this block, then empties its child list.
			/// </summary>
			public void Dispose()
			{
				foreach (NetworkTask nTask in Children)
					nTask.Dispose();

				Children.Clear();
			}
			#endregion
			#region Shapes

			/// <summary>
			/// Outline style for one task type: shape, colors and the shared pens and brush.
			/// </summary>
			public class Shape
			{
				public const int TaskShapes = 4;

				public enum TaskShape { Rectangle = 0, RoundRectangle = 1, Parallelogram = 2, Hexagon = 3 };
				public static readonly string[] TaskShapeName = new[] { "Rectangle", "RoundRectangle", "Parallelogram", "Hexagon" };

				public TaskType taskType;
				public TaskShape shape;

				public Color ForeColor;
				public Color BackColor;
				public Pen ForePen;
				public SolidBrush BackBrush;
				public int LineWidth;
				private Pen BorderPen;

				/// <summary>
				/// The pens and brush are created once and reused by every block of this type.
				/// </summary>
				public Shape(TaskType _taskType, TaskShape _shape, Color _ForeColor, Color _BackColor, int _LineWidth)
				{
					taskType = _taskType;
					shape = _shape;
					ForeColor = _ForeColor;
					BackColor = _BackColor;
					LineWidth = _LineWidth;

					ForePen = new Pen(ForeColor, LineWidth);
					BorderPen = new Pen(ForeColor, LineWidth);
					BackBrush = new SolidBrush(BackColor);
				}

				/// <summary>
				/// Draws the outline at HowBig. Pen widths are scaled down only when the scaled
				/// width falls below 1, and the originals are restored at the end. Example: width 2
				/// at Zoom 40 gives 0.8; at Zoom 60, 1.2 ≥ 1, so it stays 2.
				/// </summary>
				public void Draw(Graphics g, PointF Where, SizeF HowBig, int Zoom, Task mTask, bool Selected)
				{
					#region Zooming Pen
					float ZoomBorder = BorderPen.Width;
					float ZoomPen = ForePen.Width;
					ForePen.Width = ForePen.Width * Zoom / 100f < 1f ? ForePen.Width * Zoom / 100f : ForePen.Width;
					BorderPen.Width = BorderPen.Width * Zoom / 100f < 1f ? BorderPen.Width * Zoom / 100f : BorderPen.Width;
					#endregion
					#region highlight from taskBox
					// Highlight and selection colors replace the brush and pen only for this call;
					// the saved objects are put back afterwards.
					var highlight = mTask.Highlighted.Contains(Global.app.activeView.View.Name);
					var backupBackBrush = BackBrush;
					var backupForePen = ForePen;
					if (highlight)
					{
						var bst = (Velvario.MPPPCL.Mpp.BoxStyleNetworkDiagram)Global.app.activeView.View.BoxStyles[13];
						if(bst.BackgroundColor != 255)
							BackBrush = new SolidBrush(DrawShape.ScreenGantt.GetColor(bst.BackgroundColor));
						if (bst.Color != 255)
							ForePen = new Pen(DrawShape.ScreenGantt.GetColor(bst.Color), backupForePen.Width);
					} 
					#endregion
					
					#region Draw Selected
					if (Selected)
					{
						ForePen = new Pen(ConvertMPP.Color(Velvario.MPPPCL.Mpp.MPPColors.ContrastingColor(ConvertMPP.MPPColor(ForePen.Color))), backupForePen.Width);
						BackBrush = new SolidBrush(ConvertMPP.Color(Velvario.MPPPCL.Mpp.MPPColors.ContrastingColor(ConvertMPP.MPPColor(BackBrush.Color))));
					} 
					#endregion

					#region Draw Shape
					switch (shape)
					{
						case TaskShape.Rectangle:
							g.FillRectangle(BackBrush, Where.X, Where.Y, HowBig.Width, HowBig.Height);
							g.DrawRectangle(BorderPen, Where.X, Where.Y, HowBig.Width, HowBig.Height);

							break;
						case TaskShape.RoundRectangle:
							g.FillEllipse(BackBrush, Where.X, Where.Y, HowBig.Width, HowBig.Height);
							g.DrawEllipse(BorderPen, Where.X, Where.Y, HowBig.Width, HowBig.Height);

							break;
						// Top edge from a tenth of the width to the right corner, bottom edge from
						// the left corner to nine tenths. Example at width 250: top 25–250, bottom
						// 0–225.
						case TaskShape.Parallelogram:
							{
								int a = 10;
								PointF[] dPoints = new PointF[4] { 
								new PointF(Where.X + HowBig.Width / a, Where.Y), 
								new PointF(Where.X + HowBig.Width, Where.Y), 
								new PointF(Where.X + HowBig.Width * (a - 1) / a, Where.Y + HowBig.Height), 
								new PointF(Where.X, Where.Y + HowBig.Height)};

								g.FillPolygon(BackBrush, dPoints);
								g.DrawPolygon(BorderPen, dPoints);
							}
							break;
						// Flat top and bottom, inset a tenth, with points at mid-height on the
						// left and right.
						case TaskShape.Hexagon:
							{
								int a = 10;
								PointF[] dPoints = new PointF[6] { 
								new PointF(Where.X + HowBig.Width / a, Where.Y), 
								new PointF(Where.X + HowBig.Width * (a - 1) / a, Where.Y), 
								new PointF(Where.X + HowBig.Width, Where.Y + HowBig.Height / 2), 
								new PointF(Where.X + HowBig.Width * (a - 1) / a, Where.Y + HowBig.Height), 
								new PointF(Where.X + HowBig.Width / a, Where.Y + HowBig.Height), 
								new PointF(Where.X, Where.Y + HowBig.Height / 2)};

								g.FillPolygon(BackBrush, dPoints);
								g.DrawPolygon(BorderPen, dPoints);
							}
							break;
					}
					#endregion

					#region Put Zoom Back
					BackBrush = backupBackBrush;
					ForePen = backupForePen;
					BorderPen.Width = ZoomBorder;
					ForePen.Width = ZoomPen;
					#endregion
				}
			}
			#endregion

		}
		
		/// <summary>
		/// A predecessor-to-successor link between two blocks, drawn as a bent arrow.
		/// </summary>
		public class Line
		{
			public NetworkTask first;
			public NetworkTask last;

			private int Shift;

			public bool Visible
			{
				get
				{
					return first.Visible && last.Visible;
				}
			}

			/// <summary>
			/// Creating a Line changes both blocks, adding itself to their successor and
			/// predecessor lists.
			/// </summary>
			public Line(NetworkTask first, NetworkTask last)
			{
				this.first = first;
				this.last = last;

				last.LinesFromPredecessors.Add(this);
				first.LinesToSuccessors.Add(this);
			}
			/// <summary>
			/// The path runs from the predecessor's center out past its right edge, bends
			/// vertically to the successor's row, then runs into the successor's left edge. Example
			/// at Zoom 100, blocks at pixel (0,0) and (350,100.8):
			/// (125,36)→(260,36)→(265,41)→(265,131.8)→(270,136.8)→(350,136.8).
			/// </summary>
			public void Draw(Graphics g, PointF Offset, int Zoom, bool NormalDirection)
			{
				try
				{
					#region Draw Line
					Pen p = NetworkTask.Shapes[(int)first.taskType].ForePen;
					Pen p1 = new Pen(p.Color, p.Width);

					// Only links between critical, critical-milestone or critical-summary blocks
					// keep the critical pen; all others use the non-critical pen from Shapes[1].
					if (
						(first.taskType == NetworkTask.TaskType.Critical
						|| first.taskType == NetworkTask.TaskType.CriticalMilestone
						|| first.taskType == NetworkTask.TaskType.CriticalSummary)
						&& (last.taskType == NetworkTask.TaskType.Critical
						|| last.taskType == NetworkTask.TaskType.CriticalMilestone
						|| last.taskType == NetworkTask.TaskType.CriticalSummary))
					{
					}
					else
					{
						p = NetworkTask.Shapes[1].ForePen;
						p1 = new Pen(p.Color, p.Width);
					}

					p1.Width = p1.Width * Zoom / 100f < 1f ? p1.Width * Zoom / 100f : p1.Width;

					PointF l1 = first.PositionPixels(Offset, Zoom);
					PointF l2 = last.PositionPixels(Offset, Zoom);

					SizeF s1 = first.SizePixels(Zoom);
					SizeF s2 = last.SizePixels(Zoom);

					l1.Offset(s1.Width, s1.Height / 2);
					l2.Offset(0, s2.Height / 2);

					PointF l1c = new PointF(l1.X, l1.Y);
					l1c.Offset((15 + Shift) * Zoom / 100f, 0);

					l1.Offset(-s1.Width / 2, 0);

					int heightPerRange = 5;
					PointF l1f = new PointF(l1c.X, l1c.Y);

					l1c.Offset(-heightPerRange*Zoom/100, 0);

					l1f.Offset(0, Math.Sign(l2.Y - l1.Y) * heightPerRange * Zoom / 100);
					PointF l2f = new PointF(l1f.X, l2.Y);
					
					PointF l2A = new PointF(l2f.X, l2f.Y);
					l2f.Offset(0, -Math.Sign(l2.Y - l1.Y) * heightPerRange*Zoom/100);

					l2A.Offset(heightPerRange * Zoom / 100, 0);

					// Nothing is drawn when none of the five segments cross the clip.
					if (!Utils.LineIntersectsRect(l1, l1c, (RectangleF)g.Clip))
						if (!Utils.LineIntersectsRect(l1c, l1f, (RectangleF)g.Clip))
							if (!Utils.LineIntersectsRect(l1f, l2f, (RectangleF)g.Clip))
								if (!Utils.LineIntersectsRect(l2f, l2A, (RectangleF)g.Clip))
									if (!Utils.LineIntersectsRect(l2A, l2, (RectangleF)g.Clip))
										return;
					#endregion

					#region Drawing Path
					MPPRelation tmp = null;
                    // Finds the relation object through the successor's predecessor list. Without
                    // one the link is neither drawn nor added to allRelations.
                    foreach (MPPRelation pr in last.MppTask.Predecessors)
					{
						if (pr.RelTask == first.MppTask)
							tmp = pr.RelTask.Successors.RelationForTask(last.MppTask);
					}
                        
					if (tmp == null)
						return;

					// Stores the drawn geometry in the relation so that it can be hit-tested
					// later.
					tmp.RelRegion = AlveTra.Common.DrawShape.ScreenGantt.CreateGraphicsPath();
					
					GraphicsPath t = (GraphicsPath)tmp.RelRegion;
					t.AddLine(l1, l1c);
					t.AddLine(l1c, l1f);
					t.AddLine(l1f, l2f);
					t.AddLine(l2f, l2A);
					t.AddLine(l2A, l2);
					#endregion

					#region Draw line
					g.DrawLine(p1, l1, l1c);
					g.DrawLine(p1, l1c, l1f);
					g.DrawLine(p1, l1f, l2f);
					g.DrawLine(p1, l2f, l2A);
					g.DrawLine(p1, l2A, l2);
					#endregion

					#region Draw Arrow
					// Arrowhead length scales with Zoom but is never under 2 pixels.
					float sParam = Math.Max(2f, 10 * Zoom / 100f);

					SolidBrush ArrowBrush = new SolidBrush(p1.Color);

					// A forward arrow points into the successor's left edge. Otherwise it sits one
					// block width further, at the successor's right edge, pointing left. Example
					// at Zoom 100: tip at l2, base 10 back, 8 above and 8 below.
					if (NormalDirection)
					{
						PointF l2_l = new PointF(l2.X - sParam, l2.Y - Math.Max(2, sParam * 4 / 5));
						PointF l2_r = new PointF(l2.X - sParam, l2.Y + Math.Max(2, sParam * 4 / 5));

						t.AddPolygon(new PointF[] { l2, l2_l, l2_r });
						g.FillPolygon(ArrowBrush,
							new PointF[] { l2, l2_l, l2_r });
					}
					else
					{
						PointF l2_l = new PointF(l2.X + sParam + 250 * Zoom / 100f, l2.Y - Math.Max(2, sParam * 4 / 5));
						PointF l2_r = new PointF(l2.X + sParam + 250 * Zoom / 100f, l2.Y + Math.Max(2, sParam * 4 / 5));

						t.AddPolygon(new PointF[] { new PointF(l2.X + 250 * Zoom / 100f, l2.Y), l2_l, l2_r });
						g.FillPolygon(ArrowBrush, new PointF[] { new PointF(l2.X + 250 * Zoom / 100f, l2.Y), l2_l, l2_r });
					}
					#endregion

					NetworkDiagram.allRelations.Add(tmp);
				}
				catch (Exception)
				{
				}
			}
		}
		#endregion
	}
}
