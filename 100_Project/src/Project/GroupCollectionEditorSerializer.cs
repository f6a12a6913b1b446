/*
 * Handles project service callbacks for an Audio Server client on the same machine as the service,
 * and rejects any other component type at construction. Replies go straight to
 * ProjectService.ReturnRequestReply by method call. The first ReadyStateChanged from the project
 * client opens its context on the service; contextOpened then stays true, so later changes are
 * ignored. ConnectToService and DisconnectFromService only log at Error level and do nothing else.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project {
    internal class GroupCollectionEditorSerializer: ProjectServiceCallbackHandler {
        private readonly ProjectService service;
        private bool contextOpened;
        public GroupCollectionEditorSerializer( Client client, ProjectService projectService )
          : base( client ) {
            if ( client.Details.Type != ComponentType.AudioServer ) throw new InvalidOperationException( "Non-audio server clients should not be local to server" );
            service = projectService;
            ProjectClient.ReadyStateChanged += OnReadyStateChanged;
        }

        public override void DisconnectFromService() {
            Trace.TraceEvent( TraceEventType.Error, 0, "DisconnectFromService not implemented for local client" );
        }

        public override void ConnectToService() {
            Trace.TraceEvent( TraceEventType.Error, 0, "ConnectToService not implemented for local client" );
        }

        protected override void SendRequestReplyToServer(ClientWorkRequest workRequest ) {
            service.ReturnRequestReply( ProjectClient.UniqueId, workRequest );
        }

        private void OnReadyStateChanged( object sender, EventArgs e ) {
            if ( !contextOpened ) {
                contextOpened = true;
                service.OpenContext( ProjectClient, this );
            }
        }
    }
}
