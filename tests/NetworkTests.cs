using System;
using AlveTra;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using SkiaSharp;
using Velvario.HPV_Solo.Screens.Network_Diagram;
using Velvario.MPPPCL.Mpp;
using Xunit;
using NetworkTask = Velvario.HPV_Solo.Screens.Network_Diagram.NetworkDiagram.NetworkTask;

namespace Tests
{
    /// <summary>The network diagram view, hosted as example/ hosts it: filled, its panel laid out and painted.</summary>
    [Collection("Global")]
    public class NetworkTests
    {
        /// <summary>A summary "S" over A (3d) and B (2d, after A); C (4d, after B) and D (1d, after A or the given tasks, with slack) outside it; the view created, filled and laid out.</summary>
        static SNetworkDiagram View(out NetworkDiagram diagram, string dPredecessors = "2")
        {
            // These Global settings are set again here because an earlier test in the collection
            // may have changed them.
            Global.lang = new Lang();
            Global.HPPMode = false;
            AlveTra.Common.DrawShape.ScreenGantt.CreateGraphicsPath = () => new GraphicsPath();
            MPPFile file = new MPPFile();
            file.ProjectHeader.StartDate = new DateTime(2024, 1, 8, 8, 0, 0);
            // Each row is name, duration, predecessor IDs and outline level. IDs follow row order
            // (S = 1, A = 2, B = 3, C = 4, D = 5), and A and B at level 2 fall under S.
            string[][] rows = { new[] { "S", "", "", "1" }, new[] { "A", "3d", "", "2" }, new[] { "B", "2d", "2", "2" }, new[] { "C", "4d", "3", "1" }, new[] { "D", "1d", dPredecessors, "1" } };
            foreach (string[] row in rows)
            {
                Task task = file.AddTaskAtEnd();
                task.SetField((int)kMPP_Field.Name, row[0], true);
                task.SetField((int)kMPP_Field.OutlineLevel, row[3], true);
                if (row[1] != "")
                    task.SetField((int)kMPP_Field.Duration, row[1], true);
                if (row[2] != "")
                    task.SetField((int)kMPP_Field.Predecessors, row[2], true);
            }
            // The app is built only after the file holds every task.
            Global.app = new Global.App(file);
            SNetworkDiagram view = new SNetworkDiagram();
            // The view becomes the active view before Fill reads the file.
            Global.app.activeView = Global.app.upperView = view;
            view.View = file.Views["Network Diagram"];
            view.Fill(file, "Network Diagram");
            view.Size = new Size(1216, 496);
            // The panel is 16 px smaller than the view both ways. Pixel offsets in the tests below
            // are measured in this panel.
            view.panelNetwork.Bounds = new Rectangle(0, 0, 1200, 480);
            diagram = view.panelNetwork.networkDiagram;
            return view;
        }

        /// <summary>
        /// This returns the pixel at (x, y) from the task box's top-left at the current zoom. dx
        /// moves the box's origin first, which the print test uses to shift a box by a page.
        /// </summary>
        static SKColor At(SKBitmap pixels, NetworkDiagram diagram, int id, float x, float y, float dx = 0)
        {
            PointF p = diagram.TaskWithID(id).PositionPixels(new PointF(dx, 0), diagram.Zoom);
            return pixels.GetPixel((int)(p.X + x), (int)(p.Y + y));
        }

