/*
 * Sets a device's local ownership state to owned-locally when the first local controller attaches
 * to it, and back to unowned when the last one detaches. One shared instance is built by
 * composition and hooks into the attachment reporter: at once if the reporter exists, or later
 * when its provider registers. Both directions go through TrySetLocalOwnershipState, which checks
 * the imported inhibitors, looks up the ownership context and parameter, and requests the change
 * only when the current value is in an allowed list. The "WithOwnershipOverride" load argument
 * widens a claim so that it also takes over devices in the OwnedByTempestStudio state.
 */
using System;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace PRIRORA.TempestDante.IODevice
{
    [System.ComponentModel.Composition.Export(typeof(IServerBootstrapComponent))]
    [System.ComponentModel.Composition.PartCreationPolicy(
        System.ComponentModel.Composition.CreationPolicy.Shared)]
    sealed class AutomaticLocalOwnership: ServerBootstrapComponent
    {
        /// <summary>
        /// Maps a device address to its ownership context; a null context makes a set attempt do
        /// nothing.
        /// </summary>
        readonly ILooksUpOwnershipContext ownershipContextLookup;
        /// <summary>
        /// Any single inhibitor can veto an automatic state change; the set also collapses
        /// duplicate imports of the same instance.
        /// </summary>
        readonly HashSet<IInhibitsAutomaticLocalOwnership>
            automaticOwnershipInhibitors;

        [System.ComponentModel.Composition.ImportingConstructor]
        private AutomaticLocalOwnership(
            [System.ComponentModel.Composition.ImportMany]
            IEnumerable<IInhibitsAutomaticLocalOwnership> inhibitors,
            ILooksUpOwnershipContext ownershipContextLookup)
        {
            // A HashSet has no defined order, so when several inhibitors veto, which one shows in
            // the trace is not fixed.
            automaticOwnershipInhibitors = new HashSet<IInhibitsAutomaticLocalOwnership>(inhibitors);
            this.ownershipContextLookup = ownershipContextLookup;

            // If the reporter does not exist yet, attaching waits for ProviderRegistered;
            // otherwise it happens now, so attachment events are not missed either way.
            if (ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment == null)
            {
                ReportsLocalControllerAttachmentProvider.ProviderRegistered +=
                    this.OnProviderRegistered;
            }
            else
            {
                this.AttachTo(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);
            }
        }

        static readonly TraceSource traceSource =
            new SeverityTraceSource("TempestDante.IODevice.Ownership.AutomaticLocalOwnership", SourceLevels.Information);

        /// <summary>
        /// Unsubscribes itself before attaching, so a second registration cannot attach the
        /// handlers twice and fire each claim or release twice.
        /// </summary>
        void OnProviderRegistered(object sender, EventArgs e)
        {
            PriroraAssert.Assert(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment != null);
            ReportsLocalControllerAttachmentProvider.ProviderRegistered -=
                this.OnProviderRegistered;
            AttachTo(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);
        }

        private void AttachTo(IReportsLocalControllerAttachment localControllerAttachment)
        {
            localControllerAttachment.AttachingFirstLocalController +=
                this.OnAttachingFirstLocalController;
            localControllerAttachment.DetachingLastLocalController +=
                this.OnDetachingLastLocalController;
        }

        private void TrySetLocalOwnershipState(
            Address address,
            OwnershipState ownershipState,
            params OwnershipState[] allowedCurrentStates)
        {
            // The veto check runs before the context lookup, so an inhibited change is traced even
            // for an address with no ownership context.
            IInhibitsAutomaticLocalOwnership inhibitor = this.automaticOwnershipInhibitors.FirstOrDefault(
                candidate => candidate.InhibitsAutomaticOwnership(address, ownershipState));
            if (inhibitor != null)
            {
                // The guard skips building the address text when verbose tracing is off.
                if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    traceSource.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "Inhibited from setting ownership state of {0} to {1} by {2}.",
                        this.Describe(address),
                        ownershipState,
                        inhibitor);
                }

                return;
            }
            IOwnershipContext ownershipContext = this.ownershipContextLookup.GetOwnershipContext(address);
            if (ownershipContext == null)
                return;

            LocalOwnershipStateDeviceParameter ownershipParameter = ownershipContext.LocalOwnershipStateParameter;
            if (ownershipParameter == null)
                return;

                // Example: a claim without the override allows Unowned and OwnedByTempestDante, so
                // a device showing OwnedByTempestStudio returns here unchanged.
                if (!allowedCurrentStates.Contains(ownershipParameter.FormattedValue))
                    return;

            traceSource.TraceEvent(
                TraceEventType.Verbose,
                0,
                "Automatically setting local ownership state of {0} to {1}.",
                this.Describe(address),
                ownershipState);
            // Only a request is issued; this method does not look at the outcome.
            ownershipParameter.RequestSet(ownershipState);
        }

        string Describe(Address address) =>
            address.ToDecoratedString(DecoratedStringFlags.IncludeMacAddressAtOrFrom);

        private void ClaimOwnership(Address address)
        {
            // A missing project or server gives null, and the comparison with true treats that as
            // no override.
            bool? hasOverrideArgument = Singleton<Project>.Instance?.Server?.HasLoadArgument("WithOwnershipOverride");
            bool withOwnershipOverride = hasOverrideArgument == true;

            // OwnedLocally is not in the list, so a device that is already locally owned is not
            // set again.
            var allowedCurrentStates = new List<OwnershipState>
            {
                OwnershipState.Unowned, OwnershipState.OwnedByTempestDante
            };

            if (withOwnershipOverride)
                allowedCurrentStates.Add(OwnershipState.OwnedByTempestStudio);

            this.TrySetLocalOwnershipState(address, OwnershipState.OwnedLocally, allowedCurrentStates.ToArray());
        }

        /// <summary>
        /// Only a device that is currently OwnedLocally is released, so ownership held by another
        /// owner is left alone.
        /// </summary>
        private void ReleaseOwnership(Address address) =>
            this.TrySetLocalOwnershipState(
                address, OwnershipState.Unowned, OwnershipState.OwnedLocally);

        /// <summary>
        /// The event Id is the address of the device whose controller attachment changed.
        /// </summary>
        private void OnAttachingFirstLocalController(object sender, IdEventArgs<Address> e) =>
            this.ClaimOwnership(e.Id);

        private void OnDetachingLastLocalController(object sender, IdEventArgs<Address> e) =>
            this.ReleaseOwnership(e.Id);
    }
}
