/*
 * Holds the print settings for one project view or report and draws the printed header, footer and
 * legend. The constructor copies the file and view, and for views ConstructView sets the option
 * flags by screen type and then copies page, scaling and column values from the view. The scaled
 * size properties and BarLabelsFont turn raw sizes into print sizes through Scale, using AdjustTo
 * or FitToZoom. Header, footer and legend text has its &[...] placeholders replaced by project
 * values or first-task field values in the shared txtTemp boxes, and is then drawn into lazily
 * created images. PrintPage fills the page-number fields, draws those images with optional
 * borders, and hands back the page area left between header and footer.
 */
using System;
using AlveTra.Common;
using AlveTra.PseudoDrawing;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;

namespace AlveTra
{
    /// <summary>
    /// Adjust scales every size by the AdjustTo percentage, Fit scales by the FitToZoom
    /// percentages, and Default leaves sizes unscaled (see Scale).
    /// </summary>
    public enum ScalingType { Adjust = 0, Fit = 1, Default = 2 }
    public enum SettingType { View, Report }
    public class AdvancedPrintSettings
    {
        #region "Public"
        /// <summary>
        /// ConstructView resets the Has* flags by screen type; a Report instance never calls it, so
        /// it keeps these initial values.
        /// </summary>
        public bool HasView = true;
        public AdditionalType ShowAdditionalType;

        public bool PrintBlankPages = true;
        public bool PrintNotes;

        public bool PrintColumns;
        public bool PrintAllColumns;
        public bool PrintLeftColumnOfPagesOnly;
        /// <summary>
        /// Taken from the view in the constructor; UpdateFields uses it to look up task field
        /// titles and uses field index 0 when it is null.
        /// </summary>
        public MPPFile mFile;
        public ViewData ViewData;
        /// <summary>
        /// With Default, Scale returns sizes unchanged; ConstructView only ever picks Adjust or
        /// Fit.
        /// </summary>
        public ScalingType Scaling = ScalingType.Default;
        public SettingType Type;
        public BordersType Borders;
        public PrinterSettings PrinterSettings;

        private PrinterSettings PrinterSettingsClone;
        /// <summary>
        /// PrinterS is a struct, so ConstructView and SetMargins assign Margin on this field
        /// directly rather than through a copy.
        /// </summary>
        public PrinterS Printer;
        public PrinterS PrinterClone;
        /// <summary>
        /// A percentage; Scale computes value * AdjustTo / 100, so 100 leaves sizes unchanged.
        /// </summary>
        public int AdjustTo = 100;
        /// <summary>
        /// Pages wide by pages tall, copied from the view's FitToXPagesWide and FitByYTall.
        /// </summary>
        public Size FitTo = new Size(1, 1);
        public int FirstPageNumber = 1;
        public bool HasPrintButton = false;
        public bool HasPrintPreviewButton = false;

        public bool HasScaling = true;
        public bool HasScalingFitInto = true;
        public bool HasPageNumber = true;
        public bool HasBorder = true;
        public bool HasLegend = true;
        /// <summary>
        /// Unscaled; MeasureTextHeight writes it through the PrintLegendTextHeight setter, and the
        /// getter scales it vertically.
        /// </summary>
        private int _PrintLegendTextHeight = 0;
        /// <summary>
        /// RowsCount, CellWidth and ColumnsCount are outputs of MeasureLegend that describe the
        /// legend grid.
        /// </summary>
        public int RowsCount = 0;
        public int CellWidth = 0;
        /// <summary>
        /// Unscaled vertical gap between legend rows, read through VSpacing.
        /// </summary>
        private int _VSpacing = 6;

        public double PrintLegendWidth = 2.0;
        public LegendType PrintLegend = LegendType.FontAndPattern;
        /// <summary>
        /// Percentages used only in Fit mode: X scales horizontal sizes and Y scales vertical sizes
        /// and the bar label font.
        /// </summary>
        public Point FitToZoom = new Point(100, 100);
        private Font cachedLegendFont;
        public Color BarLabelsColor = Color.Black;
        public Font PrintLegendFont = new Font("Arial", 8);
        /// <summary>
        /// Starting minimums for label width and cell height; MeasureLegend only raises them, so
        /// across calls they keep the largest style name measured so far.
        /// </summary>
        private int _LabelMaxWidth = 95;
        private int _CellHeight = 20;
        public int ColumnsCount = 3;
        public bool HasViewCalendar = false;


        public bool HasNotes = true;
        public bool HasColumns = true;
        public bool HasAllColumns = true;
        public bool PrintTitle = true;
        public bool ShowAdditional = true;
        public int PrintColumnsCount = 3;
        public int PrintMonthsPerPage = 1;
        public bool HasTimescale = true;
        public string TRName = "";
        public TRType TR;
        /// <summary>
        /// TRStart and TRFinish bound an inclusive range; TRCount derives its length from them.
        /// </summary>
        public int TRStart;
        public int TRFinish = 10000;
        public bool HasTR = true;
        private int MAX_HEADER_FOOTER_HEIGHT = 200;

        #endregion
        #region "Members"
        public Graphics Hdr_Graphics;
        public Graphics Ftr_Graphics;
        public Graphics Lgd_Graphics;
        public Image Hdr_Image;
        public Image Ftr_Image;
        public Image Lgd_Image;
        public string Name;
    	private static Graphics _graphicsForMesurement = null;
        #endregion
        #region "Properties"
        /// <summary>
        /// The constructor replaces this with a shallow ArrayList clone of the file's task fields,
        /// so adding or removing entries does not touch the file's list.
        /// </summary>
        public ArrayList CLFields = new ArrayList();

