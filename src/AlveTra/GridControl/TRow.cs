/*
 * Builds and holds the rows of a grid control. Each row wraps one task, resource or assignment
 * item, creates one cell per column and registers that cell in the column's own cell list.
 * TRowsCollection turns a flat item list into rows for the current screen type: it adds the
 * unassigned-resource block and the assignment child rows, links parents to children through the
 * view's parent item, drops a hidden project summary row and then asks the grid to renumber rows
 * and columns. Row properties read the grid, its view and the item's project header to decide
 * height, indentation, visibility and outline symbols. GetText, GetFieldID and GetCellType choose
 * between task, resource and assignment data using Tag and Tag2.
 */
using System;
using System.Collections.Generic;
using Velvario.MPPPCL.Support;
using Velvario.MPPPCL.Support.Collections;
using Velvario.MPPPCL.Mpp;


namespace AlveTra.GridControl
{
    public class TRow : IDisposable
    {
        /// <summary>
        /// Indent width added per outline level. Indent multiplies it by the adjusted level.
        /// </summary>
        internal static int IndentStep = 14;

     
        private enum RowType {TASK, RESOURCE};
        public int RowIndex { get; set; } = -1;
        private RowType Type;

        /// <summary>
        /// Grid that owns the row. Most properties read its view and screen type, so it must be set
        /// before they are used.
        /// </summary>
        public GridControl ParentGrid;
        /// <summary>
        /// One cell per column, in column order; the first cell is marked Fixed by the constructor.
        /// </summary>
        public List<TCell> Cells;
        public TRow Parent;
        public List<TRow> SubRows;

        public bool _Selected;
        public bool Highlighted;
        public bool ConcurentEditable;
        public bool External;

        private bool _Expanded;
        public int Level;
        public int LevelMax;
        public object Tag;
        public object Tag2;//README:: this object is needed for sharing the same row with the select of Tag and Tag2
        public MPPFile mppFile;
        /// <summary>
        /// Height of one text line of the row. It falls back to 19 when there is no grid, screen
        /// control or view. Otherwise it is at least the view's minimum row height and grows to the
        /// bar height, which comes from the team planner layout on team pages and from the Gantt
        /// layout elsewhere.
        /// </summary>
        public int RowHeight
        {
            get
            {
                if (ParentGrid == null || ParentGrid.ScreenControlParent == null || ParentGrid.ScreenControlParent.View == null)
                    return 19;
                Screens.ScreenControl parent = ParentGrid.ScreenControlParent;
                if (ParentGrid.ScreenControlParent.View.ScreenType == ScreenTypes.TeamPage)
                {
                    return Math.Max(parent.View.MinRowHeight, parent.View.TPLayout.BarHeightTeamPlanner);
                }
                return Math.Max(parent.View.MinRowHeight, parent.View.GLayout.BarHeight);
            }
        }
        private int _NumberOfChildren = -1;
        /// <summary>
        /// Counts all descendants, not just direct children: each subrow adds itself plus its own
        /// count. Example: a row with two subrows, one of which has three children, gives
        /// (3+1)+(0+1)=5. The result is cached on first read, so later reads return that count.
        /// </summary>
        public int NumberOfChildren
        {
            get
            {
                if (_NumberOfChildren == -1)
                {
                    int I = 0;
                    if (SubRows != null)
                        foreach (TRow TR in SubRows)
                        {
                            I += TR.NumberOfChildren + 1;
                        }
                    _NumberOfChildren = I;
                    return I;
                }
                else
                {
                    return _NumberOfChildren;
                }
            }
        }
        /// <summary>
        /// Setting the flag also sets every cell's flag, adds the cells to the grid's selection
        /// when selecting, and redraws the grid.
        /// </summary>
        public bool Selected
        {
            get { return _Selected; }
            set
            {
                _Selected = value;
                foreach (TCell Cell in Cells)
                {
                    Cell.Selected = value;
                    if (ParentGrid != null)
                        if (value)
                            ParentGrid.SelectedCells.Add(Cell, false);
                }
                if (ParentGrid != null)
                {
                    // Because && binds tighter than ||, this reads as (a current row exists and
                    // this row is above it) or the row is being deselected. In those cases the
                    // whole selection is reordered; otherwise only the selection borders are
                    // refreshed.
                    if (ParentGrid.CurrentRow != null && RowIndex < ParentGrid.CurrentRow.RowIndex || !_Selected)
                    {
                        ParentGrid.ReorderCellsInSelection();
                    }
                    else
                        ParentGrid.SelectedCells.ForceUpdateBorders();
                    ParentGrid.Invalidate(true);
                }
            }
        }

