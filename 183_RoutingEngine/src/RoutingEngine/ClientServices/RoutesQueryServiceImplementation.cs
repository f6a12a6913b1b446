/*
 * WCF service class for routes queries that keeps one instance per client session, as PerSession
 * directs. It passes its service name and log to the base class and builds a new
 * FunctionProviderDirectoryManager for each requested subject through GenerateAction. A nested
 * descriptor type is exported through MEF under IDescribesService.
 */
namespace RoutingEngine.ClientServices {
    using System.ComponentModel.Composition;
    using System.ServiceModel;

    using PRIRORA.NetworkUtils.Platform;
    using PRIRORA.RemotingFramework;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.Severity;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class RoutesQueryServiceImplementation
        : WindowDictionaryDirectoryManager<FunctionProviderDirectoryManager>, IRoutesQueryService {
        public RoutesQueryServiceImplementation()
            : base("RoutesQueryService", Log) { }

        /// <summary>
        /// Static initializers run before any instance constructor, so Log is already set when the
        /// constructor passes it to the base, even though it is declared below.
        /// </summary>
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("RoutesQueryService");

        /// <summary>
        /// Each call builds a new manager from this service, the subject index and the value
        /// AddinSettingsDirectoryManager.AttachComponent returns for the subject style.
        /// </summary>
        protected override FunctionProviderDirectoryManager GenerateAction(
            SubjectStyle subjectStyle,
            int subjectIndex) {
            return new FunctionProviderDirectoryManager(
                this,
                subjectIndex,
                AddinSettingsDirectoryManager.AttachComponent(subjectStyle, this));
        }

        [Export(typeof(IDescribesService))]
        private class ServiceDescription
            : ServiceDescriptor<RoutesQueryServiceImplementation, IRoutesQueryService> { }
    }
}
