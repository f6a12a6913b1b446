/*
 * Connects the local audio client to the project service inside the process. Work-request replies
 * go straight to the service's ReturnRequestReply with the client's unique id. The handler
 * registers itself with the service through PrintImage on the first ready-state change.
 */
namespace Project
{
    using System;

    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;

    internal class SymbolCollectionMethodTree : ProjectServiceCallbackHandler
    {
        // The service that this local client reports to.
        private readonly ProjectService projectService;

        // A flag that we use to only register for this once.
        private bool registered = false;

        public SymbolCollectionMethodTree(Client client, ProjectService service)
            : base(client)
        {
            // Only an Audio component may be local; any other type throws before the ready-state
            // handler is subscribed.
            if (client.Details.Type != ComponentType.Audio)
            {
                throw new InvalidOperationException("Non-audio server clients should not be local to server");
            }

            projectService = service;
            ProjectClient.ReadyStateChanged += OnReadyStateChanged;
        }

        /// <summary>
        /// Both connect and disconnect only trace an error and change nothing.
        /// </summary>
        public override void DisconnectFromService()
        {
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DisconnectFromService not implemented for local client");
        }

        public override void ConnectToService()
        {
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ConnectToService not implemented for local client");
        }

        protected override void SendRequestReplyToServer(ClientWorkRequest workRequest)
        {
            ((IProjectService)projectService).ReturnRequestReply(ProjectClient.UniqueId, workRequest);
        }

        private void OnReadyStateChanged(object sender, EventArgs e)
        {
            // Once registration has happened, later ready-state changes are ignored.
            if (!registered)
            {
                registered = true;
                projectService.PrintImage(ProjectClient, this);
            }
        }
    }
}
