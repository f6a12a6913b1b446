/*
 * Handles callbacks for the audio server client that runs inside the server process, so no service
 * connection exists. Replies are handed straight to projectService, and the connect and disconnect
 * calls only log an error. The constructor rejects any other component type. The first
 * ReadyStateChanged from the client triggers projectService.ResolveMethod, once per handler.
 */
using System;
using System.Diagnostics;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class LocalClientCallbackHandler : ProjectServiceCallbackHandler
    {
        private readonly ProjectService projectService;
        private bool hasBeenReady;

        public LocalClientCallbackHandler(Client client, ProjectService projectService)
            : base(client)
        {
            if (client.Details.Type != PRIRORA.NetworkTypes.ComponentType.AudioServer) throw new InvalidOperationException("Non-audio server clients should not be local to server");
            this.projectService = projectService;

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

        protected override void SendRequestReplyToServer(ClientWorkRequest workRequest)
        {
            projectService.ReturnRequestReply(ProjectClient.UniqueId, workRequest);
        }

        private void OnReadyStateChanged(object sender, EventArgs e)
        {
            // Only act the first time our client has gone to ready.
            if (hasBeenReady) return; // already done  
            // Set before calling ResolveMethod, so a ready event raised during that call on the
            // same thread returns early.
            hasBeenReady = true;

            projectService.ResolveMethod(ProjectClient, this);
        }
    }
}
