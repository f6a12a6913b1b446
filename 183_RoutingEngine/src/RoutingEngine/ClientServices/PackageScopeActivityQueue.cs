namespace RoutingEngine.ClientServices
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.ServiceModel;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RemotingFramework;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.Routing.Remote.Routing;
    using PRIRORA.RoutingEngine.ClientServices.Subjects;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Auto-routing service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    internal sealed class PackageScopeActivityQueue : MethodTypeActivityQueue<NodeCollectionActivityQueue, IRoutingServiceCallback>, IAutoRoutingService
    {
        /// <summary>
        /// The trace source for this class.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("AutoRoutingService");

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageScopeActivityQueue"/> class.
        /// </summary>
        public PackageScopeActivityQueue()
            : base("AutoRoutingService", traceSource)
        {
        }

        /// <summary>
        /// Sends a message to the client.
        /// </summary>
        /// <param name="message">The message to send.</param>
        public override void SendMessage(MsgEventArgs message)
        {
            // Messages go to the client through the callback channel of this per-session service.
            this.MakeAnnouncement(callback => callback.ProcessMessage(message));
        }

        protected override NodeCollectionActivityQueue PrintDomain(SubjectStyle subjectStyle, int sessionId)
        {
            // The subject style is ignored here: auto-routing always uses the automatic mapper.
            return new NodeCollectionActivityQueue(this, sessionId, new AutoRoutingSubjectsToDomainsMapper(this));
        }

        /// <summary>
        /// Makes a route between the specified subjects and domains.
        /// </summary>
        /// <param name="autoRoutes">
        /// The requested routes.
        /// </param>
        /// <param name="sessionId">
        /// The id of the session for which the routes should be made.
        /// </param>
        public void MakeAutoRoute(AutoRoute[] autoRoutes, int sessionId)
        {
            // Every failure is logged and swallowed, so the client never gets a fault from this
            // call.
            try
            {
                ThreadManager.AddAndSetDebugName("AutoRoutingService.MakeAutoRoute");

                NodeCollectionActivityQueue context;

                // If there is no session context for the given id, the request is dropped without
                // a response.
                if (CheckReference(sessionId, out context))
                {
                    context.CheckClientAndFindStore(autoRoutes);
                }
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("MakeAutoRoute: Encountered exception: {0}", exception));
            }
            finally
            {
                // The debug name is cleared on every path, so the pooled thread does not keep this
                // label.
                ThreadManager.ClearDebugName();
            }
        }

        [Export(typeof(IDescribesService))]
        private class AutoRoutingServiceDescriptor : ServiceDescriptor<PackageScopeActivityQueue, IAutoRoutingService>
        {
        }
    }
}
