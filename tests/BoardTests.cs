using System;
using System.Linq;
using AlveTra;
using AlveTra.BubbleView;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using Newtonsoft.Json;
using SkiaSharp;
using Velvario.HPV_Solo.src.Screens.Task_Board;
using Velvario.MPPPCL.Mpp;
using Xunit;

/// <summary>The task board and the bubble view, driven as a host drives them.</summary>
[Collection("Global")]
public class BoardTests
{
    /// <summary>From Monday 8 January 2024, status date Wednesday 10: A 3d done; B 2d after A and C 4d after B not started;
    /// D 2d half done (late); E 4d half done (on schedule). All on the board.</summary>
    static MPPFile Project()
    {
        // Global.lang and Global.app are shared static state. The class's "Global" collection
        // keeps xUnit from running these tests alongside the other classes that set them.
        Global.lang = new Lang();
        MPPFile file = new MPPFile();
        file.ProjectHeader.StartDate = new DateTime(2024, 1, 8, 8, 0, 0);
        file.ProjectHeader.StatusDate = new DateTime(2024, 1, 10);
        // Each row is name, duration, predecessor task ID and percent complete. B follows A ("1")
        // and C follows B ("2").
        string[][] rows = { new[] { "A", "3d", "", "100" }, new[] { "B", "2d", "1", "0" }, new[] { "C", "4d", "2", "0" }, new[] { "D", "2d", "", "50" }, new[] { "E", "4d", "", "50" } };
        foreach (string[] row in rows)
        {
            Task task = file.AddTaskAtEnd();
            task.Agile = new MPPBool(file, true);
            task.SetField((int)kMPP_Field.Name, row[0], true);
            task.SetField((int)kMPP_Field.Duration, row[1], true);
            // A task with no predecessor gets no Predecessors call at all, not an empty value.
            if (row[2] != "")
                task.SetField((int)kMPP_Field.Predecessors, row[2], true);
            task.SetField((int)kMPP_Field.PercentComplete, row[3], true);
        }
        // The app is built only after all five tasks exist.
        Global.app = new Global.App(file);
        return file;
    }

