/*
 * Adapts a client that runs inside the server process to the callback handler base: replies go
 * straight to the given service instead of over a connection, connect and disconnect only log an
 * error, and the first ready-state change registers this handler with the service.
 */
using System;
using PRIRORA.ProjectLib;

namespace Project
{
    class MenuDictionaryConditionSet : ProjectServiceCallbackHandler
    {
        readonly ProjectService service;
        bool registered;

        public MenuDictionaryConditionSet(Client client, ProjectService service) : base(client)
        {
            if (client.Details.Type != PRIRORA.NetworkTypes.ComponentType.AUDIO)
            {
                throw new InvalidOperationException("Non-audio server clients should not be local to server");
            }
            this.service = service;

            ProjectClient.ReadyStateChanged += OnReadyStateChanged;
        }

        public override void DisconnectFromService() => Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,"DisconnectFromService not implemented for local client");

        public override void ConnectToService() => Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,"ConnectToService not implemented for local client");

        protected override void SendRequestReplyToServer(ClientWorkRequest workRequest) => service.ReturnRequestReply(ProjectClient.UniqueId, workRequest);

        void OnReadyStateChanged(object sender, EventArgs e)
        {
            // The flag makes later ready-state changes do nothing, so UncheckBuilder runs at most
            // once per instance.
            if (!registered)
            {
                registered = true;
                service.UncheckBuilder(ProjectClient,this);
            }
        }
    }
}
