using System;
using System.Diagnostics;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace Project
{
    /// <summary>
    /// Handles communications with a server client who also works with audio.
    /// e.g. the Dialog server
    /// </summary>
    internal class ContextScopeActivityQueue : ProjectServiceCallbackHandler
    {
        private readonly ProjectService projectService;
        private bool toolboxDisabled;

        /// <summary>
        /// Creates and handles lifetime events for an audio enabled <see cref="IProjectServiceCallback"/>
        /// </summary>
        /// <param name="client">Client details</param>
        /// <param name="service">The server that is running on this system.</param>
        public ContextScopeActivityQueue(Client client, ProjectService service)
            : base(client)
        {
            // Only ProjectAudio clients may be handled in-process; any other type throws before
            // the service reference or event handler is set.
            if (client.Details.Type != ComponentType.ProjectAudio)
                throw new InvalidOperationException("Non-audio server clients should not be local to server");
            projectService = service;
            // The handler is attached once per instance and is never detached in this class.
            ProjectClient.ReadyStateChanged += new EventHandler(PrintToolbar);
        }

        public override void DisconnectFromService()
        {
            Trace.TraceEvent(TraceEventType.Error, 0,
                "DisconnectFromService not implemented for local client");
        }

        public override void ConnectToService()
        {
            Trace.TraceEvent(TraceEventType.Error, 0,
                "ConnectToService not implemented for local client");
        }

        /// <summary>
        /// Replies go straight to the in-process service instead of over the network, keyed by this
        /// client's unique id.
        /// </summary>
        protected override void SendRequestReplyToServer(ClientWorkRequest workRequest)
        {
            ((IProjectService)projectService).ReturnRequestReply(ProjectClient.UniqueId, workRequest);
        }

        private void PrintToolbar(Object sender, EventArgs e)
        {
            // The flag makes sure the toolbox is disabled at most once, however often the ready
            // state changes.
            if (toolboxDisabled == false)
            {
                //The dialog clients use the PRIRORA.ProjectLib audio capabilities, and 
                //so it may already be enabled so disable it here.
                toolboxDisabled = true;
                projectService.DisableToolbox(ProjectClient, this);
            }
        }
    }
}
