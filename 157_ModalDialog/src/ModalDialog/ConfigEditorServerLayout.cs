namespace PRIRORA.ModalDialogLib
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.NetworkConnectedClientManagerLib;
    using PRIRORA.NetworkConnectionManagerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Client side of the network modal dialog manager.
    /// 1 .Local dialogs are shown with CheckMenuItem, updated with NavigateDialog and hidden with CopyEmulator;
    ///     every change sends the full local dialog list to the server with a running sequence number.
    /// 2 .The server broadcasts the dialog lists of other clients through ReturnDialogs, which are filtered by
    ///     display scope, MAC address and front panel target before they are displayed here.
    /// 3 .Responses come back through ReturnResponse; a response to a local dialog calls its handler and hides it.
    ///     Responses from the local display to dialogs of other clients are sent on to the server.
    /// 4 .The dialog with the highest type, then the newest one, is handed to the manager for display.
    /// </summary>
    public class ConfigEditorServerLayout : IModalDialogServiceCallback
    {
        /// <summary>Interface to the manager system.</summary>
        private readonly VectorManagerServerLayout activeManager;

        /// <summary>Is the client the front panel emulator, which displays front panel only dialogs.</summary>
        private readonly bool isFrontPanel;

        readonly object syncRoot = new object();

        /// <summary>Sequence number for the next dialog list sent to the server.</summary>
        int txSequenceNumber;

        /// <summary>Sequence number of the last dialog list received from the server.</summary>
        int rxSequenceNumber;

        /// <summary>Local dialogs together with their response handlers.</summary>
        readonly List<Tuple<DialogData, TextFileDictionaryServerLayout>> localDialogs = new List<Tuple<DialogData, TextFileDictionaryServerLayout>>();

        /// <summary>Dialogs of other clients that should be displayed here.</summary>
        readonly List<DialogData> remoteDialogs = new List<DialogData>();

        /// <summary>Main connection channel for service methods to server.</summary>
        private readonly ViewTypeServerLayout serviceClient;

        /// <summary>Used to queue calls to the server.</summary>
        private readonly Utils.TeltanexListServerLayout sendQueue;

        /// <summary>Last dialog to be displayed in modal state.</summary>
        private DialogData currentDialog;

        /// <summary>Client identification as recognized by this server library - mostly the client ID item, in fact.</summary>
        private readonly ClientIdentification clientId;

        // Diagnostics
        readonly static SeverityTraceSource trace = new SeverityTraceSource("ModalDialogManager", SourceLevels.Warning, true, false);

        // Look up GUID and mark as ready to close with response data
        private bool HandleDialogResponse(DialogResponseData response)
        {
            try
            {
                lock (syncRoot)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "HandleDialogResponse with response data: {0}", response);
                    var dialog_response_data_guid = response.DialogId;

                    var dialog_and_response = FindLocalDialog(dialog_response_data_guid);
                    // A false result tells DisplayOnResponseCallback that the dialog is not local,
                    // so the response is passed on to the server instead.
                    if (dialog_and_response == null)
                        return false;

                    // Do local callback
                    dialog_and_response.Item2?.Invoke(response);

                    // Hiding after the handler runs takes the dialog off the local list and
                    // resends the list, so other clients stop showing it; the handler runs inside
                    // syncRoot, and the lock is re-entrant, so CopyEmulator can take it again
                    // here.
                    CopyEmulator(dialog_response_data_guid);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // All failures, including ones thrown by the response handler, are reported as
                // "not handled", which also makes the caller forward the response to the server.
                trace.TraceEvent(TraceEventType.Error, 0, "HandleDialogResponse: Exception {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Constructor with specified manager (may be null) and component type of this client.
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="componentType"></param>
        public ConfigEditorServerLayout(VectorManagerServerLayout manager, ComponentType componentType)
        {
            // A new client GUID on every construction means the server sees each instance as a
            // separate client; the MAC address is used for the Local and MacAddressSpecific scope
            // filters.
            clientId = new ClientIdentification(componentType, Singleton<HostNetworkInfo>.Instance.GetMainMacAddress(), Guid.NewGuid());

            activeManager = manager;
            // With a null manager nothing is displayed; dialogs are still tracked and exchanged
            // with the server.
            if (manager != null)
                manager.timerInstance += DisplayOnResponseCallback;

            // Only the front panel emulator keeps remote dialogs that target FrontPanelOnly.
            isFrontPanel = componentType == ComponentType.FrontPanelEmulatorMDM;

            sendQueue = new Utils.TeltanexListServerLayout(componentType + " Modal Dialog Manager Send Requests", trace, ThreadPriority.Normal);

            serviceClient = new ViewTypeServerLayout(this, ConnectionUtilities.MyAudioServerType());
            // The handler subscribes to the server and resends the local list on every connect.
            serviceClient.ManagedClient.ConnectionStateHasChanged += OnClientConnectionStateChanged;
        }

        // Shows a new local dialog and returns its ID
        public Guid CheckMenuItem(DialogStackServerLayout dialog)
        {
            try
            {
                var dialog_guid = Guid.NewGuid();

                var dialog_data = new DialogData(clientId.ClientGuid, clientId.CompType, dialog_guid,
                    DateTime.Now, clientId.MacAddr, dialog);
                // The caller's dialog object gets the same ID, so it can pass it to NavigateDialog
                // and CopyEmulator later.
                dialog.DialogId = dialog_guid;

                lock (syncRoot)
                {
                    trace.TraceEvent(TraceEventType.Information, 0,
                        "ShowDialog of type {0} with dialog title {1}, ID={2}",
                        dialog.DialogType, dialog.TitleText, dialog_guid);
                    // The handler is stored next to the data so HandleDialogResponse can call it
                    // when the response comes back, either from the local display or from the
                    // server.
                    localDialogs.Add(new Tuple<DialogData, TextFileDictionaryServerLayout>(dialog_data, dialog.OnResponseReceived));

                    UpdateDisplay();
                    SendDialogsLater();
                }

                return dialog_guid;
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ShowDialog: Exception {0}", ex);
                // Guid.Empty signals failure; later calls with it find no dialog and only log a
                // warning.
                return Guid.Empty;
            }
        }

        // Updates progress and body text of a local dialog
        public void NavigateDialog(Guid dialogId, float progress, string bodyText)
        {
            try
            {
                lock (this.syncRoot)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "UpdateDialog ID={0} progress={1}", dialogId, progress);
                    var dialog_and_response = FindLocalDialog(dialogId);
                    if (dialog_and_response == null)
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0, "UpdateDialog couldn't find dialog with ID {0}", dialogId);
                        return;
                    }

                    // Progress is clamped to the range 0.0 to 1.0, so 1.3 is sent and shown as 1.0
                    // and -0.2 as 0.0.
                    if (progress > 1.0f)
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0, "UpdateDialog Id {0} progress {1} was over 1.0", dialogId, progress);
                        progress = 1.0f;
                    }
                    else if (progress < 0.0f)
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0, "UpdateDialog Id {0} progress {1} was under 0.0", dialogId, progress);
                        progress = 0.0f;
                    }

                    dialog_and_response.Item1.Progress = progress;
                    // The dialog data is changed in place, so both the display and the next queued
                    // send see the new values.
                    dialog_and_response.Item1.BodyText = bodyText;

                    UpdateDisplay();
                    SendDialogsLater();
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "UpdateDialog: Exception {0}", ex);
            }
        }

        // Hides a local dialog
        public void CopyEmulator(Guid dialogId)
        {
            try
            {
                lock (syncRoot)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "HideDialog ID={0}", dialogId);
                    var dialog_and_response = FindLocalDialog(dialogId);
                    if (dialog_and_response == null)
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0,
                            "HideDialog: Cannot find dialog for GUID {0}", dialogId);
                        return;
                    }

                    // REMOVE THE DIALOG
                    localDialogs.Remove(dialog_and_response);

                    UpdateDisplay();
                    SendDialogsLater();
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "HideDialog: Exception {0}", ex);
            }
        }

        // Writes the client state and all dialogs to the console
        public void UpdateDisk()
        {
            serviceClient.ManagedClient.Show("MDM Network Client: ");
            Console.WriteLine();
            lock (syncRoot)
            {
                Console.WriteLine("{0} Local dialogs:", localDialogs.Count);
                foreach (var entry in localDialogs)
                {
                    Console.WriteLine("LOCAL: {0} {1}", entry.Item1, entry.Item2);
                }
                Console.WriteLine("{0} Remote dialogs:", remoteDialogs.Count);
                foreach (var dialog in remoteDialogs)
                {
                    Console.WriteLine("REMOTE: {0}", dialog);
                }
                Console.WriteLine("Last tx sequence number={0}, last rx sequence number={1}", txSequenceNumber - 1, rxSequenceNumber);
            }
        }

        /// <summary>
        /// Server callback - a call from the server to this interface means it's got a list of the current active dialogs
        /// representing the full server-side list.  Note that this includes server objects/users and UI clients, and so
        /// the client has to filter the list based on what it should be responsible for.
        /// </summary>
        /// <param name="dialogList">New dialog list active.</param>
        void IModalDialogServiceCallback.ReturnDialogs(DialogListData dialogList)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "ReturnDialogs called with {0}", dialogList.ToString());

            // Don't update if my own dialog
            if (dialogList.SourceId != clientId.ClientGuid)
                HandleRemoteDialogs(dialogList);
        }

        /// <summary>Server callback - a call from the server to this interface means it's sending back an acknowledged
        /// close of a dialog that we've triggered in the past - we can respond by removing appropriate dialogs.</summary>
        /// <param name="response">Returned response to dialog from IModalDialogRelayService.SendDialogResponse.</param>
        void IModalDialogServiceCallback.ReturnResponse(DialogResponseData response)
        {
            HandleDialogResponse(response);
        }

        /// <summary>
        /// Queues sending the local dialog list to the server.
        /// </summary>
        private void SendDialogsLater()
        {
            // The list is built when the queued work runs, not now, so several quick changes each
            // send the latest local list with a new sequence number.
            sendQueue.PrintStub(SendDialogs);
        }

        /// <summary>
        /// Sends the local dialog list to the server if the client is connected.
        /// </summary>
        private void SendDialogsToServer(DialogListData dialogList)
        {
            // Connected() is checked and the call made under the same lock as the connection-state
            // handler, so a send cannot overlap Subscribe; when not connected the list is simply
            // dropped, and the full list is sent again on reconnect.
            lock (serviceClient.ManagedClient)
            {
                if (serviceClient.ManagedClient.Connected())
                {
                    try
                    {
                        lock (serviceClient.ManagedClient.ClientLock)
                            serviceClient.ManagedClient.Client.UpdateDialogs(clientId, dialogList);
                    }
                    catch (Exception ex)
                    {
                        // WCF failures are only logged at Information level and not retried; the
                        // next dialog change or reconnect sends the full list again.
                        trace.TraceEvent(TraceEventType.Information, 0,
                            "SendDialogsToServer encountered WCF exception {0}", ex.Message);
                    }
                }
            }
        }

        private void SendDialogResponseToServer(DialogResponseData response)
        {
            lock (serviceClient.ManagedClient)
            {
                if (serviceClient.ManagedClient.Connected())
                {
                    try
                    {
                        lock (serviceClient.ManagedClient.ClientLock)
                            serviceClient.ManagedClient.Client.DialogResponse(clientId, response);
                    }
                    catch (Exception ex)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0,
                            "SendDialogResponseToServer encountered WCF exception {0}", ex.Message);
                    }
                }
            }
        }

        private void HandleRemoteDialogs(DialogListData dialogList)
        {
            lock (syncRoot)
            {
                // The received number is only recorded for UpdateDisk; lists are not rejected when
                // it goes backwards.
                rxSequenceNumber = dialogList.SeqNo;
                trace.TraceEvent(TraceEventType.Information, 0,
                    "HandleRemoteDialogs with seq no {0}", dialogList.SeqNo);
                // Each broadcast replaces the whole remote list rather than merging it, so a
                // dialog missing from the newest list disappears here.
                remoteDialogs.Clear();
                foreach (var dialog_data in dialogList.Dialogs)
                {
                    // Don't copy locals, they're handled locally with modess...
                    if (dialog_data.SourceId == clientId.ClientGuid)
                        continue;

                    // Throw away if it's local to the box it was created on and that box isn't mine...
                    if (dialog_data.DialogDisplayScope == NetworkDisplayScope.Local &&
                        dialog_data.CreationMacAddress != clientId.MacAddr)
                        continue;

                    // Throw away if it's exclusive to a box other than mine...
                    if (dialog_data.DialogDisplayScope == NetworkDisplayScope.MacAddressSpecific &&
                        !dialog_data.MacAddressList.Contains(clientId.MacAddr))
                        continue;

                    // If it's supposed to be front panel only and I'm not it - filter out...
                    if (dialog_data.DialogDisplayTarget == AppDisplayScope.FrontPanelOnly && !isFrontPanel)
                        continue;

                    // Everything else we use.
                    remoteDialogs.Add(dialog_data);
                }

                UpdateDisplay();
            }
        }

        /// <summary>Called when the connection state of the client to the server changes.</summary>
        private void OnClientConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            var sendDialogs = false;
            try
            {
                lock (serviceClient.ManagedClient)
                {
                    try
                    {
                        if (serviceClient.ManagedClient.Connected())
                        {
                            // on connect send client id, which subscribes us to this client id at the server
                            lock (serviceClient.ManagedClient.ClientLock)
                                serviceClient.ManagedClient.Client.Subscribe(clientId);

                            // send our dialogs to the server afterwards, outside the client lock
                            sendDialogs = true;
                        }
                        else
                            HandleRemoteDialogs(new DialogListData(Guid.Empty, 0, new List<DialogData>()));
                    }
                    catch (Exception ex)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            "OnClientConnectionStateChanged: Exception {0}", ex);
                    }
                }
            }
            finally
            {
                // Sending is queued in finally, after the ManagedClient lock is released, so the
                // send thread does not have to wait on that lock; it only happens after Subscribe
                // succeeded.
                if (sendDialogs)
                {
                    lock (syncRoot)
                        SendDialogsLater();
                }
            }
        }

        private void DisplayOnResponseCallback(object sender, ImageFactoryServerLayout e)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "DisplayOnResponseCallback with type {0} from {1}",
                e.ResponseData.Type, e.ResponseData.DialogId);

            // Handle it here if it's one of our own dialogs, otherwise pass the response on to the server...
            var done = HandleDialogResponse(e.ResponseData);

            if (!done)
                sendQueue.PrintStub(() => SendDialogResponseToServer(e.ResponseData));
        }

        /// <summary>
        /// Shows the dialog with the highest priority, or hides the display if there is none.
        /// </summary>
        private void UpdateDisplay()
        {
            var dialog = GetDialogToDisplay();

            trace.TraceEvent(TraceEventType.Information, 0, "UpdateDisplay called: current dialog is {0}",
                dialog == null ? "NULL" : dialog.ToString());
            if (dialog != null)
                DisplayDialog(dialog);
            else
                HideDisplay();
        }

        private List<DialogData> GetLocalDialogs()
        {
            return localDialogs.Select(GetDialog).ToList();
        }

        private Tuple<DialogData, TextFileDictionaryServerLayout> FindLocalDialog(Guid dialogId)
        {
            return localDialogs.Find(entry => entry.Item1.DialogId.Equals(dialogId));
        }

        /// <returns>The dialog to show next from all current local dialogs, or else from the network ones.</returns>
        private DialogData GetDialogToDisplay()
        {
            DialogData dialog = null;
            // Local dialogs always win over remote ones, even when a remote dialog has a higher
            // type; remote dialogs are only considered when there is no local dialog at all.
            dialog = GetTopDialog(GetLocalDialogs()); // Get first one in the list by priority...
            if (dialog == null)
                dialog = GetTopDialog(remoteDialogs); // Get first one in the list by priority...

            trace.TraceEvent(TraceEventType.Information, 0, "GetDialogToDisplay returns dialog {0}", dialog == null ? "NULL" : dialog.ToString());
            return dialog;
        }

        private DialogData GetTopDialog(IEnumerable<DialogData> dialogs)
        {
            return OrderByPriority(dialogs).FirstOrDefault();
        }

        private IEnumerable<DialogData> OrderByPriority(IEnumerable<DialogData> dialogs)
        {
            // Higher DialogType comes first, and among equal types the newest CreationTime wins,
            // so a dialog opened at 10:05 is shown before one of the same type opened at 10:00.
            return dialogs.OrderByDescending(d => d.DialogType)
                                    .ThenByDescending(d => d.CreationTime);
        }

        private void DisplayDialog(DialogData dialog)
        {
            if (activeManager != null)
            {
                // If we got a different dialog to the current one *before* we've gotten a dialog response,
                // e.g. our dialog has been hidden from us, then it would not get a response!
                // We terminate the old dialog and start the new one.
                if (currentDialog != null && currentDialog.DialogId != dialog.DialogId)
                    activeManager.ExitActivator();
                // Buttons are hidden only when the dialog came from another machine and its button
                // scope is Local, so only the creating box can answer it; a remote dialog with any
                // other button scope shows its buttons here too.
                var hideButtons = clientId.MacAddr != dialog.CreationMacAddress && dialog.ButtonDisplayScope == NetworkDisplayScope.Local;
                currentDialog = dialog;
                var launchUi = new PaneDictionaryServerLayout(currentDialog) { HideButtons = hideButtons };
                activeManager.DisableWindow(launchUi);
            }
        }

        private void HideDisplay()
        {
            if (activeManager != null)
            {
                // Clearing currentDialog before ExitActivator means a later DisplayDialog will not
                // call ExitActivator again for a dialog that is already closed.
                currentDialog = null; // no response required if we close by UI
                activeManager.ExitActivator();
            }
        }

        private void SendDialogs()
        {
            // The post-increment sends the current number and then advances it, so the first list
            // carries 0, the next 1, and so on; UpdateDisk therefore prints txSequenceNumber - 1
            // as the last number sent.
            DialogListData dialogList;
            lock (syncRoot)
                dialogList = new DialogListData(clientId.ClientGuid, txSequenceNumber++, GetLocalDialogs());
            SendDialogsToServer(dialogList);
        }

        private static DialogData GetDialog(Tuple<DialogData, TextFileDictionaryServerLayout> entry)
        {
            return entry.Item1;
        }
    }
}
