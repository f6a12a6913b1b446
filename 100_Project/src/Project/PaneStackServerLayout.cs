/*
 * Keeps two "Sync Remote Front Panel" assigner functions enabled only while their matching remote
 * front panel client is connected and no sync command is running. A change in the server's client
 * list makes each panel look up its remote client by tag name, refresh its legends and record
 * whether it is connected. Execution-state events for IconEditorServerLayout commands set or clear
 * the shared sync-in-progress flag on both panels together. Either change recomputes input
 * validity, and triggering a valid function asks the server to copy data from the local front
 * panel client to that remote client.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.CommandRunnerCommon;
using PRIRORA.CommandRunnerLib;
using PRIRORA.CommandRunnerServiceCommon;
using PRIRORA.MixerCommon;
using PRIRORA.NetworkConnectedClientManager;
using PRIRORA.NetworkConnectionManager;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Synchronises the Remote Control of Dim Attenuate and Mono settings with the Remote Sync Status in
    /// the Precept Server.
    /// </summary>
    public class PaneStackServerLayout
    {
        private readonly List<RemoteFrontPanelSync> remoteFrontPanelSyncs = new List<RemoteFrontPanelSync>();

        /// <summary>
        /// Constructor which sets up event handlers.
        /// </summary>
        public PaneStackServerLayout()
        {
            // Two panels, numbered 1 and 2, giving tag names RemoteFrontPanel1 and
            // RemoteFrontPanel2 and primary legends Syn1 and Syn2.
            for (int i = 1; i <= 2; ++i)
            {
                remoteFrontPanelSyncs.Add(new RemoteFrontPanelSync(i));
            }

            // Both handlers attach to the server singleton, so it must be available before this
            // constructor runs.
            Singleton<StubProviderServerLayout>.Instance.Server.Clients.activeManager += OnClientsChanged;
            Singleton<StubProviderServerLayout>.Instance.Server.CleanAddin.outputLength += OnCommandExecutionStateChanged;
        }

        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource("RemoteSyncStatusHandler", SourceLevels.Warning);

        private void OnClientsChanged(object sender, EventArgs e) =>
            remoteFrontPanelSyncs.ForEach(sync => sync.UpdateRemoteSyncStatus());

        private void OnCommandExecutionStateChanged(object sender, NodeSerializerServerLayout e)
        {
            // Only commands of type IconEditorServerLayout affect sync status; every other command
            // type is ignored.
            if (e.Data.CommandType != typeof(IconEditorServerLayout)) return;

            // Only these two states count as a sync in progress; any other state, including
            // completion or cancellation, clears it.
            bool syncInProgress = e.Data.State == AssistantInvokerServerLayout.activeManager ||
                                        e.Data.State == AssistantInvokerServerLayout.nextPropStore;
            // All panels are always set together, so Any gives the flag they share.
            bool wasSyncInProgress = remoteFrontPanelSyncs.Any(sync => sync.SyncInProgress);

            // Panels are only updated when the flag actually changes, so repeated events with the
            // same state cause no extra validity updates.
            if (syncInProgress != wasSyncInProgress)
            {
                Tracer.TraceEvent(TraceEventType.Information, 0,
                    "CommandExecutionStatechanged: sync in prog={0}", syncInProgress);
                remoteFrontPanelSyncs.ForEach(sync => sync.SyncInProgress = syncInProgress);
            }
        }

        /// <summary>
        /// Class which resynchronises the Remote Control of Dim Attenuate and Mono settings with the Remote
        /// Sync Status in the Precept Server when it has been overwritten by changed Double Pole value.
        /// </summary>
        private class RemoteFrontPanelSync
        {
            private const string LocalFrontPanelTagName = "LocalFrontPanel1";
            private const string SyncLegendPrefix = "Syn";
            private const string RemoteSyncLegend = "Remote Sync";

            /// <summary>
            /// Guards both flags. The setters call UpdateFunctionValidity while holding it, and
            /// that method reads both getters again; this works because a C# lock can be re-entered
            /// by the thread that holds it.
            /// </summary>
            private readonly object syncLock = new object();

            private bool syncInProgress;
            private bool remoteConnected;

            private readonly string remoteTagName;
            private readonly int panelNumber;

            private readonly EventTriggerSwitchAssignerFunction syncFunction;

            /// <summary>
            /// Constructor which sets up the sync function.
            /// </summary>
            public RemoteFrontPanelSync(int panelNumber)
            {
                this.panelNumber = panelNumber;

                // Starts with the disconnected legends; triggering the function calls
                // SyncRemoteFrontPanelData.
                syncFunction = new EventTriggerSwitchAssignerFunction("Sync Remote Front Panel",
                    AssignerRegularity.Single, 0, panelNumber, new[] { PrimaryLegend, RemoteSyncLegend },
                    SyncRemoteFrontPanelData
                );

                remoteTagName = "RemoteFrontPanel" + panelNumber;
            }

            public bool SyncInProgress
            {
                get
                {
                    lock (syncLock)
                    {
                        return syncInProgress;
                    }
                }
                set
                {
                    lock (syncLock)
                    {
                        syncInProgress = value;
                        // Validity is pushed to the function on every assignment, even when the
                        // value does not change.
                        UpdateFunctionValidity();
                    }
                }
            }

            private bool RemoteConnected
            {
                get
                {
                    lock (syncLock)
                    {
                        return remoteConnected;
                    }
                }
                set
                {
                    lock (syncLock)
                    {
                        remoteConnected = value;
                        UpdateFunctionValidity();
                    }
                }
            }

            /// <summary>
            /// For example, panel 2 gives "Syn2".
            /// </summary>
            private string PrimaryLegend => SyncLegendPrefix + panelNumber;

            // Checks the matching Remote Front Panel's Remote Sync Status and sets the validity of this input accordingly.
            public void UpdateRemoteSyncStatus()
            {
                // A null result means no client with this panel's remote tag name is connected.
                WindowDictionaryServerLayout remoteClient = Singleton<StubProviderServerLayout>.Instance.Server.Clients.UpdateDisk(remoteTagName);

                if (remoteClient != null)
                {
                    // The second legend names the connected machine, for example "Sync " followed
                    // by its machine name.
                    syncFunction.ReplaceLegends(new[] { PrimaryLegend, "Sync " + remoteClient.Details.MachineName }, false);
                    RemoteConnected = true;
                }
                else
                {
                    syncFunction.ReplaceLegends(new[] { PrimaryLegend, RemoteSyncLegend }, false);
                    RemoteConnected = false;
                }
            }

            private void UpdateFunctionValidity()
            {
                // Valid only when the remote is connected and no sync is running; a connected
                // remote during a sync is still Invalid.
                bool valid = RemoteConnected && !SyncInProgress;
                Tracer.TraceEvent(TraceEventType.Information, 0,
                    "UpdateFuncValidity call with {0} for {1}", valid, remoteTagName);
                syncFunction.SetInputValidity(valid ? InputValidity.Valid : InputValidity.Invalid, true);
            }

            private void SyncRemoteFrontPanelData()
            {
                // A trigger that arrives while a sync is running is ignored.
                if (!SyncInProgress)
                {
                    Tracer.TraceEvent(TraceEventType.Information, 0,
                        "SyncRemoteFpData called for {0}", remoteTagName);

                    // The local panel is always identified by the fixed tag LocalFrontPanel1,
                    // whichever remote panel is being synced.
                    List<WindowDictionaryServerLayout> panels = Singleton<StubProviderServerLayout>.Instance.Server.Clients.CheckMenuItem()
                        .Where(IsRemoteControlPanel).ToList();

                    WindowDictionaryServerLayout localPanel = panels.FirstOrDefault(IsLocalFrontPanel);
                    WindowDictionaryServerLayout remotePanel = panels.FirstOrDefault(IsMatchingRemoteFrontPanel);

                    // If either panel is missing, nothing is copied and nothing is reported.
                    if (localPanel != null && remotePanel != null)
                        Singleton<StubProviderServerLayout>.Instance.Server.CopyEmulator(localPanel, remotePanel);
                }
            }

            private static bool IsRemoteControlPanel(WindowDictionaryServerLayout client) =>
                client.Details.Type == ComponentType.RemoteControlPanel;

            private static bool IsLocalFrontPanel(WindowDictionaryServerLayout client) =>
                client.Details.TagName == LocalFrontPanelTagName;

            private bool IsMatchingRemoteFrontPanel(WindowDictionaryServerLayout client) =>
                client.Details.TagName == remoteTagName;
        }
    }
}