        /// <summary>
        /// Returns RowIndex only while it is below the grid's row count, so an index left over from
        /// a larger row list reads as -1.
        /// </summary>
        public int RowIndexOrMinusOneIfNotInRows
        {
            get
            {
                if (RowIndex < ParentGrid.TRows.Count)
                	return RowIndex;
                else 
                    return -1;
            }
        }
        /// <summary>
        /// Walks up the parent chain: a row is visible only when every ancestor is expanded. A
        /// top-level row is always visible.
        /// </summary>
        public bool Visible
        {
            get
            {
                return ((Parent == null) || Parent.Visible && Parent.Expanded);
            }
        }
        public bool Expanded
        {
            get { return _Expanded; }
            set { _Expanded = value; }
        }
        /// <summary>
        /// On team pages, a resource row gets a plus/minus symbol when its rollup assignments span
        /// more than one scheduled or unscheduled row. Any row also gets one when it has subrows,
        /// an unloaded subproject, or is a summary task in a task view, but only if the project
        /// shows outline symbols.
        /// </summary>
        public bool HasPlusMinus
        {
            get
            {
                bool ret = false;
                if(ParentGrid.ScreenControlParent.View != null && ParentGrid.ScreenControlParent.View.ScreenType == ScreenTypes.TeamPage)
                {
                    ret |= (Tag != null && (((Resource)Tag).RollupAssignments.RowsUnscheduled > 1 || ((Resource)Tag).RollupAssignments.RowsScheduled > 1));
                }
                ret |= (SubRows.Count > 0 || MustLoadSubProject || (ParentGrid.mView != null && ParentGrid.mView.ItemsType == ClassType.Task && Tag is Task && ((Task)Tag).Summary.Bool)) && ShowOutlineSymbols;
                return ret;
            }
        }
        /// <summary>
        /// Example: a task row at Level 2 with the project summary shown gives 3 × 14 = 42. A level
        /// 0 row on a team page is moved in by one step to 14.
        /// </summary>
        public int Indent
        {
            get
            {
                int l = Level;
                if (ShowProjectSummary && ParentGrid.mView != null && ParentGrid.mView.ItemsType == ClassType.Task)
                    l++;
                if (l == 0 && ParentGrid.mView != null && ParentGrid.mView.ScreenType == ScreenTypes.TeamPage)
                {
                    l++;
                }
                return IndentStep * l;
            }
        }
        /// <summary>
        /// Total pixel height of the row: the number of text lines times the per-line height. For
        /// example, 2 lines at 19 gives 38.
        /// </summary>
        public int Height
        {
            get { return Rows * RowHeight; }
        }
        private int mrows = 1;
        public int Rows
        {
            get { return mrows; }
            set { mrows = value; }
        }

