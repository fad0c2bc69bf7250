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
            file.GetTaskById(2).SetField((int)kMPP_Field.PercentComplete, "100", true);
            file.GetTaskById(3).SetField((int)kMPP_Field.PercentComplete, "50", true);
            Global.app = new Global.App(file);
            STimeline view = TimelineView(file, 1, 2, 3, 4, 6, 7, 8);
            Bitmap bitmap = new Bitmap(view.Width, view.Height);
            using (Graphics g = Measurement.Graphics.FromImage(bitmap))
            {
                view.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, bitmap.Width, bitmap.Height)));
            }
            bitmap.Save(path);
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
