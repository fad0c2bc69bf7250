using System.Linq;
using AlveTra;
using SkiaSharp;
using AlveTra.GridControl;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using Velvario.HPV_Solo.Screens.Resource_Sheet;
using Velvario.HPV_Solo.Screens.Task_Sheet;
using Velvario.MPPPCL.Mpp;
using Xunit;

/// <summary>The views read the app state in Global: the classes that set it run one at a time.</summary>
[Collection("Global")]
public class SheetsTests
{
    /// <summary>A summary with two linked tasks, the second with a resource, set up as a host does before it creates a view.</summary>
    static MPPFile Project()
    {
        Global.lang = new Lang();
        MPPFile file = new MPPFile();
        // Each row is name, outline level and predecessor ID. Review (ID 3) follows Draft (ID 2),
        // and both sit under Phase.
        string[][] rows = { new[] { "Phase", "1", "" }, new[] { "Draft", "2", "" }, new[] { "Review", "2", "2" } };
        foreach (string[] row in rows)
        {
            Task task = file.AddTaskAtEnd();
            task.SetField((int)kMPP_Field.Name, row[0], true);
            task.SetField((int)kMPP_Field.OutlineLevel, row[1], true);
            if (row[2] != "")
                task.SetField((int)kMPP_Field.Predecessors, row[2], true);
        }
        // The resource is assigned before Host.Open, so the app is built on the complete file.
        file.getTaskByID(3).SetField((int)kMPP_Field.ResourceNames, "Ann", true);
        Tests.Host.Open(file);
        return file;
    }

    /// <summary>
    /// This returns the text in item's row, in the column showing that field. First throws if
    /// either the row or the column is missing.
    /// </summary>
    static string CellText(GridControl grid, object item, kMPP_Field field)
    {
        TRow row = grid.TRows.First(r => r.Tag == item);
        return row.Cells.First(c => c.PColumn.FieldType == (int)field).Text;
    }

