using AlveTra;
using AlveTra.GridControl;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;
using Velvario.HPV_Solo.Screens.Resource_Usage;
using Velvario.HPV_Solo.Screens.Task_Usage;
using Velvario.MPPPCL.Mpp;
using GridControl = AlveTra.GridControl.GridControl;

namespace Example
{
    public static partial class Program
    {
        /// <summary>
        /// A usage view of the sample project, Bob on Implementation at 150%: the grid (each task with its assignments under it,
        /// or each resource with its assignments, the tasks without resources under "Unassigned") and, beside it, the work of each
        /// row per day under the timescale; Bob's overallocated days are red.
        /// </summary>
        static void Usage(string name, string path)
        {
            MPPFile file = SampleProject.Build();
            file.GetTaskById(6).SetField((int)kMPP_Field.ResourceNames, "Bob[150%];Carl", true);
            Global.app = new Global.App(file);
            TColumn.ColumnImages = ColumnImages();
            ScreenControl view = UsageView(file, name);
            Snapshot(view.Width, view.Height, path, g => PaintUsage(view, g));
        }

        /// <summary>
        /// Creates the Task Usage or Resource Usage view of the file, fills it and lays its parts out: the grid at the left,
        /// the usage panel at the right under the timescale header (its rows start below the header, level with the grid's).
        /// </summary>
        public static ScreenControl UsageView(MPPFile file, string name)
        {
            ScreenControl view = name == "Task Usage" ? new STaskUsage() : (ScreenControl)new SResourceUsage();
            Global.app.activeView = Global.app.upperView = view;
            view.View = file.Views[name];
            view.Size = new Size(1100, 300);
            view.Fill(file, name);
            Parts(view, out GridControl grid, out Control panel, out PanelDB header);
            int split = name == "Task Usage" ? 400 : 310;
            grid.Bounds = new Rectangle(0, 0, split, 300);
            panel.Bounds = new Rectangle(split + 4, 0, 1096 - split, 300);
            header.Bounds = new Rectangle(split + 4, 0, 1096 - split, view.View.Timescale.Height);
            return view;
        }

        static void Parts(ScreenControl view, out GridControl grid, out Control panel, out PanelDB header)
        {
            STaskUsage task = view as STaskUsage;
            SResourceUsage res = view as SResourceUsage;
            grid = task != null ? task.mppTree : res.mppTree;
            panel = task != null ? task.panelTaskUsage : res.panelResUsage;
            header = task != null ? task.panelHeader : res.panelHeader;
        }

        /// <summary>Paints the grid, the usage panel and the timescale header over it with one Graphics, each at its place.</summary>
        public static void PaintUsage(ScreenControl view, Graphics g)
        {
            Parts(view, out GridControl grid, out Control panel, out PanelDB header);
            PaintAt(g, grid.Bounds, grid.OnPaint);
            PaintAt(g, panel.Bounds, panel.OnPaint);
            PaintAt(g, header.Bounds, header.OnPaint);
        }
    }
}
