using System;
using System.Linq;
using System.Text;

using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using Velvario.MPPPCL.support.Fill;
using Velvario.TeamScheduling;

using AlveTra.GridControl;
using AlveTra.PseudoDrawing;
using System.Collections.Generic;

namespace AlveTra.Screens
{
    /// <summary>
    /// 
    /// </summary>
    public partial class ScreenControl : UserControl, IDisposable
    {
        ///<summary>
        /// Delegate that occurs when the selection inside the control changes or if it has MouseDonw event.
        ///</summary>
        public delegate void DelegateSelectionChanged(object sender, ArrayList selectedItems);
        /// <summary>
        /// Event that occurs when the selection inside the control changes.
        /// </summary>
        public event DelegateSelectionChanged SelectionChanged;
        public void RaiseSelectionChanged(object sender, ArrayList selectedItems)
        {
            if (SelectionChanged != null)
                SelectionChanged(sender, selectedItems);

            if (GetFontOnSelectionChanged != null)
                GetFontOnSelectionChanged(sender, selectedItems);
        }

        ///<summary>
        /// Delegate that occurs when the selection inside the control changes to get the font on the current row
        ///</summary>      
        public delegate void DelegateGetFontOnSelectionChanged(object sender, ArrayList selectedItems);

        ///<summary>
        /// Event that occurs when the selection inside the control changes to get the font on the current row
        ///</summary>
        public event DelegateGetFontOnSelectionChanged GetFontOnSelectionChanged;

        /// <summary>
        /// Callback used to show a predecessor alert while linking
        /// </summary>
        public Action<string> OnShowPredecessorAlertOnLinking;

        /// <summary>
        /// Callback used to show a predecessor alert
        /// </summary>
        public Action<string> OnShowPredecessorAlert;

        #region --> Fonts, Multilanguage

        /// <summary>
        /// Is the instance which this view belongs
        /// </summary>
        public ViewData View;
        /// <summary>
        /// 
        /// </summary>
        public ArrayList AllResources;
        /// <summary>
        /// 
        /// </summary>
        public ArrayList AllTasks;
        /// <summary>
        /// If the view was filled
        /// </summary>
        public bool Filled;

        /// <summary>
        /// True if the view is a lower view too
        /// </summary>
        public bool IsLower;

        /// <summary>
        /// Has sort
        /// </summary>
        public bool HasSort = false;

        /// <summary>
        /// Has autofilters
        /// </summary>
        public bool HasAutoFilter = false;

        bool _CanExpand;
        bool _CanCollapse;
        bool _CanIndent;
        bool _CanOutdent;

