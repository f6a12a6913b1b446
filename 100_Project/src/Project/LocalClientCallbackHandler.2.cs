using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    /// Callback handler for an audio server client running locally to the server, passing replies straight to the service
    /// </summary>
    internal class LocalClientCallbackHandler : ProjectServiceCallbackHandler
    {
        private readonly ProjectService service;        //!< The service that replies are passed to
        private bool readyHandled;                      //!< True once the service has been told about the ready client

        /// <summary>
        /// Set up the handler for a local audio server client
        /// </summary>
        /// <param name="client">The local client</param>
        /// <param name="service">The service to talk to</param>
        public LocalClientCallbackHandler(Client client, ProjectService service) : base(client)
        {
            // Only audio servers may run in the server's process; other types throw here.
            if (client.Details.Type != ComponentType.AUDIOSERVER)
            {
                throw new InvalidOperationException("Non-audio server clients should not be local to server");
            }

            this.service = service;
            // This handler is subscribed to the client's ReadyStateChanged event in the
            // constructor.
            ProjectClient.ReadyStateChanged += OnReadyStateChanged;

        }   // end of LocalClientCallbackHandler constructor

        /// <summary>
        /// Not supported for a local client
        /// </summary>
        public override void DisconnectFromService()
        {
            // Local clients have no channel to open or close, so these overrides only log.
            Trace.TraceEvent(TraceEventType.Error, 0, "DisconnectFromService not implemented for local client");
        }

        /// <summary>
        /// Not supported for a local client
        /// </summary>
        public override void ConnectToService()
        {
            Trace.TraceEvent(TraceEventType.Error, 0, "ConnectToService not implemented for local client");
        }

        /// <summary>
        /// Passes the reply to a work request directly to the service
        /// </summary>
        /// <param name="workRequest">The request being replied to</param>
        protected override void SendRequestReplyToServer(ClientWorkRequest workRequest)
        {
            ((IProjectService)service).ReturnRequestReply(ProjectClient.UniqueId, workRequest);
        }

        /// <summary>
        /// The first time the client becomes ready, tells the service about it
        /// </summary>
        /// <param name="sender">The client</param>
        /// <param name="args">Not used</param>
        private void OnReadyStateChanged(object sender, EventArgs args)
        {
            // Ready may change many times, but ClearForm runs only on the first.
            if (!readyHandled)
            {
                readyHandled = true;
                service.ClearForm(ProjectClient, this);
            }
        }   // end of OnReadyStateChanged

    }   // end of class LocalClientCallbackHandler
}
