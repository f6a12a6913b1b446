using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;

using PRIRORA.SolraLor;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Severity;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// A routing query service that individual query clients connect to in order to locate
    /// the service to be queried for a given subject.
    /// </summary>
    ///
    /// <remarks>
    /// <para>
    /// It is intended that the <see cref="IRoutingQueryService"/> and other services provided by this class
    /// will be used by remote clients to locate and query the appropriate <see cref="IQueryService"/>'s for
    /// given subjects.
    /// </para>
    ///
    /// <para>
    /// All of the services provided by this service are designed for one session per instance service
    /// behavior.  That is, the underlying service instance will be attached to a session and used for every
    /// service call for that session.
    /// </para>
    /// </remarks>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    sealed class RoutingQueryService : DeploymentStreamDriveConverter<ToolboxListDriveConverter>, IRoutingQueryService, IQueryService, IMultipleSessionService, IKeepAlive, ISubscribesServiceCallbacks
    {
        /// <summary>
        /// MEF shares one instance of this holder, so every session's service reads the same
        /// optional group-name specifier.
        /// </summary>
        [Export]
        [PartCreationPolicy(CreationPolicy.Shared)]
        private class GroupNamesSpecifierHolder
        {
            [ImportingConstructor]
            private GroupNamesSpecifierHolder([Import(AllowDefault = true)]ISpecifiesGroupNames groupNamesSpecifier) { GroupNamesSpecifier = groupNamesSpecifier; }

            public ISpecifiesGroupNames GroupNamesSpecifier { get; private set; }
        }

        /// <summary>
        /// Set by the Descriptor's importing constructor, so it stays null until MEF has composed
        /// that descriptor; CloseToolbar dereferences it.
        /// </summary>
        static GroupNamesSpecifierHolder groupNamesHolder;

        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<RoutingQueryService, IRoutingQueryService>
        {
            [ImportingConstructor]
            private Descriptor(GroupNamesSpecifierHolder holder)
            {
                // A static field is needed because WCF constructs each per-session instance
                // through the parameterless constructor, which cannot receive imports.
                RoutingQueryService.groupNamesHolder = holder;
            }
        }

        /// <summary>
        /// Constructs a new instance of the <see cref="RoutingQueryService"/> class.
        /// </summary>
        public RoutingQueryService()
            : base("RoutingQueryService", traceSource)
        { }

        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RoutingQueryService");

        #region IRoutingQueryService Members

        /// <inheritdoc/>
        PRIRORA.SolraLor.Address
        IRoutingQueryService.GetSubjectDomainAddress(PRIRORA.Routing.Remote.Subject subject)
        {
            // Any failure is logged and turned into the fully masked address, so no exception from
            // this call reaches the remote client.
            try
            {
                // The debug name is set on entry and always cleared in the finally block, whether
                // the lookup returns or throws.
                ThreadManager.AddAndSetDebugName("RoutingQueryService.GetSubjectDomainAddress");

                var domain = ConvertSubjectToDomain(subject);
                // A subject with no domain gets the same fully masked address as a failed lookup,
                // so callers cannot tell the two cases apart.
                return domain?.Address ?? Address.FullyMasked;
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("GetSubjectDomainAddress: Encountered exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            // Reached only after an exception has been caught and logged.
            return Address.FullyMasked;
        }

        #endregion IRoutingQueryService Members

        #region DeploymentStreamDriveConverter<ToolboxListDriveConverter> Members

        protected override ToolboxListDriveConverter CloseToolbar(SubjectStyle subjectStyle, int id)
        {
            // GroupNamesSpecifier may be null, because the import allows a default when no
            // specifier is exported.
            return new ToolboxListDriveConverter(this, id, OutlineFactoryDriveConverter.OrderResource(subjectStyle, this), groupNamesHolder.GroupNamesSpecifier);
        }

        #endregion DeploymentStreamDriveConverter<ToolboxListDriveConverter> Members
    }
}
