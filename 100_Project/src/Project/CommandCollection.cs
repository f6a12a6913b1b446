/*
 * Relays modal-dialog state between a local channel and remote client channels: it keeps a table
 * of channels keyed by id and one shared list of dialog records. The constructor subscribes to
 * connection events and registers for ModalDialogComms direct data, so client status changes add
 * or remove channels and purge a departed client's dialogs. Dialog data arriving on any channel
 * replaces that source's dialogs, and the merged list is sent to every channel under a rising
 * sequence number, while response data is forwarded to all channels as is. channelLock guards the
 * table, and dialogLock guards the dialog list and rxSeqNo.
 */
using System.Collections.Generic;
using System.Linq;

namespace Project
{
  public class CommandCollection
  {
    private static readonly PRIRORA.Severity.SeverityTraceSource 
      Log = new PRIRORA.Severity.SeverityTraceSource("ModalDialogRelay", System.Diagnostics.SourceLevels.Warning);
    /// <summary>
    /// Key for the channel that CloseConfig registers; AddChannel rejects a second registration
    /// under it, so only the first call takes effect.
    /// </summary>
    private const int                                         
      LocalChannelId = -1;

    private readonly Dictionary<int, MenuLayout>              
      channels = new Dictionary<int, MenuLayout>();

    private readonly PRIRORA.AssignerService.AssignerService      
      assignerService;

    private readonly object                                   
      channelLock = new object();

    private int                                               
      txSeqNo;

    private readonly List<PRIRORA.NetworkTypes.DirectData.DialogData> 
      dialogs = new List<PRIRORA.NetworkTypes.DirectData.DialogData>();

    private readonly object                                       
      dialogLock = new object();

    /// <summary>
    /// Source id used when this relay starts a broadcast itself, after a client connects or is
    /// purged, rather than passing on a received source's id.
    /// </summary>
    private readonly System.Guid                    
      localSourceId = System.Guid.Empty;
    /// <summary>
    /// Last SeqNo seen in UpdateDialogs; only FormatIcon reads it.
    /// </summary>
    private int                                     
      rxSeqNo = 0;

    public CommandCollection()
    {
      assignerService = PRIRORA.AssignerLib.Assigner.TheAssigner.Service;
      assignerService.handlerDisposed += OnConnectionChanged;
      assignerService.OpenRegistry(PRIRORA.NetworkTypes.DirectData.DirectDataType.ModalDialogComms, OnDirectData);
    }

    /// <summary>
    /// Holds channelLock because AddChannel does no locking of its own.
    /// </summary>
    public void CloseConfig(CommandList channel)
    {
      lock (channelLock)
      {
        AddChannel(channelId: LocalChannelId, 
                   channel: channel);
      }
    }

    /// <summary>
    /// A new channel is first sent the current list, though the broadcast goes to every channel;
    /// nothing is sent if the id was already registered.
    /// </summary>
    private void AddRemoteConnection(PRIRORA.NetworkTypes.ClientConnectionData client)
    {
      var connection = CreateChannel(client);
      if (connection != null)
      {
        Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AddRemoteModalDialogManagerConnection for {0}", client);
        SendDialogsToAllChannels(localSourceId, CopyDialogs());
      }
    }

    private void OnDirectData(int channelId, PRIRORA.NetworkTypes.DirectData.DirectDataEventArgs args)
    {
      // Incoming direct data for an id with no registered channel is dropped.
      var channel = GetChannel(channelId);
      if (channel != null)
      {
        channel.UnregisterProcess(args);
      }
    }

    private void OnConnectionChanged(object sender, PRIRORA.NetworkTypes.ConnectionEventArgs args)
    {
      try
      {
        lock (channelLock)
        {
          var clientConnection = args.Connection as PRIRORA.NetworkTypes.ClientConnectionData;
          // Synchronizer and Recognizer endpoints never get a channel here.
          if (clientConnection.EndpointType == PRIRORA.NetworkTypes.ComponentType.Synchronizer ||
              clientConnection.EndpointType == PRIRORA.NetworkTypes.ComponentType.Recognizer)
          {
            return;
          }
          Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AssignerServiceOnConnectionChanged with client {0}", clientConnection);
          switch (clientConnection.ClientStatus)
          {
            case PRIRORA.NetworkTypes.ClientConnectionStatus.Failed:
              AddRemoteConnection(clientConnection);
              break;
            case PRIRORA.NetworkTypes.ClientConnectionStatus.Suspended:
            case PRIRORA.NetworkTypes.ClientConnectionStatus.Disconnected:
            case PRIRORA.NetworkTypes.ClientConnectionStatus.Signout:
              RemoveRemoteConnection(clientConnection);
              break;
          }
        }
      }
      catch (System.Exception ex)
      {
        Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AssignerServiceOnConnectionChanged exception {0}", ex);
      }
    }

