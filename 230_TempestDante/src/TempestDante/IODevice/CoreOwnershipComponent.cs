/*
 * Moves a device's local ownership state automatically as local controllers come and go: on the
 * first attach it requests RemoteHasLocalOwnership, on the last detach RemoteHasRemoteOwnership.
 * The component subscribes to the attachment reporter at construction, or, if none is registered
 * yet, once the provider announces one. Each request passes the imported inhibitors, then needs
 * the address's ownership context and its local-ownership parameter, and is issued only when the
 * parameter's current value is one of the allowed prior states. An abstract ownership context here
 * answers only LocalHostIsOwner, and its other interface members throw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AutomaticLocalOwnership : ServerBootstrapComponent
    {
        private readonly ILooksUpOwnershipContext ownershipContextLookup;
        /// <summary>
        /// A set, so an inhibitor imported twice is consulted once; iteration order is unspecified,
        /// which only affects which inhibitor is named in the trace.
        /// </summary>
        private readonly HashSet<IInhibitsAutomaticLocalOwnership> inhibitors;
        private static readonly TraceSource Tracer = new SeverityTraceSource("TempestDante.IODevice.Ownership.AutomaticLocalOwnership", SourceLevels.Information);

        [ImportingConstructor]
        private AutomaticLocalOwnership([ImportMany] IEnumerable<IInhibitsAutomaticLocalOwnership> inhibitors, ILooksUpOwnershipContext ownershipContextLookup)
        {
            this.inhibitors = new HashSet<IInhibitsAutomaticLocalOwnership>(inhibitors);
            this.ownershipContextLookup = ownershipContextLookup;
            // If no reporter is registered yet, subscription is deferred to the ProviderRegistered
            // handler; otherwise it happens here.
            if (ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment == null)
                ReportsLocalControllerAttachmentProvider.ProviderRegistered += OnProviderRegistered;
            else
                Subscribe(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);
        }
        private void OnProviderRegistered(object sender, EventArgs args)
        {
            PriroraAssert.Assert(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment != null);
            // Unhooks itself before subscribing so a later registration event doesn't subscribe
            // this component a second time.
            ReportsLocalControllerAttachmentProvider.ProviderRegistered -= OnProviderRegistered;
            Subscribe(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);
        }
        private void Subscribe(IReportsLocalControllerAttachment attachment)
        {
            attachment.AttachingFirstLocalController += OnAttachingFirstLocalController;
            attachment.DetachingLastLocalController += OnDetachingLastLocalController;
        }
        /// <summary>
        /// Checks run in order: an inhibitor veto, then a missing context or parameter, then the
        /// current-state guard; each ends the call quietly, and only the veto is traced, at
        /// Verbose.
        /// </summary>
        private void SetOwnershipState(Address address, OwnershipState state, params OwnershipState[] requiredCurrentStates)
        {
            IInhibitsAutomaticLocalOwnership inhibitor = inhibitors.FirstOrDefault(candidate => candidate.InhibitsAutomaticOwnership(address, state));
            if (inhibitor != null) {
                if (Tracer.Switch.ShouldTrace(TraceEventType.Verbose))
                    Tracer.TraceEvent(TraceEventType.Verbose, 0, "Inhibited from setting ownership state of {0} to {1} by {2}.", Describe(address), state, inhibitor);
                return;
            }
            IOwnershipContext context = ownershipContextLookup.GetOwnershipContext(address);
            if (context == null)
                return;
            LocalOwnershipStateDeviceParameter parameter = context.LocalOwnershipStateParameter;
            if (parameter == null)
                return;
            // For example, on first attach a parameter already at RemoteHasRemoteOwnership is left
            // unchanged, because only the enum's default value and LocalHasLocalOwnership are
            // accepted as prior states.
            if (!requiredCurrentStates.Contains(parameter.FormattedValue))
                return;
            Tracer.TraceEvent(TraceEventType.Information, 0, "Automatically setting local ownership state of {0} to {1}.", Describe(address), state);
            parameter.RequestSet(state);
        }
        private string Describe(Address address) => address.ToDecoratedString(NetManager.Instance, DecoratedStringFlags.IPAddress);
        private void HandleFirstLocalControllerAttached(Address address) => SetOwnershipState(address, OwnershipState.RemoteHasLocalOwnership, default(OwnershipState), OwnershipState.LocalHasLocalOwnership);
        /// <summary>
        /// On last detach only RemoteHasLocalOwnership is reverted, so any other current state is
        /// left alone.
        /// </summary>
        private void HandleLastLocalControllerDetached(Address address) => SetOwnershipState(address, OwnershipState.RemoteHasRemoteOwnership, OwnershipState.RemoteHasLocalOwnership);
        private void OnAttachingFirstLocalController(object sender, IdEventArgs<Address> args) => HandleFirstLocalControllerAttached(args.Id);
        private void OnDetachingLastLocalController(object sender, IdEventArgs<Address> args) => HandleLastLocalControllerDetached(args.Id);
    }

    /// <summary>
    /// Base for ownership contexts that only answer LocalHostIsOwner: reading SubjectDomains,
    /// LocalOwnershipStateParameter or ParametersSubjectToOwnership through IOwnershipContext
    /// throws NotSupportedException, so SetOwnershipState above would throw rather than return if
    /// given such a context.
    /// </summary>
    internal abstract class QueueManagerConditionSet : IOwnershipContext
    {
        protected QueueManagerConditionSet() {}
        IEnumerable<PRIRORA.SolraLor.Domains.Domain> IOwnershipContext.SubjectDomains => throw new NotSupportedException();
        LocalOwnershipStateDeviceParameter IOwnershipContext.LocalOwnershipStateParameter => throw new NotSupportedException();
        IEnumerable<DeviceParameter> IOwnershipContext.ParametersSubjectToOwnership => throw new NotSupportedException();
        public abstract bool LocalHostIsOwner { get; }
    }
}
