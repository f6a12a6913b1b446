/*
 * Exposes auto-routing as a per-session service: each client call to MakeAutoRoute is matched by
 * session id to an AutoRoutingSession, which does the routing and reports its own failures.
 * CreateSession builds those sessions, giving each one this service as its context and its own
 * subjects-to-domains mapper. Exceptions never leave the RPC; they are traced and dropped.
 * Outgoing messages go to clients through SendMessage.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// One service instance is created per client session, and ConcurrencyMode.Single stops calls
    /// into the same instance from running at once.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession,
        ConcurrencyMode = ConcurrencyMode.Single)]
    internal sealed class AutoRoutingService :
        MultipleSessionServiceBase<AutoRoutingSession, IRoutingServiceCallback>,
        IAutoRoutingService
    {
        #region Life Cycle

        public AutoRoutingService()
            : base(serviceName: "AutoRoutingService", traceSource: AutoRoutingService.s_traceSource)
        {
        }

        #region Registration

        /// <summary>
        /// The MEF export lets a composition container find this service as an IDescribesService;
        /// the empty body takes everything from the generic base.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class Descriptor :
            ServiceDescriptor<AutoRoutingService, IAutoRoutingService>
        {
        }

        #endregion // Registration

        #endregion // Life Cycle

        private static readonly SeverityTraceSource s_traceSource =
            new SeverityTraceSource("AutoRoutingService");

        #region Event Sending

        public override void SendMessage(MsgEventArgs message)
        {
            // The message is wrapped in a call to ProcessMessage on the callback and handed to the
            // base class's MakeAnnouncement.
            MakeAnnouncement(service => service.ProcessMessage(message));
        }

        #endregion // Event Sending

        #region Implementation

        protected override AutoRoutingSession CreateSession(SubjectStyle subjectStyle, int sessionId)
        {
            return new AutoRoutingSession(this, sessionId,
                new AutoRoutingSubjectsToDomainsMapper(this));
        }

        #region RPCs

        public void MakeAutoRoute(AutoRoute[] autoRoutes, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AutoRoutingService.MakeAutoRoute");

                // An unknown session id means the request is ignored without any reply; the bool
                // from MakeAutoRoutes is discarded.
                if (TryGetCurrentSession(sessionId, out var r))
                    r.MakeAutoRoutes(autoRoutes);
            }
            catch (Exception ex)
            {
                // The exception is traced as an error and swallowed, so the caller never gets a
                // fault from this call.
                AutoRoutingService.s_traceSource.TraceEvent(TraceEventType.Error, 0,
                    string.Format("MakeAutoRoute: Encountered exception: {0}", ex));
            }
            finally
            {
                // Sits in finally so the debug name set above is cleared even when the session
                // throws.
                ThreadManager.ClearDebugName();
            }
        }

        #endregion // RPCs

        #endregion // Implementation
    }
}
