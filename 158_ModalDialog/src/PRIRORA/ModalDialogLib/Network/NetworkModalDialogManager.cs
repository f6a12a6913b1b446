using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkUtils;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.UtilsLib;

namespace PRIRORA.ModalDialogLib.Network {
    /// <summary>
    /// Client side of the relay: sends local dialogs and responses out, and shows remote dialogs
    /// that pass the display filters.
    /// </summary>
    public class NetworkModalDialogManager : ModalDialogManager, IModalDialogServiceCallback {
        /// <summary>
        /// Construtor
        /// </summary>
        public NetworkModalDialogManager(IModalDialogDisplay[] displays, NetworkTypes.ComponentType compType) : base(displays) {
            // Component type and network group are fixed here; the IP address is refreshed on each
            // connection state change.
            IdentData = new ClientIdentification(compType, NetworkDatabaseLib.NetworkGroupManager.Instance.GetNetworkGroup());
            // All sends go through this queue, so server calls run one at a time, in order, and
            // off the caller's thread.
            _sendQueue = new PcActionQueue(compType + " Modal Dialog Manager Send Requests", s_trace, ThreadPriority.Normal);
            _networkClient = new NetworkClient(this, ConnectionUtilities.MyAudioServerType());
            _networkClient.ManagedClient.ConnectionStateHasChanged += OnClientConnectionStateChanged;
        }

        /// <summary>
        /// Returns dialogs from the 'net
        /// </summary>
        /// <param name="dialogListData"></param>
        void IModalDialogServiceCallback.ReturnDialogs(DialogListData dialogListData) {
            try {
                ThreadManager.AddAndSetDebugName("NetworkModalDialogManager.ReturnDialogs");
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "ReturnDialogs called with {0}", dialogListData.ToString());
                // We may get a loop back from the network, just ignore it in that case
                if (dialogListData.SourceId != IdentData.ClientGuid) {
                    HandleRemoteDialogs(dialogListData);
                }
            } catch (Exception e) {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"ReturnDialogs: Encountered exception: {e}");
            } finally {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Returns dialog results from remote dialog generator
        /// </summary>
        void IModalDialogServiceCallback.ReturnResponse(DialogResponseData responseData) {
            try {
                ThreadManager.AddAndSetDebugName("NetworkModalDialogManager.ReturnResponse");
                // The relay sends every response to all clients, including the one that answered.
                HandleLocalDialogResponse(responseData);
            } catch (Exception e) {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"ReturnResponse: Encountered exception: {e}");
            } finally {
                ThreadManager.ClearDebugName();
            }
        }

        #region Private Methods
        /// <summary>
        /// Post update about dialogs
        /// </summary>
        private void SendDialogsToServer() {
            // The dialog list is captured now. The sequence number is taken when the task runs, so
            // numbers follow queue order.
            var dialogs = GetAllLocalDialogData();
            // Marshal call onto the send queue
            _sendQueue.EnqueueTask(() => InternalSendDialogsToServer(new DialogListData(IdentData.ClientGuid, _dialogsSeqNo++, dialogs)));
        }
      