        /// <summary>
        /// Heights reserved for the printed header and footer; PrintStart resets them to 50 when
        /// they do not fit the page.
        /// </summary>
        public int HeaderHeight = 50;
        public int FooterHeight = 50;
        #endregion
        #region "functions"
        public AdvancedPrintSettings() { }
        /// <summary>
        /// Both the view and its file are required because ConstructView, the legend code and the
        /// field substitution all read them.
        /// </summary>
        public AdvancedPrintSettings(SettingType SType, ScreenTypes mSType, ViewData View)
        {
            if (View == null) throw new Exception("AdvancedPrintSettings: View is null");
            if (View.mFile == null) throw new Exception("AdvancedPrintSettings: View.mFile is null");
            this.mFile = View.mFile;
            this.ViewData = View;
            this.Type = SType;
            // Only View settings get a screen-specific setup; Report keeps the field defaults
            // apart from the legend values set below.
            switch (Type)
            {
                case SettingType.View:
                    ConstructView(mSType);
                    break;
                case SettingType.Report:
                    break;
            }
            CLFields = (ArrayList)mFile.TaskFields.Clone();
            BarLabelsColor = ConvertMPP.Color(View.LegendBarLabelsColor);
            // Keeps the Arial 8 default when the view carries no legend font.
            if (View.LegendBarLabelsFont != null)
            {
                PrintLegendFont = ConvertMPP.Font(View.LegendBarLabelsFont);
            }
            PrintLegendWidth = View.LegendWidth;
        }



        /// <summary>
        /// Needs mFile and ViewData set beforehand, which the constructor does before calling it.
        /// </summary>
        public void ConstructView(ScreenTypes mSType)
        {
            HasView = true;
            HasPrintButton = true;
            HasPrintPreviewButton = true;
            HasBorder = true;

            if (mFile == null) throw new Exception("AdvancedPrintSettings.ConstructView: mFile is null");

            // Screen types not listed here keep whatever flag values they already have.
            switch (mSType)
            {
                case ScreenTypes.Resource_Sheet:
                    HasScaling = false;
                    HasScalingFitInto = false;
                    HasPageNumber = false;

                    HasTimescale = false;
                    HasTR = false;
                    HasNotes = true;
                    HasLegend = false;
                    HasView = false;
                    HasViewCalendar = true;

                    PrintLegend = LegendType.Pattern;
                    break;
                case ScreenTypes.Gantt_Chart:
                    HasScaling = true;
                    HasPageNumber = true;

                    HasTimescale = true;
                    HasTR = true;
                    HasNotes = true;
                    HasLegend = true;
                    HasColumns = true;
                    HasAllColumns = true;

                    // Uses the view's own legend type unless it is None, in which case font and
                    // pattern are both shown.
                    PrintLegend = this.ViewData.LegendType != LegendType.None ? this.ViewData.LegendType : LegendType.FontAndPattern;
                    PrintColumnsCount = 3;
                    TRName = "Tasks";
                    break;


                case ScreenTypes.Network_Diagram:
                    HasScaling = true;
                    HasPageNumber = true;

                    HasTimescale = false;
                    HasTR = false;
                    HasNotes = true;
                    HasLegend = true;
                    HasColumns = false;
                    HasAllColumns = false;

                    PrintLegend = ViewData.LegendType != LegendType.None ? ViewData.LegendType : LegendType.Font;
                    break;
                case ScreenTypes.Calendar_View:
                    HasScaling = true;
                    HasScalingFitInto = false;
                    HasPageNumber = true;

                    HasTimescale = true;
                    HasTR = false;
                    HasNotes = false;
                    HasLegend = false;
                    HasColumns = false;
                    HasAllColumns = false;
                    break;
                case ScreenTypes.Task_Usage:
                    HasScaling = true;
                    HasPageNumber = true;

                    HasTimescale = false;
                    HasTR = true;
                    HasNotes = true;
                    HasLegend = false;
                    HasColumns = true;
                    HasAllColumns = false;

                    PrintLegend = LegendType.Pattern;
                    PrintColumnsCount = 1;
                    TRName = "Resources";
                    break;
                case ScreenTypes.Team_Planner:
                    HasScaling = true;
                    HasPageNumber = true;

                    HasTimescale = true;
                    HasTR = false;
                    HasNotes = true;
                    HasLegend = false;
                    HasColumns = true;
                    HasAllColumns = true;
                    PrintBlankPages = true;

                    PrintLegend = LegendType.Pattern;
                    PrintColumnsCount = 3;
                    break;
                case ScreenTypes.Tracking_Gantt_Chart:
                    HasScaling = true;
                    HasPageNumber = true;

                    HasTimescale = false;
                    HasTR = true;
                    HasNotes = true;
                    HasLegend = false;
                    HasColumns = true;
                    HasAllColumns = false;
                    PrintColumnsCount = 1;

                    PrintLegend = LegendType.Pattern;
                    TRName = "Tasks";
                    break;

                case ScreenTypes.Tracking_Task_Usage:
                    HasScaling = true;
                    HasPageNumber = true;

                    HasTimescale = true;
                    HasTR = false;
                    HasNotes = true;
                    HasLegend = false;
                    HasColumns = true;
                    HasAllColumns = true;

                    PrintLegend = LegendType.Pattern;
                    PrintColumnsCount = 3;
                    break;

                case ScreenTypes.Team_Planner2:
                    HasScaling = true;
                    HasPageNumber = true;

                    HasTimescale = true;
                    HasTR = false;
                    HasNotes = true;
                    HasLegend = false;
                    HasColumns = true;
                    HasAllColumns = true;

                    PrintLegend = LegendType.Pattern;
                    PrintColumnsCount = 3;
                    break;
                case ScreenTypes.Effort_View:
                    HasScaling = false;
                    HasPageNumber = true;

                    HasTimescale = true;
                    HasTR = false;
                    HasNotes = false;
                    HasLegend = false;
                    HasColumns = false;
                    HasAllColumns = false;

                    PrintLegend = LegendType.Pattern;
                    PrintColumnsCount = 3;
                    break;
            }

            // Runs after the switch, so the view values copied below replace what the switch set
            // for PrintColumnsCount and PrintBlankPages.
            ViewName = this.ViewData.Name;
            PrinterSettings ps = new PrinterSettings();
            // Both the Printer struct and the new PrinterSettings start with equal 60-unit margins
            // on every side.
            Printer.Margin = new Margins(60, 60, 60, 60);
            ps.DefaultPageSettings.Margins = new Margins(60, 60, 60, 60);
            ps.DefaultPageSettings.Landscape = ViewData.IsLandscape;
            PrinterSettings = ps;

            AdjustTo = ViewData.AdjustTo;
            // A view is treated either as scaled to a percentage or as fitted to pages; Default is
            // never chosen here.
            Scaling = ViewData.IsScaledToAdjust ? ScalingType.Adjust : ScalingType.Fit;
            this.FitTo = new Size(ViewData.FitToXPagesWide, ViewData.FitByYTall);
            Borders = ViewData.BordersAroundEveryPage ? BordersType.AllPages : BordersType.SinglePage;
            PrintColumnsCount = ViewData.PrintFirstXColumns;
            PrintColumns = ViewData.PrintFirstColumns;
            PrintAllColumns = ViewData.PrintAllSheetColumns;
            PrintBlankPages = ViewData.PrintBlankPages;
            PrintNotes = ViewData.PrintNotes;
        }
        /// <summary>
        /// View instances take the name captured by ConstructView; Report instances take the
        /// localized text stored under kFRMReports.
        /// </summary>
        public void SetName()
        {
            if (Type == SettingType.View)
            {
                Name = ViewName;
            }
            else
            {
                Name = mFile.Lang.HPVDictionary["kFRMReports"].ToString();
            }
        }
        /// <summary>
        /// Each size property stores a raw value and returns it scaled on read; horizontal sizes
        /// use FitToZoom.X and vertical ones (this, BarHeight, CellHeight, PrintLegendTextHeight)
        /// use FitToZoom.Y in Fit mode.
        /// </summary>
        public int VSpacing
        {
            get { return Scale(_VSpacing, false); }
        }
        public int HSpacing
        {
            get { return Scale(_HSpacing); }
        }
        public int BarWidth
        {
            // The backing field is static, so setting BarWidth or BarHeight on one instance
            // changes the value every instance reads.
            get { return Scale(_BarWidth); }
            set { _BarWidth = value; }
        }
        public int BarHeight
        {
            get { return Scale(_BarHeight, false); }
            set { _BarHeight = value; }
        }
        public int InnerCellSpacing
        {
            get { return Scale(_InnerCellSpacing); }
        }
        public int LabelMaxWidth
        {
            get { return Scale(_LabelMaxWidth); }
            set { _LabelMaxWidth = value; }
        }
        public int CellHeight
        {
            get { return Scale(_CellHeight, false); }
            set { _CellHeight = value; }
        }
        public int PrintLegendTextHeight
        {
            get { return Scale(_PrintLegendTextHeight, false); }
            set { _PrintLegendTextHeight = value; }
        }

