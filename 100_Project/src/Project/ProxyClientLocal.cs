using System;
using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtilsLib;
using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    /// Proxy for a control client running inside the server process, so replies go straight to the
    /// service object rather than over a WCF callback channel.
    /// </summary>
    internal class ProxyClientLocal : ProjectServiceCallbackHandler
    {
        private readonly ProjectService server;

        private bool registered;

        // Construct an instance of a proxy client which is local to the Server, 
        // rather than a remote client who communicates via WCF.
        // necessarily, it will be of a type of client which requires only Control capabilities, so is
        // a proxy for a 'remote control' client. 
        public ProxyClientLocal(Client client, ProjectService server)
            : base(client)
        {
            // Protect against development accident
            if (client.Details.Type != ComponentType.RemControl)
            {
                // Only control-type clients may be local; any other type fails construction here.
                throw new InvalidOperationException("Non-audio server clients should not be local to server");
            }

            this.server = server;

            // Connect for notifications.
            ProjectClient.ReadyStateChanged += this.OnReadyStateChanged;
        }

        // Local Proxy clients cannot be told about remote disconnection
        public override void DisconnectFromService()
        {
            // Logged as an error rather than thrown, so callers that treat all clients alike keep
            // running.
            Trace.TraceEvent(TraceEventType.Error, 0, "DisconnectFromService not implemented for local client");
        }

        // Local Proxy clients cannot be told about remote connection
        public override void ConnectToService()
        {
            Trace.TraceEvent(TraceEventType.Error, 0, "ConnectToService not implemented for local client");
        }

        /// <summary>
        /// The reply is routed through the service interface, tagged with this client's unique id,
        /// as a remote reply would be.
        /// </summary>
        protected override void SendRequestReplyToServer(ClientWorkRequest reply)
        {
            ((IProjectService)server).ReturnRequestReply(ProjectClient.UniqueId, reply);
        }

        /// <summary>
        /// Registers this proxy with the server once, on the first ready-state change; later
        /// changes are ignored because the flag is never cleared.
        /// </summary>
        private void OnReadyStateChanged(object sender, EventArgs e)
        {
            if (!registered)
            {
                registered = true;

                server.ChangeAddin(ProjectClient, this);
            }
        }
    }
}