    /// <summary>The board, painted: its pixels.</summary>
    static SKBitmap Paint(STaskBoard board)
    {
        return Tests.GraphicsTests.Render(board.Width, board.Height, g => board.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, board.Width, board.Height))));
    }

    /// <summary>
    /// The 2 px move just past the press turns it into a drag before the jump to the target.
    /// </summary>
    static void Drag(STaskBoard board, int x, int y, int toX, int toY)
    {
        board.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0), new Point(x, y));
        board.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x + 2, y + 2, 0), new Point(x + 2, y + 2));
        board.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, toX, toY, 0), new Point(toX, toY));
        board.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, toX, toY, 0), new Point(toX, toY));
    }

    [Fact]
    public void TaskBoardShowsCardsByBoardStatusAndMovesADraggedCard()
    {
        MPPFile file = Project();
        Global.HPPMode = true;
        STaskBoard board = new STaskBoard();
        board.View = file.Views["Task Board"];
        board.Fill(file, "Task Board");
        board.Size = new Size(1000, 420);
        // Layout is redone only after the size is set, so the columns are laid out for 1000 by
        // 420.
        board.OnResize();
        Task b = file.getTaskByID(2), c = file.getTaskByID(3);

        // Not started holds B then C under the "New Task" box (cards from y 134); Next up is empty
        SKBitmap pixels = Paint(board);
        // At (100, 150) is B's white card in Not started. At (350, 100) is the empty grey Next up
        // column.
        Assert.Equal(SKColors.White, pixels.GetPixel(100, 150));
        Assert.Equal(new SKColor(230, 230, 230), pixels.GetPixel(350, 100));
        Drag(board, 100, 150, 350, 100);
        Assert.Same(file.BoardColumns[1], b.BoardStatus);
        // Next up has no fixed percent, so B keeps its 0%.
        Assert.Equal(0, b.PercentComplete.Percent);
        Assert.Equal(SKColors.White, Paint(board).GetPixel(350, 100));

        // a column with a fixed percent gives it to the task moved in: Done is 100%
        Drag(board, 100, 150, 830, 250);
        Assert.Same(file.BoardColumns[3], c.BoardStatus);
        Assert.Equal(100, c.PercentComplete.Percent);

        // "New Task", a name typed in the host's box, "Add": the new card heads the emptied Not started
        Global.app.activeView = board;
        // This stands in for the host's text box. A true argument means "Add" was pressed.
        board.HideAddTaskTextBox = add => { if (add) board.AddNewTask("F"); };
        // A drag that starts and ends on one point acts as a click. The first click opens the box
        // and the second, at (220, 220), presses Add after a paint has drawn the box.
        Drag(board, 100, 100, 100, 100);
        Paint(board);
        Drag(board, 220, 220, 220, 220);
        Assert.Equal(SKColors.White, Paint(board).GetPixel(100, 150));
        // After the five tasks, the added task gets ID 6.
        Assert.Same(file.BoardColumns[0], file.getTaskByID(6).BoardStatus);
        // Reset here so later tests in the collection see the default again.
        Global.HPPMode = false;
    }

    /// <summary>C moved between A and B, then left last (B moved away): D moved to the end goes after C.</summary>
    [Fact]
    public void ACardMovedToTheEndGoesAfterACardMovedBetweenTwo()
    {
        MPPFile file = Project();
        Task a = file.getTaskByID(1), b = file.getTaskByID(2), c = file.getTaskByID(3), d = file.getTaskByID(4);
        BoardStatusColumnOrderingId ids = new BoardStatusColumnOrderingId();
        ids.SetFirstTask(a);
        ids.MoveTaskLast(b, a);
        ids.MoveTaskBetween(c, a, b);
        ids.MoveTaskLast(d, c);
        // The ordering is by comparing ids, not by list position.
        Assert.True(d.BoardStatusColumnOrderingId > c.BoardStatusColumnOrderingId);
    }

    [Fact]
    public void BubbleViewGroupsTheTasksByStatusAtFirst()
    {
        MPPFile file = Project();
        SBubbleView view = new SBubbleView();
        view.SetMppFile(file);
        SBubbleView.JsonData data = JsonConvert.DeserializeObject<SBubbleView.JsonData>(view.GetJsonData());
        SBubbleView.BubbleData[] groups = data.Tasks.Where(t => t.IsGroup).ToArray();
        // This maps a task's name to the name of the group bubble that is its parent.
        Func<string, string> groupOf = name => groups.Single(g => g.BubbleId == data.Tasks.Single(t => t.Name == name).ParentBubbleId).Name;

        Assert.Equal("StatusGroup", data.SelectedGroup);
        Assert.Equal(new[] { "Late", "On schedule", "Complete", "Future task" }, groups.Select(g => g.Name));
        Assert.Equal(new[] { "Complete", "Future task", "Future task", "Late", "On schedule" }, new[] { "A", "B", "C", "D", "E" }.Select(groupOf));
        Assert.Equal("#31752f", groups[2].CustomColors.Background);
        // Late holds D, On schedule holds E, Complete holds A, and Future task holds B and C.
        Assert.Equal(new[] { 1, 1, 1, 2 }, groups.Select(g => g.TotalNumberOfSubtasks));
        // B (2d) then C (4d) in a chain give the Future task group 2 + 4 = 6 days.
        Assert.Equal("6d", groups[3].Duration);

        // by progress the 0% and 100% rules colour the groups and their tasks; by risk, with no risk field, each level has its colour
        view.SwitchToGroup("ProgressGroup");
        data = JsonConvert.DeserializeObject<SBubbleView.JsonData>(view.GetJsonData());
        Assert.Equal(new[] { "#31752f", "#0078d4", "#31752f" }, new[] { "A", "B", "Finished (100%)" }.Select(n => data.Tasks.Single(t => t.Name == n).CustomColors.Background));
        view.SwitchToGroup("RiskGroup");
        data = JsonConvert.DeserializeObject<SBubbleView.JsonData>(view.GetJsonData());
        // Exactly these three bubbles come back, in this order.
        Assert.Equal(new[] { "#ffdd32", "#ffa432", "#c5303f" }, data.Tasks.Select(t => t.CustomColors.Background));
    }
}
