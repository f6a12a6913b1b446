/*
 * A per-session WCF query service: each client session gets its own instance, while all instances
 * share one static trace source. A nested class is exported through MEF as the provider for this
 * service. For each subject style the service builds a package collection from itself and a
 * deployment collection.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;
using Routing.Remote;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Severity;

namespace RoutingEngine.ClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public sealed class ConditionListServerLayout : PathAttributeServerLayout<PackageCollectionServerLayout>, XmlFileAttributeServerLayout, IQueryService
    {
        private static readonly SeverityTraceSource queryTraceSource = new SeverityTraceSource("RoutingQueryService", true);

        [Export(typeof(LineProviderServerLayout))]
        class ServiceProvider : WindowScopeServerLayout<ConditionListServerLayout, XmlFileAttributeServerLayout>
        {
        }

        protected override PackageCollectionServerLayout DisconnectDirectory(SubjectStyle style)
        {
            return new PackageCollectionServerLayout(this, DeploymentCollectionServerLayout.EnablePane(style, this)); 
        }

        /// <summary>
        /// Returns the shared static source, so every session writes to the same trace output.
        /// </summary>
        public override TraceSource colorLength
        {
            get { return queryTraceSource; }
        }
    }
}