    private void RemoveRemoteConnection(PRIRORA.NetworkTypes.ClientConnectionData client)
    {
      // Dialogs are purged below even when no channel was registered for this client.
      var channel = GetChannel(client.InstanceId);
      if (channel != null)
      {
        channel.CleanTextFile = ConditionStream.childHandler;
        RemoveChannel(client.InstanceId);
      }
      RemoveDialogsOfClient(client);
    }

    private void RemoveDialogsOfClient(PRIRORA.NetworkTypes.ClientConnectionData client)
    {
      int changed;

      var scope = new ClientDialogScope
      {
        client = client,
        copies = new List<PRIRORA.NetworkTypes.DirectData.DialogData>()
      };

      lock (dialogLock)
      {
        // A dialog is matched by component type and creation MAC address, not by channel id.
        // Copies of the remaining list are taken under the same lock, so the broadcast matches the
        // state after removal.
        changed = dialogs.RemoveAll(scope.IsFromClient);
        dialogs.ForEach(scope.AddCopy);
      }

      // Nothing is sent if no dialog was removed. The send happens after dialogLock is released,
      // so that lock is never held while channelLock is taken.
      if (changed != 0)
      {
        SendDialogsToAllChannels(localSourceId, scope.copies);
      }
    }

    private bool RemoveChannel(int channelId)
    {
      lock (channelLock)
      {
        // Disposes before removal; returns false when the id was absent.
        if (channels.ContainsKey(channelId))
        {
          channels[channelId].Dispose();
        }
        return channels.Remove(channelId);
      }
    }

    private MenuLayout GetChannel(int channelId)
    {
      lock (channelLock)
      {
        return channels.ContainsKey(channelId) ? channels[channelId] : null;
      }
    }