        /// <summary>
        /// Dialog listed updated. Send update info Modal Dialog server, which will deliver
        /// it to all other clients.
        /// </summary>
        /// <param name="dialogListData"></param>
        private void InternalSendDialogsToServer(DialogListData dialogListData) {
            // The ManagedClient lock serialises sends with the subscribe in
            // OnClientConnectionStateChanged; ClientLock guards the proxy call.
            lock (_networkClient.ManagedClient) {
                if (_networkClient.ManagedClient.Connected()) {
                    try {
                        lock (_networkClient.ManagedClient.ClientLock) {
                            _networkClient.ManagedClient.Client.UpdateDialogs(IdentData, dialogListData);
                        }
                    } catch (Exception e) {
                        // A failed send is dropped; the next full update or reconnect sends the
                        // complete list again.
                        s_trace.TraceEvent(TraceEventType.Information, 0, "SendDialogsToServer encountered WCF exception {0}", e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Post dialog response to all other clients.
        /// </summary>
        /// <param name="responseData"></param>
        private void InternalSendDialogResponseToServer(DialogResponseData responseData)
        {
            lock (_networkClient.ManagedClient) {
                if (_networkClient.ManagedClient.Connected()) {
                    try {
                        lock (_networkClient.ManagedClient.ClientLock) {
                            _networkClient.ManagedClient.Client.DialogResponse(IdentData, responseData);
                        }
                    } catch (Exception e) {
                        s_trace.TraceEvent(TraceEventType.Information, 0, "SendDialogResponseToServer encountered WCF exception {0}", e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Handle remote dialogs and update the display cache with those. Then update the display interface.
        /// </summary>
        /// <param name="dialogListData"></param>
        private void HandleRemoteDialogs(DialogListData dialogListData) {
            lock (Lock) {
                _lastDialogListDataSeqNo = dialogListData.SeqNo;
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "HandleRemoteDialogs with seq no {0}", dialogListData.SeqNo);
                // Each message carries the whole list, so the cache is replaced rather than
                // merged.
                _displayRemoteDialogList.Clear();
                _displayRemoteDialogList.AddRange(FilterForDisplay(dialogListData));
                UpdateDisplay();
            }
        }

        /// <summary>
        /// For a dialog list, filter out those that should not to be added to the local display cache
        /// </summary>
        /// <param name="dialogListData"></param>
        /// <returns></returns>
        private List<DialogData> FilterForDisplay(DialogListData dialogListData) {
            // A dialog is kept only if it is not our own and passes the group, machine, target
            // list and component checks together.
            var l = new List<DialogData>();
            foreach (var dialogData in dialogListData.Dialogs) {
                if (dialogData.SourceId == IdentData.ClientGuid) {
                    continue;   // Source client should not display this dialog
                }
                if (dialogData.DialogDisplayScope == NetworkDisplayScope.LocalNetworkGroup &&
                    !string.Equals(dialogData.CreationNetworkGroupName, IdentData.NetworkGroupName)) {
                    continue;
                }
                if (dialogData.DialogDisplayScope == NetworkDisplayScope.LocalMachine &&
                    !string.Equals(dialogData.CreationIpAddress, IdentData.IpAddr)) {
                    continue;
                }
                if (dialogData.DialogDisplayScope == NetworkDisplayScope.IpAddressSpecific &&
                    !dialogData.IpAddressList.Contains(IdentData.IpAddr)) {
                    continue;
                }
                if (!dialogData.IsTargetedToComponent(IdentData.CompType)) {
                    continue;
                }
                l.Add(dialogData);
            }
            return l;
        }

        /// <summary>
        /// Handle client connection state change. When a connection is established, 
        /// send any dialog it had registered before connection was established. When the link is
        /// cleared, clear the list of dialogs we have received from other clients.
        /// </summary>
        private void OnClientConnectionStateChanged(object connection,
            ConnectionStateChangedEventArgs e) {
            var wasConnected = false;
            lock (_networkClient.ManagedClient) {
                try {
                    // Refreshed before subscribing because the MachineOnly, target list and
                    // OK-button checks compare against this address.
                    IdentData.UpdateIpAddr(Singleton<NetworkUtils.HostNetworkInfo>.Instance.GetMainIpAddress());
                    if (_networkClient.ManagedClient.Connected()) {
                        lock (_networkClient.ManagedClient.ClientLock) {
                            _networkClient.ManagedClient.Client.Subscribe(IdentData);
                        }
                        wasConnected = true;
                    } else {
                        // While disconnected, applying an empty list clears all remote dialogs
                        // from the display.
                        HandleRemoteDialogs(new DialogListData(Guid.Empty, 0, new List<DialogData>()));
                        // Remove remote dialogs
                    }
                } catch (Exception ex) {
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                        "OnClientConnectionStateChanged: Exception {0}", ex);
                }
            }
            // The send happens outside the ManagedClient lock and under Lock, matching the locking
            // used by Update.
            if (wasConnected) {
                lock (Lock) {
                    SendDialogsToServer();  // Send: (1) our current dialogs, or (2) empty list to clear other dialogs
                }
            }
        }
        #endregion

        /// <summary>
        /// Do the "standard" stuff plus post our new data to the network.
        /// </summary>
        protected override void Update() {
            UpdateDisplay();
            // Any local change resends the full local list, as UpdateDialogs on the relay expects.
            SendDialogsToServer();
        }

        /// <summary>
        /// Create the display data, taking into account network options. If we sent it, always get OK button
        /// </summary>
        protected override DisplayData CreateDisplayData(DialogData dialogData) {
            // Buttons are hidden only on machines other than the creator, and only for group or
            // all-group button scope. For example, the creator sees OK while another machine in
            // the group does not.
            var hideOkButton = !string.Equals(IdentData.IpAddr, dialogData.CreationIpAddress) &&
                (dialogData.ButtonDisplayScope == NetworkDisplayScope.LocalNetworkGroup ||
                dialogData.ButtonDisplayScope == NetworkDisplayScope.SystemWide);
            return new DisplayData(dialogData) { HideButtons = hideOkButton };
        }

        /// <summary>
        /// The the current dialog to display. If there are local dialogs, get that dialog. Otherwise
        /// get the remote dialogs. On a given machine, you'll have one or the other but not both.
        /// </summary>
        protected override DialogData GetCurrentDialogToDisplay() {
            DialogData dialog = null;
            // Local dialogs always take precedence over remote ones.
            dialog = GetHighestPriorityDialog(GetAllLocalDialogData());
            if (dialog == null) {
                dialog = GetHighestPriorityDialog(_displayRemoteDialogList);
            }
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "GetCurrentDialogToDisplay returns dialog {0}",
                dialog == null ? "NONE" : dialog.ToString());
            return dialog;
        }

        /// <summary>
        /// Handle the response locally, otherwise post it to the network.
        /// </summary>
        protected override void DisplayOnResponseCallback(object sender, DialogResponseDataEventArgs data) {
            s_trace.TraceEvent(TraceEventType.Information, 0, "DisplayOnResponseCallback with type {0} from {1}",
                data.ResponseData.Type, data.ResponseData.DialogId);
            // Responses not handled locally are queued to the relay for the client that owns the
            // dialog.
            if (!HandleLocalDialogResponse(data.ResponseData)) {
                _sendQueue.EnqueueTask(() => InternalSendDialogResponseToServer(data.ResponseData));
            }
        }

        /// <summary>
        /// Show state to console
        /// </summary>
        public override void ShowConfig() {
            _networkClient.ManagedClient.Show("MDM Network Client: ");
            Console.WriteLine();
            lock (Lock) {
                Console.WriteLine("{0} Local dialogs:", LocalDialogs.Count);
                foreach (var dr in LocalDialogs) {
                    Console.WriteLine("LOCAL: {0} {1}", dr.Item1, dr.Item2);
                }
                Console.WriteLine("{0} Remote dialogs:", _displayRemoteDialogList.Count);
                foreach (var dd in _displayRemoteDialogList) {
                    Console.WriteLine("REMOTE: {0}", dd);
                }
                Console.WriteLine("Last tx sequence number={0}, last rx sequence number={1}",
                    _dialogsSeqNo - 1, _lastDialogListDataSeqNo);
            }
        }

        private int _dialogsSeqNo = 0;
        private int _lastDialogListDataSeqNo;
        private readonly List<DialogData> _displayRemoteDialogList = new List<DialogData>();
        private readonly NetworkClient _networkClient;
        private readonly PcActionQueue _sendQueue;
    }
}
