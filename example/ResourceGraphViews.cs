using AlveTra;
using AlveTra.PseudoDrawing;
using Velvario.HPV_Solo.Screens.Resource_Graph;
using Velvario.MPPPCL.Mpp;

namespace Example
{
    public static partial class Program
    {
        /// <summary>
        /// The resource graph of the sample project with Bob at 150% on Implementation: at the left his name and the legend,
        /// at the right his peak units per day as bars under the timescale, the part over his 100% pink, the peak units below.
        /// </summary>
        static void ResourceGraph(string path)
        {
            MPPFile file = SampleProject.Build();
            file.GetTaskById(6).SetField((int)kMPP_Field.ResourceNames, "Bob[150%];Carl", true);
            Global.app = new Global.App(file);
            SResourceGraph view = ResourceGraphView(file);
            view.GoToID(null, file.getResourceByName("Bob").ID);
            Snapshot(view.Width, view.Height, path, g => PaintResourceGraph(view, g));
        }

        /// <summary>
        /// Creates the Resource Graph view of the file, lays its two sides out (the graph is generated for the right side's
        /// size) and fills it.
        /// </summary>
        public static SResourceGraph ResourceGraphView(MPPFile file)
        {
            SResourceGraph view = new SResourceGraph();
            Global.app.activeView = Global.app.upperView = view;
            view.View = file.Views["Resource Graph"];
            view.Size = new Size(1100, 320);
            view.controlLeft.Bounds = new Rectangle(0, 0, 210, 320);
            view.controlRight.Bounds = new Rectangle(214, 0, 886, 320);
            view.Fill(file, "Resource Graph");
            return view;
        }

        /// <summary>Paints both sides' panels with one Graphics, each at its place.</summary>
        public static void PaintResourceGraph(SResourceGraph view, Graphics g)
        {
            foreach (AlveTra.ResourceGraph.ResourceGraphControl side in new AlveTra.ResourceGraph.ResourceGraphControl[] { view.controlLeft, view.controlRight })
            {
                PaintAt(g, side.Bounds, side.panel.OnPaint);
            }
        }
    }
}
