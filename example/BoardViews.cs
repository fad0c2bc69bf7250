using System;
using System.Linq;
using AlveTra;
using AlveTra.BubbleView;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using Newtonsoft.Json;
using Velvario.HPV_Solo.src.Screens.Task_Board;
using Velvario.MPPPCL.Mpp;

namespace Example
{
    public static partial class Program
    {
        /// <summary>The sample project with its tasks on the board: Requirements done, Specification three quarters done, the rest not started;
        /// status date 16 January 2024.</summary>
        public static MPPFile AgileProject()
        {
            MPPFile file = SampleProject.Build();
            file.ProjectHeader.StatusDate = new DateTime(2024, 1, 16);
            foreach (Task t in file.AllTasks.Cast<Task>().Where(t => t.ChildTasks.Count == 0 && t != file.ProjectTask))
            {
                t.Agile = new MPPBool(file, true);
                t.SetField((int)kMPP_Field.PercentComplete, t.Name == "Requirements" ? "100" : t.Name == "Specification" ? "75" : "0", true);
            }
            return file;
        }

        /// <summary>
        /// The task board of the sample project (HPPMode on): a column of cards per board status, the "New Task" box and
        /// "Add new column"; "Design approved" is dragged from Not started to Next up, as the user's mouse would.
        /// </summary>
        static void TaskBoard(string path)
        {
            MPPFile file = AgileProject();
            Global.app = new Global.App(file);
            Global.HPPMode = true;
            STaskBoard board = TaskBoardView(file);
            PaintTaskBoard(board);
            DragCard(board, 70, 180, 60 + 240, 100);
            PaintTaskBoard(board).Save(path);
        }

        /// <summary>Creates the task board of the file, fills it and sizes it.</summary>
        public static STaskBoard TaskBoardView(MPPFile file)
        {
            STaskBoard board = new STaskBoard();
            Global.app.activeView = Global.app.upperView = board;
            board.View = file.Views["Task Board"];
            board.Fill(file, "Task Board");
            board.Size = new Size(1240, 420);
            board.OnResize();
            return board;
        }

        /// <summary>Presses the left button at (x, y), drags a little, then to (toX, toY), and lets go.</summary>
        public static void DragCard(STaskBoard board, int x, int y, int toX, int toY)
        {
            board.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0), new Point(x, y));
            board.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x + 2, y + 2, 0), new Point(x + 2, y + 2));
            board.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, toX, toY, 0), new Point(toX, toY));
            board.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, toX, toY, 0), new Point(toX, toY));
        }

        public static Bitmap PaintTaskBoard(STaskBoard board)
        {
            return Snapshot(board.Width, board.Height, null, g => board.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, board.Width, board.Height))));
        }

        /// <summary>
        /// The bubble view of the sample project, grouped by status (its first grouping): the view gives its bubbles as JSON and the
        /// host draws them, a group bubble per status with its tasks' bubbles around its centre, in the colours the view gives.
        /// </summary>
        static void Bubble(string path)
        {
            MPPFile file = AgileProject();
            Global.app = new Global.App(file);
            SBubbleView view = new SBubbleView();
            view.SetMppFile(file);
            SBubbleView.JsonData data = JsonConvert.DeserializeObject<SBubbleView.JsonData>(view.GetJsonData());
            SBubbleView.BubbleData[] roots = data.Tasks.Where(b => b.ParentBubbleId == "no-parent").ToArray();
            Snapshot(260 * roots.Length, 300, path, g =>
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                StringFormat center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                Font font = new Font("DejaVu Sans", 7);
                for (int i = 0; i < roots.Length; i++)
                {
                    float cx = 130 + 260 * i, cy = 160;
                    DrawBubble(g, roots[i], cx, cy, 110, font, center);
                    SBubbleView.BubbleData[] children = data.Tasks.Where(b => b.ParentBubbleId == roots[i].BubbleId).ToArray();
                    for (int j = 0; j < children.Length; j++)
                    {
                        double a = 2 * Math.PI * j / children.Length - Math.PI / 2;
                        float r = 24 + (float)Math.Min(10, Math.Sqrt(children[j].DurationInDays / 480) * 4);
                        DrawBubble(g, children[j], cx + (float)Math.Cos(a) * (children.Length > 1 ? 62 : 0), cy + 10 + (float)Math.Sin(a) * (children.Length > 1 ? 62 : 0), r, font, center);
                    }
                    g.DrawString(roots[i].Name, new Font("DejaVu Sans", 10, FontStyle.Bold), Brushes.Black, new RectangleF(cx - 120, 14, 240, 20), center);
                }
            });
        }

        static void DrawBubble(Graphics g, SBubbleView.BubbleData bubble, float cx, float cy, float r, Font font, StringFormat format)
        {
            SBubbleView.BubbleColors colors = bubble.CustomColors ?? new SBubbleView.BubbleColors("#0078d4", "#FFFFFF");
            Color back = Html(colors.Background);
            g.FillEllipse(new SolidBrush(bubble.IsGroup ? Color.FromArgb(60, back.R, back.G, back.B) : back), cx - r, cy - r, 2 * r, 2 * r);
            g.DrawEllipse(new Pen(back, 2), cx - r, cy - r, 2 * r, 2 * r);
            if (!bubble.IsGroup)
            {
                g.DrawString(bubble.Name, font, new SolidBrush(Html(colors.Text)), new RectangleF(cx - r, cy - r, 2 * r, 2 * r), format);
            }
        }

        static Color Html(string color)
        {
            int rgb = Convert.ToInt32(color.TrimStart('#'), 16);
            return Color.FromArgb(255, (rgb >> 16) & 255, (rgb >> 8) & 255, rgb & 255);
        }
    }
}
