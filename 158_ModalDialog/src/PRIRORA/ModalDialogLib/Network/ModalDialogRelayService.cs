using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ModalDialogLib.Network {
    /// <summary>
    /// This class implements the RMI interface for the ModalDialogRelayService
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ModalDialogRelayService : KeepAliveService, IModalDialogRelayService {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ModalDialogRelay", SourceLevels.Error);

        /// <summary>
        /// Registers the client under its ClientGuid, then pushes the full dialog list to every
        /// client, so a new subscriber sees dialogs posted before it joined.
        /// </summary>
        void IModalDialogRelayService.Subscribe(ClientIdentification client) {
            try {
                ThreadManager.AddAndSetDebugName("ModalDialogRelayService.Subscribe");
                s_trace.TraceEvent(TraceEventType.Information, 0, "Subscribe() from " + client);
                lock (_lock) {
                    var clientConn = new ClientConnection(client) { Context = OperationContext.Current };
                    // Faulted and Closing handlers are attached to each stored connection's channel.
                    if (!_ClientDictionary.ContainsKey(clientConn.Id.ClientGuid)) {
                        _ClientDictionary[clientConn.Id.ClientGuid] = clientConn;
                        clientConn.Channel.Faulted += ChannelOnFaulted;
                        clientConn.Channel.Closing += ChannelOnClosing;
                    } else {
                        // Client already exists in dictionary, update OperationContext
                        if (_ClientDictionary[clientConn.Id.ClientGuid].Context != OperationContext.Current) {
                            // A resubscribe replaces the entry, so later callbacks go through the
                            // newest session's context.
                            _ClientDictionary[clientConn.Id.ClientGuid] = clientConn;
                            clientConn.Channel.Faulted += ChannelOnFaulted;
                            clientConn.Channel.Closing += ChannelOnClosing;
                            s_trace.TraceEvent(TraceEventType.Warning, 0,
                                "Subscribe: client '{0}' already added, updating Context", clientConn);
                        }
                    }
                    // Runs while holding _lock; ReturnDialogsToClients takes _lock again, which
                    // Monitor allows on the same thread.
                    ReturnDialogsToClients(_sourceId, FindDialogsNotFromClient());
                }
            } catch (Exception e) {
                // Failures are only traced; the caller gets no error back.
                s_trace.TraceEvent(TraceEventType.Error, 0, "Subscribe threw Exception: {0}", e);
            } finally {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Handle WCF connection closing
        /// </summary>
        private void ChannelOnClosing(object sender, EventArgs eventArgs) {
            s_trace.TraceEvent(TraceEventType.Warning, 0, "ChannelOnClosing called");
            // Closing and Faulted can both fire for one channel; the second call finds no client
            // and does nothing.
            FindAndRemoveClientWithChannel(sender as IContextChannel);
        }

        /// <summary>
        /// Handle WCF connection faulted
        /// </summary>
        private void ChannelOnFaulted(object sender, EventArgs eventArgs) {
            s_trace.TraceEvent(TraceEventType.Warning, 0, "ChannelOnFaulted called");
            FindAndRemoveClientWithChannel(sender as IContextChannel);
        }

        /// <summary>
        /// For the specified IContextChannel, find the associated client and remove
        /// from the internal list of clients.
        /// </summary>
        private void FindAndRemoveClientWithChannel(IContextChannel sendingChannel) {
            lock (_lock) {
                // Matched by SessionId because the event gives only the channel, not the client
                // identity.
                var client = _ClientDictionary.Values.FirstOrDefault(cli => cli.Channel.SessionId == sendingChannel.SessionId);
                if (client != null) {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "FindAndRemoveClientWithChannel removing client {0}", client);
                    _ClientDictionary.Remove(client.Id.ClientGuid);
                    // Lock order here is _lock then _mapLock.
                    RemoveDialogsForConnection(client);
                }
            }
        }

        /// <summary>
        /// Handle an incoming Dialog update from a client. Update _dialogMap and return all
        /// to all clients other than the one that sent us the dialog
        /// </summary>
        void IModalDialogRelayService.UpdateDialogs(ClientIdentification client, DialogListData data) {
            try {
                ThreadManager.AddAndSetDebugName("ModalDialogueRelayService.UpdateDialogs");
                var returnDialogs = new List<DialogData>();
                s_trace.TraceEvent(TraceEventType.Information, 0, "UpdateDialogs: called from {0} with {1} dialogs", client.LocationStr(),
                    data.Dialogs.Count);
                lock (_mapLock) {
                    // Kept only for PrintInfo.
                    _lastDialogDataSeqNoReceived = data.SeqNo;
                    _dialogMap.RemoveAll(d => d.SourceId == data.SourceId);
                    _dialogMap.AddRange(data.Dialogs);
                    // Copies are taken under _mapLock so the broadcast outside it is unaffected by
                    // later updates.
                    _dialogMap.ForEach(dd => returnDialogs.Add(new DialogData(dd)));
                }
                // The broadcast also reaches the sender, which drops it by comparing SourceId.
                ReturnDialogsToClients(data.SourceId, returnDialogs);
            } catch (Exception e) {
                s_trace.TraceEvent(TraceEventType.Error, 0, "UpdateDialogs threw Exception {0}", e);
            } finally {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Handle an incoming DialogResponse from a client. Return this to all clients and the
        /// requester will pick it up if it is interested. Note that we don't know who is interested
        /// so we return this to ALL clients. ModalDialog will only return it to handlers that know
        /// about this dialog ID.
        /// </summary>
        void IModalDialogRelayService.DialogResponse(ClientIdentification client, DialogResponseData data) {
            try {
                ThreadManager.AddAndSetDebugName("ModalDialogRelayService.DialogResponse");
                s_trace.TraceEvent(TraceEventType.Information, 0, "DialogResponse: called from {0} with {1}",
                    client.LocationStr(), data);
                lock (_lock) {
                    // Takes a snapshot of the values so the loop does not enumerate the dictionary
                    // directly.
                    foreach (var toClient in _ClientDictionary.Values.ToList()) {
                        try {
                            s_trace.TraceEvent(TraceEventType.Information, 0,
                                "DialogResponse: About to send {0} response to client {1}", data, toClient.Id.LocationStr());
                            if (toClient.ChannelOpen) {
                                toClient.Context.GetCallbackChannel<IModalDialogServiceCallback>().ReturnResponse(data);
                            }
                        } catch (Exception e) {
                            s_trace.TraceEvent(TraceEventType.Error, 0,
                                "DialogResponse: Exception when returning response to client {0} : {1}",
                                toClient.Id.LocationStr(), e);
                        }
                    }
                }
            } catch (Exception e) {
                s_trace.TraceEvent(TraceEventType.Error, 0, "DialogResponse threw Exception {0}", e);
            } finally {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Dump state to console
        /// </summary>
        public void PrintInfo() {
            lock (_lock) {
                foreach (var v in _ClientDictionary) {
                    Console.WriteLine("Client ID {0} : {1}", v.Key, v.Value);
                }
            }
            lock (_mapLock) {
                foreach (var v in _dialogMap) {
                    Console.WriteLine("Dialog: {0}", v);
                }
            }
            Console.WriteLine("Last tx sequence number={0}, last rx sequence number={1}",
                _nextSeqNo - 1, _lastDialogDataSeqNoReceived);
        }

        /// <summary>
        /// Return dialogs to all clients on lock held from dialog received, and client
        /// removal
        /// </summary>
        private void ReturnDialogsToClients(Guid sourceId, List<DialogData> dialogsToSend) {
            // Every broadcast takes a new number; for example, after the first broadcast sends 0,
            // PrintInfo shows a last tx of 0.
            int seqNo = Interlocked.Increment(ref _nextSeqNo) - 1;
            s_trace.TraceEvent(TraceEventType.Information, 0, "ReturnDialogsToClients: returning dialogs with seq no {0}", seqNo);

            lock (_lock) {
                foreach (var client in _ClientDictionary.Values.ToList()) {
                    // A per-client try means one failing callback does not stop delivery to the
                    // rest.
                    try {
                        s_trace.TraceEvent(TraceEventType.Information, 0,
                            "ReturnDialogsToClients: About to return {0} dialogs to client {1}", dialogsToSend.Count(), client.Id.LocationStr());
                        if (client.ChannelOpen) {
                            // Each client gets its own DialogListData, but all of them share the
                            // same dialog list.
                            client.Context.GetCallbackChannel<IModalDialogServiceCallback>().ReturnDialogs(
                                new DialogListData(sourceId, seqNo, dialogsToSend));
                        }
                    } catch (Exception e) {
                        s_trace.TraceEvent(TraceEventType.Error, 0,
                            "ReturnDialogsToClients: Exception when returning data to client {0} : {1}",
                            client.Id.LocationStr(), e);
                    }
                }
            }
        }

        /// <summary>
        /// Remove dialogs that were registered over the network from a client.
        /// This happens when it is shutting down
        /// </summary>
        private void RemoveDialogsForConnection(ClientConnection channel) {
            var returnDialogs = new List<DialogData>();
            int count;
            lock (_mapLock) {
                count = _dialogMap.RemoveAll(dd => dd.SourceId == channel.Id.ClientGuid);
                _dialogMap.ForEach(dd => returnDialogs.Add(new DialogData(dd)));
            }
            s_trace.TraceEvent(TraceEventType.Information, 0, "RemoveDialogsForConnection: found {0} dialogs for {1}",
                count, channel);
            // Clients are only re-sent the list when the departing client actually had dialogs.
            if (count != 0) {
                ReturnDialogsToClients(_sourceId, returnDialogs);
            }
        }

        /// <summary>
        /// Get a list of dialogs that are not associated with a client. So if the client who sent
        /// the list of dialogs are shutting down, these will be removed.
        /// </summary>
        private List<DialogData> FindDialogsNotFromClient() {
            // Returns copies of every stored dialog, whatever its source.
            var returnDialogs = new List<DialogData>();
            lock (_mapLock) {
                _dialogMap.ForEach(dd => returnDialogs.Add(new DialogData(dd)));
            }
            return returnDialogs;
        }

        private readonly Dictionary<Guid, ClientConnection> _ClientDictionary = new Dictionary<Guid, ClientConnection>();
        /// <summary>
        /// _lock guards _ClientDictionary and _mapLock guards _dialogMap.
        /// </summary>
        private readonly object _lock = new object();
        private readonly List<DialogData> _dialogMap = new List<DialogData>();
        private readonly object _mapLock = new object();
        private int _nextSeqNo;
        private int _lastDialogDataSeqNoReceived;
        private readonly Guid _sourceId;
    }
}
