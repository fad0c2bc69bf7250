using System.Linq;
using AlveTra;
using AlveTra.GridControl;
using AlveTra.PseudoDrawing;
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
        string[][] rows = { new[] { "Phase", "1", "" }, new[] { "Draft", "2", "" }, new[] { "Review", "2", "2" } };
        foreach (string[] row in rows)
        {
            Task task = file.AddTaskAtEnd();
            task.SetField((int)kMPP_Field.Name, row[0], true);
            task.SetField((int)kMPP_Field.OutlineLevel, row[1], true);
            if (row[2] != "")
                task.SetField((int)kMPP_Field.Predecessors, row[2], true);
        }
        file.getTaskByID(3).SetField((int)kMPP_Field.ResourceNames, "Ann", true);
        Tests.Host.Open(file);
        return file;
    }

    static string CellText(GridControl grid, object item, kMPP_Field field)
    {
        TRow row = grid.TRows.First(r => r.Tag == item);
        return row.Cells.First(c => c.PColumn.FieldType == (int)field).Text;
    }

    static void Paint(GridControl grid)
    {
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
        Assert.True(grid.TRows.First(r => r.Tag == review).Indent > phaseRow.Indent);
        Paint(grid);
        sheet.ScrollVTo(2);
        Assert.Equal(2, grid.vScrollBar_Value_Real);
    }

    [Fact]
    public void ResourceSheetShowsTheResources()
    {
        MPPFile file = Project();
        SResourceSheet sheet = new SResourceSheet();
        sheet.View = file.Views["Resource Sheet"];
        sheet.Fill(file, "Resource Sheet");
        Resource ann = file.getResourceByName("Ann");

        Assert.Equal(new object[] { ann }, sheet.gridControl.TRows.Select(r => r.Tag));
        Assert.Equal("Ann", CellText(sheet.gridControl, ann, kMPP_Field.ResourceName));
        Assert.Equal("100%", CellText(sheet.gridControl, ann, kMPP_Field.MaxUnits));
    }
}
