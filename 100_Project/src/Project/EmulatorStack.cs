/*
 * Keeps a lock-guarded list of dialogs raised here, each paired with its response callback, and a
 * list of dialogs received from other instances, and drives one modal display from both lists.
 * Each local show, progress update or hide picks the dialog to display again. It then queues a
 * snapshot of the local list onto a background sender, tagged with this instance's id and a rising
 * sequence number. Incoming snapshots replace the remote list after filtering by display scope,
 * MAC address and component type. Responses run the matching callback and remove the dialog;
 * display responses that match no local dialog are forwarded over the channel instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.ModalDialog;
using PRIRORA.TalbeVik.Networking;
using PRIRORA.UtilsLib;

namespace Project
{
    public class EmulatorStack
    {
        #region Static Fields

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ModalDialogManager", SourceLevels.Warning, true, false);

        #endregion

        #region Fields

        /// <summary>
        /// Guards nameHandle, firstVersion, lastCategory and both sequence counters; every display
        /// call also happens while it is held.
        /// </summary>
        private readonly object sessionPosition = new object();
        /// <summary>
        /// A fresh random id for this object, stamped on outgoing snapshots and on each local
        /// dialog so that echoes of our own broadcasts and our own dialogs inside remote lists can
        /// be dropped.
        /// </summary>
        private readonly Guid idInstance;
        private readonly List<Tuple<DialogData, DialogResponse>> nameHandle = new List<Tuple<DialogData, DialogResponse>>();
        /// <summary>
        /// Rebuilt from scratch by FreeNode on every incoming snapshot, so it only ever reflects
        /// the latest one received.
        /// </summary>
        private readonly List<DialogData> firstVersion = new List<DialogData>();
        private readonly IModalDialogDisplay userDataAvailable;
        /// <summary>
        /// True only for SrtClient, which is what lets remote dialogs targeted SrtOnly through the
        /// filter in FreeNode.
        /// </summary>
        private readonly bool containerInstance;
        private readonly ComponentType nameLength;
        /// <summary>
        /// This host's main MAC address, used as the creation address of local dialogs and matched
        /// against remote dialogs' scope lists and creators.
        /// </summary>
        private readonly string activeCancel;
        private readonly TextFileInvoker idMap;
        private readonly ViewHelperPaneSite dataMap;
        private DialogData lastCategory;
        /// <summary>
        /// Next outgoing sequence number; each send post-increments it, which is why
        /// DisconnectBookmark reports namesList - 1 as the last one sent.
        /// </summary>
        private int namesList;
        /// <summary>
        /// Sequence number of the last snapshot handled, including the 0 used when the channel
        /// falls back to its default state.
        /// </summary>
        private int firstOptions;
        #endregion

        #region Constructors and Destructors

        public EmulatorStack(
            IModalDialogDisplay modalDialogDisplay, 
            ComponentType thisAppComponentType,
            TextFileInvoker idInstance)
        {
            // The parameter named idInstance shadows the field, so this. is required; the field
            // gets a new Guid while the parameter is the channel stored in idMap.
            this.idInstance = Guid.NewGuid();
            activeCancel = Singleton<HostNetworkInfo>.Instance.GetMainMacAddress();
            userDataAvailable = modalDialogDisplay;
            // The display may be null; responses then arrive only from the channel, and
            // ClearTextFile and ResolveConfig skip the display.
            if (modalDialogDisplay != null)
            {
                modalDialogDisplay.ResponseCallback += ChangeNetwork;
            }

            containerInstance = (thisAppComponentType == ComponentType.SrtClient);
            nameLength = thisAppComponentType;
            idMap = idInstance;
            // The channel is not null-checked, so a null third argument makes construction throw
            // here.
            idMap.idInstance += OrderTreeNode;
            idMap.userDataAvailable += DisableBookmark;
            dataMap = new ViewHelperPaneSite(thisAppComponentType + " Modal Dialog Manager Send Requests", traceSource, ThreadPriority.Normal);
        }

        #endregion

        #region Methods

        /// <summary>
        /// On any exception this logs and returns Guid.Empty, so an Empty result means the dialog
        /// was not registered.
        /// </summary>
        public Guid ToggleConnection(RequestData idWindow)
        {
            try
            {
                Guid dialogId = Guid.NewGuid();
                var newDialog = new DialogData(idInstance, nameLength, dialogId, DateTime.Now, activeCancel, idWindow);
                // The id is written back onto the request before the lock is taken, so it is
                // already set when the dialog is listed and broadcast.
                idWindow.DialogId = dialogId;
                lock (sessionPosition)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "ShowDialog of type {0} with dialog title {1}, ID={2}", idWindow.DialogType, idWindow.TitleText, dialogId);
                    nameHandle.Add(new Tuple<DialogData, DialogResponse>(newDialog, idWindow.OnResponseReceived));
                    // The local display is refreshed before the send is queued, so it changes even
                    // when the channel is not in its sending state.
                    AccessCell();
                    // The snapshot is copied from nameHandle under the lock, so the send thread
                    // sees the list as it is at this call.
                    CleanReference(HandleDataUpdate, new DialogDataEventArgs(NavigateActivator(), idInstance, namesList++));
                }

                return dialogId;
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ShowDialog: Exception {0}", ex);
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Progress is clamped into 0..1: 1.3 becomes 1 and -0.2 becomes 0, each with a warning.
        /// NaN fails both comparisons and is stored unchanged. An unknown id only logs a warning,
        /// with no display change or send.
        /// </summary>
        public void UncheckAddin(Guid mybbLink, float artifactFile, string ganttChart)
        {
            try
            {
                lock (sessionPosition)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDialog ID={0} progress={1}", mybbLink, artifactFile);
                    Tuple<DialogData, DialogResponse> data = HideMemory(mybbLink);
                    if (data == null)
                    {
                        traceSource.TraceEvent(TraceEventType.Warning, 0, "UpdateDialog couldn't find dialog with ID {0}", mybbLink);
                        return;
                    }

                    if (artifactFile > 1)
                    {
                        traceSource.TraceEvent(TraceEventType.Warning, 0, "UpdateDialog Id {0} progress {1} was over 1.0", mybbLink, artifactFile);
                        artifactFile = 1;
                    }
                    else if (artifactFile < 0)
                    {
                        traceSource.TraceEvent(TraceEventType.Warning, 0, "UpdateDialog Id {0} progress {1} was under 0.0", mybbLink, artifactFile);
                        artifactFile = 0;
                    }

                    data.Item1.Progress = artifactFile;
                    data.Item1.BodyText = ganttChart;
                    AccessCell();
                    CleanReference(HandleDataUpdate, new DialogDataEventArgs(NavigateActivator(), idInstance, namesList++));
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateDialog: Exception {0}", ex);
            }
        }

        /// <summary>
        /// Monitor locks are re-entrant, so FormatIcon can call this while already holding
        /// sessionPosition.
        /// </summary>
        public void IncreasePane(Guid interface20IDs)
        {
            try
            {
                lock (sessionPosition)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "HideDialog ID={0}", interface20IDs);
                    Tuple<DialogData, DialogResponse> data = HideMemory(interface20IDs);
                    if (data == null)
                    {
                        traceSource.TraceEvent(TraceEventType.Warning, 0, "HideDialog: Cannot find dialog for GUID {0}", interface20IDs);
                        return;
                    }

                    nameHandle.Remove(data);
                    AccessCell();
                    CleanReference(HandleDataUpdate, new DialogDataEventArgs(NavigateActivator(), idInstance, namesList++));
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "HideDialog: Exception {0}", ex);
            }
        }

        /// <summary>
        /// Writes both lists and both sequence numbers to the console under the lock, so the dump
        /// is consistent.
        /// </summary>
        public void DisconnectBookmark()
        {
            lock (sessionPosition)
            {
                Console.WriteLine(@"{0} Local dialogs:", nameHandle.Count);
                foreach (var d in nameHandle)
                {
                    Console.WriteLine(@"LOCAL: {0} {1}", d.Item1, d.Item2);
                }

                Console.WriteLine(@"{0} Remote dialogs:", firstVersion.Count);
                foreach (DialogData d in firstVersion)
                {
                    Console.WriteLine(@"REMOTE: {0}", d);
                }

                Console.WriteLine(@"Last tx sequence number={0}, last rx sequence number={1}", namesList - 1, firstOptions);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs inside the work queued through CleanReference. Data is forwarded only while the
        /// channel reports the sessionPosition state; otherwise it is dropped here, and
        /// DisableBookmark resends when that state is reached. Exceptions are logged and kept from
        /// escaping.
        /// </summary>
        private void HandleDataUpdate(DirectDataEventArgs data)
        {
            try
            {
                if (idMap.CleanTextFile == ConditionStream.sessionPosition)
                {
                    idMap.FindDockingPane(data);
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SendDataToRelay: exception with data {0}: {1}", data.GetType(), ex);
            }
        }

        /// <summary>
        /// Handles data from the channel. Snapshots carrying our own SourceId are ignored.
        /// Responses are handled whatever their source, but unlike ChangeNetwork a false result
        /// from FormatIcon is not forwarded again.
        /// </summary>
        private void OrderTreeNode(object sender, EventArgs e)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "CommsChannelOnDataReceive called with datatype {0}", e.GetType());
            if (e is DialogDataEventArgs)
            {
                var ddea = e as DialogDataEventArgs;
                if (ddea.SourceId != idInstance)
                {
                    FreeNode(ddea);
                }
            }

            if (e is DialogResponseDataEventArgs)
            {
                FormatIcon(((DialogResponseDataEventArgs)e).Response);
            }
        }

        /// <summary>
        /// Arguments that are not PackageInfo are ignored. The default channel state clears the
        /// remote list by feeding FreeNode an empty snapshot with sequence number 0. The sending
        /// state queues a fresh snapshot of the local list so peers catch up; other states do
        /// nothing.
        /// </summary>
        private void DisableBookmark(object sender, EventArgs e)
        {
            try
            {
                var data = e as PackageInfo;
                if (data != null)
                {
                    if (data.ChannelState == default(ConditionStream))
                    {
                        FreeNode(new DialogDataEventArgs(new List<DialogData>(), Guid.Empty, 0));
                    }

                    if (data.ChannelState == ConditionStream.sessionPosition)
                    {
                        lock (sessionPosition)
                        {
                            CleanReference(HandleDataUpdate, new DialogDataEventArgs(NavigateActivator(), idInstance, namesList++));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "CommsChannelOnCommsStateChange: Exception {0}", ex);
            }
        }

        /// <summary>
        /// A remote dialog is kept only if it passes three tests: scope is not None or it was
        /// created on this MAC; scope is not List or the list holds this MAC; target is not SrtOnly
        /// or this is an SrtClient. For example, scope List created here but without this MAC in
        /// its list passes the first test and fails the second.
        /// </summary>
        private void FreeNode(DialogDataEventArgs data)
        {
            lock (sessionPosition)
            {
                firstOptions = data.SeqNo;
                traceSource.TraceEvent(TraceEventType.Information, 0, "HandleRemoteDialogs with seq no {0}", data.SeqNo);
                firstVersion.Clear();
                foreach (DialogData dd in data.Dialogs)
                {
                    if (dd.SourceId == idInstance)
                    {
                        continue; // this is a local dialog
                    }

                    if (dd.DialogDisplayScope != NetworkDisplayScope.None || dd.CreationMacAddress == activeCancel)
                    {
                        if (dd.DialogDisplayScope != NetworkDisplayScope.List || dd.MacAddressList.Contains(activeCancel))
                        {
                            if (dd.DialogDisplayTarget != AppDisplayScope.SrtOnly || containerInstance)
                            {
                                firstVersion.Add(dd);
                            }
                        }
                    }
                }

                // The display is refreshed because remote dialogs are shown whenever no local
                // dialog exists.
                AccessCell();
            }
        }

        /// <summary>
        /// Returns false when the id matches no local dialog or when an exception occurs. The
        /// callback runs while the lock is held, then IncreasePane removes the dialog, refreshes
        /// the display and broadcasts the shorter list.
        /// </summary>
        private bool FormatIcon(ResponseData response)
        {
            try
            {
                lock (sessionPosition)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "HandleDialogResponse with response data: {0}", response);
                    Tuple<DialogData, DialogResponse> data = HideMemory(response.DialogId);
                    if (data == null)
                    {
                        return false;
                    }

                    DialogResponse callback = data.Item2;
                    if (callback != null)
                    {
                        callback(response);
                    }

                    IncreasePane(response.DialogId);
                    return true;
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "HandleDialogResponse: Exception {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Receives a response from the local display. If it belongs to a remote dialog, FormatIcon
        /// returns false and the response args are queued to the sender so the owning instance can
        /// handle them.
        /// </summary>
        private void ChangeNetwork(object sender, DialogResponseDataEventArgs e)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "DisplayOnResponseCallback with type {0} from {1}", e.Response.Type, e.Response.DialogId);
            bool r = FormatIcon(e.Response);
            if (!r)
            {
                CleanReference(HandleDataUpdate, e);
            }
        }

        /// <summary>
        /// Shows the chosen dialog, or hides the display when neither list has one.
        /// </summary>
        private void AccessCell()
        {
            DialogData dialogToDisplay = ExtractPartition();
            traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDisplay called: current dialog is {0}", dialogToDisplay == null ? "NULL" : dialogToDisplay.ToString());
            if (dialogToDisplay != null)
            {
                ClearTextFile(dialogToDisplay);
            }
            else
            {
                ResolveConfig();
            }
        }

        /// <summary>
        /// The args are captured when this is called, so the queued work sends the list built at
        /// this moment even if nameHandle changes later.
        /// </summary>
        private void CleanReference(Action<DirectDataEventArgs> action, DirectDataEventArgs workerEventArgs)
        {
            dataMap.OrderDisk(delegate
            {
                action(workerEventArgs);
            });
        }

        private IEnumerable<DialogData> NavigateActivator()
        {
            // ToList makes the copy immediately; a deferred Select would read nameHandle later on
            // the sending side without the lock.
            return nameHandle.Select(tuple => tuple.Item1).ToList();
        }

        private Tuple<DialogData, DialogResponse> HideMemory(Guid idWindow)
        {
            return nameHandle.Find(tuple => tuple.Item1.DialogId.Equals(idWindow));
        }

        /// <summary>
        /// Local dialogs always win: remote ones are considered only when no local dialog exists,
        /// whatever their types.
        /// </summary>
        private DialogData ExtractPartition()
        {
            DialogData dialogToDisplay = null;
            dialogToDisplay = SearchPath(NavigateActivator());
            if (dialogToDisplay == null)
            {
                dialogToDisplay = SearchPath(firstVersion);
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "GetDialogToDisplay returns dialog {0}", dialogToDisplay == null ? "NULL" : dialogToDisplay.ToString());
            return dialogToDisplay;
        }

        private DialogData SearchPath(IEnumerable<DialogData> sortedDialogs)
        {
            return ShowDockingPane(sortedDialogs).FirstOrDefault();
        }

        private IEnumerable<DialogData> ShowDockingPane(IEnumerable<DialogData> sortedDialogs)
        {
            // Highest DialogType value first, then newest CreationTime; for two dialogs of the
            // same type created 1 s and 5 s after start, the 5 s one is shown.
            return sortedDialogs.OrderByDescending(dd => dd.DialogType).ThenByDescending(dd => dd.CreationTime);
        }

        // Note that this method must be called with the lock held
        private void ClearTextFile(DialogData dialogToDisplay)
        {
            // The previous dialog is hidden only when a different dialog replaces it, so progress
            // updates redisplay the same dialog without hiding it first. Buttons are hidden when
            // the dialog was created on another MAC and its ButtonDisplayScope is None; a dialog
            // created on this MAC always keeps them.
            if (userDataAvailable != null)
            {
                // hide the currently display dialog if necessary
                if (lastCategory != null && lastCategory.DialogId != dialogToDisplay.DialogId)
                {
                    userDataAvailable.Hide();
                }

                bool hideButtons = activeCancel != dialogToDisplay.CreationMacAddress && dialogToDisplay.ButtonDisplayScope == NetworkDisplayScope.None;

                lastCategory = dialogToDisplay;
                DisplayData displayData = new DisplayData(lastCategory) { HideButtons = hideButtons };

                userDataAvailable.Display(displayData);
            }
        }

        // Note that this method must be called with the lock held
        private void ResolveConfig()
        {
            // lastCategory is left as it was, so a dialog shown later is compared against the last
            // one displayed.
            if (userDataAvailable != null)
            {
                userDataAvailable.Hide();
            }
        }
        #endregion
    }
}
