/*
 * Exposes the routes query contract as a WCF service with one instance per session.
 * CreateClientManager builds a MultipleClientManager for each session id, giving it QuerySubjects
 * created from the requested subject style and tied to this service instance. The nested
 * descriptor is exported through MEF as IDescribesService so the hosting framework can discover
 * the service type and its contract.
 */
namespace RoutingEngine.ClientServices
{
    using System.ComponentModel.Composition;
    using System.ServiceModel;

    using PRIRORA.SolraLor;
    using PRIRORA.RemotingFramework;
    using PRIRORA.Routing.Remote;

    using PRIRORA.Severity;

    using PRIRORA.NetworkUtils.Platform;
    using PRIRORA.Routing.Remote.Querying;

    /// <summary>
    ///     The routes query session, providing routes query service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class RoutesQueryService
        : MultipleSessionService<MultipleClientManager>, IRoutesQueryService
    {
        #region Static Fields

        /// <summary>
        /// A single static trace source is shared by every session instance. It is handed to the
        /// base constructor together with the service name.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource
            = new SeverityTraceSource(nameof(RoutesQueryService));

        #endregion Static Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RoutesQueryService"/> class. 
        /// </summary>
        public RoutesQueryService() :base(nameof(RoutesQueryService), TraceSource) { }

        #endregion Constructors and Destructors

        #region Class Methods

        protected override MultipleClientManager CreateClientManager(SubjectStyle subjectStyle, int sessionId)
        {
            // Each manager gets its own subjects object, so subjects chosen in one session do not
            // mix with those of another.
            return new MultipleClientManager(this, sessionId, QuerySubjectsFactory.Create(subjectStyle, this));
        }

        [Export(typeof(IDescribesService))]
        private class RoutesQueryServiceDescriptor : ServiceDescriptor<RoutesQueryService, IRoutesQueryService> { }
        #endregion Class Methods
    }
}
