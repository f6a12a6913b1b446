/*
 * Acts as a single-instance WCF relay. Clients call Subscribe to register a callback context,
 * UpdateDialogs to publish the full set of dialogs for a source, and DialogResponse to report an
 * answer. The relay pushes the merged dialog list, or the response, back to every registered
 * client whose DeployIcon flag is set. Because InstanceContextMode.Single makes one object serve
 * all calls concurrently, the client table and the dialog list each have their own lock. When both
 * are needed, _clientLock is taken before _dialogLock, and _dialogLock is released before any
 * broadcast takes _clientLock, which keeps the two from deadlocking. Clients are dropped when
 * their channel faults or closes, and their dialogs are removed and the rest rebroadcast.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;

namespace PRIRORA.ModalDialogLib
{
    /// <summary>
    /// Implements a WCF service for atad applications to send modal dialogs to.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ModalDialogRelayService : KeepAliveService, IModalDialogRelayService
    {
        static readonly SeverityTraceSource Tracer = new SeverityTraceSource("ModalDialogRelay", SourceLevels.Error, true, false);

        /// <summary>
        /// Keyed by ClientGuid, so there is one entry per client; a reconnect with a new context
        /// replaces the entry rather than adding another.
        /// </summary>
        private readonly Dictionary<Guid, MenuItemSerializerServerLayout> _clients = new Dictionary<Guid, MenuItemSerializerServerLayout>();
        private readonly object _clientLock = new object();

        /// <summary>
        /// Dialogs from all sources in one list, each tagged with a SourceId; broadcasts send
        /// copies of these objects, never the objects themselves.
        /// </summary>
        private readonly List<DialogData> _dialogs = new List<DialogData>();
        private readonly object _dialogLock = new object();

        /// <summary>
        /// Next sequence number to stamp on a broadcast; it starts at 0, and ReturnDialogsToClients
        /// sends the value from before the increment.
        /// </summary>
        private int _responseSequenceNumber;
        /// <summary>
        /// SeqNo of the last list received through UpdateDialogs, read only by the ChangePath
        /// printout.
        /// </summary>
        private int _lastDialogsSequenceNumber;

        /// <summary>
        /// Source id placed on broadcasts the relay starts itself, on subscribe and after removing
        /// a client.
        /// </summary>
        private readonly Guid _thisGuid = Guid.Empty;

        void IModalDialogRelayService.Subscribe(ClientIdentification id)
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "Subscribe() from " + id);

            MenuItemSerializerServerLayout msc;
            lock (_clientLock)
            {
                // A new wrapper is built on every call, but it is stored only if the client is new
                // or its OperationContext has changed.
                msc = new MenuItemSerializerServerLayout(id) {Context = OperationContext.Current};
                if (!_clients.ContainsKey(msc.Id.ClientGuid))
                {
                    _clients[msc.Id.ClientGuid] = msc;
                    // Handlers are attached on first registration and again for a replacement
                    // context, and later faults are matched through the stored client's
                    // session id.
                    msc.SearchPartition.Faulted += ChannelOnFaulted;
                    msc.SearchPartition.Closing += ChannelOnClosing;
                }
                else
                {
                    // A repeated Subscribe with the same context stores nothing, but it still
                    // triggers the broadcast below.
                    if(_clients[msc.Id.ClientGuid].Context != OperationContext.Current)  // Updating client in case restarted
                    {
                        _clients[msc.Id.ClientGuid] = msc;
                        msc.SearchPartition.Faulted += ChannelOnFaulted;
                        msc.SearchPartition.Closing += ChannelOnClosing;
                        Tracer.TraceEvent(TraceEventType.Warning, 0, "AddClientConnection, client '{0}' already added, updating Context", msc);
                    }
                }

                // Sends the full current list to every client, so a newcomer receives the existing
                // dialogs. ReturnDialogsToClients takes _clientLock again, which the reentrant
                // lock allows on this thread.
                ReturnDialogsToClients(_thisGuid, CollectDialogsForClients());
            }
        }

        private void ChannelOnClosing(object s, EventArgs e)
        {
            Tracer.TraceEvent(TraceEventType.Warning, 0, "ChannelOnClosing called");
            FindAndRemoveClientWithChannel(s as IContextChannel);
        }

        private void ChannelOnFaulted(object s, EventArgs e)
        {
            Tracer.TraceEvent(TraceEventType.Warning, 0, "ChannelOnFaulted called");
            FindAndRemoveClientWithChannel(s as IContextChannel);
        }

        private void FindAndRemoveClientWithChannel(IContextChannel cc)
        {
            lock (_clientLock)
            {
                // Matches a channel to its client by SessionId. If the stored entry has since been
                // replaced by one with a different session, nothing matches and nothing is
                // removed.
                var client = _clients.Values.FirstOrDefault(r => r.SearchPartition.SessionId == cc.SessionId);
                if (client != null)
                {
                    Tracer.TraceEvent(TraceEventType.Warning, 0, "FindAndRemoveClientWithChannel removing client {0}", client);
                    _clients.Remove(client.Id.ClientGuid);
                    // Called with _clientLock held; RemoveDialogsForClient then takes _dialogLock,
                    // which follows the client-then-dialog order.
                    RemoveDialogsForClient(client);
                }
            }
        }

        void IModalDialogRelayService.UpdateDialogs(ClientIdentification id, DialogListData dl)
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateDialogs: called from {0} with {1} dialogs", id.LocationStr(), dl.Dialogs.Count);

            var resp = new List<DialogData>();

            lock (_dialogLock)   // Update our local list of dialogs
            {
                _lastDialogsSequenceNumber = dl.SeqNo;
                // Replacing by SourceId makes each call authoritative for that source. An empty
                // list clears all of its dialogs, and a source that had two dialogs and now sends
                // one ends with just that one.
                _dialogs.RemoveAll(d => d.SourceId == dl.SourceId);
                if (dl.Dialogs.Any())
                    _dialogs.AddRange(dl.Dialogs);
                // Copies are taken inside the lock so the broadcast, which runs outside it, works
                // on a stable snapshot.
                _dialogs.ForEach(d => resp.Add(new DialogData(d)));
            }

            // The publisher's SourceId goes out as the source, and the publisher also receives the
            // list if it is registered with DeployIcon set.
            ReturnDialogsToClients(dl.SourceId, resp);
        }

        void IModalDialogRelayService.DialogResponse(ClientIdentification id, DialogResponseData dr)
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "DialogResponse: called from {0} with {1}", id.LocationStr(), dr);

            lock (_clientLock)
            {
                // ToList iterates over a copy, so a removal made on this thread while the loop
                // runs, which the reentrant lock would allow, cannot break the enumeration.
                foreach (var c in _clients.Values.ToList())
                {
                    var client = c;

                    try
                    {
                        Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateResponses: About to send {0} response to client {1}", dr, client.Id.LocationStr());
                        // Clients with DeployIcon false are skipped; every other client gets the
                        // response, the sender included.
                        if (client.DeployIcon)
                            client.Context.GetCallbackChannel<IModalDialogServiceCallback>().ReturnResponse(dr);
                    }
                    catch (Exception e)
                    {
                        // A failing client is only traced, so the remaining clients still get the
                        // response; it stays registered until its channel faults or closes.
                        Tracer.TraceEvent(TraceEventType.Error, 0, "UpdateResponses: Exception when sending data to client {0} : {1}", client, e);
                    }
                }
            }
        }

        public void ChangePath()
        {
            lock (_clientLock)
            {
                foreach (var c in _clients)
                {
                    Console.WriteLine("Client ID {0} : {1}", c.Key, c.Value);
                }
            }

            lock (_dialogLock)
            {
                foreach (var d in _dialogs)
                {
                    Console.WriteLine("Dialog: {0}", d);
                }
            }

            // _responseSequenceNumber holds the next number, so one less is the last number sent:
            // after three broadcasts it prints 2, and before any it prints -1.
            Console.WriteLine("Last tx sequence number={0}, last rx sequence number={1}", _responseSequenceNumber - 1, _lastDialogsSequenceNumber);
        }

        private void RemoveDialogsForClient(MenuItemSerializerServerLayout client)
        {
            int num;
            var resp = new List<DialogData>();
            lock (_dialogLock)   // Update our local list of dialogs
            {
                // Drops every dialog whose SourceId equals this client's ClientGuid.
                num = _dialogs.RemoveAll(x => x.SourceId == client.Id.ClientGuid);
                _dialogs.ForEach(d => resp.Add(new DialogData(d)));
            }

            Tracer.TraceEvent(TraceEventType.Information, 0, "RemoveDialogsForConnection: found {0} dialogs for {1}", num, client);

            // Nothing is broadcast when the client had no dialogs, since the list the other
            // clients hold would not change.
            if (num != 0)
                ReturnDialogsToClients(_thisGuid, resp);
        }

        private void ReturnDialogsToClients(Guid source, List<DialogData> dialogs)
        {
            // This runs before _clientLock is taken, and some callers hold no lock, so the
            // counter is incremented atomically.
            var toReturn = Interlocked.Increment(ref _responseSequenceNumber) - 1;
            Tracer.TraceEvent(TraceEventType.Information, 0, "ReturnDialogsToClients: returning dialogs with seq no {0}", toReturn);

            lock (_clientLock)
            {
                foreach (var c in _clients.Values.ToList())
                {
                    var client = c;

                    try
                    {
                        Tracer.TraceEvent(TraceEventType.Information, 0, "ReturnDialogsToClients: About to return {0} dialogs to client {1}",dialogs.Count(), client.Id.LocationStr());
                        // Every client in one broadcast receives the same dialogs list, source and
                        // sequence number.
                        if (client.DeployIcon)
                            client.Context.GetCallbackChannel<IModalDialogServiceCallback>().ReturnDialogs(new DialogListData(source, toReturn, dialogs));
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceEvent(TraceEventType.Error, 0, "ReturnDialogsToClients: Exception when returning data to client {0} : {1}", client.Id.LocationStr(), e);
                    }
                }
            }
        }

        private List<DialogData> CollectDialogsForClients()
        {
            var resp = new List<DialogData>();
            lock (_dialogLock)
            {
                // Returns copies made under _dialogLock; Subscribe calls this while already
                // holding _clientLock, which is the permitted lock order.
                _dialogs.ForEach(d => resp.Add(new DialogData(d)));
            }

            return resp;
        }
    }
}
