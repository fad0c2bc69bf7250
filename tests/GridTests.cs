/*
 * These tests drive a grid on a Task Sheet as a host would, built over a fresh four-task project
 * with HPPMode on. The constructor fills the project, opens it through the host and makes the
 * sheet the active view. It then replaces the grid's edit box and dialogs with lambdas that write
 * to the editText and message fields, and fills and paints the grid. The helpers find tasks, rows,
 * cells and columns by task ID and field, and send mouse and key input to the grid's handlers.
 * Paint runs again after refills and typed edits, so later clicks and asserts see the grid as it
 * is drawn.
 */
using System;
using System.Linq;
using AlveTra;
using AlveTra.GridControl;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;
using Velvario.HPV_Solo.Screens.Task_Sheet;
using Velvario.MPPPCL.Mpp;
using Xunit;

/// <summary>The grid's jobs on a Task Sheet with HPPMode on, driven as a host drives it: mouse and keys to the grid's
/// handlers, the edit control and the dialogs answered through the grid's callbacks.</summary>
[Collection("Global")]
public class GridTests
{
    /// <summary>
    /// Each test class instance gets its own sheet, grid and project, because xUnit builds a new
    /// instance for every test.
    /// </summary>
    STaskSheet sheet;
    GridControl grid;
    MPPFile file;
    /// <summary>
    /// editText plays the host's edit box, and null means no box is shown (see ExistEditControl).
    /// message keeps the text of the last message box or predecessor error.
    /// </summary>
    string editText, message;

    /// <summary>Summary "Phase" (1) over Draft (2, 2d) and Review (3, 2d, after 2), then Ship (4, 1d, after 3).</summary>
    public GridTests()
    {
        // The global language and HPPMode are set before the project is created, so the file and
        // the sheet are built under them.
        Global.lang = new Lang();
        Global.HPPMode = true;
        file = new MPPFile();
        // Monday 8 January 2024 at 8:00, so the first tasks start on a Monday morning.
        file.ProjectHeader.StartDate = new DateTime(2024, 1, 8, 8, 0, 0);
        // Each row holds name, outline level, duration and predecessors. An empty string leaves
        // that field unset, so Phase gets no duration of its own.
        string[][] rows = { new[] { "Phase", "1", "", "" }, new[] { "Draft", "2", "2d", "" }, new[] { "Review", "2", "2d", "2" }, new[] { "Ship", "1", "1d", "3" } };
        foreach (string[] row in rows)
        {
            Task task = file.AddTaskAtEnd();
            task.SetField((int)kMPP_Field.Name, row[0], true);
            task.SetField((int)kMPP_Field.OutlineLevel, row[1], true);
            if (row[2] != "")
                task.SetField((int)kMPP_Field.Duration, row[2], true);
            if (row[3] != "")
                task.SetField((int)kMPP_Field.Predecessors, row[3], true);
        }
        Tests.Host.Open(file);
        sheet = new STaskSheet();
        Global.app.activeView = Global.app.upperView = sheet;
        grid = sheet.gridControl;
        // A printable key (code 32 or more) opens the box holding just that character. Any other
        // key opens it holding the cell's text, which is what Type checks after its double click.
        grid.OnShowEditControl = (cell, key) => editText = key >= 32 ? ((char)key).ToString() : cell.Text;
        grid.ExistEditControl = () => editText != null;
        grid.GetTextEditControl = () => editText;
        // Every value typed in the box passes the host's check, so refusals in the tests come from
        // the grid or the project.
        grid.CheckEditControlValue = () => true;
        grid.OnHideEditControl = () => editText = null;
        // Grid message boxes and the project's predecessor errors both land in message, so a test
        // reads the latest error from one field.
        grid.ShowMessageBox = (text, caption) => message = text;
        file.ShowPredecessorsExceptionMessageForTasks = text => message = text;
        // The view is assigned before Fill, which is given the same view name.
        sheet.View = file.Views["Task Sheet"];
        sheet.Fill(file, "Task Sheet");
        sheet.Size = grid.Size = new Size(700, 200);
        Paint();
    }

