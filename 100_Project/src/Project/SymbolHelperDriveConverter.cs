/*
 * Callback handler for an audio server client that holds the ProjectService object directly.
 * Replies go straight to the service object rather than through a connection, and the first
 * ready-state change asks the service to clean its partition. Connecting and disconnecting only
 * trace an error.
 */
using System;
using System.Diagnostics;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;

namespace Project
{
    internal class SymbolHelperDriveConverter : ProjectServiceCallbackHandler 
    {
        private readonly ProjectService projectService;
        /// <summary>
        /// Set on the first ready-state change so CleanPartition runs only once per instance.
        /// </summary>
        private bool partitionCleaned;

        public SymbolHelperDriveConverter(Client client,ProjectService service) : base(client)
        {
            // Construction for any other component type throws.
            if (client.Details.Type != ComponentType.AudioServer)
            {
                throw new InvalidOperationException("Non-audio server clients should not be local to server");
            }
            projectService = service;
            ProjectClient.ReadyStateChanged+=OnReadyStateChanged;
        }

        public override void DisconnectFromService()
        {
            Trace.TraceEvent(TraceEventType.Error,0, "DisconnectFromService not implemented for local client");
        }

        public override void ConnectToService()
        {
            Trace.TraceEvent(TraceEventType.Error,0, "ConnectToService not implemented for local client");
        }

        protected override void SendRequestReplyToServer(ClientWorkRequest workRequest)
        {
            ((IProjectService)projectService).ReturnRequestReply(ProjectClient.UniqueId, workRequest);
        }

        private void OnReadyStateChanged(object sender,EventArgs e)
        {
            if (!partitionCleaned)
            {
                partitionCleaned = true;
                projectService.CleanPartition(ProjectClient, this);
            }
        }
    }
}
