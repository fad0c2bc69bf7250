using AlveTra;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using Velvario.HPV_Solo.Screens.Network_Diagram;
using Velvario.MPPPCL.Mpp;

namespace Example
{
    public static partial class Program
    {
        /// <summary>
        /// The network diagram of the sample project, with some progress: a box per task, laid out by its predecessors
        /// (summaries first, their tasks to the right), linked by arrows; critical boxes red, the others blue. The view is
        /// zoomed out twice so the whole diagram fits, and the Testing box is clicked, which selects it (colours inverted).
        /// </summary>
        static void Network(string path)
        {
            MPPFile file = SampleProject.Build();
            SampleProject.SetProgress(file);
            SampleProject.AddUserGuide(file);
            Global.app = new Global.App(file);
            AlveTra.Common.DrawShape.ScreenGantt.CreateGraphicsPath = () => new GraphicsPath();
            SNetworkDiagram view = NetworkView(file);
            view.ZoomOut();
            view.ZoomOut();
            NetworkDiagram diagram = view.panelNetwork.networkDiagram;
            PointF at = diagram.TaskWithID(7).PositionPixels(new PointF(-diagram.Offset.X, -diagram.Offset.Y), diagram.Zoom);
            Point click = new Point((int)at.X + 20, (int)at.Y + 10);
            view.panelNetwork_MouseDown(view.panelNetwork, new MouseEventArgs(MouseButtons.Left, 1, click.X, click.Y, 0), click);
            view.panelNetwork_MouseUp(view.panelNetwork, new MouseEventArgs(MouseButtons.Left, 1, click.X, click.Y, 0), click);
            Snapshot(view.panelNetwork.Width, view.panelNetwork.Height, path, g => view.panelNetwork.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, view.panelNetwork.Width, view.panelNetwork.Height))));
        }

        /// <summary>Creates the network diagram view of the file, fills it and lays its parts out: the diagram panel with the scroll bars at its right and bottom.</summary>
        public static SNetworkDiagram NetworkView(MPPFile file)
        {
            SNetworkDiagram view = new SNetworkDiagram();
            Global.app.activeView = Global.app.upperView = view;
            view.View = file.Views["Network Diagram"];
            view.Fill(file, "Network Diagram");
            view.Size = new Size(1216, 296);
            view.panelNetwork.Bounds = new Rectangle(0, 0, 1200, 280);
            view.vScrollBarNetwork.Bounds = new Rectangle(1200, 0, 16, 280);
            view.hScrollBarNetwork.Bounds = new Rectangle(0, 280, 1200, 16);
            return view;
        }
    }
}