    void Paint()
    {
        // Drawing goes into an off-screen bitmap the size of the grid, and the clip rectangle
        // covers the whole grid.
        using (Graphics g = Measurement.Graphics.FromImage(new Bitmap(grid.Width, grid.Height)))
            grid.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, grid.Width, grid.Height)));
    }

    Task T(int id) => file.getTaskByID(id);

    /// <summary>
    /// First throws if no row carries the task, so a missing task fails the test right there.
    /// </summary>
    TRow Row(int id) => grid.TRows.First(r => r.Tag == T(id));

    /// <summary>
    /// A cell is matched by its column's field type, not by its position, so inserted or moved
    /// columns don't break lookups.
    /// </summary>
    TCell Cell(int id, kMPP_Field field) => Row(id).Cells.First(c => c.PColumn.FieldType == (int)field);

    TColumn Column(kMPP_Field field) => grid.TColumns.First(c => c.FieldType == (int)field);

    /// <summary>
    /// Names lists every row, collapsed ones included. Shown keeps only visible rows.
    /// </summary>
    string[] Names() => grid.TRows.Select(r => ((Task)r.Tag).Name).ToArray();

    string[] Shown() => grid.TRows.Where(r => r.Visible).Select(r => ((Task)r.Tag).Name).ToArray();

    /// <summary>
    /// A left button, one click and no wheel delta, at grid coordinates.
    /// </summary>
    void Mouse(Action<MouseEventArgs> handler, int x, int y) => handler(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));

    /// <summary>
    /// Presses and releases at dx pixels right of the cell's left edge and 5 pixels below its top.
    /// The default of 20 lands inside the text area.
    /// </summary>
    void Click(TCell cell, int dx = 20)
    {
        Point p = grid.GetCellLocation(cell);
        Mouse(grid.OnMouseDown, p.X + dx, p.Y + 5);
        Mouse(grid.OnMouseUp, p.X + dx, p.Y + 5);
    }

    /// <summary>Clicks a row's header (the ID column), with Ctrl held to add it to the selection.</summary>
    void ClickRow(int id, bool control = false)
    {
        // The modifier is set in both places the grid may read, then cleared so later clicks are
        // plain.
        Control.ModifierKeys = control ? Keys.Control : (Keys)0;
        grid.KeyControl = control;
        // At 5 pixels in, the click hits the ID cell, which selects the whole row.
        Click(Row(id).Cells[0], 5);
        Control.ModifierKeys = (Keys)0;
        grid.KeyControl = false;
    }

    /// <summary>A key as the host sends it: the modifier state set while the key is down, then ProcessKey.</summary>
    void Key(Keys key, bool control = false, bool shift = false)
    {
        grid.KeyControl = control;
        // KeyShift stays false even when shift is asked for, so Shift reaches the grid only as the
        // Keys.Shift flag in the key value.
        grid.KeyShift = false;
        grid.ProcessKey(key | (shift ? Keys.Shift : 0) | (control ? Keys.Control : 0));
        grid.KeyControl = grid.KeyShift = false;
    }

    /// <summary>Clicks a cell twice (select, then edit), types the text in the host's box and presses Enter.</summary>
    void Type(TCell cell, string text)
    {
        Click(cell);
        // The first click focuses the cell and the second opens the edit box. The assert proves
        // the box opened with the cell's current text.
        Click(cell);
        Assert.Equal(cell.Text, editText);
        editText = text;
        // Enter in the edit box commits editText. The sender is null because the handler is given
        // no control.
        grid.EditControl_KeyDown(null, new KeyEventArgs(Keys.Return));
        Paint();
    }

    [Fact]
    public void TypedDurationMovesTheFinishAndTheSuccessorAndABadPredecessorIsRefused()
    {
        // Review starts Wednesday 10 January after Draft's two days. At 4d it runs 10, 11, 12 and
        // 15 January across the weekend, so Ship starts Tuesday the 16th at 8:00.
        Type(Cell(3, kMPP_Field.Duration), "4d");
        Assert.Equal("4 days", Cell(3, kMPP_Field.Duration).Text);
        Assert.Equal(new DateTime(2024, 1, 16, 8, 0, 0), T(4).Start);
        // Text that parses as no duration is refused, and the cell keeps "4 days".
        Type(Cell(3, kMPP_Field.Duration), "long");
        Assert.Equal("4 days", Cell(3, kMPP_Field.Duration).Text);
        // A task linked to itself is refused with a message, and Ship's predecessors stay "3".
        Type(Cell(4, kMPP_Field.Predecessors), "4");
        Assert.Equal("3", T(4).GetTaskFieldText((int)kMPP_Field.Predecessors, 255, file.Lang));
        Assert.Equal("A task cannot be its own predecessor (task 4).", message);
        // Draft after Ship would close the chain 2→3→4→2, so the link is refused.
        Type(Cell(2, kMPP_Field.Predecessors), "4");
        Assert.Equal("The link to task 4 would make a loop of links (a circular relationship).", message);
        Type(Cell(4, kMPP_Field.Predecessors), "2SS+1d");
        Assert.Equal("2SS+1d", Cell(4, kMPP_Field.Predecessors).Text);
        // Start-to-start on Draft (Monday the 8th) plus one day gives Tuesday the 9th.
        Assert.Equal("Tue 1/9/24", Cell(4, kMPP_Field.Start).Text);
    }

    /// <summary>When the host's setter of a task field fails, the grid says why and the edit ends.</summary>
    [Fact]
    public void AFailedEditIsReportedAndEnds()
    {
        // TaskSetField is static and shared by every grid, so the finally block clears it even
        // when Type fails.
        TCell.TaskSetField = (task, field, text, done) => throw new InvalidOperationException("The project is read-only.");
        try
        {
            Type(Cell(2, kMPP_Field.Duration), "5d");
        }
        finally
        {
            TCell.TaskSetField = null;
        }
        Assert.Equal("The project is read-only.", message);
        // A null editText shows OnHideEditControl ran, so the failed edit closed the box.
        Assert.Null(editText);
    }

    [Fact]
    public void RowsAreInsertedDeletedIndentedOutdentedLinkedAndUnlinked()
    {
        ClickRow(4);
        grid.ProcessKey(Keys.Insert);
        // Insert with Ship's row selected adds a blank task above Ship.
        Assert.Equal(new[] { "Phase", "Draft", "Review", "", "Ship" }, Names());
        ClickRow(4);
        grid.ProcessKey(Keys.Delete);
        Assert.Equal(new[] { "Phase", "Draft", "Review", "Ship" }, Names());
        ClickRow(2);
        ClickRow(4, true);
        // Draft is selected, then Ship is Ctrl-clicked in. Link adds Draft after Ship's existing
        // predecessor, giving "3,2".
        sheet.Link();
        Assert.Equal("3,2", T(4).GetTaskFieldText((int)kMPP_Field.Predecessors, 255, file.Lang));
        sheet.Unlink();
        Assert.Equal("3", T(4).GetTaskFieldText((int)kMPP_Field.Predecessors, 255, file.Lang));
        ClickRow(4);
        // Indent makes Ship, a level-1 task after Phase's children, a child of Phase.
        sheet.Indent();
        Assert.Same(T(1), T(4).ParentTask);
        ClickRow(3);
        sheet.Outdent();
        Assert.Equal(1, T(3).OutlineLevel);
        // Outdenting Review to level 1 leaves Ship, still at level 2 right below it, as Review's
        // child.
        Assert.Same(T(3), T(4).ParentTask);
    }

    [Fact]
    public void SummariesCollapseAndExpandByPlusMinusAndByLevel()
    {
        TCell phase = Cell(1, kMPP_Field.Name);
        // The click lands 7 pixels left of the row's indent, on the expand box, so the summary
        // toggles instead of being edited.
        Click(phase, Row(1).Indent - 7);
        Assert.Equal(new[] { "Phase", "Ship" }, Shown());
        Click(phase, Row(1).Indent - 7);
        Assert.Equal(new[] { "Phase", "Draft", "Review", "Ship" }, Shown());
        sheet.CollapseAll();
        Assert.Equal(new[] { "Phase", "Ship" }, Shown());
        sheet.ExpandAll();
        Assert.Equal(4, Shown().Length);
        ClickRow(1);
        // Alt+Shift+minus collapses the selected summary and Alt+Shift+plus expands it.
        Key(Keys.Alt | Keys.OemMinus, shift: true);
        Assert.Equal(new[] { "Phase", "Ship" }, Shown());
        Key(Keys.Alt | Keys.Oemplus, shift: true);
        Assert.Equal(4, Shown().Length);
        // ShowLevel(1) hides every row below outline level 1.
        sheet.ShowLevel(1);
        Assert.Equal(new[] { "Phase", "Ship" }, Shown());
    }

    [Fact]
    public void CellsRowsAndColumnsAreSelectedByMouseAndKeys()
    {
        Click(Cell(2, kMPP_Field.Name));
        Key(Keys.Right);
        // In this table Duration is the column right after Name.
        Assert.Same(Cell(2, kMPP_Field.Duration), grid.FocusedCell);
        Key(Keys.Down, shift: true);
        Assert.Equal(new[] { Cell(2, kMPP_Field.Duration), Cell(3, kMPP_Field.Duration) }, grid.SelectedCells.ToList());
        Key(Keys.End);
        Assert.Same(Row(3).Cells.Last(), grid.FocusedCell);
        Key(Keys.Home);
        // Home goes to the row's first data column, Indicators, not to the ID cell.
        Assert.Same(Cell(3, kMPP_Field.Indicators), grid.FocusedCell);
        Key(Keys.End, control: true);
        // Ctrl+End stops at the last task row, not at the blank rows below it.
        Assert.Same(Row(4).Cells.Last(), grid.FocusedCell);
        Key(Keys.Home, control: true);
        Assert.Same(Cell(1, kMPP_Field.Indicators), grid.FocusedCell);
        Key(Keys.Up);
        // Up from the top task row leaves the focus where it is.
        Assert.Same(Cell(1, kMPP_Field.Indicators), grid.FocusedCell);

        Click(Cell(2, kMPP_Field.Name));
        grid.KeyShift = true;
        Control.ModifierKeys = Keys.Shift;
        Click(Cell(3, kMPP_Field.Duration));
        // Shift-click from Draft's Name to Review's Duration selects a 2×2 block: 4 cells.
        Assert.Equal(4, grid.SelectedCells.Count);
        grid.KeyShift = false;
        grid.KeyControl = true;
        Control.ModifierKeys = Keys.Control;
        Click(Cell(4, kMPP_Field.Start));
        // Ctrl-click adds Ship's Start cell to the block, giving 5.
        Assert.Equal(5, grid.SelectedCells.Count);
        Control.ModifierKeys = (Keys)0;
        grid.KeyControl = false;

        // y = 5 is in the column header. Clicking there selects the column, and with it that
        // column's cell in every row.
        Mouse(grid.OnMouseDown, grid.GetColumnStart(Column(kMPP_Field.Finish).ColumnIndex) + 20, 5);
        Assert.Equal(new[] { Column(kMPP_Field.Finish) }, grid.SelectedColumns);
        Assert.True(Cell(4, kMPP_Field.Finish).Selected);
        Click(Row(2).Cells[0], 5);
        Assert.Equal(new[] { Row(2) }, grid.SelectedRows.Cast<TRow>());
    }

    /// <summary>A host may fill the grid with no blank rows below the tasks.</summary>
    [Fact]
    public void WithoutBlankRowsAColumnIsSelectedAndRowsAreDraggedBelowTheLast()
    {
        // With no blank rows, the header click and the drag below the last row must still work.
        grid.EmptyRowsCount = 0;
        sheet.Fill(file, "Task Sheet");
        Paint();
        Mouse(grid.OnMouseDown, grid.GetColumnStart(Column(kMPP_Field.Finish).ColumnIndex) + 20, 5);
        Assert.Equal(new[] { Column(kMPP_Field.Finish) }, grid.SelectedColumns);
        Mouse(grid.OnMouseDown, 5, grid.GetCellLocation(Row(3).Cells[0]).Y + 5);
        // The drag starts on Review's ID cell and ends 30 pixels below Ship's row, past the last
        // row. Ship still becomes selected.
        Mouse(grid.OnMouseMove, 5, grid.GetCellLocation(Row(4).Cells[0]).Y + Row(4).Height + 30);
        Assert.True(Row(4).Selected);
    }

    [Fact]
    public void RightClickBelowTheEmptyRowsIsIgnored()
    {
        // At 2000 pixels tall, y = 1990 lies below all blank rows. A right click there changes no
        // focus.
        sheet.Size = grid.Size = new Size(700, 2000);
        Paint();
        TCell focused = grid.FocusedCell;
        grid.OnMouseDown(new MouseEventArgs(MouseButtons.Right, 1, grid.GetColumnStart(Column(kMPP_Field.Name).ColumnIndex) + 20, 1990, 0));
        Assert.Same(focused, grid.FocusedCell);
    }

    [Fact]
    public void CtrlInsertInsertsNoRow()
    {
        Click(Cell(2, kMPP_Field.Name));
        Key(Keys.Insert, control: true);
        // Ctrl+Insert leaves the four tasks as they were.
        Assert.Equal(new[] { "Phase", "Draft", "Review", "Ship" }, Names());
    }

    [Fact]
    public void FindSelectsTheNextMatchAndReplaceChangesOneOrAll()
    {
        // "VIEW" matches inside "Review", so the search ignores case. Starting from Phase, the
        // next match is Review.
        ScreenControl.FindTasks_Status.FindWhat = "VIEW";
        ScreenControl.FindTasks_Status.ReplaceWith = "ceipt";
        Click(Cell(1, kMPP_Field.Name));
        sheet.FindTasks_Initiate();
        Assert.True(sheet.FindTasks_FindNext());
        Assert.Equal(new[] { Row(3) }, grid.SelectedRows.Cast<TRow>());
        Assert.Same(Row(3), grid.FocusedCell.PRow);
        Assert.Equal(-2, sheet.ReplaceWith());
        // Only the matched part is replaced: "Re" + "ceipt" gives "Receipt".
        Assert.Equal("Receipt", T(3).Name);
        Assert.Equal("Receipt", Cell(3, kMPP_Field.Name).Text);
        ScreenControl.FindTasks_Status.FindWhat = "a";
        ScreenControl.FindTasks_Status.ReplaceWith = "o";
        // Only Phase and Draft contain "a", so two tasks change.
        Assert.Equal(2, sheet.ReplaceAllWith());
        Assert.Equal(new[] { "Phose", "Droft", "Receipt", "Ship" }, Names());
        ScreenControl.FindTasks_Status.FindWhat = "o";
        Click(Cell(4, kMPP_Field.Name));
        sheet.FindTasks_Initiate();
        sheet.FindTasks_status.Direction = ScreenControl.FindTasks_Status.EDirection.Up;
        // Searching up from Ship, Receipt has no "o", so the first match is Droft in row 2.
        Assert.True(sheet.FindTasks_FindNext());
        Assert.Equal(new[] { Row(2) }, grid.SelectedRows.Cast<TRow>());
    }

    [Fact]
    public void ColumnsAreInsertedFormattedHiddenResizedAndFitted()
    {
        Table table = sheet.View.Table;
        // This callback stands in for the column dialog. With insert true it adds a % Complete
        // column at the index. Otherwise it changes the column at the index to Critical.
        grid.ShowColumnDefinition = (index, insert) =>
        {
            if (insert)
                table.Columns.Insert(index, new Column(table, (int)kMPP_Field.PercentComplete, 10, 3));
            else
                ((Column)table.Columns[index]).FieldType = (int)kMPP_Field.Critical;
            return true;
        };
        TColumn duration = Column(kMPP_Field.Duration);
        Mouse(grid.OnMouseDown, grid.GetColumnStart(duration.ColumnIndex) + 20, 5);
        // Insert, with the Duration column selected, reaches the callback and puts the new column
        // just before Duration.
        grid.ProcessKey(Keys.Insert);
        Assert.Equal("0%", Cell(2, kMPP_Field.PercentComplete).Text);
        Assert.Equal(duration.ColumnIndex - 1, Column(kMPP_Field.PercentComplete).ColumnIndex);
        grid.ProcessKey(Keys.Alt | Keys.F3);
        // The Alt+F3 call goes through the callback's edit branch, so the edited column now shows
        // Critical, and Review is critical.
        Assert.Equal("Yes", Cell(3, kMPP_Field.Critical).Text);
        sheet.HideColumn();
        Assert.DoesNotContain(grid.TColumns, c => c.FieldType == (int)kMPP_Field.Critical);
        // HideColumn removes the column from both the grid and the view's table.
        Assert.DoesNotContain(table.Columns.Cast<Column>(), c => c.FieldType == (int)kMPP_Field.Critical);

        TColumn name = Column(kMPP_Field.Name);
        int right = grid.GetColumnStart(name.ColumnIndex) + name.Width, width = name.Width;
        Mouse(grid.OnMouseDown, right, 5);
        Mouse(grid.OnMouseMove, right + 63, 5);
        Mouse(grid.OnMouseUp, right + 63, 5);
        // Dragging the right edge 63 pixels widens Name by that much, give or take up to 6 pixels.
        Assert.InRange(name.Width, width + 57, width + 63);

        // The last pixel of the row at index 1 (Draft) is its bottom edge. Dragging it down one
        // row height makes Draft two lines tall.
        int bottom = grid.GetRowStart(1) + Row(2).Height - 1, height = Row(2).Height;
        Mouse(grid.OnMouseDown, 5, bottom);
        Mouse(grid.OnMouseMove, 5, bottom + height);
        Mouse(grid.OnMouseUp, 5, bottom + height);
        Assert.Equal(2, Row(2).Rows);

        right = grid.GetColumnStart(name.ColumnIndex) + name.Width;
        grid.MousePosition = new Point(right - 1, 5);
        grid.OnDoubleClick(EventArgs.Empty);
        // A double click on the right edge fits the width to the text, within WidthMultiplier plus
        // one pixel.
        Assert.InRange(name.Width, name.TextWidth, name.TextWidth + TColumn.WidthMultiplier + 1);
    }

    /// <summary>The column images are shared by every grid: a grid that closes leaves them to the others.</summary>
    [Fact]
    public void AClosedGridLeavesTheSharedColumnImagesToTheOthers()
    {
        STaskSheet other = new STaskSheet();
        other.View = file.Views["Task Sheet"];
        other.Fill(file, "Task Sheet");
        GridControl mine = grid;
        grid = other.gridControl;
        grid.Size = mine.Size;
        // A second sheet on the same view paints, then its grid is disposed. The first grid must
        // still paint with the shared images.
        Paint();
        ((IDisposable)grid).Dispose();
        grid = mine;
        Paint();
    }

    /// <summary>A link typed as a Hyperlink cell's text is the one opened: when it runs a file, the warning names it and a No keeps it shut,
    /// however safe the task's stored address is.</summary>
    [Fact]
    public void ALinkInACellsTextIsCheckedAndNamedBeforeItIsOpened()
    {
        Table table = sheet.View.Table;
        table.Columns.Insert(2, new Column(table, (int)kMPP_Field.Hyperlink, 10, 3));
        // The cell text runs a batch file while HyperlinkHref holds a web address, so the test
        // shows which one the grid opens.
        T(2).SetField((int)kMPP_Field.Hyperlink, "file:///C:/tools/setup.bat", false);
        T(2).HyperlinkHref = "https://example.com/spec";
        sheet.Fill(file, "Task Sheet");
        Paint();
        string followed = null;
        grid.OnFollowLink = link => followed = link;
        // The Yes/No box keeps its text and returns false (a No), because the text is never null.
        grid.ShowYesNoMessageBox = (text, caption) => (message = text) == null;
        Click(Cell(2, kMPP_Field.Hyperlink));
        Assert.Contains("setup.bat", message);
        // After the No, nothing is followed, and the warning named the file from the cell text.
        Assert.Null(followed);
    }

    /// <summary>A grid with no view assigned prints its cells with the default grid lines.</summary>
    [Fact]
    public void AGridWithNoViewPrintsItsRows()
    {
        // With mView null, Print falls back to its defaults. Its returned height must be more than
        // two rows.
        grid.mView = null;
        using (Graphics g = Measurement.Graphics.FromImage(new Bitmap(700, 200)))
            Assert.True(grid.Print(g, new PointF(0, 0), new Point(100, 100), new Velvario.MPPPCL.Support.Collections.ArrayList { 0, 1 }, new Velvario.MPPPCL.Support.Collections.ArrayList { 1, 2 }).Height > 2 * Row(1).Height);
    }

    [Fact]
    public void CellsAreCopiedCutPastedAndFilledDownByTheFillHandle()
    {
        Click(Cell(2, kMPP_Field.Name));
        Assert.True(sheet.CopyToClipboard());
        Click(Cell(4, kMPP_Field.Name));
        Assert.True(sheet.PasteFromClipboard());
        // Copying Draft's name and pasting it onto Ship's Name cell renames Ship to Draft.
        Assert.Equal("Draft", T(4).Name);
        Click(Cell(3, kMPP_Field.Name));
        Assert.True(sheet.CutToClipboard());
        Assert.Equal("", T(3).Name);
        Click(grid.TRowsEmpty[0].Cells[Column(kMPP_Field.Name).ColumnIndex]);
        Assert.True(sheet.PasteFromClipboard());
        // Pasting into the first blank row adds a task at the end. Review's row keeps its task but
        // has an empty name after the cut.
        Assert.Equal(new[] { "Phase", "Draft", "", "Draft", "Review" }, Names());

        Click(Cell(2, kMPP_Field.Duration));
        Paint();
        Point from = grid.GetCellLocation(Cell(2, kMPP_Field.Duration)), to = grid.GetCellLocation(Cell(4, kMPP_Field.Duration));
        // The fill handle is the pixel at the bottom-right corner of the focused Duration cell.
        int x = from.X + Column(kMPP_Field.Duration).Width - 1, y = from.Y + Row(2).Height - 1;
        // Control.MouseButtons shows the left button held during the move, so the grid treats the
        // move as a drag.
        Control.MouseButtons = MouseButtons.Left;
        Mouse(grid.OnMouseDown, x, y);
        Mouse(grid.OnMouseMove, to.X + 10, to.Y + 5);
        Control.MouseButtons = 0;
        Mouse(grid.OnMouseUp, to.X + 10, to.Y + 5);
        // Releasing on Ship's row copies "2 days" down, and Ship's 1d becomes 2 days.
        Assert.Equal(new[] { "2 days", "2 days", "2 days" }, new[] { 2, 3, 4 }.Select(id => Cell(id, kMPP_Field.Duration).Text));
    }
}
