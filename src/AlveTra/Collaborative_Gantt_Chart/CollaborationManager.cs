/*
 * Runs a live shared editing session for one project file through a SignalR hub. Start routes the
 * file's field writes to the hub and begins a background connect. The connect joins the shared
 * file, pulls the save status, the project model, the user list and the focused cells, and then
 * registers handlers so that server pushes trigger the same pulls. Edit commands are hub
 * invocations guarded by CanSendRequest, and each shows a wait cursor until its call completes,
 * while downloaded models are written into the file under MppLocker. Init must run before Start,
 * because Start uses the chart and the dialogs that Init stores; an inactivity timer, reset by
 * edits, offers a countdown before the session is closed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Utility;
using CollaborationService.Shared.Convertors;
using CollaborationService.Shared.Models;
using CollaborationService.Shared.Utils;
using CopyPasteCutDelete = Velvario.MPPPCL.support.CopyPasteCutDelete;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.support.SharedMPPFieldTypes;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Task = System.Threading.Tasks.Task;
using MppTask = Velvario.MPPPCL.Mpp.Task;

namespace AlveTra
{
    namespace Collaborative_Gantt_Chart
    {
        /// <summary>
        /// Only one instance is reachable, through Instance, because the constructor is private.
        /// </summary>
        public class CollaborationManager
        {
            /// <summary>
            /// Set true by Connect once the hub has started, and set false by Disconnect and by
            /// both HubConnectionOnClosed overloads. It counts only together with WasDisconnected,
            /// in CanSendRequest.
            /// </summary>
            public bool Connected { get; set; }

            /// <summary>
            /// The default server address. The constructor replaces it with the beta address when
            /// asked to, and then with CustomServerUrl when that is non-empty, so CustomServerUrl
            /// wins because it is checked last.
            /// </summary>
            private string ServerUrl = "https://collaboration.example/collaborationservice";
            /// <summary>
            /// Replaced on every Connect. The previous connection is released either by Disconnect,
            /// while Connected is still true, or by MakeSurePerviousHubIsClosed at the start of the
            /// next connect.
            /// </summary>
            private HubConnection _hubConnection;
            private IHubProxy _hubProxy;

            /// <summary>
            /// Created in Start for the current file. UpdateProject and UpdateTaskOtherFields use
            /// it to write downloaded data into that file.
            /// </summary>
            private MppConvertor _convertor;
            private CollaborativeGanttChart _collaborativeGanttChart;
            private ICollaborationInfo _collaborationInfo;

            private string _name;
            private string _drive365FileId;
            private MPPFile _file;

            private ICollaborationInfoDialog _collaborationDialog;

            /// <summary>
            /// Defaults to 300 seconds and is overwritten by rTcTimeout in Start. It serves both as
            /// the idle threshold and, times 1000, as the check timer's Delay in milliseconds.
            /// </summary>
            public int SecondsForInactivity = 5 * 60;
            /// <summary>
            /// The length of the countdown shown before an idle session is closed: 3 * 60 = 180
            /// seconds.
            /// </summary>
            public const int SecondsForAutoCloseDialog = 3 * 60;

            /// <summary>
            /// The time of the last user activity. It is reset when the idle timer is created, on
            /// every edit command, and on focus selection when UseTimeStampFromSelectCell is true.
            /// </summary>
            private DateTime _timeStampLastRequest = DateTime.Now;

            /// <summary>
            /// Stays -1 until JoinMpp returns a non-negative id. UpdateUsers compares against it to
            /// keep the local user out of the list of other users.
            /// </summary>
            public int UserId = -1;

            private ITaskUpdateAutoCloseSessionDialog _autoCloseDialog;

            /// <summary>
            /// Called with false when the session is left, so the host can reset its task-update
            /// UI.
            /// </summary>
            public Action<bool> RefreshTaskUpdateUI;
            public Action CloseFile;
            public Action OpenNewFile;

            public delegate void PasswordProvidedDelegate(string password);
            public delegate void PasswordNotProvidedDelegate();

            /// <summary>
            /// Supplied by the host. It receives two callbacks: one that retries the connect with
            /// the entered password, and one that leaves the session. The default does nothing, so
            /// neither callback ever runs unless the host replaces it.
            /// </summary>
            public delegate void RequestPasswordDelegate(PasswordProvidedDelegate onPasswordProvided,
                                                         PasswordNotProvidedDelegate onPasswordNotProvided);
            public RequestPasswordDelegate RequestPassword = (onPasswordProvided, onPasswordNotProvided) =>
            {
                
            };

            public delegate void ShowWarningDelegate(string warningMessage);
            /// <summary>
            /// Called to report a wrong password when a supplied password has already been
            /// rejected. The default does nothing.
            /// </summary>
            public ShowWarningDelegate ShowWarning = (s) =>
                                                     {
                                                         
                                                     };
           
            
            /// <summary>
            /// Picks the server address once. The beta address applies when useBetaService is true,
            /// and a non-empty CustomServerUrl overrides both addresses.
            /// </summary>
            private CollaborationManager(bool useBetaService = false)
            {
                if (useBetaService)
                {
                    ServerUrl = "https://collaboration.example/collaborationbeta";
                }
                if (!String.IsNullOrEmpty(CustomServerUrl))
                {
                    ServerUrl = CustomServerUrl;
                }
            }
            /// <summary>
            /// Stores the chart and the three UI collaborators. Start, the connect path and the
            /// dialogs all dereference these fields, so Init has to come first.
            /// </summary>
            public void Init(CollaborativeGanttChart collaborativeGanttChart,
                             ICollaborationInfo collaborationInfo,
                             ICollaborationInfoDialog collaborationDialog,
                             ITaskUpdateAutoCloseSessionDialog autoCloseDialog)
            {
                _collaborativeGanttChart = collaborativeGanttChart;
                _collaborationInfo = collaborationInfo;
                _collaborationDialog = collaborationDialog;
                _autoCloseDialog = autoCloseDialog;
            }

            /// <summary>
            /// Reset to MinValue before each connect. As a result, the first UpdateProject after a
            /// connect downloads the model unless the server reports exactly DateTime.MinValue.
            /// </summary>
            private DateTime _latestProjectModelTimeStamp = DateTime.MinValue;

            /// <summary>
            /// Static and public, so any code touching the file can take the same lock that guards
            /// writes from downloaded data.
            /// </summary>
            public static readonly object MppLocker = new object();

            private Timer _timerCheckTimeStamp;

            /// <summary>
            /// Supplied by the host to run work on the UI thread. At the wrong-password retry it is
            /// called without a null check, so it must be assigned before a supplied password can
            /// be rejected.
            /// </summary>
            public Action<Action> InvokeOnMainThread;

            /// <summary>
            /// When true, moving the focus between cells also counts as activity for the idle
            /// timer.
            /// </summary>
            public bool UseTimeStampFromSelectCell { get; set; }

            /// <summary>
            /// Marks the app, the view and the grid as collaborative, stores the session data and a
            /// converter for the file, and wires the dialog buttons. It then starts connecting
            /// without waiting; rTcTimeout becomes the idle threshold in seconds.
            /// </summary>
            public void Start(MPPFile file,
                              string name,
                              string drive365FileId,
                              int rTcTimeout)
            {
                Global.app.InCollaboration = true;

                _collaborativeGanttChart.View.InCollaboration = true;

                _collaborativeGanttChart.gridControl.IsCollaborative = true;

                _file = file;

                _name = name;
                _drive365FileId = drive365FileId;
                _convertor = new MppConvertor(file);
                SecondsForInactivity = rTcTimeout;

                // From here on, any field write on a task of the file is sent to the hub as
                // SetField, keyed by the task's UniqueID. DisconnectAndExitFromTaskUpdate detaches
                // this again.
                _file.TaskSetFieldAction = (task, fieldType, value) =>
                {
                    SetField(task.UniqueID, fieldType, value);
                };

                _collaborationDialog.CloseDialog();
                _collaborationDialog.SetActionOnCancel(() =>
                {
                    DisconnectAndExitFromTaskUpdate();
                });
                // Disconnect runs before the new connect so that WasDisconnected is true, which
                // lets MakeSurePerviousHubIsClosed dispose the old connection.
                _collaborationDialog.SetActionOnConnect(() =>
                {
                    _collaborationDialog.CloseDialog();
                    Disconnect();
                    ConnectInBackground(_name, _drive365FileId);
                });

                ConnectInBackground(name, drive365FileId);
            }

            /// <summary>
            /// Undoes what Start set: the collaboration flags and the field-write hook. It then
            /// asks the host to open a new file. It disconnects through Instance, which is this
            /// object whenever the singleton is used.
            /// </summary>
            public void DisconnectAndExitFromTaskUpdate()
            {
                _collaborationDialog.CloseDialog();
                Instance.Disconnect();
                RefreshTaskUpdateUI?.Invoke(false);
                Global.app.InCollaboration = false;
                _collaborativeGanttChart.gridControl.IsCollaborative = false;
                _collaborativeGanttChart.View.InCollaboration = false;

                _file.TaskSetFieldAction = null;
                OpenNewFile?.Invoke();
            }

            /// <summary>
            /// Runs on the thread pool. It shows the loading text, or the reconnecting text when
            /// reconnect is true, then releases the old hub and awaits Connect. After that it turns
            /// the result into hub handlers or an error dialog. mppPassword is null on a first
            /// attempt.
            /// </summary>
            private void ConnectInBackground(string name, string drive365FileId,
                                             bool reconnect = false, string mppPassword = null)
            {
                
                Task.Run(async () =>
                {
                    try
                    {
                        _collaborationDialog.SetMainText(reconnect ? _file.Lang.ValueForKey("kCollaborate_Reconnecting...") : _file.Lang.ValueForKey("kCollaborate_Loading..."));
                        _collaborationDialog.ConnectIsShown = false;
                        _collaborationDialog.ShowDialogNonBlocking();

                        // The old hub is read before Connect replaces _hubConnection, so it is the
                        // previous connection that gets released.
                        var hub = _hubConnection;

                        MakeSurePerviousHubIsClosed(hub);

                        _latestProjectModelTimeStamp = DateTime.MinValue;

                        var connectResult = await Connect(name, drive365FileId, mppPassword);

                        switch (connectResult.Item1)
                        {
                            // The push handlers are registered only after Connect has already done
                            // the first pulls. If CanSendRequest has turned false during the
                            // connect, for example because Reconnecting fired Disconnect, the
                            // session is dropped right away.
                            case ConnectResult.Success:  
                                _hubProxy.On("updateProject", async () =>
                                {
                                    await UpdateProject();
                                });
                                _hubProxy.On("updateFocusCells", (IEnumerable<FocusCellModel> focusedCells) =>
                                {
                                    _collaborativeGanttChart.UpdateFocusCells(focusedCells, true);
                                });
                                // A users push refreshes the user list first and the focused cells
                                // after it.
                                _hubProxy.On("updateUsers", async () =>
                                {
                                    await UpdateUsers();
                                    await UpdateFocusCells();
                                });
                                _hubProxy.On("projectSaveStatus", (bool saving) =>
                                {
                                    SetUIForSaving(saving);
                                });

                                SetTimerForAutoCloseSession();

                                if (!CanSendRequest)
                                {
                                    Disconnect();
                                }

                                _collaborationDialog.CloseDialog();
                                break;
                            // The Connect button is hidden for this message, because a retry would
                            // meet the same user limit.
                            case ConnectResult.MaxUsersExceeded:
                                Disconnect();
                                HubConnectionOnClosed(_file.Lang.ValueForKey("kCollaborate_ReachMaximumUsers"), false);
                                break;
                            case ConnectResult.FileOpenError:
                                Disconnect();
                                // A wrong password on the first attempt (mppPassword null) asks
                                // the host for a password and connects again. For example, null is
                                // rejected, the user types a password, and ConnectInBackground
                                // runs with it. If that password is also rejected, the session is
                                // left and a warning is shown with every literal backslash-n pair
                                // removed.
                                if (connectResult.Item2.ErrorCode == CollaborationService.Shared.Models.JoinMppResult.ErrorCodes.PasswordIsIncorrect)
                                {
                                    HubConnectionOnClosed(false);

                                    if (!String.IsNullOrEmpty(mppPassword))
                                    {
                                        InvokeOnMainThread(DisconnectAndExitFromTaskUpdate);
                                        ShowWarning?.Invoke(_file.Lang.ValueForKey("kException_IncorectPass").Replace("\\n", ""));
                                        return;
                                    }

                                    ConnectWithPassword(name, drive365FileId, reconnect);
                                    
                                }
                                else
                                {
                                    // Covers the remaining open failures, including a negative
                                    // UserId. The message names the exclusive holder when
                                    // UserNameForExclusive is set, otherwise a generic message is
                                    // shown. The Connect button is hidden.
                                    HubConnectionOnClosed(connectResult.Item2.UserNameForExclusive == null
                                        ? _file.Lang.ValueForKey("kCollaborate_CantOpenFile")
                                        : String.Format(_file.Lang.ValueForKey("kCollaborate_ProjectIsOpenExclusiveBy"), connectResult.Item2.UserNameForExclusive), false);
                                }
                                
                                break;
                            // Network and unknown errors keep the default connectIsShown true, so
                            // the user can retry from the dialog.
                            case ConnectResult.NetworkError:
                                Disconnect();
                                HubConnectionOnClosed(_file.Lang.ValueForKey("kCollaborate_CantConnectToServerCheckInternet"));
                                break;
                            case ConnectResult.UnknownError:
                                Disconnect();
                                HubConnectionOnClosed(_file.Lang.ValueForKey("kCollaborate_CantConnectToServerUnknownError"));
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        
                    }
                });
            }

            /// <summary>
            /// Hands both outcomes to the host. A provided password restarts the background connect
            /// with the same reconnect flag, and a refusal leaves the session.
            /// </summary>
            private void ConnectWithPassword(string name, string drive365FileId, bool reconnect)
            {
                RequestPassword?.Invoke((password) =>
                {
                    ConnectInBackground(name, drive365FileId, reconnect, password);
                }, () =>
                {
                    DisconnectAndExitFromTaskUpdate();
                });    
            }

            /// <summary>
            /// Acts only after a Disconnect. It detaches the three handlers so that the old
            /// connection's events cannot raise dialogs or reconnects, and then disposes it off the
            /// calling thread. Clearing WasDisconnected lets CanSendRequest turn true again once
            /// Connect sets Connected; on the very first connect the flag is false, so the null hub
            /// is not touched.
            /// </summary>
            private void MakeSurePerviousHubIsClosed(HubConnection hub)
            {
                if (WasDisconnected)
                {
                    hub.Closed -= OnHubConnectionOnClosed;
                    hub.Reconnected -= OnHubConnectionOnReconnected;
                    hub.Reconnecting -= OnHubConnectionOnReconnecting;
                    Task.Run(() =>
                    {
                        try
                        {
                            hub.Dispose();
                        }
                        catch (Exception)
                        {
                        }
                    });
                }

                WasDisconnected = false;
            }

            /// <summary>
            /// Sets WasDisconnected first, so CanSendRequest fails at once for every command. It
            /// stops the idle checks and detaches the handlers so that closing raises no Closed
            /// dialog. The connection is disposed only if Connected was true; _hubConnection keeps
            /// its reference for the next connect.
            /// </summary>
            public void Disconnect()
            {
                WasDisconnected = true;
                _timerCheckTimeStamp?.Stop();
                var hub = _hubConnection;
                if (hub != null)
                {
                    hub.Closed -= OnHubConnectionOnClosed;
                    hub.Reconnected -= OnHubConnectionOnReconnected;
                    hub.Reconnecting -= OnHubConnectionOnReconnecting;
                    if (Connected)
                    {
                        Task.Run(() => hub.Dispose());
                        Connected = false;
                    }
                }
            }

            /// <summary>
            /// Creates a new check timer on each successful connect. Every tick compares the time
            /// since the last activity with SecondsForInactivity. With 300 seconds and the last
            /// edit at 10:00:00, a tick at 10:04:59 does nothing, and a tick at 10:05:00 stops the
            /// timer and opens the countdown dialog.
            /// </summary>
            private void SetTimerForAutoCloseSession()
            {
                _timeStampLastRequest = DateTime.Now;

                _timerCheckTimeStamp = new Timer();
                _timerCheckTimeStamp.Elapsed = () =>
                {
                    return Task.Run(() =>
                    {
                        if ((DateTime.Now - _timeStampLastRequest).TotalSeconds >= SecondsForInactivity)
                        {
                            _timerCheckTimeStamp.Stop();
                            ShowDialogForAutoCloseSession();
                        }
                    });
                };
                _timerCheckTimeStamp.Delay = SecondsForInactivity * 1000;
                _timerCheckTimeStamp.Interval = 1000;
                _timerCheckTimeStamp.Start();
            }

            /// <summary>
            /// Shows a countdown dialog of SecondsForAutoCloseDialog seconds. Yes stops the
            /// countdown, closes the dialog and restarts the idle checks. No, or the countdown
            /// timer elapsing, runs the same close-session action.
            /// </summary>
            private void ShowDialogForAutoCloseSession()
            {
                int seconds = SecondsForAutoCloseDialog;

                Timer timerForDialog = new Timer(1000);
                timerForDialog.Delay = seconds * 1000;
                _autoCloseDialog.SetActionOnYes(() =>
                {
                    timerForDialog.Stop();
                    _autoCloseDialog.CloseDialog();
                    _timerCheckTimeStamp.Start();
                });

                // The dialog closes and the session exits on the UI thread through
                // InvokeOnMainThread. Disconnect runs directly on the calling thread before the
                // exit is queued, so hub requests stop before the UI is reset.
                var closeSessionAction = new Action(() =>
                {
                    timerForDialog.Stop();
                    Task.Run(() =>
                    {
                        InvokeOnMainThread?.Invoke(() =>
                        {
                            _autoCloseDialog.CloseDialog();
                        });
                    });
                    Disconnect();
                    Task.Run(() =>
                    {
                        InvokeOnMainThread?.Invoke(() =>
                        {
                            DisconnectAndExitFromTaskUpdate();
                        });
                    });
                });

                _autoCloseDialog.SetActionOnNo(closeSessionAction);

                timerForDialog.Elapsed = () =>
                {
                    return Task.Run(() =>
                    {
                        closeSessionAction.Invoke();
                    });
                };
                timerForDialog.Start();

                
                // The dialog is initialised and shown through the UI-thread marshaller, which is
                // reached from a pool task.
                Task.Run(() =>
                {
                    InvokeOnMainThread?.Invoke(() =>
                    {
                        _autoCloseDialog.Initalize(seconds);
                        _autoCloseDialog.ShowDialog();
                    });
                });
            }

            /// <summary>
            /// Collects every field id that the current view reads. That covers the grid and table
            /// columns, the filter rows, the sort and alternate criteria, the text positions of
            /// per-task bar styles for the active view, and the view's own bar styles. Values equal
            /// to 65535 are skipped, and the set drops duplicates.
            /// </summary>
            private HashSet<int> GetOtherFieldsWeNeed()
            {
                var otherFields = new HashSet<int>();

                foreach (var tColumn in _collaborativeGanttChart.gridControl.TColumns)
                {
                    otherFields.Add(tColumn.FieldType);
                }

                foreach (Column column in _file.ActiveViewData.Table.Columns)
                {
                    otherFields.Add(column.FieldType);
                }

                foreach (Filter.Row row in _collaborativeGanttChart.View.Filter.Rows)
                {
                    otherFields.Add(row.FieldID);
                }

                if (_collaborativeGanttChart.View.Sort_Criteria_1 != 65535)
                {
                    otherFields.Add(_collaborativeGanttChart.View.Sort_Criteria_1);
                }

                if (_collaborativeGanttChart.View.Sort_Criteria_2 != 65535)
                {
                    otherFields.Add(_collaborativeGanttChart.View.Sort_Criteria_2);
                }

                if (_collaborativeGanttChart.View.Sort_Criteria_3 != 65535)
                {
                    otherFields.Add(_collaborativeGanttChart.View.Sort_Criteria_3);
                }

                if (_collaborativeGanttChart.View.Alternate_Criteria != 65535)
                {
                    otherFields.Add(_collaborativeGanttChart.View.Alternate_Criteria);
                }

                foreach (MppTask task in _file.ActiveViewData.AllTasks)
                {
                    // Per-task formats are keyed by the active view's name. A task without one
                    // contributes no fields.
                    Format format = task.Styles.Contains(_file.ActiveViewData.Name) ? (Format)task.Styles[_file.ActiveViewData.Name] : null;

                    if (format != null)
                    {
                        foreach (BarStyleGanttChartEx style in format.BarStyles)
                        {
                            if (style.Bar_Left != 65535)
                            {
                                otherFields.Add(style.Bar_Left);
                            }

                            if (style.Bar_Right != 65535)
                            {
                                otherFields.Add(style.Bar_Right);
                            }

                            if (style.Bar_Top != 65535)
                            {
                                otherFields.Add(style.Bar_Top);
                            }

                            if (style.Bar_Bottom != 65535)
                            {
                                otherFields.Add(style.Bar_Bottom);
                            }

                            if (style.Bar_Inside != 65535)
                            {
                                otherFields.Add(style.Bar_Inside);
                            }
                        }
                    }
                }

                foreach (BarStyleGanttChart style in _file.ActiveViewData.BarStyles)
                {
                    if (style.Bar_Left != 65535)
                    {
                        otherFields.Add(style.Bar_Left);
                    }

                    if (style.Bar_Right != 65535)
                    {
                        otherFields.Add(style.Bar_Right);
                    }

                    if (style.Bar_Top != 65535)
                    {
                        otherFields.Add(style.Bar_Top);
                    }

                    if (style.Bar_Bottom != 65535)
                    {
                        otherFields.Add(style.Bar_Bottom);
                    }

                    if (style.Bar_Inside != 65535)
                    {
                        otherFields.Add(style.Bar_Inside);
                    }
                }

                return otherFields;
            }

            /// <summary>
            /// True only while the hub has started and no Disconnect has happened since. Every
            /// command and every pull checks it first.
            /// </summary>
            private bool CanSendRequest => Connected && !WasDisconnected;

            /// <summary>
            /// Downloads and applies the model only when the server's model timestamp differs from
            /// the last one applied. For example, a first push with stamp T1 downloads the model, a
            /// second push with T1 returns early, and a push with T2 downloads again. Extra fields
            /// and the undo/redo state are applied before the chart is refreshed.
            /// </summary>
            private async Task UpdateProject()
            {
                if (!CanSendRequest)
                {
                    return;
                }

                var projectModelTimeStampTask = _hubProxy.Invoke<DateTime>("GetProjectModelTimeStamp");
                await projectModelTimeStampTask;
                DateTime projectModelTimeStamp = projectModelTimeStampTask.Result;
                if (_latestProjectModelTimeStamp == projectModelTimeStamp)
                {
                    return;
                }

                // The stamp is stored before the download starts, so a push arriving during the
                // download with the same stamp returns early.
                _latestProjectModelTimeStamp = projectModelTimeStamp;

                var getProjectCompressed = _hubProxy.Invoke<string>("GetProjectModelCompressed");
                // The request has already been sent at this point; this check only prevents the
                // result from being awaited and applied after a disconnect.
                if (!CanSendRequest)
                {
                    return;
                }

                await getProjectCompressed;

                // The server sends compressed JSON, which is decompressed with StringCompressor
                // and then deserialized into the model.
                ProjectModel projectModel = JsonConvert.DeserializeObject<ProjectModel>(StringCompressor.DecompressString(getProjectCompressed.Result));

                // Only the fields the view needs that TaskModel.FieldTypes does not already carry
                // are requested. If none remain, no request is made and an empty list is passed
                // on.
                var otherTaskFields = GetOtherFieldsWeNeed().Except(TaskModel.FieldTypes);
                List<TaskOtherFields> taskOtherFields = new List<TaskOtherFields>();
                if (otherTaskFields.Any())
                {
                    taskOtherFields = await GetOtherTaskFields(otherTaskFields);
                }

                var canUndo = projectModel.ProjectMetaDataModel.CanUndo;
                var canRedo = projectModel.ProjectMetaDataModel.CanRedo;
                Global.app.SetUndoRedoEnable(canUndo, canRedo);

                // The file is written only while holding MppLocker, so other code that takes the
                // same lock does not see a half-applied model.
                lock (MppLocker)
                {
                    try
                    {
                        _convertor.UpdateMpp(projectModel, taskOtherFields);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }

                _collaborativeGanttChart.CollaborativeRefresh(false, false);
            }

            /// <summary>
            /// Sends the field ids and returns one TaskOtherFields entry per item in the
            /// decompressed JSON list.
            /// </summary>
            private async Task<List<TaskOtherFields>> GetOtherTaskFields(IEnumerable<int> otherTaskFields)
            {
                var getOtherFields = _hubProxy.Invoke<string>("GetOtherTaskFieldsCompressed", otherTaskFields);
                await getOtherFields;
                return JsonConvert.DeserializeObject<List<TaskOtherFields>>(StringCompressor.DecompressString(getOtherFields.Result));
            }

            /// <summary>
            /// Re-fetches only the extra fields and matches them to local tasks by UniqueID; with a
            /// duplicate id, the last task wins in the map. The chart is refreshed even when no
            /// extra fields are needed, and fill is passed through to the refresh.
            /// </summary>
            public async Task UpdateTaskOtherFields(bool fill = false)
            {
                if (!CanSendRequest)
                {
                    return;
                }

                var otherTaskFields = GetOtherFieldsWeNeed().Except(TaskModel.FieldTypes);
                if (otherTaskFields.Any())
                {
                    var taskOtherFields = await GetOtherTaskFields(otherTaskFields);
                    lock (MppLocker)
                    {
                        Dictionary<int, MppTask> uniqueIdTasks = new Dictionary<int, MppTask>();
                        foreach (MppTask task in _file.AllTasks)
                        {
                            uniqueIdTasks[task.UniqueID] = task;
                        }

                        _convertor.UpdateTaskOtherFields(taskOtherFields, uniqueIdTasks);
                    }
                }

                _collaborativeGanttChart.CollaborativeRefresh(true, fill);
            }

            /// <summary>
            /// Keeps two overlapping user refreshes from interleaving their clearing and refilling
            /// of the shared lists.
            /// </summary>
            private object usersUpdateLocker = new object();

            /// <summary>
            /// Rebuilt from scratch on each UpdateUsers and keyed by user id. Unlike the name list,
            /// it includes the local user.
            /// </summary>
            public ConcurrentDictionary<int, UserModel> OnlineUsers = new ConcurrentDictionary<int, UserModel>();

            /// <summary>
            /// Rebuilds the displayed list with the local user first, under _name in dark green,
            /// followed by every other user in their ARGB color. The local user is recognised by
            /// comparing with UserId. Errors from the GetUsers call are caught here.
            /// </summary>
            private async Task UpdateUsers()
            {
                if (!CanSendRequest)
                {
                    return;
                }

                try
                {
                    IEnumerable<UserModel> userModels = await _hubProxy.Invoke<IEnumerable<UserModel>>("GetUsers");
                    lock (usersUpdateLocker)
                    {
                        _collaborationInfo.NameAndColors = new List<NameAndColor>()
                        {
                            new NameAndColor() {Name = _name, Color = Color.DarkGreen}
                        };
                        OnlineUsers.Clear();

                        foreach (var user in userModels)
                        {
                            OnlineUsers[user.Id] = user;
                            if (user.Id != UserId)
                            {
                                _collaborationInfo.NameAndColors.Add(new NameAndColor()
                                {
                                    Name = user.Name,
                                    Color = Color.FromArgb(user.Color)
                                });
                            }
                        }

                        _collaborationInfo.RefreshOnlineUsers();
                    }
                   
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Replaces the chart's focus markers with the server's current set.
            /// </summary>
            private async Task UpdateFocusCells()
            {
                if (!CanSendRequest)
                {
                    return;
                }

                var focusCellModels = await _hubProxy.Invoke<IEnumerable<FocusCellModel>>("GetFocusCells");
                _collaborativeGanttChart.UpdateFocusCells(focusCellModels, true);
            }

            /// <summary>
            /// Builds a new connection and an "mppHub" proxy, and attaches the handlers before
            /// starting it. It then joins the file and runs the first pulls in a fixed order: save
            /// status, model, users, focus cells. WebException and HttpRequestException become
            /// NetworkError, and any other exception, including one from those pulls, becomes
            /// UnknownError. Item2 is non-null only for FileOpenError.
            /// </summary>
            private async Task<Tuple<ConnectResult, JoinMppResult>> Connect(string name, string drive365FileId, 
                                                                            string mppPassword = null)
            {
                try
                {
                    _hubConnection = new HubConnection(ServerUrl);
                    _hubProxy = _hubConnection.CreateHubProxy("mppHub");

                    _hubConnection.Closed += OnHubConnectionOnClosed;
                    _hubConnection.Reconnected += OnHubConnectionOnReconnected;
                    _hubConnection.Reconnecting += OnHubConnectionOnReconnecting;
                    
                    await _hubConnection.Start();

                    _collaborationInfo.SetRightText("Connected");

                    Connected = true;

                    Task<JoinMppResult> joinMpp = _hubProxy.Invoke<JoinMppResult>("JoinMpp", drive365FileId, name, false, mppPassword);
                    // A Disconnect that happens between starting the join and awaiting it is
                    // reported as a network error.
                    if (!CanSendRequest)
                    {
                        return new Tuple<ConnectResult, JoinMppResult>(ConnectResult.NetworkError, null);
                    }
                    await joinMpp;

                    if (joinMpp.Result.MaxUsersExceeded)
                    {
                        return new Tuple<ConnectResult, JoinMppResult>(ConnectResult.MaxUsersExceeded, null);
                    }

                    if (joinMpp.Result.ErrorCode == JoinMppResult.ErrorCodes.PasswordIsIncorrect)
                    {
                        return new Tuple<ConnectResult, JoinMppResult>(ConnectResult.FileOpenError, joinMpp.Result);
                    }

                    // A negative id means the join was refused. The caller reads
                    // UserNameForExclusive from the same result to word the message.
                    if (joinMpp.Result.UserId < 0)
                    {
                        return new Tuple<ConnectResult, JoinMppResult>(ConnectResult.FileOpenError, joinMpp.Result);
                    }

                    // Stored before the first user pull, so UpdateUsers can already tell the local
                    // user apart.
                    UserId = joinMpp.Result.UserId;

                    await UpdateSaveStatusAsync();
                    await UpdateProject();
                    await UpdateUsers();
                    await UpdateFocusCells();
                }
                catch (Exception e) when (e is WebException || e is System.Net.Http.HttpRequestException)
                {
                    return new Tuple<ConnectResult, JoinMppResult>(ConnectResult.NetworkError, null);
                }
                catch (Exception)
                {
                    return new Tuple<ConnectResult, JoinMppResult>(ConnectResult.UnknownError, null);
                }

                return new Tuple<ConnectResult, JoinMppResult>(ConnectResult.Success, null);
            }

            /// <summary>
            /// Shows the server's current saving state. Later changes arrive through the
            /// projectSaveStatus push.
            /// </summary>
            private async Task UpdateSaveStatusAsync()
            {
                if (!CanSendRequest)
                {
                    return;
                }

                bool saving = await _hubProxy.Invoke<bool>("IsProjectSaving");
                SetUIForSaving(saving);
            }

            /// <summary>
            /// Set by Disconnect and cleared only by MakeSurePerviousHubIsClosed at the start of
            /// the next background connect.
            /// </summary>
            public bool WasDisconnected { get; set; }

            /// <summary>
            /// Instead of waiting for the connection to recover, this drops it and starts a fresh
            /// connect in reconnect mode. Disconnect detaches this handler, so later events from
            /// the old connection do not reach it.
            /// </summary>
            private void OnHubConnectionOnReconnecting()
            {
                _collaborationInfo.SetRightText(_file.Lang.ValueForKey("kCollaborate_Reconnecting..."));
                Disconnect();
                ConnectInBackground(_name, _drive365FileId,true);
            }

            /// <summary>
            /// Treats the event as a lost session: it disconnects and shows the disconnected
            /// message with the Connect button.
            /// </summary>
            private void OnHubConnectionOnReconnected()
            {
                Disconnect();
                HubConnectionOnClosed(_file.Lang.ValueForKey("kCollaborate_YouWereDisconnected"));
            }

            private void OnHubConnectionOnClosed()
            {
                _collaborationInfo.SetRightText("Connection Closed!");
                HubConnectionOnClosed(_file.Lang.ValueForKey("kCollaborate_Disconnect"));
            }

            /// <summary>
            /// Closes the dialog without showing it again. It is used just before the password
            /// prompt.
            /// </summary>
            private void HubConnectionOnClosed(bool connectIsShown = true)
            {
                Connected = false;
                _collaborationDialog.CloseDialog();
                _collaborationDialog.ConnectIsShown = connectIsShown;
            }
            /// <summary>
            /// Replaces the dialog's text and shows it again without blocking. connectIsShown
            /// decides whether the user can retry from it.
            /// </summary>
            private void HubConnectionOnClosed(string text, bool connectIsShown = true)
            {
                Connected = false;
                _collaborationDialog.CloseDialog();
                
                _collaborationDialog.SetMainText(text);
                _collaborationDialog.ConnectIsShown = connectIsShown;
                _collaborationDialog.ShowDialogNonBlocking();
            }

            #region singleton

            /// <summary>
            /// This flag and CustomServerUrl are read only when Instance is first built, so they
            /// must be set before that first access.
            /// </summary>
            public static bool UseBetaServer = true;
            /// <summary>The collaboration server's address, when set: it is used instead of the maker's servers.</summary>
            public static string CustomServerUrl;
            private static volatile CollaborationManager _instance;
            private static readonly object SyncRoot = new object();

            /// <summary>
            /// Double-checked locking: the volatile field lets later reads skip the lock, and the
            /// second null check under SyncRoot keeps two threads from each creating an instance.
            /// </summary>
            public static CollaborationManager Instance
            {
                get
                {
                    if (_instance == null)
                    {
                        lock (SyncRoot)
                        {
                            if (_instance == null)
                                _instance = new CollaborationManager(UseBetaServer);
                        }
                    }

                    return _instance;
                }
            }

            #endregion

            /// <summary>
            /// Set when an edit command is sent and cleared when its hub call completes.
            /// </summary>
            public bool WaitEditResponse { get; set; }

            /// <summary>
            /// Every edit command goes through here, so each edit also counts as activity for the
            /// idle timer.
            /// </summary>
            private void SetWaitCursorAndSetLastRequestTimeStamp()
            {
                WaitEditResponse = true;
                _collaborativeGanttChart.Cursor = Cursors.WaitCursor;
                _timeStampLastRequest = DateTime.Now;
            }
            private void SetDefaultCursor()
            {
                Instance.WaitEditResponse = false;
                _collaborativeGanttChart.Cursor = Cursors.Default;
            }
            /// <summary>
            /// Shows either the saving text or the all-saved text in the info bar.
            /// </summary>
            private void SetUIForSaving(bool saving)
            {
                _collaborationInfo.SetRightText(saving ? _file.Lang.ValueForKey("kCollaborate_Saving...") : _file.Lang.ValueForKey("kCollaborate_AllChangesSaved"));
            }

            #region commands

            /// <summary>
            /// Sent without waiting and without a wait cursor. Other users see the focus through
            /// their updateFocusCells push.
            /// </summary>
            public void SelectFocusCell(int uniqueId, int fieldType, bool inEdit)
            {
                if (!CanSendRequest)
                {
                    return;
                }

                if (UseTimeStampFromSelectCell)
                {
                    _timeStampLastRequest = DateTime.Now;
                }

                _hubProxy.Invoke("SelectFocusCell", uniqueId, fieldType, inEdit); 
            }

            /// <summary>
            /// The same as SelectFocusCell, but for an empty grid row identified by its row index
            /// instead of a task id.
            /// </summary>
            public void SelectFocusCellEmptyTRow(int emptyRowIndex, int fieldType, bool inEdit)
            {
                if (!CanSendRequest)
                {
                    return;
                }

                if (UseTimeStampFromSelectCell)
                {
                    _timeStampLastRequest = DateTime.Now;
                }

                _hubProxy.Invoke("SelectFocusCellEmptyTRow", emptyRowIndex, fieldType, inEdit);
            }

            /// <summary>
            /// Returns -1 without contacting the server when no request can be sent or a filter is
            /// active. Otherwise it returns the server's integer result. It sets no wait cursor and
            /// does not touch the activity time.
            /// </summary>
            public async Task<int> InsertTaskOnEmptyRows(int rowIndex)
            {
                if (!CanSendRequest)
                {
                    return -1;
                }

                if (_collaborativeGanttChart.IsFilterOrAutoFilterUsed)
                {
                    _collaborativeGanttChart.gridControl.ShowMessageBox?.Invoke(_file.Lang.ValueForKey("kCollaborate_CantAddTasksFilteredTasks"), Global.ProductName);
                    return -1;
                }

                return await _hubProxy.Invoke<int>("InsertTaskOnEmptyRows", rowIndex);
            }

            /// <summary>
            /// Also reached through the file's TaskSetFieldAction. The text is parsed into a local
            /// field first; when the parse reports correct as false, null is converted in place of
            /// the field, while the raw text is still sent.
            /// </summary>
            public void SetField(int uniqueId, int fieldType, string text, Global.TeamMember[] teamMembers = null)
            {
                if (!CanSendRequest)
                {
                    return;
                }

                var newField = MPPField.CreateField(_file, ClassType.Task, fieldType, text, true);

                if (newField is MPPField mppField && !mppField.correct)
                {
                    newField = null;
                }

                var newSharedObject = SharedMPPFieldUtils.GetSharedObject(newField);

                SetWaitCursorAndSetLastRequestTimeStamp();
                // ContinueWith without options runs after success, failure or cancellation alike,
                // so the cursor is restored whatever the hub returns.
                _hubProxy.Invoke("SetField", uniqueId, fieldType, text, newSharedObject, teamMembers).ContinueWith(task =>
                {
                    SetDefaultCursor();
                });
            }

            /// <summary>
            /// Refused while a filter or auto-filter is active, the same as the other insert
            /// commands. count and blank are passed to the server unchanged.
            /// </summary>
            public void AddTaskAbove(int uniqueId, int count, bool blank)
            {
                if (!CanSendRequest)
                {
                    return;
                }

                if (_collaborativeGanttChart.IsFilterOrAutoFilterUsed)
                {
                    _collaborativeGanttChart.gridControl.ShowMessageBox?.Invoke(_file.Lang.ValueForKey("kCollaborate_CantAddTasksFilteredTasks"), Global.ProductName);
                    return;
                }

                SetWaitCursorAndSetLastRequestTimeStamp();
                _hubProxy.Invoke("AddTaskAbove", uniqueId, count, blank).ContinueWith(task =>{SetDefaultCursor();});
            }

            /// <summary>
            /// Sends the whole id list as one call, so all the deletions reach the server together.
            /// </summary>
            public void DeleteTasks(List<int> uniqueTasksId)
            {
                if (!CanSendRequest)
                {
                    return;
                }

                SetWaitCursorAndSetLastRequestTimeStamp();
                _hubProxy.Invoke("DeleteTasks", uniqueTasksId).ContinueWith(task => { SetDefaultCursor(); });
            }

            public void Indent(List<int> uniqueTasksId)
            {
                if (!CanSendRequest)
                {
                    return;
                }

                SetWaitCursorAndSetLastRequestTimeStamp();
                _hubProxy.Invoke("Indent", uniqueTasksId).ContinueWith(task => { SetDefaultCursor(); });
            }

            public void Outdent(List<int> uniqueTasksId)
            {
                if (!CanSendRequest)
                {
                    return;
                }

                SetWaitCursorAndSetLastRequestTimeStamp();
                _hubProxy.Invoke("Outdent", uniqueTasksId).ContinueWith(task => { SetDefaultCursor(); });
            }

            /// <summary>
            /// The hub method is named MoveTask, singular, and it takes the task to move and the
            /// task it should follow.
            /// </summary>
            public void MoveTasks(int fromTaskUniqueId, int afterTaskUniqueId)
            {
                if (!CanSendRequest)
                {
                    return;
                }

                SetWaitCursorAndSetLastRequestTimeStamp();
                _hubProxy.Invoke("MoveTask", fromTaskUniqueId, afterTaskUniqueId).ContinueWith(task => { SetDefaultCursor(); });
            }

            /// <summary>
            /// Sends the clipboard data, the current view model and the shared-object dictionary in
            /// one call.
            /// </summary>
            public void Paste(CopyPasteCutDelete.ClipboardData clipboard, CollaborationViewModel collaborativeViewData, Dictionary<string, Dictionary<int, object>> sharedObjectsDictionary)
            {
                if (!CanSendRequest)
                {
                    return;
                }

                SetWaitCursorAndSetLastRequestTimeStamp();
                _hubProxy.Invoke("Paste", clipboard, collaborativeViewData, sharedObjectsDictionary).ContinueWith(task => { SetDefaultCursor(); });
            }

            public void Delete(CollaborationViewModel collaborativeViewData)
            {
                if (!CanSendRequest)
                {
                    return;
                }

                SetWaitCursorAndSetLastRequestTimeStamp();
                _hubProxy.Invoke("Delete", collaborativeViewData).ContinueWith(task =>{SetDefaultCursor();});
            }

            /// <summary>
            /// Like AddTaskAbove, this is blocked while a filter is active. setNameToNewTask is
            /// forwarded unchanged.
            /// </summary>
            public void InsertTask(CollaborationViewModel collaborativeViewData, int rowIndex, bool setNameToNewTask)
            {
                if (!CanSendRequest)
                {
                    return;
                }

                if (_collaborativeGanttChart.IsFilterOrAutoFilterUsed)
                {
                    _collaborativeGanttChart.gridControl.ShowMessageBox?.Invoke(_file.Lang.ValueForKey("kCollaborate_CantAddTasksFilteredTasks"), Global.ProductName);
                    return;
                }

                SetWaitCursorAndSetLastRequestTimeStamp();
                _hubProxy.Invoke("InsertTask", collaborativeViewData, rowIndex, setNameToNewTask).ContinueWith(task => { SetDefaultCursor(); });
            }

            /// <summary>
            /// Applies one text style to every listed task and field pair in a single call.
            /// </summary>
            public void SetTextStyle(TextStyleEx textStyleEx, List<UniqueIdAndFieldType> listUniqueIdAndFieldTypes)
            {
                if (!CanSendRequest)
                {
                    return;
                }

                SetWaitCursorAndSetLastRequestTimeStamp();
                _hubProxy.Invoke("SetTextStyle", textStyleEx, listUniqueIdAndFieldTypes).ContinueWith(task =>{SetDefaultCursor();});
            }

            public void SetBarStyle(int taskUniqueId, BarStyleGanttChartEx style)
            {
                if (!CanSendRequest)
                {
                    return;
                }

                SetWaitCursorAndSetLastRequestTimeStamp();
                _hubProxy.Invoke("SetBarStyle", taskUniqueId, style).ContinueWith(task =>{SetDefaultCursor();});
            }

            /// <summary>
            /// Sends only the task id; the server decides which style to restore.
            /// </summary>
            public void ResetBarStyle(int taskUniqueId)
            {
                if (!CanSendRequest)
                {
                    return;
                }

                SetWaitCursorAndSetLastRequestTimeStamp();
                _hubProxy.Invoke("ResetBarStyle", taskUniqueId).ContinueWith(task =>{SetDefaultCursor();});
            }

            /// <summary>
            /// Sends the drag result for one bar segment of a split task: the day offset, the new
            /// finish of the left split, the finish date, the segment index and whether it is the
            /// last segment.
            /// </summary>
            public void GanttBarActionMovingOnSplit(int taskUniqueId,
                                                    double days, 
                                                    DateTime newLeftSplitFinishDate,
                                                    DateTime finishDate, 
                                                    int barSegmentIndex,
                                                    bool lastBarSegment)
            {
                if (!CanSendRequest)
                {
                    return;
                }

                SetWaitCursorAndSetLastRequestTimeStamp();
                _hubProxy.Invoke("GanttBarActionMovingOnSplit", taskUniqueId,
                                                                days,
                                                                newLeftSplitFinishDate,
                                                                finishDate, barSegmentIndex, lastBarSegment).ContinueWith(task =>
                    {
                        SetDefaultCursor();
                    });
            }

            /// <summary>
            /// Sends the new total length in days for the split at splitIndex.
            /// </summary>
            public void GanttBarActionResizeOnSplit(int taskUniqueId, double totalDays, int splitIndex)
            {
                if (!CanSendRequest)
                {
                    return;
                }

                SetWaitCursorAndSetLastRequestTimeStamp();
                _hubProxy.Invoke("GanttBarActionResizeOnSplit", taskUniqueId, totalDays, splitIndex).ContinueWith(task =>
                {
                    SetDefaultCursor();
                });
            }

            /// <summary>
            /// Undo and Redo only send the request. Whether they are enabled is set in
            /// UpdateProject from the CanUndo and CanRedo values of the downloaded model.
            /// </summary>
            public void Undo()
            {
                if (!CanSendRequest)
                {
                    return;
                }

                SetWaitCursorAndSetLastRequestTimeStamp();
                _hubProxy.Invoke("Undo").ContinueWith(task => { SetDefaultCursor(); });
            }

            public void Redo()
            {
                if (!CanSendRequest)
                {
                    return;
                }

                SetWaitCursorAndSetLastRequestTimeStamp();
                _hubProxy.Invoke("Redo").ContinueWith(task => { SetDefaultCursor(); });
            }

            /// <summary>
            /// Sends the view model and the fill parameters together. UpdateTaskOtherFields takes a
            /// fill flag for the refresh that may follow.
            /// </summary>
            public void Fill(CollaborationViewModel collaborativeViewData, FillViewModel fillViewModel)
            {
                if (!CanSendRequest)
                {
                    return;
                }

                SetWaitCursorAndSetLastRequestTimeStamp();
                _hubProxy.Invoke("Fill", collaborativeViewData, fillViewModel).ContinueWith(task =>
                {
                    SetDefaultCursor();
                });
            }

            #endregion
        }
    }
}
