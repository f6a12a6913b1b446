/*
 * Lets a remote front panel sync be started only while a running data-mirror client exists and no
 * sync is already executing. The outer class listens to server events: changes to the command list
 * make SyncFunction re-check for running mirrors, and state changes of FunctionDesigner commands
 * update the in-progress flag. SyncFunction combines both flags into the input validity of an LED
 * switch function. Triggering that function pairs each running originator test with running mirror
 * tests of the same data name and queues a copy for each pair.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

#endregion

namespace Project
{
    /// <summary>
    /// Project Remote Front Panel
    /// 
    /// The View (MVC) of the RemoteFrontPanel. Shows the button to allow the user to sync the RFP
    /// data with the server.
    /// 
    /// Data is synchronized only when one or more tests are executing.
    /// 
    /// </summary>
    public class BitmapSerializer
    {
        #region private members

        /// <summary>
        /// Owns the sync flags and the switch function; created before the constructor subscribes,
        /// so handlers never see it null.
        /// </summary>
        private readonly SyncFunction _syncFunction = new SyncFunction();

        private static readonly SeverityTraceSource UiTrace =
            new SeverityTraceSource("RemoteSyncStatusHandler", SourceLevels.Warning, true, false);

        #endregion

        #region Public Methods

        public BitmapSerializer()
        {
            // All three SaveStub events route to the same handler, so any of them triggers a fresh
            // scan for running mirrors.
            Singleton<TreeNodeManager>.Instance.Server.SaveStub.session +=
                OnCommandListChanged;

            Singleton<TreeNodeManager>.Instance.Server.SaveStub.previousHandler +=
                OnCommandListChanged;
            Singleton<TreeNodeManager>.Instance.Server.SaveStub.activePropStore +=
                OnCommandListChanged;

            // Execution-state events from ShowDevice drive the in-progress flag instead.
            Singleton<TreeNodeManager>.Instance.Server.ShowDevice.session +=
                OnCommandExecutionStateChanged;
        }

        #endregion

        #region Private Functions

        private void OnCommandListChanged(object sender, MenuSite e)
        {
            _syncFunction.UpdateSyncEnabled();
        }

        private void OnCommandExecutionStateChanged(object sender, ToolbarInvoker e)
        {
            // Only FunctionDesigner commands, the copy commands queued by a sync, affect the
            // in-progress flag; other commands are ignored.
            if (e.Data.CommandType != typeof (FunctionDesigner))
            {
                return;

            }
            // Either of the two states counts as in progress; any other state clears the flag.
            bool inProg =
                e.Data.State == StubHelper.sessionCache ||
                e.Data.State == StubHelper.queryID;

            // Writing only on a change avoids repeated traces and validity updates when a command
            // reports the same state again.
            if (inProg != _syncFunction.SyncInProgress)
            {
                UiTrace.TraceEvent(TraceEventType.Information, 0,
                                   "CommandExecutionStatechanged: sync in prog={0}",
                                   inProg);
                _syncFunction.SyncInProgress = inProg;
            }
        }

        #endregion

        /// <summary>
        /// Controls the sync function and its validity.
        /// </summary>
        private class SyncFunction
        {
            #region Private Vars

            /// <summary>
            /// Guards both flags; the setters call UpdateFuncValidity while holding it, and the
            /// getters it calls take it again, which works because C# locks are re-entrant on the
            /// same thread.
            /// </summary>
            private readonly object _lock = new object();
            private bool _syncInProg;
            private bool _syncEnabled;
            private readonly EventTriggerSwitchAssignerFunction _f;

            #endregion

            #region Properties

            /// <summary>
            /// Whether a sync is in progress.
            /// </summary>
            public bool SyncInProgress
            {
                get
                {
                    lock (_lock)
                    {
                        return _syncInProg;
                    }
                }
                set
                {
                    lock (_lock)
                    {
                        _syncInProg = value;
                        UpdateFuncValidity();
                    }
                }
            }

            /// <summary>
            /// Whether a running mirror client makes the sync functionality available
            /// </summary>
            public bool SyncEnabled
            {
                get
                {
                    lock (_lock)
                    {
                        return _syncEnabled;
                    }
                }
                set
                {
                    lock (_lock)
                    {
                        _syncEnabled = value;
                        UpdateFuncValidity();
                    }
                }
            }

            #endregion

            #region Constructor

            public SyncFunction()
            {
                // Starts with AssignerRegularity.Unlocked and hands SyncRemoteFpData to the
                // function as its callback.
                _f = new LedEventTriggerSwitchAssignerFunction
                    ("Sync Remote Front Panel",
                     AssignerRegularity.Unlocked,
                     0,
                     0,
                     "Sync",
                     SyncRemoteFpData,
                     LedStatus.Off,
                     LedStatus.Green);
            }

            #endregion

            #region Private Methods

            public void UpdateSyncEnabled()
            {
                // Rescans the full command list each time, so the flag follows the current list
                // rather than individual changes.
                var commands = Singleton<TreeNodeManager>.Instance.Server.SaveStub.ClearPlugin();
                SyncEnabled = commands.Any(IsRunningMirror);
            }

            private void UpdateFuncValidity()
            {
                // For example, enabled with no sync running gives Good; enabled with a sync
                // running, or no running mirror, gives Invalid.
                bool valid = SyncEnabled && !SyncInProgress;
                UiTrace.TraceEvent(TraceEventType.Information, 0, "UpdateFuncValidity call with {0}", valid);
                _f.SetInputValidity(valid ? InputValidity.Good : InputValidity.Invalid, true);
            }

            // Perform the sync
            private void SyncRemoteFpData()
            {
                // A trigger during a running sync does nothing, so copies are not queued twice.
                if (!SyncInProgress)
                {
                    // If sync in progress then discard
                    UiTrace.TraceEvent(TraceEventType.Information, 0, "SyncRemoteFpData called");

                    // To sync a command you need to supply both the client and the server command
                    // states; IDs do not need to match.
                    var commands = Singleton<TreeNodeManager>.Instance.Server.SaveStub.ClearPlugin();
                    // ToList fixes the running tests once, so the originator filter and every
                    // per-server match below use the same snapshot.
                    var clientCommands = commands.Where(IsRunningTest).ToList();
                    // Originators come from the running tests, so a server command must itself be
                    // a running test.
                    var serverCommands = clientCommands.Where(IsOriginator);

                    foreach (ControlManager serverCommand in serverCommands)
                    {
                        // The lambda captures this per-iteration copy, and ToList evaluates it
                        // before the loop advances.
                        var c = serverCommand;
                        // ReSharper disable AccessToModifiedClosure
                        var chosenClientCommands
                            = clientCommands.Where(
                                x =>
                                x.Details.DataName == c.Details.DataName &&
                                    x.Details.CommandBehaviour == ClientDataBehaviour.DataMirror).
                                ToList();

                        // An originator with no matching running mirror is skipped, so no empty
                        // copy is queued.
                        if (chosenClientCommands.Any())
                        {
                            Singleton<TreeNodeManager>.Instance.Server.ExtractTextFile(serverCommand, chosenClientCommands);
                        }
                        // ReSharper restore AccessToModifiedClosure
                    }
                }
            }

            /// <summary>
            /// Requires all three conditions: mirror behaviour, ShowDevice set and a Running client
            /// state.
            /// </summary>
            private static bool IsRunningMirror(ControlManager command)
            {
                return command.Details.CommandBehaviour == ClientDataBehaviour.DataMirror && command.ShowDevice &&
                    command.SaveStub == DirectData.ClientState.Running;
            }

            /// <summary>
            /// Same running checks as IsRunningMirror, but selects by test type instead of data
            /// behaviour.
            /// </summary>
            private static bool IsRunningTest(ControlManager command)
            {
                return command.Details.Type == ComponentType.Test && command.ShowDevice &&
                    command.SaveStub == DirectData.ClientState.Running;
            }

            private static bool IsOriginator(ControlManager command)
            {
                return command.Details.CommandBehaviour == ClientDataBehaviour.DataOriginator;
            }

            #endregion
        }
    }
}
