using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AlveTra;
using AlveTra.Collaborative_Gantt_Chart;
using AlveTra.Common;
using AlveTra.GridControl;
using AlveTra.PseudoDrawing;
using AlveTra.Utility;
using CollaborationService.Shared.Convertors;
using CollaborationService.Shared.Models;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Velvario.MPPPCL.Mpp;
using Xunit;

namespace Tests
{
    /// <summary>A collaboration session on a Gantt chart, hosted as example/ hosts it, against the server stand-in on localhost.</summary>
    [Collection("Global")]
    public class CollaborationTests
    {
        /// <summary>The host's collaboration bar and dialogs: the connecting dialog's text and whether it is shown.</summary>
        class Dialogs : ICollaborationInfo, ICollaborationInfoDialog, ITaskUpdateAutoCloseSessionDialog
        {
            public List<NameAndColor> NameAndColors { get; set; }
            public bool ConnectIsShown { get; set; }
            /// <summary>
            /// The session drives these through the dialog interfaces: Shown is true between
            /// ShowDialogNonBlocking and CloseDialog, and MainText keeps the last text set. The
            /// first test waits on both to tell a finished connect from a failed one.
            /// </summary>
            public bool Shown;
            public string MainText;
            /// <summary>
            /// The remaining members only satisfy the interfaces, so any call the session makes to
            /// them has no effect.
            /// </summary>
            public void RefreshOnlineUsers() { }
            public void SetRightText(string text) { }
            public void SetMainText(string text) { MainText = text; }
            public void SetActionOnConnect(Action onConnect) { }
            public void SetActionOnCancel(Action onCancel) { }
            public void ShowDialogNonBlocking() { Shown = true; }
            public void CloseDialog() { Shown = false; }
            public void Initalize(int seconds) { }
            public void SetActionOnYes(Action onYes) { }
            public void SetActionOnNo(Action onNo) { }
            public void ShowDialog() { }
        }

        /// <summary>Waits, at most 10 s, until the chart's main thread sees the condition.</summary>
        static void WaitFor(CollaborativeGanttChart chart, Func<bool> condition)
        {
            // 200 tries with a 50 ms sleep give the 10 s limit.
            for (int i = 0; i < 200; i++)
            {
                // This is the same lock that the chart's InvokeOnMainThread takes, so the
                // condition is never read while an action posted by the session is halfway done.
                lock (chart)
                    if (condition())
                        return;
                Thread.Sleep(50);
            }
            Assert.Fail("the session did not get there in time");
        }

        [Fact]
        public void AnEditOfOneUserReachesTheOthersChartAndAStoppedServerGivesTheNetworkMessage()
        {
            Global.lang = new Lang();
            MPPFile file = new MPPFile();
            file.ProjectHeader.StartDate = new DateTime(2024, 1, 8, 8, 0, 0);
            foreach (string[] row in new[] { new[] { "Dig", "2d", "" }, new[] { "Pour", "3d", "1" } })
            {
                Task task = file.AddTaskAtEnd();
                task.SetField((int)kMPP_Field.Name, row[0], true);
                task.SetField((int)kMPP_Field.Duration, row[1], true);
                task.SetField((int)kMPP_Field.Predecessors, row[2], true);
            }
            // The file is named site.json, and "site" is the session name that both JoinMpp and
            // Start pass below.
            string folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(folder, "site.json"), JsonConvert.SerializeObject(new MppConvertor(file).GetProjectModel()));
            CollaborationServer.Server server = CollaborationServer.Server.Start(0, folder);
            CollaborationManager.CustomServerUrl = server.Url;

