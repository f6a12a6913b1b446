/*
 * Hosts the routes query service as a per-session WCF service, so each session gets its own
 * instance. The base class receives the service name and the shared trace source, and the
 * PrintDomain override supplies the per-subject FunctionContextActivityQueue objects. The nested
 * descriptor exports the service to MEF as an IDescribesService.
 */
namespace RoutingEngine.ClientServices
{
    using System.ComponentModel.Composition;
    using System.ServiceModel;

    using PRIRORA.RemotingFramework;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.Severity;

    /// <summary>
    ///     Provides the interface for querying the routes
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class ComponentSerializerActivityQueue : TemplateListActivityQueue<FunctionContextActivityQueue>, IRoutesQueryService
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ComponentSerializerActivityQueue"/> class.
        /// </summary>
        public ComponentSerializerActivityQueue()
            : base("RoutesQueryService", traceSource)
        {
        }

        /// <summary>
        /// Static readonly, so it is initialized before the first constructor call passes it to the
        /// base class.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RoutesQueryService");

        /// <summary>
        /// Each handler receives this service, the id, and the LineLayoutActivityQueue object built
        /// for the given subject style.
        /// </summary>
        protected override FunctionContextActivityQueue PrintDomain(SubjectStyle subjectStyle, int id)
        {
            return new FunctionContextActivityQueue(this, id, LineLayoutActivityQueue.PublishDeployment(subjectStyle, this));
        }

        [Export(typeof(IDescribesService))]
        // ReSharper disable once UnusedMember.Local
        private class RoutesQueryServiceDescriptor : ServiceDescriptor<ComponentSerializerActivityQueue, IRoutesQueryService>
        {
        }
    }
}