        /// <summary>
        /// 
        /// </summary> 
        public bool CanExpand
        {
            get
            {
                if (View != null && View.Sort != null && !View.Sort.KeepOutlineStructure) return false;
                return _CanExpand;
            }
            set
            {
                this._CanExpand = value;
            }
        }
        /// <summary>
        /// 
        /// </summary> 
        public bool CanCollapse
        {
            get
            {
                if (View != null && View.Sort != null && !View.Sort.KeepOutlineStructure) return false;
                return _CanCollapse;
            }
            set
            {
                this._CanCollapse = value;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public bool CanIndent
        {
            get
            {
                return _CanIndent;
            }
            set
            {
                this._CanIndent = value;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public bool CanOutdent
        {
            get
            {
                return _CanOutdent;
            }
            set
            {
                this._CanOutdent = value;
            }
        }

        /// <summary>
        /// Controles if the view can Change Table or not
        /// </summary>
        public bool CanChangeTable = false;

        /// <summary>
        ///  Controles if the view can Do Goto or not
        /// </summary>
        public bool CanGoTo = false;

        /// <summary>
        ///  Controles if the view can Do Find or not
        /// </summary>
        public bool CanFind = false;

        /// <summary>
        ///  Controles if the view can Do Filters or not
        /// </summary>
        public bool CanFilter = false;

        /// <summary>
        ///  Controles if the view can Do AutoFilter or not
        /// </summary>
        public bool CanAutoFilter = false;

        /// <summary>
        ///  Controles if the view can ProgressLines or not
        /// </summary>
        public bool CanProgressLines = false;

        /// <summary>
        ///  Controles if the view can Do Group or not
        /// </summary>
        public bool CanGroup = false;

        /// <summary>
        /// Controles if the view can copy or not
        /// </summary>
        public bool CanCopy = false;

        /// <summary>
        /// Controles if the view can paste or not
        /// </summary>
        public bool CanPaste = false;

        /// <summary>
        /// Controles if the view can undo or not
        /// </summary>
        public bool CanUndoTasks = false;

        /// <summary>
        /// Controles if the view can undo or not
        /// </summary>
        public bool CanUndoRes = false;

        /// <summary>
        /// Controles if the view can redo or not
        /// </summary>
        public bool CanRedoTasks = false;

        /// <summary>
        /// Controles if the view can redo or not
        /// </summary>
        public bool CanRedoRes = false;

        /// <summary>
        /// Controles if the view can print or not
        /// </summary>
        public bool CanPrint = false;

        public AdvancedPrintSettings PageSettings
        {
            get { return (AdvancedPrintSettings)View.AdvancedPrintSettings; }
            set
            {
                if (View.mFile == null) throw new Exception("ScreenControl.PageSettings.set: View.mFile is null");
                if (value.mFile == null) throw new Exception("ScreenControl.PageSettings.set: value.mFile is null");
                View.AdvancedPrintSettings = value;
            }
        }
        public AditionalPrintData PrintData;

        /// <summary>
        /// Controles if the view has timescale
        /// </summary>
        public bool HasTimescale = false;

        /// <summary>
        /// Controles if the view has timescale
        /// </summary>
        public bool HasZoom = false;

        /// <summary>
        /// Controles if the view can insert data or not
        /// </summary>
        public bool CanInsert = false;

        /// <summary>
        /// Controles if the view can insert new data or not
        /// </summary>
        public bool CanInsertNewTask = false;

        /// <summary>
        /// Controles if the view can select data or not
        /// </summary>
        public bool CanSelectAll = false;

        /// <summary>
        /// Controles if the view can export or not
        /// </summary>
        public bool CanExport = false;

        /// <summary>
        /// Controles if the view can insert new data or not
        /// </summary>
        public bool CanViewTaskInformation = false;

        /// <summary>
        /// Controles if the view can scroll to the current task or not
        /// </summary>
        public bool CanScrollToTask = false;

        /// <summary>
        /// Controles if the view can view notes or not
        /// </summary>
        public bool CanViewTaskNotes = false;

        /// <summary>
        /// Controles if the view has layout or not
        /// </summary>
        public bool HasLayout = false;

        /// <summary>
        /// Controles if the view has gridlines or not
        /// </summary>
        public bool HasGridlines = false;

        /// <summary>
        /// Controles if the view has splitter attribute or not
        /// </summary>
        public bool HasSplitter = false;

        /// <summary>
        /// Controles if the view has editorBar attribute or not
        /// </summary>
        public bool HasEditorBar = false;

        /// <summary>
        /// Controles if the view has header and footer or not
        /// </summary>
        public bool HasHeaderAndFooter = true;

        /// <summary>
        /// Controles if the view raises the load progress changed event
        /// </summary>
        public bool RaisesLoadProgressChanged;
        #endregion
        #region --> Zoom
        int _HightlightRow = -1;
        public int HightlightRow
        {
            get { return _HightlightRow; }
            set
            {
                if (View != null && !View.IsDisposed())
                {
                    _HightlightRow = value;

                    if (Filled && HighlightRowChanged != null)
                    {
                        HighlightEventArgs e = new HighlightEventArgs();
                        e.HighlightedRow = _HightlightRow;
                        HighlightRowChanged(this, e);
                    }
                }
            }
        }

        public void RaiseHighlightMousePositionChanged(object sender, int MouseY)
        {
            if (View != null && !View.IsDisposed() && RaiseHighlightMousePositionChanged_Allowed)
            {
                if (HighlightMousePositionChanged != null)
                {
                    HighlightEventArgs e = new HighlightEventArgs();
                    e.HighlightedRow = MouseY;
                    this.HighlightMousePositionChanged(sender, e);
                }
            }
        }

        public bool RaiseHighlightMousePositionChanged_Allowed = true;

        public int ZoomIndex = -1;
        /// <summary>
        /// 
        /// </summary>
        public class FindTasks_Status
        {
            public enum EDirection
            {
                Down,
                Up
            }
            public enum ETestToPerform
            {
                Equals,
                Equals_Not,
                Contains,
                Contains_Not
            }
            public int FieldType = 14;
            public int Index;
            public EDirection Direction;
            public bool MatchCase;
            public ETestToPerform TestToPerform = ETestToPerform.Contains;
            public int MaximumIndex;//max index of alltasks.
            public static string FindWhat = "";
            public static string ReplaceWith = "";
        }
        public FindTasks_Status FindTasks_status = new FindTasks_Status();

        /// <summary>
        /// 
        /// </summary>
        public bool CanFillControlsAgain = false;

        /// <summary>
        /// Show the dialog for timescale options was not clicked yet
        /// </summary>
        public bool CanShowTimescaleDialog = true;


        public class AditionalPrintData
        {
            #region PrintSpecific
            public const int LEGEND_PAGE = 1000;
            public const int NOTES_PAGE = 1001;
            public const int BLANK_PAGE = 1002;

            public const int MAX_PRINTPREVIEW_PAGEROWS = 8;

            /// <summary>
            /// True if we have printpreview, False for print
            /// </summary>
            public bool PrintPreview = false;

            /// <summary>
            /// Used to control the pages count, size and format
            /// </summary>
            public PrintUtility PrintUtility;

            /// <summary>
            /// 
            /// </summary>
            public bool Legend = false;
            /// <summary>
            /// 
            /// </summary>
            public int LegendHeight = 0;
            /// <summary>
            /// 
            /// </summary>
            public int HeaderHeight = 0;
            /// <summary>
            /// 
            /// </summary>
            public int FooterHeight = 0;
            /// <summary>
            /// 
            /// </summary>
            public int PageRow = 0;//Line
            /// <summary>
            /// 
            /// </summary>
            public int PageColumn = 0;
            /// <summary>
            /// 
            /// </summary>
            public int PageRows = 0;
            /// <summary>
            /// 
            /// </summary>
            public int PageColumns = 0;
            /// <summary>
            /// 
            /// </summary>
            public int TotalPages = 0;

            /// <summary>
            /// 
            /// </summary>
            public int HorizontalSeparatorPosition = 0;
            /// <summary>
            /// 
            /// </summary>
            public PrintUtility.PrintDirection PrintDirection = PrintUtility.PrintDirection.Vertical;
            /// <summary>
            /// 
            /// </summary>
            public SizeF PageSize = new SizeF(0, 0);
            /// <summary>
            /// 
            /// </summary>
            public SizeF SizeInPixels = new SizeF(-1, -1);
            /// <summary>
            /// 
            /// </summary>
            public PrinterSettings PrinterSettings;
            /// <summary>
            /// 
            /// </summary>
            public ScreenControl View;
            /// <summary>
            /// 
            /// </summary>
            public int Stage;
            /// <summary>
            /// 
            /// </summary>
            public ArrayList Notes = new ArrayList();
            /// <summary>
            /// 
            /// </summary>
            public Font Font = new Font("Arial", 9);

            public static int Copies = 1;
            public static bool Collate = true;

            public int InformationRowsToPrint = 0;
            public int InformationRowStart = 0;
            public int InformationRowVisibleStart = 0;
            public int InformationRowFinish = 0;
            public int InformationRowVisibleFinish = 0;
            public int InformationColumnStart = 0;
            public int InformationColumnFinish = 0;
            #endregion
            /// <summary>
            /// 
            /// </summary>
            /// <param name="view"></param>
            public AditionalPrintData(ScreenControl view)
            {
                View = view;
                PrintUtility = new PrintUtility(Global.HPPMode);
                PrintUtility.startLine = -1;
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="e"></param>
            /// <param name="DestinationRectangle"></param>
            public void StartNewPage(PrintPageEventArgs e, out RectangleF DestinationRectangle)
            {
                PageSize = e.PageBounds.Size;
                TotalPages++;

                DestinationRectangle = e.MarginBounds;

                if (PrintPreview)
                    e.Graphics.SmoothingMode = SmoothingMode.HighSpeed;

                View.PageSettings.Current_Page = View.PageSettings.FirstPageNumber - 1 + TotalPages;
                View.PageSettings.Total_Pages = View.PageSettings.FirstPageNumber - 1 + TotalPages;

                #region Header
                if (View.PageSettings.Hdr_Graphics == null)
                {
                    HeaderHeight = 20;
                    View.PageSettings.MeasureHF(View.View.Header_RTF_Left, View.View.Header_RTF_Center, View.View.Header_RTF_Right, ref HeaderHeight);

                    if (HeaderHeight > 0 && DestinationRectangle.Width > 0) if (PrintPreview) View.PageSettings.Hdr_Graphics.SmoothingMode = SmoothingMode.HighSpeed;
                }
                if (!PrintPreview || Stage != BLANK_PAGE)
                {
                    if (HeaderHeight > 0)
                    {
                        View.PageSettings.DrawHF(View.PageSettings.Hdr_Graphics, Global.app.mFile, View.View.Header_RTF_Left, View.View.Header_RTF_Center, View.View.Header_RTF_Right, (int)DestinationRectangle.Width, HeaderHeight, true);
                        e.Graphics.DrawImage(View.PageSettings.Hdr_Image, (int)DestinationRectangle.Left, (int)DestinationRectangle.Top + 1);
                        e.Graphics.DrawRectangle(Pens.Black, DestinationRectangle.Left, DestinationRectangle.Top, DestinationRectangle.Width - 1, HeaderHeight);
                    }
                }
                #endregion
                #region Footer
                if (View.PageSettings.Ftr_Graphics == null)
                {
                    FooterHeight = 20;
                    View.PageSettings.MeasureHF(View.View.Footer_RTF_Left, View.View.Footer_RTF_Center, View.View.Footer_RTF_Right, ref FooterHeight);

                    if (FooterHeight > 0 && DestinationRectangle.Width > 0) if (PrintPreview) View.PageSettings.Ftr_Graphics.SmoothingMode = SmoothingMode.HighSpeed;
                }
                if (!PrintPreview || Stage != BLANK_PAGE)
                {
                    if (FooterHeight > 0)
                    {
                        View.PageSettings.DrawHF(View.PageSettings.Ftr_Graphics, Global.app.mFile, View.View.Footer_RTF_Left, View.View.Footer_RTF_Center, View.View.Footer_RTF_Right, (int)DestinationRectangle.Width, FooterHeight, true);
                        e.Graphics.DrawImage(View.PageSettings.Ftr_Image, (int)DestinationRectangle.Left, (int)DestinationRectangle.Bottom - FooterHeight + 1);
                        e.Graphics.DrawRectangle(Pens.Black, DestinationRectangle.Left, DestinationRectangle.Bottom - FooterHeight, DestinationRectangle.Width - 1, FooterHeight - 1);
                    }
                }
                #endregion
                #region Adjust RectangleSize
                DestinationRectangle.Height -= (HeaderHeight + FooterHeight + 1);
                DestinationRectangle.Offset(0, HeaderHeight);
                #endregion
                #region Legend
                if (!PrintPreview || Stage != BLANK_PAGE)
                {
                    if (View.PageSettings.PrintLegend == LegendType.OnEachPage)
                        if (Stage != NOTES_PAGE)//Dont print legend on the notes page
                        {
                            DestinationRectangle.Height -= LegendHeight;

                            Rectangle legendRectangle = new Rectangle(DestinationRectangle.Left, DestinationRectangle.Bottom, DestinationRectangle.Width - 1, LegendHeight - 1);
                            Rectangle tmpReg = e.Graphics.Clip;
                            e.Graphics.SetClip(legendRectangle, CombineMode.Replace);
                            View.PrintLegend(e, legendRectangle);
                            e.Graphics.DrawRectangle(Pens.Black, legendRectangle);
                            e.Graphics.SetClip(tmpReg, CombineMode.Replace);
                        }
                }
                #endregion


                //PageSize define the size in pixels of each sheet, as it tentatively faces the printer
                if (SizeInPixels.Width != -1)//If the user has defined the opertunity to cut lines and columns, let him...
                {
                    if (PageColumn * DestinationRectangle.Width < SizeInPixels.Width)
                        PrintDirection = PrintUtility.PrintDirection.Vertical;
                    else
                        PrintDirection = PrintUtility.PrintDirection.Horizontal;
                }

                if (PrintPreview && Stage == BLANK_PAGE)
                    PrintDirection = PrintUtility.PrintDirection.Horizontal;

                if (PrintDirection == PrintUtility.PrintDirection.Vertical)
                {
                    PageRow = Math.Max(1, PageRow);
                    PageColumn++;
                }
                else
                {
                    PageRow++;
                    PageColumn = 1;
                }

                PageColumns = Math.Max(PageColumn, PageColumns);
                PageRows = Math.Max(PageRow, PageRows);
            }

        }
        #endregion

        #region --> Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public ScreenControl()
        {
            InitializeComponent();
            this.Filled = false;
            AllTasks = new ArrayList();
            _HightlightRow = -1;
        }

        private void InitializeComponent()
        {
        }
        #endregion

        #region --> Events

        public event HighlightEventHandler HighlightRowChanged;
        public event HighlightEventHandler HighlightMousePositionChanged;

        public delegate void HighlightEventHandler(object sender, HighlightEventArgs e);

        #region --> Loading Events

        /// <summary>
        /// This event is raised when the proccess of filling the view with task or reource is finished
        /// </summary>
        public event MPPFile.LoadProgressChangedDelegate LoadProgressChanged;

        public void OnLoadProgressChanged(int NewValue)
        {
            if (LoadProgressChanged != null) LoadProgressChanged(NewValue);
        }
        #endregion
        #endregion

        #region --> UserControl Methods
        /// <summary>
        /// Sets the tasks of this control from the view
        /// </summary>
        public virtual void SetAllTasks()
        {
            AllTasks = View.AllTasks;
        }
        #region IDisposable Support

        void IDisposable.Dispose()
        {
        }
        #endregion
        public override string ToString()
        {
            return View.ToString();
        }


        public virtual void SetVisibleListItemsForLowerView(ArrayList visibleItems)
        {

        }

        /// <summary>
        /// Fills the view
        /// </summary>  
        public virtual void Fill(bool keepScroll, MPPFile mFile, string ViewName)
        {
            Fill(mFile, ViewName);
        }
        /// <summary>
        /// Fills the view
        /// </summary>  
        public virtual void Fill(MPPFile mFile, string ViewName)
        {
            if (!Filled)//Like this we can refill
            {
                if (mFile == null) throw new Exception("ScreenControl.Fill: mFile is null");
                if (View.mFile == null) View.mFile = mFile;

                if (View.mFile == null) throw new Exception("ScreenControl.Fill: View.mFile is null");
            }
            mFile.ActiveViewData = View;

            //Remove subproject items and external items...depending on the visibility of this kind of items
            ArrayList localAllTasks = (ArrayList)mFile.AllTasks.Clone();
            ArrayList removeExternalTasksList = new ArrayList();

            //Adds the external tasks that must not be visible
            if (!mFile.ProjectHeader.ShowExternalPredecessors || !mFile.ProjectHeader.ShowExternalSuccessors)
            {
                foreach (Task t in localAllTasks)
                {
                    if (t.ExternalTask.Bool)//Subproject task
                    {
                        if ((t.ExternalPredecessor && !mFile.ProjectHeader.ShowExternalPredecessors) || (t.ExternalSuccessor && !mFile.ProjectHeader.ShowExternalSuccessors))
                        {
                            removeExternalTasksList.Add(t);
                        }
                    }
                }
            }

            //Remove those items with VisibleID < 0
            foreach (Task task in localAllTasks)
                if (task.ExternalTask.Bool && task.VisibleID < 0)//Subproject task
                    removeExternalTasksList.Add(task);

            if (removeExternalTasksList.Count > 0)
            {
                foreach (Task task in removeExternalTasksList)
                {
                    localAllTasks.Remove(task);
                }
            }


            if (Global.app.SwitchFill)
            {
                if (View.HighlightFilter) View.Highlight = View.HighlightFilter;

                foreach (Task task in mFile.AllTasks)//this has been done for safety only
                {
                    task.OutlineLevel = task.OutlineLevelOriginal;
                }

                View.PrepareSubviews();//This must be called before FilterXX and SortXX and groupsXX
                if (View.ItemsType == ClassType.Task)
                {
                    #region Tasks
                    ArrayList localTasks;

                    #region FIRST FILTER TASK ITEMS
                    bool PSTIsInCalendarAssignSummary = false;
                    localTasks = localAllTasks;
                    //Remove first the project summary task from the alltasks list if it appears static and visiblility status is false
                    if (!mFile.ProjectHeader.ShowProjectSummaryTask && mFile.TasksUniqueIDs.Contains(0))
                    {
                        Task projectSummaryTask = (Task)mFile.TasksUniqueIDs[0];
                        localTasks.Remove(projectSummaryTask);
                        PSTIsInCalendarAssignSummary = true;
                    }
                    #endregion


                    // Lests use only parent child relationship
                    foreach (Task task in localTasks)
                    {
                        task.ParentItem[View.Name] = task.ParentTask;
                        //No top == null
                        if (task.ParentTask != null && task.ParentTask.UniqueID == 0 && PSTIsInCalendarAssignSummary)
                        {
                            task.ParentItem[View.Name] = null;
                        }
                    }


                    View.AllTasks = (ArrayList)localTasks.Clone(); //Now this GroupList Method needs the list to be filled...

                    #region Filter ALL TASKS items       
                    View.m_allTasksViewsSortFilter = (ArrayList)View.AllTasks.Clone();
                    View.FilterAllTasks();
                    View.SortAllTasks();
                    if (mFile.AutoFilterActive)
                    {
                        if (mFile.HasSubsprojects())
                            View.AutoFilterAllTasks();
                        else
                            View.m_allTasksViewsSortFilter = View.AutoFilter.AutoFilterList(View.m_allTasksViewsSortFilter, View.Name);
                    }

                    if (View.IsRisk)
                    {
                        View.m_allTasksViewsSortFilter = new ArrayList(View.m_allTasksViewsSortFilter.Cast<Task>().Where(t => !t.IsNull && !t.Summary.Bool && !t.IsSubproject).ToList());
                    }
                    #endregion
                    #region Filter FILTERED TASK ITEMS
                    View.m_allTasksViewsSortFilterAutoFilter = View.Group.GroupList(View.m_allTasksViewsSortFilter, Global.app.mFile, View.Name);
                    #endregion
                    #endregion
                }
                else
                {
                    #region Resources
                    ArrayList localResources;
                    if (View.Guid == Utils.TeamMembersPlannerGuid)
                    {
                        var teamMembers = View.GetAllAssignedTeamMembers();
                        foreach (var teamMember in teamMembers)
                        {
                            teamMember.RollupAssignments = TeamWorkSchedule.Instance.TeamCalendar.GetTeamMemberCalendar(teamMember.EmailAddress.ToLower()).GetAssignmentsRollup(teamMember);
                        }
                        localResources = new ArrayList(teamMembers);
                    }
                    else
                    {
                        localResources = View.GetAllResources(false);
                    }

                    if (View.ScreenType == ScreenTypes.CostDescend && !View.Group.IsNoGroup)
                    {
                        if (Global.app.UnassignedRes.ResourceAssignments.Count > 0)
                        {
                            Global.app.UnassignedRes.ID = 0;
                            localResources.Add(Global.app.UnassignedRes);
                        }
                    }

                    View.AllResources = (ArrayList)localResources.Clone();

                    //this sorts View.AllResources
                    new SortFunctions(View.ItemsType, mFile).Sort(View);

                    localResources = (ArrayList)View.AllItemsSorted.Clone();

                    #region Group RESOURCES
                    localResources = View.Group.GroupList(localResources, Global.app.mFile ?? mFile, View.Name);
                    #endregion

                    #region Filter RESOURCES
                    if (View.Highlight)//First find items, then provide a highlighted list
                    {

                        View.m_allResourcesViewsSortFilter = View.Filter.FilterList(localResources, View.Highlight, View.Name);//See method for explanation

                        var highlightedItems = View.m_allResourcesViewsSortFilter;
                        View.AllResources = localResources;
                        View.AllItems = localResources;

                        foreach (var item in highlightedItems)
                        {
                            ((Resource)item).Highlighted.Add(View.Name);
                        }
                    }
                    else
                    {
                        View.m_allResourcesViewsSortFilter = View.Filter.FilterList(localResources, View.Highlight, View.Name); //See method for explanation
                        View.AllResources = View.m_allResourcesViewsSortFilter;
                        View.AllItems = localResources;
                        foreach (Object item in View.AllResources)//un-highlight all the resources in this view
                        {
                            if (item is Resource)
                            {
                                ((Resource)item).Highlighted.Remove(View.Name);
                            }
                        }
                    }
                    #endregion

                    if (mFile.AutoFilterActive)
                    {
                        View.AutoFilter.mFile = View.mFile;
                        View.AllResources = View.AutoFilter.AutoFilterList(View.AllResources, View.Name);
                        View.AllItems = localResources;
                    }
                    #endregion
                }
            }
        }
        /// <summary>
        /// Changes the data on the grid when changing from a column to other (from week to month...)
        /// </summary>  
        public virtual void FillControlsAgain()
        {
            //To override
        }
        #endregion

        #region --> Print Methods
        public virtual void showAssignResources()
        {

        }

        /// <summary>
        /// If the pages without any data should be printed or not
        /// </summary>
        public virtual bool PrintBlankPages
        {
            get { return PageSettings.PrintBlankPages; }
        }
        /// <summary>
        /// 
        /// </summary>
        public static void PrintStart(ScreenControl View, ref SizeF UsefullPageSize)
        {
            View.PageSettings.PrintStart(ref UsefullPageSize);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="View"></param>
        /// <param name="e"></param>
        /// <param name="doc"></param>
        /// <param name="index"></param>
        public static void PrintPage(ScreenControl View, ref PrintPageEventArgs e, IPrintable doc, int index)
        {
            ((AdvancedPrintSettings)View.View.AdvancedPrintSettings).PrintPage(ref e, doc, index);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void PrintStart(object sender, PrintEventArgs e)
        {
            PrintData = new AditionalPrintData(this);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void PrintEnd(object sender, PrintEventArgs e)
        {
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void Print(object sender, PrintPageEventArgs e)
        {
            e.HasMorePages = false;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="e"></param>
        /// <param name="Where"></param>
        public virtual void PrintLegend(PrintPageEventArgs e, RectangleF Where)
        {
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void PrintLegendPage(object sender, PrintPageEventArgs e)
        {
            e.HasMorePages = false;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual bool HasPrintData()
        {
            return false;
        }
        #endregion
        #region --> Other events

        /// <summary>
        /// Closes controls
        /// And free some resources - nulls.. etc...
        /// </summary>
        public virtual void Close()
        {
        }

        /// <summary>
        /// Shows the timescale dialog 
        /// </summary>
        public virtual void ShowTimescale()
        {
        }        /// <summary>
                 /// Shows the progress line dialog 
                 /// </summary>
        public virtual void ShowPogressLine()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void ShowLayout()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void ShowGridlines()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void ShowZoom()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void ZoomIn()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void ZoomOut()
        {
        }


        #endregion
        #region --> Scrollbar value events
        public virtual int VScrollBarValue
        {
            get
            {
                return 0;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="index"></param>
        public virtual void ScrollVTo(int index)
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void ScrollTimescaleLeft()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void ScrollTimescaleRight()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="index"></param>
        public virtual void ScrollTimescaleTo(int index)
        {
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="date"></param>
        public virtual void ScrollTimescaleTo(DateTime date)
        {
        }
        /// <summary>
        /// Rebuilds the timescale scrollbar when some tasks are added or the screen is being filled
        /// </summary>
        public virtual void ScrollRangeUpdate()
        {
        }

        /// <summary>
        /// Sets the control's timescale scrollbar minimum range
        /// </summary>
        public virtual void SetScrollBarMaximumValue(int maxValue)
        {
        }

        /// <summary>
        /// Gets the control's timescale scrollbar minimum range
        /// </summary>
        public virtual int GetScrollBarMaximumValue()
        {
            return 0;
        }

        /// <summary>
        /// Resets the scrollbar max value to the default value
        /// </summary>
        public virtual void ResetScrollBarMaximumValueToDefault()
        {
        }

        #endregion

        #region --> Task Menu Methods
        ///<summary>
        ///Cut - fuction from task menu
        ///</summary>
        ///<returns> true or false</returns>
        public virtual bool CutToClipboard()
        {
            return true;
        }

        /// <summary>
        /// copies selected task(s) to clipboard
        /// </summary>
        /// <returns> true or false</returns>
        public virtual bool CopyToClipboard()
        {
            return true;
        }

        ///<summary>
        ///Paste - fuction from task menu
        ///</summary>
        ///<returns> true or false</returns>
        public virtual bool PasteFromClipboard()
        {
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual void FillInGrid(FillType type)
        {
        }

        public virtual bool ClearContent()
        {
            return true;
        }

        /// <summary>
        /// Delete task - fuction from task menu
        /// </summary>
        /// <returns> true or false</returns>
        public virtual bool DeleteItem()
        {
            return true;
        }
        /// <summary>
        /// Insert new  - fuction from task menu
        /// </summary>
        public virtual void InsertNewItem()
        {
        }
        /// <summary>
        /// Insert Blank item  - fuction from task menu
        /// </summary>
        public virtual void InsertBlankItem()
        {
        }
        /// <summary>
        /// Insert Subproject New  - fuction from task menu
        /// </summary>
        public virtual Task InsertSubproject()
        {
            return null;
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void ShowInsertNewRecurringItem()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="taskDates"></param>
        /// <param name="recurringInfo"></param>
        /// <param name="duration"></param>
        /// <param name="shouldDeleteTask"></param>
        /// <returns></returns>
        public virtual int InsertNewRecurringItem(ArrayList taskDates, RecurringTask recurringInfo, string duration, bool shouldDeleteTask)
        {
            return -1;
        }
        /// <summary>
        /// Insert Summary-Task  - fuction from task menu
        /// </summary>
        public virtual void InsertSummaryTask()
        {
        }
        /// <summary>
        /// Insert milestone  - fuction from task menu
        /// </summary>
        public virtual Task InsertMilestone()
        {
            return null;
        }
        /// <summary>
        /// Undo Task  - fuction from task menu
        /// </summary>
        public virtual bool Undo()
        {
            return true;
        }
        /// <summary>
        /// check if Task is Edit
        /// </summary>
        public virtual bool IsInEdit()
        {
            return false;
        }
        /// <summary>
        ///  Redo  - fuction from task menu
        /// </summary>
        public virtual bool Redo()
        {
            return true;
        }
        /// <summary>
        /// true if can zoomin
        /// </summary>
        public bool CanZoomIn
        {
            get
            {
                return this.ZoomInState();
            }
        }
        /// <summary>
        /// true if can zoomout
        /// </summary>
        public bool CanZoomOut
        {
            get
            {
                return this.ZoomOutState();
            }
        }
        /// <summary>
        /// true if can hide
        /// </summary>
        public bool CanHide
        {
            get
            {
                return this.HideState();
            }
        }
        /// <summary>
        /// Returns true if the view has the GroupAssignments property set to true
        /// </summary>
        public bool HasGroupAssignmentsApplied
        {
            get
            {
                if (IsLower) return false;
                return View.Group.GroupAssignments;
            }
        }
        #endregion

        #region --> Other events

        /// <summary>
        ///Hide column
        /// </summary>
        public virtual void HideColumn()
        {
        }
        /// <summary>
        ///Insert column
        /// </summary>
        public virtual void InsertColumn()
        {
        }

        /// <summary>
        /// Selects all the task
        /// </summary>
        public virtual void SelectAll()
        {
        }
        /// <summary>
        /// Returns the description of the control
        /// </summary>
        public virtual void WriteInString(ref StringBuilder mString, ref int mLevel)
        {
        }
        /// <summary>
        /// Sorts
        /// </summary>
        public virtual void Sort()
        {
        }

        /// <summary>
        /// Sorts
        /// </summary>
        public virtual void SortBy(int index)
        {
        }
        /// <summary>
        /// Selects the filters 
        /// </summary>
        public virtual void Filters_Choose()
        {
        }
        /// <summary>
        /// Selects the autofilters
        /// </summary>
        /// <param name="af"></param>
        /// <param name="caf"></param>
        public virtual void AutoFilter_Choose(AutoFilter af, ColumnAutoFilter caf)
        {
        }
        /// <summary>
        /// Pulls data from AutoFilter
        /// </summary>
        public virtual void AutoFilterActivate(bool Active)
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void DefaultExpand()
        {
            //Expand all subprojects
            while (DefaultExpandSubprojects()) { }
        }

        private bool DefaultExpandSubprojects()
        {
            return false;
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void ExpandAll()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void CollapseAll()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="level"></param>
        public virtual void ShowLevel(int level)
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void ExpandSelected()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void CollapseSelected()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void OutdentSelected()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void IndentSelected()
        {
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual void ExportToCSV()
        {
        }
        /// <summary>
        /// Shows the information about the current focused task
        /// </summary>
        public virtual void TaskInformation()
        {
        }
        ///<summary>
        ///ApplyOptions - fuction from options menu, for apply user settings
        ///</summary>
        public virtual void ApplyOptions()
        {
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual void ScrollToTask()
        {
        }

        /// <summary>
        /// Shows the information about the resource task assignment
        /// </summary>   
        public virtual void TaskNotes()
        {
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual void AddToMyCalendar()
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="newSplitPosition"></param>
        public virtual void UpdateSplitterPosition(int newSplitPosition)
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual int GetSplitPosition()
        {
            return 0;
        }

        /// <summary>
        /// Sets the started lower timescale row index
        /// </summary>            
        public void SetLowerTimescale(bool Refill)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual int GetTimescaleScrollBarValue()
        {
            return 0;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual void HideTimescaleScrollBar()
        {
            // EMPTY METHOD - implementation is two upper views.
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual void UnhideTimescaleScrollBar()
        {
            // EMPTY METHOD - implementation is two upper views.
        }
        #endregion

        /// <summary>
        /// Retrieves the current selected items, both tasks and resources
        /// </summary>
        /// <returns></returns>
        public virtual ArrayList GetSelectedItems()
        {
            return null;
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void CloseEditControl()
        {

        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void RefreshTable()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void RefreshScreenControl()
        {
        }

        public virtual void RefreshScreen(bool newItems, bool preserveFocus = false)
        {
        }

        public void LoadSubproject(Task mTask)
        {
            if (Global.HPPMode || Global.IsProjectPlan)
            {
                Global.app.OpenSubproject(mTask);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public void OpenHyperlink(object mItem)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        public void AddHyperlinkToFavourites(object mItem)
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public void CopyHyperlink(object mItem)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual bool LinkTasks()
        {
            return false;
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual bool UnlinkTasks()
        {
            return true;
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void SplitTask()
        {
            //Empty method

        }

        #region --> Text&Bar Spyle

        /// <summary>
        /// Sets text style
        /// </summary>
        public virtual void SetTextStyle()
        {
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual void SetTextStyles()
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="_style"></param>
        public virtual void GetTextStyle(ref TextStyleEx _style)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual void UpdateTextStyle(TextStyleFields field, object value)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual void ClearFormatting()
        {
            //Empty method

        }

        /// <summary>
        /// 
        /// </summary>
        public virtual void SetBarStyle()
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="colorBar"></param>
        /// <param name="colorLink"></param>
        public virtual void SetBarColor(MPPColor colorBar, MPPColor colorLink)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual void SetBarStyles()
        {
        }
        #endregion

        /// <summary>
        /// 
        /// </summary>
        public virtual void SetAssignments()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void Link()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void Unlink()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void Indent()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void Outdent()
        {
        }
        /// <summary>
        /// 
        /// </summary>
        public virtual void ShowCriticalPath()
        {
        }


        /// <summary>
        /// 
        /// </summary>
        public virtual void ActionsAfterActivated()
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="mObject"></param>
        /// <param name="mID"></param>
        public virtual void GoToID(object mObject, int mID)
        {
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="mDate"></param>
        public virtual void GoToDate(DateTime mDate)
        {
        }

        /// <summary>
        /// Turns on or turns off the row height resize of the grid column
        /// </summary>
        public virtual bool CanResizeRowsInGrid
        {
            get { return true; }
        }

        /// <summary>
        /// Sets the document options to the control
        /// </summary>
        protected virtual void SetOptions()
        {
            // Empty - implementation in two upper views
        }

        /// <summary>
        /// Checks if the view can have his zoom increased
        /// </summary>
        /// <returns></returns>
        protected virtual bool ZoomInState()
        {
            return false;
        }
        /// <summary>
        /// Checks if the view can have his zoom decreased
        /// </summary>
        /// <returns></returns>
        protected virtual bool ZoomOutState()
        {
            return false;
        }
        /// <summary>
        /// Checks if the view can have his timescale schrinked shrinked
        /// </summary>
        /// <returns></returns>
        protected virtual bool HideState()
        {
            return false;
        }

        public virtual void SetDateRange()
        {

        }

        /// <summary>
        /// Starts a new search
        /// </summary>
        public virtual void FindTasks_Initiate()
        {
        }

        /// <summary>
        /// Finds the next matching item
        /// </summary>
        public virtual bool FindTasks_FindNext()
        {
            return false;
        }

        public virtual int ReplaceWith()
        {
            return 0;
        }
        protected virtual int ComputeReplaceWith(TRow FocusedRow = null, bool useTag2 = false)
        {
            if (FocusedRow != null)
            {
                object toPreserveTag = FocusedRow.Tag;
                if (FocusedRow.Tag2 != null && useTag2)
                {
                    toPreserveTag = FocusedRow.Tag2;
                }
                if (!(toPreserveTag is ResourceAssignment) && this.FindTasks_DoesThisTaskMatches(toPreserveTag, View.ItemsType))
                {
                    string text = String.Empty;
                    if (toPreserveTag is Task)
                    {
                        text = ((Task)toPreserveTag).GetTaskFieldText(this.FindTasks_status.FieldType, Global.app.OptionsViewDate.Default, Global.lang);
                    }
                    else if (toPreserveTag is Resource)
                    {
                        text = ((Resource)toPreserveTag).GetResourceFieldText(this.FindTasks_status.FieldType, Global.app.OptionsViewDate.Default, Global.lang);
                    }
                    else if (toPreserveTag is ResourceAssignment)
                    {
                        text = ((ResourceAssignment)toPreserveTag).GetAssignmentFieldText(this.FindTasks_status.FieldType, (ResourceAssignment)toPreserveTag, View.ItemsType, Global.app.OptionsViewDate.Default, Global.lang);
                    }
                    if (text != string.Empty)
                    {
                        text = ReplaceValue(text);
                    }
                    if (Global.app.mFile.IsFieldCorrect(View.ItemsType, this.FindTasks_status.FieldType, text))
                    {
                        //change now!
                        if (View.ItemsType == ClassType.Task)
                        {
                            ((Task)toPreserveTag).SetField(this.FindTasks_status.FieldType, text, true);
                        }
                        else
                        {
                            ((Resource)toPreserveTag).SetField(this.FindTasks_status.FieldType, text);
                        }
                        RefreshScreen(true);
                        if (!this.FindTasks_FindNext())
                        {
                            if (FindTasks_status.Direction == FindTasks_Status.EDirection.Down)
                            {
                                FindTasks_status.Index = 0;
                            }
                            else
                            {
                                FindTasks_status.Index = FindTasks_status.MaximumIndex;
                            }
                            return -2;//end...
                        }
                        else
                        {
                            return 1;
                        }
                    }
                    else
                    {
                        //-1 not a corret value..
                        return -1;
                    }
                }
                else
                {
                    return 0;
                }
            }
            return 0;
        }

        public virtual int ReplaceAllWith()
        {
            return 0;
        }

        protected virtual int ComputeReplaceAllWith(GridControl.GridControl gridControl = null, bool useTag2 = false)
        {
            if (gridControl != null)
            {
                ArrayList all = new ArrayList();
                foreach (TRow row in gridControl.TRows)
                {
                    if (row.Visible)
                    {
                        object toPreserveTag = row.Tag;
                        if (row.Tag2 != null && useTag2)
                        {
                            toPreserveTag = row.Tag2;
                        }
                        if (!(toPreserveTag is ResourceAssignment) && this.FindTasks_DoesThisTaskMatches(toPreserveTag, View.ItemsType))
                        {
                            string text = String.Empty;
                            if (toPreserveTag is Task)
                            {
                                text = ((Task)toPreserveTag).GetTaskFieldText(this.FindTasks_status.FieldType, Global.app.OptionsViewDate.Default, Global.lang);
                            }
                            else if (toPreserveTag is Resource)
                            {
                                text = ((Resource)toPreserveTag).GetResourceFieldText(this.FindTasks_status.FieldType, Global.app.OptionsViewDate.Default, Global.lang);
                            }
                            else if (toPreserveTag is ResourceAssignment)
                            {
                                text = ((ResourceAssignment)toPreserveTag).GetAssignmentFieldText(this.FindTasks_status.FieldType, (ResourceAssignment)toPreserveTag, View.ItemsType, Global.app.OptionsViewDate.Default, Global.lang);
                            }
                            if (text != string.Empty)
                            {
                                text = ReplaceValue(text);
                            }
                            if (Global.app.mFile.IsFieldCorrect(View.ItemsType, this.FindTasks_status.FieldType, text))
                            {
                                all.Add(row);
                            }
                            else
                            {
                                //-1 not a corret value..we will not do anything
                                return -1;
                            }

                        }
                    }
                }


                foreach (TRow row in all)
                {
                    object toPreserveTag = row.Tag;
                    if (row.Tag2 != null && useTag2)
                    {
                        toPreserveTag = row.Tag2;
                    }

                    string text = String.Empty;
                    if (toPreserveTag is Task)
                    {
                        text = ((Task)toPreserveTag).GetTaskFieldText(this.FindTasks_status.FieldType, Global.app.OptionsViewDate.Default, Global.lang);
                    }
                    else if (toPreserveTag is Resource)
                    {
                        text = ((Resource)toPreserveTag).GetResourceFieldText(this.FindTasks_status.FieldType, Global.app.OptionsViewDate.Default, Global.lang);
                    }
                    else if (toPreserveTag is ResourceAssignment)
                    {
                        text = ((ResourceAssignment)toPreserveTag).GetAssignmentFieldText(this.FindTasks_status.FieldType, (ResourceAssignment)toPreserveTag, View.ItemsType, Global.app.OptionsViewDate.Default, Global.lang);
                    }
                    if (text != string.Empty)
                    {
                        text = ReplaceValue(text);
                    }
                    //change now!
                    if (View.ItemsType == ClassType.Task)
                    {
                        ((Task)toPreserveTag).SetField(this.FindTasks_status.FieldType, text, true);
                    }
                    else
                    {
                        ((Resource)toPreserveTag).SetField(this.FindTasks_status.FieldType, text);

                    }

                }
                RefreshScreen(true);
                return all.Count;
            }
            return 0;
        }
        /// <summary>
        /// Returns the value with the searched text replaced
        /// </summary>
        /// <param name="oldValue"></param>
        private string ReplaceValue(string oldValue)
        {
            string _FindWhat = FindTasks_Status.FindWhat;
            string oldValue2 = oldValue;
            if (!FindTasks_status.MatchCase)
            {
                oldValue2 = oldValue.ToLower();
                _FindWhat = _FindWhat.ToLower();
            }
            switch (FindTasks_status.TestToPerform)
            {
                case FindTasks_Status.ETestToPerform.Contains:
                    int index = oldValue2.IndexOf(_FindWhat);
                    if (index != -1)
                    {
                        return oldValue.Remove(index, FindTasks_Status.FindWhat.Length).Insert(index, FindTasks_Status.ReplaceWith);
                    }
                    break;
                case FindTasks_Status.ETestToPerform.Contains_Not:
                    if (oldValue2.IndexOf(_FindWhat) == -1)
                    {
                        return FindTasks_Status.ReplaceWith;
                    }
                    break;
                case FindTasks_Status.ETestToPerform.Equals:
                    if (oldValue2.Equals(_FindWhat))
                    {
                        return FindTasks_Status.ReplaceWith;
                    }
                    break;
                case FindTasks_Status.ETestToPerform.Equals_Not:
                    if (!oldValue2.Equals(_FindWhat))
                    {
                        return FindTasks_Status.ReplaceWith;
                    }
                    break;
            }
            return oldValue;

        }

        /// <summary>
        /// 
        /// </summary>
        public virtual bool FindTasks_DoesThisTaskMatches(object t, ClassType type)
        {
            string value = string.Empty;
            if (t is Task)
            {
                value = ((Task)t).GetTaskFieldText(this.FindTasks_status.FieldType, Global.app.OptionsViewDate.Default, Global.lang);
            }
            else if (t is Resource)
            {
                value = ((Resource)t).GetResourceFieldText(this.FindTasks_status.FieldType, Global.app.OptionsViewDate.Default, Global.lang);
            }
            else if (t is ResourceAssignment)
            {
                value = ((ResourceAssignment)t).GetAssignmentFieldText(this.FindTasks_status.FieldType, (ResourceAssignment)t, type, Global.app.OptionsViewDate.Default, Global.lang);
            }

            if (value == string.Empty)
            {
                return false;
            }

            string _FindWhat = FindTasks_Status.FindWhat;
            if (!FindTasks_status.MatchCase)
            {
                value = value.ToLower();
                _FindWhat = _FindWhat.ToLower();
            }
            switch (FindTasks_status.TestToPerform)
            {
                case FindTasks_Status.ETestToPerform.Contains:
                    if (value.IndexOf(_FindWhat) != -1)
                    {
                        return true;
                    }
                    break;
                case FindTasks_Status.ETestToPerform.Contains_Not:
                    if (value.IndexOf(_FindWhat) == -1)
                    {
                        return true;
                    }
                    break;
                case FindTasks_Status.ETestToPerform.Equals:
                    if (value.Equals(_FindWhat))
                    {
                        return true;
                    }
                    break;
                case FindTasks_Status.ETestToPerform.Equals_Not:
                    if (!value.Equals(_FindWhat))
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }
    }
}
