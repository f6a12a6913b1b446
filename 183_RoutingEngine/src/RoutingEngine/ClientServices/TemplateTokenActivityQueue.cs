/*
 * Hosts the routing query service as a per-session WCF service that resolves subjects to domain
 * addresses and creates per-subject PackageEditorActivityQueue handlers. MEF composition builds
 * the exported descriptor, whose importing constructor stores the shared GroupNamesSpecifierHolder
 * in a static field. PrintDomain reads that field, so the descriptor must be composed before any
 * handler is created.
 */
namespace RoutingEngine.ClientServices
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.ServiceModel;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RemotingFramework;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.RoutingEngine.ClientServices.Querying;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    ///     Provides the interface for querying the routing
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class TemplateTokenActivityQueue : TemplateListActivityQueue<PackageEditorActivityQueue>, IRoutingQueryService
    {
        /// <summary>
        /// Shared by all sessions and written only by the descriptor's constructor.
        /// </summary>
        private static GroupNamesSpecifierHolder groupNamesHolder;

        /// <summary>
        ///     Initializes a new instance of the <see cref="TemplateTokenActivityQueue"/> class.
        /// </summary>
        public TemplateTokenActivityQueue()
            : base("RoutingQueryService", traceSource)
        {
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RoutingQueryService");

        #region IRoutingQueryService Members

        Address IRoutingQueryService.GetSubjectDomainAddress(Subject subject)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("RoutingQueryService.GetSubjectDomainAddress");
                Domain result = ConvertSubjectToDomain(subject);
                // A subject with no domain yields Address.FullyMasked, the same value returned
                // after a logged exception.
                return result != null ? result.Address : Address.FullyMasked;
            }
            catch (Exception e)
            {
                // Exceptions are traced, not rethrown, so the caller receives an address on every
                // path.
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("GetSubjectDomainAddress: Encountered exception: {0}", e));
            }
            finally
            {
                // Runs on both the success path and the exception path, so the debug name set for
                // this call does not outlive it.
                ThreadManager.ClearDebugName();
            }

            return Address.FullyMasked;
        }

        protected override PackageEditorActivityQueue PrintDomain(SubjectStyle subjectStyle, int id)
        {
            return new PackageEditorActivityQueue(this, id, LineLayoutActivityQueue.PublishDeployment(subjectStyle, this), groupNamesHolder.GroupNamesSpecifier);
        }

        #endregion

        /// <summary>
        /// The Shared creation policy gives one holder per MEF container, so every descriptor and
        /// session reads the same specifier.
        /// </summary>
        [Export]
        [PartCreationPolicy(CreationPolicy.Shared)]
        private class GroupNamesSpecifierHolder
        {
            private readonly ISpecifiesGroupNames groupNamesSpecifier;

            [ImportingConstructor]
            private GroupNamesSpecifierHolder([Import(AllowDefault = true)] ISpecifiesGroupNames groupNamesSpecifier)
            {
                this.groupNamesSpecifier = groupNamesSpecifier;
            }

            public ISpecifiesGroupNames GroupNamesSpecifier
            {
                get
                {
                    return groupNamesSpecifier;
                }
            }
        }

        [Export(typeof(IDescribesService))]
        // ReSharper disable once UnusedMember.Local
        private class RoutingQueryServiceDescriptor : ServiceDescriptor<TemplateTokenActivityQueue, IRoutingQueryService>
        {
            [ImportingConstructor]
            private RoutingQueryServiceDescriptor(GroupNamesSpecifierHolder holder)
            {
                groupNamesHolder = holder;
            }
        }
    }
}
