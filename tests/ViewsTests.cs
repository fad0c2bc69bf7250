using System;
using System.Linq;
using Velvario.MPPPCL.Mpp;
using Xunit;

public class ViewsTests
{
    static MPPFile Project(out Task a, out Task b, out Task c)
    {
        MPPFile file = new MPPFile();
        a = file.AddTaskAtEnd(); a.Name = "Zeta";
        b = file.AddTaskAtEnd(); b.Name = "Alpha";
        c = file.AddTaskAtEnd(); c.Name = "Mid";
        return file;
    }

    [Fact]
    public void DefaultViewsFillThroughFilterSortAndGroup()
    {
        Task a, b, c;
        MPPFile file = Project(out a, out b, out c);
        ViewData gantt = file.Views["Gantt Chart"];
        Assert.True(gantt.BarStyles.Count > 0 && gantt.Table.Columns.Count > 0 && gantt.TextStyles.Length > 18);
        gantt.Fill(file, gantt.Name);
        Assert.Contains(b, gantt.GetAllTasks().Cast<object>());
        foreach (ViewData v in file.Views.Values)
            Assert.True(v.Table != null && v.Filter != null && v.Group != null && v.Timescale.Height > 0, v.Name);
    }

    [Fact]
    public void SortByNameAndFilterCritical()
    {
        Task a, b, c;
        MPPFile file = Project(out a, out b, out c);
        ViewData sheet = file.Views["Task Sheet"];
        sheet.Sort = new Sort((int)kMPP_Field.Name);
        sheet.Fill(file, sheet.Name);
        Assert.Equal(new[] { "Alpha", "Mid", "Zeta" }, sheet.GetAllTasks().Cast<Task>().Where(t => t.UniqueID > 0).Select(t => t.Name));
        sheet.Filter = file.Filters.Cast<Filter>().First(f => f.Name == "Critical");
        b.Critical.Bool = true;
        sheet.Fill(file, sheet.Name);
        Assert.DoesNotContain(a, sheet.GetAllTasks().Cast<object>());
        Assert.Contains(b, sheet.GetAllTasks().Cast<object>());
    }

    [Fact]
    public void GroupGathersItemsByFieldText()
    {
        Task a, b, c;
        MPPFile file = Project(out a, out b, out c);
        a.Critical.Bool = true;
        Group g = file.Groups.Cast<Group>().First(x => x.Name == "Critical");
        var list = g.GroupList(new Velvario.MPPPCL.Support.Collections.ArrayList { a, b, c }, file, "x");
        Assert.Equal(a, list[2]);
    }

    [Fact]
    public void TimescaleTiersStackAndLabelTheirUnits()
    {
        MPPFile file = new MPPFile();
        Timescale ts = file.Views["Gantt Chart"].Timescale;
        DateTime wed = new DateTime(2025, 1, 8);
        Assert.Equal("W", file.DatePattern.GetTimescaleText(ts.BottomTier.Label, wed, wed, wed));
        Assert.StartsWith("Jan 5", file.DatePattern.GetTimescaleText(ts.MiddleTier.Label, new DateTime(2025, 1, 5), wed, wed));
        Assert.Equal(34, ts.Height);
        ts.Show = 3;
        Assert.Equal(new[] { 17, 34, 51 }, new[] { ts.TopMiddleTier, ts.TopBottomTier, ts.Height });
    }
}
