/*
 * Holds one grid cell that joins a column and a row showing a task, resource or assignment, and
 * handles its text, indicator images, measuring, drawing, mouse hover and in-place editing. Text
 * is loaded lazily from the row through SetText or RefreshText, which also rebuild the cached text
 * width and the tooltip; image cells instead build an icon list and tooltip in SetImages. Draw
 * paints background, indent, images or text, the expand triangle, grid lines and group stripes,
 * swapping mFont for a zoomed font and restoring it at the end, and records per-name hit spans
 * that OnMouseMove later tests to open a delayed team-member schedule panel. Editing starts in
 * GetEditControl, which picks an editor kind and installs OnUpdateField; that handler writes the
 * text into the model, inserts a new item for empty rows or routes the change through the
 * collaboration manager, and reports through UpdateFieldEventArgs whether the grid must refresh.
 * All cells measure text with one static Graphics.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using Velvario.MPPPCL.src.support;
using AlveTra.PseudoInteractions;
using AlveTra.PseudoDrawing;
using static AlveTra.Common.DrawShape;
using AlveTra.Collaborative_Gantt_Chart;


namespace AlveTra.GridControl
{
    /// <summary>
    /// Представляет одну ячейку таблицы.
    /// </summary>
    public class TCell : IDisposable
    {
        #region Public fields

        /// <summary>Колонка, которой принадлежит ячейка.</summary>
        public TColumn PColumn;
        /// <summary>Строка, которой принадлежит ячейка.</summary>
        public TRow PRow;
        /// <summary>Принимает значение <b>true</b>, если ячейка выделена.</summary>
        public bool Selected;
        /// <summary>Принимает значение <b>true</b>, если ячейка фиксированная.</summary>
        public bool Fixed;
        /// <summary>Принимает значение <b>true</b>, если ячейка является активной.</summary>
        public bool Focused;

        /// <summary>Старая группа ячеек.</summary>
        public TCellsGroup OldCellGroup;
        /// <summary>Текущая группа ячеек.</summary>
        public TCellsGroup CellGroup;

        /// <summary>Если <b>true</b>, то отображается верхняя линия границы.</summary>
        public bool TopBorder;
        /// <summary>Если <b>true</b>, то отображается левая линия границы.</summary>
        public bool LeftBorder;
        /// <summary>Если <b>true</b>, то отображается правая линия границы.</summary>
        public bool RightBorder;
        /// <summary>Если <b>true</b>, то отображается нижняя линия границы.</summary>
        public bool BottomBorder;

        /// <summary>Возвращает значение <b>true</b>, если индивидуальные границы ячейки установлены.</summary>
        public bool HasIndividualBorders { get { return TopBorder || LeftBorder || RightBorder || BottomBorder; } }
        #endregion

        #region Public fields values
        /// <summary>
        /// Raw flag copied from the task in SetImages; outside code reads it only through
        /// ShouldRefreshSubproject, which masks it with UseImages.
        /// </summary>
        private bool _shouldRefreshSubproject;

        /// <summary>Returns true when this is a subproject which shows an indicator that the subproject should be refreshed.
        /// This flag is only useful when UseImages is true.</summary>
        public bool ShouldRefreshSubproject
        {
            // A text cell reports false even when the raw flag was set, so callers see the refresh
            // state only for cells that draw icons.
            get { return _shouldRefreshSubproject && UseImages; }
            set { _shouldRefreshSubproject = value; }
        }

        /// <summary>
        /// Null means the text has not been loaded yet; the Text getter treats null as a request to
        /// load it from the row through SetText.
        /// </summary>
        private string _Text;
        /// <summary>Текст ячейки.</summary>
        public string Text
        {
            // Lazy load: the first read fills _Text via SetText. If the row yields null text,
            // every later read calls SetText again, including its title refresh.
            get { if (_Text == null) SetText(); return _Text; }
            set
            {
                // Assigning null marks the text as not loaded, so the next read reloads it; a
                // non-null value also marks the width stale and recomputes it at once through
                // ResetTextWidth.
                _Text = value;
                if (_Text != null)
                    ResetTextWidth();
            }
        }

        /// <summary>Текст всплывающей подсказки.</summary>
        private string _Tooltip = "";
        public string Tooltip
        {
            // For a text cell whose text is not loaded, reading the tooltip first loads the text
            // (SetText also stores the tooltip) and then copies the text again; image cells keep
            // whatever SetImages wrote.
            get { if (_Text == null && !UseImages) Tooltip = Text; return _Tooltip; }
            set { _Tooltip = value; }
        }

        #endregion

        #region Internal field
        /// <summary>Произвольный объект, хранится в ячейке.</summary>
        public object Tag;

        /// <summary>
        /// True only for the task Name and resource ResourceName columns, as set in
        /// SharedConstruct; it gates the Indent value and the indent shift in Draw.
        /// </summary>
        internal bool UseIndent;

        /// <summary>
        /// Position in Images of the hyperlink icon, or -1 when the cell has none; OverHyperlink
        /// uses it to find the icon's 18-pixel slot.
        /// </summary>
        private int HyperIndex = -1;
        #endregion

        public string TooltipInCollaborative;

        /// <summary>
        /// When true, Draw renders the text in bold and fills the cell with CollaborationColor
        /// instead of outlining it with that colour.
        /// </summary>
        public bool ConcurentEditable;

        #region Internal fields
        /// <summary>Коллекция изображений, тотображается в ячейке.</summary>
        private ArrayList Images;

        /// <summary>Принимает значение <b>true</b>, если ячейка отображает изображение.</summary>
        private bool UseImages;

        /// <summary>
        /// Cached result of TextWidth; -1 means the value must be recomputed on the next read.
        /// </summary>
        private int _TextWidth = -1;

        /// <summary>
        /// Per-cell format; Draw rewrites its trimming, wrap flags and alignment on every call, and
        /// TextIncomplete clones it before changing trimming for measurement.
        /// </summary>
        private StringFormat mFormat;
        private TextFormatFlags mTextFormat;

        /// <summary>
        /// Static, so every cell shares this one no-wrap format.
        /// </summary>
        public static StringFormat StringFormatForSharpSigns = new StringFormat(StringFormatFlags.NoWrap);

        //Получить стандартный шрифт
        public static Font FontArial = new Font("Arial", 7.5f);

        /// <summary>
        /// Uses the same condition as UseIndent; Draw combines it with the caller's allowPlusMinus
        /// before drawing the expand triangle.
        /// </summary>
        public bool ShowPlusMinus;
        #endregion

        #region Metrics

        /// <summary>Отступ от края левой границы ячейки.</summary>
        public float LocationX { get; private set; }

        /// <summary>Отступ от края верхней границы таблицы.</summary>
        public float LocationY { get; private set; }

        /// <summary>Величина отступа.</summary>
        public int Indent
        {
            // Worked example: IndentName set, row Indent 40, step 20, outline symbols hidden gives
            // 40-20=20; IndentName clear and symbols hidden gives 20-20=0. Columns without
            // UseIndent return 0.
            get
            {
                int indent = 0;
                if (UseIndent)
                {
                    if (PRow.IndentName)
                        indent = PRow.Indent;
                    else
                        indent = TRow.IndentStep;
                    if (!PRow.ShowOutlineSymbols)
                        indent -= TRow.IndentStep;
                }
                // Clamp, so subtracting the step for hidden outline symbols never produces a
                // negative shift.
                if (indent < 0)
                    indent = 0;
                return indent;
            }
        }

        /// <summary>Возвращает значение <b>true</b>, если текст не помещается в ячейку.</summary>
        public bool TextIncomplete
        {
            get
            {
                // Image cells compare the column width with the image strip; e.g. three images
                // give 4+3*18=58, plus 6 margin and no indent makes 64, so a 60-pixel column
                // reports incomplete.
                if (UseImages)
                    return Width < TextWidth;

                int charactersFitted, linesFilled;
                // Cloned so setting trimming for the measurement leaves the drawing format
                // untouched.
                StringFormat measureFormat = mFormat.Clone();
                measureFormat.Trimming = PColumn.ContentWrapping ? StringTrimming.Word : StringTrimming.Character;
                // Measures into the width left after the indent and a 3-pixel margin, at full row
                // height; e.g. a 100-pixel column with indent 20 leaves 77 pixels.
                GraphicsForMeasurement.MeasureString(Text, mFont, new SizeF(Width - Indent - 3, Height), measureFormat, out charactersFitted, out linesFilled);
                if (Text == null)
                    return false;
                // Incomplete when fewer characters fit than the text holds; e.g. 12 fitted out of
                // 20 characters returns true.
                return charactersFitted < Text.Length;
            }
        }

        /// <summary>Ширина текстовой метки.</summary>
        public int TextWidth
        {
            get
            {
                // Recomputed when the cache is -1 or while _Text is still null; otherwise the
                // cached value is returned without measuring.
                if (_TextWidth == -1 || _Text == null)
                {
                    if (UseImages)
                    {
                        // Each image takes an 18-pixel slot after a 4-pixel lead, the same slot
                        // size OverHyperlink assumes.
                        _TextWidth = 4 + Images.Count * 18;
                    }
                    else if (Text != null)
                    {
                        // Plain measurement for every cell except a task ResourceNames cell whose
                        // item is a Task, which also needs room for team-member icons.
                        if (PColumn.FieldType != (int)kMPP_Field.ResourceNames || !(Tag is Task))
                        {
                            _TextWidth = 4 + (int)GraphicsForMeasurement.MeasureString(Text, mFont).Width;
                        }
                        else
                        {
                            Task task = (Task)Tag;
                            // Rebuilds m_ResourceNamesDrawingCache so the team member count below
                            // matches the task's current resources.
                            GetResourceNames();
                            // Names are joined with a comma and two spaces for measuring, slightly
                            // wider than the single-space join used when Draw paints names without
                            // team members.
                            string resourceNamesText = string.Join(",  ", task.ResourceNames.getItems(task.ParentFile).Select(item => item.Value));
                            int teamMemberCount = m_ResourceNamesDrawingCache.ResourceNameInfoCache.Count(info => info.IsTeamMember);
                            int iconWidth = 0;
                            if (AlveTra.Images.IconTeamMember.Image != null)
                                iconWidth = AlveTra.Images.IconTeamMember.Image.Width;
                            // Example: names measuring 100 pixels with two team members and a
                            // 14-pixel icon give 4+100+2*(14+7)=146 before the indent and margin
                            // are added.
                            _TextWidth = 4 + TextRenderer.MeasureText(GraphicsForMeasurement, resourceNamesText, mFont).Width + teamMemberCount * (iconWidth + 7);
                        }
                    }
                    // Every branch then adds the indent and a 6-pixel margin; a bold font adds one
                    // more pixel.
                    _TextWidth += Indent + 6;
                    if (mFont.Bold)
                        _TextWidth++;
                }
                return _TextWidth;
            }
        }

        /// <summary>Высота ячейки.</summary>
        public int Height { get { return PRow.Height; } }

        /// <summary>Ширина ячейки.</summary>
        public int Width { get { return PColumn.Width; } }
        #endregion

        /// <summary>
        /// When set, Draw forces near alignment for this cell regardless of the column's alignment.
        /// </summary>
        public bool IsPlaceHolderShown { get; set; }

        private StringAlignment Alignment
        {
            // AlignData is 1-based; subtracting 1 maps 1, 2 and 3 onto StringAlignment Near,
            // Center and Far.
            get { return (StringAlignment)(PColumn.AlignData - 1); }
        }

        public Font GetFont()
        {
            return mFont;
        }

        public Color GetColor()
        {
            return mColor;
        }

        /// <summary>
        /// Style font of the cell; Draw swaps in zoomed, bold or pixel-unit fonts during a call and
        /// restores this one before returning.
        /// </summary>
        private Font mFont;
        private Color mColor;
        /// <summary>
        /// Background brush from the text style, used for non-fixed text cells when no group colour
        /// applies.
        /// </summary>
        private HatchBrush mBack;

        /// <summary>
        /// Set for hyperlink field ranges in SharedConstruct and whenever SetImages finds a task or
        /// resource hyperlink; in hyperlink columns Draw uses blue underlined text only when it is
        /// set.
        /// </summary>
        public bool HasHyperlink;

        /// <summary>
        /// Set by SetText when a hyperlink-typed field's text matches RgxUrl; Draw then renders the
        /// text blue and underlined.
        /// </summary>
        public bool isHyperlink;

        /// <summary>
        /// True for task field 205 and the resource ResourceIndicator column, a subset of the cases
        /// where UseImages is set.
        /// </summary>
        public bool isIndicator;

        /// <summary>
        /// True for rows holding a null task or when the grid is grouped; recomputed on every
        /// RefreshText.
        /// </summary>
        internal bool DisableOutline;

        /// <summary>
        /// Type of the value the row reports for this column; refreshed at the start of each
        /// SetText.
        /// </summary>
        public Type CellType;

        /// <summary>
        /// mOldWidth, mOldContentWrap, mOldFont and mOldText remember what Draw last laid out; a
        /// change in any of them re-runs the row height check. -1 marks that the cell has not been
        /// drawn yet.
        /// </summary>
        private int mOldWidth = -1;
        private bool mOldContentWrap;
        private Font mOldFont;
        private string mOldText = "";

        /// <summary>
        /// Transparent means no collaborator marking; any other colour is either filled
        /// (ConcurentEditable) or drawn as a 2-pixel outline by Draw.
        /// </summary>
        public Color CollaborationColor = Color.Transparent;

        /// <summary>
        /// Matches a run that starts with one of the listed schemes and a colon, then optional
        /// slashes or double backslashes and URL characters; IsMatch succeeds if such a run appears
        /// anywhere in the text.
        /// </summary>
        private readonly Regex RgxUrl = new Regex("((mailto|https?|ftp|gopher|telnet|file):((//)|(\\\\\\\\)|())+[\\w\\d:#@%/;$()~_?\\+-=\\\\\\.&]*)");

        /// <summary>
        /// Initial value for date editors, filled by GetEditControl with the item's own date or
        /// today at the file's default start or end time.
        /// </summary>
        public object parametersForEditor;

        #region Constructors

        public TCell(TColumn _Column, TRow _Row)
        {
            SharedConstruct(_Column, _Row, null);
        }

        public TCell(TColumn _Column, TRow _Row, object _Tag)
        {
            SharedConstruct(_Column, _Row, _Tag);
        }

        /// <summary>
        /// Set in SharedConstruct when the column has graphical indicators and the row holds an
        /// item of the column's kind; SetImages then shows one indicator image instead of the
        /// built-in icons.
        /// </summary>
        bool GI;

        /// <summary>
        /// Both constructors funnel here. PColumn and PRow must be stored first because every flag
        /// reads them, and UseImages and GI must be final before SetImages runs, since it reads
        /// both.
        /// </summary>
        public void SharedConstruct(TColumn _Column, TRow _Row, object _Tag)  //Use shared contructor since duration needs 2 types
        {
            this.PColumn = _Column;
            this.PRow = _Row;
            this.Tag = _Tag;

            // Image cells are task field 205, task field 1121, the task Mode field and the
            // resource ResourceIndicator column; GI below can add further columns.
            UseImages = (PColumn.FieldType == 205 && PColumn.ColumnType == ClassType.Task)
                || (PColumn.FieldType == (int)kMPP_Field.ResourceIndicator && PColumn.ColumnType == ClassType.Resource)
                || (PColumn.FieldType == 1121 && PColumn.ColumnType == ClassType.Task)
                || (PColumn.FieldType == (int)kMPP_Field.Mode && PColumn.ColumnType == ClassType.Task);

            isIndicator = (PColumn.FieldType == 205 && PColumn.ColumnType == ClassType.Task) || (PColumn.FieldType == (int)kMPP_Field.ResourceIndicator && PColumn.ColumnType == ClassType.Resource);
            // The row's Tag must match the column kind: a Task for task columns, a Resource for
            // any other column type.
            GI = (PColumn.Indicators != null) && ((PColumn.ColumnType == ClassType.Task) ? PRow.Tag is Task : PRow.Tag is Resource);
            UseImages = UseImages || GI;

            UseIndent = (PColumn.FieldType == (int)kMPP_Field.Name && PColumn.ColumnType == ClassType.Task) || (PColumn.FieldType == (int)kMPP_Field.ResourceName && PColumn.ColumnType == ClassType.Resource);

            ShowPlusMinus = (PColumn.FieldType == (int)kMPP_Field.Name && PColumn.ColumnType == ClassType.Task) || (PColumn.FieldType == (int)kMPP_Field.ResourceName && PColumn.ColumnType == ClassType.Resource);

            // Blank rows holding a null task and grids that are grouped get no outline.
            this.DisableOutline = (PRow.Tag is Task && ((Task)PRow.Tag).IsNull || PRow.ParentGrid.IsGroup());

            if (PColumn.ColumnType == ClassType.Task)
            {
                // Task fields 217 to 220 and resource fields 138 to 141 count as hyperlink
                // columns; Draw tests the same ranges again when choosing how to paint text.
                if (PColumn.FieldType >= 217 && PColumn.FieldType <= 220)
                    HasHyperlink = true;
            }

            if (PColumn.ColumnType == ClassType.Resource)
            {
                if (PColumn.FieldType >= 138 && PColumn.FieldType <= 141)
                    HasHyperlink = true;
            }
            // Builds the icon list now that UseImages and GI are settled; text cells get null.
            Images = SetImages();

            // The style lookup's last argument is true unless the grid sits inside a screen
            // control whose IsLower is set.
            bool useTSC = true;
            if (PRow.ParentGrid.ScreenControlParent != null)
            {
                useTSC = !PRow.ParentGrid.ScreenControlParent.IsLower;
            }
            TextStyle TS = TextStyles.GetStyle(this, PRow.ParentGrid.mView, useTSC);

            // Falls back to the static FontArial when the style yields no font; Dispose skips that
            // shared instance.
            mFont = Common.ConvertMPP.Font(TS.CellFont);
            if (mFont == null)
                mFont = FontArial;
            mColor = Common.ConvertMPP.Color(TS.CellColor);
            mBack = Common.ConvertMPP.HatchBrush(TS.CellBackground);

            // Initial alignment only; Draw resets it on every call from IsPlaceHolderShown and the
            // column.
            mFormat = new StringFormat();
            mFormat.Alignment = Alignment;
        }
        /// <summary>
        /// Translates the GDI+ horizontal alignment into TextFormatFlags, always top-aligned with
        /// prefix handling off, and adds word breaking for wrapping columns or the Name field; e.g.
        /// Far on a wrapping column gives Right, Top, NoPrefix and WordBreak.
        /// </summary>
        private TextFormatFlags ConvertFormat(StringFormat mFormat)
        {
            TextFormatFlags mTextFormat = new TextFormatFlags();
            if (mFormat.Alignment == StringAlignment.Far)
            {
                mTextFormat |= TextFormatFlags.Right;
            }
            if (mFormat.Alignment == StringAlignment.Near)
            {
                mTextFormat |= TextFormatFlags.Left;
            }
            if (mFormat.Alignment == StringAlignment.Center)
            {
                mTextFormat |= TextFormatFlags.HorizontalCenter;
            }
            mTextFormat |= TextFormatFlags.Top;
            mTextFormat |= TextFormatFlags.NoPrefix;
            if (PColumn.ContentWrapping || PColumn.FieldType == (int)kMPP_Field.Name)
            {
                mTextFormat |= TextFormatFlags.WordBreak;
            }
            return mTextFormat;
        }
        #endregion

        /// <summary>Освобождает ресурсы.</summary>
        public void Dispose()
        {
            // Disposes every image held in Images and empties the list; the font is disposed
            // unless it is the static FontArial that other cells share.
            if (Images != null)
            {
                foreach (Image mImage in Images)
                    mImage.Dispose();
                Images.Clear();
            }
            if (mFont != null && mFont != FontArial)
                mFont.Dispose();
        }

        /// <summary>
        /// Сбрасывает индивидуальные границы ячейки.
        /// </summary>
        public void CleanIndividualBorders()
        {
            TopBorder = LeftBorder = RightBorder = BottomBorder = false;
        }

        /// <summary>
        /// Сбрасывает ширину текстовой метки.
        /// </summary>
        public void ResetTextWidth()
        {
            // Marks the width stale and reads TextWidth straight away, so the cache is rebuilt now
            // rather than on the next layout.
            _TextWidth = -1;
            int temp = TextWidth;
        }

        /// <summary>
        /// Reloads the cell after its item changed: outline flag first, then text or images, then
        /// style. Unlike SharedConstruct, the style lookup here always passes true as its last
        /// argument.
        /// </summary>
        public void RefreshText()
        {
            DisableOutline = (PRow.Tag is Task && ((Task)PRow.Tag).IsNull || PRow.ParentGrid.IsGroup());

            //Установить текст ячейки
            if (!UseImages)
            {
                string newText = PRow.GetText(PColumn.FieldType, PColumn.Fixed);
                // Assigns through Text only on change, so the width is recomputed only when the
                // text really differs.
                if (_Text != newText)
                    Text = newText;
                // The resource name cache is rebuilt on every refresh of a task ResourceNames
                // cell, even when the text is unchanged.
                if (PColumn.ColumnType == ClassType.Task && PColumn.FieldType == (int)kMPP_Field.ResourceNames)
                    GetResourceNames();
            }
            else
                Images = SetImages();

            TextStyle TS = TextStyles.GetStyle(this, PRow.ParentGrid.mView, true);

            mFont = Common.ConvertMPP.Font(TS.CellFont);
            if (mFont == null)
                mFont = FontArial;
            mColor = Common.ConvertMPP.Color(TS.CellColor);
            mBack = Common.ConvertMPP.HatchBrush(TS.CellBackground);
        }

        /// <summary>
        /// Applies the grid-wide TextStyles.AllStyle rather than a per-cell style, after
        /// normalising it: an empty font name becomes Verdana, size 0.1 becomes 11 and any size
        /// above 12 becomes 12.
        /// </summary>
        public void UpdateStyle()
        {
            Velvario.MPPPCL.Mpp.TextStyle TS = TextStyles.AllStyle;
            if (TS.FontName == string.Empty) TS.FontName = "Verdana";
            if (TS.FontSize == 0.1f) TS.FontSize = 11;
            else if (TS.FontSize > 12) TS.FontSize = 12;

            mFont = Common.ConvertMPP.Font(TS.CellFont);
            if (mFont == null)
                mFont = FontArial;
            mColor = Common.ConvertMPP.Color(TS.CellColor);
            mBack = Common.ConvertMPP.HatchBrush(TS.CellBackground);
        }

        /// <summary>
        /// Возвращает текст ячейки без номера структуры.
        /// </summary>
        public string GetText()
        {
            string text = Text;
            // Only task Name cells with outline numbers shown are trimmed; e.g. '1.2 Design'
            // becomes 'Design'. Text without a space gives IndexOf -1, so Substring(0) returns it
            // whole.
            if (PColumn.ParentGrid.mView.ItemsType == ClassType.Task && PColumn.FieldType == ((int)kMPP_Field.Name) && PColumn.ParentGrid.mFile.ProjectHeader.ShowOutlineNumber)
            {
                text = text.Substring(text.IndexOf(' ') + 1);
            }
            return text;
        }

        /// <summary>
        /// Устанавливает текст ячейки и выводит всплывающую подсказку.
        /// </summary>
        public void SetText()
        {
            // The previous value is kept so the width is recomputed only when the loaded text
            // differs.
            string OldText = _Text;

            // The cell's value type is refreshed even for image cells.
            this.CellType = PRow.GetCellType(PColumn.FieldType, PColumn.ColumnType);

            //Install cell text
            if (!UseImages)
            {
                // Writes the field directly, bypassing the Text setter, so the width reset below
                // happens at most once.
                _Text = PRow.GetText(PColumn.FieldType, PColumn.Fixed);

                if (PColumn.ColumnType == ClassType.Task && PColumn.FieldType == (int)kMPP_Field.ResourceNames && !string.IsNullOrEmpty(_Text))
                    GetResourceNames();

                // isHyperlink is only set to true when it isn't showing an image.
                if (GetFieldType.GetType(PColumn.FieldType, PColumn.ColumnType, null) == MPPFieldType.HByte)
                {
                    switch (PColumn.ColumnType)
                    {
                        case ClassType.Task:
                            if (PColumn.FieldType != (int)kMPP_Field.Name && _Text != null && RgxUrl.IsMatch(_Text))
                            {
                                isHyperlink = true;
                            }
                            break;
                        case ClassType.Resource:
                            if (PColumn.FieldType != (int)kMPP_Field.ResourceName && _Text != null && RgxUrl.IsMatch(_Text))
                            {
                                isHyperlink = true;
                            }
                            break;
                    }
                }
                // Width depends on the text, so it is rebuilt only when the text changed.
                if (_Text != OldText)
                    ResetTextWidth();
                // The tooltip of a text cell is simply its text.
                if (!UseImages)
                    Tooltip = _Text;
            }
            else
            {
                //The value should be calculated again in this particular case
                ResetTextWidth();
            }
            // The column title is refreshed after every text load.
            PColumn.SetTitle();
        }

        /// <summary>
        /// Устанавливает коллекцию изображений.
        /// </summary>
        private ArrayList SetImages()
        {
            // Builds the icon list and tooltip for image cells. At most one of three branches
            // fills them, chosen by the row: a real task with no Tag2, a real resource with no
            // Tag2, or an assignment row whose Tag2 is a ResourceAssignment. Each branch
            // overwrites Tooltip with its own text; text cells return null.
            ArrayList createdImages = null;
            if (UseImages)
            {
                createdImages = new ArrayList();

                // Null tasks skip this branch and so keep an empty list and an unchanged tooltip.
                if ((PRow.Tag2) == null && PRow.Tag != null && PRow.Tag is Task && !((Task)PRow.Tag).IsNull)
                {
                    Task MPPTask = (Task)PRow.Tag;

                    StringBuilder text = new StringBuilder();
                    // Without graphical indicators the built-in icon rules below apply; with them
                    // one image is chosen by the column's indicator rule.
                    if (!GI)
                    {
                        // Mode column: image 1 with the manual caption for manually scheduled
                        // tasks, image 0 with the auto caption otherwise; nothing is added when
                        // the mode image set is missing.
                        if (PColumn.FieldType == (int)kMPP_Field.Mode && PColumn.ColumnType == ClassType.Task)
                        {
                            if (ModeIndicators.taskMode != null)
                            {
                                if (text.Length != 0)
                                    text.Append("\n");
                                if (MPPTask.IsManual)
                                {
                                    createdImages.Add(ModeIndicators.taskMode.Images[1]);
                                    text.Append(PRow.mppFile.Lang.ValueForKey("kTaskMode_Manually"));
                                }
                                else
                                {
                                    createdImages.Add(ModeIndicators.taskMode.Images[0]);
                                    text.Append(PRow.mppFile.Lang.ValueForKey("kTaskMode_Auto"));
                                }
                            }
                        }
                        else if (PColumn.FieldType == 1121 && PColumn.ColumnType == ClassType.Task)
                        {
                            if (text.Length != 0)
                                text.Append("\n");

                            // Field 1121 shows one status image indexed by status type (0
                            // complete, 1 on schedule, 2 late), only for tasks with a non-negative
                            // VisibleID and a status; %1 in the caption becomes the subproject
                            // file.
                            if (MPPTask.VisibleID >= 0 && MPPTask.Status != null)
                            {
                                switch (MPPTask.Status.StatusType)
                                {
                                    case MPPStatusTypeEnum.Complete:
                                        createdImages.Add(StatusIndicators.taskstatus.Images[0]);
                                        text.Append(PRow.mppFile.Lang.ValueForKey("kTooltip_StatusIndicators_Complete")
                                                    .Replace("%1", MPPTask.SubprojectFile));
                                        break;

                                    case MPPStatusTypeEnum.On_Schedule:
                                        createdImages.Add(StatusIndicators.taskstatus.Images[1]);
                                        text.Append(PRow.mppFile.Lang.ValueForKey("kTooltip_StatusIndicators_OnSchedule")
                                                    .Replace("%1", MPPTask.SubprojectFile));
                                        break;

                                    case MPPStatusTypeEnum.Late:
                                        createdImages.Add(StatusIndicators.taskstatus.Images[2]);
                                        text.Append(PRow.mppFile.Lang.ValueForKey("kTooltip_StatusIndicators_Late")
                                                    .Replace("%1", MPPTask.SubprojectFile));
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // Team checks run only when the app allows team scheduling; otherwise
                            // teamMembers is empty and both helpers are skipped. Only assignments
                            // whose resource has an email take part.
                            bool canUseTeamScheduling = Global.app.CanUseTeamScheduling();
                            var teamMembers = canUseTeamScheduling
                                ? MPPTask.ResourceAssignments.Cast<ResourceAssignment>()
                                    .Where(ra => !string.IsNullOrEmpty(ra.Resource?.EmailAddress))
                                    .ToArray()
                                : new ResourceAssignment[0];

                            if (canUseTeamScheduling)
                            {
                                // Time-off runs first, so its title opens the tooltip.
                                SetTeamSchedulingHolidayTimeOffIndicator(teamMembers, text, createdImages);
                            }

                            // Set by the team overallocation helper; both that helper and the
                            // generic check below add miscellaneous image 2, and this flag keeps
                            // it from appearing twice.
                            bool teamMembersOverallocated = false;
                            if (canUseTeamScheduling)
                            {
                                SetTeamSchedulingOverallocatedIndicator(teamMembers, text, ref teamMembersOverallocated, createdImages);
                            }

                            // Generic overallocation shows only when alerts are not hidden and no
                            // team member overallocation was already reported.
                            if ((bool)MPPTask.Overallocated && !Global.app.AppSettings.HideOverallocationAlerts && !teamMembersOverallocated)
                            {
                                createdImages.Add(Indicators.miscellaneous.Images[2]);
                                // With earlier text present, two AppendLine calls and the
                                // following newline leave three line breaks before this alert.
                                if (text.Length > 0)
                                {
                                    text.AppendLine();
                                    text.AppendLine();
                                }
                                if (text.Length != 0)
                                    text.Append("\n");
                                text.Append(PRow.mppFile.Lang.ValueForKey("kTooltip_Indicators_TaskOverallocated"));
                            }

                            // Subprojects get tasktype image 2, plus miscellaneous image 4 when
                            // the subproject needs refreshing; the task's flag is also copied into
                            // ShouldRefreshSubproject.
                            if (MPPTask.IsSubproject)
                            {
                                createdImages.Add(Indicators.tasktype.Images[2]);
                                ShouldRefreshSubproject = MPPTask.ShouldRefreshSubproject;
                                if (MPPTask.ShouldRefreshSubproject)
                                {
                                    createdImages.Add(Indicators.miscellaneous.Images[4]);
                                }

                                if (text.Length != 0)
                                    text.Append("\n");
                                string subProjFilename = MPPTask.GetSubprojectFileName();
                                text.Append(PRow.mppFile.Lang.ValueForKey("kTooltip_Indicators_Subproject")
                                                              .Replace("%1", subProjFilename));
                            }
                            // Unfinished tasks may show constraint, deadline and cost alerts;
                            // completed tasks show only the completion icon and finish date.
                            if (!MPPTask.PercentComplete.IsCompleted)
                            {
                                if (MPPTask.ConstraintType != null)
                                {
                                    // Inflexible and no-later-than constraints use constraint
                                    // image 1, no-earlier-than ones image 0, and any other type
                                    // adds nothing; %1 becomes the constraint name and %2 its
                                    // date.
                                    switch (MPPTask.ConstraintType.Type)
                                    {
                                        case ConstraintTypeEnum.MustFinishOn:
                                        case ConstraintTypeEnum.MustStartOn:
                                        case ConstraintTypeEnum.StartNoLaterThan:
                                        case ConstraintTypeEnum.FinishNoLaterThan:
                                            createdImages.Add(Indicators.constraint.Images[1]);
                                            if (text.Length != 0)
                                                text.Append("\n");
                                            text.Append(PRow.mppFile.Lang.ValueForKey("kTooltip_Indicators_Constraint")
                                                                          .Replace("%1", MPPTask.ConstraintType.ToString())
                                                                          .Replace("%2", MPPTask.ConstraintDate.ToString()));
                                            break;
                                        case ConstraintTypeEnum.StartNoEarlierThan:
                                        case ConstraintTypeEnum.FinishNoEarlierThan:
                                            createdImages.Add(Indicators.constraint.Images[0]);
                                            if (text.Length != 0)
                                                text.Append("\n");
                                            text.Append(PRow.mppFile.Lang.ValueForKey("kTooltip_Indicators_Constraint")
                                                                          .Replace("%1", MPPTask.ConstraintType.ToString())
                                                                          .Replace("%2", MPPTask.ConstraintDate.ToString()));
                                            break;
                                        default:
                                            break;
                                    }
                                }

                                MPPFile mppFile = MPPTask.ParentFile;
                                bool deadlineUndoneOrExceededMaxCost = false;
                                // Deadline alert when a deadline is set and its ticks are before
                                // the finish; e.g. a deadline on day 10 with a finish on day 12
                                // qualifies, both shown in the file's default date format.
                                if (null != MPPTask.Deadline && MPPTask.Deadline.Date != DateTime.MinValue
                                  && MPPTask.Deadline.Date != DateTime.MinValue
                                  && MPPTask.Deadline.Ticks < MPPTask.Finish.Ticks)
                                {
                                    createdImages.Add(Indicators.miscellaneous.Images[0]);

                                    if (text.Length != 0)
                                        text.Append("\n");
                                    text.Append(PRow.mppFile.Lang.ValueForKey("kTooltip_Indicators_Deadline").Replace("%1", MPPTask.Finish.ToString(mppFile.OptionsViewDate.Default))
                                                                                                              .Replace("%2", MPPTask.Deadline.ToString(mppFile.OptionsViewDate.Default)));
                                    // Records that miscellaneous image 0 is already listed,
                                    // because the cost alert below uses the same image.
                                    deadlineUndoneOrExceededMaxCost = true;
                                }
                                // The cost check runs only when the file's task status method uses
                                // deadline and max cost; the limit comes from the configured
                                // custom field, cast to MPPCost.
                                if (mppFile.ProjectTaskStatusMethod.IsDeadlineAndMaxCostAsTaskMethod)
                                {
                                    MPPCost maxCost = (MPPCost)MPPFields.GetTaskPropertyValue(mppFile.ProjectTaskStatusMethod.MaxCostCustomFieldId, MPPTask);
                                    // Over budget needs a positive limit; e.g. cost 1200 against a
                                    // limit of 1000 adds the message, and a limit of 0 never does.
                                    // Both amounts are formatted as currency with a clone of the
                                    // file's format.
                                    if (MPPTask.Cost.Cost > maxCost.Cost && maxCost.Cost > 0.0m)
                                    {
                                        // The icon appears once even when both deadline and cost
                                        // alerts apply; the tooltip still gets both lines.
                                        if (!deadlineUndoneOrExceededMaxCost)
                                        {
                                            createdImages.Add(Indicators.miscellaneous.Images[0]);
                                        }
                                        if (text.Length != 0)
                                            text.Append("\n");
                                        text.Append(PRow.mppFile.Lang.ValueForKey("kOverbudget_Message").Replace("%1", MPPTask.Cost.Cost.ToString("C", (NumberFormatInfo)mppFile.CurrencyFormat.Clone()))
                                                                                                        .Replace("%2", maxCost.Cost.ToString("C", (NumberFormatInfo)mppFile.CurrencyFormat.Clone())));
                                    }
                                }
                            }
                            else
                            {
                                // Completed tasks get tasktype image 1 and the finish as a short
                                // date.
                                createdImages.Add(Indicators.tasktype.Images[1]);
                                if (text.Length != 0)
                                    text.Append("\n");
                                text.Append(PRow.mppFile.Lang.ValueForKey("kTooltip_Indicators_Complete").Replace("%1", MPPTask.Finish.ToShortDateString()));
                            }

                            // Recurring details sit in a catch-all; if building the caption fails,
                            // the image added first stays in the list and the caption is left out.
                            if (MPPTask.RecurringTask != null)
                            {
                                try
                                {
                                    createdImages.Add(Indicators.tasktype.Images[5]);
                                    if (text.Length != 0)
                                        text.Append("\n");
                                    text.Append(PRow.mppFile.Lang.ValueForKey("kTooltip_Indicators_Recurring").Replace("%1", MPPTask.RecurringTask.NumberOfOccurrences.ToString()).Replace("%2", MPPTask.RecurringTask.StartDate.ToString("d")).Replace("%3", MPPTask.RecurringTask.FinishDate.ToString("d")));
                                }
                                catch
                                { }
                            }

                            // Notes add miscellaneous image 3, the localized notes label and the
                            // note text on its own line.
                            if (MPPTask.Notes != null && MPPTask.Notes != string.Empty)
                            {
                                createdImages.Add(Indicators.miscellaneous.Images[3]);
                                if (text.Length != 0)
                                    text.Append("\n");
                                text.Append(PRow.mppFile.Lang.ValueForKey("kFRMTaskInfo_Notes_Notes"));
                                text.Append("\n" + MPPTask.NotesText);
                            }

                            // Subproject tasks never get the hyperlink icon here. HyperIndex is
                            // captured before the add; e.g. with three icons already listed it
                            // becomes 3.
                            if (MPPTask.Hyperlink != null && MPPTask.Hyperlink != string.Empty && (MPPTask.IsSubproject == false))
                            {
                                HasHyperlink = true;
                                HyperIndex = createdImages.Count;
                                createdImages.Add(Indicators.miscellaneous.Images[1]);

                                if (text.Length != 0)
                                    text.Append("\n");
                                // In Gantt and critical path screens the tooltip reads as a jump
                                // prompt; elsewhere it shows the bare hyperlink.
                                var screenType = Global.app.activeView.View.ScreenType;
                                if (screenType == ScreenTypes.GanttChart || screenType == ScreenTypes.CritPath)
                                {
                                    text.Append("Jump to '" + MPPTask.Hyperlink + "'");
                                }
                                else
                                {
                                    text.Append(MPPTask.Hyperlink);
                                }
                            }

                            // A task calendar adds tasktype image 0 and the calendar's name.
                            if (MPPTask.TaskCalendar != null)
                            {
                                createdImages.Add(Indicators.tasktype.Images[0]);
                                if (text.Length != 0)
                                    text.Append("\n");
                                text.Append(PRow.mppFile.Lang.ValueForKey("kTooltip_Indicators_Calendar").Replace("%1", MPPTask.TaskCalendar.Name));
                            }
                        }
                    }
                    else
                    {
                        // Graphical indicators: the column's rule maps the task to one image
                        // index; the tooltip shows the cell value only when ShowValues is set and
                        // is empty otherwise.
                        createdImages.Add(GraphicalIndicatorsImages.Images.Images[PColumn.Indicators.GetImageID(MPPTask)]);
                        text.Append(PColumn.Indicators.ShowValues ? PRow.GetText(PColumn.FieldType, PColumn.Fixed) : "");
                    }
                    // Replaces any earlier tooltip, with an empty string for tasks that raised no
                    // alerts.
                    Tooltip = text.ToString();
                }

                // Resource rows check team membership, overallocation, notes and hyperlink in that
                // order; the team member and overallocation texts are appended without separators.
                if ((PRow.Tag2) == null && PRow.Tag != null && PRow.Tag is Resource && !((Resource)PRow.Tag).IsNull)
                {
                    Resource res = (Resource)PRow.Tag;
                    StringBuilder text = new StringBuilder();
                    if (!GI)
                    {
                        // The team membership delegate may be unset, in which case no team icon is
                        // shown.
                        if (Global.UPSIsTeamMember != null && Global.UPSIsTeamMember(res))
                        {
                            createdImages.Add(AlveTra.Images.IconTeamMember.Image);
                            text.Append("Team Member.");
                        }

                        if ((bool)res.Overallocated && !Global.app.AppSettings.HideOverallocationAlerts)
                        {
                            createdImages.Add(Indicators.miscellaneous.Images[2]);
                            text.Append(PRow.mppFile.Lang.ValueForKey("kTooltip_Indicators_ResourceOverallocated"));
                        }

                        if (res.Notes != string.Empty && res.Notes != null)
                        {
                            createdImages.Add(Indicators.miscellaneous.Images[3]);
                            text.Append(PRow.mppFile.Lang.ValueForKey("kFRMTaskInfo_Notes_Notes"));
                            text.Append("\n" + res.NotesText);
                        }
                        if (res.Hyperlink != null && res.Hyperlink != string.Empty)
                        {
                            HasHyperlink = true;
                            // Slot of the hyperlink icon, read by OverHyperlink.
                            HyperIndex = createdImages.Count;
                            createdImages.Add(Indicators.miscellaneous.Images[1]);

                            if (text.Length != 0)
                                text.Append("\n");
                            var screenType = Global.app.activeView.View.ScreenType;
                            if (screenType == ScreenTypes.GanttChart || screenType == ScreenTypes.CritPath)
                            {
                                text.Append("Jump to '" + res.Hyperlink + "'");
                            }
                            else
                            {
                                text.Append(res.Hyperlink);
                            }
                        }

                    }
                    else
                    {
                        createdImages.Add(GraphicalIndicatorsImages.Images.Images[PColumn.Indicators.GetImageID(res)]);
                        text.Append(PColumn.Indicators.ShowValues ? PRow.GetText(PColumn.FieldType, PColumn.Fixed) : "");
                    }

                    Tooltip = text.ToString();
                }

                // Assignment rows only show a notes icon; with graphical indicators they get no
                // image and an empty tooltip.
                if (PRow.Tag2 != null && PRow.Tag2 is ResourceAssignment)
                {
                    ResourceAssignment TT = (ResourceAssignment)PRow.Tag2;
                    StringBuilder text = new StringBuilder();

                    if (!GI)
                    {
                        if (TT.Notes != null && TT.Notes != string.Empty)
                        {
                            createdImages.Add(Indicators.miscellaneous.Images[3]);
                            text.Append(PRow.mppFile.Lang.ValueForKey("kFRMTaskInfo_Notes_Notes"));
                            text.Append("\n" + TT.NotesText);
                        }

                    }
                    Tooltip = text.ToString();
                }

            }
            return createdImages;
        }

        /// <summary>
        /// For each assigned team member, asks the team calendar whether the assignment's date span
        /// is overallocated. The first hit sets the ref flag and writes the alert header; each
        /// member then lists up to five conflicting assignments, after which an ellipsis and a hint
        /// end that member's list. Any exception is swallowed, keeping whatever text was appended.
        /// </summary>
        private void SetTeamSchedulingOverallocatedIndicator(ResourceAssignment[] assignedTeamMembers, StringBuilder tooltip, ref bool teamMembersOverallocated, ArrayList indicators)
        {
            try
            {
                if (Global.app.AppSettings.HideOverallocationAlerts)
                    return;

                foreach (var assignedTeamMember in assignedTeamMembers)
                {
                    Velvario.TeamScheduling.API.Models.AssignmentInfo[] overallocations = new Velvario.TeamScheduling.API.Models.AssignmentInfo[0];
                    var isOverallocated = Velvario.TeamScheduling.TeamWorkSchedule.Instance.TeamCalendar.IsOverallocated(
                        assignedTeamMember.Resource.EmailAddress, assignedTeamMember.Start.Date, assignedTeamMember.Finish.Date, out overallocations);

                    // The header is written once, for the first overallocated member.
                    if (!teamMembersOverallocated && isOverallocated)
                    {
                        teamMembersOverallocated = true;
                        if (tooltip.Length > 0)
                        {
                            tooltip.AppendLine();
                            tooltip.AppendLine();
                        }
                        tooltip.Append(this.PRow.mppFile.Lang.ValueForKey("kTooltip_Indicators_TaskOverallocated"));
                    }

                    for (int overallocationIndex = 0; overallocationIndex < overallocations.Length; overallocationIndex++)
                    {
                        // Example: seven overallocations print entries 0 to 4, then the ellipsis
                        // and the check-dialog hint, and stop.
                        if (overallocationIndex >= 5)
                        {
                            tooltip.AppendLine();
                            tooltip.AppendLine("...");
                            tooltip.Append(this.PRow.mppFile.Lang.ValueForKey("kTeamScheduling_OverallocatedAlert_CheckDialog"));
                            break;
                        }

                        var overallocatedAssignment = overallocations[overallocationIndex];

                        // Each entry looks up the team task and its project by id to show their
                        // names; the dates use the file's short date format.
                        var task = Velvario.TeamScheduling.TeamWorkSchedule.Instance.GetTaskById(overallocatedAssignment.TeamTaskId);
                        var project = Velvario.TeamScheduling.TeamWorkSchedule.Instance.GetProjectById(task.TeamProjectId);

                        tooltip.AppendLine();
                        tooltip.Append(String.Format(
                            PRow.mppFile.Lang.ValueForKey("kTeamScheduling_OverallocatedAlert_Info"),
                            assignedTeamMember.ResourceName, project.Name, task.Name, this.PRow.mppFile.OptionsViewDate.GetShortDate(overallocatedAssignment.StartDate), this.PRow.mppFile.OptionsViewDate.GetShortDate(overallocatedAssignment.FinishDate)));
                    }
                }

                // The icon is added once, after every member has been checked.
                if (teamMembersOverallocated)
                {
                    Image overallocatedIndicator = Indicators.miscellaneous.Images[2];
                    indicators.Add(overallocatedIndicator);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds the time-off title and icon once, at the first member with overlapping holidays,
        /// then lists every overlapping holiday of every member with its name and dates. Returns
        /// early when such alerts are hidden; exceptions are swallowed.
        /// </summary>
        private void SetTeamSchedulingHolidayTimeOffIndicator(ResourceAssignment[] assignedTeamMembers, StringBuilder tooltip, ArrayList indicators)
        {
            try
            {
                if (Global.app.AppSettings.HideScheduleDuringTimeOffHoliday)
                    return;

                var indicatorAdded = false;

                foreach (var assignedTeamMember in assignedTeamMembers)
                {
                    UPSClient_PCL.Models.TemplateOptions.Holiday[] overlappingHolidays = new UPSClient_PCL.Models.TemplateOptions.Holiday[0];
                    Velvario.TeamScheduling.TeamWorkSchedule.Instance.TeamCalendar.IsOverlappingTimeOffHoliday(
                        assignedTeamMember.Resource.EmailAddress, assignedTeamMember.Start.Date, assignedTeamMember.Finish.Date, out overlappingHolidays);

                    if (overlappingHolidays.Length > 0 && !indicatorAdded)
                    {
                        indicatorAdded = true;
                        tooltip.Append(this.PRow.mppFile.Lang.ValueForKey("kTeamScheduling_TimeOffAlert_Title"));
                        indicators.Add(Indicators.ic_grid_timeoff);
                    }

                    foreach (var overlappingHoliday in overlappingHolidays)
                    {
                        tooltip.AppendLine();
                        tooltip.Append(string.Format(this.PRow.mppFile.Lang.ValueForKey("kTeamScheduling_TimeOffAlert_Info"),
                            assignedTeamMember.ResourceName, overlappingHoliday.Name, overlappingHoliday.StartDate, overlappingHoliday.EndDate));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Расширяет строку таблицы при необходимости иметь в ячейке текст с большим шрифтом.
        /// </summary>
        public void EnlargeTheRowToFitLargeFonts(bool InvalidateScreenControl)
        {
            // Only grids inside a screen control that allows row resizing, and only non-empty
            // text, can grow the row.
            if (PRow.ParentGrid.ScreenControlParent != null && PRow.ParentGrid.ScreenControlParent.CanResizeRowsInGrid && string.IsNullOrEmpty(Text) == false)
            {
                // Usable width is the column width minus the indent for indentable columns and 3
                // pixels; e.g. 120-20-3=97. Negative values are passed as 0.
                int cellWidth = Width - ((UseIndent) ? Indent : 0) - 2 - 1;
                // The helper remembers its last measurement, so redraws with unchanged field,
                // text, font, width and wrapping skip measuring.
                int rowHeight = m_CellHeightHelper.GetCellHeight(PColumn.FieldType, Text, mFont, cellWidth > 0 ? cellWidth : 0, PColumn.ContentWrapping);

                // Measured heights are capped at 300 pixels except in the team planner.
                if (rowHeight > 300 && PRow.ParentGrid.ScreenType != ScreenTypes.TeamPlanner)
                    rowHeight = 300;

                // Rows only grow here; a smaller measured height never shrinks the row.
                SetRowHeight(InvalidateScreenControl, rowHeight);
            }
        }

        /// <summary>
        /// Увеличивает число строк, пока высота строки меньше заданной.
        /// </summary>
        public void SetRowHeight(bool InvalidateScreenControl, int height)
        {
            // Grows the row one Rows step at a time until its Height reaches the target; e.g. if
            // each step adds 20 pixels, a 15-pixel row asked for 50 ends at 55. The loop ends only
            // if raising Rows raises PRow.Height, and the grid is notified once, only when Rows
            // changed.
            bool refreshView = false;
            while (PRow.Height < height)
            {
                PRow.Rows++;
                refreshView = true;
            }
            if (refreshView)
            {
                PRow.ParentGrid.RaiseNumberOfRowsForRowChanged(PRow.RowIndex, PRow.Rows, InvalidateScreenControl);
            }
        }

        #region Draw
        /// <summary>
        /// Прорисовывает ячейку на указанной поверхности.
        /// </summary>
        public void Draw(Graphics g, float x, float y)
        {
            // Screen drawing at 100% zoom with light grey grid lines, indent and triangle allowed.
            Draw(g, x, y, false, 100, 100);
        }

        /// <summary>
        /// Прорисовывает ячейку на указанной поверхности.
        /// </summary>
        public void Draw(Graphics g, float x, float y, Pen mVPen, Pen mHPen,
            bool allowIndent, bool allowPlusMinus, Pen hTitlePen = null, Pen vTitlePen = null, Pen pagePen = null)
        {
            // Same as the zoomed overload at 100% and screen mode, with caller-chosen pens.
            Draw(g, x, y, false, 100, 100, mVPen, mHPen, allowIndent, allowPlusMinus, hTitlePen, vTitlePen, pagePen);
        }

        /// <summary>
        /// Прорисовывает ячейку на указанной поверхности с учетом масштабирования.
        /// </summary>
        public void Draw(Graphics g, float x, float y, bool print, int xZoom, int yZoom)
        {
            // Uses light grey pens for both grid lines and allows indent and triangle.
            Draw(g, x, y, print, xZoom, yZoom, Pens.LightGray, Pens.LightGray, true, true);
        }

        /// <summary>Gets or sets a value indicating whether cells are drawn for print.</summary>
        public static bool IsForPrint = false;

        /// <summary>
        /// Прорисовывает ячейку на указанной поверхности с учетом масштабирования и с заданными линиями сетки.
        /// </summary>
        public void Draw(Graphics g, float x, float y, bool print, int xZoom, int yZoom,
            Pen mVPen, Pen mHPen, bool allowIndent, bool allowPlusMinus, Pen hTitlePen = null, Pen vTitlePen = null, Pen pagePen = null)
        {
            // The static IsForPrint switch overrides the caller and forces print rendering for
            // every cell.
            if (IsForPrint)
            {
                print = true;
            }
            // Records where the cell was last drawn.
            LocationX = x;
            LocationY = y;

            // If the column being drawn is the Task Name column and the view has a Group then we apply a style to the cell 
            // as the row is part of a named group.
            int columnIndex = PColumn.ColumnIndex;
            // Named-group styling applies when the view has a group and a name column index, and
            // affects that column and every later one.
            bool hasNamedGroup = PColumn.ParentGrid.mView != null && !PColumn.ParentGrid.HasNoGroup
                && PColumn.ParentGrid.IndexOfNameColumnValue != -1 && columnIndex >= PColumn.ParentGrid.IndexOfNameColumnValue;

            // Hidden rows and zero-width columns draw nothing and leave the clip untouched.
            if (PRow.Visible && Width > 0)
            {
                // We need the cell text to position the text correctly, so we load the text here.
                _ = Text;

                // The smaller of the two zoom factors drives font and line scaling; e.g. 150% wide
                // and 80% tall uses 80.
                int xymin = Math.Min(xZoom, yZoom);

                // Any change in width, wrapping, font or text since the last draw re-measures the
                // row and may grow it before painting.
                if (mOldWidth != PColumn.Width || mOldContentWrap != PColumn.ContentWrapping || mOldFont != mFont || mOldText != Text)
                {
                    EnlargeTheRowToFitLargeFonts(true);
                    mOldContentWrap = PColumn.ContentWrapping;
                    mOldText = Text;
                    mOldFont = mFont;
                }

                // The first draw only records the width; later width changes also rebuild the
                // cached text width.
                if (mOldWidth != PColumn.Width)
                {
                    if (mOldWidth != -1)
                        ResetTextWidth();
                    mOldWidth = PColumn.Width;
                }

                // bw2 is the line width: the zoom factor capped at 1, e.g. 0.75 at 75% and 1 at
                // 150%.
                float bw2 = (xymin / 100f) < 1 ? (xymin / 100f) : 1;
                mFormat.Trimming = PColumn.ContentWrapping ? StringTrimming.Word : StringTrimming.Character;

                // Wrapping columns show only whole lines; others stay on one line.
                mFormat.FormatFlags = PColumn.ContentWrapping ? StringFormatFlags.LineLimit : StringFormatFlags.NoWrap;

                // Zoomed cell size; e.g. a 120-pixel column at 50% is 60 wide.
                float w = Width * xZoom / 100f, h = Height * yZoom / 100f;
                RectangleF r = new RectangleF(x, y, w, h);

                RectangleF rMainCell = r;
                // Saved clip, put back with Replace at the end of the call.
                Rectangle fontRectangle = g.Clip;

                // tmpFont keeps the style font so every swap below lasts only until mFont is
                // restored from it; without that, zoom scaling would compound on each draw.
                Font tmpFont = mFont;
                // Windows printing scales the font by zoom and then shrinks it in 0.1-point steps
                // until one line plus bw2 fits the zoomed height minus two line widths; e.g. with
                // h=12 and bw2=0.8 the line must measure under 10.4.
                if (print && Global.Platform == Platform.Windows)
                {
                    if (xymin != 100)
                    {
                        Font scaledFont = new Font(tmpFont.Name, (tmpFont.Size * xymin) / 100f, tmpFont.Style);
                        float textHeight = GraphicsForMeasurement.MeasureHeightFloat(scaledFont, print) + bw2;
                        if (textHeight >= (h - 2 * bw2))
                        {
                            while (textHeight >= (h - 2 * bw2) && scaledFont.Size > 0)
                            {
                                scaledFont = new Font(scaledFont.Name, scaledFont.Size - 0.1f, scaledFont.Style);
                                textHeight = GraphicsForMeasurement.MeasureHeightFloat(scaledFont, print) + bw2;
                            }
                        }
                        // A font shrunk to zero or below is replaced by a 1-point font.
                        if (scaledFont.Size <= 0)
                            scaledFont = new Font(scaledFont.Name, 1, scaledFont.Style);
                        mFont = new Font(scaledFont.Name, scaledFont.Size, scaledFont.Style);
                    }
                }
                else
                {
                    // Screen drawing and non-Windows printing just scale by zoom; e.g. a 10-point
                    // font at 80% becomes 8 points.
                    if (xymin != 100)
                        mFont = new Font(tmpFont.Name, (tmpFont.Size * xymin) / 100f, tmpFont.Style);
                }

                // Cells under concurrent edit draw in bold.
                if (ConcurentEditable)
                    mFont = new Font(mFont, FontStyle.Bold);

                if (IsPlaceHolderShown)
                    mFormat.Alignment = StringAlignment.Near;
                else
                    mFormat.Alignment = Alignment;

                Brush background = null;
                Velvario.MPPPCL.Mpp.Group.GroupBy groupStyle = null;

                // In named-group columns the row's item supplies a group style, whose pattern
                // becomes the cell background.
                if (hasNamedGroup && PRow.Tag != null && columnIndex >= PColumn.ParentGrid.IndexOfNameColumnValue)
                {
                    if (PRow.Tag is Task)
                        groupStyle = (PRow.Tag as Task).GroupStyle;
                    else if (PRow.Tag is Resource)
                        groupStyle = (PRow.Tag as Resource).GroupStyle;

                    if (groupStyle != null)
                    {
                        // For non-RGB colours only the low four bits are kept, e.g. 0x23 becomes
                        // 3; this writes back into the item's group style.
                        if (!groupStyle.ColorRGB)
                            groupStyle.CellBackground &= 15;

                        Color backColor = ScreenGantt.GetColor(groupStyle.CellBackground, groupStyle.ColorRGB);
                        Color foreColor = Color.White;

                        // The hatch brush is built from the style pattern with the computed
                        // background and white as foreground.
                        background = ScreenGantt.GetHatchBrush(groupStyle.Pattern, ref backColor, ref foreColor);
                    }
                }

                // Fixed cells use the group colour if any, else white when printing, else light
                // grey when the row or column is selected or the cell is selected but not focused,
                // else white.
                if (Fixed)
                {
                    if (background == null)
                    {
                        if (print)
                            background = new SolidBrush(Color.White);
                        else
                        {
                            if (PRow.Selected || PColumn.Selected || (Selected && !Focused))
                                background = new SolidBrush(Color.FromArgb(231, 227, 231));
                            else
                                background = new SolidBrush(Color.White);
                        }
                    }

                    g.FillRectangle(background, r);

                    // Printed fixed cells get a thin grey border extended bw2 upward; on screen
                    // they get a raised 3D edge.
                    if (print)
                    {
                        ControlPaint.DrawBorder(new Pen(Color.LightGray, bw2), g, new RectangleF(r.Left, r.Top - bw2, r.Width, r.Height + bw2), Color.LightGray, ButtonBorderStyle.Solid);
                    }
                    else
                    {
                        ControlPaint.DrawBorder3D(g, new Rectangle(r.X, r.Y, r.Width, r.Height), Border3DStyle.RaisedInner);
                    }
                }
                else
                {
                    if (background == null)
                    {
                        // Image cells default to white, text cells to the style background.
                        if (UseImages)
                            background = Brushes.White;
                        else
                            background = mBack;
                    }

                    // Order of precedence: row highlight (theme colour on screen, normal
                    // background in print), then silver for rows under concurrent edit in
                    // collaboration, then selection, then the normal background.
                    if (PRow.Highlighted && Global.app.AppSettings.ShowHighlight)
                    {
                        // Fills stop bw2 short of the right and bottom so the grid lines drawn
                        // later stay visible.
                        g.FillRectangle(print ? background : new SolidBrush(XPTheme.SystemColors_CellBackground), r.Left, r.Top, r.Width - bw2, r.Height - bw2);
                    }
                    else if (Global.app.InCollaboration && PRow.ConcurentEditable)
                    {
                        g.FillRectangle(new SolidBrush(Color.Silver), r);
                    }
                    else
                    {
                        // Unfocused selection uses the theme cell colour; a selected cell counts
                        // only while no editor is open.
                        if (!Focused && !print && (PRow.Selected || PColumn.Selected || (Selected && EditControl == null)))
                            g.FillRectangle(new SolidBrush(XPTheme.SystemColors_CellBackground), r.Left, r.Top, r.Width - bw2, r.Height - bw2);
                        else
                            g.FillRectangle(background, r.Left, r.Top, r.Width - bw2, r.Height - bw2);
                    }

                    // The collaborator colour is painted over whatever background was chosen.
                    if (ConcurentEditable)
                        g.FillRectangle(new SolidBrush(CollaborationColor), r.Left, r.Top, r.Width - bw2, r.Height - bw2);
                }

                // Text box moves right by bw2; on screen it also moves down and loses a line width
                // on each side.
                r.X += bw2;
                if (!print)
                {
                    r.Y += bw2;
                    r.Width -= 2 * bw2;
                    r.Height -= 2 * bw2;
                }

                // Indent applies only to indentable columns and only when the caller allows it.
                allowIndent = UseIndent & allowIndent;

                if (allowIndent)
                {
                    // Zoomed indent; e.g. Indent 40 at 50% moves the text 20 pixels right.
                    float ind = (Indent) * xZoom / 100f;
                    r.X += ind;
                    r.Width -= ind;
                }

                // Without the triangle the text moves back left by the full Indent, or by
                // Indent-14 for italic fonts; e.g. Indent 40 moves back 40 or 26.
                if (allowIndent && !allowPlusMinus)
                {
                    if (mFont.Italic)
                    {
                        r.X -= (Indent - 14); //Shift the text for better abilities indent;
                    }
                    else
                    {
                        r.X -= (Indent); //Shift the text for better abilities indent;
                    }
                }

                // The text box never shrinks below one pixel wide.
                if (r.Width < 1)
                    r.Width = 1;


                if (UseImages)
                {
                    // Image width comes from the first image, scaled by zoom, or 18 when the list
                    // is empty.
                    float imagew = Images.Count > 0 ? ((Image)Images[0]).Width * xZoom / 100f : 18;
                    // n may be fractional: w=40, bw2=1 and width 16 give 38/16=2.375, so with
                    // three images the loop runs for i=0, 1 and 2 and the third image is drawn
                    // even though it only partly fits.
                    float n = Math.Min(Images.Count, (w - 2 * bw2) / imagew);
                    float ix = x + 2 * bw2;
                    // Centred images start at x+(w-n*imagew)/2, e.g. w=40, n=2, imagew=16 gives
                    // x+4; far alignment starts two line widths and the strip width left of the
                    // right edge.
                    switch (Alignment)
                    {
                        case StringAlignment.Near:
                            ix = x + 2 * bw2;
                            break;
                        case StringAlignment.Center:
                            ix = x + (w - n * imagew) / 2;
                            break;
                        case StringAlignment.Far:
                            ix = x + w - 2 * bw2 - n * imagew;
                            break;
                    }
                    // Source rectangle for the unzoomed case, cropping each image to the cell
                    // width less four line widths and to the cell height.
                    Rectangle r2 = new Rectangle(0, 0, w - 4 * bw2, h);

                    for (int i = 0; i < n; i++)
                    {
                        Image img = (Image)Images[i];
                        // At 100% images are drawn at integer positions, cropped by r2 and spaced
                        // one pixel apart; otherwise they are scaled by the smaller zoom and
                        // spaced by one line width.
                        if (xZoom == 100)
                        {
                            g.DrawImage(img, (int)ix, (int)y, r2, GraphicsUnit.Pixel);
                            ix += img.Width + 1;
                        }
                        else
                        {
                            g.DrawImage(img, ix, y, img.Width * xymin / 100f, img.Height * xymin / 100f);
                            ix += img.Width * xymin / 100f + 1 * bw2;
                        }
                    }
                }
                else
                {
                    // In the team planner an overallocated resource name turns red; mColor stays
                    // red until RefreshText, UpdateStyle or a new style reapplies the colour.
                    if (PRow.ParentGrid.ScreenType == ScreenTypes.TeamPlanner && PColumn.FieldType == (int)kMPP_Field.ResourceName && Tag != null && ((Resource)Tag).Overallocated.Bool)
                    {
                        mColor = Color.Red;
                    }
                    // Team planner field 144 draws unscheduled assignment bars inside the cell
                    // instead of text.
                    if (PRow.ParentGrid.ScreenType == ScreenTypes.TeamPlanner && PColumn.FieldType == 144)
                    {
                        int textLines = PRow.ParentGrid.mView.TPLayout.Textlines;
                        // Bar height is looked up by the layout's text line count, which is
                        // 1-based.
                        int barHeight = ViewData.BarHeightListUnscheduled[textLines - 1];
                        int rollup = PRow.ParentGrid.mView.TPLayout.Rollup;

                        // The unassigned grid, recognised by its control name, collects
                        // unscheduled assignments that have no resource.
                        if (PRow.ParentGrid.Name == "gridControlUnassigned")
                        {
                            ArrayList ra = new ArrayList();
                            foreach (ResourceAssignment resAssign in PRow.ParentGrid.mView.mFile.AllResourceAssignments)
                            {
                                if (resAssign.IsUnscheduled && resAssign.Resource == null)
                                {
                                    // With a rollup level set, each assignment is shown against an
                                    // ancestor: the task walks up while its outline level exceeds
                                    // the rollup level and is above 1; e.g. rollup 1 turns a
                                    // level-3 task into its level-1 ancestor, paired with the
                                    // cell's Tag in a new assignment.
                                    if (rollup != 0)
                                    {
                                        Task ownTask = resAssign.Task;
                                        while (rollup < ownTask.OutlineLevel && ownTask.OutlineLevel > 1)
                                        {
                                            ownTask = ownTask.ParentTask;
                                        }
                                        ResourceAssignment rresAssign = new ResourceAssignment(ownTask, (Resource)Tag);
                                        ra.Add(rresAssign);
                                    }
                                    else
                                    {
                                        ra.Add(resAssign);
                                    }
                                }
                            }

                            // More than one bar asks for count*(barHeight+3) pixels; e.g. three
                            // 20-pixel bars ask for 69.
                            if (ra.Count > 1)
                            {
                                int hei = ra.Count * (barHeight + 3);
                                SetRowHeight(true, hei);
                            }

                            int yy = 0;
                            // Bars stack from 2 pixels below the text top, each barHeight+7 pixels
                            // below the previous one.
                            int barTop = (int)r.Y + 2;
                            foreach (ResourceAssignment resAssign in ra)
                            {
                                // The packed integers are split with the low byte as red, the next
                                // as green and the third as blue; the border uses alpha 180 and
                                // the fill runs vertically from alpha 155 to 255.
                                int gradientColor = 13550872; Int32 borderColor = 10192177;
                                Pen borderPen = new Pen(Color.FromArgb(180, Color.FromArgb(borderColor & 255, (borderColor & 65280) >> 8, (borderColor & 16711680) >> 16)));
                                Rectangle barRect = new Rectangle(r.X, barTop + (barHeight + 7) * yy, r.Width, barHeight);
                                LinearGradientBrush linearGradientBrush = new LinearGradientBrush((RectangleF)barRect, Color.FromArgb(155, Color.FromArgb(gradientColor & 255, (gradientColor & 65280) >> 8, (gradientColor & 16711680) >> 16)), Color.FromArgb(255, Color.FromArgb(gradientColor & 255, (gradientColor & 65280) >> 8, (gradientColor & 16711680) >> 16)), 90);
                                g.FillRectangle(linearGradientBrush, barRect);
                                g.DrawRectangle(borderPen, barRect);

                                g.DrawString(resAssign.Task.Name, mFont, new SolidBrush(mColor), barRect, mFormat);
                                // Stores the drawn bar's horizontal span, top and height on the
                                // assignment.
                                resAssign.DrawStart = barRect.Left;
                                resAssign.DrawFinish = barRect.Right;
                                resAssign.DrawOffset = new MPPPoint(0, barRect.Top);
                                resAssign.DrawHeight = barRect.Height;
                                yy++;
                            }
                        }
                        else
                        {
                            // In other grids the bars come from the resource's rollup assignments.
                            if (Tag != null)
                            {
                                int assCount = ((Resource)Tag).RollupAssignments.Rows;

                                int assUnscCount = ((Resource)Tag).RollupAssignments.RowsUnscheduled;
                                // Expanded rows grow to fit every assignment; when there are more
                                // assignments than unscheduled ones, the team planner bar height
                                // is used and the row is sized again with it.
                                if (assCount > 1 && PRow.Expanded)
                                {
                                    int hei = assCount * barHeight;
                                    SetRowHeight(true, hei);
                                }
                                if (assCount > assUnscCount && PRow.Expanded)
                                {
                                    barHeight = ViewData.BarHeightListTeamPlanner[textLines - 1];
                                    int hei = assCount * barHeight;
                                    SetRowHeight(true, hei);
                                }

                                int yy = 0;
                                foreach (ResourceAssignment resAssign in ((Resource)Tag).RollupAssignments.Unscheduled)
                                {
                                    int gradientColor = 13550872; Int32 borderColor = 10192177;
                                    Pen borderPen = new Pen(Color.FromArgb(180, Color.FromArgb(borderColor & 255, (borderColor & 65280) >> 8, (borderColor & 16711680) >> 16)));
                                    Rectangle barRect = new Rectangle(r.X, r.Y + barHeight * yy + 2, r.Width, barHeight);
                                    LinearGradientBrush linearGradientBrush = new LinearGradientBrush((RectangleF)barRect, Color.FromArgb(155, Color.FromArgb(gradientColor & 255, (gradientColor & 65280) >> 8, (gradientColor & 16711680) >> 16)), Color.FromArgb(255, Color.FromArgb(gradientColor & 255, (gradientColor & 65280) >> 8, (gradientColor & 16711680) >> 16)), 90);
                                    g.FillRectangle(linearGradientBrush, barRect);
                                    g.DrawRectangle(borderPen, barRect);

                                    // Collapsed rows with several unscheduled assignments draw a
                                    // single bar with the count, e.g. '3 assignments', and stop.
                                    if (!PRow.Expanded && assUnscCount > 1)
                                    {
                                        g.DrawString(assUnscCount + " assignments", mFont, new SolidBrush(mColor), barRect, mFormat);
                                        break;
                                    }

                                    g.DrawString(resAssign.Task.Name, mFont, new SolidBrush(mColor), barRect, mFormat);
                                    resAssign.DrawStart = barRect.Left;
                                    resAssign.DrawFinish = barRect.Right;
                                    resAssign.DrawOffset = new MPPPoint(0, barRect.Top);
                                    resAssign.DrawHeight = barRect.Height;
                                    yy++;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Hyperlink columns use the same field ranges as SharedConstruct; their
                        // text is blue and underlined only when HasHyperlink is set.
                        bool isHyperlinkColumn = false;
                        if (PColumn.ColumnType == ClassType.Task && PColumn.FieldType >= 217 && PColumn.FieldType <= 220)
                            isHyperlinkColumn = true;
                        if (PColumn.ColumnType == ClassType.Resource && PColumn.FieldType >= 138 && PColumn.FieldType <= 141)
                            isHyperlinkColumn = true;

                        if (isHyperlinkColumn)
                        {
                            if (HasHyperlink)
                                g.DrawString(Text, new Font(mFont, FontStyle.Underline), new SolidBrush(Color.Blue), r, mFormat, 0, false);
                            else
                                g.DrawString(Text, mFont, new SolidBrush(mColor), r, mFormat, 0, false);
                        }
                        else if (isHyperlink)
                        {
                            // Text recognised as a URL by SetText is drawn blue and underlined.
                            g.DrawString(Text, new Font(mFont, FontStyle.Underline), new SolidBrush(Color.Blue), r, mFormat, 0, false);
                        }
                        else
                        {
                            // On screen the text starts bw2 higher and gets 3 extra pixels of
                            // width; in print it starts bw2 lower.
                            RectangleF nr;
                            if (!print)
                                nr = new RectangleF(r.X, r.Y - bw2, r.Width + 3, r.Height);
                            else
                                nr = new RectangleF(r.X, r.Y + bw2, r.Width, r.Height);

                            // On non-Windows platforms fonts other than Arial switch to pixel
                            // units: listed hand-style fonts grow by one pixel and re-check the
                            // row height, other fonts shrink to their height minus 3 pixels, at
                            // least 1.
                            if (!print || Global.Platform != Platform.Windows)
                            {
                                if (mFont.Name != "Arial" && Global.Platform != Platform.Windows)
                                {
                                    if (Global.HandStyleFonts.Contains(mFont.Name))
                                    {
                                        mFont = new Font(mFont.Name, mFont.Size + 1, mFont.Style, GraphicsUnit.Pixel);
                                        EnlargeTheRowToFitLargeFonts(true);
                                    }
                                    else
                                    {
                                        mFont = new Font(mFont.Name, mFont.Height <= 3 ? 1 : mFont.Height - 3, mFont.Style, GraphicsUnit.Pixel);
                                    }
                                }
                            }

                            if (!print)
                            {
                                if (PColumn.ColumnType == ClassType.Task && PColumn.FieldType == (int)kMPP_Field.ResourceNames)
                                {
                                    // Without team members the names are drawn as one
                                    // comma-separated string.
                                    if (m_ResourceNamesDrawingCache.NumberOfTeamMembers == 0)
                                    {
                                        // Just draw the text using our custom text renderer.
                                        string text = string.Join(", ", m_ResourceNamesDrawingCache.ResourceNameInfoCache.Select(resNameInfo => resNameInfo.Text));

                                        mFormat.Trimming = PColumn.ContentWrapping ? StringTrimming.Word : StringTrimming.Character;
                                        TextRenderer.DrawText(g, text, mFont, nr.X, nr.Y, nr.Width, nr.Height, mColor, mFormat);
                                    }
                                    else
                                    {
                                        // Draw each resource individually & draw team member icons where needed.
                                        if (mFormat.Alignment == StringAlignment.Far || mFormat.Alignment == StringAlignment.Center)
                                        {
                                            //Count the display width of all the items if format is right or center to get them aligned correctly.
                                            int drawingWidth = 0;
                                            // Right or centre alignment is done by hand: this pass
                                            // sums 14 pixels per team icon and each measured name
                                            // with its comma, using the same stop rules as the
                                            // drawing loop, before nr.X is moved.
                                            float resourceXMin = nr.X;
                                            foreach (ResourceNameInfo resNameInfo in m_ResourceNamesDrawingCache.ResourceNameInfoCache)
                                            {
                                                if (nr.Width <= 0)
                                                    break;

                                                if (AlveTra.Images.IconTeamMember.Image != null && resNameInfo.IsTeamMember)
                                                {
                                                    if (nr.Width - 15 <= 0)
                                                        break;

                                                    drawingWidth += 14;// include width for team member icon + x offset
                                                }

                                                // Every name but the last gets a trailing comma;
                                                // e.g. A, B and C draw as 'A,', 'B,' and 'C'.
                                                string resourceName = (m_ResourceNamesDrawingCache.ResourceNameInfoCache.Last.Value != resNameInfo && m_ResourceNamesDrawingCache.ResourceNameInfoCache.Count > 0) ? (resNameInfo.Text + ",") : resNameInfo.Text;
                                                mFormat.Trimming = PColumn.ContentWrapping ? StringTrimming.Word : StringTrimming.Character;
                                                int textWidth = (int)Math.Ceiling((double)g.MeasureStringExact(resourceName, mFont).Width);
                                                // On iOS the measured width is cut by 30%, e.g. 100
                                                // becomes 70.
                                                if (Global.Platform == Platform.IOS)
                                                    textWidth = (int)Math.Floor(textWidth - textWidth * 0.3);

                                                drawingWidth += textWidth; // width for resource and comma
                                            }

                                            //Align to right or center 
                                            if (mFormat.Alignment == StringAlignment.Far)
                                            {
                                                // Far: start at the right edge minus the total width
                                                // minus 4, e.g. width 200 and total 150 move X by
                                                // 46; centre moves by half the spare room, and
                                                // neither may go left of the original X.
                                                nr.X += (nr.Width - drawingWidth) - 4;
                                            }
                                            else if (mFormat.Alignment == StringAlignment.Center)
                                            {
                                                nr.X += (nr.Width - drawingWidth) / 2;
                                            }
                                            nr.X = nr.X < resourceXMin ? resourceXMin : nr.X;
                                            // Alignment is now built into nr.X, so names are drawn
                                            // left to right; Draw resets the alignment on its next
                                            // call.
                                            mFormat.Alignment = StringAlignment.Near;
                                        }

                                        bool shouldAdjustWithTeamMemberOffset = false;
                                        // On tablets, if any name is a team member, every name is
                                        // drawn 3 pixels lower.
                                        if (Global.IsTablet && AlveTra.Images.IconTeamMember.Image != null)
                                        {
                                            shouldAdjustWithTeamMemberOffset = m_ResourceNamesDrawingCache.ResourceNameInfoCache.Count(res => res.IsTeamMember) > 0;
                                        }

                                        foreach (ResourceNameInfo resNameInfo in m_ResourceNamesDrawingCache.ResourceNameInfoCache)
                                        {
                                            // Each name's start is recorded before drawing;
                                            // OnMouseMove tests the mouse against X to X+Width.
                                            resNameInfo.X = (int)nr.X;
                                            resNameInfo.Y = (int)nr.Y;

                                            // Drawing stops once width runs out; a team icon needs
                                            // more than 15 pixels left.
                                            if (nr.Width <= 0)
                                                break;

                                            if (AlveTra.Images.IconTeamMember.Image != null && resNameInfo.IsTeamMember)
                                            {
                                                if (nr.Width - 15 <= 0)
                                                    break;

                                                g.DrawImage(AlveTra.Images.IconTeamMember.Image, (int)nr.X, (int)nr.Y + 2);
                                                nr.X += 14;//acount for x offset
                                                nr.Width -= 14;//acount for x offset
                                            }

                                            string resourceName = (m_ResourceNamesDrawingCache.ResourceNameInfoCache.Last.Value != resNameInfo && m_ResourceNamesDrawingCache.ResourceNameInfoCache.Count > 0) ? (resNameInfo.Text + ",") : resNameInfo.Text;
                                            mFormat.Trimming = PColumn.ContentWrapping ? StringTrimming.Word : StringTrimming.Character;
                                            TextRenderer.DrawText(g, resourceName, mFont, nr.X, nr.Y + (shouldAdjustWithTeamMemberOffset ? 3 : 0), nr.Width, nr.Height, mColor, mFormat);

                                            //calculate text width
                                            int textWidth = (int)Math.Ceiling((double)g.MeasureStringExact(resourceName, mFont).Width);
                                            // iOS width correction: 25% on versions above 13, 30%
                                            // otherwise; e.g. 100 becomes 75 or 70.
                                            if (Global.Platform == Platform.IOS)
                                            {
                                                if (Global.IosVersionGreaterThan13)
                                                    textWidth = (int)Math.Floor(textWidth - textWidth*0.25);
                                                else
                                                    textWidth = (int)Math.Floor(textWidth - textWidth*0.3);
                                            }

                                            nr.X += textWidth;
                                            nr.Width -= textWidth;

                                            // Hit width adds 7 plus the icon width for team
                                            // members; e.g. text 60 with a 14-pixel icon gives 81.
                                            resNameInfo.Width = textWidth + (resNameInfo.IsTeamMember ? 7 + AlveTra.Images.IconTeamMember.Image.Width : 0);//also add x offset
                                        }
                                    }
                                }
                                else
                                {
                                    // Any other text draws in one call with the cell format.
                                    TextRenderer.DrawText(g, Text, mFont, nr.X, nr.Y, nr.Width, nr.Height, mColor, mFormat);
                                }
                            }
                            else
                            {
                                // Printing uses a cloned format; far-aligned text moves left by
                                // bw2 and loses bw2 of width.
                                StringFormat printFormat = this.mFormat.Clone();

                                if (printFormat.Alignment == StringAlignment.Far)
                                    nr = new RectangleF(r.X-bw2, r.Y, r.Width-bw2, r.Height);
                                g.DrawString(Text, mFont, new SolidBrush(mColor), nr, printFormat, 0, print);
                            }
                        }
                    }

                    allowPlusMinus = ShowPlusMinus & allowPlusMinus;

                    // The triangle is drawn only on screen, for rows with HasPlusMinus, using
                    // image 0 for collapsed rows or rows whose subproject still has to load, and
                    // image 1 otherwise.
                    if (PRow.HasPlusMinus & allowPlusMinus && !print)
                    {
                        Image img = PlusMinus.TriangleImages.Images[(!PRow.Expanded || PRow.MustLoadSubProject) ? 0 : 1];

                        // The triangle sits 13 pixels left of the text start; e.g. text at X=40
                        // puts it at 27. It is skipped when its 9 pixels would leave the cell.
                        int ix = ((int)r.X) - 14 + 1;

                        if (ix >= rMainCell.X && ix + 9 < rMainCell.Right)
                            g.DrawImage(img, ix, (int)r.Y + 2);
                    }
                }

                // When printing, the pens passed in are resized to the line width, which changes
                // the caller's pen objects.
                if (print)
                {
                    mVPen.Width = bw2; mHPen.Width = bw2;
                    if (pagePen != null)
                        pagePen.Width = bw2;
                }

                // Normal cells draw right and bottom lines, plus a top line when a page pen is
                // given; fixed cells get lines only when printing with both title pens.
                if (!Fixed)
                {
                    g.DrawLine(mVPen, x + w - bw2, y, x + w - bw2, y + h - bw2);
                    g.DrawLine(mHPen, x, y + h - bw2, x + w - bw2, y + h - bw2);
                    if (pagePen != null)
                        g.DrawLine(pagePen, x, y - bw2, x + w - bw2, y - bw2);
                }
                else
                {
                    if (print && hTitlePen != null && vTitlePen != null)
                    {
                        vTitlePen.Width = bw2;
                        hTitlePen.Width = bw2;
                        g.DrawLine(vTitlePen, x + w - bw2, y, x + w - bw2, y + h - bw2);
                        g.DrawLine(hTitlePen, x, y + h - bw2, x + w - bw2, y + h - bw2);
                        g.DrawLine(hTitlePen, x, y - bw2, x + w - bw2, y - bw2);
                    }
                }

                // In the name column of a grouped view, one stripe is painted per ancestor row
                // with a group style, unless the row is highlighted or selected without focus.
                if (hasNamedGroup && columnIndex == PColumn.ParentGrid.IndexOfNameColumnValue)
                {
                    for (TRow row = PRow.Parent; row != null; row = row.Parent)
                    {
                        if (row.Tag is Task)
                            groupStyle = (row.Tag as Task).GroupStyle;
                        else if (row.Tag is Resource)
                            groupStyle = (row.Tag as Resource).GroupStyle;

                        if (groupStyle != null && !PRow.Highlighted)
                        {
                            if ((!PRow.Selected && !PColumn.Selected && !Selected) || Focused)
                            {
                                if (!groupStyle.ColorRGB)
                                    groupStyle.CellBackground &= 15;

                                Color backColor = ScreenGantt.GetColor(groupStyle.CellBackground, groupStyle.ColorRGB);
                                Color foreColor = Color.White;

                                Brush groupBackground = ScreenGantt.GetHatchBrush(groupStyle.Pattern, ref backColor, ref foreColor);

                                // Stripe x starts at the cell's left, not left of -15, then moves
                                // by the ancestor cell's indent minus 14, scaled; e.g. left 0,
                                // indent 28 at 100% gives 14, with a 14-pixel stripe.
                                int gx = Math.Max(-15, (int)rMainCell.Left);
                                var cell = row.Cells[columnIndex];
                                if (cell.UseIndent) gx += (cell.Indent - 14) * xZoom / 100;
                                g.FillRectangle(groupBackground, gx, rMainCell.Top, 14 * xZoom / 100, rMainCell.Height + 2);
                            }
                        }
                    }
                }

                // Collaborator outline, 2 pixels wide, only when the colour is not already used as
                // a fill.
                if (CollaborationColor != Color.Transparent && !ConcurentEditable)
                {
                    Pen CollaborationPen = new Pen(new SolidBrush(CollaborationColor), 2);
                    g.DrawRectangle(CollaborationPen, x, y, w-1, h-1);
                }

                // Custom borders are drawn on screen only, 2 pixels wide in one fixed colour.
                if (!print)
                {
                    Pen subrofPen = new Pen(new SolidBrush(Color.FromArgb(255, 49, 117, 41)), 2);
                    if (TopBorder)
                        g.DrawLine(subrofPen, x, y, x + w, y);
                    if (BottomBorder)
                        g.DrawLine(subrofPen, x, y + h - 1, x + w, y + h - 1);
                    if (LeftBorder)
                        g.DrawLine(subrofPen, x, y, x, y + h);
                    if (RightBorder)
                        g.DrawLine(subrofPen, x + w - 1, y, x + w - 1, y + h);
                }

                // Restores the style font, undoing the zoom, bold and platform swaps above.
                mFont = tmpFont;

                // Puts back the clip saved at the start.
                g.SetClip(fontRectangle, CombineMode.Replace);
            }

        }
        #endregion

        #region Utils
        /// <summary>
        /// Проверяет, находится ли курсор над ячейкой или нет.
        /// </summary>
        public bool IsMouseEntered { get; private set; }

        /// <summary>
        /// Вызывается когда курсор входит в ячейку. Устанавливает флаг IsMouseEntered.
        /// </summary>
        public void OnMouseEnter(int x, int y)
        {
            // Entering a resource names cell resets the hover counter and hovered name, so a
            // delayed hover scheduled earlier no longer matches and is dropped.
            IsMouseEntered = true;

            if (PColumn.FieldType == (int)kMPP_Field.ResourceNames)
            {
                m_TeamMemberResourceHoverEventId = 0;
                m_ResourceInfoMouseOver = null;
            }
        }

        /// <summary>
        /// Вызывается когда курсор покидает ячейку. Сбрывывает флаг IsMouseEntered.
        /// </summary>
        public void OnMouseLeave()
        {
            IsMouseEntered = false;

            // Leaving a resource names cell runs the team-member leave logic for the name still
            // under the mouse.
            if (PColumn.FieldType == (int)kMPP_Field.ResourceNames)
            {
                if (m_ResourceInfoMouseOver != null)
                    OnMouseLeave_TeamMemberResource(m_ResourceInfoMouseOver);
            }
        }

        /// <summary>
        /// Per-cell list of assigned resource names in display order, filled by GetResourceNames
        /// and given positions by Draw; NumberOfTeamMembers decides whether Draw takes the per-name
        /// path.
        /// </summary>
        public class ResourceNamesDrawingCache
        {
            public readonly LinkedList<ResourceNameInfo> ResourceNameInfoCache = new LinkedList<ResourceNameInfo>();
            public int NumberOfTeamMembers;
            public string FullText = string.Empty;
            public int TeamMemberIconWidth = 14;
        }

        /// <summary>
        /// ResourceName is the lookup key and Text what is shown; X, Y and Width are written by
        /// Draw and read by the hover logic.
        /// </summary>
        public class ResourceNameInfo
        {
            public string ResourceName;
            public string Text;
            public bool IsTeamMember;

            public int X;
            public int Y;
            public int Width;
        }

        /// <summary>
        /// Debounces hovering: switching names first runs leave for the old one, then each call
        /// bumps the counter and schedules a 400 ms continuation that proceeds only if no newer
        /// enter or leave changed it; e.g. crossing two names within 400 ms opens the panel only
        /// for the second.
        /// </summary>
        private void OnMouseEnter_TeamMemberResource(ResourceNameInfo teamMemberResourceInfo, int x, int y)
        {
            if (!Velvario.TeamScheduling.TeamWorkSchedule.Active)
                return;

            if (PColumn.FieldType != (int)kMPP_Field.ResourceNames)
                return;

            if (m_ResourceInfoMouseOver != teamMemberResourceInfo)
            {
                this.OnMouseLeave_TeamMemberResource(m_ResourceInfoMouseOver);
                this.m_ResourceInfoMouseOver = teamMemberResourceInfo;
            }

            m_TeamMemberResourceHoverEventId++;
            var cachedEventId = m_TeamMemberResourceHoverEventId;
            // FromCurrentSynchronizationContext needs a context on the calling thread and runs the
            // continuation back on it.
            System.Threading.Tasks.Task.Delay(400).ContinueWith((t) =>
            {
                if (cachedEventId != m_TeamMemberResourceHoverEventId)
                    return;

                OnMouseHover_TeamMemberResource(this.m_ResourceInfoMouseOver);
            }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Name currently under the mouse in this cell, or null.
        /// </summary>
        public ResourceNameInfo m_ResourceInfoMouseOver;
        /// <summary>
        /// Hover counter; every change invalidates pending delayed hovers.
        /// </summary>
        long m_TeamMemberResourceHoverEventId;

        /// <summary>
        /// Clears hover state, bumps the counter so a pending delayed hover is dropped, and hides
        /// the floating panel when it is visible and the mouse is not over it.
        /// </summary>
        private void OnMouseLeave_TeamMemberResource(ResourceNameInfo teamMemberResourceInfo)
        {
            if (!Velvario.TeamScheduling.TeamWorkSchedule.Active)
                return;

            if (PColumn.FieldType != (int)kMPP_Field.ResourceNames)
                return;

            if (m_ResourceInfoMouseOver == null)
                return;

            m_ResourceInfoMouseOver = null;
            this.m_HoveredTeamMemberResourceName = null;
            m_TeamMemberResourceHoverEventId++;

            if (Velvario.TeamScheduling.TeamSchedulingAppInterop.GetWorkScheduleFloatingPanelIsVisible() && !Velvario.TeamScheduling.TeamSchedulingAppInterop.GetWorkScheduleFloatingPanelIsMouseOver())
                Velvario.TeamScheduling.TeamSchedulingAppInterop.HideWorkScheduleFloatingPanel();
        }

        /// <summary>
        /// Name whose panel was last requested, used to tell a new hover from a repeated one.
        /// </summary>
        ResourceNameInfo m_HoveredTeamMemberResourceName;

        /// <summary>
        /// Opens the schedule panel when the hovered name changed or the panel is hidden; the
        /// resource is found by name among those with an email, and the panel opens at the name's
        /// drawn position for the task's start date, or today for non-task rows.
        /// </summary>
        private void OnMouseHover_TeamMemberResource(ResourceNameInfo teamMemberResourceInfo)
        {
            if (!Global.app.CanUseTeamScheduling())
                return;

            if (PColumn.FieldType != (int)kMPP_Field.ResourceNames)
                return;

            bool newResourceHovering = m_HoveredTeamMemberResourceName != teamMemberResourceInfo;
            this.m_HoveredTeamMemberResourceName = teamMemberResourceInfo;

            if (newResourceHovering || !Velvario.TeamScheduling.TeamSchedulingAppInterop.GetWorkScheduleFloatingPanelIsVisible())
            {
                var resource = GetResourceWithEmailByName(this.m_HoveredTeamMemberResourceName.ResourceName);
                if (resource != null)
                {
                    var resourceEmailLower = resource.EmailAddress.ToLower();
                    var selectedDate = DateTime.Today;
                    var task = PRow.Tag as Task;
                    if (task != null)
                        selectedDate = task.Start.Date;
                    var point = new PointF(m_HoveredTeamMemberResourceName.X, m_HoveredTeamMemberResourceName.Y);
                    // Lower edge is the nearer of row height and cell height below the name, minus
                    // 2; e.g. Y 100, RowHeight 20 and Height 40 give 118.
                    var y2 = Math.Min(point.Y + this.PRow.RowHeight, point.Y + this.Height - 1) - 2;
                    PRow.ParentGrid.ShowWorkScheduleFloatingPanelForResource((float)point.X, (float)point.Y, (float)y2, selectedDate, resourceEmailLower);
                }
            }
        }

        /// <summary>
        /// Returns the first resource with this exact name that has an email; same-named resources
        /// without an email are skipped.
        /// </summary>
        private Resource GetResourceWithEmailByName(string name)
        {
            foreach (Resource resource in this.PColumn.ParentGrid.mFile.GetAllResources().Cast<Resource>())
            {
                if (string.IsNullOrEmpty(resource.EmailAddress))
                    continue;

                if (resource.Name == name)
                    return resource;
            }

            return null;
        }

        /// <summary>
        /// Вызывается когда мышь переходит в пределах той же ячейки.
        /// </summary>
        public void OnMouseMove(int x, int y)
        {
            // A move with no prior enter counts as entering.
            if (!IsMouseEntered)
                OnMouseEnter(x, y);

            if (Velvario.TeamScheduling.TeamWorkSchedule.Active)
            {
                if (this.PColumn.FieldType == (int)kMPP_Field.ResourceNames)
                {
                    // Hit test against the spans Draw recorded, comparing x only; the first span
                    // covering x wins.
                    var resInfo = this.m_ResourceNamesDrawingCache.ResourceNameInfoCache.FirstOrDefault(info => x >= info.X && x <= (info.X + info.Width));

                    var mouseOverChanged = this.m_ResourceInfoMouseOver != resInfo;

                    if (mouseOverChanged)
                    {
                        // Leave logic runs only when the name under the mouse changed and the old
                        // name was a team member.
                        if (this.m_ResourceInfoMouseOver?.IsTeamMember ?? false)
                            this.OnMouseLeave_TeamMemberResource(this.m_ResourceInfoMouseOver);
                    }

                    // Over a non-member name or empty space the panel hides unless the mouse is on
                    // it.
                    if (resInfo == null || !resInfo.IsTeamMember)
                    {
                        if (!Velvario.TeamScheduling.TeamSchedulingAppInterop.GetWorkScheduleFloatingPanelIsMouseOver())
                            Velvario.TeamScheduling.TeamSchedulingAppInterop.HideWorkScheduleFloatingPanel();
                    }

                    if (resInfo != null && resInfo.IsTeamMember)
                    {
                        // Only a newly entered team member name starts the delayed hover.
                        if (mouseOverChanged)
                            OnMouseEnter_TeamMemberResource(resInfo, x, y);
                    }
                }
                else
                {
                    // Other columns hide the panel under the same rule.
                    if (!Velvario.TeamScheduling.TeamSchedulingAppInterop.GetWorkScheduleFloatingPanelIsMouseOver())
                        Velvario.TeamScheduling.TeamSchedulingAppInterop.HideWorkScheduleFloatingPanel();
                }
            }

            // Column header tooltips are checked on every move.
            PRow.ParentGrid.HideColumnTooltipForColumnIfNeeded();
        }
        #endregion

        /// <summary>
        /// Result of an edit passed back to the grid; NewItemAdded starts false and OnUpdateField
        /// sets it when an item was inserted or the change needs a broader refresh.
        /// </summary>
        public class UpdateFieldEventArgs : EventArgs
        {
            private bool newItemAdded;
            private object newItem;

            public UpdateFieldEventArgs()
            {
                this.newItemAdded = false;
            }

            public bool NewItemAdded
            {
                get { return newItemAdded; }
                set { newItemAdded = value; }
            }

            public object NewItem
            {
                get { return newItem; }
                set { newItem = value; }
            }
        }

        /// <summary>
        /// callback is the continuation the handler invokes when an edit path finishes with it.
        /// </summary>
        public delegate void UpdateFieldDelegate(object sender, UpdateFieldEventArgs e, Action callback);

        public Func<string> GetNewText;

        /// <summary>
        /// Static hook shared by all cells; when set, task edits go through it with a completion
        /// action instead of calling Task.SetField directly.
        /// </summary>
        public static Action<Task, int, string, Action> TaskSetField;
        /// <summary>
        /// Set to OnUpdateField by GetEditControl for editable fields.
        /// </summary>
        public UpdateFieldDelegate UpdateField;

        /// <summary>
        /// Writes the editor's text into the model: guards, a tablet empty-row shortcut,
        /// collaboration routing, insertion of a new task or resource for empty rows, then the edit
        /// of an existing item. The direct paths never invoke callback; it runs in the tablet and
        /// collaboration exits, in the TaskSetField continuations and after exceptions.
        /// </summary>
        private void OnUpdateField(object sender, UpdateFieldEventArgs e, Action callback)
        {
            if (this.PColumn == null || this.PColumn.ParentGrid == null)
                return;

            MPPFile mppFile = PColumn.ParentGrid.mFile;
            try
            {
                if (mppFile == null)
                    return;

                // The sender must be a Control; its Text is the new value.
                var newText = ((Control)sender).Text;

                // On tablets an empty entry ends the edit with no change when the cell has no item
                // or every cell from index 1 on is empty.
                if (Global.IsTablet && string.IsNullOrEmpty(newText))
                {
                    if (this.Tag == null)
                    {
                        callback?.Invoke();
                        return;
                    }

                    if (this.PRow != null)
                    {
                        bool isEmpty = true;
                        for (int i = 1; i < this.PRow.Cells.Count; i++)
                        {
                            if (!string.IsNullOrEmpty(this.PRow.Cells[i].Text))
                                isEmpty = false;
                        }

                        if (isEmpty)
                        {
                            callback?.Invoke();
                            return;
                        }
                    }
                }

                // =========== COLLABORATIVE GANTT ============
                if (Global.app.InCollaboration)
                {
                    // In collaboration the active view must be a CollaborativeGanttChart, and the
                    // task comes from the grid's focused cell.
                    CollaborativeGanttChart c = (CollaborativeGanttChart)Global.app.activeView;
                    c.WasEditting = true;

                    Task t = (Task)c.gridControl.FocusedCell.Tag;
                    // Constraint type edits go through SetConstraintType, which also sets the
                    // constraint date.
                    bool specialConstraintTypeCase = PColumn.FieldType == (int)kMPP_Field.ConstraintType;

                    var teamMembers = new Global.TeamMember[] { };
                    // ResourceNames edits pass the team member list along when the delegate
                    // exists.
                    if (PColumn.FieldType == (int)kMPP_Field.ResourceNames)
                    {
                        if (Global.UPSGetTeamMembers != null)
                            teamMembers = Global.UPSGetTeamMembers().ToArray();
                    }

                    if (t == null)
                    {
                        // Empty row: the task is inserted remotely first and the field is set in a
                        // continuation with the new task's id; callback below runs without waiting
                        // for that continuation.
                        int rowIndex = PRow.ParentGrid.TRowsEmpty.IndexOf(c.gridControl.FocusedCell.PRow);
                        CollaborationManager.Instance.InsertTaskOnEmptyRows(rowIndex).ContinueWith((taskResult) =>
                        {
                            if (!specialConstraintTypeCase)
                            {
                                try
                                {
                                    CollaborationManager.Instance.SetField(taskResult.Result, PColumn.FieldType, newText, teamMembers);
                                }
                                catch (MPPPredecessorsException except)
                                {
                                    mppFile?.ShowPredecessorsExceptionMessageForTasks?.Invoke(except.GetPredecessorExceptionMessage(mppFile.Lang));
                                }
                            }
                            else
                            {
                                SetConstraintType(mppFile, null, newText, true, taskResult.Result);
                            }
                        });
                    }
                    else
                    {
                        if (!specialConstraintTypeCase)
                        {
                            try
                            {
                                CollaborationManager.Instance.SetField(t.UniqueID, PColumn.FieldType, newText, teamMembers);
                            }
                            catch (MPPPredecessorsException except)
                            {
                                mppFile?.ShowPredecessorsExceptionMessageForTasks?.Invoke(except.GetPredecessorExceptionMessage(mppFile.Lang));
                            }
                        }
                        else
                        {
                            SetConstraintType(mppFile, t, newText, false, t.UniqueID);
                        }
                    }

                    callback?.Invoke();

                    return;
                }
                // =============================================

                object cellTag = Tag;

                // Outside collaboration, an empty row gets a new item inserted at its position.
                if (cellTag == null)
                {
                    if (PColumn.ParentGrid.mView.ItemsType == ClassType.Task)
                    {
                        //Вставка новой задачи
                        int curRow = PRow.ParentGrid.GetIndex(PRow);

                        Task currentTask = null;

                        // The task is inserted first, then SetAllItems rebuilds the grid items.
                        currentTask = PRow.ParentGrid.mView.InsertTask(curRow);

                        PRow.ParentGrid.SetAllItems();

                        List<Resource> oldResources = null;
                        // Snapshot of resources before the edit, used to find those the
                        // ResourceNames edit creates.
                        if (PColumn.FieldType == (int)kMPP_Field.ResourceNames)
                        {
                            oldResources = currentTask.ParentFile.GetAllResources().Select(r => (Resource)r).ToList();
                        }

                        if (TaskSetField == null)
                        {
                            try
                            {
                                bool successfulSetField;
                                if (PColumn.FieldType == (int)kMPP_Field.ConstraintType)
                                {
                                    successfulSetField = SetConstraintType(mppFile, currentTask, newText, true);
                                }
                                else
                                {
                                    successfulSetField = currentTask.SetField(PColumn.FieldType, newText, true);
                                }
                                // Text is read back from the row, so the cell shows what the model
                                // stored rather than the raw input.
                                Text = PRow.GetText(PColumn.FieldType, PColumn.Fixed);
                                // changesWereMade follows the result of the set; on success the
                                // grid saves its selection.
                                Global.app.changesWereMade = successfulSetField;

                                if (successfulSetField)
                                    PColumn.ParentGrid.SaveSelection(false);
                            }
                            catch (MPPPredecessorsException except)
                            {
                                mppFile?.ShowPredecessorsExceptionMessageForTasks?.Invoke(except.GetPredecessorExceptionMessage(mppFile.Lang));
                            }

                            if (PColumn.FieldType == (int)kMPP_Field.ResourceNames)
                            {
                                // New resources are those missing from the snapshot.
                                var newResources = currentTask.ParentFile.GetAllResources().Select(r => (Resource)r).ToList().Where(r => !oldResources.Contains(r));

                                if (Global.UPSGetTeamMembers != null)
                                {
                                    bool resourceNameModified = false;
                                    var teamMembers = Global.UPSGetTeamMembers();
                                    foreach (var resource in newResources)
                                    {
                                        if (resource == null)
                                            continue;

                                        // Only new team-type resources without an email are
                                        // matched: by member name ignoring case, or by member
                                        // email equal to the lower-cased resource name.
                                        if (resource.Type.ResourceType != MPPResourceTypeEnum.TeamResource)
                                            continue;

                                        if (!string.IsNullOrEmpty(resource.EmailAddress))
                                            continue;

                                        var teamMember = teamMembers.FirstOrDefault(tm =>
                                        {
                                            if (!string.IsNullOrEmpty(tm.Name) && tm.Name.ToLower() == resource.Name.ToLower())
                                                return true;

                                            if (tm.Email == resource.Name.ToLower())
                                                return true;

                                            return false;
                                        });

                                        if (teamMember == null)
                                            continue;

                                        // A match renames the resource to the member's name when
                                        // they differ and writes the member's email through field
                                        // 35.
                                        if (resource.Name != teamMember.Name && !string.IsNullOrEmpty(teamMember.Name))
                                        {
                                            resource.SetField((int)kMPP_Field.ResourceName, teamMember.Name);
                                            resourceNameModified = true;
                                        }

                                        if (resource.EmailAddress != teamMember.Email)
                                        {
                                            resource.SetField(35, teamMember.Email);
                                            resourceNameModified = true;
                                        }
                                    }

                                    // Any change notifies the team work schedule and the app
                                    // interop layer.
                                    if (resourceNameModified)
                                    {
                                        Velvario.TeamScheduling.TeamWorkSchedule.Instance.OnLocalProjectChanged();
                                        AppInterop.OnTaskSetField(currentTask, PColumn.FieldType, null, null);
                                    }
                                }
                            }

                            // Tells the grid a new item exists.
                            e.NewItemAdded = true;
                        }
                        else
                        {
                            // Hooked path: the text read-back, flags and callback all run when the
                            // hook completes.
                            TaskSetField(currentTask, PColumn.FieldType, newText, () =>
                            {
                                Text = PRow.GetText(PColumn.FieldType, PColumn.Fixed);
                                Global.app.changesWereMade = true;

                                e.NewItemAdded = true;

                                callback?.Invoke();
                            });
                        }
                    }
                    else if (PColumn.ParentGrid.mView.ItemsType == ClassType.Resource)
                    {
                        int curRow = PRow.ParentGrid.GetIndex(PRow);
                        Resource currentResource = null;

                        // One resource is inserted; nothing else happens if insertion returns
                        // none.
                        var resList = PRow.ParentGrid.mView.InsertResources(curRow, 1);
                        if (resList.Count > 0)
                        {
                            currentResource = (Resource)resList[0];

                            PRow.ParentGrid.SetAllItems();

                            currentResource.SetField(PColumn.FieldType, newText);
                            Text = PRow.GetText(PColumn.FieldType, PColumn.Fixed);
                            Global.app.changesWereMade = true;

                            // Naming a new resource after a team member attaches the member's
                            // email only when no resource already has it, with undo registration
                            // paused around that write.
                            if (PColumn.FieldType == (int)kMPP_Field.ResourceName && Global.UPSGetTeamMembers != null)
                            {
                                Global.TeamMember teamMember = null;

                                foreach (var tm in Global.UPSGetTeamMembers())
                                {
                                    if (tm.Name == newText)
                                    {
                                        teamMember = tm;
                                        break;
                                    }
                                }

                                if (teamMember != null)
                                {
                                    bool addedNewEmail = true;

                                    foreach (Resource item in mppFile.GetAllResources())
                                    {
                                        if (item.EmailAddress == teamMember.Email)
                                        {
                                            addedNewEmail = false;
                                        }
                                    }

                                    if (addedNewEmail)
                                    {
                                        mppFile.undoManager.IsRegisteringPaused = true;
                                        currentResource.SetField(35, teamMember.Email);
                                        mppFile.undoManager.IsRegisteringPaused = false;
                                    }
                                }
                            }

                            e.NewItemAdded = true;
                        }
                    }
                }

                if (cellTag != null)
                {
                    // Project finish is recorded before the edit; a moved finish later requests a
                    // refresh.
                    var projectFinish = mppFile.ProjectHeader.FinishDate;
                    bool needsScrollRefresh = false;
                    bool forceRefresh = false;

                    // Exact type checks, so only items whose runtime type is Task or Resource are
                    // edited here.
                    if (cellTag.GetType() == typeof(Task))
                    {
                        Task currentTask = (Task)cellTag;
                        bool isNullTask = currentTask.IsNull;

                        // Both counts start equal; only a changed task count after the edit
                        // requests a scroll refresh.
                        int previousTaskCount = mppFile.AllTasks.Count;
                        int currentTaskCount = mppFile.AllTasks.Count;

                        bool endEdit = false;
                        if (PColumn.FieldType == (int)kMPP_Field.ConstraintType)
                        {
                            endEdit = SetConstraintType(mppFile, currentTask, newText, false);
                        }
                        else
                        {
                            if (TaskSetField == null)
                            {
                                try
                                {
                                    // The third argument is false only for the Name field.
                                    endEdit = currentTask.SetField(PColumn.FieldType, newText, PColumn.FieldType != (int)kMPP_Field.Name);
                                }
                                catch (MPPPredecessorsException e2)
                                {
                                    mppFile.ShowPredecessorsExceptionMessageForTasks?.Invoke(e2.GetPredecessorExceptionMessage(mppFile.Lang));
                                }
                                Text = PRow.GetText(PColumn.FieldType, PColumn.Fixed);

                                currentTaskCount = mppFile.AllTasks.Count;

                                // A task starting before the project start, or a change in task
                                // count, requests a scroll refresh.
                                if ((currentTask.Start < mppFile.ProjectHeader.StartDate) || (previousTaskCount != currentTaskCount))
                                    needsScrollRefresh = true;
                                Global.app.changesWereMade = endEdit;

                                // A null task that became a real one forces a refresh.
                                if (isNullTask && !currentTask.IsNull)
                                    forceRefresh = true;
                            }
                            else
                            {
                                // The hook's continuation recomputes the same flags and sets
                                // NewItemAdded again; the assignment after this branch runs at
                                // once with the flags as they stand.
                                TaskSetField(currentTask, PColumn.FieldType, newText, () =>
                                {
                                    Text = PRow.GetText(PColumn.FieldType, PColumn.Fixed);

                                    currentTaskCount = mppFile.AllTasks.Count;

                                    if ((currentTask.Start < mppFile.ProjectHeader.StartDate) || (previousTaskCount != currentTaskCount))
                                        needsScrollRefresh = true;
                                    Global.app.changesWereMade = true;

                                    e.NewItemAdded = forceRefresh || projectFinish != mppFile.ProjectHeader.FinishDate || needsScrollRefresh;

                                    callback?.Invoke();
                                });
                            }
                        }

                        // Selection is saved after a successful direct edit; hooked edits leave
                        // endEdit false.
                        if (endEdit)
                            PColumn.ParentGrid.SaveSelection(false);
                    }
                    else if (cellTag.GetType() == typeof(Resource))
                    {
                        var resource = (Resource)cellTag;

                        // Resource edits are direct; renaming to a team member's name attaches the
                        // member's email when no resource has it yet, without pausing undo
                        // registration.
                        bool endEdit = resource.SetField(PColumn.FieldType, newText);
                        Text = PRow.GetText(PColumn.FieldType, PColumn.Fixed);
                        Global.app.changesWereMade = endEdit;
                        if (PColumn.FieldType == (int)kMPP_Field.ResourceName & endEdit && Global.UPSGetTeamMembers != null)
                        {
                            Global.TeamMember teamMember = null;

                            var teamMembers = Global.UPSGetTeamMembers();
                            foreach (var tm in teamMembers)
                            {
                                if (tm.Name == newText)
                                {
                                    teamMember = tm;
                                    break;
                                }
                            }

                            if (teamMember != null)
                            {
                                bool addedNewEmail = true;

                                foreach (Resource item in mppFile.GetAllResources())
                                {
                                    if (item.EmailAddress == teamMember.Email)
                                    {
                                        addedNewEmail = false;
                                    }
                                }

                                if (addedNewEmail)
                                {
                                    resource.SetField(35, teamMember.Email);
                                }
                            }
                        }
                    }
                    // Refresh is requested when a null task became real, the project finish moved
                    // or a scroll refresh was flagged.
                    e.NewItemAdded = forceRefresh || projectFinish != mppFile.ProjectHeader.FinishDate || needsScrollRefresh;
                }
            }
            catch (MPPPredecessorsException e1)
            {
                // Predecessor errors go to the file's message hook and other exceptions to the
                // grid's message box; both paths then invoke callback.
                mppFile?.ShowPredecessorsExceptionMessageForTasks?.Invoke(e1.GetPredecessorExceptionMessage(mppFile.Lang));
                callback?.Invoke();
            }
            catch (Exception e1)
            {
                PColumn.ParentGrid.ShowMessageBox?.Invoke(e1.Message, Global.ProductName);
                callback?.Invoke();
            }
        }

        /// <summary>
        /// Parses the constraint name, derives a matching date and writes both to the task, or in
        /// collaboration sends them by collabUniqueID. Returns whether anything was set.
        /// </summary>
        private bool SetConstraintType(MPPFile mFile, Task currentTask, string newText, bool newlyCreatedTask, int collabUniqueID = -1)
        {
            ConstraintTypeEnum newConstraintType = ConstraintTypeEnum.AsSoonAsPossible;
            DateTime specialConstraintDate = DateTime.MinValue;

            // Process special constraint type.
            for (int i = 0; i < 8; ++i)
            {
                // newText is compared, ignoring case, with the localized name of enum values 0 to
                // 7; text that matches none leaves As Soon As Possible.
                var constraintType = new MPPConstraintType(mFile, (ConstraintTypeEnum)i);
                if (string.Equals(constraintType.ToString(), newText, StringComparison.OrdinalIgnoreCase))
                {
                    newText = constraintType.Type.ToString();
                    newConstraintType = constraintType.Type;
                    break;
                }
            }

            // Process special constraint date.
            if (newConstraintType == ConstraintTypeEnum.AsSoonAsPossible || newConstraintType == ConstraintTypeEnum.AsLateAsPossible)
            {
                // As soon and as late as possible carry no date.
                specialConstraintDate = DateTime.MinValue;
            }
            else if (specialConstraintDate == DateTime.MinValue)
            {
                // Start-based types take the task start, or today at the default start time for a
                // new row; finish-based types then use the finish, or today at the default end
                // time. e.g. Must Finish On for a task finishing on the 14th uses the 14th.
                if (currentTask != null && currentTask.Start != null)
                {
                    specialConstraintDate = currentTask.Start.Date;
                }
                else
                {
                    DateTime time = mFile.DateTimeSettings.DefaultStartTimeAsDate;
                    specialConstraintDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, time.Hour, time.Minute, time.Second, time.Millisecond);
                }

                if (newConstraintType == ConstraintTypeEnum.FinishNoEarlierThan || newConstraintType == ConstraintTypeEnum.FinishNoLaterThan || newConstraintType == ConstraintTypeEnum.MustFinishOn)
                {
                    if (currentTask != null && currentTask.Finish != null)
                    {
                        specialConstraintDate = currentTask.Finish.Date;
                    }
                    else
                    {
                        DateTime time = PColumn.ParentGrid.mFile.DateTimeSettings.DefaultEndTimeAsDate;
                        specialConstraintDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, time.Hour, time.Minute, time.Second, time.Millisecond);
                    }
                }
            }

            // Apply special constraint to the task.
            bool endEdit = false;
            // Applied only when something differs: new task, missing type or date, another type or
            // another date.
            if (newlyCreatedTask || currentTask.ConstraintType == null || currentTask.ConstraintDate == null
                || currentTask.ConstraintType.Type != newConstraintType || (DateTime)currentTask.ConstraintDate != specialConstraintDate)
            {
                // The date is written when there is no task, when the current date is empty, or
                // when it equals the start or finish.
                bool constraintDateIsSelectedValue = currentTask == null || (DateTime)currentTask.ConstraintDate == DateTime.MinValue || currentTask.ConstraintDate == currentTask.Start || currentTask.ConstraintDate == currentTask.Finish;

                if (!Global.app.InCollaboration)
                {
                    if (constraintDateIsSelectedValue)
                    {
                        // Date is written before the type; the non-short-circuit | keeps endEdit
                        // true if either call succeeded.
                        endEdit = currentTask.SetField((int)kMPP_Field.ConstraintDate, specialConstraintDate.ToString(), true);
                    }
                    endEdit = currentTask.SetField((int)kMPP_Field.ConstraintType, newConstraintType.ToString(), true) | endEdit;
                }
                else
                {
                    if (constraintDateIsSelectedValue)
                    {
                        // Collaboration sends the date when needed and then the type, and reports
                        // success without waiting for a result.
                        CollaborationManager.Instance.SetField(collabUniqueID, (int)kMPP_Field.ConstraintDate, specialConstraintDate.ToString(), null);
                    }
                    CollaborationManager.Instance.SetField(collabUniqueID, (int)kMPP_Field.ConstraintType, newConstraintType.ToString(), null);
                    endEdit = true;
                }
            }

            return endEdit;
        }

        internal bool CanCut()
        {
            var result = false;

            // Since ReadOnlyField is true outside HPP mode, cutting is refused there; otherwise
            // only the listed field ids can be cut.
            if (this.ReadOnlyField())
                return false;


            switch (this.PColumn.FieldType)
            {
                case (int)kMPP_Field.Name:
                    result = true;
                    break;
                case 47:
                    result = true;
                    break;
                case 48:
                    result = true;
                    break;
                case (int)kMPP_Field.ResourceNames:
                    return true;
                case (int)kMPP_Field.ResourceName:
                    result = true;
                    break;
                case 2:
                    result = true;
                    break;
                case 6:
                    result = true;
                    break;
                case 10:
                    result = true;
                    break;
                case 3:
                    result = true;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Only cleared in this class; GetEditControl returns whatever is held here.
        /// </summary>
        public Control EditControl;

        internal EventHandler OnValueChanged;

        KeyEventHandler OnKeyDown;

        /// <summary>
        /// Kind of editor the grid should open, set by GetEditControl.
        /// </summary>
        public InputType EditControlType;

        public enum InputType
        {
            None,
            Text,
            CompleteUpAndDown,
            DateTimePicker,
            DurationUpAndDown,
            ComboBoxWithCheckBoxes,
            ComboBoxWithText,
            WorkUpAndDown,
            MaxUnitsUpAndDown,
        }

        /// <summary>
        /// Chooses the editor kind and installs OnUpdateField, after rejecting fields the file
        /// marks as not editable (None). Task and resource columns each have a switch; HPP-only
        /// cases assign nothing outside HPP mode, so earlier values of EditControlType and
        /// UpdateField stay. Date editors also preload parametersForEditor, and enterprise lookup
        /// fields end with a combo box.
        /// </summary>
        internal Control GetEditControl()
        {
            if (MPPFile.IsFieldEditable(this.PColumn.ColumnType, this.PColumn.FieldType, Tag, PColumn.ParentGrid.mView.ScreenType, Global.HPPMode) == false)
            {
                this.EditControlType = InputType.None;
                // Returns the held EditControl, which may be null.
                return EditControl;
            }

            if (this.PColumn.ColumnType == ClassType.Task)
            {
                switch (this.PColumn.FieldType)
                {
                    case (int)kMPP_Field.Name:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.Text;
                        break;
                    case 94:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.Text;
                        break;
                    case 32:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.CompleteUpAndDown;
                        break;
                    case 33:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.CompleteUpAndDown;
                        break;
                    case 1119:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.CompleteUpAndDown;
                        break;
                    case (int)kMPP_Field.Start:
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.DateTimePicker;

                            // Existing tasks open on their start; new rows open on today at the
                            // file's default start time.
                            if (this.Tag != null && this.Tag.GetType() == typeof(Task))
                            {
                                parametersForEditor = ((Task)(this.Tag)).Start.Date;
                            }
                            else
                            {
                                DateTime temp = PColumn.ParentGrid.mFile.DateTimeSettings.DefaultStartTimeAsDate;
                                parametersForEditor = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, temp.Hour, temp.Minute, temp.Second, temp.Millisecond);
                            }
                        }
                        break;
                    case (int)kMPP_Field.Finish:
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.DateTimePicker;

                            // Existing tasks open on their finish; new rows open on today at the
                            // default end time.
                            if (this.Tag != null && this.Tag.GetType() == typeof(Task))
                            {
                                parametersForEditor = ((Task)(this.Tag)).Finish.Date;
                            }
                            else
                            {
                                DateTime temp = PColumn.ParentGrid.mFile.DateTimeSettings.DefaultEndTimeAsDate;
                                parametersForEditor = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, temp.Hour, temp.Minute, temp.Second, temp.Millisecond);
                            }
                        }
                        break;
                    case (int)kMPP_Field.Duration:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.DurationUpAndDown;
                        break;
                    case 47:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.Text;
                        break;
                    case 48:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.Text;
                        break;
                    case (int)kMPP_Field.ResourceNames:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.ComboBoxWithCheckBoxes;
                        break;
                    case 402:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.ComboBoxWithText;
                        break;
                    case (int)kMPP_Field.Mode:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.ComboBoxWithText;
                        break;
                    case 0:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.WorkUpAndDown;
                        break;
                    case 128:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.ComboBoxWithText;
                        break;
                    case (int)kMPP_Field.ConstraintType:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.ComboBoxWithText;
                        break;
                    case (int)kMPP_Field.ConstraintDate:
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.DateTimePicker;

                            // Constraint date: the task's own date when set, else today at the
                            // default end time.
                            if (this.Tag != null && this.Tag.GetType() == typeof(Task) && ((Task)(this.Tag)).ConstraintDate != null && ((Task)(this.Tag)).ConstraintDate.Date != DateTime.MinValue)
                            {
                                parametersForEditor = ((Task)(this.Tag)).ConstraintDate.Date;
                            }
                            else
                            {
                                DateTime temp = PColumn.ParentGrid.mFile.DateTimeSettings.DefaultEndTimeAsDate;
                                parametersForEditor = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, temp.Hour, temp.Minute, temp.Second, temp.Millisecond);
                            }
                        }
                        break;
                    case 5:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.Text;
                        break;
                    case 8:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.Text;
                        break;
                    case 217:
                    case 218:
                    case 219:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.Text;
                        break;
                    case 437:
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.DateTimePicker;

                            // Deadline: the task's deadline when set, else today at the default
                            // end time.
                            if (this.Tag != null && this.Tag.GetType() == typeof(Task) && ((Task)(this.Tag)).Deadline.Date != DateTime.MinValue)
                            {
                                parametersForEditor = ((Task)(this.Tag)).Deadline.Date;
                            }
                            else
                            {
                                DateTime temp = PColumn.ParentGrid.mFile.DateTimeSettings.DefaultEndTimeAsDate;
                                parametersForEditor = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, temp.Hour, temp.Minute, temp.Second, temp.Millisecond);
                            }
                        }
                        break;
                    case 1407:
                    case 1408:
                    case 1409:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.ComboBoxWithText;
                        break;
                    case 1279:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.ComboBoxWithText;
                        break;
                    case 1122:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.ComboBoxWithText;
                        break;
                    #region HPP Fields
                    // HPP-only text fields; outside HPP mode nothing is assigned.
                    case 51:
                    case 54:
                    case 57:
                    case 60:
                    case 63:
                    case 66:
                    case 67:
                    case 68:
                    case 69:
                    case 70:
                    case 72:
                    case 73:
                    case 74:
                    case 75:
                    case 76:
                    case 77:
                    case 78:
                    case 79:
                    case 80:
                    case 81:
                    case 87:
                    case 88:
                    case 89:
                    case 90:
                    case 91:
                    case 106:
                    case 107:
                    case 108:
                    case 258:
                    case 259:
                    case 260:
                    case 261:
                    case 262:
                    case 263:
                    case 264:
                    case 292:
                    case 293:
                    case 294:
                    case 295:
                    case 296:
                    case 297:
                    case 298:
                    case 299:
                    case 300:
                    case 301:
                    case 302:
                    case 303:
                    case 304:
                    case 305:
                    case 306:
                    case 307:
                    case 308:
                    case 309:
                    case 310:
                    case 311:
                    case 312:
                    case 313:
                    case 314:
                    case 315:
                    case 316:
                    case 317:
                    case 318:
                    case 319:
                    case 320:
                    case 321:
                    case 322:
                    case 323:
                    case 324:
                    case 325:
                    case 326:
                    case 327:
                    case 328:
                    case 329:
                    case 330:
                    case 331:
                    case 332:
                    case 333:
                    case 334:
                    case 335:
                    case 336:
                        if (Global.HPPMode)
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.Text;
                        }
                        break;
                    case 416:
                    case 418:
                    case 420:
                    case 422:
                    case 424:
                    case 426:
                    case 428:
                    case 430:
                    case 432:
                    case 434:
                        // Risk fields are editable only in HPP mode with risk management enabled
                        // and when this field is the configured risk field.
                        if (Global.HPPMode && Global.app.mFile.RiskManagement.Enabled && Global.app.mFile.RiskManagement.RiskFieldId == this.PColumn.FieldType)
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.ComboBoxWithText;
                        }
                        break;
                    case 6:
                    case 484:
                    case 495:
                    case 506:
                    case 517:
                    case 528:
                    case 546:
                    case 557:
                    case 568:
                    case 579:
                    case 590:
                        if (Global.HPPMode)
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.Text;
                        }
                        break;
                    case 27:
                    case 103:
                    case 104:
                    case 105:
                    case 275:
                    case 276:
                    case 277:
                    case 278:
                    case 279:
                    case 280:
                    case 281:
                    case 487:
                    case 498:
                    case 509:
                    case 520:
                    case 531:
                    case 549:
                    case 560:
                    case 571:
                    case 582:
                    case 593:
                    case 1301:
                    case 1304:
                    case 1307:
                    case 1310:
                    case 1313:
                    case 1316:
                    case 1319:
                    case 1322:
                    case 1325:
                    case 1328:
                    case 1331:
                        if (Global.HPPMode)
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.DurationUpAndDown;
                        }
                        break;
                    case 1:
                    case 485:
                    case 496:
                    case 507:
                    case 518:
                    case 529:
                    case 547:
                    case 558:
                    case 569:
                    case 580:
                    case 591:
                        if (Global.HPPMode)
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.WorkUpAndDown;
                        }
                        break;
                    case 43:
                    case 265:
                    case 266:
                    case 267:
                    case 268:
                    case 269:
                    case 270:
                    case 271:
                    case 272:
                    case 273:
                    case 274:
                    case 482:
                    case 493:
                    case 504:
                    case 515:
                    case 526:
                    case 544:
                    case 555:
                    case 566:
                    case 577:
                    case 588:
                    case 1299:
                    case 1302:
                    case 1305:
                    case 1308:
                    case 1311:
                    case 1314:
                    case 1317:
                    case 1320:
                    case 1323:
                    case 1326:
                    case 1329:
                        if (Global.HPPMode)
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.DateTimePicker;

                            bool noTaskParameters = false;
                            if (this.Tag != null && this.Tag.GetType() == typeof(Task))
                            {
                                try
                                {
                                    // Index from the field id: 265 maps to Date1 and 274 to
                                    // Date10. Other ids in this group, e.g. 43, give an index with
                                    // no matching property; the lookup returns null, the call
                                    // throws and the catch falls back to today at the default
                                    // start time.
                                    int i = PColumn.FieldType - 265 + 1;
                                    var value = ((Task)this.Tag).GetType().GetRuntimeProperty("Date" + i).GetValue(((Task)this.Tag)) as MPPDate;
                                    parametersForEditor = value.Date;
                                }
                                catch
                                {
                                    noTaskParameters = true;
                                }
                            }

                            if (this.Tag == null || this.Tag.GetType() != typeof(Task) || noTaskParameters)
                            {
                                DateTime temp = PColumn.ParentGrid.mFile.DateTimeSettings.DefaultStartTimeAsDate;
                                parametersForEditor = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, temp.Hour, temp.Minute, temp.Second, temp.Millisecond);
                            }
                        }

                        break;
                    case 52:
                    case 55:
                    case 58:
                    case 61:
                    case 64:
                    case 282:
                    case 284:
                    case 286:
                    case 288:
                    case 290:
                        if (Global.HPPMode)
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.DateTimePicker;

                            bool noTaskParameters = false;
                            if (this.Tag != null && this.Tag.GetType() == typeof(Task))
                            {
                                try
                                {
                                    // Start index: below 282 ids step by 3 from 52 (52 to Start1,
                                    // 55 to Start2, 64 to Start5); from 282 they step by 2
                                    // starting at Start6 (282 to Start6, 290 to Start10).
                                    bool firstCase = PColumn.FieldType < 282;
                                    int zero = firstCase ? 52 : 282;
                                    int one = firstCase ? 1 : 6;
                                    int reiteration = firstCase ? 3 : 2;
                                    int i = (PColumn.FieldType - zero) / reiteration + one;
                                    var value = ((Task)this.Tag).GetType().GetRuntimeProperty("Start" + i).GetValue(((Task)this.Tag)) as MPPDate;
                                    parametersForEditor = value.Date;
                                }
                                catch
                                {
                                    noTaskParameters = true;
                                }
                            }

                            if (this.Tag == null || this.Tag.GetType() != typeof(Task) || noTaskParameters)
                            {
                                DateTime temp = PColumn.ParentGrid.mFile.DateTimeSettings.DefaultStartTimeAsDate;
                                parametersForEditor = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, temp.Hour, temp.Minute, temp.Second, temp.Millisecond);
                            }
                        }
                        break;
                    case 44:
                    case 53:
                    case 56:
                    case 59:
                    case 62:
                    case 65:
                    case 283:
                    case 285:
                    case 287:
                    case 289:
                    case 291:
                    case 483:
                    case 494:
                    case 505:
                    case 516:
                    case 527:
                    case 545:
                    case 556:
                    case 567:
                    case 578:
                    case 589:
                    case 1300:
                    case 1303:
                    case 1306:
                    case 1309:
                    case 1312:
                    case 1315:
                    case 1318:
                    case 1321:
                    case 1324:
                    case 1327:
                    case 1330:
                        if (Global.HPPMode)
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.DateTimePicker;

                            bool noTaskParameters = false;
                            if (this.Tag != null && this.Tag.GetType() == typeof(Task))
                            {
                                try
                                {
                                    // Finish index: below 283 ids step by 3 from 53 (53 to
                                    // Finish1, 65 to Finish5); from 283 by 2 (283 to Finish6, 291
                                    // to Finish10). Ids with no matching property, e.g. 44 giving
                                    // Finish-2, fall back to the default date below.
                                    bool firstCase = PColumn.FieldType < 283;
                                    int zero = firstCase ? 53 : 283;
                                    int one = firstCase ? 1 : 6;
                                    int reiteration = firstCase ? 3 : 2;
                                    int i = (PColumn.FieldType - zero) / reiteration + one;
                                    var value = ((Task)this.Tag).GetType().GetRuntimeProperty("Finish" + i).GetValue(((Task)this.Tag)) as MPPDate;
                                    parametersForEditor = value.Date;
                                }
                                catch (Exception)
                                {
                                    noTaskParameters = true;
                                }
                            }

                            if (this.Tag == null || this.Tag.GetType() != typeof(Task) || noTaskParameters)
                            {
                                DateTime temp = PColumn.ParentGrid.mFile.DateTimeSettings.DefaultStartTimeAsDate;
                                parametersForEditor = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, temp.Hour, temp.Minute, temp.Second, temp.Millisecond);
                            }
                        }
                        break;
                    #endregion
                    case 20:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.DurationUpAndDown;
                        break;
                    case 41:
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.DateTimePicker;

                            if (this.Tag != null && this.Tag.GetType() == typeof(Task))
                            {
                                // An unset actual start opens on today adjusted by
                                // AddDefaultStartOrEndTimeOfDay with false; rows without a task
                                // use the same value.
                                DateTime actualStart = ((Task)(this.Tag)).ActualStart.Date;
                                if (actualStart == DateTime.MinValue)
                                    actualStart = DateUtil.AddDefaultStartOrEndTimeOfDay(PColumn.ParentGrid.mFile, DateTime.Today.Date, false);
                                parametersForEditor = actualStart;
                            }
                            else
                            {
                                DateTime today = DateTime.Today.Date;
                                today = DateUtil.AddDefaultStartOrEndTimeOfDay(PColumn.ParentGrid.mFile, today, false);
                                parametersForEditor = today;
                            }
                        }
                        break;
                    case 42:
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.DateTimePicker;

                            if (this.Tag != null && this.Tag.GetType() == typeof(Task))
                            {
                                // Same as actual start, with true passed to the time-of-day
                                // helper.
                                DateTime actualFinish = ((Task)(this.Tag)).ActualFinish.Date;
                                if (actualFinish == DateTime.MinValue)
                                    actualFinish = DateUtil.AddDefaultStartOrEndTimeOfDay(PColumn.ParentGrid.mFile, DateTime.Today.Date, true);
                                parametersForEditor = actualFinish;
                            }
                            else
                            {
                                DateTime today = DateTime.Today.Date;
                                today = DateUtil.AddDefaultStartOrEndTimeOfDay(PColumn.ParentGrid.mFile, today, true);
                                parametersForEditor = today;
                            }
                        }
                        break;
                    case 28:
                    case 31:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.DurationUpAndDown;
                        break;
                    case 2:
                    case 4:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.WorkUpAndDown;
                        break;

                    // Any other task field gets a plain text editor.
                    default:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.Text;
                        break;
                }
            }
            // Runs after the task switch and only for resource columns.
            if (this.PColumn.ColumnType == ClassType.Resource)
            {
                switch (this.PColumn.FieldType)
                {
                    case (int)kMPP_Field.ResourceName:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.Text;
                        break;
                    case 28:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.Text;
                        break;
                    case 2:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.Text;
                        break;
                    case 6:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.Text;
                        break;
                    case 10:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.Text;
                        break;
                    case 18:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.Text;
                        break;
                    case 299:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.Text;
                        break;
                    case 3:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.Text;
                        break;
                    case 300:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.ComboBoxWithText;
                        break;
                    case 4:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.MaxUnitsUpAndDown;
                        break;
                    case 5:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.ComboBoxWithText;
                        break;
                    #region HPP Fields
                    // HPP-only resource text fields; outside HPP mode nothing is assigned.
                    case 8:
                    case 9:
                    case 30:
                    case 31:
                    case 32:
                    case 97:
                    case 98:
                    case 99:
                    case 100:
                    case 101:
                    case 112:
                    case 113:
                    case 114:
                    case 115:
                    case 116:
                    case 123:
                    case 124:
                    case 125:
                    case 126:
                    case 127:
                    case 128:
                    case 129:
                    case 130:
                    case 131:
                    case 132:
                    case 133:
                    case 134:
                    case 135:
                    case 166:
                    case 167:
                    case 168:
                    case 169:
                    case 170:
                    case 171:
                    case 172:
                    case 195:
                    case 196:
                    case 197:
                    case 198:
                    case 199:
                    case 200:
                    case 201:
                    case 202:
                    case 203:
                    case 204:
                    case 205:
                    case 206:
                    case 207:
                    case 208:
                    case 209:
                    case 210:
                    case 211:
                    case 212:
                    case 213:
                    case 214:
                    case 215:
                    case 216:
                    case 217:
                    case 218:
                    case 219:
                    case 225:
                    case 226:
                    case 227:
                    case 228:
                    case 229:
                    case 230:
                    case 231:
                    case 232:
                    case 233:
                    case 234:
                    case 235:
                    case 236:
                    case 237:
                    case 238:
                    case 239:
                    case 240:
                    case 241:
                    case 242:
                    case 243:
                    case 244:
                        if (Global.HPPMode)
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.Text;
                        }
                        break;
                    case 173:
                    case 174:
                    case 175:
                    case 176:
                    case 177:
                    case 178:
                    case 179:
                    case 180:
                    case 181:
                    case 182:
                        if (Global.HPPMode)
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.DateTimePicker;

                            bool noTaskParameters = false;
                            if (this.Tag != null && this.Tag.GetType() == typeof(Resource))
                            {
                                try
                                {
                                    // Resource custom dates: 173 maps to Date1 through 182 to
                                    // Date10.
                                    int i = PColumn.FieldType - 173 + 1;
                                    var value = ((Resource)this.Tag).GetType().GetRuntimeProperty("Date" + i).GetValue(((Resource)this.Tag)) as MPPDate;
                                    parametersForEditor = value.Date;
                                }
                                catch (Exception)
                                {
                                    noTaskParameters = true;
                                }
                            }

                            if (this.Tag == null || this.Tag.GetType() != typeof(Resource) || noTaskParameters)
                            {
                                DateTime temp = PColumn.ParentGrid.mFile.DateTimeSettings.DefaultStartTimeAsDate;
                                parametersForEditor = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, temp.Hour, temp.Minute, temp.Second, temp.Millisecond);
                            }
                        }
                        break;
                    case 102:
                    case 103:
                    case 104:
                    case 105:
                    case 106:
                    case 220:
                    case 221:
                    case 222:
                    case 223:
                    case 224:
                        if (Global.HPPMode)
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.DateTimePicker;

                            bool noTaskParameters = false;
                            if (this.Tag != null && this.Tag.GetType() == typeof(Resource))
                            {
                                try
                                {
                                    // Resource starts step by 1: 102 to Start1 through 106 to
                                    // Start5, and 220 to Start6 through 224 to Start10.
                                    bool firstCase = PColumn.FieldType < 220;
                                    int zero = firstCase ? 102 : 220;
                                    int one = firstCase ? 1 : 6;
                                    int i = PColumn.FieldType - zero + one;
                                    var value = ((Resource)this.Tag).GetType().GetRuntimeProperty("Start" + i).GetValue(((Resource)this.Tag)) as MPPDate;
                                    parametersForEditor = value.Date;
                                }
                                catch (Exception)
                                {
                                    noTaskParameters = true;
                                }
                            }

                            if (this.Tag == null || this.Tag.GetType() != typeof(Resource) || noTaskParameters)
                            {
                                DateTime temp = PColumn.ParentGrid.mFile.DateTimeSettings.DefaultStartTimeAsDate;
                                parametersForEditor = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, temp.Hour, temp.Minute, temp.Second, temp.Millisecond);
                            }
                        }
                        break;
                    case 107:
                    case 108:
                    case 109:
                    case 110:
                    case 111:
                    case 190:
                    case 191:
                    case 192:
                    case 193:
                    case 194:
                        if (Global.HPPMode)
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.DateTimePicker;

                            bool noTaskParameters = false;
                            if (this.Tag != null && this.Tag.GetType() == typeof(Resource))
                            {
                                try
                                {
                                    // Resource finishes: 107 to Finish1 through 111 to Finish5,
                                    // and 190 to Finish6 through 194 to Finish10.
                                    bool firstCase = PColumn.FieldType < 190;
                                    int zero = firstCase ? 107 : 190;
                                    int one = firstCase ? 1 : 6;
                                    int i = PColumn.FieldType - zero + one;
                                    var value = ((Resource)this.Tag).GetType().GetRuntimeProperty("Finish" + i).GetValue(((Resource)this.Tag)) as MPPDate;
                                    parametersForEditor = value.Date;
                                }
                                catch (Exception)
                                {
                                    noTaskParameters = true;
                                }
                            }

                            if (this.Tag == null || this.Tag.GetType() != typeof(Resource) || noTaskParameters)
                            {
                                DateTime temp = PColumn.ParentGrid.mFile.DateTimeSettings.DefaultStartTimeAsDate;
                                parametersForEditor = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, temp.Hour, temp.Minute, temp.Second, temp.Millisecond);
                            }
                        }
                        break;
                    case 117:
                    case 118:
                    case 119:
                    case 183:
                    case 184:
                    case 185:
                    case 186:
                    case 187:
                    case 188:
                    case 189:
                        if (Global.HPPMode)
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.DurationUpAndDown;
                        }
                        break;
                    case 17:
                    case 343:
                    case 353:
                    case 363:
                    case 373:
                    case 383:
                    case 393:
                    case 403:
                    case 413:
                    case 423:
                    case 433:
                        if (Global.HPPMode)
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.Text;
                        }
                        break;
                    case 15:
                    case 342:
                    case 352:
                    case 362:
                    case 372:
                    case 382:
                    case 392:
                    case 402:
                    case 412:
                    case 422:
                    case 432:
                        if (Global.HPPMode)
                        {
                            UpdateField = OnUpdateField;
                            EditControlType = InputType.WorkUpAndDown;
                        }
                        break;
                    #endregion

                    // Any other resource field gets a plain text editor.
                    default:
                        UpdateField = OnUpdateField;
                        EditControlType = InputType.Text;
                        break;
                }
            }

            // Enterprise custom fields with a lookup table end with a combo box, overriding the
            // switch result; the field comes from the task or resource table by column kind.
            if (MPPFields.IsECF(PColumn.FieldType) && PColumn.ParentGrid.mFile != null)
            {
                CustomField temp = (this.PColumn.ColumnType == ClassType.Task ? PColumn.ParentGrid.mFile.Task_Enterprise_Extra_Fields[PColumn.FieldType] : PColumn.ParentGrid.mFile.Resource_Enterprise_Extra_Fields[PColumn.FieldType]) as CustomField;

                if (temp.CustomAttribute == CustomField.CustomAttributes.Lookup)
                {
                    UpdateField = OnUpdateField;
                    EditControlType = InputType.ComboBoxWithText;
                }
            }

            return EditControl;
        }

        internal void RemoveEditControl()
        {
            EditControl = null;
        }

        /// <summary>
        /// Outside HPP mode every field is read-only. A null tag (empty row) is writable, and items
        /// of the wrong kind for the view are read-only. Summary tasks lock fields 28, 31,
        /// ResourceNames, 47 and 0, automatic ones also Start, Finish and Duration; manual tasks
        /// lock both constraint fields; non-material resources lock field 299.
        /// </summary>
        public bool ReadOnlyField()
        {
            if (!Global.HPPMode)
                return true;

            if (this.Tag == null)
                return false;

            if (this.PColumn.ParentGrid.mView.ItemsType == ClassType.Task && !(Tag is Task))
                return true;

            if (this.PColumn.ParentGrid.mView.ItemsType == ClassType.Resource && !(Tag is Resource))
                return true;

            if (this.PColumn.ParentGrid.mView.ItemsType == ClassType.Task)
            {
                Task item = Tag as Task;

                if (item.Summary.Bool)
                {
                    if (this.PColumn.FieldType == 28 || this.PColumn.FieldType == 31 || this.PColumn.FieldType == (int)kMPP_Field.ResourceNames || this.PColumn.FieldType == 47 || this.PColumn.FieldType == 0)
                        return true;

                    if (!item.IsManual)
                    {
                        if (this.PColumn.FieldType == (int)kMPP_Field.Start || this.PColumn.FieldType == (int)kMPP_Field.Finish || this.PColumn.FieldType == (int)kMPP_Field.Duration)
                            return true;
                    }
                }

                if (item.IsManual)
                {
                    if (this.PColumn.FieldType == (int)kMPP_Field.ConstraintDate || this.PColumn.FieldType == (int)kMPP_Field.ConstraintType)
                        return true;
                }

            }

            // The cast is non-null here because non-resources in a resource view already returned.
            if (this.PColumn.ParentGrid.mView.ItemsType == ClassType.Resource && !(Tag as Resource).IsMaterial())
            {
                if (PColumn.FieldType == 299)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 0 for material resources, 1 for any other type, -1 for null.
        /// </summary>
        static int GetSelectedIndexForResourceType(Resource r)
        {
            if (r != null)
            {
                if (r.Type.ResourceType == MPPResourceTypeEnum.MaterialResource)
                    return 0;
                else
                    return 1;
            }
            return -1;
        }

        /// <summary>
        /// Image cells always qualify; text cells only when the text does not fit.
        /// </summary>
        public bool ShowTooltip()
        {
            return TextIncomplete || UseImages;
        }

        /// <summary>
        /// Проверяет, находится ли точка над значком гиперссылки.
        /// </summary>
        public bool OverHyperlink(Point mPoint)
        {
            // Cells without an image list report a hit whenever their text is not empty.
            if (Images == null)
                return Text != "";

            bool result = false;
            // Visible slots are min(count, ceil((Width-2)/18)); e.g. width 40 gives ceil(2.11)=3.
            // mPoint.X is taken relative to the cell's left edge.
            int visibleImages = Math.Min(Images.Count, (int)Math.Ceiling((Width - 2) / 18d));
            int left = 0;
            int imageX = left + 2;
            switch (Alignment)
            {
                case StringAlignment.Near:
                    imageX = left + 2;
                    break;
                case StringAlignment.Center:
                    imageX = left + (Width - visibleImages * 18) / 2;
                    break;
                case StringAlignment.Far:
                    imageX = left + Width - 2 - visibleImages * 18;
                    break;
            }
            // Hit when x falls within the 16 pixels of the hyperlink slot; e.g. near alignment
            // with HyperIndex 1 puts the slot at 2+18=20, so 20 to 36 hits.
            if (HyperIndex >= 0 && HyperIndex < visibleImages)
            {
                imageX += HyperIndex * 18;
                if (mPoint.X >= imageX && mPoint.X <= imageX + 16)
                    result = true;
            }
            return result;
        }

        /// <summary>
        /// One 1x1 bitmap shared by every cell.
        /// </summary>
        public static Bitmap BitmapForGraphics = new Bitmap(1, 1);

        /// <summary>
        /// Text with a comma comes back wrapped in double quotes, e.g. A, B becomes "A, B"; null
        /// text gives an empty string.
        /// </summary>
        public override string ToString()
        {
            if (this.Text != null)
            {
                if (this.Text.Contains(","))
                    return "\"" + this.Text + "\"";
                else
                    return this.Text;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Rebuilds the name cache from the task's ResourceNames items in order; each name resolves
        /// its Resource from the file's merged dictionary when present, else by name lookup, and
        /// the team delegate decides membership. Non-task columns or rows leave the cache as it
        /// was.
        /// </summary>
        private void GetResourceNames()
        {
            if (PColumn.ColumnType != ClassType.Task)
                return;

            if (!(PRow.Tag is Task))
                return;

            m_ResourceNamesDrawingCache.ResourceNameInfoCache.Clear();
            m_ResourceNamesDrawingCache.NumberOfTeamMembers = 0;

            Task task = (Task)PRow.Tag;
            foreach (KeyValuePair<string, MPPTextItem> item in task.ResourceNames.getItems(task.ParentFile))
            {
                string resourceName = item.Key;
                Resource resource = null;
                if (task.ParentFile.AllResourcesMerged != null && task.ParentFile.AllResourcesMerged.ContainsKey(resourceName))
                    resource = task.ParentFile.AllResourcesMerged[resourceName];
                else
                    resource = task.ParentFile.getResourceByName(item.Key);

                bool isTeamMember = Global.UPSIsTeamMember != null && Global.UPSIsTeamMember(resource);
                m_ResourceNamesDrawingCache.ResourceNameInfoCache.AddLast(new ResourceNameInfo
                {
                    ResourceName = resourceName,
                    Text = item.Value.ToString(),
                    IsTeamMember = isTeamMember
                });
                if (isTeamMember)
                    m_ResourceNamesDrawingCache.NumberOfTeamMembers++;
            }
        }

        /// <summary>
        /// Single-entry cache of the last height measurement: a change in field, text, font cache
        /// key, width or wrap flag re-measures. Wrapping text is measured in full at the given
        /// width; non-wrapping text counts as one line.
        /// </summary>
        public sealed class CellHeightHelper
        {
            private int m_FieldId;
            private string m_Text;
            private string m_FontCacheKey;
            private int m_Width;
            private int m_Height;
            private bool m_shouldWrap;

            private void SetCache(int fieldId, string text, string fontCacheKey, int width, int height, bool shouldWrap)
            {
                this.m_FieldId = fieldId;
                this.m_Text = text;
                this.m_FontCacheKey = fontCacheKey;
                this.m_Width = width;
                this.m_Height = height;
                this.m_shouldWrap = shouldWrap;
            }

            public int GetCellHeight(int fieldId, string text, Font font, int width, bool shouldWrap)
            {
                if ((m_FieldId != fieldId) || (m_Text != text) || (m_FontCacheKey != font.CacheKey) || (m_Width != width) || m_shouldWrap != shouldWrap)
                {
                    if (shouldWrap)
                    {
                        this.m_Height = (int)GraphicsForMeasurement.MeasureString(text, font, width).Height;
                    }
                    else
                    {
                        this.m_Height = (int)GraphicsForMeasurement.MeasureHeightFloat(font, TCell.IsForPrint);
                    }
                    SetCache(fieldId, text, font.CacheKey, width, this.m_Height, shouldWrap);
                }

                return m_Height;
            }
        }

        /// <summary>
        /// Static Graphics shared by every cell for measuring, created lazily from
        /// Measurement.Graphics on first use and replaceable through the setter.
        /// </summary>
        static public Graphics GraphicsForMeasurement
        {
            get
            {
                if (_graphicsForMesurement == null)
                {
                    _graphicsForMesurement = Measurement.Graphics;
                }
                return _graphicsForMesurement;
            }
            set
            {
                _graphicsForMesurement = value;
            }
        }

        private static Graphics _graphicsForMesurement;

        /// <summary>
        /// Each cell owns its helper, so one cell's measurement never evicts another's.
        /// </summary>
        private readonly CellHeightHelper m_CellHeightHelper = new CellHeightHelper();

        /// <summary>
        /// Per-cell name cache used by TextWidth, Draw and the hover logic.
        /// </summary>
        private readonly ResourceNamesDrawingCache m_ResourceNamesDrawingCache = new ResourceNamesDrawingCache();
    }
}
