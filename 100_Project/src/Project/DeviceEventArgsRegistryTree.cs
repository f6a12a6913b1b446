/*
 * Runs one work request at a time against a device through a shared request channel, TxRx, which
 * holds the lock, the busy flag and the current request. SortForm drives three steps in order.
 * LoadWindow checks the connection and busy flag under TxRx.Lock, marks the channel busy and hands
 * TxRx.SendRequestQueue a delegate that calls the subclass's NavigateSolution. QuoteSymbol takes
 * the reply from TxRx, checks that its RequestId matches, and copies the result in. RebuildImage
 * turns error or unknown status into exceptions and clears the busy flag. Subclasses supply the
 * connection test, the actual send and a copy that shares the same TxRx.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;


namespace Project
{
    /// <summary>
    /// The Client object for the project network service.
    /// </summary>
    public abstract class DeviceEventArgsRegistryTree : IDisposable
    {
        /// <summary>
        /// Static, so every client instance and subclass logs through this one trace source.
        /// </summary>
        protected static readonly SeverityTraceSource ProxyClientInfo =
            new SeverityTraceSource( "ProxyClient", SourceLevels.Warning, true, false);
#pragma warning disable 108
        /// <summary>
        /// The base constructor never sets this, so each subclass constructor must assign it before
        /// any member that uses TxRx is called.
        /// </summary>
        protected PageInvokerRegistryTree TxRx { get; set; }
#pragma warning restore 108

        public ProxyClientDetails Details { get; private set; }

        public Guid UniqueId { get; private set; }

        /// <summary>
        /// Passes straight through to TxRx.InSyncWithLoadedData, so copies sharing a TxRx see the
        /// same value; ToString reports it as Synced.
        /// </summary>
        public bool SplitStore
        {
            get { return TxRx.InSyncWithLoadedData; }
            set { TxRx.InSyncWithLoadedData = value; }
        }
        
        /// <summary>
        /// Checked before sending and again before checking the result; false makes either step
        /// throw CommunicationException.
        /// </summary>
        public abstract bool LoadControl { get; }

        /// <summary>
        /// Implementations hand the same TxRx to the copy, so the original and its copies share one
        /// lock, one busy flag and one current request.
        /// </summary>
        public abstract DeviceEventArgsRegistryTree QuoteOptions();

        /// <summary>
        /// Only forwards data to TxRx.SplitStore; it does not touch the busy flag or the current
        /// request.
        /// </summary>
        public void DisconnectDialog(ClientWorkRequest data)
        {
            TxRx.SplitStore(data);
        }

        /// <summary>
        /// Processes the given request.
        /// </summary>
        /// <param name="queuedWorkReq">The queued work req.</param>
        public void SortForm(ClientWorkRequest queuedWorkReq)
        {
            // Each step throws on failure, so later steps are skipped; the busy flag set by
            // LoadWindow is cleared on every exit path of these three methods.
            LoadWindow(queuedWorkReq);
            QuoteSymbol(queuedWorkReq);
            RebuildImage(queuedWorkReq);
        }

        /// <summary>
        /// Sends the request.
        /// </summary>
        /// <param name="request">The request.</param>
        private void LoadWindow(ClientWorkRequest request)
        {
            // Holding the lock makes the busy check and the setting of the flag one step. If two
            // threads call together, the first sets ProcessingRequest to true, and the second
            // finds it set, gets the "busy" status string and throws.
            lock (TxRx.Lock)
            {
                if (LoadControl == false)
                {
                    request.StatusString = "Cannot execute: there is no network connection to remote machine.";
                    throw new CommunicationException("Cannot process: Comms Channel is down.");
                }

                if (TxRx.ProcessingRequest)
                {
                    request.StatusString = "Showfile system is busy.";
                    throw new InvalidOperationException("WorkElement request already in process.");
                }

                // If handing off the request throws, the busy flag is cleared so the next request
                // is not locked out, and the exception is rethrown to the caller.
                try
                {
                    TxRx.ProcessingRequest = true;
                    TxRx.CurrentRequest = request;
                    ProxyClientInfo.TraceEvent(TraceEventType.Information, 0, "ProcessRequest: sending {0} for {1}",
                        request.Description, Details.TagName);
                    // Only a delegate is handed over here; the subclass's NavigateSolution runs
                    // whenever the queue invokes it, not inside this lock.
                    TxRx.SendRequestQueue.UnregisterEditor(() => NavigateSolution(request));
                }
                catch (Exception eEx)
                {
                    request.StatusString = "The network connection failed whilst executing a command.";
                    ProxyClientInfo.TraceEvent(TraceEventType.Error, 0, "ProcessRequest Exception: {0}", eEx);

                    TxRx.ProcessingRequest = false;
                    throw;
                }
            }
        }

        /// <summary>
        /// Gets the response.
        /// </summary>
        /// <param name="request">The request.</param>
        private void QuoteSymbol(ClientWorkRequest request)
        {
            // Runs outside TxRx.Lock, so ResolveDockingPane can clear the busy flag while the
            // reply is awaited.
            try
            {
                ClientWorkRequest replyReq = TxRx.DisconnectDialog();

                // A reply for another request is rejected. The exception thrown here is caught by
                // the general catch below, which marks the current request with a communication
                // fault, clears the busy flag and rethrows.
                if (replyReq.RequestId != request.RequestId)
                {
                    ProxyClientInfo.TraceEvent(TraceEventType.Warning, 0,
                                               "ProcessRequest got unknown request reply {0}", replyReq);
                    throw new InvalidOperationException("Incorrect reply received for request");
                }

                request.UpdateResult(replyReq.OutputData, replyReq.Status, replyReq.StatusString,
                                     replyReq.ExceptionDetailsString);
            }
            catch (OperationCanceledException eEx)
            {
                // On cancellation the request gets an empty output list and ExecutedWithError
                // status before the exception is rethrown.
                request.UpdateResult(new List<WorkElementData>(), RequestStatus.ExecutedWithError,
                                     "System cancel of command.", eEx.Message);
                TxRx.ProcessingRequest = false;
                throw;
            }
            catch (Exception eEx)
            {
                // Writes to TxRx.CurrentRequest, which LoadWindow set to this request.
                TxRx.CurrentRequest.StatusString = "System communication fault.";
                ProxyClientInfo.TraceEvent(TraceEventType.Error, 0, "ProcessRequest Exception: {0}", eEx);

                TxRx.ProcessingRequest = false;
                throw;
            }
        }


        /// <summary>
        /// Checks the result of the request.
        /// </summary>
        /// <param name="request">The request.</param>
        private void RebuildImage(ClientWorkRequest request)
        {
            lock (TxRx.Lock)
            {
                try
                {
                    if (LoadControl == false)
                    {
                        request.UpdateResult(new List<WorkElementData>(), RequestStatus.ExecutedWithError,
                                             "System communication shutdown.", "");
                        throw new CommunicationException("Could not get a reply: Comms shut down.");
                    }

                    // The flag can only be false here if something else cleared it, such as
                    // ResolveDockingPane. The request is then marked ExecutedWithError, so the
                    // check below throws with the "External cancel" text.
                    if (TxRx.ProcessingRequest == false)
                    {
                        request.UpdateResult(new List<WorkElementData>(), RequestStatus.ExecutedWithError,
                                             "External cancel of command.", "");
                    }

                    // Unknown means no result was ever written into the request.
                    if (request.Status == RequestStatus.Unknown)
                    {
                        ProxyClientInfo.TraceEvent(TraceEventType.Error, 0,
                                                   "ProcessRequest: Client failed to execute the request properly");
                        throw new InvalidOperationException("Client request failed: Client could not complete the request");
                    }

                    if (request.Status == RequestStatus.ExecutedWithError)
                    {
                        ProxyClientInfo.TraceEvent(TraceEventType.Error, 0, "ProcessRequest: Client error: {0}", request.ExceptionDetailsString);
                        throw new InvalidOperationException("Client request failed: " + request.StatusString);
                    }
                }
                finally
                {
                    // Clears the busy flag on success and on every throw, so the next SortForm
                    // call is not rejected as busy.
                    TxRx.ProcessingRequest = false;
                }
            }
        }

        /// <summary>
        /// The subclass performs the actual delivery of the request; it is called from the delegate
        /// queued in LoadWindow.
        /// </summary>
        protected abstract void NavigateSolution(ClientWorkRequest request);


        /// <summary>
        /// Under the lock, it clears any busy state and then calls TxRx.SortForm. A request still
        /// waiting then ends in RebuildImage with "External cancel of command."
        /// </summary>
        public void ResolveDockingPane()
        {
            lock (TxRx.Lock)
            {
                if (TxRx.ProcessingRequest)
                    TxRx.ProcessingRequest = false;
                TxRx.SortForm();
            }
        }

        /// <summary>
        /// For example, a connected, unsynced client gives "&lt;Details&gt; Comms=True Synced=False
        /// Id=&lt;guid&gt;".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} Comms={1} Synced={2} Id={3}", Details, LoadControl, SplitStore, UniqueId);
        }

        /// <summary>
        /// Copies from QuoteOptions share TxRx, so disposing any one of them disposes the channel
        /// for all.
        /// </summary>
        public void Dispose()
        {
            TxRx.Dispose();
        }

        /// <summary>
        /// Stores only the details and the id; TxRx is left for the subclass constructor to assign.
        /// </summary>
        protected DeviceEventArgsRegistryTree( ProxyClientDetails toolbarId, Guid deviceId)
        {
            Details = toolbarId;
            UniqueId = deviceId;
        }
    }
}
