using System;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    /// Local-only callback handler for the audio server: replies go straight to the in-process
    /// service instead of over a WCF channel, so connect and disconnect have nothing to do.
    /// </summary>
    internal class TeltanexListDatabaseEditor : ProjectServiceCallbackHandler
    {
        private readonly ProjectService source;

        /// <summary>
        /// Construct a local client that handles local responses from the audio server (not via WCF channel) in a
        /// similar fashion as a WCF channel client does for remote responses.
        /// </summary>
        /// <param name="localClient">The local client object.</param>
        /// <param name="localProjectService">The local project service object.</param>
        public TeltanexListDatabaseEditor(Client localClient, ProjectService localProjectService)
            : base(localClient)
        {
            // Only the audio server may be local to the server; any other component type fails
            // construction before any event is subscribed.
            if (localClient.Details.Type != NetworkTypes.ComponentType.AUDIO_SERVER)
            {
                throw new InvalidOperationException("Non-audio server clients should not be local to server");
            }

            // link this local client to the edge
            this.source = localProjectService;

            // Registration with the service waits until the client reports ready, so the service
            // never receives a callback for a client that cannot yet communicate.
            ProjectClient.ReadyStateChanged += this.AddWindow;
        }

        /// <summary>
        /// Unused for a local client.
        /// </summary>
        public override void DisconnectFromService()
        {
            // Logged as an error rather than thrown, so callers that disconnect every handler keep
            // going past the local one.
            Trace.TraceEvent(TraceEventType.Error, 0, "DisconnectFromService not implemented for local client");
        }

        /// <summary>
        /// Unused for a local client.
        /// </summary>
        public override void ConnectToService()
        {
            Trace.TraceEvent(TraceEventType.Error, 0, "ConnectToService not implemented for local client");
        }

        /// <summary>
        /// Send a request reply to the server/edge - in this case the request is handled locally by calling the method
        /// directly on this server/edge object.
        /// </summary>
        /// <param name="workRequest">The work request.</param>
        protected override void SendRequestReplyToServer(ClientWorkRequest workRequest)
        {
            ((IProjectService)this.source).ReturnRequestReply(this.ProjectClient.UniqueId, workRequest);
        }

        /// <summary>
        /// Guards against ReadyStateChanged firing more than once; without it the same handler
        /// would be deployed to the service repeatedly.
        /// </summary>
        bool done = false;
        /// <summary>
        /// Event handler for when the local client is ready for communications.  Create a local channel to the edge
        /// and register this object as a callback with the edge.
        /// </summary>
		private void AddWindow(object sender, EventArgs e)
        {
            // The flag is set before DeployVector runs, so a ready event raised during that call
            // does not register the handler a second time.
            if (!done)
            {
                done = true;
                // register us as a callback with edge
                source.DeployVector(ProjectClient, this);
            }
        }
    }
}
