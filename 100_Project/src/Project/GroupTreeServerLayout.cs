/*
 * Handles project service callbacks on behalf of one client. ExecuteWorkRequest runs each incoming
 * request against the client, optionally at a different thread priority, and then passes the reply
 * step, ExitActivator, to a per-handler callback queue; subclasses decide where replies go.
 * GroupTreeServerLayout serves an audio-server client local to the server: it holds a direct
 * ProjectService reference, hands replies straight to it, and asks it to load the client's text
 * file on the first ready-state change.
 */
using System;
using System.Diagnostics;
using PRIRORA.ProjectLib;

namespace Project
{
    public abstract class TemplateTableServerLayout : IProjectServiceCallback
    {
        protected static readonly PRIRORA.Severity.SeverityTraceSource logger =
            new PRIRORA.Severity.SeverityTraceSource("ProjectServiceCallbackHandler", 
            SourceLevels.Error, true, false);

        protected MenuScopeServerLayout ProjectClient { get; private set; }

        protected TemplateTableServerLayout(MenuScopeServerLayout client)
        {
            ProjectClient = client;
            // Each handler owns its own queue, named so its traces can be told apart.
            CallbackQ = new Utils.TeltanexListServerLayout("Project Service Callback Q", logger,
                System.Threading.ThreadPriority.BelowNormal);
        }

        readonly Utils.TeltanexListServerLayout CallbackQ;

        /// <summary>
        /// Delegate taking the new connection state as a bool, invoked by SortReference; it may be
        /// null.
        /// </summary>
        public SelectionServiceServerLayout activeManager;

        void IProjectServiceCallback.ExecuteWorkRequest(ClientWorkRequest request)
        {
            // A null Priority leaves the thread as it is; otherwise the old priority is saved so
            // the finally block can put it back even if Execute throws.
            System.Threading.ThreadPriority? savedPriority = null;
            if (request.Priority != null)
            {
                savedPriority = System.Threading.Thread.CurrentThread.Priority;
                System.Threading.Thread.CurrentThread.Priority = request.Priority.Value;
                logger.TraceEvent(TraceEventType.Information, 0, "ExecuteWorkRequest: Change priority to {0} (ARGS {1})",
                    request.Priority.Value, request);
            }
            try
            {
                request.Execute(ProjectClient);
            }
            finally
            {
                if (savedPriority.HasValue)
                {
                    System.Threading.Thread.CurrentThread.Priority = savedPriority.Value;
                    logger.TraceEvent(TraceEventType.Information, 0, "ExecuteWorkRequest: Restore priority (ARGS {0})", request);
                }
            }
            // Reached only when Execute returns normally; if it throws, the exception propagates
            // and no reply step is handed to CallbackQ.
            CallbackQ.PrintStub(() => ExitActivator(request));
        }

        void IProjectServiceCallback.PingClient(string expectedCallbackTgt)
        {
            logger.TraceEvent(TraceEventType.Information, 0, "PingClient for {0} with {1}", ProjectClient, expectedCallbackTgt);
        }

        public abstract void QuoteReference();
        public abstract void UncheckMethod();
        protected abstract void ExitActivator(ClientWorkRequest request);

        protected void SortReference(bool isconnected)
        {
            try 
            {
                // Copied to a local so that a reassignment to null between the check and the call
                // cannot cause a NullReferenceException; exceptions from the delegate are logged
                // and swallowed so the caller carries on.
                var cac = activeManager;
                if (cac != null)
                    cac(isconnected);
            }
            catch (Exception ex)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "CallConnectionAvailabilityChanged threw: {0}", ex);
            }
        }
    }

    // Project Service Callback Handler for a client local to the server.
    internal class GroupTreeServerLayout : TemplateTableServerLayout
    {
        private readonly ProjectService _projectService;
        private bool _filterInitialized;

        // Layout ---------------------------------------------------------------
        // Constructor creates a TemplateTableServerLayout callback object for a local client, with a direct reference to its ProjectService object.
        // We can therefore call this method instead of e.g. ProjectService.SubscribeForCallbacks().
        public GroupTreeServerLayout(MenuScopeServerLayout client, ProjectService projSvc)
            : base(client)
        {
            // The type check runs before the event subscription below, so a rejected client is
            // left with no handler attached.
            if (client.Details.Type != PRIRORA.NetworkTypes.ComponentType.AudioServer)
                throw new InvalidOperationException("Non-audio server clients should not be local to server");

            _projectService = projSvc;
            ProjectClient.ReadyStateChanged += OnReadyStateChanged;
        }

        /// <summary>
        /// A local client has no connection to open or close, so both lifecycle calls only log at
        /// Error level.
        /// </summary>
        public override void QuoteReference()
        {
            logger.TraceEvent(TraceEventType.Error, 0, "DisconnectFromService not implemented for local client");
        }

        public override void UncheckMethod()
        {
            logger.TraceEvent(TraceEventType.Error, 0, "ConnectToService not implemented for local client");
        }

        /// <summary>
        /// Reached through the delegate ExecuteWorkRequest hands to CallbackQ; the reply goes
        /// straight to the service object, keyed by the client's UniqueId, with no network hop.
        /// </summary>
        protected override void ExitActivator(ClientWorkRequest request)
        {
            // Give the requested work to the ProjectService
            ((IProjectService)_projectService).ReturnRequestReply(ProjectClient.UniqueId, request);
        }

        // Layout ---------------------------------------------------------------
        private void OnReadyStateChanged(object sender, EventArgs e)
        {
            // The flag makes LoadTextFile run only on the first ready-state change; all later
            // changes are ignored.
            if (_filterInitialized) 
                return;
            
            _filterInitialized = true;
            _projectService.LoadTextFile(ProjectClient, this);
        }
    }
}
