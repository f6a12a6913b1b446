/*
 * Handles callbacks for the one client that runs on the server itself, which must be an audio
 * server. Replies go straight to the in-process ProjectService instead of over a connection, and
 * the client's first ready-state change triggers CleanPartition once.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
    class LocalServiceCallbackHandler : ProjectServiceCallbackHandler
    {
        private readonly ProjectService projectService;
        private bool streamInserted;

        public LocalServiceCallbackHandler(Client client, ProjectService projectService) : base(client)
        {
            // Any other component type throws, so an instance always wraps an AudioServer client.
            if (client.Details.Type != ComponentType.AudioServer)
            {
                throw new InvalidOperationException("Non-audio server clients should not be local to server");
            }

            this.projectService = projectService;

            // when the local audio server client is up, we can create the inward pipe connction:
            ProjectClient.ReadyStateChanged += OnReadyStateChanged;
        }

        public override void DisconnectFromService()
        {
            Trace.TraceEvent(TraceEventType.Error, 0, "DisconnectFromService not implemented for local client");
        }

        public override void ConnectToService()
        {
            Trace.TraceEvent(TraceEventType.Error, 0, "ConnectToService not implemented for local client");
        }

        protected override void SendRequestReplyToServer(PRIRORA.ProjectLib.ClientWorkRequest workRequest)
        {
            ((IProjectService)projectService).ReturnRequestReply(ProjectClient.UniqueId, workRequest);
        }

        private void OnReadyStateChanged(object sender, EventArgs e)
        {
            // streamInserted makes CleanPartition run only on the first ready-state change; later
            // changes do nothing.
            if (!streamInserted)
            {
                streamInserted = true;
                projectService.CleanPartition(ProjectClient, this);
            }
        }
    }
}
