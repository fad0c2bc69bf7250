using AlveTra;
using AlveTra.PseudoDrawing;
using Velvario.HPV_Solo.Sources.Screens.Timeline;
using Velvario.MPPPCL.Mpp;

namespace Example
{
    public static partial class Program
    {
        /// <summary>
        /// The timeline of the sample project with its tasks added (as the host's "add tasks" dialog would): the project's
        /// timescale band between its start and finish dates, the tasks as bars in rows where they overlap, with progress,
        /// and the milestones as diamonds with callouts below.
        /// </summary>
        static void Timeline(string path)
        {
            MPPFile file = SampleProject.Build();
            SampleProject.SetProgress(file);
            Global.app = new Global.App(file);
            STimeline view = TimelineView(file, 1, 2, 3, 4, 6, 7, 8);
            Snapshot(view.Width, view.Height, path, g => view.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, view.Width, view.Height))));
        }

        /// <summary>Creates the timeline view of the file with the tasks of these IDs added, fills it and sizes it.</summary>
        public static STimeline TimelineView(MPPFile file, params int[] ids)
        {
            STimeline view = new STimeline(file.Views["Timeline"]);
            Global.app.activeView = Global.app.upperView = view;
            view.View = file.Views["Timeline"];
            foreach (int id in ids)
            {
                view.AllTasks.Add(file.GetTaskById(id));
            }
            view.Fill(file, "Timeline");
            view.Size = new Size(1000, 240);
            return view;
        }
    }
}
