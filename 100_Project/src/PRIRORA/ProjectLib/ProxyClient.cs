using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Handles RPCs from/to the project window on the local machine and project windows on
    /// the other machines. It provides an interface between the local project window to the
    /// local and the remote client projects.
    /// </summary>
    /// <remarks>
    /// Important: This object is shared and is NOT thread safe.
    /// </remarks>
    public abstract class ProxyClient : IDisposable
    {


        #region Private constants
        /// <summary>
        /// With 20 ms between polls, 50 polls take about one second.
        /// </summary>
        private const int POLL_INTERVAL_MS = 20;
        #endregion

        #region Private fields
        private RequestRxManager m_RequestRxManager;
        private volatile bool m_CancelRequested;
        #endregion

        #region Constructors

        protected ProxyClient(ProxyClientDetails details, Guid uniqueId)
        {
            Details = details;
            UniqueId = uniqueId;
        }

        public abstract ProxyClient Clone();

        #endregion

        #region Properties

        /// <summary>
        /// Whether comms is ready to speak to client.
        /// </summary>
        public abstract bool CommsReady { get; }

        public ProxyClientDetails Details { get; private set; }

        /// <summary>
        /// Unique id for the client
        /// </summary>
        public Guid UniqueId { get; private set; }

        /// <summary>
        /// This client has been senc synchronising data and so does not need synchronising as
        /// it has the same data.
        /// </summary>
        public bool InSyncWithLoadedData { get; set; }

        public bool DisabledForServerCommands { get; set; }

        #endregion

        /// <summary>
        /// Trace object.
        /// </summary>
        protected static readonly PRIRORA.Severity.SeverityTraceSource s_trace =
            new PRIRORA.Severity.SeverityTraceSource("ProxyClient", SourceLevels.Error);

        protected RequestRxManager RxManager
        {
            get
            {
                return m_RequestRxManager;
            }
            set
            {
                m_RequestRxManager = value;
            }
        }

        /// <summary>
        /// Handle received reply to request
        /// </summary>
        /// <param name="reply"></param>
        public void ReceiveRequestReply(ClientWorkRequest reply) 
        {
            RxManager.ReceiveRequestReply(reply);
        }

        /// <summary>
        /// Send a request and handle the reply.
        /// </summary>
        /// <param name="workRequest">Work request to send</param>
        public void ProcessRequest(ClientWorkRequest workRequest)
        {
            try
            {
                int start = Environment.TickCount;
                m_CancelRequested = false;

                SendRequest(workRequest);

                int pollCounter = 0;
                // The request is sent before the loop, so a status poll can see the client's Busy
                // state; each poll is itself a remote call for a remote client.
                while (GetClientProcessingStatus(workRequest) == ProcessingStatus.Busy)
                {
                    if (!CommsReady)
                    {
                        CheckForFailures(workRequest);
                    }
                    if (m_CancelRequested)
                    {
                        workRequest.UpdateResult(new List<WorkElementData>(), RequestStatus.ExecutedWithError, "System cancel of command.", "");
                        throw new OperationCanceledException("Request cancelled whilst the client was busy.");
                    }
                    s_trace.TraceEvent(TraceEventType.Verbose, 0,
                        "ProcessRequest: waiting for result for \"{0}\"",
                             workRequest.Description);
                    Thread.Sleep(POLL_INTERVAL_MS);
                    pollCounter++;
                }

                s_trace.TraceEvent(TraceEventType.Information, 0,
                    "ProcessRequest polled {0} times (total {1}ms) for a non-busy status for \"{2}\"",
                    pollCounter, Environment.TickCount - start, workRequest.Description);

                // Waits only after the client stops reporting Busy, so the reply should already be
                // on its way.
                WaitForReply(workRequest);

                // Comms are checked after the reply, so a reply that arrives just as the link
                // closes still fails.
                CheckForFailures(workRequest);

            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0,
                  "ProcessRequest: processing \"{0}\" threw {1}", workRequest.Description, ex);
                throw;
            }
        }


        /// <summary>
        /// Before calling this ensure the work request has the correct parameterdata objects
        /// set for the specific request.
        /// <remarks>
        /// This is a blocking call
        /// </remarks>
        /// </summary>
        /// <param name="workRequest"></param>
        private void SendRequest(ClientWorkRequest workRequest) 
        {
            try
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "SendRequest: sending {0}", workRequest.Description);

                ExecuteWorkRequest(workRequest);
            }
            catch (Exception ex)
            {
                // The status text is set before rethrowing so the caller can show the reason.
                workRequest.StatusString = "Network connection failed whilst executing a showfile command.";
                s_trace.TraceEvent(TraceEventType.Warning, 0, "ProcessRequest threw: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Wait for a reply then Process the reply 
        /// </summary>
        /// <param name="workRequest"></param>
        private void WaitForReply(ClientWorkRequest workRequest)
        {
            // Wait for the result then return succcess if it was successful
            try
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "WaitForReply: waiting for reply to {0} {1}", workRequest.Description, workRequest.RequestId);

                ClientWorkRequest reply = RxManager.WaitForRequestReply();

                // Only one reply is awaited; a reply left over from an earlier request fails this
                // request instead of being skipped.
                if (reply.RequestId != workRequest.RequestId)
                {
                    workRequest.StatusString = "Communication error whilst executing a command.";
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "ProcessRequest got unknown request reply {0}", reply);
                    throw new InvalidOperationException("Incorrect reply received for request");
                }

                workRequest.UpdateResult(reply.OutputData, reply.Status, reply.StatusString, reply.ExceptionDetailsString);
            }
            catch(OperationCanceledException ex)
            {
                // A cancelled wait has no output, so an empty result and an error status are
                // recorded before rethrowing.
                workRequest.UpdateResult(new List<WorkElementData>(), RequestStatus.ExecutedWithError, "System cancel of command.", ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                workRequest.StatusString = "System error whilst executing a showfile command.";
                s_trace.TraceEvent(TraceEventType.Error, 0, "ProcessRequest Exception: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Check for failures and throw an exception if so.
        /// </summary>
        /// <param name="workRequest"></param>
        private void CheckForFailures(ClientWorkRequest workRequest)
        {
            if (!CommsReady)
            {
                workRequest.UpdateResult(new List<WorkElementData>(), RequestStatus.ExecutedWithError, "System communication shutdown.","");
                throw new CommunicationException("Could not get a reply: Comms shut down.");
            }

            // Handle special cases
            if (workRequest.Status == RequestStatus.Pending)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "ProcessRequest: Client failed to execute the request properly");
                throw new InvalidOperationException("Client request failed: Client could not complete the request");
            }

            if (workRequest.Status == RequestStatus.ExecutedWithError)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "ProcessRequest: Client error: {0}", workRequest.ExceptionDetailsString);
                throw new InvalidOperationException("Client request failed: " + workRequest.StatusString);
            }

        }

        public void CancelAnyCurrentRequest()
        {
            // Cancelling makes WaitForReply throw OperationCanceledException, which marks the
            // request as failed.
            m_CancelRequested = true;
            RxManager.CancelWait();
        }

        public override string ToString()
        {
            return string.Format(
                "{0} Comms={1} Synced={2} GUID={3} CmdDisabled={4}",
                Details, CommsReady, InSyncWithLoadedData, UniqueId, DisabledForServerCommands);
        }

        #region Derived class members

        /// <summary>
        /// Override to put command onto whatever comms mechanism will be used. Must also set the status to busy if it 
        /// is not explicity expected to be set busy
        /// </summary>
        /// <param name="request"></param>
        protected abstract void ExecuteWorkRequest(ClientWorkRequest request); 

        /// <summary>
        /// Override this for changing the status
        /// </summary>
        /// <param name="request"></param>
        protected abstract ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request); 



        #endregion


        #region IDisposable Members

        public virtual void Dispose()
        {
            RxManager.Dispose();
        }
        #endregion
 
    }
}
