/*
 * WCF service that applies a batch of subject-to-target auto routes for one client session. Each
 * session gets a TextFileTypeOutlineAttribute built by ExtractDeployment. MakeAutoRoute looks that
 * session up through HideDrive and hands it the routes. Client messages go out as
 * IRoutingServiceCallback.ProcessMessage calls. The ServiceBehavior gives one service instance per
 * WCF session, and that instance handles one call at a time.
 */
using System;
using System.ComponentModel.Composition;
using System.ServiceModel;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Severity;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Route subjects to domains.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    sealed class MemoryDictionaryOutlineAttribute : IconQueueOutlineAttribute<TextFileTypeOutlineAttribute, IRoutingServiceCallback>, IAutoRoutingService
    {
        public MemoryDictionaryOutlineAttribute() : base("AutoRoutingService", traceSource)
        {
        }

        /// <summary>
        /// Static, so it is already initialized when the constructor passes it to the base class.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("AutoRoutingService");

        public override void SendMessage(MsgEventArgs message)
        {
            this.MakeAnnouncement(callback => callback.ProcessMessage(message));
        }

        /// <summary>
        /// Exported through MEF as IDescribesService, pairing this class with the
        /// IAutoRoutingService contract.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class ServiceDescription : ServiceDescriptor<MemoryDictionaryOutlineAttribute, IAutoRoutingService>
        {
        }

        protected override TextFileTypeOutlineAttribute ExtractDeployment(SubjectStyle subjectStyle, int sessionId)
        {
            // subjectStyle plays no part here: each session gets a new
            // AutoRoutingSubjectsToDomainsMapper over this service, which also serves as the
            // session context.
            return new TextFileTypeOutlineAttribute(this, sessionId, new AutoRoutingSubjectsToDomainsMapper(this));
        }

        /// <summary>
        /// Routes each subject address to its target address.
        /// </summary>
        /// <param name="autoRoutes">Collection of subject --> target associations.</param>
        /// <param name="sessionId">Session identifier.</param>
        public void MakeAutoRoute(AutoRoute[] autoRoutes, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AutoRoutingService.MakeAutoRoute");

                TextFileTypeOutlineAttribute session;
                // When HideDrive yields no session the call does nothing. The bool from
                // SplitPluginAndReplacePage is not passed back, so the client learns of failures
                // through the error messages the session sends.
                if (this.HideDrive(sessionId, out session))
                {
                    session.SplitPluginAndReplacePage(autoRoutes);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are traced and not rethrown, so they do not reach the WCF caller as a
                // fault.
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("MakeAutoRoute: Encountered exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
