/*
 * Handles project-service callbacks for an Audio Server client by calling the given project
 * service object directly; connect and disconnect only log an error. The constructor subscribes to
 * the client's ready-state changes, the first of which registers the client and this handler with
 * the service. Request replies go straight to the service under the client's unique id.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class LocalServerCallbackHandler : ProjectServiceCallbackHandler
    {
        public LocalServerCallbackHandler(Client client, ProjectService projectService) : base(client)
        {
            // Any other client type fails construction before the service is stored or the event
            // subscribed.
            if (client.Details.Type != ComponentType.AudioServer)
            {
                throw new InvalidOperationException("Non-audio server clients should not be local to server");
            }

            this.projectService = projectService;
            ProjectClient.ReadyStateChanged += OnReadyStateChanged;
        }

        public override void DisconnectFromService()
        {
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                             "DisconnectFromService not implemented for local client");
        }


        public override void ConnectToService()
        {
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                             "ConnectToService not implemented for local client");
        }


        protected override void SendRequestReplyToServer(ClientWorkRequest workRequest)
        {
            ((IProjectService)projectService).ReturnRequestReply(ProjectClient.UniqueId, workRequest);
        }


        private void OnReadyStateChanged(object sender, EventArgs e)
        {
            // Registration happens only once; later ready-state changes are ignored.
            if (!registered)
            {
                registered = true;
                projectService.RegisterLocalClient(ProjectClient, this);
            }
        }


        private readonly ProjectService projectService;

        private bool registered;
    }
}
