/*
 * Holds the grid control's state and builds its content. The constructor creates the scroll bars,
 * then Init fills the column, row and empty-row collections. With no view it uses a default
 * "Entry" table; otherwise it uses the view's table and a cloned item list chosen by screen type.
 * Host code plugs in through public Action and Func fields for tooltips, info dialogs, context
 * menus and edit-control hooks. Property setters for the hovered cell, focused cell, highlight and
 * vertical scroll keep the old and new cells, the row collections and the placeholder in step, and
 * focus changes are sent to the collaboration manager while collaborating.
 */
using System;
using System.Collections.Generic;
using Velvario.MPPPCL;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support;
using Velvario.MPPPCL.Support.Collections;
using AlveTra;
using AlveTra.GridControl;
using AlveTra.Screens;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Collaborative_Gantt_Chart;

namespace AlveTra.GridControl
{
    public partial class GridControl : UserControl, IDisposable
    {
        /// <summary>
        /// These localized messages are read from the shared language dictionary once, when the
        /// instance is created, so a later language change does not reach them unless they are
        /// reassigned.
        /// </summary>
        private string msgHyperlinkWarning = Global.lang.HPVDictionary["kHyperlink_WarningMsg"].ToString();
        private String msgOpenLinkWarning = Global.lang.HPVDictionary["kOpenLink_WarningMsg"].ToString();
        private String msgHyperlinkTaskInformation = Global.lang.HPVDictionary["kHyperlink_TaskInformation"].ToString();
        private String msgHyperlinkResourceInformation = Global.lang.HPVDictionary["kHyperlink_ResourceInformation"].ToString();
        private String msgHyperlinkTaskNotes = Global.lang.HPVDictionary["kHyperlink_TaskNotes"].ToString();
        private String msgHyperlinkResourceNotes = Global.lang.HPVDictionary["kHyperlink_ResourceNotes"].ToString();

        #region "Variables"

        private bool ExtendSelection;
        public bool UseLevel;
        public int DatePattern;
        public int ZoomX = 100;
        public int ZoomY = 100;
        private bool useIdentation = true;
        private bool usePlusMinus = true;
        public bool KeyControl;
        public bool KeyShift;
        public bool InTaskUpdateConfigurator;
        public bool ResetScroll = true;
        /// <summary>
        /// (-1, -1) means no cell is under the pointer; X is the row index and Y the column index,
        /// as the OverCell setter reads TRows[X].Cells[Y].
        /// </summary>
        private Point _OverCell = new Point(-1, -1);
        public object NativeGrid;

        public ScreenTypes ScreenType;
        bool _wasEnteredByMouse = false;

