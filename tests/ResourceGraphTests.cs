using System;
using AlveTra;
using AlveTra.PseudoDrawing;
using SkiaSharp;
using Velvario.HPV_Solo.Screens.Resource_Graph;
using Velvario.MPPPCL.Mpp;
using Xunit;

/// <summary>
/// The test builds its own app in Global, so it shares a collection with the other classes that do.
/// </summary>
[Collection("Global")]
public class ResourceGraphTests
{
    /// <summary>Ann on A (3d from Monday 8 Jan 2024) at 150%, then on B (2d) at 50%; the view laid out and filled as a host does.</summary>
    static SResourceGraph Graph()
    {
        Global.lang = new Lang();
        MPPFile file = new MPPFile();
        file.ProjectHeader.StartDate = new DateTime(2024, 1, 8, 8, 0, 0);
        // Each row is name, duration, predecessor ID and resource with units. B follows A, so Ann
        // is at 150% Monday to Wednesday and at 50% Thursday and Friday.
        string[][] rows = { new[] { "A", "3d", "", "Ann[150%]" }, new[] { "B", "2d", "1", "Ann[50%]" } };
        foreach (string[] row in rows)
        {
            Task task = file.AddTaskAtEnd();
            task.SetField((int)kMPP_Field.Name, row[0], true);
            task.SetField((int)kMPP_Field.Duration, row[1], true);
            if (row[2] != "")
                task.SetField((int)kMPP_Field.Predecessors, row[2], true);
            task.SetField((int)kMPP_Field.ResourceNames, row[3], true);
        }
        Global.app = new Global.App(file);
        SResourceGraph view = new SResourceGraph();
        Global.app.activeView = Global.app.upperView = view;
        view.View = file.Views["Resource Graph"];
        // Both sides get their bounds before Fill, so the fill lays out at these sizes.
        view.controlLeft.Bounds = new Rectangle(0, 0, 210, 300);
        view.controlRight.Bounds = new Rectangle(214, 0, 600, 300);
        view.Fill(file, "Resource Graph");
        return view;
    }

    /// <summary>The right side's panel, painted: its pixels.</summary>
    static SKBitmap Paint(SResourceGraph view)
    {
        PanelResGraph panel = view.controlRight.panel;
        return Tests.GraphicsTests.Render(panel.Width, panel.Height, g => panel.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, panel.Width, panel.Height))));
    }

    /// <summary>The right side's colour in the painted pixels, in period column col at units (1 = 100%) on a scale to 160%, the bars above the 32-pixel peak units row.</summary>
    static SKColor At(SKBitmap pixels, SResourceGraph view, int col, double units)
    {
        PanelResGraph panel = view.controlRight.panel;
        // x is the middle of period column col. bottom is the top of the 32-pixel peak units row.
        int x = col * view.resGraph.unit.width + view.resGraph.unit.width / 2, bottom = panel.Height - 32;
        // The bars use the height from 36 px down to bottom, scaled to 160%. For example, a
        // 300-pixel panel gives bottom 268 and 232 px of bar height. At 1.25 that is 232 * 125 /
        // 160 = 181, so the pixel read is y = 268 - 1 - 181 = 86.
        return pixels.GetPixel(x, bottom - 1 - (int)((bottom - 36) * units * 100 / 160));
    }

    [Fact]
    public void GraphShowsPeakUnitsPerDayWithTheOverallocatedPartPink()
    {
        SResourceGraph view = Graph();
        SKBitmap pixels = Paint(view);
        // the first column is two days before the start: Sat 6 Jan
        Assert.Equal(SKColors.Blue, At(pixels, view, 2, 0.5));
        // Column 4 is Wednesday, still at 150%, so the part above 100% is pink.
        Assert.Equal(SKColors.Pink, At(pixels, view, 4, 1.25));
        // Column 5 is Thursday at 50%: blue up to that height, white above it.
        Assert.Equal(SKColors.Blue, At(pixels, view, 5, 0.25));
        Assert.Equal(SKColors.White, At(pixels, view, 5, 0.75));
        // Column 0 is a Saturday with no work, so it shows no bar.
        Assert.Equal(SKColors.White, At(pixels, view, 0, 0.25));

        // Go to Tue 9 Jan: its 150% is the first column; Ctrl+Right scrolls a day on: Wed 150%, Thu 50%
        view.GoToDate(new DateTime(2024, 1, 9));
        Assert.Equal(SKColors.Pink, At(Paint(view), view, 0, 1.25));
        view.ProcessDialogKey(AlveTra.PseudoInteractions.Keys.Control | AlveTra.PseudoInteractions.Keys.Right);
        pixels = Paint(view);
        Assert.Equal(SKColors.Pink, At(pixels, view, 0, 1.25));
        Assert.Equal(SKColors.Blue, At(pixels, view, 1, 0.25));
        Assert.Equal(SKColors.White, At(pixels, view, 1, 0.75));
    }

    [Fact]
    public void ZoomOutToWeeksShowsEachWeeksPeakAndZoomInStopsAtTheClosestLevel()
    {
        SResourceGraph view = Graph();
        // Zooming out continues until the bottom units leave index 3, the level of the day columns
        // above.
        while (view.resGraph.unit.bottomUnitsIndex == 3)
            view.ZoomOut();
        SKBitmap pixels = Paint(view);
        // weeks from Sunday, two before the start's week: the start's week is column 2, its peak 150%
        Assert.Equal(SKColors.Pink, At(pixels, view, 2, 1.25));
        Assert.Equal(SKColors.White, At(pixels, view, 3, 0.25));
        while (view.CanZoomIn)
            view.ZoomIn();
        // Zooming in all the way ends back at index 3, and zooming out is still possible from
        // there.
        Assert.Equal(3, view.resGraph.unit.bottomUnitsIndex);
        Assert.True(view.CanZoomOut);
    }

    [Fact]
    public void PrintingFitsTheProjectOnOnePageWithItsBars()
    {
        SResourceGraph view = Graph();
        AdvancedPrintSettings settings = new AdvancedPrintSettings(SettingType.View, ScreenTypes.Graph, view.View);
        settings.PrinterSettings = new PrinterSettings();
        settings.AdjustTo = 100;
        view.View.AdvancedPrintSettings = settings;
        IPrintable printable = view;
        Assert.Equal(1, printable.NumberOfPages);
        Assert.False(printable.IsPageBlank(0));
        // PrintEnd ends the job, so the next PrintStart counts pages from the changed project.
        printable.PrintEnd();

        // the next print job counts its pages anew: A now runs 60 days
        Global.app.mFile.getTaskByID(1).SetField((int)kMPP_Field.Duration, "60d", true);
        printable.PrintStart(PrintEngine.GetUsefulAreaOfThePage(printable.PageSettings));
        Assert.True(printable.NumberOfPages > 1);
    }
}
