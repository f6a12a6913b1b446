/*
 * Relays modal dialog lists between channels keyed by integer ID: one local channel under -1 and
 * one remote channel per deployed client, keyed by its InstanceId. Connection events from the
 * assigner service add or remove remote channels. When a channel reports a dialog list, that
 * source's entries in the shared list are replaced and the full list is rebroadcast to every
 * channel. Dialog responses are forwarded to every channel unchanged. Two locks guard the channel
 * dictionary and the dialog list. Where both are held, channelLock is taken first. Dialog
 * snapshots are copied under dialogLock and sent afterwards. StubCollection registers a diagnostic
 * command that prints this state.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerService;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.Severity;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace Project
{
    public class PathManager 
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ModalDialogRelay", System.Diagnostics.SourceLevels.Warning, true, false);
        private const int LocalChannelId = -1;

        /// <summary>
        /// Subscribes to connection changes and to ModalDialog direct data on the shared assigner
        /// service. Remote channels therefore appear only through later connection events.
        /// </summary>
        public PathManager()
        {
            assignerService = PRIRORA.AssignerLib.Assigner.TheAssigner.Service;

            assignerService.timerHandle += OnConnectionChanged;
            assignerService.ViewLine(DirectDataType.ModalDialog, OnDirectDataReceived);
        }

        /// <summary>
        /// AddChannel takes no lock itself, so this caller takes channelLock around it.
        /// </summary>
        public void ShowDevice(MemoryManager memoryManager)
        {
            lock (channelLock)
            {
                AddChannel(LocalChannelId, memoryManager);
            }
        }

        /// <summary>
        /// Runs inside OnConnectionChanged's channelLock, which the nested calls re-enter. The
        /// current dialog list is pushed to all channels only when a new channel was actually
        /// added, so a duplicate InstanceId triggers no broadcast.
        /// </summary>
        private void AddRemoteConnection(ClientConnectionData client)
        {
            AssistantEditor assistantEditor = CreateChannel(client);
            if (assistantEditor != null)
            {
                trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "AddRemoteModalDialogManagerConnection for {0}",
                    client
                );
                
                SendDialogsToAllChannels(relayId, CopyDialogs());
            }
        }

        /// <summary>
        /// Routes incoming direct data to the channel registered under the given ID. Data for an
        /// unknown ID is dropped.
        /// </summary>
        private void OnDirectDataReceived(int channelId, DirectDataEventArgs args)
        {
            AssistantEditor assistantEditor = GetChannel(channelId);
            if (assistantEditor != null)
            {
                assistantEditor.QuoteStub(args);
            }
        }

        /// <summary>
        /// Viewer and Plugin endpoints are ignored. Deployed adds a channel. Disconnected,
        /// Redeployed and Connected all remove one, and any other status does nothing. Any
        /// exception raised while handling the event is logged and swallowed, so it never
        /// propagates back to the service that raised it.
        /// </summary>
        private void OnConnectionChanged(object sender, ConnectionEventArgs args)
        {
            try
            {
                ClientConnectionData client;
                lock (channelLock)
                {
                    client = (args.Connection as ClientConnectionData);
                    if (client.EndpointType == ComponentType.Viewer || client.EndpointType == ComponentType.Plugin)
                    {
                        return;
                    }
                    trace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "AssignerServiceOnConnectionChanged with client {0}",
                        client
                    );

                    switch (client.ClientStatus)
                    {
                        case ClientConnectionStatus.Deployed:
                            AddRemoteConnection(client);
                            break;
                        case ClientConnectionStatus.Disconnected:
                        case ClientConnectionStatus.Redeployed:
                        case ClientConnectionStatus.Connected:
                            RemoveRemoteConnection(client);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "AssignerServiceOnConnectionChanged exception {0}",
                    ex
                );
            }
        }

        /// <summary>
        /// ClearPlugin is set before RemoveChannel disposes the channel. The client's dialogs are
        /// removed even when no channel exists for its InstanceId.
        /// </summary>
        private void RemoveRemoteConnection(ClientConnectionData client)
        {
            AssistantEditor assistantEditor = GetChannel(client.InstanceId);
            if (assistantEditor != null)
            {
                assistantEditor.ClearPlugin = AspectSerializer.queryID;
                RemoveChannel(client.InstanceId);
            }

            RemoveDialogsOfClient(client);
        }

        /// <summary>
        /// Removes dialogs whose creating component and MAC address match the client, and snapshots
        /// the remaining ones under the same lock. The broadcast happens after the lock is
        /// released, and only if something was removed. Example: three dialogs, one from this
        /// client, means one is removed and the other two are sent.
        /// </summary>
        private void RemoveDialogsOfClient(ClientConnectionData client)
        {
            int value;
            List<DialogData> list = new List<DialogData>();
            lock (dialogLock)
            {
                value = dialogs.RemoveAll(
                    (DialogData dialog) => dialog.Component == client.EndpointType && dialog.CreationMacAddress == client.EndpointMacAddress
                );
                dialogs.ForEach(delegate(DialogData dialog)
                {
                    list.Add(new DialogData(dialog));
                });
            }
            
            if (value != 0)
            {
                SendDialogsToAllChannels(relayId, list);
            }
        }

        /// <summary>
        /// Disposes the channel before dropping it from the dictionary. Returns false when the ID
        /// was not registered.
        /// </summary>
        private bool RemoveChannel(int channelId)
        {
            bool result;
            lock (channelLock)
            {
                if (channels.ContainsKey(channelId))
                {
                    channels[channelId].Dispose();
                }
                result = channels.Remove(channelId);
            }
            return result;
        }

        /// <summary>
        /// Returns null for an unknown ID; callers check for that rather than catching an
        /// exception.
        /// </summary>
        private AssistantEditor GetChannel(int channelId)
        {
            AssistantEditor result;
            lock (channelLock)
            {
                result = (channels.ContainsKey(channelId) ? channels[channelId] : null);
            }
            return result;
        }

        private void SendDialogsToAllChannels(Guid sourceId, IEnumerable<DialogData> dialogsToSend)
        {
            // The increment is atomic, so concurrent senders each get a distinct number. The
            // first send carries 0.
            int value = Interlocked.Increment(ref txSequenceNumber) - 1;
            
            trace.TraceEvent(
                TraceEventType.Information,
                0,
                "SendDialogsToAllMdmChannels: sending dialogs with seq no {0}",
                value
            );

            // The loop runs over a ToList copy rather than the dictionary itself. Each send has
            // its own try/catch, so one failing channel does not stop delivery to the rest. Every
            // channel, including the one the data came from, receives the list.
            lock (channelLock)
            {
                foreach (AssistantEditor assistantEditor in channels.Values.ToList<AssistantEditor>())
                {
                    try
                    {
                        trace.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "SendDialogsToAllMdmChannels: About to send {0} dialogs to client {1}",
                            dialogsToSend.Count<DialogData>(),
                            assistantEditor
                        );

                        assistantEditor.SortVector(new DialogDataEventArgs(dialogsToSend, sourceId, value));
                    }
                    catch (Exception ex)
                    {
                        trace.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "SendDialogsToAllMdmChannels: Exception when sending data to client {0} : {1}",
                            assistantEditor,
                            ex
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Copies each entry through the DialogData copy constructor while holding dialogLock. The
        /// returned list is separate from the shared one and can be sent after the lock is
        /// released.
        /// </summary>
        private IEnumerable<DialogData> CopyDialogs()
        {
            List<DialogData> list = new List<DialogData>();
            lock (dialogLock)
            {
                dialogs.ForEach(delegate(DialogData dialog)
                {
                    list.Add(new DialogData(dialog));
                });
            }
            return list;
        }

        /// <summary>
        /// Wraps the client's InstanceId in a new ConnectionStack named from the endpoint's machine
        /// name and type. Returns null when a channel with that ID already exists.
        /// </summary>
        private AssistantEditor CreateChannel(ClientConnectionData client)
        {
            ConnectionStack connectionStack = new ConnectionStack(assignerService, DirectDataType.ModalDialog, client.InstanceId, "Modal Dialogue Comms " + client.EndpointMachineName + "|" + client.EndpointType);
            bool flag = this.AddChannel(client.InstanceId, connectionStack);
            if (!flag)
            {
                return null;
            }
            return connectionStack;
        }

        /// <summary>
        /// Callers must already hold channelLock. The data handler is attached before the channel
        /// becomes visible in the dictionary. A duplicate ID is logged and rejected without
        /// replacing the existing channel.
        /// </summary>
        private bool AddChannel(int channelId, AssistantEditor channel)
        {
            if (channels.ContainsKey(channelId))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "AddChannel: Error, channel with ID {0} already exists", channelId);
                return false;
            }
            channel.sessionCache += OnChannelDataReceive;
            channels.Add(channelId, channel);
            return true;
        }

        /// <summary>
        /// Two independent type checks: dialog lists go to UpdateDialogs, responses go to
        /// UpdateResponses, and any other EventArgs type is ignored.
        /// </summary>
        private void OnChannelDataReceive(object sender, EventArgs args)
        {
            DialogDataEventArgs dialogDataEventArgs = args as DialogDataEventArgs;
            if (dialogDataEventArgs != null)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "ChannelOnDataReceive with DialogDataEventArgs: {0}",dialogDataEventArgs);
                this.UpdateDialogs(dialogDataEventArgs);
            }
            DialogResponseDataEventArgs dialogResponseDataEventArgs = args as DialogResponseDataEventArgs;
            if (dialogResponseDataEventArgs != null)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "ChannelOnDataReceive with DialogResponseDataEventArgs: {0}",dialogResponseDataEventArgs);
                this.UpdateResponses(dialogResponseDataEventArgs);
            }
        }

        /// <summary>
        /// Forwards the response object unchanged to every channel, using the same
        /// snapshot-and-isolate loop as SendDialogsToAllChannels.
        /// </summary>
        private void UpdateResponses(DialogResponseDataEventArgs response)
        {
            lock (channelLock)
            {
                foreach (AssistantEditor assistantEditor in channels.Values.ToList<AssistantEditor>())
                {
                    try
                    {
                        trace.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "UpdateResponses: About to send {0} response to client {1}",
                            response,
                            assistantEditor);

                        assistantEditor.SortVector(response);
                    }
                    catch (Exception ex)
                    {
                        trace.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "UpdateResponses: Exception when sending data to client {0} : {1}",
                            assistantEditor,
                            ex
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Each source owns its dialog entries: everything previously held for received.SourceId is
        /// replaced by the new list, and an empty list clears that source. Example: holding A1, A2
        /// from A and B1 from B, receiving [A3] from A leaves B1, A3. The snapshot is rebroadcast
        /// under the sender's SourceId after dialogLock is released.
        /// </summary>
        private void UpdateDialogs(DialogDataEventArgs received)
        {
            List<DialogData> list = new List<DialogData>();

            void CopyDialog(DialogData dialog)
            {
                list.Add(new DialogData(dialog));
            }

            lock (this.dialogLock)
            {
                this.rxSequenceNumber = received.SeqNo;
                this.dialogs.RemoveAll(dialog => dialog.SourceId == received.SourceId);

                if (received.Dialogs.Any<DialogData>())
                {
                    this.dialogs.AddRange(received.Dialogs);
                }

                this.dialogs.ForEach(CopyDialog);
            }

            this.SendDialogsToAllChannels(received.SourceId, list);
        }
        
        /// <summary>
        /// Prints channels, dialogs and sequence numbers to the console for diagnostics. The two
        /// locks are taken one after the other, not nested.
        /// </summary>
        public void ReduceAssembly()
        {
            lock (channelLock)
            {
                foreach (KeyValuePair<int, AssistantEditor> keyValuePair in channels)
                {
                    Console.WriteLine("Chan ID {0} : {1}", keyValuePair.Key, keyValuePair.Value);
                }
            }
            
            lock (dialogLock)
            {
                foreach (DialogData md in dialogs)
                {
                    Console.WriteLine("Dialog: {0}", md);
                }
            }

            // txSequenceNumber counts the sends made, so subtracting 1 gives the last number sent;
            // it shows -1 before any send.
            Console.WriteLine("Last tx sequence number={0}, last rx sequence number={1}",
                txSequenceNumber - 1, rxSequenceNumber);
        }

        /// <summary>
        /// Incremented once per broadcast through Interlocked; a broadcast's number is the value
        /// before its increment.
        /// </summary>
        private int txSequenceNumber;
        /// <summary>
        /// Last SeqNo seen in a received dialog list; it is only recorded and printed.
        /// </summary>
        private int rxSequenceNumber;

        private readonly PRIRORA.AssignerService.AssignerService assignerService;
        /// <summary>
        /// Channel ID to channel: -1 for the local channel, a client InstanceId for each remote
        /// one. Guarded by channelLock.
        /// </summary>
        private readonly Dictionary<int, AssistantEditor> channels = new Dictionary<int, AssistantEditor>();
        private readonly object channelLock = new object();
        
        /// <summary>
        /// Dialogs merged from all sources, guarded by dialogLock. It is only handed out as copies.
        /// </summary>
        private readonly List<DialogData> dialogs = new List<DialogData>();
        private readonly object dialogLock = new object();
        private readonly Guid relayId;
    }

    /// <summary>
    /// Registers the diagnostic command on construction, so creating one instance is enough to
    /// expose it.
    /// </summary>
    public class StubCollection
    {
        private readonly PathManager relay;
        
        public StubCollection(PathManager relay)
        {
            this.relay = relay;
            this.RegisterCommands();
        }

        private void RegisterCommands()
        {
            // Adds a "MODAL" group with a "SHOWMDR" entry that runs ShowRelayState.
            PRIRORA.UtilsLib.Singleton<DatabaseScope>.Instance.AddSolution("MODAL", "Modal dialog diagnostic").SelectIcon(new ToolbarOptions("SHOWMDR", "Show current state of modal dialog relay", ShowRelayState));
        }

        private void ShowRelayState()
        {
            this.relay.ReduceAssembly();
        }
    }
}