        /// <summary>
        /// Builds a new font on each read in Adjust or Fit mode; for example, the 8-point default
        /// at AdjustTo 150 gives 8 * 150 / 100 = 12 points. The setter replaces PrintLegendFont
        /// itself.
        /// </summary>
        public Font BarLabelsFont
        {
            get
            {
                float FontSize;
                switch (Scaling)
                {
                    case ScalingType.Adjust:
                        FontSize = PrintLegendFont.Size;
                        FontSize = FontSize * AdjustTo / 100;
                        return new Font(PrintLegendFont.FontFamily, FontSize, PrintLegendFont.Style);

                    case ScalingType.Fit:
                        FontSize = PrintLegendFont.Size;
                        FontSize = FontSize * FitToZoom.Y / 100;
                        return new Font(PrintLegendFont.FontFamily, FontSize, PrintLegendFont.Style);

                    default:
                        return PrintLegendFont;
                }
            }
            set { PrintLegendFont = value; }
        }
        private int Scale(int value)
        {
            return Scale(value, true);
        }
        /// <summary>
        /// Integer arithmetic truncates: in Adjust mode at 75%, a width of 95 gives 95 * 75 / 100 =
        /// 7125 / 100 = 71.
        /// </summary>
        private int Scale(int value, bool isHorizontal)
        {
            switch (Scaling)
            {
                case ScalingType.Adjust:
                    return value * AdjustTo / 100;

                case ScalingType.Fit:
                    if (isHorizontal) return value * FitToZoom.X / 100;
                    return value * FitToZoom.Y / 100;

                default:
                    return value;
            }
        }