    static void Paint(GridControl grid)
    {
        // The size is set before painting, so the grid lays out its rows at 700x120.
        grid.Size = new Size(700, 120);
        using (Graphics g = Measurement.Graphics.FromImage(new Bitmap(grid.Width, grid.Height)))
            grid.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, grid.Width, grid.Height)));
    }

    [Fact]
    public void TaskSheetShowsTheTasksInTheViewTable()
    {
        MPPFile file = Project();
        STaskSheet sheet = new STaskSheet();
        sheet.View = file.Views["Task Sheet"];
        sheet.Fill(file, "Task Sheet");
        GridControl grid = sheet.gridControl;
        Task phase = file.getTaskByID(1), review = file.getTaskByID(3);

        Assert.Equal(new[] { "Phase", "Draft", "Review" }, grid.TRows.Select(r => ((Task)r.Tag).Name));
        Assert.Equal("2", CellText(grid, review, kMPP_Field.Predecessors));
        Assert.Equal("Ann", CellText(grid, review, kMPP_Field.ResourceNames));
        TRow phaseRow = grid.TRows.First(r => r.Tag == phase);
        Assert.True(phaseRow.HasPlusMinus);
        // Review is indented deeper than Phase, its summary.
        Assert.True(grid.TRows.First(r => r.Tag == review).Indent > phaseRow.Indent);
        Paint(grid);
        // The sheet is painted first, so the scroll acts on a laid-out grid.
        sheet.ScrollVTo(2);
        Assert.Equal(2, grid.vScrollBar_Value_Real);
    }

    [Fact]
    public void ResourceSheetShowsTheResourcesAndThePlannerEditionEditsThem()
    {
        MPPFile file = Project();
        // The planner edition is switched on before the sheet is created. It is set back at the
        // end of the test.
        Global.HPPMode = true;
        SResourceSheet sheet = new SResourceSheet();
        Global.app.activeView = sheet;
        GridControl grid = sheet.gridControl;
        string editText = null;
        // The host's edit box is modelled by editText. The box counts as shown while the string is
        // not null, and hiding it clears the string.
        grid.OnShowEditControl = (cell, key) => editText = cell.Text;
        grid.ExistEditControl = () => editText != null;
        grid.GetTextEditControl = () => editText;
        grid.CheckEditControlValue = () => true;
        grid.OnHideEditControl = () => editText = null;
        sheet.View = file.Views["Resource Sheet"];
        sheet.Fill(file, "Resource Sheet");
        Paint(grid);
        Resource ann = file.getResourceByName("Ann");

        Assert.Equal(new object[] { ann }, grid.TRows.Select(r => r.Tag));
        Assert.Equal("Ann", CellText(grid, ann, kMPP_Field.ResourceName));
        Assert.Equal("100%", CellText(grid, ann, kMPP_Field.MaxUnits));

        // a click selects the cell, a second opens the host's box, Enter stores its text; "lots" is no max units
        foreach (string[] edit in new[] { new[] { "1", "Anna" }, new[] { "4", "50%" }, new[] { "4", "lots" } })
        {
            // edit[0] is parsed as a field number, and the cell is found in the first row's column
            // with that field type.
            Point p = grid.GetCellLocation(grid.TRows[0].Cells.First(c => c.PColumn.FieldType == int.Parse(edit[0])));
            // The first click selects the cell, and the second opens the edit box on it.
            for (int click = 0; click < 2; click++)
            {
                grid.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, p.X + 20, p.Y + 5, 0));
                grid.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, p.X + 20, p.Y + 5, 0));
            }
            // This is the text the user typed into the open box.
            editText = edit[1];
            // Enter stores the box's text in the cell.
            grid.EditControl_KeyDown(null, new KeyEventArgs(Keys.Return));
        }
        Assert.Equal("Anna", ann.Name);
        // "lots" is not taken, so max units keeps the 50% from the edit before it.
        Assert.Equal("50%", CellText(grid, ann, kMPP_Field.MaxUnits));
        Global.HPPMode = false;
    }

    /// <summary>
    /// Prints a task sheet of n tasks as a host does, with the company at the header's left and the page at the footer's
    /// centre: builds the view's print settings, starts the job on its page and prints each page that is not blank, then ends
    /// the job. The pages printed, and the bounds of the first one's ink in the header and footer bands.
    /// </summary>
    static int Print(int tasks, out SKRectI header, out SKRectI footer)
    {
        Global.lang = new Lang();
        MPPFile file = new MPPFile();
        for (int i = 0; i < tasks; i++)
            file.AddTaskAtEnd().SetField((int)kMPP_Field.Name, "T" + i, true);
        file.ProjectHeader.Company = "Velvet Works";
        Tests.Host.Open(file);
        STaskSheet sheet = new STaskSheet();
        sheet.View = file.Views["Task Sheet"];
        sheet.Fill(file, "Task Sheet");
        // The header and footer text are set before the print settings are built from the view.
        sheet.View.Header_RTF_Left = "&[Company]";
        sheet.View.Footer_RTF_Center = "Page &[Page] of &[Pages]";
        sheet.PageSettings = new AdvancedPrintSettings(SettingType.View, sheet.View.ScreenType, sheet.View);
        IPrintable printable = sheet;
        RectangleF page = PrintEngine.GetUsefulAreaOfThePage(printable.PageSettings);
        printable.PrintStart(page);
        // The header's height is also used for the height of the footer band measured below.
        int printed = 0, bands = sheet.PageSettings.HeaderHeight;
        header = footer = SKRectI.Empty;
        for (int i = 0; i < printable.NumberOfPages; i++)
        {
            if (printable.IsPageBlank(i))
                continue;
            // The bitmap is the page plus its left and top margins again, so the useful area sits
            // inside it with a margin on every side.
            SKBitmap pixels = Tests.GraphicsTests.Render((int)(page.Right + page.Left), (int)(page.Bottom + page.Top), g =>
            {
                g.Clear(Color.White);
                printable.PrintPage(new PrintPageEventArgs(g, page, new RectangleF(0, 0, page.Right + page.Left, page.Bottom + page.Top), printable.PageSettings, LegendType.None), i);
            });
            // Only the first printed page is measured, while printed counts every page that is not
            // blank.
            if (printed++ == 0)
            {
                // The band is inset 2 px on each side before its ink bounds are taken.
                header = Tests.GraphicsTests.Ink(pixels, new SKRectI((int)page.Left + 2, (int)page.Top + 2, (int)page.Right - 2, (int)page.Top + bands - 2));
                footer = Tests.GraphicsTests.Ink(pixels, new SKRectI((int)page.Left + 2, (int)page.Bottom - bands + 2, (int)page.Right - 2, (int)page.Bottom - 2));
            }
        }
        printable.PrintEnd();
        return printed;
    }

    [Fact]
    public void PrintingGivesPagesForTheRowsWithTheHeaderAndFooterTextOnEach()
    {
        Assert.Equal(1, Print(10, out SKRectI header, out SKRectI footer));
        // 70 tasks fill three pages where 10 fit on one.
        Assert.Equal(3, Print(70, out _, out _));
        Assert.InRange(header.Left, 60, 70);    // "Velvet Works" at the left
        Assert.InRange(header.Width, 40, 150);
        Assert.InRange(footer.MidX, 540, 560);  // "Page 1 of 1" centred on the page
    }

    /// <summary>A page with room under the column titles for half a row: each row prints on a page of its own.</summary>
    [Fact]
    public void PrintingGivesARowTallerThanThePageAPageOfItsOwn()
    {
        MPPFile file = Project();
        STaskSheet sheet = new STaskSheet();
        sheet.View = file.Views["Task Sheet"];
        sheet.Fill(file, "Task Sheet");
        sheet.PageSettings = new AdvancedPrintSettings(SettingType.View, sheet.View.ScreenType, sheet.View);
        sheet.PageSettings.PrintLegend = LegendType.None;
        GridControl grid = sheet.gridControl;
        // The page height leaves room under the column titles for half of the first row.
        SizeF page = new SizeF(2000, grid.TColumns.Height + grid.TRows[0].Height / 2f);
        GridTimescaleViewsPrintComputations pages = new GridTimescaleViewsPrintComputations(grid, true, null, file.EarliestStart, file.EarliestStart, new Point(100, 100), -1f, -1, sheet.PageSettings, page);
        pages.Compute();
        // Three rows that each print on a page of their own give three pages.
        Assert.Equal(3, pages.NumberOfPages);
    }
}
