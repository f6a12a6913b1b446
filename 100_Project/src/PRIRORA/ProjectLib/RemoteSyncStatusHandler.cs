/*
 * Keeps one sync switch per remote front-panel slot and drives each switch's legends and input
 * validity from two server events. A tag-name change makes every slot look up its remote client by
 * tag and relabel itself. A ClientCopy command that is pending or executing marks every slot as
 * syncing until it leaves those states. Validity is recomputed whenever a slot's connected or
 * syncing flag changes, and the callback each slot gives its assigner function copies the local
 * front panel to that slot's remote panel unless a copy is running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.ProjectLib
{
  /// <summary>
  /// The basic idea is that a remote sync status action needs to detect when there
  /// is a remote sync required and affect the local front panel receivers assigners accordingly
  /// </summary>
  public class RemoteSyncStatusHandler
  {
    private class RemotePanelSync
    {
      public bool SyncInProgress
      {
        get
        {
          // Monitor locks are re-entrant, so UpdateFuncValidity can read this getter while a
          // setter on the same thread already holds mLock.
          lock (mLock)
          {
            return mSyncInProgress;
          }
        }
        set
        {
          lock (mLock)
          {
            mSyncInProgress = value;
            UpdateFuncValidity();
          }
        }
      }

      private bool RemoteConnected
      {
        get
        {
          lock (mLock)
          {
            return mRemoteConnected;
          }
        }
        set
        {
          lock (mLock)
          {
            mRemoteConnected = value;
            UpdateFuncValidity();
          }
        }
      }

      private string FirstLegend => LegendPrefix + mIndex;

      public RemotePanelSync(int i)
      {
        mIndex = i;
        mAssignerFunction = new EventTriggerSwitchAssignerFunction( "Sync Remote Front Panel", AssignerRegularity.PerConsole, 0,
                                                                    i, new string[]{ FirstLegend, NoRemoteLegend }, SyncRemoteFpData);

        // For slot 2 the tag is "RemoteFrontPanel2" and the first legend is "Syn2".
        mRemoteTagName = "RemoteFrontPanel" + i;
      }

      private const string LocalFrontPanelTag = "LocalFrontPanel1";
      private const string LegendPrefix = "Syn";
      private const string NoRemoteLegend = "Remote Sync";

      private bool mSyncInProgress;
      private bool mRemoteConnected;
      private readonly object mLock = new object();
      private readonly string mRemoteTagName;
      private readonly int mIndex;
      private readonly EventTriggerSwitchAssignerFunction mAssignerFunction;

      public void UpdateRemoteClient()
      {
        var remoteClient = Singleton<Project>.Instance.Server.Clients.GetClientByTag(mRemoteTagName);
        // The second legend becomes "Sync " plus the connected machine's name, or NoRemoteLegend
        // when no client carries this slot's tag.
        if (remoteClient != null)
        {
          mAssignerFunction.ReplaceLegends( new string[]{ FirstLegend, "Sync "+ remoteClient.Details.MachineName}, false);  // no need to force a notification, the assigner will be notified via the UI sync handler
          RemoteConnected = true;
        }
        else
        {
          mAssignerFunction.ReplaceLegends( new string[]{ FirstLegend, NoRemoteLegend}, false);
          RemoteConnected = false;
        }
      }

      private void UpdateFuncValidity()
      {
        // The input is set invalid exactly when a remote is connected and no copy is running; a
        // disconnected slot or one mid-copy is set valid.
        bool syncRequired = RemoteConnected && !SyncInProgress;
        Trace.TraceEvent( TraceEventType.Information, 0,
                          "UpdateFuncValidity call with {0} for {1}", syncRequired, mRemoteTagName);
        mAssignerFunction.SetInputValidity(syncRequired ? InputValidity.InputInvalid : InputValidity.InputValid, true);
      }

      private void SyncRemoteFpData()
      {
        // Prevents starting a second copy while a ClientCopy command is pending or executing.
        if ( SyncInProgress)
          return;

        Trace.TraceEvent( TraceEventType.Information, 0,
                          "SyncRemoteFpData called for {0}", mRemoteTagName);

        // Only FrontPanel clients are searched; the copy happens only when both the
        // LocalFrontPanel1 client and this slot's remote client are found, otherwise nothing is
        // done.
        var allRemoteConnectedClients = Singleton<Project>.Instance.Server.Clients.GetClients().Where(c => c.Details.Type == ComponentType.FrontPanel).ToList();
        var localFpClient = allRemoteConnectedClients.FirstOrDefault(c => c.Details.TagName == LocalFrontPanelTag);
        var remoteFpClient = allRemoteConnectedClients.FirstOrDefault(IsRemoteClient);
        if (localFpClient != null && remoteFpClient != null)
        {
          Singleton<Project>.Instance.Server.CopyClients( localFpClient, remoteFpClient);
        }
      }

      private bool IsRemoteClient(ProxyClient proxy)
      {
        return proxy.Details.TagName == mRemoteTagName;
      }
    }

    private readonly List<RemotePanelSync> mRemotePanelSyncs = new List<RemotePanelSync>();

    private static readonly SeverityTraceSource Trace = new SeverityTraceSource("RemoteSyncStatusHandler", SourceLevels.Warning);

    public RemoteSyncStatusHandler()
    {
      // Slots run from 1 up to and including Server.MaxRemoteClientIndex.
      for (int i = 1; i <= Server.MaxRemoteClientIndex; i++)
      {
        mRemotePanelSyncs.Add(new RemotePanelSync( i));
      }
      // The Project singleton's server must already exist, since both handlers are attached to it
      // here.
      Singleton<Project>.Instance.Server.Clients.ProxyClientTagNameChanged += OnClientsChanged;
      Singleton<Project>.Instance.Server.Feedback.CommandExecutionStatechanged += OnCommandExecutionStateChanged;
    }

    private void OnClientsChanged(object s, EventArgs changesEventArgs)
    {
      mRemotePanelSyncs.ForEach(sync => sync.UpdateRemoteClient());
    }

    private void OnCommandExecutionStateChanged(object s, ServerCommandDataEventArgs ev)
    {
      if (ev.Data.CmdType == CommandType.ClientCopy)
      {
        // Example: Pending sets every slot to syncing, a later Executing matches and changes
        // nothing, and any other state clears all slots.
        var ongoing = ev.Data.State == CommandState.CommandExecuting || ev.Data.State == CommandState.CommandPending;
        bool syncing = mRemotePanelSyncs.Any( sync => sync.SyncInProgress);
        // Flags are rewritten only when they disagree with the command state, which avoids
        // repeated validity updates on every event.
        if (ongoing != syncing)
        {
          Trace.TraceEvent( TraceEventType.Information, 0,
                            "CommandExecutionStatechanged: sync in prog={0}", ongoing);
          mRemotePanelSyncs.ForEach(cl => cl.SyncInProgress = ongoing);
        }
      }
    }
  }
}
