/*
 * Serves a client that runs in the same process as the ProjectService, so request replies go to
 * the service by a direct method call instead of over a connection. Only RemoteTransferClient
 * clients are accepted; the constructor throws for any other type. The first ReadyStateChanged
 * registers the client with the service through SaveAddin. The savedToService flag stops later
 * changes from registering it again.
 */
namespace Project
{
    using System;
    using System.Diagnostics;
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;

    internal class LocalClientCallbackHandler : ProjectServiceCallbackHandler
    {
        private readonly ProjectService projectService;
        private bool savedToService;

        public LocalClientCallbackHandler(Client client, ProjectService service)
            : base(client)
        {
            if (client.Details.Type != ComponentType.RemoteTransferClient)
            {
                throw new InvalidOperationException("Non-audio server clients should not be local to server");
            }

            projectService = service;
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
            ((IProjectService)projectService).ReturnRequestReply(ProjectClient.UniqueId, workRequest);
        }

        private void OnReadyStateChanged(object sender, EventArgs e)
        {
            if (!savedToService)
            {
                savedToService = true;
                projectService.SaveAddin(ProjectClient, this);
            }
        }
    }
}