            Host.Open(file);
            Global.app.SetUndoRedoEnable = (canUndo, canRedo) => { };
            Global.HPPMode = true;
            DrawShape.ScreenGantt.CreateGraphicsPath = () => new GraphicsPath();
            CollaborativeGanttChart chart = new CollaborativeGanttChart();
            Global.app.activeView = chart;
            chart.View = file.Views["Gantt Chart"];
            chart.Fill(file, "Gantt Chart");
            // Posted actions run on the caller's thread but under the chart's lock, standing in
            // for the UI thread that WaitFor synchronises with.
            chart.InvokeOnMainThread = action => { lock (chart) action(); };
            Dialogs dialogs = new Dialogs();
            CollaborationManager m = CollaborationManager.Instance;
            m.InvokeOnMainThread = chart.InvokeOnMainThread;
            m.Init(chart, dialogs, dialogs, dialogs);
            // Ben, in another copy of the app, is in the session when Ann joins; he makes Dig 4 days: Ann's chart shows it, and Pour after it
            HubConnection ben = new HubConnection(server.Url);
            IHubProxy hub = ben.CreateHubProxy("mppHub");
            ben.Start().Wait();
            // Ben joins first and gets user id 0, so once Ann joins the session has two online
            // users.
            Assert.Equal(0, hub.Invoke<JoinMppResult>("JoinMpp", "site", "Ben", false, null).Result.UserId);
            m.Start(file, "Ann", "site", 300);
            // Both users are online and the connecting dialog has closed.
            WaitFor(chart, () => m.OnlineUsers.Count == 2 && !dialogs.Shown);
            // Dig is made 4 days from Mon 8 Jan, so it ends Thursday and Pour, its successor,
            // moves from Wed 10 to Fri 12.
            hub.Invoke("SetField", file.GetTaskById(1).UniqueID, (int)kMPP_Field.Duration, "4d", "4d", new object[0]).Wait();
            List<TColumn> columns = chart.gridControl.TColumns.Cast<TColumn>().ToList();
            // The columns are found by field type, so the test does not depend on the view's
            // column order.
            int duration = columns.FindIndex(c => c.FieldType == (int)kMPP_Field.Duration), start = columns.FindIndex(c => c.FieldType == (int)kMPP_Field.Start);
            WaitFor(chart, () => chart.gridControl.TRows[0].Cells[duration].Text == "4 days");
            Assert.Equal("Fri 1/12/24", chart.gridControl.TRows[1].Cells[start].Text);
            // Ann leaves, Ben leaves, the server stops and its folder goes. The second Start then
            // has no server to reach, so the connecting dialog shows the network message.
            m.Disconnect();
            ben.Stop();
            server.Stop();
            Directory.Delete(folder, true);

            m.Start(file, "Ann", "site", 300);
            WaitFor(chart, () => dialogs.Shown && dialogs.MainText == file.Lang.ValueForKey("kCollaborate_CantConnectToServerCheckInternet"));
        }

        [Fact]
        public void RefreshKeepsFocusOnTheLastEmptyRowWhenTasksAreRemoved()
        {
            Global.lang = new Lang();
            MPPFile file = new MPPFile();
            foreach (string name in new[] { "Dig", "Pour" })
                file.AddTaskAtEnd().SetField((int)kMPP_Field.Name, name, true);
            Host.Open(file);
            DrawShape.ScreenGantt.CreateGraphicsPath = () => new GraphicsPath();
            CollaborativeGanttChart chart = new CollaborativeGanttChart();
            Global.app.activeView = chart;
            chart.View = file.Views["Gantt Chart"];
            chart.Fill(file, "Gantt Chart");
            // There is no session here, so posted actions run at once on the test's thread.
            chart.InvokeOnMainThread = action => action();
            // The blank rows after the tasks; focus goes to the last one of them.
            TRowsCollection empty = chart.gridControl.TRowsEmpty;
            chart.gridControl.FocusedCell = empty[empty.Count - 1].Cells[1];
            chart.View.DeleteTasks(new Velvario.MPPPCL.Support.Collections.ArrayList { file.GetTaskById(2) });
            chart.CollaborativeRefresh();
            // After Pour is deleted and the chart refreshed, the focused cell must still belong to
            // the same last empty row object.
            Assert.Same(empty[empty.Count - 1], chart.gridControl.FocusedCell.PRow);
        }
    }
}
