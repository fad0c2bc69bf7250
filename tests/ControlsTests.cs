/*
 * Checks three controls from AlveTra without a window: a scroll bar keeping its value in range,
 * points converted through a parent's offset, and a rich text box giving RTF text as plain lines.
 */
using AlveTra;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;
using Xunit;

public class ControlsTests
{
    [Fact]
    public void ValueStaysWithinMinimumAndMaximumLessLargeChange()
    {
        var bar = new HScrollBarAdv { Minimum = 2, Maximum = 50, LargeChange = 11 };

        bar.Value = 100;
        // The highest value is Maximum - LargeChange + 1, so 50 - 11 + 1 = 40; after Maximum drops
        // to 20, the value 30 is pulled to 20 - 11 + 1 = 10.
        Assert.Equal(40, bar.Value);
        bar.Value = -5;
        Assert.Equal(2, bar.Value);
        bar.Value = 30;
        bar.Maximum = 20;
        Assert.Equal(10, bar.Value);
    }

    [Fact]
    public void PointsConvertThroughTheParentChain()
    {
        var view = new UserControl { Location = new Point(10, 20) };
        var grid = new UserControl { Parent = view, Location = new Point(5, 6) };

        // (1, 1) plus the grid's (5, 6) plus the view's (10, 20) gives (16, 27), and PointToClient
        // undoes it.
        Assert.Equal(new Point(16, 27), grid.PointToScreen(new Point(1, 1)));
        Assert.Equal(new Point(1, 1), grid.PointToClient(new Point(16, 27)));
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
