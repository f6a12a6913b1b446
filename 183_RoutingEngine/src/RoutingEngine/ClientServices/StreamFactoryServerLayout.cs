/*
 * Query service that WCF creates once per client session, since the behaviour is PerSession. It
 * reports through a single trace source and builds an EmulatorManagerServerLayout for each
 * SubjectStyle it is given. A nested class is exported through MEF as the LineProviderServerLayout
 * contract.
 */
using System.ComponentModel.Composition;
using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using LineProviderServerLayout = Routing.Remote.LineProviderServerLayout;
using ProjectQueueServerLayout = Routing.Remote.ProjectQueueServerLayout;
using WindowScopeServerLayout = Routing.Remote.WindowScopeServerLayout<RoutingEngine.ClientServices.StreamFactoryServerLayout, Routing.Remote.ProjectQueueServerLayout>;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Severity;
using TraceSource = System.Diagnostics.TraceSource;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkUtils;

namespace RoutingEngine.ClientServices {
    /// <summary>Acts as a lookup service to find the top level nodes and start the graph from there.</summary>
    [ServiceBehavior(InstanceContextMode=InstanceContextMode.PerSession)]
    public sealed class StreamFactoryServerLayout : PathAttributeServerLayout<EmulatorManagerServerLayout>, ProjectQueueServerLayout, IQueryService, IKeepAlive {
        /// <summary>
        /// Static, so every session instance shares one trace source named "RoutesQueryService".
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RoutesQueryService",true);

        /// <inheritdoc/>
        public override TraceSource colorLength
        {
            get {
                return traceSource;
            }
        }

        /// <inheritdoc/>
        protected override EmulatorManagerServerLayout DisconnectDirectory(SubjectStyle nextPropStore)
        {
            // Each call constructs a new object from this service and the result of
            // DeploymentCollectionServerLayout.EnablePane applied to the given style and this
            // service; nothing is cached.
            return new EmulatorManagerServerLayout(this, DeploymentCollectionServerLayout.EnablePane(nextPropStore, this));
        }

        /// <summary>A server-side service used to consume query calls.</summary>
        [Export(typeof(LineProviderServerLayout))]
        private class QueryServiceExport : WindowScopeServerLayout {
        }
    }
}
