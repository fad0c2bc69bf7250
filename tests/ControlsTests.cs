using System.Collections.Generic;
using System.Threading;
using AlveTra;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;
using Xunit;
using Timer = AlveTra.PseudoInteractions.Timer;

public class ControlsTests
{
    [Fact]
    public void ScrollRaisesScrollBeforeValueMovesThenValueChanged()
    {
        var bar = new VScrollBarAdv { Minimum = 0, Maximum = 50, LargeChange = 11 };
        var seen = new List<string>();
        bar.Scroll += (s, e) => seen.Add("Scroll " + e.OldValue + "->" + e.NewValue + " at " + bar.Value);
        bar.ValueChanged += (s, e) => seen.Add("ValueChanged " + bar.Value);

        bar.OnScroll(new ScrollEventArgs(ScrollEventType.ThumbPosition, 25));

        Assert.Equal(new[] { "Scroll 0->25 at 0", "ValueChanged 25" }, seen);
    }

    [Fact]
    public void ValueStaysWithinMinimumAndMaximumLessLargeChange()
    {
        var bar = new HScrollBarAdv { Minimum = 2, Maximum = 50, LargeChange = 11 };
        int changes = 0;
        bar.ValueChanged += (s, e) => changes++;

        bar.Value = 100;
        Assert.Equal(40, bar.Value);
        bar.Value = -5;
        Assert.Equal(2, bar.Value);
        bar.Value = 30;
        bar.Maximum = 20;
        Assert.Equal(10, bar.Value);
        Assert.Equal(4, changes);

        bar.RaiseEvents = false;
        bar.Value = 5;
        Assert.Equal(4, changes);
    }

    [Fact]
    public void InvalidationOfAPartReachesTheHost()
    {
        var view = new UserControl();
        var part = new Panel { Parent = view };
        int repaints = 0;
        Rectangle area = Rectangle.Empty;
        view.OnInvalidate = () => repaints++;
        part.OnInvalidateRect = r => area = r;

        part.Invalidate(true);
        part.Refresh();
        part.Invalidate(new Rectangle(1, 2, 3, 4));

        Assert.Equal(2, repaints);
        Assert.Equal(new Rectangle(1, 2, 3, 4), area);
    }

    [Fact]
    public void KeyMouseAndResizeEventsReachTheirHandlers()
    {
        var control = new UserControl();
        KeyEventArgs key = null;
        MouseEventArgs mouse = null;
        int resizes = 0;
        control.KeyDown += (s, e) => key = e;
        control.MouseDown += (s, e) => mouse = e;
        control.Resize += (s, e) => resizes++;

        control.OnKeyDown(new KeyEventArgs(Keys.Shift | Keys.Left));
        control.OnMouseDown(new MouseEventArgs(MouseButtons.Right, 2, 5, 7, 0));
        control.Size = new Size(100, 50);
        control.Location = new Point(3, 3);
        control.Width = 100;

        Assert.True(key.Shift);
        Assert.False(key.Control);
        Assert.Equal(Keys.Left, key.KeyData & ~Keys.Modifiers);
        Assert.Equal(MouseButtons.Right, mouse.Button);
        Assert.Equal(new Point(5, 7), mouse.Location);
        Assert.Equal(1, resizes);
    }

    [Fact]
    public void PointsConvertThroughTheParentChain()
    {
        var view = new UserControl { Location = new Point(10, 20) };
        var grid = new UserControl { Parent = view, Location = new Point(5, 6) };

        Assert.Equal(new Point(16, 27), grid.PointToScreen(new Point(1, 1)));
        Assert.Equal(new Point(1, 1), grid.PointToClient(new Point(16, 27)));
    }

    [Fact]
    public void SplitterRaisesSplitterMovedAtItsPosition()
    {
        var splitter = new Splitter { Location = new Point(200, 0) };
        int moved = -1;
        splitter.SplitterMoved += (s, e) => moved = ((Splitter)s).SplitPosition;

        splitter.SplitPosition = 240;
        splitter.OnSplitterMoved(new SplitterEventArgs());

        Assert.Equal(240, moved);
        Assert.Equal(240, splitter.Left);
    }

    [Fact]
    public void TimerTicksUntilStopped()
    {
        var timer = new Timer(10);
        int ticks = 0;
        var twice = new ManualResetEventSlim();
        timer.Elapsed = () =>
        {
            if (Interlocked.Increment(ref ticks) == 2)
                twice.Set();
            return System.Threading.Tasks.Task.CompletedTask;
        };

        timer.Start();
        Assert.True(twice.Wait(5000));
        timer.Stop();
        Thread.Sleep(50);
        int stoppedAt = ticks;
        Thread.Sleep(100);

        Assert.Equal(stoppedAt, ticks);
    }

    [Fact]
    public void RichTextBoxGivesRtfAsPlainLines()
    {
        var box = new RichTextBox();
        box.Rtf = @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}{\*\generator Riched20;}\f0\fs20 Call &[Manager]\par Caf\'e9 costs \u8364? 5\par}";
        box.Rtf = box.Rtf.Replace("&[Manager]", "Ann");

        Assert.Equal(new[] { "Call Ann", "Café costs € 5", "" }, box.Lines);
    }
}
