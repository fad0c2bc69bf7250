using System;
using AlveTra;
using AlveTra.PMO.Legend;
using AlveTra.PseudoDrawing;
using Velvario.MPPPCL.Mpp;

namespace Example
{
    /// <summary>
    /// Plays the host: builds a sample project, creates a view, fills it, paints it and writes a PNG.
    /// Run as: dotnet run --project example -- &lt;view&gt; &lt;out.png&gt;
    /// </summary>
    public static class Program
    {
        static readonly string[] Views = { "legend" };

        public static int Main(string[] args)
        {
            if (args.Length < 2 || Array.IndexOf(Views, args[0]) < 0)
            {
                Console.WriteLine("usage: dotnet run --project example -- <view> <out.png>");
                Console.WriteLine("views: " + (Views.Length == 0 ? "(none yet)" : string.Join(", ", Views)));
                return args.Length == 0 ? 0 : 1;
            }
            Global.lang = new Lang();
            if (args[0] == "legend")
            {
                Legend(args[1]);
            }
            return 0;
        }

        /// <summary>The view legend: its title and coloured items, in columns that wrap at its height.</summary>
        static void Legend(string path)
        {
            ViewLegendControl legend = new ViewLegendControl();
            legend.Width = 460;
            legend.Height = 120;
            legend.AddItem("Critical task", Color.Red);
            legend.AddItem("Task", Color.CornflowerBlue);
            legend.AddItem("Milestone", Color.Black);
            legend.AddItem("Summary", Color.Gray);
            legend.AddItem("Progress", Color.Navy);
            legend.AddItem("Baseline", Color.Silver, Color.DimGray);
            legend.AddItem("Slack", Color.Teal);

            Bitmap bitmap = new Bitmap(legend.Width, legend.Height);
            using (Graphics g = Measurement.Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                legend.Draw(g);
            }
            bitmap.Save(path);
        }
    }
}