        /// <summary>
        /// Without a project file the summary task is treated as hidden, while outline symbols and
        /// name indentation below default to on.
        /// </summary>
        public bool ShowProjectSummary
        {
            get
            {
                return (mppFile == null ? false : mppFile.ProjectHeader.ShowProjectSummaryTask);
            }
        }
        public bool ShowOutlineSymbols
        {
            get
            {
                return mppFile == null || mppFile.ProjectHeader.ShowOutlineSymbol;
            }
        }
        public bool IndentName
        {
            get
            {
                return mppFile == null || mppFile.ProjectHeader.IndentName;
            }
        }
        /// <summary>
        /// True only for a task row whose task is a subproject that has not been loaded yet.
        /// HasPlusMinus uses it to offer expansion.
        /// </summary>
        public bool MustLoadSubProject
        {
            get
            {
                if (Type == RowType.TASK && Tag != null && ((Task)Tag).IsSubproject && !((Task)Tag).IsSubprojectLoaded)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Links itself into the parent's SubRows, takes its project file, level and type from the
        /// tagged item, sizes itself with SetRows, and creates one cell per column, registering
        /// each cell in that column's Cells list as well.
        /// </summary>
        public TRow(GridControl grid, Object _Value, IEnumerable<object> _Columns, TRow _ParentRow, object _Tag2)
        {
            ParentGrid = grid;
            Tag = _Value;
            Tag2 = _Tag2;//README:: this object is needed for sharing the same row with the select of Tag and Tag2
            SubRows = new List<TRow>();
            Parent = null;
            Parent = _ParentRow;
            if (Parent != null)
                Parent.SubRows.Add(this);
            if (Tag != null)
            {
                if (Tag is Task)
                {
                    Type = RowType.TASK;
                    Task T = (Task)Tag;
                    mppFile = T.ParentFile;
                    if (ParentGrid.ScreenType == ScreenTypes.MultiResourceAssignments)
                    {
                        // In the multi-resource assignment screen, levels follow the row tree
                        // only: one below the parent, or 1 at the top.
                        Level = (Parent != null) ? Parent.Level + 1 : 1;
                    }
                    else
                    {
                        // A null task sits at level 0 when the project summary is shown and 1
                        // otherwise. Risk views use the plain outline level, other views the
                        // visible outline level.
                        Level = T.IsNull ? (ShowProjectSummary ? 0 : 1) : (!ParentGrid.mView.IsRisk ? T.VisibleOutlineLevel : T.OutlineLevel);
                        LevelMax = T.IsNull ? (ShowProjectSummary ? 0 : 1) : (!ParentGrid.mView.IsRisk ? T.VisibleOutlineLevelMax : T.OutlineLevelMax);
                    }
                    Expanded = !T.IsSubproject;
                    External = T.IsSubprojectTask;
                }
                if (Tag is Resource)
                {
                    mppFile = ((Resource)Tag).ParentFile;

                    Type = RowType.RESOURCE;
                    // Resources take their level from the row tree. At the top they get 1 when the
                    // screen is multi-resource assignments or the grid uses levels, and 0
                    // otherwise.
                    if (ParentGrid.ScreenType == ScreenTypes.MultiResourceAssignments || ParentGrid.UseLevel)
                    {
                        Level = (Parent != null) ? Parent.Level + 1 : 1;
                    }
                    else
                    {
                        //undefined level
                        if (Parent != null)
                            Level = Parent.Level + 1;
                        else
                            Level = 0;
                    }
                }
            }
            Expanded = true;
            SetRows();
            Cells = new List<TCell>();
            TCell Cell;
            foreach (TColumn Col in _Columns)
            {
                Cell = new TCell(Col, this);
                Cell.Tag = Tag;
                // The first column's cell is the fixed one, because Cells is still empty when it
                // is created.
                Cell.Fixed = (Cells.Count == 0);
                Cells.Add(Cell);
                Col.Cells.Add(Cell);
            }
            // On team pages, a resource row starts expanded or collapsed to match the resource's
            // own Collapsed flag.
            if (ParentGrid.ScreenType == ScreenTypes.TeamPage && Tag is Resource)
            {
                Expanded = !((Resource)Tag).Collapsed;
            }
        }
        
        /// <summary>
        /// Adapt row height according to page 
        /// </summary>
        public void SetRows(bool ignoreCurrentHeight = false) 
        {
            // Only Gantt, Predecessor and PERT views change the line count; other views keep the
            // current value, which starts at 1.
            if (ParentGrid.mView != null)
            {
                if (ParentGrid.mView.ScreenType == ScreenTypes.Gantt || ParentGrid.mView.ScreenType == ScreenTypes.Predecessor || ParentGrid.mView.ScreenType == ScreenTypes.PERT)
                {
                    
                    int userHeight = 0;
                    int barHeight, rowHeight;
                    if (Tag is Task)
                    {
                        Task t = (Task)Tag;
                        if (t.Styles.Contains(ParentGrid.mView.Name))//Fonction du view jouée à l'instant T
                            userHeight = ((Format)t.Styles[ParentGrid.mView.Name]).Rows;
                    }

                    // The bar area needs one line per bar row plus the text lines above and below
                    // each bar. Example: 1 bar row with TextTop 1 and TextBottom 0 gives 1 + 1 + 0
                    // = 2 lines.
                    barHeight = ParentGrid.mView.BarRows;
                    for (int i = 0; i < ParentGrid.mView.BarRows; i++)
                    {
                        barHeight = barHeight + ParentGrid.mView.TextTop[i] + ParentGrid.mView.TextBottom[i];
                    }
                    rowHeight = ParentGrid.mView.Table.RowHeight;
                    // A height stored in the task's style for this view overrides the table's row
                    // height unless ignoreCurrentHeight is set. The bar area always remains the
                    // minimum.
                    if (userHeight == 0 || ignoreCurrentHeight)//je suis en test or "autoadjust"
                        Rows = Math.Max(barHeight, rowHeight);
                    else
                        Rows = Math.Max(barHeight, userHeight);//Je suis en mode manuel
                }
            }
        }

        /// <summary>
        /// Returns an empty string for the None field or for an item that gives no text. A null
        /// task or resource shows only its Name field.
        /// </summary>
        public string GetText(int mFieldType, bool IsFixed)
        {
            String Temp = "";
            if (mFieldType != (int)TaskField.None)
            {
                if (Tag != null && Tag is Task)
                {
                    Task t = ((Task)Tag);
                    if (!t.IsNull || mFieldType == (int)TaskField.Name)
                    {
                        // In the multi-resource assignment screen, task rows show the assignment
                        // in Tag2, read from the resource side. Without an assignment the text
                        // stays empty.
                        if (ParentGrid != null && ParentGrid.ScreenType == ScreenTypes.MultiResourceAssignments)
                        {
                            if (Tag2 != null && Tag2 is ResourceAssignment)
                            {
                                ResourceAssignment ra = (ResourceAssignment)Tag2;
                                Temp = ra.GetAssignmentFieldText(mFieldType, ra, ClassType.Resource, ParentGrid.DatePattern, Global.lang);
                            }
                        }
                        else
                        {
                            Temp = t.GetTaskFieldText(mFieldType, ParentGrid.DatePattern, Global.lang);
                            if (mFieldType == (int)TaskField.SubprojectPath)
                            {
                                // Line feeds are removed so the value fits a single-line cell.
                                Temp = Temp.Replace("\n", "");
                            }
                        }
                    }
                }
                if (Tag != null && Tag is Resource)
                {
                    Resource r = ((Resource)Tag);
                    // In the assignment view, resource rows are assignment children and read their
                    // text from the assignment in Tag2, seen from the task side.
                    if (ParentGrid != null && ParentGrid.ScreenType == ScreenTypes.AssignmentView)
                    {
                        if (Tag2 != null && Tag2 is ResourceAssignment)
                        {
                            ResourceAssignment ra = (ResourceAssignment)Tag2;
                            Temp = ra.GetAssignmentFieldText(mFieldType, ra, ClassType.Task, ParentGrid.DatePattern, Global.lang);
                        }
                    }
                    else if (!r.IsNull || mFieldType == (int)ResourceField.Name)
                    {
                        Temp = r.GetResourceFieldText(mFieldType, ParentGrid.DatePattern, Global.lang);
                        if (mFieldType == (int)ResourceField.Notes)
                        {
                            Temp = Temp.Replace("\n", "");
                        }
                    }
                }
            }
            return Temp;
        }

        /// <summary>
        /// Converts assignment-style field ids used by the multi-resource and assignment screens
        /// into the matching task or resource field ids. Any other id is returned unchanged.
        /// </summary>
        public int GetFieldID(int mFieldType)
        {
            int FieldID = mFieldType;
            if (mFieldType != (int)TaskField.None)
            {
                if (Tag != null && Tag is Task)
                    if (ParentGrid != null && ParentGrid.ScreenType == ScreenTypes.MultiResourceAssignments)
                    {
                        switch (mFieldType)
                        {
                            case (int)MultiResourceField.Name:
                                FieldID = (int)TaskField.Name;
                                break;
                            case (int)MultiResourceField.AssignmentUniqueId:
                                FieldID = (int)TaskField.ID;
                                break;
                            case (int)MultiResourceField.Start:
                                FieldID = (int)TaskField.Start;
                                break;
                            case (int)MultiResourceField.Finish:
                                FieldID = (int)TaskField.Finish;
                                break;

                        }
                    }
                if (Tag != null && Tag is Resource)
                    if (ParentGrid != null && ParentGrid.ScreenType == ScreenTypes.AssignmentView)
                    {
                        switch (mFieldType)
                        {
                            case (int)AssignmentField.Name:
                                FieldID = (int)ResourceField.Name;
                                break;
                            case (int)AssignmentField.UniqueResource:
                                FieldID = (int)ResourceField.UniqueID;
                                break;
                            case (int)AssignmentField.Start:
                                FieldID = (int)ResourceField.Start;
                                break;
                            case (int)AssignmentField.Finish:
                                FieldID = (int)ResourceField.Finish;
                                break;
                            case (int)AssignmentField.RegularWork:
                                FieldID = (int)ResourceField.RegularWork;
                                break;
                            case (int)AssignmentField.RemainingWork:
                                FieldID = (int)ResourceField.RemainingWork;
                                break;
                            case (int)AssignmentField.VariableDurationOrWork:
                                FieldID = (int)ResourceField.Work;
                                break;
                        }
                    }
            }
            return FieldID;
        }
        /// <summary>
        /// The checks run in order, so a ResourceAssignment in Tag2 overrides the task or resource
        /// type. With neither, the type is Object.
        /// </summary>
        public Type GetCellType(int mFieldType, ClassType mClassType)
        {
            Type cellType = typeof(Object);//par defaut
            if (Tag != null && Tag is Task)
            {
                cellType = ((Task)Tag).GetTaskFieldType(mFieldType);
            }
            if (Tag != null && Tag is Resource)
            {
                cellType = ((Resource)Tag).GetResourceFieldType(mFieldType);
            }
            if (Tag2 != null && Tag2 is ResourceAssignment)
            {
                cellType = ((ResourceAssignment)Tag2).GetAssignmentFieldType(mFieldType, mClassType);
            }

            return cellType;
        }
        /// <summary>
        /// Joins the cell texts with the current culture's list separator and ends with a newline.
        /// Example: cells "1" and "Design" with separator "," give "1,Design" plus a newline. A row
        /// with no cells gives just a newline.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder S = null;
            if (Cells.Count > 0)
            {
                S = new System.Text.StringBuilder(Cells[0].ToString());
                for (int I = 1; I < Cells.Count; I++)
                {
                    S.Append(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator);
                    S.Append(Cells[I].ToString());
                }
                S.Append(System.Environment.NewLine);
            }
            if (S != null)
                return S.ToString();
            else
                return System.Environment.NewLine;
        }
        /// <summary>
        /// Each cell's column has its whole Cells list emptied and the cell is unlinked from both
        /// column and row before the row's own lists are cleared.
        /// </summary>
        public void Dispose()
        {
            foreach (TCell i in Cells)
            {
                i.PColumn.Cells.Clear(); i.PColumn = null; i.PRow = null;
            }
            Cells.Clear();
            SubRows.Clear();
        }
    }
    public class TRowsCollection : List<TRow>, IDisposable
    {
        public GridControl ParentGrid;
        private TColumnsCollection mColumns;
        private int mHighlight = -1;

