using System.ComponentModel.Composition;
using System.ServiceModel;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RemotingFramework;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
    /// <summary>
    /// A service that delivers terms of reference for routes of
    /// incoming and outgoing domains.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public sealed class RoutesQueryService : QueryService<RoutesQuerySession>,
        IRoutesQueryService
    {
        private static readonly SeverityTraceSource Tracer = new("RoutesQueryService");

        public RoutesQueryService() : base("RoutesQueryService", Tracer)
        {
        }

        protected override RoutesQuerySession BuildSession(SubjectStyle style)
        {
            var subjectsMapper = style.CreateMapper(this);
            return new RoutesQuerySession(this, subjectsMapper);
        }

        [Export(typeof(IDescribesService))]
        class Descriptor : ServiceDescriptor<RoutesQueryService, IRoutesQueryService> { }
    }
}
