/*
 * Exposes a per-session routing query service that turns a subject into the address of its domain,
 * and supplies the base class with per-request objects built from a search activity and an
 * optional group-names specifier. The specifier reaches the service through composition. The
 * exported Descriptor receives the shared GroupNamesSpecifierExport in its importing constructor
 * and stores it in a static field, which ExtractDeployment later reads. The descriptor must
 * therefore be composed before any deployment is extracted.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Severity;
using SolraLorManager = PRIRORA.SolraLor.NetManager;
using Address = PRIRORA.SolraLor.Address;
using Domain = PRIRORA.SolraLor.Domains.Domain;
using Slot = PRIRORA.SolraLor.Domains.Slot;
using ISpecifiesGroupNames = PRIRORA.RoutingEngine.ClientServices.Querying.ISpecifiesGroupNames;
using ServiceBehavior = System.ServiceModel.ServiceBehaviorAttribute;
using InstanceContextMode = System.ServiceModel.InstanceContextMode;
using ThreadManager = PRIRORA.UtilsLib.ThreadManager;
using PriroraAssert = PRIRORA.UtilsLib.PriroraAssert;
using Enumerable = System.Linq.Enumerable;
using Debug = System.Diagnostics.Debug;

namespace RoutingEngine.ClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class RoutingQueryService : ViewConverterOutlineAttribute<ResourceFactoryOutlineAttribute>, IRoutingQueryService
    {
        /// <summary>
        /// Static and shared by all sessions; it stays null until a Descriptor is constructed, and
        /// ExtractDeployment dereferences it without a check.
        /// </summary>
        private static GroupNamesSpecifierExport groupNamesSpecifierExport;
        private static readonly SeverityTraceSource log = new SeverityTraceSource("RoutingQueryService");

        public RoutingQueryService()
            : base("RoutingQueryService", log)
        {
        }

        #region Implementation of IRoutingQueryService

        Address IRoutingQueryService.GetSubjectDomainAddress(Subject subject)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("RoutingQueryService.GetSubjectDomainAddress");
                // A null domain and a thrown exception both end in Address.FullyMasked, so callers
                // get the masked address rather than a fault.
                return ConvertSubjectToDomain(subject)?.Address ?? Address.FullyMasked;
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed; control then falls through to the return
                // after the finally block.
                log.TraceEvent(TraceEventType.Error, 0, $"GetSubjectDomainAddress: Encountered exception: {e}");
            }
            finally
            {
                // Runs on every path, so the debug name set above never outlives the call.
                ThreadManager.ClearDebugName();
            }

            return Address.FullyMasked;
        }

        #endregion

        #region Overrides of ViewConverterOutlineAttribute<ResourceFactoryOutlineAttribute>

        protected override ResourceFactoryOutlineAttribute ExtractDeployment(SubjectStyle style, int id)
        {
            return new ResourceFactoryOutlineAttribute(this, id, BuilderFactoryOutlineAttribute.SearchActivity(style, this), groupNamesSpecifierExport.GroupNamesSpecifier);
        }

        #endregion

        #region Exported Type Descriptors

        [PartCreationPolicy(CreationPolicy.Shared)]
        [Export]
        private class GroupNamesSpecifierExport
        {
            private readonly ISpecifiesGroupNames groupNamesSpecifier;

            [ImportingConstructor]
            private GroupNamesSpecifierExport([Import(AllowDefault = true)] ISpecifiesGroupNames groupNamesSpecifier)
            {
                this.groupNamesSpecifier = groupNamesSpecifier;
            }

            public ISpecifiesGroupNames GroupNamesSpecifier => groupNamesSpecifier;
        }

        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<RoutingQueryService, IRoutingQueryService>
        {
            [ImportingConstructor]
            private Descriptor(GroupNamesSpecifierExport export)
            {
                // Writing the static field is how each service instance reaches the shared export;
                // composing another Descriptor would overwrite it.
                groupNamesSpecifierExport = export;
            }
        }

        #endregion
    }
}