        public bool WasEnteredByMouse
        {
            get { return _wasEnteredByMouse; }
            set { _wasEnteredByMouse = value; }
        }
        /// <summary>
        /// Write-only and acts only when the cell actually changes, so repeated mouse moves over
        /// the same cell do not flicker tooltips. Example: moving from (2,3) to (2,3) does nothing;
        /// moving to (-1,-1) only removes the current tooltips. For a real cell, the collaborative
        /// tooltip wins over the cell's own tooltip, and the cell's own tooltip shows only when
        /// ShowTooltip() allows it and the text is not empty.
        /// </summary>
        Point OverCell
        {
            set
            {
                if (value.X != _OverCell.X || value.Y != _OverCell.Y)
                {
                    // Tooltip hooks are optional, so each is checked for null before it is
                    // invoked.
                    if (RemoveToolTip != null)
                    {
                        RemoveToolTip();
                    }
                    HideColumnTooltipForColumnNow();
                    _OverCell = value;
                    if (_OverCell.X >= 0 && _OverCell.Y >= 0)
                    {
                        TCell item = TRows[_OverCell.X].Cells[_OverCell.Y];
                        if (item.TooltipInCollaborative != null)
                        {
                            if (AddToolTip != null)
                                AddToolTip(item, item.TooltipInCollaborative);
                        }
                        else
                        {
                            if (item.ShowTooltip() && (item.Tooltip != String.Empty))
                            {
                                if (AddToolTip != null)
                                    AddToolTip(item, item.Tooltip);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hooks set by the hosting screen; the grid raises tooltip and subproject-popover requests
        /// through them instead of drawing these itself.
        /// </summary>
        public Action<TCell, String> AddToolTip;
        public Action<TCell, int, int, int, int>  ShowSubprojectRefreshPopover;
        public Action DoNotShowSubprojectRefreshPopover;
        public Action RemoveToolTip;

        private bool isPartial;
        private bool isCut;
        public bool CommaPressed;

        private PseudoInteractions.Control m_PlaceHolder = null;

        public SelectedItems SelectedItems;

        public ArrayList SelectedResources;
        public ArrayList SelectedTasks;

        public HashSet<TColumn> SelectedColumns = new HashSet<TColumn>();
        public SelectedRows SelectedRows = new SelectedRows();

        public TCellsSelection SelectedCells = new TCellsSelection();

        private ArrayList PartialySelected = new ArrayList();
        public ArrayList ClipboardTasks = new ArrayList();
        public ArrayList ClipboardResources = new ArrayList();
        public ArrayList ClipboardColumns = new ArrayList();
        private TCell _FocusedCell = null;

        private ArrayList ColumnFieldTypes = new ArrayList();

        public ArrayList ParentTasks = new ArrayList();

        public List<KeyValuePair<int, int>> PredecessorIndex = new List<KeyValuePair<int, int>>();

        private ArrayList names = new ArrayList();

        public List<int> saved_SelectedRows = new List<int>();
        public List<int> saved_SelectedColumns = new List<int>();
        public List<Point> saved_SelectedCells = new List<Point>();
        private List<TCellsGroup> saved_SelectedGroups = new List<TCellsGroup>();
        private Dictionary<TCellsGroup, List<Point>> saved_SelectedGroupsCellsDict =
            new Dictionary<TCellsGroup, List<Point>>();
        public Size saved_FocusCell = Size.Empty;
        public String oldtext = "";
        /// <summary>
        /// Number of placeholder rows Init adds to TRowsEmpty in both of its branches; changing it
        /// takes effect only at the next Init.
        /// </summary>
        public int EmptyRowsCount = 50;

        bool m_IsMouseDownFired = false;

        bool Resizing;
        bool ResizingRows;
        public bool MovingColumn;
        public bool MovingRow;
        bool OutliningCell = false;

        public Lang Lang;
        public MPPFile mFile;
        public ViewData mView;
        Table mTable = null;
        public ArrayList AllItems;
        public TColumnsCollection TColumns;
        public TRowsCollection TRows;
        public TRow TRowEmpty;
        public TRowsCollection TRowsEmpty;

        private int _Highlight = -1;
        public bool initialResize = true;
        private bool _canReorderCells = true;

        /// <summary>
        /// vScrollBar_Value is an index into TRows, while mVScrollBar_Value_Real counts visible
        /// rows only; the vScrollBar_Value_Real setter converts the second into the first.
        /// </summary>
        public int vScrollBar_Value = 0;
        public int mVScrollBar_Value_Real = 0;
        protected int ParentVScrollValue = 0;


        public HScrollBarAdv hScrollBar;
        public VScrollBarAdv vScrollBar;


        public Action<Task, System.Object> ShowTaskInfo;
        public Action<Task> ShowReccuringTaskInfo;
        public Action<Resource> ShowResourceInfo;
        public Action<System.Object> ShowAssignmentInfo;
        public Func<String, String, bool> ShowYesNoMessageBox;
        public Action<String, String> ShowMessageBox;

        bool _inFillAction = false;
        private TColumn _selectedFirstColumn;
        private TColumn _selectedLastColumn;

        private Point clickedLocation;

        public BitMatrix m_SelectedCellsBitMatrix;
        public Action ShowContextMenuColumns;
        public Action<int> ShowContextMenuTaskCell;
        public Action<int> ShowContextMenuResourceCell;
        public Action<int> ShowContextMenuAssignmentCell;
        public Action<int> ShowContextMenuTaskRow;
        public Action<int> ShowContextMenuResourceRow;
        public Action ShowContextMenuTables;

        private bool characterKey = false;

        private bool isSelectAllSelection;
        public TRow SelectedFirstRow;
        private TCell cellstart;
        public Action<TColumn> AfterSelectColumn;
        private TColumn lastSelectedColumn;
        public Action<bool> BeforeSelectAll;
        private PseudoInteractions.Control _mEditControl;
        private CellPosition EditedCellPosition;
        private TCell editedCell;
        public Action<TCell, int> OnShowEditControl;
        public Action DisableControls;
        public Func<bool> CheckEditControlValue;
        public Action OnEditForbidden;
        public Action ResortRefilterAllItems;
        private EventHandler EditControlTextChanged;
        public Action<String> SwitchToGroupAction;
        public Action OnHideEditControl;
        public Action EnableControls;
        public Func<String> GetTextEditControl;
        public Func<bool> ExistEditControl;
        public bool InRecursiveHide;
        private TCell outlineCell;
        private TCell outlineFocus;
        private Point outlineCellLocation;
        private int outlineLevelDelta;
        private RectangleF _fillRectangle;
        public Action<Velvario.MPPPCL.support.CopyPasteCutDelete.SelectionException, bool> TreatSelectionException;
        public ScreenControl.AditionalPrintData PrintData;
        public int column;
        public int start;
        public int end;
        public int pos;
        public int row;
        public Func<int, bool, bool> ShowColumnDefinition;
        private TColumn oldColumnGlobal;
        private bool m_IsInIndentOutdent;
        public Action<String> OnFollowLink;
        private int indexOldColumn = -1;
        public int IndexOfNameColumnValue = -1;

        /// <summary>
        /// Defaults to no-op delegates so these can be invoked without a null check, as the
        /// OverCell setter does with HideColumnTooltipForColumnNow.
        /// </summary>
        public ShowWorkScheduleFloatingPanelForResourceDelegate ShowWorkScheduleFloatingPanelForResource =
            new ShowWorkScheduleFloatingPanelForResourceDelegate((x, topCellY, bottomCellY, date, teamMemberEmail) => { });
        public ShowColumnTooltipForColumnDelegate ShowColumnTooltipForColumn =
            new ShowColumnTooltipForColumnDelegate((x, y, field, areElementsOfTypeTask) => { });
        public HideColumnTooltipForColumnIfNeededDelegate HideColumnTooltipForColumnIfNeeded =
            new HideColumnTooltipForColumnIfNeededDelegate(() => { });
        public HideColumnTooltipForColumnNowDelegate HideColumnTooltipForColumnNow =
            new HideColumnTooltipForColumnNowDelegate(() => { });
        #endregion

        #region "Getters, Setters"
        /// <summary>
        /// The lower pane of a split window always reports no grouping, whatever its view says;
        /// this needs ScreenControlParent to be set.
        /// </summary>
        public bool HasNoGroup
        {
            get
            {
                if (ScreenControlParent.IsLower)
                    return true;
                return mView.HasNoGroup;
            }
        }

        /// <summary>
        /// Setting null only unfocuses the previous cell. Setting a new cell sends the focus to
        /// collaborators when collaborating, marks the cell focused and, when editable and not
        /// inside an indent/outdent, rebuilds the placeholder. Reassigning the same cell only
        /// re-shows the placeholder flag if a placeholder already exists.
        /// </summary>
        public TCell FocusedCell
        {
            get { return _FocusedCell; }
            set
            {
                if (_FocusedCell != null)
                {
                    // This still reads the old cell, because _FocusedCell is replaced only below.
                    FocusedCell.IsPlaceHolderShown = false;
                    _FocusedCell.Focused = false;
                }

                // Must be computed before _FocusedCell is overwritten; the collaboration message
                // and the placeholder rebuild depend on it.
                bool focusedCellHasChanged = !ReferenceEquals(_FocusedCell, value);
                _FocusedCell = value;

                if (_FocusedCell != null)
                {
                    if (focusedCellHasChanged && Global.app.InCollaboration)
                        SendFocusCell();

                    _FocusedCell.Focused = true;

                    if (IsEditable() && !m_IsInIndentOutdent)
                    {
                        if (focusedCellHasChanged)
                        { SetPlaceholderAfterFocusCellChanged(); }
                        else
                        {
                            if (m_PlaceHolder != null)
                                FocusedCell.IsPlaceHolderShown = true;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// The old placeholder is removed before the new one is created and added, then the control
        /// takes keyboard focus so key input goes to the grid.
        /// </summary>
        private void SetPlaceholderAfterFocusCellChanged()
        {
            if (IsEditable())
            {
                RemovePlaceHolder();
                CreatePlaceHolder();
                SetAndAddPlaceHolder();
                Focus();
            }

        }

        /// <summary>
        /// Expects FocusedCell to be non-null; the FocusedCell setter calls it only after that
        /// check. A row tagged with a Task is identified by the task's UniqueID. An untagged row is
        /// identified by its position in TRowsEmpty. A row tagged with anything else sends nothing.
        /// editingValue is true while an edit control exists.
        /// </summary>
        public void SendFocusCell()
        {
            bool editingValue = EditControl != null;
            if (FocusedCell.PRow.Tag != null)
            {
                if (FocusedCell.PRow.Tag is Task)
                    CollaborationManager.Instance.SelectFocusCell(((Task)FocusedCell.PRow.Tag).UniqueID, FocusedCell.PColumn.FieldType, editingValue);
            }
            else
            {
                CollaborationManager.Instance.SelectFocusCellEmptyTRow(TRowsEmpty.IndexOf(FocusedCell.PRow), FocusedCell.PColumn.FieldType, editingValue);
            }
        }

        public bool IsCollaborative { get; set; }

        private void SetAndAddPlaceHolder()
        {
        }

        private void CreatePlaceHolder()
        {
        }
        private void CreatePlaceHolderForUpAndDown()
        {
        }
        private void InitDurationUpAndDown()
        {
        }
        private void InitCompleteUpAndDown()
        {
        }

        void PlaceHolderButtonDown_MouseDown(object sender, MouseEventArgs e)
        {
        }
        void PlaceHolderButtonDown_MouseUp(object sender, MouseEventArgs e)
        {
        }

        void PlaceHolderButtonUp_MouseDown(object sender, MouseEventArgs e)
        {
        }
        void PlaceHolderButtonUp_MouseUp(object sender, MouseEventArgs e)
        {
        }

        private void RemovePlaceHolder()
        {
        }

        private void CreatePlaceHolderForDropButton()
        {
        }

        private void RefreshPlaceHolderLocation()
        {
        }

        private void OnPlaceHolderButtonOnClick(object sender, EventArgs args)
        {
        }
        #endregion

        #region "Constructors"
        /// <summary>
        /// InitializeComponent must run first, because Init(null, null) sets hScrollBar.Maximum.
        /// </summary>
        public GridControl()
        {
            InitializeComponent();
            ScreenType = ScreenTypes.Gantt;
            Init(null, null);
            SetLanguage(false);
            EditControlChanged += (sender) =>
            {
                // Horizontal scrolling is disabled while an edit control is active, meaning the
                // event reports a non-null sender, and enabled again when it reports null.
                hScrollBar.Enabled = sender == null;
            };
        }
        #endregion

        /// <summary>
        /// A null view goes straight to the three-argument Init with no items, which builds the
        /// default table. Otherwise the item list depends on the screen type. Task screens clone
        /// the parent's AllTasks, resource screens clone the view's resources, and the team planner
        /// keeps only resources for which IsWork() is true. Other screen types pass null.
        /// ArrayList.Clone is a shallow copy, so the list can be changed without touching the
        /// source list, though the items are shared.
        /// </summary>
        public void Init(MPPFile _MPPFile, ViewData _View)
        {
            if (_View == null)
            {
                Init(_MPPFile, _View, null);
                return;
            }

            ArrayList _AllItems = null;
            ScreenType = _View.ScreenType;
            switch (_View.ScreenType)
            {
                case ScreenTypes.Gantt:
                case ScreenTypes.Grid:
                case ScreenTypes.Graph:
                    _AllItems = (ArrayList)ScreenControlParent.AllTasks.Clone();
                    break;
                case ScreenTypes.ResourceGantt:
                case ScreenTypes.ResourceGrid:
                    _AllItems = (ArrayList)_View.AllResources.Clone();
                    // UseLevel is true when the first resource has a negative UniqueID; an empty
                    // list gives false.
                    UseLevel = _AllItems.Count > 0 && ((Resource)_AllItems[0]).UniqueID < 0;
                    break;
                case ScreenTypes.TeamPlanner:
                    _AllItems = new ArrayList();
                    foreach (Resource resource in (ArrayList)_View.AllResources.Clone())
                    {
                        if (resource.IsWork())
                        {
                            _AllItems.Add(resource);
                        }
                    }
                    UseLevel = _AllItems.Count > 0 && ((Resource)_AllItems[0]).UniqueID < 0;
                    break;
            }
            Init(_MPPFile, _View, _AllItems);

        }
        /// <summary>
        /// Every Init starts with fresh selection collections, so no selection survives a reload.
        /// With no view, the default table gets a 34-pixel header, EmptyRowsCount empty rows and an
        /// empty TRows. With a view, the header height comes from the view's timescale, and the
        /// focus is set at the end.
        /// </summary>
        public void Init(MPPFile _MPPFile, ViewData _View, ArrayList AllItems)
        {
            SelectedItems = new SelectedItems();
            SelectedResources = new ArrayList();
            SelectedTasks = new ArrayList();
            SelectedCells = new TCellsSelection();
            SelectedRows = new global::AlveTra.GridControl.SelectedRows();

            SelectedColumns = new HashSet<TColumn>();

            this.AllItems = AllItems;
            int height = 51;

            mTable = null;

            mFile = _MPPFile;
            mView = _View;

            ArrayList tasks = null;

            // Must be assigned before columns or titles are measured, since TCell measures through
            // this shared static.
            TCell.GraphicsForMeasurement = Measurement.Graphics;

            if (mView == null)
            {
                mTable = new Table("Entry", false, Global.app.Lang);

                tasks = new ArrayList();
                DatePattern = mTable.DateFormat;
                TColumns = new TColumnsCollection(this, mTable, 34);
                TRowEmpty = new TRow(this, null, TColumns.GetList(), null, null);
                TRowsEmpty = new TRowsCollection(this, TColumns);
                for (int i = 0; i < EmptyRowsCount; i++)
                    TRowsEmpty.Add(null);
                // With no file, the project summary task is shown by default.
                TRows = new TRowsCollection(this, tasks, TColumns, mFile != null ? mFile.ProjectHeader.ShowProjectSummaryTask : true);
                vScrollBar_Value_Real = 0;
                // Example: with 10 columns the maximum is 8.
                hScrollBar.Maximum = TColumns.Count - 2;
            }
            else
            {

                mTable = mView.Table;

                tasks = AllItems;

                if (mView.ScreenType == ScreenTypes.ResourceGrid || mView.ScreenType == ScreenTypes.Grid)
                {
                    height = 18;
                }
                // Calcula o tamanho (altura) da primeira linha do grid (linha de cabeçalho)
                // ao efectuar uma pesquisa pela letra mais comprida entre todas as colunas
                if (mTable != null)
                {
                    PseudoDrawing.Font font = new PseudoDrawing.Font("Arial", 7.9F);
                    foreach (Column column in mTable.Columns)
                    {
                        int currHeightOfColumnTitle = (int)Math.Ceiling(TCell.GraphicsForMeasurement.MeasureString(column.Title, font).Height);
                        if (height < currHeightOfColumnTitle)
                            height = (int)Math.Ceiling((double)currHeightOfColumnTitle);

                    }
                }
                
                DatePattern = mTable.DateFormat;
                ArrayList aux = new ArrayList();
                bool resource = mTable.ResourceFlag;
                foreach (Table table in mFile.Tables)
                {
                    if (table.ResourceFlag == resource && table.ShowInMenu)
                    {
                        aux.Add(table.Name);
                    }
                }
                aux.Sort();
                DatePattern = mTable.DateFormat;
                // The previous collection's right buttons are disposed before it is replaced; on
                // the first Init TColumns is still null and this is skipped.
                if (TColumns != null)
                {
                    TColumns.DisposeRightButtons();
                }
                height = mView.Timescale.Height;
                TColumns = new TColumnsCollection(this, mTable, height);
                TRowEmpty = new TRow(this, null, TColumns.GetList(), null, null);
                TRowsEmpty = new TRowsCollection(this, TColumns);
                for (int i = 0; i < EmptyRowsCount; i++)
                {
                    TRowsEmpty.Add(null);
                }

                TRows = new TRowsCollection(this, tasks, TColumns, mFile != null ? mFile.ProjectHeader.ShowProjectSummaryTask : true, mView.ScreenType);
                // With ResetScroll false the current scroll position is kept across a reload. The
                // setter walks TRows, so it must run after TRows has been rebuilt.
                if (ResetScroll)
                {
                    vScrollBar_Value_Real = 0;
                    hScrollBar.Maximum = TColumns.Count - 2;
                }
                // Columns are refreshed before the focus is set, so the focused cell comes from
                // the final column layout.
                RefreshColumns();

                SetFocusCell();
            }

            // In the lower pane of a split window the plus/minus markers are turned off, and
            // indentation is turned off too when that pane's view is a Gantt.
            if (Global.app.IsWindowSplit && ScreenControlParent != null && ScreenControlParent.IsLower)
            {
                usePlusMinus = false;

                if (ScreenControlParent.View.ScreenType == ScreenTypes.Gantt)
                    useIdentation = false;
            }

            Invalidate(true);
            Invalidate(true);
        }

        /// <summary>
        /// Focuses column 1, not column 0, of the first real row, or of the first empty row when
        /// there are no real rows; that is why at least two columns are required. Example: 0 rows
        /// and 50 empty rows focus TRowsEmpty[0].Cells[1]. With no rows of either kind the focus
        /// stays null.
        /// </summary>
        void SetFocusCell()
        {
            FocusedCell = null;
            if (TColumns.Count >= 2)
            {
                if (TRows.Count > 0)
                {
                    FocusedCell = TRows[0].Cells[1];
                    FocusedCell.Focused = true;
                    SelectCell(FocusedCell, true);
                }
                else if (TRowsEmpty.Count > 0)
                {
                    FocusedCell = TRowsEmpty[0].Cells[1];
                    FocusedCell.Focused = true;
                    SelectCell(FocusedCell, true);
                }
            }
        }

        /// <summary>
        /// In collaborative mode any exception thrown while drawing is caught and ignored, so that
        /// frame is left unpainted; otherwise exceptions propagate to the caller.
        /// </summary>
        public void OnPaint(PaintEventArgs e)
        {
            if (IsCollaborative)
            {
                try
                {
                    Draw(e.Graphics, e.ClipRectangle);
                }
                catch (Exception)
                {
                }
            }
            else
                Draw(e.Graphics, e.ClipRectangle);
        }

        /// <summary>
        /// Creates both scroll bars with fixed sizes and wires their handlers; both scroll handlers
        /// just repaint the whole control.
        /// </summary>
        private void InitializeComponent()
        {
            this.hScrollBar = new AlveTra.PseudoInteractions.HScrollBarAdv();
            // 
            // hScrollBar
            // 
            this.hScrollBar.Name = "hScrollBar";
            this.hScrollBar.Size = new AlveTra.PseudoDrawing.Size(328, 16);
            this.hScrollBar.ValueChanged += new System.EventHandler(this.hScrollBar_ValueChanged);
            this.hScrollBar.Scroll += new AlveTra.PseudoInteractions.ScrollEventHandler(this.hScrollBar_Scroll);
            // 
            // GridControl
            // 
            this.Name = "GridControl";
            this.Size = new AlveTra.PseudoDrawing.Size(328, 416);
            this.vScrollBar = new AlveTra.PseudoInteractions.VScrollBarAdv();
            // 
            // vScrollBar
            // 
            this.vScrollBar.Name = "vScrollBar";
            this.vScrollBar.Size = new AlveTra.PseudoDrawing.Size(50, 300);
            this.vScrollBar.ValueChanged += new System.EventHandler(this.vScrollBar_ValueChanged);
            this.vScrollBar.Scroll += new AlveTra.PseudoInteractions.ScrollEventHandler(this.vScrollBar_Scroll);

        }
        private void hScrollBar_Scroll(object sender, AlveTra.PseudoInteractions.ScrollEventArgs e)
        {
            Invalidate(true);
        }
        private void vScrollBar_Scroll(object sender, AlveTra.PseudoInteractions.ScrollEventArgs e)
        {
            Invalidate(true);
        }
        /// <summary>
        /// The placeholder is moved only when the focused column's index is past the first scrolled
        /// column value; this reads FocusedCell, which must be set whenever a placeholder exists.
        /// </summary>
        private void hScrollBar_ValueChanged(object sender, EventArgs e)
        {
            if (m_PlaceHolder != null && TColumns.IndexOf(FocusedCell.PColumn) > hScrollBar.Value)
                RefreshPlaceHolderLocation();
            Invalidate(true);
        }
        /// <summary>
        /// Vertical value changes are applied through ScrollVTo only while a placeholder exists.
        /// </summary>
        public void vScrollBar_ValueChanged(object sender, EventArgs e)
        {
            if (m_PlaceHolder != null)
                ScrollVTo(vScrollBar.Value);
        }

        public int ItemsCount
        {
            get { return TRows.Count; }
        }
        /// <summary>
        /// The setter maps a visible-row ordinal to an index in TRows. count starts at -1, so the
        /// first visible row has ordinal 0. Example: with visibility [true, false, true, true] and
        /// value 2, count reaches 2 at i = 3, so vScrollBar_Value becomes 3. If the value is past
        /// the last visible row, vScrollBar_Value becomes TRows.Count.
        /// </summary>
        public int vScrollBar_Value_Real
        {
            get
            {
                return mVScrollBar_Value_Real;
            }
            set
            {
                mVScrollBar_Value_Real = value;
                int count = -1;
                int index = -1;
                for (int i = 0; i < TRows.Count; i++)
                {
                    if (TRows[i].Visible)
                        count++;
                    if (count == mVScrollBar_Value_Real)
                    {
                        index = i;
                        break;
                    }

                }
                vScrollBar_Value = index >= 0 ? index : TRows.Count;
                // The placeholder is moved only when the target row was found and the focused row
                // sits at or below the new scroll value.
                if (m_PlaceHolder != null && FocusedCell != null && FocusedCell.PRow.RowIndexOrMinusOneIfNotInRows >= value && index != -1)
                    RefreshPlaceHolderLocation();

            }
        }
        /// <summary>
        /// The BeforeExpand listeners are notified before the expansion. The value Expand returns
        /// is then passed to RaiseAfterExpand together with the same index.
        /// </summary>
        protected virtual void OnBeforeExpand(int e, System.Object s = null)
        {
            if (BeforeExpand != null)
            {
                BeforeExpand(e);
            }
            int c = Expand(e, s);
            RaiseAfterExpand(e, c);
        }
        /// <summary>
        /// Mirrors OnBeforeExpand: listeners first, then Collapse, then the after-event with
        /// Collapse's result.
        /// </summary>
        protected virtual void OnBeforeCollapse(int e, System.Object s = null)
        {
            if (BeforeCollapse != null)
            {
                BeforeCollapse(e);
            }

            int c = Collapse(e, s);
            RaiseAfterCollapse(e, c);
        }

        protected virtual void OnAfterExpand(int e, int c)
        {
            if (AfterExpand != null)
            {
                AfterExpand(e, c);
            }
        }
        protected virtual void OnAfterCollapse(int e, int c)
        {
            if (AfterCollapse != null)
            {
                AfterCollapse(e, c);
            }
        }

        /// <summary>
        /// The value is always stored. It is pushed to TRows only once TRows exists, and the
        /// repaint uses the previous and new values and happens only after the control has been
        /// created.
        /// </summary>
        public int Highlight
        {
            get { return _Highlight; }
            set
            {
                _Highlight = value;
                if (TRows != null)
                {
                    int before = TRows.Highlight;
                    TRows.Highlight = _Highlight;
                    if (Created)
                        Invalidate(before, _Highlight);
                }
            }
        }
    }
}