        /// <summary>
        /// Moves the Highlighted flag from the previously highlighted row to the new index. Setting
        /// -1, or an index outside the list, leaves no row flagged.
        /// </summary>
        public int Highlight
        {
            get { return mHighlight; }
            set
            {
                if (mHighlight != -1 && mHighlight < base.Count)
                    base[mHighlight].Highlighted = false;
                mHighlight = value;
                if (mHighlight != -1 && mHighlight < base.Count)
                    base[mHighlight].Highlighted = true;
            }
        }
        public TRowsCollection(GridControl grid, TColumnsCollection _Columns)
            : base()
        {
            mColumns = _Columns;
            ParentGrid = grid;
        }
        public TRowsCollection(GridControl grid, ArrayList _Rows, TColumnsCollection _Columns, bool _ShowProjectSummary)
            : base()
        {
            // Passes -1, cast to a screen type, as the screen type; ShareConstructor stores it on
            // the grid.
            ShareConstructor(grid, _Rows, _Columns, _ShowProjectSummary, (ScreenTypes)(-1));
        }
        public TRowsCollection(GridControl grid, ArrayList _Rows, TColumnsCollection _Columns, bool _ShowProjectSummary, ScreenTypes ScreenType)
            : base()
        {
            ShareConstructor(grid, _Rows, _Columns, _ShowProjectSummary, ScreenType);
        }
        /// <summary>
        /// Rebuilds the rows from a flat item list. Column cell lists are emptied first because
        /// each new row adds its cells to them. The grid's row and column indexes are updated only
        /// at the end, after all rows, links and cells are in place.
        /// </summary>
        public void ShareConstructor(GridControl grid, ArrayList _Rows, TColumnsCollection _Columns, bool _ShowProjectSummary, ScreenTypes ScreenType)
        {
            // The view name is the key for each item's ParentItem lookup. With no view it is
            // empty, and the parent-linking pass below is skipped.
            String LinkParentTaskTag = (grid.mView != null ? grid.mView.Name : "");
            ParentGrid = grid;
            ParentGrid.ScreenType = ScreenType;
            mColumns = _Columns;
            foreach (TColumn Col in mColumns)
                Col.Cells.Clear();
            IEnumerable<Object> Cols = mColumns.GetList();
            //Pour MultiResourceAssignment info deux lignes queue de tableau: Les ressources non affectees + un classeur, on le rajoute ici
            //Attention il peut ne pas etre present si un filtre (ou une recherche) a ete applique
            if (ScreenType == ScreenTypes.MultiResourceAssignments && grid.mView != null && grid.mView.Group.IsNoGroup)
            {
                bool passedFilter = true;
                Resource UnassignedRes = Global.app.UnassignedRes;
                passedFilter = ParentGrid.mView.Filter.Passes(UnassignedRes);
                passedFilter = passedFilter && ParentGrid.mView.AutoFilter.Passes(UnassignedRes, null);
                //Cas ou il s'agit d'un layout Resource View
                if (grid.ScreenControlParent == Global.app.lowerView)
                {
                    if (_Rows.Count > 0)
                        passedFilter = passedFilter && _Rows[0] == UnassignedRes;
                    else
                        passedFilter = false;
                }

                if (passedFilter)
                {
                    TRow U, T;
                    ArrayList r = new ArrayList();
                    ParentGrid.mView.AutoFilter.PassesByDefault(UnassignedRes);

                    foreach (ResourceAssignment x in Global.app.mFile.GetAllUnassigned())
                    {
                        // Only assignments with no resource whose task is not the project summary
                        // (UniqueID 0) are kept, and each must pass the auto filter.
                        if (x.Resource == null && x.Task.UniqueID != 0)
                        {
                            if (ParentGrid.mView.AutoFilter.Passes(x, null))
                            {
                                r.Add(x);
                            }
                        }
                    }
                    r = new SortFunctions(ClassType.Resource, ParentGrid.mFile).SortUnassignedAssignments(ParentGrid.mView, r);
                    // The unassigned-resource row is created only when at least one assignment
                    // survives, and it is forced to level 1. Each child row is tagged with its
                    // task, and its Tag2 is that task's first resource assignment.
                    if (r.Count > 0)
                    {
                        U = new TRow(ParentGrid, UnassignedRes, Cols, null, null);
                        U.Level = 1;
                        base.Add(U);
                        foreach (ResourceAssignment x in r)
                        {
                            T = new TRow(ParentGrid, x.Task, Cols, U, x.Task.ResourceAssignments[0]);
                            base.Add(T);
                        }
                    }
                }
            }


            TRow P = null;
            Hashtable TaskAssoc = new Hashtable();//Associes une tache à sa ligne, plus tard ce tableau servira à établir le lien de parenté
            foreach (Object V in _Rows)
            {
                // Skips the unassigned resource when it is already covered by the block above in
                // the lower multi-resource view. In the assignment view, only tasks become rows
                // here.
                if ((ParentGrid.ScreenControlParent != Global.app.lowerView || V != Global.app.UnassignedRes || grid.ScreenControlParent.View.ScreenType != ScreenTypes.MultiResourceAssignments)
                    && (ScreenType != ScreenTypes.AssignmentView || V is Task))//cache la tache non affichee en assignment view
                {
                    TRow VRow;
                    if (V is ResourceAssignment)
                    {
                        // An assignment row is parented to the row already built for its parent
                        // item, if one was seen earlier in the list. Resources only take their
                        // level from such a row and stay top-level.
                        P = null;
                        if (((ResourceAssignment)V).ParentItem[LinkParentTaskTag] != null)
                            P = (TRow)TaskAssoc[((ResourceAssignment)V).ParentItem[LinkParentTaskTag]];
                        VRow = new TRow(ParentGrid, ((ResourceAssignment)V).Task, Cols, P, V);
                    }
                    else if (V is Resource)
                    {
                        P = null;
                        if (((Resource)V).ParentItem[LinkParentTaskTag] != null)
                            P = (TRow)TaskAssoc[((Resource)V).ParentItem[LinkParentTaskTag]];
                        VRow = new TRow(ParentGrid, V, Cols, null, null);
                        if (P != null)
                            VRow.Level = P.Level + 1;
                    }
                    else
                        VRow = new TRow(ParentGrid, V, Cols, null, null);
                    // Maps each item to the first row built for it, so later items can find their
                    // parent row.
                    if (!TaskAssoc.Contains(V))
                        TaskAssoc.Add(V, VRow);
                    base.Add(VRow);
                    // In the assignment view, each non-null task is followed by one child row per
                    // sorted assignment that has a resource and passes the auto filter. The child
                    // row is tagged with the resource, and its Tag2 is the assignment.
                    if (ScreenType == ScreenTypes.AssignmentView && V is Task && !((Task)V).IsNull)//Consultation personne
                    {
                        Task T = (Task)V;
                        if (T.ResourceAssignments != null && T.ResourceAssignments.Count > 0)
                        {
                            foreach (ResourceAssignment i in T.ResourceAssignmentsSorted())
                            {
                                if (i.Resource != null && ParentGrid.mView.AutoFilter.Passes(i, null))
                                {
                                    TRow j = new TRow(ParentGrid, i.Resource, Cols, VRow, i);
                                    base.Add(j);
                                }
                            }
                        }
                    }
                    // In the multi-resource screen without grouped assignments, each resource is
                    // followed by child rows for its filtered assignments. Each child row is
                    // tagged with the task, and its Tag2 is the assignment.
                    if (ScreenType == ScreenTypes.MultiResourceAssignments && V is Resource && grid.mView != null && !grid.ScreenControlParent.HasGroupAssignmentsApplied)//Gestion multiples affectations
                    {
                        Resource r = (Resource)V;
                        if (r.ResourceAssignments != null && r.ResourceAssignments.Count > 0)
                        {
                            foreach (ResourceAssignment i in r.ResourceAssignments)
                            {
                                if (i != null && ParentGrid.mView.AutoFilter.Passes(i, null))
                                {
                                    TRow j = new TRow(ParentGrid, i.Task, Cols, VRow, i);
                                    base.Add(j);
                                }
                            }
                        }
                    }
                }
            }
            if (LinkParentTaskTag != "")
            {
                if (ParentGrid.mView.ItemsType == ClassType.Task)
                {
                    // Rows are indexed by the task's visible unique id, and the first row for each
                    // id is kept. Each indexed row whose parent item is also indexed is then
                    // attached under that parent's row.
                    Hashtable Tasks = new Hashtable();
                    //Puis essayer de classer les lignes en fonction de leur hierarchie parent-enfant, selon le contenu de Taskparent 
                    //Pour chaque tache on recharge les lignes des groupes
                    //en utilisant les ID et non plus les objets tâches pour adresser Hashtable
                    //ce qui entraine la disparition de la derniere tâche d'un element plusieurs fois multiples
                    foreach (TRow Row in this)
                    {
                        if (Row.Tag is Task && !((Dictionary<Object, Object>)Tasks).ContainsKey(((Task)Row.Tag).VisibleUniqueID))
                        {
                            Tasks.Add(((Task)Row.Tag).VisibleUniqueID, Row);
                        }
                    }
                    foreach (TRow Row in ((Dictionary<Object, Object>)Tasks).Values)
                    {
                        Task Tsk = (Task)((Task)Row.Tag).ParentItem[LinkParentTaskTag];
                        if (Tsk != null && Tasks.Contains(Tsk.VisibleUniqueID))
                        {
                            P = (TRow)Tasks[Tsk.VisibleUniqueID];
                            Row.Parent = P;
                            P.SubRows.Add(Row);
                        }
                    }
                }
                else // Resource WorkLoad Def
                {
                    // Same pass for resource views, keyed by resource UniqueID. It also resets
                    // each attached row's level to one below its parent.
                    Hashtable Resources = new Hashtable();
                    //Puis essayer de classer les lignes en fonction de leur hierarchie parent-enfant, selon le contenu de Taskparent 
                    //Pour chaque tache on recharge les lignes des groupes
                    //en utilisant les ID et non plus les objets tâches pour adresser Hashtable
                    //ce qui entraine la disparition de la derniere tâche d'un element plusieurs fois multiples
                    foreach (TRow Row in this)
                    {
                        if (Row.Tag is Resource && !((Dictionary<Object, Object>)Resources).ContainsKey(((Resource)Row.Tag).UniqueID))
                        {
                            Resources.Add(((Resource)Row.Tag).UniqueID, Row);
                        }
                    }
                    foreach (TRow Row in ((Dictionary<Object, Object>)Resources).Values)
                    {
                        Resource Res = (Resource)((Resource)Row.Tag).ParentItem[LinkParentTaskTag];
                        if (Res != null && Resources.Contains(Res.UniqueID))
                        {
                            P = (TRow)Resources[Res.UniqueID];
                            Row.Parent = P;
                            P.SubRows.Add(Row);
                            Row.Level = P.Level + 1;
                        }
                    }
                }
            }
            bool Removedfirst = false;
            // When the project summary is hidden and the first item is the summary task (UniqueID
            // 0), its row is dropped. The first cell of each column is removed after the empty
            // rows' cells are put back.
            if (!_ShowProjectSummary && Count > 0 && _Rows.Count > 0 && _Rows[0] is Task && ((Task)_Rows[0]).UniqueID == 0)
            {
                Removedfirst = true;
                RemoveAt(0);
            }
            //recopier toutes les lignes vides de tous les groupes imbriqués dans les colonnes
            foreach (TRow Row in ParentGrid.TRowsEmpty)
            {
                foreach (TCell Cell in Row.Cells)
                {
                    Cell.PColumn.Cells.Add(Cell);
                }
            }
            if (Removedfirst)
            {
                foreach (TColumn Column in mColumns)
                {
                    Column.Cells.RemoveAt(0);
                }
            }

            ParentGrid.UpdateRowIndexes(this);
            ParentGrid.UpdateColumnIndexes();
        }
        /// <summary>
        /// Adds a top-level row with a cell for each current column. Row indexes are not updated
        /// here.
        /// </summary>
        public void Add(Object _Value)
        {
            base.Add(new TRow(ParentGrid, _Value, mColumns.GetList(), null, null));
        }
        /// <summary>
        /// The new ArrayList holds the same TRow references in the same order.
        /// </summary>
        public ArrayList GetListClone()
        {
            return new ArrayList(this);
        }

        public IEnumerable<Object> GetList()
        {
            return this;
        }
        /// <summary>
        /// Disposes each row, which also empties its columns' cell lists. The collection itself is
        /// not cleared.
        /// </summary>
        public void Dispose()
        {
            foreach (TRow R in this)
                R.Dispose();
        }


    };
}
