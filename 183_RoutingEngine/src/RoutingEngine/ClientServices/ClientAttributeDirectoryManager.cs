/*
 * Serves routing query requests as a per-session WCF service. The base class's GenerateAction hook
 * creates a DomainManagerDirectoryManager for each subject style and id. The group-names source
 * reaches those managers through a static field. MEF fills that field when it builds the exported
 * Descriptor, whose importing constructor receives the shared GroupNamesContext. GenerateAction
 * reads the field, so the descriptor must be composed before any session creates a manager.
 */
namespace RoutingEngine.ClientServices
{
    using System.ComponentModel.Composition;
    using System.ServiceModel;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.RoutingEngine.ClientServices.Querying;
    using PRIRORA.Severity;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.NetworkUtils.Platform;
    using PRIRORA.UtilsLib;
    using PRIRORA.RemotingFramework;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class ClientAttributeDirectoryManager : WindowDictionaryDirectoryManager<DomainManagerDirectoryManager>, IRoutingQueryService
    {
        /// <summary>
        /// Set only by the Descriptor constructor and shared by all sessions, since
        /// GroupNamesContext is a single MEF-shared part.
        /// </summary>
        private static GroupNamesContext groupNamesContext;
        public ClientAttributeDirectoryManager() : base("RoutingQueryService", traceSource)
        {
        }
      
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RoutingQueryService");

        /// <summary>
        /// A null domain from the conversion maps to Address.FullyMasked rather than to null.
        /// </summary>
        Address IRoutingQueryService.GetSubjectDomainAddress(Subject subject) => ConvertSubjectToDomain(subject)?.Address ?? Address.FullyMasked;

        protected override DomainManagerDirectoryManager GenerateAction(SubjectStyle subjectStyle, int id) => new DomainManagerDirectoryManager(this, id, AddinSettingsDirectoryManager.AttachComponent(subjectStyle, this), groupNamesContext.GroupNamesSpecifier);

        [PartCreationPolicy(CreationPolicy.Shared)]
        [Export]
        private class GroupNamesContext
        {
            [ImportingConstructor]
            private GroupNamesContext([Import(AllowDefault = true)] ISpecifiesGroupNames groupNamesSpecifier) => GroupNamesSpecifier = groupNamesSpecifier;

            public ISpecifiesGroupNames GroupNamesSpecifier { get; }
        }

        [Export(typeof(IDescribesService))]
        private class Descriptor : PRIRORA.RemotingFramework.ServiceDescriptor<ClientAttributeDirectoryManager, IRoutingQueryService>
        {
            [ImportingConstructor]
            private Descriptor(GroupNamesContext context) => groupNamesContext = context;
        }
    }
}