        [Fact]
        public void BoxesFollowTheirLinksAndAClickSelectsOne()
        {
            SNetworkDiagram view = View(out NetworkDiagram diagram);
            NetworkTask s = diagram.TaskWithID(1), a = diagram.TaskWithID(2), b = diagram.TaskWithID(3), c = diagram.TaskWithID(4), d = diagram.TaskWithID(5);
            Assert.Equal(5, diagram.Tasks.Count);
            // D comes only after A, so it lies right of A but is not ordered against B or C.
            Assert.True(s.Position.X < a.Position.X && a.Position.X < b.Position.X && b.Position.X < c.Position.X && a.Position.X < d.Position.X);
            Assert.True(a.Position.Y == b.Position.Y && b.Position.Y == c.Position.Y);   // each right after its predecessor: same row
            Assert.True(d.Position.Y > a.Position.Y);                                     // A's second successor: a row below
            Assert.Equal(NetworkTask.TaskType.Noncritical, d.taskType);

            PointF at = b.PositionPixels(new PointF(0, 0), diagram.Zoom);
            // Offset 20, 10 falls inside B's box, away from its border.
            Point click = new Point((int)at.X + 20, (int)at.Y + 10);
            view.panelNetwork_MouseDown(view.panelNetwork, new MouseEventArgs(MouseButtons.Left, 1, click.X, click.Y, 0), click);
            Assert.Same(b, diagram.FocusedTask);

            SKBitmap pixels = GraphicsTests.Render(view.panelNetwork.Width, view.panelNetwork.Height,
                g => view.panelNetwork.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, view.panelNetwork.Width, view.panelNetwork.Height))));
            // The 0.5 lands on the row of the box's top border.
            Assert.Equal(SKColors.Red, At(pixels, diagram, 2, 125, 0.5f));       // A: critical border
            Assert.Equal(SKColors.Red, At(pixels, diagram, 2, 258, 36));         // the link A -> B
            Assert.Equal(SKColors.Black, At(pixels, diagram, 3, 240, 40));       // B selected: white inverted
            Assert.Equal(new SKColor(224, 255, 255), At(pixels, diagram, 5, 240, 40)); // D: non-critical fill
        }

        /// <summary>With D after A and B, a double-click on the link A -> D opens that dependency; zoomed out, a double-click
        /// where the link was opens none.</summary>
        [Fact]
        public void ADoubleClickOnALinkOpensItsDependency()
        {
            SNetworkDiagram view = View(out NetworkDiagram diagram, "2,3");
            string opened = null;
            view.ShowTaskDependencyDialog = (file, predecessor, successor) => opened = predecessor.Name + successor.Name;
            PointF a = diagram.TaskWithID(2).PositionPixels(new PointF(0, 0), diagram.Zoom);
            Point link = new Point((int)a.X + 265, (int)a.Y + 130);   // where the link A -> D comes down to D's row
            // The second pass runs after the first pass's ZoomOut, so the same point no longer
            // lies on the link. The expected null means no dialog opened.
            foreach (string expected in new[] { "AD", null })
            {
                Rectangle bounds = new Rectangle(0, 0, view.panelNetwork.Width, view.panelNetwork.Height);
                // The panel is painted before each double-click, at the zoom current then.
                GraphicsTests.Render(bounds.Width, bounds.Height, g => view.panelNetwork.OnPaint(new PaintEventArgs(g, bounds)));
                // This is cleared so a value from the first pass cannot satisfy the second.
                opened = null;
                view.panelNetwork_DoubleClick(view.panelNetwork, new MouseEventArgs(MouseButtons.Left, 2, link.X, link.Y, 0), link);
                Assert.Equal(expected, opened);
                view.ZoomOut();
            }
        }

        [Fact]
        public void PrintingSplitsTheDiagramIntoPagesAcrossAndDrawsEachPart()
        {
            SNetworkDiagram view = View(out NetworkDiagram diagram);
            AdvancedPrintSettings settings = new AdvancedPrintSettings(SettingType.View, ScreenTypes.Network, view.View);
            settings.PrinterSettings = new PrinterSettings();
            settings.Scaling = ScalingType.Adjust;
            // At 100% the printed boxes keep the screen's pixel offsets, which At relies on.
            settings.AdjustTo = 100;
            // With no legend, nothing but the header sits above the diagram on the page.
            settings.PrintLegend = LegendType.None;
            view.View.AdvancedPrintSettings = settings;
            IPrintable printable = view;
            RectangleF page = PrintEngine.GetUsefulAreaOfThePage(printable.PageSettings);
            printable.PrintStart(page);
            Assert.Equal(2, printable.NumberOfColumns);   // C's box ends at 3 * 350 + 250 = 1300 px: two pages 650 wide
            Assert.Equal(2, printable.NumberOfPages);

            SKBitmap pixels = GraphicsTests.Render(850, 1100, g =>
            {
                g.Clear(Color.White);
                // Page index 1 is the second page across, the one holding C.
                printable.PrintPage(new PrintPageEventArgs(g, page, new RectangleF(0, 0, 850, 1100), printable.PageSettings, LegendType.None), 1);
            });
            // Shifting the origin by page.Left - page.Width moves C's box one page left to where
            // page 1 draws it. The header height then moves it down below the header.
            Assert.Equal(SKColors.Red, At(pixels, diagram, 4, 125, page.Top + settings.HeaderHeight + 0.5f, page.Left - page.Width));  // C's top, one page left, below the header
        }
    }
}
