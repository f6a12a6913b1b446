using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Handles ProjectService callbacks for a specific client
    /// </summary>
    public abstract class ProjectServiceCallbackHandler : KeepAliveService, IProjectServiceCallback
    {
        /// <summary>
        /// Used to wrap the thread safe status.
        /// </summary>
        private class ThreadSafeStatusObject
        {
            /// <summary>
            /// The synchronization object.
            /// </summary>
            private readonly object _sync = new object();

            /// <summary>
            /// The value.
            /// </summary>
            private ProcessingStatus _value;
            /// <summary>
            /// Initializes a new instance of the <see cref="ThreadSafeStatusObject"/> class.
            /// </summary>
            public ThreadSafeStatusObject()
            {
            }

            /// <summary>
            /// Sets the status.
            /// </summary>
            /// <param name="value">The value.</param>
            public void SetStatus(ProcessingStatus value)
            {
                lock (_sync)
                {
                    _value = value;
                }
            }

            /// <summary>
            /// Gets the status.
            /// </summary>
            public ProcessingStatus GetStatus()
            {
                lock (_sync)
                {
                    return _value;
                }
            }
        }

        #region Fields

        // Work queue request container that allows one request at a time.
        private readonly PcActionQueue _currentRequest;

        // Lock to protect the processing status.
        private readonly ThreadSafeStatusObject _processingStatus;

        // Trace source.
        protected static readonly SeverityTraceSource Trace = new SeverityTraceSource("ProjectServiceCallbackHandler", SourceLevels.Error);

        // Project client connected to this callback.
        private Client _projectClient;

        #endregion Fields

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectServiceCallbackHandler"/> class.
        /// </summary>
        /// <param name="projectClient">The project client.</param>
        protected ProjectServiceCallbackHandler(Client projectClient)
        {
            ProjectClient = projectClient;
            _currentRequest = new PcActionQueue("Project Service Callback Q", Trace, ThreadPriority.BelowNormal);
            _processingStatus = new ThreadSafeStatusObject();
        }

        #endregion Construction

        #region Private Properties

        /// <summary>
        /// Gets the processing status.
        /// </summary>
        /// <value>The processing status.</value>
        private ThreadSafeStatusObject ProcStatus
        {
            get { return _processingStatus; }
        }

        #endregion Private Properties

        #region Protected Properties

        /// <summary>
        /// Gets or sets the project client.
        /// </summary>
        /// <value>The project client.</value>
        protected Client ProjectClient
        {
            get { return _projectClient; }
            private set { _projectClient = value; }
        }

        #endregion Protected Properties

        #region Public Fields

        /// <summary>
        /// Occurs when [server connection availability changed].
        /// </summary>
        public ServerAvailabilityChanged ServerConnectionAvailabilityChanged;

        #endregion Public Fields

        #region IProjectServiceCallback Members

        /// <summary>
        /// Executes the work request.
        /// </summary>
        /// <param name="request">The request.</param>
        void IProjectServiceCallback.ExecuteWorkRequest(ClientWorkRequest request)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ProjectServiceCallbackHandler.ExecuteWorkRequest");
                if (ProcStatus.GetStatus() != ProcessingStatus.Busy)
                {
                    ProcStatus.SetStatus(ProcessingStatus.Busy);
                    Trace.TraceEvent(TraceEventType.Information, 0, "ExecuteWorkRequest called, setting status to Busy");
                    _currentRequest.EnqueueTask(() => PerformWorkRequest(request));
                }
                else
                {
                    try
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0,
                                         "ExecuteWorkRequest Cannot execute the request, there is a request already executing!");
                        _currentRequest.EnqueueTask(() => SendRequestReplyToServer(request));
                    }
                    catch (Exception e)
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "ExecuteWorkRequest failed to return a reply: {0}", e);
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                                 string.Format("ExecuteWorkRequest: Failed with {0}", exception));
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Pings the client.
        /// </summary>
        /// <param name="message">The message.</param>
        void IProjectServiceCallback.PingClient(string message)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ProjectServiceCallbackHandler.PingClient");
                Trace.TraceEvent(TraceEventType.Information, 0, "PingClient for {0} with {1}", _projectClient, message);
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                                 string.Format("PingClient: Failed with {0}", exception));
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Gets the processing status.
        /// </summary>
        /// <returns>Returns the processing status.</returns>
        ProcessingStatus IProjectServiceCallback.GetProcessingStatus()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ProjectServiceCallbackHandler.GetProcessingStatus");
                return ProcStatus.GetStatus();
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                                 string.Format("GetProcessingStatus: Failed with {0}", exception));
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return ProcessingStatus.Idle;
        }

        #endregion IProjectServiceCallback Members

        #region Protected Methods

        /// <summary>
        /// Disconnects from the service.
        /// </summary>
        public abstract void DisconnectFromService();

        /// <summary>
        /// Call the ConnectToService method on the service channel.
        /// </summary>
        public abstract void ConnectToService();

        /// <summary>
        /// Sends the reply for the request to the server.
        /// </summary>
        /// <param name="request">The request.</param>
        protected abstract void SendRequestReplyToServer(ClientWorkRequest request);

        /// <summary>
        /// Calls the connection availability changed.
        /// </summary>
        /// <param name="state">if set to <c>true</c> [state].</param>
        protected void CallConnectionAvailabilityChanged(bool state)
        {
            try
            {
                if (state)
                {
                    // Reset the status when the connection becomes available.
                    ProcStatus.SetStatus(ProcessingStatus.Idle);
                }
                ServerConnectionAvailabilityChanged?.Invoke(state);
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                                 "CallConnectionAvailabilityChanged threw: {0}", exception);
            }
        }

        /// <summary>
        /// Finished with the current work request.
        /// </summary>
        /// <param name="request">The request.</param>
        private void FinishExecution(ClientWorkRequest request)
        {
            try
            {
                ProcStatus.SetStatus(ProcessingStatus.Idle);
                Trace.TraceEvent(TraceEventType.Information, 0, "FinishExecution for {0}, setting status to Idle", _projectClient);
                SendRequestReplyToServer(request);
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "SendRequestReplyToServer: exception {0}", exception);
                //Probably the only way this can happen is if we forgot to send the reply, which means
                //it never got back to the client.  This notification will force the save/load command to fail.
                ((IProjectClient)ProjectClient).NotifyCommandModeChange(CommandMode.Idle);
            }
        }

        /// <summary>
        /// Performs a work request on the client being managed by this callback handler.
        /// </summary>
        /// <param name="request">The request.</param>
        private void PerformWorkRequest(ClientWorkRequest request)
        {
            try
            {
                request.Execute(_projectClient);
            }
            finally
            {
                FinishExecution(request);
            }
        }

        #endregion Protected Methods
    }
}
