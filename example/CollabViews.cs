/*
 * Runs a two-user collaboration session on the sample project in one process. The project model
 * and its password go to a temporary folder, and a server started over that folder hosts the
 * session. Ann joins through CollaborationManager, using CollaborationDialogs for her dialogs, and
 * Ben joins through a bare SignalR hub proxy. Session callbacks, typed input, painting and
 * WaitFor's checks all take the MainThread lock, so they never overlap. Each step waits for the
 * state the previous one produced before going on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AlveTra;
using AlveTra.Collaborative_Gantt_Chart;
using AlveTra.GridControl;
using AlveTra.PseudoDrawing;
using AlveTra.Utility;
using CollaborationService.Shared.Convertors;
using CollaborationService.Shared.Models;
using CollaborationService.Shared.Utils;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Velvario.MPPPCL.Mpp;

namespace Example
{
    /// <summary>The host's collaboration bar, its connecting dialog and its "still there?" dialog: each shows its text on the console.</summary>
    public class CollaborationDialogs : ICollaborationInfo, ICollaborationInfoDialog, ITaskUpdateAutoCloseSessionDialog
    {
        public List<NameAndColor> NameAndColors { get; set; }
        public bool ConnectIsShown { get; set; }
        /// <summary>Whether the connecting dialog is shown, and its text.</summary>
        public bool Shown;
        public string MainText;

        public void RefreshOnlineUsers()
        {
            Console.WriteLine("Online: " + string.Join(", ", NameAndColors.Select(n => n.Name)));
        }

        public void SetRightText(string text)
        {
        }

        public void SetMainText(string text)
        {
            MainText = text;
        }

        public void SetActionOnConnect(Action onConnect)
        {
        }

        public void SetActionOnCancel(Action onCancel)
        {
        }

        public void ShowDialogNonBlocking()
        {
            // Collab's WaitFor after Start reads Shown; it is set here and cleared by CloseDialog,
            // so false there means the connecting dialog has closed.
            Shown = true;
            Console.WriteLine("Dialog: " + MainText);
        }

        public void CloseDialog()
        {
            Shown = false;
        }

        public void Initalize(int seconds)
        {
        }

        public void SetActionOnYes(Action onYes)
        {
        }

        public void SetActionOnNo(Action onNo)
        {
        }

        public void ShowDialog()
        {
        }
    }

    public static partial class Program
    {
        /// <summary>What the host's main thread runs: an action of the session's threads, or the user's input and painting.</summary>
        static readonly object MainThread = new object();

        /// <summary>
        /// Collaboration on the sample project's Gantt chart: the project (with a password) put in a folder, the server stand-in
        /// started over it on localhost, Ann's session started as a host does, Ben joined through a plain hub connection: he
        /// makes Specification 6 days and goes to Testing's duration; Ann renames Requirements. Writes Ann's chart and prints
        /// the server's copy of the task she renamed.
        /// </summary>
        static void Collab(string path)
        {
            MPPFile file = SampleProject.Build();
            string folder = Directory.CreateTempSubdirectory("collab").FullName;
            // The base name "sample" matches the project name passed to Start and to JoinMpp
            // below.
            File.WriteAllText(Path.Combine(folder, "sample.json"), JsonConvert.SerializeObject(new MppConvertor(file).GetProjectModel()));
            // Holds the same text that RequestPassword and Ben's JoinMpp supply.
            File.WriteAllText(Path.Combine(folder, "sample.password"), "secret");
            CollaborationServer.Server server = CollaborationServer.Server.Start(0, folder);
            // The manager takes the server's Url as reported after start.
            CollaborationManager.CustomServerUrl = server.Url;

            Global.app = new Global.App(file);
            Global.app.SetUndoRedoEnable = (canUndo, canRedo) => { };
            TColumn.ColumnImages = ColumnImages();
            AlveTra.Common.DrawShape.ScreenGantt.CreateGraphicsPath = () => new GraphicsPath();
            Global.HPPMode = true;
            CollaborativeGanttChart chart = new CollaborativeGanttChart();
            Global.app.activeView = Global.app.upperView = chart;
            EditBox box = new EditBox();
            box.Attach(chart.gridControl);
            FillAndLayOut(chart, file);
            // Session actions arrive from other threads; taking MainThread serialises them with
            // the locked input and painting below and with WaitFor's checks.
            chart.InvokeOnMainThread = action => { lock (MainThread) action(); };

            CollaborationDialogs dialogs = new CollaborationDialogs();
            CollaborationManager m = CollaborationManager.Instance;
            m.InvokeOnMainThread = chart.InvokeOnMainThread;
            // The password is supplied at once, so Start continues without a prompt.
            m.RequestPassword = (onPasswordProvided, onPasswordNotProvided) => { Console.WriteLine("Password asked"); onPasswordProvided("secret"); };
            m.ShowWarning = text => Console.WriteLine("Warning: " + text);
            m.RefreshTaskUpdateUI = inSession => { };
            m.OpenNewFile = () => { };
            m.Init(chart, dialogs, dialogs, dialogs);
            // The manager's callbacks and Init must be set before this, because Start may use them
            // while connecting.
            m.Start(file, "Ann", "sample", 300);
            // Proceeds once Ann sees an online user and the connecting dialog has closed.
            WaitFor(() => m.OnlineUsers.Count > 0 && !dialogs.Shown);

            HubConnection ben = new HubConnection(server.Url);
            IHubProxy hub = ben.CreateHubProxy("mppHub");
            ben.Start().Wait();
            hub.Invoke<JoinMppResult>("JoinMpp", "sample", "Ben", false, "secret").Wait();
            // Hub calls name tasks by UniqueID, so Task IDs 3, 7 and 2 are mapped to their
            // UniqueIDs first.
            int specification = file.GetTaskById(3).UniqueID, testing = file.GetTaskById(7).UniqueID, requirements = file.GetTaskById(2).UniqueID;
            hub.Invoke("SetField", specification, (int)kMPP_Field.Duration, "6d", "6d", new object[0]).Wait();
            hub.Invoke("SelectFocusCell", testing, (int)kMPP_Field.Duration, false).Wait();
            // Waits until Ben's edit has reached Ann's file and his focus cell tints a cell in
            // Testing's row. Row indexes are task ID minus one here, as at the Requirements row
            // below.
            WaitFor(() => file.GetTaskById(3).Duration.Duration == 6 && chart.gridControl.TRows[6].Cells.Any(c => c.CollaborationColor != Color.Transparent));

            // FindIndex gives the column position of the Name field in the grid.
            int name = chart.gridControl.TColumns.Cast<TColumn>().ToList().FindIndex(c => c.FieldType == (int)kMPP_Field.Name);
            lock (MainThread)
            {
                // Typed under the lock, as user input on the main thread would be.
                box.Type(chart.gridControl, chart.gridControl.TRows[1].Cells[name], "Gather requirements");
            }
            WaitFor(() => file.GetTaskById(2).Name == "Gather requirements");
            lock (MainThread)
            {
                PaintGantt(chart, path);
            }

            // The server returns the model as a compressed string, which is decompressed before
            // deserialising.
            ProjectModel copy = JsonConvert.DeserializeObject<ProjectModel>(StringCompressor.DecompressString(hub.Invoke<string>("GetProjectModelCompressed").Result));
            TaskModel renamed = copy.Tasks.First(t => t.UniqueID == requirements);
            Console.WriteLine("Server's copy: " + renamed.Name + ", " + renamed.Duration + ", " + renamed.Start.ToString("ddd M/d") + " - " + renamed.Finish.ToString("ddd M/d"));
            m.Disconnect();
            ben.Stop();
            // The server is stopped only after both clients have left, and before the folder it
            // serves is deleted.
            server.Stop();
            Directory.Delete(folder, true);
        }

        /// <summary>Waits, at most 10 s, until the main thread sees the condition.</summary>
        static void WaitFor(Func<bool> condition)
        {
            // 200 tries with 50 ms sleeps give the 10 s limit.
            for (int i = 0; i < 200; i++)
            {
                lock (MainThread)
                {
                    if (condition())
                    {
                        return;
                    }
                }
                // Sleeping outside the lock lets session threads run their actions between checks.
                Thread.Sleep(50);
            }
            throw new TimeoutException("The collaboration session did not get there in time.");
        }
    }
}
