namespace Project
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;

    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Provides the interface and common methods for processing requests to
    /// and from remote clients.
    /// </summary>
    public abstract class WindowDictionaryServerLayout : IDisposable
    {
        /// <summary>
        /// Queued data to process based on the priority
        /// </summary>
        private StoreOptionsServerLayout txRx;

        /// <summary>
        /// Information about the client.
        /// </summary>
        private ProxyClientDetails details;

        /// <summary>
        /// Id for the queue processor.
        /// This is mostly unused but good for management of remote processes.
        /// </summary>
        private Guid id;

        /// <summary>
        /// Gets a value indicating whether connected.
        /// </summary>
        public abstract bool DisconnectAspect { get; }

        /// <summary>
        /// Generate a shallow copy of this object.
        /// 
        /// This has the same configuration and shares the request queue.
        /// </summary>
        /// 
        /// <returns>
        /// The remote queue.
        /// </returns>
        public abstract WindowDictionaryServerLayout QuoteReference();

        /// <summary>
        /// Actually send the request to the specific client.
        /// </summary>
        /// 
        /// <param name="rqst">
        /// The rqst.
        /// </param>
        protected abstract void UncheckMethod(ClientWorkRequest rqst);
        
        /// <summary>
        /// Trace event.
        /// </summary>
        protected static readonly SeverityTraceSource source
            = new SeverityTraceSource(
                "ProxyClient", System.Diagnostics.SourceLevels.Warning, true, false);

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowDictionaryServerLayout"/> class.
        /// </summary>
        /// 
        /// <param name="client">
        /// The client.
        /// </param>
        /// 
        /// <param name="id">
        /// The id.
        /// </param>
        protected WindowDictionaryServerLayout(ProxyClientDetails client, Guid id)
        {
            this.Details = client;
            this.UniqueId = id;
        }
        
        /// <summary>
        /// Gets or sets the queued request state.
        /// </summary>
        protected StoreOptionsServerLayout TxRx
        {
            get { return this.txRx; }
            set { this.txRx = value; }
        }

        /// <summary>
        /// Gets the Client Details.
        /// </summary>
        public ProxyClientDetails Details
        {
            get { return this.details; }
            private set { this.details = value; }
        }

        /// <summary>
        /// Gets the unique Id for this process.
        /// </summary>
        public Guid UniqueId
        {
            get { return this.id; }
            private set { this.id = value; }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether synced.
        /// </summary>
        public bool GenerateDockingPane
        {
            get { return TxRx.InSyncWithLoadedData; }
            set { TxRx.InSyncWithLoadedData = value; }
        }
        
        /// <summary>
        /// Abort execution of a request if possible.
        /// </summary>
        /// 
        /// <param name="rqst">
        /// The rqst.
        /// </param>
        [SuppressMessage("PRIRORAAnalysis.Microsoft.Maintainability", "PRIRORA0008:Returned types should only be used by a single client", Justification = "Reviewed")]
        public void DisableWindow(ClientWorkRequest rqst)
        {
            TxRx.UncheckMethod(rqst);
        }

        /// <summary>
        /// Execute the request.
        /// 
        /// Actually sends it on the comms.
        /// </summary>
        /// 
        /// <param name="rqst">
        /// The rqst.
        /// </param>
        public void ExitActivator(ClientWorkRequest rqst)
        {
            // The steps are: send under the lock, wait for the reply outside it, then check the
            // result under the lock again. ProcessingRequest keeps the whole sequence exclusive.
            this.SortReference(rqst);
            this.CleanAddin(rqst);
            this.AttachNode(rqst);
        }

        /// <summary>
        /// The process request.
        /// </summary>
        /// 
        /// <param name="rqst">
        /// The rqst.
        /// </param>
        /// 
        /// <exception cref="InvalidOperationException">
        /// Request was not OK.
        /// </exception>
        private void SortReference(ClientWorkRequest rqst)
        {
            lock (TxRx.Lock)
            {
                if (!this.DisconnectAspect)
                {
                    // StatusString is set before each throw so the caller can show why the request
                    // was not sent.
                    rqst.StatusString = "Cannot execute: there is no network connection to remote machine.";
                    throw new System.ServiceModel.CommunicationException("Cannot process: Comms Channel is down.");
                }

                // Only one request can be in flight per TxRx. Queue copies that share TxRx also
                // share this busy flag.
                if (TxRx.ProcessingRequest)
                {
                    rqst.StatusString = "Showfile system is busy.";
                    throw new InvalidOperationException("WorkElement request already in process.");
                }

                try
                {
                    TxRx.ProcessingRequest = true;
                    TxRx.CurrentRequest = rqst;
                    source.TraceEvent(
                        System.Diagnostics.TraceEventType.Verbose,
                        0,
                        "ProcessRequest: sending {0} for {1}",
                        rqst.Description,
                        this.Details.TagName);
                    
                    TxRx.SendRequestQueue.PrintStub(() => this.UncheckMethod(rqst));
                }
                catch (Exception e)
                {
                    rqst.StatusString = "The network connection failed whilst executing a command.";
                    source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ProcessRequest Exception: {0}", e);
                    // The busy flag is cleared only on failure. When the send succeeds it stays
                    // set until AttachNode's finally block.
                    TxRx.ProcessingRequest = false;
                    throw;
                }
            }
        }

        /// <summary>
        /// The process request.
        /// </summary>
        /// 
        /// <param name="rqst">
        /// The rqst.
        /// </param>
        /// 
        /// <exception cref="InvalidOperationException">
        /// Report any network errors.
        /// </exception>
        private void CleanAddin(ClientWorkRequest rqst)
        {
            try
            {
                // The wait runs without holding TxRx.Lock, so InsertSymbol and DisableWindow can
                // still get in while a reply is pending.
                var reply = TxRx.GenerateDockingPane();

                // A reply whose id doesn't match is treated as a fault. The catch below then marks
                // the current request and clears the busy flag.
                if (reply.RequestId != rqst.RequestId)
                {
                    source.TraceEvent(
                        System.Diagnostics.TraceEventType.Information, 
                        0, 
                        "ProcessRequest got unknown request reply {0}",
                        reply);

                    // We didn't get the reply we were expecting.
                    throw new InvalidOperationException(
                        "Incorrect reply received for request");
                }

                rqst.UpdateResult(reply.OutputData, reply.Status, reply.StatusString, reply.ExceptionDetailsString);
            }
            catch (OperationCanceledException e)
            {
                rqst.UpdateResult(new System.Collections.Generic.List<WorkElementData>(), RequestStatus.ExecutedWithError, "System cancel of command.", e.Message);
                TxRx.ProcessingRequest = false;
                throw;
            }
            catch (Exception e)
            {
                TxRx.CurrentRequest.StatusString = "System communication fault.";
                source.TraceEvent(
                       System.Diagnostics.TraceEventType.Error, 0, "ProcessRequest Exception: {0}", e);
                TxRx.ProcessingRequest = false;
                throw;
            }
        }

        private void AttachNode(ClientWorkRequest rqst)
        {
            lock (TxRx.Lock)
            {
                try
                {
                    if (!this.DisconnectAspect)
                    {
                        rqst.UpdateResult(new System.Collections.Generic.List<WorkElementData>(), RequestStatus.ExecutedWithError, "System communication shutdown.", "");
                        throw new System.ServiceModel.CommunicationException("Could not get a reply: Comms shut down.");
                    }
                    
                    // If the busy flag was cleared during the wait, for example by InsertSymbol,
                    // the request is reported as cancelled even if a reply arrived.
                    if (!TxRx.ProcessingRequest)
                    {
                        rqst.UpdateResult(new System.Collections.Generic.List<WorkElementData>(), RequestStatus.ExecutedWithError, "External cancel of command.", "");
                    }

                    // Check we got an OK.
                    if (rqst.Status == RequestStatus.Inactive )
                    {
                        source.TraceEvent(
                            System.Diagnostics.TraceEventType.Error,
                            0,
                            "ProcessRequest: Client failed to execute the request properly");

                        throw new InvalidOperationException(
                            "Client request failed: Client could not complete the request");
                    }

                    if (rqst.Status == RequestStatus.ExecutedWithError)
                    {
                        source.TraceEvent(
                            System.Diagnostics.TraceEventType.Error,
                            0,
                            "ProcessRequest: Client error: {0}",
                            rqst.ExceptionDetailsString);

                        throw new InvalidOperationException(
                            "Client request failed: " + rqst.StatusString);
                    }
                }
                finally
                {
                    // The busy flag is always cleared here, so a failed check still leaves the
                    // queue free for the next request.
                    TxRx.ProcessingRequest = false;
                }
            }
        }

        /// <summary>
        /// debug.
        /// </summary>
        public void InsertSymbol()
        {
            // Clears the busy flag and then calls DisableWindow on TxRx, all under the lock so it
            // can't interleave with the send or the result check.
            lock (TxRx.Lock)
            {
                if (TxRx.ProcessingRequest)
                {
                    TxRx.ProcessingRequest = false;
                }
                TxRx.DisableWindow();
            }
        }

        /// <summary>
        /// The ToString override.
        /// </summary>
        /// 
        /// <returns>
        /// The <see cref="string"/> representation.
        /// </returns>
        public override string ToString()
        {
            return string.Format(
                "{0} Comms={1} Synced={2} Id={3}", 
                this.Details, 
                this.DisconnectAspect, 
                this.GenerateDockingPane, 
                this.UniqueId);
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            // Copies made by QuoteReference share TxRx, so disposing any one of them disposes the
            // queue they all use.
            TxRx.Dispose();
        }
    }
}