    private void SendDialogsToAllChannels(System.Guid sourceId, IEnumerable<PRIRORA.NetworkTypes.DirectData.DialogData> dialogsToSend)
    {
      // The increment is atomic, so concurrent sends each get a distinct number. The
      // first send uses 0.
      var seqNo = System.Threading.Interlocked.Increment(ref txSeqNo) - 1;

      Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "SendDialogsToAllMdmChannels: sending dialogs with seq no {0}", seqNo);
      lock (channelLock)
      {
        // Iterates a snapshot, so a reentrant change to the dictionary on this thread during a
        // send can't break the enumeration. Each channel has its own try block, so one failing
        // channel doesn't stop the others.
        foreach (var menuLayout in channels.Values.ToList())
        {
          var channel = menuLayout;
          try
          {
            Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
              "SendDialogsToAllMdmChannels: About to send {0} dialogs to client {1}", dialogsToSend.Count(), channel);

            channel.FindDockingPane(new PRIRORA.NetworkTypes.DirectData.DialogDataEventArgs(dialogsToSend, sourceId, seqNo));
          }
          catch (System.Exception ex)
          {
            Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SendDialogsToAllMdmChannels: Exception when sending data to client {0} : {1}", channel, ex);
          }
        }
      }
    }

    private IEnumerable<PRIRORA.NetworkTypes.DirectData.DialogData> CopyDialogs()
    {
      var scope = new DialogCopyScope
      {
        copies = new List<PRIRORA.NetworkTypes.DirectData.DialogData>()
      };

      lock (dialogLock)
      {
        dialogs.ForEach(scope.AddCopy);
      }
      return scope.copies;
    }

    /// <summary>
    /// Returns null when the instance id is already registered, and the new PaneQueue is then left
    /// unused.
    /// </summary>
    private MenuLayout CreateChannel(PRIRORA.NetworkTypes.ClientConnectionData client)
    {
      var channel = new PaneQueue(assignerService, PRIRORA.NetworkTypes.DirectData.DirectDataType.ModalDialogComms, client.InstanceId, "Modal Dialogue Comms " + 
        client.EndpointMachineName + "|" + client.EndpointType);
      var added = AddChannel(channelId: client.InstanceId, 
                             channel: channel);

      return added ? channel : null;
    }

    /// <summary>
    /// Callers in this class hold channelLock. On a duplicate id the handler is not attached, so no
    /// channel gets subscribed twice.
    /// </summary>
    private bool AddChannel(int channelId, MenuLayout channel)
    {
      if (channels.ContainsKey(channelId))
      {
        Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AddChannel: Error, channel with ID {0} already exists", channelId);
        return false;
      }

      channel.idInstance += OnChannelDataReceive;
      channels.Add(channelId, channel);
      return true;
    }

    private void OnChannelDataReceive(object sender, System.EventArgs args)
    {
      // Both checks run independently, and argument types that match neither are ignored.
      if (args is PRIRORA.NetworkTypes.DirectData.DialogDataEventArgs)
      {
        var diagEvent = args as PRIRORA.NetworkTypes.DirectData.DialogDataEventArgs;
        Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ChannelOnDataReceive with DialogDataEventArgs: {0}", diagEvent);
        UpdateDialogs(diagEvent);
      }
      if (args is PRIRORA.NetworkTypes.DirectData.DialogResponseDataEventArgs)
      {
        var responseEvent = args as PRIRORA.NetworkTypes.DirectData.DialogResponseDataEventArgs;
        Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ChannelOnDataReceive with DialogResponseDataEventArgs: {0}", responseEvent);
        UpdateResponses(responseEvent);
      }
    }

    private void UpdateResponses(PRIRORA.NetworkTypes.DirectData.DialogResponseDataEventArgs response)
    {
      lock (channelLock)
      {
        // Every channel in the table gets the response, including the one it came from.
        foreach (var menuLayout in channels.Values.ToList())
        {
          var channel = menuLayout;
          try
          {
            Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
              "UpdateResponses: About to send {0} response to client {1}", response, channel);

            channel.FindDockingPane(response);
          }
          catch (System.Exception ex)
          {
            Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UpdateResponses: Exception when sending data to client {0} : {1}", channel, ex);
          }
        }
      }
    }

    /// <summary>
    /// Example: the list holds A1 and A2 from source A and B1 from B, and A sends [A3]; A's entries
    /// are removed and A3 added, giving B1, A3, which is sent with A's SourceId. An empty dialog
    /// list from A just clears A's entries.
    /// </summary>
    private void UpdateDialogs(PRIRORA.NetworkTypes.DirectData.DialogDataEventArgs received)
    {
      var scope = new SourceDialogScope
      {
        received = received,
        copies = new List<PRIRORA.NetworkTypes.DirectData.DialogData>()
      };

      lock (dialogLock)
      {
        rxSeqNo = scope.received.SeqNo;

        dialogs.RemoveAll(scope.IsFromSource);
        if (scope.received.Dialogs.Any())
        {
          dialogs.AddRange(scope.received.Dialogs);
        }

        dialogs.ForEach(scope.AddCopy);
      }

      SendDialogsToAllChannels(scope.received.SourceId, scope.copies);
    }

    public void FormatIcon()
    {
      lock (channelLock)
      {
        foreach (var item in channels)
        {
          System.Console.WriteLine("Chan ID {0} : {1}", item.Key, item.Value);
        }
      }

      lock (dialogLock)
      {
        foreach (var dialog in dialogs)
        {
          System.Console.WriteLine("Dialog: {0}", dialog);
        }

        // txSeqNo - 1 is the last number handed out: after three sends it prints 2, and before any
        // send it prints -1. The channel table and the dialog list are read under separate locks,
        // so the two parts may not reflect one instant.
        System.Console.WriteLine("Last tx sequence number={0}, last rx sequence number={1}", txSeqNo - 1, rxSeqNo);
      }
    }

    /// <summary>
    /// Carries the client for the RemoveAll predicate and collects a new DialogData built from each
    /// surviving entry.
    /// </summary>
    private sealed class ClientDialogScope
    {
      public List<PRIRORA.NetworkTypes.DirectData.DialogData>              
        copies;
      public PRIRORA.NetworkTypes.ClientConnectionData              
        client;

      public bool IsFromClient(PRIRORA.NetworkTypes.DirectData.DialogData dialog)
      {
        return dialog.Component == this.client.EndpointType && 
               dialog.CreationMacAddress == this.client.EndpointMacAddress;
      }

      public void AddCopy(PRIRORA.NetworkTypes.DirectData.DialogData dialog)
      {
        this.copies.Add(new PRIRORA.NetworkTypes.DirectData.DialogData(dialog));
      }
    }

    /// <summary>
    /// Collects a new DialogData built from each entry, so callers can send the list outside
    /// dialogLock.
    /// </summary>
    private sealed class DialogCopyScope
    {
      public List<PRIRORA.NetworkTypes.DirectData.DialogData> 
        copies;

      public void AddCopy(PRIRORA.NetworkTypes.DirectData.DialogData dialog)
      {
        this.copies.Add(new PRIRORA.NetworkTypes.DirectData.DialogData(dialog));
      }
    }

    private sealed class SourceDialogScope
    {
      public List<PRIRORA.NetworkTypes.DirectData.DialogData> 
        copies;
      public PRIRORA.NetworkTypes.DirectData.DialogDataEventArgs    
        received;

      /// <summary>
      /// Matches every stored dialog whose SourceId equals the received batch's SourceId.
      /// </summary>
      public bool IsFromSource(PRIRORA.NetworkTypes.DirectData.DialogData dialog)
      {
        return dialog.SourceId == received.SourceId;
      }

      public void AddCopy(PRIRORA.NetworkTypes.DirectData.DialogData dialog)
      {
        this.copies.Add(new PRIRORA.NetworkTypes.DirectData.DialogData(dialog));
      }
    }
  }
}
