/*
 * A callback handler for an audio-server client running in the same process as the ProjectService.
 * Work-request replies go straight to the service through IProjectService.ReturnRequestReply, and
 * connecting or disconnecting only logs an error. The first ready-state change of the client asks
 * the service to dispose of this handler.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    class LocalServiceCallbackHandler : ProjectServiceCallbackHandler
    {
        public LocalServiceCallbackHandler (Client client, ProjectService projectService)
            : base (client)
        {
            // Only AudioServer clients can be local; any other type makes the constructor throw.
            if (client.Details.Type != ComponentType.AudioServer)
                throw new InvalidOperationException ("Non-audio server clients should not be local to server");
            this.projectService = projectService;
            ProjectClient.ReadyStateChanged += OnReadyStateChanged;
        }
        public override void DisconnectFromService ()
        {
            Trace.TraceEvent (TraceEventType.Error, 0,
                              "DisconnectFromService not implemented for local client");
        }
        public override void ConnectToService ()
        {
            Trace.TraceEvent (TraceEventType.Error, 0,
                              "ConnectToService not implemented for local client");
        }
        protected override void SendRequestReplyToServer (ClientWorkRequest workRequest)
        {
            ((IProjectService) projectService).ReturnRequestReply (ProjectClient.UniqueId, workRequest);
        }
        private readonly ProjectService projectService;
        private bool disposeRequested;
        private void OnReadyStateChanged (object sender, EventArgs e)
        {
            // The flag makes sure DisposeResource runs only once, however many times
            // ReadyStateChanged fires.
            if (! disposeRequested)
            {
                disposeRequested = true;
                projectService.DisposeResource (ProjectClient, this);
            }
        }
    }
}
