/*
 * Holds AutomaticLocalOwnership, which requests a new local ownership state as local controllers
 * attach to and detach from an address, and PseudoOwnershipContext, a base for ownership contexts
 * that expose only LocalHostIsOwner. When the first local controller attaches, OwnedRemotely is
 * requested if the state is Inactive or Unknown. When the last one detaches, Inactive is requested
 * if the state is OwnedRemotely. Any imported inhibitor can veto a change, and if the attachment
 * provider is not yet available, subscription waits until it is registered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    //      *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *

    /// <summary>
    /// Implements system-wide logic for automatic ownership of Dante devices, when applicable.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AutomaticLocalOwnership : ServerBootstrapComponent
    {

        #region Private Member Functions

        [ImportingConstructor]
        private AutomaticLocalOwnership(
            [ImportMany] IEnumerable<IInhibitsAutomaticLocalOwnership> inhibitorComponents,
            ILooksUpOwnershipContext contextLookup)
        {
            // Duplicate inhibitor instances collapse in the set. Because set order is not defined,
            // the vetoing inhibitor named in the trace can vary when several of them veto.
            inhibitors = new HashSet<IInhibitsAutomaticLocalOwnership>(inhibitorComponents);
            ownershipContextLookup = contextLookup;

            // With no provider yet, subscription is deferred to ProviderRegistered; otherwise it
            // happens at once, so SubscribeTo runs on only one of the two paths.
            if (ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment is null)
            {
                ReportsLocalControllerAttachmentProvider.ProviderRegistered += HandleProviderRegistered;
                return;
            }

            SubscribeTo(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);
        }

        private static readonly TraceSource traceSource =
            new SeverityTraceSource(
                "TempestDante.IODevice.Ownership.AutomaticLocalOwnership", SourceLevels.Information);

        private void HandleProviderRegistered(object sender, EventArgs e)
        {
            PriroraAssert.Assert(
                ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment is not null);

            // Unsubscribing first means a later ProviderRegistered event does not attach the
            // controller handlers a second time.
            ReportsLocalControllerAttachmentProvider.ProviderRegistered -= HandleProviderRegistered;
            SubscribeTo(
                ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);
        }

        private void SubscribeTo(IReportsLocalControllerAttachment attachment)
        {
            attachment.AttachingFirstLocalController += HandleAttachingFirstLocalController;
            attachment.DetachingLastLocalController += HandleDetachingLastLocalController;
        }

        private void TrySetLocalOwnershipState(
            Address address, OwnershipState state, params OwnershipState[] requiredCurrentStates)
        {
            // Inhibitors are consulted before any lookup, with the target address and the state
            // that is about to be requested.
            var inhibitor = inhibitors.FirstOrDefault(
                e => e.InhibitsAutomaticOwnership(address, state));

            if (inhibitor is not null)
            {
                // The switch test avoids building the decorated address string when verbose
                // tracing is off.
                if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    traceSource.TraceEvent(
                        TraceEventType.Verbose,
                        0, "Inhibited from setting ownership state of {0} to {1} by {2}.",
                        Describe(address), state, inhibitor);
                }

                return;
            }

            // A missing context, a missing state parameter or a current state outside the required
            // list each ends the attempt silently, without tracing.
            var context = ownershipContextLookup.GetOwnershipContext(address);
            if (context is null)
            {
                return;
            }

            var stateParameter = context.LocalOwnershipStateParameter;
            if (stateParameter is null)
            {
                return;
            }

            // For example, a first attach with the parameter at Inactive requests OwnedRemotely,
            // while a parameter already at OwnedRemotely is left alone. An empty
            // requiredCurrentStates list would never request anything.
            if (!requiredCurrentStates.Contains(stateParameter.FormattedValue))
            {
                return;
            }

            traceSource.TraceEvent(
                TraceEventType.Information,
                0, "Automatically setting local ownership state of {0} to {1}.",
                Describe(address), state);
            // The change is only requested through the parameter, and this method neither waits
            // for nor checks the outcome.
            stateParameter.RequestSet(state);
        }

        private string Describe(Address address)
        {
            return address.ToDecoratedString(NetManager.Instance, DecoratedStringFlags.Default);
        }

        private void HandleFirstLocalControllerAttaching(Address address)
        {
            // Unknown counts as a starting state here, but the detach path requires OwnedRemotely,
            // so a device left at Unknown is never moved to Inactive.
            TrySetLocalOwnershipState(address, OwnershipState.OwnedRemotely, OwnershipState.Inactive, OwnershipState.Unknown);
        }

        private void HandleLastLocalControllerDetaching(Address address)
        {
            TrySetLocalOwnershipState(address, OwnershipState.Inactive, OwnershipState.OwnedRemotely);
        }

        private void HandleAttachingFirstLocalController(object sender, IdEventArgs<Address> e)
        {
            HandleFirstLocalControllerAttaching(e.Id);
        }

        private void HandleDetachingLastLocalController(object sender, IdEventArgs<Address> e)
        {
            HandleLastLocalControllerDetaching(e.Id);
        }
		
		#endregion Private Member Functions

        #region Private Instance Fields

        private readonly ILooksUpOwnershipContext ownershipContextLookup;
        private readonly HashSet<IInhibitsAutomaticLocalOwnership> inhibitors;

        #endregion Private Instance Fields
    }

    //      *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *

    /// <summary>
    /// Base class for a special kind of <see cref="IOwnershipContext"/>
    /// that doesn't reflect actual subject domains.
    /// </summary>
    internal abstract class PseudoOwnershipContext : IOwnershipContext
    {

        #region Protected Instance Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PseudoOwnershipContext"/> class.
        /// </summary>
        protected PseudoOwnershipContext()
            : base()
        {
        }

        #endregion Protected Instance Constructors

        #region Public Instance Properties

        /// <summary>
        /// Gets a value indicating whether the local host is currently owner of Dante subject domains.
        /// </summary>
        public abstract bool LocalHostIsOwner
        {
            get;
        }

        #endregion

        #region Explicit Interface Properties

        /// <summary>
        /// Reached through IOwnershipContext, these members throw NotSupportedException. Explicit
        /// implementations are not virtual, so a derived class that needs them must re-implement
        /// the interface.
        /// </summary>
        IEnumerable<SolraLor.Domains.Domain> IOwnershipContext.SubjectDomains
        {
            get { throw new NotSupportedException(); }
        }

        LocalOwnershipStateDeviceParameter IOwnershipContext.LocalOwnershipStateParameter
        {
            get { throw new NotSupportedException(); }
        }

        IEnumerable<DeviceParameter> IOwnershipContext.ParametersSubjectToOwnership
        {
            get { throw new NotSupportedException(); }
        }

        #endregion Explicit Interface Properties    
    }

    //      *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *
}