        /// <summary>
        /// Returns the legend height for a page width, measuring it through MeasureLegend when the
        /// inputs differ from the stored cached* values and otherwise returning cachedLegendHeight.
        /// </summary>
        public int GetLegendHeight(float PageWidth, float PageHeight = 0, ScreenTypes screen = (ScreenTypes)(-1))
        {
            // If any of the three legend texts is missing, all three are replaced with defaults:
            // empty center and right, and a left block holding the project title and date
            // placeholders. The legend width and label color are reset at the same time.
            if (ViewData.Legend_RTF_Center == null || ViewData.Legend_RTF_Right == null || ViewData.Legend_RTF_Left == null)
            {
                ViewData.Legend_RTF_Center = "";
                ViewData.Legend_RTF_Right = "";
                ViewData.Legend_RTF_Left = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1033{\\fonttbl{\\f0\\fswiss\\fprq2\\fcharset0 Arial;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs16 Project: &[Project Title]\\par\r\nDate: &[Date]\\par\r\n}\r\n";
                PrintLegendWidth = 2;
                BarLabelsColor = Color.Black;
            }
            // The cache key covers the legend width, page width, scaling values, bar label font
            // and all three legend texts.
            if (cachedLegendWidth != PrintLegendWidth ||
                cachedPageWidth != PageWidth ||
                cachedPageAdjust != AdjustTo ||
                cachedPageFit != FitTo ||
                !cachedLegendFont.Equals(BarLabelsFont) ||
                !cachedLeftRTFText.Equals(ViewData.Legend_RTF_Left) ||
                !cachedCenterRTFText.Equals(ViewData.Legend_RTF_Center) ||
                !cachedRightRTFText.Equals(ViewData.Legend_RTF_Right))
            {
                cachedLegendHeight = MeasureLegend(ViewData, PageWidth, PageHeight, screen);
                return cachedLegendHeight;
            }
            else
                return cachedLegendHeight;
        }
        private double cachedLegendWidth = -1;
        private string cachedLeftRTFText = "";
        private string cachedRightRTFText = "";
        private string cachedCenterRTFText = "";
        private int cachedPageWidth = -1;
        private int cachedPageAdjust = 100;
        private Size cachedPageFit = new Size(1, 1);
        private int cachedLegendHeight = 100;

        /// <summary>
        /// Legend width is multiplied by 96 and, in Adjust mode only, by the AdjustTo percentage:
        /// the default 2.0 gives 192, or 96 at AdjustTo 50.
        /// </summary>
        public int LegendWidthInPixels
        {
            get
            {
                switch (Scaling)
                {
                    case ScalingType.Adjust:
                        return (int)(PrintLegendWidth * 96 * AdjustTo / 100);
                    default:
                        return (int)(PrintLegendWidth * 96);
                }
            }
        }
        /// <summary>
        /// The range is inclusive, so the defaults 0 and 10000 give 10001.
        /// </summary>
        public int TRCount
        {
            get { return TRFinish - TRStart + 1; }
        }

        /// <summary>
        /// PrintPage sets both values before drawing the header and footer, so &amp;[Page] and
        /// &amp;[Pages] pick up the current numbers.
        /// </summary>
        public int Total_Pages { get; set; }
        public int Current_Page { get; set; }



        public PrinterSettings GetPrinterSettings()
        {
            return PrinterSettings;
        }
        /// <summary>
        /// When g is null, draws into a header or footer image that is created on the first call
        /// and reused afterwards, so its size comes from the first call's width and height.
        /// </summary>
        public void DrawHF(Graphics g, MPPFile file, string _left, string _center, string _right, int _width, int _height, bool IsHeader)
        {
            int _textHeight = 500;
            if (g == null)
            {
                if (IsHeader)
                {
                    if (Hdr_Image == null) Hdr_Image = new Bitmap(_width, _height);
                    if (Hdr_Image != null)
                    {
                        if (Hdr_Graphics == null) Hdr_Graphics = AlveTra.PseudoDrawing.Measurement.Graphics.FromImage(Hdr_Image);
                        g = Hdr_Graphics;
                    }
                }
                else
                {
                    if (Ftr_Image == null) Ftr_Image = new Bitmap(_width, _height);
                    if (Ftr_Image != null)
                    {
                        if (Ftr_Graphics == null) Ftr_Graphics = AlveTra.PseudoDrawing.Measurement.Graphics.FromImage(Ftr_Image);
                        g = Ftr_Graphics;
                    }
                }
            }
            if (g == null) return;

            if (_left == "" && _center == "" && _right == "") return;
            g.Clear(Color.White);
            // Text that is not valid RTF leaves that section empty instead of failing the whole
            // draw.
            try { txtTempLeft.Rtf = _left; }
            catch { txtTempLeft.Rtf = ""; }
            try { txtTempCenter.Rtf = _center; }
            catch { txtTempCenter.Rtf = ""; }
            try { txtTempRight.Rtf = _right; }
            catch { txtTempRight.Rtf = ""; }
            UpdateFields(txtTempLeft, file);
            UpdateFields(txtTempCenter, file);
            UpdateFields(txtTempRight, file);
            // All three sections are drawn from the same origin across the full width and differ
            // only in alignment; the drawing height passed is the fixed 500 set above, not
            // _height.
            FormatRangeOnGraphics(g, txtTempLeft, _width, _textHeight, false);
            FormatRangeOnGraphics(g, txtTempCenter, _width, _textHeight, false);
            FormatRangeOnGraphics(g, txtTempRight, _width, _textHeight, false);
        }
        /// <summary>
        /// Reduces the usable height by the header and footer. For example, with a height of 1000,
        /// a header of 600 and a footer of 500, neither is too tall alone but together they are
        /// 1100, so both become 50 and the height left is 900.
        /// </summary>
        public void PrintStart(ref SizeF usefullPageSize)
        {
            if (HeaderHeight >= usefullPageSize.Height) HeaderHeight = 50;
            if (FooterHeight >= usefullPageSize.Height) FooterHeight = 50;
            if (HeaderHeight + FooterHeight >= usefullPageSize.Height)
            {
                HeaderHeight = 50;
                FooterHeight = 50;
            }
            usefullPageSize.Height -= HeaderHeight + FooterHeight;
        }

        private int FormatRangeOnGraphics(Graphics g, RichTextBox _txt, int _width, int _height, bool MeasureOnly)
        {
            return FormatRangeOnGraphics(g, _txt, _width, _height, 0, MeasureOnly);
        }
        /// <summary>
        /// Draws the box's plain Text, not its RTF formatting, in PrintLegendFont, and returns the
        /// measured text height capped at _height.
        /// </summary>
        private int FormatRangeOnGraphics(Graphics g, RichTextBox _txt, int _width, int _height, int _textHeight, bool MeasureOnly)
        {
            int Res = 0;
            StringFormat format = new StringFormat();
            // Alignment follows which shared box is passed: center box centered, right box
            // far-aligned, anything else near-aligned.
            format.Alignment = _txt == txtTempCenter ? StringAlignment.Center : _txt == txtTempRight ? StringAlignment.Far : StringAlignment.Near;
            Res = Math.Min(_height, (int)Math.Ceiling(g.MeasureString(_txt.Text, PrintLegendFont, _width, format).Height));
            if (!MeasureOnly)
                g.DrawString(_txt.Text, PrintLegendFont, Brushes.Black, new RectangleF(0, 0, _width, _height), format);
            return Res;
        }
        /// <summary>
        /// Two passes. The first replaces the known general keys with project values; the second
        /// treats each remaining &amp;[Title] as a task column title and substitutes that field's
        /// text from the first task, or empty text when there are no tasks.
        /// </summary>
        private void UpdateFields(RichTextBox _txt, MPPFile file)
        {
            string key = "";
            MPPFile f = file;
            for (int i = 0; i < _GeneralKeys.Length; i++)
            {
                // Because the key includes the &[ ] brackets, the "Date" key does not match inside
                // "&[Start Date]".
                key = "&[" + _GeneralKeys[i] + "]";
                if (_txt.Rtf.IndexOf(key) >= 0)
                {
                    switch (_GeneralKeys[i])
                    {
                        case "Company": _txt.Rtf = _txt.Rtf.Replace(key, f.ProjectHeader.Company); break;
                        case "Manager": _txt.Rtf = _txt.Rtf.Replace(key, f.ProjectHeader.Manager); break;
                        case "Start Date": _txt.Rtf = _txt.Rtf.Replace(key, f.ProjectHeader.StartDate.ToString("d")); break;
                        case "Finish Date": _txt.Rtf = _txt.Rtf.Replace(key, f.ProjectHeader.FinishDate.ToString("d")); break;
                        case "Current Date": _txt.Rtf = _txt.Rtf.Replace(key, DateTime.Now.ToString("d")); break;
                        case "Status Date": _txt.Rtf = _txt.Rtf.Replace(key, f.ProjectHeader.DateStatus.ToString("d")); break;
                        case "View": _txt.Rtf = _txt.Rtf.Replace(key, ViewName); break;
                        case "Report": _txt.Rtf = _txt.Rtf.Replace(key, ReportName); break;
                        case "Filter": _txt.Rtf = _txt.Rtf.Replace(key, f.ActiveViewData != null ? f.ActiveViewData.Filter.Name : "ActiveViewData is null"); break;
                        case "Group name": _txt.Rtf = _txt.Rtf.Replace(key, f.ActiveViewData != null ? f.ActiveViewData.Group.Name : "ActiveViewData is null"); break;
                        case "File":
                            try { _txt.Rtf = _txt.Rtf.Replace(key, Global.GetName(f.mFileName)); }
                            catch { _txt.Rtf = _txt.Rtf.Replace(key, "File name not available"); }
                            break;
                        case "File Name and Path":
                            // Backslashes and braces in the path are escaped because the value is
                            // inserted into RTF source, where those characters are control syntax.
                            try { _txt.Rtf = _txt.Rtf.Replace(key, Global.GetFullName(f.mFileName).Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}")); }
                            catch { _txt.Rtf = _txt.Rtf.Replace(key, "File path not available"); }
                            break;
                        case "Saved Date":
                            try { _txt.Rtf = _txt.Rtf.Replace(key, Global.GetLastSavedDate(f.mFileName)); }
                            catch { _txt.Rtf = _txt.Rtf.Replace(key, "File save date not available"); }
                            break;
                        case "Date":
                            MPPDate d = new MPPDate(f, DateTime.Now);
                            _txt.Rtf = _txt.Rtf.Replace(key, d.ToString());
                            break;
                        case "Time": _txt.Rtf = _txt.Rtf.Replace(key, DateTime.Now.ToString("hh:mm:ss")); break;
                        case "Subject": _txt.Rtf = _txt.Rtf.Replace(key, f.ProjectHeader.Subject); break;
                        case "Author": _txt.Rtf = _txt.Rtf.Replace(key, f.ProjectHeader.Author); break;
                        case "Keyword": _txt.Rtf = _txt.Rtf.Replace(key, f.ProjectHeader.Keywords); break;
                        case "Page": _txt.Rtf = _txt.Rtf.Replace(key, Current_Page.ToString()); break;
                        case "Pages": _txt.Rtf = _txt.Rtf.Replace(key, Total_Pages.ToString()); break;
                        case "Project Title": _txt.Rtf = _txt.Rtf.Replace(key, f.ProjectHeader.ProjectTab); break;
                        case "AsOf": _txt.Rtf = _txt.Rtf.Replace(key, f.Lang.HPVDictionary["kReports_AsOf"].ToString()); break;
                    }
                }
            }

            // Titles that GetFieldIDByTitle does not resolve (negative index) are left in the
            // text, and the search moves past their closing bracket.
            int Pos1 = _txt.Rtf.IndexOf("&[");
            int Pos2 = 0;
            int FieldIndex = -1;
            string FieldString = "";
            Task FirstTask = (f.AllTasks.Count > 0) ? (Task)f.AllTasks[0] : null;
            while (Pos1 >= 0)
            {
                Pos2 = _txt.Rtf.IndexOf("]", Pos1);
                if (Pos2 >= 0)
                {
                    key = _txt.Rtf.Substring(Pos1 + 2, Pos2 - Pos1 - 2);
                    FieldIndex = (mFile == null) ? 0 : mFile.Column_Titles.GetFieldIDByTitle(ClassType.Task, key);
                    if (FieldIndex >= 0)
                    {
                        FieldString = (FirstTask != null) ? FirstTask.GetTaskFieldText(FieldIndex, mFile.OptionsViewDate.Default, mFile.Lang) : "";
                        _txt.Rtf = _txt.Rtf.Replace("&[" + key + "]", FieldString);
                        // After a replacement, the search resumes just past the inserted text,
                        // clamped to the last index of the RTF, so text that was inserted is not
                        // scanned again from its start.
                        Pos2 = ((Pos1 + FieldString.Length + 1) < _txt.Rtf.Length) ? Pos1 + FieldString.Length + 1 : _txt.Rtf.Length - 1;
                    }
                    Pos2 = _txt.Rtf.IndexOf("&[", Pos2);
                }


                Pos1 = Pos2;
            }
        }
        /// <summary>
        /// Same substitution as the RichTextBox version but on plain text. Here "File" and "File
        /// Name and Path" both insert mFileName unchanged, and "Saved Date" always gets the
        /// not-available text.
        /// </summary>
        public string UpdateFields(string _txt, MPPFile file)
        {
            // Puts adjacent fields on separate lines, for example "&[Page]&[Pages]" becomes
            // "&[Page]\n&[Pages]", then trims whitespace and newlines from both ends.
            _txt = _txt.Replace("]&[", "]\n&[").Trim().Trim(new char[] { '\n' });
            string key = "";
            MPPFile f = file;
            for (int i = 0; i < _GeneralKeys.Length; i++)
            {
                key = "&[" + _GeneralKeys[i] + "]";
                if (_txt.IndexOf(key) >= 0)
                {
                    switch (_GeneralKeys[i])
                    {
                        case "Company": _txt = _txt.Replace(key, f.ProjectHeader.Company); break;
                        case "Manager": _txt = _txt.Replace(key, f.ProjectHeader.Manager); break;
                        case "Start Date": _txt = _txt.Replace(key, f.ProjectHeader.StartDate.ToString("d")); break;
                        case "Finish Date": _txt = _txt.Replace(key, f.ProjectHeader.FinishDate.ToString("d")); break;
                        case "Current Date": _txt = _txt.Replace(key, DateTime.Now.ToString("d")); break;
                        case "Status Date": _txt = _txt.Replace(key, f.ProjectHeader.DateStatus.ToString("d")); break;
                        case "View": _txt = _txt.Replace(key, ViewName); break;
                        case "Report": _txt = _txt.Replace(key, ReportName); break;
                        case "Filter": _txt = _txt.Replace(key, f.ActiveViewData != null ? f.ActiveViewData.Filter.Name : "ActiveViewData is null"); break;
                        case "Group name": _txt = _txt.Replace(key, f.ActiveViewData != null ? f.ActiveViewData.Group.Name : "ActiveViewData is null"); break;
                        case "File":
                            try { _txt = _txt.Replace(key, f.mFileName); }
                            catch { _txt = _txt.Replace(key, "File name not available"); }
                            break;
                        case "File Name and Path":
                            try { _txt = _txt.Replace(key, f.mFileName); }
                            catch { _txt = _txt.Replace(key, "File path not available"); }
                            break;
                        case "Saved Date":
                            _txt = _txt.Replace(key, "File save date not available");
                            break;
                        case "Date":
                            MPPDate d = new MPPDate(f, DateTime.Now);
                            _txt = _txt.Replace(key, d.ToString());
                            break;
                        case "Time": _txt = _txt.Replace(key, DateTime.Now.ToString("hh:mm:ss")); break;
                        case "Subject": _txt = _txt.Replace(key, f.ProjectHeader.Subject); break;
                        case "Author": _txt = _txt.Replace(key, f.ProjectHeader.Author); break;
                        case "Keyword": _txt = _txt.Replace(key, f.ProjectHeader.Keywords); break;
                        case "Page": _txt = _txt.Replace(key, Current_Page.ToString()); break;
                        case "Pages": _txt = _txt.Replace(key, Total_Pages.ToString()); break;
                        case "Project Title": _txt = _txt.Replace(key, f.ProjectHeader.ProjectTab); break;
                        case "AsOf": _txt = _txt.Replace(key, f.Lang.HPVDictionary["kReports_AsOf"].ToString()); break;
                    }
                }
            }

            int Pos1 = _txt.IndexOf("&[");
            int Pos2 = 0;
            int FieldIndex = -1;
            string FieldString = "";
            Task FirstTask = (f.AllTasks.Count > 0) ? (Task)f.AllTasks[0] : null;
            while (Pos1 >= 0)
            {
                FieldString = "";
                Pos2 = _txt.IndexOf("]", Pos1);
                if (Pos2 >= 0)
                {
                    key = _txt.Substring(Pos1 + 2, Pos2 - Pos1 - 2);
                    FieldIndex = (mFile == null) ? 0 : mFile.Column_Titles.GetFieldIDByTitle(ClassType.Task, key);
                    if (FieldIndex >= 0)
                    {
                        FieldString = FirstTask != null ? FirstTask.GetTaskFieldText(FieldIndex, mFile.OptionsViewDate.Default, mFile.Lang) : "";
                        _txt = _txt.Replace("&[" + key + "]", FieldString);
                    }
                }

                // Moves at least one character past Pos1. For example, with "&[Foo] x" and no
                // column titled Foo, FieldString is empty, the search restarts at index 1, finds
                // no further "&[" and stops, leaving the placeholder in place.
                int searchFrom = Pos1 + Math.Max(FieldString.Length, 1);
                Pos2 = searchFrom < _txt.Length ? _txt.IndexOf("&[", searchFrom) : -1;

                Pos1 = Pos2;

            }

            return _txt;
        }

        /// <summary>
        /// The result is the tallest of the three sections as measured by MeasureRTF; the initial
        /// zero is overwritten by the first measurement.
        /// </summary>
        public void MeasureHF(string _left, string _center, string _right, ref int _height)
        {
            _height = 0;
            _height = MeasureRTF(_left);
            _height = Math.Max(_height, MeasureRTF(_center));
            _height = Math.Max(_height, MeasureRTF(_right));
        }

        /// <summary>
        /// Static and shared by every instance; created lazily from the measurement graphics on
        /// first read unless a caller has already assigned one.
        /// </summary>
        public static Graphics GraphicsForMeasurement { 
            get
            { 
                if (_graphicsForMesurement == null) _graphicsForMesurement = AlveTra.PseudoDrawing.Measurement.Graphics;
                return _graphicsForMesurement;
            }
            set { _graphicsForMesurement = value; }
        }

        protected int h = 0;

        /// <summary>
        /// Converts the RTF to plain text and measures it in a fixed 15-point Helvetica font,
        /// ignoring the RTF's own fonts, then truncates the height to an int.
        /// </summary>
        protected int MeasureRTF(string _rtf)
        {
            h = 0;
           
            SizeF s = GraphicsForMeasurement.MeasureString(MPPFile.RtfToText(_rtf), new Font("Helvetica", 15)); 
            h = (int)s.Height;
            return h;
        }

        /// <summary>
        /// Static, so these raw bar and spacing sizes are shared by every instance; MeasureLegend's
        /// Gantt branch overwrites the bar sizes through their setters.
        /// </summary>
        private static int _BarWidth = 95;
        private static int _BarHeight = 20;
        private static int _InnerCellSpacing = 5;
        private static int _HSpacing = 15;
        private int RTFTextHeight(ViewData view, string RTFText)
        {
            RichTextBox rchText = new RichTextBox();
            rchText.Height = 500;
            rchText.Width = 500;
            try
            {
                rchText.Rtf = RTFText;
            }
            catch
            {
                rchText.Rtf = "";
            }
            UpdateFields(rchText, view.mFile);

            rchText.AppendText("\n.");
            return 30;
        }
        /// <summary>
        /// Keeps the tallest of the left, center and right results as the raw legend text height
        /// and returns it.
        /// </summary>
        public int MeasureTextHeight(ViewData view)
        {
            int w = RTFTextHeight(view, view.Legend_RTF_Left);
            int x = RTFTextHeight(view, view.Legend_RTF_Center);
            int y = RTFTextHeight(view, view.Legend_RTF_Right);
            return PrintLegendTextHeight = Math.Max(w, Math.Max(x, y));
        }



        /// <summary>
        /// Lays out the bar style legend as a grid and returns its height, at least the legend text
        /// height. On a Gantt chart whose legend would not fit in the page height it switches to a
        /// fixed compact layout.
        /// </summary>
        private int MeasureLegend(ViewData view, float _width, float boundsHeight = 0, ScreenTypes screen = (ScreenTypes)(-1))
        {

            int _distanceFromLastRow = 100;
            int _height = 0;
            MeasureTextHeight(view);
            _height = Math.Max(_height, PrintLegendTextHeight);
            int _stylesCount = 0;


            // Only named styles count, and names beginning with '*' are skipped; each counted name
            // can widen the label column and raise the cell height.
            foreach (BarStyleGanttChart st in view.BarStyles)
            {
                if ((st.Style_Name != "") && (st.Style_Name[0] != '*'))
                {
                    _stylesCount++;
                    Size size = TextRenderer.MeasureText(AlveTra.PseudoDrawing.Measurement.Graphics, st.Style_Name, BarLabelsFont);
                    _CellHeight = Math.Max(_CellHeight, size.Height);
                    _LabelMaxWidth = Math.Max(_LabelMaxWidth, size.Width);
                }
            }



            // Adds columns while one more still fits beside the legend text. With default sizes
            // and no scaling, CellWidth is 95 + 5 + 95 = 195 and the step is 210; on a 1000-wide
            // page the limit is 1000 - 192 - 5 = 803, and 4 * 210 = 840 stops the loop at 3
            // columns.
            ColumnsCount = 1;
            CellWidth = LabelMaxWidth + InnerCellSpacing + BarWidth;
            while (((ColumnsCount + 1) * (CellWidth + HSpacing)) < (_width - LegendWidthInPixels - 5))
            {
                ColumnsCount++;
            }


            int _legendHeight = 0;
            // Ceiling division: 7 styles in 3 columns give 2 full rows plus 1, so 3 rows; at
            // default sizes the height is 3 * 20 + 2 * 6 + 20 = 92.
            RowsCount = (_stylesCount / ColumnsCount) + ((_stylesCount % ColumnsCount) > 0 ? 1 : 0);
            _legendHeight = (RowsCount * CellHeight) + ((RowsCount - 1) * VSpacing) + 20;
            _height = Math.Max(_height, _legendHeight);

            // The compact layout sets a 7 by 3 grid with rows of 100 / 7 + 2 = 16, bars 16 / 3 = 5
            // high and _width / 25 wide (40 on a 1000-wide page), and a legend width of 1. It
            // returns the fixed 100.
            if (screen == ScreenTypes.Gantt_Chart && boundsHeight > 0 && _height > (boundsHeight - _distanceFromLastRow))
            {

                RowsCount = 7;
                ColumnsCount = 3;
                int rowHeight = (_distanceFromLastRow / RowsCount) + 2;
                BarHeight = (rowHeight / 3);
                BarWidth = (int)(_width / 25);
                CellHeight = rowHeight;
                PrintLegendWidth = 1;
                return _distanceFromLastRow;
            }
            else
                return _height;
        }


        /// <summary>
        /// Loads and substitutes the three shared boxes without drawing, for callers that read the
        /// resolved text from txtTempLeft, txtTempCenter and txtTempRight.
        /// </summary>
        public void UpdateFields(MPPFile file, string _left, string _center, string _right)
        {
            try { txtTempLeft.Rtf = _left; }
            catch { txtTempLeft.Rtf = ""; }
            try { txtTempCenter.Rtf = _center; }
            catch { txtTempCenter.Rtf = ""; }
            try { txtTempRight.Rtf = _right; }
            catch { txtTempRight.Rtf = ""; }
            UpdateFields(txtTempLeft, file);
            UpdateFields(txtTempCenter, file);
            UpdateFields(txtTempRight, file);
        }
        /// <summary>
        /// Unlike DrawHF, when g is null this creates a new legend image and graphics on every
        /// call, replacing Lgd_Image and Lgd_Graphics.
        /// </summary>
        public void DrawLegend(Graphics g, MPPFile file, string _left, string _center, string _right, int _width, int _height)
        {
            try { txtTempLeft.Rtf = _left; }
            catch { txtTempLeft.Rtf = ""; }
            try { txtTempCenter.Rtf = _center; }
            catch { txtTempCenter.Rtf = ""; }
            try { txtTempRight.Rtf = _right; }
            catch { txtTempRight.Rtf = ""; }
            UpdateFields(txtTempLeft, file);
            UpdateFields(txtTempCenter, file);
            UpdateFields(txtTempRight, file);

            if (g == null) g = Lgd_Graphics = AlveTra.PseudoDrawing.Measurement.Graphics.FromImage(Lgd_Image = new Bitmap(_width, _height));
            if (g == null) return;

            // The empty check tests the original arguments, so the shared boxes have already been
            // updated before an early return.
            if (_left == "" && _center == "" && _right == "") return;
            g.Clear(Color.White);

            FormatRangeOnGraphics(g, txtTempLeft, _width, _height, PrintLegendTextHeight, false);
            FormatRangeOnGraphics(g, txtTempCenter, _width, _height, PrintLegendTextHeight, false);
            FormatRangeOnGraphics(g, txtTempRight, _width, _height, PrintLegendTextHeight, false);

        }

        /// <summary>
        /// Stores separate clones in the printer settings and the Printer struct, so later changes
        /// to m do not reach either one.
        /// </summary>
        public void SetMargins(Margins m)
        {
            PrinterSettings.DefaultPageSettings.Margins = (Margins)m.Clone();
            Printer.Margin = (Margins)m.Clone();
        }
        /// <summary>
        /// Returns a clone, so callers can change the result without altering the stored page
        /// margins.
        /// </summary>
        public Margins GetMargins()
        {
            return (Margins)PrinterSettings.DefaultPageSettings.Margins.Clone();
        }

        public string ViewName = "";
        public string ReportName = "";

        /// <summary>
        /// Display labels whose positions match the first 21 entries of _GeneralKeys; AsOf has no
        /// label here.
        /// </summary>
        public string[] _GeneralValues = new string[]
                {
                    "Page Number",
                    "Total Page Count",
                    "Project Title",
                    "Company Name",
                    "Manager Name",
                    "Project Start Date",
                    "Project Finish Date",
                    "Project Current Date",
                    "Project Status Date",
                    "View Name",
                    "Report Name",
                    "Filter Name",
                    "Group Name",
                    "File Name",
                    "File Name and Path",
                    "Last Saved Date",
                    "System Date",
                    "System Time",
                    "Subject",
                    "Author",
                    "Keyword"
                };
        /// <summary>
        /// Placeholder names recognised by both UpdateFields overloads, each written in text as
        /// &amp;[Name] and matched case-sensitively.
        /// </summary>
        public string[] _GeneralKeys = new string[]
                {
                    "Page",
                    "Pages",
                    "Project Title",
                    "Company",
                    "Manager",
                    "Start Date",
                    "Finish Date",
                    "Current Date",
                    "Status Date",
                    "View",
                    "Report",
                    "Filter",
                    "Group name",
                    "File",
                    "File Name and Path",
                    "Saved Date",
                    "Date",
                    "Time",
                    "Subject",
                    "Author",
                    "Keyword",
                    "AsOf"
                };
        /// <summary>
        /// Page numbers are set before the header and footer are drawn so their page fields resolve
        /// for this page; on return, e is replaced with arguments whose bounds cover only the area
        /// between header and footer.
        /// </summary>
        public void PrintPage(ref PrintPageEventArgs e, IPrintable doc, int index)
        {
            e.Graphics.SetClip(e.PageBounds);
            Current_Page = FirstPageNumber + index;
            Total_Pages = doc.NumberOfPages;
            DrawHF(null, mFile, ViewData.Header_RTF_Left, ViewData.Header_RTF_Center, ViewData.Header_RTF_Right, (int)e.MarginBounds.Width, HeaderHeight, true);
            DrawHF(null, mFile, ViewData.Footer_RTF_Left, ViewData.Footer_RTF_Center, ViewData.Footer_RTF_Right, (int)e.MarginBounds.Width, FooterHeight, false);

            if (Borders == BordersType.AllPages)
                e.Graphics.DrawRectangle(Pens.Silver, e.MarginBounds);
            if (HeaderHeight > 0)
            {
                if (Hdr_Image != null)
                {
                    // Header images are drawn one unit below the margin top, and footer images one
                    // unit below the top of the footer band.
                    e.Graphics.DrawImage(Hdr_Image, e.MarginBounds.Left, e.MarginBounds.Top + 1);
                }
                if (Borders == BordersType.AllPages)
                    e.Graphics.DrawRectangle(Pens.Silver, e.MarginBounds.Left, e.MarginBounds.Top, e.MarginBounds.Width, HeaderHeight);
            }
            if (FooterHeight > 0)
            {
                if (Ftr_Image != null)
                {
                    e.Graphics.DrawImage(Ftr_Image, e.MarginBounds.Left, e.MarginBounds.Bottom - FooterHeight + 1);
                }
                if (Borders == BordersType.AllPages)
                    e.Graphics.DrawRectangle(Pens.Silver, e.MarginBounds.Left, e.MarginBounds.Bottom - FooterHeight, e.MarginBounds.Width, FooterHeight);
            }
            // For example, a margin area with top 60 and height 1000, with header and footer of 50
            // each, leaves a body with top 110 and height 900.
            e = new PrintPageEventArgs(e.Graphics, new RectangleF(e.MarginBounds.Left, e.MarginBounds.Top + HeaderHeight, e.MarginBounds.Width, e.MarginBounds.Height - HeaderHeight - FooterHeight), e.PageBounds, e.PageSettings, e.LegendType);
        }

        /// <summary>
        /// Shared scratch boxes reused by DrawHF, DrawLegend and UpdateFields; each call overwrites
        /// their content, and FormatRangeOnGraphics chooses alignment by which box it is given.
        /// </summary>
        public RichTextBox txtTempLeft = new RichTextBox();
        public RichTextBox txtTempCenter = new RichTextBox();
        public RichTextBox txtTempRight = new RichTextBox();

        #endregion


        public struct PrinterS : IDisposable
        {
            private IntPtr _Settings;
            public IntPtr Settings
            {
                get { return this._Settings; }
                // Assigning zero releases any held pointer and clears it. A non-zero value is
                // stored only when none is held; otherwise it is ignored.
                set
                {
                    if (value == IntPtr.Zero)
                    {
                        if (this._Settings != value)
                        {
                            this.FreeSettingsMemory();
                        }
                        this._Settings = value;
                    }
                    else if (this._Settings == IntPtr.Zero)
                    {
                        this._Settings = value;
                    }
                }
            }
            private string _Name;
            public void FreeSettingsMemory()
            {
            }
            public Margins Margin;
            public string Name
            {
                get { return this._Name; }
                // Changing the name releases the held settings pointer, and assigning the same
                // name keeps it.
                set
                {
                    if (this._Name != value) this.Settings = IntPtr.Zero;
                    this._Name = value;
                }
            }
            public void Dispose()
            {
                Settings = IntPtr.Zero;
            }
        }

    }
}
